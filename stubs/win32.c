/* Stand-in for the Windows calls kernel32 Sleep, GetTickCount and user32 GetAsyncKeyState:
   the key state is read from the X display. */
#include <time.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

void Sleep (unsigned int mSek)
{
   struct timespec t = { mSek / 1000, (mSek % 1000) * 1000000L };
   nanosleep (&t, NULL);
}

unsigned int GetTickCount (void)
{
   struct timespec t;
   clock_gettime (CLOCK_MONOTONIC, &t);
   return (unsigned int)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

unsigned int GetAsyncKeyState (unsigned int vKey)
{
   static Display *d;
   char keys[32];

   if (vKey != 0x1B) return 0;                  /* VK_ESCAPE only */
   if (!d && !(d = XOpenDisplay (NULL))) return 0;
   KeyCode k = XKeysymToKeycode (d, XK_Escape);
   XQueryKeymap (d, keys);
   return (keys[k / 8] & (1 << (k % 8))) ? 0x8000 : 0;
}
