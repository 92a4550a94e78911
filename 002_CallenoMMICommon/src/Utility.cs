using System;
using System.Text;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Number and string parsing, name encodings and resource file reading for the MMI.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// How the characters of a file name are encoded: plain ASCII, bytes of the ANSI code
        /// page or of UTF-8 (one byte a character), or already Unicode.
        /// </summary>
        public enum EStrEncodeType
        {
            TYPE_ASCII,
            TYPE_ANSI,
            TYPE_UTF8,
            TYPE_UNICODE
        }

        /// <summary>
        /// Decimal integer with an optional sign and no white space, e.g. "-12" gives -12; null or
        /// "" gives 0 (OB_Extension's colour pass ends at a slot with no axis that way). Anything
        /// else throws FormatException, as int.Parse does.
        /// </summary>
        public static int FastIntParse(string szValue)
        {
            if (szValue == null || szValue.Length == 0)
                return 0;
            int nStart = (szValue[0] == '-' || szValue[0] == '+') ? 1 : 0;
            if (nStart == szValue.Length)
                throw new FormatException("No digit in \"" + szValue + "\"");
            long nValue = 0;
            for (int i = nStart; i < szValue.Length; i++)
            {
                char c = szValue[i];
                if (c < '0' || c > '9')
                    throw new FormatException("Not a number: \"" + szValue + "\"");
                nValue = nValue * 10 + (c - '0');
                if (nValue > (long)int.MaxValue + 1)
                    throw new OverflowException(szValue);
            }
            if (szValue[0] == '-')
                nValue = -nValue;
            return checked((int)nValue);
        }

        public static int IntParse(string szValue)
        {
            return FastIntParse(szValue);
        }

        /// <summary>
        /// The value of one decimal digit, e.g. '7' gives 7.
        /// </summary>
        public static int IntParse(char cDigit)
        {
            if (cDigit < '0' || cDigit > '9')
                throw new FormatException("Not a digit: '" + cDigit + "'");
            return cDigit - '0';
        }

        public static int IntParseWithTrim(string szValue)
        {
            return FastIntParse(szValue.Trim());
        }

        /// <summary>
        /// True for a decimal number with an optional sign and point, e.g. "-2", "10.5", ".5".
        /// </summary>
        public static bool isNumber(string szValue)
        {
            if (szValue == null)
                return false;
            int nStart = (szValue.Length > 0 && (szValue[0] == '-' || szValue[0] == '+')) ? 1 : 0;
            bool bDigit = false;
            bool bPoint = false;
            for (int i = nStart; i < szValue.Length; i++)
            {
                char c = szValue[i];
                if (c >= '0' && c <= '9')
                    bDigit = true;
                else if (c == '.' && !bPoint)
                    bPoint = true;
                else
                    return false;
            }
            return bDigit;
        }

        /// <summary>
        /// True when the text is one or more decimal digits and nothing else ("0" included).
        /// </summary>
        public static bool isPositiveInt(string szValue)
        {
            if (szValue == null || szValue.Length == 0)
                return false;
            foreach (char c in szValue)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        public static bool isStrASCII(string szValue)
        {
            foreach (char c in szValue)
            {
                if (c > 0x7F)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A name whose characters all fit in one byte holds raw bytes: UTF-8 when they form valid
        /// UTF-8 sequences, else the ANSI code page.
        /// </summary>
        public static EStrEncodeType GetStrEncodeType(string szValue)
        {
            if (isStrASCII(szValue))
                return EStrEncodeType.TYPE_ASCII;
            foreach (char c in szValue)
            {
                if (c > 0xFF)
                    return EStrEncodeType.TYPE_UNICODE;
            }
            try
            {
                new UTF8Encoding(false, true).GetString(ToBytes(szValue));
                return EStrEncodeType.TYPE_UTF8;
            }
            catch (ArgumentException)
            {
                return EStrEncodeType.TYPE_ANSI;
            }
        }

        public static string StrANSIToUnicode(string szValue)
        {
            return Encoding.Default.GetString(ToBytes(szValue));
        }

        public static string StrUTF8ToUnicode(string szValue)
        {
            return Encoding.UTF8.GetString(ToBytes(szValue));
        }

        /// <summary>
        /// Opens a resource file as it is. The key is not used: nothing is decoded.
        /// </summary>
        public static System.IO.StreamReader StreamReader(string szPath, string szKey)
        {
            return new System.IO.StreamReader(szPath, Encoding.UTF8, true);
        }

        private static byte[] ToBytes(string szValue)
        {
            byte[] bytes = new byte[szValue.Length];
            for (int i = 0; i < szValue.Length; i++)
                bytes[i] = (byte)szValue[i];
            return bytes;
        }
    }
}
