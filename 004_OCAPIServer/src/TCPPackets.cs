using System.Runtime.InteropServices;

namespace OCAPIServer
{
    // The start of every frame: Length payload bytes follow (12 bytes: u32, u16, 2 bytes pad, u32).
    [StructLayout(LayoutKind.Sequential)]
    public struct CTCPCMD_PacketStart
    {
        public uint Length;
        public ushort CmdID;
        public uint Reserved;
    }

    // The start of a Dipole request's payload: nInputSize input bytes follow; the reply holds nOutputSize bytes.
    [StructLayout(LayoutKind.Sequential)]
    public struct CTCPFunctionCmdSend_Header
    {
        public ushort uFuncID;
        public int nInputSize;
        public int nOutputSize;
    }

    // A kernel event pushed to the Alarm service's client.
    [StructLayout(LayoutKind.Sequential)]
    public struct MMI_Request_OnEventCallParams
    {
        public int nFuncID;
        public int nEventID;
        public int nParam;
    }
}
