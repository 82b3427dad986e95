/*
 * Backs a dialog where the user defines up to a fixed number of groups over a copy of a ROM or
 * data memory image. Each group has a start address, a pack length and, optionally, values loaded
 * from a text or binary file. The constructor copies the image twice and subscribes to the group
 * collection. Its CollectionChanged handler keeps each group's PropertyChanged wired, so a
 * CheckStatus change removes and renumbers groups, and GroupNum counts the free slots. PreloadFile
 * parses a file into 32-bit values and passes them to PreviewFile for trimming to a range.
 * TryClose checks every group and the combined preload size before closing the window with a true
 * result.
 */
using Caliburn.Micro;
using static HOPE5000.Core.ManagerType;
using HOPE5000.Langs;
using HOPE5000.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using UICoreFramework.Util;
using MessageBox = HandyControl.Controls.MessageBox;

namespace HOPE5000.ViewModels.HT8
{
    public class UserDefinedViewModel : Screen
    {
        /// <summary>
        /// Which memory the groups describe; the constructor replaces this default, and
        /// AddUserDefinedGroup stamps it on each new group as an Int32.
        /// </summary>
        private ROM_Index RomIndex = ROM_Index.emProgramROM_Index;
        /// <summary>
        /// Unchanged copy of the constructor's image; the emptiness checks read this one, so bytes
        /// written into MTPData never make an address look occupied.
        /// </summary>
        byte[] _HexData;
        bool _IsByte = true;
        string _Title;

