/* Stand-in for the native IC manager library (HSystem\ICManager.dll, IMD_* entry points) that
   HOPE5000.Core.IC_Manager_Agent wraps: a short table of 8-bit and 32-bit ICs; per opened file it
   allocates the MCU_Info block (MCU_Info_8Bit / MCU_Info_32Bit, laid out as the C# structs marshal)
   with its ROM buffers, reads Intel HEX and raw binary files into the ROMs, writes and reads its own
   plain text project file, keeps the ROM data, settings and writer parameters it is given, and keeps
   the last error. Strings from C# come as UTF-16 (CharSet.Unicode); struct strings are UTF-8 bytes
   (Ansi) or UTF-16 (Unicode) as each struct declares. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>
#include <pthread.h>

#include "MCUInformation.h"
#include "Utf16.h"

/* error codes kept by IMD_GetLastError */
#define IMD_OK               0
#define ERR_NOT_INITIALIZED  0x10001
#define ERR_BAD_ARGUMENT     0x10002
#define ERR_UNKNOWN_IC       0x10003
#define ERR_FILE_OPEN        0x10004
#define ERR_FILE_FORMAT      0x10005
#define ERR_ADDRESS_RANGE    0x10006
#define ERR_FILE_WRITE       0x10007
#define ERR_INVALID_HANDLE   0x10008
#define ERR_NO_MEMORY        0x10009
#define ERR_SIZE_MISMATCH    0x1000A

/* ManagerType enums */
enum { DRV_NONE = -1, DRV_8 = 0, DRV_32 = 1 };
enum { INFO_NONE = 0, INFO_8BIT = 1, INFO_32BIT = 2 };
enum { FT_OTP = 0x01, FT_MTP = 0x02, FT_PND = 0x04, FT_HEX8 = 0x08, FT_H32 = 0x10, FT_BIN = 0x20,
       FT_HEX32 = 0x40, FT_RFP = 0x80, FT_PIRP = 0x100 };

#define MAX_PROGRAM_GROWTH (16u * 1024u * 1024u)

/* option formats (emOptionType 1..4) behind MCU_Info_32Bit.OptionInfo */
typedef struct { uint32_t OB_PP[4]; BOOL32 OptionByteProtectionFlag, FlashSecurityProtectionFlag;
                 uint32_t CodeCRC, DataCRC, OptionCRC, MusicCRC, AllCRC, AllCRC_AddMusic; } OPTION_FORMAT0;
typedef struct { int32_t SRAM_Size; BOOL32 WDT_ATO_EN, DEPSLP_RST, STDBY_RST, BTOPT; uint8_t EPP[4];
                 uint8_t UserData[8]; uint16_t CodeCRC, UserSysDataCRC, AllCRC; } OPTION_FORMAT1;
typedef struct { BOOL32 WDT_ATO_EN, DEPSLP_RST, STDBY_RST, BOOT1, DEPSLP_WDT, STDBY_WDT; uint8_t EPP[4];
                 uint8_t UserData[250]; BOOL32 EnableAdvanceAccess, EnableBootMemoryProtection;
                 uint16_t CodeCRC, UserSysDataCRC, AllCRC; } OPTION_FORMAT2;
typedef struct { uint16_t CodeCRC, AllCRC; } OPTION_FORMAT3;

_Static_assert(sizeof(OPTION_FORMAT0) == 48 && sizeof(OPTION_FORMAT1) == 40 && sizeof(OPTION_FORMAT2) == 296 &&
               sizeof(OPTION_FORMAT3) == 4, "option formats");

/* ---- the IC table ---- */
typedef struct {
    const char *name; int driver; int32_t fileType; uint8_t blank;
    uint32_t progStart, progSize, optStart, optSize, dataStart, dataSize;
    uint32_t extStart, extSize;       /* voice ROM (8-bit) or music ROM (32-bit) */
    uint32_t bootStart, bootSize;     /* boot memory (32-bit) */
    const char *packages, *partialLock, *trim3V, *trim5V, *prog3V, *prog5V;
    BOOL32 support3VICP, supportWriterTrim; uint16_t minPageSize; uint8_t romWidth;
    int32_t optionType; const char *sectorConfig; BOOL32 supportBootAP; uint32_t writers;
    uint32_t caps;                    /* CAP_* */
} IC_DESC;

/* capabilities behind the program's gated menu items */
#define CAP_IDENTIFY_CODE 0x1         /* 8-bit SupportIdentifyCode */
#define CAP_READ_IC_CHECK 0x2         /* 8-bit SupportReadIcChecksum, 32-bit SupportReadIC_CRC */
#define CAP_DIP_COVERT 0x4            /* 8-bit SupportDIP_Covert */
#define CAP_ADVANCE_ACCESS 0x8        /* 32-bit HasAdvanceAccess (option format 2) */

/* DeviceEnumType bits */
#define W_PRO 0x1
#define W_ELINK_HP5 0x2
#define W_GANG8_8 0x4
#define W_PRO_RF 0x8
#define W_ELINK_OTHERS 0x10
#define W_WRITER32 0x20
#define W_PRO2_32 0x40
#define W_ELINK_VOICE 0x80
#define W_BX 0x100
#define W_PRO2_8 0x200
#define W_BSEBRIDGE 0x400
#define W_GANG00_8 0x800
#define W_ELINKPRO2 0x1000
#define W_ELINKPRO2_OTHERS 0x2000
#define W_GANG00_32 0x4000
#define W_PIR 0x8000
#define W_GANG00_OTHERS 0x10000
#define W_PRO2_RF 0x20000

