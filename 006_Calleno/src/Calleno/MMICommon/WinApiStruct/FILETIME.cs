/*
 * Holds a file time as two signed 32-bit halves, low part first.
 */
using System.Runtime.InteropServices;
//*****************************
//* FILETIME
//*****************************
namespace Calleno.MMICommon.WinApiStruct
{
    public struct FILETIME
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    }
}
