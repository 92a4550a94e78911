// Stand-in: the kernel's use-time protection. No use time has been initialised (status 1), no time is
// set, started or left, the pass seed is empty, and putPassKey refuses every key (0, input error).
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class UseTime
        {
            public static int Status
            {
                get { return 1; }
            }

            public static string PassSeed
            {
                get { return ""; }
            }

            public static int TimeSet
            {
                get { return 0; }
            }

            public static int TimeStart
            {
                get { return 0; }
            }

            public static int TimeRemain
            {
                get { return 0; }
            }

            public static int putPassKey(string szKey)
            {
                return 0;
            }
        }
    }
}
