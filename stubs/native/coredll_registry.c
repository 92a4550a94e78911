/* Stand-in: coredll's registry (RegOpenKeyEx .. RegSetValueExW) behind OpenNETCF.Win32.RegistryKey.
 * One store for every program and process: the text file "registry" in the run directory, locked
 * for each call. Lines: "K\t<key path>" for a key, "V\t<key path>\t<name>\t<type>\t<hex data>" for
 * a value, so a value keeps its kind (REG_SZ 1, REG_BINARY 3, REG_DWORD 4, REG_MULTI_SZ 7).
 * Names are matched without regard to case; names come in as UTF-8 (Mono's default marshalling)
 * and go out to character buffers as UTF-16. */
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <unistd.h>
#include "ce.h"

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2
#define HANDLE_BASE 0x1000u
#define MAX_HANDLES 1024

typedef struct {
    char *key;
    char *name; /* NULL for a key line */
    DWORD type;
    unsigned char *data;
    DWORD len;
} entry;

typedef struct {
    int fd;
    entry *e;
    int n, cap;
    int dirty;
} store;

static const char *roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };
static char *handles[MAX_HANDLES];
static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;

/* ---- handles: each open key is its path ---- */

static char *handle_path(DWORD h)
{
    char *p = NULL;
    if (h >= 0x80000000u && h <= 0x80000003u)
        return strdup(roots[h - 0x80000000u]);
    pthread_mutex_lock(&handles_lock);
    if (h >= HANDLE_BASE && h < HANDLE_BASE + MAX_HANDLES && handles[h - HANDLE_BASE])
        p = strdup(handles[h - HANDLE_BASE]);
    pthread_mutex_unlock(&handles_lock);
    return p;
}

static DWORD handle_new(const char *path)
{
    int i;
    pthread_mutex_lock(&handles_lock);
    for (i = 0; i < MAX_HANDLES && handles[i]; i++)
        ;
    if (i < MAX_HANDLES)
        handles[i] = strdup(path);
    pthread_mutex_unlock(&handles_lock);
    return i < MAX_HANDLES ? HANDLE_BASE + i : 0;
}

/* parent path + "\" + sub, with stray backslashes dropped */
static char *join(const char *base, const char *sub)
{
    char *out = malloc(strlen(base) + (sub ? strlen(sub) : 0) + 2);
    char *o;
    strcpy(out, base);
    o = out + strlen(out);
    while (sub && *sub) {
        while (*sub == '\\') sub++;
        if (!*sub) break;
        *o++ = '\\';
        while (*sub && *sub != '\\') *o++ = *sub++;
    }
    *o = 0;
    return out;
}

/* ---- the store file ---- */

static void add(store *s, const char *key, const char *name, DWORD type, const unsigned char *data, DWORD len)
{
    entry *e;
    if (s->n == s->cap) {
        s->cap = s->cap ? s->cap * 2 : 64;
        s->e = realloc(s->e, s->cap * sizeof(entry));
    }
    e = &s->e[s->n++];
    e->key = strdup(key);
    e->name = name ? strdup(name) : NULL;
    e->type = type;
    e->len = len;
    e->data = malloc(len ? len : 1);
    if (len) memcpy(e->data, data, len);
}

static void drop(store *s, int i)
{
    free(s->e[i].key);
    free(s->e[i].name);
    free(s->e[i].data);
    memmove(&s->e[i], &s->e[i + 1], (s->n - i - 1) * sizeof(entry));
    s->n--;
}

static int open_store(store *s, int write)
{
    char path[4096];
    FILE *f;
    char *line = NULL;
    size_t cap = 0;

    memset(s, 0, sizeof *s);
    snprintf(path, sizeof path, "%s/registry", ce_run_dir());
    s->fd = open(path, O_RDWR | O_CREAT, 0644);
    if (s->fd < 0)
        return 0;
    flock(s->fd, write ? LOCK_EX : LOCK_SH);
    f = fdopen(dup(s->fd), "r");
    while (f && getline(&line, &cap, f) > 0) {
        char *field[5];
        int k = 0;
        char *p = line;
        line[strcspn(line, "\r\n")] = 0;
        while (k < 5) {
            field[k++] = p;
            p = strchr(p, '\t');
            if (!p) break;
            *p++ = 0;
        }
        if (k == 2 && field[0][0] == 'K') {
            add(s, field[1], NULL, 0, NULL, 0);
        } else if (k == 5 && field[0][0] == 'V') {
            size_t n = strlen(field[4]) / 2, j;
            unsigned char *d = malloc(n + 1);
            for (j = 0; j < n; j++) {
                unsigned int b;
                sscanf(field[4] + 2 * j, "%2x", &b);
                d[j] = (unsigned char)b;
            }
            add(s, field[1], field[2], (DWORD)strtoul(field[3], NULL, 10), d, (DWORD)n);
            free(d);
        }
    }
    free(line);
    if (f) fclose(f);
    return 1;
}

