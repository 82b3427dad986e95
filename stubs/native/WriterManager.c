/*
 * Stand-in for HSystem\WriterManager.dll, the writer manager library whose WMD_* functions
 * src/Core/Writer_Manager_Agent.cs declares by DllImport (Cdecl, CharSet.Unicode: strings come as
 * UTF-16, char[] buffers are UTF-16; the writer records are WriterInformationStruct with Ansi
 * ByValTStr fields, see src/Core/ManagerType.cs).
 *
 * A plain device, no simulator of timing, voltages or protocol. It keeps a list of writers that tests
 * plug and unplug through its own test hooks (WMD_Stub_*) and answers the writer queries from that
 * list. A plugged writer keeps the file downloaded last (its ROMs, read from the IC manager's block
 * behind MCU_INFO, see MCUInformation.h), the files stored in its flash by FilePos, and the image of
 * the IC on it, which the actions program, verify, blank-check, erase, lock and read back. Its
 * firmware is always current. An unplugged writer gives "writer not found"; the last error and its
 * message are kept.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "WriterInformation.h"
#include "MCUInformation.h"

/* Error codes. SW_ACTION_NAME_NO_SUPPORT is the program's own (src/Core/ErrorCode.cs); the others are
   this stand-in's, numbered after IDS_EXECUTE_WRITER_MANAGER_ERR_START (66304). */
#define WM_OK 0
#define WM_ERR_WRITER_NOT_FOUND 66305
#define WM_ERR_NO_MCU_INFO 66306
#define WM_ERR_FIRMWARE_FILE 66307
#define WM_ERR_NO_FILE 66308
#define WM_ERR_VERIFY 66309
#define WM_ERR_NOT_BLANK 66310
#define WM_ERR_LOCKED 66311
#define WM_ERR_NO_SMART_SETTINGS 66312
#define WM_ERR_NO_MEMORY 66313
#define WM_ERR_NO_DOCUMENT 66314
#define SW_ACTION_NAME_NO_SUPPORT 66580

#define INFO_8BIT 1                        /* emMCU_InfoType.MCU_INFO_8BIT_TYPE */
#define CHECK_CODE_WRITERS (0x200 | 0x800) /* em_eWriterPro2_8, em_GangWriter00_8: their file list adds a check code */

/* The ROMs a writer handles (those an IC lacks stay empty). */
static const int ROMS[] = { ROM_PROGRAM, ROM_DATA, ROM_VOICE, ROM_OPTION, ROM_MUSIC, ROM_BOOT };
#define ROM_COUNT ((int)(sizeof ROMS / sizeof ROMS[0]))

/* ROM images; an empty ROM of the IC reads erased (0xFF). */
typedef struct { uint8_t *rom[ROM_COUNT]; uint32_t size[ROM_COUNT], start[ROM_COUNT]; } Image;

/* A file stored in the writer's flash, as ReadWriterFlash lists it. */
typedef struct { int used; char ic[64], file[260], package[128]; uint16_t check, code; } StoredFile;

typedef struct {
    WriterInformationStruct info;
    Image file;                 /* the file downloaded last */
    Image chip;                 /* the IC on the writer */
    int locked, smartSettings;
    StoredFile stored[256];     /* by FilePos */
} Writer;

/* The file position sits at the same place in both parameter blocks. */
_Static_assert(offsetof(PRO2_PARAM_8BIT, FilePos) == offsetof(PRO2_PARAM_32BIT, FilePos), "FilePos");

static Writer writers[MAX_WRITERS];
static int writerCount;
static uintptr_t nextHandle = 1;
static uint32_t supportWriters;
static char accountName[256];
static uint32_t accountPassword;
static int lastError;
static char lastMessage[1024];

static int fail(int code, const char *message)
{
    lastError = code;
    snprintf(lastMessage, sizeof lastMessage, "%s", message);
    return code;
}

