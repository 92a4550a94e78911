/*
 * Shows serial servo drive parameters in a browser grid, one column per axis or spindle, for four
 * driver families, each with a common list and a full list. On_Init builds the browser, the popup
 * input panel and two timers, then starts PreLoadSchema on a background thread. That thread waits
 * for the servo schema, reads the driver info and builds up to eight ParamDescriptorZone tables
 * into m_ParamInfo, then sets m_bTableReady. Function-key actions pick a family or list, and
 * FillServoParam hands the matching table to the AxesParamDisplay. An edit comes from the input
 * line or from the popup, and a 200 ms timer then polls the write status, putting the held value
 * back into the cell on error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.ParamEnum;
using Calleno.MMICommon.SerialServoM3;
using EVendorID = Calleno.OpenCNC.SerialServoEnum.EVendorID;
using eSerialParamStatus = Calleno.OpenCNC.SerialServoEnum.EParamStatus;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Screen class whose members share the current table choice in m_CurServoParamType, the
	/// focused cell name in m_szParamNo and the preload and progress threads.
	/// </summary>
	public class Scr_SerialTuningM3 : ScreenBase
	{
        /// <summary>
        /// Each value is also the index of its table in m_ParamInfo. Even values select a family's
        /// common list, and the next odd value selects its full list.
        /// </summary>
        private enum ServoParamType : int
        {
            YAS_Sigma5_COM		= 0,
            YAS_Sigma5_ALL		= 1,
            YAS_Sigma7S_COM		= 2,
            YAS_Sigma7S_ALL		= 3,
			YAS_SigmaM_COM		= 4,
			YAS_SigmaM_ALL		= 5,
            CALLENO_COM = 6,
            CALLENO_ALL = 7,

            /// <summary>
            /// Equals 8, the number of tables, and sizes m_ParamInfo.
            /// </summary>
            COUNT
        }

        // Servo parameter tuning
        private System.Windows.Forms.Timer m_tmrBackgnd;
        /// <summary>
        /// Polls once a second until the axes parameters are ready, then enables the
        /// "SerialTunning" key and stops itself.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrButtonCheck;
        /// <summary>
        /// Static, so every instance sees the same list. ConstructSerialParamList replaces it on
        /// each preload, and ConstructParamDescriptor reads the vendor schema from it.
        /// </summary>
        private static List<SerialParamSchemaListM3> m_CommandListM3 = new List<SerialParamSchemaListM3>();
        private AxesParamDisplay m_ServoDisplay;
        private OCBrowser m_ocbServoParam;
        /// <summary>
        /// Holds one table per ServoParamType. An entry stays null when its family's title lists
        /// were never read.
        /// </summary>
        private ParamDescriptorZone[] m_ParamInfo = new ParamDescriptorZone[(int)ServoParamType.COUNT];

        /// <summary>
        /// Title lists per family, filled by ConstructSerialParamList. Each stays null when the
        /// driver info has no entry for that vendor.
        /// </summary>
        private List<string> m_YAS_Sigma5_ParamAll;
        private List<string> m_YAS_Sigma5_ParamComm;
        private List<string> m_YAS_Sigma7S_ParamAll;
        private List<string> m_YAS_Sigma7S_ParamComm;
		private List<string> m_CALLENO_ParamAll;
		private List<string> m_CALLENO_ParamComm;
		private List<string> m_YAS_SigmaM_ParamAll;
		private List<string> m_YAS_SigmaM_ParamComm;

        private Thread m_PreLoadThread;
        private Thread m_ProgressThread;
        private Frm_ProgressBox m_progressbar;
        /// <summary>
        /// Set to true by every family or list switch, so that FillServoParam jumps to the first
        /// parameter once and then clears it.
        /// </summary>
        private bool m_bFirstShow = true;
        /// <summary>
        /// Set only as the last step of PreLoadSchema. Until then the family switch handlers return
        /// without showing anything.
        /// </summary>
        private bool m_bTableReady = false;

        private Scr_TunningInput m_scrPopupInput;
        /// <summary>
        /// Browser component name of the focused or last edited cell. CParamWrite_Tick builds
        /// "&lt;name&gt;.Value" from it to put the value back after a failed write.
        /// </summary>
        private string m_szParamNo = "";
        /// <summary>
        /// Starts at 0, which is YAS_Sigma5_COM, until a family is chosen.
        /// </summary>
        private ServoParamType m_CurServoParamType;

        public Scr_SerialTuningM3()
		{
			// The name must be set before LoadScreen, and the actions are registered after it.
			CreateScreen();
			LoadScreen();
			InitFenuActionDic();
		}

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Hides the popup input panel if it is open, so it is not showing when this screen
            // comes back.
            if (ActivePanel != null)
            {
                ActivePanel.On_Hide(this, e);
                ActivePanel = null;
            }
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys go to the open popup first, then to the parameter display. Only keys the
            // display leaves unhandled reach the base screen.
            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(sender, e);
                return;
            }
            else if (m_ServoDisplay != null)
            {
                m_ServoDisplay.OnKeyDown(e);

                if (e.Handled) return;
            }

            base.On_KeyDown(sender, e);
        }

        public override void SetChildFocus()
        {
            if (ActivePanel == null)
            {
                if (m_ServoDisplay != null) m_ServoDisplay.Focus();
            }
            else ActivePanel.SetChildFocus();
		}

		public override void ProcessAction(object sender, ActionEventArgs e)
		{
            switch (e.Action)
            {
                // The popup is closed before its value is read, so it is already gone even when
                // the value is rejected.
                case "DoInputOK":
                    SwitchScreen(this, e.Action);
                    int nInputValue = m_scrPopupInput.GetValue();
                    // When GetValue returns the -99999999 marker, nothing is written and the
                    // display is not refilled.
                    if (nInputValue == -99999999) return;       // Error checking when input

                    ParamDescriptor PD = m_ServoDisplay.GetCurrentParamDescriptor();
                    PD.Value = nInputValue;

                    // Starts the 200 ms poll in CParamWrite_Tick, which watches the result of
                    // assigning the new value.
                    m_tmrBackgnd.Enabled = true;
                    return;

                case "DoInputCancel":
                    SwitchScreen(this, e.Action);
                    // Refills the grid from the current table so the cells show the held values
                    // again.
                    FillServoParam();
                    return;
            }

            // Actions not handled here go to the open popup, if there is one.
            if (ActivePanel != null) ActivePanel.ProcessAction(sender, e);
        }

        private void CreateScreen()
		{
			ScreenName = "Scr_SerialTuningM3";
		}

		/// <summary>
		/// Maps the function-key action names to handlers. The family switches and the common/full
		/// toggles all end in FillServoParam.
		/// </summary>
		private void InitFenuActionDic()
		{
            #region MainControl.Fenu
            AddAction("DoSwitchYASSigma5", new DoActionHandler(DoSwitchYASSigma5));
            AddAction("DoSwitchCALLENO", new DoActionHandler(DoSwitchCALLENO));
            AddAction("DoSwitchYASSigma7S", new DoActionHandler(DoSwitchYASSigma7S));
            AddAction("DoSwitchYASSigmaM", new DoActionHandler(DoSwitchYASSigmaM));
			AddAction("DoShowComParam", new DoActionHandler(DoShowComParam));
			AddAction("DoShowAllParam", new DoActionHandler(DoShowAllParam));
            #endregion
        }

        private void PreLoadSchema()
        {
            // These keys stay disabled while tables load. This runs on the preload thread, so once
            // the screen has its window they are changed, with the panel, on the screen's thread.
            EventHandler disableKeys = delegate
            {
                CustomApi.Fbr_FunctionKey.Button["DefaultParam"].Enabled = false;
                CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = false;

                ActivePanel = null;
            };
            if (InvokeRequired) BeginInvoke(disableKeys);
            else disableKeys(this, EventArgs.Empty);

            // Progress starts at 10 and rises by one per 1.5 s poll while the schema is not ready:
            // 11, 12 and so on, stopping at 99. An update is skipped while the progress form does
            // not exist yet.
            int nCount = 10;
            while (Machine.SerialServo.isSchemaReady == false)
            {
                if (m_progressbar != null && nCount < 99)
                    m_progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), ++nCount);
                Thread.Sleep(1500);
            }

            // Must run first, because the per-family builders below read the title lists and
            // m_CommandListM3 that it fills.
            ConstructSerialParamList();

            ConstructParam_Sigma5();    // Yas Sigma5
            #region ProcessBar
            if (m_progressbar != null)
                m_progressbar.Update(String.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "YAS_Sigma5"), 30);
            #endregion
            ConstructParam_Sigma7();    // Yas Sigma7
            #region ProcessBar
            if (m_progressbar != null)
                m_progressbar.Update(String.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "YAS_Sigma7S"), 50);
            #endregion
			ConstructParam_SigmaM();    // Yas SigmaM
			#region ProcessBar
			if (m_progressbar != null)
				m_progressbar.Update(String.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "YAS_SigmaM"), 70);
			#endregion
			ConstructParam_Calleno();    // Calleno
			#region ProcessBar
			if (m_progressbar != null)
				m_progressbar.Update(String.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"), "CALLENO"), 90);
			#endregion
			#region ProcessBar
			if (m_progressbar != null)
				m_progressbar.Update(ResMap.Lookup("MMI::SerialServo::FinishUpdateSerialTable"), 100);
            #endregion

            // Set only after all four families are built, so a switch never sees some tables built
            // and others not.
            m_bTableReady = true;
        }

        /// <summary>
        /// Runs on its own thread. Application.Run keeps a message loop for the progress form on
        /// that thread, so the thread lasts until the form closes.
        /// </summary>
        private void ShowLoadProgress()
        {
            m_progressbar = new Frm_ProgressBox();
            m_progressbar.ControlBox = false;
            m_progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), 10);
            m_progressbar.Activate();

            Application.Run(m_progressbar);
        }

        #region Screen Function
        public override void On_Init()
        {
            // Runs once per screen. Later calls return at once.
            if (isLoaded) return;

            m_scrPopupInput = new Scr_TunningInput();

            // OCBrowser
            #region OCBrowser
            m_ocbServoParam = new OCBrowser();
            // The browser is sized to the whole screen and resized again in OnResize.
            AddBrowserControlIntoScreen(m_ocbServoParam);
            m_ocbServoParam.HStretch = ReLayout.HStretch;
            m_ocbServoParam.VStretch = ReLayout.VStretch;
			m_ocbServoParam.Size = new Size(Width, Height);
            m_ocbServoParam.Text = "OCB_ServoParam";

            m_ocbServoParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_ServoParam_OnFocusChanged);
            m_ocbServoParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_ServoParam_OnHintChanged);
            m_ocbServoParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ServoParam_OnRequestEdit);

			m_ocbServoParam.BringToFront();
			#endregion

            // InputPanel setting
            m_scrPopupInput.Location = ReLayout.Point(195, 100);
            m_scrPopupInput.Size = ReLayout.Size(410, 360);
            m_scrPopupInput.Visible = false;
            
            m_scrPopupInput.DoPutHint += new DoPutHintEventHandler(TunningInput_DoPutHint);

            // Timer for parameter writting
            m_tmrBackgnd = new System.Windows.Forms.Timer();
            m_tmrBackgnd.Enabled = false;
            m_tmrBackgnd.Interval = 200;
            m_tmrBackgnd.Tick += new EventHandler(CParamWrite_Tick);

            // Timer for checking button "Serial Tuning"
            m_tmrButtonCheck = new System.Windows.Forms.Timer();
            m_tmrButtonCheck.Interval = 1000;
            m_tmrButtonCheck.Tick += new EventHandler(SerialParamButtonCheck);
            m_tmrButtonCheck.Enabled = true;

            // AxesParam Display
            m_ServoDisplay = new AxesParamDisplay(
                    Paths.Res.RePath("\\Common\\AppData\\SerialTunning_Layout.xml"),
					m_ocbServoParam);
            Controls.Add(m_scrPopupInput);

            // Started last, after every control exists, because it disables function keys and
            // clears ActivePanel through BeginInvoke.
            m_PreLoadThread = new Thread(PreLoadSchema);
            m_PreLoadThread.Start();
		}

        public override void On_Show()
		{
            // Waits on the progress thread and drops the thread references. See
            // ReleaseWorkingThreads.
            ReleaseWorkingThreads();
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the browser filling the client area after each resize.
            Rectangle rt = GetClientRect();
            if (m_ocbServoParam != null)
            {
                m_ocbServoParam.Location = new Point(rt.X, rt.Y);
                m_ocbServoParam.Size = new Size(rt.Width, rt.Height);
            }

            base.OnResize(e);
        }
        #endregion

        #region Switch Screen Function
        private void SwitchScreen(object sender, string szScreenName)
        {
            switch (szScreenName)
            {
                // Hides any open panel, then makes the popup the active panel so that keys and
                // actions are routed to it.
                case "DoShowInput":
                    if (ActivePanel != null) setScreenHide(ActivePanel);
                    setScreenShow(m_scrPopupInput);
                    ActivePanel = m_scrPopupInput;
                    ActivePanel.SetChildFocus();
                    return;

                case "DoInputOK":
                case "DoInputCancel":
                    {
                        // Closes the popup and returns focus to the display, because SetChildFocus
                        // focuses the display when no panel is active.
                        if (ActivePanel != null) setScreenHide(ActivePanel);
                        ActivePanel = null;
                        SetChildFocus();
                    }
                    return;

                default:
                    return;
            }
        }
        #endregion

        #region Do Function
        /// <summary>
        /// All four family switches follow the same steps. A press made before the tables are ready
        /// still changes the function keys and may start the progress window, but it shows no
        /// table, so the key must be pressed again later.
        /// </summary>
        private void DoSwitchYASSigma5(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();

            if (!m_bTableReady)
                return;

            // A family always opens on its common list.
            m_CurServoParamType = ServoParamType.YAS_Sigma5_COM;
            m_bFirstShow = true;

            RaiseSwitchScreen();
            FillServoParam();

            SetTitle("Yaskawa Sigma-5");
        }

        private void DoSwitchCALLENO(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();

            if (!m_bTableReady)
                return;

            m_CurServoParamType = ServoParamType.CALLENO_COM;
            m_bFirstShow = true;

            RaiseSwitchScreen();
            FillServoParam();

            SetTitle("Calleno");
        }

        private void DoSwitchYASSigma7S(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();

            if (!m_bTableReady)
                return;

            m_CurServoParamType = ServoParamType.YAS_Sigma7S_COM;
            m_bFirstShow = true;

            RaiseSwitchScreen();
            FillServoParam();

            SetTitle("Yaskawa Sigma-7S");
        }

		private void DoSwitchYASSigmaM(object sender, EventArgs e)
		{
            InitialSerialTuningSetting();

            if (!m_bTableReady)
                return;

			m_CurServoParamType = ServoParamType.YAS_SigmaM_COM;
			m_bFirstShow = true;

			RaiseSwitchScreen();
			FillServoParam();

			SetTitle("Yaskawa Sigma-M");
		}

		/// <summary>
		/// Keeps the family and selects its common list. The switch covers all eight values, so a
		/// change of family is never possible here.
		/// </summary>
		private void DoShowComParam(object sender, EventArgs e)
        {
            switch (m_CurServoParamType)
            {
                case ServoParamType.YAS_Sigma5_COM:
                case ServoParamType.YAS_Sigma5_ALL:
                    m_CurServoParamType = ServoParamType.YAS_Sigma5_COM;
                    break;

                case ServoParamType.YAS_Sigma7S_COM:
                case ServoParamType.YAS_Sigma7S_ALL:
                    m_CurServoParamType = ServoParamType.YAS_Sigma7S_COM;
                    break;

				case ServoParamType.YAS_SigmaM_COM:
				case ServoParamType.YAS_SigmaM_ALL:
					m_CurServoParamType = ServoParamType.YAS_SigmaM_COM;
					break;
				case ServoParamType.CALLENO_COM:
				case ServoParamType.CALLENO_ALL:
					m_CurServoParamType = ServoParamType.CALLENO_COM;
					break;
			}
            m_bFirstShow = true;
            RaiseSwitchScreen();
			FillServoParam();
		}

        /// <summary>
        /// Keeps the family and selects its full list.
        /// </summary>
        private void DoShowAllParam(object sender, EventArgs e)
        {
            switch (m_CurServoParamType)
            {
                case ServoParamType.YAS_Sigma5_COM:
                case ServoParamType.YAS_Sigma5_ALL:
                    m_CurServoParamType = ServoParamType.YAS_Sigma5_ALL;
                    break;

                case ServoParamType.YAS_Sigma7S_COM:
                case ServoParamType.YAS_Sigma7S_ALL:
                    m_CurServoParamType = ServoParamType.YAS_Sigma7S_ALL;
                    break;

				case ServoParamType.YAS_SigmaM_COM:
				case ServoParamType.YAS_SigmaM_ALL:
					m_CurServoParamType = ServoParamType.YAS_SigmaM_ALL;
					break;
				case ServoParamType.CALLENO_COM:
				case ServoParamType.CALLENO_ALL:
					m_CurServoParamType = ServoParamType.CALLENO_ALL;
					break;
			}
            m_bFirstShow = true;
            RaiseSwitchScreen();
			FillServoParam();
		}
        #endregion

        #region Timer Tick Function
        /// <summary>
        /// Keeps polling every 200 ms while the status is Busy. Any other status stops the timer.
        /// </summary>
        private void CParamWrite_Tick(object sender, EventArgs e)
        {
            int nStaus = m_ServoDisplay.GetParamStatus();
            if (nStaus == (int)eSerialParamStatus.Busy) return;

            m_tmrBackgnd.Enabled = false;

            // On Error, the browser cell named in m_szParamNo gets the display's current value,
            // which replaces the text the user typed.
            if (nStaus == (int)eSerialParamStatus.Error)
                m_ocbServoParam.ComponentProperty[m_szParamNo + ".Value"] = m_ServoDisplay.GetCurrentParam();
        }

        /// <summary>
        /// Serves as a one-shot check: the timer disables itself on the first tick that finds the
        /// axes parameters ready.
        /// </summary>
        private void SerialParamButtonCheck(object sender, EventArgs e)
        {
            if (Machine.SerialServo.isAxesParamReady)
            {
                m_tmrButtonCheck.Enabled = false;
                CustomApi.Fbr_FunctionKey.Button["SerialTunning"].Enabled = true;
            }
        }
        #endregion

        #region OCBrowser Event
        private void OCB_ServoParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ServoDisplay == null) return;

            m_ServoDisplay.OnFocusChanged(e);
            // Records the focused cell so that a later write error can be shown in the right cell.
            m_szParamNo = e.ComponentName;
        }

        private void OCB_ServoParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ServoDisplay == null) return;
            // The hint text comes from the display for the cell that now has focus.
            RaisePutHint(this, new HintEventArgs(m_ServoDisplay.OnHintChanged()));
        }

        private void OCB_ServoParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_ServoDisplay == null) return;

			// Without the "EditSerialTuningParam" right, the request is marked handled and nothing
			// is applied to the cell or the display.
			if ((AuthoManager.CheckActionValid("EditSerialTuningParam")) == false)
			{
				RaiseReadInputLine(this, this);
				e.bHandled = true;
				return;
			}

            RaiseReadInputLine(this, this);
            // An empty input line opens the popup instead. e.bHandled stays false on this path.
            if (InputLineValue.Length == 0)
            {
                ShowInputScreen();
                return;
            }

			// The typed text goes into the cell and is read back, so the display receives the
			// value as the browser holds it.
			m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
			string szUserInput = m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"];
			m_ServoDisplay.SetCurrentParam(szUserInput);
            m_szParamNo = e.ComponentName;
			// Starts the status poll, whose error path uses m_szParamNo set just above.
			m_tmrBackgnd.Enabled = true;

            e.bHandled = true;
        }
        #endregion

        #region TunningInput
        private void TunningInput_DoPutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }
        #endregion
        private void InitialSerialTuningSetting()
        {
			// On a machine without serial servos nothing happens, not even the function-key bar
			// change.
			if (!Machine.isSerialServo)
				return;

            // Checking if the schema table is ready
            if (m_bTableReady == false &&
                m_ProgressThread == null)
            {
                m_ProgressThread = new Thread(ShowLoadProgress);
                m_ProgressThread.Start();
            }

            RaiseChangeFenu(this, new HintEventArgs("SerialTunning"));

			// The two home-set keys follow EnableAbsHomeSet on every family switch.
			if (Machine.SerialServo.EnableAbsHomeSet())
			{
				CustomApi.Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = true;
				CustomApi.Fbr_FunctionKey.Button["HomeSet"].Enabled = true;
			}
			else
            {
				CustomApi.Fbr_FunctionKey.Button["AbsoluteHomeSet"].Enabled = false;
				CustomApi.Fbr_FunctionKey.Button["HomeSet"].Enabled = false;
			}
        }

        private static int GetTotalBackupRecord()
        {
            int nCount = 0;
			return nCount;
        }

        /// <summary>
        /// Builds one table for a vendor. There is one column for each axis driven by that vendor
        /// and not used as a spindle, then one column for each spindle on such an axis, and one row
        /// for each title in szArrayList. The result is stored at m_ParamInfo[nType].
        /// </summary>
        private void ConstructParamDescriptor(EVendorID curVendorID, string[] szArrayList, int nType)
        {
            int nRecordCount = 0;
            List<int> recordList    = new List<int>();
            List<int> recordSpindle = new List<int>();

            EVendorID[] VendorIDArray = Machine.SerialServo.VendorIDByAxisArray;

            // VendorIDByAxisArray is read one-based: element i+1 is the vendor of axis i, and
            // element 0 is skipped. Example: with vendors [-, S7, S7, S5, S7] and AxisSpindleArray
            // [4, 0], a Sigma7 table gets axes 0 and 1 here, and axis 3 is skipped as spindle 1.
            for (int i = 0; i < Machine.SerialServo.VendorIDByAxisArray.Length - 1; i++)
            {
                bool bExist = false;
                if (VendorIDArray[i + 1] == curVendorID)
                {
                    // An axis number listed in AxisSpindleArray is a spindle, so it is added in
                    // the spindle pass instead.
                    for (int n = 0; n < Machine.SerialServo.AxisSpindleArray.Length; n++)
                    {
                        if (Machine.SerialServo.AxisSpindleArray[n] == i + 1)
                        {
                            bExist = true;
                            break;
                        }
                    }

                    if (bExist == false)
                    {
                        nRecordCount++;
                        recordList.Add(i);
                    }
                }
            }

            for (int i = 0; i < Machine.SerialServo.AxisSpindleArray.Length; i++)
            {
                // A zero entry means that spindle slot is not mapped to an axis.
                if (Machine.SerialServo.AxisSpindleArray[i] == 0) continue;

                // In the example above, slot 0 holds axis number 4, which is Sigma7, so
                // recordSpindle gets 0.
                if (VendorIDArray[Machine.SerialServo.AxisSpindleArray[i]] == curVendorID)
                {
                    nRecordCount++;
                    recordSpindle.Add(i);
                }
            }

            // Search for matching serialSchema list
            int nMatchRecord = 0;
            // nMatchRecord stays 0 when no entry has this vendor.
            for (int j = 0; j < m_CommandListM3.Count; j++)
            {
                if (m_CommandListM3[j].VendorID == curVendorID)
                {
                    nMatchRecord = j; break;
                }
            }

            // Configure param info
            ParamDescriptorZone PDZ = new ParamDescriptorZone(EParamType.SerialParamM3, nRecordCount, szArrayList.Length);
            for (int i = 0; i < nRecordCount; i++)
            {
                int index = 0;
                // Axis columns come first and use the axis name. Spindle columns follow and use
                // "S" with a one-based slot number. In the example the columns are axis 0, axis 1
                // and "S1", whose index is 4 - 1 = 3.
                if (i < recordList.Count)
                {
                    index = recordList[i];
                    PDZ.SetColumnTitle(i, Machine.Axis.GetName(index, true));
                }
                else
                {
                    int index2 = recordSpindle[i - recordList.Count];
                    index = Machine.SerialServo.AxisSpindleArray[index2] -1;
                    PDZ.SetColumnTitle(i, "S" + (index2 + 1).ToString());
                }

                for (int j = 0; j < szArrayList.Length; j++)
                {
                    // Each cell loads parameter j from the vendor schema for zero-based drive
                    // index 'index'.
                    PDZ[i, j].LoadParamInfo(szArrayList[j], m_CommandListM3[nMatchRecord], index);
                }
            }

            m_ParamInfo[nType] = PDZ;
        }

        private void ConstructSerialParamList()
        {
			// Replaces the shared schema list. A vendor with no entry in the list keeps null title
			// lists, and the per-family builders skip such a family.
			m_CommandListM3 = DriverInfoM3.GetDriverInfo();

			for (int nIndex = 0; nIndex < m_CommandListM3.Count; nIndex++)
			{
				switch(m_CommandListM3[nIndex].VendorID)
				{
					case EVendorID.EVendorID_Sigma5:
						m_YAS_Sigma5_ParamAll = m_CommandListM3[nIndex].GetAllParamTitleList();
						m_YAS_Sigma5_ParamComm = m_CommandListM3[nIndex].GetCommParamTitleList();
						break;
					case EVendorID.EVendorID_Sigma7:
						m_YAS_Sigma7S_ParamAll = m_CommandListM3[nIndex].GetAllParamTitleList();
						m_YAS_Sigma7S_ParamComm = m_CommandListM3[nIndex].GetCommParamTitleList();
						break;
					case EVendorID.EVendorID_SigmaM:
						m_YAS_SigmaM_ParamAll = m_CommandListM3[nIndex].GetAllParamTitleList();
						m_YAS_SigmaM_ParamComm = m_CommandListM3[nIndex].GetCommParamTitleList();
						break;
					case EVendorID.EVendorID_Internal:
						m_CALLENO_ParamAll = m_CommandListM3[nIndex].GetAllParamTitleList();
						m_CALLENO_ParamComm = m_CommandListM3[nIndex].GetCommParamTitleList();
						// The common list must be reordered here, before ConstructParam_Calleno
						// builds its columns from that order.
						ReArrangeCallenoParam();
						break;
				}
			}
        }

        /// <summary>
        /// Opens the popup for the focused parameter. It returns quietly if there is no descriptor,
        /// no schema for the family's vendor, or no schema entry for the parameter title.
        /// </summary>
        private void ShowInputScreen()
        {
            if (m_ServoDisplay == null) return;

            ParamDescriptor PD = m_ServoDisplay.GetCurrentParamDescriptor();
            if (PD == null) return;

            EVendorID currVID = EVendorID.EVendorID_None;
            switch (m_CurServoParamType)
            {
                case ServoParamType.YAS_Sigma5_COM:
                case ServoParamType.YAS_Sigma5_ALL:
                    currVID = EVendorID.EVendorID_Sigma5;
                    break;
                case ServoParamType.YAS_Sigma7S_COM:
                case ServoParamType.YAS_Sigma7S_ALL:
                    currVID = EVendorID.EVendorID_Sigma7;
                    break;
                case ServoParamType.YAS_SigmaM_COM:
                case ServoParamType.YAS_SigmaM_ALL:
                    currVID = EVendorID.EVendorID_SigmaM;
                    break;
                case ServoParamType.CALLENO_COM:
                case ServoParamType.CALLENO_ALL:
                    currVID = EVendorID.EVendorID_Internal;
                    break;
            }

            SerialParamSchemaListM3 SSL = DriverInfoM3.GetDriverInfoByVendorID(currVID);
            if (SSL == null) return;
            SerialParamSchema PS = SSL.FetchCommand(PD.Title);
            if (PS == null) return;

			// Only a parameter whose schema has SubParams is edited as subitems, and their count
			// comes from nCount.
			int nSubItemCount = 0;
			if (PS.SubParams != null)	// parameter with subitems
				nSubItemCount = PS.nCount;

            // The layout must be loaded before the input details are filled into it.
            ProcessPopupInputXML(nSubItemCount);   
            ProcessPopupInputInfo(nSubItemCount, PD, PS);

            SwitchScreen(this, "DoShowInput");
        }

        private void ProcessPopupInputXML(int nSubItemCount)
        {
            string szXMLFileName = "";

            // Repeat=4
            if (nSubItemCount == 0)
            {
                szXMLFileName = "SerialTunning_Input1.xml";
            }
            else if (nSubItemCount > 4)
            {
                szXMLFileName = "SerialTunning_Input2.xml";
            }
            else
            {
                szXMLFileName = "SerialTunning_Input3.xml";
            }

            StreamReader reader = new StreamReader(Paths.Res.RePath(
                        string.Format("\\Common\\AppData\\{0}", szXMLFileName)));
            string szInput = reader.ReadToEnd();
            reader.Close();

            // The layouts contain Repeat="4". For subitems it is replaced by the real count, so 6
            // subitems give Repeat="6" and 4 leave it as it is.
            if (nSubItemCount > 0)
            {
				string szTemp = "Repeat=\"" + Convert.ToString(nSubItemCount) + "\"";
				szInput = szInput.Replace("Repeat=\"4\"", szTemp);
            }

            m_scrPopupInput.UpdateScreen(szInput, szXMLFileName);
        }

        private void ProcessPopupInputInfo(int nSubItemCount, ParamDescriptor PD, SerialParamSchema ParamSchema)
        {
            Scr_TunningInput.InputScreenType screenType = Scr_TunningInput.InputScreenType.Singal;

            List<InputDetail> InputDetailList = new List<InputDetail>();
            // Any "H" in the range, in either case, makes the value edited as hexadecimal.
            bool bIsHexadecimal = PD.Range.ToUpper().IndexOf("H") >= 0;     // String of Hexadecimal has been attached an "H" identifier in param schema

            string szTitle = "";
            string szCaption = "";
            if (nSubItemCount == 0)     // Signal Item
            {
                InputDetail DBInfo = new InputDetail();

                if (bIsHexadecimal)
                {
                    szTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") +
                                " -- " + ResMap.Lookup("MMI::SerialServo::HexadecimalType");

                    // A 4-byte parameter shows 8 hex digits, and any other size shows 4. For
                    // example, 255 with nSize 2 gives "00FF" and "Long:4H".
                    DBInfo.szValue = ParamSchema.nSize == 4 ? PD.Value.ToString("X8") : PD.Value.ToString("X4");
                    DBInfo.szFormat = ParamSchema.nSize == 4 ? "Long:8H" : "Long:4H";
                }
                else
                {
                    szTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") +
                                " -- " + ResMap.Lookup("MMI::SerialServo::DecimalType");

                    DBInfo.szValue = PD.Value.ToString();
                    DBInfo.szFormat = "Long";
                }

                DBInfo.szRange = PD.Range;
                DBInfo.szPermission = ParamSchema.szPermission;
                InputDetailList.Add(DBInfo);
            }
            else
            {
                screenType = Scr_TunningInput.InputScreenType.Multi;

                szTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- " +
                        ResMap.Lookup("MMI::SerialServo::HexadecimalType");

                // All sub items are represented as Hexadecimals
                for (int i = 0; i < nSubItemCount; i++)
                {
                    InputDetail DBInfo = new InputDetail();

                    int nBitsCount = ParamSchema.SubParams[i].nTotalBits;
                    // This counts hex digits, rounded up: 6 bits give 6/4 + 1 = 2 digits and
                    // "Long:2H".
                    int nBytes = (nBitsCount / 4) + ((nBitsCount % 4) > 0 ? 1:0);

                    // Each subitem is cut out of the whole value by mask and shift. For example, 4
                    // bits starting at bit 8 give mask 0xF00, and the value 0x1234 shows "2".
                    uint nMask =  Convert.ToUInt32((Math.Pow(2, nBitsCount) - 1)) << ParamSchema.SubParams[i].nBitStart;
                    DBInfo.szValue = string.Format("{0:X}", (PD.Value & nMask) >> ParamSchema.SubParams[i].nBitStart);
                    DBInfo.szFormat = "Long:" + Convert.ToString(nBytes) + "H";
                    DBInfo.szRange = ParamSchema.SubParams[i].szRange;
                    DBInfo.nBits = nBitsCount;
                    DBInfo.szCaption = ParamSchema.SubParams[i].szDescription;
                    DBInfo.szPermission = ParamSchema.szPermission;
                    InputDetailList.Add(DBInfo);
                }
            }

            // Update OCBrowser
            m_scrPopupInput.PutTitleString(szTitle);
            // szCaption is still empty here. Multi-item captions travel in each InputDetail.
            m_scrPopupInput.SetInputDetail(InputDetailList, szCaption, screenType);
        }

        // Release working threads
        private void ReleaseWorkingThreads()
        {
            // Release progress bar thread
            if (m_ProgressThread != null)
            {
                // Blocks until the progress thread's message loop ends, which happens only after
                // its form closes.
                m_ProgressThread.Join();
                m_ProgressThread = null;
            }

            if (m_progressbar != null) m_progressbar = null;

            // Release PreLoadSchema thread
            if (m_PreLoadThread != null)
                m_PreLoadThread = null;
        }

        private void FillServoParam()
        {            
            // Every case selects m_ParamInfo at the index equal to the enum value, so the table
            // follows m_CurServoParamType directly.
            switch (m_CurServoParamType)
            {
                case ServoParamType.YAS_Sigma5_COM:
                    m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.YAS_Sigma5_COM];
                    break;

                case ServoParamType.YAS_Sigma5_ALL:
                    m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.YAS_Sigma5_ALL];
                    break;

                case ServoParamType.YAS_Sigma7S_COM:
                    m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.YAS_Sigma7S_COM];
                    break;

                case ServoParamType.YAS_Sigma7S_ALL:
                    m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.YAS_Sigma7S_ALL];
                    break;

				case ServoParamType.YAS_SigmaM_COM:
					m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.YAS_SigmaM_COM];
					break;

				case ServoParamType.YAS_SigmaM_ALL:
					m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.YAS_SigmaM_ALL];
					break;
				case ServoParamType.CALLENO_COM:
					m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.CALLENO_COM];
					break;

				case ServoParamType.CALLENO_ALL:
					m_ServoDisplay.ParamInfo = m_ParamInfo[(int)ServoParamType.CALLENO_ALL];
					break;
			}

			if (m_bFirstShow)
            {
                // Only the first fill after a switch moves to the first parameter. A refill after
                // a cancelled input keeps the cursor where it was.
                m_ServoDisplay.JumpToFirstParam();
                m_bFirstShow = false;
            }

            m_ServoDisplay.Show();
		}

        private void ReArrangeCallenoParam()
        {
            // PnF40 is moved to the head of the common list. If PnF40 is absent, Insert still adds
            // it at position 0. This must run before ConstructParam_Calleno, which builds columns
            // from this list's order.
            m_CALLENO_ParamComm.Remove("PnF40");
            m_CALLENO_ParamComm.Insert(0, "PnF40");
        }

        /// <summary>
        /// The common and full tables are built only when both title lists exist. Otherwise both
        /// entries in m_ParamInfo stay null. The other three family builders work the same way.
        /// </summary>
        private void ConstructParam_Sigma5()
        {
            if (m_YAS_Sigma5_ParamComm == null ||
                m_YAS_Sigma5_ParamAll == null)
                return;

			ConstructParamDescriptor(EVendorID.EVendorID_Sigma5, m_YAS_Sigma5_ParamComm.ToArray(), (int)ServoParamType.YAS_Sigma5_COM);
			ConstructParamDescriptor(EVendorID.EVendorID_Sigma5, m_YAS_Sigma5_ParamAll.ToArray(), (int)ServoParamType.YAS_Sigma5_ALL);
		}
        
        private void ConstructParam_Sigma7()
        {
            if (m_YAS_Sigma7S_ParamComm == null ||
                m_YAS_Sigma7S_ParamAll == null)
                return;

			ConstructParamDescriptor(EVendorID.EVendorID_Sigma7, m_YAS_Sigma7S_ParamComm.ToArray(), (int)ServoParamType.YAS_Sigma7S_COM);
			ConstructParamDescriptor(EVendorID.EVendorID_Sigma7, m_YAS_Sigma7S_ParamAll.ToArray(), (int)ServoParamType.YAS_Sigma7S_ALL);
		}

		private void ConstructParam_SigmaM()
		{
			if (m_YAS_SigmaM_ParamAll == null ||
				m_YAS_SigmaM_ParamComm == null)
				return;

			ConstructParamDescriptor(EVendorID.EVendorID_SigmaM, m_YAS_SigmaM_ParamComm.ToArray(), (int)ServoParamType.YAS_SigmaM_COM);
			ConstructParamDescriptor(EVendorID.EVendorID_SigmaM, m_YAS_SigmaM_ParamAll.ToArray(), (int)ServoParamType.YAS_SigmaM_ALL);
		}
		private void ConstructParam_Calleno()
		{
			if (m_CALLENO_ParamComm == null ||
				m_CALLENO_ParamAll == null)
				return;

			ConstructParamDescriptor(EVendorID.EVendorID_Internal, m_CALLENO_ParamComm.ToArray(), (int)ServoParamType.CALLENO_COM);
			ConstructParamDescriptor(EVendorID.EVendorID_Internal, m_CALLENO_ParamAll.ToArray(), (int)ServoParamType.CALLENO_ALL);
		}

		/// <summary>
		/// Writes the family name into the caption of the browser's type label.
		/// </summary>
		private void SetTitle(string szTitle)
        {
            string szName = "Lab_SerialServoTypeName.Caption";

            m_ocbServoParam.ComponentProperty[szName] = szTitle;
        }
    }
}
