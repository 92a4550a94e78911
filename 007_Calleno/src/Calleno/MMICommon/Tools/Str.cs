/*
 * Equality helpers over String.Compare: the two-argument forms ignore case, and the overloads with
 * a flag let the caller choose.
 */
using System;

namespace Calleno.MMICommon.Tools
{
    public class Str
    {
        public static bool Equ(string szA, string szB)                 { return (String.Compare(szA, szB, true) == 0); }
        public static bool Equ(string szA, string szB, bool bIgnoreCase){ return (String.Compare(szA, szB, bIgnoreCase) == 0); }
        public static bool NotEqu(string szA, string szB)                { return !(String.Compare(szA, szB, true) == 0); }
        public static bool NotEqu(string szA, string szB, bool bIgnoreCase) { return !(String.Compare(szA, szB, bIgnoreCase) == 0); }
    }
}
