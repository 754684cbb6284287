/* Stand-in for user32.dll's keybd_event under Mono on X: presses or releases the key through
 * the XTest extension, so that it reaches the window that has the input focus. */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <stdint.h>

#define KEYEVENTF_KEYUP 2

static KeySym keysym_for(unsigned char vk)
{
  if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
  if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
  if (vk >= 0x70 && vk <= 0x7B) return XK_F1 + (vk - 0x70);
  switch (vk) {
    case 0x25: return XK_Left;
    case 0x26: return XK_Up;
    case 0x27: return XK_Right;
    case 0x28: return XK_Down;
    case 0x20: return XK_space;
    default: return NoSymbol;
  }
}

void keybd_event(unsigned char vk, unsigned char scan, uint32_t flags, uintptr_t extra)
{
  Display *display = XOpenDisplay(NULL);
  KeySym sym = keysym_for(vk);
  (void) scan; (void) extra;
  if (display == NULL)
    return;
  if (sym != NoSymbol) {
    KeyCode code = XKeysymToKeycode(display, sym);
    Bool press = (flags & KEYEVENTF_KEYUP) ? False : True;
    char keys[32];
    /* A key the user still holds would not be pressed again: it is released first, as
     * Windows repeats a key that is down. */
    if (code != 0) {
      if (press && XQueryKeymap(display, keys) && (keys[code / 8] & (1 << (code % 8))))
        XTestFakeKeyEvent(display, code, False, CurrentTime);
      XTestFakeKeyEvent(display, code, press, CurrentTime);
    }
  }
  XFlush(display);
  XCloseDisplay(display);
}
