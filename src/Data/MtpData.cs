/*
 * Declares enums for ROM kinds and for programming steps as consecutive integer codes.
 */
namespace HOPE5000.Data
{
    public enum MTP_Data_Type
    {
        emProgramROM = 0,
        emDataROM,
        emVoiceROM,
        emOptionROM,
        emCountROM
    }

    /// <summary>
    /// Values are consecutive codes 0 to 6, not bits.
    /// </summary>
    public enum SMART_Type : int
    {
        em_Erase = 0x00,
        em_Blank = 0x01,
        em_Verify = 0x02,
        em_Program = 0x03,
        em_Lock = 0x04,
        em_Special = 0x05,
        em_All = 0x06,
    }
}
