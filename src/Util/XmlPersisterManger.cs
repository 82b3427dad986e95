using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HOPE5000.Model;

namespace HOPE5000.Util
{
    /// <summary>
    /// The recent files and recent ICs lists, newest first and at most Max of each, kept through
    /// XmlPersister in two files under Folder (the user's application data folder for the
    /// product).
    /// </summary>
    public static class XmlPersisterManger
    {
        public const int Max = 10;

        public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationAttributes.ProductName);

        static string FilesPath { get { return Path.Combine(Folder, "RecentFiles.xml"); } }

        static string ICsPath { get { return Path.Combine(Folder, "RecentICs.xml"); } }

        public static List<RecentDocModel> LoadFile()
        {
            return XmlPersister.Load(FilesPath, "File", Max)
                .Where(row => row.Length > 0)
                .Select(row => new RecentDocModel(row[0], row.Length > 1 ? row[1] : ""))
                .ToList();
        }

        public static void SaveFile(List<RecentDocModel> files)
        {
            XmlPersister.Save(FilesPath, "File", new[] { "Path", "IC" },
                files.Take(Max).Select(doc => new[] { doc.FileFullPath, doc.ICName }).ToList());
        }

        /// <summary>
        /// Puts the file first; an entry for the same path (in any letter case) is moved, not
        /// repeated.
        /// </summary>
        public static void InsertFile(string path)
        {
            List<RecentDocModel> files = LoadFile();
            RecentDocModel doc = files.FirstOrDefault(m => m.FileFullPath.Equals(path, StringComparison.OrdinalIgnoreCase)) ?? new RecentDocModel(path, "");
            files.Remove(doc);
            files.Insert(0, doc);
            SaveFile(files);
        }

        public static void RemoveFile(string path)
        {
            List<RecentDocModel> files = LoadFile();
            files.RemoveAll(m => m.FileFullPath.Equals(path, StringComparison.OrdinalIgnoreCase));
            SaveFile(files);
        }

        public static List<string> LoadIC()
        {
            return XmlPersister.Load(ICsPath, "IC", Max).Where(row => row.Length > 0).Select(row => row[0]).ToList();
        }

        public static void SaveIC(List<string> ics)
        {
            XmlPersister.Save(ICsPath, "IC", new[] { "Name" }, ics.Take(Max).Select(ic => new[] { ic }).ToList());
        }

        public static void InsertIC(string ic)
        {
            List<string> ics = LoadIC();
            ics.Remove(ic);
            ics.Insert(0, ic);
            SaveIC(ics);
        }

        public static void RemoveIC(string ic)
        {
            List<string> ics = LoadIC();
            ics.Remove(ic);
            SaveIC(ics);
        }
    }
}
