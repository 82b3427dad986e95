/*
 * Holds one operation's range selection as a bindable model. init parses a comma-separated string
 * of id,start,end triples into RangeMap, keyed by numeric id, and derives the three selection
 * indexes from it. getRangeSetting rebuilds a triple string from those indexes, and
 * ProgramRangeSetting returns the stored ranges for one id. The index properties raise change
 * notifications so a view can bind to them. init should run first, so that RangeMap and the ROM
 * flags reflect the input.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using HOPE5000.Core;
using WPFLocalizeExtension.Engine;
using static HOPE5000.Core.MCU_INFO_8BIT;

namespace HOPE5000.ViewModels.HT8
{
    public class SmartSettingInfoModel : PropertyChangedBase
    {
        private bool _IsSelect;

        private int _ProgramIndex;
        private int _DataIndex;
        private int _OptionIndex;

        public String OperationName { get; private set; }
        public String RangeSetting = "";
        public int PageSize = 256;
        /// <summary>
        /// Values are "start~end" strings; several ranges for the same id are joined by commas. The
        /// 4 is only an initial capacity.
        /// </summary>
        public Dictionary<int, String> RangeMap = new Dictionary<int, string>(4);

        private bool hasDataROM = true;
        private bool hasVoiceROM = false;

        public SmartSettingInfoModel(String operationName)
        {
            this.OperationName = operationName;
        }

        public bool IsSelect
        {
            get { return _IsSelect; }
            set
            {
                _IsSelect = value;
                NotifyOfPropertyChange(() => IsSelect);
            }
        }
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set
            {
                _ProgramIndex = value;
                NotifyOfPropertyChange(() => ProgramIndex);
            }
        }
        public int DataIndex
        {
            get { return _DataIndex; }
            set
            {
                _DataIndex = value;
                NotifyOfPropertyChange(() => DataIndex);
            }
        }
        public int OptionIndex
        {
            get { return _OptionIndex; }
            set
            {
                _OptionIndex = value;
                NotifyOfPropertyChange(() => OptionIndex);
            }
        }

        public void init(String rangeSetting = "", bool hasDataROM = true, bool hasVoiceROM = false)
        {
            // IsSelect is true only for a non-empty string, and it decides which branch sets the
            // indexes.
            this.IsSelect = !String.IsNullOrEmpty(rangeSetting);
            this.hasDataROM = hasDataROM;
            this.hasVoiceROM = hasVoiceROM;

            RangeMap.Clear();
            if (IsSelect)
            {
                RangeSetting = rangeSetting.Replace(" ", "");
                String[] arr = RangeSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Integer division drops a trailing incomplete group, so "0,1,2,1" yields one
                // triple. Groups whose id fails to parse are skipped.
                int arrCount = arr.Length / 3;
                for (int i = 0; i < arrCount; i++)
                {
                    int id = 0;
                    if (Int32.TryParse(arr[i * 3], out id))
                    {
                        String range = String.Format("{0}~{1}", arr[i * 3 + 1], arr[i * 3 + 2]);
                        // A repeated id appends to its entry, so "0,0,F,0,10,1F" gives RangeMap[0]
                        // = "0~F,10~1F".
                        if (RangeMap.ContainsKey(id))
                        {
                            range = "," + range;
                            RangeMap[id] += range;
                        }
                        else
                        {
                            RangeMap.Add(id, range);
                        }
                    }
                }

                //Program Flash
                {
                    int id = 0;
                    // "-1~-1" is what getRangeSetting writes for index 0, so it maps back to 0.
                    // Any other range gives 1. A missing id 0 gives 1 with voice ROM, otherwise 2.
                    if (RangeMap.ContainsKey(id))
                        ProgramIndex = RangeMap[id].Equals("-1~-1") ? 0 : 1;
                    else
                        ProgramIndex = hasVoiceROM ? 1 : 2;
                }
                //Data Flash
                {
                    int id = 1;
                    // Index 0 only when data ROM exists and id 1 appeared in the string.
                    DataIndex = hasDataROM && RangeMap.ContainsKey(id) ? 0 : 1;
                }
                //Option
                {
                    int id = 3;
                    OptionIndex = RangeMap.ContainsKey(id) ? 0 : 1;
                }
            }
            else
            {
                ProgramIndex = 0;
                DataIndex = hasDataROM ? 0 : 1;
                // Lock and USD default to 1, and getRangeSetting never emits the option entry for
                // them anyway.
                OptionIndex = (OperationName.Equals("Lock") || OperationName.Equals("USD")) ? 1 : 0;
                RangeSetting = "";
            }
        }

        public String ProgramRangeSetting(emROM_Type_8Bit romType)
        {
            String ret = "";
            int id = (int)romType;

            // Returns the entry for romType's numeric value only when ProgramIndex is 1; otherwise
            // it returns an empty string.
            if (ProgramIndex == 1 && RangeMap.ContainsKey(id))
            {
                ret = RangeMap[id];
            }
            return ret;
        }

        public String getRangeSetting(bool ignore = false)
        {
            String ret = "";

            // ignore forces a rebuild even when init received no string.
            if (IsSelect || ignore)
            {
                //Program Flash
                int id = 0;
                if (ProgramIndex == 0)
                {
                    ret = String.Format("{0},-1,-1", id);
                }
                else if (ProgramIndex == 1 && RangeMap.ContainsKey(id))
                {
                    ret = RangeMap[id];
                    if (ret.Length > 0)
                    {
                        string newId = String.Format(",{0},", id);
                        // Tracing "0~F,10~1F": commas become ",0,", giving "0~F,0,10~1F". Then
                        // tildes become commas, and the id prefix yields "0,0,F,0,10,1F".
                        // ProgramIndex 2 emits nothing here.
                        ret = ret.Replace(",", newId).Replace("~", ",");
                        ret = id.ToString() + "," + ret;
                    }
                }

                //Data Flash
                id = 1;
                // Later entries get a leading comma only when ret already holds text, so no string
                // starts with a comma.
                if (hasDataROM && DataIndex == 0)
                {
                    if (ret.Length > 0)
                        ret += ",";
                    ret += String.Format("{0},-1,-1", id);
                }
                if (!OperationName.Equals("Lock") && !OperationName.Equals("USD"))
                {
                    //Option
                    id = 3;
                    if (OptionIndex == 0)
                    {
                        if (ret.Length > 0)
                            ret += ",";
                        ret += String.Format("{0},-1,-1", id);
                    }
                }
            }

            // Empty when IsSelect is false and ignore is false.
            return ret;
        }
    }
}
