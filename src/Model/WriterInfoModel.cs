/*
 * Wraps the information block a programmer device reports, and gives it a display name and
 * firmware text for the UI. The static helpers work without an instance. GetPackageImage resolves
 * a package name to an image path through AppData\INI\package.ini, with a not-found image as the
 * final fallback. IsMatchDeviceID compares two devices byte by byte.
 */
using System;
using System.IO;
using static HOPE5000.Core.ManagerType;

namespace HOPE5000.Model
{
    public class WriterInfoModel : Caliburn.Micro.PropertyChangedBase
    {
        private string _Name = "";

        /// <summary>
        /// 烧录器名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { 
                _Name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public WriterInformationStruct writerStruct;

        public WriterInfoModel(WriterInformationStruct info, bool showId = true)
        {
            writerStruct = info;
            if (showId)
            {
                // Bytes 16–19 of DeviceID are appended in decimal. For example, bytes 1, 2, 3 and
                // 4 give "Name(1234)".
                Name = string.Format("{0}({1}{2}{3}{4})", info.DeviceName, info.DeviceID[16], info.DeviceID[17], info.DeviceID[18], info.DeviceID[19]);
            }else{
                Name = info.DeviceName;

            }
        }

        public string GetFWStr()
        {
            string firmware_version = "N/A";
            // A zero major version gives "N/A" even when a minor version is set. For example,
            // major 0x0102 with minor 0x05 gives "0102_05".
            if (writerStruct.FirmwareMajorVersion != 0)
            {
                firmware_version = writerStruct.FirmwareMajorVersion.ToString("X4");
                if (writerStruct.FirmwareMinorVersion != 0)
                {
                    firmware_version = firmware_version + "_" + writerStruct.FirmwareMinorVersion.ToString("X2");
                }
            }
            return firmware_version;
        }

        /// <summary>
        /// 根据package_str获取图片路径
        /// </summary>
        /// <param name="strPackage"></param>
        /// <param name="mcuType"></param>
        /// <returns></returns>
        public static string GetPackageImage(string strPackage, emMCU_InfoType mcuType, string mucName, bool special_package, string deviceName = "")
        {
            if (string.IsNullOrEmpty(strPackage))
            {
                return "/Resource/Images/NotFound.png";
            }
            string package_str = strPackage;
            // Drops the voltage suffix, so "ICP(12)x2 21V" looks up "ICP(12)x2".
            if (strPackage.StartsWith("ICP") && strPackage.EndsWith("V"))//exp: ICP(12)x2 21V
            {
                package_str = strPackage.Split(' ')[0];//取前一段
            }
            bool isHT32 = mcuType == emMCU_InfoType.MCU_INFO_32BIT_TYPE;
            if(isHT32)
            {
                string strsign = "";
                int left = package_str.IndexOf('{');
                int right = package_str.IndexOf('}');
                // A brace tag turns into an upper-case suffix, so "LQFP48{a}" becomes "LQFP48_A".
                // A brace at index 0 is not treated as a tag.
                if (right > left && left > 0)
                {
                    strsign = package_str.Substring(left + 1, right - left - 1).ToUpper();
                    package_str = package_str.Substring(0, left);
                    package_str = string.Format("{0}_{1}", package_str, strsign);
                }
            }
            

            string baseDir = AppDomain.CurrentDomain.BaseDirectory + @"AppData\";
            var picIni = new Syvadex.Util.IniFile(baseDir + @"INI\package.ini",false);
            string fileName = "";
            // Without a device name no lookup is made and the not-found image is returned.
            if (!string.IsNullOrEmpty(deviceName))
            {
                // Drops the trailing "(...)" that the constructor adds to Name, so the section
                // name matches.
                int index = deviceName.LastIndexOf('(');
                if (index > 0)
                {
                    deviceName = deviceName.Substring(0, index);
                }

                if (deviceName.StartsWith("G-ICPM00040"))
                {
                    deviceName = "G-ICPM00040";
                }
                else if (deviceName.StartsWith("e-LinkPro2") || deviceName.StartsWith("eLinkPro2"))
                {
                    deviceName = "e-LinkPro2";
                }
                // The device's own section is searched first. The fallback is HT32, then a guessed
                // HT32 path for 32-bit parts; for 8-bit parts it is HT8, or HT8_SPECIAL keyed by
                // MCU name and package.
                fileName = picIni.IniReadvalue(deviceName, package_str);

                if (string.IsNullOrEmpty(fileName))
                {
                    if (isHT32)
                    {
                        fileName = picIni.IniReadvalue("HT32", package_str);
                        if (string.IsNullOrEmpty(fileName))
                        {
                            fileName = $"HT32\\{package_str}.png";
                        }
                    }
                    else
                    {
                        if (special_package)
                        {
                            var key = string.Format("{0}_{1}", mucName, package_str);
                            fileName = picIni.IniReadvalue("HT8_SPECIAL", key);
                        }
                        else
                        {
                            fileName = picIni.IniReadvalue("HT8", package_str);
                        }
                    }
                }
            }

            string imageURI = "";
            if (!string.IsNullOrEmpty(fileName))
            {
                imageURI = baseDir + @"res\" + fileName;
            }
            // Guessed or configured paths that do not exist on disk also fall back to the
            // not-found resource.
            if (imageURI.Length == 0 || !File.Exists(imageURI))
            {
                imageURI = "/Resource/Images/NotFound.png";
            }
            return imageURI;
        }

        public static emParamType GetParamType(DeviceEnumType deviceType)
        {
            emParamType type = emParamType.emNoneParam;
            return type;
        }

        public static bool IsMatchDeviceID(WriterInfoModel w1, WriterInfoModel w2)
        {
            bool ret = false;
            if (w1 != null && w2 != null)
            {
                if(w1.writerStruct.DeviceID != null && w2.writerStruct.DeviceID != null)
                {
                    byte[] deviceid1 = w1.writerStruct.DeviceID;
                    byte[] deviceid2 = w2.writerStruct.DeviceID;
                    // IDs of different lengths never match. Two empty IDs do match, because the
                    // loop ends with i equal to the length.
                    if (deviceid1.Length == deviceid2.Length)
                    {
                        int i = 0;
                        for (; i < deviceid1.Length; i++)
                        {
                            if (deviceid1[i] != deviceid2[i])
                            {
                                break;
                            }
                        }
                        if (i == deviceid1.Length)
                        {
                            ret = true;
                        }
                    }
                }
            }
            return ret;
        }
    }
}
