/*
 * Stand-in for HSystem\Writers\GroupWriters.dll, the group writer library whose GWD_* functions
 * src/Core/GroupWriter.cs declares by DllImport (Cdecl; Ansi, except GWD_UpdateFirmware whose path
 * comes as UTF-16; writer records are WriterInformationStruct, see src/Core/ManagerType.cs).
 *
 * There is no device side here. Tests plug and unplug writers through the stand-in's own test hooks
 * (GWD_Stub_*); like the library, it lists them only when it enumerates (GWD_EnumWriters after
 * GWD_InitDll, or GWD_OnDeviceChanged), and GWD_GetWriterInformation answers from that list. A
 * firmware update is refused with an error: writer not listed, firmware file missing, or, with both
 * there, not supported (it cannot carry one out).
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

/* ManagerType.WriterInformationStruct as marshalled (Sequential, Ansi): 5056 bytes. */
typedef struct {
    char DeviceName[1000];
    char DevicePath[1000];
    char SerialNumber[1000];
    int32_t DeviceType;
    int32_t DeviceSubType;
    void *DeviceHandle;
    void *DeviceHandleEx;
    uint16_t DevicePID;
    uint16_t DeviceVID;
    char FirmwareName[1000];
    uint16_t FirmwareMajorVersion;
    uint16_t FirmwareMinorVersion;
    uint8_t FirmwareMode;
    uint8_t DeviceID[20];
    char Reserved[1000];
} WriterInformationStruct;

_Static_assert(sizeof(WriterInformationStruct) == 5056, "layout of ManagerType.WriterInformationStruct");

/* GroupWriter hands over arrays of 20 records. */
#define MAX_WRITERS 20
#define DLL_VERSION "1.0.0.0"

/* This stand-in's error codes. */
#define GW_ERR_NOT_INITIALISED 1u
#define GW_ERR_WRITER_NOT_FOUND 2u
#define GW_ERR_FIRMWARE_FILE 3u
#define GW_ERR_NOT_SUPPORTED 4u

static WriterInformationStruct plugged[MAX_WRITERS];   /* what is connected */
static int pluggedCount;
static WriterInformationStruct listed[MAX_WRITERS];    /* what the last enumeration found */
static int listedCount;
static uintptr_t nextHandle = 1;
static int initialised;
static void *messageHwnd;

static void utf16_to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        char b[4];
        int len = 0;
        if (c < 0x80) b[len++] = (char)c;
        else if (c < 0x800) { b[len++] = (char)(0xC0 | (c >> 6)); b[len++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { b[len++] = (char)(0xE0 | (c >> 12)); b[len++] = (char)(0x80 | ((c >> 6) & 0x3F)); b[len++] = (char)(0x80 | (c & 0x3F)); }
        else { b[len++] = (char)(0xF0 | (c >> 18)); b[len++] = (char)(0x80 | ((c >> 12) & 0x3F)); b[len++] = (char)(0x80 | ((c >> 6) & 0x3F)); b[len++] = (char)(0x80 | (c & 0x3F)); }
        if (n + len >= size) break;
        memcpy(out + n, b, len);
        n += len;
    }
    out[n] = 0;
}

static void enumerate(void)
{
    memcpy(listed, plugged, sizeof plugged);
    listedCount = pluggedCount;
}

/* Writes the version text into DllVersion (MAX_PATH bytes) and keeps the window to notify. */
uint32_t GWD_InitDll(uint8_t *DllVersion, void *pMessageHwnd)
{
    if (DllVersion) snprintf((char *)DllVersion, 260, "%s", DLL_VERSION);
    messageHwnd = pMessageHwnd;
    initialised = 1;
    return 0;
}

/* Lists the writers connected now. 0 when done, an error before GWD_InitDll. */
int32_t GWD_EnumWriters(void)
{
    if (!initialised) return (int32_t)GW_ERR_NOT_INITIALISED;
    enumerate();
    return 0;
}

/* The window's WM_DEVICECHANGE: a writer came or went, so the list is taken again. */
void GWD_OnDeviceChanged(void *wparam, void *lparam)
{
    if (initialised) enumerate();
}

uint32_t GWD_UpdateFirmware(WriterInformationStruct *pWriterInfo, const uint16_t *strFirmwarePath)
{
    char path[4096];
    FILE *f;
    int found = 0;
    for (int i = 0; pWriterInfo && pWriterInfo->DeviceHandle && i < listedCount; i++)
        if (listed[i].DeviceHandle == pWriterInfo->DeviceHandle) found = 1;
    if (!found) return GW_ERR_WRITER_NOT_FOUND;
    utf16_to_utf8(strFirmwarePath, path, sizeof path);
    f = fopen(path, "rb");
    if (!f) return GW_ERR_FIRMWARE_FILE;
    fclose(f);
    return GW_ERR_NOT_SUPPORTED;
}

/* Fills pWriter_info with the writers of the last enumeration; returns their number. */
int32_t GWD_GetWriterInformation(WriterInformationStruct *pWriter_info)
{
    if (!pWriter_info) return -1;
    for (int i = 0; i < listedCount; i++)
        pWriter_info[i] = listed[i];
    return listedCount;
}

/* ---- Test hooks of the stand-in (not part of the real library) ---- */

/* Connects a writer (seen at the next enumeration). A record without a DeviceHandle gets one.
   Returns the handle, NULL when full. */
void *GWD_Stub_AddWriter(const WriterInformationStruct *pWriterInfo)
{
    if (!pWriterInfo || pluggedCount >= MAX_WRITERS) return NULL;
    plugged[pluggedCount] = *pWriterInfo;
    if (!plugged[pluggedCount].DeviceHandle)
        plugged[pluggedCount].DeviceHandle = (void *)nextHandle++;
    return plugged[pluggedCount++].DeviceHandle;
}

/* Disconnects the writer with this handle. 0 when it was connected, -1 otherwise. */
int GWD_Stub_RemoveWriter(void *handle)
{
    for (int i = 0; i < pluggedCount; i++) {
        if (plugged[i].DeviceHandle == handle) {
            memmove(&plugged[i], &plugged[i + 1], (size_t)(pluggedCount - i - 1) * sizeof plugged[0]);
            pluggedCount--;
            return 0;
        }
    }
    return -1;
}
