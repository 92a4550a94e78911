namespace Calleno.OpenCNC.SerialServoEnum
{
    /// <summary>
    /// Drive vendor of a serial servo axis as the kernel reports it per port. The M2 drives keep
    /// the EVendor_OldDef values; the names the code spells in several ways share one value.
    /// </summary>
    public enum Vendor
    {
        VENDOR_UNKNOWN = 0,
        CTB = 500,
        ThirdParty = 600,
        YasskawaSigma5 = 1000,
        YasskawaSigma7S = 1100,
        YasskawaSigmaM = 1200,
        YASKAWA_A3 = 1300,
        YASKAWA_A5 = 1400,
        CALLENO = 2000,
        CALLENO_INV = 2100,
        TOYO = 3000,
        FAGOR = 3100,
        DELTA = 3200,
        Panasonic = 3300,
        Fanuc = 3400,
        YEA10 = 4100,
        YEA11 = 4110,
        YEA12 = 4120,
        NYQ = 4200,
        syx1300 = 4300,
        syx2000 = 4310,
        Unavailable = -1,
        WrongPort = -2,
        VenderFwOutOfRange = -3,

        Calleno = CALLENO,
        VENDOR_CALLENO = CALLENO,
        YASKAWA = YasskawaSigma5,
        Yaskawa = YasskawaSigma5,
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
