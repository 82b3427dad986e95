/*
 * Lets the user choose which pages of a data buffer are included, then turns that choice into a
 * comma-separated list of "start~end" page ranges. init must be called first. With no lock
 * partition string it runs in a dynamic mode: the selection is stored per smallest page size in
 * PageMinMap, and the page buttons are rebuilt whenever the page size changes. With a lock
 * partition string it builds one fixed button per listed partition. Each button's IsSelected is
 * copied into SelectPage and, through OnSelectPageChanged, into the highlighted sections in
 * NewSelectPage. TryClsoe turns SelectPage into newRageSetting and newPageSize and closes the
 * dialog.
 */
using HOPE5000.Langs;
using HOPE5000.Model;
using Syvadex.Controls;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using HandyControl.Controls;
using System.ComponentModel;

namespace HOPE5000.ViewModels.HT8
{
    public class RangeSelectViewModel : Screen
    {
        /// <summary>
        /// Set by init in lock mode when a partition after the first starts again at page 0; from
        /// that partition on, buttons go to Type31Pages instead of ItemsPages.
        /// </summary>
        private bool _ISType31;

        public bool ISType31
        {
            get { return _ISType31; }
            set { _ISType31 = value; NotifyOfPropertyChange(() => ISType31); }
        }

        /// <summary>
        /// Changed only by ChangeSelectType; while it is true, the first ItemsPages entry is
        /// hidden.
        /// </summary>
        private bool _IsShowType31PageType;

        public bool IsShowType31PageType
        {
            get { return _IsShowType31PageType; }
            set { _IsShowType31PageType = value; NotifyOfPropertyChange(() => IsShowType31PageType); }
        }

        private bool _IsHideROMData;

        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set { _IsHideROMData = value; NotifyOfPropertyChange(() => IsHideROMData); }
        }

        /// <summary>
        /// Buttons for the partitions from the first restart at page 0 onward; init replaces this
        /// only when it finds at least one such partition, otherwise the earlier value stays.
        /// </summary>
        private ObservableCollection<HOPE5000.Model.PageModel> _Type31Pages;

        public ObservableCollection<HOPE5000.Model.PageModel> Type31Pages
        {
            get { return _Type31Pages; }
            set { _Type31Pages = value; NotifyOfPropertyChange(() => Type31Pages); }
        }

        /// <summary>
        /// ItemsPages[i] matches SelectPage[i] for every i below ItemsPages.Count in both modes,
        /// because restart partitions are always appended after the ordinary ones.
        /// </summary>
        private ObservableCollection<HOPE5000.Model.PageModel> _ItemsPages;

        public ObservableCollection<HOPE5000.Model.PageModel> ItemsPages
        {
            get { return _ItemsPages; }
            set { _ItemsPages = value; NotifyOfPropertyChange(() => ItemsPages); }
        }

        /// <summary>
        /// Row labels, each a four-digit hex start address followed by ":", added for every fourth
        /// button in dynamic mode or every rc-th partition in lock mode.
        /// </summary>
        private ObservableCollection<string> _ItemsPageAddres;

        public ObservableCollection<string> ItemsPageAddres
        {
            get { return _ItemsPageAddres; }
            set { _ItemsPageAddres = value; NotifyOfPropertyChange(() => ItemsPageAddres); }
        }

        /// <summary>
        /// One section per button in creation order, so a button's SectionIdex indexes into it;
        /// TryClsoe reads the final selection from here.
        /// </summary>
        private ObservableCollection<HOPE5000.Model.DataSection> _SelectPage;

        public ObservableCollection<HOPE5000.Model.DataSection> SelectPage
        {
            get { return _SelectPage; }
            set { _SelectPage = value; NotifyOfPropertyChange(() => SelectPage); }
        }

        /// <summary>
        /// Sections of the selected buttons, kept in step by OnSelectPageChanged; byte indices are
        /// page × size × 2 because each word takes two bytes.
        /// </summary>
        private ObservableCollection<Syvadex.Controls.DataSection> _NewSelectPage;

        public ObservableCollection<Syvadex.Controls.DataSection> NewSelectPage
        {
            get { return _NewSelectPage; }
            set { _NewSelectPage = value; NotifyOfPropertyChange(() => NewSelectPage); }
        }

