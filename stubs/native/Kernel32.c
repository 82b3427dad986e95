/*
 * Stand-in for the Windows profile (INI file) API of kernel32 that src/Syvadex/Util/IniFile.cs calls
 * through DllImport("kernel32"): GetPrivateProfileString (the CharSet.Auto StringBuilder form and the
 * Byte[] form; Mono on Linux marshals both as char* in UTF-8), WritePrivateProfileString and
 * GetPrivateProfileSection. Mono loads it for "kernel32" as libkernel32.so from the test output
 * folder.
 *
 * It reads and writes a real INI file the Windows way: '\' in paths is a folder separator, section
 * and key names match without regard to case, keys and values are trimmed, a value in matching
 * quotes loses them, a missing key gives the default, and a write replaces the key in its section,
 * adds it at the section's end, or adds the section at the file's end. A file starting with a UTF-16LE
 * mark is read and written as UTF-16LE (IniFile's own writer makes such files), a UTF-8 mark is kept,
 * anything else is taken as is.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#include "Utf16.h"

enum { ENC_PLAIN, ENC_UTF8_BOM, ENC_UTF16LE };

typedef struct {
    char **lines;
    int count;
    int encoding;
    const char *eol;
} IniText;

static void native_path(const char *path, char *out, size_t size)
{
    snprintf(out, size, "%s", path);
    for (char *p = out; *p; p++)
        if (*p == '\\') *p = '/';
}

static void add_line(IniText *ini, const char *start, size_t len)
{
    ini->lines = realloc(ini->lines, (size_t)(ini->count + 1) * sizeof(char *));
    ini->lines[ini->count] = malloc(len + 1);
    memcpy(ini->lines[ini->count], start, len);
    ini->lines[ini->count][len] = 0;
    ini->count++;
}

/* UTF-16LE bytes to UTF-8 text (caller frees). */
static char *utf16le_to_utf8(const unsigned char *b, size_t len)
{
    size_t n = len / 2;
    uint16_t *units = malloc((n + 1) * sizeof *units);
    char *out = malloc(n * 3 + 1);   /* 3 bytes a unit at most; a surrogate pair gives 4 */
    for (size_t i = 0; i < n; i++) units[i] = (uint16_t)(b[2 * i] | (b[2 * i + 1] << 8));
    units[n] = 0;
    utf16_to_utf8(units, out, n * 3 + 1);
    free(units);
    return out;
}

