/* Shared by the native stand-ins: UTF-16 (the program's wide strings, UTF-16LE files) to UTF-8 and
   back, each into a buffer of the given size, NUL included, cut to fit. */
#ifndef UTF16_H
#define UTF16_H
#include <stddef.h>
#include <stdint.h>
#include <string.h>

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

#endif
