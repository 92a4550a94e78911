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
        // The other names the code uses for the same protocols: the kernel's ServoType 102
        // (SoftMotion) is M2, 103 (CiA402) is M3, which the M3 tuning screen is chosen for (SAFE);
        // and the protocols the kernel reports beyond them.
        _2 = M2,
        _3 = M3,
        M3Protocol = M3,
        Disable = NOT_SUPPORT,
        SoftMotion = M2,
        CiA402 = M3,
        SAFE = M3,
        Sync = 5,
        Tamagawa = 6,
        Tamagawa20Bit = 7,
        GUN2_FULL_CLOSED_LOOP = 8
    }
}
