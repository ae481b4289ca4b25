/* Stand-in for the phone's TAPI line functions (coredll lineInitializeEx..lineShutdown, cellcore lineGetGeneralInfo): one line device describing this machine, its serial number being the machine id. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <ctype.h>
#include <pthread.h>
#include <sys/utsname.h>

#define LINEERR_BADDEVICEID            0x80000002
#define LINEERR_INCOMPATIBLEAPIVERSION 0x8000000C
#define LINEERR_INVALAPPHANDLE         0x80000014
#define LINEERR_INVALLINEHANDLE        0x8000002B
#define LINEERR_INVALPOINTER           0x80000035
#define LINEERR_NOMEM                  0x80000044
#define LINEERR_STRUCTURETOOSMALL      0x8000004D

#define API_LOW  0x00010004
#define API_HIGH 0x00020000
#define NUM_DEVS 1
#define MAX_HANDLES 16

#pragma pack(push, 1)
typedef struct {
    uint32_t dwTotalSize, dwNeededSize, dwUsedSize, dwOptions;
    void *hEvent, *hCompletionPort;
    uint32_t dwCompletionKey;
} LINEINITIALIZEEXPARAMS;

typedef struct { uint32_t dwExtensionID[4]; } LINEEXTENSIONID;

typedef struct {
    uint32_t dwTotalSize, dwNeededSize, dwUsedSize;
    uint32_t field[10]; /* size/offset pairs: manufacturer, model, revision, serial number, subscriber number */
} LINEGENERALINFO;
#pragma pack(pop)

/* Handles are slot numbers + 1; a line slot remembers its application's handle. */
static int apps[MAX_HANDLES];
static uintptr_t lines[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int valid_app(uintptr_t h) { return h >= 1 && h <= MAX_HANDLES && apps[h - 1]; }
static int valid_line(uintptr_t h) { return h >= 1 && h <= MAX_HANDLES && lines[h - 1]; }

int32_t lineInitializeEx(void **lphLineApp, void *hInstance, void *lpfnCallback, const char *appName,
                         uint32_t *lpdwNumDevs, uint32_t *lpdwAPIVersion, LINEINITIALIZEEXPARAMS *params)
{
    int i;
    if (!lphLineApp || !lpdwNumDevs || !lpdwAPIVersion)
        return LINEERR_INVALPOINTER;
    if (params) {
        if (params->dwTotalSize < sizeof(LINEINITIALIZEEXPARAMS))
            return LINEERR_STRUCTURETOOSMALL;
        params->dwNeededSize = params->dwUsedSize = sizeof(LINEINITIALIZEEXPARAMS);
    }
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_HANDLES && apps[i]; i++)
        ;
    if (i == MAX_HANDLES) {
        pthread_mutex_unlock(&lock);
        return LINEERR_NOMEM;
    }
    apps[i] = 1;
    pthread_mutex_unlock(&lock);
    *lphLineApp = (void *)(uintptr_t)(i + 1);
    *lpdwNumDevs = NUM_DEVS;
    *lpdwAPIVersion = API_HIGH;
    return 0;
}

int32_t lineNegotiateAPIVersion(void *hLineApp, uint32_t dwDeviceID, uint32_t dwAPILowVersion,
                                uint32_t dwAPIHighVersion, uint32_t *lpdwAPIVersion, LINEEXTENSIONID *lpExtensionID)
{
    if (!valid_app((uintptr_t)hLineApp))
        return LINEERR_INVALAPPHANDLE;
    if (dwDeviceID >= NUM_DEVS)
        return LINEERR_BADDEVICEID;
    if (!lpdwAPIVersion || !lpExtensionID)
        return LINEERR_INVALPOINTER;
    if (dwAPILowVersion > API_HIGH || dwAPIHighVersion < API_LOW)
        return LINEERR_INCOMPATIBLEAPIVERSION;
    *lpdwAPIVersion = dwAPIHighVersion < API_HIGH ? dwAPIHighVersion : API_HIGH;
    memset(lpExtensionID, 0, sizeof(LINEEXTENSIONID)); /* no provider extensions */
    return 0;
}

