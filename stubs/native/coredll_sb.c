/* Stand-in: coredll's calls of the start program SB.exe: named mutexes (CreateMutex, ReleaseMutex),
 * SignalStarted, ShowCursor, GetAsyncKeyState and the storage manager (stores and partitions).
 * - A named mutex is the file <run dir>/.mutex/<name>; each handle holds a shared flock on it, so
 *   the name exists across processes while any handle is open, and ends with the last process.
 * - SignalStarted appends the launch sequence number to <run dir>/.signalstarted, where the device's
 *   boot would learn that the program started.
 * - GetAsyncKeyState reads the keyboard of the X display (libX11, loaded when first needed), so keys
 *   held down there are the keys held at boot (XTest keys stay down while their client is connected).
 * - The device's disks are folders of the run directory: store DSK1: holds \DiskC and \DiskC2,
 *   DSK2: \DiskA, DSK3: \USBDisk. A partition is there while its folder is; its size is the host
 *   file system's. FormatStore empties the store's folders and drops its partitions,
 *   CreatePartition gives the first missing one back. A partition handle is a struct stand_part
 *   (ce.h) that fatutil's ScanVolumeEx reads. CreateMutex, ReleaseMutex and ShowCursor are weak, so
 *   another coredll_*.c may define them for all programs. */
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>
#include "ce.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_READY 21
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NOT_OWNER 288
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
#define MUTEX_TAG 0x6D000000u
#define MAX_MUTEXES 64
#define SECTOR 512

/* ---- named mutexes ---- */

static struct { int used, fd, owned; } mutexes[MAX_MUTEXES];
static pthread_mutex_t mutex_lock = PTHREAD_MUTEX_INITIALIZER;

__attribute__((weak)) CE_API HANDLE CreateMutex(void *attrs, BOOL initialOwner, const char *name)
{
    char path[4096];
    int i, fd = -1, existed = 0;
    size_t n;

    if (name && *name) {
        mkdir(ce_run_dir(), 0777);
        n = (size_t)snprintf(path, sizeof path, "%s/.mutex", ce_run_dir());
        mkdir(path, 0777);
        snprintf(path + n, sizeof path - n, "/%s", name);
        for (i = (int)n + 1; path[i]; i++)
            if (path[i] == '/' || path[i] == '\\') path[i] = '_';
        fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
        if (fd < 0)
            return NULL;
        /* no other handle anywhere: the exclusive lock is had, and the name is new */
        existed = flock(fd, LOCK_EX | LOCK_NB) != 0;
        flock(fd, LOCK_SH);
    }
    pthread_mutex_lock(&mutex_lock);
    for (i = 0; i < MAX_MUTEXES && mutexes[i].used; i++)
        ;
    if (i < MAX_MUTEXES) {
        mutexes[i].used = 1;
        mutexes[i].fd = fd;
        mutexes[i].owned = initialOwner && !existed;
    }
    pthread_mutex_unlock(&mutex_lock);
    if (i == MAX_MUTEXES) {
        if (fd >= 0) close(fd);
        return NULL;
    }
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return (HANDLE)(uintptr_t)(MUTEX_TAG | (unsigned)i);
}

__attribute__((weak)) CE_API BOOL ReleaseMutex(HANDLE h)
{
    uintptr_t v = (uintptr_t)h;
    unsigned i = (unsigned)(v & 0xFFFFu);
    BOOL ok = FALSE;

    pthread_mutex_lock(&mutex_lock);
    if ((v & 0xFF000000u) == MUTEX_TAG && i < MAX_MUTEXES && mutexes[i].used && mutexes[i].owned) {
        mutexes[i].owned = 0;
        ok = TRUE;
    }
    pthread_mutex_unlock(&mutex_lock);
    if (!ok)
        errno = ERROR_NOT_OWNER;
    return ok;
}

/* ---- start signal, cursor, keys ---- */

CE_API void SignalStarted(DWORD n)
{
    char path[4096];
    FILE *f;

    snprintf(path, sizeof path, "%s/.signalstarted", ce_run_dir());
    f = fopen(path, "a");
    if (f) {
        fprintf(f, "%u\n", n);
        fclose(f);
    }
}

