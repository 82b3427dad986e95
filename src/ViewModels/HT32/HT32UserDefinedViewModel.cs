/*
 * Holds a Caliburn.Micro dialog screen that edits a list of user-defined groups, capped at a slot
 * count given by the caller, and loads preload data into them. GroupNum tracks how many slots
 * remain: adding a group lowers it, deleting raises it, and both keep the groups' Order values
 * numbered from 1. PreloadFile parses a .txt or .bin file into 32-bit values and passes them
 * straight to PreviewFile, where the user can cut the values down to a sub-range. TryClose checks
 * this dialog's groups and the combined preload size of both collections. It closes the window
 * with a true result only when nothing is wrong.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HOPE5000.Model;
using System.Windows;
using Microsoft.Win32;
using UICoreFramework.Util;
using System.Dynamic;
using HOPE5000.Langs;
using HOPE5000.Core;
using HOPE5000.ViewModels.HT8;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32UserDefinedViewModel : Screen
    {
        #region Properties

        string _Title;
        public string Title
        {
            get => _Title;
            set
            {
                _Title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        byte[] _MTPData;
        public byte[] MTPData
        {
            get => _MTPData;
            set
            {
                _MTPData = value;
                NotifyOfPropertyChange(() => MTPData);
            }
        }

        uint _DataStartAddress;
        public uint DataStartAddress
        {
            get => _DataStartAddress;
            set
            {
                _DataStartAddress = value;
                NotifyOfPropertyChange(() => DataStartAddress);
            }
        }

        bool _IsShowAllGroup;
        public bool IsShowAllGroup
        {
            get => _IsShowAllGroup;
            set
            {
                _IsShowAllGroup = value;
                NotifyOfPropertyChange(() => IsShowAllGroup);
            }
        }

        int _GroupNum;
        public int GroupNum
        {
            get => _GroupNum;
            set
            {
                _GroupNum = value;
                // IsShowAllGroup becomes true exactly when no free slots are left (GroupNum 0), so
                // every assignment to GroupNum keeps the two in step.
                IsShowAllGroup = _GroupNum == 0 ? true : false;
                NotifyOfPropertyChange(() => GroupNum);
            }
        }



        BindableCollection<HT32UserDefinedGroupModel> _UseDefinedCollection;
        public BindableCollection<HT32UserDefinedGroupModel> UseDefinedCollection
        {
            get => _UseDefinedCollection;
            set
            {
                _UseDefinedCollection = value;
                NotifyOfPropertyChange(() => UseDefinedCollection);
            }
        }

        #endregion Properties


        /// <summary>
        /// This default is always replaced by the constructor's totalCount argument.
        /// </summary>
        int totalCount = 3;
        /// <summary>
        /// Holds the other group collection. It is only read by TryClose, to add its groups to the
        /// total preload size, and its groups are not validated here.
        /// </summary>
        BindableCollection<HT32UserDefinedGroupModel> OtherUSD;

        public HT32UserDefinedViewModel(BindableCollection<HT32UserDefinedGroupModel> USD, BindableCollection<HT32UserDefinedGroupModel> otherUSD, int totalCount)
        {
            OtherUSD = otherUSD;
            UseDefinedCollection = USD;
            this.totalCount = totalCount;

            // Remaining free slots. For example, totalCount 3 with one existing group gives
            // GroupNum 2.
            GroupNum = totalCount - USD.Count;
        }

        /// <summary>
        /// Base address for new groups. Set it before AddUserDefinedGroup is called. Unlike the
        /// properties, it raises no change notification.
        /// </summary>
        public uint RomStartAddress;

        /// <summary>
        /// MTPData must be set before this runs, since its length goes into the new group.
        /// </summary>
        public void AddUserDefinedGroup()
        {
            if (UseDefinedCollection.Count < this.totalCount)
            {
                // A Title of exactly "Data" puts the new group in the EE data ROM; any other title
                // puts it in the program ROM.
                ManagerType.ROM_Index romIndex = "Data" == Title ? ManagerType.ROM_Index.emEEDataRom_Index : ManagerType.ROM_Index.emProgramROM_Index;
                // Order and StartAddress read Count before the group is added, so groups sit 256
                // apart from RomStartAddress. For example, with a base of 0x1000 and two existing
                // groups, the new group gets Order 3 and start 0x1200.
                UseDefinedCollection.Add(new HT32UserDefinedGroupModel(8, (uint)MTPData.Length, RomStartAddress)
                {
                    ROMIndex = (int)romIndex,
                    Order = UseDefinedCollection.Count + 1,
                    StartAddress = UseDefinedCollection.Count * 256 + (int)RomStartAddress,
                });
                GroupNum--;
            }
        }

        /// <summary>
        /// Removing a group frees a slot and renumbers the remaining groups 1..n, so Order has no
        /// gaps.
        /// </summary>
        public void DeleteUserDefinedGroup(object obj)
        {
            if (obj is HT32UserDefinedGroupModel)
            {
                UseDefinedCollection.Remove(obj as HT32UserDefinedGroupModel);
                GroupNum++;
                for (int i = 0; i < UseDefinedCollection.Count; i++)
                {
                    UseDefinedCollection[i].Order = i + 1;
                }
            }
        }

        public void PreloadFile(object sender)
        {
            // A non-null sender of any other type throws here. A group that isn't in the
            // collection fails the index check and nothing happens.
            HT32UserDefinedGroupModel hT32UserDefinedGroupModel = (HT32UserDefinedGroupModel)sender;
            int index = UseDefinedCollection.IndexOf(hT32UserDefinedGroupModel);
            if (hT32UserDefinedGroupModel != null && index >= 0)
            {
                var dialog = new OpenFileDialog();
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                dialog.Multiselect = false;
                dialog.Filter = "Text File(*.txt)|*.txt|Binary File(*.BIN)|*.BIN";
                // Opens the dialog in the folder of the group's previous file.
                if (!string.IsNullOrEmpty(hT32UserDefinedGroupModel.FilePath))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(hT32UserDefinedGroupModel.FilePath);
                }
                // Caps how many 32-bit values are read from either file type.
                var maxCount = HT32UserDefinedGroupModel.maxDataSize;

                if (dialog.ShowDialog() == true)
                {
                    string filePath = dialog.FileName;
                    string filePathL = filePath.ToLower();
                    var temp = Encoding.UTF8.GetBytes(filePath);
                    // UTF-8 produces more bytes than characters only when the path has a non-ASCII
                    // character, so such paths are rejected. Paths over 200 bytes are rejected
                    // next.
                    if (temp.Length > filePath.Length)
                    {
                        HandyControl.Controls.MessageBox.Show(Lang.PreloadFileTip0);
                        return;
                    }
                    if (temp.Length > 200)
                    {
                        HandyControl.Controls.MessageBox.Show(Lang.PreloadFileTip1);
                        return;
                    };

                    List<uint> fileData = new List<uint>();
                    try
                    {
                        if (filePathL.EndsWith(".txt"))
                        {
                            using (StreamReader sr = new StreamReader(filePathL))
                            {
                                string line;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    line = line.Trim().ToLower();
                                    if (line.Length > 0)
                                    {
                                        // Only the first space-separated token of a line is used.
                                        // The radix, however, is chosen by how the whole line
                                        // ends, so "12 34h" parses "12" as hex, giving 18.
                                        var splitStr = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                                        if (splitStr.Length > 0)
                                        {
                                            var str = splitStr[0];
                                            var fromBase = 10;
                                            bool check = false;
                                            // A hex token keeps only its last 8 digits. For
                                            // example, "123456789abch" becomes "456789ab".
                                            if (line.EndsWith("h"))
                                            {
                                                fromBase = 16;

                                                if (str.EndsWith("h"))
                                                {
                                                    str = str.Substring(0, str.Length - 1);
                                                }
                                                if (str.Length > 8)
                                                {
                                                    str = str.Substring(str.Length - 8);
                                                }

                                                check = str.All(ch => (ch >= '0' && ch <= '9' || ch >= 'a' && ch <= 'f'));
                                            }
                                            else if (line.EndsWith("b"))
                                            {
                                                fromBase = 2;

                                                if (str.EndsWith("b"))
                                                {
                                                    str = str.Substring(0, str.Length - 1);
                                                }
                                                if (str.Length > 32)
                                                {
                                                    str = str.Substring(str.Length - 32);
                                                }

                                                check = str.All(ch => (ch == '0' || ch == '1'));
                                            }
                                            else
                                            {
                                                // A decimal token drops a leading sign, so "-5"
                                                // reads as 5, and keeps its last 10 digits. Ten
                                                // digits can exceed uint.MaxValue: "9999999999"
                                                // makes Convert throw, the catch below logs it, and
                                                // the value stays 0.
                                                if (str.StartsWith("-") || str.StartsWith("+"))
                                                {
                                                    str = str.Substring(1);
                                                }
                                                if (str.Length > 10)
                                                {
                                                    str = str.Substring(str.Length - 10);
                                                }

                                                check = str.All(ch => (ch >= '0' && ch <= '9'));
                                            }
                                            var result = (uint)0;
                                            var curCountStr = (fileData.Count + 1).ToString();
                                            try
                                            {
                                                if (check && str.Length > 0)
                                                {
                                                    result = Convert.ToUInt32(str, fromBase);
                                                }
                                                else
                                                {
                                                    Console.WriteLine(curCountStr + ":\t" + "无法识别");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Console.WriteLine(curCountStr + ":\t" + e.StackTrace);
                                            }
                                            // An unrecognized or failed token still adds 0, so
                                            // every non-empty line yields exactly one value.
                                            fileData.Add(result);
                                        }
                                    }

                                    // Stops reading once maxCount values have been collected.
                                    if (fileData.Count >= maxCount)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (filePathL.EndsWith(".bin"))
                        {
                            // Bytes beyond maxCount*4 are never read, so a longer file is cut off.
                            var maxlength = (int)maxCount * 4;
                            byte[] data = new byte[maxlength];
                            int readlength;
                            using (FileStream stream = File.OpenRead(filePathL))
                            {
                                readlength = stream.Read(data, 0, data.Length);
                            }
                            // A trailing partial dword is rounded up, and the unread bytes of the
                            // fresh buffer are zero. For example, 10 bytes read gives 3 values,
                            // the last built from bytes 8 and 9 plus two zero bytes. A remainder
                            // can only occur when fewer than maxlength bytes were read, so
                            // ToUInt32 stays inside the buffer. BitConverter uses machine byte
                            // order.
                            int dwordCount = readlength / 4;
                            if (readlength % 4 > 0)
                            {
                                dwordCount += 1;
                            }
                            for (int i = 0; i < dwordCount; i++)
                            {
                                fileData.Add(BitConverter.ToUInt32(data, i * 4));
                            }
                        }
                        // The group keeps the path in its original case, and the preview opens at
                        // once so the user can trim the range.
                        if (fileData.Count > 0)
                        {
                            UseDefinedCollection[index].preloadFileData = fileData;
                            UseDefinedCollection[index].FilePath = filePath;
                            PreviewFile(UseDefinedCollection[index]);
                        }
                        else
                        {
                            HandyControl.Controls.MessageBox.Show(Lang.PreloadFileTip2);
                        }

                    }
                    catch (Exception)
                    {
                        // Any failure to open or read the file ends up here. Per-token parse
                        // errors are already caught above and do not reach this handler.
                        HandyControl.Controls.MessageBox.Show(Lang.PreloadFileTip3);
                    }


                }
            }
        }

        /// <summary>
        /// Runs only for a group in this collection that has a file path and at least one loaded
        /// value.
        /// </summary>
        public void PreviewFile(object sender)
        {
            HT32UserDefinedGroupModel hT32UserDefinedGroupModel = (HT32UserDefinedGroupModel)sender;
            int index = UseDefinedCollection.IndexOf(hT32UserDefinedGroupModel);
            if (hT32UserDefinedGroupModel != null && index >= 0 && !string.IsNullOrEmpty(hT32UserDefinedGroupModel.FilePath) && hT32UserDefinedGroupModel.preloadFileData.Count > 0)
            {
                // Window settings for the preview dialog: it is owned by the current top window
                // and stays out of the taskbar.
                dynamic settings = new ExpandoObject();
                settings.Title = Lang.CheckValue;
                settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;
                var filePreviewModel = new FilePreviewViewModel();
                filePreviewModel.init(hT32UserDefinedGroupModel.PackLength, hT32UserDefinedGroupModel.preloadFileData);
                // Start and End are 1-based and inclusive. The selection is applied only when the
                // dialog returns true and the range lies within the data.
                if (IoC.Get<IWindowManager>().ShowDialog(filePreviewModel, null, settings) == true && filePreviewModel.Start >= 1 && filePreviewModel.End <= hT32UserDefinedGroupModel.preloadFileData.Count)
                {
                    // For 100 values with Start 11 and End 20, len is 10 and GetRange(10, 10)
                    // keeps values 11 to 20. Selecting everything leaves the list unchanged.
                    var len = filePreviewModel.End - filePreviewModel.Start + 1;
                    if (len < hT32UserDefinedGroupModel.preloadFileData.Count)
                    {
                        UseDefinedCollection[index].preloadFileData = hT32UserDefinedGroupModel.preloadFileData.GetRange(filePreviewModel.Start - 1, len);
                    }
                }
            }
        }

        /// <summary>
        /// Runs check() only on this dialog's groups, numbering each reported group by its 1-based
        /// position. Size is summed over both collections.
        /// </summary>
        public void TryClose()
        {
            String msg = "";
            int totalSize = 0;
            BindableCollection<HT32UserDefinedGroupModel>[] list = new BindableCollection<HT32UserDefinedGroupModel>[] { UseDefinedCollection, OtherUSD };

            for (int j = 0; j < list.Length; j++)
            {
                BindableCollection<HT32UserDefinedGroupModel> collection = list[j];
                if (collection != null)
                {
                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (j == 0)
                        {
                            var lastMsg = collection[i].check();
                            if (lastMsg.Length > 0)
                            {
                                if (msg.Length > 0)
                                {
                                    msg += "\n";
                                }
                                msg += string.Format(Lang.UserDefinedTip0 + "\n", i + 1);
                                msg += lastMsg;
                            }
                        }
                        // Only groups with ActionIndex 1 count toward size, each as value count
                        // times PackLength. For example, 100 values with PackLength 4 count as
                        // 400.
                        if (collection[i].ActionIndex == 1)
                        {
                            totalSize += collection[i].preloadFileData.Count * collection[i].PackLength;
                        }
                    }
                }
            }
            // Any excess over maxDataSize is reported before the per-group messages, with the
            // overflow amount filled into the text.
            if (totalSize > HT32UserDefinedGroupModel.maxDataSize)
            {
                msg = string.Format(Lang.UserDefinedTip1 + "\n", totalSize - HT32UserDefinedGroupModel.maxDataSize) + msg;
            }
            // Any message keeps the dialog open. Otherwise the view, which must be a Window,
            // closes with a true result.
            if (msg.Length > 0)
            {
                HandyControl.Controls.MessageBox.Show(msg, "error");
            }
            else
            {
                (GetView() as Window).DialogResult = true;
            }
        }
    }
}
