/*
 * Stand-in for zulu, the display application: reads lines from stdin and posts each to the
 * transport manager's window, as Mono's PostMessage does (an X ClientMessage of atom
 * _SWF_PostMessageAtom to the client window of the newest top-level window titled
 * TransportManager: hiding the form leaves its first window behind, and Mono hands a post to
 * either window to the same form).
 *   MESSAGE [WPARAM [LPARAM]]    posts MESSAGE
 *   copydata TAG DATA POLYGON    leaves the three texts for WmCpyDta and posts 74 (WM_COPYDATA)
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

#define WM_COPYDATA 74

static int Post(Display *display, long message, long wParam, long lParam)
{
    Window root, parent, *windows = NULL, *clients = NULL, client = 0;
    unsigned int count = 0, clientCount, i;
    Atom atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
    char *name;
    XEvent event;

    /* XQueryTree lists the top-level windows bottom to top: the last match is the newest */
    XQueryTree(display, DefaultRootWindow(display), &root, &parent, &windows, &count);
    for (i = 0; i < count; i++)
    {
        if (!XFetchName(display, windows[i], &name) || name == NULL)
            continue;
        if (strcmp(name, "TransportManager") == 0
            && XQueryTree(display, windows[i], &root, &parent, &clients, &clientCount) && clientCount > 0)
            client = clients[0];
        if (clients != NULL)
        {
            XFree(clients);
            clients = NULL;
        }
        XFree(name);
    }
    if (windows != NULL)
        XFree(windows);
    if (client == 0)
        return 0;

    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = client;
    event.xclient.message_type = atom;
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)client;
    event.xclient.data.l[1] = message;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = lParam;
    XSendEvent(display, client, False, NoEventMask, &event);
    XFlush(display);
    return 1;
}

int main(void)
{
    Display *display = XOpenDisplay(NULL);
    char line[8192], tag[64], data[1024], polygon[4096];
    int copies = 0;

    if (display == NULL)
    {
        fprintf(stderr, "zulu: no X display\n");
        return 1;
    }
    while (fgets(line, sizeof line, stdin) != NULL)
    {
        long message, wParam = 0, lParam = 0;
        if (strncmp(line, "copydata", 8) == 0)
        {
            char path[64];
            FILE *file;
            polygon[0] = data[0] = tag[0] = '\0';
            if (sscanf(line + 8, "%63s %1023s %4095s", tag, data, polygon) < 1)
            {
                fprintf(stderr, "zulu: copydata TAG DATA POLYGON\n");
                continue;
            }
            snprintf(path, sizeof path, "zulu-copydata-%d.txt", ++copies);
            file = fopen(path, "w");
            if (file == NULL)
            {
                perror(path);
                continue;
            }
            fprintf(file, "%s\n%s\n%s\n", tag, data, polygon);
            fclose(file);
            message = WM_COPYDATA;
            lParam = copies;
        }
        else if (sscanf(line, "%ld %ld %ld", &message, &wParam, &lParam) < 1)
        {
            if (line[strspn(line, " \t\r\n")] != '\0')
                fprintf(stderr, "zulu: MESSAGE [WPARAM [LPARAM]] or copydata TAG DATA POLYGON\n");
            continue;
        }
        printf("zulu -> %ld %ld %ld%s\n", message, wParam, lParam, Post(display, message, wParam, lParam) ? "" : " (no TransportManager window)");
        fflush(stdout);
    }
    XCloseDisplay(display);
    return 0;
}