/* The plugged writer a caller's record names, by its handle; NULL when it is not plugged. */
static Writer *find_writer(const WriterInformationStruct *w)
{
    if (!w || !w->DeviceHandle) return NULL;
    for (int i = 0; i < writerCount; i++)
        if (writers[i].info.DeviceHandle == w->DeviceHandle) return &writers[i];
    return NULL;
}

static int not_found(const char *action)
{
    char message[1024];
    snprintf(message, sizeof message, "Writer not found: no writer is connected for %s.", action);
    return fail(WM_ERR_WRITER_NOT_FOUND, message);
}

static int not_supported(const Writer *w, const char *action)
{
    char message[1024];
    snprintf(message, sizeof message, "Action %s is not supported by writer %s.", action, w->info.DeviceName);
    return fail(SW_ACTION_NAME_NO_SUPPORT, message);
}

static void free_image(Image *m)
{
    for (int k = 0; k < ROM_COUNT; k++) free(m->rom[k]);
    memset(m, 0, sizeof *m);
}

/* Replaces dst with a copy of src; 0 when out of memory (dst unchanged). */
static int copy_image(Image *dst, const Image *src)
{
    Image n = { 0 };
    for (int k = 0; k < ROM_COUNT; k++) {
        if (!src->rom[k]) continue;
        if (!(n.rom[k] = malloc(src->size[k] ? src->size[k] : 1))) { free_image(&n); return 0; }
        memcpy(n.rom[k], src->rom[k], src->size[k]);
        n.size[k] = src->size[k];
        n.start[k] = src->start[k];
    }
    free_image(dst);
    *dst = n;
    return 1;
}

/* The opened file's ROMs, in place in the IC manager's block. */
static Image file_roms(const MCU_INFO *p)
{
    Image v = { 0 };
    for (int k = 0; k < ROM_COUNT; k++) {
        RomRef ref;
        if (block_rom_ref(p->MCU_Info, p->InfoType == INFO_8BIT, ROMS[k], &ref) && *ref.buf) {
            v.rom[k] = *ref.buf;
            v.size[k] = *ref.size;
            v.start[k] = *ref.start;
        }
    }
    return v;
}

static uint8_t chip_byte(const Writer *w, int k, uint32_t i)
{
    return w->chip.rom[k] && i < w->chip.size[k] ? w->chip.rom[k][i] : 0xFF;
}

/* The 8-bit checksum and verify code, or the 32-bit CRC, of a program ROM; 0xFFFF for none. */
static void program_checks(const Image *m, int eightBit, uint16_t *check, uint16_t *code)
{
    *check = *code = 0xFFFF;
    if (!m->rom[0]) return;
    *code = crc16_ccitt(m->rom[0], m->size[0], 0xFFFF);
    *check = eightBit ? sum16(m->rom[0], m->size[0], 0) : *code;
}

/* DownloadFile: keeps the file's ROMs, and stores it in the flash at the position its writer
   parameters give. */
static int download_file(Writer *w, const MCU_INFO *p)
{
    int eightBit = p->InfoType == INFO_8BIT;
    Image roms = file_roms(p);
    MI_DATA *mi = eightBit ? ((MCU_Info_8Bit *)p->MCU_Info)->MI_Data : ((MCU_Info_32Bit *)p->MCU_Info)->MI_Data;
    PRO2_PARAM_8BIT *param = eightBit ? ((MCU_Info_8Bit *)p->MCU_Info)->WI_Data : ((MCU_Info_32Bit *)p->MCU_Info)->WI_Data;
    if (!copy_image(&w->file, &roms)) return fail(WM_ERR_NO_MEMORY, "Out of memory.");
    StoredFile *f = &w->stored[param ? param->FilePos : 0];
    f->used = 1;
    snprintf(f->ic, sizeof f->ic, "%s", mi ? mi->ICName : "");
    snprintf(f->file, sizeof f->file, "%s", mi ? mi->FileName : "");
    snprintf(f->package, sizeof f->package, "%s", param ? param->UserSelectProgrammingPackage : "");
    program_checks(&w->file, eightBit, &f->check, &f->code);
    return WM_OK;
}

