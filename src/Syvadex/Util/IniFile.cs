/*
 * Reads and writes key=value entries grouped under [section] headers in a text settings file.
 * ReadString and WriteString parse the file themselves with a StreamReader in the encoding chosen
 * at construction. WriteString rebuilds the whole file on every call. IniWritevalue and
 * IniReadvalue use the kernel32 profile functions on the same iniPath instead, and those take only
 * the path, not the stored encoding.
 */
using System; 
using System.Text; 
using System.Runtime.InteropServices; 
using System.IO;

namespace Syvadex.Util 
{ 
    public class IniFile 
    { 
        string iniPath; 
        private System.Text.Encoding encoding;
        /// <summary>
        /// Buffer capacity, in characters, handed to GetPrivateProfileString by IniReadvalue; a
        /// longer value comes back cut to fit.
        /// </summary>
        readonly int SIZE = 4096;
        private bool useCache = false;
        
        #region 引入动态库函数声明 
        [DllImport("kernel32", CharSet = CharSet.Auto)] static extern long WritePrivateProfileString(string section, string key, string val, string filePath); [DllImport("kernel32", CharSet = CharSet.Auto)] static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")] static extern uint GetPrivateProfileStringA(string section, string key, string def, Byte[] retVal, int size, string filePath);
        [DllImport("kernel32", CharSet = CharSet.Auto)] public static extern int GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, int nSize, string filePath);
        #endregion
         /// <summary> 构造方法 </summary> /// <param name="path">文件路径</param> 
        public IniFile(string path, bool readOnly = false) 
        { 
            init(path, System.Text.Encoding.Unicode, readOnly);
        }
        public IniFile(string path, System.Text.Encoding encoding, bool useCache = false)
        {
            init(path, encoding, useCache);
        }

        /// <summary>
        /// Shared by both constructors; a null encoding falls back to Encoding.Unicode (UTF-16), so
        /// the reader and writer always have an encoding to use.
        /// </summary>
        void init(string path, System.Text.Encoding encoding, bool useCache)
        {
            iniPath = path;
            if (encoding == null)
            {
                this.encoding = System.Text.Encoding.Unicode;
            }
            else
            {
                this.encoding = encoding;
            }
            this.useCache = useCache;
        }

