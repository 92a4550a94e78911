/*
 * Case-aware string equality helpers built on string.Compare; the extension form and the
 * two-argument NotEqu ignore case.
 */
namespace Calleno.MMICommon.Tools
{
    public static class Str
    {
        static public bool Equ(this string szA, string szB)
        {
            // Null is handled by string.Compare: two nulls count as equal, while null and any
            // string do not.
            return (string.Compare(szA, szB, true) == 0);
        }
        
        static public bool Equ(string szA, string szB, bool bIgnoreCase)
        {
            return (string.Compare(szA, szB, bIgnoreCase) == 0);
        }

        static public bool NotEqu(string szA, string szB)
        {
            return !(string.Compare(szA, szB, true) == 0);
        }
        static public bool NotEqu(string szA, string szB, bool bIgnoreCase)
        {
            return !(string.Compare(szA, szB, bIgnoreCase) == 0);
        }
    }
}
