/*
 * Holds fixed integer limits, one per named item kind, as compile-time constants.
 */
#region using

#endregion

#region SerialServoEnum
namespace Calleno.OpenCNC.SerialServoEnum
{
    public class MaxNum
    {
        public const int AXIS = 16;
        public const int SPINDLE = 6;
        public const int SUB_PARAM = 4;
        public const int SPLCA = 32;
        public const int ROT = 3;
    }
}
#endregion
