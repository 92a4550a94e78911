/*
 * Runs a graphical simulation of the program currently being edited and shows its progress next to
 * the program text. On_Init builds the simulation view, program text box, coordinate page, labels,
 * alarm list and a 100 ms timer once, then OnResize lays them out. On_Show loads the program,
 * reads margins and draw ranges from registry variables and starts playback through
 * SetSimuParamAndPlay, and On_Hide aborts it. While the screen is visible, the timer copies the
 * simulated line number and axis positions into the text box, coordinate page and status label.
 * Events from the view fill the alarm list and the extent label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_Simu : ScreenBase
    {
        /// <summary>
        /// Top strip text, filled with the X, Y and Z extents when the simulation completes.
        /// </summary>
        private OCLabel m_oclMargin;
        /// <summary>
        /// Top-right label with program name, group and line, rewritten on each timer tick.
        /// </summary>
        private OCLabel m_oclSimuLineData;
        private OCLabel m_oclAlarmTitle;
        private OCSimuView m_ocsSimu;
        private OB_Extension m_obeSimuCoord;
        private OCText m_octSimuProg;
        private ListBox m_lstboxSimuAlarm;
        private System.Windows.Forms.Timer m_tmr100ms;

        /// <summary>
        /// Start line of the simulated axes group in the program file. It is only assigned in
        /// SetSimuParamAndPlay when axes groups are enabled, and it offsets line numbers in the
        /// timer tick.
        /// </summary>
        private int m_nSimuStartLineNo = 0;

        public Scr_Simu()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // When the screen is already loaded, this skips rebuilding all controls and
            // reattaching event handlers.
            if (isLoaded)
                return;

            m_oclMargin = new OCLabel();
            m_oclSimuLineData = new OCLabel();
            m_oclAlarmTitle = new OCLabel();
            m_ocsSimu = new OCSimuView();
            m_obeSimuCoord = new OB_Extension();
            m_octSimuProg = new OCText();
            m_lstboxSimuAlarm = new ListBox();
            m_tmr100ms = new System.Windows.Forms.Timer();

            {
                m_oclMargin.BorderStyle = BorderStyle.Fixed3D;
                m_oclMargin.Font = new Font(MMIConfig.DefAppFontType,
                    10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

                m_oclSimuLineData.BorderStyle = BorderStyle.Fixed3D;
                m_oclSimuLineData.Font = new Font(MMIConfig.DefAppFontType,
                    12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

                m_oclSimuLineData.Font = new Font(MMIConfig.DefAppFontType,
                    10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            }

            {
                m_ocsSimu.BorderStyle = BorderStyle.Fixed3D;
                // Completion fills the extent label and alarms refill the alarm list; both
                // handlers are attached once here.
                m_ocsSimu.OnComplete += new EventHandler(Smu_Simulation_OnComplete);
                m_ocsSimu.OnAlarm += new EventHandler(Smu_Simulation_OnAlarm);

                // The view and the coordinate page only refresh between On_Show and On_Hide.
                m_ocsSimu.RefreshEnabled = false;

                m_ocsSimu.BackColor = MMIConfig.SimulationBackColor;
            }

            {
                AddBrowserControlIntoScreen(m_obeSimuCoord);

                m_obeSimuCoord.HStretch = ReLayout.HStretch;
                m_obeSimuCoord.VStretch = ReLayout.VStretch;

                m_obeSimuCoord.BorderStyle = BorderStyle.Fixed3D;
                m_obeSimuCoord.RefreshEnabled = false;
            }

            {
                m_octSimuProg.Font = new Font(MMIConfig.ProgFontType,
                    MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                m_octSimuProg.BorderStyle = BorderStyle.Fixed3D;

                m_octSimuProg.BackColor = MMIConfig.Simu_SimuProgBackColor;
                m_octSimuProg.ForeColor = MMIConfig.Simu_SimuProgForeColor;
            }

            {
                // Provisional placement; OnResize(null) at the end of On_Init recomputes the
                // bounds of every control.
                m_lstboxSimuAlarm.Location = new Point(0, this.Height - 80);
                m_lstboxSimuAlarm.Size = new Size(this.Width * 2 / 3 - 30, 80);
                m_lstboxSimuAlarm.Font = new Font(MMIConfig.DefAppFontType,
                    12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

                m_lstboxSimuAlarm.BackColor = MMIConfig.Simu_SimuAlarmBackColor;
                m_lstboxSimuAlarm.ForeColor = MMIConfig.Simu_SimuAlarmForeColor;
            }

            {
                m_tmr100ms.Enabled = false;
                m_tmr100ms.Interval = 100;
                m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);
            }

            Controls.Add(m_ocsSimu);
            Controls.Add(m_octSimuProg);
            Controls.Add(m_lstboxSimuAlarm);
            Controls.Add(m_oclMargin);
            Controls.Add(m_oclSimuLineData);
            Controls.Add(m_oclAlarmTitle);

            m_obeSimuCoord.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\SimuCoord.xml"), true);

            // Earlier resizes skipped these controls because they were still null, so layout is
            // forced once now that they all exist.
            OnResize(null);
        }

        public override void On_Show()
        {
            m_obeSimuCoord.RegisterPageUpdateInfo();
            m_tmr100ms.Enabled = true;
            m_oclAlarmTitle.Text = ResMap.Lookup("MMI::Simu::AlarmList");
            m_obeSimuCoord.UpdateCoordData(true);
            m_obeSimuCoord.RefreshEnabled = true;
            m_ocsSimu.RefreshEnabled = true;
            // Playback starts as the last step, after the timer, coordinate updates and refresh
            // are enabled.
            SetSimuParamAndPlay();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_obeSimuCoord.UnRegisterPageUpdateInfo();
            m_tmr100ms.Enabled = false;
            // Aborts the running simulation; the next On_Show starts a new one.
            m_ocsSimu.Abort();
            m_obeSimuCoord.UpdateCoordData(false);
            m_obeSimuCoord.RefreshEnabled = false;
            m_ocsSimu.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.F9)
                RaiseShowHelp(this, new CncHelpEventArgs("HelpSimulation.htm", ""));
        }

        public override void SetChildFocus()
        {
            m_ocsSimu.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rClient = GetClientRect();

            // The left two-thirds hold a 20-unit top strip, the simulation view and, at the
            // bottom, the alarm title and a 90-unit alarm list. The right third holds the
            // coordinate page above the program text. Every offset is multiplied by
            // MMIConfig.ScreenStretch, and each control is null-checked because OnResize can run
            // before On_Init.
            if (m_oclMargin != null)
            {
                m_oclMargin.Location = new Point(rClient.X, rClient.Y);
                m_oclMargin.Size = new Size(rClient.Width - (int)(200.0 * MMIConfig.ScreenStretch), (int)(20.0 * MMIConfig.ScreenStretch));
            }

            if (m_oclSimuLineData != null)
            {
                m_oclSimuLineData.Location = new Point(rClient.Width - (int)(200.0 * MMIConfig.ScreenStretch), rClient.Y);
                m_oclSimuLineData.Size = ReLayout.Size(200, 20);
            }

            if (m_oclAlarmTitle != null)
            {
                m_oclAlarmTitle.Location = new Point(rClient.X, rClient.Height - (int)(107.0 * MMIConfig.ScreenStretch));
                m_oclAlarmTitle.Size = ReLayout.Size(200, 20);
            }

            if (m_ocsSimu != null)
            {
                m_ocsSimu.Location = new Point(rClient.X, rClient.Y + (int)(20.0 * MMIConfig.ScreenStretch));
                // For a 724x410 client rectangle at the origin with stretch 1, the view is 452
                // wide (482 - 30) and 280 high, from y 20 to 300. The alarm title sits at y 303
                // and the list covers y 320 to 410.
                m_ocsSimu.Size = new Size(rClient.Width * 2 / 3 - (int)(30.0 * MMIConfig.ScreenStretch), rClient.Height - (int)(130.0 * MMIConfig.ScreenStretch));
            }

            if (m_obeSimuCoord != null)
            {
                m_obeSimuCoord.Location = new Point(rClient.Width * 2 / 3 - (int)(30.0 * MMIConfig.ScreenStretch), rClient.Y + (int)(20.0 * MMIConfig.ScreenStretch));
                // In the same example, the coordinate page starts at x 452 and is 271 wide and
                // (410 - 24) / 2 = 193 high. The program text starts one unit further right at x
                // 453 and at y 20 + 195 = 215, and is 270 by 195, so it reaches the bottom edge.
                m_obeSimuCoord.Size = new Size(rClient.Width / 3 + (int)(30.0 * MMIConfig.ScreenStretch), (rClient.Height - (int)(24.0 * MMIConfig.ScreenStretch)) / 2);
            }

            if (m_octSimuProg != null)
            {
                m_octSimuProg.Location = new Point(rClient.Width * 2 / 3 - (int)(29.0 * MMIConfig.ScreenStretch), (int)(20.0 * MMIConfig.ScreenStretch) + (rClient.Height - (int)(20.0 * MMIConfig.ScreenStretch)) / 2);
                m_octSimuProg.Size = new Size(rClient.Width / 3 + (int)(29.0 * MMIConfig.ScreenStretch), (rClient.Height - (int)(20.0 * MMIConfig.ScreenStretch)) / 2);
            }

            if (m_lstboxSimuAlarm != null)
            {
                m_lstboxSimuAlarm.Location = new Point(rClient.X, rClient.Height - (int)(90.0 * MMIConfig.ScreenStretch));
                m_lstboxSimuAlarm.Size = new Size(rClient.Width * 2 / 3 - (int)(30.0 * MMIConfig.ScreenStretch), (int)(90.0 * MMIConfig.ScreenStretch));
            }

            base.OnResize(e);
        }

        private void CreateScreen()
        {
            //萤幕大小
            ClientSize = ReLayout.Size(724, 410);

            ScreenName = "Scr_Simu";

            AddAction("ShowMenuSimulation", new DoActionHandler(SwitchSimuScr));
            AddAction("DoStep", new DoActionHandler(DoStep));
            AddAction("DoContinue", new DoActionHandler(DoContinue));
            AddAction("DoZoom", new DoActionHandler(DoZoom));
            AddAction("DoReset", new DoActionHandler(DoReset));
            AddAction("DoAbort", new DoActionHandler(DoAbort));
        }

        private void SwitchSimuScr(object sender, EventArgs e)
        {
            base.RaiseSwitchScreen();
        }

        private void DoStep(object sender, EventArgs e)
        {
            // Actions are registered in the constructor, before On_Init creates the view, so each
            // action handler checks for null.
            if (m_ocsSimu != null)
                m_ocsSimu.Step();
        }

        private void DoContinue(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                // Grid units follow Cnc.State[13]: 0 selects millimetres and any other value
                // selects inches.
                if (Cnc.State[13] == 0)
                    m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.Milimeter;
                else
                    m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.Inch;
                m_ocsSimu.Play();
            }
        }

        private void DoZoom(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
                m_ocsSimu.ToggleZoomFrame();
        }

        private void DoReset(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
                m_ocsSimu.CancelZoom();
        }

        private void DoAbort(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
                m_ocsSimu.Abort();
        }

        void ShowHelp(object sender, CncHelpEventArgs e)
        {
            base.RaiseShowHelp(this, e);
        }

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // The view's line number becomes a zero-based index, clamped at 0, before it is shown
            // in the text box.
            int nLineNumber = m_ocsSimu.LineNo - 1;

            if (nLineNumber < 0)
                nLineNumber = 0;

            if (m_ocsSimu.GroupID == 1)
                m_octSimuProg.LineNo = nLineNumber + m_nSimuStartLineNo;
            else
                m_octSimuProg.LineNo = nLineNumber;

            int[] nPos = new int[16];

            // Copies the first 16 axis positions of the view into a new array for the coordinate
            // page.
            for (int i = 0; i < 16; i++)
                nPos[i] = m_ocsSimu.Position[i];

            m_obeSimuCoord.UpdateDefineCoordValue("11", nPos);

            // With axes groups, the label shows the group and the line relative to the group
            // start, so LineNo 13 and start 4 give "L9". Without them it shows the raw line
            // number.
            if (Machine.isEnableAxesGroup)
            {
                m_oclSimuLineData.Text = " :" + m_ocsSimu.MainProgram + ",$" + m_ocsSimu.GroupID
                    + " L" + (m_ocsSimu.LineNo - m_nSimuStartLineNo);
            }
            else
                m_oclSimuLineData.Text = " :" + m_ocsSimu.MainProgram + " L" + m_ocsSimu.LineNo;
        }

        private void Smu_Simulation_OnAlarm(object sender, EventArgs e)
        {
            // Each alarm event rebuilds the whole list from the view's current alarms.
            RefreshSimulationAlarm();
        }

        private void Smu_Simulation_OnComplete(object sender, EventArgs e)
        {
            // For each axis the maximum is shown first, then the minimum.
            m_oclMargin.Text = "X=(" +
                m_ocsSimu.ObjectMargin.Xmax.ToString() + ", " +
                m_ocsSimu.ObjectMargin.Xmin.ToString() + ") Y=(" +
                m_ocsSimu.ObjectMargin.Ymax.ToString() + ", " +
                m_ocsSimu.ObjectMargin.Ymin.ToString() + ") Z=(" +
                m_ocsSimu.ObjectMargin.Zmax.ToString() + ", " +
                m_ocsSimu.ObjectMargin.Zmin.ToString() + ")";
        }

        private void SetSimuParamAndPlay()
        {
            // Simulation mode is 1 by default and 2 when the second axes group is simulated.
            // nCurrent becomes the start line and stays 0 without axes groups.
            int nSimuMode = 1;
            int nCurrent = 0;
            string strFileName = Paths.CncDir.NC + @"\" + Cnc.EditProgramName;
            // Alarms from a previous run are cleared and the text box is put in read mode before
            // the new file is loaded.
            m_lstboxSimuAlarm.Items.Clear();
            m_octSimuProg.OpMode = OCText.EOpMode.Read;

            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    // With axes groups, the group follows editor focus. Focus 1 loads the text
                    // from the file start to the "$2" marker and starts at the "$1" line;
                    // otherwise it loads from "$2" to the end and uses mode 2.
                    if (MMICommon.ScreenVar.ScrTxEditorFocus == 1)
                    {
                        m_octSimuProg.LoadFile(strFileName, "BOF", "$2");
                        nCurrent = NcFile.GetAxisGroupStartLineNo(strFileName, "$1");
                    }
                    else
                    {
                        m_octSimuProg.LoadFile(strFileName, "$2", "EOF");
                        nCurrent = NcFile.GetAxisGroupStartLineNo(strFileName, "$2");
                        nSimuMode = 2;
                    }
                    m_nSimuStartLineNo = nCurrent;
                    // The stored start line keeps the marker line, while the simulation starts one
                    // line after it.
                    nCurrent++;
                }
                else
                    m_octSimuProg.LoadFile(strFileName);
            }
            catch (Exception E)
            {
                // A load failure is reported with the file name appended, but setup and playback
                // still continue below.
                ShowMessageBox.Show(E.Message + strFileName, ResMap.Lookup("MMI::Simu::SimuGraph"));
            }

            m_ocsSimu.StartLineNumber = nCurrent;
            ComponentApi.SetSimulationInfo(m_ocsSimu, OCSimuView.EOpMode.Normal, Cnc.EditProgramName, nSimuMode);
            //設定檔中的範圍設定
            OCSimuView.TObjectMargin SimuMargin = new OCSimuView.TObjectMargin();
            // Registry variables 4033 to 4035 give the X, Y and Z minimums and 4036 to 4038 the
            // maximums passed to Play.
            SimuMargin.Xmin = Convert.ToDouble(Cnc.RegistryVar[4033]);
            SimuMargin.Ymin = Convert.ToDouble(Cnc.RegistryVar[4034]);
            SimuMargin.Zmin = Convert.ToDouble(Cnc.RegistryVar[4035]);
            SimuMargin.Xmax = Convert.ToDouble(Cnc.RegistryVar[4036]);
            SimuMargin.Ymax = Convert.ToDouble(Cnc.RegistryVar[4037]);
            SimuMargin.Zmax = Convert.ToDouble(Cnc.RegistryVar[4038]);
            // The draw range comes from separate registry strings and is applied before playback
            // starts.
            SetSimuDrawRange();

            if (Cnc.State[13] == 0)
                m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.Milimeter;
            else
                m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.Inch;

            m_ocsSimu.Play(SimuMargin);
        }

        private void SetSimuDrawRange()
        {
            // Each bound is one registry string. A leading 'N' makes the number after it an N
            // bound ("N100" gives 100); any other text is parsed whole as the M bound ("250" gives
            // 250). Empty or unparseable text, including "N" alone or a lowercase "n", leaves -1
            // for both.
            string strRangeMin = Cnc.RegistryVar.GetString(4004);
            string strRangeMax = Cnc.RegistryVar.GetString(4006);
            int drawBlockN1 = -1;
            int drawBlockN2 = -1;
            int drawBlockM1 = -1;
            int drawBlockM2 = -1;

            if (strRangeMin.Length > 0)
            {
                char cFirstChar = strRangeMin[0];
                switch (cFirstChar)
                {
                    case 'N':
                        try
                        {
                            drawBlockN1 = Convert.ToInt32(strRangeMin.Substring(1));
                        }
                        catch { }
                        break;
                    default:
                        try
                        {
                            drawBlockM1 = Convert.ToInt32(strRangeMin);
                        }
                        catch { }
                        break;
                }
            }


            if (strRangeMax.Length > 0)
            {
                char cFirstChar = strRangeMax[0];
                switch (cFirstChar)
                {
                    case 'N':
                        try
                        {
                            drawBlockN2 = Convert.ToInt32(strRangeMax.Substring(1));
                        }
                        catch { }
                        break;
                    default:
                        try
                        {
                            drawBlockM2 = Convert.ToInt32(strRangeMax);
                        }
                        catch { }
                        break;
                }
            }

            // At most one value of each N/M pair is set from a single string; the other stays -1.
            m_ocsSimu.SetDrawRange(drawBlockN1, drawBlockN2, drawBlockM1, drawBlockM2);
        }

        private void RefreshSimulationAlarm()
        {
            try
            {
                TAlarmInfo[] info;

                info = m_ocsSimu.Alarm.Dump();

                // The list is cleared before the null check, so a null dump leaves it empty.
                m_lstboxSimuAlarm.Items.Clear();

                if (info == null)
                    return;

                for (int i = 0; i < info.Length; i++)
                {
                    // Inserting at index 0 reverses the dump order, so the last alarm in the dump
                    // is shown at the top.
                    m_lstboxSimuAlarm.Items.Insert(0, MMIApi.AlarmInfo(false, info[i]));
                }

            }

            catch (Exception e)
            {
                // Any failure while reading or listing alarms is shown in a message box instead of
                // being thrown out of the alarm event.
                ShowMessageBox.Show("Error: ScrAlarm => RefreshHistoryAlarm" + e.Message);
            }
        }

    }
}
