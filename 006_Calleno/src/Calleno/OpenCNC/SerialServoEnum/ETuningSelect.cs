/*
 * Tuning selector: TYPE is zero and MODE is one.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum ETuningSelect
    {
        TYPE = 0,
        MODE = 1
    }
}
