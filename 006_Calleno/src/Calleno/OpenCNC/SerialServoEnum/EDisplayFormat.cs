/*
 * Chooses decimal or hex display; Decimal and Hexdecimal are aliases of DEC (0) and HEX (1).
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EDisplayFormat
    {
        DEC,
        HEX,
        Decimal = DEC,
        Hexdecimal = HEX,
    }
}
