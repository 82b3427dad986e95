/*
 * Reports whether a device type supports the counter feature: true only for the four
 * DeviceEnumType values listed below.
 */
using System;
using System.Runtime.InteropServices;
namespace HOPE5000.Core
{
    public static partial class ManagerType
    {
        public static bool CanUseCounter(ManagerType.DeviceEnumType t)
        {
            bool result;
            // Any value outside these four yields false.
            result = (
                t == ManagerType.DeviceEnumType.em_eWriterPro2_8 ||
                t == ManagerType.DeviceEnumType.em_eWriterPro2_32 ||
                t == ManagerType.DeviceEnumType.em_eLinkPro2 ||
                t == ManagerType.DeviceEnumType.em_eLinkPro2_Others
                ) ? true : false;
            return result;
        }
    }
}
