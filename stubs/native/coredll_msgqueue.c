/* Stand-in: coredll's point-to-point message queues (CreateMsgQueue, ReadMsgQueue, WriteMsgQueue,
 * CloseMsgQueue). A named queue is a file under <run dir>/.msgqueue mapped into every process that
 * opens it: a ring of messages guarded by a process-shared mutex and condition variable, so a
 * writer in one program is read by another. Each handle holds a shared flock on the file; the first
 * opener after all handles are gone (or their processes ended) starts the queue afresh, as CE drops
 * a queue with its last handle. An unnamed queue lives in this process only. Errors are left in
 * errno as the CE error code, where Mono's SetLastError picks them up. */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "ce.h"

#define INFINITE 0xFFFFFFFF
#define MSGQUEUE_ALLOW_BROKEN 0x2
#define ERROR_INVALID_HANDLE 6
#define ERROR_OUTOFMEMORY 14
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_PIPE_NOT_CONNECTED 233
#define ERROR_TIMEOUT 1460
#define QUEUE_TAG 0x4D000000u
#define MAX_QUEUES 256
#define QUEUE_MAGIC 0x5150324Du
#define UNLIMITED_BYTES (1u << 20) /* ring size of a queue without a message limit */

typedef struct {
    DWORD dwSize;
    DWORD dwFlags;
    DWORD dwMaxMessages;
    DWORD cbMaxMessage;
    BOOL bReadAccess;
} MSGQUEUEOPTIONS;

/* the part shared by all processes; the ring of [len][flags][bytes] records follows it */
struct queue {
    uint32_t magic, flags, max_msgs, max_msg, capacity;
    uint32_t head, used, count, readers, writers;
    pthread_mutex_t lock;
    pthread_cond_t changed;
};
#define RING(q) ((unsigned char *)(q) + sizeof(struct queue))

struct handle {
    struct queue *q;
    size_t maplen;
    int fd, read, closed, busy;
};

static struct handle *handles[MAX_QUEUES];
static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;

static void init_queue(struct queue *q, const MSGQUEUEOPTIONS *o, uint32_t capacity)
{
    pthread_mutexattr_t ma;
    pthread_condattr_t ca;

    memset(q, 0, sizeof *q);
    q->flags = o->dwFlags;
    q->max_msgs = o->dwMaxMessages;
    q->max_msg = o->cbMaxMessage;
    q->capacity = capacity;
    pthread_mutexattr_init(&ma);
    pthread_mutexattr_setpshared(&ma, PTHREAD_PROCESS_SHARED);
    pthread_mutex_init(&q->lock, &ma);
    pthread_condattr_init(&ca);
    pthread_condattr_setpshared(&ca, PTHREAD_PROCESS_SHARED);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&q->changed, &ca);
    q->magic = QUEUE_MAGIC;
}

/* <run dir>/.msgqueue/<name>, with characters other than letters, digits, '-' and '_' as %XXXX */
static void queue_path(const WCHAR *name, char *path, size_t size, const char *suffix)
{
    size_t n;
    mkdir(ce_run_dir(), 0777);
    n = (size_t)snprintf(path, size, "%s/.msgqueue", ce_run_dir());
    mkdir(path, 0777);
    n += (size_t)snprintf(path + n, size - n, "/");
    for (; *name && n + 8 < size; name++) {
        WCHAR c = *name;
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_')
            path[n++] = (char)c;
        else
            n += (size_t)snprintf(path + n, size - n, "%%%04X", c);
    }
    snprintf(path + n, size - n, "%s", suffix);
}

