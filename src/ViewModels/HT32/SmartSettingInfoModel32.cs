/*
 * Holds one operation's smart-write selection and converts between a flat comma-separated list of
 * bank,start,end triples and a readable "start~end" range text. init parses an incoming list,
 * keeps only Code-bank triples whose bounds are non-negative integers with end at least start, and
 * picks partial mode (ProgramIndex 1) if any remain, whole mode (0) otherwise. getRangeSetting
 * rebuilds a triple list from the selection, the mode and the range text, and adds a -1,-1
 * whole-bank triple for each other bank the caller asks for.
 */
using Caliburn.Micro;
using System;

namespace HOPE5000.ViewModels.HT32
{
    public class SmartSettingInfoModel32 : PropertyChangedBase
    {
        // 指令名
        public string OperationName { get; private set; }

        // 選択したかどうか
        private bool _IsSelect;

        public int PageSize = 1024;

        // 書き込み領域の番号
        private int _ProgramIndex;

        // 書き込み領域情報
        public string CodeRangeSetting = "";

        public SmartSettingInfoModel32(string operationName)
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
            set {
                _ProgramIndex = value;
                NotifyOfPropertyChange(() => ProgramIndex);
            }
        }
        
        public void init(string rangeSetting)
        {
            // A null or empty input leaves the entry unselected, with no range text and
            // ProgramIndex 0.
            IsSelect = !String.IsNullOrEmpty(rangeSetting);

            CodeRangeSetting = "";
            if (IsSelect)
            {
                String bankIndex = "" + (int)HT32Util.EnumFlashPageBank.Code;
                string v = rangeSetting.Replace(" ", "");
                // Spaces are removed and empty entries dropped before grouping tokens into
                // triples.
                string[] vs = v.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Integer division ignores one or two leftover tokens at the end.
                int length = vs.Length / 3;
                for (int i = 0; i < length; i++)
                {
                    if (vs[i * 3] == bankIndex)
                    {
                        int start = -1;
                        int end = -1;
                        // Whole-bank triples such as -1,-1 fail the start >= 0 test and so add no
                        // range text.
                        if (Int32.TryParse(vs[i * 3 + 1], out start) && Int32.TryParse(vs[i * 3 + 2], out end) && end >= start && start >= 0)
                        {
                            if (CodeRangeSetting.Length > 0)
                            {
                                CodeRangeSetting += ",";
                            }
                            // The original tokens are kept as written: with the Code bank value c,
                            // "c,0,3,c,8,9" becomes "0~3,8~9".
                            CodeRangeSetting += string.Format("{0}~{1}", vs[i * 3 + 1], vs[i * 3 + 2]);
                        }
                    }
                }
            }
            ProgramIndex = CodeRangeSetting.Length > 0 ? 1 : 0;     //すべてをより一部を優先する
        }
        public string getRangeSetting(bool hasOption, bool hasData,bool hasMusic ,bool hasBootMemory, bool ignore = false)
        {
            string rangeSetting = "";

            if (IsSelect || ignore)
            {
                string others = "";
                // The two arrays are parallel, so other banks are always emitted in the order
                // Data, Boot, Music, Option, whatever the parameter order.
                int[] indexs = new int[] { (int)HT32Util.EnumFlashPageBank.Data, (int)HT32Util.EnumFlashPageBank.Boot, (int)HT32Util.EnumFlashPageBank.Music, (int)HT32Util.EnumFlashPageBank.Option };
                bool[] hasMemorys = new bool[] { hasData, hasBootMemory, hasMusic, hasOption };

                for (int i = 0; i < hasMemorys.Length; i++)
                {
                    if (hasMemorys[i])
                    {
                        if (others.Length > 0)
                        {
                            others += ",";
                        }
                        others += string.Format("{0},{1},{2}", indexs[i], -1, -1);
                    }
                }

                if (ProgramIndex == 1)
                {
                    if (!String.IsNullOrEmpty(CodeRangeSetting))
                    {
                        int bankIndex = (int)HT32Util.EnumFlashPageBank.Code;
                        string bankIndexChar = String.Format(",{0},", bankIndex);
                        // Commas are replaced before tildes, so only the original separators get
                        // the bank prefix: "0~3,8~9" becomes "0,3,c,8,9" here and "c,0,3,c,8,9" on
                        // the next line.
                        rangeSetting = CodeRangeSetting.Replace(",", bankIndexChar).Replace("~", ",");
                        rangeSetting = (bankIndex) + "," + rangeSetting;
                    }
                    else
                    {
                        // In partial mode with no range text the result is null, and the check
                        // below then skips the other banks too.
                        rangeSetting = null;
                    }
                }
                else
                {
                    // Whole mode writes the Code bank with -1,-1 bounds.
                    rangeSetting = string.Format("{0},{1},{2}", (int)HT32Util.EnumFlashPageBank.Code, -1, -1);
                }

                if (!String.IsNullOrEmpty(rangeSetting) && others.Length > 0)
                {
                    rangeSetting = rangeSetting + "," + others;
                }
            }

            // When the entry is unselected and ignore is false, this is an empty string.
            return rangeSetting;
        }
    }
}