static void close_store(store *s)
{
    int i;
    if (s->fd < 0)
        return;
    if (s->dirty) {
        FILE *f;
        if (ftruncate(s->fd, 0) == 0 && lseek(s->fd, 0, SEEK_SET) == 0 && (f = fdopen(dup(s->fd), "w"))) {
            for (i = 0; i < s->n; i++) {
                entry *e = &s->e[i];
                DWORD j;
                if (!e->name) {
                    fprintf(f, "K\t%s\n", e->key);
                    continue;
                }
                fprintf(f, "V\t%s\t%s\t%u\t", e->key, e->name, e->type);
                for (j = 0; j < e->len; j++)
                    fprintf(f, "%02x", e->data[j]);
                fputc('\n', f);
            }
            fclose(f);
        }
    }
    while (s->n)
        drop(s, s->n - 1);
    free(s->e);
    flock(s->fd, LOCK_UN);
    close(s->fd);
}

static int is_root(const char *path)
{
    int i;
    for (i = 0; i < 4; i++)
        if (strcasecmp(path, roots[i]) == 0)
            return 1;
    return 0;
}

static int find_key(store *s, const char *path)
{
    int i;
    for (i = 0; i < s->n; i++)
        if (!s->e[i].name && strcasecmp(s->e[i].key, path) == 0)
            return i;
    return -1;
}

static int key_exists(store *s, const char *path)
{
    return is_root(path) || find_key(s, path) >= 0;
}

static int find_value(store *s, const char *path, const char *name)
{
    int i;
    if (!name) name = "";
    for (i = 0; i < s->n; i++)
        if (s->e[i].name && strcasecmp(s->e[i].key, path) == 0 && strcasecmp(s->e[i].name, name) == 0)
            return i;
    return -1;
}

/* creates the key and any missing parent */
static void make_key(store *s, const char *path)
{
    char *p = strdup(path), *sep = p;
    while ((sep = strchr(sep, '\\')) != NULL) {
        *sep = 0;
        if (!key_exists(s, p)) { add(s, p, NULL, 0, NULL, 0); s->dirty = 1; }
        *sep++ = '\\';
    }
    if (!key_exists(s, p)) { add(s, p, NULL, 0, NULL, 0); s->dirty = 1; }
    free(p);
}

/* a direct subkey of path: "path\child" with no further backslash */
static const char *child_name(const char *path, const char *key)
{
    size_t n = strlen(path);
    if (strncasecmp(key, path, n) != 0 || key[n] != '\\' || strchr(key + n + 1, '\\'))
        return NULL;
    return key + n + 1;
}

/* writes a UTF-8 name into a UTF-16 buffer of *len characters; *len becomes the length */
static int put_name(const char *name, WCHAR *buf, int *len)
{
    const unsigned char *p = (const unsigned char *)name;
    int n = 0, room = len ? *len : 0;
    while (*p) {
        unsigned int c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*p++ & 0x3F) << 6; c |= *p++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *p++ & 0x3F; }
        if (c >= 0x10000) {
            if (buf && n + 1 < room) { buf[n] = 0xD800 + ((c - 0x10000) >> 10); buf[n + 1] = 0xDC00 + ((c - 0x10000) & 0x3FF); }
            n += 2;
        } else {
            if (buf && n < room) buf[n] = (WCHAR)c;
            n++;
        }
    }
    if (n >= room) {
        if (len) *len = n + 1;
        return ERROR_MORE_DATA;
    }
    if (buf) buf[n] = 0;
    *len = n;
    return ERROR_SUCCESS;
}

/* ---- the API ---- */

