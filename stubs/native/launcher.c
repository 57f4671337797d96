/*
 * Stand-in for Windows starting OCAPIServer.exe as a program of its own: a native
 * launcher named OCAPIServer that runs OCAPIServer.exe (beside it) in the Mono runtime.
 * Mono lists a program started as "mono OCAPIServer.exe" under the name mono-sgen, so
 * MainEntry's single-instance check sees another instance only when it runs under this name.
 */
#include <limits.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* the Mono runtime's own driver, as the mono command runs it */
int mono_main(int argc, char *argv[]);

int main(int argc, char *argv[])
{
    char szExe[PATH_MAX];
    char **args;
    ssize_t n = readlink("/proc/self/exe", szExe, sizeof(szExe) - 5);
    if (n < 0)
        return 1;
    strcpy(szExe + n, ".exe");
    args = calloc(argc + 2, sizeof(char *));
    args[0] = argv[0];
    args[1] = szExe;
    memcpy(args + 2, argv + 1, (argc - 1) * sizeof(char *));
    return mono_main(argc + 1, args);
}
