using System.Collections.Generic;
using HOPE5000.Model;
using HOPE5000.Util;

namespace HOPE5000.Data
{
    /// <summary>
    /// The recent lists the project pages show, as the bootstrapper exports them.
    /// </summary>
    public interface IDataService
    {
        List<RecentDocModel> GetRecentFiles();

        List<string> GetRecentICName();
    }

    public class DataService : IDataService
    {
        public List<RecentDocModel> GetRecentFiles()
        {
            return XmlPersisterManger.LoadFile();
        }

        public List<string> GetRecentICName()
        {
            return XmlPersisterManger.LoadIC();
        }
    }
}
