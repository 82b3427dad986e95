/*
 * Stand-in for HSystem\Writers\GroupWriters.dll, the group writer library whose GWD_* functions
 * src/Core/GroupWriter.cs declares by DllImport (Cdecl; Ansi, except GWD_UpdateFirmware whose path
 * comes as UTF-16; writer records are WriterInformationStruct, see src/Core/ManagerType.cs).
 *
 * There is no device side here. Tests plug and unplug writers through the stand-in's own test hooks
 * (GWD_Stub_*); like the library, it lists them only when it enumerates (GWD_EnumWriters after
 * GWD_InitDll, or GWD_OnDeviceChanged), and GWD_GetWriterInformation answers from that list. A
 * firmware update of a listed writer from a firmware file that exists is accepted (0); otherwise it
 * gives an error: writer not listed, or firmware file missing.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#include "WriterInformation.h"

#define DLL_VERSION "1.0.0.0"

/* This stand-in's error codes. */
#define GW_ERR_NOT_INITIALISED 1u
#define GW_ERR_WRITER_NOT_FOUND 2u
#define GW_ERR_FIRMWARE_FILE 3u

static WriterInformationStruct plugged[MAX_WRITERS];   /* what is connected */
static int pluggedCount;
static WriterInformationStruct listed[MAX_WRITERS];    /* what the last enumeration found */
static int listedCount;
static uintptr_t nextHandle = 1;
static int initialised;
static void *messageHwnd;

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
    return 0;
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
