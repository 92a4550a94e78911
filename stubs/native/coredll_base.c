/* Stand-in for coredll.dll: shared helpers and the run directory. */
#include <stdlib.h>
#include "ce.h"

const char *ce_run_dir(void)
{
    const char *dir = getenv("CALLENO_RUN");
    return dir ? dir : "run";
}
