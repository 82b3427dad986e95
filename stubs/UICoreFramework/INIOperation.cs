// Stand-in for UICoreFramework.Util.INIOperation (the maker's UI library, not served by any registry): static
// reads and writes of one INI value, with the rules of the Windows profile API (names without case, values
// trimmed, "" when missing; a write adds the section or key when missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UICoreFramework.Util
{
    public static class INIOperation
    {
        public static string IniReadvalue(string section, string key, string path)
        {
            if (!File.Exists(path))
                return string.Empty;
            var inSection = false;
            foreach (var raw in File.ReadAllLines(path, Encoding.Default))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                var equals = line.IndexOf('=');
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(equals + 1).Trim();
            }
            return string.Empty;
        }

        public static void IniWritevalue(string section, string key, string value, string path)
        {
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
            var sectionLine = -1;
            var insertAt = -1;
            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (sectionLine >= 0)
                        break;
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                        sectionLine = insertAt = i;
                    continue;
                }
                if (sectionLine < 0)
                    continue;
                if (line.Length > 0)
                    insertAt = i;
                var equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines, Encoding.Default);
                    return;
                }
            }
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count - 1;
            }
            lines.Insert(insertAt + 1, key + "=" + value);
            File.WriteAllLines(path, lines, Encoding.Default);
        }
    }
}
