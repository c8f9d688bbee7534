/* Stand-in for user32.dll on Linux (not Windows code): a window and its device context are plain
   handles here, so that GpuEngine reaches its OpenGL context (opengl32.c). Under Mono an icon
   handle from Bitmap.GetHicon is a libgdiplus image, so DestroyIcon disposes of that. */
#include <stdlib.h>

int GdipDisposeImage(void *image);

void *CreateWindowEx(int ex_style, const char *cls, const char *name, int style, int x, int y, int w, int h,
                     void *parent, void *menu, void *inst, void *param)
{
    return malloc(1);
}

void *GetDC(void *hwnd) { return hwnd; }

int ReleaseDC(void *hwnd, void *dc) { return 1; }

int DestroyWindow(void *hwnd)
{
    free(hwnd);
    return 1;
}

int DestroyIcon(void *icon) { return GdipDisposeImage(icon) == 0; }
