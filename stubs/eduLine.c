/* Stand-in for eduLine.DLL, the driver of the eduLine USB interfaces: it simulates one
   EDU_LINE_CrossRoads (301), serial number 1, whose inputs are read from the panel file
   named by EDULINE_PANEL (digital input mask, then the analog values 1, 2, ...). */
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>

#define rbFehler 0xE0000001u
#define HANDLE   0x301u

static int isOpen;
static unsigned int outputs;

static long panel (int n)          /* n-th number of the panel file, 0 if missing */
{
   char s[64];
   long v = 0;
   const char *name = getenv ("EDULINE_PANEL");
   FILE *f = name ? fopen (name, "r") : NULL;

   if (!f) return 0;
   for (int i = 0; i <= n; i++) {
      if (fscanf (f, "%63s", s) != 1) { v = 0; break; }
      v = strtol (s, NULL, strncasecmp (s, "0x", 2) ? 10 : 16);
   }
   fclose (f);
   return v;
}

#define CHECK(h) if (!isOpen || (h) != HANDLE) return rbFehler

unsigned int edOpenUSB (int ifTyp, int SerialNr)
{
   if ((ifTyp != 0 && ifTyp != 301) || (SerialNr != 0 && SerialNr != 1)) return rbFehler;
   isOpen = 1;
   return HANDLE;
}

unsigned int edCloseUSB (unsigned int h)
{
   CHECK (h);
   isOpen = 0;
   return 0;
}

int edGetInputs (unsigned int h)
{
   CHECK (h);
   return (int)panel (0);
}

int edGetInput (unsigned int h, int n)
{
   CHECK (h);
   if (n < 1 || n > 16) return rbFehler;
   return (panel (0) >> (n - 1)) & 1;
}

int edGetVoltage (unsigned int h, int n)
{
   CHECK (h);
   if (n < 1 || n > 16) return rbFehler;
   return (int)panel (n);
}

unsigned int edGetOutputs (unsigned int h)
{
   CHECK (h);
   return outputs;
}

unsigned int edSetOutputs (unsigned int h, unsigned int status)
{
   CHECK (h);
   outputs = status;
   return 0;
}

unsigned int edSetOutput (unsigned int h, int n, int OnOff)
{
   CHECK (h);
   if (n < 1 || n > 32) return rbFehler;
   if (OnOff) outputs |= 1u << (n - 1); else outputs &= ~(1u << (n - 1));
   return 0;
}

unsigned int edGetActDeviceType (unsigned int h) { CHECK (h); return 301; }
unsigned int edGetActDeviceSerialNr (unsigned int h) { CHECK (h); return 1; }
unsigned int edGetActDeviceFirmwareNr (unsigned int h) { CHECK (h); return 0x01020304; }