int32_t lineOpen(void *hLineApp, uint32_t dwDeviceID, void **lphLine, uint32_t dwAPIVersion, uint32_t dwExtVersion,
                 uintptr_t dwCallbackInstance, uint32_t dwPrivileges, uint32_t dwMediaModes, void *lpCallParams)
{
    int i;
    if (!valid_app((uintptr_t)hLineApp))
        return LINEERR_INVALAPPHANDLE;
    if (dwDeviceID >= NUM_DEVS)
        return LINEERR_BADDEVICEID;
    if (!lphLine)
        return LINEERR_INVALPOINTER;
    if (dwAPIVersion < API_LOW || dwAPIVersion > API_HIGH)
        return LINEERR_INCOMPATIBLEAPIVERSION;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_HANDLES && lines[i]; i++)
        ;
    if (i == MAX_HANDLES) {
        pthread_mutex_unlock(&lock);
        return LINEERR_NOMEM;
    }
    lines[i] = (uintptr_t)hLineApp;
    pthread_mutex_unlock(&lock);
    *lphLine = (void *)(uintptr_t)(i + 1);
    return 0;
}

/* First line of the file, trailing white space removed; 0 when there is none. */
static int read_line(const char *path, char *buf, size_t size)
{
    size_t n;
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    if (!fgets(buf, (int)size, f))
        buf[0] = 0;
    fclose(f);
    n = strlen(buf);
    while (n > 0 && isspace((unsigned char)buf[n - 1]))
        buf[--n] = 0;
    return n > 0;
}

/* Appends s as UTF-16LE with its terminator at *used, recording size and offset; absent when s is empty. */
static void put_string(LINEGENERALINFO *info, int pair, const char *s, uint32_t *used, int write)
{
    uint32_t i, size = s[0] ? (uint32_t)(strlen(s) + 1) * 2 : 0;
    if (write) {
        unsigned char *p = (unsigned char *)info + *used;
        for (i = 0; i < size / 2; i++) {
            p[2 * i] = (unsigned char)s[i] < 0x80 ? (unsigned char)s[i] : '?';
            p[2 * i + 1] = 0;
        }
        info->field[2 * pair] = size;
        info->field[2 * pair + 1] = size ? *used : 0;
    }
    *used += size;
}

int32_t lineGetGeneralInfo(void *hLine, LINEGENERALINFO *info)
{
    struct utsname un;
    char serial[128] = "";
    const char *values[5];
    uint32_t needed = sizeof(LINEGENERALINFO), used = sizeof(LINEGENERALINFO);
    int i, fits;

    if (!valid_line((uintptr_t)hLine))
        return LINEERR_INVALLINEHANDLE;
    if (!info)
        return LINEERR_INVALPOINTER;
    if (info->dwTotalSize < sizeof(LINEGENERALINFO))
        return LINEERR_STRUCTURETOOSMALL;
    if (uname(&un) != 0)
        memset(&un, 0, sizeof(un));
    if (!read_line("/etc/machine-id", serial, sizeof(serial)))
        read_line("/var/lib/dbus/machine-id", serial, sizeof(serial));
    values[0] = un.sysname;  /* manufacturer */
    values[1] = un.machine;  /* model */
    values[2] = un.release;  /* revision */
    values[3] = serial;      /* serial number */
    values[4] = "";          /* subscriber number: no SIM card */

    for (i = 0; i < 5; i++)
        put_string(info, i, values[i], &needed, 0);
    fits = info->dwTotalSize >= needed;
    memset(info->field, 0, sizeof(info->field));
    if (fits)
        for (i = 0; i < 5; i++)
            put_string(info, i, values[i], &used, 1);
    info->dwNeededSize = needed;
    info->dwUsedSize = used;
    return 0;
}

int32_t lineClose(void *hLine)
{
    uintptr_t h = (uintptr_t)hLine;
    pthread_mutex_lock(&lock);
    if (!valid_line(h)) {
        pthread_mutex_unlock(&lock);
        return LINEERR_INVALLINEHANDLE;
    }
    lines[h - 1] = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Closes the application's lines that are still open, then its handle. */
int32_t lineShutdown(void *hLineApp)
{
    uintptr_t h = (uintptr_t)hLineApp;
    int i;
    pthread_mutex_lock(&lock);
    if (!valid_app(h)) {
        pthread_mutex_unlock(&lock);
        return LINEERR_INVALAPPHANDLE;
    }
    for (i = 0; i < MAX_HANDLES; i++)
        if (lines[i] == h)
            lines[i] = 0;
    apps[h - 1] = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}
