/*
 * Holds one byte together with its position and a lock flag, and shows the byte as two uppercase
 * hex digits. Either four-bit half of the byte can be replaced, from a byte or from a hex
 * character. The character overload converts the character with ToByte and then calls the byte
 * overload.
 */
using System.Collections;

namespace Syvadex.Controls
{
    public class ByteData
    {
        /// <summary>
        /// Defaults to value 0 and Index -1. Every constructor path starts with IsLock false.
        /// </summary>
        public ByteData() : this(0, -1) { }
        public ByteData(byte data, int index)
        {
            this.Data = data;
            this.Index = index;
            this.IsLock = false;
        }
        /// <summary>
        /// 数据
        /// </summary>
        public byte Data { get; set; }

        public string Text
        {
            get
            {
                return this.Data.ToString("X2");
            }
        }
        /// <summary>
        /// 下标
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 是否是Lock区的数据
        /// </summary>
        public bool IsLock { get; set; }

        /// <summary>
        /// BitArray numbers bits from the least significant one, so bits 0-3 are the low half and
        /// bits 4-7 are the high half. Only the low four bits of data are used. For example, with
        /// Data 0x12, data 0xAB and isHigh true, B is written into bits 4-7 and Data becomes 0xB2.
        /// </summary>
        public void SetHalfByte(byte data, bool isHigh = false)
        {
            var b = new byte[1] { this.Data };
            var bitSourceH = new BitArray(new byte[1] { data });
            var bitTargetH = new BitArray(b);
            var i0 = isHigh ? 4 : 0;
            for (int i = 0; i < 4; i++)
                bitTargetH[i0 + i] = bitSourceH[i];
            bitTargetH.CopyTo(b, 0);
            this.Data = b[0];
        }

        public void SetHalfByte(char data, bool isHigh = false)
        {
            byte b = ToByte(data);
            SetHalfByte(b, isHigh);
        }

        /// <summary>
        /// Accepts 0-9, a-f and A-F, and any other character gives 0. For example, 'c' gives 12.
        /// </summary>
        public static byte ToByte(char ch)
        {
            byte b = 0;
            if (ch >= '0' && ch <= '9')
            {
                b = (byte)(ch - '0');
            }
            else if (ch >= 'a' && ch <= 'f')
            {
                b = (byte)(ch - 'a' + 10);
            }
            else if (ch >= 'A' && ch <= 'F')
            {
                b = (byte)(ch - 'A' + 10);
            }
            return b;
        }
    }
}
