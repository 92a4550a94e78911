using System;

namespace Calleno.MMICommon.Tools
{
    public class Str
    {
        // 二字串是否相同 ( 忽略大小寫 )
        public static bool Equ(string szA, string szB)
        {
            // A compare result of zero means equal; null equals null and sorts before any string,
            // so null and "" count as different.
            return (0 == String.Compare(szA, szB, true));
        }//public static bool Equ(string szA, string szB)

        // 二字串是否相同 ( 可否決定要不要忽略大小寫 )
        public static bool Equ(string szA, string szB, bool bIgnoreCase)
        {
            return (0 == String.Compare(szA, szB, bIgnoreCase));
        }//public static bool Equ(string szA, string szB, bool bIgnoreCase)

        // 二字串是否不相同 ( 忽略大小寫 )
        public static bool NotEqu(string szA, string szB)
        {
            // Exact negation of Equ, with the same null handling.
            return (0 != String.Compare(szA, szB, true));
        }//public static bool NotEqu(string szA, string szB)

        // 二字串是否不相同 ( 可否決定要不要忽略大小寫 )
        public static bool NotEqu(string szA, string szB, bool bIgnoreCase)
        {
            return (0 != String.Compare(szA, szB, bIgnoreCase));
        }//public static bool NotEqu(string szA, string szB, bool bIgnoreCase)
    }//public class Str
}
