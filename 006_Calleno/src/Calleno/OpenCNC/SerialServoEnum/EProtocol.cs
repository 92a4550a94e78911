namespace Calleno.OpenCNC.SerialServoEnum
{
    /// <summary>
    /// NOT_SUPPORT is 0, so a zeroed value means no protocol.
    /// </summary>
    public enum EProtocol
    {
        NOT_SUPPORT = 0,
        M2 = 1,
        M3 = 2,
        // The other names the code uses for the same protocols, and the protocols the kernel
        // reports beyond M2/M3 (ServoType 102 = SoftMotion, 103 = CiA402).
        _2 = M2,
        _3 = M3,
        M3Protocol = M3,
        Disable = NOT_SUPPORT,
        SoftMotion = 3,
        CiA402 = 4,
        Sync = 5,
        Tamagawa = 6,
        Tamagawa20Bit = 7,
        GUN2_FULL_CLOSED_LOOP = 8,
        SAFE = 9
    }
}
