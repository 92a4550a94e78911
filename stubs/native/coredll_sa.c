/* Stand-in: the coredll functions that SystemAgent (SA.exe) and the library code it runs call:
 * named mutexes (CreateMutex, ReleaseMutex), ShowCursor, the file calls of Tools.Disk (DeleteFile,
 * SetFileAttributes, CopyFileEx, GetDiskFreeSpaceEx) and the platform driver "PAP1:" (CreateFile,
 * DeviceIoControl). The storage manager calls that format DiskA are coredll_sb.c's.
 * - A named mutex exists while any process holds a handle to it: each handle keeps a shared flock
 *   on <run>/.mutex/<name>, so the name is seen across processes; the lock goes with the process.
 * - PAP1: keeps the LCD resolution in <run>/pap1 ("width height", 800x600 until set) and answers
 *   the platform version (7.00) and the base board's name (the board the device's image names in
 *   HKLM\HARDWARE\CPU); a reboot request is written to <run>/reboot; other codes are not
 *   supported (FALSE).
 * CE paths (\DiskC\x) are found under the Linux root component by component, without regard to
 * case; the last error is left in errno, where Mono reads it for SetLastError. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>
#include "ce.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_READY 21
#define ERROR_DISK_FULL 112
#define ERROR_ALREADY_EXISTS 183
#define ERROR_REQUEST_ABORTED 1235
#define INVALID_HANDLE ((HANDLE)(intptr_t)-1)

#define MUTEX_TAG 0x71000000u
#define PAP_HANDLE 0x73000001
#define MAX_HANDLES 32

static int mutex_fd[MAX_HANDLES];   /* fd + 1 of each open mutex handle, 0 when free */
static int cursor_count;             /* ShowCursor's display counter, 0 = shown */

static int win_error(int e)
{
    switch (e) {
    case ENOENT: case ENOTDIR: return ERROR_FILE_NOT_FOUND;
    case EACCES: case EPERM: case EROFS: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    case ENOSPC: return ERROR_DISK_FULL;
    default: return ERROR_INVALID_PARAMETER;
    }
}

/* ---- named mutexes ---- */

CE_API HANDLE CreateMutex(void *attributes, BOOL initialOwner, const char *name)
{
    char path[4096];
    int fd, slot, existed = 0;

    for (slot = 0; slot < MAX_HANDLES && mutex_fd[slot]; slot++) ;
    if (slot == MAX_HANDLES) { errno = ERROR_INVALID_PARAMETER; return NULL; }
    if (name && *name) {
        snprintf(path, sizeof path, "%s/.mutex", ce_run_dir());
        mkdir(path, 0777);
        snprintf(path, sizeof path, "%s/.mutex/%s", ce_run_dir(), name);
        fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
        if (fd < 0) { errno = win_error(errno); return NULL; }
        /* a process that can lock it alone is the first holder: the mutex is new */
        if (flock(fd, LOCK_EX | LOCK_NB) != 0)
            existed = 1;
        flock(fd, LOCK_SH);
    } else {
        fd = open("/dev/null", O_RDONLY | O_CLOEXEC);
    }
    mutex_fd[slot] = fd + 1;
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return (HANDLE)(uintptr_t)(MUTEX_TAG | slot);
}

static int mutex_slot(HANDLE h)
{
    uintptr_t v = (uintptr_t)h;
    if ((v & 0xFF000000u) != MUTEX_TAG || (v & 0xFFFFFFu) >= MAX_HANDLES || !mutex_fd[v & 0xFFFFFFu])
        return -1;
    return (int)(v & 0xFFFFFFu);
}

CE_API int ReleaseMutex(HANDLE h)
{
    if (mutex_slot(h) < 0) { errno = ERROR_INVALID_HANDLE; return FALSE; }
    return TRUE;
}

CE_API int ShowCursor(BOOL show)
{
    cursor_count += show ? 1 : -1;
    return cursor_count;
}

/* ---- files ---- */

CE_API BOOL DeleteFile(const char *name)
{
    char path[4096];
    ce_path(name, path, sizeof path);
    if (unlink(path) != 0) { errno = win_error(errno); return FALSE; }
    return TRUE;
}

