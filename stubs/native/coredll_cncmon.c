/* Stand-in: the coredll functions that CncMon (Cncmonce.exe) calls on its start and in its message
 * boxes: the named event of the single-instance check (CreateEvent), fonts (AddFontResource,
 * RemoveFontResource), windows (FindWindowW, PostMessage(W), SendMessage(W)).
 * - A named event is one of CE's named kernel objects, which share one namespace: it is held as a
 *   named mutex (coredll_sa.c), so it exists while a process holds a handle to it, and CloseHandle
 *   ends it. The last error (ERROR_ALREADY_EXISTS when the name was held) is left in errno, where
 *   Mono reads it for Marshal.GetLastWin32Error.
 * - A font added is registered with fontconfig, where the program's drawing finds it.
 * - Windows are the X windows of Mono's Windows Forms: FindWindow finds a window by its title
 *   (_NET_WM_NAME, else WM_NAME); WM_CLOSE asks it to close (WM_DELETE_WINDOW). Other messages are
 *   not handled (0); the broadcast WM_FONTCHANGE needs nothing, the fonts being registered at once.
 * libX11 and libfontconfig are the ones Mono's Windows Forms loads; they are opened when first used. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "ce.h"

#define WM_CLOSE 0x0010
#define HWND_BROADCAST ((uintptr_t)0xFFFF)

HANDLE CreateMutex(void *attributes, BOOL initialOwner, const char *name);

/* ---- the named event ---- */

CE_API HANDLE CreateEvent(void *attributes, BOOL manualReset, BOOL initialState, const char *name)
{
    return CreateMutex(attributes, FALSE, name);
}

/* ---- fonts ---- */

/* a CE path (UTF-16) as a Linux path, each component matched without regard to case */
static void linux_path(const WCHAR *ce, char *out, size_t size)
{
    char work[4096], *part, *save;
    size_t n = 0;
    while (ce && ce[n] && n < sizeof work - 1) {
        work[n] = ce[n] == '\\' ? '/' : (ce[n] < 0x80 ? (char)ce[n] : '?');
        n++;
    }
    work[n] = 0;
    snprintf(out, size, "%s", work[0] == '/' ? "" : ".");
    for (part = strtok_r(work, "/", &save); part; part = strtok_r(NULL, "/", &save)) {
        DIR *d = opendir(out[0] ? out : "/");
        struct dirent *e;
        const char *name = part;
        if (d) {
            while ((e = readdir(d)) != NULL)
                if (strcasecmp(e->d_name, part) == 0) { name = e->d_name; break; }
        }
        n = strlen(out);
        snprintf(out + n, size - n, "/%s", name);
        if (d) closedir(d);
    }
}

static void *fontconfig(const char *fn)
{
    static void *lib;
    if (!lib) lib = dlopen("libfontconfig.so.1", RTLD_NOW | RTLD_GLOBAL);
    return lib ? dlsym(lib, fn) : NULL;
}

CE_API int AddFontResource(const WCHAR *file)
{
    char path[4096];
    void *(*getCurrent)(void) = (void *(*)(void))fontconfig("FcConfigGetCurrent");
    int (*addFile)(void *, const unsigned char *) = (int (*)(void *, const unsigned char *))fontconfig("FcConfigAppFontAddFile");
    linux_path(file, path, sizeof path);
    if (!getCurrent || !addFile || !addFile(getCurrent(), (const unsigned char *)path))
        return 0;
    return 1;
}

CE_API int RemoveFontResource(const WCHAR *file)
{
    /* fontconfig takes back no single application font: the font stays until the program ends */
    return 0;
}

/* ---- windows ---- */