/* Reads the file into lines; a missing file reads as empty. */
static void load(const char *path, IniText *ini)
{
    char file[4096];
    FILE *f;
    unsigned char *data = NULL;
    size_t len = 0;
    char *text, *p;

    memset(ini, 0, sizeof *ini);
    ini->eol = "\r\n";
    native_path(path, file, sizeof file);
    f = fopen(file, "rb");
    if (f) {
        size_t got;
        unsigned char chunk[4096];
        while ((got = fread(chunk, 1, sizeof chunk, f)) > 0) {
            data = realloc(data, len + got);
            memcpy(data + len, chunk, got);
            len += got;
        }
        fclose(f);
    }
    if (len >= 2 && data[0] == 0xFF && data[1] == 0xFE) {
        ini->encoding = ENC_UTF16LE;
        text = utf16le_to_utf8(data + 2, len - 2);
    } else {
        size_t skip = (len >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
        ini->encoding = skip ? ENC_UTF8_BOM : ENC_PLAIN;
        text = malloc(len - skip + 1);
        if (len > skip) memcpy(text, data + skip, len - skip);
        text[len - skip] = 0;
    }
    free(data);
    if (text[0] && !strstr(text, "\r\n")) ini->eol = "\n";
    p = text;
    while (*p) {
        char *nl = strchr(p, '\n');
        size_t l = nl ? (size_t)(nl - p) : strlen(p);
        add_line(ini, p, (l > 0 && p[l - 1] == '\r') ? l - 1 : l);
        p += nl ? l + 1 : l;
    }
    free(text);
}

static int save(const char *path, const IniText *ini)
{
    char file[4096];
    FILE *f;
    native_path(path, file, sizeof file);
    f = fopen(file, "wb");
    if (!f) return 0;
    if (ini->encoding == ENC_UTF8_BOM) fputs("\xEF\xBB\xBF", f);
    if (ini->encoding == ENC_UTF16LE) fputs("\xFF\xFE", f);
    for (int i = 0; i < ini->count; i++) {
        char *line = malloc(strlen(ini->lines[i]) + strlen(ini->eol) + 1);
        strcpy(line, ini->lines[i]);
        strcat(line, ini->eol);
        if (ini->encoding == ENC_UTF16LE) {
            size_t n = strlen(line) + 1;   /* no more units than bytes */
            uint16_t *units = malloc(n * sizeof *units);
            utf8_to_utf16(line, units, (int)n);
            for (const uint16_t *u = units; *u; u++) { fputc(*u & 0xFF, f); fputc(*u >> 8, f); }
            free(units);
        } else {
            fputs(line, f);
        }
        free(line);
    }
    return fclose(f) == 0;
}

static void release(IniText *ini)
{
    for (int i = 0; i < ini->count; i++) free(ini->lines[i]);
    free(ini->lines);
}

/* Trimmed copy of s[0..len) into out. */
static void trimmed(const char *s, size_t len, char *out, size_t size)
{
    while (len > 0 && isspace((unsigned char)*s)) { s++; len--; }
    while (len > 0 && isspace((unsigned char)s[len - 1])) len--;
    if (len >= size) len = size - 1;
    memcpy(out, s, len);
    out[len] = 0;
}

/* The section's name when the line is a section header. */
static int section_name(const char *line, char *name, size_t size)
{
    const char *open, *close;
    while (isspace((unsigned char)*line)) line++;
    if (*line != '[' || !(close = strchr(line, ']'))) return 0;
    open = line + 1;
    trimmed(open, (size_t)(close - open), name, size);
    return 1;
}

/* The key of a "key=value" line, with the value when asked. */
static int key_line(const char *line, char *key, size_t keySize, char *value, size_t valueSize)
{
    const char *eq = strchr(line, '=');
    char probe[8];
    trimmed(line, strlen(line), probe, sizeof probe);
    if (!eq || probe[0] == ';' || probe[0] == '[') return 0;
    trimmed(line, (size_t)(eq - line), key, keySize);
    if (value) {
        size_t l;
        trimmed(eq + 1, strlen(eq + 1), value, valueSize);
        l = strlen(value);
        if (l >= 2 && (value[0] == '"' || value[0] == '\'') && value[l - 1] == value[0]) {
            memmove(value, value + 1, l - 2);
            value[l - 2] = 0;
        }
    }
    return 1;
}

/* Index of the section's header line, -1 when missing; *end is the line after the section. */
static int find_section(const IniText *ini, const char *section, int *end)
{
    char name[1024];
    for (int i = 0; i < ini->count; i++) {
        if (section_name(ini->lines[i], name, sizeof name) && strcasecmp(name, section) == 0) {
            int j = i + 1;
            while (j < ini->count && !section_name(ini->lines[j], name, sizeof name)) j++;
            *end = j;
            return i;
        }
    }
    return -1;
}

static int find_key(const IniText *ini, int start, int end, const char *key, char *value, size_t valueSize)
{
    char name[1024];
    for (int i = start + 1; i < end; i++)
        if (key_line(ini->lines[i], name, sizeof name, value, valueSize) && strcasecmp(name, key) == 0)
            return i;
    return -1;
}

/* Copies s into buf of size bytes, cut to fit on a character boundary; returns the bytes copied. */
static int copy_out(const char *s, char *buf, int size)
{
    int n = (int)strlen(s);
    if (n > size - 1) {
        n = size - 1;
        while (n > 0 && ((unsigned char)s[n] & 0xC0) == 0x80) n--;
    }
    memcpy(buf, s, (size_t)n);
    buf[n] = 0;
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
    IniText ini;
    char value[8192], fallback[4096];
    int start, end, found = 0, n;

    if (!retVal || size <= 0) return 0;
    if (section && key && filePath) {
        load(filePath, &ini);
        start = find_section(&ini, section, &end);
        if (start >= 0 && find_key(&ini, start, end, key, value, sizeof value) >= 0) found = 1;
        release(&ini);
    }
    if (found) return copy_out(value, retVal, size);
    /* The default loses its trailing blanks. */
    snprintf(fallback, sizeof fallback, "%s", def ? def : "");
    n = (int)strlen(fallback);
    while (n > 0 && isspace((unsigned char)fallback[n - 1])) fallback[--n] = 0;
    return copy_out(fallback, retVal, size);
}

/* A NULL key deletes the section, a NULL value deletes the key. Nonzero on success. */
int64_t WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filePath)
{
    IniText ini;
    int start, end, at, ok;
    char line[16384];

    if (!section || !filePath) return 0;
    load(filePath, &ini);
    start = find_section(&ini, section, &end);
    if (!key) {
        if (start >= 0) {
            for (int i = start; i < end; i++) free(ini.lines[i]);
            memmove(&ini.lines[start], &ini.lines[end], (size_t)(ini.count - end) * sizeof(char *));
            ini.count -= end - start;
        }
    } else if (!val) {
        if (start >= 0 && (at = find_key(&ini, start, end, key, NULL, 0)) >= 0) {
            free(ini.lines[at]);
            memmove(&ini.lines[at], &ini.lines[at + 1], (size_t)(ini.count - at - 1) * sizeof(char *));
            ini.count--;
        }
    } else {
        snprintf(line, sizeof line, "%s=%s", key, val);
        if (start < 0) {
            snprintf(line, sizeof line, "[%s]", section);
            add_line(&ini, line, strlen(line));
            snprintf(line, sizeof line, "%s=%s", key, val);
            add_line(&ini, line, strlen(line));
        } else if ((at = find_key(&ini, start, end, key, NULL, 0)) >= 0) {
            /* The key keeps its spelling in the file. */
            char name[1024];
            key_line(ini.lines[at], name, sizeof name, NULL, 0);
            snprintf(line, sizeof line, "%s=%s", name, val);
            free(ini.lines[at]);
            ini.lines[at] = strdup(line);
        } else {
            /* After the section's last non-blank line. */
            at = end;
            while (at > start + 1 && ini.lines[at - 1][strspn(ini.lines[at - 1], " \t")] == 0) at--;
            add_line(&ini, line, strlen(line));
            char *added = ini.lines[ini.count - 1];
            memmove(&ini.lines[at + 1], &ini.lines[at], (size_t)(ini.count - 1 - at) * sizeof(char *));
            ini.lines[at] = added;
        }
    }
    ok = save(filePath, &ini);
    release(&ini);
    return ok;
}