static int cursor_count;

/* CE keeps a display count: the cursor shows while it is 0 or more */
__attribute__((weak)) CE_API int ShowCursor(BOOL show)
{
    return __sync_add_and_fetch(&cursor_count, show ? 1 : -1);
}

typedef void *(*x_open_fn)(const char *);
typedef unsigned char (*x_keycode_fn)(void *, unsigned long);
typedef int (*x_keymap_fn)(void *, char[32]);
static void *x_display;
static x_keycode_fn x_keycode;
static x_keymap_fn x_keymap;
static pthread_once_t x_once = PTHREAD_ONCE_INIT;

static void x_init(void)
{
    void *lib = dlopen("libX11.so.6", RTLD_LAZY);
    x_open_fn open_display;

    if (!lib)
        return;
    open_display = (x_open_fn)dlsym(lib, "XOpenDisplay");
    x_keycode = (x_keycode_fn)dlsym(lib, "XKeysymToKeycode");
    x_keymap = (x_keymap_fn)dlsym(lib, "XQueryKeymap");
    if (open_display && x_keycode && x_keymap)
        x_display = open_display(NULL);
}

/* the X keysym of a CE virtual key, 0 for one without (keybd_event, coredll_keyboard.c, sends them too) */
unsigned long vk_keysym(int vk)
{
    if (vk >= '0' && vk <= '9') return (unsigned long)vk;
    if (vk >= 'A' && vk <= 'Z') return (unsigned long)(vk - 'A' + 'a');
    if (vk >= 0x70 && vk <= 0x7B) return 0xFFBEul + (unsigned long)(vk - 0x70); /* F1..F12 */
    switch (vk) {
    case 0x08: return 0xFF08; /* Back */
    case 0x09: return 0xFF09; /* Tab */
    case 0x0D: return 0xFF0D; /* Return */
    case 0x10: return 0xFFE1; /* Shift */
    case 0x11: return 0xFFE3; /* Control */
    case 0x12: return 0xFFE9; /* Menu (Alt) */
    case 0x1B: return 0xFF1B; /* Escape */
    case 0x20: return 0x20;   /* Space */
    case 0x21: return 0xFF55; /* Prior (page up) */
    case 0x22: return 0xFF56; /* Next (page down) */
    case 0x23: return 0xFF57; /* End */
    case 0x24: return 0xFF50; /* Home */
    case 0x2E: return 0xFFFF; /* Delete */
    case 0x25: return 0xFF51; /* Left */
    case 0x26: return 0xFF52; /* Up */
    case 0x27: return 0xFF53; /* Right */
    case 0x28: return 0xFF54; /* Down */
    }
    return 0;
}

/* the top bit (a negative short) while the key is down */
CE_API short GetAsyncKeyState(int vk)
{
    unsigned long sym = vk_keysym(vk);
    unsigned char code;
    char keys[32];

    pthread_once(&x_once, x_init);
    if (!sym || !x_display)
        return 0;
    code = x_keycode(x_display, sym);
    if (!code || !x_keymap(x_display, keys))
        return 0;
    return (keys[code / 8] & (1 << (code % 8))) ? (short)0x8000 : 0;
}

/* ---- storage manager ---- */

typedef struct {
    int cbSize;
    char szDeviceName[8];
    char szStoreName[32];
    DWORD dwDeviceClass, dwDeviceType;
    struct {
        DWORD cbSize;
        char szProfile[32];
        DWORD dwDeviceClass, dwDeviceType, dwDeviceFlags;
    } sdi;
    DWORD dwDeviceFlags;
    uint64_t snNumSectors;
    DWORD dwBytesPerSector;
    uint64_t snFreeSectors, snBiggestPartCreatable;
    DWORD ftCreated[2], ftLastModified[2];
    DWORD dwAttributes, dwPartitionCount, dwMountCount;
} STOREINFO;

typedef struct {
    int cbSize;
    char szPartitionName[32];
    char szFileSys[32];
    char szVolumeName[64];
    int64_t snNumSectors;
    DWORD ftCreated[2], ftLastModified[2];
    DWORD dwAttributes;
    unsigned char bPartType;
} PARTINFO;