CE_API int RegOpenKeyEx(DWORD hKey, const char *sub, int options, int sam, DWORD *result)
{
    store s;
    char *base = handle_path(hKey), *path;
    int rc = ERROR_FILE_NOT_FOUND;
    if (!base) return ERROR_INVALID_HANDLE;
    path = join(base, sub);
    if (open_store(&s, 0)) {
        if (key_exists(&s, path)) {
            *result = handle_new(path);
            rc = *result ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
        }
        close_store(&s);
    }
    free(base);
    free(path);
    return rc;
}

CE_API int RegCreateKeyEx(DWORD hKey, const char *sub, int reserved, const char *cls, int options, int sam,
                          void *security, DWORD *result, DWORD *disposition)
{
    store s;
    char *base = handle_path(hKey), *path;
    int rc = ERROR_INVALID_PARAMETER;
    if (!base) return ERROR_INVALID_HANDLE;
    path = join(base, sub);
    if (open_store(&s, 1)) {
        int existed = key_exists(&s, path);
        make_key(&s, path);
        close_store(&s);
        *result = handle_new(path);
        if (disposition) *disposition = existed ? REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY;
        rc = *result ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
    }
    free(base);
    free(path);
    return rc;
}

CE_API int RegCloseKey(DWORD hKey)
{
    if (hKey >= 0x80000000u && hKey <= 0x80000003u)
        return ERROR_SUCCESS;
    if (hKey < HANDLE_BASE || hKey >= HANDLE_BASE + MAX_HANDLES)
        return ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&handles_lock);
    free(handles[hKey - HANDLE_BASE]);
    handles[hKey - HANDLE_BASE] = NULL;
    pthread_mutex_unlock(&handles_lock);
    return ERROR_SUCCESS;
}

