/*
 * Backs the recent-projects screen with three persisted lists: recent documents, recent IC names
 * and the history writer settings. UpdateData reloads all three and drops entries that no longer
 * fit, such as wrong extensions, unknown ICs or missing files. The open and remove commands act on
 * the item at DocSelectedIndex. SaveRecentFiles and SaveRecentIC keep the lists most-recent-first,
 * capped at Max, and write them back after each change. A missing file found on open raises an
 * error and removes that entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;

using Caliburn.Micro;
using HandyControl.Controls;

using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Data;
using HOPE5000.Model;

using UICoreFramework.Util;
using Syvadex.Util;
using HOPE5000.Util;

namespace HOPE5000.ViewModels
{
    public class ProjectRecentViewModel : Screen
    {
        public event EventHandler<ProjectEventArgs> Closed;

        /// <summary>
        /// -1 means no row is selected; Open and RemoveItem ignore any index outside ItemsViewDoc.
        /// </summary>
        public int DocSelectedIndex
        {
            get => _DocSelectedIndex; 
            set
            {
                _DocSelectedIndex = value;
                NotifyOfPropertyChange(() => DocSelectedIndex);
            }
        }

        public List<RecentDocModel> ItemsViewDoc
        {
            get
            {
                return _itemsViewDoc;
            }
            set
            {
                _itemsViewDoc = value;
                NotifyOfPropertyChange(() => ItemsViewDoc);
            }
        }

        public List<string> RecentICList = new List<string>();

        #region 私有成员
        private int _DocSelectedIndex = -1;
        private List<RecentDocModel> _itemsViewDoc;
        #endregion

        public ProjectRecentViewModel()
        {
            // Sits under the roaming application data folder, in a subfolder named after the
            // product.
            HistoryWriterSettingXmlPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + 
                ApplicationAttributes.ProductName + @"\HistoryWriterSettingList.xml";
        }

        /// <summary>
        /// Call before showing the screen; it replaces ItemsViewDoc, RecentICList and
        /// HistorySettingList outright.
        /// </summary>
        public void UpdateData()
        {
            var formatList = IC_Manager_Agent.FileTypeToFormat((uint)EmuFileType.HexFileType);

            List<RecentDocModel> list = XmlPersisterManger.LoadFile();
            List<RecentDocModel> docList = new List<RecentDocModel>();
            foreach (RecentDocModel model in list)
            {
                if(string.IsNullOrEmpty(model.FileName))
                {
                    continue;
                }
                // Trimming and lowercasing let a name like "b.HEX " match "hex"; names with no
                // dot, or a dot only at index 0, are skipped.
                string pathTemp = model.FileName.Trim().ToLower();
                int iLen = pathTemp.LastIndexOf('.');
                if(iLen > 0)
                {
                    string tmp1 = pathTemp.Substring(iLen+ 1);
                    if (formatList.Contains(tmp1))
                    {
                        docList.Add(model);
                    }
                }
            }
            this.ItemsViewDoc = docList;

            List<string> icList = XmlPersisterManger.LoadIC();

            var loadICList = Singleton<IC_Manager_Agent>.Instance.GetAllICName(ManagerType.emDriverType.emDriverNone);
            var validICList = new List<string>(icList.Count);
            // If the IC manager reports no ICs, every saved IC is dropped and RecentICList ends up
            // empty.
            if (null != loadICList && loadICList.Count>0)
            {
                foreach (string ic in icList)
                {
                    if (loadICList.Contains(ic))
                    {
                        validICList.Add(ic);
                    }
                }
            }

            this.RecentICList = validICList;


            var tempList = XmlPersister.Load(HistoryWriterSettingXmlPath, "DocSetting", 32);
            HistorySettingList = new List<string[]>();
            foreach (string[] ss in tempList)
            {
                // Keeps a row only if its first field, the file path, names a file that still
                // exists.
                if(ss.Length>0 && !string.IsNullOrEmpty(ss[0]) && File.Exists(ss[0]))
                {
                    HistorySettingList.Add(ss);
                }
            }
        }

        #region 最近历史记录
        public string HistoryWriterSettingXmlPath  { get; private set; }

        /// <summary>
        /// Sizes the column names to the longest row, with at least five: FilePath, DefaultDevice,
        /// then Param0 onward; e.g. a longest row of 7 gives Param0 to Param4.
        /// </summary>
        public static void SaveHistoryWriterSetting(string xmlPath, List<string[]> historySettings)
        {
            int iCount = 5;
            foreach (string[] ss in historySettings)
            {
                if (ss.Length > iCount)
                {
                    iCount = ss.Length;
                }
            }

            var names = new List<string>(new string[] { "FilePath", "DefaultDevice" });

            for(int i=0; i< (iCount-2); i++)
            {
                names.Add(string.Format("Param{0}", i.ToString()));
            }

            string[] nameArray = names.ToArray();

            XmlPersister.Save(xmlPath, "DocSetting", nameArray, historySettings);
        }

        public List<string[]> HistorySettingList = new List<string[]>();
        #endregion

        #region 最近历史记录

        /// <summary>
        /// Caps both the recent document list and the recent IC list.
        /// </summary>
        public readonly int Max = 10;



        public void OpenOldProj()
        {
            Open(false);
        }

        public void OpenFolder()
        {
            Open(true);
        }

        /// <summary>
        /// When the file exists, either opens its folder in the shell or raises Closed with an Open
        /// action and the full path; when it is missing, it shows an error and drops the entry.
        /// </summary>
        private void Open(bool isOpenDir = false)
        {
            if (ItemsViewDoc != null && DocSelectedIndex >= 0 && DocSelectedIndex < ItemsViewDoc.Count)
            {
                var doc = ItemsViewDoc[DocSelectedIndex];
                if (File.Exists(doc.FileFullPath))
                {
                    if (isOpenDir)
                    {
                        Process.Start(doc.FilePath);
                    }
                    else
                    {
                        Closed?.Invoke(this, new ProjectEventArgs { Action = ProjectAction.Open, Parameter = doc.FileFullPath });
                    }
                }
                else
                {
                    Growl.Error(Lang.CanntFind + " " + doc.FileFullPath,"");
                    RemoveItem();
                }
            }
        }

        /// <summary>
        /// Works on a copy so that the new list goes through the property setter and raises its
        /// change notice. The selection is then cleared, since the old index no longer refers to
        /// the removed item.
        /// </summary>
        public void RemoveItem()
        {
            if (ItemsViewDoc != null && DocSelectedIndex >= 0 && DocSelectedIndex < ItemsViewDoc.Count)
            {
                var newItems = new List<RecentDocModel>(ItemsViewDoc);
                newItems.RemoveAt(DocSelectedIndex);
                ItemsViewDoc = newItems;
                XmlPersisterManger.SaveFile(newItems);
                DocSelectedIndex = -1;
            }
        }

        #endregion

        /// <summary>
        /// Moves ic to the front on success; on failure it only removes it. E.g. [A,B,C] with B
        /// gives [B,A,C] on success and [A,C] on failure. The list is then cut to Max and saved.
        /// </summary>
        private void SaveRecentIC(string ic, bool isSuccess)
        {
            if (RecentICList != null)
            {
                int iPos = RecentICList.IndexOf(ic);
                if (iPos >= 0)
                {
                    RecentICList.RemoveAt(iPos);
                }
                if (isSuccess)
                {
                    RecentICList.Insert(0, ic);
                }
                if (RecentICList.Count > Max)
                {
                    RecentICList.RemoveRange(Max, RecentICList.Count - Max);
                }

                XmlPersisterManger.SaveIC(RecentICList);
            }
        }

        /// <summary>
        /// Returns the matching or newly built document model, even when a failed open leaves it
        /// out of the list. Returns null for other actions, or when ItemsViewDoc is null.
        /// </summary>
        public RecentDocModel SaveRecentFiles(ProjectAction action, string path, string ic, bool isSuccess = true)
        {
            RecentDocModel result = null;

            switch (action)
            {
                case ProjectAction.New:
                     SaveRecentIC(ic, isSuccess);
                     break;
                case ProjectAction.Open:
                    if (ItemsViewDoc != null)
                    {
                        // Paths are compared case-insensitively, so an existing entry is moved
                        // rather than duplicated.
                        int iPos = Tool.IndexOf(ItemsViewDoc, doc => { return doc.FileFullPath.Equals(path, StringComparison.OrdinalIgnoreCase); });
                        var newItems = new List<RecentDocModel>(ItemsViewDoc);
                        if (iPos >= 0)
                        {
                            result = newItems[iPos];
                            newItems.RemoveAt(iPos);
                        }
                        else
                        {
                            result = new RecentDocModel(path, ic);
                        }

                        if (isSuccess)
                        {
                            newItems.Insert(0, result);
                        }
                        if (newItems.Count > Max)
                        {
                            newItems.RemoveRange(Max, newItems.Count - Max);
                        }
                        this.ItemsViewDoc = newItems;
                        XmlPersisterManger.SaveFile(newItems);
                    }

                    // Only successful opens of .hex files with a named IC update the recent IC
                    // list.
                    if ((isSuccess) && (path.ToLower().EndsWith(".hex")) && (!string.IsNullOrEmpty(ic)))
                    {
                        SaveRecentIC(ic, isSuccess);
                    }
                    break;
            }

            return result;
        }
    }
}
