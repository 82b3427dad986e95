/*
 * Converts between one 32-bit special-data record and editable fields inherited from
 * UserDefinedGroupBase. init decodes the record into indexes, text and preload values, check
 * validates the user's text and returns a localized warning string that is empty when all is well,
 * and updataTo encodes the fields back into the record. DataBuf has two shapes. A load record
 * (RecordType 1) holds a 200-byte file name, a 3-byte count at offset 200 and packed preload
 * values from offset 203. Any other record holds a 4-byte seed followed by an increment byte.
 */
using HOPE5000.Core;
using HOPE5000.Langs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace HOPE5000.Model
{
    /// <summary>
    /// 用户自定义区域对于HT的model
    /// </summary>
    public class HT32UserDefinedGroupModel : UserDefinedGroupBase
    {

        /// <summary>
        /// 数据区最大长度 不能小于0 不能超过65535;
        /// </summary>
        public static readonly int maxDataSize = 15742;

        public HT32UserDefinedGroupModel(byte romWidth,uint romSize, uint romStartAddress = 0)
        {
            RomSize = romSize;
            RomStartAddress = romStartAddress;
            //根据烧录档位更新包类型
            updataPackList(romWidth);
        }

        /// <summary>
        /// Rebuilds packTypeList from the other model's width before PackSelectIndex is copied, and
        /// copies preloadFileData into a new list so the two models do not share it.
        /// </summary>
        public HT32UserDefinedGroupModel(HT32UserDefinedGroupModel another)
        {
            RomSize = another.RomSize;
            RomStartAddress = another.RomStartAddress;
            //根据烧录档位更新包类型
            updataPackList(another.RomWidth);
            ActionIndex = another.ActionIndex;
            CheckIndex = another.CheckIndex;
            CheckStatus = another.CheckStatus;
            FilePath = another.FilePath;
            Order = another.Order;
            PackLength = another.PackLength;
            PackLengthSeletIndex = another.PackLengthSeletIndex;
            PackSelectIndex = another.PackSelectIndex;
            preloadFileData = new List<uint>(another.preloadFileData);
            RectangleColor = another.RectangleColor;
            ROMIndex = another.ROMIndex;
            StrSeed = another.StrSeed;
            StartAddress = another.StartAddress;
            StrStartAddress = another.StrStartAddress;
            UpDwonIncrement = another.UpDwonIncrement;
            UpDwonSelectIndex = another.UpDwonSelectIndex;

        }

        /// <summary>
        /// 初始化model数据
        /// </summary>
        /// <param name="s"></param>
        public void init(MCU_INFO_32BIT.SPECIAL_DATA_32BIT s)
        {
            // A record with RomIndex or RecordType zero is treated as unused and leaves every
            // property unchanged.
            if (s.RomIndex == 0 || s.RecordType == 0)
            {
                return;
            }
            // The bit width becomes a byte count capped at 4, because each value is read into a
            // 4-byte uint. For example, 16 bits gives 2 and 40 bits gives 5, which is capped to 4.
            int packLength = s.DataSizeByBits/8;
            packLength = packLength > 4 ? 4 : packLength;
            ROMIndex = s.RomIndex;
            //根据烧录档位更新包类型
            updataPackList(16);
            //数据包序列
            int packIndex = packTypeList.IndexOf(s.Pack);
            // A Pack value absent from the width-16 list falls back to index 0.
            PackSelectIndex = packIndex >= 0 ? packIndex : 0;
            //初始地址
            byte[] startAddress = new byte[8];
            // The offset bytes (at most 8) are copied into a zeroed buffer, so ToUInt32 reads the
            // low four with unused bytes as zero. On a little-endian machine, 00 10 00 gives
            // 0x1000.
            s.OffsetAddress.CopyTo(startAddress, 0);
            uint _startAddress = BitConverter.ToUInt32(startAddress, 0);
            StartAddress = (int)_startAddress;
            //数据宽度
            PackLength = packLength;
            //判断一致
            CheckIndex = s.IsNeedBlank ? 0 : 1;
            //动作
            ActionIndex = s.RecordType == 1 ? 1 : 0;
            if (ActionIndex==1)//存储已load预载并存储数据
            {
           
                FilePath = GetLoadFileName(s.DataBuf);
                // The scratch buffer is zeroed before reuse so the 3-byte count reads with a zero
                // high byte. For example, bytes 05 00 00 give a count of 5.
                Array.Clear(startAddress, 0, startAddress.Length);
                Array.Copy(s.DataBuf, 200, startAddress, 0, 3);
                uint count = BitConverter.ToUInt32(startAddress, 0);//预载个数
                int dataLength = s.DataBuf.Length - 203;
                // The stored count is capped by how many packLength-sized values fit after offset
                // 203. For example, 1000 spare bytes at 2 bytes each allow 500 values.
                int MaxCount = dataLength / packLength;//最大预载个数
                count = count > MaxCount ? (uint)MaxCount : count;
                if (count>0)
                {
                    for (uint i = 0; i < count; i++)
                    {
                        Array.Clear(startAddress, 0, startAddress.Length);
                        // Each value is read from a zeroed buffer, so a short value is
                        // zero-extended. For example, 34 12 with a packLength of 2 gives 0x1234.
                        // Values are appended to whatever preloadFileData already holds.
                        Array.Copy(s.DataBuf, 203 + i * packLength, startAddress, 0, packLength);
                        preloadFileData.Add(BitConverter.ToUInt32(startAddress, 0));
                    }
                }
            }
            else
            {
                //增加模式
                UpDwonSelectIndex = s.RecordType % 2;
                //增量
                UpDwonIncrement = s.DataBuf[4];
                //种子
                uint _Seed = BitConverter.ToUInt32(s.DataBuf, 0);
                // For non-load records, the direction is the parity of RecordType, the increment
                // is DataBuf[4] and the seed is bytes 0 to 3, which is the layout updataTo writes.
                StrSeed =_Seed.ToString();
            }
        }

        public string check()
        {
            string tip = "";
            //ROM范围提示
            uint MaxAddress = RomStartAddress + RomSize - 1;
            // MaxAddress is the last ROM address. For example, a start of 0 with a size of 0x1000
            // gives 0xFFF.
            if (MaxAddress > 0 && StrStartAddress.Length > 0)
            {

                uint start;
                // The explicit character test rejects spaces and an "0x" prefix, because TryParse
                // with HexNumber tolerates surrounding whitespace.
                if (StrStartAddress.ToLower().All(ch =>ch >= '0' && ch <= '9' || ch >= 'a' && ch <= 'f')
                    && uint.TryParse(StrStartAddress, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out start))
                {
                    //判断写入的地址是否在ROM范围内
                    uint writeMaxAddress = start + (uint)PackLength - 1;//写入的最大地址
                    string rom_range_tip = "";
                    // With a ROM of 0 to 0xFFF, a start of 0xFFE and a PackLength of 4, the last
                    // byte written is 0x1001, so the tip reports "0H~FFFH".
                    if (writeMaxAddress > MaxAddress || start < RomStartAddress)
                    {
                        rom_range_tip = string.Format("{0}H~{1}H\n", RomStartAddress.ToString("X"), MaxAddress.ToString("X"));
                    }
                    if (!string.IsNullOrEmpty(rom_range_tip))
                    {
                        tip += Lang.UserDefinedTip2 + rom_range_tip;
                    }
                    
                }
                else
                {
                    tip += "-" + (StrStartAddress.Length > 0 ? Lang.UserDefinedTip3 : Lang.UserDefinedTip4) + "\n";
                }
            }
            else
            {
                // Reached when the address text is empty or MaxAddress is 0: non-empty text gets
                // UserDefinedTip3 and empty text gets UserDefinedTip4.
                tip += "-" + (StrStartAddress.Length > 0 ? Lang.UserDefinedTip3 : Lang.UserDefinedTip4) + "\n";
            }
            if (StrSeed.Length > 0)
            {
                if (StrSeed.All(ch => ch >= '0' && ch <= '9'))
                {
                    ulong seed = Convert.ToUInt64(StrSeed);
                    uint[] MaxSeed = new uint[] { 0xff, 0xffff, 0xffffff, 0xffffffff};
                    // The seed limit follows the value width. For example, a PackLength of 2
                    // allows 65535, so 70000 adds a warning. A PackLength outside 1 to 4 skips the
                    // limit.
                    if (PackLength >= 1 && PackLength <= MaxSeed.Length && seed > MaxSeed[PackLength - 1])
                    {
                        tip+=(string.Format(Lang.UserDefinedTip5 + "\n", MaxSeed[PackLength - 1].ToString()));
                    }
                }
                else
                {
                    // A seed containing any non-digit gets UserDefinedTip6, while an empty seed
                    // falls to the else branch and gets UserDefinedTip7.
                    tip += "-" + (StrSeed.Length > 0 ? Lang.UserDefinedTip6 : Lang.UserDefinedTip7) + "\n";
                }
            }
            else
            {
                tip += "-" + (StrSeed.Length > 0 ? Lang.UserDefinedTip6 : Lang.UserDefinedTip7) + "\n";
            }

            //若为载入需检查预载文件名称
            if (ActionIndex == 1)
            {
                byte[] _files = Encoding.UTF8.GetBytes(FilePath);
                // The UTF-8 byte count equals the character count only when every character is
                // ASCII. The name must also fit the 200-byte field.
                if (_files.Length != FilePath.Length || _files.Length > 200)
                {
                    tip += (Lang.UserDefinedTip8 + "\n");
                }
            }
            return tip;
        }

        public void updataTo(ref MCU_INFO_32BIT.SPECIAL_DATA_32BIT s)
        {
            // Convert.ToUInt32 with base 16 throws on text that is not valid hex, so this method
            // expects text that check accepted.
            uint _startAddress=Convert.ToUInt32(StrStartAddress,16);
            uint _seed=0;
            // A seed that does not parse as decimal leaves _seed at 0.
            uint.TryParse(StrSeed, out _seed);
            s.RecordType = GetRecordType(ActionIndex, UpDwonSelectIndex, UpDwonIncrement);
            s.RomIndex = ROMIndex;

            //写入地址 设置 这里可以写入3个字节，但是不知道为什么没有ushort类型，这里用byte数组
            byte[] address = BitConverter.GetBytes(_startAddress);
            // Only OffsetAddress.Length low bytes of the little-endian address are kept. With a
            // 3-byte field, 0x12345678 is stored as 78 56 34.
            Array.Copy(address, s.OffsetAddress, s.OffsetAddress.Length);
            //写入数据宽度 bit
            int _packLength = PackLength;
            _packLength = _packLength > 4 ? 4 : _packLength;
            // The width is stored in bits, so a PackLength of 2 becomes 16, which init divides
            // back to 2.
            s.DataSizeByBits = (byte)(_packLength * 8);
            //数据包方式
            s.Pack = (PackSelectIndex >= 0 && PackSelectIndex < packTypeList.Count) ? packTypeList[PackSelectIndex] : (byte)0;
            //需要判断0
            s.IsNeedBlank = CheckIndex==0;
            if (s.RecordType==1)//载入需要写入文件名
            {
                byte[] _filesName = Encoding.ASCII.GetBytes(FilePath);
                // If the name fails this test, the record keeps the header fields already written
                // above, but DataBuf is left untouched.
                if (_filesName.Length==FilePath.Length && _filesName.Length<=200)
                {
                    Array.Copy(_filesName, s.DataBuf, _filesName.Length);
                    //0填充
                    if (_filesName.Length<200)
                    {
                        // The rest of the 200-byte name field is zero-filled so no earlier name's
                        // bytes remain.
                        Array.Clear(s.DataBuf, _filesName.Length, 200 - _filesName.Length);
                    }
                    //预载
                    int maxElement = s.DataBuf.Length - 203;
                    // maxDataSize caps the preload area in bytes before it is divided into values.
                    // For example, with a larger buffer and 2-byte values, up to 7871 values fit,
                    // and the count is then reduced to the list's actual size.
                    int MaxCount = (maxElement > maxDataSize ? maxDataSize : maxElement) / _packLength;
                    if (preloadFileData.Count<MaxCount)
                    {
                        MaxCount = preloadFileData.Count;
                    }
                    //预载个数写入
                    byte[] _preloadCount = BitConverter.GetBytes((uint)MaxCount);
                    // Only the low three bytes of the count are stored, which is enough because
                    // MaxCount cannot exceed 15742.
                    Array.Copy(_preloadCount, 0, s.DataBuf, 200, 3);
                    //预载数据写入
                    for (int i = 0; i < MaxCount; i++)
                    {
                        _filesName = BitConverter.GetBytes(preloadFileData[i]);
                        // Only the low _packLength bytes of each value are written. For example,
                        // 0x1234 with a width of 1 stores 0x34.
                        Array.Copy(_filesName, 0, s.DataBuf, 203 + i * _packLength, _packLength);
                    }

                    //1.2 按旧系统：预载数据后有0x00，NotePad++可见。
                    int allLength = 203 + MaxCount * _packLength;
                    // Bytes after the last preload value are zeroed so data from an earlier,
                    // longer list does not remain.
                    if (allLength<s.DataBuf.Length)
                    {
                        Array.Clear(s.DataBuf, allLength, s.DataBuf.Length - allLength);
                    }
                }
                else
                {
                    Console.WriteLine("-预载文件名包含非英文字符或过长");
                    return;
                }
            }
            else
            {
                byte[] seed = BitConverter.GetBytes(_seed);
                Array.Copy(seed, 0, s.DataBuf, 0, seed.Length);
                // The increment is cast to a byte, so only its low 8 bits are stored at offset 4,
                // after the 4-byte seed.
                s.DataBuf[4] = (byte)UpDwonIncrement;
            }

        }


    }
}
