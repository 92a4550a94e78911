/* Stand-in: coredll's network redirector, as CncMon's network settings call it.
 * WNetAddConnection3, WNetCancelConnection2 map a shared folder of a PC ("\\PC\share") to a local
 * name (\Network\CNC). Here no network holds such a folder: a connection is refused as a network
 * path that was not found, and there is none to cancel. */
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
