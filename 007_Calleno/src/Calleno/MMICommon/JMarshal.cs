using System;

namespace Calleno.MMICommon
{
    /// <summary>
    ///  A class built to ease the wrapping up the Win32 APIs that are not supported by .NET framework 
    ///  without the need for implementing 'unsafe' code.
    /// </summary>
    public class JMarshal
    {
        /// <summary>
        ///  Allocates a specified number of bytes from the Shared Heap of Windows CE.
        /// </summary>
        /// <param name="uBytes">The specified number of bytes.</param>
        /// <returns>Handle of the allocated bytes.</returns>
        /// <exception cref="System.OutOfMemoryException">hLocal is IntPtr.Zero</exception>        
        public static IntPtr AllocHGlobal(int uBytes)
        {
            // LMEM_FIXED makes the returned handle a usable pointer, and LMEM_ZEROINIT zero-fills
            // the block. A failed allocation throws here instead of returning IntPtr.Zero.
            IntPtr hLocal = WinApi.LocalAlloc(WinApi.LMEM_FIXED | WinApi.LMEM_ZEROINIT, uBytes);
            if (hLocal.Equals(IntPtr.Zero)) throw new System.OutOfMemoryException();
            return hLocal;
        }
        /// <summary>
        ///  Frees an allocated memory from the Shared Heap of Windows CE.
        /// </summary>
        /// <param name="hLocal">Handle of the memory.</param>
        public static void FreeHGlobal(IntPtr hLocal)
        {
           // Pass only handles obtained from AllocHGlobal or ReAllocHGlobal.
           WinApi.LocalFree(hLocal);
        }
        /// <summary>
        ///  Reallocates a memory block to a specified number of bytes.
        /// </summary>
        /// <param name="uBytes">The specified number of bytes.</param>
        /// <returns>Handle of the reallocated bytes.</returns>
        public static IntPtr ReAllocHGlobal(IntPtr hLocal, int uBytes)
        {
            // LMEM_MOVEABLE lets the block move, so only the returned handle is valid afterwards.
            // On failure this returns IntPtr.Zero without throwing, and the old block stays
            // allocated.
            return WinApi.LocalReAlloc(hLocal, uBytes, WinApi.LMEM_MOVEABLE);
        }        
    }
}
