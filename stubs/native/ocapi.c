/* Stand-in for ocapi.dll, the controller kernel's local API (ordinals #402 #39 #40 #91, mapped by name in dllmap.config).
 * OCAPILocalInit: starts the event source, a FIFO "ocapi_event" in the run directory: each line "<eventID> <param>"
 *   written to it is raised as a kernel event (e.g. echo "1001 7" > run/ocapi_event).
 * NcAdvise / NcUnadvise: keep and drop the event listeners; NcFireEvent raises an event to all of them (for tests).
 * KrnlAPI: the kernel's request handler. This one answers every request with int32 dwCode, int32 status (0)
 *   and then as much of the input as fits, and returns the status. */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "ce.h"

typedef void (*RawCncEventHandler)(void *lpParam, int32_t nEventID, int32_t nParam);

#define MAX_LISTENERS 64
static struct { RawCncEventHandler fn; void *link; } listeners[MAX_LISTENERS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

CE_API int32_t NcAdvise(RawCncEventHandler fn, void *link, int32_t *cookie)
{
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_LISTENERS && listeners[i].fn; i++) ;
    if (i < MAX_LISTENERS) { listeners[i].fn = fn; listeners[i].link = link; *cookie = i + 1; }
    pthread_mutex_unlock(&lock);
    return i < MAX_LISTENERS ? 0 : -1;
}

CE_API int32_t NcUnadvise(int32_t cookie)
{
    if (cookie < 1 || cookie > MAX_LISTENERS) return -1;
    pthread_mutex_lock(&lock);
    listeners[cookie - 1].fn = NULL;
    pthread_mutex_unlock(&lock);
    return 0;
}

CE_API void NcFireEvent(int32_t nEventID, int32_t nParam)
{
    int i, n = 0;
    RawCncEventHandler fn[MAX_LISTENERS];
    void *link[MAX_LISTENERS];
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_LISTENERS; i++)
        if (listeners[i].fn) { fn[n] = listeners[i].fn; link[n++] = listeners[i].link; }
    pthread_mutex_unlock(&lock);
    for (i = 0; i < n; i++) fn[i](link[i], nEventID, nParam);
}

static void *event_source(void *path)
{
    char line[128];
    int id, param;
    for (;;) {
        FILE *f = fopen((const char *)path, "r"); /* blocks until a writer opens the FIFO */
        if (!f) return NULL;
        while (fgets(line, sizeof line, f))
            if (sscanf(line, "%d %d", &id, &param) == 2) NcFireEvent(id, param);
        fclose(f);
    }
}

CE_API void OCAPILocalInit(void)
{
    static char path[4096];
    static pthread_t thread;
    const char *dir = getenv("CALLENO_RUN");
    if (path[0]) return;
    snprintf(path, sizeof path, "%s/ocapi_event", dir ? dir : "run");
    if (mkfifo(path, 0666) != 0 && errno != EEXIST) return;
    pthread_create(&thread, NULL, event_source, path);
    pthread_detach(thread);
}

CE_API int32_t KrnlAPI(int32_t dwCode, const uint8_t *pIn, int32_t dwSizeIn, uint8_t *pOut, int32_t dwSizeOut)
{
    int32_t status = 0, n;
    if (dwSizeOut < 8) return -1;
    memcpy(pOut, &dwCode, 4);
    memcpy(pOut + 4, &status, 4);
    n = dwSizeIn < dwSizeOut - 8 ? dwSizeIn : dwSizeOut - 8;
    if (n > 0) memcpy(pOut + 8, pIn, n);
    return status;
}
