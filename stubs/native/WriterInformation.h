/* Shared by the writer stand-ins (WriterManager.c, GroupWriters.c): the writer record both libraries
   hand over; the UTF-16 conversion of the strings they are given comes with it (Utf16.h). */
#ifndef WRITER_INFORMATION_H
#define WRITER_INFORMATION_H
#include <stdint.h>
#include <string.h>

#include "Utf16.h"

/* ManagerType.WriterInformationStruct as marshalled (Sequential, Ansi): 5056 bytes. */
typedef struct {
    char DeviceName[1000];
    char DevicePath[1000];
    char SerialNumber[1000];
    int32_t DeviceType;      /* ManagerType.DeviceEnumType, one bit per writer type */
    int32_t DeviceSubType;   /* ManagerType.DeviceEnumSubType */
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

/* The callers hand over arrays of 20 records. */
#define MAX_WRITERS 20

#endif
