namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// HT32 helpers named by the smart-programming range settings.
    /// </summary>
    public static class HT32Util
    {
        /// <summary>
        /// Bank numbers of the "bank,start,end" range triples, numbered as
        /// MCU_INFO_32BIT.emROM_Type_32Bit numbers the ROMs (the music save writes "0,-1,-1, 3,-1,-1,
        /// 4,-1,-1" for code, music and option).
        /// </summary>
        public enum EnumFlashPageBank
        {
            Code = 0,
            Data = 1,
            Boot = 2,
            Music = 3,
            Option = 4
        }
    }
}
