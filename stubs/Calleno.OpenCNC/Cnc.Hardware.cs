// Stand-in: the kernel's hardware and firmware parts: a board with no name, temperatures read as 0,
// the panel backlight state kept in memory; the I/O encoder supports no functions.
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class Hardware
        {
            private static bool m_bPanelBacklight = true;

            public static string MainBoardPlatformName
            {
                get { return ""; }
            }

            public static int CPUTemperature
            {
                get { return 0; }
            }

            public static int SystemTemperature
            {
                get { return 0; }
            }

            public static bool PanelBacklight
            {
                get { return m_bPanelBacklight; }
            }

            public static void OnPanelBacklight()
            {
                m_bPanelBacklight = true;
            }

            public static void OffPanelBacklight()
            {
                m_bPanelBacklight = false;
            }
        }

        public static class Firmware
        {
            public static int IOENCSupportFuncNum
            {
                get { return 0; }
            }
        }
    }
}
