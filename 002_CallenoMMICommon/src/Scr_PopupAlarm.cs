/*
 * Shows a popup list of pending alarms and lets the operator open help for the selected one. The
 * alarms come from two sources: MMI alarm messages and CNC controller alarms. The constructor
 * subscribes OnAlarmChanged to both sources' change events. On each change it rebuilds the alarm
 * array and the list, clears bit 0 of R register 606, and brings the screen up if it is hidden.
 * When nothing is left pending, it leaves the screen instead. The list shows the array in reverse
 * order, so On_KeyDown maps a list row back to the array by counting from its end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Event;

namespace Calleno.MMICommon
{
    public class Scr_PopupAlarm : ScreenBase
    {
        /// <summary>
        /// Created in CreateScreen from the constructor, so it exists before any alarm event fills
        /// it; On_Init and OnResize only position it.
        /// </summary>
        ListBox m_LstAlarm;
        /// <summary>
        /// MMI messages first, then CNC alarms, each in the order GetPending returns them; stays
        /// null until the first RefreshPendingAlarm.
        /// </summary>
        TAlarmInfo[] m_PendingAlarm;

        public Scr_PopupAlarm()
        {
            CreateScreen();
            if (Machine.Param.isTouchEnable)
            {
                this.CloseButtonVisible = true;
            }
            // Subscribed in the constructor, so the list is refreshed and the screen raised even
            // before it has ever been shown.
            CncEvent.CncAlarmChanged += new EventHandler(OnAlarmChanged);
            MMIEvent.MMIAlarmChanged += new MMIEvent.MMIEventHandler(OnAlarmChanged);
        }

        public override void On_Init()
        {
            // Runs its body once; a second pass would add the list twice and attach a second
            // SelectedIndexChanged handler.
            if (isLoaded) return;

            m_LstAlarm.Location = ReLayout.Point(0, 0);
            m_LstAlarm.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_LstAlarm.Size = ReLayout.Size(600, 216);
            m_LstAlarm.SelectedIndexChanged += new EventHandler(LstAlarm_SelectedIndexChanged);

            this.Controls.Add(m_LstAlarm);
            // Replaces the fixed location and size just set with the client rectangle.
            OnResize(null);
        }

        public override void On_Show()
        {
            PutTitleString(ResMap.Lookup("MMI::Alarm::Title"));
            m_LstAlarm.Focus();
            // Locking uses the PopupAlarm priority set in CreateScreen.
            RaiseLockScreen(this, null);

            if (Str.NotEqu(CustomApi.Fbr_FunctionKey.ActiveFenu, "MESSAGEBOX"))
            {
                RaiseChangeFenu(this, new HintEventArgs("MessageBox"));
            }
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // With nothing pending, every key is ignored, including Escape.
            if (Cnc.Alarm.PendingCount <= 0 && MMIAlarmMsg.PendingCount <= 0)
            {
                return;
            }
            // Escape clears only the MMI messages; pending CNC alarms stay and the key does
            // nothing more.
            if (e.KeyData == Keys.Escape && MMIAlarmMsg.PendingCount > 0)
            {
                MMIAlarmMsg.ClearAlarmMsg();
                return;
            }

            if (e.KeyData != System.Windows.Forms.Keys.Return && e.KeyData != System.Windows.Forms.Keys.F9) return;
            // With no row selected, help is given for the top row.
            if (m_LstAlarm.SelectedIndex < 0) m_LstAlarm.SelectedIndex = 0;
            // Rows are inserted at the top, so row r is array index Length - r - 1; with 3 alarms,
            // row 0 gives index 2, the last one added.
            TAlarmInfo alarm = m_PendingAlarm[m_PendingAlarm.Length - m_LstAlarm.SelectedIndex - 1];
            CncHelpEventArgs hlpData = MMIApi.GetHelpData(alarm);
            RaiseShowHelp(this, new CncHelpEventArgs(hlpData.HelpFile, hlpData.HelpSession));
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                // An unknown action name or an exception from its handler is swallowed;
                // CreateScreen registers only ExitMessageBox.
                ActionsDictionary[e.Action](sender, e);
            }
            catch
            {
            }
        }

        public override void Btn_Close_Click(object sender, EventArgs e)
        {
            // Sends the same ".." menu request that OnAlarmChanged sends when the popup leaves.
            HintEventArgs arg = new HintEventArgs("..");
            this.RaiseChangeFenu(sender, arg);
        }

        public override void SetChildFocus()
        {
            m_LstAlarm.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = base.GetClientRect();
            // The null check covers a resize before the list exists.
            if (m_LstAlarm != null)
            {
                m_LstAlarm.Location = new Point(rect.X, rect.Y);
                // The list extends 10 scaled pixels below the client area; with ScreenStretch 1.5
                // that adds 15 pixels.
                m_LstAlarm.Size = new Size(rect.Width, rect.Height + (int)(10 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }

        void CreateScreen()
        {
            m_LstAlarm = new ListBox();
            // This client height is smaller than the 216 set in On_Init; OnResize then sizes the
            // list from the client rectangle.
            ClientSize = ReLayout.Size(600, 194);
            ScreenName = "ScrPopupAlarm";
            LockScreenPriority = ScreenPriority.PopupAlarm;

            CloseButtonVisible = false;

            // Reached through ProcessAction under the action name "ExitMessageBox".
            AddAction("ExitMessageBox", new DoActionHandler(ExitMessageBox));
        }

        void ExitMessageBox(object sender, EventArgs e)
        {
            Cnc.ClearHint();
            RaiseBackPreScreen();
        }

        void OnAlarmChanged(object sender, EventArgs e)
        {
            if (Cnc.Alarm.PendingCount > 0 || MMIAlarmMsg.PendingCount > 0)
            {
                RefreshPendingAlarm();
                // Clears only bit 0 and keeps the others, e.g. 0x5 becomes 0x4; this repeats on
                // every change while anything is pending.
                Cnc.PLC.RRegister[606] = Cnc.PLC.RRegister[606] & ~0x1; //Clear alarm info
                //If alarm being send when user editing MPG offset value, show alarm and exit editing mode.
                if (CustomApi.Fbr_FunctionKey.ActiveFenu == "MPGMessage")
                {
                    RaiseChangeFenu(this, new HintEventArgs(".."));
                }
                // Only a hidden popup is switched to, so further alarms while it is shown just
                // refresh the list.
                if (!this.Visible)
                {
                    RaiseSwitchScreen();
                }
            }
            else
            {
                // Once nothing is pending (a reset), a visible popup leaves with its menu, as its OK
                // key does: locked, it would keep every key with none left to close it.
                if (this.Visible)
                {
                    RaiseChangeFenu(this, new HintEventArgs(".."));
                    RaiseBackPreScreen();
                }
            }
        }

        void RefreshPendingAlarm()
        {
            List<TAlarmInfo> alarmList = new List<TAlarmInfo>();
            TAlarmInfo[] pending = null;

            // Cleared before rebuilding, so entries for alarms that are no longer pending
            // disappear.
            m_LstAlarm.Items.Clear();
            pending = MMIAlarmMsg.GetPending();

            if (pending != null)
            {
                alarmList.AddRange(pending);
            }

            pending = Cnc.Alarm.GetPending();
            if (pending != null)
            {
                alarmList.AddRange(pending);
            }
            m_PendingAlarm = alarmList.ToArray();
            foreach (TAlarmInfo alarm in m_PendingAlarm)
            {
                // Inserting at index 0 reverses the order: for an array [A, B, C] the list reads
                // C, B, A.
                m_LstAlarm.Items.Insert(0, MMIApi.AlarmInfo(false, alarm));
            }
        }

        void LstAlarm_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes are forwarded to MouseHandlerProc only when one is set.
            if (MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
        }

    }
}
