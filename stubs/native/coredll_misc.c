/* Stand-in: coredll's file-time and clock functions, GlobalMemoryStatus and the local heap
 * (LocalAlloc, LocalReAlloc, LocalFree). FILETIME counts 100 ns from 1601-01-01 UTC and local time
 * is the host's time zone. SetLocalTime leaves the host clock alone: it keeps the difference to the
 * host clock in this process, and GetLocalTime adds it. Memory figures come from the host. */
#include <errno.h>
#include <malloc.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/sysinfo.h>
#include <time.h>
#include <unistd.h>
#include "ce.h"

#define ERROR_INVALID_PARAMETER 87
#define LMEM_MOVEABLE 0x0002
#define LMEM_ZEROINIT 0x0040
#define TICKS_PER_SEC 10000000LL
#define EPOCH_1601 11644473600LL /* seconds from 1601-01-01 to 1970-01-01 */

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct {
    DWORD dwLowDateTime, dwHighDateTime;
} FILETIME;

typedef struct {
    DWORD dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile,
        dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

static int64_t clock_offset_ms; /* SetLocalTime's time less the host's */

static int64_t ft_get(const FILETIME *ft)
{
    return (int64_t)(((uint64_t)ft->dwHighDateTime << 32) | ft->dwLowDateTime);
}

static void ft_set(FILETIME *ft, int64_t v)
{
    ft->dwLowDateTime = (DWORD)v;
    ft->dwHighDateTime = (DWORD)((uint64_t)v >> 32);
}

/* the fields of st as a struct tm, or FALSE where CE would refuse them (month 13, 30 February) */
static BOOL st_valid(const SYSTEMTIME *st, struct tm *tm)
{
    static const int days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int y = st->wYear, leap = (y % 4 == 0 && y % 100 != 0) || y % 400 == 0;

    if (y < 1601 || y > 30827 || st->wMonth < 1 || st->wMonth > 12 || st->wDay < 1 ||
        st->wDay > days[st->wMonth - 1] + (st->wMonth == 2 && leap) || st->wHour > 23 ||
        st->wMinute > 59 || st->wSecond > 59 || st->wMilliseconds > 999) {
        errno = ERROR_INVALID_PARAMETER;
        return FALSE;
    }
    memset(tm, 0, sizeof *tm);
    tm->tm_year = y - 1900;
    tm->tm_mon = st->wMonth - 1;
    tm->tm_mday = st->wDay;
    tm->tm_hour = st->wHour;
    tm->tm_min = st->wMinute;
    tm->tm_sec = st->wSecond;
    tm->tm_isdst = -1;
    return TRUE;
}

static void st_from(SYSTEMTIME *st, const struct tm *tm, int ms)
{
    st->wYear = (uint16_t)(tm->tm_year + 1900);
    st->wMonth = (uint16_t)(tm->tm_mon + 1);
    st->wDayOfWeek = (uint16_t)tm->tm_wday;
    st->wDay = (uint16_t)tm->tm_mday;
    st->wHour = (uint16_t)tm->tm_hour;
    st->wMinute = (uint16_t)tm->tm_min;
    st->wSecond = (uint16_t)tm->tm_sec;
    st->wMilliseconds = (uint16_t)ms;
}

CE_API BOOL FileTimeToLocalFileTime(const FILETIME *ft, FILETIME *local)
{
    int64_t v = ft_get(ft);
    time_t t = (time_t)(v / TICKS_PER_SEC - EPOCH_1601);
    struct tm tm;

    if (v < 0 || !localtime_r(&t, &tm)) {
        errno = ERROR_INVALID_PARAMETER;
        return FALSE;
    }
    ft_set(local, v + tm.tm_gmtoff * TICKS_PER_SEC);
    return TRUE;
}

CE_API BOOL FileTimeToSystemTime(const FILETIME *ft, SYSTEMTIME *st)
{
    int64_t v = ft_get(ft);
    time_t t = (time_t)(v / TICKS_PER_SEC - EPOCH_1601);
    struct tm tm;

    if (v < 0 || !gmtime_r(&t, &tm)) {
        errno = ERROR_INVALID_PARAMETER;
        return FALSE;
    }
    st_from(st, &tm, (int)(v % TICKS_PER_SEC / 10000));
    return TRUE;
}

CE_API BOOL SystemTimeToFileTime(const SYSTEMTIME *st, FILETIME *ft)
{
    struct tm tm;

    if (!st_valid(st, &tm))
        return FALSE;
    ft_set(ft, ((int64_t)timegm(&tm) + EPOCH_1601) * TICKS_PER_SEC + st->wMilliseconds * 10000LL);
    return TRUE;
}

/* void on CE; the callers declare bool, so it answers TRUE */
CE_API BOOL GetLocalTime(SYSTEMTIME *st)
{
    struct timespec now;
    int64_t ms;
    time_t t;
    struct tm tm;

    clock_gettime(CLOCK_REALTIME, &now);
    ms = (int64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000 + clock_offset_ms;
    t = (time_t)(ms / 1000);
    localtime_r(&t, &tm);
    st_from(st, &tm, (int)(ms % 1000));
    return TRUE;
}

CE_API BOOL SetLocalTime(const SYSTEMTIME *st)
{
    struct timespec now;
    struct tm tm;

    if (!st_valid(st, &tm))
        return FALSE;
    clock_gettime(CLOCK_REALTIME, &now);
    clock_offset_ms = ((int64_t)mktime(&tm) * 1000 + st->wMilliseconds) -
                      ((int64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000);
    return TRUE;
}

static DWORD clamp32(unsigned long long v)
{
    return v > 0xFFFFFFFFull ? 0xFFFFFFFFu : (DWORD)v;
}

/* physical memory is the host's; the virtual space is a CE process's 2 GB less what this process
 * has resident */
CE_API void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
    struct sysinfo si;
    unsigned long long total = 0, avail = 0, resident = 0, vsize;
    FILE *f;

    if (sysinfo(&si) == 0) {
        total = (unsigned long long)si.totalram * si.mem_unit;
        avail = (unsigned long long)(si.freeram + si.bufferram) * si.mem_unit;
    }
    f = fopen("/proc/self/statm", "r");
    if (f) {
        if (fscanf(f, "%llu %llu", &vsize, &resident) == 2)
            resident *= (unsigned long long)sysconf(_SC_PAGESIZE);
        fclose(f);
    }
    memset(ms, 0, sizeof *ms);
    ms->dwLength = sizeof *ms;
    ms->dwMemoryLoad = total ? (DWORD)((total - avail) * 100 / total) : 0;
    ms->dwTotalPhys = clamp32(total);
    ms->dwAvailPhys = clamp32(avail);
    ms->dwTotalVirtual = 0x80000000u;
    ms->dwAvailVirtual = resident < 0x80000000ull ? (DWORD)(0x80000000ull - resident) : 0;
}

/* fixed blocks only (the callers lock none); LMEM_ZEROINIT zero-fills, also what LocalReAlloc adds */
CE_API void *LocalAlloc(DWORD flags, int bytes)
{
    if (bytes < 0)
        return NULL;
    return (flags & LMEM_ZEROINIT) ? calloc(1, bytes ? (size_t)bytes : 1) : malloc(bytes ? (size_t)bytes : 1);
}

CE_API void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}

/* without LMEM_MOVEABLE the block may not move, so it fails when it cannot grow in place */
CE_API void *LocalReAlloc(void *mem, int bytes, DWORD flags)
{
    size_t old = malloc_usable_size(mem), n = bytes ? (size_t)bytes : 1;
    char *p;

    if (!mem || bytes < 0)
        return NULL;
    if (!(flags & LMEM_MOVEABLE))
        return n <= old ? mem : NULL;
    p = realloc(mem, n);
    if (p && (flags & LMEM_ZEROINIT) && n > old)
        memset(p + old, 0, n - old);
    return p;
}
