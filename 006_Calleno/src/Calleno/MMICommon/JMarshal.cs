/*
 * Wraps the local-heap allocate, free and reallocate calls under Marshal-style names; only the
 * allocation checks its result.
 */
using System;

namespace Calleno.MMICommon
{
    public class JMarshal
    {
        public static IntPtr AllocHGlobal ( int uBytes )
        {
            IntPtr pNewMem = WinApi.LocalAlloc ( 0x40, uBytes );
            // A zero handle from the allocator is turned into an OutOfMemoryException instead of
            // being returned.
            if (pNewMem.Equals(IntPtr.Zero))
                throw new OutOfMemoryException ( );
            return pNewMem;
        }

        public static void FreeHGlobal ( IntPtr hLocal )
        {
            WinApi.LocalFree ( hLocal );
        }

        public static IntPtr ReAllocHGlobal ( IntPtr hLocal, int uBytes )
        {
            return WinApi.LocalReAlloc ( hLocal, uBytes, WinApi.LMEM_MOVEABLE );
        }
    }
}
