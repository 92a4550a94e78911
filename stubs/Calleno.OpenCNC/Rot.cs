// Stand-in: the kernel's rotary turret axes. No drive is connected, so there is no axis and every monitor
// reads still (all 0); the parameters (Rot.Param[no], GetSchema) are kept in memory as Cnc.Param's are.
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

    public static class Rot
    {
        public static readonly Cnc.ParamTable Param = new Cnc.ParamTable();

        public static int NumOfRotAxis
        {
            get { return 0; }
        }

        /// <summary>The monitor of axis nAxis (from 0); no drive moves, so it is all 0.</summary>
        public static TRotMonitor GetMonitorData(int nAxis)
        {
            return new TRotMonitor();
        }
    }
}