static int program(Writer *w)
{
    if (!w->file.rom[0]) return fail(WM_ERR_NO_FILE, "No file on the writer: download one first.");
    return copy_image(&w->chip, &w->file) ? WM_OK : fail(WM_ERR_NO_MEMORY, "Out of memory.");
}

static int verify(Writer *w)
{
    char message[256];
    if (!w->file.rom[0]) return fail(WM_ERR_NO_FILE, "No file on the writer: download one first.");
    if (w->locked) return fail(WM_ERR_LOCKED, "The IC is locked: erase it first.");
    for (int k = 0; k < ROM_COUNT; k++)
        for (uint32_t i = 0; w->file.rom[k] && i < w->file.size[k]; i++)
            if (chip_byte(w, k, i) != w->file.rom[k][i]) {
                snprintf(message, sizeof message, "Verify failed at address 0x%08X: IC %02X, file %02X.",
                         (unsigned)(w->file.start[k] + i), chip_byte(w, k, i), w->file.rom[k][i]);
                return fail(WM_ERR_VERIFY, message);
            }
    return WM_OK;
}

static int blank(Writer *w)
{
    char message[256];
    for (int k = 0; k < ROM_COUNT; k++)
        for (uint32_t i = 0; w->chip.rom[k] && i < w->chip.size[k]; i++)
            if (w->chip.rom[k][i] != 0xFF) {
                snprintf(message, sizeof message, "The IC is not blank at address 0x%08X.", (unsigned)(w->chip.start[k] + i));
                return fail(WM_ERR_NOT_BLANK, message);
            }
    return WM_OK;
}

/* Read: the IC's ROMs into the opened file's ROM buffers. */
static int read_chip(Writer *w, const MCU_INFO *p)
{
    if (w->locked) return fail(WM_ERR_LOCKED, "The IC is locked: erase it first.");
    Image roms = file_roms(p);
    for (int k = 0; k < ROM_COUNT; k++)
        for (uint32_t i = 0; roms.rom[k] && i < roms.size[k]; i++) roms.rom[k][i] = chip_byte(w, k, i);
    return WM_OK;
}

/* ReadLockIC_CheckSum: the IC's checksum and verify code (8-bit) or CRC (32-bit) into the file's
   read-IC fields. */
static int read_checksum(Writer *w, const MCU_INFO *p)
{
    uint16_t check, code;
    program_checks(&w->chip, p->InfoType == INFO_8BIT, &check, &code);
    if (p->InfoType == INFO_8BIT) {
        ((MCU_Info_8Bit *)p->MCU_Info)->OptionalItems.ReadIC_CheckSum = check;
        ((MCU_Info_8Bit *)p->MCU_Info)->OptionalItems.ReadIC_VerifyCode = code;
    } else ((MCU_Info_32Bit *)p->MCU_Info)->OptionalItems.ReadIC_CRC = code;
    return WM_OK;
}

static int initial(const uint16_t *strAccountName, uint32_t nAccountPassword)
{
    if (!strAccountName || !strAccountName[0]) {
        fail(-1, "InitialWriterManager: no account name.");
        return -1;
    }
    utf16_to_utf8(strAccountName, accountName, sizeof accountName);
    accountPassword = nAccountPassword;
    return 0;
}

int WMD_InitialWriterManager(void *pMessageHwnd, void *pInstanceHandle, const uint16_t *strAccountName, uint32_t nAccountPassword)
{
    return initial(strAccountName, nAccountPassword);
}

int WMD_InitialWriterManagerEx(void *pMessageHwnd, void *pInstanceHandle, const uint16_t *strAccountName, uint32_t nAccountPassword)
{
    return initial(strAccountName, nAccountPassword);
}

/* The writer types that support the opened IC: those a test set through WMD_Stub_SetSupportWriters.
   0xFFFFFFFF without an opened IC. */
