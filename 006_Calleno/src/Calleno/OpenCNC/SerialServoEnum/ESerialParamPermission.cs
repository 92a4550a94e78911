/*
 * Marks a serial parameter as READONLY (zero) or WRITABLE (one).
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum ESerialParamPermission
    {
        READONLY,
        WRITABLE
    }
}
