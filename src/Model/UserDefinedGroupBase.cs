/*
 * Holds the editable settings of one user-defined group as bindable properties, most of which
 * raise change notifications when set. Some setters keep derived values in step: Order picks the
 * group colour from colorList, and StartAddress rewrites StrStartAddress in hexadecimal.
 * updataPackList narrows the pack format choices to the ROM width. GetLoadFileName pulls a name
 * out of a fixed 200-byte buffer, and GetRecordType maps the action, direction and increment
 * choices to a numeric record code.
 */
using Caliburn.Micro;
using static HOPE5000.Core.ManagerType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace HOPE5000.Model
{
    public class UserDefinedGroupBase : PropertyChangedBase
    {
        /// <summary>
        /// Both lists hold four entries, and packStrList supplies the labels that updataPackList
        /// copies into PackList.
        /// </summary>
        public readonly List<byte> packTypeList = new List<byte>() { 0x33, 0xC3, 0x3C, 0xCC };
        public readonly List<string> packStrList = new List<string>() { "Binary-Byte", "BCD-Byte", "Binary-Word", "BCD-Word" };
        int _ROMIndex;
        public int ROMIndex
        {
            get
            {
                return _ROMIndex;
            }
            set
            {
                // Unlike the other setters, this one raises no change notification, so it does not
                // refresh bound views.
                _ROMIndex = value;
            }
        }
        bool _CheckStatus;
        public bool CheckStatus
        {
            get
            {
                return _CheckStatus;
            }
            set
            {
                _CheckStatus = value;
                NotifyOfPropertyChange(() => CheckStatus);
            }
        }
        int _Order = 1;
        public int Order
        {
            get
            {
                return _Order;
            }
            set
            {
                _Order = value;
                NotifyOfPropertyChange(() => Order);
                // This cycles through the three colours: Order 1 gives Green, 2 gives DarkRed, 3
                // gives DarkOrange, and 4 wraps back to Green because (4-1)%3 = 0. Zero or
                // negative orders keep the current colour, which avoids a negative index.
                if (_Order > 0)
                {
                    //设定组颜色
                    RectangleColor = colorList[(_Order - 1) % colorList.Length];
                }
            }
        }
        int _PackSelectIndex;
        public int PackSelectIndex
        {
            get
            {
                return _PackSelectIndex;
            }
            set
            {
                _PackSelectIndex = value;
                NotifyOfPropertyChange(() => PackSelectIndex);
            }
        }
        List<string> _PackList;
        public List<string> PackList
        {
            get
            {
                return _PackList;
            }
            set
            {
                _PackList = value;
                NotifyOfPropertyChange(() => PackList);
            }
        }
        int _StartAddress;
        public int StartAddress
        {
            get
            {
                return _StartAddress;
            }
            set
            {
                _StartAddress = value;
                // StartAddress raises no notification of its own. The hex text is pushed through
                // StrStartAddress, whose setter notifies again after storing it; for example, 255
                // becomes "FF".
                NotifyOfPropertyChange(() => StrStartAddress);
                StrStartAddress = _StartAddress.ToString("X");
            }
        }
        string _StrStartAddress = "0";
        public string StrStartAddress
        {
            get
            {
                return _StrStartAddress;
            }
            set
            {
                _StrStartAddress = value;
                NotifyOfPropertyChange(() => StrStartAddress);
            }
        }
        int _PackLengthSeletIndex;
        public int PackLengthSeletIndex
        {
            get
            {
                return _PackLengthSeletIndex;
            }
            set
            {
                _PackLengthSeletIndex = value;
                NotifyOfPropertyChange(() => PackLengthSeletIndex);
            }
        }
        int _PackLength = 1;
        public int PackLength
        {
            get
            {
                return _PackLength;
            }
            set
            {
                _PackLength = value;
                NotifyOfPropertyChange(() => PackLength);
            }
        }
        int _CheckIndex;
        public int CheckIndex
        {
            get
            {
                return _CheckIndex;
            }
            set
            {
                _CheckIndex = value;
                NotifyOfPropertyChange(() => CheckIndex);
            }
        }
        int _ActionIndex;
        public int ActionIndex
        {
            get
            {
                return _ActionIndex;
            }
            set
            {
                _ActionIndex = value;
                NotifyOfPropertyChange(() => ActionIndex);
            }
        }
        /// <summary>
        /// Green is the colour the Order setter would assign for the default Order of 1.
        /// </summary>
        Brush _RectangleColor = System.Windows.Media.Brushes.Green;
        public Brush RectangleColor
        {
            get
            {
                return _RectangleColor;
            }
            set
            {
                _RectangleColor = value;
                NotifyOfPropertyChange(() => RectangleColor);
            }
        }
        int _UpDwonSelectIndex;
        public int UpDwonSelectIndex
        {
            get
            {
                return _UpDwonSelectIndex;
            }
            set
            {
                _UpDwonSelectIndex = value;
                NotifyOfPropertyChange(() => UpDwonSelectIndex);
            }
        }
        int _UpDwonIncrement = 1;
        public int UpDwonIncrement
        {
            get
            {
                return _UpDwonIncrement;
            }
            set
            {
                _UpDwonIncrement = value;
                NotifyOfPropertyChange(() => UpDwonIncrement);
            }
        }
        /// <summary>
        /// The seed is kept as text, and nothing here parses or validates it.
        /// </summary>
        string _StrSeed = "100";
        public string StrSeed
        {
            get
            {
                return _StrSeed;
            }
            set
            {
                _StrSeed = value;
                NotifyOfPropertyChange(() => StrSeed);
            }
        }
        string _FilePath = "";
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                _FilePath = value;
                NotifyOfPropertyChange(() => FilePath);
            }
        }

        public List<uint> preloadFileData = new List<uint>();

        public Brush[] colorList = new Brush[] { Brushes.Green, Brushes.DarkRed, Brushes.DarkOrange };

        public uint RomSize;
        public uint RomStartAddress;
        /// <summary>
        /// The default of 8 is below 16, the threshold at which updataPackList stops offering byte
        /// formats only.
        /// </summary>
        public byte RomWidth = 0x08;
        /// <summary>
        /// 当ROM宽度发生变化时，更新PackList
        /// </summary>
        /// <param name="romWidth"></param>
        public void updataPackList(byte romWidth)
        {
            // ToList copies the labels, so PackList never aliases packStrList and changes to one
            // do not reach the other.
            var comboData = packStrList.ToList();
            RomWidth = romWidth;
            // A width of 8 gives only Binary-Byte and BCD-Byte, while 16 or more also offers the
            // two Word formats.
            if (RomWidth < 16)
            {
                PackList = comboData.GetRange(0, 2);
            }
            else
            {
                PackList = comboData;
            }
        }

        public string GetLoadFileName(byte[] buf)
        {
            // This decodes exactly the first 200 bytes, so a shorter buffer throws
            // ArgumentOutOfRangeException, and non-ASCII bytes decode as '?'.
            string strName = System.Text.Encoding.ASCII.GetString(buf, 0, 200);
            var str0Index = strName.IndexOf('\0');
            // Text is cut at the first NUL wherever it occurs.
            if (str0Index >= 0)
            {
                strName = strName.Substring(0, str0Index);//截取子字符串开始的长度
            }
            // Trim removes surrounding whitespace left by space padding, so a name that is all
            // spaces or empty comes back as an empty string.
            return strName.Trim();
        }
        /// <summary>
        /// The method uses its arguments, not the properties with the same names, so callers must
        /// pass the values they want mapped.
        /// </summary>
        public int GetRecordType(int ActionIndex, int UpDwonSelectIndex, int UpDwonIncrement)
        {
            int RecordType;
            // Action 1 returns 1 whatever the direction and increment. Otherwise direction 0 gives
            // 4 for increment 1 and 6 for any other increment, including 0 or negative values, and
            // any other direction gives 5 or 7 in the same way; for example, action 0, direction 1
            // and increment 2 give 7.
            if (ActionIndex == 1)
            {
                RecordType = 0x1;
            }
            else
            {
                if (UpDwonSelectIndex == 0)
                {
                    if (UpDwonIncrement == 1)
                    {
                        RecordType = 0x4;
                    }
                    else
                    {
                        RecordType = 0x6;
                    }
                }
                else
                {
                    if (UpDwonIncrement == 1)
                    {
                        RecordType = 0x5;
                    }
                    else
                    {
                        RecordType = 0x7;
                    }
                }
            }
            return RecordType;
        }
    }
}
