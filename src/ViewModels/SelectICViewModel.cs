/*
 * Backs a dialog for picking an IC by name. The constructor loads all IC names on a background
 * task into ItemsView and then sets DataGot. Search scrolls the list to the first name that
 * matches, and a double-click stores SelectIC and closes the dialog with a true result for the
 * caller to read.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeviceEnumType = HOPE5000.Core.ManagerType.emDriverType;
using System.Windows.Input;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels
{
    public class SelectICViewModel : Caliburn.Micro.Screen
    {
        private bool _dataGot;
        private List<string> _itemsView;
        private List<string> _itemsViewRec;

        /// <summary>
        /// Got the data or not.
        /// </summary>
        public bool DataGot
        {
            get { return _dataGot; }
            set
            {
                _dataGot = value;
                NotifyOfPropertyChange(() => DataGot);
            }
        }

        /// <summary>
        /// The data list in the left panel.
        /// </summary>
        public List<string> ItemsView
        {
            get { return _itemsView; }
            set
            {
                _itemsView = value;
                NotifyOfPropertyChange(() => ItemsView);
            }
        }

        /// <summary>
        /// The data list in the right panel.
        /// </summary>
        public List<string> ItemsViewRec
        {
            get { return _itemsViewRec; }
            set
            {
                _itemsViewRec = value;
                NotifyOfPropertyChange(() => ItemsViewRec);
            }
        }

        public string SelectIC = "";
        /// <summary>
        /// 选择IC
        /// </summary>
        /// Constructor.
        public SelectICViewModel(bool isOnlyUseHT32 = false)
        {
            UpdateData(isOnlyUseHT32);
        }

        /// <summary>
        /// Update the data without effect the UI.
        /// </summary>
        private void UpdateData(bool isOnlyUseHT32)
        {
            DataService dataService = (DataService)IoC.Get<IDataService>();

            Func<List<string>> getDataAction = () =>
            {
                return (List<string>)GetAllICName(isOnlyUseHT32);
            };

            if (getDataAction != null)
            {
                // ItemsView is assigned from the worker thread. DataGot is set in the
                // continuation, which runs once the load task has ended, whether it succeeded or
                // not.
                Task.Factory.StartNew(() =>
                {
                    ItemsView = getDataAction();
                }).ContinueWith(obj =>
                {
                    DataGot = true;
                });
            }
        }

        private List<string> GetAllICName(bool isOnlyUseHT32)
        {
            // emDriver32Bit limits the list to 32-bit parts. emDriverNone is passed when no filter
            // is wanted.
            DeviceEnumType type = isOnlyUseHT32 ? DeviceEnumType.emDriver32Bit : DeviceEnumType.emDriverNone;
            List<string> list = Singleton<IC_Manager_Agent>.Instance.GetAllICName(type);

            return list;
        }

        #region SearchBar

        /// <summary>
        /// 根据搜索框输入的内容定位到与之相匹配的IC进行滚动
        /// </summary>
        public void Search(object sender, object param)
        {
            SearchBar searchbar = sender as SearchBar;
            ListBox lb = param as ListBox;
            // Finds the first name that contains the search text, ignoring case. For example,
            // "66f" matches "HT66F0185".
            var item = lb.ItemsSource.OfType<string>().FirstOrDefault(x => x.ToLower().Contains(searchbar.Text.ToLower()));

            lb.ScrollIntoView(item);
        }
        #endregion

        #region 打开新页面

        public void OpenNew(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click selects. The clicked item itself arrives as sender, as its
            // string.
            if (e.ClickCount == 2)
            {
                SelectIC = (sender as string).Trim();
                (GetView(null) as Window).DialogResult = true;
            }
        }
        #endregion

    }
}
