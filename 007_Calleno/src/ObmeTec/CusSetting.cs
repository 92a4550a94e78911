using System.Drawing;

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

        private const string LOGO_FILE = "\\DiskC\\Bootcepc.bmp";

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
            return LOGO_FILE;
        }
    }
}
