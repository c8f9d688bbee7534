/* Stand-in for kernel32.dll on Linux (not Windows code): the calls FiveM Boost makes.
   GetSystemTimes is real, from /proc/stat; power throttling is Windows' alone. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

/* Times in 100 ns units; the kernel time holds the idle time, as on Windows. */
int GetSystemTimes(int64_t *idle, int64_t *kernel, int64_t *user)
{
    unsigned long long us, ni, sy, id, io, irq, sirq;
    FILE *f = fopen("/proc/stat", "r");
    if (!f) return 0;
    int n = fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu", &us, &ni, &sy, &id, &io, &irq, &sirq);
    fclose(f);
    if (n != 7) return 0;
    int64_t k = 10000000 / sysconf(_SC_CLK_TCK);
    *idle = (id + io) * k;
    *kernel = (sy + irq + sirq + id + io) * k;
    *user = (us + ni) * k;
    return 1;
}

static unsigned int exec_state;

unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int prev = exec_state;
    exec_state = flags;
    return prev;
}

int SetProcessInformation(void *process, int info_class, void *info, int size)
{
    return 1;
}

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}
