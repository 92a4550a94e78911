// Stand-in: the kernel's option protection. It stays locked; the serial number is that of a controller
// whose serial was never programmed.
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
        }
    }
}