static const IC_DESC IC_TABLE[] = {
    { "MCU8-OTP2K", DRV_8, FT_OTP, 0x00, 0, 4096, 0x8000, 16, 0, 0, 0, 0, 0, 0,
      "ICP,DIP16,NSOP16", "", "", "", "", "", 0, 0, 64, 14, 0, "", 0, W_PRO | W_PRO2_8 | W_GANG00_8 | W_ELINKPRO2 },
    { "MCU8-MTP4K", DRV_8, FT_MTP, 0xFF, 0, 8192, 0x8000, 32, 0xF000, 256, 0, 0, 0, 0,
      "ICP,SOP8,DIP8", "0000.0:0-3,0000.1:4-7,0000.2:8-15", "2.7V,3.0V,3.3V", "4.0V,4.5V,5.0V", "3.3V", "5V",
      1, 1, 64, 16, 0, "", 0, W_PRO | W_PRO2_8 | W_GANG00_8 | W_ELINKPRO2 },
    { "MCU8-VOICE64K", DRV_8, FT_PND, 0xFF, 0, 8192, 0x8000, 32, 0, 0, 0x100000, 65536, 0, 0,
      "ICP,SOP16", "", "", "", "", "", 0, 0, 64, 16, 0, "", 0, W_PRO | W_PRO2_8 | W_ELINK_VOICE },
    { "MCU32-F64K", DRV_32, FT_H32, 0xFF, 0, 65536, 0x1FF00000, 1024, 0, 0, 0, 0, 0, 0,
      "ICP,LQFP48", "", "", "", "", "", 0, 0, 1024, 0, 1, "0-3,4-7,8-15,16-31,32-63", 0,
      W_PRO2_32 | W_GANG00_32 | W_ELINKPRO2 },
    { "MCU32-F128KB", DRV_32, FT_H32, 0xFF, 0, 131072, 0x1FF00000, 1024, 0, 0, 0, 0, 0x1FFF0000, 4096,
      "ICP,LQFP64", "", "", "", "", "", 0, 0, 2048, 0, 3, "0,1,2,3,4-7,8-15,16-31,32-63", 1,
      W_PRO2_32 | W_GANG00_32 | W_ELINKPRO2, CAP_READ_IC_CHECK | CAP_ADVANCE_ACCESS },
    /* a music IC: option format 0, the one whose struct carries the music CRCs */
    { "MCU32-M64K", DRV_32, FT_H32, 0xFF, 0, 65536, 0x1FF00000, 1024, 0, 0, 0xF0000000, 262144, 0, 0,
      "ICP,LQFP48", "", "", "", "", "", 0, 0, 1024, 0, 1, "0-3,4-7,8-15,16-31,32-63", 0,
      W_PRO2_32 | W_GANG00_32 | W_ELINKPRO2 },
    /* ICs whose capabilities turn on the gated menu items, and the option formats 1 and 3 */
    { "MCU8-MTP8K", DRV_8, FT_MTP, 0xFF, 0, 16384, 0x8000, 32, 0xF000, 256, 0, 0, 0, 0,
      "ICP,DIP16,SOP16", "", "", "", "", "", 0, 0, 64, 16, 0, "", 0, W_PRO | W_PRO2_8 | W_GANG00_8 | W_ELINKPRO2,
      CAP_IDENTIFY_CODE | CAP_READ_IC_CHECK | CAP_DIP_COVERT },
    { "MCU32-F32K", DRV_32, FT_H32, 0xFF, 0, 32768, 0x1FF00000, 1024, 0, 0, 0, 0, 0, 0,
      "ICP,LQFP48", "", "", "", "", "", 0, 0, 1024, 0, 2, "0-3,4-7,8-15,16-31", 0,
      W_PRO2_32 | W_GANG00_32 | W_ELINKPRO2, CAP_READ_IC_CHECK },
    { "MCU32-F16K", DRV_32, FT_H32, 0xFF, 0, 16384, 0x1FF00000, 1024, 0, 0, 0, 0, 0, 0,
      "ICP,SOP28", "", "", "", "", "", 0, 0, 1024, 0, 4, "0-3,4-7,8-15", 0,
      W_PRO2_32 | W_GANG00_32 | W_ELINKPRO2 },
};
#define IC_COUNT ((int)(sizeof(IC_TABLE) / sizeof(IC_TABLE[0])))

/* ---- the opened files ---- */
typedef struct FileRec {
    MI_DATA mi;                         /* first field: MI_Data points here */
    struct FileRec *next;
    int ic;
    void *block;                        /* MCU_Info_8Bit or MCU_Info_32Bit */
    uint8_t *rom[ROM_SLOTS];
    uint32_t cap[ROM_SLOTS];
    void *optionInfo; uint32_t optionInfoSize;
    void *wiData; int32_t wiParamType;
} FileRec;

static FileRec *g_files;
static _Thread_local int g_lastError;   /* per thread: callers read it right after their own call */
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static void unlock_guard(int *unused) { (void)unused; pthread_mutex_unlock(&g_lock); }
/* holds the library's lock until the entry point returns */
#define LOCKED pthread_mutex_lock(&g_lock); int lock_guard __attribute__((cleanup(unlock_guard))) = 0; (void)lock_guard
static int g_initialized;
static void *g_messageWindow;

static int fail(int code) { g_lastError = code; return code; }
static int ok(void) { g_lastError = IMD_OK; return IMD_OK; }

/* ---- strings ---- */
/* a UTF-8 copy of a UTF-16 string (caller frees); NULL for none */
static char *utf8_of(const wchar16 *s)
{
    size_t n = 0;
    char *out;
    if (!s) return NULL;
    while (s[n]) n++;
    out = (char *)malloc(n * 3 + 1);   /* 3 bytes a unit at most; a surrogate pair gives 4 */
    if (out) utf16_to_utf8(s, out, n * 3 + 1);
    return out;
}

/* ASCII into a UTF-16 buffer of len characters; returns the characters written */
static int ascii_to_utf16(const char *s, wchar16 *buf, int len)
{
    int i = 0;
    if (!buf || len <= 0) return 0;
    for (; s[i] && i < len - 1; i++) buf[i] = (unsigned char)s[i];
    buf[i] = 0;
    return i;
}

static void set_ansi(char *dst, size_t size, const char *src)
{
    strncpy(dst, src, size - 1);
    dst[size - 1] = 0;
}

/* keeps the file's name, without its folder, where the writer manager finds it */
static void set_file_name(FileRec *r, const char *path)
{
    const char *name = path;
    for (const char *c = path; *c; c++)
        if (*c == '/' || *c == '\\') name = c + 1;
    set_ansi(r->mi.FileName, sizeof r->mi.FileName, name);
}

static const char *extension_of(const char *path)
{
    const char *dot = strrchr(path, '.');
    const char *sep1 = strrchr(path, '/'), *sep2 = strrchr(path, '\\');
    if (!dot || (sep1 && sep1 > dot) || (sep2 && sep2 > dot)) return "";
    return dot + 1;
}

static int same_text(const char *a, const char *b)
{
    for (; *a && *b; a++, b++) {
        char x = *a, y = *b;
        if (x >= 'A' && x <= 'Z') x += 32;
        if (y >= 'A' && y <= 'Z') y += 32;
        if (x != y) return 0;
    }
    return *a == *b;
}

static int find_ic(const char *name)
{
    for (int i = 0; i < IC_COUNT; i++)
        if (same_text(IC_TABLE[i].name, name)) return i;
    return -1;
}

static int body_index(int ic)
{
    int n = 0;
    for (int i = 0; i < ic; i++)
        if (IC_TABLE[i].driver == IC_TABLE[ic].driver) n++;
    return n;
}

/* ---- file types ---- */
static const struct { int32_t type; const char *ext; } FORMATS[] = {
    { FT_OTP, "otp" }, { FT_MTP, "mtp" }, { FT_PND, "pnd" }, { FT_HEX8, "hex" }, { FT_H32, "h32" },
    { FT_BIN, "bin" }, { FT_HEX32, "hex" }, { FT_RFP, "rfp" }, { FT_PIRP, "pirp" },
};

static const char *format_of(int32_t type)
{
    for (size_t i = 0; i < sizeof(FORMATS) / sizeof(FORMATS[0]); i++)
        if (FORMATS[i].type == type) return FORMATS[i].ext;
    return NULL;
}

/* the project file type an extension names for a driver, 0 for none */
static int32_t project_type_of(const char *ext, int driver)
{
    if (driver == DRV_8) {
        if (same_text(ext, "otp")) return FT_OTP;
        if (same_text(ext, "mtp")) return FT_MTP;
        if (same_text(ext, "pnd")) return FT_PND;
    } else if (same_text(ext, "h32")) return FT_H32;
    return 0;
}

