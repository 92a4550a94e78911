/* Stand-in: the Windows CE types that the native stand-ins share. */
#ifndef CE_STANDIN_H
#define CE_STANDIN_H
#include <stdint.h>
#include <wchar.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;
typedef uint16_t WCHAR; /* Mono marshals CE's wide strings as UTF-16 */

#define CE_API __attribute__((visibility("default")))
#define TRUE 1
#define FALSE 0

/* the run directory that stands for the device's root (CALLENO_RUN, else the working directory's run/) */
const char *ce_run_dir(void);
/* a CE path (\\DiskC\\x) as the Linux path that holds it, each component matched without regard to case */
void ce_path(const char *ce, char *out, size_t size);

/* WaitForSingleObject and CloseHandle (coredll_process.c) take process handles themselves and hand
 * any other handle on to these; they are weak there (WAIT_FAILED, FALSE): define them in the
 * coredll_*.c file whose handles they are. */
DWORD ce_wait_handle(HANDLE h, DWORD ms);
BOOL ce_close_handle(HANDLE h);
/* a partition of the storage stand-in (coredll_sb.c), whose address is the partition handle that
 * fatutil's ScanVolumeEx is given: volume is its folder in the run directory (DiskA) */
struct stand_part {
    const char *name, *volume;
    int dismounted, dropped;
};
/* the X keysym of a CE virtual key, 0 for one without (coredll_sb.c) */
unsigned long vk_keysym(int vk);
/* the libX11 calls the coredll stand-ins make, loaded when first used (coredll_cncmon.c) */
typedef unsigned long XID;
typedef struct {
    void *lib;
    void *(*open)(const char *);
    int (*close)(void *);
    XID (*root)(void *);
    int (*query)(void *, XID, XID *, XID *, XID **, unsigned int *);
    int (*fetch)(void *, XID, char **);
    int (*prop)(void *, XID, XID, long, long, int, XID, XID *, int *, unsigned long *, unsigned long *, unsigned char **);
    XID (*atom)(void *, const char *, int);
    int (*send)(void *, XID, int, long, void *);
    int (*flush)(void *);
    int (*free)(void *);
    int (*focus)(void *, XID *, int *);
    int (*attributes)(void *, XID, void *);
    unsigned char (*keycode)(void *, unsigned long);
    int (*warp)(void *, XID, XID, int, int, unsigned int, unsigned int, int, int);
    void *(*image)(void *, XID, int, int, unsigned int, unsigned int, unsigned long, int);
} xlib;
xlib *x11(void);
#endif
