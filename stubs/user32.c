/* Stand-in for Windows' user32.dll: GetAsyncKeyState reads the X display's keyboard.
   Only Escape (vKey 27) is known; with no display every key is up. */
#include <X11/Xlib.h>
#include <X11/keysym.h>

short GetAsyncKeyState(int vKey)
{
	static Display *display;
	char keys[32];
	KeyCode code;
	if (vKey != 27 || (display == NULL && (display = XOpenDisplay(NULL)) == NULL))
	{
		return 0;
	}
	XQueryKeymap(display, keys);
	code = XKeysymToKeycode(display, XK_Escape);
	return keys[code / 8] & (1 << code % 8) ? (short)0x8000 : 0;
}