/* ---- writer parameter type for a writer (DeviceEnumType -> emParamType) ---- */
static int32_t param_type_of(int32_t device)
{
    switch (device) {
    case W_PRO: return 2;               /* emeWriterProParam */
    case W_ELINK_HP5: case W_ELINK_OTHERS: case W_ELINK_VOICE: case W_BSEBRIDGE: return 1; /* emElinkParam */
    case W_GANG8_8: return 5;           /* emGangWriter8Param */
    case W_PRO_RF: return 8;            /* emeWriterPro_RFParam */
    case W_WRITER32: return 7;          /* emeWriter32Param */
    case W_PRO2_32: return 11;          /* emeWriterPro2_32Param */
    case W_BX: return 4;                /* emBX_ProParam */
    case W_PRO2_8: return 3;            /* emeWriterPro2Param */
    case W_GANG00_8: case W_GANG00_OTHERS: return 6; /* emGangWriter00Param */
    case W_ELINKPRO2: case W_ELINKPRO2_OTHERS: return 9; /* emElinkPro2Param */
    case W_GANG00_32: return 12;        /* emGangWriter00_32Param */
    case W_PIR: return 10;              /* emPirParam */
    case W_PRO2_RF: return 13;          /* emeWriterPro2_RFParam */
    default: return 0;                  /* emNoneParam */
    }
}

/* ---- access to a file's block ---- */
static int rom_ref(FileRec *r, int type, RomRef *o) { return block_rom_ref(r->block, IC_TABLE[r->ic].driver == DRV_8, type, o); }

static size_t block_size(int driver) { return driver == DRV_8 ? sizeof(MCU_Info_8Bit) : sizeof(MCU_Info_32Bit); }
static size_t param_size(int driver) { return driver == DRV_8 ? sizeof(PRO2_PARAM_8BIT) : sizeof(PRO2_PARAM_32BIT); }

static size_t option_format_size(int32_t optionType)
{
    switch (optionType) {
    case 1: return sizeof(OPTION_FORMAT0);
    case 2: return sizeof(OPTION_FORMAT1);
    case 3: return sizeof(OPTION_FORMAT2);
    case 4: return sizeof(OPTION_FORMAT3);
    default: return 0;
    }
}

/* writes the record's own pointers into the block, over whatever the block held */
static void sync_pointers(FileRec *r)
{
    RomRef ref;
    for (int t = 0; t < ROM_SLOTS; t++)
        if (rom_ref(r, t, &ref)) *ref.buf = r->rom[t];
    if (IC_TABLE[r->ic].driver == DRV_8) {
        MCU_Info_8Bit *b = (MCU_Info_8Bit *)r->block;
        b->DriverType = DRV_8; b->MI_Data = r; b->WI_Data = r->wiData; b->OptionalItems.Param = NULL;
    } else {
        MCU_Info_32Bit *b = (MCU_Info_32Bit *)r->block;
        b->DriverType = DRV_32; b->MI_Data = r; b->WI_Data = r->wiData; b->OptionalItems.Param = NULL;
        b->OptionInfo = r->optionInfo;
    }
}

static void free_rec(FileRec *r)
{
    for (int t = 0; t < ROM_SLOTS; t++) free(r->rom[t]);
    free(r->optionInfo);
    free(r->wiData);
    free(r->block);
    free(r);
}

static FileRec *find_rec(const MCU_INFO *p)
{
    if (!p || !p->MCU_Info) return NULL;
    for (FileRec *r = g_files; r; r = r->next)
        if (r->block == p->MCU_Info) return r;
    return NULL;
}

static uint8_t *alloc_filled(uint32_t size, uint8_t value)
{
    uint8_t *b = (uint8_t *)malloc(size ? size : 1);
    if (b) memset(b, value, size);
    return b;
}

/* a blank file for an IC; NULL when out of memory */
static FileRec *new_rec(int ic)
{
    const IC_DESC *d = &IC_TABLE[ic];
    FileRec *r = (FileRec *)calloc(1, sizeof(FileRec));
    if (!r) return NULL;
    r->ic = ic;
    set_ansi(r->mi.ICName, sizeof r->mi.ICName, d->name);
    r->block = calloc(1, block_size(d->driver));
    if (!r->block) { free(r); return NULL; }
    uint32_t sizes[ROM_SLOTS] = { 0 }, starts[ROM_SLOTS] = { 0 };
    sizes[ROM_PROGRAM] = d->progSize; starts[ROM_PROGRAM] = d->progStart;
    sizes[ROM_OPTION] = d->optSize; starts[ROM_OPTION] = d->optStart;
    sizes[ROM_DATA] = d->dataSize; starts[ROM_DATA] = d->dataStart;
    if (d->driver == DRV_8) {
        sizes[ROM_VOICE] = d->extSize; starts[ROM_VOICE] = d->extStart;
        sizes[ROM_FINAL_OPTION] = d->optSize;
    } else {
        sizes[ROM_MUSIC] = d->extSize; starts[ROM_MUSIC] = d->extStart;
        sizes[ROM_BOOT] = d->bootSize; starts[ROM_BOOT] = d->bootStart;
    }
    for (int t = 0; t < ROM_SLOTS; t++) {
        RomRef ref;
        if (!sizes[t] || !rom_ref(r, t, &ref)) continue;
        r->rom[t] = alloc_filled(sizes[t], (t == ROM_OPTION || t == ROM_FINAL_OPTION) ? 0xFF : d->blank);
        if (!r->rom[t]) { free_rec(r); return NULL; }
        r->cap[t] = sizes[t];
        if (ref.size) *ref.size = sizes[t];
        if (ref.start) *ref.start = starts[t];
    }
    if (d->driver == DRV_8) {
        MCU_Info_8Bit *b = (MCU_Info_8Bit *)r->block;
        b->FileType = d->fileType;
        b->DataInfo.HasProgram = 1; b->DataInfo.HasOption = d->optSize > 0;
        b->DataInfo.HasData = d->dataSize > 0; b->DataInfo.HasVoice = d->extSize > 0;
        b->OptionInfo.CalcuteRange = 1;           /* emProgram_8Bit */
        b->OptionInfo.UserCodeType = -1;
        OPTIONAL_ITEMS_8BIT *o = &b->OptionalItems;
        set_ansi(o->TrimVolt3V, MAX_LINE, d->trim3V); set_ansi(o->TrimVolt5V, MAX_LINE, d->trim5V);
        set_ansi(o->ProgramVolt3V, MAX_LINE, d->prog3V); set_ansi(o->ProgramVolt5V, MAX_LINE, d->prog5V);
        set_ansi(o->PartialLock, MAX_LINE, d->partialLock);
        set_ansi(o->SupportProgrammingPackages, MAX_LINE, d->packages);
        o->Support3V_ProgramForICP = d->support3VICP; o->SupportWriterTrim = d->supportWriterTrim;
        o->MinPageSize = d->minPageSize; o->ProgramROM_Width = d->romWidth;
        o->ReadIC_CalcuteRange = -1; o->UserCodeType = -1; o->SupportWritersType = d->writers;
        o->GenerateByIDE3000 = 1;
        o->SupportIdentifyCode = (d->caps & CAP_IDENTIFY_CODE) != 0;
        o->SupportReadIcChecksum = (d->caps & CAP_READ_IC_CHECK) != 0;
        o->SupportDIP_Covert = (d->caps & CAP_DIP_COVERT) != 0;
        ascii_to_utf16("1.0.0", b->DriverVersion, 16);
    } else {
        MCU_Info_32Bit *b = (MCU_Info_32Bit *)r->block;
        b->FileType = d->fileType;
        b->DataInfo.HasProgram = 1; b->DataInfo.HasOption = d->optSize > 0;
        b->OptionType = d->optionType;
        r->optionInfoSize = (uint32_t)option_format_size(d->optionType);
        if (r->optionInfoSize) {
            r->optionInfo = calloc(1, r->optionInfoSize);
            if (!r->optionInfo) { free_rec(r); return NULL; }
            if (d->optionType == 1) {
                OPTION_FORMAT0 *f = (OPTION_FORMAT0 *)r->optionInfo;
                for (int i = 0; i < 4; i++) f->OB_PP[i] = 0xFFFFFFFFu;   /* all pages unprotected */
            } else if (d->optionType == 3) {
                OPTION_FORMAT2 *f = (OPTION_FORMAT2 *)r->optionInfo;
                memset(f->EPP, 0xFF, sizeof(f->EPP));
                memset(f->UserData, 0xFF, sizeof(f->UserData));
            }
        }
        OPTIONAL_ITEMS_32BIT *o = &b->OptionalItems;
        set_ansi(o->SupportProgrammingPackages, MAX_LINE, d->packages);
        set_ansi(o->ProtectionOrSectorConfig, sizeof(o->ProtectionOrSectorConfig), d->sectorConfig);
        o->MinPageSize = d->minPageSize; o->SupportWritersType = d->writers; o->SupportBootAP_MODE = d->supportBootAP;
        o->HasMusicFunction = d->extSize > 0;
        o->SupportReadIC_CRC = (d->caps & CAP_READ_IC_CHECK) != 0;
        o->HasAdvanceAccess = (d->caps & CAP_ADVANCE_ACCESS) != 0;
        ascii_to_utf16("1.0.0", b->DriverVersion, 16);
    }
    r->next = g_files;
    g_files = r;
    sync_pointers(r);
    return r;
}

