/*
 * Stand-in for HSystem\WriterManager.dll, the writer manager library whose WMD_* functions
 * src/Core/Writer_Manager_Agent.cs declares by DllImport (Cdecl, CharSet.Unicode: strings come as
 * UTF-16, char[] buffers are UTF-16; the writer records are WriterInformationStruct with Ansi
 * ByValTStr fields, see src/Core/ManagerType.cs).
 *
 * There is no device side here. The stand-in keeps a list of writers that tests plug and unplug
 * through its own test hooks (WMD_Stub_*), answers the writer queries from that list, keeps the last
 * error and its message, and refuses a device action or firmware update with an error: "writer not
 * found" when the writer given is not plugged, otherwise "not supported" (it cannot carry one out).
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#include "WriterInformation.h"

/* ManagerType.MCU_INFO: the info type, then the IC manager's block for the opened file. */
typedef struct {
    int32_t InfoType;
    void *MCU_Info;
    void *Reserved;
} MCU_INFO;

/* Error codes. SW_ACTION_NAME_NO_SUPPORT is the program's own (src/Core/ErrorCode.cs); the others are
   this stand-in's, numbered after IDS_EXECUTE_WRITER_MANAGER_ERR_START (66304). */
#define WM_OK 0
#define WM_ERR_WRITER_NOT_FOUND 66305
#define WM_ERR_NO_MCU_INFO 66306
#define WM_ERR_FIRMWARE_FILE 66307
#define SW_ACTION_NAME_NO_SUPPORT 66580

static WriterInformationStruct writers[MAX_WRITERS];
static int writerCount;
static uintptr_t nextHandle = 1;
static uint32_t supportWriters;
static char accountName[256];
static uint32_t accountPassword;
static int lastError;
static char lastMessage[1024];

/* Writes UTF-8 text into a UTF-16 buffer of `size` units, NUL included, cut to fit. */
static void utf8_to_utf16(const char *s, uint16_t *out, int size)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    if (!out || size <= 0) return;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 0x07) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= (*p++ & 0x3F); }
        else if (c >= 0xE0) { c = (c & 0x0F) << 12; c |= (*p++ & 0x3F) << 6; c |= (*p++ & 0x3F); }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= (*p++ & 0x3F); }
        if (c >= 0x10000) {
            if (n + 2 >= size) break;
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 + (c >> 10));
            out[n++] = (uint16_t)(0xDC00 + (c & 0x3FF));
        } else {
            if (n + 1 >= size) break;
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
}

static int fail(int code, const char *message)
{
    lastError = code;
    snprintf(lastMessage, sizeof lastMessage, "%s", message);
    return code;
}

/* The plugged writer a caller's record names, by its handle; NULL when it is not plugged. */
static WriterInformationStruct *find_writer(const WriterInformationStruct *w)
{
    if (!w || !w->DeviceHandle) return NULL;
    for (int i = 0; i < writerCount; i++)
        if (writers[i].DeviceHandle == w->DeviceHandle) return &writers[i];
    return NULL;
}

/* A writer that is plugged cannot carry out the action here: no device side. */
static int refuse_action(const WriterInformationStruct *w, const char *action)
{
    char message[1024];
    WriterInformationStruct *writer = find_writer(w);
    if (!writer) {
        snprintf(message, sizeof message, "Writer not found: no writer is connected for %s.", action);
        return fail(WM_ERR_WRITER_NOT_FOUND, message);
    }
    snprintf(message, sizeof message, "Action %s is not supported by writer %s.", action, writer->DeviceName);
    return fail(SW_ACTION_NAME_NO_SUPPORT, message);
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
        if ((uint32_t)writers[i].DeviceType & nWriterType)
            pWriter_info[n++] = writers[i];
    return n;
}

int WMD_UpdateFirmwareEx(WriterInformationStruct *pWriterInfo, const uint16_t *strFirmwarePath, int32_t nTargetDeviceType)
{
    char path[4096], message[4200];
    FILE *f;
    if (!find_writer(pWriterInfo)) return refuse_action(pWriterInfo, "UpdateFirmware");
    utf16_to_utf8(strFirmwarePath, path, sizeof path);
    f = fopen(path, "rb");
    if (!f) {
        snprintf(message, sizeof message, "Firmware file not found: %s", path);
        return fail(WM_ERR_FIRMWARE_FILE, message);
    }
    fclose(f);
    return refuse_action(pWriterInfo, "UpdateFirmware");
}

int WMD_UpdateFirmware(WriterInformationStruct *pWriterInfo, MCU_INFO *pMCU_Info)
{
    if (find_writer(pWriterInfo) && (!pMCU_Info || !pMCU_Info->MCU_Info))
        return fail(WM_ERR_NO_MCU_INFO, "No IC information.");
    return refuse_action(pWriterInfo, "UpdateFirmware");
}

int WMD_ExecuteWriterAction(WriterInformationStruct *pWriterInfo, const uint16_t *ActionName, MCU_INFO *pMCU_Info, int DownloadFlag)
{
    char action[256];
    utf16_to_utf8(ActionName, action, sizeof action);
    return refuse_action(pWriterInfo, action);
}

int WMD_ExecuteWriterActionEx(WriterInformationStruct *pWriterInfo, const uint16_t *ActionName, const uint16_t *inParam,
                              uint32_t inParamBufferSize, uint16_t *outParam, uint32_t outParamBufferSize)
{
    char action[256];
    if (outParam && outParamBufferSize > 0) outParam[0] = 0;
    utf16_to_utf8(ActionName, action, sizeof action);
    return refuse_action(pWriterInfo, action);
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
    writers[writerCount] = *pWriterInfo;
    if (!writers[writerCount].DeviceHandle)
        writers[writerCount].DeviceHandle = (void *)nextHandle++;
    return writers[writerCount++].DeviceHandle;
}

/* Unplugs the writer with this handle. 0 when it was plugged, -1 otherwise. */
int WMD_Stub_RemoveWriter(void *handle)
{
    for (int i = 0; i < writerCount; i++) {
        if (writers[i].DeviceHandle == handle) {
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
