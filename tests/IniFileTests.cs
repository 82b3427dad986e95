// IniFile's profile-API reads and writes (IniWritevalue / IniReadvalue) on a real file, through the
// kernel32 stand-in (stubs/native/Kernel32.c), and its own rewrite of the file (WriteString).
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

    [Fact]
    public void WriteStringLeavesTheFileAsItIsWhenItCannotBeRead()
    {
        string path = Path.GetTempFileName();
        try
        {
            var ini = new IniFile(path, System.Text.Encoding.UTF8);
            ini.WriteString("AppConfig", "lang", "English");
            // Another program holds the file open for reading and lets others write, not read.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Write))
                ini.WriteString("AppConfig", "theme", "Dark");
            Assert.Equal("English", ini.ReadString("AppConfig", "lang"));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
