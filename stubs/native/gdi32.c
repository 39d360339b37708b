/* Stand-in for the Windows gdi32.dll functions that the program calls through P/Invoke.
   Built as libgdi32.so; Mono's own config maps gdi32.dll to libgdiplus, so each assembly that
   calls it maps it here in its .dll.config. */
#define LOGPIXELSX 88
#define LOGPIXELSY 90

/* The X server under Mono draws at 96 dots per inch, Windows' standard setting. */
int GetDeviceCaps(void *hdc, int index)
{
    (void)hdc;
    if (index == LOGPIXELSX || index == LOGPIXELSY)
        return 96;
    return 0;
}
