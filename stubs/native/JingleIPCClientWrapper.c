/* Stand-in for JingleIPCClientWrapper.dll, whose RunAppWithAdminPrivilege_ asks a privileged
   service to start a program. Here the program is started directly with the rights of the caller,
   and the call waits for it and returns its exit code (-1 when it can't be started). The caller
   doubles the backslashes of its paths; they are undone, and the program's path gets '/' for '\'.
   The argument string is split at spaces. A .exe is run by the Mono runtime that runs the caller.
   Built as libJingleIPCClientWrapper.so beside the assemblies. */
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/wait.h>

static void undouble(char *s)
{
    char *out = s;
    for (; *s; s++, out++) {
        *out = *s;
        if (s[0] == '\\' && s[1] == '\\')
            s++;
    }
    *out = 0;
}

int RunAppWithAdminPrivilege_(const char *szExe, const char *szArg)
{
    char *exe = strdup(szExe), *arg = strdup(szArg ? szArg : "");
    char runtime[4096];
    char *argv[256];
    int argc = 0, status;
    size_t len;
    pid_t pid;

    undouble(exe);
    undouble(arg);
    for (char *p = exe; *p; p++)
        if (*p == '\\')
            *p = '/';
    len = strlen(exe);
    ssize_t n = readlink("/proc/self/exe", runtime, sizeof(runtime) - 1);
    if (len > 4 && strcasecmp(exe + len - 4, ".exe") == 0 && n > 0) {
        runtime[n] = 0;
        argv[argc++] = runtime;
    }
    argv[argc++] = exe;
    for (char *tok = strtok(arg, " "); tok && argc < 255; tok = strtok(NULL, " "))
        argv[argc++] = tok;
    argv[argc] = NULL;

    pid = fork();
    if (pid == 0) {
        execv(argv[0], argv);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, &status, 0) < 0 || !WIFEXITED(status) || WEXITSTATUS(status) == 127) {
        free(exe);
        free(arg);
        return -1;
    }
    free(exe);
    free(arg);
    return WEXITSTATUS(status);
}
