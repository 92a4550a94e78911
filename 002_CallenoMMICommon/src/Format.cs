/*
 * Converts text into display forms: a G-code label from a number string, and a color from
 * comma-separated red, green and blue values.
 */
using System;
using System.Drawing;

namespace Calleno.MMICommon
{
    public class Format
    {
        public static string ToGCode(string szString)
        {
            // Input that fails the positive-integer check yields the bare letter.
            if (Utility.isPositiveInt(szString) == false)
            {
                return "G";
            }
            
                long Number = Convert.ToInt64(szString);
                // Values up to 1000 are printed whole; larger ones are split at the thousands, so
                // 54001 gives G54.1 and 54010 gives G54.10, since the remainder is not padded.
                if (Number <= 1000)
                {
                    return "G" + Number.ToString();
                }
                else
                {
                    string szInt, szDec;
                    long nInt = Number/1000;
                    szInt = nInt.ToString();
                    szDec = (Number % 1000).ToString();
                    return "G" + szInt + "." + szDec;
                }
        }
        public static Color StringToColor(string szString)
        {
            string[] szNumbers = szString.Split(',');
            int Red = new int();
            int Green = new int();
            int Blue = new int();
            try
            {
                Red = Convert.ToInt32(szNumbers[0]);
                Green = Convert.ToInt32(szNumbers[1]);
                Blue = Convert.ToInt32(szNumbers[2]);
            }
            catch
            {
                // A non-number or fewer than three parts, as in 255,128, gives black.
                Red = Green = Blue = 0;
            }
            Color clrReturn = Color.FromArgb(Red, Green, Blue);
            return clrReturn;
        }
    }
}
