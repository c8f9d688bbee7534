/* Stand-in for gdi32.dll on Linux (not Windows code): the pixel format of user32.c's plain device
   context. CreateRoundRectRgn and DeleteObject are left out: the form then stays square. */

int ChoosePixelFormat(void *dc, const void *pfd) { return 1; }

int SetPixelFormat(void *dc, int format, const void *pfd) { return 1; }
