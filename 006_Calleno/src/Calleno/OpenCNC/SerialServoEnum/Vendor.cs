namespace Calleno.OpenCNC.SerialServoEnum
{
    /// <summary>
    /// Drive vendor of a serial servo axis as the kernel reports it per port. The M2 drives keep
    /// the EVendor_OldDef values; the names the code spells in several ways share one value: the
    /// tuning and Kp code's syx2000 and CALLENO_INV are the Calleno drive (2000), YEA10/11/12 the
    /// three Yaskawa drives (1000/1100/1200) that the tuning flows call YASKAWA, A3 and A5.
    /// </summary>
    public enum Vendor
    {
        VENDOR_UNKNOWN = 0,
        CTB = 500,
        ThirdParty = 600,
        YasskawaSigma5 = 1000,
        YasskawaSigma7S = 1100,
        YasskawaSigmaM = 1200,
        CALLENO = 2000,
        TOYO = 3000,
        FAGOR = 3100,
        DELTA = 3200,
        Panasonic = 3300,
        Fanuc = 3400,
        NYQ = 4200,
        syx1300 = 4300,
        Unavailable = -1,
        WrongPort = -2,
        VenderFwOutOfRange = -3,

        Calleno = CALLENO,
        VENDOR_CALLENO = CALLENO,
        CALLENO_INV = CALLENO,
        syx2000 = CALLENO,
        YASKAWA = YasskawaSigma5,
        Yaskawa = YasskawaSigma5,
        YEA10 = YasskawaSigma5,
        YASKAWA_A3 = YasskawaSigma7S,
        YEA11 = YasskawaSigma7S,
        YASKAWA_A5 = YasskawaSigmaM,
        YEA12 = YasskawaSigmaM,
    }

    /// <summary>
    /// Axis type as AxisInfo.nAxisType carries it (same values as AxisType).
    /// </summary>
    public enum AXIS_TYPE
    {
        NormalAxis = AxisType.NormalAxis,
        Spindle = AxisType.Spindle,
    }

    /// <summary>
    /// Device kind of a serial axis as AxisInfo.nAxisType carries it (same values as AxisType).
    /// </summary>
    public enum SerialServoDevice
    {
        Servo = AxisType.NormalAxis,
        Spindle = AxisType.Spindle,
    }

    /// <summary>
    /// Direction of a value conversion between the drive's units and the CNC's:
    /// Get = drive to display, Set = display to drive, CNCGet = CNC value to display.
    /// </summary>
    public enum StandlizeType
    {
        Get,
        Set,
        CNCGet,
        ToCNCMMI = Set, // a drive's value into the CNC's scale
    }
}
