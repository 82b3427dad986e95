/*
 * Holds one operation's code-range choice and converts between a flat list of "zone,start,end"
 * triples and a "start~end" text shown to the user. init reads triples and keeps only zone 0
 * ranges that are valid. getRangeSetting builds triples again and adds "-1,-1" entries for zones
 * 1, 3 and 4 according to its flags.
 */
using System;
using Caliburn.Micro;
using HOPE5000.Core.MCU_INFO_32BIT.STM32;
using HOPE5000.Core.Util;
using HOPE5000.ViewModels;

namespace HOPE5000.ViewModels.HT32
{
    public class SmartSettingInfoModel32 : PropertyChangedBase
    {
        public string OperationName { get; private set; }
        public int PageSize = 1024;

        public SmartSettingInfoModel32(string operationName)
        {
            OperationName = operationName;
        }

        private bool _IsSelect;
        public bool IsSelect
        {
            get { return _IsSelect; }
            set
            {
                _IsSelect = value;
                NotifyOfPropertyChange(() => IsSelect);
            }
        }

        public string CodeRangeSetting = "";
        private int _ProgramIndex;
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set
            {
                _ProgramIndex = value;
                NotifyOfPropertyChange(() => ProgramIndex);
            }
        }

        /// <summary>
        /// Any non-empty input sets IsSelect. Tokens are read three at a time, and one or two
        /// tokens left at the end are ignored. For example, "0,0,99, 3,-1,-1, 0,200,100" keeps only
        /// "0~99": zone 3 is skipped and 200..100 has its end below its start. The text keeps the
        /// tokens as written, not the parsed numbers.
        /// </summary>
        public void init(string rangeSetting)
        {
            IsSelect = string.IsNullOrEmpty(rangeSetting) ? false : true;
            CodeRangeSetting = "";
            if (IsSelect)
            {
                string flagKey = 0.ToString();
                string code_str = rangeSetting.Replace(" ", "");
                string[] dpStr = code_str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                int len = dpStr.Length / 3;
                for (int i = 0; i < len; i++)
                {
                    if (dpStr[i * 3] == flagKey)
                    {
                        int stv = -1, endv = -1;
                        if (int.TryParse(dpStr[i * 3 + 1], out stv) && int.TryParse(dpStr[i * 3 + 2], out endv))
                        {
                            if ((endv < stv) || stv < 0)
                            {
                                continue;
                            }
                            if (CodeRangeSetting.Length > 0)
                            {
                                CodeRangeSetting += ",";
                            }
                            CodeRangeSetting += string.Format("{0}~{1}", dpStr[i * 3 + 1], dpStr[i * 3 + 2]);
                        }
                    }
                }
            }

            // 1 means at least one explicit range was kept; 0 means the whole zone 0 is used.
            ProgramIndex = CodeRangeSetting.Length > 0? 1 : 0;
        }

        /// <summary>
        /// Returns "" when not selected and ignore is false. ProgramIndex 1 with no ranges gives
        /// null, and no other zones are added then.
        /// </summary>
        public string getRangeSetting(bool hasOption, bool hasData, bool hasMusic, bool ignore = false)
        {
            string retv = "";
            if (IsSelect || ignore)
            {
                string fistext = "";
                // Paired by position with areaAry: data gives zone 1, music zone 3, option zone 4.
                int[] zoneAry = new int[] { 1, 3, 4 };
                bool[] areaAry = new bool[] { hasData, hasMusic, hasOption };
                for (int i = 0; i < areaAry.Length; i++)
                {
                    if (areaAry[i])
                    {
                        if (fistext.Length > 0)
                        {
                            fistext += ",";
                        }
                        fistext += string.Format("{0},-1,-1", zoneAry[i]);
                    }
                }

                if (ProgramIndex == 1)
                {
                    if (!string.IsNullOrEmpty(CodeRangeSetting))
                    {
                        int flagKey = 0;
                        string rr = string.Format(",{0},", flagKey);
                        // For example, "0~99,200~300" becomes "0~99,0,200~300" and then
                        // "0,99,0,200,300"; the line below prefixes it to make "0,0,99,0,200,300".
                        retv = CodeRangeSetting.Replace(",", rr).Replace("~", ",");
                        retv = flagKey + "," + retv;
                    }
                    else
                    {
                        retv = null;
                    }
                }
                else
                {
                    // With hasData and hasOption set, the final result is
                    // "0,-1,-1,1,-1,-1,4,-1,-1".
                    retv = string.Format("{0},-1,-1", 0);
                }
                if (!string.IsNullOrEmpty(retv) && fistext.Length > 0)
                {
                    retv = retv + "," + fistext;
                } 
            }

            return retv;
        }


    }
}
