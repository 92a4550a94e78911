using System;
using System.Drawing;
using System.Text;
using Calleno.OpenCNC.Forms;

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

        /// <summary>
        /// What the simulation view draws: its view mode, the program and the axes group that runs it.
        /// </summary>
        public static void SetSimulationInfo(OCSimuView simuView, OCSimuView.EOpMode eOpMode, string szProgramName, int nGroupID)
        {
            simuView.OpMode = eOpMode;
            simuView.MainProgram = szProgramName;
            simuView.GroupID = nGroupID;
        }
    }
}