static void unlink_rec(FileRec *r)
{
    for (FileRec **pp = &g_files; *pp; pp = &(*pp)->next)
        if (*pp == r) { *pp = r->next; return; }
}

static int32_t *file_type_field(FileRec *r)
{
    return IC_TABLE[r->ic].driver == DRV_8 ? &((MCU_Info_8Bit *)r->block)->FileType
                                            : &((MCU_Info_32Bit *)r->block)->FileType;
}

/* grows a ROM slot to at least size bytes, filling the new part with the blank value */
static int grow_rom(FileRec *r, int t, uint32_t size)
{
    if (size <= r->cap[t]) return 1;
    uint8_t *b = (uint8_t *)realloc(r->rom[t], size);
    if (!b) return 0;
    memset(b + r->cap[t], t == ROM_OPTION ? 0xFF : IC_TABLE[r->ic].blank, size - r->cap[t]);
    r->rom[t] = b;
    r->cap[t] = size;
    return 1;
}

/* ---- reading Intel HEX and binary files into the ROMs ---- */
typedef struct { FileRec *r; uint32_t extent[ROM_SLOTS]; int error; } Loader;

static int place_byte(Loader *l, uint32_t addr, uint8_t value)
{
    FileRec *r = l->r;
    static const int order[] = { ROM_PROGRAM, ROM_OPTION, ROM_DATA, ROM_VOICE, ROM_MUSIC, ROM_BOOT };
    RomRef ref;
    for (size_t i = 0; i < sizeof(order) / sizeof(order[0]); i++) {
        int t = order[i];
        if (!r->cap[t] || !rom_ref(r, t, &ref) || !ref.start) continue;
        if (addr >= *ref.start && addr - *ref.start < r->cap[t]) {
            uint32_t off = addr - *ref.start;
            r->rom[t][off] = value;
            if (off + 1 > l->extent[t]) l->extent[t] = off + 1;
            return 1;
        }
    }
    /* past the end of the program flash: the program grows up to the next region */
    rom_ref(r, ROM_PROGRAM, &ref);
    uint32_t start = *ref.start, limit = start + MAX_PROGRAM_GROWTH;
    for (int t = 0; t < ROM_SLOTS; t++) {
        RomRef o;
        if (t != ROM_PROGRAM && r->cap[t] && rom_ref(r, t, &o) && o.start && *o.start > start && *o.start < limit)
            limit = *o.start;
    }
    if (addr >= start && addr < limit) {
        uint32_t off = addr - start;
        if (!grow_rom(r, ROM_PROGRAM, (off + 4096) & ~4095u)) { l->error = ERR_NO_MEMORY; return 0; }
        *ref.buf = r->rom[ROM_PROGRAM];
        r->rom[ROM_PROGRAM][off] = value;
        if (off + 1 > l->extent[ROM_PROGRAM]) l->extent[ROM_PROGRAM] = off + 1;
        return 1;
    }
    l->error = ERR_ADDRESS_RANGE;
    return 0;
}

static int hex_digit(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    return -1;
}

static int load_intel_hex(Loader *l, const char *text, size_t len)
{
    uint32_t base = 0;
    size_t i = 0;
    while (i < len) {
        size_t end = i;
        while (end < len && text[end] != '\n' && text[end] != '\r') end++;
        size_t n = end - i;
        if (n > 0 && text[i] == ':') {
            uint8_t rec[300];
            size_t count = (n - 1) / 2;
            if ((n - 1) % 2 || count < 5 || count > sizeof(rec)) return ERR_FILE_FORMAT;
            uint8_t sum = 0;
            for (size_t k = 0; k < count; k++) {
                int hi = hex_digit(text[i + 1 + 2 * k]), lo = hex_digit(text[i + 2 + 2 * k]);
                if (hi < 0 || lo < 0) return ERR_FILE_FORMAT;
                rec[k] = (uint8_t)(hi * 16 + lo);
                sum += rec[k];
            }
            if (sum != 0 || rec[0] + 5u != count) return ERR_FILE_FORMAT;
            uint32_t offset = ((uint32_t)rec[1] << 8) | rec[2];
            switch (rec[3]) {
            case 0:
                for (uint32_t k = 0; k < rec[0]; k++)
                    if (!place_byte(l, base + offset + k, rec[4 + k])) return l->error;
                break;
            case 1: return IMD_OK;
            case 2: base = (((uint32_t)rec[4] << 8) | rec[5]) << 4; break;
            case 4: base = (((uint32_t)rec[4] << 8) | rec[5]) << 16; break;
            default: break;   /* start addresses */
            }
        } else if (n > 0) {
            for (size_t k = i; k < end; k++)
                if (text[k] != ' ' && text[k] != '\t') return ERR_FILE_FORMAT;
        }
        i = end + 1;
    }
    return IMD_OK;
}

