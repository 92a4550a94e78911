// Stand-in: the kernel's option protection. It stays locked: every function and option reports
// disabled, the option status reports no option time (status 1, no hours left), and putPassKey refuses
// every key (1, wrong password). The serial number is that of a controller whose serial was never
// programmed, with no pass seed. Machine type and model start "", as on a controller its maker has not
// programmed, and so do the axes the options enable (none); only a test's own call (Cnc.Simulate.ProgramMachine
// and ProgramAxes, before the window is built) programs them, as the maker does. Options, use time and pass
// keys stay locked whatever they are.
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class OptionProtect
        {
            private static readonly string m_szSerialNo = "00000000";
            internal static string m_szMachine = "";
            internal static string m_szModel = "";
            internal static int m_nEnabledAxes = 0;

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
                get { return m_szMachine; }
            }

            public static string Model
            {
                get { return m_szModel; }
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

            /// <summary>The axes the options enable: none until programmed.</summary>
            public static int getEnabledAxes()
            {
                return m_nEnabledAxes;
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

        public static partial class Simulate
        {
            /// <summary>Programs the controller's machine type (Mill, Lathe ...) and model (6A ...), as its maker does.</summary>
            public static void ProgramMachine(string szMachine, string szModel)
            {
                OptionProtect.m_szMachine = szMachine;
                OptionProtect.m_szModel = szModel;
            }

            /// <summary>Programs the number of axes the controller's options enable, as its maker does.</summary>
            public static void ProgramAxes(int nAxes)
            {
                OptionProtect.m_nEnabledAxes = nAxes;
            }
        }
    }
}
