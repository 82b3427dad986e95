/*
 * Models a hex editor's bytes: DataSection marks a colored index range, and ByteData holds one
 * byte with its position, lock flag and two-digit hex text. ByteData can also replace one nibble
 * from a byte or a hex character.
 */
using Syvadex.Controls;
using System;
using System.Collections;
using System.Windows.Media;

namespace Syvadex.Controls
{
    public class DataSection
    {
        /// <summary>
        /// Uses -1 for both ends and a null brush when no section is set.
        /// </summary>
        public DataSection() : this(-1, -1, null)
        {

        }
        public DataSection(int startIndex, int endIndex, Brush color)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Color = color;
        }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public Brush Color { get; set; }
    }

    public class ByteData
    {
        public ByteData() : this(0, -1)
        {

        }
        public ByteData(byte data, int index)
        {
            this.Data = data;
            this.Index = index;

            this.IsLock = false;
        }

        public byte Data { get; set; }
        /// <summary>
        /// Always two uppercase hex digits, e.g. 10 gives "0A".
        /// </summary>
        public string Text { get { return Data.ToString("X2"); } }
        public int Index { get; set; }
        public bool IsLock { get; set; }

        /// <summary>
        /// BitArray puts the least significant bit at index 0, so the low four bits of data go into
        /// the low nibble, or the high one when isHigh is set; e.g. Data 0x12, data 0x0A, isHigh
        /// true gives 0xA2.
        /// </summary>
        public void SetHalfByte(byte data, bool isHigh = false)
        {
            byte[] buff = new byte[] { this.Data };
            BitArray origin = new BitArray(new byte[] { data });
            BitArray target = new BitArray(buff);

            int offset = isHigh ? 4 : 0;
            for (int i = 0; i < 4; i++)
            {
                target[offset + i] = origin[i];
            }

            target.CopyTo(buff, 0);
            this.Data = buff[0];
        }
        public void SetHalfByte(char data, bool isHigh = false)
        {
            SetHalfByte(ToByte(data), isHigh);
        }

        /// <summary>
        /// Takes either case of hex letter; any non-hex character yields 0, just like '0'.
        /// </summary>
        public static byte ToByte(char ch)
        {
            byte value = 0;

            if (ch >= '0' && ch <= '9')
            {
                value = (byte)(ch - 0x30);
            }
            else if (ch >= 'a' && ch <= 'f')
            {
                value = (byte)(ch - 'a' + 10);
            }
            else if (ch >= 'A' && ch <= 'F')
            {
                value = (byte)(ch - 'A' + 10);
            }

            return value;
        }
    }
}
