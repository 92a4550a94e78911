/* Stand-in for fatutil.dll. */
#include "ce.h"
