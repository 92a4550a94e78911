using System.Drawing;
using System.IO;

namespace ObmeTec
{
    /// <summary>
    /// The look of the start window: its colours and the boot picture shown as the logo, which is
    /// the file the boot-picture update writes (\DiskC\Bootcepc.bmp).
    /// </summary>
    public class CusSetting
    {
        public enum ClrType
        {
            Back,
            EnableLbl,
        }

        public static Color getColor(ClrType type)
        {
            switch (type)
            {
                case ClrType.EnableLbl:
                    return Color.White;
                default:
                    return Color.FromArgb(0, 0, 110);
            }
        }

        public static string getLogoFileName()
        {
            // Built with the system's separator: Bitmap hands the name to the native image loader as it is.
            return Path.DirectorySeparatorChar + "DiskC" + Path.DirectorySeparatorChar + "Bootcepc.bmp";
        }
    }
}
