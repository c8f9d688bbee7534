/* Stand-in for powrprof.dll on Linux (not Windows code): there are no power plans here, so the active
   scheme is a GUID kept in ~/.config/powrprof-scheme; Balanced while there is no file. */
#include <stdio.h>
#include <stdlib.h>

typedef struct { unsigned int d1; unsigned short d2, d3; unsigned char d4[8]; } GUID;

static const char *path(void)
{
    static char p[4096];
    snprintf(p, sizeof p, "%s/.config/powrprof-scheme", getenv("HOME") ? getenv("HOME") : ".");
    return p;
}

unsigned int PowerGetActiveScheme(void *root, GUID **out)
{
    char s[64] = "381b4222-f694-41f0-9685-ff5bb260df2e";
    FILE *f = fopen(path(), "r");
    if (f) { if (!fgets(s, sizeof s, f)) s[0] = 0; fclose(f); }
    GUID *g = calloc(1, sizeof *g);
    if (!g) return 8;
    unsigned char *b = g->d4;
    if (sscanf(s, "%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx", &g->d1, &g->d2, &g->d3,
               &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]) != 11) { free(g); return 13; }
    *out = g;
    return 0;
}

unsigned int PowerSetActiveScheme(void *root, const GUID *g)
{
    FILE *f = fopen(path(), "w");
    if (!f) return 5;
    const unsigned char *b = g->d4;
    fprintf(f, "%08x-%04hx-%04hx-%02x%02x-%02x%02x%02x%02x%02x%02x\n", g->d1, g->d2, g->d3,
            b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7]);
    fclose(f);
    return 0;
}
