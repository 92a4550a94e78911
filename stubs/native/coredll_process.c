/* Stand-in: coredll's CreateProcess, WaitForSingleObject, GetExitCodeProcess and CloseHandle.
 * A CE path (\DiskC\Shared\Dotnet\Tool.exe) is found under the Linux root case-insensitively, as
 * the device's file system would find it; a .exe is a .NET program and runs under mono, anything
 * else runs as it is. The command line is split into arguments the Windows way (quotes group). */
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include "ce.h"

extern char **environ;

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFF
#define INFINITE 0xFFFFFFFF
#define STILL_ACTIVE 259
#define PROCESS_TAG 0x70000000u
#define MAX_PROCS 64

typedef struct {
    HANDLE hProcess;
    HANDLE hThread;
    DWORD dwProcessId;
    DWORD dwThreadId;
} PROCESS_INFORMATION;

static struct { pid_t pid; int exited; int code; } procs[MAX_PROCS];
static pthread_mutex_t procs_lock = PTHREAD_MUTEX_INITIALIZER;

/* other handle kinds belong to other parts of the stand-in; without them the handle is unknown */
__attribute__((weak)) DWORD ce_wait_handle(HANDLE h, DWORD ms) { return WAIT_FAILED; }
__attribute__((weak)) BOOL ce_close_handle(HANDLE h) { return FALSE; }

static int find_proc(HANDLE h)
{
    uintptr_t v = (uintptr_t)h;
    int i;
    if ((v & 0xFF000000u) != PROCESS_TAG || v > 0xFFFFFFFFu)
        return -1;
    for (i = 0; i < MAX_PROCS; i++)
        if (procs[i].pid && (uintptr_t)procs[i].pid == (v & 0x00FFFFFFu))
            return i;
    return -1;
}

/* splits a Windows command line: blanks separate, double quotes group, \" is a quote */
static int split_args(const char *cmd, char **argv, int max, char *buf)
{
    int argc = 0;
    while (cmd && *cmd && argc < max) {
        int quoted = 0;
        while (*cmd == ' ' || *cmd == '\t') cmd++;
        if (!*cmd) break;
        argv[argc++] = buf;
        while (*cmd && (quoted || (*cmd != ' ' && *cmd != '\t'))) {
            if (cmd[0] == '\\' && cmd[1] == '"') { *buf++ = '"'; cmd += 2; continue; }
            if (*cmd == '"') { quoted = !quoted; cmd++; continue; }
            *buf++ = *cmd++;
        }
        *buf++ = 0;
    }
    return argc;
}

CE_API BOOL CreateProcess(const char *image, const char *cmdline, void *psaProcess, void *psaThread,
                          BOOL inherit, DWORD flags, void *env, void *curDir, void *startInfo,
                          PROCESS_INFORMATION *pi)
{
    char path[4096];
    char *argv[64];
    char *buf;
    int argc = 0, slot;
    size_t len;
    pid_t pid;

    if (!image)
        return FALSE;
    ce_path(image, path, sizeof path);
    if (access(path, F_OK) != 0)
        return FALSE;
    buf = malloc((cmdline ? strlen(cmdline) : 0) + 64);
    len = strlen(path);
    if (len > 4 && strcasecmp(path + len - 4, ".exe") == 0)
        argv[argc++] = "mono";
    argv[argc++] = path;
    argc += split_args(cmdline, argv + argc, 62 - argc, buf);
    argv[argc] = NULL;

    pthread_mutex_lock(&procs_lock);
    for (slot = 0; slot < MAX_PROCS && procs[slot].pid; slot++)
        ;
    if (slot == MAX_PROCS || posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ) != 0) {
        pthread_mutex_unlock(&procs_lock);
        free(buf);
        return FALSE;
    }
    procs[slot].pid = pid;
    procs[slot].exited = 0;
    procs[slot].code = STILL_ACTIVE;
    pthread_mutex_unlock(&procs_lock);
    free(buf);

    if (pi) {
        pi->hProcess = (HANDLE)(uintptr_t)(PROCESS_TAG | (DWORD)pid);
        pi->hThread = NULL;
        pi->dwProcessId = (DWORD)pid;
        pi->dwThreadId = 0;
    }
    return TRUE;
}

/* reaps the process if it has ended; returns whether it has */
static int poll_proc(int i)
{
    int status;
    if (!procs[i].exited && waitpid(procs[i].pid, &status, WNOHANG) == procs[i].pid) {
        procs[i].exited = 1;
        procs[i].code = WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
    }
    return procs[i].exited;
}

CE_API DWORD WaitForSingleObject(HANDLE h, DWORD ms)
{
    struct timespec step = { 0, 10 * 1000 * 1000 };
    DWORD waited = 0;
    int i;

    pthread_mutex_lock(&procs_lock);
    i = find_proc(h);
    pthread_mutex_unlock(&procs_lock);
    if (i < 0)
        return ce_wait_handle(h, ms);
    for (;;) {
        int done;
        pthread_mutex_lock(&procs_lock);
        done = poll_proc(i);
        pthread_mutex_unlock(&procs_lock);
        if (done)
            return WAIT_OBJECT_0;
        if (ms != INFINITE && waited >= ms)
            return WAIT_TIMEOUT;
        nanosleep(&step, NULL);
        waited += 10;
    }
}

CE_API BOOL GetExitCodeProcess(HANDLE h, DWORD *code)
{
    int i;
    pthread_mutex_lock(&procs_lock);
    i = find_proc(h);
    if (i >= 0) {
        poll_proc(i);
        if (code) *code = procs[i].code;
    }
    pthread_mutex_unlock(&procs_lock);
    return i >= 0;
}

CE_API BOOL CloseHandle(HANDLE h)
{
    int i;
    pthread_mutex_lock(&procs_lock);
    i = find_proc(h);
    if (i >= 0) {
        poll_proc(i);
        procs[i].pid = 0;
    }
    pthread_mutex_unlock(&procs_lock);
    return i >= 0 ? TRUE : ce_close_handle(h);
}
