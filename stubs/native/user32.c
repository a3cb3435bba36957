/* Stands in for Windows' user32.dll ReleaseCapture and SendMessage (WM_NCLBUTTONDOWN on the caption: drag the window) on X11. */
#include <unistd.h>
#include <X11/Xlib.h>

int ReleaseCapture(void)
{
    return 1;
}

/* Like Windows' move loop: the window's top-level follows the pointer until the left button is up. */
long SendMessage(unsigned long hWnd, int msg, long wParam, long lParam)
{
    Display *d = XOpenDisplay(NULL);
    Window w = hWnd, root, parent, child, *kids;
    unsigned int n, mask;
    int x0, y0, x, y, wx, wy;
    XWindowAttributes a;
    for (;;)
    {
        XQueryTree(d, w, &root, &parent, &kids, &n);
        if (kids)
            XFree(kids);
        if (parent == root)
            break;
        w = parent;
    }
    XGetWindowAttributes(d, w, &a);
    XQueryPointer(d, root, &root, &child, &x0, &y0, &wx, &wy, &mask);
    for (x = x0, y = y0; mask & Button1Mask; usleep(10000))
    {
        XMoveWindow(d, w, a.x + x - x0, a.y + y - y0);
        XFlush(d);
        XQueryPointer(d, root, &root, &child, &x, &y, &wx, &wy, &mask);
    }
    XMoveWindow(d, w, a.x + x - x0, a.y + y - y0);
    XCloseDisplay(d);
    return 0;
}
