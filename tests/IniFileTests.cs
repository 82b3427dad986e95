// IniFile's profile-API reads and writes (IniWritevalue / IniReadvalue) on a real file, through the
// kernel32 stand-in (stubs/native/Kernel32.c).
using System;
using System.IO;
using Syvadex.Util;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void WrittenValuesReadBackBySectionAndKeyAndMissingKeysGiveTheDefault()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        try
        {
            // Backslash separators, as the program builds its paths.
            var ini = new IniFile(dir + @"\config.ini");
            ini.IniWritevalue("AppConfig", "lang", "English");
            ini.IniWritevalue("Other", "lang", "Deutsch");
            ini.IniWritevalue("AppConfig", "lang", "中文");

            Assert.Equal("中文", ini.IniReadvalue("AppConfig", "lang"));
            Assert.Equal("Deutsch", ini.IniReadvalue("Other", "lang"));
            Assert.Equal("", ini.IniReadvalue("AppConfig", "missing"));
            Assert.Equal("", ini.IniReadvalue("Missing", "lang"));
            Assert.True(File.Exists(Path.Combine(dir, "config.ini")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