#define STORAGE_DEVICE_CLASS_BLOCK 0x1
#define STORAGE_DEVICE_TYPE_ATA 0x4
#define STORAGE_DEVICE_TYPE_USB 0x10
#define STORAGE_DEVICE_TYPE_REMOVABLE_MEDIA 0x1
#define PARTITION_ATTRIBUTE_MOUNTED 0x4
#define PART_DOS32 0x0B

#define NSTORES 3
static struct {
    const char *device, *name;
    DWORD type;
    struct stand_part parts[2];
} stores[NSTORES] = {
    { "DSK1:", "Hard Disk", STORAGE_DEVICE_TYPE_ATA, { { "Part00", "DiskC" }, { "Part01", "DiskC2" } } },
    { "DSK2:", "Hard Disk", STORAGE_DEVICE_TYPE_ATA, { { "Part00", "DiskA" } } },
    { "DSK3:", "USB Disk", STORAGE_DEVICE_TYPE_USB | STORAGE_DEVICE_TYPE_REMOVABLE_MEDIA, { { "Part00", "USBDisk" } } },
};
static pthread_mutex_t storage_lock = PTHREAD_MUTEX_INITIALIZER;

#define SEARCH_TAG 0x53000000u
#define MAX_SEARCHES 64
typedef struct { int used, store, next; } search;
static search searches[MAX_SEARCHES]; /* open FindFirstStore / FindFirstPartition searches */

static void part_dir(const struct stand_part *p, char *out, size_t size)
{
    snprintf(out, size, "%s/%s", ce_run_dir(), p->volume);
}

