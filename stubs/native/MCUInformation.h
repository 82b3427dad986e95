/* Shared by the IC manager and writer manager stand-ins (ICManager.c, WriterManager.c): MCU_INFO and
   the IC manager's blocks behind it (MCU_Info_8Bit / MCU_Info_32Bit, laid out as the C# structs
   marshal) with access to their ROMs, the writer parameter blocks behind WI_Data, and the checksums
   both compute. */
#ifndef MCU_INFORMATION_H
#define MCU_INFORMATION_H
#include <stddef.h>
#include <stdint.h>
#include <string.h>

typedef uint16_t wchar16;
typedef int32_t BOOL32;

#define MAX_LINE 1000

typedef struct { int32_t InfoType; void *MCU_Info; void *Reserved; } MCU_INFO;

/* ---- MCU_INFO_8BIT ---- */
typedef struct {
    uint8_t *ProgramBuffer, *OptionBuffer, *FinalOptionBuffer, *VoiceBuffer, *DataBuffer;
    uint32_t ProgramSizebyBytes, OptionSizeByBytes, VoiceSizeByBytes, DataSizeByBytes;
    BOOL32 HasProgram, HasOption, HasVoice, HasData;
    uint32_t ProgramStartAddress, OptionStartAddress, VoiceStartAddress, DataStartAddress;
} DATA_STRUCT_8BIT;

typedef struct {
    BOOL32 IsCheckSum_V104; int32_t CalcuteRange; uint16_t CheckSum; BOOL32 RangeIncludeBootloader;
    BOOL32 HasVerifyCode; uint16_t VerifyCode;
    BOOL32 HasUserCode; int32_t UserCodeType; uint8_t UserCode[3];
    BOOL32 Open3vProgrammingFlag; BOOL32 Open3vTrimFlag;
} OPTION_INFO_8BIT;

typedef struct {
    int32_t RecordType; int32_t RomIndex; uint8_t OffsetAddress[3]; uint8_t DataSizeByBytes; uint8_t Pack;
    BOOL32 IsNeedBlank; uint8_t DataBuf[16899];
} SPECIAL_DATA_8BIT;

typedef struct {
    char EraseSetting[MAX_LINE], BlankSetting[MAX_LINE], VerifySetting[MAX_LINE], ProgramSetting[MAX_LINE],
         LockSetting[MAX_LINE], SmartOtherSetting[MAX_LINE];
    SPECIAL_DATA_8BIT SpecialSetting[3];
    BOOL32 CheckID; uint32_t AuthorizationCount;
} SMART_INFO_8BIT;

typedef struct {
    char TrimVolt3V[MAX_LINE], TrimVolt5V[MAX_LINE], ProgramVolt3V[MAX_LINE], ProgramVolt5V[MAX_LINE],
         PartialLock[MAX_LINE], SupportProgrammingPackages[MAX_LINE];
    BOOL32 HasBootloader; uint32_t BootloaderSizeByBytes;
    BOOL32 SupportSlaveIC_Flag; BOOL32 UserDefineFlag; wchar16 SlaveIC_FileName[MAX_LINE];
    char SlaveIC_SupportProgrammingPackages[MAX_LINE]; uint8_t SlaveIC_SmartSetting;
    BOOL32 Support3V_ProgramForICP, SupportDIP_Covert, SupportWriterTrim, HideROM_Data, GenerateByIDE3000,
           LockICWhileProgramming;
    uint16_t MinPageSize; uint8_t ProgramROM_Width; BOOL32 EmulatedData; BOOL32 ForceLockAfterProgram;
    uint8_t ProgrammingIndex;
    BOOL32 SupportReadVerifyCode; int32_t ReadIC_CalcuteRange; uint16_t ReadIC_VerifyCode; uint16_t ReadIC_CheckSum;
    BOOL32 SupportReadIcChecksum; BOOL32 SupportIdentifyCode;
    int32_t UserCodeType; uint8_t UserCode[3]; uint32_t CurrentSerialNum[3]; uint32_t SupportWritersType;
    int32_t SubParamType; void *Param;
} OPTIONAL_ITEMS_8BIT;

typedef struct {
    int32_t DriverType; void *MI_Data; int32_t FileType;
    DATA_STRUCT_8BIT DataInfo; OPTION_INFO_8BIT OptionInfo; SMART_INFO_8BIT SmartInfo;
    int32_t DeviceType; int32_t ParameterType; void *WI_Data; OPTIONAL_ITEMS_8BIT OptionalItems;
    wchar16 DriverVersion[16];
} MCU_Info_8Bit;

/* ---- MCU_INFO_32BIT ---- */
typedef struct {
    int32_t RecordType; int32_t RomIndex; uint8_t OffsetAddress[4]; uint8_t DataSizeByBits; uint8_t Pack;
    BOOL32 IsNeedBlank; uint8_t DataBuf[4224 * 4 + 3];
} SPECIAL_DATA_32BIT;