        /// <summary>
        /// Returns the text after the first '=' of the first matching key, looking only inside the
        /// first section whose name equals Section. Each line is trimmed before testing, so
        /// indentation and trailing spaces never reach the result. A missing file, section or key,
        /// an empty argument, or a read error all give an empty string.
        /// </summary>
        public string ReadString(string Section, string Key) 
        {
            if (string.IsNullOrEmpty(Section) || string.IsNullOrEmpty(Key))
            {
                return "";
            }
            string value = "";
            if (File.Exists(iniPath))
            {
                try
                {
                    using (StreamReader file = new StreamReader(iniPath, encoding))
                    {
                        string line;
                        bool logged_area = false;
                        while ((line = file.ReadLine()) != null)
                        {
                            line = line.Trim();
                            // Once the wanted section has been entered, the next header ends the
                            // search, because later keys belong to other sections; before that,
                            // each header decides whether the wanted section starts here.
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                if (logged_area)
                                {
                                    break;
                                }
                                else
                                {
                                    // Every bracket is stripped before comparing, so "[ Main ]"
                                    // yields "Main".
                                    logged_area = line.Replace("[", "").Replace("]", "").Trim().Equals(Section);
                                }
                                
                            }
                            else if (logged_area)
                            {

                                int pos = line.IndexOf('=');
                                // pos > 0 skips lines with no '=' or with '=' first. Example:
                                // "Port = 8080" gives pos 5, the name "Port" after TrimEnd, and
                                // the value "8080" after TrimStart.
                                if (pos > 0 && line.Substring(0, pos).TrimEnd().Equals(Key.Trim()))
                                {
                                    //需要去掉开头出现的所有空格
                                    value = line.Substring(line.IndexOf('=') + 1).TrimStart();
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("The file could not be read:");
                    Console.WriteLine(e.Message);
                }
            }
            return value;
        }

        /// <summary>
        /// Sets Key to value inside Section by copying the file into memory line by line, changing
        /// or adding one entry, and writing it all back. A found key keeps its text up to and
        /// including '=' and takes value after it. A key missing from an existing section is added
        /// as "Key=value" just before the next header or at the end of the file. A missing section
        /// is appended with the key. Empty Section or Key does nothing.
        /// </summary>
        public void WriteString(string Section, string Key, string value) 
        {
            if (string.IsNullOrEmpty(Section) || string.IsNullOrEmpty(Key))
            {
                return;
            }
            StringBuilder output = new StringBuilder("");
            bool isWriten = false;
            if (File.Exists(iniPath))
            {
                try
                {
                    using (StreamReader file = new StreamReader(iniPath, encoding))//避免读取文件中的字符工程被占用
                    {
                        string line;
                        bool logged_area = false;
                        while ((line = file.ReadLine()) != null)
                        {
                            //按照插入节点的写入文件
                            string line_trim = line.Trim();
                            //忽略空行and 注释
                            if (line_trim.Replace(" ", "").Length == 0 || line_trim.StartsWith(";"))
                            {
                                // These lines never count as headers or keys, so a section's
                                // trailing blank lines and comments stay ahead of a key inserted
                                // before the next header.
                                output.AppendLine(line);
                                continue;
                            }
                            // After the write, the remaining lines are copied unchanged, so later
                            // duplicates of the section or key are left as they are.
                            if (!isWriten)
                            {
                                if (line_trim.StartsWith("[") && line_trim.EndsWith("]"))
                                {
                                    // Meeting any header while inside the target section means the
                                    // key was not there, so the new entry goes in before this
                                    // header is copied.
                                    if (logged_area)
                                    {
                                        output.AppendLine(string.Format("{0}={1}", Key, value));
                                        isWriten = true;
                                    }
                                    logged_area = line_trim.Replace("[", "").Replace("]", "").Trim().Equals(Section.Trim());
                                }
                                else if (logged_area)
                                {
                                    int pos = line.IndexOf('=');
                                    // The raw line is not trimmed here, so both ends of the name
                                    // are trimmed for the match. The part up to '=' is kept as
                                    // written: "  Port = 80" with value "90" becomes "  Port =90".
                                    if (pos > 0 && line.Substring(0, pos).Trim().Equals(Key.Trim()))
                                    {
                                        line = line.Substring(0, pos + 1) + value;
                                        isWriten = true;
                                    }
                                }
                            }
                            output.AppendLine(line);
                        }

                        // The target section was the last one in the file and lacked the key, so
                        // the entry goes at the very end.
                        if (logged_area && !isWriten)
                        {
                            output.AppendLine(string.Format("{0}={1}", Key, value));
                            isWriten = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // If reading fails the file is left as it is, rather than overwritten with
                    // only the lines read so far plus the new key.
                    Console.WriteLine("The file could not be read:");
                    Console.WriteLine(e.Message);
                    return;
                }
            }

            // Also reached when the file does not exist, in which case the output holds only this
            // new section.
            if (!isWriten)
            {
                output.AppendLine(string.Format("[{0}]", Section.Trim()));
                output.AppendLine(string.Format("{0}={1}", Key, value));
                isWriten = true;
            }

            // Replaces the entire file contents, creating the file if needed.
            File.WriteAllText(iniPath, output.ToString(), encoding);
        }

        /// <summary> 
        /// 写INI文件 
        /// </summary> 
        /// <param name="Section">项目名称(如 [TypeName] )</param> 
        /// <param name="Key">键</param> 
        /// <param name="value">值</param> 
        public void IniWritevalue(string Section, string Key, string value) 
        { 
            WritePrivateProfileString(Section, Key, value, this.iniPath); 
        }
        /// <summary> 
        /// 读INI文件 
        /// </summary> 
        /// <param name="Section">项目名称(如 [TypeName] )</param> 
        /// <param name="Key">键</param>
        /// <returns></returns>
        public string IniReadvalue(string Section, string Key)
        {
            // The empty default makes a missing key come back as an empty string; the result is
            // trimmed of surrounding whitespace.
            StringBuilder temp = new StringBuilder(SIZE);
            GetPrivateProfileString(Section, Key, "", temp, SIZE, this.iniPath);
            return temp.ToString().Trim();
        }
    } 
}
