/* Stand-in: keybd_event, which CncMon's KEYCODE_ actions (OPLogKeysConverter.ScriptToSendVKCode), the
 * editor and the log-in box call to press a key as the keyboard would. The key goes to the X window that
 * has the input focus (else the topmost shown window that takes keys), as the X server hands a key of the
 * keyboard on: a key press, or with KEYEVENTF_KEYUP a key release. */
#include <pthread.h>
#include <string.h>
#include "ce.h"

/* XKeyEvent, in the room of an XEvent */
typedef union {
    struct {
        int type;
        unsigned long serial;
        int send_event;
        void *display;
        XID window, root, subwindow;
        unsigned long time;
        int x, y, x_root, y_root;
        unsigned int state, keycode;
        int same_screen;
    } k;
    long pad[24];
} key_event;

/* XWindowAttributes */
typedef struct {
    int x, y, width, height, border_width, depth;
    void *visual;
    XID root;
    int c_class, bit_gravity, win_gravity, backing_store;
    unsigned long backing_planes, backing_pixel;
    int save_under;
    XID colormap;
    int map_installed, map_state;
    long all_event_masks, your_event_mask, do_not_propagate_mask;
    int override_redirect;
    void *screen;
} window_attributes;

static void *x_display; /* a connection of the stand-in's own, kept open */
static pthread_once_t x_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t x_lock = PTHREAD_MUTEX_INITIALIZER;
static unsigned int held; /* the modifier keys held down through keybd_event */

static void x_init(void)
{
    xlib *x = x11();
    if (x && x->open)
        x_display = x->open(NULL);
}

CE_API void keybd_event(unsigned char bVk, unsigned char bScan, unsigned int dwFlags, unsigned int dwExtraInfo)
{
    unsigned long sym = vk_keysym(bVk);
    key_event ev;
    XID to = 0, root, parent, *children = NULL;
    unsigned int n;
    int revert;

    xlib *x = x11();

    pthread_once(&x_once, x_init);
    if (!x_display || !sym)
        return;
    pthread_mutex_lock(&x_lock);
    root = x->root(x_display);
    x->focus(x_display, &to, &revert);
    if (to <= 1 && x->query(x_display, root, &root, &parent, &children, &n)) /* None, PointerRoot */
        for (to = 0; n > 0 && !to; n--) {
            window_attributes a;
            if (x->attributes(x_display, children[n - 1], &a) && a.map_state == 2 && (a.all_event_masks & 1))
                to = children[n - 1]; /* IsViewable, KeyPressMask */
        }
    if (children)
        x->free(children);
    if (!to) { /* no window takes keys */
        pthread_mutex_unlock(&x_lock);
        return;
    }
    memset(&ev, 0, sizeof ev);
    ev.k.type = (dwFlags & 2) ? 3 : 2; /* KeyRelease : KeyPress */
    ev.k.window = to;
    ev.k.root = root;
    ev.k.keycode = x->keycode(x_display, sym);
    ev.k.state = held;
    if (bVk >= 0x10 && bVk <= 0x12) { /* Shift, Control, Alt: ShiftMask, ControlMask, Mod1Mask on the keys after */
        unsigned int mask = bVk == 0x10 ? 1 : bVk == 0x11 ? 4 : 8;
        held = (dwFlags & 2) ? held & ~mask : held | mask;
    }
    ev.k.same_screen = 1;
    x->send(x_display, to, 1, (dwFlags & 2) ? 2 : 1, &ev); /* KeyReleaseMask : KeyPressMask */
    x->flush(x_display);
    pthread_mutex_unlock(&x_lock);
}
