/* Stand-in: the coredll functions that the help window calls: the mouse cursor's place
 * (SetCursorPos) is the X pointer's, on the screen of the display that Mono's Windows Forms uses
 * ($DISPLAY); libX11 is opened when first used. */
#include <dlfcn.h>
#include <stdlib.h>
#include "ce.h"

CE_API BOOL SetCursorPos(int x, int y)
{
    static void *(*open_display)(const char *);
    static unsigned long (*root)(void *);
    static int (*warp)(void *, unsigned long, unsigned long, int, int, unsigned int, unsigned int, int, int);
    static int (*flush)(void *);
    static int (*close_display)(void *);
    if (!open_display) {
        void *lib = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
        if (!lib) return FALSE;
        root = dlsym(lib, "XDefaultRootWindow");
        warp = dlsym(lib, "XWarpPointer");
        flush = dlsym(lib, "XFlush");
        close_display = dlsym(lib, "XCloseDisplay");
        open_display = dlsym(lib, "XOpenDisplay");
    }
    void *dpy = open_display ? open_display(NULL) : NULL;
    if (!dpy) return FALSE;
    warp(dpy, 0, root(dpy), 0, 0, 0, 0, x, y);
    flush(dpy);
    close_display(dpy);
    return TRUE;
}
