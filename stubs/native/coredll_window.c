/* Stand-in: the coredll functions that CncMon's screen saver calls: GetForegroundWindow and
 * SetForegroundWindow. The foreground window is the one last brought to the foreground (none, 0, until
 * one is); the windows' stacking and focus stay with Mono's Windows Forms. */
#include "ce.h"

static void *foreground;

CE_API void *GetForegroundWindow(void)
{
    return foreground;
}

CE_API int SetForegroundWindow(void *hwnd)
{
    if (!hwnd)
        return 0;
    foreground = hwnd;
    return 1;
}