        private ObservableCollection<Syvadex.Controls.DataSection> _NewLockList;

        public ObservableCollection<Syvadex.Controls.DataSection> NewLockList
        {
            get { return _NewLockList; }
            set { _NewLockList = value; NotifyOfPropertyChange(() => NewLockList); }
        }

        /// <summary>
        /// The buffer given to init, two bytes per word; its length fixes how many pages exist, and
        /// TryClsoe scans it for non-zero words.
        /// </summary>
        private byte[] _MTPData;

        public byte[] MTPData
        {
            get { return _MTPData; }
            set { _MTPData = value; NotifyOfPropertyChange(() => MTPData); }
        }

        private uint _StartAddress;

        public uint StartAddress
        {
            get { return _StartAddress; }
            set { _StartAddress = value; NotifyOfPropertyChange(() => StartAddress); }
        }


        private ObservableCollection<string> _PageSizeList;

        public ObservableCollection<string> PageSizeList
        {
            get { return _PageSizeList; }
            set { _PageSizeList = value; NotifyOfPropertyChange(() => PageSizeList); }
        }

        /// <summary>
        /// Indexes both PageSizes and PageSizeList; they line up because PageSizeList holds a
        /// leading run of PageSizes, the ones not below the minimum.
        /// </summary>
        private int _PageSizeIndex;

        public int PageSizeIndex
        {
            get { return _PageSizeIndex; }
            set { _PageSizeIndex = value; NotifyOfPropertyChange(() => PageSizeIndex); }
        }


        /// <summary>
        /// Page sizes in words, largest first; init accepts currentPageSize only up to the first
        /// and minPageSize only down to the last.
        /// </summary>
        private readonly int[] PageSizes = new int[] { 256, 128, 64 };
        private int MinPageSize = 256;
        /// <summary>
        /// Lock partition list with spaces removed; empty means dynamic mode, anything else lock
        /// mode.
        /// </summary>
        private string LockPartal = "";
        /// <summary>
        /// Selection per smallest page, keyed by page index at MinPageSize; built only in dynamic
        /// mode, so in lock mode it stays null and each step guarded by it is skipped.
        /// </summary>
        private Dictionary<int, bool> PageMinMap;
        /// <summary>
        /// When this is "Program", TryClsoe checks unselected pages for data.
        /// </summary>
        private string _tag = "";

        /// <summary>
        /// Results read by the caller after the dialog closes.
        /// </summary>
        public int newPageSize = 0;
        public string newRageSetting = "";

        public RangeSelectViewModel(string tag = "")
        {
            _tag = tag;
        }

        /// <summary>
        /// Returns with nothing built when data is empty or the sizes fall outside 64..256 or below
        /// the minimum. Example: currentPageSize 128 with minPageSize 64 lists 256, 128 and 64,
        /// each with Lang.Word, and sets the index to 1.
        /// </summary>
        public void init(byte[] data, string rangeSetting, int currentPageSize, int minPageSize, string lockPartal = "")
        {
            if (data == null || data.Length <= 0 || currentPageSize > PageSizes[0] || currentPageSize < minPageSize || minPageSize < PageSizes[PageSizes.Length - 1])
            {
                return;
            }


            MinPageSize = minPageSize;
            LockPartal = lockPartal.Replace(" ", "");


            ObservableCollection<string> pl = new ObservableCollection<string>();
            int pi = 0;
            for (int i = 0; i < PageSizes.Length; i++)
            {
                if (PageSizes[i] >= minPageSize)
                {
                    pl.Add(PageSizes[i].ToString() + Lang.Word);
                }
                // If currentPageSize is not one of PageSizes, pi stays 0 and 256 is selected.
                if (currentPageSize == PageSizes[i])
                {
                    pi = i;
                }
            }
            PageSizeList = pl;
            PageSizeIndex = pi;


            string rs = rangeSetting.Replace(" ", "");
            // rangeSetting holds the earlier selection, such as "0~3,8~9"; empty pieces are
            // dropped.
            string[] rss = rs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);


