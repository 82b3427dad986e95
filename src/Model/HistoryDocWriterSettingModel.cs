using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HOPE5000.Core;

namespace HOPE5000.Model
{
    /// <summary>
    /// One writer parameter set kept in a file's history row. Its public fields carry the names
    /// and types of the writer parameter struct fields they remember, so Tool.TryCopyFiledsValue
    /// copies between the two by name. ToString gives the text the history file keeps
    /// ("Name=value&amp;..."), and the constructor reads it back.
    /// </summary>
    public class HistoryDocWriterSettingModel
    {
        public string ParamType = "";
        public bool Open3vProgrammingFlag;

        public bool MessageSimpleMode;
        public bool WriteProtection;
        public bool LoadLockICsOption;
        public bool TrimLDO_RCode;
        public bool NoDetectID;
        public bool ManualTrim;
        public bool SerialMode;
        public bool DIP_Covert;
        public bool NoDetectVDD;
        public byte BuzzerControl;
        public byte FilePos;
        public ushort TrimRC_VDD;
        public string UserSelectProgrammingPackage = "";

        public HistoryDocWriterSettingModel(string text)
        {
            foreach (string pair in (text ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = pair.IndexOf('=');
                FieldInfo field = pos > 0 ? GetType().GetField(pair.Substring(0, pos)) : null;
                if (field != null)
                {
                    field.SetValue(this, Convert.ChangeType(Uri.UnescapeDataString(pair.Substring(pos + 1)), field.FieldType, CultureInfo.InvariantCulture));
                }
            }
        }

        public override string ToString()
        {
            return string.Join("&", GetType().GetFields().Select(f =>
                f.Name + "=" + Uri.EscapeDataString(Convert.ToString(f.GetValue(this), CultureInfo.InvariantCulture) ?? "")));
        }

        /// <summary>
        /// The writer that uses each parameter type, by name, as writer history rows store it.
        /// </summary>
        static readonly Dictionary<string, ManagerType.DeviceEnumType> ParamWriter = new Dictionary<string, ManagerType.DeviceEnumType>
        {
            { ManagerType.emParamType.emElinkParam.ToString(), ManagerType.DeviceEnumType.em_eLink_HP5 },
            { ManagerType.emParamType.emeWriterProParam.ToString(), ManagerType.DeviceEnumType.em_eWriterPro },
            { ManagerType.emParamType.emeWriterPro2Param.ToString(), ManagerType.DeviceEnumType.em_eWriterPro2_8 },
            { ManagerType.emParamType.emBX_ProParam.ToString(), ManagerType.DeviceEnumType.em_BX_Writer },
            { ManagerType.emParamType.emGangWriter8Param.ToString(), ManagerType.DeviceEnumType.em_GangWriter8_8 },
            { ManagerType.emParamType.emGangWriter00Param.ToString(), ManagerType.DeviceEnumType.em_GangWriter00_8 },
            { ManagerType.emParamType.emeWriter32Param.ToString(), ManagerType.DeviceEnumType.em_eWriter32 },
            { ManagerType.emParamType.emeWriterPro_RFParam.ToString(), ManagerType.DeviceEnumType.em_eWriterPro_RF },
            { ManagerType.emParamType.emElinkPro2Param.ToString(), ManagerType.DeviceEnumType.em_eLinkPro2 },
            { ManagerType.emParamType.emPirParam.ToString(), ManagerType.DeviceEnumType.em_PIR_Writer },
            { ManagerType.emParamType.emeWriterPro2_32Param.ToString(), ManagerType.DeviceEnumType.em_eWriterPro2_32 },
            { ManagerType.emParamType.emGangWriter00_32Param.ToString(), ManagerType.DeviceEnumType.em_GangWriter00_32 },
            { ManagerType.emParamType.emeWriterPro2_RFParam.ToString(), ManagerType.DeviceEnumType.em_eWriterPro2_RF },
        };

        /// <summary>
        /// Adds the name of the writer that uses paramType to the device choices, after those
        /// already there and only once.
        /// </summary>
        public static void AddDeviceEnumType(List<string> deviceSelectionList, string paramType)
        {
            ManagerType.DeviceEnumType writer;
            if (paramType != null && ParamWriter.TryGetValue(paramType, out writer) && !deviceSelectionList.Contains(writer.ToString()))
            {
                deviceSelectionList.Add(writer.ToString());
            }
        }
    }
}
