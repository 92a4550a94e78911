/* Stand-in for coredll.dll: shared helpers and the run directory. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "ce.h"

const char *ce_run_dir(void)
{
    const char *dir = getenv("CALLENO_RUN");
    return dir ? dir : "run";
}

/* resolves a CE path component by component, each matched without regard to case */
void ce_path(const char *ce, char *out, size_t size)
{
    char work[4096], *part, *save;
    size_t n;

    snprintf(work, sizeof work, "%s", ce);
    for (part = work; *part; part++)
        if (*part == '\\') *part = '/';
    snprintf(out, size, "%s", work[0] == '/' ? "" : ".");
    for (part = strtok_r(work, "/", &save); part; part = strtok_r(NULL, "/", &save)) {
        DIR *d = opendir(out[0] ? out : "/");
        struct dirent *e;
        const char *name = part;
        if (d) {
            while ((e = readdir(d)) != NULL)
                if (strcasecmp(e->d_name, part) == 0) { name = e->d_name; break; }
        }
        n = strlen(out);
        snprintf(out + n, size - n, "/%s", name);
        if (d) closedir(d);
    }
    if (!out[0]) snprintf(out, size, "/");
}