static int read_whole_file(const char *path, char **data, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return ERR_FILE_OPEN;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    *data = (char *)malloc(n > 0 ? (size_t)n + 1 : 1);
    if (!*data) { fclose(f); return ERR_NO_MEMORY; }
    *len = n > 0 ? fread(*data, 1, (size_t)n, f) : 0;
    (*data)[*len] = 0;
    fclose(f);
    return IMD_OK;
}

/* after a load: valid sizes and Has flags follow what the file held */
static void finish_load(Loader *l, int32_t fileType)
{
    FileRec *r = l->r;
    RomRef ref;
    for (int t = 0; t < ROM_SLOTS; t++) {
        if (!rom_ref(r, t, &ref)) continue;
        if (ref.avalid) *ref.avalid = l->extent[t];
        if (t == ROM_PROGRAM && IC_TABLE[r->ic].driver == DRV_8 && l->extent[t] > *ref.size)
            *ref.size = r->cap[t];
        if (IC_TABLE[r->ic].driver == DRV_32 && (t == ROM_DATA || t == ROM_MUSIC || t == ROM_BOOT))
            *ref.has = l->extent[t] > 0;
    }
    *file_type_field(r) = fileType;
    sync_pointers(r);
}

/* ---- the project file ---- */
static const char PROJECT_HEADER[] = "ICMANAGER-PROJECT 1";

static int write_hex_bytes(FILE *f, const uint8_t *b, uint32_t n)
{
    static const char digits[] = "0123456789ABCDEF";
    for (uint32_t i = 0; i < n; i++) {
        fputc(digits[b[i] >> 4], f);
        fputc(digits[b[i] & 15], f);
        if (i % 32 == 31 || i + 1 == n) fputc('\n', f);
    }
    return !ferror(f);
}

static int save_project(FileRec *r, FILE *f)
{
    size_t size = block_size(IC_TABLE[r->ic].driver);
    uint8_t *copy = (uint8_t *)malloc(size);
    if (!copy) return ERR_NO_MEMORY;
    memcpy(copy, r->block, size);
    {   /* the pointers mean nothing in a file */
        FileRec tmp = *r;
        tmp.block = copy;
        memset(tmp.rom, 0, sizeof(tmp.rom));
        tmp.optionInfo = NULL;
        tmp.wiData = NULL;
        sync_pointers(&tmp);
        if (IC_TABLE[r->ic].driver == DRV_8) ((MCU_Info_8Bit *)copy)->MI_Data = NULL;
        else ((MCU_Info_32Bit *)copy)->MI_Data = NULL;
    }
    fprintf(f, "%s\nIC %s\nINFO %u\n", PROJECT_HEADER, IC_TABLE[r->ic].name, (unsigned)size);
    write_hex_bytes(f, copy, (uint32_t)size);
    free(copy);
    for (int t = 0; t < ROM_SLOTS; t++) {
        if (!r->rom[t]) continue;
        fprintf(f, "ROM %d %u\n", t, (unsigned)r->cap[t]);
        write_hex_bytes(f, r->rom[t], r->cap[t]);
    }
    if (r->optionInfo) {
        fprintf(f, "OPTIONFORMAT %u\n", (unsigned)r->optionInfoSize);
        write_hex_bytes(f, (const uint8_t *)r->optionInfo, r->optionInfoSize);
    }
    if (r->wiData) {
        size_t n = param_size(IC_TABLE[r->ic].driver);
        fprintf(f, "WRITERPARAM %d %u\n", (int)r->wiParamType, (unsigned)n);
        write_hex_bytes(f, (const uint8_t *)r->wiData, (uint32_t)n);
    }
    fprintf(f, "END\n");
    return ferror(f) ? ERR_FILE_WRITE : IMD_OK;
}

typedef struct { const char *p, *end; } Cursor;

static int next_line(Cursor *c, char *line, size_t size)
{
    if (c->p >= c->end) return 0;
    const char *e = c->p;
    while (e < c->end && *e != '\n') e++;
    size_t n = (size_t)(e - c->p);
    if (n && c->p[n - 1] == '\r') n--;
    if (n >= size) n = size - 1;
    memcpy(line, c->p, n);
    line[n] = 0;
    c->p = e < c->end ? e + 1 : e;
    return 1;
}

static int read_hex_bytes(Cursor *c, uint8_t *out, uint32_t n)
{
    uint32_t got = 0;
    while (got < n && c->p < c->end) {
        char ch = *c->p++;
        if (ch == '\n' || ch == '\r') continue;
        int hi = hex_digit(ch), lo = c->p < c->end ? hex_digit(*c->p++) : -1;
        if (hi < 0 || lo < 0) return 0;
        out[got++] = (uint8_t)(hi * 16 + lo);
    }
    while (c->p < c->end && (*c->p == '\n' || *c->p == '\r')) c->p++;
    return got == n;
}

static int load_project(const char *text, size_t len, FileRec **out)
{
    Cursor c = { text, text + len };
    char line[256], name[128];
    unsigned size;
    int t, paramType;
    if (!next_line(&c, line, sizeof line) || strcmp(line, PROJECT_HEADER) != 0) return ERR_FILE_FORMAT;
    if (!next_line(&c, line, sizeof line) || sscanf(line, "IC %127s", name) != 1) return ERR_FILE_FORMAT;
    int ic = find_ic(name);
    if (ic < 0) return ERR_UNKNOWN_IC;
    FileRec *r = new_rec(ic);
    if (!r) return ERR_NO_MEMORY;
    int err = ERR_FILE_FORMAT;
    while (next_line(&c, line, sizeof line)) {
        if (strcmp(line, "END") == 0) { err = IMD_OK; break; }
        if (sscanf(line, "INFO %u", &size) == 1) {
            if (size != block_size(IC_TABLE[ic].driver)) break;
            if (!read_hex_bytes(&c, (uint8_t *)r->block, size)) break;
        } else if (sscanf(line, "ROM %d %u", &t, &size) == 2) {
            if (t < 0 || t >= ROM_SLOTS || !size) break;
            uint8_t *b = (uint8_t *)malloc(size);
            if (!b) { err = ERR_NO_MEMORY; break; }
            if (!read_hex_bytes(&c, b, size)) { free(b); break; }
            free(r->rom[t]);
            r->rom[t] = b;
            r->cap[t] = size;
        } else if (sscanf(line, "OPTIONFORMAT %u", &size) == 1) {
            if (size != r->optionInfoSize || !read_hex_bytes(&c, (uint8_t *)r->optionInfo, size)) break;
        } else if (sscanf(line, "WRITERPARAM %d %u", &paramType, &size) == 2) {
            if (size != param_size(IC_TABLE[ic].driver)) break;
            r->wiData = calloc(1, size);
            if (!r->wiData) { err = ERR_NO_MEMORY; break; }
            if (!read_hex_bytes(&c, (uint8_t *)r->wiData, size)) break;
            if (IC_TABLE[ic].driver == DRV_8) ((PRO2_PARAM_8BIT *)r->wiData)->Param = NULL;   /* no pointer from a file */
            else ((PRO2_PARAM_32BIT *)r->wiData)->Param = NULL;
            r->wiParamType = paramType;
        } else break;
    }
    if (err != IMD_OK) { unlink_rec(r); free_rec(r); return err; }
    /* sizes in the block never pass what is allocated */
    for (int k = 0; k < ROM_SLOTS; k++) {
        RomRef ref;
        if (rom_ref(r, k, &ref) && ref.size && *ref.size > r->cap[k]) *ref.size = r->cap[k];
        if (rom_ref(r, k, &ref) && ref.avalid && *ref.avalid > r->cap[k]) *ref.avalid = r->cap[k];
    }
    sync_pointers(r);
    *out = r;
    return IMD_OK;
}