typedef struct {
    BOOL32 DisableSecurityLibraryFlag; uint32_t DisablePassword; BOOL32 EnableSecurityLibraryFlag;
    uint32_t EnablePassword; uint32_t BeginSector, DataStartSector, EndSector;
} SECURITY_LIBRARY;

typedef struct {
    uint8_t *ProgramBuffer, *OptionBuffer, *DataBuffer, *MusicBuffer, *BootMemoryBuffer;
    uint32_t ProgramSizeByBytes, ProgramAvalidSizeByBytes, OptionSizeByBytes, OptionAvalidSizeByBytes,
             DataSizeByBytes, DataAvalidSizeByBytes, MusicSizeByBytes, MusicAvalidSizeByBytes,
             BootMemoryByBytes, BootMemoryAvalidSizeByBytes;
    uint32_t ProgramStartAddress, OptionStartAddress, DataStartAddress, MusicStartAddress, BootMemoryStartAddress;
    BOOL32 HasProgram, HasOption, HasData, HasMusic, HasBootMemory;
} DATA_STRUCT_32BIT;

typedef struct {
    char EraseSetting[MAX_LINE], BlankSetting[MAX_LINE], ProgramSetting[MAX_LINE], VerifySetting[MAX_LINE],
         LockSetting[MAX_LINE], SmartOtherSetting[MAX_LINE];
    SPECIAL_DATA_32BIT BDA_Seting[2];
    SPECIAL_DATA_32BIT SpecialSetting[3];
    BOOL32 CheckID; uint32_t AuthorizationCount;
} SMART_INFO_32BIT;

typedef struct {
    uint8_t IC_Type; char SupportProgrammingPackages[MAX_LINE]; char ProtectionOrSectorConfig[2000];
    uint16_t MinPageSize, LockBitSize, FuncMap;
    BOOL32 HasSecurityLibrary, HasAdvanceAccess, HasLockAction, HasMusicFunction;
    BOOL32 SupportReadIC_CRC; uint16_t ReadIC_CRC; uint32_t CurrentSerialNum[3]; uint32_t SupportWritersType;
    BOOL32 SupportBootAP_MODE; int32_t SubParamType; void *Param;
} OPTIONAL_ITEMS_32BIT;

typedef struct {
    int32_t DriverType; void *MI_Data; int32_t FileType; DATA_STRUCT_32BIT DataInfo;
    int32_t OptionType; void *OptionInfo; SECURITY_LIBRARY SecurityLibrary; SMART_INFO_32BIT SmartInfo;
    int32_t DeviceType; int32_t ParameterType; void *WI_Data; OPTIONAL_ITEMS_32BIT OptionalItems;
    wchar16 DriverVersion[16];
} MCU_Info_32Bit;

/* the writer parameter blocks behind WI_Data (WriterParamType.PRO2_PARAM_8BIT / PRO2_PARAM_32BIT) */
typedef struct {
    char SW_Version[MAX_LINE], UserSelectProgrammingPackage[MAX_LINE];
    uint8_t BuzzerControl, FilePos; uint16_t TrimRC_VDD;
    BOOL32 MessageSimpleMode, WriteProtection, LoadLockICsOption, TrimLDO_RCode, NoDetectID, ManualTrim, SerialMode,
           NoDetectVDD, DIP_Covert, IgnoreCheckFirmwareVersion;
    int32_t SubParamType; void *Param;
} PRO2_PARAM_8BIT;
typedef struct {
    char SW_Version[MAX_LINE], UserSelectProgrammingPackage[MAX_LINE];
    uint8_t BuzzerControl, FilePos;
    BOOL32 MessageSimpleMode, NoDetectID, IgnoreCheckFirmwareVersion;
    int32_t SubParamType; void *Param;
} PRO2_PARAM_32BIT;

/* the sizes and offsets the C# structs marshal to (64-bit) */
_Static_assert(sizeof(MCU_Info_8Bit) == 66096, "MCU_Info_8Bit layout");
_Static_assert(offsetof(MCU_Info_8Bit, SmartInfo) == 156, "MCU_Info_8Bit.SmartInfo");
_Static_assert(offsetof(MCU_Info_8Bit, OptionalItems) == 56944, "MCU_Info_8Bit.OptionalItems");
_Static_assert(offsetof(OPTIONAL_ITEMS_8BIT, Param) == 9112, "OPTIONAL_ITEMS_8BIT.Param");
_Static_assert(sizeof(MCU_Info_32Bit) == 93912, "MCU_Info_32Bit layout");
_Static_assert(offsetof(MCU_Info_32Bit, SmartInfo) == 188, "MCU_Info_32Bit.SmartInfo");
_Static_assert(offsetof(MCU_Info_32Bit, OptionalItems) == 90816, "MCU_Info_32Bit.OptionalItems");
_Static_assert(offsetof(OPTIONAL_ITEMS_32BIT, Param) == 3056, "OPTIONAL_ITEMS_32BIT.Param");
_Static_assert(sizeof(PRO2_PARAM_8BIT) == 2056 && sizeof(PRO2_PARAM_32BIT) == 2032, "writer parameters");

