namespace HOPE5000.Model
{
    /// <summary>
    /// One row of the recent files list: the file, the folder it is in and the IC it was opened
    /// with.
    /// </summary>
    public class RecentDocModel
    {
        public RecentDocModel(string fileFullPath, string icName)
        {
            FileFullPath = fileFullPath ?? "";
            ICName = icName ?? "";
        }

        public string FileFullPath { get; private set; }

        public string ICName { get; private set; }

        /// <summary>
        /// The name after the last separator: "C:\a\b.hex" gives "b.hex".
        /// </summary>
        public string FileName
        {
            get { return FileFullPath.Substring(FileFullPath.LastIndexOfAny(Separators) + 1); }
        }

        /// <summary>
        /// The folder, as the path writes it: "C:\a\b.hex" gives "C:\a".
        /// </summary>
        public string FilePath
        {
            get
            {
                int pos = FileFullPath.LastIndexOfAny(Separators);
                return pos > 0 ? FileFullPath.Substring(0, pos) : "";
            }
        }

        static readonly char[] Separators = { '\\', '/' };
    }
}
