/*
 * Indexes the nine advanced tuning values from zero to eight; COUNT is nine, the number of entries
 * before it.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EAdvTuningIndex
    {
        BANDWIDTH = 0,
        POSITION_GAIN = 1,
        SPEED_GAIN = 2,
        SPEED_INTEGRAL_TIME = 3,
        SPEED_FILTER_TIME = 4,
        TORQUE_FILTER_TIME = 5,
        JOGSPEED = 6,
        ACCELERATION = 7,
        JERK = 8,
        COUNT = 9
    }
}
