/*
 * Enums for servo tuning: watch mode, tuning status, and two drive vendor numberings, an older one
 * in hundreds and IDs grouped from 21, 31 and 41.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    /// <summary>
    /// Servo Tuning Feature Message
    /// </summary>
    public enum EWatchMode
    {
        OFF = 0,
        ON = 1,
    }

    public enum ETuningStatus
    {
        BUSY = 0,
        FINISH = 1,
    }

    public enum EVendor_OldDef
    {
        NOT_DEFINE           = 0,
        YASKAWA_M2_SIGMA5    = 1000,
        YASKAWA_M2_SIGMA7S   = 1100,
        YASKAWA_M2_SIGMAM    = 1200,
        CALLENO_M2            = 2000,
        CTB_M2               = 500,
        CALLENO_M2_3rd_PARTY  = 600,
    }
    public enum EVendorID
    {
        /// <summary>
        /// The names after this one count up by one, so CALLENO_M2 is 22 and CALLENO_M2_3rd_PARTY
        /// is 27.
        /// </summary>
        YASKAWA_M2_SIGMA5 = 21,
        CALLENO_M2,
        YASKAWA_M2_SIGMA7S,
        CTB_M2,
        YASKAWA_M2_SIGMAM,
        YASKAWA_M2_SIGMA7S_FT20,
        CALLENO_M2_3rd_PARTY,

        /// <summary>
        /// This group also counts up by one from 31, so CALLENO_M3, and with it CALLENO, is 32.
        /// </summary>
        YASKAWA_M3_SIGMA5 = 31,
        CALLENO_M3,
        YASKAWA_M3_SIGMA7S,
        YASKAWA_M3_SIGMA7W,
        YASKAWA_M3_SIGMAM,
        YASKAWA_M3_SIGMA7S_FT20,
        CALLENO_M3_3rd_PARTY,

        NOT_DEFINED = 99,

        // The other names the code uses for the M3 drives, and the CiA402 drives (41 on).
        CALLENO = CALLENO_M3,
        Yaskawa_Sigma5 = YASKAWA_M3_SIGMA5,
        Yaskawa_Sigma7S = YASKAWA_M3_SIGMA7S,
        Yaskawa_SigmaM = YASKAWA_M3_SIGMAM,
        EVendorID_Sigma5 = YASKAWA_M3_SIGMA5,
        EVendorID_Sigma7 = YASKAWA_M3_SIGMA7S,
        EVendorID_SigmaM = YASKAWA_M3_SIGMAM,
        EVendorID_Internal = CALLENO_M3,
        EVendorID_None = NOT_DEFINED,
        Unknown = NOT_DEFINED,
        /// <summary>
        /// This is the only zero value, so a default EVendorID reads as Unavailable.
        /// </summary>
        Unavailable = 0,
        WrongPort = 98,
        /// <summary>
        /// The names after this one count up by one, ending with syx at 49.
        /// </summary>
        YEA10 = 41,
        YEA11,
        YEA12,
        yea,
        hgr,
        era,
        hdr,
        slm,
        syx,
    }
}