CE_API int RegFlushKey(DWORD hKey)
{
    char *base = handle_path(hKey);
    free(base);
    return base ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

/* deletes the key with its subkeys and values, as CE's RegDeleteKey does */
CE_API int RegDeleteKey(DWORD hKey, const char *sub)
{
    store s;
    char *base = handle_path(hKey), *path;
    int rc = ERROR_FILE_NOT_FOUND, i;
    size_t n;
    if (!base) return ERROR_INVALID_HANDLE;
    path = join(base, sub);
    n = strlen(path);
    if (!is_root(path) && open_store(&s, 1)) {
        if (find_key(&s, path) >= 0) {
            for (i = s.n - 1; i >= 0; i--)
                if (strncasecmp(s.e[i].key, path, n) == 0 && (s.e[i].key[n] == 0 || s.e[i].key[n] == '\\'))
                    drop(&s, i);
            s.dirty = 1;
            rc = ERROR_SUCCESS;
        }
        close_store(&s);
    }
    free(base);
    free(path);
    return rc;
}

CE_API int RegDeleteValue(DWORD hKey, const char *name)
{
    store s;
    char *path = handle_path(hKey);
    int rc = ERROR_INVALID_PARAMETER, i;
    if (!path) return ERROR_INVALID_HANDLE;
    if (open_store(&s, 1)) {
        if ((i = find_value(&s, path, name)) >= 0) {
            drop(&s, i);
            s.dirty = 1;
            rc = ERROR_SUCCESS;
        }
        close_store(&s);
    }
    free(path);
    return rc;
}

CE_API int RegEnumKeyEx(DWORD hKey, int index, WCHAR *name, int *nameLen, int reserved, void *cls, int clsLen, int lastWrite)
{
    store s;
    char *path = handle_path(hKey);
    int rc = ERROR_NO_MORE_ITEMS, i, k = 0;
    if (!path) return ERROR_INVALID_HANDLE;
    if (open_store(&s, 0)) {
        for (i = 0; i < s.n; i++) {
            const char *c = s.e[i].name ? NULL : child_name(path, s.e[i].key);
            if (c && k++ == index) { rc = put_name(c, name, nameLen); break; }
        }
        close_store(&s);
    }
    free(path);
    return rc;
}

CE_API int RegEnumValue(DWORD hKey, int index, WCHAR *name, int *nameLen, int reserved, DWORD *type, unsigned char *data, DWORD *dataLen)
{
    store s;
    char *path = handle_path(hKey);
    int rc = ERROR_NO_MORE_ITEMS, i, k = 0;
    if (!path) return ERROR_INVALID_HANDLE;
    if (open_store(&s, 0)) {
        for (i = 0; i < s.n; i++) {
            entry *e = &s.e[i];
            if (e->name && strcasecmp(e->key, path) == 0 && k++ == index) {
                rc = put_name(e->name, name, nameLen);
                if (type) *type = e->type;
                if (dataLen) {
                    if (data && *dataLen >= e->len) memcpy(data, e->data, e->len);
                    else if (data && rc == ERROR_SUCCESS) rc = ERROR_MORE_DATA;
                    *dataLen = e->len;
                }
                break;
            }
        }
        close_store(&s);
    }
    free(path);
    return rc;
}

CE_API int RegQueryInfoKey(DWORD hKey, WCHAR *cls, int *clsLen, int reserved, int *subKeys, int *maxSubKeyLen,
                           int *maxClassLen, int *values, int *maxValueNameLen, int *maxValueLen, int security, int lastWrite)
{
    store s;
    char *path = handle_path(hKey);
    int i, nk = 0, nv = 0, mk = 0, mn = 0, ml = 0;
    if (!path) return ERROR_INVALID_HANDLE;
    if (!open_store(&s, 0)) { free(path); return ERROR_FILE_NOT_FOUND; }
    for (i = 0; i < s.n; i++) {
        entry *e = &s.e[i];
        const char *c;
        if (e->name) {
            if (strcasecmp(e->key, path) == 0) {
                nv++;
                if ((int)strlen(e->name) > mn) mn = strlen(e->name);
                if ((int)e->len > ml) ml = e->len;
            }
        } else if ((c = child_name(path, e->key)) != NULL) {
            nk++;
            if ((int)strlen(c) > mk) mk = strlen(c);
        }
    }
    close_store(&s);
    free(path);
    if (cls && clsLen && *clsLen > 0) cls[0] = 0;
    if (clsLen) *clsLen = 0;
    if (subKeys) *subKeys = nk;
    if (maxSubKeyLen) *maxSubKeyLen = mk;
    if (maxClassLen) *maxClassLen = 0;
    if (values) *values = nv;
    if (maxValueNameLen) *maxValueNameLen = mn;
    if (maxValueLen) *maxValueLen = ml;
    return ERROR_SUCCESS;
}

/* with no buffer only the type and the size come back; a missing value is ERROR_INVALID_PARAMETER */
CE_API int RegQueryValueEx(DWORD hKey, const char *name, int reserved, DWORD *type, unsigned char *data, DWORD *dataLen)
{
    store s;
    char *path = handle_path(hKey);
    int rc = ERROR_INVALID_PARAMETER, i;
    if (!path) return ERROR_INVALID_HANDLE;
    if (open_store(&s, 0)) {
        if ((i = find_value(&s, path, name)) >= 0) {
            entry *e = &s.e[i];
            rc = ERROR_SUCCESS;
            if (type) *type = e->type;
            if (data && dataLen && *dataLen < e->len) rc = ERROR_MORE_DATA;
            else if (data) memcpy(data, e->data, e->len);
            if (dataLen) *dataLen = e->len;
        }
        close_store(&s);
    }
    free(path);
    return rc;
}

CE_API int RegSetValueExW(DWORD hKey, const char *name, int reserved, DWORD type, const unsigned char *data, DWORD dataLen)
{
    store s;
    char *path = handle_path(hKey);
    int rc = ERROR_FILE_NOT_FOUND, i;
    if (!path) return ERROR_INVALID_HANDLE;
    if (name && strpbrk(name, "\t\n")) { free(path); return ERROR_INVALID_PARAMETER; }
    if (open_store(&s, 1)) {
        if (key_exists(&s, path)) {
            DWORD len = data ? dataLen : 0;
            if ((i = find_value(&s, path, name)) >= 0) {
                entry *e = &s.e[i];
                e->type = type;
                e->data = realloc(e->data, len ? len : 1);
                if (len) memcpy(e->data, data, len);
                e->len = len;
            } else
                add(&s, path, name ? name : "", type, data, len);
            s.dirty = 1;
            rc = ERROR_SUCCESS;
        }
        close_store(&s);
    }
    free(path);
    return rc;
}
