// Stand-in: the kernel's alarms, kept in memory: the pending alarms and the history of every alarm
// raised. The kernel raises alarms; a test does it through Cnc.Simulate.PostAlarm. ResetCNC clears the pending ones.
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public enum EAlarmClassID
    {
        INVAILD, CALLENO, COM, COR, MAR, MOT, MSG, OP, PLC, PLCH, PLCHINT, PLCHint, PLCFAULT, BGND,
        BackGroundExecutorProcess, BackgroundExe, CallenoAlarmMsg, Compiler, Coordinate, Drv_CALLENO, Drv_Yaskawa,
        File, LCA, Macro, MacroMessage, Motion, Movement, ODR, Operation, ROT, RotAxis, SERVO, Servo, SPD,
        Spindle, SPLCAlarm, SerialPLCAxis, SRI, SRIPacket, STATION, Station, StationAlarm, ScriptControl,
        UserMessage, YASKAWA, YaskawaAlarmMsg, Axis
    }

    public struct TAlarmInfo
    {
        public EAlarmClassID ClassID;
        public int AlarmID;
        public int ObjectID;
        public string HintText;
        public DateTime Time;
    }

    public static partial class Cnc
    {
        public static class Alarm
        {
            private static readonly List<TAlarmInfo> m_Pending = new List<TAlarmInfo>();
            private static readonly List<TAlarmInfo> m_History = new List<TAlarmInfo>();

            public static TAlarmInfo[] GetPending()
            {
                lock (m_Pending) { return m_Pending.ToArray(); }
            }

            public static TAlarmInfo[] GetHistory()
            {
                lock (m_Pending) { return m_History.ToArray(); }
            }

            public static int PendingCount
            {
                get { lock (m_Pending) { return m_Pending.Count; } }
            }

            internal static void Post(TAlarmInfo alarm)
            {
                lock (m_Pending) { m_Pending.Add(alarm); m_History.Add(alarm); }
            }

            internal static bool Clear()
            {
                lock (m_Pending) { bool bAny = m_Pending.Count > 0; m_Pending.Clear(); return bAny; }
            }
        }

        public static partial class Simulate
        {
            /// <summary>Raises an alarm: pending and in the history, with OnAlarmChanged.</summary>
            public static void PostAlarm(EAlarmClassID eClass, int nAlarmID, int nObjectID, string szHint)
            {
                TAlarmInfo alarm = new TAlarmInfo();
                alarm.ClassID = eClass;
                alarm.AlarmID = nAlarmID;
                alarm.ObjectID = nObjectID;
                alarm.HintText = szHint == null ? "" : szHint;
                alarm.Time = DateTime.Now;
                Alarm.Post(alarm);
                AlarmChanged();
            }
        }
    }
}
