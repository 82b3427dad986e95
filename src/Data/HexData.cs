/*
 * Converts a program image between raw bytes and a word grid for a hex editor. byteToHex reads
 * ProgramData, pairs its bytes into four-digit hex words, pads the list and builds one address
 * label per row of eight words. HexToByte writes the edited words back into ProgramData. Both
 * methods work only through the static fields, so byteToHex needs ProgramData set first, and
 * HexToByte reads whatever list byteToHex or the editor left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Caliburn.Micro;
using System.Windows.Documents;
using System.Windows;

namespace HOPE5000.Data
{
    public static class HexData
    {
        public static byte[] ProgramData;
        /// <summary>
        /// One entry per word, where Address is the word index; byteToHex replaces the whole
        /// collection.
        /// </summary>
        public static BindableCollection<HexDataStruct> HexDataList;
        public static BindableCollection<string> HexAdressHeaderList;

        /// <summary>
        /// Builds both lists in temporaries and assigns them at the end, so the fields are only
        /// ever replaced by finished collections. Returns 0 in every case.
        /// </summary>
        public static int byteToHex()
        {
            BindableCollection<HexDataStruct> HexDataListtemp = new BindableCollection<HexDataStruct>();
            BindableCollection<string> HexAdressHeaderListtemp = new BindableCollection<string>();

            // An odd trailing byte is kept out of the pair loop and gets "00" as its low byte
            // afterwards.
            int Sheft = (ProgramData.Count() % 2);//是否為偶數個byte,奇數則補0
            int CountNumber = ProgramData.Count();
            if (Sheft != 0) CountNumber -= 1;
            int number = 0;
            int i = 0;
            // The ++i below plus the loop's own i++ step two bytes per word, high byte first, and
            // on exit i indexes any odd last byte; e.g. {0x0A, 0xFF, 0x12} gives "0AFF" at 0, then
            // "1200" at 1.
            for (; i < CountNumber; i++, number++)
            {
                string HighString = ProgramData[i].ToString("X");
                // ToString("X") drops a leading zero, so values under 16 get one back, e.g. 0x0A
                // becomes "0A".
                if (ProgramData[i] < 16) HighString = "0" + HighString;

                string LowString = ProgramData[++i].ToString("X");
                if (ProgramData[i] < 16) LowString = "0" + LowString;

                HexDataListtemp.Add(new HexDataStruct { HexDataStr = HighString + LowString, Address = number });                
            }
            if (Sheft != 0)
            {
                string HighString = ProgramData[i].ToString("X");
                if (ProgramData[i] < 16) HighString = "0" + HighString;
                HexDataListtemp.Add(new HexDataStruct { HexDataStr = HighString + "00", Address = number++});
            }
            // Pads with "0000" through address 287, so the grid holds at least 288 words; an empty
            // image becomes 288 zero words.
            if (number <= 287)
            {
                for (; number <= 287; number++)
                {
                    HexDataListtemp.Add(new HexDataStruct { HexDataStr = "0000", Address = number });
                }
            }
            // Fills the last row up to eight words, e.g. 290 words get six more to reach 296.
            if ((number % 8) != 0)
            {
                int count = (number % 8);
                for (int aaa = 0; aaa < 8 - count; number++, aaa++)
                {
                    HexDataListtemp.Add(new HexDataStruct { HexDataStr = "0000", Address = number });
                }
            }
            HexDataList = HexDataListtemp;

            // One label per row of eight words, e.g. 288 words give 36 labels, "0000:" to "0118:".
            int GridColufng = (HexDataList.Count / 8);
            int GridShfte= (HexDataList.Count % 8);//是否為8的倍數
            if(GridShfte != 0) GridColufng++;
            for (int row = 0; row < GridColufng; row++)
            {
                string HexString = "0000";
                // Pads the hex address of the row's first word to four digits, e.g. row 2 gives 16
                // and "0010:"; from 4096 on the label stays "0000" with no colon.
                if (row*8 < 16)
                {
                    HexString = "000" + (row*8).ToString("X") + ":";
                }
                else if (row * 8 < 256)
                {
                    HexString = "00" + (row * 8).ToString("X") + ":";
                }
                else if (row * 8 < 4096)
                {
                    HexString = "0" + (row * 8).ToString("X") + ":";
                }
                HexAdressHeaderListtemp.Add(HexString);
            }
            if ((GridColufng * 8 )< 280)
            {
                for (GridColufng++; (GridColufng * 8) <= 280; GridColufng++)
                {
                    {
                        string HexString = "0000";
                        if (GridColufng * 8 < 16)
                        {
                            HexString = "000" + (GridColufng * 8).ToString("X") + ":";
                        }
                        else if (GridColufng * 8 < 256)
                        {
                            HexString = "00" + (GridColufng * 8).ToString("X") + ":";
                        }
                        else if (GridColufng * 8 < 4096)
                        {
                            HexString = "0" + (GridColufng * 8).ToString("X") + ":";
                        }
                        HexAdressHeaderListtemp.Add(HexString);
                    }
                    
                }
            }
            HexAdressHeaderList = HexAdressHeaderListtemp;

            return 0;
        }

        /// <summary>
        /// Returns 1 at the first entry that is not exactly four characters and leaves ProgramData
        /// unchanged; Convert.ToByte throws on non-hex text. On success ProgramData holds two bytes
        /// per entry, padding included, e.g. 576 bytes for 288 words.
        /// </summary>
        public static int HexToByte()
        {
            List<byte> bytetemp = new List<byte>();
            for (int i = 0; i < HexDataList.Count(); i++)
            {
                if (HexDataList[i].HexDataStr.Length != 4) return 1;
                bytetemp.Add(Convert.ToByte(HexDataList[i].HexDataStr.Substring(0, 2), 16));
                bytetemp.Add(Convert.ToByte(HexDataList[i].HexDataStr.Substring(2, 2), 16));
            }
            byte[] dd = new byte[bytetemp.Count()];
            for (int i = 0; i < bytetemp.Count(); i++)
            {
                dd[i] = bytetemp[i];
            }
            ProgramData = dd;
            return 0;
        }
    }

    public class ParagraphDataStruct:PropertyChangedBase
    {
        private string paragraphData;
        public string ParagraphDataStr
        {
            get { return this.paragraphData; }
            set { this.paragraphData = value; }
        }
    }

    /// <summary>
    /// Grid cell holding one four-digit hex word and its word index; its setters store values
    /// without raising change notifications.
    /// </summary>
    public class HexDataStruct:PropertyChangedBase
    {
        private string hexData;
        public string HexDataStr
        {
            get { return this.hexData; }
            set { this.hexData = value; }
        }

        private int address;
        public int Address
        {
            get { return this.address; }
            set { this.address = value; }
        }
    }

    /// <summary>
    /// Min/max pair whose setters raise change notifications for binding.
    /// </summary>
    public class AddressRange : PropertyChangedBase
    {
        private int _rangeMin;
        private int _rangeMax;

        public int RangeMin
        {
            get { return _rangeMin; }
            set
            {
                _rangeMin = value;
                NotifyOfPropertyChange(() => RangeMin);
            }
        }

        public int RangeMax
        {
            get { return _rangeMax; }
            set
            {
                _rangeMax = value;
                NotifyOfPropertyChange(() => RangeMax);
            }
        }
    }
}
