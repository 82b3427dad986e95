/*
 * Defines a struct marshalled as 15 contiguous bytes for native interop: 3 for DeviceID, then 6
 * each for ChipBDA and VenderBDA. SizeConst fixes the length of each array.
 */
using System.Runtime.InteropServices;

namespace HOPE5000.Core
{
    public static class CustomizedParamType
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CUSTOMS_PARAM_32BIT
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] DeviceID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] ChipBDA;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] VenderBDA;
        }
    }
}