            if (string.IsNullOrEmpty(LockPartal)) //256行动态
            {
                // Count of smallest pages is bytes / words per page / 2 bytes per word; for
                // example 8192 bytes at minimum 64 gives keys 0..63.
                int pageSize = data.Length / MinPageSize / 2;
                PageMinMap = new Dictionary<int, bool>(pageSize);
                for (int i = 0; i < pageSize; i++)
                {
                    PageMinMap.Add(i, false);
                }

                // Entries that are not two integers joined by '~' are skipped; page numbers count
                // at currentPageSize, so "1~2" at 256 with minimum 64 marks keys 4..11.
                foreach (var s in rss)
                {
                    var pps = s.Split(new char[] { '~' });
                    if (pps.Length != 2)
                    {
                        continue;
                    }
                    int start = -1;
                    int end = -1;
                    if (int.TryParse(pps[0], out start) && int.TryParse(pps[1], out end))
                    {
                        setSelect(start, end, currentPageSize, true);
                    }
                }
                updataPageView(data.Length, PageSizes[PageSizeIndex]);
            }
            else
            {
                // 锁定行动态


                var message = new { partals = LockPartal.Replace('-', '~').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) };

                // Index of a later partition that restarts at page 0; once above 0, every
                // remaining partition becomes a restart button.
                int t0 = 0;

                ObservableCollection<HOPE5000.Model.PageModel> p = new ObservableCollection<HOPE5000.Model.PageModel>();
                ObservableCollection<string> addres = new ObservableCollection<string>();
                ObservableCollection<HOPE5000.Model.DataSection> ds = new ObservableCollection<HOPE5000.Model.DataSection>();
                ObservableCollection<Syvadex.Controls.DataSection> ds1 = new ObservableCollection<Syvadex.Controls.DataSection>();
                ObservableCollection<HOPE5000.Model.PageModel> type31Pages = new ObservableCollection<HOPE5000.Model.PageModel>();

                // The first partition's page count fc sets the layout: 1 page gives 4 buttons per
                // row at width 45, 2 pages give 2 per row at 100, and 3 or more give 1 per row at
                // 200. If the entry does not parse, fc stays 0 and the layout stays at 4 per row.
                var firstPartal = message.partals[0].Split(new char[] { '~' });
                int f0 = 0;
                int f1 = 0;
                int fc = 0;
                if (firstPartal.Length == 2)
                {
                    if (int.TryParse(firstPartal[0], out f0) && int.TryParse(firstPartal[1], out f1))
                    {
                        fc = f1 - f0 + 1;
                    }
                }

