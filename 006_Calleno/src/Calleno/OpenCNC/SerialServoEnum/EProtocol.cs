namespace Calleno.OpenCNC.SerialServoEnum
{
    /// <summary>
    /// NOT_SUPPORT is 0, so a zeroed value means no protocol.
    /// </summary>
    public enum EProtocol
    {
        NOT_SUPPORT = 0,
        M2 = 1,
        M3 = 2
    }
}
