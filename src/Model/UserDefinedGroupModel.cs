/*
 * Holds one user-defined special-data group for an 8-bit MCU as editable UI state, and converts it
 * to and from the SPECIAL_DATA_8BIT record. A group either preloads values from a file or writes a
 * seed that counts up or down by 1 or 2. init decodes a record into the properties. check returns
 * validation messages. updataTo encodes the properties back into a record, and check should pass
 * first because updataTo parses the address without guarding it. The DataBuf layout is shared by
 * init and updataTo. For a file group it holds the name in bytes 0–199, a 3-byte entry count at
 * 200 and packed entries from 203. For a seed group it holds the seed in bytes 0–3 and the step in
 * byte 4.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Instrumentation;
using System.Text;
using Caliburn.Micro;
using static HOPE5000.Core.MCU_INFO_8BIT;
using HOPE5000.Langs;
using UICoreFramework.Util;

namespace HOPE5000.Model
{
    public class UserDefinedGroupModel : PropertyChangedBase
    {
        /// <summary>
        /// Upper bound on the bytes of packed file entries that updataTo writes, applied even when
        /// DataBuf could hold more.
        /// </summary>
        public static readonly int maxDataSize = 15742;
        /// <summary>
        /// Cycled by Order. Order 1 gives Green, 2 gives DarkRed, 3 gives DarkOrange, and 4 gives
        /// Green again.
        /// </summary>
        private System.Windows.Media.Brush[] colorList = new System.Windows.Media.Brush[] { System.Windows.Media.Brushes.Green, System.Windows.Media.Brushes.DarkRed,System.Windows.Media.Brushes.DarkOrange };

        #region 属性
        private int _Order = 1;

        public int Order
        {
            get { return _Order; }
            set {
                _Order = value;
                NotifyOfPropertyChange(() => Order);
                // An Order of zero or below keeps the previous color.
                if (_Order > 0)
                {
                    RectangleColor = colorList[(_Order - 1) % colorList.Length];
                }
            }
        }

        private int _ROMIndex;

		public int ROMIndex
		{
			get { return _ROMIndex; }
			set
			{
				_ROMIndex = value;
                updataROMIndex();
			}
		}

        /// <summary>
        /// Only byte packs (the first two entries of packStrList) are offered for data ROM
        /// (ROMIndex 2) and for a program ROM narrower than 16 bits. Word packs are offered only
        /// for a program ROM of 16 bits or more, and a null _Settings counts as 16 bits. Any other
        /// ROMIndex leaves PackList unchanged.
        /// </summary>
        private void updataROMIndex()
        {
            var newpackstr=packStrList.ToList();
            if (this.ROMIndex == 1)
            {
                int width = this._Settings == null ? 16 : this._Settings.ProgramROM_Width;
                if(width < 16)
                {
                    PackList = newpackstr.GetRange(0, 2);
                }
                else
                {
                    PackList = newpackstr;
                }
            }else if(this.ROMIndex == 2)
            {
                PackList = newpackstr.GetRange(0, 2);
            }
        }

        private bool _CheckStatus;

        public bool CheckStatus
        {
            get { return _CheckStatus; }
            set { 
                _CheckStatus = value; 
                NotifyOfPropertyChange(() => CheckStatus);
            }
        }

        private int _PackSelectIndex;

        public int PackSelectIndex
        {
            get { return _PackSelectIndex; }
            set { 
                _PackSelectIndex = value;
                NotifyOfPropertyChange(() => PackSelectIndex);
            }
        }

        private List<string> _PackList;

        public List<string> PackList
        {
            get { return _PackList; }
            set {
                _PackList = value;
                NotifyOfPropertyChange(() => PackList);
            }
        }

        #region 起始地址
        private int _StartAddress;
        public int StartAddress
        {
            get { return _StartAddress; }
            set
            {
                _StartAddress = value;
                NotifyOfPropertyChange(() => StrStartAddress);
                // Keeps the hex text in step with the number. For example, 4096 becomes "1000".
                StrStartAddress = _StartAddress.ToString("X");
            }
        }
        private string _StrStartAddress = "0";

        public string StrStartAddress
        {
            get { return _StrStartAddress; }
            set { _StrStartAddress = value;
            NotifyOfPropertyChange(()=>StrStartAddress);
            }
        }

        #endregion

        #region 编程长度

        private int _PackLengthSeletIndex;

        public int PackLengthSeletIndex
        {
            get { return _PackLengthSeletIndex; }
            set {
                _PackLengthSeletIndex = value;
                NotifyOfPropertyChange(() => PackLengthSeletIndex);

            }
        }


        private int _PackLength = 1;

        public int PackLength
        {
            get { return _PackLength; }
            set {
                _PackLength = value;
                NotifyOfPropertyChange(() => PackLength);
            }
        }


        #endregion

        #region 比较
        private int _CheckIndex;
        public int CheckIndex
        {
            get { return _CheckIndex; }
            set {
                _CheckIndex = value;
                NotifyOfPropertyChange(() => CheckIndex);
            }
        }
        #endregion

        #region 动作选择
        private int _ActionIndex;
        public int ActionIndex
        {
            get { return _ActionIndex; }
            set {
                _ActionIndex = value;
                NotifyOfPropertyChange(() => ActionIndex);
            }
        }
        #endregion

        #region 颜色
        private System.Windows.Media.Brush _RectangleColor = System.Windows.Media.Brushes.Green;

        public System.Windows.Media.Brush RectangleColor
        {
            get { return _RectangleColor; }
            set { 
                _RectangleColor = value;
                NotifyOfPropertyChange(() => RectangleColor);
            }
        }
        #endregion

        #region 种子初始化选项
        private int _UpDwonSelectIndex;

        public int UpDwonSelectIndex
        {
            get { return _UpDwonSelectIndex; }
            set {
                _UpDwonSelectIndex = value;
                NotifyOfPropertyChange(() => UpDwonSelectIndex);
               
            }
        }
        #endregion

        #region 种子初始化增量
        private int _UpDwonIncrement = 1;

        public int UpDwonIncrement
        {
            get { return _UpDwonIncrement; }
            set { 
                _UpDwonIncrement = value;
                NotifyOfPropertyChange(()=>UpDwonIncrement);
            }
        }
        #endregion

        #region 种子初始值
        private string _StrSeed = "100";

        public string StrSeed
        {
            get { return _StrSeed; }
            set { 
                _StrSeed = value;
                NotifyOfPropertyChange(()=>StrSeed);
            }
        }
        #endregion 

        #region 文件选择
        private string _FilePath = "";

        public string FilePath
        {
            get { return _FilePath; }
            set {
                _FilePath = value;
                NotifyOfPropertyChange(()=>FilePath);
            }
        }
        #endregion
        #endregion

        #region 数值列表
        /// <summary>
        /// packTypeList and packStrList are parallel: PackSelectIndex picks the same entry in both,
        /// so their order must stay aligned.
        /// </summary>
        private readonly List<byte> packTypeList = new List<byte>(){ 0x33, 0xC3, 0x3C, 0xCC};
        private readonly List<string> packStrList = new List<string>() { "Binary-Byte", "BCD-Byte", "Binary-Word", "BCD-Word"};
        #endregion

        private SettingModel _Settings;

        #region 文件数据
        /// <summary>
        /// Entries preloaded from file, one uint per entry. Only the low PackLength bytes of each
        /// entry are written out.
        /// </summary>
        public List<uint> preloadFileData = new List<uint>();
        #endregion

        public UserDefinedGroupModel(SettingModel s)
        {
            this._Settings = s;
        }
        public UserDefinedGroupModel(UserDefinedGroupModel another)
        {
            this.ActionIndex = another.ActionIndex;
            this.CheckIndex = another.CheckIndex;
            this.CheckStatus = another.CheckStatus;
            this.FilePath = another.FilePath;
            this.Order = another.Order;
            this.PackLength = another.PackLength;
            this.PackLengthSeletIndex = another.PackLengthSeletIndex;
            this.PackSelectIndex = another.PackSelectIndex;
            this.preloadFileData = new List<uint>(another.preloadFileData);
            this.RectangleColor = another.RectangleColor;
            // _Settings is assigned before ROMIndex, so updataROMIndex reads the copied ROM width.
            // StrStartAddress and RectangleColor are copied after StartAddress and Order, so they
            // overwrite the values those setters derive.
            this._Settings = another._Settings;
            this.ROMIndex = another.ROMIndex;
            this.StrSeed = another.StrSeed;
            this.StartAddress = another.StartAddress;
            this.StrStartAddress = another.StrStartAddress;
            this.UpDwonIncrement = another.UpDwonIncrement;
            this.UpDwonSelectIndex = another.UpDwonSelectIndex;
        }
        /// <summary>
        /// 填充数据
        /// </summary>
        public void init(SPECIAL_DATA_8BIT s)
        {
            // A record with RomIndex 0 or RecordType 0 is treated as empty and leaves every
            // property at its current value.
            if (s.RomIndex != 0 && s.RecordType != 0){
                // DataSizeByBytes holds the entry width in bits (updataTo writes size*8). For
                // example, 16 gives 2 bytes per entry.
                int pack_length = (int)s.DataSizeByBytes / 8;
                if (pack_length > 4){
                    pack_length = 4;
                }
                ROMIndex = s.RomIndex;

                var packtypeIndex = packTypeList.IndexOf(s.Pack);
                this.PackSelectIndex = packtypeIndex >= 0? packtypeIndex:0; 

                byte[] bytes = new byte[8];
                // Entries are read into a zeroed 8-byte buffer before conversion, so the unused
                // high bytes read as zero.
                s.OffsetAddress.CopyTo(bytes, 0);
                StartAddress = BitConverter.ToInt32(bytes, 0);

                PackLength = pack_length;
                CheckIndex = s.IsNeedBlank ? 0 : 1;
                ActionIndex = s.RecordType == 1 ? 1 : 0;
                if (ActionIndex == 1)
                {
                    FilePath = GetLoadFileName(s.DataBuf);

                    Array.Clear(bytes, 0, bytes.Length);
                    // The entry count takes 3 bytes. For example, bytes 05 00 00 at offset 200
                    // give 5 entries. The count is clamped to what fits after offset 203.
                    Array.Copy(s.DataBuf, 200, bytes, 0, 3);
                    uint dataLength = BitConverter.ToUInt32(bytes, 0);
                    int num = (s.DataBuf.Length - 200 - 3) / pack_length;
                    if (dataLength > num){
                        dataLength = (uint)num;
                    }
                    if (dataLength > 0U)
                    {
                        for (uint i = 0U; i < dataLength; i += 1U)
                        {
                            Array.Clear(bytes, 0, bytes.Length);
                            // Entry i starts at 203 + i*pack_length. With pack_length 2, entries
                            // start at 203, 205, 207 and so on, and are zero-extended to uint.
                            // They are appended to whatever preloadFileData already holds.
                            Array.Copy(s.DataBuf, (long)(203 + i * (ulong)pack_length), bytes, 0L, (long)pack_length);
                            this.preloadFileData.Add(BitConverter.ToUInt32(bytes, 0));
                        }
                    }
                }
                else
                {
                    // Seed record types 4 and 6 are even and map to 0 (count up). Types 5 and 7
                    // are odd and map to 1 (count down), which mirrors GetRecordType.
                    this.UpDwonSelectIndex = s.RecordType % 2;
					this.UpDwonIncrement = s.DataBuf[4];
                    uint seed = BitConverter.ToUInt32(s.DataBuf, 0);
                    this.StrSeed = seed.ToString();
                }
            }
        }


        /// <summary>
        /// 加载时检测
        /// </summary>
        public string check()
        {
            // An empty result means the group passed. Otherwise each problem adds its localized
            // message.
            string msg = "";
            if (this._Settings != null)
            {
                bool rom_prom = this.ROMIndex == 1;
                // Program ROM space is (ProgramROMSize − BootloaderSizeByBytes)/2 words. For
                // example, with 8192 and 0 this gives 4096, so the highest address is 0xFFF. Data
                // ROM uses DataROMSize directly.
                uint mes = rom_prom ? (this._Settings.ProgramROMSize - this._Settings.BootloaderSizeByBytes) / 2 : this._Settings.DataROMSize;
				uint hardlimitAddrMax = mes - 1;
                uint start;
                if (hardlimitAddrMax > 0 && StrStartAddress.Length > 0 && StrStartAddress.ToLower().All(ch => ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f')))
                    && uint.TryParse(StrStartAddress, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out start))
                {
                    // Word packs hold two bytes per address, so PackLength bytes need PackLength/2
                    // addresses, rounded up. For example, start 0x10 with PackLength 3 gives end
                    // 0x11 for a word pack and 0x12 for a byte pack.
                    uint end = start + (uint)(PackSelectIndex >= 2 ? PackLength / 2 + (PackLength % 2) : PackLength) - 1;
                    string s = "";
                    // These two MCUs accept program addresses only in the two windows named in the
                    // message. A start or end in the gap between them, or an end past 0x1FFF, is
                    // rejected.
                    if (rom_prom && ((this._Settings.mcuName == "BC66F850") || (this._Settings.mcuName == "HT66F850")))
                    {
                        if (((start > 2047 && start < 6144)) || ((end > 2047) && end < 6144) || (end > 8191))
                        {
                            s = "0H~07FFH,1800H~1FFFH\n";
                        }
                    }else{
                        if(end > hardlimitAddrMax){
                            s = string.Format("0H~{0}H\n", hardlimitAddrMax.ToString("X"));
                        }
                    }
                    if(!string.IsNullOrEmpty(s)){
                        msg += Lang.UserDefinedTip2+s;
                    }
                }else{
                    msg += "-"+ (StrStartAddress.Length > 0 ? Lang.UserDefinedTip3 : Lang.UserDefinedTip4) + "\n";
                }

                if (StrSeed.Length > 0)
                {
                    if (StrSeed.All(ch => ((ch >= '0') && (ch <= '9'))))
                    {
                        ulong val = Convert.ToUInt64(StrSeed);
                        // The largest seed for an entry of 1 to 4 bytes. For example, PackLength 2
                        // allows up to 65535. Lengths outside 1–4 skip this range check.
                        uint[] MAX_VALUE = new uint[] { byte.MaxValue, 65535U, 16777215U, uint.MaxValue };
                        if (PackLength >= 1 && PackLength <= MAX_VALUE.Length)
                        {
                            if (val > MAX_VALUE[PackLength - 1])
                            {
                                msg += string.Format(Lang.UserDefinedTip5+"\n", MAX_VALUE[PackLength - 1].ToString());
                            }
                        }
                    }else{
                        msg += "-" + Lang.UserDefinedTip6 + "\n";
                    }
                }else{
                    msg += "-" + Lang.UserDefinedTip7 + "\n";
                }
                
                if (this.ActionIndex == 1)
                {
                    var encoding = System.Text.Encoding.UTF8.GetBytes(FilePath);
                    // The file name must be pure ASCII and at most 200 bytes, because it is stored
                    // in DataBuf[0..199]. A changed length means a non-ASCII character, which
                    // takes more than one UTF-8 byte.
                    if (encoding.Length != this.FilePath.Length || encoding.Length > 200)
                    {

                        msg += Lang.UserDefinedTip8+"\n";
                    }
                }
            }else{
                msg = "null error";
            }
            return msg;
        }

        public void updataTo(ref SPECIAL_DATA_8BIT s)
        {
            // Convert.ToUInt32 throws on text that is not hex, so check must have accepted
            // StrStartAddress first.
            uint address = Convert.ToUInt32(StrStartAddress,16);
            uint seed = 0;
            // An unparsable seed is written as 0.
            uint.TryParse(StrSeed, out seed);
            s.RecordType = (byte)(GetRecordType(ActionIndex, UpDwonSelectIndex, UpDwonIncrement));
            s.RomIndex = ROMIndex;
            byte[] b = BitConverter.GetBytes(address);
            // Only the first OffsetAddress.Length bytes of the address are stored.
            Array.Copy(b, s.OffsetAddress, s.OffsetAddress.Length);
            int size = PackLength;
            if (size > 4)
            {
                size = 4;
            }
            // Inverse of init: the width is stored in bits and is capped at 4 bytes.
            s.DataSizeByBytes = (byte)(size*8);
            s.Pack = PackSelectIndex >=0 && PackSelectIndex < packTypeList.Count ? packTypeList[PackSelectIndex] : (byte)0;
            s.IsNeedBlank = CheckIndex == 0;

            if (s.RecordType == 1){
                var encoding = System.Text.Encoding.ASCII.GetBytes(FilePath);
                if(encoding.Length == FilePath.Length && encoding.Length <= 200)
                {
                    Array.Copy(encoding, s.DataBuf, encoding.Length);
                    if (encoding.Length < 200)
                        Array.Clear(s.DataBuf, encoding.Length, 200 - encoding.Length);

                    int max_datalength = s.DataBuf.Length - 203;
                    // The number of entries written is the smaller of the entry capacity and
                    // preloadFileData.Count. The capacity is min(DataBuf.Length−203, maxDataSize)
                    // divided by the entry width. For example, 10 entries of width 2 write 10
                    // entries, provided the buffer has room.
                    int package_count = max_datalength > maxDataSize ? maxDataSize : max_datalength;
                    package_count /= size;
                    //判定实际size
                    if (preloadFileData.Count < package_count)
                    {
                        package_count = preloadFileData.Count;
                    }
                    byte[] packsizeBuf = BitConverter.GetBytes((uint)package_count);
                    // The low 3 bytes of the count are stored at 200–202, matching what init
                    // reads.
                    Array.Copy(packsizeBuf, 0, s.DataBuf, 200, 3);
                    for (int kk = 0; kk < package_count; kk++)
                    {
                        encoding = BitConverter.GetBytes(preloadFileData[kk]);
                        Array.Copy(encoding, 0, s.DataBuf, 203 + kk * size, size);
                    }

                    // Bytes after the last entry are zeroed, so entries from an earlier, longer
                    // list do not remain.
                    int index1 = 203 + package_count * size;
                    if (index1 < s.DataBuf.Length)
                        Array.Clear(s.DataBuf, index1, s.DataBuf.Length - index1);
                }
                else
                {
                    Console.WriteLine("-预载文件名包含非英文字符或过长");
                    // The header fields set above stay written, but DataBuf is left as it was.
                    return;
                }
            }
            else
            {
                byte[] b2 = BitConverter.GetBytes(seed);
                Array.Copy(b2, 0, s.DataBuf, 0, b2.Length);
				s.DataBuf[4] = (byte)UpDwonIncrement;
            }
        }

        /// <summary>
        /// Reads the zero-terminated ASCII name from DataBuf[0..199], cut at the first NUL wherever
        /// it occurs.
        /// </summary>
        private string GetLoadFileName(byte[] buf)
        {
            string loadFileNameStr = System.Text.Encoding.ASCII.GetString(buf, 0, 200);
            int num = loadFileNameStr.IndexOf('\0');
            if (num >= 0)
            {
                loadFileNameStr = loadFileNameStr.Substring(0, num);
            }
            // Surrounding whitespace is dropped as well.
            return loadFileNameStr.Trim();
        }

        private int GetRecordType(int ActionIndex, int UpDwonSelectIndex, int UpDwonIncrement)
        {
            if (ActionIndex == 1)
            {
                return 1;//预载文件
            }

            // A step other than 1 is encoded as a step of 2, and init reads it back from
            // DataBuf[4].
            if (UpDwonSelectIndex != 0)
            {
                if(UpDwonIncrement != 1)
                {
                    return 7;//递减2
                }else
                {
                    return 5;//递减1
                }
            }
            else
            {
                if(UpDwonIncrement != 1)
                {
                    return 6;//递增2
                }else
                {
                    return 4;//递增1
                }
            }
        }
    }
}
