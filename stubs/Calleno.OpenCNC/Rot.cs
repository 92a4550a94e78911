// Stand-in: the kernel's rotary turret axes. No drive is connected unless Cnc.Simulate.ConnectRotAxes
// connects some (Jobs11.cs); a monitor reads what the axis's drive last reported (Jobs8.cs); the
// parameters (Rot.Param[no], GetSchema) are kept in memory as Cnc.Param's are.
namespace Calleno.OpenCNC
{
    public struct TRotMonitor
    {
        public int nMode;
        public int bRunning;
        public int bFeedhold;
        public int bAlarm;
        public int bReady;
        public int bServoOn;
        public int bInPosition;
        public int bHomeLatched;
        public int TarToolNo;
        public int CurToolNo;
        public int CurTorqueLimit;
        public int TorqueLoad;
        public int CurPos;
        public int CurVel;
    }

    public static partial class Rot
    {
        public static readonly Cnc.ParamTable Param = new Cnc.ParamTable();

        public static int NumOfRotAxis
        {
            get { return m_nRotAxes; }
        }
    }
}
