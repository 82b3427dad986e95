/*
 * Backs a dialog where the user picks which pages of a word-organized memory image to include, and
 * returns the choice as a comma-separated list of "start~end" page ranges. init must run first;
 * given a lock partition string it lays out those fixed ranges, otherwise it lays out equal-size
 * pages and stores their selection at the smallest page size in PageMinMap, so the selection
 * survives a page-size change. Several parallel collections describe the same pages: PageModel
 * buttons for the view, DataSection entries matched by SectionIdex, and red highlight sections in
 * NewSelectPage kept in step through property-change handlers. TryClsoe turns the final selection
 * into newPageSize and newRageSetting, may warn about data outside the selection, and closes the
 * dialog.
 */
using HandyControl.Controls;
using HandyControl.Tools;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.Util;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HOPE5000.ViewModels.HT8
{
    public class RangeSelectViewModel : Caliburn.Micro.Screen
    {
        private bool _ISType31;
        /// <summary>
        /// Set when a lock range after the first starts again at page 0; from that range on,
        /// entries go to Type31Pages instead of ItemsPages.
        /// </summary>
        public bool ISType31
        {
            get { return _ISType31; }
            set
            {
                _ISType31 = value;
                this.NotifyOfPropertyChange(() => ISType31);
            }
        }

        private bool _IsShowType31PageType;
        /// <summary>
        /// Flipped by ChangeSelectType to switch between the ordinary page buttons and the
        /// Type31Pages buttons.
        /// </summary>
        public bool IsShowType31PageType
        {
            get { return _IsShowType31PageType; }
            set
            {
                _IsShowType31PageType = value;
                this.NotifyOfPropertyChange(() => IsShowType31PageType);
            }
        }

        private bool _IsHideROMData;
        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set
            {
                _IsHideROMData = value;
                this.NotifyOfPropertyChange(() => IsHideROMData);
            }
        }

        private ObservableCollection<PageModel> _Type31Pages;
        public ObservableCollection<PageModel> Type31Pages
        {
            get { return _Type31Pages; }
            set
            {
                _Type31Pages = value;
                this.NotifyOfPropertyChange(() => Type31Pages);
            }
        }

        private ObservableCollection<PageModel> _ItemsPages;
        public ObservableCollection<PageModel> ItemsPages
        {
            get { return _ItemsPages; }
            set
            {
                _ItemsPages = value;
                this.NotifyOfPropertyChange(() => ItemsPages);
            }
        }

        private ObservableCollection<string> _ItemsPageAddres;
        public ObservableCollection<string> ItemsPageAddres
        {
            get { return _ItemsPageAddres; }
            set
            {
                _ItemsPageAddres = value;
                this.NotifyOfPropertyChange(() => ItemsPageAddres);
            }
        }

        private ObservableCollection<DataSection> _SelectPage;
        public ObservableCollection<DataSection> SelectPage
        {
            get { return _SelectPage; }
            set
            {
                _SelectPage = value;
                this.NotifyOfPropertyChange(() => SelectPage);
            }
        }

        private ObservableCollection<Syvadex.Controls.DataSection> _NewSelectPage;
        public ObservableCollection<Syvadex.Controls.DataSection> NewSelectPage
        {
            get { return _NewSelectPage; }
            set
            {
                _NewSelectPage = value;
                this.NotifyOfPropertyChange(() => NewSelectPage);
            }
        }

        private ObservableCollection<Syvadex.Controls.DataSection> _NewLockList;
        public ObservableCollection<Syvadex.Controls.DataSection> NewLockList
        {
            get { return _NewLockList; }
            set
            {
                _NewLockList = value;
                this.NotifyOfPropertyChange(() => NewLockList);
            }
        }

        private byte[] _MTPData;
        /// <summary>
        /// Image bytes, two per word; assigned at the end of init only when its checks pass, so
        /// PageSizeChange does nothing before a successful init.
        /// </summary>
        public byte[] MTPData
        {
            get { return _MTPData; }
            set
            {
                _MTPData = value;
                this.NotifyOfPropertyChange(() => MTPData);
            }
        }


        private uint _StartAddress;
        public uint StartAddress
        {
            get { return _StartAddress; }
            set
            {
                _StartAddress = value;
                this.NotifyOfPropertyChange(() => StartAddress);
            }
        }

        private ObservableCollection<string> _PageSizeList;
        public ObservableCollection<string> PageSizeList
        {
            get { return _PageSizeList; }
            set
            {
                _PageSizeList = value;
                this.NotifyOfPropertyChange(() => PageSizeList);
            }
        }

        private int _PageSizeIndex;
        /// <summary>
        /// Indexes both PageSizeList and PageSizes; the two line up because PageSizes descends, so
        /// the sizes init keeps in the list are always a prefix of PageSizes.
        /// </summary>
        public int PageSizeIndex
        {
            get { return _PageSizeIndex; }
            set
            {
                _PageSizeIndex = value;
                this.NotifyOfPropertyChange(() => PageSizeIndex);
            }
        }

        /// <summary>
        /// Page sizes in words, largest first; init relies on this order both for its range check
        /// and for the index match above.
        /// </summary>
        private readonly int[] PageSizes = { 256, 128, 64 };

        /// <summary>
        /// Granularity of PageMinMap: one entry per page of this many words.
        /// </summary>
        private int MinPageSize = 256;

        /// <summary>
        /// Lock partition with spaces removed; a non-empty value makes init build the fixed-range
        /// layout and leaves PageMinMap unset.
        /// </summary>
        private string LockPartal = "";

        /// <summary>
        /// When "Program", TryClsoe checks unselected pages for nonzero data.
        /// </summary>
        private string _tag = "";
        public RangeSelectViewModel(string tag = "")
        {
            _tag = tag;
        }

        /// <summary>
        /// Maps each page index at MinPageSize granularity to whether it is selected; built only in
        /// the free layout.
        /// </summary>
        private Dictionary<int, bool> PageMinMap;

        /// <summary>
        /// 更新后的Pagesize
        /// </summary>
        public int newPageSize;

        /// <summary>
        /// Result text built by TryClsoe, e.g. "0~2,4~4"; empty when nothing is selected.
        /// </summary>
        public string newRageSetting = "";

        public void init(byte[] data, string rangeSetting, int currentPageSize, int minPageSize, string lockPartal = "")
        {
            // Leaves the dialog unfilled unless 64 <= minPageSize <= currentPageSize <= 256; e.g.
            // current 128 with min 256 returns at once.
            if (data == null || data.Length == 0 ||
            currentPageSize > PageSizes[0] || currentPageSize < minPageSize
            || minPageSize < PageSizes[PageSizes.Length - 1])
            {
                return;
            }

            MinPageSize = minPageSize;

            LockPartal = lockPartal.Replace(" ", "");

            ObservableCollection<string> psList = new ObservableCollection<string>();

            int pageSizeIndex = 0;

            // Keeps sizes not below the minimum as list entries with the word-unit suffix, and
            // picks the index of the current size, falling back to 0.
            for (int i = 0; i < PageSizes.Length; i++)
            {
                if (PageSizes[i] >= minPageSize)
                {
                    psList.Add(PageSizes[i] + Lang.Word);
                }

                if (currentPageSize == PageSizes[i])
                {
                    pageSizeIndex = i;
                }
            }

            PageSizeList = psList;
            PageSizeIndex = pageSizeIndex;

            string seting = rangeSetting.Replace(" ", "");
            // The previous setting becomes items such as "0~3"; empty pieces from doubled commas
            // are dropped.
            string[] items = seting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (string.IsNullOrEmpty(LockPartal))
            {
                // Pages at the smallest size, in words; e.g. 4096 bytes with a 64-word minimum
                // gives 4096 / 64 / 2 = 32 map entries, all unselected.
                int MinPageCount = data.Length / MinPageSize / 2;

                PageMinMap = new Dictionary<int, bool>(MinPageCount);
                for (int i = 0; i < MinPageCount; i++)
                {
                    PageMinMap.Add(i, false);
                }

                // Replays the previous setting into PageMinMap; ranges are read in currentPageSize
                // units, and pieces without exactly one '~' or with non-numeric ends are skipped.
                foreach (string partal in items)
                {
                    string[] startEnd = partal.Split(new char[] { '~' });

                    if (startEnd.Length == 2)
                    {
                        int startPage = -1, endPage = -1;
                        if (int.TryParse(startEnd[0], out startPage) && int.TryParse(startEnd[1], out endPage))
                        {
                            setSelect(startPage, endPage, currentPageSize, true);
                        }
                    }
                }

                updataPageView(data.Length, PageSizes[PageSizeIndex]);
            }
            else
            {
                // Accepts either '-' or '~' as the range separator so the entries can be compared
                // with the "start~end" text of the previous setting.
                var partals = LockPartal.Replace('-', '~').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                int type31index = 0;

                ObservableCollection<PageModel> SelectPage1 = new ObservableCollection<PageModel>();
                ObservableCollection<string> ItemsPageAddres1 = new ObservableCollection<string>();
                ObservableCollection<DataSection> SelectPage2 = new ObservableCollection<DataSection>();
                ObservableCollection<Syvadex.Controls.DataSection> NewLockList1 = new ObservableCollection<Syvadex.Controls.DataSection>();

                ObservableCollection<PageModel> type31Pages = new ObservableCollection<PageModel>();

                // The first lock range fixes lockSize, the page count used for column layout and
                // Type31 widths; if it does not parse, lockSize stays 0.
                string[] startEnd = partals[0].Split(new char[] { '~' });
                int sp = 0;
                int ep = 0;
                int lockSize = 0;

                if (startEnd.Length == 2 && int.TryParse(startEnd[0], out sp) && int.TryParse(startEnd[1], out ep))
                {
                    lockSize = ep - sp + 1;
                }

                // Address columns: 4 for a one-page first range, 2 for two pages, 1 for three or
                // more.
                int addressesColums = 4;
                if (lockSize > 1)
                {
                    addressesColums = lockSize >= 3 ? 1 : 2;
                }

                // Button width is 45 with four columns, else 200 split across the columns (100 or
                // 200).
                int pageButtonWith = addressesColums == 4 ? 45 : 200 / addressesColums;

                int lastType31PageWidth = 0;

                for (int i = 0; i < partals.Length; i++)
                {
                    // A lock range counts as selected only when the previous setting holds the
                    // exact same "start~end" text.
                    bool isSelected = Tool.IndexOf(items, s => s.Equals(partals[i])) >= 0;
                    if (partals[i].StartsWith("0~") && i > 0)
                    {
                        type31index = i;

                        ISType31 = true;
                    }

                    string[] startEnd2 = partals[i].Split(new char[] { '~' });
                    // Unlike the free layout, these ends are converted without TryParse, so a
                    // malformed entry throws here.
                    int startPage = Convert.ToInt32(startEnd2[0]);
                    int endPage = Convert.ToInt32(startEnd2[1]);
                    // Lock ranges always use 256-word pages; addresses are word addresses, e.g.
                    // pages 2~3 give 0x0200~0x03FF.
                    int startAddress = startPage * 256;
                    int endAddress = (endPage + 1) * 256 - 1;
                    string start = startAddress.ToString("X4");
                    PageModel item = new PageModel()
                    {

                        SectionIdex = SelectPage2.Count,

                        nStartPage = startPage,
                        nEndPage = endPage,
                        Header = endPage > startPage ? partals[i] : startEnd2[0],
                        Tip = string.Format("0x{0}~0x{1}", start, endAddress.ToString("X4")),
                        IsSelected = isSelected,
                        BtnWidth = pageButtonWith
                    };

                    // The highlight section uses byte indices, two per word, so pages 2~3 cover
                    // bytes 1024 to 2047.
                    item._NewDataSection = new Syvadex.Controls.DataSection() { Color = Brushes.Red, StartIndex = item.nStartPage * 256 * 2, EndIndex = (item.nEndPage + 1) * 256 * 2 - 1 };

                    if (item.IsSelected)
                        NewLockList1.Add(item._NewDataSection);
                    // Lets a later IsSelected change on this button add or remove its highlight in
                    // NewSelectPage.
                    item.PropertyChanged += OnSelectPageChanged;

                    // Type31 buttons share a 200-wide row in proportion to page count; e.g.
                    // lockSize 4 and range "0~1" gives 200 * 2 / 4 = 100, never less than 10 per
                    // header character.
                    if (type31index > 0)
                    {
                        item.BtnWidth = 200 * (endPage - startPage + 1) / lockSize;
                        int with = item.Header.Length * 10;

                        if (item.BtnWidth < with)
                        {
                            item.BtnWidth = with;
                        }

                        int sWith = 200 - lastType31PageWidth;
                        // If the button would overflow the row but the remaining space still fits
                        // its header, it is shrunk to exactly the remaining space.
                        if (lastType31PageWidth + item.BtnWidth > 200 && sWith >= with)
                        {
                            item.BtnWidth = 200 - lastType31PageWidth;
                        }

                        lastType31PageWidth += item.BtnWidth;

                        type31Pages.Add(item);
                    }
                    else
                    {
                        SelectPage1.Add(item);
                        // One address label per row, taken from the first button of that row.
                        if (i % addressesColums == 0)
                        {
                            ItemsPageAddres1.Add(start + ":");
                        }
                    }

                    // Added for every range, Type31 included, so SectionIdex always equals this
                    // entry's position in SelectPage.
                    SelectPage2.Add(new DataSection() { IsSelected = isSelected, dataColor = Brushes.Red, nStartPage = startPage, nEndPage = endPage, nStartAddress = startAddress, nEndAddress = endAddress });
                }

                SelectPage = SelectPage2;
                ItemsPages = SelectPage1;
                ItemsPageAddres = ItemsPageAddres1;

                if (type31Pages.Count > 0)
                    Type31Pages = type31Pages;

                NewSelectPage = NewLockList1;
            }

            MTPData = data;
        }

        /// <summary>
        /// Tells whether a page range at currentPageSize is fully selected in PageMinMap; e.g. size
        /// 256 with minimum 64 maps page 2 to map keys 8 to 11, and all four must be true.
        /// </summary>
        private bool isSelect(int startPage, int endPage, int currentPageSize)
        {
            bool isSelected = false;

            if (PageMinMap != null && startPage >= 0 && endPage >= startPage && currentPageSize >= MinPageSize)
            {
                int pageMinCount = currentPageSize / MinPageSize;
                int pageCount = (endPage - startPage + 1) * pageMinCount;
                int minPageStart = startPage * pageMinCount;

                int selectCount = 0;

                for (int i = 0; i < pageCount; i++)
                {
                    int k = i + minPageStart;
                    // A key past the end of the map counts as unselected, so a page partly beyond
                    // the image is never reported selected.
                    if (!PageMinMap.ContainsKey(k) || !PageMinMap[k])
                    {
                        break;
                    }

                    selectCount++;
                }
                isSelected = selectCount == pageCount;
            }

            return isSelected;
        }

        /// <summary>
        /// Writes isSelect into every map key covered by the range, using the same page-to-key
        /// conversion as isSelect; stops at the first key beyond the map.
        /// </summary>
        private void setSelect(int startPage, int endPage, int currentPageSize, bool isSelect)
        {
            if (PageMinMap != null && startPage >= 0 && endPage >= startPage && currentPageSize >= MinPageSize)
            {
                int pageMinCount = currentPageSize / MinPageSize;
                int pageCount = (endPage - startPage + 1) * pageMinCount;
                int minPageStart = startPage * pageMinCount;

                for (int i = 0; i < pageCount; i++)
                {
                    int k = i + minPageStart;

                    if (!PageMinMap.ContainsKey(k))
                    {
                        break;
                    }

                    PageMinMap[k] = isSelect;
                }
            }
        }

        /// <summary>
        /// Keeps NewSelectPage equal to the highlight sections of the selected buttons: adds on
        /// selection if absent, removes on deselection if present, so repeated events cause no
        /// duplicates.
        /// </summary>
        public void OnSelectPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null || !(sender is PageModel))
                return;

            PageModel pageMode = sender as PageModel;
            if (e.PropertyName == "IsSelected")
            {
                if (NewSelectPage != null)
                {
                    int index = NewSelectPage.IndexOf(pageMode._NewDataSection);
                    if (pageMode.IsSelected)
                    {
                        if (index < 0)
                            NewSelectPage.Add(pageMode._NewDataSection);
                    }
                    else
                    {
                        if (index >= 0)
                            NewSelectPage.RemoveAt(index);
                    }
                }
            }
        }
        private void updataPageView(int dataSize, int currentPageSize)
        {
            // Page count in words; e.g. 4096 bytes at 128 words per page gives 16 buttons.
            int pageCount = dataSize / currentPageSize / 2;

            int pageBtnWidth = 45;

            ObservableCollection<PageModel> SelectPage1 = new ObservableCollection<PageModel>();
            ObservableCollection<string> ItemsPageAddres1 = new ObservableCollection<string>();
            ObservableCollection<DataSection> SelectPage2 = new ObservableCollection<DataSection>();
            ObservableCollection<Syvadex.Controls.DataSection> NewSelectPage1 = new ObservableCollection<Syvadex.Controls.DataSection>();

            for (int i = 0; i < pageCount; i++)
            {
                int startAddress = i * currentPageSize;
                int endAddress = startAddress + currentPageSize - 1;
                string start = startAddress.ToString("X4");

                // Selection is recomputed from PageMinMap, so after a size change a larger page
                // shows as selected only when all of its smaller pages were.
                bool isSelceted = isSelect(i, i, currentPageSize);
                PageModel item = new PageModel()
                {
                   
                    SectionIdex = SelectPage2.Count,

                    nStartPage = i,
                    nEndPage = i,
                    Header = i.ToString(),
                    Tip = string.Format("0x{0}~0x{1}", start, endAddress.ToString("X4")),
                    IsSelected = isSelceted,
                    BtnWidth = pageBtnWidth
                };

                // Byte range of the page, e.g. page 1 at 128 words covers bytes 256 to 511.
                item._NewDataSection = new Syvadex.Controls.DataSection() { Color = Brushes.Red, StartIndex = item.nStartPage * currentPageSize * 2, EndIndex = (item.nEndPage + 1) * currentPageSize * 2 - 1 };

                if (item.IsSelected)
                    NewSelectPage1.Add(item._NewDataSection);
                item.PropertyChanged += OnSelectPageChanged;


                SelectPage1.Add(item);
                SelectPage2.Add(new DataSection() { IsSelected = isSelceted, dataColor = Brushes.Red, nStartPage = i, nEndPage = i, nStartAddress = startAddress, nEndAddress = endAddress });
                // Four buttons per row, so one address label for every four pages.
                if (i % 4 == 0)
                {
                    ItemsPageAddres1.Add(start + ":");
                }
            }

            SelectPage = SelectPage2;

            // 移除就的监听
            if(ItemsPages != null)
            {
                // Without detaching, the replaced buttons would still edit NewSelectPage when
                // their selection changes.
                foreach (var item in ItemsPages)
                {
                    if (item != null)
                        item.PropertyChanged -= OnSelectPageChanged;
                }
            }

            ItemsPages = SelectPage1;
            
            
            ItemsPageAddres = ItemsPageAddres1;
            NewSelectPage = NewSelectPage1;
        }

        /// <summary>
        /// Rebuilds the view at the newly picked size; the selection carries over through
        /// PageMinMap, e.g. page 1 at 256 (keys 4 to 7 with a 64 minimum) becomes pages 2 and 3 at
        /// 128.
        /// </summary>
        public void PageSizeChange()
        {
            if (MTPData != null && PageMinMap != null && PageSizeIndex >= 0 && PageSizeIndex < PageSizes.Length)
            {
                updataPageView(MTPData.Length, PageSizes[PageSizeIndex]);
            }
        }

        /// <summary>
        /// Updates the DataSection list, the matching button at the same index, every Type31 button
        /// and the whole map; ItemsPages can be shorter than SelectPage when Type31 ranges exist,
        /// hence the bound check.
        /// </summary>
        private void setSelectAll(bool isSelect)
        {
            for (int i = 0; i < SelectPage.Count; i++)
            {
                SelectPage[i].IsSelected = isSelect;
                if (i < ItemsPages.Count)
                {
                    ItemsPages[i].IsSelected = isSelect;
                }
            }

            if(Type31Pages != null && Type31Pages.Count > 0)
            {
                foreach (var page in Type31Pages)
                {
                    page.IsSelected = isSelect;
                }
            }

            // Passing MinPageSize makes each range index equal to a map key, so 0 to Count - 1
            // covers the whole map.
            if (PageMinMap != null)
                setSelect(0, PageMinMap.Count - 1, MinPageSize, isSelect);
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
        /// Copies a button's new state to the DataSection at its SectionIdex and, in the free
        /// layout, to the map in current-page-size units.
        /// </summary>
        public void PageIsChecked(Object sender)
        {
            PageModel page = sender as PageModel;
            if (page != null && page.SectionIdex >= 0 && page.SectionIdex < SelectPage.Count)
            {
                SelectPage[page.SectionIdex].IsSelected = page.IsSelected;

                if (PageMinMap != null)
                {
                    setSelect(page.nStartPage, page.nEndPage, PageSizes[PageSizeIndex], page.IsSelected);
                }
            }
        }

        /// <summary>
        /// Showing the Type31 buttons hides the first ordinary button, and hiding them shows it
        /// again.
        /// </summary>
        public void ChangeSelectType()
        {
            if (ISType31)
            {
                IsShowType31PageType = !IsShowType31PageType;
                ItemsPages[0].IsVisibility = !IsShowType31PageType;
            }
        }


        /// <summary>
        /// newPageSize takes the current size even in the lock layout, where addresses were built
        /// on 256-word pages.
        /// </summary>
        public void TryClsoe()
        {
            newPageSize = PageSizes[PageSizeIndex];

            List<string> list = new List<string>();
            bool isLock = !string.IsNullOrEmpty(LockPartal);
            bool hasCode = false;
            bool isProgram = _tag.Equals("Program");

            // Start index of the open run of selected pages in the free layout, or -1 when no run
            // is open.
            int savewith = -1;
            for (int i = 0; i < SelectPage.Count; i++)
            {
                if (SelectPage[i].IsSelected)
                {
                    // Lock ranges are emitted one by one with their own page numbers; free pages
                    // are merged into runs of consecutive indices.
                    if (isLock)
                        list.Add(string.Format("{0}~{1}", SelectPage[i].nStartPage, SelectPage[i].nEndPage));
                    else
                    {
                        if(savewith < 0)
                        {
                            savewith = i;
                        }

                        // A run still open at the last page is closed here; e.g. pages 0, 1, 2 and
                        // 4 selected out of 6 give "0~2" at page 3 and "4~4" at page 5.
                        if (i == SelectPage.Count - 1)
                        {
                            list.Add(string.Format("{0}~{1}", savewith, i));
                        }
                    }
                }
                else
                {
                    // Scans each word of an unselected page's word range; the first nonzero byte
                    // pair sets hasCode and ends all further scanning.
                    if (isProgram && !hasCode)
                    {
                        for (int k = SelectPage[i].nStartAddress; k <= SelectPage[i].nEndAddress; k++)
                        {
                            int pos = k * 2 + 1;
                            // Words past the end of the image are not read.
                            if (this._MTPData.Length <= pos)
                                break;

                            hasCode = _MTPData[pos - 1] != 0 || _MTPData[pos] != 0;
                            if (hasCode)
                                break;
                        }
                    }

                    // An unselected page closes the open run at the page before it.
                    if (!isLock)
                    {
                        if(savewith >= 0)
                            list.Add(string.Format("{0}~{1}", savewith, i - 1));
                        savewith = -1;
                    }

                }
            }


            // Joins the ranges with commas in page order.
            newRageSetting = "";
            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    if (newRageSetting.Length > 0)
                        newRageSetting += ",";

                    newRageSetting += item;
                }
            }

            // The warning is informational only: the dialog result is still set to true
            // afterwards, with or without data outside the selection.
            if (hasCode)
            {
                HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, "The range does not in program configuration has code", Lang.Warning);
            }

            (GetView() as System.Windows.Window).DialogResult = true;


        }

    }

}