/* libX11 (ce.h), opened when first used */
xlib *x11(void)
{
    static xlib x;
    if (!x.lib) {
        void *lib = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
        if (!lib) return NULL;
        x.open = dlsym(lib, "XOpenDisplay");
        x.close = dlsym(lib, "XCloseDisplay");
        x.root = dlsym(lib, "XDefaultRootWindow");
        x.query = dlsym(lib, "XQueryTree");
        x.fetch = dlsym(lib, "XFetchName");
        x.prop = dlsym(lib, "XGetWindowProperty");
        x.atom = dlsym(lib, "XInternAtom");
        x.send = dlsym(lib, "XSendEvent");
        x.flush = dlsym(lib, "XFlush");
        x.free = dlsym(lib, "XFree");
        x.focus = dlsym(lib, "XGetInputFocus");
        x.attributes = dlsym(lib, "XGetWindowAttributes");
        x.keycode = dlsym(lib, "XKeysymToKeycode");
        x.warp = dlsym(lib, "XWarpPointer");
        x.image = dlsym(lib, "XGetImage");
        x.lib = lib;
    }
    return &x;
}

/* the window's title as UTF-8, to be freed with x->free; NULL when it has none */
static char *window_title(xlib *x, void *dpy, XID w)
{
    XID type;
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    char *name = NULL;
    if (x->prop(dpy, w, x->atom(dpy, "_NET_WM_NAME", 0), 0, 1024, 0, x->atom(dpy, "UTF8_STRING", 0),
                &type, &format, &n, &after, &data) == 0 && data) {
        if (n > 0) return (char *)data;
        x->free(data);
    }
    if (x->fetch(dpy, w, &name) && name) return name;
    return NULL;
}

static XID find_window(xlib *x, void *dpy, XID w, const char *title, int depth)
{
    XID root, parent, *children = NULL, found = 0;
    unsigned int n, i;
    char *name = window_title(x, dpy, w);
    if (name) {
        int same = strcmp(name, title) == 0;
        x->free(name);
        if (same) return w;
    }
    if (depth == 0 || !x->query(dpy, w, &root, &parent, &children, &n))
        return 0;
    for (i = n; i > 0 && !found; i--) /* the topmost first */
        found = find_window(x, dpy, children[i - 1], title, depth - 1);
    if (children) x->free(children);
    return found;
}

CE_API HANDLE FindWindowW(const char *className, const char *windowName)
{
    xlib *x = x11();
    void *dpy;
    XID w;
    if (!x || !windowName || !(dpy = x->open(NULL)))
        return NULL;
    w = find_window(x, dpy, x->root(dpy), windowName, 3);
    x->close(dpy);
    return (HANDLE)(uintptr_t)w;
}

/* XClientMessageEvent, in the room of an XEvent */
typedef union {
    struct {
        int type;
        unsigned long serial;
        int send_event;
        void *display;
        XID window;
        XID message_type;
        int format;
        long l[5];
    } c;
    long pad[24];
} client_message;

static int close_window(XID w)
{
    xlib *x = x11();
    void *dpy;
    client_message ev;
    if (!x || !(dpy = x->open(NULL)))
        return 0;
    memset(&ev, 0, sizeof ev);
    ev.c.type = 33; /* ClientMessage */
    ev.c.window = w;
    ev.c.message_type = x->atom(dpy, "WM_PROTOCOLS", 0);
    ev.c.format = 32;
    ev.c.l[0] = (long)x->atom(dpy, "WM_DELETE_WINDOW", 0);
    ev.c.l[1] = 0; /* CurrentTime */
    x->send(dpy, w, 0, 0, &ev);
    x->flush(dpy);
    x->close(dpy);
    return 1;
}

CE_API BOOL PostMessageW(HANDLE hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    if (msg == WM_CLOSE && (uintptr_t)hwnd != HWND_BROADCAST && hwnd)
        return close_window((XID)(uintptr_t)hwnd);
    return FALSE;
}

CE_API intptr_t SendMessageW(HANDLE hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    if (msg == WM_CLOSE && (uintptr_t)hwnd != HWND_BROADCAST && hwnd)
        close_window((XID)(uintptr_t)hwnd);
    return 0;
}

/* the same under the names without W, as a DllImport that names no character set finds them */
CE_API BOOL PostMessage(HANDLE hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    return PostMessageW(hwnd, msg, wParam, lParam);
}

CE_API intptr_t SendMessage(HANDLE hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    return SendMessageW(hwnd, msg, wParam, lParam);
}
