/*
 * Lets the user edit two 24-bit seed records in a 32-bit MCU option block. init loads the MCU info
 * through IC_Manager_Agent. For option format 3 it decodes BDA_Seting[0] into a direction, an
 * increment and the low seed, and BDA_Seting[1] into the high seed. TryClose checks that both
 * seeds are hex, writes them back into the same two records, passes the structure to UpdateMcuInfo
 * and closes the window with a true result. init must run first, because _info, which TryClose
 * reads, is set only there.
 */
using System;
using System.Text;
using Caliburn.Micro;
using HOPE5000.Core;
using HandyControl.Controls;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32BDASettingViewModel : Caliburn.Micro.Screen
    {
        /// <summary>
        /// Direction index 0 goes with the even record types 4 and 6, and index 1 with the odd
        /// types 5 and 7.
        /// </summary>
        private int _LowUpDwonSelectIndex = 0;
        public int LowUpDwonSelectIndex {
            get { return _LowUpDwonSelectIndex; }
            set {
                _LowUpDwonSelectIndex = value;
                NotifyOfPropertyChange(() => LowUpDwonSelectIndex);
            }
        }

        private int _LowUpDwonIncrement = 1;

        public int LowUpDwonIncrement {
            get { return _LowUpDwonIncrement; }
            set
            {
                _LowUpDwonIncrement = value;
                NotifyOfPropertyChange(() => LowUpDwonIncrement);
            }
        }

        /// <summary>
        /// Seeds are kept as hex text, and these defaults stay unless init loads a matching record.
        /// </summary>
        private string _LowSeed = "0";

        public string LowSeed
        {
            get { return _LowSeed; }
            set
            {
                _LowSeed = value;
                NotifyOfPropertyChange(() => LowSeed);
            }
        }
        private string _HighSeed = "04AC44";

        public string HighSeed
        {
            get { return _HighSeed; }
            set
            {
                _HighSeed = value;
                NotifyOfPropertyChange(() => HighSeed);
            }
        }

        /// <summary>
        /// _mcuInfo supplies the pInfo handle that is passed back to UpdateMcuInfo, and _info is
        /// the decoded structure that TryClose edits.
        /// </summary>
        private MCU_INFO_NBIT _mcuInfo;
        private MCU_INFO_32BIT.MCU_Info_32Bit _info;
        public void init(MCU_INFO_NBIT mcuInfo) {
            _mcuInfo = mcuInfo;
            int[] recordTypeArr = { 4, 5, 6, 7 };
            object obj = null;
            // GetMcuInfo fills obj by ref. Any other result leaves _info unset and every property
            // at its default.
            if (IC_Manager_Agent.GetMcuInfo(mcuInfo.pInfo, ref obj) && obj != null && obj is MCU_INFO_32BIT.MCU_Info_32Bit)
            {
                _info = (MCU_INFO_32BIT.MCU_Info_32Bit)obj;
                if (_info.OptionType == MCU_INFO_32BIT.emOptionType.emOptionFormat3) {

                    int startIndex = 4;
                    int endIndex = 7;
                    MCU_INFO_32BIT.SPECIAL_DATA_32BIT st = _info.SmartInfo.BDA_Seting[0];
                    // Only record types 4 to 7 are decoded. Any other type leaves the low-seed
                    // fields as they are.
                    if (st.RecordType >= startIndex && st.RecordType <= endIndex)
                    {
                        //方向
                        LowUpDwonSelectIndex = st.RecordType % 2 == 0 ? 0 : 1;
                        //增量
                        if (st.RecordType == recordTypeArr[0] || st.RecordType == recordTypeArr[1])
                        {
                            LowUpDwonIncrement = 1;
                        }
                        else {
                            // Types 6 and 7 keep their increment in DataBuf[4]. For example, type
                            // 7 with DataBuf[4] = 3 gives index 1 and increment 3.
                            LowUpDwonIncrement = st.DataBuf[4];
                        }                        
                        //值
                        uint realValue = BitConverter.ToUInt32(st.DataBuf, 0);
                        // Only the low three bytes are kept: 0x12ABCDEF becomes 0xABCDEF and is
                        // shown as "ABCDEF", and 0x5 is shown as "000005".
                        realValue = realValue & 0xFFFFFF;
                        if (realValue >= 0)
                        {
                            LowSeed = realValue.ToString("X6");
                        }
                    }
                    // From the second record only the value is read. Its direction and DataBuf[4]
                    // are ignored.
                    st = _info.SmartInfo.BDA_Seting[1];
                    if (st.RecordType >= startIndex && st.RecordType <= endIndex)
                    {
                        //值
                        uint realValue = BitConverter.ToUInt32(st.DataBuf, 0);
                        realValue = realValue & 0xFFFFFF;
                        if (realValue >= 0)
                        {
                            HighSeed = realValue.ToString("X6");
                        }
                    }
                }                
            }            
        }

        public void TryClose() {
            string tempTip = "";
            // An empty or unparsable seed shows a tip, and nothing is written back.
            if (string.IsNullOrEmpty(LowSeed) || string.IsNullOrEmpty(HighSeed) || !IsHexSeed(LowSeed) || !IsHexSeed(HighSeed)) {
                tempTip = Langs.Lang.UserDefinedTip7;
            }else if (_info.OptionType == MCU_INFO_32BIT.emOptionType.emOptionFormat3)
            {
                int[] recordTypeArr = { 4, 5, 6, 7 };
                // Every field of both records is written here, so whatever these fields held
                // before is replaced.
                _info.SmartInfo.BDA_Seting[0].RomIndex = 3;
                _info.SmartInfo.BDA_Seting[0].Pack = 51;
                _info.SmartInfo.BDA_Seting[0].IsNeedBlank = true;
                byte[] addr = BitConverter.GetBytes(52u);
                Array.Copy(addr, _info.SmartInfo.BDA_Seting[0].OffsetAddress, _info.SmartInfo.BDA_Seting[0].OffsetAddress.Length);
                _info.SmartInfo.BDA_Seting[0].DataSizeByBits = 24;
                // Both seeds were checked above. All four parsed bytes go into
                // DataBuf[0..3].
                uint setValue = Convert.ToUInt32(LowSeed, 16);
                byte[] internalData = BitConverter.GetBytes(setValue);
                Array.Copy(internalData, 0, _info.SmartInfo.BDA_Seting[0].DataBuf, 0, internalData.Length);
                // An increment of 1 is stored as 0. The byte cast keeps only the low eight bits of
                // any other value.
                _info.SmartInfo.BDA_Seting[0].DataBuf[4] = (byte)(LowUpDwonIncrement == 1 ? 0 : LowUpDwonIncrement);
                // The record type is the direction index, plus 2 when the increment is not 1. For
                // example, index 1 with increment 3 gives 3, which is type 7, and index 0 with
                // increment 1 gives type 4.
                int signIndex = LowUpDwonSelectIndex == 0 ? 0 : 1;
                if (LowUpDwonIncrement != 1)
                {
                    signIndex += 2;
                }
                _info.SmartInfo.BDA_Seting[0].RecordType = recordTypeArr[signIndex];

                _info.SmartInfo.BDA_Seting[1].RomIndex = 3;
                _info.SmartInfo.BDA_Seting[1].Pack = 51;
                _info.SmartInfo.BDA_Seting[1].IsNeedBlank = true;
                addr = BitConverter.GetBytes(55u);
                Array.Copy(addr, _info.SmartInfo.BDA_Seting[1].OffsetAddress, _info.SmartInfo.BDA_Seting[1].OffsetAddress.Length);
                _info.SmartInfo.BDA_Seting[1].DataSizeByBits = 24;
                setValue = Convert.ToUInt32(HighSeed, 16);
                internalData = BitConverter.GetBytes(setValue);
                Array.Copy(internalData, 0, _info.SmartInfo.BDA_Seting[1].DataBuf, 0, internalData.Length);
                _info.SmartInfo.BDA_Seting[1].DataBuf[4] = 0;
                // The high record always gets type 6 with DataBuf[4] cleared.
                _info.SmartInfo.BDA_Seting[1].RecordType = recordTypeArr[2];
               
            }

            
            // If OptionType is not format 3 and both seeds parse, no record changes, but
            // UpdateMcuInfo still runs and the dialog still closes with true.
            if (tempTip.Length > 0)
            {
                HandyControl.Controls.MessageBox.Show(tempTip, "error");
            }
            else
            {
                // Both arguments are passed by ref, so UpdateMcuInfo may replace them. Setting
                // DialogResult ends a ShowDialog call.
                IC_Manager_Agent.UpdateMcuInfo<MCU_INFO_32BIT.MCU_Info_32Bit>(ref _mcuInfo.pInfo, ref _info, true);                
                (GetView() as System.Windows.Window).DialogResult = true;
            }
            
        }

        /// <summary>
        /// Uses the same parse as TryClose: non-hex text fails, and more than eight significant hex
        /// digits overflow a uint.
        /// </summary>
        private static bool IsHexSeed(string text)
        {
            try
            {
                Convert.ToUInt32(text, 16);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
