/* Stand-in for cemmiapi.dll. */
#include "ce.h"
