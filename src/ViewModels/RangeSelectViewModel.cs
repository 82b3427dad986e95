/*
 * Drives a dialog where the user picks pages of a data image, either as uniform pages of 256, 128
 * or 64 words or as fixed sections from a lock list. init parses the incoming range string and
 * takes one of two paths. Without a lock list, it records the selection in PageMinMap, one flag
 * per smallest page, and builds buttons through updataPageView. With a lock list, it builds one
 * button per section. Clicks, select/clear all and size changes keep SelectPage, the button lists
 * and PageMinMap in step, and TryClsoe turns the selection back into newRageSetting and
 * newPageSize.
 */
using System;
using System.Collections.Generic;
using HOPE5000.Model;
using HOPE5000.Langs;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Caliburn.Micro.Platform;
using Syvadex.Util;
using HandyControl.Controls;

namespace HOPE5000.ViewModels
{
    public class RangeSelectViewModel : Caliburn.Micro.Screen
    {
        /// <summary>
        /// Set by init when the lock list has a second group starting again at page 0;
        /// ChangeSelectType only acts when it is true.
        /// </summary>
        bool _ISType31 = false;
        public bool ISType31
        {
            get { return _ISType31; }
            set
            {
                _ISType31 = value;
                NotifyOfPropertyChange(() => ISType31);
            }
        }

        bool _IsShowType31PageType = false;
        public bool IsShowType31PageType
        {
            get { return _IsShowType31PageType; }
            set
            {
                _IsShowType31PageType = value;
                NotifyOfPropertyChange(() => IsShowType31PageType);
            }
        }

        bool _IsHideROMData = false;
        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set
            {
                _IsHideROMData = value;
                NotifyOfPropertyChange(() => IsHideROMData);
            }
        }

        string _Title = "Program";
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        ObservableCollection<PageModel> _Type31Pages;
        public ObservableCollection<PageModel> Type31Pages
        {
            get { return _Type31Pages; }
            set
            {
                _Type31Pages = value;
                NotifyOfPropertyChange(() => Type31Pages);
            }
        }

        ObservableCollection<PageModel> _ItemsPages;
        public ObservableCollection<PageModel> ItemsPages
        {
            get { return _ItemsPages; }
            set
            {
                _ItemsPages = value;
                NotifyOfPropertyChange(() => ItemsPages);
            }
        }

        ObservableCollection<string> _ItemsPageAddres;
        public ObservableCollection<string> ItemsPageAddres
        {
            get { return _ItemsPageAddres; }
            set
            {
                _ItemsPageAddres = value;
                NotifyOfPropertyChange(() => ItemsPageAddres);
            }
        }

        /// <summary>
        /// One DataSection per button in build order; PageModel.SectionIdex indexes into it.
        /// </summary>
        ObservableCollection<DataSection> _SelectPage;
        public ObservableCollection<DataSection> SelectPage
        {
            get { return _SelectPage; }
            set
            {
                _SelectPage = value;
                NotifyOfPropertyChange(() => SelectPage);
            }
        }

        List<int> _LockList;
        public List<int> LockList
        {
            get { return _LockList; }
            set
            {
                _LockList = value;
                NotifyOfPropertyChange(() => LockList);
            }
        }

        /// <summary>
        /// Image passed to init, two bytes per word; read by PageSizeChange and by the
        /// unselected-code check in TryClsoe.
        /// </summary>
        byte[] _MTPData;
        public byte[] MTPData
        {
            get { return _MTPData; }
            set
            {
                _MTPData = value;
                NotifyOfPropertyChange(() => MTPData);
            }
        }

        ObservableCollection<string> _PageSizeList;
        public ObservableCollection<string> PageSizeList
        {
            get { return _PageSizeList; }
            set
            {
                _PageSizeList = value;
                NotifyOfPropertyChange(() => PageSizeList);
            }
        }

        int _PageSizeIndex;
        public int PageSizeIndex
        {
            get { return _PageSizeIndex; }
            set
            {
                _PageSizeIndex = value;
                NotifyOfPropertyChange(() => PageSizeIndex);
            }
        }

        /// <summary>
        /// Largest first, and PageSizeIndex indexes this array. init adds titles in the same order
        /// and only drops the smaller tail below the minimum, so positions in PageSizeList line up
        /// with indexes here.
        /// </summary>
        readonly int[] PageSizes = new int[] { 256, 128, 64 };

