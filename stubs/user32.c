/* Stand-in for the user32.dll functions that the framework calls, which Mono does not have. They
   work on the X display that the program runs on; a window handle is an X window id. */
#include <string.h>
#include <X11/Xlib.h>

#define SW_SHOWNORMAL 1
#define SW_SHOWMINIMIZED 2
#define SW_RESTORE 9

/* The head of Windows' WINDOWPLACEMENT; the positions that follow are not used here. */
typedef struct { int length; int flags; int showCmd; } WINDOWPLACEMENT;

static Display *display(void)
{
    static Display *connection;
    if (!connection)
        connection = XOpenDisplay(NULL);
    return connection;
}

/* Finds a top-level window by its title; 0 when there is none. */
Window FindWindow(const char *className, const char *windowName)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char *name;

    if (!display() || !XQueryTree(display(), DefaultRootWindow(display()), &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++) {
        if (XFetchName(display(), children[i], &name)) {
            if (strcmp(name, windowName) == 0)
                found = children[i];
            XFree(name);
        }
    }
    if (children)
        XFree(children);
    return found;
}

/* A mapped window is shown normally, any other is minimized. */
int GetWindowPlacement(Window window, WINDOWPLACEMENT *placement)
{
    XWindowAttributes attributes;

    if (!XGetWindowAttributes(display(), window, &attributes))
        return 0;
    placement->showCmd = attributes.map_state == IsViewable ? SW_SHOWNORMAL : SW_SHOWMINIMIZED;
    return 1;
}

int SetWindowPlacement(Window window, const WINDOWPLACEMENT *placement)
{
    if (placement->showCmd == SW_RESTORE)
        XMapWindow(display(), window);
    XFlush(display());
    return 1;
}

int SetForegroundWindow(Window window)
{
    XRaiseWindow(display(), window);
    XFlush(display());
    return 1;
}