/* Intel HEX of every ROM the file has, at its addresses */
static int save_intel_hex(FileRec *r, FILE *f)
{
    static const int order[] = { ROM_PROGRAM, ROM_OPTION, ROM_DATA, ROM_VOICE, ROM_MUSIC, ROM_BOOT };
    uint32_t upper = 0xFFFFFFFFu;
    for (size_t i = 0; i < sizeof(order) / sizeof(order[0]); i++) {
        RomRef ref;
        int t = order[i];
        if (!r->rom[t] || !rom_ref(r, t, &ref) || !ref.start || (ref.has && !*ref.has)) continue;
        uint32_t n = ref.avalid && *ref.avalid ? *ref.avalid : *ref.size;
        for (uint32_t off = 0; off < n; off += 16) {
            uint32_t addr = *ref.start + off, count = n - off < 16 ? n - off : 16;
            if ((addr >> 16) != upper) {
                upper = addr >> 16;
                uint8_t sum = (uint8_t)(2 + 4 + (upper >> 8) + (upper & 0xFF));
                fprintf(f, ":02000004%04X%02X\n", (unsigned)upper, (unsigned)(uint8_t)(0x100 - sum));
            }
            if ((addr & 0xFFFF) + count > 0x10000) count = 0x10000 - (addr & 0xFFFF);
            uint8_t sum = (uint8_t)(count + ((addr >> 8) & 0xFF) + (addr & 0xFF));
            fprintf(f, ":%02X%04X00", (unsigned)count, (unsigned)(addr & 0xFFFF));
            for (uint32_t k = 0; k < count; k++) {
                fprintf(f, "%02X", r->rom[t][off + k]);
                sum += r->rom[t][off + k];
            }
            fprintf(f, "%02X\n", (unsigned)(uint8_t)(0x100 - sum));
            off -= 16 - count;
        }
    }
    fprintf(f, ":00000001FF\n");
    return ferror(f) ? ERR_FILE_WRITE : IMD_OK;
}

/* ---- checksums for the cover data ---- */
/* the 32-bit CRCs in the option format: each ROM's own (code, option = user system data, data when the
   file has data, music), all = code, option and data; all with music = all, then music */
static void cover32(FileRec *r)
{
    MCU_Info_32Bit *b = (MCU_Info_32Bit *)r->block;
    DATA_STRUCT_32BIT *d = &b->DataInfo;
    uint32_t n = d->ProgramAvalidSizeByBytes ? d->ProgramAvalidSizeByBytes : d->ProgramSizeByBytes;
    uint32_t m = d->MusicAvalidSizeByBytes ? d->MusicAvalidSizeByBytes : d->MusicSizeByBytes;
    uint16_t code = crc16_ccitt(r->rom[ROM_PROGRAM], n, 0xFFFF), option = 0xFFFF, data = 0xFFFF, music = 0xFFFF;
    uint16_t all = code;
    if (r->rom[ROM_OPTION]) {
        option = crc16_ccitt(r->rom[ROM_OPTION], d->OptionSizeByBytes, 0xFFFF);
        all = crc16_ccitt(r->rom[ROM_OPTION], d->OptionSizeByBytes, all);
    }
    if (r->rom[ROM_DATA] && d->HasData) {
        data = crc16_ccitt(r->rom[ROM_DATA], d->DataSizeByBytes, 0xFFFF);
        all = crc16_ccitt(r->rom[ROM_DATA], d->DataSizeByBytes, all);
    }
    uint16_t allMusic = all;
    if (r->rom[ROM_MUSIC]) {
        music = crc16_ccitt(r->rom[ROM_MUSIC], m, 0xFFFF);
        allMusic = crc16_ccitt(r->rom[ROM_MUSIC], m, all);
    }
    switch (b->OptionType) {
    case 1: {
        OPTION_FORMAT0 *f = (OPTION_FORMAT0 *)r->optionInfo;
        f->CodeCRC = code; f->OptionCRC = option; f->DataCRC = data; f->MusicCRC = music;
        f->AllCRC = all; f->AllCRC_AddMusic = allMusic;
        break;
    }
    case 2: ((OPTION_FORMAT1 *)r->optionInfo)->CodeCRC = code; ((OPTION_FORMAT1 *)r->optionInfo)->UserSysDataCRC = option;
            ((OPTION_FORMAT1 *)r->optionInfo)->AllCRC = all; break;
    case 3: ((OPTION_FORMAT2 *)r->optionInfo)->CodeCRC = code; ((OPTION_FORMAT2 *)r->optionInfo)->UserSysDataCRC = option;
            ((OPTION_FORMAT2 *)r->optionInfo)->AllCRC = all; break;
    case 4: ((OPTION_FORMAT3 *)r->optionInfo)->CodeCRC = code; ((OPTION_FORMAT3 *)r->optionInfo)->AllCRC = all; break;
    default: break;
    }
}

/* ======================= entry points ======================= */

int IMD_InitialICManager(void *messageWindow, const wchar16 *accountName, uint32_t password)
{
    LOCKED;
    if (!accountName || !accountName[0]) return fail(ERR_BAD_ARGUMENT);
    g_messageWindow = messageWindow;
    (void)password;
    g_initialized = 1;
    return ok();
}

int IMD_GetLastError(void) { return g_lastError; }

/* the internal-function password check: the stand-in always refuses */
BOOL32 IMD_CanUseInternalFunction(void) { return 0; }

/* names of one driver's ICs (or all, emDriverNone) joined by ','; returns the count, -1 on error */
int IMD_GetAllICName(int32_t driverType, wchar16 *buffer, int bufferLength)
{
    LOCKED;
    if (!g_initialized) return fail(ERR_NOT_INITIALIZED), -1;
    if (!buffer || bufferLength <= 0) return fail(ERR_BAD_ARGUMENT), -1;
    int count = 0, used = 0;
    buffer[0] = 0;
    for (int i = 0; i < IC_COUNT; i++) {
        if (driverType != DRV_NONE && IC_TABLE[i].driver != driverType) continue;
        int need = (int)strlen(IC_TABLE[i].name) + (count ? 1 : 0);
        if (used + need >= bufferLength) return fail(ERR_BAD_ARGUMENT), -1;
        if (count) buffer[used++] = ',';
        used += ascii_to_utf16(IC_TABLE[i].name, buffer + used, bufferLength - used);
        count++;
    }
    ok();
    return count;
}

