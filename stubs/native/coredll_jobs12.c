/* Stand-in: coredll's network redirector (WNetAddConnection3, WNetCancelConnection2), which maps a
 * shared folder of a PC ("\\PC\share") to a local name (\Network\CNC). Here no network holds such a
 * folder: a connection is refused as a network path that was not found, and there is none to cancel. */
#include <string.h>
#include "ce.h"

#define ERROR_BAD_NETPATH 53
#define ERROR_NOT_CONNECTED 2250

CE_API DWORD WNetAddConnection3(HANDLE owner, void *netResource, const void *password, const void *userName, DWORD flags)
{
    return ERROR_BAD_NETPATH;
}

CE_API DWORD WNetCancelConnection2(const void *name, DWORD flags, BOOL force)
{
    return ERROR_NOT_CONNECTED;
}

/* The base board that the platform driver (PAP1:, coredll_sa.c) reports, GetBaseBoardID: the CPU that
 * the image's registry names (HKEY_LOCAL_MACHINE\HARDWARE, CPU), as UTF-16 in the caller's buffer. */
#define HKEY_LOCAL_MACHINE 0x80000002u
#define PAPI_S_NOSUPPORT 5

int RegOpenKeyEx(DWORD hKey, const char *sub, int options, int sam, DWORD *result);
int RegQueryValueEx(DWORD hKey, const char *name, int reserved, DWORD *type, unsigned char *data, DWORD *dataLen);
int RegCloseKey(DWORD hKey);

typedef struct {
    int32_t hr;
    WCHAR *buffer;
    uint32_t length; /* characters */
    uint32_t *read;
} base_board_params;

BOOL ce_pap_base_board(int32_t *out)
{
    base_board_params *p = (base_board_params *)out;
    unsigned char data[128];
    DWORD key, type, len = sizeof data - 2, n;
    p->hr = PAPI_S_NOSUPPORT;
    if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, "HARDWARE", 0, 0, &key) != 0)
        return TRUE;
    if (RegQueryValueEx(key, "CPU", 0, &type, data, &len) == 0 && p->buffer && p->length > 0) {
        n = len / 2 < p->length ? len / 2 : p->length - 1;
        memcpy(p->buffer, data, n * 2);
        p->buffer[n] = 0;
        while (n > 0 && p->buffer[n - 1] == 0)
            n--;
        if (p->read)
            *p->read = n;
        p->hr = 0;
    }
    RegCloseKey(key);
    return TRUE;
}
