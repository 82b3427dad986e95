using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HOPE5000.Util
{
    /// <summary>
    /// Keeps a list of string rows in an XML file: one element per row, named by the caller, whose
    /// attributes hold the row's values in order under the column names given to Save.
    /// </summary>
    public static class XmlPersister
    {
        /// <summary>
        /// Writes the rows, creating the folder if needed. A row shorter than the names writes
        /// only its own values; a null value is written as "".
        /// </summary>
        public static void Save(string path, string elementName, string[] names, List<string[]> rows)
        {
            var root = new XElement("Root");
            foreach (string[] row in rows)
            {
                var element = new XElement(elementName);
                for (int i = 0; i < row.Length && i < names.Length; i++)
                {
                    element.Add(new XAttribute(names[i], row[i] ?? ""));
                }
                root.Add(element);
            }
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            new XDocument(root).Save(path);
        }

        /// <summary>
        /// Reads back at most maxCount rows in file order; a missing file gives an empty list.
        /// </summary>
        public static List<string[]> Load(string path, string elementName, int maxCount)
        {
            var rows = new List<string[]>();
            if (File.Exists(path))
            {
                foreach (XElement element in XDocument.Load(path).Root.Elements(elementName).Take(maxCount))
                {
                    rows.Add(element.Attributes().Select(a => a.Value).ToArray());
                }
            }
            return rows;
        }
    }
}
