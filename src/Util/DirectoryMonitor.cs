using System.IO;

namespace HOPE5000.Util
{
    /// <summary>
    /// Watches the files of one folder that match a name or pattern and reports each one that is
    /// written to, created or renamed, once Start has been called.
    /// </summary>
    public class DirectoryMonitor
    {
        private readonly FileSystemWatcher watcher;

        public event FileSystemEventHandler FileChangeHandler;

        public DirectoryMonitor(string directory, string filter)
        {
            watcher = new FileSystemWatcher(directory, filter);
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName;
            watcher.Changed += OnChanged;
            watcher.Created += OnChanged;
            watcher.Renamed += (s, e) => OnChanged(s, e);
        }

        public void Start()
        {
            watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            FileChangeHandler?.Invoke(this, e);
        }
    }
}