/* emDriverType of an IC name, emDriverNone when unknown */
int32_t IMD_GetICDriverType(const wchar16 *mcuName)
{
    LOCKED;
    char *name = utf8_of(mcuName);
    int ic = name ? find_ic(name) : -1;
    free(name);
    return ic < 0 ? DRV_NONE : IC_TABLE[ic].driver;
}

int IMD_FileTypeToFormat(int32_t fileType, wchar16 *buffer, int bufferLength)
{
    LOCKED;
    const char *ext = format_of(fileType);
    if (!ext) { fail(ERR_BAD_ARGUMENT); return 0; }
    ok();
    return ascii_to_utf16(ext, buffer, bufferLength);
}

/* path NULL or empty: a new file for the IC named in mcuName. A project file names its own IC (written
   back into mcuName); a .hex or .bin file is read for the IC named in mcuName. */
int IMD_OpenFile(const wchar16 *path, wchar16 *mcuName, int mcuNameLength, int32_t *bodyIndexInDriver,
                 MCU_INFO *info)
{
    LOCKED;
    if (!info) return fail(ERR_BAD_ARGUMENT);
    memset(info, 0, sizeof(*info));
    if (!g_initialized) return fail(ERR_NOT_INITIALIZED);
    char *file = utf8_of(path);
    char *name = utf8_of(mcuName);
    FileRec *r = NULL;
    int err = IMD_OK;
    int ic = name ? find_ic(name) : -1;
    if (!file || !file[0]) {
        if (ic < 0) err = ERR_UNKNOWN_IC;
        else if (!(r = new_rec(ic))) err = ERR_NO_MEMORY;
    } else {
        char *text = NULL;
        size_t len = 0;
        err = read_whole_file(file, &text, &len);
        if (err == IMD_OK) {
            const char *ext = extension_of(file);
            if (len >= sizeof(PROJECT_HEADER) - 1 && memcmp(text, PROJECT_HEADER, sizeof(PROJECT_HEADER) - 1) == 0) {
                err = load_project(text, len, &r);
            } else if (same_text(ext, "hex") || same_text(ext, "bin")) {
                int isHex = same_text(ext, "hex");
                if (ic < 0) err = ERR_UNKNOWN_IC;
                else if (!(r = new_rec(ic))) err = ERR_NO_MEMORY;
                else {
                    Loader l;
                    memset(&l, 0, sizeof l);
                    l.r = r;
                    if (isHex) err = load_intel_hex(&l, text, len);
                    else {
                        RomRef ref;
                        rom_ref(r, ROM_PROGRAM, &ref);
                        for (size_t k = 0; k < len && err == IMD_OK; k++)
                            if (!place_byte(&l, *ref.start + (uint32_t)k, (uint8_t)text[k])) err = l.error;
                    }
                    if (err == IMD_OK) {
                        int drv = IC_TABLE[ic].driver;
                        finish_load(&l, isHex ? (drv == DRV_8 ? FT_HEX8 : FT_HEX32) : FT_BIN);
                    } else { unlink_rec(r); free_rec(r); r = NULL; }
                }
            } else err = ERR_FILE_FORMAT;
            free(text);
        }
        if (err == IMD_OK) set_file_name(r, file);
    }
    free(file);
    free(name);
    if (err != IMD_OK) return fail(err);
    if (IC_TABLE[r->ic].driver == DRV_32) cover32(r);   /* an opened 32-bit file comes with its CRCs */
    info->InfoType = IC_TABLE[r->ic].driver == DRV_8 ? INFO_8BIT : INFO_32BIT;
    info->MCU_Info = r->block;
    if (mcuName && mcuNameLength > 0) ascii_to_utf16(IC_TABLE[r->ic].name, mcuName, mcuNameLength);
    if (bodyIndexInDriver) *bodyIndexInDriver = body_index(r->ic);
    return ok();
}

/* .hex: Intel HEX; .bin: the program ROM's bytes; any other name: the project file */
int IMD_SaveFile(MCU_INFO *info, const wchar16 *path)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) return fail(ERR_INVALID_HANDLE);
    char *file = utf8_of(path);
    if (!file || !file[0]) { free(file); return fail(ERR_BAD_ARGUMENT); }
    FILE *f = fopen(file, "wb");
    if (!f) { free(file); return fail(ERR_FILE_OPEN); }
    const char *ext = extension_of(file);
    int err;
    if (same_text(ext, "hex")) err = save_intel_hex(r, f);
    else if (same_text(ext, "bin")) {
        RomRef ref;
        rom_ref(r, ROM_PROGRAM, &ref);
        uint32_t n = ref.avalid && *ref.avalid ? *ref.avalid : *ref.size;
        err = fwrite(r->rom[ROM_PROGRAM], 1, n, f) == n ? IMD_OK : ERR_FILE_WRITE;
    } else {
        int32_t type = project_type_of(ext, IC_TABLE[r->ic].driver);
        int32_t old = *file_type_field(r);
        if (type) *file_type_field(r) = type;
        err = save_project(r, f);
        if (err != IMD_OK) *file_type_field(r) = old;
    }
    if (fclose(f) != 0 && err == IMD_OK) err = ERR_FILE_WRITE;
    if (err == IMD_OK) set_file_name(r, file);
    free(file);
    return err == IMD_OK ? ok() : fail(err);
}

int IMD_ReleaseData(MCU_INFO *info)
{
    LOCKED;
    if (!info) return fail(ERR_BAD_ARGUMENT);
    FileRec *r = find_rec(info);
    if (r) { unlink_rec(r); free_rec(r); }
    int hadBlock = info->MCU_Info != NULL;
    memset(info, 0, sizeof(*info));
    return r || !hadBlock ? ok() : fail(ERR_INVALID_HANDLE);
}

int IMD_GetMcuInfo(MCU_INFO *info, void *mcuInfo, int size)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (!mcuInfo || (size_t)size != block_size(IC_TABLE[r->ic].driver)) return fail(ERR_SIZE_MISMATCH);
    memcpy(mcuInfo, r->block, (size_t)size);
    return ok();
}

