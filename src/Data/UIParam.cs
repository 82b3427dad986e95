/*
 * Declares enums for parameter kinds, ROM kinds, operations, file types and calculation ranges;
 * the last is internal to this assembly.
 */
using System;
using HOPE5000.Model;

namespace HOPE5000.Data
{
    public enum emParamType
    {
        emNone_Param = 0x00,
        emElink_Param,
        emeWriterPro_Param
    };

    /// <summary>
    /// emCountROM is 4, one past the last ROM kind.
    /// </summary>
    public enum emROM_Type
    {
        emProgramROM = 0,
        emDataROM,
        emVoiceROM,
        emOptionROM,
        emCountROM,
    }

    [Flags]
    public enum emOperation
    {
        em_Erase = 0x00,
        em_Blank = 0x01,
        em_Verify = 0x02,
        em_Program = 0x03,
        em_Lock = 0x04,
        em_Read = 0x05
    }

    /// <summary>
    /// Each member is a separate bit from 0x01 to 0x10, with emNone_FileType as 0.
    /// </summary>
    public enum emFileType
    {
        emNone_FileType = 0x00,
        emOTP_FileType = 0x01,
        emMTP_FileType = 0x02,
        emPND_FileType = 0x04,
        emHEX_FileType = 0x08,
        emHEX_BXPRO_FileType = 0x10,
    }

    enum emCalRange
    {
        emNoneCalRange = -1,
        emProgram = 1,
        emProgramAndOption,
        emProgramAndOptionAndData,
        emReserveCalRange,
    };
}
