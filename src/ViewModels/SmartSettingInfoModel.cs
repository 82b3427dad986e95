/*
 * Holds one operation's erase/program range choices as a bindable view model. init parses a flat
 * comma-separated list of romType,startPage,pageCount triples into RangeMap and derives the three
 * selection indexes from it. getRangeSetting rebuilds a triple string from those indexes and the
 * map, and ProgramRangeSetting returns the stored ranges for one ROM type. init has to run first
 * so that RangeMap and hasDataROM reflect the imported file. Index 0 means the whole area
 * ("-1,-1") for main and data, and for the ID-code entry it means the entry is emitted.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;

namespace HOPE5000.ViewModels
{
    public class SmartSettingInfoModel : PropertyChangedBase
    {
        public string OperationName { get; private set; }

        private bool _IsSelect = false;
        private int _ProgramIndex = 0;
        private int _DataIndex = 0;
        private int _OptionIndex = 0;

        /// <summary>
        /// Keeps the imported string with all spaces removed, or empty when init received none.
        /// </summary>
        public string RangeSetting = "";
        /// <summary>
        /// Reset to 256 by every init call and not otherwise read in this class.
        /// </summary>
        public int PageSize = 256;


        // ***** RangeMap 说明 *****
        // RangeMap 用于存储 编程或查环 Range 设置信息
        // Key：存储类型 ROMType(emROM_Type_8Bit)
        // Value：Range 设置信息 起始页~页数[,起始页~页数 ...]

        public Dictionary<int, string> RangeMap = new Dictionary<int, string>(4);

        /// <summary>
        /// When false, init forces DataIndex to 1 and getRangeSetting never emits a data entry.
        /// </summary>
        private bool hasDataROM = true;

        public SmartSettingInfoModel(string operationName)
        {
            OperationName = operationName;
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

        // 导入数据时根据文件范围初始化
        public void init(string rangeSetting = "", bool hasDataROM = true) 
        {
            IsSelect = !string.IsNullOrEmpty(rangeSetting);
            this.hasDataROM = hasDataROM; // 默认有Data Flash

            PageSize = 256;
            RangeMap.Clear();

            if (IsSelect)
            {
                RangeSetting = rangeSetting.Replace(" ", "");

                // 有范围设置
                string[] items = RangeSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Integer division drops an incomplete trailing group, so seven items yield two
                // triples and the seventh is ignored.
                int ItemCount = items.Length / 3;

                for (int i = 0; i < ItemCount; i++)
                {
                    int romType = 0;
                    // 依次取 romType startPage pageCount
                    if (int.TryParse(items[i * 3], out romType))
                    {
                        // For items "0","0x00","0x80" this builds key 0 with value "0x00~0x80". A
                        // romType that int.TryParse rejects, such as "0x01", makes the whole
                        // triple be skipped.
                        string range = string.Format("{0}~{1}", items[i * 3 + 1], items[i * 3 + 2]);
                        if (RangeMap.ContainsKey(romType))
                        {
                            // 存在时直接追加
                            range = "," + range;
                            // Repeated keys accumulate, so a second main triple turns "0x00~0x80"
                            // into "0x00~0x80,0xf0~0x10".
                            RangeMap[romType] += range;
                        }
                        else
                        {
                            // 不存在时新增 
                            RangeMap.Add(romType, range); // 由第一个值(romType)确定key
                        }
                    }
                }

                int emRomType = (int)HOPE5000.Core.ManagerType.emROM_Type_8Bit.ROM_Main;
                if (RangeMap.ContainsKey(emRomType))
                {
                    // A main range of "-1~-1" selects whole-area mode (0), and anything else
                    // selects custom mode (1). If main is absent, ProgramIndex keeps whatever
                    // value it already had.
                    ProgramIndex = RangeMap[emRomType].Equals("-1~-1") ? 0 : 1;
                }

                emRomType = (int)HOPE5000.Core.ManagerType.emROM_Type_8Bit.ROM_Data;
                // The data area is treated as whole-area only when the file listed it and the
                // target has data flash; otherwise the index is 1.
                DataIndex = (hasDataROM && RangeMap.ContainsKey(emRomType)) ? 0 : 1;

                emRomType = (int)HOPE5000.Core.ManagerType.emROM_Type_8Bit.ROM_ID_Code;
                OptionIndex = RangeMap.ContainsKey(emRomType) ? 0 : 1;
            }
            else 
            {
                // 无范围设置
                ProgramIndex = 0;
                DataIndex = hasDataROM ? 0 : 1;
                // Lock and USD start with the ID-code entry deselected, and every other operation
                // starts with it selected.
                OptionIndex = (OperationName.Equals("Lock") || OperationName.Equals("USD")) ? 1 : 0;
                RangeSetting = "";
            }
        }

        public string ProgramRangeSetting(HOPE5000.Core.ManagerType.emROM_Type_8Bit romType) 
        {
            string Range = "";

            int index = (int)romType;
            // Returns stored ranges only in custom mode. In whole-area mode, or when the type has
            // no entry, it returns an empty string.
            if (ProgramIndex == 1 && RangeMap.ContainsKey(index)) // 自定义--用户编程
            {
                // 取出range值
                Range = RangeMap[index];
            }

            return Range;
        }

        public string getRangeSetting(bool ignore = false)
        {
            string Range = "";

            // Passing ignore lets a caller build the string even when this operation is not
            // selected.
            if (IsSelect || ignore) // 使用range设置 或 保存range设置
            {
                int emRomType = (int)HOPE5000.Core.ManagerType.emROM_Type_8Bit.ROM_Main;
                if (ProgramIndex == 0) // 全擦
                {
                    Range = string.Format("{0},-1,-1", emRomType);
                }
                else if(ProgramIndex == 1 && RangeMap.ContainsKey(emRomType)) // 自定义--用户编程
                {
                    // 取出range值
                    Range = RangeMap[emRomType];
                    if (Range.Length > 0)
                    {
                        // eg 0x00~0x80,0xf0~0x10 --> 0,0x00,0x80,0,0xf0,0x10
                        string RangeApp = string.Format(",{0},", emRomType);
                        // Commas are replaced before tildes, so the type number is inserted only
                        // between range pairs and never between a start and its count.
                        Range = Range.Replace(",", RangeApp);
                        Range = Range.Replace("~", ",");

                        Range = emRomType + "," + Range;
                    }
                }

                // Data Flash 增加
                emRomType = (int)HOPE5000.Core.ManagerType.emROM_Type_8Bit.ROM_Data;
                // With DataIndex 1 nothing is written for data, so custom data ranges read by init
                // are not reproduced here.
                if (hasDataROM && DataIndex == 0) // 全擦
                {
                    // The comma is added only after existing text, so a leading separator never
                    // appears.
                    if (Range.Length > 0) Range += ",";
                    Range += string.Format("{0},-1,-1", emRomType);
                }

                // 擦除选项及加密默认全擦
                if (!(OperationName.Equals("Lock") || OperationName.Equals("USD")))
                {
                    // For Lock and USD this entry is never written, whatever OptionIndex holds.
                    emRomType = (int)HOPE5000.Core.ManagerType.emROM_Type_8Bit.ROM_ID_Code;
                    if (OptionIndex == 0)
                    {
                        if (Range.Length > 0) Range += ",";
                        Range += string.Format("{0},-1,-1", emRomType);
                    }
                }
            }

            // Empty when the operation is unselected and ignore is false.
            return Range;
        }
    }
}
