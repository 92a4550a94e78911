/* Stand-in: the coredll functions that the help window calls: the mouse cursor's place
 * (SetCursorPos) is the X pointer's, on the screen of the display that Mono's Windows Forms uses
 * ($DISPLAY); libX11 is opened when first used. */
#include "ce.h"

CE_API BOOL SetCursorPos(int x, int y)
{
    xlib *xl = x11();
    void *dpy = xl ? xl->open(NULL) : NULL;
    if (!dpy) return FALSE;
    xl->warp(dpy, 0, xl->root(dpy), 0, 0, 0, 0, x, y);
    xl->flush(dpy);
    xl->close(dpy);
    return TRUE;
}
