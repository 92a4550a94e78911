// Stand-in: the kernel's option protection. It stays locked: every function and option reports
// disabled, the option status reports no option time (status 1, no hours left), and putPassKey refuses
// every key (1, wrong password). The serial number is that of a controller whose serial was never
// programmed, with no pass seed and no machine type or model.
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class OptionProtect
        {
            private static readonly string m_szSerialNo = "00000000";

            public static string SerialNo
            {
                get { return m_szSerialNo; }
            }

            public static string PassSeed
            {
                get { return ""; }
            }

            public static string Machine
            {
                get { return ""; }
            }

            public static string Model
            {
                get { return ""; }
            }

            public static int Status
            {
                get { return 1; }
            }

            public static int TimeRemain
            {
                get { return 0; }
            }

            public static int isFunctionEnabled(int nFunction)
            {
                return 0;
            }

            public static int isOptionEnabled(int nOption)
            {
                return 0;
            }

            /// <summary>The axes the options enable: none.</summary>
            public static int getEnabledAxes()
            {
                return 0;
            }

            /// <summary>The number of axis groups the options allow: the one group every controller has.</summary>
            public static int getModeGroupCoordNumber()
            {
                return 1;
            }

            public static int putPassKey(string szKey)
            {
                return 1;
            }
        }
    }
}
