// Stand-in: the listener of the kernel's events, as OCAPI.dll's NcAdvise calls it.
using System;

namespace Calleno.OpenCNC
{
    public delegate void RawCncEventHandler(IntPtr lpParam, int nEventID, int nParam);
}
