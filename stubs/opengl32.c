/* Stand-in for opengl32.dll on Linux (not Windows code): the wgl calls over Mesa's OSMesa, so that
   the shaders really compile and draw on Mesa's software renderer. The gl* functions come from
   libOSMesa through the link. */
#include <GL/osmesa.h>
#include <stdlib.h>

typedef struct { OSMesaContext ctx; unsigned char buf[16 * 16 * 4]; } Ctx;

void *wglCreateContext(void *dc)
{
    Ctx *c = calloc(1, sizeof *c);
    if (!c) return NULL;
    c->ctx = OSMesaCreateContextExt(OSMESA_RGBA, 24, 0, 0, NULL);
    if (!c->ctx) { free(c); return NULL; }
    return c;
}

int wglMakeCurrent(void *dc, Ctx *c)
{
    if (!c) return OSMesaMakeCurrent(NULL, NULL, 0, 0, 0);
    return OSMesaMakeCurrent(c->ctx, c->buf, GL_UNSIGNED_BYTE, 16, 16);
}

int wglDeleteContext(Ctx *c)
{
    OSMesaDestroyContext(c->ctx);
    free(c);
    return 1;
}

void *wglGetProcAddress(const char *name) { return (void *)OSMesaGetProcAddress(name); }
