/*
 * Backs a dialog where the user edits a bounded list of user-defined groups for one ROM area. In
 * it the user can load a text or binary value file into a group, trim it through a preview dialog,
 * and have everything validated before closing. The constructor takes the group list being edited,
 * a second list from another area and the slot limit. GroupNum tracks free slots and is kept in
 * step by adding and deleting groups. PreloadFile parses the chosen file into 32-bit values,
 * stores them on the group and then calls PreviewFile so the user can pick a subrange. TryClose
 * checks the edited groups and sums the preloaded size across both lists against
 * HT32UserDefinedGroupModel.maxDataSize, setting the window's DialogResult only when no message
 * was produced.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.ViewModels.HT8;
using Microsoft.Win32;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32UserDefinedViewModel : Screen
    {       
        #region 元属性

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; NotifyOfPropertyChange(() => Title); }
        }

        private byte[] _MTPData;
        public byte[] MTPData
        {
            get { return _MTPData; }
            set { _MTPData = value; NotifyOfPropertyChange(() => MTPData); }
        }

        private uint _DataStartAddress;
        public uint DataStartAddress
        {
            get { return _DataStartAddress; }
            set { _DataStartAddress = value; NotifyOfPropertyChange(() => DataStartAddress); }
        }
        private bool _IsShowAllGroup = false;
        public bool IsShowAllGroup
        {
            get { return _IsShowAllGroup; }
            set { _IsShowAllGroup = value; NotifyOfPropertyChange(() => IsShowAllGroup); }
        }

        /// <summary>
        /// Count of group slots still free. IsShowAllGroup becomes true exactly when this reaches
        /// 0, for example when totalCount is 3 and three groups exist.
        /// </summary>
        private int _GroupNum = 0;
        public int GroupNum
        {
            get { return _GroupNum; }
            set
            {
                _GroupNum = value;
                IsShowAllGroup = (_GroupNum == 0 ? true : false);
                NotifyOfPropertyChange(() => GroupNum);
            }
        }

        private BindableCollection<HT32UserDefinedGroupModel> _UseDefinedCollection;
        public BindableCollection<HT32UserDefinedGroupModel> UseDefinedCollection
        {
            get { return _UseDefinedCollection; }
            set { _UseDefinedCollection = value; NotifyOfPropertyChange(() => UseDefinedCollection); }
        }

        #endregion

        #region 字段
        /// <summary>
        /// Slot limit; the constructor replaces this default with its argument.
        /// </summary>
        private int totalCount = 3;
        /// <summary>
        /// Groups of the other area. TryClose counts their preloaded size toward the shared limit
        /// but does not run check() on them.
        /// </summary>
        private BindableCollection<HT32UserDefinedGroupModel> OtherUSD;

        /// <summary>
        /// Base address for new groups. AddUserDefinedGroup offsets each new group from it by 256
        /// per existing group, so it must be set before groups are added.
        /// </summary>
        public uint RomStartAddress;
        #endregion

        public HT32UserDefinedViewModel(BindableCollection<HT32UserDefinedGroupModel> USD, BindableCollection<HT32UserDefinedGroupModel> otherUSD, int totalCount)
        {          
            OtherUSD = otherUSD;
            UseDefinedCollection = USD;

            this.totalCount = totalCount;
            // Example: totalCount 3 with two existing groups gives GroupNum 1.
            GroupNum = totalCount - USD.Count;            
        }

        /// <summary>
        /// Appends a group only while a slot is free. A Title of "Data" selects the Data ROM index
        /// and any other title selects Program. MTPData must already be set, since its length is
        /// passed to the new group.
        /// </summary>
        public void AddUserDefinedGroup()
        {
            if (UseDefinedCollection.Count < totalCount)
            {
                HOPE5000.Core.ManagerType.ROM_Index index = ("Data" == Title ? HOPE5000.Core.ManagerType.ROM_Index.Data : HOPE5000.Core.ManagerType.ROM_Index.Program);
                // Order and StartAddress read Count before Add runs. With RomStartAddress 0x1000
                // and two groups, the new one gets Order 3 and StartAddress 0x1000 + 2 × 256 =
                // 0x1200.
                UseDefinedCollection.Add(new HT32UserDefinedGroupModel((byte)(8), (uint)MTPData.Length, RomStartAddress)
                {
                    ROMIndex = (int)index,
                    Order = UseDefinedCollection.Count + 1,
                    StartAddress = (UseDefinedCollection.Count * 256 + (int)RomStartAddress),
                });
                GroupNum--;
            }
        }

        /// <summary>
        /// Removes a group, frees a slot and renumbers Order 1..n in list order, while the
        /// remaining groups keep their StartAddress values. Arguments that are not a group are
        /// ignored.
        /// </summary>
        public void DeleteUserDefinedGroup(object obj)
        {
            HT32UserDefinedGroupModel userDefined = obj as HT32UserDefinedGroupModel;
            if (userDefined != null)
            {
                UseDefinedCollection.Remove(userDefined);
                GroupNum++;

                for (int i = 0; i < UseDefinedCollection.Count; i++)
                {
                    UseDefinedCollection[i].Order = i + 1;
                }
            }
        }

        /// <summary>
        /// Lets the user pick a .txt or .bin file for a group already in the list and reads at most
        /// maxDataSize 32-bit values from it. The values and the file path are stored on the group
        /// and the preview opens. Any exception while reading shows PreloadFileTip3.
        /// </summary>
        public void PreloadFile(object sender)
        {
            HT32UserDefinedGroupModel userDefined = ((HT32UserDefinedGroupModel)sender);
            int idx = UseDefinedCollection.IndexOf(userDefined);

            if (userDefined != null && idx >= 0)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.Multiselect = false;
                dlg.Filter = "Text File(*.txt)|*.txt|Binary File(*.BIN)|*.BIN";
                if (!string.IsNullOrEmpty(userDefined.FilePath))
                {
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(userDefined.FilePath);
                }
                int lineMaxCount = HT32UserDefinedGroupModel.maxDataSize;

                if (dlg.ShowDialog() == true)
                {
                    string filePath = dlg.FileName;
                    // The lowercased copy is used both for the extension checks and to open the
                    // file, while the original-case path is what gets stored on the group.
                    string _filePath = filePath.ToLower();

                    byte[] fBytes = Encoding.UTF8.GetBytes(filePath);
                    // UTF-8 needs more bytes than characters only when the path contains a
                    // non-ASCII character, so such paths are rejected. The 200 limit that follows
                    // is therefore a byte count.
                    if (fBytes.Length > filePath.Length)
                    {
                        MessageBox.Show(Lang.PreloadFileTip0);
                        return;
                    }
                    if (fBytes.Length > 200)
                    {
                        MessageBox.Show(Lang.PreloadFileTip1);
                        return;
                    }

                    List<uint> data = new List<uint>();
                    try
                    {
                        if (_filePath.EndsWith(".txt"))
                        {
                            using (StreamReader reader = new StreamReader(_filePath))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    line = line.Trim().ToLower();
                                    if (line.Length > 0)
                                    {
                                        string[] lData = line.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                        if (lData.Length > 0)
                                        {
                                            string dStr = lData[0];
                                            int fromBase = 10;
                                            bool isNumeric = false;

                                            // The base is chosen from the end of the whole line,
                                            // not the token. So "12 each" ends in h and "12" is
                                            // read as hex 0x12 = 18, while a plain "ab" ends in b
                                            // and is tried as binary.
                                            if (line.EndsWith("h"))
                                            { // 検査編碼:16進制
                                                fromBase = 16;
                                                if (dStr.EndsWith("h"))
                                                {
                                                    dStr = dStr.Substring(0, dStr.Length - 1);
                                                }
                                                // Only the last 8 hex digits count, so "1a2b3c4d5eh"
                                                // is read as "2b3c4d5e".
                                                if (dStr.Length > 8)
                                                { // 若資料大於8碼: 擷取後8碼做有效判斷
                                                    dStr = dStr.Substring(dStr.Length - 8);
                                                }
                                                isNumeric = dStr.All(ch => ch >= '0' && ch <= '9' || ch >= 'a' && ch <= 'f');
                                            }
                                            else if (line.EndsWith("b"))
                                            { // 檢查編碼:2進制
                                                fromBase = 2;
                                                if (dStr.EndsWith("b"))
                                                {
                                                    dStr = dStr.Substring(0, dStr.Length - 1);
                                                }
                                                if (dStr.Length > 32)
                                                { // 若資料大於32碼: 擷取後32碼做有效判斷
                                                    dStr = dStr.Substring(dStr.Length - 32);
                                                }
                                                isNumeric = dStr.All(ch => ch >= '0' && ch <= '1');
                                            }
                                            else
                                            { // 默認:10進制
                                                // Signs are dropped, so "-5" yields 5. Keeping the
                                                // last 10 digits can still exceed the uint range
                                                // (for example 9999999999), which makes Convert
                                                // throw; that is caught below.
                                                if (dStr.StartsWith("-") || dStr.StartsWith("+"))
                                                {
                                                    dStr = dStr.Substring(1);
                                                }
                                                if (dStr.Length > 10)
                                                { // 若資料大於10碼: 擷取後10碼做有效判斷
                                                    dStr = dStr.Substring(dStr.Length - 10);
                                                }
                                                isNumeric = dStr.All(ch => ch >= '0' && ch <= '9');
                                            }

                                            // Unreadable or overflowing entries are still added as
                                            // 0, so each value stays at its line's position.
                                            // numStr is that 1-based position, used in the console
                                            // log.
                                            uint dVal = 0;
                                            string numStr = (data.Count + 1) + "";
                                            try
                                            {
                                                if (isNumeric && dStr.Length > 0)
                                                {
                                                    dVal = Convert.ToUInt32(dStr, fromBase);
                                                }
                                                else
                                                {
                                                    Console.WriteLine(numStr + ":\t无法识别");
                                                }
                                            }
                                            catch (Exception e1)
                                            {
                                                Console.WriteLine(numStr + ":\t" + e1.StackTrace);
                                            }

                                            data.Add(dVal);
                                        }

                                    }

                                    // Checked after every line, blank ones included, so reading
                                    // stops as soon as maxDataSize values have been collected.
                                    if (data.Count >= lineMaxCount)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        if (_filePath.EndsWith(".bin"))
                        {
                            // One Read of up to maxDataSize × 4 bytes. A trailing partial word
                            // still counts, and because the buffer starts zeroed its missing bytes
                            // read as 0; for example, 6 bytes give 2 values. BitConverter uses
                            // machine byte order, which is little-endian on x86/x64.
                            int byteSize = lineMaxCount * 4;
                            byte[] mBytes = new byte[byteSize];
                            int readSize;
                            using (FileStream stream = File.OpenRead(_filePath))
                            {
                                readSize = stream.Read(mBytes, 0, mBytes.Length);
                            }
                            int dataSize = readSize / 4;
                            if ((readSize % 4) > 0)
                            {
                                dataSize++;
                            }
                            for (int i = 0; i < dataSize; i++)
                            {
                                data.Add(BitConverter.ToUInt32(mBytes, i * 4));
                            }
                        }

                        // An empty result, such as a text file holding only blank lines, leaves
                        // the group unchanged.
                        if (data.Count > 0)
                        {
                            UseDefinedCollection[idx].preloadFileData = data;
                            UseDefinedCollection[idx].FilePath = filePath;
                            PreviewFile(UseDefinedCollection[idx]);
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
        /// Shows FilePreviewViewModel as a modal dialog over the top window, for a group that has a
        /// path and loaded values. On OK, vm.Start and vm.End are 1-based inclusive positions and
        /// the data is narrowed to them; for example, 100 values with Start 11 and End 20 give
        /// GetRange(10, 10). A range covering everything, or one out of bounds, keeps the data as
        /// it is.
        /// </summary>
        public void PreviewFile(object sender)
        {
            HT32UserDefinedGroupModel userDefined = ((HT32UserDefinedGroupModel)sender);
            int idx = UseDefinedCollection.IndexOf(userDefined);
            if (userDefined != null && idx >= 0 && !string.IsNullOrEmpty(userDefined.FilePath) && userDefined.preloadFileData.Count > 0)
            {
                // Caliburn's window manager applies these ExpandoObject members to the matching
                // properties of the window it creates.
                dynamic settings = new ExpandoObject();
                settings.Title = Lang.CheckValue;
                settings.Owner = WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;

                FilePreviewViewModel vm = new FilePreviewViewModel();
                vm.init(userDefined.PackLength, userDefined.preloadFileData);
                if (true == IoC.Get<IWindowManager>().ShowDialog(vm, null, settings))
                {
                    if (vm.Start >= 1 && vm.End <= userDefined.preloadFileData.Count)
                    {
                        int size = vm.End - vm.Start + 1;
                        if (size < userDefined.preloadFileData.Count)
                        {
                            UseDefinedCollection[idx].preloadFileData = userDefined.preloadFileData.GetRange(vm.Start - 1, size);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates before closing. Messages from check() for this dialog's groups are gathered
        /// under 1-based group numbers. Groups in both lists whose ActionIndex is 1 add entries ×
        /// PackLength to a shared total.
        /// </summary>
        public void TryClose()
        {
            string Tips = "";
            int totalPreloadCount = 0;
            BindableCollection<HT32UserDefinedGroupModel>[] collections = { UseDefinedCollection, OtherUSD };
            for (int c = 0; c < collections.Length; c++)
            {
                BindableCollection<HT32UserDefinedGroupModel> collection = collections[c];
                if (collection != null)
                {
                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (c == 0)
                        {
                            string tips = collection[i].check();
                            if (tips.Length > 0)
                            {
                                if (Tips.Length > 0)
                                {
                                    Tips += "\n";
                                }
                                Tips += string.Format(Lang.UserDefinedTip0 + "\n", (i + 1));
                                Tips += tips;
                            }
                        }

                        if (collection[i].ActionIndex == 1)
                        {
                            totalPreloadCount += collection[i].preloadFileData.Count * collection[i].PackLength;
                        }
                    }
                }
            }
            // The overflow message goes first and reports the excess. For example, with a limit of
            // 512, groups of 300 values × PackLength 2 and 100 × 1 total 700, so 188 is reported.
            if (totalPreloadCount > HT32UserDefinedGroupModel.maxDataSize)
            {
                Tips = string.Format(Lang.UserDefinedTip1 + "\n", (totalPreloadCount - HT32UserDefinedGroupModel.maxDataSize)) + Tips;
            }

            // Setting DialogResult on a modally shown window closes it with a true result;
            // otherwise the dialog stays open and shows the collected messages.
            if (Tips.Length > 0)
            {
                MessageBox.Show(Tips, "error");
            }
            else
            {
                (GetView() as System.Windows.Window).DialogResult = true;
            }
        }
    }
}
