using System;
using System.Drawing;
using System.Text;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Helpers the MMI's controls share: colours given as text in the configuration files, and the
    /// code page text files are read with.
    /// </summary>
    public class ComponentApi
    {
        /// <summary>
        /// "R,G,B" to a colour; text that is not three numbers throws.
        /// </summary>
        public static Color StringColorToRGB(string szColor)
        {
            string[] szParts = szColor.Split(',');
            if (szParts.Length != 3)
                throw new FormatException(szColor);
            return Color.FromArgb(Convert.ToInt32(szParts[0].Trim()), Convert.ToInt32(szParts[1].Trim()), Convert.ToInt32(szParts[2].Trim()));
        }

        /// <summary>
        /// The system's ANSI code page.
        /// </summary>
        public static int GetCodePage()
        {
            return Encoding.Default.CodePage;
        }
    }
}
