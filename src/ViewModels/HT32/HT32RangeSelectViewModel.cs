/*
 * Page-grid selector over a byte image. init splits the data into fixed-size pages, turns a
 * "start~end,..." range string into selection flags, and builds the page buttons and address
 * labels. Selection is kept three ways that must agree: PageMinMap (one flag per minimum-size
 * page), SelectPage (one DataSection per displayed page) and NewSelectPage (sections currently
 * highlighted). The first 513 buttons are shown at once and LoadView appends the rest. TryClsoe
 * turns the selected pages back into a range string in newRageSetting and closes the dialog with a
 * true result.
 */
using Caliburn.Micro;
using HOPE5000.Model;
using Syvadex.Controls;
using DataSection = HOPE5000.Model.DataSection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// 范围选择器
    /// </summary>
    public class HT32RangeSelectViewModel : Screen
    {
        /// <summary>
        /// 标题
        /// </summary>
        private string _Title = "Code";

        private bool _IsHideROMData;

        /// <summary>
        /// 是否隐藏读出来的数据
        /// </summary>
        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set { _IsHideROMData = value; NotifyOfPropertyChange(() => IsHideROMData); }
        }


        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { _Title = value; NotifyOfPropertyChange(() => Title); }
        }
        /// <summary>
        /// 页
        /// </summary>
        private ObservableCollection<PageModel> _ItemsPages;

        /// <summary>
        /// 页
        /// </summary>
        public ObservableCollection<PageModel> ItemsPages
        {
            get { return _ItemsPages; }
            set { _ItemsPages = value; NotifyOfPropertyChange(() => ItemsPages); }
        }

        /// <summary>
        /// 页地址
        /// </summary>
        private ObservableCollection<string> _ItemsPageAddres;

        /// <summary>
        /// 页地址
        /// </summary>
        public ObservableCollection<string> ItemsPageAddres
        {
            get { return _ItemsPageAddres; }
            set { _ItemsPageAddres = value; NotifyOfPropertyChange(() => ItemsPageAddres); }
        }

        private ObservableCollection<DataSection> _SelectPage;
        /// <summary>
        /// 选择的页
        /// </summary>
        public ObservableCollection<DataSection> SelectPage
        {
            get { return _SelectPage; }
            set { _SelectPage = value; NotifyOfPropertyChange(() => SelectPage); }
        }

        private ObservableCollection<Syvadex.Controls.DataSection> _NewSelectPage;

        public ObservableCollection<Syvadex.Controls.DataSection> NewSelectPage
        {
            get { return _NewSelectPage; }
            set { _NewSelectPage = value; NotifyOfPropertyChange(() => NewSelectPage); }
        }

        private List<int> _LockList;

        public List<int> LockList
        {
            get { return _LockList; }
            set { _LockList = value; NotifyOfPropertyChange(() => LockList); }
        }


        /// <summary>
        /// MTP数据
        /// </summary>
        private byte[] _MTPData;

        /// <summary>
        /// MTP数据
        /// </summary>
        public byte[] MTPData
        {
            get { return _MTPData; }
            set { _MTPData = value; NotifyOfPropertyChange(() => MTPData); }
        }

        /// <summary>
        /// 起始地址
        /// </summary>
        private UInt32 _StartAddress;

        /// <summary>
        /// 起始地址
        /// </summary>
        public UInt32 StartAddress
        {
            get { return _StartAddress; }
            set { _StartAddress = value; NotifyOfPropertyChange(() => StartAddress); }
        }


        /// <summary>
        /// Size in bytes of the smallest selectable unit. Displayed page sizes are treated as
        /// multiples of it when converting page numbers into PageMinMap keys.
        /// </summary>
        private int MinPageSize = 256;

        private string LockPartal = "";


        private ObservableCollection<string> _PageSizeList;
        public ObservableCollection<string> PageSizeList
        {
            get { return _PageSizeList; }
            set { _PageSizeList = value; NotifyOfPropertyChange(() => PageSizeList); }
        }

        private int _PageSizeIndex;

        public int PageSizeIndex
        {
            get { return _PageSizeIndex; }
            set { _PageSizeIndex = value; NotifyOfPropertyChange(() => PageSizeIndex); }
        }

        /// <summary>
        /// Keys run from 0 to data.Length / MinPageSize − 1, and the value is true when that
        /// minimum-size page is selected. It stays null when init receives a non-empty lockPartal.
        /// </summary>
        private Dictionary<int, bool> PageMinMap;

        //为了画面放过来用
        private List<PageModel> backupItemsPages = new List<PageModel>();

        public int newPageSize = 0;
        /// <summary>
        /// Result written by TryClsoe, in the form "0~1,3~3". init declares a local with the same
        /// name, so init never writes this field.
        /// </summary>
        public string newRageSetting = "";

        private string _tag = "";

        public HT32RangeSelectViewModel(string tag = "")
        {
            this._tag = tag;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="data"></param>
        /// <param name="rangeSetting"></param>
        /// <param name="currentPageSize"></param>
        /// <param name="minPageSize"></param>
        /// <param name="startAddress"></param>
        /// <param name="lockPartal">不变</param>
        public void init(byte[] data,string rangeSetting, int currentPageSize, int minPageSize, UInt32 startAddress = 0,string lockPartal = "")
        {
            // On rejected input nothing is initialised. MTPData, PageMinMap and the page
            // collections keep their previous values.
            if (data == null || data.Length <= 0 || currentPageSize < minPageSize)
            {
                return;
            }
            MinPageSize = minPageSize;

            StartAddress = startAddress;

            LockPartal = lockPartal.Replace(" ", "");

            //构造当前页大小
            ObservableCollection<string> pageSizeList = new ObservableCollection<string>();
            int pageSizeIndex = 0;
            // The list only ever holds the current size followed by Lang.Word. PageIsChecked later
            // strips that word off to read the number back.
            pageSizeList.Add(currentPageSize + Langs.Lang.Word);
            this.PageSizeList = pageSizeList;
            this.PageSizeIndex = pageSizeIndex;

            string newRageSetting = rangeSetting.Replace(" ", "");
            string[] splitRageSting = newRageSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // A non-empty lockPartal skips the map and the page view entirely, so only MTPData is
            // set.
            if (string.IsNullOrEmpty(LockPartal))
            {
                //把整个数据切割成一个个小页
                int MinPageCount = data.Length / MinPageSize;
                PageMinMap = new Dictionary<int, bool>(MinPageCount);
                for (int idx = 0; idx < MinPageCount; idx++)
                {
                    PageMinMap.Add(idx, false);
                }
                //标记已经修改的数据
                foreach (string item in splitRageSting)
                {
                    string[] range = item.Split(new char[] { '~' });
                    // Entries that do not contain exactly one '~', or whose two sides are not
                    // integers, are ignored. Page numbers in the string are counted in
                    // currentPageSize units.
                    if (range.Length == 2)
                    {
                        int aStartPage = -1;
                        int aEndPage = -1;
                        if (int.TryParse(range[0], out aStartPage) && int.TryParse(range[1], out aEndPage))
                        {
                            setSelect(aStartPage, aEndPage, currentPageSize, true);
                        }
                    }
                }
                //更新界面
                updataPageView(data.Length, currentPageSize);
            }
            MTPData = data;
        }
        /// <summary>
        /// 区间页连续是否被选中
        /// </summary>
        /// <param name="startPage"></param>
        /// <param name="endPage"></param>
        /// <param name="currentPageSize"></param>
        /// <returns></returns>
        private bool isSelect(int startPage, int endPage, int currentPageSize)
        {
            bool isSelect = false;
            if (PageMinMap == null || startPage < 0 || endPage < startPage || currentPageSize < MinPageSize)//异常
            {
                return false;
            }
            //得到当前页数量
            int currentPageSizeInt = currentPageSize / MinPageSize;//大页数量
            int selectPageCount = (endPage - startPage + 1) * currentPageSizeInt;//选中小页数量
            int startPageInt = startPage * currentPageSizeInt;//选中起始页
            int indexIsSelect = 0;
            for (int idx = 0; idx < selectPageCount; idx++)
            {
                int pageIdx = startPageInt + idx;
                if (!PageMinMap.ContainsKey(pageIdx) || !PageMinMap[pageIdx])//有一个不选中就直接退出
                {
                    break;
                }
                indexIsSelect++;
            }
            isSelect = (indexIsSelect == selectPageCount);//判断是否全部选中
            return isSelect;
        }

        /// <summary>
        /// 设置选择状态
        /// </summary>
        /// <param name="startPage"></param>
        /// <param name="endPage"></param>
        /// <param name="currentPageSize"></param>
        private void setSelect(int startPage, int endPage, int currentPageSize, bool isSelect)
        {
            if (PageMinMap == null || startPage < 0 || endPage < startPage || currentPageSize < MinPageSize)//异常
            {
                return;
            }
            //得到当前页数量
            int currentPageSizeInt = currentPageSize / MinPageSize;//大页数量
            int selectPageCount = (endPage - startPage + 1) * currentPageSizeInt;//选中小页数量
            int startPageInt = startPage * currentPageSizeInt;//选中起始页
            for (int idx = 0; idx < selectPageCount; idx++)
            {
                int pageIdx = startPageInt + idx;
                if (!PageMinMap.ContainsKey(pageIdx))//页不存在就直接退出
                {
                    break;
                }
                PageMinMap[pageIdx] = isSelect;
            }
            return;
        }

        /// <summary>
        /// 界面单选改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSelectPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null || (!(sender is PageModel))) { return; }
            PageModel newSender = sender as PageModel;
            if (e.PropertyName == "IsSelected" && NewSelectPage != null)
            {
                int index = NewSelectPage.IndexOf(newSender._NewDataSection);
                if (newSender.IsSelected)
                {
                    if (index < 0)
                    {
                        NewSelectPage.Add(newSender._NewDataSection);
                    }
                }
                else
                {
                    if (index >= 0)
                    {
                        NewSelectPage.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// 更新界面添加数据
        /// </summary>
        /// <param name="dataSize"></param>
        /// <param name="currentPageSize"></param>
        private void updataPageView(int dataSize, int currentPageSize)
        {
            //empty pagelist
            if (backupItemsPages.Count > 0)
            {
                backupItemsPages = new List<PageModel>();
            }
            // Bytes left over after the last whole page are not shown.
            int pageCount = dataSize / currentPageSize;
            int btnWidth = 45;
            ObservableCollection<PageModel> toItemsPages = new ObservableCollection<PageModel>();
            ObservableCollection<string> toItemsAddr = new ObservableCollection<string>();
            ObservableCollection<DataSection> toSelectPage = new ObservableCollection<DataSection>();
            ObservableCollection<Syvadex.Controls.DataSection> toNewSelectPage = new ObservableCollection<Syvadex.Controls.DataSection>();
            for (int i = 0; i < pageCount; i++)
            {
                // StartAddress only offsets the displayed addresses. With StartAddress 0 and page
                // size 1024, page 2 gets the tip "0x0800~0x0BFF". X4 pads to at least four hex
                // digits.
                int startAddress = i * currentPageSize + (int)StartAddress;
                int endAddress = startAddress + currentPageSize - 1;
                string startAddressHex = startAddress.ToString("X4");
                bool isSel = isSelect(i, i, currentPageSize);
                PageModel item = new PageModel
                {
                    SectionIdex = toSelectPage.Count,
                    nStartPage = i,
                    nEndPage = i,
                    Header = i.ToString(),
                    Tip = string.Format("0x{0}~0x{1}", startAddressHex, endAddress.ToString("X4")),
                    IsSelected = isSel,
                    BtnWidth = btnWidth
                };
                // Unlike the tip, this section's indices are offsets into the data and leave out
                // StartAddress.
                item._NewDataSection = new Syvadex.Controls.DataSection() { Color = Brushes.Red, StartIndex = item.nStartPage * currentPageSize, EndIndex = ((item.nEndPage + 1) * currentPageSize) - 1 };
                if (item.IsSelected)
                {
                    toNewSelectPage.Add(item._NewDataSection);
                }
                item.PropertyChanged += OnSelectPageChanged;

                // Only the first 513 buttons go into the bound list right away. The others are
                // held in backupItemsPages until LoadView runs.
                if (toItemsPages.Count < 513)
                {
                    toItemsPages.Add(item);
                }
                backupItemsPages.Add(item);
                toSelectPage.Add(new DataSection
                {
                    IsSelected = isSel,
                    dataColor = Brushes.Red,
                    nStartPage = i,
                    nEndPage = i,
                    nStartAddress = startAddress,
                    nEndAddress = endAddress
                });
                //4个一行 所以模4等于0的时候添加
                if (i % 4 == 0)
                {
                    toItemsAddr.Add(startAddressHex + ":");
                }
            }
            // Replacing the properties with new collections, instead of editing them in place,
            // sends one change notification for each property.
            SelectPage = toSelectPage;
            ItemsPages = toItemsPages;
            ItemsPageAddres = toItemsAddr;
            NewSelectPage = toNewSelectPage; 
        }

        /// <summary>
        /// 显示完成加载界面
        /// </summary>
        public void LoadView()
        {
            if (backupItemsPages != null && backupItemsPages.Count > 0 && ItemsPages != null)
            {
                if (backupItemsPages.Count > ItemsPages.Count)
                {
                    //full load
                    for (int i = ItemsPages.Count; i < backupItemsPages.Count; i++)
                    {
                        ItemsPages.Add(backupItemsPages[i]);
                    }
                }
            }
        }

        public void PageSizeChange()
        {
        }

        /// <summary>
        /// SelectPage and backupItemsPages are both filled once per page in the same order, so one
        /// index i addresses the same page in each.
        /// </summary>
        private void setSelectAll(bool isSelect)
        {
            ObservableCollection<Syvadex.Controls.DataSection> toNewSelectPage = new ObservableCollection<Syvadex.Controls.DataSection>();
            for (int i = 0; SelectPage != null && i < SelectPage.Count; i++)
            {
                SelectPage[i].IsSelected = isSelect;
                if (i < backupItemsPages.Count)
                {
                    // The handler is detached while IsSelected is set so that OnSelectPageChanged
                    // does not edit NewSelectPage item by item. The collection is rebuilt in full
                    // and assigned once below.
                    backupItemsPages[i].PropertyChanged -= OnSelectPageChanged;
                    backupItemsPages[i].IsSelected = isSelect;
                    if (backupItemsPages[i].IsSelected)
                    {
                        if (backupItemsPages[i]._NewDataSection != null)
                        {
                            toNewSelectPage.Add(backupItemsPages[i]._NewDataSection);
                        }
                    }
                    backupItemsPages[i].PropertyChanged += OnSelectPageChanged;
                }
            }
            if (PageMinMap != null)
            {
                // Passing MinPageSize as the page size makes each page number equal one key, so
                // the range 0..Count−1 covers the whole map.
                setSelect(0, PageMinMap.Count - 1, MinPageSize, isSelect);
            }
            NewSelectPage = toNewSelectPage;
        }

        public void SelectAll()
        {
            setSelectAll(true);
        }

        public void ClearAll()
        {
            setSelectAll(false);
        }

        /// <summary>
        /// 页面单击
        /// </summary>
        public void PageIsChecked(object sender)
        {
            PageModel item = sender as PageModel;
            // SectionIdex is the page's position in SelectPage, as assigned by updataPageView.
            // Out-of-range items are ignored.
            if (item == null || item.SectionIdex < 0 || item.SectionIdex >= SelectPage.Count)
            {
                return;
            }
            SelectPage[item.SectionIdex].IsSelected = item.IsSelected;
            if (PageMinMap != null)
            {
                // The page size is read back from the displayed text. If the remaining text is not
                // an integer, PageMinMap is left unchanged and only SelectPage is updated.
                string str_pageSize = PageSizeList[PageSizeIndex].Replace(Langs.Lang.Word, "");
                int pageSize = MinPageSize;
                if (int.TryParse(str_pageSize, out pageSize))
                {
                    setSelect(item.nStartPage, item.nEndPage, pageSize, item.IsSelected);
                }
            }
        }

        /// <summary>
        /// Walks SelectPage and records each run of consecutive selected pages as "start~end". For
        /// example, the flags [T,T,F,T] give "0~1,3~3". A run is closed either by the next
        /// unselected page or by reaching the last page.
        /// </summary>
        public void TryClsoe()
        {
            List<string> newRangeList = new List<string>();
            bool hasCode = false;

            // The byte scan below runs only when the tag is "Program".
            bool isCode = this._tag.Equals("Program");
            //计算返回结果
            int startIdx = -1;
            for (int i = 0; SelectPage != null && i < SelectPage.Count; i++)
            {
                if (SelectPage[i].IsSelected)
                {
                    if (startIdx < 0)
                    {
                        startIdx = i;
                    }
                    if (i == SelectPage.Count - 1)
                    {
                        newRangeList.Add(string.Format("{0}~{1}", startIdx, i));
                    }
                }
                else
                {
                    // Once one unselected page has been found to hold a byte other than 0xFF, the
                    // remaining unselected pages are not scanned.
                    if (isCode && !hasCode)
                    {
                        //未选中判断界面数据
                        for (int j = SelectPage[i].nStartAddress; j <= SelectPage[i].nEndAddress; j++)
                        {
                            // Converts the displayed address back into an index into the data.
                            // Addresses outside the data end the scan of this page.
                            long mtpIdx = j - StartAddress;
                            if (_MTPData.Length <= mtpIdx || mtpIdx < 0)
                            {
                                break;
                            }
                            hasCode = _MTPData[mtpIdx] != 0xff;
                            if (hasCode)
                            {
                                break;
                            }
                        }
                    }
                    if (startIdx >= 0)
                    {
                        newRangeList.Add(string.Format("{0}~{1}", startIdx, i - 1));
                    }
                    startIdx = -1;
                }
            }
            newRageSetting = "";

            if (newRangeList.Count > 0)
            {
                foreach (string item in newRangeList)
                {
                    if (newRageSetting.Length > 0)
                    {
                        newRageSetting += ",";
                    }
                    newRageSetting += item;
                }
            }
            // The warning is shown before the dialog closes. The result is still true, so
            // newRageSetting is returned whether or not the warning appeared.
            if (hasCode)
            {
                HandyControl.Controls.MessageBox.Show(this.GetView() as Window, Langs.Lang.PartialTip1, Langs.Lang.Warning, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
            }
            (this.GetView() as Window).DialogResult = true;
        }
    }
}
