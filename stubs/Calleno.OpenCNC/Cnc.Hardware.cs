// Stand-in: the kernel's hardware and firmware parts: the main board is the one the device's registry names
// (HKLM\HARDWARE, CPU; "" when none), temperatures read as 0, the panel backlight state kept in memory; the
// I/O encoder supports no functions.
using System.Runtime.InteropServices;
using System.Text;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class Hardware
        {
            private static bool m_bPanelBacklight = true;

            [DllImport("coredll.dll")]
            private static extern int RegOpenKeyEx(uint hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);
            [DllImport("coredll.dll")]
            private static extern int RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, ref int lpType, byte[] lpData, ref int lpcbData);
            [DllImport("coredll.dll")]
            private static extern int RegCloseKey(uint hKey);

            public static string MainBoardPlatformName
            {
                get
                {
                    uint key = 0;
                    int type = 0, len = 128, rc;
                    byte[] data = new byte[len];
                    if (RegOpenKeyEx(0x80000002, "HARDWARE", 0, 0, ref key) != 0)
                        return "";
                    rc = RegQueryValueEx(key, "CPU", 0, ref type, data, ref len);
                    RegCloseKey(key);
                    return rc != 0 || type != 1 ? "" : Encoding.Unicode.GetString(data, 0, len).TrimEnd('\0');
                }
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
