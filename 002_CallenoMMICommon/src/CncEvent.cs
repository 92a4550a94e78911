/*
 * Passes CNC notifications on to subscribers from a Windows Forms timer, so they run on that
 * timer's message-loop thread rather than inside the Cnc callbacks. Init attaches handlers to the
 * Cnc events; each handler only sets a pending flag, and the register handler also records the
 * address. Enable starts a 50 ms timer, and on each tick every set flag raises the matching public
 * event with null arguments and is then cleared. Repeated notifications of one kind between ticks
 * are merged into one raise. Init must be called once before Enable, because a second call would
 * attach every handler again.
 */
using System;
using Calleno.OpenCNC;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public static class CncEvent
    {
        public static event EventHandler CncAlarmChanged = null;
        public static event EventHandler CncParamChanged = null;
        public static event EventHandler CncShutdown = null;
        public static event EventHandler CncResetHappen = null;
        public static event EventHandler CncModeChanged = null;
        public static event EventHandler CncStatusChanged = null;
        public static event EventHandler CncAbsCoordChanged = null;
        public static event EventHandler CncSvoPowerOff = null;
        public static event CheckedRegisterEventHandler CncCheckedRegisterValueChanged = null;

        private static bool m_bCncAlaramChanged = false;
        private static bool m_bCncParamChanged = false;
        private static bool m_bCncShutdown = false;
        private static bool m_bCncResetHappen = false;
        private static bool m_bCncModeChanged = false;
        private static bool m_bCncStatusChanged = false;
        private static bool m_bCncCheckedRegisterValueChanged = false;
        /// <summary>
        /// Only the latest address is kept, so if two registers change within one tick, subscribers
        /// hear only about the last one.
        /// </summary>
        private static int m_nCheckedRegisterAddress = 0;
        private static bool m_bAbsCounterChanged = false;
        private static bool m_bCncSvoPowerOff = false;
        /// <summary>
        /// A System.Windows.Forms.Timer raises Tick on the thread that runs the message loop, which
        /// is why the events are relayed through it.
        /// </summary>
        private static Timer m_tmr50 = new Timer();

        public static void Init()
        {
            // The timer stays off until Enable, and any flags set before then are delivered on the
            // first tick.
            m_tmr50.Enabled = false;
            m_tmr50.Tick += new EventHandler(m_tmr50_Tick);
            m_tmr50.Interval = 50;
            Cnc.OnAlarmChanged += new EventHandler(Cnc_OnAlarmChanged);
            Cnc.OnParamChanged += new EventHandler(Cnc_OnParamChanged);
            Cnc.OnCncShutdown += new EventHandler(Cnc_OnCncShutdown);
            Cnc.OnResetHappen += new EventHandler(Cnc_OnResetHappen);
            Cnc.OnCncModeChanged += new EventHandler(Cnc_OnCncModeChanged);
            Cnc.OnCncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);
            Cnc.OnCheckedRegisterValueChanged += new CheckedRegisterEventHandler(Cnc_OnCheckedRegisterValueChanged);
            Cnc.OnAbsCoordChanged += new EventHandler(Cnc_OnAbsCoordChanged);
            Cnc.SvoPowerOff += new EventHandler(Cnc_SvoPowerOff);
        }

        public static void Enable()
        {
            m_tmr50.Enabled = true;
        }


        /// <summary>
        /// The Cnc register event passes only the argument object, with no sender, so this handler
        /// keeps just the address it carries.
        /// </summary>
        private static void Cnc_OnCheckedRegisterValueChanged(RegisterValueChangeArgs e)
        {
            m_bCncCheckedRegisterValueChanged = true;
            m_nCheckedRegisterAddress = e.RegisterAddress;
        }

        static void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            m_bCncStatusChanged = true;
        }

        static void Cnc_OnCncModeChanged(object sender, EventArgs e)
        {
            m_bCncModeChanged = true;
        }

        static void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            m_bCncResetHappen = true;
        }

        static void Cnc_OnCncShutdown(object sender, EventArgs e)
        {
            m_bCncShutdown = true;
        }

        static void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            m_bCncParamChanged = true;
        }

        static void Cnc_OnAlarmChanged(object sender, EventArgs e)
        {
            m_bCncAlaramChanged = true;
        }

        static void Cnc_OnAbsCoordChanged(object sender, EventArgs e)
        {
            m_bAbsCounterChanged = true;
        }

        static void Cnc_SvoPowerOff(object sender, EventArgs e)
        {
            m_bCncSvoPowerOff = true;
        }

        static void m_tmr50_Tick(object sender, EventArgs e)
        {
            CheckCncPendingEvent();
        }

        private static void CheckCncPendingEvent()
        {
            if (m_bCncAlaramChanged)
            {
                // Each flag is cleared only after its handlers return, so a handler that throws
                // leaves the flag set and stops the rest of this tick's checks. The checks always
                // run in the same order, alarm first and servo power-off last.
                if (CncAlarmChanged != null) CncAlarmChanged(null, null);
                m_bCncAlaramChanged = false;
            }

            if (m_bCncParamChanged)
            {
                if (CncParamChanged != null) CncParamChanged(null, null);
                m_bCncParamChanged = false;
            }

            if (m_bCncShutdown)
            {
                if (CncShutdown != null) CncShutdown(null, null);
                m_bCncShutdown = false;
            }

            if (m_bCncResetHappen)
            {
                if (CncResetHappen != null) CncResetHappen(null, null);
                m_bCncResetHappen = false;
            }

            if (m_bCncModeChanged)
            {
                if (CncModeChanged != null) CncModeChanged(null, null);
                m_bCncModeChanged = false;
            }

            if (m_bCncStatusChanged)
            {
                if (CncStatusChanged != null) CncStatusChanged(null, null);
                m_bCncStatusChanged = false;
            }

            if (m_bCncCheckedRegisterValueChanged)
            {
                // A new argument object is built from the stored address rather than passing on
                // the original one.
                if (CncCheckedRegisterValueChanged != null) CncCheckedRegisterValueChanged(new RegisterValueChangeArgs(m_nCheckedRegisterAddress));
                m_bCncCheckedRegisterValueChanged = false;
            }

            if (m_bAbsCounterChanged)
            {
                if (CncAbsCoordChanged != null) CncAbsCoordChanged(null, null);
                m_bAbsCounterChanged = false;
            }

            if (m_bCncSvoPowerOff)
            {
                // Unlike the other events, this flag is cleared only when someone is subscribed.
                // With no subscribers it stays pending and is raised on the first tick after one
                // subscribes. It is also cleared before the raise, so a handler that throws does
                // not cause a repeat.
                if (CncSvoPowerOff != null)
                {
                    m_bCncSvoPowerOff = false;
                    CncSvoPowerOff(null, null);
                }
            }
        }
    }
}