                int rc = 4;
                if (fc > 1)
                {
                    rc = fc >= 3 ? 1 : 2;
                }
                int btnWidth = rc == 4 ? 45 : (200 / rc);
                int fillWidth = 0;
                for (int i = 0; i < message.partals.Length; i++)
                {
                    // Selected only if the earlier setting holds exactly the same range string,
                    // after spaces are removed and '-' becomes '~'.
                    var isSelect = Tool.IndexOf(rss, s => s.Equals(message.partals[i])) >= 0;//判断是否选中
                    if (message.partals[i].StartsWith("0~") && i > 0)
                    {
                        t0 = i;
                        ISType31 = true;
                    }
                    var ss = message.partals[i].Split(new char[] { '~' });
                    int startPage = Convert.ToInt32(ss[0]);
                    int endPage = Convert.ToInt32(ss[1]);


                    // Lock mode always uses 256-word pages; for example "2~3" covers
                    // 0x0200~0x03FF.
                    int startAddress = startPage * 256;//0x100
                    int endAddress = (endPage + 1) * 256 - 1;//0x1FF
                    string s_address = startAddress.ToString("X4");

                    // SectionIdex = ds.Count ties this button to the SelectPage entry added below.
                    var hp = new HOPE5000.Model.PageModel()
                    {
                        SectionIdex = ds.Count,
                        nStartPage = startPage,
                        nEndPage = endPage,
                        Header = endPage > startPage ? message.partals[i] : ss[0],
                        Tip = string.Format("0x{0}~0x{1}", s_address, endAddress.ToString("X4")),
                        IsSelected = isSelect,
                        BtnWidth = btnWidth
                    };
                    // Byte range of the partition; for example page 1 alone gives 512..1023.
                    hp._NewDataSection = new Syvadex.Controls.DataSection() { Color = Brushes.Red, StartIndex = hp.nStartPage * 256 * 2, EndIndex = (hp.nEndPage + 1) * 256 * 2 - 1 };
                    if (hp.IsSelected)
                    {
                        ds1.Add(hp._NewDataSection);
                    }
                    // Keeps NewSelectPage in step when the user toggles this button.
                    hp.PropertyChanged += OnSelectPageChanged;
                    if (t0 > 0)
                    {
                        // Width scales with page count relative to fc within a 200-wide row, so fc
                        // 4 with "0~1" gives 100. It is widened to 10 per header character, and if
                        // that overflows the row while the space left still fits the text, it
                        // shrinks to the space left.
                        hp.BtnWidth = 200 * (endPage - startPage + 1) / fc;
                        int tw = hp.Header.Length * 10;//文字内容长度计算
                        if (hp.BtnWidth < tw)
                        {
                            hp.BtnWidth = tw;
                        }
                        int surW = 200 - fillWidth;
                        if (fillWidth + hp.BtnWidth > 200 && surW >= tw)
                        {
                            hp.BtnWidth = 200 - fillWidth;
                        }
                        fillWidth += hp.BtnWidth;
                        type31Pages.Add(hp);
                    }
                    else
                    {
                        p.Add(hp);
                        // i counts every partition, so each row of rc buttons starts with one
                        // address label.
                        if (i % rc == 0)
                        {
                            addres.Add(s_address + ":");
                        }
                    }


                    //防止创建DataSection对象后，列表中引用的对象改变而DataSection中的属性没有跟随着改变
                    ds.Add(new HOPE5000.Model.DataSection
                    {
                        IsSelected = isSelect,
                        dataColor = Brushes.Red,
                        nStartPage = startPage,
                        nEndPage = endPage,
                        nStartAddress = startAddress,
                        nEndAddress = endAddress,
                    });
                }
                SelectPage = ds;
                ItemsPages = p;
                ItemsPageAddres = addres;
                if (type31Pages.Count > 0)
                {
                    Type31Pages = type31Pages;
                }
                NewSelectPage = ds1;
            }



            // Stored in both modes; PageSizeChange and TryClsoe depend on it.
            MTPData = data;
        }



        /// <summary>
        /// True only when every smallest page under startPage..endPage at currentPageSize is
        /// marked; a false entry, or a key past the buffer, stops the count short. Example: size
        /// 128 with minimum 64, page 3 checks keys 6 and 7.
        /// </summary>
        private bool isSelect(int startPage, int endPage, int currentPageSize)
        {
            bool s = false;
            if (PageMinMap != null && startPage >= 0 && endPage >= startPage && currentPageSize >= MinPageSize)
            {
                int ration = currentPageSize / MinPageSize;
                int minCount = (endPage - startPage + 1) * ration;
                int startIndex = startPage * ration;
                int num = 0;
                for (int i = 0; i < minCount; i++)
                {
                    int index = i + startIndex;
                    if (!PageMinMap.ContainsKey(index) || !PageMinMap[index])
                    {
                        break;
                    }
                    num++;
                }
                s = num == minCount;
            }

            return s;
        }

        /// <summary>
        /// Writes the flag to the same keys isSelect reads and stops at the first key past the map,
        /// so ranges beyond the buffer end are cut short rather than added.
        /// </summary>
        private void setSelect(int startPage, int endPage, int currentPageSize, bool isSelect)
        {
            if (PageMinMap != null && startPage >= 0 && endPage >= startPage && currentPageSize >= MinPageSize)
            {
                int ration = currentPageSize / MinPageSize;
                int minCount = (endPage - startPage + 1) * ration;
                int startIndex = startPage * ration;

                for (int i = 0; i < minCount; i++)
                {
                    int index = i + startIndex;
                    if (!PageMinMap.ContainsKey(index))
                    {
                        break;
                    }
                    PageMinMap[index] = isSelect;
                }
            }
        }

        /// <summary>
        /// Adds a button's section once when it becomes selected and removes it when cleared;
        /// IndexOf finds it by reference, so it is never added twice.
        /// </summary>
        public void OnSelectPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null || !(sender is HOPE5000.Model.PageModel))
            {
                return;
            }
            HOPE5000.Model.PageModel p = sender as HOPE5000.Model.PageModel;
            if (e.PropertyName == "IsSelected" && NewSelectPage != null)
            {
                int index = NewSelectPage.IndexOf(p._NewDataSection);
                if (p.IsSelected)
                {
                    if (index < 0)
                    {
                        NewSelectPage.Add(p._NewDataSection);
                        return;
                    }
                }
                else if (index >= 0)
                {
                    NewSelectPage.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Rebuilds every collection with one button per page at currentPageSize, four per row,
        /// reading selection back from PageMinMap. Example: 8192 bytes at 128 gives 32 pages, and
        /// page 3 covers 0x0180~0x01FF, bytes 768..1023.
        /// </summary>
        private void updataPageView(int dataSize, int currentPageSize)
        {
            int count = dataSize / currentPageSize / 2;
            int t31_BtnWidth = 45;
            ObservableCollection<HOPE5000.Model.PageModel> p = new ObservableCollection<HOPE5000.Model.PageModel>();
            ObservableCollection<string> addres = new ObservableCollection<string>();
            ObservableCollection<HOPE5000.Model.DataSection> ds = new ObservableCollection<HOPE5000.Model.DataSection>();
            ObservableCollection<Syvadex.Controls.DataSection> dss = new ObservableCollection<Syvadex.Controls.DataSection>();
            for (int i = 0; i < count; i++)
            {
                int startAddress = i * currentPageSize;
                int endAddress = startAddress + currentPageSize - 1;
                string s_address = startAddress.ToString("X4");
                bool selected = isSelect(i, i, currentPageSize);

                var hp = new HOPE5000.Model.PageModel()
                {
                    SectionIdex = ds.Count,
                    nStartPage = i,
                    nEndPage = i,
                    Header = i.ToString(),
                    Tip = string.Format("0x{0}~0x{1}", s_address, endAddress.ToString("X4")),
                    IsSelected = selected,
                    BtnWidth = t31_BtnWidth
                };
                hp._NewDataSection = new Syvadex.Controls.DataSection() { Color = Brushes.Red, StartIndex = hp.nStartPage * currentPageSize * 2, EndIndex = (hp.nEndPage + 1) * currentPageSize * 2 - 1 };
                if (hp.IsSelected)
                {
                    dss.Add(hp._NewDataSection);
                }
                hp.PropertyChanged += OnSelectPageChanged;
                p.Add(hp);


                ds.Add(new HOPE5000.Model.DataSection()
                {
                    IsSelected = selected,
                    dataColor = Brushes.Red,
                    nStartPage = i,
                    nEndPage = i,
                    nStartAddress = startAddress,
                    nEndAddress = endAddress
                });

                if (i % 4 == 0)
                {
                    addres.Add(s_address + ":");
                }
            }
            SelectPage = ds;
            // Unhooking the old buttons stops them from changing the new NewSelectPage.
            if (ItemsPages != null)
            {
                foreach (var t in ItemsPages)
                {
                    if (t != null)
                    {
                        t.PropertyChanged -= OnSelectPageChanged;
                    }
                }
            }
            ItemsPages = p;
            ItemsPageAddres = addres;
            NewSelectPage = dss;
        }

        /// <summary>
        /// Works in dynamic mode only, since PageMinMap is null in lock mode. Switching from 64 to
        /// 128 shows a 128 page as selected only if both of its 64 halves were, and the map itself
        /// is not changed by switching.
        /// </summary>
        public void PageSizeChange()
        {
            if (MTPData != null && PageMinMap != null && PageSizeIndex >= 0 && PageSizeIndex < PageSizes.Length)
            {
                updataPageView(MTPData.Length, PageSizes[PageSizeIndex]);
            }
        }

        /// <summary>
        /// Sets SelectPage and ItemsPages by their shared index, every restart button, and every
        /// PageMinMap key; ratio 1 at MinPageSize covers keys 0..Count-1.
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

            if (Type31Pages != null && Type31Pages.Count > 0)
            {
                foreach (var p in Type31Pages)
                {
                    p.IsSelected = isSelect;
                }
            }

            if (PageMinMap != null)
            {
                setSelect(0, PageMinMap.Count - 1, MinPageSize, isSelect);
            }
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
        /// Takes a button after it toggles and copies its state into SelectPage and, in dynamic
        /// mode, into the map at the current size; an out-of-range SectionIdex is ignored.
        /// </summary>
        public void PageIsChecked(Object sender)
        {
            var sp = sender as HOPE5000.Model.PageModel;
            if (sp != null && sp.SectionIdex >= 0 && sp.SectionIdex < SelectPage.Count)
            {

                SelectPage[sp.SectionIdex].IsSelected = sp.IsSelected;
                if (PageMinMap != null)
                {
                    setSelect(sp.nStartPage, sp.nEndPage, PageSizes[PageSizeIndex], sp.IsSelected);
                }
            }
        }

        /// <summary>
        /// Only acts when restart partitions exist; it switches between the two button sets, hiding
        /// the first ItemsPages entry while restart buttons are shown.
        /// </summary>
        public void ChangeSelectType()
        {
            if (!ISType31)
            {
                return;
            }
            IsShowType31PageType = !IsShowType31PageType;
            ItemsPages[0].IsVisibility = !IsShowType31PageType;
        }

        public void TryClsoe()
        {
            newPageSize = PageSizes[PageSizeIndex];
            List<string> al = new List<string>();
            bool isLock = !string.IsNullOrEmpty(LockPartal);
            bool isHideMTPData = false;
            bool isProgram = _tag.Equals("Program");
            int st = -1;
            // Dynamic mode merges runs, so pages 0, 1, 2 and 5 of 8 give "0~2,5~5"; a run closes
            // at the first unselected entry or at the last entry. Lock mode lists each selected
            // partition on its own.
            for (int i = 0; i < SelectPage.Count; i++)
            {
                if (SelectPage[i].IsSelected)
                {
                    if (isLock)
                    {
                        al.Add(string.Format("{0}~{1}", SelectPage[i].nStartPage, SelectPage[i].nEndPage));
                    }
                    else
                    {
                        if (st < 0)
                        {
                            st = i;
                        }

                        if (i == SelectPage.Count - 1)
                        {
                            al.Add(string.Format("{0}~{1}", st, i));
                        }
                    }
                }
                else
                {
                    // With tag "Program", the first non-zero word in any unselected section sets
                    // the flag for the later warning; the scan stops at the buffer end, and once
                    // the flag is set no more sections are scanned.
                    if (isProgram && !isHideMTPData)
                    {
                        for (int j = SelectPage[i].nStartAddress; j <= SelectPage[i].nEndAddress; j++)
                        {
                            int index = j * 2 + 1;
                            if (_MTPData.Length <= index)
                            {
                                break;
                            }
                            isHideMTPData = _MTPData[index - 1] != 0 || _MTPData[index] != 0;
                            if (isHideMTPData)
                            {
                                break;
                            }
                        }
                    }


                    if (!isLock)
                    {
                        if (st >= 0)
                        {
                            al.Add(string.Format("{0}~{1}", st, i - 1));
                        }
                        st = -1;
                    }
                }
            }

            // Above 64 ranges an error is shown and the dialog stays open; newPageSize is already
            // updated, but newRageSetting keeps its old value.
            if (al.Count > 64)
            {
                HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Lang.ERROR10129, Lang.error, MessageBoxButton.OK);
                return;
            }

            newRageSetting = "";
            if (al.Count > 0)
            {
                foreach (var item in al)
                {
                    if (newRageSetting.Length > 0)
                    {
                        newRageSetting += ",";
                    }
                    newRageSetting += item;
                }
            }

            // Only a warning; the dialog still closes.
            if (isHideMTPData)
            {
                HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Lang.PartialTip1, Lang.Warning, MessageBoxButton.OK);
            }

            (this.GetView() as System.Windows.Window).DialogResult = true;
        }
    }
}
