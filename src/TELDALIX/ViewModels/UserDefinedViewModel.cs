/*
 * Backs a dialog where the user manages up to a fixed number of user-defined groups laid over a
 * copy of a ROM image. The constructor keeps two copies of the image. One is an untouched
 * snapshot, used to test whether a region is all zero. The other is a working copy that receives
 * each group's seed value. Events from the group collection and from each group are routed through
 * handlers that renumber groups, track free slots and rebuild the address-section list for the
 * view. Groups can load values from a text or binary file and trim them in a preview dialog.
 * Before the dialog closes with a true result, this ROM's groups are checked and the loaded data
 * of both ROMs is checked against a shared limit.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using UICoreFramework.Util;
using MessageBox = HandyControl.Controls.MessageBox;
using ROM_Index = TELDALIX.Core.ManagerType.ROM_Index;

namespace TELDALIX.ViewModels
{
    public class UserDefinedViewModel : Screen
    {
        private string _Title;
        /// <summary>
        /// Untouched snapshot of the image passed to the constructor; only read, through
        /// IsIndexEmpty, to decide whether a group's region is free for a seed.
        /// </summary>
        private byte[] _HexData = null;
        /// <summary>
        /// Which ROM this dialog edits; it is stamped onto new groups and chooses the title and
        /// IsByte.
        /// </summary>
        ROM_Index RomIndex = ROM_Index.emProgramROM_Index;
        private bool _IsByte = true;
        List<int> _LockList;
        byte[] _MTPData;
        private bool _IsShowAllGroup = false;
        private bool _IsHideROMData = false;
        /// <summary>
        /// Maximum number of groups; the constructor replaces this default of 3 with its argument.
        /// </summary>
        int totalCount = 3;
        /// <summary>
        /// Count of free group slots, that is totalCount minus the groups present.
        /// </summary>
        private int _GroupNum;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; NotifyOfPropertyChange(() => Title); }
        }

        public bool IsByte
        {
            get { return _IsByte; }
            set { _IsByte = value; NotifyOfPropertyChange(() => IsByte); }
        }

        public List<int> LockList
        {
            get { return _LockList; }
            set { _LockList = value; NotifyOfPropertyChange(() => LockList); }
        }

        /// <summary>
        /// Working copy of the image; seeds are written into this array in place.
        /// </summary>
        public byte[] MTPData
        {
            get { return _MTPData; }
            set { _MTPData = value; NotifyOfPropertyChange(() => MTPData); }
        }

        #region 用户提供及展示的数据
        public bool IsShowAllGroup
        {
            get { return _IsShowAllGroup; }
            set { _IsShowAllGroup = value; NotifyOfPropertyChange(() => IsShowAllGroup); }
        }


        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set { _IsHideROMData = value; NotifyOfPropertyChange(() => IsHideROMData); }
        }

        public int GroupNum
        {
            get
            {
                return _GroupNum;
            }

            set
            {
                _GroupNum = value;
                // No free slots left means the view shows all groups; e.g. totalCount 3 with 3
                // groups gives GroupNum 0 and IsShowAllGroup true.
                IsShowAllGroup = !(_GroupNum != 0);
                NotifyOfPropertyChange(() => GroupNum);
            }
        }

        BindableCollection<UserDefinedGroupModel> _UseDefinedCollection;

        public BindableCollection<UserDefinedGroupModel> UseDefinedCollection
        {
            get { return _UseDefinedCollection; }
            set { _UseDefinedCollection = value; NotifyOfPropertyChange(() => UseDefinedCollection); }
        }

        ObservableCollection<DataSection> _SelectPage;

        public ObservableCollection<DataSection> SelectPage
        {
            get { return _SelectPage; }
            set { _SelectPage = value; NotifyOfPropertyChange(() => SelectPage); }
        }

        #endregion

        /// <summary>
        /// With null data every field keeps its default and no handlers are attached.
        /// </summary>
        public UserDefinedViewModel(byte[] data, ROM_Index dataType, BindableCollection<UserDefinedGroupModel> USD, BindableCollection<UserDefinedGroupModel> otherUSD, int totalCount, SettingModel s)
        {
            if (data != null)
            {
                _Settings = s;
                RomIndex = dataType;
                OtherUSD = otherUSD;

                // Two separate copies, so writing seeds into MTPData never alters the snapshot
                // read by emptiness checks, nor the caller's array.
                _HexData = new byte[data.Length];
                byte[] NeweData = new byte[data.Length];
                Array.Copy(data, _HexData, data.Length);
                Array.Copy(data, NeweData, data.Length);

                IsByte = dataType == ROM_Index.emEEDataRom_Index;
                MTPData = NeweData;

                // Any ROM other than the program ROM is titled Data.
                Title = dataType == ROM_Index.emProgramROM_Index ? "Program" : "Data";
                UseDefinedCollection = USD;
                // Subscribing to the collection as well as to each existing item lets later
                // additions and removals attach or detach the per-item handler.
                USD.CollectionChanged += UseDefinedCollectionChanged;
                foreach (var item in USD)
                {
                    item.PropertyChanged += UserDefinedGroupModelPropertyChanged;
                }

                this.totalCount = totalCount;
                // E.g. totalCount 3 with 1 existing group leaves 2 free slots.
                GroupNum = totalCount - USD.Count;
            }
        }

        /// <summary>
        /// Appends a group only while a slot is free, giving it the next order number and a start
        /// address of 256 times the prior count; e.g. with two groups present the new one gets
        /// Order 3 and StartAddress 512. The section list is rebuilt even when the collection is
        /// full.
        /// </summary>
        public void AddUserDefinedGroup()
        {
            if (UseDefinedCollection.Count < totalCount)
            {
                UseDefinedCollection.Add(new UserDefinedGroupModel(_Settings) { ROMIndex = (int)RomIndex, Order = UseDefinedCollection.Count + 1, StartAddress = UseDefinedCollection.Count * 256 });
                GroupNum -= 1;
            }
            CalSectionPage();
        }

        /// <summary>
        /// Removes a group passed from the view, frees its slot and renumbers Order from 1 so
        /// numbers stay contiguous; a non-group argument does nothing.
        /// </summary>
        public void DeleteUserDefinedGroup(object obj)
        {
            if (obj is UserDefinedGroupModel model)
            {
                UseDefinedCollection.Remove(model);
                GroupNum += 1;
                for (int i = 0; i < UseDefinedCollection.Count; ++i)
                {
                    UseDefinedCollection[i].Order = i + 1;
                }
            }
        }

        /// <summary>
        /// Keeps the per-item PropertyChanged subscription in step with membership: removed items
        /// are detached so they no longer drive this view model, and added items are attached.
        /// </summary>
        void UseDefinedCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Console.WriteLine("UseDefinedCollectionChanged...");
            if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
            {
                foreach (var item in args.OldItems)
                {
                    var model = (UserDefinedGroupModel)item;
                    model.PropertyChanged -= UserDefinedGroupModelPropertyChanged;
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in args.NewItems)
                {
                    var model = (UserDefinedGroupModel)item;
                    model.PropertyChanged += UserDefinedGroupModelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Reacts to edits on a single group. A CheckStatus change removes that group, which also
        /// detaches this handler through the collection event, then renumbers the rest, frees a
        /// slot and rebuilds sections. StrStartAddress or PackLengthSeletIndex changes rebuild
        /// sections only if the group's region in the snapshot is all zero. A Seed change writes
        /// the seed into the working copy.
        /// </summary>
        void UserDefinedGroupModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine("UserDefinedGroupModelPropertyChanged...");
            var model = sender as UserDefinedGroupModel;
            if (e.PropertyName.Equals("CheckStatus"))
            {
                Console.WriteLine(model.CheckStatus);
                UseDefinedCollection.Remove(model);
                int index = 1;
                foreach (var item in UseDefinedCollection)
                {
                    // Detached while Order is assigned, so that property change does not re-enter
                    // this handler mid-loop.
                    item.PropertyChanged -= UserDefinedGroupModelPropertyChanged;
                    item.Order = index;
                    item.PropertyChanged += UserDefinedGroupModelPropertyChanged;
                    index++;
                }
                GroupNum += 1;
                CalSectionPage();
            }
            else if (e.PropertyName.Equals("StrStartAddress") || e.PropertyName.Equals("PackLengthSeletIndex"))
            {
                // StartAddress is doubled to give a byte offset, and the selection index plus one
                // gives the byte count checked; e.g. StartAddress 16 with index 1 checks bytes 32
                // and 33.
                if (IsIndexEmpty(model.StartAddress * 2, model.PackLengthSeletIndex + 1, _HexData))
                    CalSectionPage();
                else return;
            }
            else if (e.PropertyName.Equals("Seed"))
            {
                UpdateSeedToMTP(model.StartAddress, model.PackLengthSeletIndex + 1, model.Seed);
            }
        }

        /// <summary>
        /// Builds the ordered list of address sections the view draws. Groups are sorted by
        /// StartAddress on a copy, so the bound collection keeps its order. Each group yields a
        /// selected section in its own colour, preceded by an unselected blue gap section. An empty
        /// collection clears the list.
        /// </summary>
        private void CalSectionPage()
        {
            if (UseDefinedCollection.Count == 0)
            {
                SelectPage = null;
                return;
            }

            List<UserDefinedGroupModel> _ListDevice = new List<UserDefinedGroupModel>(UseDefinedCollection.ToList());

            _ListDevice.Sort((UserDefinedGroupModel l, UserDefinedGroupModel r) =>
            {
                return l.StartAddress.CompareTo(r.StartAddress);
            });

            ObservableCollection<DataSection> ObsDevice = new ObservableCollection<DataSection>();

            // Each group section ends at its StartAddress plus its PackLengthSeletIndex, e.g. 256
            // with index 3 spans 256 to 259. Each later gap runs from the previous group's
            // StartAddress plus the current group's index up to one below the current start.
            for (int i = 0; i < _ListDevice.Count; ++i)
            {
                if (i == 0) //排序后集合第一设备特殊处理
                {
                    // A leading gap is added only when the lowest group does not start at 0.
                    if (_ListDevice[i].StartAddress > 0)
                    {
                        ObsDevice.Add(new DataSection()
                        { IsSelected = false, dataColor = Brushes.Blue, nStartAddress = 0, nEndAddress = _ListDevice[i].StartAddress - 1 });
                    }
                    //起始地址所在地址段
                    ObsDevice.Add(new DataSection()
                    { IsSelected = true, dataColor = _ListDevice[i].RectangleColor, nStartAddress = _ListDevice[i].StartAddress, nEndAddress = _ListDevice[i].StartAddress + _ListDevice[i].PackLengthSeletIndex });

                }
                else
                {
                    //上一个地址结束+1到下一个起始地址-1段
                    ObsDevice.Add(new DataSection()
                    { IsSelected = false, dataColor = Brushes.Blue, nStartAddress = _ListDevice[i - 1].StartAddress + _ListDevice[i].PackLengthSeletIndex, nEndAddress = _ListDevice[i].StartAddress - 1 });
                    //当前地址段
                    ObsDevice.Add(new DataSection()
                    { IsSelected = true, dataColor = _ListDevice[i].RectangleColor, nStartAddress = _ListDevice[i].StartAddress, nEndAddress = _ListDevice[i].StartAddress + _ListDevice[i].PackLengthSeletIndex });
                }
            }


            // Assigning a new collection, rather than editing the old one, raises a single change
            // notification for the view.
            SelectPage = ObsDevice; //list排好序至页面排序
        }

        /// <summary>
        /// Writes the low 32 bits of a seed into the working copy at a byte offset of twice the
        /// address. At most four bytes are copied, in the platform's byte order (least significant
        /// first on little-endian machines); e.g. nLen 2 writes only the first two of those bytes.
        /// Nothing is written if the snapshot holds any non-zero byte in that range.
        /// </summary>
        void UpdateSeedToMTP(int nAddres, int nLen, long nValue)
        {
            if (!IsIndexEmpty(nAddres * 2, nLen, _HexData)) return;
            var arrayData = MTPData;
            // Clearing and then restoring the property makes bindings see a changed value even
            // though the same array is edited in place.
            MTPData = null;
            byte[] writeBuffer = BitConverter.GetBytes((uint)nValue);
            Array.Copy(writeBuffer, 0, arrayData, nAddres * 2, nLen > writeBuffer.Length ? writeBuffer.Length : nLen);
            MTPData = arrayData;
        }

        /// <summary>
        /// 判断指定地址内全是空的；返回值 true 都是0x00；返回值 false 表示有数值;
        /// </summary>
        private bool IsIndexEmpty(int nStart, int nEnd, byte[] bSource)
        {
            // Checks nEnd bytes starting at nStart, where nEnd is a count and not an end index.
            // Zero or negative counts return true, and a range outside the array throws.
            bool IsEA = true;
            for (int i = 0; i < nEnd; ++i)
            {
                IsEA &= (bSource[i + nStart] == 0);
            }
            return IsEA;
        }

        public void PackLengthSeletChanged(object sender)
        {
        }

        /// <summary>
        /// Lets the user pick a text or binary file for one group, parses it into at most
        /// maxDataSize 32-bit values, and hands them to PreviewFile for trimming.
        /// </summary>
        public void PreloadFile(object sender) //预先加载路径
        {
            // The cast throws for a non-group argument; null passes the cast, IndexOf then gives
            // -1, and nothing happens.
            UserDefinedGroupModel model = (UserDefinedGroupModel)sender;
            int index = UseDefinedCollection.IndexOf(model);
            if (model != null && index >= 0)
            {
                var ofd = new OpenFileDialog();
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;
                ofd.Multiselect = false;
                ofd.Filter = "Text File(*.txt)|*.txt|Binary File(*.BIN)|*.BIN";
                if (!string.IsNullOrEmpty(model.FilePath))
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(model.FilePath);
                }
                int maxLengh = UserDefinedGroupModel.maxDataSize;
                if (ofd.ShowDialog() == true)
                {
                    string filePath = ofd.FileName;
                    // The lowered path is used for the extension tests and is also passed to the
                    // readers.
                    string ext = filePath.ToLower();
                    byte[] bytes = Encoding.UTF8.GetBytes(filePath);
                    // Any non-ASCII character encodes to more than one UTF-8 byte, so a byte count
                    // above the character count detects it; paths over 200 bytes are refused next.
                    if (bytes.Length > filePath.Length)
                    {
                        MessageBox.Show(Lang.PreloadFileTip0);
                    }
                    else if (bytes.Length > 200)
                    {
                        MessageBox.Show(Lang.PreloadFileTip1);
                    }
                    else
                    {
                        var dataList = new List<uint>();
                        try
                        {
                            if (ext.EndsWith(".txt"))
                            {
                                using (var ss = new StreamReader(ext))
                                {
                                    string line;
                                    while ((line = ss.ReadLine()) != null)
                                    {
                                        line = line.Trim().ToLower();
                                        if (line.Length > 0)
                                        {
                                            var parts = line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                            if (parts.Length > 0)
                                            {
                                                // Only the first space-separated token is parsed,
                                                // but the base is chosen from the end of the whole
                                                // line: a trailing h means hexadecimal, b means
                                                // binary, otherwise decimal; e.g. 1a2bh gives 6699.
                                                var numStr = parts[0];
                                                int fromBase = 10;
                                                var match = false;
                                                if (line.EndsWith("h"))
                                                {
                                                    fromBase = 16;
                                                    if (numStr.EndsWith("h")) numStr = numStr.Substring(0, numStr.Length - 1);
                                                    // Only the last 8 hex digits are kept, so the value
                                                    // always fits 32 bits; e.g. 123456789h becomes
                                                    // 0x23456789.
                                                    if (numStr.Length > 8) numStr = numStr.Substring(numStr.Length - 8);
                                                    match = numStr.All(ch => (ch >= '0' && ch <= '9') ||
                                                                             (ch >= 'a' && ch <= 'f'));
                                                }
                                                else if (line.EndsWith("b"))
                                                {
                                                    fromBase = 2;
                                                    if (numStr.EndsWith("b")) numStr = numStr.Substring(0, numStr.Length - 1);
                                                    // Likewise, only the last 32 binary digits are kept.
                                                    if (numStr.Length > 32) numStr = numStr.Substring(numStr.Length - 32);
                                                    match = numStr.All(ch => ch >= '0' && ch <= '1');
                                                }
                                                else
                                                {
                                                    // A sign is dropped, so -5 is stored as 5; only the
                                                    // last 10 digits are kept, which can still exceed
                                                    // the 32-bit range.
                                                    if (numStr.StartsWith("-") || numStr.StartsWith("+"))
                                                    {
                                                        numStr = numStr.Substring(1);
                                                    }
                                                    if (numStr.Length > 10) numStr = numStr.Substring(numStr.Length - 10);
                                                    match = numStr.All(ch => ch >= '0' && ch <= '9');
                                                }

                                                uint num = 0;
                                                // Every non-empty line adds one entry. An
                                                // unrecognised or overflowing token, such as
                                                // 4294967296, logs its 1-based entry number and is
                                                // stored as 0, so later values keep their positions.
                                                var numStr2 = (dataList.Count + 1).ToString();
                                                try
                                                {
                                                    if (match && numStr.Length > 0)
                                                    {
                                                        num = Convert.ToUInt32(numStr, fromBase);
                                                    }
                                                    else
                                                    {
                                                        Console.WriteLine(numStr2 + ":\t无法识别");
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(numStr2 + ":\t" + ex.Message);
                                                }
                                                dataList.Add(num);
                                            }
                                        }

                                        // Reading stops once maxDataSize entries are collected.
                                        if (dataList.Count >= maxLengh)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (ext.EndsWith(".bin"))
                            {
                                // Reads at most four bytes per allowed entry in one Read call. A
                                // trailing partial word is padded with the buffer's zero bytes;
                                // e.g. 10 bytes read give 3 values, the last built from bytes 8
                                // and 9 plus two zeros.
                                int mHexx = maxLengh * 4;
                                var bData = new byte[mHexx];
                                var rLen = File.OpenRead(ext).Read(bData, 0, bData.Length);
                                var size = rLen / 4;
                                if ((rLen % 4) > 0) size += 1;
                                for (var i = 0; i < size; ++i)
                                {
                                    dataList.Add(BitConverter.ToUInt32(bData, i * 4));
                                }
                            }
                            // Data is stored on the group only when at least one value was parsed;
                            // any exception from reading or parsing shows a generic message
                            // instead.
                            if (dataList.Count > 0)
                            {
                                UseDefinedCollection[index].preloadFileData = dataList;
                                UseDefinedCollection[index].FilePath = filePath;
                                PreviewFile(UseDefinedCollection[index]);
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
        }

        /// <summary>
        /// Shows a modal preview of a group's loaded values and, when confirmed, keeps only the
        /// chosen 1-based inclusive Start to End range. E.g. Start 3 and End 10 of 20 values keeps
        /// items 3 to 10, via GetRange from index 2 with count 8. Choosing the whole list, or a
        /// range outside it, leaves the data unchanged.
        /// </summary>
        public void PreviewFile(object sender)
        {
            UserDefinedGroupModel model = (UserDefinedGroupModel)sender;
            int index = UseDefinedCollection.IndexOf(model);
            if (model != null && index >= 0 && !string.IsNullOrEmpty(model.FilePath) && model.preloadFileData.Count > 0)
            {
                // Window settings are passed as a dynamic object whose members the window manager
                // applies to the dialog window: title, owner and taskbar visibility.
                dynamic settings = new System.Dynamic.ExpandoObject();
                settings.Title = Langs.Lang.CheckValue;
                settings.Owner = WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;
                var viewModel = new FilePreviewViewModel();
                viewModel.init(model.PackLength, model.preloadFileData);
                if (Caliburn.Micro.IoC.Get<IWindowManager>().ShowDialog(viewModel, null, settings) == true)
                {
                    if (viewModel.Start >= 1 && viewModel.End <= model.preloadFileData.Count)
                    { //提取用户设定数据
                        var nlen = viewModel.End - viewModel.Start + 1;
                        if (nlen < model.preloadFileData.Count)
                        {
                            UseDefinedCollection[index].preloadFileData = model.preloadFileData.GetRange(viewModel.Start - 1, nlen);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups of the other ROM; they are not edited here, but their loaded data counts toward
        /// the shared size limit in TryClose.
        /// </summary>
        BindableCollection<UserDefinedGroupModel> OtherUSD;
        private SettingModel _Settings;
        /// <summary>
        /// Closes the dialog with a true result only when every group of this ROM passes its own
        /// check and the loaded data of both ROMs together fits maxDataSize. Otherwise all messages
        /// are shown at once and the dialog stays open.
        /// </summary>
        public void TryClose()
        {
            string strErr = "";
            int totalLen = 0;
            var list = new BindableCollection<UserDefinedGroupModel>[] { UseDefinedCollection, OtherUSD };
            for (var n = 0; n < list.Length; ++n)
            {
                var USD = list[n];
                if (USD != null)
                {
                    for (int i = 0; i < USD.Count; ++i)
                    {
                        // Only this ROM's groups are validated, with messages numbered by 1-based
                        // position.
                        if (n == 0)
                        {
                            var err = USD[i].check();
                            if (err.Length > 0)
                            {
                                if (strErr.Length > 0) strErr += "\n";
                                strErr = strErr + String.Format(Lang.UserDefinedTip0 + "\n", i + 1);
                                strErr += err;
                            }
                        }
                        // Groups whose ActionIndex is 1 use loaded file data; their size is the
                        // value count times PackLength, summed over both ROMs.
                        if (USD[i].ActionIndex == 1)
                        {
                            totalLen += USD[i].preloadFileData.Count * USD[i].PackLength;
                        }
                    }
                }
            }
            if (totalLen > UserDefinedGroupModel.maxDataSize)
            {
                // The overflow message is placed first and reports how far the total exceeds the
                // limit.
                strErr = String.Format(Lang.UserDefinedTip1 + "\n", totalLen - UserDefinedGroupModel.maxDataSize) + strErr;
            }

            // Setting DialogResult on the view window closes it and makes the caller's ShowDialog
            // return true.
            if (strErr.Length > 0)
            {
                MessageBox.Show(strErr, "error");
            }
            else
            {
                ((Window)GetView()).DialogResult = true;
            }
        }
    }
}