/* maps the named queue, creating or restarting it when no handle has it open */
static struct queue *open_named(const WCHAR *name, const MSGQUEUEOPTIONS *o, uint32_t capacity,
                                int *fd_out, size_t *len_out, int *existed)
{
    char path[4096], guard_path[4096];
    int fd, guard;
    struct stat st;
    size_t len = 0;
    struct queue *q = MAP_FAILED;

    queue_path(name, path, sizeof path, "");
    queue_path(name, guard_path, sizeof guard_path, ".lock");
    guard = open(guard_path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (guard < 0)
        return NULL;
    flock(guard, LOCK_EX); /* one opener at a time decides whether the queue is new */
    fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd >= 0) {
        *existed = flock(fd, LOCK_EX | LOCK_NB) != 0;
        if (!*existed) {
            len = sizeof(struct queue) + capacity;
            if (ftruncate(fd, 0) == 0 && ftruncate(fd, (off_t)len) == 0)
                q = mmap(NULL, len, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
            if (q != MAP_FAILED)
                init_queue(q, o, capacity);
        } else if (fstat(fd, &st) == 0 && (size_t)st.st_size > sizeof(struct queue)) {
            len = (size_t)st.st_size;
            q = mmap(NULL, len, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
        }
        flock(fd, LOCK_SH); /* held while the handle is open */
        if (q != MAP_FAILED && q->magic != QUEUE_MAGIC) {
            munmap(q, len);
            q = MAP_FAILED;
        }
        if (q == MAP_FAILED)
            close(fd);
    }
    flock(guard, LOCK_UN);
    close(guard);
    if (q == MAP_FAILED)
        return NULL;
    *fd_out = fd;
    *len_out = len;
    return q;
}

CE_API HANDLE CreateMsgQueue(const WCHAR *name, const MSGQUEUEOPTIONS *o)
{
    struct handle *h;
    struct queue *q;
    uint32_t capacity;
    size_t len;
    int fd = -1, existed = 0, slot;

    if (!o || o->dwSize < sizeof *o || o->cbMaxMessage == 0) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    capacity = o->dwMaxMessages ? o->dwMaxMessages * (8 + o->cbMaxMessage) : UNLIMITED_BYTES + 8 + o->cbMaxMessage;
    len = sizeof(struct queue) + capacity;
    if (name && *name) {
        q = open_named(name, o, capacity, &fd, &len, &existed);
    } else {
        q = mmap(NULL, len, PROT_READ | PROT_WRITE, MAP_SHARED | MAP_ANONYMOUS, -1, 0);
        if (q == MAP_FAILED)
            q = NULL;
        else
            init_queue(q, o, capacity);
    }
    h = q ? calloc(1, sizeof *h) : NULL;
    pthread_mutex_lock(&handles_lock);
    for (slot = 0; slot < MAX_QUEUES && handles[slot]; slot++)
        ;
    if (!h || slot == MAX_QUEUES) {
        pthread_mutex_unlock(&handles_lock);
        if (q)
            munmap(q, len);
        if (fd >= 0)
            close(fd);
        free(h);
        errno = ERROR_OUTOFMEMORY;
        return NULL;
    }
    h->q = q;
    h->maplen = len;
    h->fd = fd;
    h->read = o->bReadAccess != 0;
    handles[slot] = h;
    pthread_mutex_unlock(&handles_lock);

    pthread_mutex_lock(&q->lock);
    if (h->read)
        q->readers++;
    else
        q->writers++;
    pthread_cond_broadcast(&q->changed);
    pthread_mutex_unlock(&q->lock);
    errno = existed ? ERROR_ALREADY_EXISTS : 0;
    return (HANDLE)(uintptr_t)(QUEUE_TAG | (DWORD)slot);
}

static void release(struct handle *h)
{
    munmap(h->q, h->maplen);
    if (h->fd >= 0)
        close(h->fd); /* drops the handle's flock */
    free(h);
}

/* the open handle behind h, marked busy so that a Close from another thread waits to free it */
static struct handle *take(HANDLE hq)
{
    uintptr_t v = (uintptr_t)hq;
    struct handle *h = NULL;

    pthread_mutex_lock(&handles_lock);
    if ((v & 0xFFFFFF00u) == QUEUE_TAG && v <= 0xFFFFFFFFu && (h = handles[v & 0xFF]) != NULL && !h->closed)
        h->busy++;
    else
        h = NULL;
    pthread_mutex_unlock(&handles_lock);
    return h;
}

static void give_back(struct handle *h)
{
    int last;
    pthread_mutex_lock(&handles_lock);
    last = --h->busy == 0 && h->closed;
    pthread_mutex_unlock(&handles_lock);
    if (last)
        release(h);
}

/* waits on the queue's condition until ms have passed since start; returns 0 on timeout */
static int wait_changed(struct queue *q, DWORD ms, const struct timespec *start)
{
    struct timespec until = *start;
    if (ms == INFINITE) {
        pthread_cond_wait(&q->changed, &q->lock);
        return 1;
    }
    until.tv_sec += ms / 1000;
    until.tv_nsec += (long)(ms % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000;
    }
    return pthread_cond_timedwait(&q->changed, &q->lock, &until) != ETIMEDOUT;
}

static uint32_t ring_part(struct queue *q, uint32_t at, uint32_t n)
{
    return q->capacity - at < n ? q->capacity - at : n;
}

static void ring_get(struct queue *q, uint32_t at, void *to, uint32_t n)
{
    uint32_t first = ring_part(q, at, n);
    memcpy(to, RING(q) + at, first);
    memcpy((char *)to + first, RING(q), n - first);
}

static void ring_put(struct queue *q, uint32_t at, const void *from, uint32_t n)
{
    uint32_t first = ring_part(q, at, n);
    memcpy(RING(q) + at, from, first);
    memcpy(RING(q), (const char *)from + first, n - first);
}

CE_API BOOL ReadMsgQueue(HANDLE hq, void *buf, DWORD size, DWORD *read, DWORD ms, DWORD *flags)
{
    struct handle *h = take(hq);
    struct queue *q;
    struct timespec start;
    uint32_t rec[2];
    int err = 0;

    if (!h || !h->read) {
        if (h)
            give_back(h);
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    q = h->q;
    clock_gettime(CLOCK_MONOTONIC, &start);
    pthread_mutex_lock(&q->lock);
    for (;;) {
        if (h->closed)
            err = ERROR_INVALID_HANDLE;
        else if (q->count > 0)
            break;
        else if (q->writers == 0 && !(q->flags & MSGQUEUE_ALLOW_BROKEN))
            err = ERROR_PIPE_NOT_CONNECTED;
        else if (ms == 0 || !wait_changed(q, ms, &start))
            err = ERROR_TIMEOUT;
        if (err)
            break;
    }
    if (!err) {
        /* the message leaves the queue; one larger than the buffer is lost, as on CE */
        ring_get(q, q->head, rec, sizeof rec);
        if (rec[0] <= size)
            ring_get(q, (q->head + 8) % q->capacity, buf, rec[0]);
        else
            err = ERROR_INSUFFICIENT_BUFFER;
        q->head = (q->head + 8 + rec[0]) % q->capacity;
        q->used -= 8 + rec[0];
        q->count--;
        if (read)
            *read = rec[0];
        if (flags)
            *flags = rec[1];
        pthread_cond_broadcast(&q->changed);
    }
    pthread_mutex_unlock(&q->lock);
    give_back(h);
    errno = err;
    return err == 0;
}

CE_API BOOL WriteMsgQueue(HANDLE hq, const void *buf, DWORD size, DWORD ms, DWORD flags)
{
    struct handle *h = take(hq);
    struct queue *q;
    struct timespec start;
    uint32_t rec[2];
    int err = 0;

    if (!h || h->read) {
        if (h)
            give_back(h);
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    q = h->q;
    if (size > q->max_msg) {
        give_back(h);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return FALSE;
    }
    clock_gettime(CLOCK_MONOTONIC, &start);
    pthread_mutex_lock(&q->lock);
    for (;;) {
        if (h->closed)
            err = ERROR_INVALID_HANDLE;
        else if (q->readers == 0 && !(q->flags & MSGQUEUE_ALLOW_BROKEN))
            err = ERROR_PIPE_NOT_CONNECTED;
        else if (q->used + 8 + size <= q->capacity && (q->max_msgs == 0 || q->count < q->max_msgs))
            break;
        else if (ms == 0 || !wait_changed(q, ms, &start))
            err = ERROR_TIMEOUT;
        if (err)
            break;
    }
    if (!err) {
        uint32_t at = (q->head + q->used) % q->capacity;
        rec[0] = size;
        rec[1] = flags;
        ring_put(q, at, rec, sizeof rec);
        ring_put(q, (at + 8) % q->capacity, buf, size);
        q->used += 8 + size;
        q->count++;
        pthread_cond_broadcast(&q->changed);
    }
    pthread_mutex_unlock(&q->lock);
    give_back(h);
    errno = err;
    return err == 0;
}

/* wakes this handle's waiting reads and writes (they fail with ERROR_INVALID_HANDLE) and frees it
 * once the last of them is done */
CE_API BOOL CloseMsgQueue(HANDLE hq)
{
    struct handle *h = take(hq);
    struct queue *q;

    if (!h) {
        errno = ERROR_INVALID_HANDLE;
        return FALSE;
    }
    q = h->q;
    pthread_mutex_lock(&handles_lock);
    h->closed = 1;
    handles[(uintptr_t)hq & 0xFF] = NULL;
    pthread_mutex_unlock(&handles_lock);
    pthread_mutex_lock(&q->lock);
    if (h->read)
        q->readers--;
    else
        q->writers--;
    pthread_cond_broadcast(&q->changed);
    pthread_mutex_unlock(&q->lock);
    give_back(h);
    return TRUE;
}
