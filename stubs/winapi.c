/* Stand-in for the Windows host under Mono: the kernel32, user32 and gdi32 calls that Program.cs makes. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <X11/Xlib.h>

static Display *display;

/* Fonts are only checked for: nonzero when the file (a path with backslashes) is there. */
static int FontFileExists(const char *lpFileName) {
	char path[4096];
	int i;
	for (i = 0; lpFileName[i] && i < 4095; i++)
		path[i] = lpFileName[i] == '\\' ? '/' : lpFileName[i];
	path[i] = 0;
	return access(path, F_OK) == 0;
}

int AddFontResource(const char *lpFileName) { return FontFileExists(lpFileName); }

int RemoveFontResource(const char *lpFileName) { return FontFileExists(lpFileName); }

/* Nothing here listens for the broadcast; it is reported as delivered. */
int SendMessage(int hWnd, unsigned Msg, int wParam, int lParam) { return 1; }

/* Sets key=value under [section] of %windir%/win.ini. */
int WriteProfileString(const char *lpszSection, const char *lpszKeyName, const char *lpszString) {
	char ini[4096], tmp[4100], line[4096];
	size_t sectionLength = strlen(lpszSection), keyLength = strlen(lpszKeyName);
	int inSection = 0, written = 0;
	snprintf(ini, sizeof ini, "%s/win.ini", getenv("windir"));
	snprintf(tmp, sizeof tmp, "%s~", ini);
	FILE *in = fopen(ini, "r"), *out = fopen(tmp, "w");
	if (!out)
		return 0;
	while (in && fgets(line, sizeof line, in)) {
		if (line[0] == '[') {
			if (inSection && !written)
				written = fprintf(out, "%s=%s\n", lpszKeyName, lpszString);
			inSection = !strncasecmp(line + 1, lpszSection, sectionLength) && line[sectionLength + 1] == ']';
		} else if (inSection && !strncasecmp(line, lpszKeyName, keyLength) && line[keyLength] == '=') {
			continue;
		}
		fputs(line, out);
	}
	if (!inSection && !written)
		fprintf(out, "[%s]\n", lpszSection);
	if (!written)
		fprintf(out, "%s=%s\n", lpszKeyName, lpszString);
	if (in)
		fclose(in);
	fclose(out);
	return rename(tmp, ini) == 0;
}

/* The X window of $DISPLAY named lpWindowName, searched from the root window down; 0 when there is none. */
static Window FindNamed(Window window, const char *lpWindowName) {
	Window root, parent, *children, found = 0;
	unsigned count, i;
	char *name;
	if (XFetchName(display, window, &name)) {
		found = strcmp(name, lpWindowName) ? 0 : window;
		XFree(name);
	}
	if (!found && XQueryTree(display, window, &root, &parent, &children, &count)) {
		for (i = 0; i < count && !found; i++)
			found = FindNamed(children[i], lpWindowName);
		if (children)
			XFree(children);
	}
	return found;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName) {
	if (!display && !(display = XOpenDisplay(NULL)))
		return NULL;
	return (void *) FindNamed(DefaultRootWindow(display), lpWindowName);
}

/* WM_CLOSE asks the window to close, as a window manager does: a WM_DELETE_WINDOW client message. */
int PostMessage(void *hWnd, int msg, void *wParam, void *lParam) {
	XEvent event = { 0 };
	if (msg != 0x0010 || !display)
		return 0;
	event.xclient.type = ClientMessage;
	event.xclient.window = (Window) hWnd;
	event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
	event.xclient.data.l[1] = CurrentTime;
	XSendEvent(display, (Window) hWnd, False, NoEventMask, &event);
	XFlush(display);
	return 1;
}
