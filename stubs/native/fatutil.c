/* Stand-in for fatutil.dll: ScanVolumeEx checks the folder that stands for a FAT volume (a partition
 * handle of coredll_sb.c, e.g. <run dir>/DiskA) for what FAT cannot hold: a file or folder name with
 * a character FAT refuses (" * : < > ? \ | or a control character), ending in a dot or blank, or
 * longer than 255; an entry FAT has no kind for (a link, device or pipe) is a lost chain. The scan
 * reports the percent done through pfnProgress; with the fix flag, it asks pfnMessage once and, on a
 * yes, renames each bad name (bad characters become '_') and removes each lost chain. */
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "ce.h"

#define ERROR_INVALID_HANDLE 6
#define FATUTIL_SCAN_VERIFY_FIX 0x01

typedef struct {
    DWORD dwTotalErrors, dwLostClusters, dwLostChains, dwInvalidClusters, dwInvalidDirs,
        dwInvalidFiles, dwPercentFrag;
    BOOL fErrorNotFixed;
} SCAN_RESULTS;

typedef void (*progress_fn)(DWORD percent);
typedef int (*message_fn)(const char *message, const char *caption, BOOL yesNo);

typedef struct {
    int cbSize;
    struct { DWORD dwFatToUse, dwFlags; } so;
    SCAN_RESULTS sr;
    progress_fn pfnProgress;
    message_fn pfnMessage;
} SCAN_PARAMS;

typedef struct {
    SCAN_PARAMS *p;
    int fix;       /* -1 counting entries, 0 counting errors, 1 mending them */
    DWORD total, done, percent;
} scan;

static int bad_name(const char *name)
{
    size_t n = strlen(name);
    const unsigned char *c;

    if (n > 255 || name[n - 1] == '.' || name[n - 1] == ' ')
        return 1;
    for (c = (const unsigned char *)name; *c; c++)
        if (*c < 0x20 || strchr("\"*:<>?\\|", *c))
            return 1;
    return 0;
}

/* the name FAT can hold, not yet taken in dir */
static void good_name(const char *dir, const char *name, char *out, size_t size)
{
    char base[256], path[4096];
    size_t n;
    int i;
    struct stat st;

    snprintf(base, sizeof base, "%s", name);
    for (n = 0; base[n]; n++)
        if ((unsigned char)base[n] < 0x20 || strchr("\"*:<>?\\|", base[n]))
            base[n] = '_';
    while (n > 0 && (base[n - 1] == '.' || base[n - 1] == ' '))
        base[--n] = '\0';
    if (n == 0)
        snprintf(base, sizeof base, "_");
    snprintf(out, size, "%s", base);
    for (i = 1; snprintf(path, sizeof path, "%s/%s", dir, out), lstat(path, &st) == 0; i++)
        snprintf(out, size, "%.240s~%d", base, i);
}

static void step(scan *sc)
{
    DWORD pct;
    sc->done++;
    pct = sc->total ? sc->done * 100 / sc->total : 100;
    if (pct > 99) pct = 99;
    if (pct != sc->percent && sc->p->pfnProgress) {
        sc->percent = pct;
        sc->p->pfnProgress(pct);
    }
}

static void walk(scan *sc, const char *dir)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    char path[4096], fixed[256], to[4096];
    struct stat st;
    SCAN_RESULTS *r = &sc->p->sr;

    if (!d)
        return;
    while ((e = readdir(d)) != NULL) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0)
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (lstat(path, &st) != 0)
            continue;
        if (sc->fix == 0)
            step(sc);
        else if (sc->fix < 0)
            sc->total++;
        if (!S_ISDIR(st.st_mode) && !S_ISREG(st.st_mode)) {
            if (sc->fix == 0) r->dwLostChains++;
            if (sc->fix == 1 && unlink(path) != 0) r->fErrorNotFixed = TRUE;
            continue;
        }
        if (bad_name(e->d_name)) {
            if (sc->fix == 0) {
                if (S_ISDIR(st.st_mode)) r->dwInvalidDirs++;
                else r->dwInvalidFiles++;
            }
            if (sc->fix == 1) {
                good_name(dir, e->d_name, fixed, sizeof fixed);
                snprintf(to, sizeof to, "%s/%s", dir, fixed);
                if (rename(path, to) == 0)
                    snprintf(path, sizeof path, "%s", to);
                else
                    r->fErrorNotFixed = TRUE;
            }
        }
        if (S_ISDIR(st.st_mode))
            walk(sc, path);
    }
    closedir(d);
}

/* TRUE when the volume was scanned; its findings are in p->sr */
CE_API BOOL ScanVolumeEx(HANDLE hVolume, SCAN_PARAMS *p)
{
    struct stand_part *part = (struct stand_part *)hVolume;
    char dir[4096], text[256];
    scan sc;
    struct stat st;

    if (!p || !part || hVolume == (HANDLE)(intptr_t)-1 || !part->name) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    snprintf(dir, sizeof dir, "%s/%s", ce_run_dir(), part->volume);
    if (stat(dir, &st) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    memset(&p->sr, 0, sizeof p->sr);
    memset(&sc, 0, sizeof sc);
    sc.p = p;
    sc.fix = -1;
    walk(&sc, dir);
    sc.fix = 0;
    sc.percent = (DWORD)-1;
    walk(&sc, dir);
    p->sr.dwTotalErrors = p->sr.dwLostChains + p->sr.dwInvalidDirs + p->sr.dwInvalidFiles;
    if (p->sr.dwTotalErrors && (p->so.dwFlags & FATUTIL_SCAN_VERIFY_FIX)) {
        snprintf(text, sizeof text, "%u errors were found on %s. Fix them?", p->sr.dwTotalErrors, part->volume);
        if (!p->pfnMessage || p->pfnMessage(text, "ScanDisk", TRUE)) {
            sc.fix = 1;
            walk(&sc, dir);
        } else {
            p->sr.fErrorNotFixed = TRUE;
        }
    }
    if (p->pfnProgress)
        p->pfnProgress(100);
    return TRUE;
}