CE_API BOOL SetFileAttributes(const char *name, int attributes)
{
    char path[4096];
    struct stat st;
    ce_path(name, path, sizeof path);
    if (stat(path, &st) != 0) { errno = win_error(errno); return FALSE; }
    /* FILE_ATTRIBUTE_READONLY (1) takes the write bits away; without it the owner may write */
    if (chmod(path, (attributes & 1) ? (st.st_mode & ~0222) : (st.st_mode | 0200)) != 0) {
        errno = win_error(errno);
        return FALSE;
    }
    return TRUE;
}

typedef int (*progress_routine)(int64_t total, int64_t transferred, int64_t streamSize,
                                int64_t streamTransferred, int stream, int reason, void *src,
                                void *dst, void *data);

/* copies in 64 KB chunks, reporting each one to the routine (reason 0, CALLBACK_CHUNK_FINISHED,
 * after reason 1, CALLBACK_STREAM_SWITCH); the routine or *cancel can stop it */
CE_API BOOL CopyFileEx(const char *from, const char *to, progress_routine routine, void *data,
                       BOOL *cancel, int flags)
{
    char src[4096], dst[4096], buf[65536];
    struct stat st;
    struct timespec times[2];
    int in, out, rc, err = 0;
    int64_t done = 0;
    ssize_t n;

    ce_path(from, src, sizeof src);
    ce_path(to, dst, sizeof dst);
    in = open(src, O_RDONLY | O_CLOEXEC);
    if (in < 0 || fstat(in, &st) != 0) { err = win_error(errno); if (in >= 0) close(in); errno = err; return FALSE; }
    out = open(dst, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC | ((flags & 1) ? O_EXCL : 0), st.st_mode & 0777);
    if (out < 0) { err = win_error(errno); close(in); errno = err; return FALSE; }
    rc = routine ? routine(st.st_size, 0, st.st_size, 0, 1, 1, NULL, NULL, data) : 0;
    while (!err && rc != 1 && rc != 2) {
        if (cancel && *cancel) { err = ERROR_REQUEST_ABORTED; break; }
        n = read(in, buf, sizeof buf);
        if (n == 0) break;
        if (n < 0 || write(out, buf, n) != n) { err = win_error(errno); break; }
        done += n;
        if (routine && rc != 3)
            rc = routine(st.st_size, done, st.st_size, done, 1, 0, NULL, NULL, data);
    }
    if (!err && (rc == 1 || rc == 2)) err = ERROR_REQUEST_ABORTED;
    close(in);
    if (close(out) != 0 && !err) err = win_error(errno);
    if (err) { unlink(dst); errno = err; return FALSE; }
    times[0] = st.st_atim;
    times[1] = st.st_mtim;
    utimensat(AT_FDCWD, dst, times, 0);
    return TRUE;
}

CE_API BOOL GetDiskFreeSpaceEx(const char *dir, uint64_t *available, uint64_t *total, uint64_t *totalFree)
{
    char path[4096];
    struct statvfs vfs;
    ce_path(dir && *dir ? dir : "\\", path, sizeof path);
    if (statvfs(path, &vfs) != 0) { errno = win_error(errno); return FALSE; }
    if (available) *available = (uint64_t)vfs.f_bavail * vfs.f_frsize;
    if (total) *total = (uint64_t)vfs.f_blocks * vfs.f_frsize;
    if (totalFree) *totalFree = (uint64_t)vfs.f_bfree * vfs.f_frsize;
    return TRUE;
}

/* CloseHandle (coredll_process.c) hands mutex handles on to here (store handles are coredll_sb.c's) */
BOOL ce_close_handle(HANDLE h)
{
    int slot = mutex_slot(h);
    if (slot >= 0) {
        close(mutex_fd[slot] - 1);
        mutex_fd[slot] = 0;
        return TRUE;
    }
    return (uintptr_t)h == (uintptr_t)PAP_HANDLE;
}

/* ---- the platform driver PAP1: ---- */

CE_API int CreateFile(const char *name, DWORD access, DWORD share, DWORD security, DWORD disposition,
                      DWORD flags, DWORD templ)
{
    if (name && strcasecmp(name, "PAP1:") == 0) {
        errno = 0; /* PlatformAPI judges the open by the last error alone */
        return PAP_HANDLE;
    }
    errno = ERROR_FILE_NOT_FOUND;
    return -1;
}