/* the partition is there: its folder exists and no format dropped it */
static int part_present(int s, int p)
{
    char dir[4096];
    struct stat st;

    if (!stores[s].parts[p].name || stores[s].parts[p].dropped)
        return 0;
    part_dir(&stores[s].parts[p], dir, sizeof dir);
    return stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

/* sectors of the host file system that holds the partition's folder */
static uint64_t part_sectors(int s, int p)
{
    char dir[4096];
    struct statvfs vfs;

    part_dir(&stores[s].parts[p], dir, sizeof dir);
    if (statvfs(dir, &vfs) != 0)
        return 0;
    return (uint64_t)vfs.f_blocks * vfs.f_frsize / SECTOR;
}

static int store_present(int s)
{
    return part_present(s, 0) || part_present(s, 1) || stores[s].parts[0].dropped;
}

static void fill_store(int s, STOREINFO *si)
{
    uint64_t total = 0, t;
    int p, count = 0, mounted = 0;

    for (p = 0; p < 2 && stores[s].parts[p].name; p++) {
        t = part_sectors(s, p);
        total = t > total ? t : total;
        if (part_present(s, p)) {
            count++;
            mounted += !stores[s].parts[p].dismounted;
        }
    }
    memset((char *)si + sizeof si->cbSize, 0, sizeof *si - sizeof si->cbSize);
    snprintf(si->szDeviceName, sizeof si->szDeviceName, "%s", stores[s].device);
    snprintf(si->szStoreName, sizeof si->szStoreName, "%s", stores[s].name);
    si->dwDeviceClass = si->sdi.dwDeviceClass = STORAGE_DEVICE_CLASS_BLOCK;
    si->dwDeviceType = si->sdi.dwDeviceType = stores[s].type;
    si->sdi.cbSize = sizeof si->sdi;
    snprintf(si->sdi.szProfile, sizeof si->sdi.szProfile, "%s", stores[s].type & STORAGE_DEVICE_TYPE_USB ? "USBHDProfile" : "HDProfile");
    si->dwBytesPerSector = SECTOR;
    si->snNumSectors = total;
    si->snFreeSectors = count ? 0 : total;
    si->snBiggestPartCreatable = si->snFreeSectors;
    si->dwPartitionCount = (DWORD)count;
    si->dwMountCount = (DWORD)mounted;
}

static void fill_part(int s, int p, PARTINFO *pi)
{
    memset((char *)pi + sizeof pi->cbSize, 0, sizeof *pi - sizeof pi->cbSize);
    snprintf(pi->szPartitionName, sizeof pi->szPartitionName, "%s", stores[s].parts[p].name);
    snprintf(pi->szFileSys, sizeof pi->szFileSys, "FATFSD.DLL");
    snprintf(pi->szVolumeName, sizeof pi->szVolumeName, "%s", stores[s].parts[p].volume);
    pi->snNumSectors = (int64_t)part_sectors(s, p);
    pi->dwAttributes = stores[s].parts[p].dismounted ? 0 : PARTITION_ATTRIBUTE_MOUNTED;
    pi->bPartType = PART_DOS32;
}

static int store_index(HANDLE h)
{
    int s;
    for (s = 0; s < NSTORES; s++)
        if (h == (HANDLE)&stores[s])
            return s;
    return -1;
}

/* a partition handle: the struct stand_part itself */
static int part_index(HANDLE h, int *p)
{
    int s;
    for (s = 0; s < NSTORES; s++)
        for (*p = 0; *p < 2; (*p)++)
            if (h == (HANDLE)&stores[s].parts[*p] && stores[s].parts[*p].name)
                return s;
    return -1;
}

static HANDLE new_search(int store)
{
    int i;
    pthread_mutex_lock(&storage_lock);
    for (i = 0; i < MAX_SEARCHES && searches[i].used; i++)
        ;
    if (i < MAX_SEARCHES) {
        searches[i].used = 1;
        searches[i].store = store;
        searches[i].next = 0;
    }
    pthread_mutex_unlock(&storage_lock);
    return i < MAX_SEARCHES ? (HANDLE)(uintptr_t)(SEARCH_TAG | (unsigned)i) : INVALID_HANDLE_VALUE;
}

static search *get_search(HANDLE h)
{
    uintptr_t v = (uintptr_t)h;
    if ((v & 0xFF000000u) != SEARCH_TAG || v > 0xFFFFFFFFu || (v & 0xFFFFFFu) >= MAX_SEARCHES ||
        !searches[v & 0xFFFFFFu].used) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    return &searches[v & 0xFFFFFFu];
}

static BOOL next_store(search *f, STOREINFO *si)
{
    BOOL found = FALSE;
    pthread_mutex_lock(&storage_lock);
    while (f->next < NSTORES && !found) {
        int s = f->next++;
        if (store_present(s)) {
            fill_store(s, si);
            found = TRUE;
        }
    }
    pthread_mutex_unlock(&storage_lock);
    if (!found)
        errno = ERROR_NO_MORE_ITEMS;
    return found;
}

static BOOL next_part(search *f, PARTINFO *pi)
{
    BOOL found = FALSE;
    pthread_mutex_lock(&storage_lock);
    while (f->next < 2 && !found) {
        int p = f->next++;
        if (part_present(f->store, p)) {
            fill_part(f->store, p, pi);
            found = TRUE;
        }
    }
    pthread_mutex_unlock(&storage_lock);
    if (!found)
        errno = ERROR_NO_MORE_ITEMS;
    return found;
}

static BOOL close_search(HANDLE h)
{
    search *f = get_search(h);
    if (!f)
        return FALSE;
    f->used = 0;
    return TRUE;
}

CE_API HANDLE FindFirstStore(STOREINFO *si)
{
    HANDLE h = new_search(0);
    search *f = get_search(h);
    if (f && next_store(f, si))
        return h;
    close_search(h);
    return INVALID_HANDLE_VALUE;
}

CE_API BOOL FindNextStore(HANDLE h, STOREINFO *si)
{
    search *f = get_search(h);
    return f ? next_store(f, si) : FALSE;
}

CE_API BOOL FindCloseStore(HANDLE h)
{
    return close_search(h);
}

CE_API HANDLE OpenStore(const char *device)
{
    int s;
    for (s = 0; s < NSTORES; s++)
        if (device && strcasecmp(device, stores[s].device) == 0 && store_present(s))
            return (HANDLE)&stores[s];
    errno = ERROR_FILE_NOT_FOUND;
    return INVALID_HANDLE_VALUE;
}

CE_API HANDLE FindFirstPartition(HANDLE store, PARTINFO *pi)
{
    int s = store_index(store);
    HANDLE h;
    search *f;

    if (s < 0) {
        errno = ERROR_INVALID_HANDLE;
        return INVALID_HANDLE_VALUE;
    }
    h = new_search(s);
    f = get_search(h);
    if (f && next_part(f, pi))
        return h;
    close_search(h);
    return INVALID_HANDLE_VALUE;
}

CE_API BOOL FindNextPartition(HANDLE h, PARTINFO *pi)
{
    search *f = get_search(h);
    return f ? next_part(f, pi) : FALSE;
}

CE_API BOOL FindClosePartition(HANDLE h)
{
    return close_search(h);
}

CE_API HANDLE OpenPartition(HANDLE store, const char *name)
{
    int s = store_index(store), p;

    for (p = 0; s >= 0 && p < 2; p++)
        if (name && stores[s].parts[p].name && strcasecmp(name, stores[s].parts[p].name) == 0 && part_present(s, p))
            return (HANDLE)&stores[s].parts[p];
    errno = s < 0 ? ERROR_INVALID_HANDLE : ERROR_FILE_NOT_FOUND;
    return INVALID_HANDLE_VALUE;
}

static BOOL set_mounted(HANDLE part, int mounted)
{
    int p, s = part_index(part, &p);
    if (s < 0) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    pthread_mutex_lock(&storage_lock);
    stores[s].parts[p].dismounted = !mounted;
    pthread_mutex_unlock(&storage_lock);
    return TRUE;
}

CE_API BOOL MountPartition(HANDLE part)
{
    return set_mounted(part, 1);
}

CE_API BOOL DismountPartition(HANDLE part)
{
    return set_mounted(part, 0);
}

CE_API BOOL DismountStore(HANDLE store)
{
    int s = store_index(store), p;
    if (s < 0) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    for (p = 0; p < 2; p++)
        if (stores[s].parts[p].name)
            set_mounted((HANDLE)&stores[s].parts[p], 0);
    return TRUE;
}

static void empty_dir(const char *dir)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    char path[4096];
    struct stat st;

    if (!d)
        return;
    while ((e = readdir(d)) != NULL) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0)
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (lstat(path, &st) == 0 && S_ISDIR(st.st_mode)) {
            empty_dir(path);
            rmdir(path);
        } else {
            unlink(path);
        }
    }
    closedir(d);
}

