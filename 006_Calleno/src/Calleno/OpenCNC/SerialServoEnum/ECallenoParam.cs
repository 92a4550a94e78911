/*
 * VERSION 10, SYSTEM_STATUS 11 and AUX_FUNCTION 20 are fixed parameter numbers with gaps between
 * them.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum ECallenoParam
    {
        VERSION = 10,
        SYSTEM_STATUS = 11,
        AUX_FUNCTION = 20
    }
}
