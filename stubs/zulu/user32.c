/*
 * Stand-in for user32.dll as the transport manager calls it (built as libuser32.so and
 * libUser32.so). PostMessage to zulu (whose window handle is 0 here) prints what zulu would
 * receive; FindWindow looks a top-level X window up by its title.
 */
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>

intptr_t PostMessage(intptr_t hwnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    if (hwnd == 0)
        printf("zulu <- %u %ld %ld\n", msg, (long)wParam, (long)lParam);
    else
        printf("window 0x%lx <- %u %ld %ld\n", (long)hwnd, msg, (long)wParam, (long)lParam);
    fflush(stdout);
    return 1;
}

intptr_t FindWindow(const char *className, const char *windowName)
{
    Display *display = XOpenDisplay(NULL);
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0, i;
    char *name;

    if (display == NULL || windowName == NULL)
        return 0;
    if (XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
    {
        for (i = 0; i < count && found == 0; i++)
        {
            if (XFetchName(display, children[i], &name) && name != NULL)
            {
                if (strcmp(name, windowName) == 0)
                    found = children[i];
                XFree(name);
            }
        }
        if (children != NULL)
            XFree(children);
    }
    XCloseDisplay(display);
    return (intptr_t)found;
}