uint32_t WMD_GetSupportWriters(MCU_INFO *pMCU_Info)
{
    if (!pMCU_Info || !pMCU_Info->MCU_Info) {
        fail(WM_ERR_NO_MCU_INFO, "No IC information.");
        return 0xFFFFFFFFu;
    }
    return supportWriters;
}

/* Fills pWriter_info with the plugged writers of the types in nWriterType; returns their number. */
int WMD_GetWriterInformation(uint32_t nWriterType, WriterInformationStruct *pWriter_info)
{
    int n = 0;
    if (!pWriter_info) return fail(-1, "GetWriterInformation: no buffer.");
    for (int i = 0; i < writerCount; i++)
        if ((uint32_t)writers[i].info.DeviceType & nWriterType)
            pWriter_info[n++] = writers[i].info;
    return n;
}

int WMD_UpdateFirmwareEx(WriterInformationStruct *pWriterInfo, const uint16_t *strFirmwarePath, int32_t nTargetDeviceType)
{
    char path[4096], message[4200];
    FILE *f;
    if (!find_writer(pWriterInfo)) return not_found("UpdateFirmware");
    utf16_to_utf8(strFirmwarePath, path, sizeof path);
    f = fopen(path, "rb");
    if (!f) {
        snprintf(message, sizeof message, "Firmware file not found: %s", path);
        return fail(WM_ERR_FIRMWARE_FILE, message);
    }
    fclose(f);
    return WM_OK;
}

/* With the opened IC: 0, the writer's firmware is current (also when only checking). */
int WMD_UpdateFirmware(WriterInformationStruct *pWriterInfo, MCU_INFO *pMCU_Info)
{
    if (!find_writer(pWriterInfo)) return not_found("UpdateFirmware");
    if (!pMCU_Info || !pMCU_Info->MCU_Info) return fail(WM_ERR_NO_MCU_INFO, "No IC information.");
    return WM_OK;
}

int WMD_ExecuteWriterAction(WriterInformationStruct *pWriterInfo, const uint16_t *ActionName, MCU_INFO *pMCU_Info, int DownloadFlag)
{
    char action[256];
    Writer *w = find_writer(pWriterInfo);
    utf16_to_utf8(ActionName, action, sizeof action);
    if (!w) return not_found(action);
    if (!pMCU_Info || !pMCU_Info->MCU_Info) return fail(WM_ERR_NO_MCU_INFO, "No IC information.");
    if (!strcmp(action, "DownloadFile")) return download_file(w, pMCU_Info);
    if (!strcmp(action, "Program")) return program(w);
    if (!strcmp(action, "Verify")) return verify(w);
    if (!strcmp(action, "Blank")) return blank(w);
    if (!strcmp(action, "Erase")) { free_image(&w->chip); w->locked = 0; return WM_OK; }
    if (!strcmp(action, "Lock")) { w->locked = 1; return WM_OK; }
    if (!strcmp(action, "Read")) return read_chip(w, pMCU_Info);
    if (!strcmp(action, "DownloadSmartProgrammingSettings")) { w->smartSettings = 1; return WM_OK; }
    if (!strcmp(action, "ExecuteSmartProgramming"))
        return w->smartSettings ? program(w) : fail(WM_ERR_NO_SMART_SETTINGS, "No smart programming settings on the writer.");
    if (!strcmp(action, "ReadLockIC_CheckSum")) return read_checksum(w, pMCU_Info);
    return not_supported(w, action);
}

/* ReadWriterFlash lists the stored files: the number of fields per file, then per file its position
   (FilePos + 1), IC, file name, package and checksum (8-bit writers) or CRC, and the check code
   (8-bit writers). ResetWriterFlash empties the flash; ClearWriterFlash ("FilePos=n") removes one. */