#define PAP_CODE(f) (((f) << 2) | (50 << 16))
#define HKLM 0x80000002u

int RegOpenKeyEx(DWORD hKey, const char *sub, int options, int sam, DWORD *result);
int RegQueryValueEx(DWORD hKey, const char *name, int reserved, DWORD *type, unsigned char *data, DWORD *dataLen);
int RegCloseKey(DWORD hKey);
#define PAPI_S_OK 0

static void lcd_file(char *out, size_t size)
{
    snprintf(out, size, "%s/pap1", ce_run_dir());
}

CE_API BOOL DeviceIoControl(int hDevice, int code, int32_t *in, int inSize, int32_t *out, int outSize,
                            int bytesReturned, int overlapped)
{
    char path[4096];
    FILE *f;
    unsigned w = 800, h = 600;

    if (hDevice != PAP_HANDLE) { errno = ERROR_INVALID_HANDLE; return FALSE; }
    if (code == PAP_CODE(2576) && out && outSize >= 16) {         /* PlatformVersion: hr, uint* */
        uint32_t *version;
        memcpy(&version, (char *)out + 8, sizeof version);
        if (version) *version = 700;
        out[0] = PAPI_S_OK;
        return TRUE;
    }
    if (code == PAP_CODE(2578) && out && outSize >= 32) {         /* GetBaseBoardID: hr, buffer, n, uint* */
        WCHAR *buffer, name[64] = { 0 };
        uint32_t n, *read, i;
        DWORD key, len = sizeof name - sizeof(WCHAR), type;
        memcpy(&buffer, (char *)out + 8, sizeof buffer);
        memcpy(&n, (char *)out + 16, sizeof n);
        memcpy(&read, (char *)out + 24, sizeof read);
        if (RegOpenKeyEx(HKLM, "HARDWARE", 0, 0, &key) != 0) { errno = ERROR_NOT_READY; return FALSE; }
        i = RegQueryValueEx(key, "CPU", 0, &type, (unsigned char *)name, &len);
        RegCloseKey(key);
        if (i != 0 || type != 1) { errno = ERROR_NOT_READY; return FALSE; }
        for (i = 0; buffer && i + 1 < n && name[i]; i++) buffer[i] = name[i];
        if (buffer && n) buffer[i] = 0;
        if (read) *read = i;
        out[0] = PAPI_S_OK;
        return TRUE;
    }
    if (code == PAP_CODE(2584) && out && outSize >= 12) {         /* GetLcdResolution: hr, w, h */
        lcd_file(path, sizeof path);
        if ((f = fopen(path, "r")) != NULL) {
            if (fscanf(f, "%u %u", &w, &h) != 2) { w = 800; h = 600; }
            fclose(f);
        }
        out[0] = PAPI_S_OK;
        out[1] = (int32_t)w;
        out[2] = (int32_t)h;
        return TRUE;
    }
    if (code == PAP_CODE(2585) && in && inSize >= 8 && out && outSize >= 4) { /* SetLcdResolution */
        w = (unsigned)in[0];
        h = (unsigned)in[1];
        if (!((w == 1024 && h == 768) || (w == 800 && h == 600) || (w == 800 && h == 480))) {
            out[0] = -1; /* S_NOSUPPORT */
            return TRUE;
        }
        lcd_file(path, sizeof path);
        if ((f = fopen(path, "w")) == NULL) { errno = win_error(errno); return FALSE; }
        fprintf(f, "%u %u\n", w, h);
        fclose(f);
        out[0] = PAPI_S_OK;
        return TRUE;
    }
    if (code == PAP_CODE(2642) && out && outSize >= 4) {          /* Reboot */
        snprintf(path, sizeof path, "%s/reboot", ce_run_dir());
        if ((f = fopen(path, "a")) != NULL) {
            fprintf(f, "%ld\n", (long)time(NULL));
            fclose(f);
        }
        out[0] = PAPI_S_OK;
        return TRUE;
    }
    errno = ERROR_INVALID_PARAMETER;
    return FALSE;
}