/* takes the caller's copy of the block; the buffers and other pointers stay the library's own */
int IMD_UpdateMcuInfo(MCU_INFO *info, const void *mcuInfo, int size)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) return fail(ERR_INVALID_HANDLE);
    int drv = IC_TABLE[r->ic].driver;
    if (!mcuInfo || (size_t)size != block_size(drv)) return fail(ERR_SIZE_MISMATCH);
    int32_t oldDevice, oldParam;
    int32_t *device, *param;
    if (drv == DRV_8) {
        MCU_Info_8Bit *b = (MCU_Info_8Bit *)r->block;
        device = &b->DeviceType; param = &b->ParameterType;
    } else {
        MCU_Info_32Bit *b = (MCU_Info_32Bit *)r->block;
        device = &b->DeviceType; param = &b->ParameterType;
        if (((const MCU_Info_32Bit *)mcuInfo)->OptionType != b->OptionType) return fail(ERR_BAD_ARGUMENT);
    }
    oldDevice = *device; oldParam = *param;
    memcpy(r->block, mcuInfo, (size_t)size);
    for (int t = 0; t < ROM_SLOTS; t++) {
        RomRef ref;
        if (rom_ref(r, t, &ref) && ref.size && *ref.size > r->cap[t]) *ref.size = r->cap[t];
        if (rom_ref(r, t, &ref) && ref.avalid && *ref.avalid > r->cap[t]) *ref.avalid = r->cap[t];
    }
    /* a new writer brings its parameter type, unless the caller set one */
    if (*device != oldDevice && *param == oldParam) *param = param_type_of(*device);
    if (*param != r->wiParamType || (*param && !r->wiData)) {
        free(r->wiData);
        r->wiData = *param ? calloc(1, param_size(drv)) : NULL;   /* a new writer's parameters start cleared */
        if (*param && !r->wiData) { *param = 0; r->wiParamType = 0; sync_pointers(r); return fail(ERR_NO_MEMORY); }
        r->wiParamType = *param;
    }
    sync_pointers(r);
    return ok();
}

/* recomputes the data derived from the ROMs: 8-bit checksum, verify code and final option, 32-bit CRCs */
int IMD_UpdateCoverData(int32_t fileType, MCU_INFO *info)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) return fail(ERR_INVALID_HANDLE);
    int drv = IC_TABLE[r->ic].driver;
    int32_t family8 = FT_OTP | FT_MTP | FT_PND | FT_HEX8;
    if (fileType && ((drv == DRV_8) != ((fileType & family8) != 0))) return fail(ERR_BAD_ARGUMENT);
    if (drv == DRV_8) {
        MCU_Info_8Bit *b = (MCU_Info_8Bit *)r->block;
        uint16_t sum = 0, crc = 0xFFFF;
        int range = b->OptionInfo.CalcuteRange;
        /* the range covers program, then option, then data (voice on a chip without data); the
           verify code is the CRC-16 of the same bytes */
        int third = r->rom[ROM_DATA] ? ROM_DATA : ROM_VOICE;
        const uint8_t *area[3] = { r->rom[ROM_PROGRAM], r->rom[ROM_OPTION], r->rom[third] };
        uint32_t size[3] = { b->DataInfo.ProgramSizebyBytes, b->DataInfo.OptionSizeByBytes,
                             third == ROM_DATA ? b->DataInfo.DataSizeByBytes : b->DataInfo.VoiceSizeByBytes };
        for (int k = 0; k < range && k < 3; k++)
            if (area[k]) { sum = sum16(area[k], size[k], sum); crc = crc16_ccitt(area[k], size[k], crc); }
        b->OptionInfo.CheckSum = sum;
        b->OptionInfo.VerifyCode = crc;
        if (r->rom[ROM_FINAL_OPTION] && r->rom[ROM_OPTION])
            memcpy(r->rom[ROM_FINAL_OPTION], r->rom[ROM_OPTION],
                   r->cap[ROM_OPTION] < r->cap[ROM_FINAL_OPTION] ? r->cap[ROM_OPTION] : r->cap[ROM_FINAL_OPTION]);
    } else cover32(r);
    return ok();
}

int32_t IMD_GetFileType(MCU_INFO *info)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) { fail(ERR_INVALID_HANDLE); return 0; }
    ok();
    return *file_type_field(r);
}

/* keeps one ROM's data (RomDataType); a longer array grows the ROM */
int IMD_HandleROMData(MCU_INFO *info, int32_t romType, const uint8_t *data, uint32_t size)
{
    LOCKED;
    FileRec *r = find_rec(info);
    RomRef ref;
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (romType == ROM_FINAL_OPTION || !rom_ref(r, romType, &ref) || (size && !data)) return fail(ERR_BAD_ARGUMENT);
    if (!size) return ok();
    uint32_t oldCap = r->cap[romType];
    if (!grow_rom(r, romType, size)) return fail(ERR_NO_MEMORY);
    memcpy(r->rom[romType], data, size);
    if (*ref.size < size) *ref.size = size;
    if (ref.avalid && size > oldCap) *ref.avalid = size;
    *ref.has = 1;
    sync_pointers(r);
    if (IC_TABLE[r->ic].driver == DRV_32) cover32(r);   /* the CRCs follow the new contents */
    return ok();
}

int IMD_SetOnlyCheckFirmwareVersionValid(MCU_INFO *info, BOOL32 onlyCheck)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) return fail(ERR_INVALID_HANDLE);
    r->mi.OnlyCheckFirmwareVersion = onlyCheck ? 1 : 0;
    return ok();
}

/* the Main Flash size becomes the size of the file's program */
int IMD_HT32_UpdateProgramSize(MCU_INFO *info)
{
    LOCKED;
    FileRec *r = find_rec(info);
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (IC_TABLE[r->ic].driver != DRV_32) return fail(ERR_BAD_ARGUMENT);
    DATA_STRUCT_32BIT *d = &((MCU_Info_32Bit *)r->block)->DataInfo;
    if (d->ProgramAvalidSizeByBytes > d->ProgramSizeByBytes) d->ProgramSizeByBytes = d->ProgramAvalidSizeByBytes;
    return ok();
}

static FileRec *find_by_pointer(const void *p, int optionInfo)
{
    if (!p) return NULL;
    for (FileRec *r = g_files; r; r = r->next)
        if ((optionInfo ? r->optionInfo : r->wiData) == p) return r;
    return NULL;
}

/* the writer parameter block behind MCU_Info.WI_Data */
int IMD_GetWriterParam(const void *wiData, void *param, int size)
{
    LOCKED;
    FileRec *r = find_by_pointer(wiData, 0);
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (!param || (size_t)size != param_size(IC_TABLE[r->ic].driver)) return fail(ERR_SIZE_MISMATCH);
    memcpy(param, r->wiData, (size_t)size);
    return ok();
}

int IMD_UpdateWriterParam(void *wiData, const void *param, int size)
{
    LOCKED;
    FileRec *r = find_by_pointer(wiData, 0);
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (!param || (size_t)size != param_size(IC_TABLE[r->ic].driver)) return fail(ERR_SIZE_MISMATCH);
    memcpy(r->wiData, param, (size_t)size);
    return ok();
}

/* the option format struct behind MCU_Info_32Bit.OptionInfo */
int IMD_HT32_GetOptionFormat(const void *optionInfo, void *format, int size)
{
    LOCKED;
    FileRec *r = find_by_pointer(optionInfo, 1);
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (!format || (uint32_t)size != r->optionInfoSize) return fail(ERR_SIZE_MISMATCH);
    memcpy(format, r->optionInfo, (size_t)size);
    return ok();
}

int IMD_HT32_UpdateOptionFormat(void *optionInfo, const void *format, int size)
{
    LOCKED;
    FileRec *r = find_by_pointer(optionInfo, 1);
    if (!r) return fail(ERR_INVALID_HANDLE);
    if (!format || (uint32_t)size != r->optionInfoSize) return fail(ERR_SIZE_MISMATCH);
    memcpy(r->optionInfo, format, (size_t)size);
    return ok();
}