/* The section's "key=value" lines, each ending in NUL, with one more NUL at the end. Returns the
   bytes written without the last NUL; size - 2 when they do not all fit. */
int GetPrivateProfileSection(const char *lpAppName, char *lpReturnedString, int nSize, const char *filePath)
{
    IniText ini;
    char key[1024], value[8192], entry[16384];
    int start, end, n = 0;

    if (!lpReturnedString || nSize <= 0) return 0;
    if (nSize == 1) { lpReturnedString[0] = 0; return 0; }
    if (!lpAppName || !filePath) { lpReturnedString[0] = lpReturnedString[1] = 0; return 0; }
    load(filePath, &ini);
    start = find_section(&ini, lpAppName, &end);
    for (int i = start + 1; start >= 0 && i < end; i++) {
        size_t l;
        if (!key_line(ini.lines[i], key, sizeof key, value, sizeof value)) continue;
        snprintf(entry, sizeof entry, "%s=%s", key, value);
        l = strlen(entry);
        if (n + (int)l + 2 > nSize) {
            release(&ini);
            lpReturnedString[nSize - 2] = lpReturnedString[nSize - 1] = 0;
            return nSize - 2;
        }
        memcpy(lpReturnedString + n, entry, l + 1);
        n += (int)l + 1;
    }
    release(&ini);
    lpReturnedString[n] = 0;
    if (n == 0) lpReturnedString[1] = 0;
    return n;
}
