/*
 * Numbers hardware board IDs from zero to twelve, with Unknow last at thirteen; the leading
 * underscore lets names such as _3A6Av1 and _4in1 begin with a digit.
 */
namespace Calleno.MMICommon.PlatformEnum
{
    public enum HW_ID
    {
        _3A6Av1 = 0,
        _3A6Av2 = 1,
        _3B6Bv1 = 2,
        _3B6Bv2 = 3,
        _30GM = 4,
        _HHB = 5,
        _21A = 6,
        _11B = 7,
        _21AH = 8,
        _HC = 9,
        _FC = 10,
        _4in1 = 11,
        _FCM3 = 12,
        Unknow = 13,
    }
}
