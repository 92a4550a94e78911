/* Stand-in: coredll's Get/SetSystemMemoryDivision. The device's RAM (64 MB of 4 KB pages) is split
 * between storage (the RAM disk) and program memory; the storage share is kept in the run directory
 * (file "memorydivision", a page count) so that every program sees the same split. */
#include <stdio.h>
#include <stdlib.h>
#include "ce.h"

#define PAGE_SIZE 4096
#define TOTAL_PAGES 16384
#define DEFAULT_STORAGE 1024
#define SYSMEM_CHANGED 0
#define SYSMEM_FAILED 3

static void division_path(char *path, size_t size)
{
    snprintf(path, size, "%s/memorydivision", ce_run_dir());
}

CE_API BOOL GetSystemMemoryDivision(DWORD *storage, DWORD *ram, DWORD *pageSize)
{
    char path[4096];
    int pages = DEFAULT_STORAGE;
    FILE *f;

    division_path(path, sizeof path);
    f = fopen(path, "r");
    if (f) {
        if (fscanf(f, "%d", &pages) != 1 || pages <= 0 || pages >= TOTAL_PAGES)
            pages = DEFAULT_STORAGE;
        fclose(f);
    }
    if (storage) *storage = pages;
    if (ram) *ram = TOTAL_PAGES - pages;
    if (pageSize) *pageSize = PAGE_SIZE;
    return TRUE;
}

CE_API DWORD SetSystemMemoryDivision(DWORD storagePages)
{
    char path[4096];
    FILE *f;

    if ((int)storagePages <= 0 || storagePages >= TOTAL_PAGES)
        return SYSMEM_FAILED;
    division_path(path, sizeof path);
    f = fopen(path, "w");
    if (!f)
        return SYSMEM_FAILED;
    fprintf(f, "%u\n", storagePages);
    fclose(f);
    return SYSMEM_CHANGED;
}