        /// <summary>
        /// Smallest page size allowed; PageMinMap counts pages of this size.
        /// </summary>
        int MinPageSize = 256;
        /// <summary>
        /// Lock list with spaces removed; when it is non-empty, init, setSelectAll and TryClsoe
        /// work on fixed sections.
        /// </summary>
        string LockPartal = "";

        
        /// <summary>
        /// A tag of "Program" turns on the unselected-code warning in TryClsoe.
        /// </summary>
        string _tag = "";
        public RangeSelectViewModel(string tag = "")
        {
            _tag = tag;
        }

        public void init(byte[] data, string rangeSetting, int currentPageSize, int minPageSize,string lockPartal="")
        {
            // Does nothing unless data is non-empty and 64 <= minPageSize <= currentPageSize <=
            // 256, e.g. 128 with minimum 64 passes and 32 does not; MTPData is then left
            // untouched.
            if (data != null && data.Length > 0
                && currentPageSize <= PageSizes[0] && currentPageSize >= minPageSize
                && minPageSize >= PageSizes[PageSizes.Length - 1])
            {
                MinPageSize = minPageSize;
                LockPartal = lockPartal.Replace(" ", "");

                ObservableCollection<string> tempList = new ObservableCollection<string>();
                int idx = 0;
                string[] titles = new string[] { Lang.Word256, Lang.Word128, Lang.Word64 };

                for (int i = 0; i < PageSizes.Length; i++)
                {
                    if (PageSizes[i] >= minPageSize)
                    {
                        tempList.Add(titles[i]);
                    }
                    // A currentPageSize that is not in PageSizes leaves the index at 0, i.e. 256.
                    if (currentPageSize == PageSizes[i]) idx = i;
                }
                PageSizeList = tempList;
                PageSizeIndex = idx;

                string rr = rangeSetting.Replace(" ", "");

                // The range string is a comma list of start~end page pairs, e.g. "0~1,4~4".
                string[] selectList = rr.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                int i1;
                if (string.IsNullOrEmpty(LockPartal))
                {
                    // Sizes count words of two bytes, e.g. 4096 bytes with minimum 64 give
                    // 4096/64/2 = 32 small pages, all unselected at first.
                    int totalPage = data.Length / MinPageSize / 2;
                    PageMinMap = new Dictionary<int, bool>(totalPage);
                    for (i1 = 0; i1 < totalPage; i1++)
                    {
                        PageMinMap.Add(i1, false);
                    }

                    foreach (string item in selectList)
                    {
                        string[] ss = item.Split(new Char[] { '~' });
                        // Entries without exactly one '~', or with non-numeric ends, are skipped.
                        if (ss.Length == 2)
                        {
                            int startPage = -1;
                            int endPage = -1;
                            if (int.TryParse(ss[0], out startPage) && int.TryParse(ss[1], out endPage))
                            {
                                // Pairs are in units of currentPageSize; setSelect spreads them
                                // over the small pages.
                                setSelect(startPage, endPage, currentPageSize, true);
                            }
                        }
                    }

                    updataPageView(data.Length, PageSizes[PageSizeIndex]);
                }
                else
                {
                    // '-' is accepted as a separator and turned into '~' before entries are
                    // compared with the range string.
                    string[] partals = LockPartal.Replace('-', '~').Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    int type31Idx = 0;
                    ObservableCollection<PageModel> temp_ItemsPages = new ObservableCollection<PageModel>();
                    ObservableCollection<string> temp_ItemsPageAddres = new ObservableCollection<string>();
                    ObservableCollection<DataSection> datasections = new ObservableCollection<DataSection>();
                    ObservableCollection<PageModel> temp_Type31Pages = new ObservableCollection<PageModel>();


                    // Only the first section sets the layout, through its span in pages.
                    string[] firstItemParts = partals[0].Split(new Char[] { '~' });
                    int first_type31_startPage = 0;
                    int first_type31_endPage = 0;
                    int first_type31_Count = 0;
                    if (firstItemParts.Length == 2
                        && (int.TryParse(firstItemParts[0], out first_type31_startPage)
                        && int.TryParse(firstItemParts[1], out first_type31_endPage)))
                    {
                        first_type31_Count = first_type31_endPage - first_type31_startPage + 1;
                    }

                    // A span of one page, or an unparsable first entry, gives 4 buttons per row 45
                    // wide; 2 pages give 2 per row 100 wide; 3 or more give 1 per row 200 wide.
                    int type31_count = 4;
                    if (first_type31_Count > 1)
                    {
                        type31_count = first_type31_Count >= 3 ? 1 : 2;
                    }

                    int cy = type31_count == 4 ? 45 : 200 / type31_count;

                    int total_w = 0;
                    for (i1 = 0; i1 < partals.Length; i1++)
                    {
                        // A section counts as selected only when the range string holds exactly
                        // the same start~end text.
                        bool isSel = Tool.IndexOf<string>(selectList, s => s.Equals(partals[i1])) >= 0;

                        // A later section starting again at page 0 opens a second group, and from
                        // then on every section goes to Type31Pages instead of ItemsPages.
                        if (partals[i1].StartsWith("0~") && i1 > 0)
                        {
                            type31Idx = i1;
                            ISType31 = true;
                        }

                        string[] tt = partals[i1].Split(new Char[] { '~' });
                        // Unlike the first entry, these are converted without checks, so an entry
                        // with no '~' or with non-numeric text throws.
                        int startPage = Convert.ToInt32(tt[0]);
                        int endPage = Convert.ToInt32(tt[1]);
                        // Sections are always addressed in 256-word pages, e.g. "2~3" spans 0x0200
                        // to 0x03FF.
                        int nStartAddress = startPage * 256;
                        int nEndAddress = ((endPage + 1) * 256) - 1;
                        string nStartAddressShow = nStartAddress.ToString("X4");

                        // Single-page sections show only their start number, e.g. "5~5" shows as
                        // "5".
                        PageModel newtype_item = new PageModel()
                        {
                            SectionIdex = datasections.Count,
                            nStartPage = startPage,
                            nEndPage = endPage,
                            Header = endPage > startPage ? partals[i1] : tt[0],
                            Tip = string.Format("0x{0}~0x{1}", nStartAddressShow, nEndAddress.ToString("X4")),
                            IsSelected = isSel,
                            BtnWidth = cy
                        };

                        if (type31Idx > 0)
                        {
                            // Width is the section's share of 200 relative to the first section's
                            // span, with at least 10 per header character. If it would push the
                            // running total past 200 and the remainder still fits the minimum, it
                            // takes exactly the remainder. E.g. first span 4 and section "0~1"
                            // give 200*2/4 = 100.
                            newtype_item.BtnWidth = 200 * (endPage - startPage + 1) / first_type31_Count;
                            int min_width = newtype_item.Header.Length * 10;
                            if (newtype_item.BtnWidth < min_width)
                            {
                                newtype_item.BtnWidth = min_width;
                            }

                            int remain = 200 - total_w;
                            if (total_w + newtype_item.BtnWidth > 200 && remain >= min_width)
                            {
                                newtype_item.BtnWidth = 200 - total_w;
                            }
                            total_w += newtype_item.BtnWidth;

                            temp_Type31Pages.Add(newtype_item);
                        }
                        else
                        {
                            temp_ItemsPages.Add(newtype_item);
                            // i1 counts every section, so a row label is added at each index
                            // divisible by the buttons per row.
                            if (i1 % type31_count == 0)
                            {
                                temp_ItemsPageAddres.Add(nStartAddressShow + ":");
                            }
                        }

                        // Sections of both groups get a DataSection, so SelectPage can be longer
                        // than ItemsPages.
                        datasections.Add(new DataSection()
                        {
                            IsSelected = isSel,
                            dataColor = Brushes.Red,
                            nStartPage = startPage,
                            nEndPage = endPage,
                            nStartAddress = nStartAddress,
                            nEndAddress = nEndAddress
                        });
                    }
                    SelectPage = datasections;


                    ItemsPages = temp_ItemsPages;
                    ItemsPageAddres = temp_ItemsPageAddres;

                    // An empty second group leaves Type31Pages as it was.
                    if (temp_Type31Pages.Count > 0)
                    {
                        Type31Pages = temp_Type31Pages;
                    }
                }
                MTPData = data;
            }
        }

