/*
 * Drives the start page that lists every IC name, recently used IC names and recent project files,
 * and reports the choice through Closed as a New action with an IC name or an Open action with a
 * file path. The full IC list loads on a background task started from the constructor, while both
 * recent lists load at once. SaveRecentFiles updates the persisted recent lists and reassigns the
 * bound lists so the view refreshes.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Model;
using HOPE5000.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels
{
    public class ProjectViewModel : Screen
    {
        public event EventHandler<ProjectEventArgs> Closed;
        /// <summary>
        /// Becomes true once the background IC-name load has finished.
        /// </summary>
        bool _dataGot = false;
        public bool DataGot
        {
            get { return this._dataGot; }
            set
            {
                _dataGot = value;
                base.NotifyOfPropertyChange(() => this.DataGot);
            }
        }
        List<string> _itemsView;
        public List<string> ItemsView
        {
            get { return this._itemsView; }
            set
            {
                _itemsView = value;
                base.NotifyOfPropertyChange(() => this.ItemsView);
            }
        }
        List<string> _itemsViewRec;
        public List<string> ItemsViewRec
        {
            get { return this._itemsViewRec; }
            set
            {
                _itemsViewRec = value;
                base.NotifyOfPropertyChange(() => this.ItemsViewRec);
            }
        }
        List<RecentDocModel> _itemsViewDoc;
        public List<RecentDocModel> ItemsViewDoc
        {
            get { return this._itemsViewDoc; }
            set
            {
                _itemsViewDoc = value;
                base.NotifyOfPropertyChange(() => this.ItemsViewDoc);
            }
        }
        public ProjectViewModel()
        {
            UpdateData();
        }
        private void UpdateData()
        {
            // The cast requires the registered IDataService to be a DataService, or it throws
            // InvalidCastException.
            var dataService = (DataService)IoC.Get<IDataService>();

            Func<List<string>> getDataAction = () => GetAllICName();
            if (getDataAction != null)
                Task.Factory
                .StartNew(() =>
                {
                    // Runs on a thread-pool thread, so ItemsView is assigned and notified off the
                    // UI thread; until then it is null.
                    List<string> obj = getDataAction();
                    this.ItemsView = obj;
                    return obj;
                }).ContinueWith((obj) =>
                {
                    // ContinueWith with no options runs whether the load succeeded or threw, so
                    // DataGot turns true either way, with ItemsView left unset on failure.
                    return this.DataGot = true;
                });

            ItemsViewRec = dataService.GetRecentICName();
            ItemsViewDoc = dataService.GetRecentFiles();
        }
        private List<string> GetAllICName()
        {
            return Singleton<IC_Manager_Agent>.Instance.GetAllICName();
        }
        public void Search(object sender, object param)
        {
            var searchbar = sender as SearchBar;
            var searchbarControl = param as System.Windows.Controls.ListBox;
            // Case-insensitive substring match through ToLower, keeping the first item in list
            // order; "ab" matches "XAB12", and empty search text matches the first item.
            var text = (from x in searchbarControl.ItemsSource.OfType<string>() where
                             x.ToLower().Contains(searchbar.Text.ToLower())
                        select x).FirstOrDefault();
            searchbarControl.ScrollIntoView(text);
        }
        public void OpenNew(object sender, MouseButtonEventArgs e)
        {
            // Only an exact double click acts; single and triple clicks are ignored.
            if (e.ClickCount != 2)
            {
                return;
            }
            // The sender is the clicked IC name itself, trimmed before it is passed on.
            var selectstring = (string)sender;
            selectstring = selectstring.Trim();
            Closed?.Invoke(this, new ProjectEventArgs()
            { Action = ProjectAction.New, Parameter = selectstring });
        }
        public void OpenOld(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2)
            {
                return;
            }
            if (sender is RecentDocModel)
            {
                var selectstring = sender as RecentDocModel;
                var fullPath = selectstring.FileFullPath;
                // A missing file is reported, dropped from the recent list and not passed on
                // through Closed.
                if(!File.Exists(fullPath))
                {
                    Growl.Error($"找不到{fullPath}", "");
                    SaveRecentFiles(ProjectAction.Open, fullPath, false);
                    return;
                }
                Closed?.Invoke(this, new ProjectEventArgs() 
                { Action = ProjectAction.Open, Parameter = fullPath });
            }
        }
        /// <summary>
        /// 儲存最近檔案並更新介面
        /// </summary>
        /// <param name="action"></param>
        /// <param name="parameter"></param>
        public void SaveRecentFiles(ProjectAction action, string parameter, bool isSuccess = true)
        {
            // New updates the recent IC names and Open the recent files; isSuccess false removes
            // the entry instead of inserting it. Either way the list is reloaded and reassigned,
            // which raises the change notification; other actions do nothing.
            switch (action)
            {
                case ProjectAction.New:
                    if (isSuccess)
                        XmlPersisterManger.InsertIC(parameter);
                    else
                        XmlPersisterManger.RemoveIC(parameter);
                    ItemsViewRec = XmlPersisterManger.LoadIC();
                    break;
                case ProjectAction.Open:
                    if (isSuccess)
                        XmlPersisterManger.InsertFile(parameter);
                    else
                        XmlPersisterManger.RemoveFile(parameter);
                    ItemsViewDoc = XmlPersisterManger.LoadFile();
                    break;
                default:
                    break;
            }
        }
    }
}
