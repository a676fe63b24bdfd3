/*
 * Stand-in for the Windows user32.dll calls that Dalsadex.WinForms makes, for Mono on Linux, where
 * there is no user32.dll. Mono finds it as libuser32.so beside the calling assembly.
 * GetKeyState reads the real key state of the X display the program runs on. GetWindowLong,
 * SetWindowLong and EnableWindow only keep one style word per window handle.
 */
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define WS_DISABLED 0x08000000

static Display *display;

static int key_down(KeySym sym)
{
    char keys[32];
    KeyCode code;

    if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
        return 0;
    code = XKeysymToKeycode(display, sym);
    if (code == 0)
        return 0;
    XQueryKeymap(display, keys);
    return (keys[code / 8] >> (code % 8)) & 1;
}

/* A negative value while the key with the virtual key code vk is held, 0 otherwise. */
short GetKeyState(int vk)
{
    int down = 0;

    switch (vk) {
    case 0x10: down = key_down(XK_Shift_L) || key_down(XK_Shift_R); break;
    case 0x11: down = key_down(XK_Control_L) || key_down(XK_Control_R); break;
    case 0x12: down = key_down(XK_Alt_L) || key_down(XK_Alt_R); break;
    case 0xA0: down = key_down(XK_Shift_L); break;
    case 0xA1: down = key_down(XK_Shift_R); break;
    case 0xA2: down = key_down(XK_Control_L); break;
    case 0xA3: down = key_down(XK_Control_R); break;
    case 0xA4: down = key_down(XK_Alt_L); break;
    case 0xA5: down = key_down(XK_Alt_R); break;
    default:
        if (vk >= '0' && vk <= '9')
            down = key_down(XK_0 + (vk - '0'));
        else if (vk >= 'A' && vk <= 'Z')
            down = key_down(XK_a + (vk - 'A'));
    }
    return down ? (short)0x8000 : 0;
}

struct window { void *hwnd; int style; };
static struct window *windows;
static int window_count;

static struct window *find_window(void *hwnd)
{
    int i;

    for (i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd)
            return &windows[i];
    windows = realloc(windows, (window_count + 1) * sizeof(struct window));
    windows[window_count].hwnd = hwnd;
    windows[window_count].style = 0;
    return &windows[window_count++];
}

int GetWindowLong(void *hwnd, int idx)
{
    return find_window(hwnd)->style;
}

int SetWindowLong(void *hwnd, int idx, int value)
{
    struct window *w = find_window(hwnd);
    int previous = w->style;

    w->style = value;
    return previous;
}

/* Returns whether the window was disabled before. */
int EnableWindow(void *hwnd, int enable)
{
    struct window *w = find_window(hwnd);
    int was_disabled = (w->style & WS_DISABLED) != 0;

    if (enable)
        w->style &= ~WS_DISABLED;
    else
        w->style |= WS_DISABLED;
    return was_disabled;
}
