/* Stand-in for Plugins\AppUpdate\AppUpdate.dll, the update server's client that
 * src/Model/UpdateNotificationHelper.cs calls (Cdecl, CharSet.Unicode: strings are UTF-16).
 *
 * There is no network here. The "server" is a local folder named by the environment variable
 * APPUPDATE_SERVER_DIR; the installers published there are the files whose names begin with the
 * application name the caller asks for, e.g. HOPE5000V1.0.6Build250101.exe.
 *
 * GetAppFileNameServer(appName, ref fileName): false when the variable is unset, the folder can't
 *   be read or holds no such file; otherwise true, with fileName set to the name (no folder) of
 *   the file whose version is highest. The version of a name is the text after appName and an
 *   optional 'V'/'v', up to "Build" or the extension.
 * CompareServerVersionHigherLocalVersion(server, local): true when the dotted version server is
 *   higher than local, comparing the numbers of each part in turn (a missing part counts as 0,
 *   letters after a part's digits are ignored); false for an empty server version.
 *
 * The HttpClientAdapter stand-in fetches the named file from the same folder.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define NAME_MAX_LEN 1024

/* Compares two dotted versions given as narrow strings; <0, 0, >0. */
static int compare_versions(const char *a, const char *b)
{
    while (*a || *b) {
        long na = 0, nb = 0;
        while (*a >= '0' && *a <= '9') na = na * 10 + (*a++ - '0');
        while (*b >= '0' && *b <= '9') nb = nb * 10 + (*b++ - '0');
        if (na != nb) return na < nb ? -1 : 1;
        while (*a && *a != '.') a++;
        while (*b && *b != '.') b++;
        if (*a == '.') a++;
        if (*b == '.') b++;
    }
    return 0;
}

/* UTF-16 to narrow (characters above 0x7F become '?'); returns 0 if it doesn't fit. */
static int narrow(const uint16_t *w, char *out, size_t size)
{
    size_t i = 0;
    if (!w) { out[0] = 0; return 1; }
    for (; w[i]; i++) {
        if (i + 1 >= size) return 0;
        out[i] = w[i] < 0x80 ? (char)w[i] : '?';
    }
    out[i] = 0;
    return 1;
}

int32_t CompareServerVersionHigherLocalVersion(const uint16_t *serverVersion, const uint16_t *localVersion)
{
    char server[NAME_MAX_LEN], local[NAME_MAX_LEN];
    if (!narrow(serverVersion, server, sizeof server) || !narrow(localVersion, local, sizeof local))
        return 0;
    if (!server[0]) return 0;
    return compare_versions(server, local) > 0;
}

/* The version part of a file name that begins with appName, into ver. */
static void version_of(const char *name, size_t appLen, char *ver, size_t size)
{
    const char *p = name + appLen;
    const char *end;
    size_t n;
    if (*p == 'V' || *p == 'v') p++;
    end = strstr(p, "Build");
    if (!end) end = strrchr(p, '.');
    if (!end) end = p + strlen(p);
    n = (size_t)(end - p);
    if (n >= size) n = size - 1;
    memcpy(ver, p, n);
    ver[n] = 0;
}

/* A malloc'd copy of a UTF-16 string, or of the narrow string s when w is NULL. */
static uint16_t *dup_text(const uint16_t *w, const char *s)
{
    size_t len = 0, i;
    uint16_t *out;
    if (w) while (w[len]) len++;
    else len = strlen(s);
    out = (uint16_t *)malloc((len + 1) * sizeof(uint16_t));
    if (!out) return NULL;
    for (i = 0; i <= len; i++) out[i] = w ? w[i] : (uint8_t)s[i];
    return out;
}

int32_t GetAppFileNameServer(const uint16_t *serverAppName, uint16_t **appFileNameServer)
{
    char app[NAME_MAX_LEN], best[NAME_MAX_LEN] = "", bestVer[NAME_MAX_LEN] = "", ver[NAME_MAX_LEN];
    const char *dir = getenv("APPUPDATE_SERVER_DIR");
    size_t appLen;
    DIR *d;
    struct dirent *e;

    if (!appFileNameServer) return 0;
    if (dir && dir[0] && narrow(serverAppName, app, sizeof app) && app[0] && (d = opendir(dir)) != NULL) {
        appLen = strlen(app);
        while ((e = readdir(d)) != NULL) {
            if (e->d_name[0] == '.' || strncmp(e->d_name, app, appLen) != 0 || strlen(e->d_name) >= NAME_MAX_LEN)
                continue;
            version_of(e->d_name, appLen, ver, sizeof ver);
            if (!best[0] || compare_versions(ver, bestVer) > 0) {
                strcpy(best, e->d_name);
                strcpy(bestVer, ver);
            }
        }
        closedir(d);
    }

    /* The marshaller turns the buffer left here into the managed string and frees it (Mono frees it
       even when it is the one it passed in), so a fresh one is always left: the name found, or the
       text given. */
    *appFileNameServer = best[0] ? dup_text(NULL, best) : dup_text(*appFileNameServer, "");
    return best[0] != 0;
}