/* a new, empty store: every partition's folder emptied and the partition gone (all dismounted first) */
CE_API BOOL FormatStore(HANDLE store)
{
    int s = store_index(store), p;
    char dir[4096];

    if (s < 0) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    pthread_mutex_lock(&storage_lock);
    for (p = 0; p < 2; p++)
        if (part_present(s, p) && !stores[s].parts[p].dismounted) {
            pthread_mutex_unlock(&storage_lock);
            errno = ERROR_NOT_READY;
            return FALSE;
        }
    for (p = 0; p < 2; p++)
        if (part_present(s, p)) {
            part_dir(&stores[s].parts[p], dir, sizeof dir);
            empty_dir(dir);
            stores[s].parts[p].dropped = 1;
        }
    pthread_mutex_unlock(&storage_lock);
    return TRUE;
}

/* gives back the store's partition of that name, empty and mounted */
CE_API BOOL CreatePartition(HANDLE store, const char *name, int64_t sectors)
{
    int s = store_index(store), p;
    char dir[4096];

    if (s < 0) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    for (p = 0; p < 2; p++)
        if (name && stores[s].parts[p].name && strcasecmp(name, stores[s].parts[p].name) == 0 && !part_present(s, p)) {
            pthread_mutex_lock(&storage_lock);
            stores[s].parts[p].dropped = 0;
            part_dir(&stores[s].parts[p], dir, sizeof dir);
            mkdir(dir, 0777);
            pthread_mutex_unlock(&storage_lock);
            set_mounted((HANDLE)&stores[s].parts[p], 1);
            return TRUE;
        }
    errno = ERROR_ALREADY_EXISTS;
    return FALSE;
}
