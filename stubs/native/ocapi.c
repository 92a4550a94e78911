/* Stand-in for ocapi.dll. */
#include "ce.h"