/* what MI_Data points at: the head of the IC manager's record of an opened file */
typedef struct {
    BOOL32 OnlyCheckFirmwareVersion;
    char ICName[64];
    char FileName[260];   /* the file it was opened from or last saved to, without its folder */
} MI_DATA;

static uint16_t crc16_ccitt(const uint8_t *b, uint32_t n, uint16_t crc)
{
    for (uint32_t i = 0; i < n; i++) {
        crc ^= (uint16_t)(b[i] << 8);
        for (int k = 0; k < 8; k++) crc = (uint16_t)(crc & 0x8000 ? (crc << 1) ^ 0x1021 : crc << 1);
    }
    return crc;
}

static uint16_t sum16(const uint8_t *b, uint32_t n, uint16_t sum)
{
    for (uint32_t i = 0; i < n; i++) sum = (uint16_t)(sum + b[i]);
    return sum;
}

/* RomDataType; slot 4 (emCountROM) holds the 8-bit final option buffer */
enum { ROM_PROGRAM = 0, ROM_DATA = 1, ROM_VOICE = 2, ROM_OPTION = 3, ROM_FINAL_OPTION = 4, ROM_MUSIC = 5,
       ROM_BOOT = 6, ROM_SLOTS = 7 };

typedef struct { uint8_t **buf; uint32_t *size; BOOL32 *has; uint32_t *avalid; uint32_t *start; } RomRef;

/* one ROM of an MCU_Info_8Bit (eightBit) or MCU_Info_32Bit block: its buffer, size, flag and addresses */
static int block_rom_ref(void *block, int eightBit, int type, RomRef *o)
{
    memset(o, 0, sizeof(*o));
    if (eightBit) {
        DATA_STRUCT_8BIT *d = &((MCU_Info_8Bit *)block)->DataInfo;
        switch (type) {
        case ROM_PROGRAM: o->buf = &d->ProgramBuffer; o->size = &d->ProgramSizebyBytes; o->has = &d->HasProgram; o->start = &d->ProgramStartAddress; return 1;
        case ROM_DATA: o->buf = &d->DataBuffer; o->size = &d->DataSizeByBytes; o->has = &d->HasData; o->start = &d->DataStartAddress; return 1;
        case ROM_VOICE: o->buf = &d->VoiceBuffer; o->size = &d->VoiceSizeByBytes; o->has = &d->HasVoice; o->start = &d->VoiceStartAddress; return 1;
        case ROM_OPTION: o->buf = &d->OptionBuffer; o->size = &d->OptionSizeByBytes; o->has = &d->HasOption; o->start = &d->OptionStartAddress; return 1;
        case ROM_FINAL_OPTION: o->buf = &d->FinalOptionBuffer; return 1;
        default: return 0;
        }
    } else {
        DATA_STRUCT_32BIT *d = &((MCU_Info_32Bit *)block)->DataInfo;
        switch (type) {
        case ROM_PROGRAM: o->buf = &d->ProgramBuffer; o->size = &d->ProgramSizeByBytes; o->avalid = &d->ProgramAvalidSizeByBytes; o->has = &d->HasProgram; o->start = &d->ProgramStartAddress; return 1;
        case ROM_DATA: o->buf = &d->DataBuffer; o->size = &d->DataSizeByBytes; o->avalid = &d->DataAvalidSizeByBytes; o->has = &d->HasData; o->start = &d->DataStartAddress; return 1;
        case ROM_OPTION: o->buf = &d->OptionBuffer; o->size = &d->OptionSizeByBytes; o->avalid = &d->OptionAvalidSizeByBytes; o->has = &d->HasOption; o->start = &d->OptionStartAddress; return 1;
        case ROM_MUSIC: o->buf = &d->MusicBuffer; o->size = &d->MusicSizeByBytes; o->avalid = &d->MusicAvalidSizeByBytes; o->has = &d->HasMusic; o->start = &d->MusicStartAddress; return 1;
        case ROM_BOOT: o->buf = &d->BootMemoryBuffer; o->size = &d->BootMemoryByBytes; o->avalid = &d->BootMemoryAvalidSizeByBytes; o->has = &d->HasBootMemory; o->start = &d->BootMemoryStartAddress; return 1;
        default: return 0;
        }
    }
}

#endif
