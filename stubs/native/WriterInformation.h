/* Shared by the writer stand-ins (WriterManager.c, GroupWriters.c): the writer record both libraries
   hand over, and the UTF-16 to UTF-8 conversion of the strings they are given. */
#ifndef WRITER_INFORMATION_H
#define WRITER_INFORMATION_H
#include <stdint.h>
#include <string.h>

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

#endif