int WMD_ExecuteWriterActionEx(WriterInformationStruct *pWriterInfo, const uint16_t *ActionName, const uint16_t *inParam,
                              uint32_t inParamBufferSize, uint16_t *outParam, uint32_t outParamBufferSize)
{
    char action[256], in[256];
    static char text[65536];
    Writer *w = find_writer(pWriterInfo);
    int pos;
    if (outParam && outParamBufferSize > 0) outParam[0] = 0;
    utf16_to_utf8(ActionName, action, sizeof action);
    utf16_to_utf8(inParam, in, sizeof in);
    if (!w) return not_found(action);
    if (!strcmp(action, "ReadWriterFlash")) {
        int checkCode = (w->info.DeviceType & CHECK_CODE_WRITERS) != 0;
        size_t n = (size_t)snprintf(text, sizeof text, "%d", checkCode ? 6 : 5);
        for (int i = 0; i < 256 && n < sizeof text; i++) {
            StoredFile *f = &w->stored[i];
            if (!f->used) continue;
            n += (size_t)snprintf(text + n, sizeof text - n, ",%d,%s,%s,%s,%04X", i + 1, f->ic, f->file, f->package, f->check);
            if (checkCode && n < sizeof text) n += (size_t)snprintf(text + n, sizeof text - n, ",%04X", f->code);
        }
        utf8_to_utf16(text, outParam, (int)outParamBufferSize);
        return WM_OK;
    }
    if (!strcmp(action, "ResetWriterFlash")) { memset(w->stored, 0, sizeof w->stored); return WM_OK; }
    if (!strcmp(action, "ClearWriterFlash") && sscanf(in, "FilePos=%d", &pos) == 1) {
        if (pos < 0 || pos > 255 || !w->stored[pos].used) return fail(WM_ERR_NO_DOCUMENT, "No file at that position.");
        w->stored[pos].used = 0;
        return WM_OK;
    }
    return not_supported(w, action);
}

/* The message of the last error when ErrorCode is that error; otherwise a generic text. */
void WMD_GetLastErrorMsg(int ErrorCode, const uint16_t *LangArea, uint16_t *ErrorMessage, int MessageBufferLength)
{
    char message[1024];
    if (ErrorCode == lastError && lastMessage[0])
        snprintf(message, sizeof message, "%s", lastMessage);
    else if (ErrorCode == WM_OK)
        snprintf(message, sizeof message, "OK");
    else
        snprintf(message, sizeof message, "Error 0x%X", (unsigned)ErrorCode);
    utf8_to_utf16(message, ErrorMessage, MessageBufferLength);
}

/* No message table here: the text comes back as given. */
void WMD_GetMessage(const uint16_t *MessageString, const uint16_t *LangArea, uint16_t *OutMessage, int MessageBufferLength)
{
    char message[2048];
    utf16_to_utf8(MessageString, message, sizeof message);
    utf8_to_utf16(message, OutMessage, MessageBufferLength);
}

/* ---- Test hooks of the stand-in (not part of the real library) ---- */

/* Plugs a writer. A record without a DeviceHandle gets one. Returns the handle, NULL when full. */
void *WMD_Stub_AddWriter(const WriterInformationStruct *pWriterInfo)
{
    if (!pWriterInfo || writerCount >= MAX_WRITERS) return NULL;
    memset(&writers[writerCount], 0, sizeof writers[0]);
    writers[writerCount].info = *pWriterInfo;
    if (!writers[writerCount].info.DeviceHandle)
        writers[writerCount].info.DeviceHandle = (void *)nextHandle++;
    return writers[writerCount++].info.DeviceHandle;
}

/* Unplugs the writer with this handle. 0 when it was plugged, -1 otherwise. */
int WMD_Stub_RemoveWriter(void *handle)
{
    for (int i = 0; i < writerCount; i++) {
        if (writers[i].info.DeviceHandle == handle) {
            free_image(&writers[i].file);
            free_image(&writers[i].chip);
            memmove(&writers[i], &writers[i + 1], (size_t)(writerCount - i - 1) * sizeof writers[0]);
            writerCount--;
            return 0;
        }
    }
    return -1;
}

/* Sets the writer types WMD_GetSupportWriters reports for an opened IC. */
void WMD_Stub_SetSupportWriters(uint32_t types)
{
    supportWriters = types;
}