        ObservableCollection<Syvadex.Controls.DataSection> _NewLockList;
        /// <summary>
        /// Upper bound on the number of groups in UseDefinedCollection; the constructor argument
        /// replaces the default of 3.
        /// </summary>
        int totalCount = 3;
        public string Title
        {
            get => _Title;
            set
            {
                _Title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }
        public bool IsByte
        {
            get => _IsByte;
            set
            {
                this._IsByte = value;
                NotifyOfPropertyChange(() => IsByte);
            }
        }

        public ObservableCollection<Syvadex.Controls.DataSection> NewLockList
        {
            get => _NewLockList;
            set
            {
                _NewLockList = value;
                NotifyOfPropertyChange(() => NewLockList);
            }
        }

        /// <summary>
        /// Working copy shown to the view; UpdateSeedToMTP writes into it in place.
        /// </summary>
        byte[] _MTPData;
        public byte[] MTPData
        {
            get => this._MTPData;
            set
            {
                this._MTPData = value;
                NotifyOfPropertyChange(() => MTPData);
            }
        }

        UInt32 _StartAddress;
        public UInt32 StartAddress
        {
            get => this._StartAddress;
            set
            {
                this._StartAddress = value;
                NotifyOfPropertyChange(() => StartAddress);
            }
        }

        bool _IsShowAllGroup;
        public bool IsShowAllGroup
        {
            get => this._IsShowAllGroup;
            set
            {
                _IsShowAllGroup = value;
                NotifyOfPropertyChange(() => IsShowAllGroup);
            }
        }

        bool _IsHideROMData;
        public bool IsHideROMData
        {
            get => _IsHideROMData;
            set
            {
                _IsHideROMData = value;
                NotifyOfPropertyChange(() => IsHideROMData);
            }
        }

        int _GroupNum;
        /// <summary>
        /// Free group slots, kept as totalCount minus the group count: the constructor sets it, and
        /// adding or deleting a group steps it by one. Reaching 0 sets IsShowAllGroup, e.g.
        /// totalCount 3 with three groups gives 0 and true.
        /// </summary>
        public int GroupNum
        {
            get => _GroupNum;
            set
            {
                _GroupNum = value;
                IsShowAllGroup = _GroupNum == 0 ? true : false;
                NotifyOfPropertyChange(() => GroupNum);
            }
        }

        BindableCollection<UserDefinedGroupModel> _UseDefinedCollection;
        /// <summary>
        /// The constructor stores the caller's collection itself, not a copy, so groups added or
        /// removed here are seen by the caller.
        /// </summary>
        public BindableCollection<UserDefinedGroupModel> UseDefinedCollection
        {
            get => _UseDefinedCollection;
            set
            {
                _UseDefinedCollection = value;
                NotifyOfPropertyChange(() => UseDefinedCollection);
            }
        }


        ObservableCollection<DataSection> _SelectPage;
        public ObservableCollection<DataSection> SelectPage
        {
            get => _SelectPage;
            set
            {
                _SelectPage = value;
                NotifyOfPropertyChange(() => SelectPage);
            }
        }

        SettingModel _Settings;

        /// <summary>
        /// The other memory's group list; TryClose adds its preload sizes to the total but does not
        /// run check() on its groups.
        /// </summary>
        private BindableCollection<UserDefinedGroupModel> OtherUSD;

        /// <summary>
        /// With null data nothing is assigned, so every field keeps its default, including a null
        /// UseDefinedCollection.
        /// </summary>
        public UserDefinedViewModel(byte[] data, ROM_Index dataType, BindableCollection<UserDefinedGroupModel> USD, BindableCollection<UserDefinedGroupModel> otherUSD, int totalCount, SettingModel s)
        {
            if (data != null)
            {
                _Settings = s;
                RomIndex = dataType;
                OtherUSD = otherUSD;
                // Two separate arrays are made, so the caller's array, the reference image in
                // _HexData and the editable MTPData never share storage.
                _HexData = new byte[data.Length];
                byte[] cloneCopy = new byte[data.Length];
                Array.Copy(data, _HexData, data.Length);
                Array.Copy(data, cloneCopy, data.Length);
                // Byte view is on only for emEEDataRom_Index; the title is "Program" only for
                // emProgramROM_Index and "Data" for any other index.
                IsByte = dataType == ROM_Index.emEEDataRom_Index ? true : false;
                MTPData = cloneCopy;
                Title = dataType == ROM_Index.emProgramROM_Index ? "Program" : "Data";

                UseDefinedCollection = USD;
                // The handler keeps subscriptions in step for groups added or removed later; the
                // loop below covers the groups already present.
                UseDefinedCollection.CollectionChanged += UseDefinedCollectionChanged;
                foreach (UserDefinedGroupModel item in USD)
                {
                    item.PropertyChanged += UserDefinedGroupModelPropertyChanged;
                }
                this.totalCount = totalCount;
                // E.g. totalCount 3 and one existing group give GroupNum 2.
                GroupNum = totalCount - USD.Count;
            }
        }

        public void AddUserDefinedGroup()
        {
            // Nothing happens once the limit is reached. A new group takes the next order number
            // and a start address of 256 per existing group, so with two groups present it gets
            // Order 3 and StartAddress 512. Adding it raises CollectionChanged, which subscribes
            // to it.
            if (UseDefinedCollection.Count < totalCount)
            {
                UserDefinedGroupModel temp = new UserDefinedGroupModel(_Settings)
                {
                    ROMIndex = (Int32)RomIndex,
                    Order = UseDefinedCollection.Count + 1,
                    StartAddress = UseDefinedCollection.Count * 256
                };
                UseDefinedCollection.Add(temp);
                GroupNum -= 1;
            }
        }

        /// <summary>
        /// Accepts any object and ignores anything that is not a UserDefinedGroupModel. Removing
        /// raises CollectionChanged, which unsubscribes the group, and the rest are renumbered 1..n
        /// in list order, e.g. deleting the second of three leaves orders 1 and 2.
        /// </summary>
        public void DeleteUserDefinedGroup(object obj)
        {
            UserDefinedGroupModel temp = obj as UserDefinedGroupModel;
            if (temp != null)
            {
                UseDefinedCollection.Remove(temp);
                GroupNum += 1;
                for (int i = 0; i < UseDefinedCollection.Count; i++)
                {
                    UseDefinedCollection[i].Order = i + 1;
                }

            }
        }

        /// <summary>
        /// Keeps PropertyChanged subscriptions matched to collection membership: removed groups are
        /// detached and added ones attached. Other actions, such as Reset or Replace, change no
        /// subscriptions here.
        /// </summary>
        private void UseDefinedCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Console.WriteLine("UseDefinedCollectionChanged...");
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {

                if (args.OldItems != null)
                {
                    foreach (UserDefinedGroupModel item in args.OldItems)
                    {
                        item.PropertyChanged -= UserDefinedGroupModelPropertyChanged;
                    }
                }
            }

            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                if (args.NewItems != null)
                {
                    foreach (UserDefinedGroupModel item in args.NewItems)
                    {
                        item.PropertyChanged += UserDefinedGroupModelPropertyChanged;
                    }
                }
            }
        }

