/*
 * Holds one operation's ROM range choice as three selector indexes and converts it to and from a
 * comma-separated setting string of triples (ROM type number, start, end). init parses the string
 * into RangeMap, which maps each type to its "start~end" pairs joined by commas, and derives
 * ProgramIndex, DataIndex and OptionIndex from it. getRangeSetting rebuilds a string from those
 * indexes, and ProgramRangeSetting hands out the stored pairs. The operation names "Lock" and
 * "USD" change the option default and leave the option part out of the output.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Caliburn.Micro;
using HOPE5000.Core;
using MCU_Type_8Bit = HOPE5000.Core.MCU_INFO_8BIT.emROM_Type_8Bit;

namespace HOPE5000.ViewModels.HT8
{
    public class SmartSettingInfoModel : PropertyChangedBase
    {
        #region 属性

        private bool _IsSelect;
        public  bool IsSelect
        {
            get { return _IsSelect; }
            set { _IsSelect = value; NotifyOfPropertyChange(() => IsSelect); }
        }   
        
        public string OperationName { get; private set; }
        public string RangeSetting = "";
        public int PageSize = 0x100;
        public Dictionary<int, string> RangeMap = new Dictionary<int, string>(4);
        
        private int _ProgramIndex;
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set { _ProgramIndex = value; NotifyOfPropertyChange(() => ProgramIndex); }
        }   

        private int _DataIndex;
        public int DataIndex
        {
            get { return _DataIndex; }
            set { _DataIndex = value; NotifyOfPropertyChange(() => DataIndex); }
        }

        private int _OptionIndex;
        public int OptionIndex
        {
            get { return _OptionIndex; }
            set { _OptionIndex = value; NotifyOfPropertyChange(() => OptionIndex); }
        }

        private bool hasDataROM = true;
        #endregion

        #region 

        public SmartSettingInfoModel(string operationName)
        {
            OperationName = operationName;
        }

        /// <summary>
        /// An empty string leaves the item unselected with default indexes. Otherwise spaces are
        /// removed and tokens are read in threes, dropping leftover tokens and any triple whose
        /// type is not an integer. With P as the FlashProgram number, "P,0,1FF,P,400,4FF" gives
        /// RangeMap[P] = "0~1FF,400~4FF".
        /// </summary>
        public void init(string rangeSetting = "", bool hasDataROM = true)
        {
            IsSelect = !string.IsNullOrEmpty(rangeSetting);
            this.hasDataROM = hasDataROM;
            RangeMap.Clear();
            if (IsSelect)
            {
                RangeSetting = rangeSetting.Replace(" ", "");
                string[] ranges = RangeSetting.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                int count = ranges.Length / 3;
                for (int i = 0; i < count; i++)
                {
                    int rType = 0;
                    if (int.TryParse(ranges[i * 3], out rType))
                    {
                        string rSetting = string.Format("{0}~{1}", ranges[i * 3 + 1], ranges[i * 3 + 2]);
                        if (RangeMap.ContainsKey(rType))
                        {
                            rSetting = "," + rSetting;
                            RangeMap[rType] += rSetting;
                        }
                        else
                        {
                            RangeMap.Add(rType, rSetting);
                        }
                    }
                }

                int romType = (int)MCU_Type_8Bit.FlashProgram;
                // ProgramIndex is 0 when the program entry is exactly "-1~-1", 1 for any other
                // ranges, and 2 when no program triple exists. Data and option only record whether
                // an entry is present.
                if (RangeMap.ContainsKey(romType))
                {
                    ProgramIndex = (RangeMap[romType].Equals("-1~-1") ? 0 : 1);
                }
                else
                {
                    ProgramIndex = 2;
                }

                romType = (int)MCU_Type_8Bit.FlashData;
                DataIndex = (hasDataROM && RangeMap.ContainsKey(romType)) ? 0 : 1;

                romType = (int)MCU_Type_8Bit.FlashOption;
                OptionIndex = RangeMap.ContainsKey(romType) ? 0 : 1;
            }
            else
            {
                ProgramIndex = 0;
                DataIndex = hasDataROM ? 0 : 1;
                OptionIndex = (OperationName.Equals("Lock") || OperationName.Equals("USD")) ? 1 : 0;
                RangeSetting = "";
            }
        }

        /// <summary>
        /// Returns the stored pairs for the given type only while ProgramIndex is 1, whichever type
        /// is asked for; otherwise it returns an empty string.
        /// </summary>
        public string ProgramRangeSetting(MCU_Type_8Bit romType)
        {
            string programRange = "";
            int rType = (int)romType;
            if (ProgramIndex == 1 && RangeMap.ContainsKey(rType))
            {
                programRange = RangeMap[rType];
            }
            return programRange;
        }

        /// <summary>
        /// Output stays empty unless the item is selected or ignore is true. Only the program part
        /// keeps explicit ranges: "0~1FF,400~4FF" becomes "0~1FF,P,400~4FF", then
        /// "0,1FF,P,400,4FF", then "P,0,1FF,P,400,4FF". ProgramIndex 2 adds no program part, and
        /// the data and option parts are written as type,-1,-1.
        /// </summary>
        public string getRangeSetting(bool ignore = false)
        {
            string programRange = "";
            if (IsSelect || ignore)
            {
                int rType = (int)MCU_INFO_8BIT.emROM_Type_8Bit.FlashProgram;
                if (ProgramIndex == 0)
                {
                    programRange = string.Format("{0},-1,-1", rType);
                }
                else if (ProgramIndex == 1 && RangeMap.ContainsKey(rType))
                {
                    programRange = RangeMap[rType];
                    if (programRange.Length > 0)
                    {
                        string temp = string.Format(",{0},", rType);
                        programRange = programRange.Replace(",", temp).Replace("~", ",");
                        programRange = rType + "," + programRange;
                    }
                }

                rType = (int)MCU_INFO_8BIT.emROM_Type_8Bit.FlashData;
                if (hasDataROM && DataIndex == 0)
                {
                    if (programRange.Length > 0) { programRange += ","; }
                    programRange += string.Format("{0},-1,-1", rType);
                }
                // Lock and USD never emit an option part, which matches their init default of
                // OptionIndex 1.
                if (!OperationName.Equals("Lock") && !OperationName.Equals("USD"))
                {
                    rType = (int)MCU_INFO_8BIT.emROM_Type_8Bit.FlashOption;
                    if (OptionIndex == 0)
                    {
                        if (programRange.Length > 0) { programRange += ","; }
                        programRange += string.Format("{0},-1,-1", rType);
                    }
                }
            }
            return programRange;
        }
        #endregion
    }
}