        /// <summary>
        /// Selection flag per small page, keyed from 0. Only init's path without a lock list
        /// creates it, so in lock mode it stays null and the methods that depend on it do nothing.
        /// </summary>
        Dictionary<int, bool> PageMinMap = null;

        /// <summary>
        /// 已該分頁選項檢查區間是否該被標示
        /// </summary>
        /// <param name="startPage"></param>
        /// <param name="endPage"></param>
        /// <param name="currentPageSize"></param>
        /// <returns></returns>
        private bool isSelect(int startPage, int endPage, int currentPageSize)
        {
            // True only when every small page under startPage..endPage, in currentPageSize units,
            // is flagged; counting stops at the first unflagged or absent page. E.g. page 1 at
            // size 256 with minimum 64 needs small pages 4 to 7.
            bool isSelect = false;
            if (PageMinMap != null && startPage >= 0 && endPage >= startPage && currentPageSize >= MinPageSize)
            {
                int partalCount = currentPageSize / MinPageSize; //幾個MinPageSize等於1個currentPageSize
                int totalCount = (endPage - startPage + 1) * partalCount;
                int offset = startPage * partalCount;
                int count = 0;
                for (int i = 0; i < totalCount; i++)
                {
                    int page = i + offset;
                    if (PageMinMap.ContainsKey(page) && PageMinMap[page])
                    {
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
                isSelect = count == totalCount;
            }
            return isSelect;
        }

        private void setSelect(int startPage, int endPage, int currentPageSize, bool isSelect)
        {
            if (PageMinMap != null && startPage >= 0 && endPage >= startPage && currentPageSize >= MinPageSize)
            {
                // Maps the range to small pages as isSelect does and stops at the first key past
                // the map, so a range running past the data is cut short.
                int partalCount = currentPageSize / MinPageSize; //幾個MinPageSize等於1個currentPageSize
                int totalCount = (endPage - startPage + 1) * partalCount;
                int offset = startPage * partalCount;
                for (int i = 0; i < totalCount; i++)
                {
                    int page = i + offset;
                    if (PageMinMap.ContainsKey(page))
                    {
                        PageMinMap[page] = isSelect;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 同步更新分頁介面跟位址表，分頁大小變動時會同步更新
        /// </summary>
        /// <param name="dataSize"></param>
        /// <param name="currentPageSize"></param>
        private void updataPageView(int dataSize, int currentPageSize)
        {
            // Pages counted in words, e.g. 1024 bytes at size 128 give 4 pages starting at 0x0000,
            // 0x0080, 0x0100 and 0x0180.
            int pageCount = dataSize / currentPageSize / 2;
            int btn_width = 45;

            ObservableCollection<PageModel> temp_ItemsPages = new ObservableCollection<PageModel>();
            ObservableCollection<string> temp_ItemsPageAddres = new ObservableCollection<string>();
            ObservableCollection<DataSection> temp_dataSection = new ObservableCollection<DataSection>();

            for (int i = 0; i < pageCount; i++)
            {
                int nStartAddress = i * currentPageSize;
                int nEndAddress = nStartAddress + currentPageSize - 1;
                string nStartAddressShow = nStartAddress.ToString("X4");

                // Selection is read from PageMinMap, so it carries over between page sizes.
                bool isSel = isSelect(i, i, currentPageSize);
                temp_ItemsPages.Add(new PageModel()
                {
                    SectionIdex = temp_dataSection.Count,
                    nStartPage = i,
                    nEndPage = i,
                    Header = i.ToString(),
                    Tip = string.Format("0x{0}~0x{1}", nStartAddressShow, nEndAddress.ToString("X4")),
                    IsSelected = isSel,
                    BtnWidth = btn_width
                });

                temp_dataSection.Add(new DataSection()
                {
                    IsSelected = isSel,
                    dataColor = Brushes.Red,
                    nStartPage = i,
                    nEndPage = i,
                    nStartAddress = nStartAddress,
                    nEndAddress = nEndAddress
                });

                // One address label per four pages, matching four 45-wide buttons per row.
                if (i % 4 == 0)
                {
                    temp_ItemsPageAddres.Add(nStartAddressShow + ":");
                }
            }
            SelectPage = temp_dataSection;
            ItemsPages = temp_ItemsPages;
            ItemsPageAddres = temp_ItemsPageAddres;
        }

        /// <summary>
        /// Rebuilds at the newly chosen size from PageMinMap; e.g. with minimum 64, a selected
        /// 256-size page 0 shows as 128-size pages 0 and 1 selected. Does nothing in lock mode.
        /// </summary>
        public void PageSizeChange()
        {
            if (MTPData != null && PageMinMap != null && PageSizeIndex >= 0 && PageSizeIndex < PageSizes.Length)
            {
                updataPageView(MTPData.Length, PageSizes[PageSizeIndex]);
            }
        }

        private void setSelectAll(bool isSelect)
        {
            // ItemsPages is indexed in parallel with SelectPage; the bound check covers lock mode,
            // where second-group sections are in SelectPage but not in ItemsPages.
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
                foreach (PageModel item in Type31Pages)
                {
                    item.IsSelected = isSelect;
                }
            }

            if (PageMinMap != null)
            {
                // Passing MinPageSize makes each index one small page, so the call covers the
                // whole map.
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
        /// Called with the bound PageModel after its checkbox changes. Copies its state to the
        /// matching DataSection and, when there is no lock list, to the small pages under its range
        /// at the current size.
        /// </summary>
        public void PageIsChecked(object sender)
        {
            PageModel temp = sender as PageModel;
            if (temp != null && temp.SectionIdex >= 0 && temp.SectionIdex < SelectPage.Count)
            {
                SelectPage[temp.SectionIdex].IsSelected = temp.IsSelected;
                if (PageMinMap != null)
                {
                    setSelect(temp.nStartPage, temp.nEndPage, PageSizes[PageSizeIndex], temp.IsSelected);
                }
            }
        }

        /// <summary>
        /// Switches between the two groups of a lock list; the first ItemsPages button is hidden
        /// while the second group is shown.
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
        /// Results read by the caller after the dialog closes.
        /// </summary>
        public int newPageSize = 0;
        public string newRageSetting = "";
        /// <summary>
        /// Walks SelectPage in order. With a lock list, each selected section is written as its own
        /// start~end. Otherwise runs of adjacent selected pages merge in units of the current size,
        /// e.g. pages 1, 2 and 4 of 0..4 give "1~2,4~4".
        /// </summary>
        public void TryClsoe()
        {
            newPageSize = PageSizes[PageSizeIndex];
            List<string> setrageList = new List<string>();

            bool isLock = !string.IsNullOrEmpty(LockPartal);

            bool isHideRomData = false;
            bool checkMTPData = _tag.Equals("Program");
            int startPage = -1;
            for (int i = 0; i < SelectPage.Count; i++)
            {
                if (SelectPage[i].IsSelected)
                {
                    if (isLock)
                    {
                        setrageList.Add(string.Format("{0}~{1}", SelectPage[i].nStartPage, SelectPage[i].nEndPage));
                    }
                    else
                    {
                        if(startPage < 0)
                        {
                            startPage = i;
                        }

                        // Closes a run that reaches the last page, since no unselected page
                        // follows to end it.
                        if (i == SelectPage.Count -1)
                        {
                            setrageList.Add(string.Format("{0}~{1}", startPage, i));
                        }
                    }
                }
                else
                {
                    // For the "Program" tag, looks for any non-zero word in unselected sections,
                    // where word j is bytes 2j and 2j+1. The check stops at the first hit or at
                    // the end of the data.
                    if (checkMTPData && !isHideRomData)
                    {
                        for (int j = SelectPage[i].nStartAddress; j <= SelectPage[i].nEndAddress; j++)
                        {
                            int nAddress = j * 2 + 1;
                            if (_MTPData.Length > nAddress)
                            {
                                isHideRomData = _MTPData[nAddress - 1] != 0 || _MTPData[nAddress] != 0;
                                if (isHideRomData)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    if (!isLock)
                    {
                        if (startPage >= 0)
                        {
                            // The run ended on the page before this one.
                            setrageList.Add(string.Format("{0}~{1}", startPage, i - 1));
                        }
                        startPage = -1;
                    }
                }
            }

            newRageSetting = "";
            if (setrageList.Count > 0)
            {
                foreach (string item in setrageList)
                {
                    if (newRageSetting.Length > 0) newRageSetting += ",";
                    newRageSetting += item;
                }
            }

            // The warning does not stop the dialog from closing with DialogResult true.
            if (isHideRomData)
            {
                HandyControl.Controls.MessageBox.Show( Application.Current.MainWindow,"The range does not in program configuration has code", HOPE5000.Langs.Lang.Warning);
            }
            (base.GetView(null) as System.Windows.Window).DialogResult = true;
        }
    }
}
