/* Stand-in for the Windows user32.dll functions that the program calls through P/Invoke.
   Built as libuser32.so beside the assemblies; Mono finds it for DllImport("user32.dll"). */
#include <stdint.h>

/* The screen's device context: any non-zero handle, gdi32's GetDeviceCaps accepts it. */
void *GetDC(void *hwnd)
{
    (void)hwnd;
    return (void *)1;
}

int SetProcessDPIAware(void)
{
    return 1;
}