        private void UserDefinedGroupModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine("UserDefinedGroupModelPropertyChanged...");
            UserDefinedGroupModel UDModel = sender as UserDefinedGroupModel;
            // Any CheckStatus change removes the group, whatever its new value; the removal also
            // unsubscribes it through UseDefinedCollectionChanged.
            if (e.PropertyName.Equals("CheckStatus"))
            {
                Console.WriteLine(UDModel.CheckStatus);
                UseDefinedCollection.Remove(UDModel);
                int order = 1;
                foreach (UserDefinedGroupModel item in UseDefinedCollection)
                {
                    // The handler is detached while Order is set, so the Order change notification
                    // does not re-enter this method; groups are renumbered from 1 in list order.
                    item.PropertyChanged -= UserDefinedGroupModelPropertyChanged;
                    item.Order = order;
                    item.PropertyChanged += UserDefinedGroupModelPropertyChanged;
                    order++;
                }

                GroupNum += 1;
            }

            if (e.PropertyName.Equals("StrStartAddress") || e.PropertyName.Equals("PackLengthSeletIndex"))
            {
                // The start address is doubled to get a byte offset into _HexData, as in
                // UpdateSeedToMTP, and PackLengthSeletIndex + 1 bytes are tested; an offset past
                // the array end throws IndexOutOfRangeException.
                IsIndexEmpty(UDModel.StartAddress * 2, UDModel.PackLengthSeletIndex + 1, _HexData);           //检查地址是否为空
            }
        }

        /// <summary>
        /// Builds the coloured sections for the view from a copy of the groups sorted by start
        /// address, leaving UseDefinedCollection's order alone. Each group yields a selected
        /// section in its RectangleColor from its start to start + PackLengthSeletIndex, preceded
        /// by an unselected blue gap section. Before the first group the gap is added only if that
        /// group starts above 0, e.g. a first group at 16 gives a gap 0..15.
        /// </summary>
        private void CalSectionPage()
        {

            if (UseDefinedCollection.Count == 0)
            {
                SelectPage = null;
                return;
            }

            List<UserDefinedGroupModel> temp = new List<UserDefinedGroupModel>(UseDefinedCollection.ToList());
            temp.Sort((UserDefinedGroupModel l, UserDefinedGroupModel r) => { return l.StartAddress.CompareTo(r.StartAddress); });

            ObservableCollection<DataSection> temp_color = new ObservableCollection<DataSection>();
            for (int i = 0; i < temp.Count; i++)
            {
                if (i == 0)
                {
                    if (temp[i].StartAddress > 0)
                    {
                        temp_color.Add(new DataSection { IsSelected = false, dataColor = System.Windows.Media.Brushes.Blue, nStartAddress = 0, nEndAddress = temp[i].StartAddress - 1 });
                    }
                    temp_color.Add(new DataSection { IsSelected = true, dataColor = temp[i].RectangleColor, nStartAddress = temp[i].StartAddress, nEndAddress = temp[i].StartAddress + temp[i].PackLengthSeletIndex });
                }
                else
                {
                    // E.g. groups at 0 and 256, each with PackLengthSeletIndex 3, give sections
                    // 0..3, then a gap 3..255, then 256..259.
                    temp_color.Add(new DataSection { IsSelected = false, dataColor = System.Windows.Media.Brushes.Blue, nStartAddress = temp[i - 1].StartAddress + temp[i].PackLengthSeletIndex, nEndAddress = temp[i].StartAddress - 1 });
                    temp_color.Add(new DataSection { IsSelected = true, dataColor = temp[i].RectangleColor, nStartAddress = temp[i].StartAddress, nEndAddress = temp[i].StartAddress + temp[i].PackLengthSeletIndex });
                }
            }
            SelectPage = temp_color;
        }

        /// <summary>
        /// Writes the low nLen bytes (at most 4) of nValue, in BitConverter's byte order, at byte
        /// offset nAddres * 2 of MTPData. It writes only when those bytes are all zero in _HexData,
        /// e.g. nAddres 3 with nLen 2 writes offsets 6 and 7. nValue is cast to uint first, so bits
        /// above 32 are dropped.
        /// </summary>
        void UpdateSeedToMTP(int nAddres, int nLen, long nValue)
        {
            if (!IsIndexEmpty(nAddres * 2, nLen, _HexData)) return; //有数据 无法输入
            byte[] cloneCopy = MTPData;
            // MTPData is cleared and then given the same array back, so bindings see a change
            // after the bytes are edited in place.
            MTPData = null;
            byte[] _temp = BitConverter.GetBytes((uint)nValue);
            Array.Copy(_temp, 0, cloneCopy, nAddres * 2, nLen > _temp.Length ? _temp.Length : nLen);
            MTPData = cloneCopy;
        }

        /// <summary>
        /// nEnd is used as a count: bytes bSource[nStart] through bSource[nStart + nEnd - 1] are
        /// tested. Returns true when all are zero, and also when the count is 0 or less.
        /// </summary>
        bool IsIndexEmpty(int nStart, int nEnd, byte[] bSource)
        {
            bool bRes = true;

            for (int i = 0; i < nEnd; i++)
                bRes &= bSource[i + nStart] == 0;

            return bRes;
        }

        public void PackLengthSeletChanged(object sender)
        {
        }

        /// <summary>
        /// Lets the user pick a .txt or .bin file for one group and parses it into at most
        /// UserDefinedGroupModel.maxDataSize 32-bit values. The values and path are stored on the
        /// group, then PreviewFile opens. The direct cast throws for an argument of another type; a
        /// null argument or a group not in the list does nothing.
        /// </summary>
        public void PreloadFile(object sender)
        {
            UserDefinedGroupModel model = (UserDefinedGroupModel)sender;
            int index = UseDefinedCollection.IndexOf(model);
            if (model != null && index >= 0)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = "Text File(*.txt)|*.txt|Binary File(*.BIN)|*.BIN";
                // Reopens the dialog in the folder of the group's previous file.
                if (!string.IsNullOrEmpty(model.FilePath))
                {
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(model.FilePath);
                }
                int aMaxSize = UserDefinedGroupModel.maxDataSize;
                bool? ok = openFileDialog.ShowDialog();
                if (ok == true)
                {
                    string filepath = openFileDialog.FileName;
                    string filepath_lower = filepath.ToLower();
                    // A non-ASCII character takes more than one UTF-8 byte, so this length test
                    // refuses those names. The 200 check limits the path length.
                    byte[] buf = System.Text.Encoding.UTF8.GetBytes(filepath);
                    if (buf.Length > filepath.Length)
                    {
                        MessageBox.Show(Lang.PreloadFileTip0);
                        return;
                    }
                    if (buf.Length > 200)
                    {
                        MessageBox.Show(Lang.PreloadFileTip1);
                        return;
                    }
                    List<UInt32> items = new List<uint>();
                    try
                    {
                        if (filepath_lower.EndsWith(".txt"))
                        {
                            // Text format: one value per non-blank line, taken from the first
                            // space-separated token; the line is lower-cased, so hex digits A-F
                            // are accepted too.
                            using (StreamReader sr = new StreamReader(filepath_lower))
                            {
                                String line;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    line = line.Trim().ToLower();
                                    if (line.Length > 0)
                                    {
                                        string[] s = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                        if (s.Length > 0)
                                        {
                                            string numStr = s[0];
                                            int numBase = 10;
                                            bool bOk = false;
                                            // The radix comes from the last character of the whole
                                            // trimmed line, not of the token: a line ending in h
                                            // is hex, one ending in b is binary, and the suffix is
                                            // stripped from the token if present. E.g. "1a h" and
                                            // "1ah" both read 26, and "101b" reads 5.
                                            if (line.EndsWith("h"))
                                            {
                                                numBase = 16;
                                                if (numStr.EndsWith("h"))
                                                {
                                                    numStr = numStr.Substring(0, numStr.Length - 1);
                                                }
                                                // Only the last 8 hex digits are kept, e.g.
                                                // 123456789h reads as 23456789h, so the value always
                                                // fits in 32 bits.
                                                if (numStr.Length > 8)
                                                {
                                                    numStr = numStr.Substring(numStr.Length - 8);
                                                }
                                                bOk = numStr.All(ch => (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f'));
                                            }
                                            else if (line.EndsWith("b"))
                                            {
                                                numBase = 2;
                                                if (numStr.EndsWith("b"))
                                                {
                                                    numStr = numStr.Substring(0, numStr.Length - 1);
                                                }
                                                // Likewise, only the last 32 binary digits are kept.
                                                if (numStr.Length > 32)
                                                {
                                                    numStr = numStr.Substring(numStr.Length - 32);
                                                }
                                                bOk = numStr.All(ch => (ch >= '0' && ch <= '1'));
                                            }
                                            else
                                            {
                                                // Decimal: a leading sign is dropped, so -5 reads as
                                                // 5, and only the last 10 digits are kept. A
                                                // 10-digit value above 4294967295 makes
                                                // Convert.ToUInt32 throw an overflow exception,
                                                // which is caught below.
                                                if (numStr.StartsWith("-") || numStr.StartsWith("+"))
                                                {
                                                    numStr = numStr.Substring(1);
                                                }
                                                if (numStr.Length > 10)
                                                {
                                                    numStr = numStr.Substring(numStr.Length - 10);
                                                }
                                                bOk = numStr.All(ch => (ch >= '0' && ch <= '9'));
                                            }
                                            // A token that fails the digit test or the conversion
                                            // is logged with its 1-based item number and still
                                            // stored as 0, so every non-blank line adds exactly
                                            // one item.
                                            UInt32 d = 0;
                                            string p = (items.Count + 1).ToString();
                                            try
                                            {
                                                if (bOk && numStr.Length > 0)
                                                {
                                                    d = Convert.ToUInt32(numStr, numBase);
                                                }
                                                else
                                                {
                                                    Console.WriteLine(p + ":\t无法识别");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Console.WriteLine(p + ":\t" + e.Message);
                                            }
                                            items.Add(d);
                                        }
                                    }
                                    // Reading stops once maxDataSize values are collected; the
                                    // test runs after every line, blank ones included.
                                    if (items.Count >= aMaxSize)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (filepath_lower.EndsWith(".bin"))
                        {
                            // Binary format: one Read call takes at most maxDataSize * 4 bytes,
                            // which are split into 32-bit values in BitConverter's byte order. A
                            // trailing partial group counts as one more value padded with the
                            // array's zero bytes, e.g. 10 bytes give 3 values, the last built from
                            // bytes 8 and 9 plus two zeros.
                            byte[] allBytes = new byte[aMaxSize * 4];
                            int allBytesLength = 0;
                            using (FileStream fs = File.OpenRead(filepath_lower))
                            {
                                allBytesLength = fs.Read(allBytes, 0, allBytes.Length);
                            }
                            int itemsCount = allBytesLength / 4;
                            if (allBytesLength % 4 > 0)
                            {
                                itemsCount += 1;
                            }
                            for (int itemsOffset = 0; itemsOffset < itemsCount; itemsOffset++)
                            {
                                items.Add(BitConverter.ToUInt32(allBytes, itemsOffset * 4));
                            }
                        }
                        // A file that yields no values leaves the group unchanged and shows
                        // PreloadFileTip2; any exception while reading shows PreloadFileTip3
                        // instead.
                        if (items.Count > 0)
                        {
                            UseDefinedCollection[index].preloadFileData = items;
                            UseDefinedCollection[index].FilePath = filepath;
                            this.PreviewFile(UseDefinedCollection[index]);
                        }
                        else
                        {
                            MessageBox.Show(Lang.PreloadFileTip2);
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Lang.PreloadFileTip3);
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows FilePreviewViewModel as a modal dialog over the top window, with the group's
        /// values and PackLength. When the dialog returns true, only the chosen 1-based inclusive
        /// Start..End range is kept. A group without a file path or loaded values is skipped.
        /// </summary>
        public void PreviewFile(object sender)
        {
            UserDefinedGroupModel model = (UserDefinedGroupModel)sender;
            int index = UseDefinedCollection.IndexOf(model);
            if (model != null && index >= 0 && !string.IsNullOrEmpty(model.FilePath) && model.preloadFileData.Count > 0)
            {
                dynamic settings = new ExpandoObject();
				settings.Title = Lang.CheckValue;
				settings.Owner = WindowEx.GetTopWindow();
				settings.ShowInTaskbar = false;
                FilePreviewViewModel viewModel = new FilePreviewViewModel();
                viewModel.init(model.PackLength, model.preloadFileData);
                if (IoC.Get<IWindowManager>().ShowDialog(viewModel, null, settings) == true)
                {
                    if (viewModel.Start >= 1 && viewModel.End <= model.preloadFileData.Count)
                    {
                        // E.g. 100 values with Start 11 and End 20 give new_count 10 and keep
                        // items 11 to 20 through GetRange(10, 10); a range covering every value
                        // leaves the list as it is.
                        int new_count = viewModel.End - viewModel.Start + 1;
                        if (new_count < model.preloadFileData.Count)
                        {
                            UseDefinedCollection[index].preloadFileData = model.preloadFileData.GetRange(viewModel.Start - 1, new_count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates before closing: each group in UseDefinedCollection runs check(), and any
        /// non-empty result is appended under a UserDefinedTip0 header numbered from 1. Groups with
        /// ActionIndex 1 in both this list and OtherUSD add preloadFileData.Count * PackLength to
        /// one shared total.
        /// </summary>
        public void TryClose()
        {
            string aCheckResult = "";
            int aPreloadLength = 0;
            BindableCollection<UserDefinedGroupModel>[] aUSDs = { UseDefinedCollection, OtherUSD };
            for (int i = 0; i < 2; i++)
            {
                BindableCollection<UserDefinedGroupModel> aUSD = aUSDs[i];
                if (aUSD != null)
                {
                    for (int j = 0; j < aUSD.Count; j++)
                    {
                        if (i == 0)
                        {
                            string aResult = aUSD[j].check();
                            if (aResult.Length > 0)
                            {
                                if (aCheckResult.Length > 0)
                                {
                                    aCheckResult += "\n";
                                }
                                aCheckResult += string.Format(Lang.UserDefinedTip0 + "\n", j + 1);
                                aCheckResult += aResult;
                            }
                        }
                        if (aUSD[j].ActionIndex == 1)
                        {
                            aPreloadLength += aUSD[j].preloadFileData.Count * aUSD[j].PackLength;
                        }
                    }
                }
            }
            // An excess over maxDataSize goes first in the message with the amount over, e.g. a
            // total of 1200 against a maximum of 1024 reports 176.
            if (aPreloadLength > UserDefinedGroupModel.maxDataSize)
            {
                aCheckResult = string.Format(Lang.UserDefinedTip1 + "\n", aPreloadLength - UserDefinedGroupModel.maxDataSize) + aCheckResult;
            }
            // With any error the message is shown and the dialog stays open; otherwise setting the
            // hosting Window's DialogResult to true closes it.
            if (aCheckResult.Length > 0)
            {
                MessageBox.Show(aCheckResult, "error");
            }
            else
            {
                (GetView() as Window).DialogResult = true;
            }
        }
    }
}
