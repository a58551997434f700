// Stand-in for user32.dll, the Win32 window and input library that 006 calls (GetCursorPos): the mouse is a device, read
// from the pointer of the X display named by DISPLAY. libX11 is loaded when first needed, so the build needs no X headers.
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>

typedef struct { int x, y; } POINT;

typedef void *(*open_display)(const char *);
typedef unsigned long (*default_root_window)(void *);
typedef int (*query_pointer)(void *, unsigned long, unsigned long *, unsigned long *, int *, int *, int *, int *, unsigned int *);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static void *display;
static unsigned long root;
static query_pointer XQueryPointer;

// The display, opened once; none when libX11 or the X server cannot be had.
static void *open_x_display(void)
{
    static int tried;
    if (tried) return display;
    tried = 1;
    void *x11 = dlopen("libX11.so.6", RTLD_NOW);
    if (!x11) return NULL;
    open_display XOpenDisplay = (open_display)dlsym(x11, "XOpenDisplay");
    default_root_window XDefaultRootWindow = (default_root_window)dlsym(x11, "XDefaultRootWindow");
    XQueryPointer = (query_pointer)dlsym(x11, "XQueryPointer");
    if (!XOpenDisplay || !XDefaultRootWindow || !XQueryPointer || !(display = XOpenDisplay(NULL))) return NULL;
    root = XDefaultRootWindow(display);
    return display;
}

// The pointer's position on the screen. Without a display there is no input desktop to read: FALSE, as Win32 answers then.
int GetCursorPos(POINT *point)
{
    if (!point) return 0;
    point->x = point->y = 0;
    unsigned long root_return, child_return;
    int win_x, win_y, found = 0;
    unsigned int mask;
    pthread_mutex_lock(&lock);
    if (open_x_display())
        found = XQueryPointer(display, root, &root_return, &child_return, &point->x, &point->y, &win_x, &win_y, &mask) != 0;
    pthread_mutex_unlock(&lock);
    return found;
}
