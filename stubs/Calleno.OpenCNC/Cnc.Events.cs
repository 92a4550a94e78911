// Stand-in: the kernel's events. Nothing in the stand-in raises them by itself; Cnc.Simulate raises
// them as the kernel would (for tests and the stand-ins of other parts).
using System;

namespace Calleno.OpenCNC
{
    public delegate void CheckedRegisterEventHandler(RegisterValueChangeArgs e);
    public delegate void SriEventHandler(int nSubEventID);

    public class RegisterValueChangeArgs : EventArgs
    {
        private readonly int m_nRegisterAddress;

        public RegisterValueChangeArgs(int nRegisterAddress)
        {
            m_nRegisterAddress = nRegisterAddress;
        }

        public int RegisterAddress
        {
            get { return m_nRegisterAddress; }
        }
    }

    public static partial class Cnc
    {
        public static event EventHandler OnAlarmChanged;
        public static event EventHandler OnParamChanged;
        public static event EventHandler OnCncShutdown;
        public static event EventHandler OnResetHappen;
        public static event EventHandler OnCncModeChanged;
        public static event EventHandler OnCncStatusChanged;
        public static event EventHandler OnAbsCoordChanged;
        public static event EventHandler SvoPowerOff;
        public static event CheckedRegisterEventHandler OnCheckedRegisterValueChanged;
        public static event SriEventHandler OnSriEventHappen;

        /// <summary>Raises the kernel's events as the kernel would.</summary>
        public static partial class Simulate
        {
            public static void AlarmChanged() { Raise(OnAlarmChanged); }
            public static void ParamChanged() { Raise(OnParamChanged); }
            public static void CncShutdown() { Raise(OnCncShutdown); }
            public static void ResetHappen() { Raise(OnResetHappen); }
            public static void CncModeChanged() { Raise(OnCncModeChanged); }
            public static void CncStatusChanged() { Raise(OnCncStatusChanged); }
            public static void SvoPowerOff() { Raise(Cnc.SvoPowerOff); }

            public static void SriEventHappen(int nSubEventID)
            {
                SriEventHandler handler = OnSriEventHappen;
                if (handler != null) handler(nSubEventID);
            }

            private static void Raise(EventHandler handler)
            {
                if (handler != null) handler(null, EventArgs.Empty);
            }
        }
    }
}
