/*
 * Runs the machining monitor screen: one or two program text boxes, a tool-path simulation view
 * and a browser status page built from an XML layout, all refreshed from polled CNC state. The
 * constructor picks the layout file, builds the sub screens, fills the action table and takes a
 * baseline of the simulation settings. On_Init then builds the controls once, On_Show registers
 * polling, reloads files and starts both timers, and On_Hide stops the 300 ms timer and status
 * refresh. On each 100 ms tick the screen reloads the text and simulation views when the program,
 * its file time or the simulation settings change, and moves the cursor. On each 300 ms tick it
 * updates the status values. Fenu actions go through a name-to-handler table and are then passed
 * on to whichever sub panel is active.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
namespace Calleno.MMICommon
{
    public class Scr_Monitor : ScreenBase
    {
        /// <summary>
        /// Number of simulation setting slots: CatchSimuSetting fills slots 0 to 12 from registry
        /// variables and slot 13 from the unit state, and isSimuSettingChange compares all
        /// fourteen.
        /// </summary>
        const int MAX_SIMUSETTINGITEM = 14;
        private OCSimuView m_ocsMonitor;
        private OCText m_octMonProg;
        private OCText m_octMonProg2;
        private OB_Extension m_obeMonStatus;
        private System.Windows.Forms.Timer m_tmr100ms;
        private System.Windows.Forms.Timer m_tmr300ms;
        private Scr_MonSubData m_scrMonSubData;
        /// <summary>
        /// Set once a simulation alarm has been shown in AUTO mode, so SimuErr pops only one alarm
        /// per load. It is cleared only when LoadOCSimuFile reloads because IsNeedRedrawOCSimu
        /// reported a change, not on a forced reload.
        /// </summary>
        private bool m_bPopAlarmYet = false;
        private Scr_PopupMessage m_scrMsgDisplay = new Scr_PopupMessage();
        private Scr_SpindleInfo m_scrSpindleInfo;
        private Scr_AxisLoadingRate m_scrAxisLoadingRate = null;
        /// <summary>
        /// Name of the browser component that last took focus. OnEditorClose uses it to act only
        /// when the edit came from the N-label input.
        /// </summary>
        private string m_szFocusField = "";
        /// <summary>
        /// Evaluated once at construction. It gates every use of m_scrAxisLoadingRate, which
        /// CreateScreen only creates under the same condition and which is null otherwise.
        /// </summary>
        private bool m_bARMSerialServo = (Platform.isARM && Machine.isSerialServo);
        /// <summary>
        /// Last coordinate value read from the run-cursor register. The 100 ms tick compares
        /// against it to detect a switch between axis groups. Starting at 0 means the first tick
        /// that reads a non-zero value forces a simulation reload.
        /// </summary>
        private int m_nPreR21 = 0;
        private int m_nSimuGroupID = 1;
        private int m_nSimuStartLineNo = 1;
        private O888800_BPHandler m_LineSearch;
        private int m_iAxesGroupStartLineNo = 0;
        private bool m_bKeepToolWearVisible = false;
        /// <summary>
        /// Cache of the four group tool numbers. RefershMultiTool writes a registry variable only
        /// when the polled value differs from its slot, so the registry is not rewritten on every
        /// tick.
        /// </summary>
        private int[] m_nKeepToolNoArray = new int[4];
        private bool m_bKeepSimulationVisible = true;
        /// <summary>
        /// Index into MonDataPageNum selecting which sub page SwitchSubDataPage shows. It is
        /// advanced modulo MAXPAGENUM by DoParameterSet and reset to 0 by the old-MMI path of
        /// ShowMenuRun.
        /// </summary>
        private short m_nMonDataCurPage = 0;
        /// <summary>
        /// File times recorded at the last text load, one per axis group. IsMainProgramFileModified
        /// compares fresh times against these to decide whether to reload.
        /// </summary>
        private DateTime m_lastWriteTime;
        private DateTime m_lastWriteTime2;
        /// <summary>
        /// Write time of the simulated main program at the last simulation load, compared by
        /// IsSimuProgramModified.
        /// </summary>
        private DateTime m_SimulastWriteTime;
        /// <summary>
        /// True while the user is working in the simulation view (zoom frame on). SetChildFocus
        /// then gives focus to the view instead of the status page.
        /// </summary>
        private bool m_bSimuWork = false;    
        private string m_szMonSTDData_XML = "";
        /// <summary>
        /// Page count for the sub page cycle: 3 on ARM allows reaching SpindleInfo (page 2), 2
        /// elsewhere cycles only between pages 0 and 1.
        /// </summary>
        private readonly int MAXPAGENUM = (Platform.isARM) ? 3 : 2;
        /// <summary>
        /// Set by a failed text or simulation load together with m_szLoadErr. On_Show reports the
        /// message once and clears the flag, and LoadFiles clears it at the start of each load.
        /// </summary>
        private bool m_bFileLoadErr = false;
        private string m_szLoadErr = "";
        /// <summary>
        /// Computed once in the field initializer, before the constructor body runs. It reads the
        /// spindle index from a PLC register, subtracts one and looks up AxisSpindle. The
        /// loading-rate meter is enabled only when that entry lies in 0..16, for example 3 gives
        /// true and -1 or 17 gives false.
        /// </summary>
        private bool m_bShowLoadingRate = ((Machine.Param.AxisSpindle[Calleno.OpenCNC.Cnc.PLC.RRegister.Polling(791) - 1] < 0) || (Machine.Param.AxisSpindle[Calleno.OpenCNC.Cnc.PLC.RRegister.Polling(791) - 1] > 16)) ? false : true;

        #region --- ScrMonitor Action ---
        /// <summary>
        /// Maps fenu action names to handlers. It is filled by InitFenuActionDic and used by
        /// ProcessAction, where a name missing from the table is ignored.
        /// </summary>
        private Dictionary<String, DoActionHandler> m_fenuDoAction = new Dictionary<String, DoActionHandler>();
        #endregion
        public Scr_Monitor()
        {
            // The layout path must be set first, because On_Init and every layout helper read
            // m_szMonSTDData_XML.
            SetBrowserXML();
            // Creates the sub data screen before On_Init, which adds it to Controls and positions
            // it in OnResize.
            CreateScreen();
            InitFenuActionDic();
            // Records the current simulation settings as the baseline, so the first
            // isSimuSettingChange call only reports real changes.
            CatchSimuSetting(m_nSimuSettingValArray);
            LoadScreen();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Polling is registered again in On_Show, so hide and show must stay paired.
            UnRegisterPollingDevice();

            // Set all control invisible
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }

            // Disable timer to unused cpu resource
            m_tmr300ms.Enabled = false;
            
            // Leaving simulation work mode makes the next SetChildFocus go to the status page.
            m_bSimuWork = false;
            // Stops coordinate updates and refresh of both the status page and the simulation view
            // while hidden. The 100 ms timer keeps running.
            m_obeMonStatus.UpdateCoordData(false);
            m_obeMonStatus.RefreshEnabled = false;
            m_ocsMonitor.RefreshEnabled = false;
        }

        public override void ProcessKeyInFinish()
        {
            if (ActivePanel != null)
            {
                // An open sub panel handles key-in completion itself. Otherwise the base screen
                // does.
                ActivePanel.ProcessKeyInFinish();
            }
            else
            {
                base.ProcessKeyInFinish();
            }
        }

        public override void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter while the simulation view has focus and no panel is open ends simulation work
            // mode and returns focus to the status page.
            if (ActivePanel == null && e.KeyCode == Keys.Return && m_ocsMonitor.Focused)
            {
                m_bSimuWork = false;
                SetChildFocus();
            }
            else if (e.KeyData == Keys.F9)
            {
                if (m_scrMonSubData.Visible)
                {
                    // The F9 help page depends on whether the run-parameter sub screen is showing.
                    // KeyData is matched exactly, so F9 with a modifier key does not show help.
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpRunParam.htm", ""));
                }
                else
                {
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpRun.htm", ""));
                }
            }

            // Page keys scroll the coordinate box. On ARM serial-servo machines the loading-rate
            // rows are rebuilt so they follow the axes now displayed.
            if (e.KeyCode == Keys.Next)
            {
                m_obeMonStatus.CoordBoxPageDown();
                if (m_bARMSerialServo) UpdateAxisLoadingRateBoxInfo();
            }
            if (e.KeyCode == Keys.Prior)
            {
                m_obeMonStatus.CoordBoxPageUp();
                if (m_bARMSerialServo) UpdateAxisLoadingRateBoxInfo();
            }
        }

        /// <summary>
        /// Focus goes to the active sub panel first, then to the simulation view while in work
        /// mode, and otherwise to the status page.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
            else if (m_bSimuWork)
            {
                m_ocsMonitor.Focus();
            }
            else
            {
                m_obeMonStatus.Focus();
            }
        }

        public override void ProcessAction(Object sender, ActionEventArgs e)
        {
            try
            {
                // The handler is looked up and invoked in one step. An unknown action name throws
                // KeyNotFoundException, which is swallowed, and so is any such exception raised
                // inside a handler.
                m_fenuDoAction[e.Action].Invoke(sender, e);
            }
            catch (KeyNotFoundException)
            {
            }

            // 傳事件給小頁面
            if (ActivePanel != null)
            {
                // Runs whether or not this screen had a handler, so sub panels see every action.
                ActivePanel.ProcessAction(sender, e);
            }
        }

        public override void ReadInputLine(string szValue)
        {
            // Stores text pushed in from the input line. Scr_DoReadInput hands this value to the
            // sub screen that asked for it.
            InputLineValue = szValue;
        }

        #region Polling Procedure
        public override void RegisterPollingDevice()
        {
            // Device-buffer polling is used only in TCP mode. Otherwise both register and
            // unregister do nothing.
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            // Dropping the previous registration first keeps repeated On_Show calls from
            // registering the same buffer twice.
            UnRegisterPollingDevice();
            // Monitoring data
            List<CncDeviceObject> devicelist = new List<CncDeviceObject>();
            devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 1002));

            devicelist.Add(new CncDeviceObject(EDevice_Type.SYSTEM_VAR, 1822, (byte)1));
            devicelist.Add(new CncDeviceObject(EDevice_Type.SYSTEM_VAR, 1823, (byte)1));

            // Extra registers are polled only when axis groups are enabled, and two more only when
            // tool data is saved. This matches the register numbers that On_Init restores from
            // registry variables.
            if (Machine.isEnableAxesGroup)
            {
                devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 525));
                devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 535));
                if (Machine.Param.isSaveToolData)
                {
                    devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 545));
                    devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 555));
                }
            }


            devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 1010));
            devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 1011));

            devicelist.Add(new CncDeviceObject(EDevice_Type.PLC_REGISTER, 18));
            //status
            devicelist.Add(new CncDeviceObject(EDevice_Type.STACKPRM, 3207));

            // All devices are registered under the status page's window handle, which is also the
            // key that UnRegisterPollingDevice removes.
            Cnc.RegisterDeviceBuffer(m_obeMonStatus.Handle, devicelist);

            m_obeMonStatus.RegisterPageUpdateInfo();
        }

        public override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            Cnc.UnRegisterDeviceBuffer(m_obeMonStatus.Handle);
        }
        #endregion

        #region  Layout and User interface  procedure
        /// <summary>
        /// Builds and wires all controls. The isLoaded guard makes the work happen only once
        /// however often it is called.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded) return;

            // object initial
            m_ocsMonitor = new OCSimuView();
            m_octMonProg = new OCText();
            m_octMonProg2 = new OCText();
            m_obeMonStatus = new OB_Extension();
            m_tmr100ms = new System.Windows.Forms.Timer();
            m_tmr300ms = new System.Windows.Forms.Timer();
            m_scrSpindleInfo = new Scr_SpindleInfo();

            // Publishes the simulation view and both text boxes through CustomApi so other code
            // can reach them.
            CustomApi.OCS_Monitor = m_ocsMonitor;
            CustomApi.OCT_Monitor_First = m_octMonProg;
            CustomApi.OCT_Monitor_Second = m_octMonProg2;

            // ocsMonitor
            m_ocsMonitor.RefreshEnabled = false;//avoid timer, let it don't auto run
            m_ocsMonitor.Visible = false;

            m_ocsMonitor.ForeColor = Color.Pink;
            m_ocsMonitor.BackColor = MMIConfig.SimulationBackColor;//Set the background color.
            m_ocsMonitor.FrameColor = Color.Yellow;
            m_ocsMonitor.GridColor = Color.Gray;
            m_ocsMonitor.OnAlarm += new EventHandler(SimuErr);

            // obBackgnd0
            AddBrowserControlIntoScreen(m_obeMonStatus);

            m_obeMonStatus.HStretch = ReLayout.HStretch;
            m_obeMonStatus.VStretch = ReLayout.VStretch;

            m_obeMonStatus.Location = ReLayout.Point(0, 0);
            m_obeMonStatus.Size = ReLayout.Size(800, 470);
            // Focus, edit and hint events of the status page drive the N-label break-point search
            // in m_obeMonStatus_OnEditorClose.
            m_obeMonStatus.OnFocusChanged +=  m_obeMonStatus_OnFocusChanged; 
            m_obeMonStatus.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_obeMonStatus_OnEditorClose);
            m_obeMonStatus.OnRequestEdit +=new OCBrowser.RequestEditEventHandler(m_obeMonStatus_OnRequestEdit);
            m_obeMonStatus.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_obeMonStatus_OnHintChanged);
            m_obeMonStatus.RefreshEnabled = false;
            m_obeMonStatus.Visible = true;
            // Loads the layout chosen by SetBrowserXML into the status page. Panel rectangles for
            // the other controls are read from the same file.
            m_obeMonStatus.LoadPage_OB_Extension(m_szMonSTDData_XML, true);

            // Shows the spindle loading meter only on ARM serial-servo machines whose spindle
            // lookup passed the range check.
            DisplayLoadingRate(m_bARMSerialServo && m_bShowLoadingRate);

            m_octMonProg.BackColor = MMIConfig.ScrMonitorBackColor;
            m_octMonProg.ForeColor = MMIConfig.ScrMonitorForeColor;
            m_octMonProg.BarColor = MMIConfig.ScrMonitorBarColor;
            m_octMonProg.Font = new System.Drawing.Font(@MMIConfig.ProgFontType, (MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch), FontStyle.Regular);
            m_octMonProg.Text = "";
            m_octMonProg.Visible = true;
            m_octMonProg.OpMode = OCText.EOpMode.Cursor_Locked;

            m_octMonProg2.BackColor = MMIConfig.ScrMonitorBackColor;
            m_octMonProg2.ForeColor = MMIConfig.ScrMonitorForeColor;
            m_octMonProg2.BarColor = MMIConfig.ScrMonitorBarColor;
            m_octMonProg2.Font = new System.Drawing.Font(@MMIConfig.ProgFontType, (MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch), FontStyle.Regular);
            m_octMonProg2.Text = "";
            m_octMonProg2.OpMode = OCText.EOpMode.Cursor_Locked;
            // The second program box exists for every machine but is shown only when axis groups
            // are enabled.
            m_octMonProg2.Visible = Machine.isEnableAxesGroup;

            // Scr_SpindleInfo
            m_scrSpindleInfo.Visible = false;
            // Browser actions raised by the spindle info panel are forwarded unchanged through
            // this screen.
            m_scrSpindleInfo.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);

            m_LineSearch = new O888800_BPHandler();
            // Progress from the line search arrives through this event and is shown in the popup
            // by LineSearch_GetPercentage.
            m_LineSearch.GetPercentage += new O888800_BPHandler.GetPercentageHandler(LineSearch_GetPercentage);

            // timer
            m_tmr100ms.Enabled = true;
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);

            m_tmr300ms.Enabled = false;
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);

            // 加入小畫面的道Frame
            this.Controls.Add(m_scrMonSubData);
            this.Controls.Add(m_scrSpindleInfo);

            this.Controls.Add(m_ocsMonitor);
            this.Controls.Add(m_octMonProg);
            this.Controls.Add(m_octMonProg2);

            // On the new MMI a mill starts with the simulation hidden and a lathe with it shown.
            // On the old MMI it always starts shown.
            if (Machine.isNewMMI)
            {
                if (Machine.isMill)
                    m_bKeepSimulationVisible = false;
                else
                    m_bKeepSimulationVisible = true;
            }
            else
            {
                m_bKeepSimulationVisible = true;
            }


            // Restores the four kept tool numbers from registry variables into their PLC registers
            // and into the cache. Later changes are written back by RefershMultiTool only when
            // they differ.
            if (Machine.Param.isSaveToolData)
            {
                int nval;
                nval = Calleno.OpenCNC.Cnc.RegistryVar[10420];
                Calleno.OpenCNC.Cnc.PLC.RRegister[525] = Calleno.OpenCNC.Cnc.RegistryVar[10420];
                m_nKeepToolNoArray[0] = nval;
                nval = Calleno.OpenCNC.Cnc.RegistryVar[10421];
                Calleno.OpenCNC.Cnc.PLC.RRegister[535] = Calleno.OpenCNC.Cnc.RegistryVar[10421];
                m_nKeepToolNoArray[1] = nval;
                nval = Calleno.OpenCNC.Cnc.RegistryVar[10422];
                Calleno.OpenCNC.Cnc.PLC.RRegister[545] = Calleno.OpenCNC.Cnc.RegistryVar[10422];
                m_nKeepToolNoArray[2] = nval;
                nval = Calleno.OpenCNC.Cnc.RegistryVar[10423];
                Calleno.OpenCNC.Cnc.PLC.RRegister[555] = Calleno.OpenCNC.Cnc.RegistryVar[10423];
                m_nKeepToolNoArray[3] = nval;
            }

            // Places the program text boxes from the layout's panel rectangles, then OnResize
            // places the simulation view and sub screens.
            LayoutOCText();
            //　Refresh the current status
            OnResize(null);            

        }
     
        /// <summary>
        /// Turns on polling, refresh and both timers, and reloads the program views.
        /// </summary>
        public override void On_Show()
        {
            // 註冊monitoring data
            RegisterPollingDevice();

            m_obeMonStatus.UpdateCoordData(true);
            m_obeMonStatus.RefreshEnabled = true;

            if (Machine.isNewMMI)
            {
                // On the new MMI the current sub page is shown again on every show.
                ShowParameterSet();
            }

            // Program boxes are brought to the front. ShowSimu then brings the simulation view
            // above them when it is meant to be visible.
            m_octMonProg.BringToFront();
            if (Machine.isEnableAxesGroup)
            {
                m_octMonProg2.BringToFront();
            }

            ShowSimu();
            PutMainTitle("STR::Fenu::Main::MenuRun");

            // refresh the GcodeBox first
            LoadOCSimuFile(Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO);
            LoadOCTextFile(Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO);

            m_tmr100ms.Enabled = true;
            m_tmr300ms.Enabled = true;

            // A load error is reported once. The message box appears only when the current group 1
            // program still passes the NC file check.
            if (m_bFileLoadErr)
            {
                m_bFileLoadErr = false;
                if (Tools.NcFile.CheckNCFileValid(Cnc.State.CurrentExeProgram(1)) == Paths.LibApi.NcFileResult.OK)
                {
                    ShowMessageBox.Show(m_szLoadErr, ResMap.Lookup("MMI::Run::Title"));
                }
            }

        }
        /// <summary>
        /// Positions the simulation view and both sub screens. It is called with null from On_Init
        /// and by the framework on resize.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle cliRect = GetClientRect();
            CustomApi.PanelRectangle dTagPanel;

            if (m_ocsMonitor != null)
            {
                AdjustSimuViewSize();
            }

            if (m_scrMonSubData != null)
            {
                // The sub data and spindle info screens share the Pan_RunSubStatus rectangle from
                // the layout.
                dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunSubStatus");
                if (dTagPanel.DataValid)
                {
                    m_scrMonSubData.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                    m_scrMonSubData.Size = ReLayout.Size(dTagPanel.Width, dTagPanel.Height);
                }
                else
                {
                    // Fallback without a layout rectangle: the screen size is unstretched and fed
                    // through ReLayout. For example, an 800-pixel-wide screen at stretch 1 gives x
                    // = 800 * 2 / 3 - 30 = 503 and width 800 / 3 + 30 = 296.
                    m_scrMonSubData.Location = ReLayout.Point((int)(this.Width / MMIConfig.ScreenStretch) * 2 / 3 - 30, 0);
                    m_scrMonSubData.Size = ReLayout.Size((int)(this.Width / MMIConfig.ScreenStretch) / 3 + 30, (int)(this.Height / MMIConfig.ScreenStretch));
                }
            }

            if (m_scrSpindleInfo != null)
            {
                dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunSubStatus");
                if (dTagPanel.DataValid)
                {
                    m_scrSpindleInfo.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                    m_scrSpindleInfo.Size = ReLayout.Size(dTagPanel.Width, dTagPanel.Height);
                }
                else
                {
                    // This fallback uses raw client pixels instead of ReLayout, and only the top
                    // half of the height plus 5.
                    m_scrSpindleInfo.Location = new Point(cliRect.X + cliRect.Width * 2 / 3 - 30, 0);
                    m_scrSpindleInfo.Size = new Size(cliRect.Width / 3 + 30, cliRect.Height / 2 + 5);
                }
            }
            base.OnResize(e);
        }
        #endregion

        /// <summary>
        /// Shared body of the ShowMenuRun and ShowMenuRunNext actions. szFenuname picks which fenu
        /// to show and may be null or empty to keep the current one.
        /// </summary>
        private void ShowMenuRun(string szFenuname)
        {
            if (Machine.isNewMMI)
            {
                // On the new MMI the simulation is hidden here and shown again by DoShowSimu at
                // the end, unless the tool wear view is kept.
                if (m_bKeepSimulationVisible)
                {
                    m_ocsMonitor.Visible = false;
                    m_ocsMonitor.RefreshEnabled = false;
                    CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = false;
                }
            }
            else
            {
                // The old MMI always returns to a visible simulation and sub page 0, and closes
                // any tool wear view.
                m_bKeepSimulationVisible = true;
                m_nMonDataCurPage = 0;
                RaiseBrowserAction(this, new ActionEventArgs("DoHideToolWear"));

            }

            // Set all control invisible
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }

            // Shows this screen itself now that any sub panel is hidden.
            DoShow(this);

            if (szFenuname != null && szFenuname.Length > 0)
            {
                CustomApi.ChangeFenuDependOnType(szFenuname, (int)CustomApi.ECmdFenuType.FENU);
            }

            SetChildFocus();

            if (!Machine.isNewMMI)
                return;

            // When tool wear was kept open, the tool set screen is raised again without changing
            // the fenu and the simulation is hidden. Otherwise the simulation and the current sub
            // page are shown.
            if (m_bKeepToolWearVisible)
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuLathe"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuMill"));
                    RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
                }

                DoHideSimu(this, new ActionEventArgs("DoHideSimu"));
            }
            else
            {
                DoShowSimu(this, new ActionEventArgs("DoHideSimu"));
            }
        }

        /// <summary>
        /// Applies the visibility preference in m_bKeepSimulationVisible to the view, its refresh
        /// and the GraphAdjust fenu button.
        /// </summary>
        private void ShowSimu()
        {
            if (!m_bKeepSimulationVisible)
            {
                m_ocsMonitor.Visible = false;
                m_ocsMonitor.RefreshEnabled = false;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = false;
            }
            else
            {
                m_ocsMonitor.Visible = true;
                m_ocsMonitor.BringToFront();
                m_ocsMonitor.RefreshEnabled = true;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = true;
            }
        }

        /// <summary>
        /// The new MMI shows the page selected by m_nMonDataCurPage. The old MMI has only the sub
        /// data screen, which is shown if it is not already the active panel.
        /// </summary>
        private void ShowParameterSet()
        {
            if (Machine.isNewMMI)
            {
                SwitchSubDataPage();
            }
            else
            {
                if (ActivePanel != m_scrMonSubData)
                {
                    // Set all control invisible
                    if (ActivePanel != null) setScreenHide(ActivePanel);

                    ActivePanel = m_scrMonSubData;
                    setScreenShow(m_scrMonSubData);
                }
            }            

            if (Machine.isEnableAxesGroup)
            {
                CustomApi.Fbr_FunctionKey.Button["GCodeDisplaySwitch"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["GCodeDisplaySwitch"].Visible = true;
            }
        }

        /// <summary>
        /// Hides the current panel, then shows the page for m_nMonDataCurPage. Page 0 leaves no
        /// active panel, so focus returns to the status page.
        /// </summary>
        private void SwitchSubDataPage()
        {
            if (ActivePanel != null) setScreenHide(ActivePanel);

            switch (m_nMonDataCurPage)
            {
                case (int)MonDataPageNum.GcodeState:
                    ActivePanel = null;
                    if (m_scrAxisLoadingRate != null) setScreenHide(m_scrAxisLoadingRate);
                    SetChildFocus();
                    break;

                case (int)MonDataPageNum.MonData:
                    ActivePanel = m_scrMonSubData;
                    if (m_scrAxisLoadingRate != null) setScreenHide(m_scrAxisLoadingRate);
                    setScreenShow(ActivePanel);
                    break;

                case (int)MonDataPageNum.SpindleInfo:
                    // On ARM serial servo the loading-rate panel is shown first, and then the
                    // spindle info panel is shown and becomes the active panel. Both end up
                    // visible.
                    ShowAxisLoadingRate();
                    ActivePanel = m_scrSpindleInfo;
                    setScreenShow(ActivePanel);
                    break;
            }
        }

        private void ShowAxisLoadingRate()
        {
            // Without ARM serial servo no loading-rate screen exists, so this returns before
            // touching it.
            if (!m_bARMSerialServo) return;

            ActivePanel = m_scrAxisLoadingRate;
            UpdateAxisLoadingRateBoxInfo();
            setScreenShow(ActivePanel);
        }

        /// <summary>
        /// Fills nAxisIDArray, whose length must be at least the panel's row count, with the axis
        /// IDs shown in the coordinate box. Unused rows get 0 and surplus axes are dropped. For
        /// example, 5 rows and displayed axes {1,2,3} give {1,2,3,0,0}.
        /// </summary>
        private void GetDisplayAxisInfo(int[] nAxisIDArray)
        {
            int nMaxRow = m_scrAxisLoadingRate.MaxLoadBoxRow;
            int[] nDispalyAxis = m_obeMonStatus.GetDisplayAxisID(0);
            int nMAxesNum = nDispalyAxis.Length;


            for (int i = 0; i < nMaxRow; ++i)
            {
                if (i < nMAxesNum)
                {
                    nAxisIDArray[i] = nDispalyAxis[i];
                }
                else
                {
                    nAxisIDArray[i] = 0;
                }
            }

        }

        /// <summary>
        /// Rebuilds the loading-rate rows from the axes now displayed. Callers must check
        /// m_bARMSerialServo first, because the screen is null otherwise.
        /// </summary>
        private void UpdateAxisLoadingRateBoxInfo()
        {
            int[] nAxisIDArray = new int[m_scrAxisLoadingRate.MaxLoadBoxRow];
            GetDisplayAxisInfo(nAxisIDArray);
            m_scrAxisLoadingRate.UpdateAxisLoadingRateBoxRows(nAxisIDArray);
        }

        #region  Procedure for viewing tool path
        private void DisplayLoadingRate(bool bVisible)
        {
            // The flag is written as the bool's string form ("True" or "False") into the three
            // loading-rate components of the status page.
            m_obeMonStatus.ComponentProperty["Met_LoadingRate.Visible"] = bVisible.ToString();
            m_obeMonStatus.ComponentProperty["Lab_LoadingRate.Visible"] = bVisible.ToString();
            m_obeMonStatus.ComponentProperty["Lab_Percent.Visible"] = bVisible.ToString();
        }

        /// <summary>
        /// Overwrites the file in the NC folder. With axis groups it writes one "$n" header and a
        /// blank line per group, for example 2 groups give "$1", blank, "$2", blank. Otherwise it
        /// writes a single blank line.
        /// </summary>
        private void CreateEmptyNcFile(string szFilename)
        {
            StreamWriter objWriter = new StreamWriter(Paths.CncDir.NC + @"\" + szFilename, false);

            if (Machine.isEnableAxesGroup)
            {
                int nAxesGroupNum = Cnc.OptionProtect.getModeGroupCoordNumber();
                for (int i = 0; i < nAxesGroupNum; ++i)
                {
                    objWriter.WriteLine("$" + (i + 1).ToString());
                    objWriter.WriteLine();
                }
            }
            else
            {
                objWriter.WriteLine();
            }
            objWriter.Close();
        }

        // Handle the CNC Mode Changed
        void On_CncModeChanged(object sender, EventArgs e)
        {   
            // Entering MDI rebuilds the MDIBlock file when it is missing or its group headers no
            // longer match the group count.
            if (Cnc.State.CncMode == Cnc.ECncMode.MDI &&
                (!File.Exists(Paths.CncDir.NC + "\\" + "MDIBlock") || 
                !Tools.NcFile.isFitAxesGpNumber(Paths.CncDir.NC + "\\" + "MDIBlock")))
			{
                CreateEmptyNcFile("MDIBlock");
			}
            // Refresh the GcodeBox
            LoadOCSimuFile(Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO);
            LoadOCTextFile(Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO);
        }

        // Handle the CNC Status Changed
        void On_CncStatusChanged(object sender, EventArgs e)
        {
            // Refresh the GcodeBox first
            LoadOCSimuFile(Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO);
            LoadOCTextFile(Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO);
        }

        /// <summary>
        /// Both timers stop here. On_Show turns both timers back on.
        /// </summary>
        void Cnc_SvoPowerOff(object sender, EventArgs e)
        {
            // Timers stay off until the next On_Show.
            m_tmr100ms.Enabled = false;
            m_tmr300ms.Enabled = false;
        }

        #endregion

        private void LoadOCSimuFile(bool bMustReload)
        {
            // Evaluated before the try block and on every call, even when the view is not loaded
            // yet. It can update the stored simulation settings as a side effect.
            bool _loadSimu = IsNeedRedrawOCSimu();

            try
            {
                if (isLoaded)
                {
                    if (_loadSimu || bMustReload)
                    {
                        // Stops any running simulation before its mode, program and group are
                        // changed.
                        m_ocsMonitor.Abort();
                        // Mode comes from the CNC mode, and the program name depends on whether a
                        // worklist is running.
                        m_ocsMonitor.OpMode = GetMonitorSimuBoxMode();
                        ComponentApi.SetSimulationInfo(m_ocsMonitor, m_ocsMonitor.OpMode,  GetProgramnameForOCSimu(), m_nSimuGroupID);                        
                        if (_loadSimu)  
                        {
                            m_bPopAlarmYet = false;
                        }

                        OCSimuView.TObjectMargin margin;

                        #region margin set
                        // Margins come from settings slots 7 to 12, which CatchSimuSetting reads
                        // from registry variables 4033 to 4038.
                        margin.Xmin = Convert.ToDouble(m_nSimuSettingValArray[7]);
                        margin.Ymin = Convert.ToDouble(m_nSimuSettingValArray[8]);
                        margin.Zmin = Convert.ToDouble(m_nSimuSettingValArray[9]);
                        margin.Xmax = Convert.ToDouble(m_nSimuSettingValArray[10]);
                        margin.Ymax = Convert.ToDouble(m_nSimuSettingValArray[11]);
                        margin.Zmax = Convert.ToDouble(m_nSimuSettingValArray[12]);
                        #endregion

                        // Slot 4 holds registry variable 4030, the same variable compared with
                        // CNC_MODE_AUTO elsewhere. When it equals 2 the simulation is configured
                        // but not played.
                        if (m_nSimuSettingValArray[4] != 2)
                        {
                            PlaySimuWithUnitMode(margin);
                        }

                        // Recorded so IsSimuProgramModified only reports later edits of this file.
                        m_SimulastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + m_ocsMonitor.MainProgram);                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are kept for On_Show to report instead of being raised from a timer tick.
                m_bFileLoadErr = true;
                m_szLoadErr = ex.Message;
            }

        }

        /// <summary>
        /// Reloads the program text when the file time changed, the box shows a different file or
        /// bMustReload is set. The new file times are recorded before loading, so the next check
        /// compares against them.
        /// </summary>
        private void LoadOCTextFile(bool bMustReload)
        {
            try
            {
                if (isLoaded)
                {
                    if (IsMainProgramFileModified() || !IsOCTextFile_EqualTo_CurrentProgram() || bMustReload)
                    {
                        // With no current program name, nothing is reloaded and the old text
                        // stays.
                        if (CurrentProgramName.Length != 0)
                        {
                            // Fill Text Box
                            if (Machine.isEnableAxesGroup)
                            {
                                // A network DNC program takes both groups from the single DNC
                                // file, so both times are read from it.
                                if (Cnc.State.CurrentExeProgram(1) == "NETDNC" && Cnc.State.CurrentExeProgram(2) == "NETDNC")
                                {
                                    m_lastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
                                    m_lastWriteTime2 = GetProgramModifiedTime(DNCVar.DNC_FileName);
                                    if (DNCVar.DNC_FileName != "")
                                    {
                                        LoadFiles(Path.GetDirectoryName(DNCVar.DNC_FileName), Path.GetFileName(DNCVar.DNC_FileName));
                                    };
                                }
                                else
                                {
                                    m_lastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1));
                                    m_lastWriteTime2 = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(2));
                                    LoadFiles(Paths.CncDir.NC, CurrentProgramName);
                                }
                            }
                            else
                            {
                                if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
                                {
                                    m_lastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
                                    if (DNCVar.DNC_FileName != "")
                                    {
                                        LoadFiles(Path.GetDirectoryName(DNCVar.DNC_FileName), Path.GetFileName(DNCVar.DNC_FileName));
                                    }
                                }
                                else
                                {
                                    m_lastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1));
                                    LoadFiles(Paths.CncDir.NC, CurrentProgramName);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                m_bFileLoadErr = true;
                m_szLoadErr = ex.Message;
            }


        }

        /// <summary>
        /// In single-program or MDI mode this is the CNC's group 1 main program. In worklist mode
        /// it is the program picked by CurrentProgramName.
        /// </summary>
        private string GetProgramnameForOCSimu()
        {
            if (RunProgramStateFlag != (int)programSourceType.Worklist || Cnc.State.CncMode == Cnc.ECncMode.MDI)
            {
                return Cnc.State.MainProgram(1);
            }
            return CurrentProgramName;
        }

        private bool IsSimuProgramModified()
        {
            // A missing file yields the default DateTime, which differs from a stored real time
            // and so counts as a change once.
            DateTime LastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.MainProgram(1));

            if (m_SimulastWriteTime != LastWriteTime)
                return true;

            return false;
        }

        /// <summary>
        /// Order of checks: a DNC program never triggers a redraw, then a program name change, then
        /// a file time change, then a settings change. The settings check is reached only when the
        /// earlier ones are false.
        /// </summary>
        private bool IsNeedRedrawOCSimu()
        {
            if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
            {
                return false;
            }

            if (m_ocsMonitor.MainProgram != GetProgramnameForOCSimu())
            {
                return true;
            }

            if (IsSimuProgramModified())
            {

                return true;
            }
            if (isSimuSettingChange())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unit state 0 selects a metric grid and any other value English. This overload plays with
        /// the view's current margins and is used by the zoom escape and refresh actions.
        /// </summary>
        private void PlaySimuWithUnitMode()
        {
            if (Cnc.State.Polling(13) == 0)
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.Metric;
            }
            else
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.English;
            }

            m_ocsMonitor.Play();
        }

        /// <summary>
        /// Same unit selection as the overload above, but plays within the margins read from the
        /// simulation settings.
        /// </summary>
        private void PlaySimuWithUnitMode(OCSimuView.TObjectMargin margin)
        {
            if (Cnc.State[13] == 0)
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.Metric;
            }
            else
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.English;
            }

            m_ocsMonitor.Play(margin);
            
        }
        /// <summary>
        /// True when the first box already shows either the current NC-folder program or the DNC
        /// file.
        /// </summary>
        private bool IsOCTextFile_EqualTo_CurrentProgram()
        {
            if (m_octMonProg.FileName == Paths.CncDir.NC + "\\" + CurrentProgramName || m_octMonProg.FileName == DNCVar.DNC_FileName)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares fresh file times with those recorded at the last text load. With axis groups a
        /// change in either group's file counts. In DNC mode both times come from the one DNC file.
        /// </summary>
        private bool IsMainProgramFileModified()
        {
            DateTime lastWriteTime;
            if (Machine.isEnableAxesGroup)
            {
                DateTime lastWriteTime2;

                if (Cnc.State.CurrentExeProgram(1) == "NETDNC" && Cnc.State.CurrentExeProgram(2) == "NETDNC")
                {
                    lastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
                    lastWriteTime2 = GetProgramModifiedTime(DNCVar.DNC_FileName);
                }
                else
                {
                    lastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1));
                    lastWriteTime2 = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(2));
                }

                if (m_lastWriteTime != lastWriteTime || m_lastWriteTime2 != lastWriteTime2)
                    return true;
            }
            else
            {
                if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
                {
                    lastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
                }
                else
                {
                    lastWriteTime = GetProgramModifiedTime(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1));
                }

                if (m_lastWriteTime != lastWriteTime)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Baseline of the simulation settings, refreshed by isSimuSettingChange whenever it
        /// detects a difference.
        /// </summary>
        int[] m_nSimuSettingValArray=new int[MAX_SIMUSETTINGITEM];

        /// <summary>
        /// Worklist record index kept in a global variable. The setter ignores values below -1, and
        /// -1 means the record index is taken from global variable 909 instead.
        /// </summary>
        private int CurrentWorkRecord
        {
            get { return Convert.ToInt32(Cnc.GlobalVar[910]); }
            set { if (value >= -1) Cnc.GlobalVar[910] = value; }
        }

        /// <summary>
        /// Worklist program names sit 10 global-variable slots apart. For example, record 3 reads
        /// the string at WorklistSelectProgram + 30.
        /// </summary>
        private string CurrentProgramName
        {
            get
            {
                if (RunProgramStateFlag != (int)programSourceType.Worklist || Cnc.State.CncMode == Cnc.ECncMode.MDI)
                {
                    return Cnc.State.CurrentExeProgram(1);
                }
                else
                {
                    if (CurrentWorkRecord == -1)
                    {
                        return Cnc.GlobalVar.GetString((int)myGlobalVar.WorklistSelectProgram + (Convert.ToInt32(Cnc.GlobalVar[909]) * 10));
                    }
                    return Cnc.GlobalVar.GetString((int)myGlobalVar.WorklistSelectProgram + (CurrentWorkRecord * 10));
                }
            }

        }

        /// <summary>
        /// Source of the running program kept in a global variable. An unset value reads as
        /// SingleProgram, and the setter accepts only the two enum values.
        /// </summary>
        private int RunProgramStateFlag
        {
            get
            {
                if (Cnc.GlobalVar[(int)myGlobalVar.RunScr_Program_State] != null)
                    return Convert.ToInt32(Cnc.GlobalVar[(int)myGlobalVar.RunScr_Program_State]);
                return (int)programSourceType.SingleProgram;
            }
            set
            {
                if (value == (int)programSourceType.SingleProgram || value == (int)programSourceType.Worklist)
                    Cnc.GlobalVar[(int)myGlobalVar.RunScr_Program_State] = value;
            }
        }

        private DateTime GetProgramModifiedTime(string szNcFile)
        {
            if (File.Exists(szNcFile))
            {
                return Tools.NcFile.LastWriteTime(szNcFile);
            }
            // A missing file maps to the default DateTime (year 1), which compares equal for every
            // missing file.
            return new DateTime();//"0001/01/01  00:00:00"
        }

        private void m_obeMonStatus_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_obeMonStatus.HintLine));
        }

        #region Initalization 
        /// <summary>
        /// Builds sub screens and subscribes to CNC and program-selection events. It runs from the
        /// constructor before On_Init.
        /// </summary>
        private void CreateScreen()
        {
            m_scrMonSubData = new Scr_MonSubData();

            if (Platform.isARM && Machine.isSerialServo)
            {
                m_scrAxisLoadingRate = new Scr_AxisLoadingRate();
                m_scrAxisLoadingRate.Visible = false;
                m_scrAxisLoadingRate.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
                m_scrAxisLoadingRate.Text = "Scr_AxisLoad";
                // The loading-rate screen exists only on ARM serial-servo machines, the same
                // condition as m_bARMSerialServo.
                this.Controls.Add(this.m_scrAxisLoadingRate);
            }

            //Pop Up Message
            m_scrMonSubData.Visible = false;
            m_scrMonSubData.DoReadInput += new DoReadInputHandler(Scr_DoReadInput);
            m_scrMonSubData.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);

            m_scrMsgDisplay.Location = new Point(100, 150);
            m_scrMsgDisplay.Size = new Size(600, 194);
            // The popup used by break-point search is parented here but stays hidden until a
            // search starts. Closing it runs PopupScreenClose.
            m_scrMsgDisplay.Parent = this;
            m_scrMsgDisplay.DoExitScreen += new DoExitScreenEventHandler(PopupScreenClose);
            m_scrMsgDisplay.Visible = false;


            //  按鈕事件
            this.ClientSize = (ReLayout.Size(724, 410));
            // Selecting a main program elsewhere switches this screen back to single-program mode.
            MMIApi.DoSelectedMainProgram += new MMIApi.DoSelectedMainProgramEventHandler(MMIApi_DoSelectedMainProgram);
            // These handlers reload the program views on mode and status changes and stop the
            // timers on servo power off.
            CncEvent.CncModeChanged += new EventHandler(On_CncModeChanged);
            CncEvent.CncStatusChanged += new EventHandler(On_CncStatusChanged);
            CncEvent.CncSvoPowerOff +=new EventHandler(Cnc_SvoPowerOff);

            ScreenName = "Scr_Monitor";
        }

        private void m_obeMonStatus_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusField = e.ComponentName;

            //avoid that hint of higher screens uses not wash out
            RaisePutHint(this, new HintEventArgs(""));
        }

        private void m_obeMonStatus_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // 作動中不讓使用者按 ENTER
            if (e.ComponentName == "Inp_NLabelValue" && Machine.Status.isBusy)
            {
                // Marks the edit as handled so the editor does not open, and clears the input box
                // while the machine is busy.
                e.bHandled = true;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RunnungCannotInp"), ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"));
                CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
            }
        }

        private void m_obeMonStatus_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {

            string szInput;
            string szCtrl;
            string szNCode;
            int nElement = 0;
            int nNcodeVal = 0;
            // Run-cursor coordinate register, read once at the start. It decides which axis group
            // receives the break line.
            int nCurCoord = Cnc.PLC.RRegister[(int)PLC_R_Reserved_2.Run_Cursor_Coord];

            if (!Visible)
                return;

            // Only edits of the N-label input start a break-point search.
            if (m_szFocusField != "Inp_NLabelValue")
                return;

            // only check has input eContinue
            szInput = m_obeMonStatus.ComponentProperty[m_szFocusField + ".Value"].Trim();
            // Nothing is done without a group 1 program or with empty input.
            if (Cnc.State.CurrentExeProgram(1).Length == 0 || szInput.Length == 0)
                return;

		    //Ask Break Point Search
		    DialogResult nResult;
            nResult = ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::SearchWait"), ResMap.Lookup("MMI::Run::Title"), Frm_MMIMessageBox.InputButton.OKCancel);
            if (nResult == DialogResult.Cancel)
                return;
            // Analyze the Sym for search 
            szCtrl = szInput.Substring(0, 1);

            // Input forms: "N<number>" searches the text for that N code. "L<number>" or a bare
            // positive integer is a 1-based line. Any other text is searched for in the text after
            // the cursor line. For example, "N120" looks up N code 120.
            if (Calleno.MMICommon.Tools.Str.Equ(szCtrl, "N", true))
            {
                szNCode = szInput.Substring(1, szInput.Length - 1);
                nNcodeVal = Utility.FastIntParse(szNCode);

                // Non-numeric text or values below 1 after the N are rejected.
                if (nNcodeVal < 1)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"), ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
                    return;
                }

                if (Machine.isEnableAxesGroup)
                {
                    // A coordinate below Group2 sets the break line for group 1. Group 2 is
                    // handled when the coordinate equals Group2 or is 0, and a 0 that is also
                    // below Group2 enters both branches.
                    if (nCurCoord < (int)Machine.AxesGroup.No.Group2)
                    {
                        nElement = m_octMonProg.FindNCode(nNcodeVal);

                        // Ncode not found
                        if (nElement < 0)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::Prog1SearchNoFind"), ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
                            return;
                        }

                        Cnc.PutBreakLineNo((int)Machine.AxesGroup.No.Group1, nNcodeVal, nElement + 1);
                    }

                    if (nCurCoord == (int)Machine.AxesGroup.No.Group2 || nCurCoord == 0)
                    {
                        nElement = m_octMonProg2.FindNCode(nNcodeVal);

                        // Ncode not found
                        if (nElement < 0)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::Prog2SearchNoFind"), ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),Frm_MMIMessageBox.InputButton.OK);
                            return;
                        }

                        Cnc.PutBreakLineNo((int)Machine.AxesGroup.No.Group2, nNcodeVal, nElement + m_iAxesGroupStartLineNo + 1);
                    }
                }
                else
                {
                    nElement = m_octMonProg.FindNCode(nNcodeVal);
                    if (nElement < 0)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::SearchNoFind"), ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"),Frm_MMIMessageBox.InputButton.OK);
                        return;
                    }
                    Cnc.PutBreakLineNo((int)Machine.AxesGroup.No.Group1, nNcodeVal, nElement + 1);
                }

            }
            else
            {
                if (Calleno.MMICommon.Tools.Str.Equ(szCtrl, "L", true))
                {
                    szNCode = szInput.Substring(1, szInput.Length - 1);
                    nNcodeVal = Utility.FastIntParse(szNCode);
                    nElement = nNcodeVal - 1;
                }
                else
                {
                    if (Utility.isPositiveInt(szInput))
                    {
                        nNcodeVal = Utility.FastIntParse(szInput); //訂到line否 改直接給line number
                        nElement = nNcodeVal - 1;
                    }
                    else
                    {
                        int nAddrNo;
                        // Figure out the offset of line 
                        nAddrNo = m_octMonProg.Find(szInput, (m_octMonProg.LineNo + 1) * 256, int.MaxValue);

                        // Not found
                        if (nAddrNo < 0)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"), ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
                            return;
                        }
                        nElement = nAddrNo / 256;
                    }
                }

                if (nCurCoord < (int)Machine.AxesGroup.No.Group2)
                {
                    Cnc.PutBreakLineNo((int)Machine.AxesGroup.No.Group1, -1, nElement + 1);
                }
                else
                {
                    // The line-based search never sends an N code.
                    nNcodeVal = -1; /* Origianlly the nNcodeVal is always -1*/
                    Cnc.PutBreakLineNo((int)Machine.AxesGroup.No.Group2, nNcodeVal, nElement + m_iAxesGroupStartLineNo + 1);
                }

            }

            // Only when this parameter equals the value compared here does the screen show the
            // progress popup, switch fenu and start the background line search. Otherwise only
            // focus is restored.
            if (Cnc.Param[3851] == 888800)
            {
                setScreenFront(m_scrMsgDisplay);
                m_scrMsgDisplay.PutTitleString(ResMap.Lookup("MMI::BreakPoint::Title"));
                m_scrMsgDisplay.UpdateMessage(Cnc.State.CurrentExeProgram(1) + " " + ResMap.Lookup("MMI::BreakPoint::InSearch")+"0%");
                RaiseChangeFenu(this, new HintEventArgs(@"BreakpointSearchBox"));

                // A search already running is not restarted, and the popup shows a busy message
                // instead.
                if (m_LineSearch.IsBusy() == 0)
                {
                    if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
                    {
                        m_LineSearch.Start(DNCVar.DNC_FileName, (int)(nElement));
                    }
                    else
                    {
                        m_LineSearch.Start(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1), (int)(nElement));
                    }
                }
                else
                {
                    m_scrMsgDisplay.UpdateMessage(ResMap.Lookup("MMI::BreakPoint::InBusy"));
                }
                

            }

            SetChildFocus();
            
        }

        /// <summary>
        /// Places the simulation view from the layout. On the new MMI with groups, when the cursor
        /// is on group 2, it takes the program panel's rectangle. Otherwise it uses
        /// Pan_RunSimulation, with a fallback of two thirds of the client area minus 30 by 20
        /// pixels.
        /// </summary>
        private void AdjustSimuViewSize()
        {
            /* To fix the issue of range goes to other control */
            CustomApi.PanelRectangle dTagPanel;
            System.Drawing.Rectangle cliRect = GetClientRect();

            if (Machine.isNewMMI && Machine.isEnableAxesGroup && Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.Run_Cursor_Coord) == (int)Machine.AxesGroup.No.Group2)
            {
                dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            }
            else
            {
                dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunSimulation");
            }

            if (dTagPanel.DataValid)
            {
                m_ocsMonitor.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                m_ocsMonitor.Size = ReLayout.Size(dTagPanel.Width, dTagPanel.Height);
                m_ocsMonitor.BorderStyle = dTagPanel.PanelBorder;
            }
            else
            {
                m_ocsMonitor.Location = new Point(cliRect.X, cliRect.Y);
                m_ocsMonitor.Size = new Size(cliRect.Width * 2 / 3 - 30, cliRect.Height * 2 / 3 - 20);
                m_ocsMonitor.BorderStyle = BorderStyle.Fixed3D;
            }
        }

        /// <summary>
        /// Multi-group machines use a different layout file whose panel names include the
        /// second-group controls.
        /// </summary>
        private void SetBrowserXML()
        {
            m_szMonSTDData_XML = Paths.Res.RePath("\\Common\\AppData\\MonSTDData.xml");
            if (Machine.isEnableAxesGroup)
            {
                m_szMonSTDData_XML = Paths.Res.RePath("\\Common\\AppData\\MonSTDData_Multi.xml");
            }
        }

        private void LineSearch_GetPercentage(int nPercentage, int nSearchFileDataPos)
        {

            // Progress may arrive off the UI thread. Invoke runs the update on the thread that
            // owns the popup.
            m_scrMsgDisplay.Invoke(new EventHandler(delegate
            {
                m_scrMsgDisplay.UpdateMessage(ResMap.Lookup("MMI::BreakPoint::InSearch") + nPercentage.ToString()+" %");
                #region nPercentage == 100

                // At 100 percent in DNC mode with a found position, the DNC break-point event is
                // raised with that position. A position of -1 returns early and leaves the popup
                // visible. Otherwise the Run fenu is restored and the popup hidden.
                if (nPercentage >= 100)
                {
                    if (m_scrMsgDisplay.Visible)
                    {
                        if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
                        {
                            if (nSearchFileDataPos == -1)
                            {
                                return;
                            }
                            else
                            {
                                DNCVar.RaiseDoDNCBreakPointSearch(this, nSearchFileDataPos);
                            }
                        }
                        CustomApi.ChangeFenuDependOnType("Run", (int)CustomApi.ECmdFenuType.FENU);
                    }
                    m_scrMsgDisplay.Visible = false;
                    m_scrMsgDisplay.SendToBack();
                }
                #endregion

            }));

        }

        /// <summary>
        /// Sets the four part-program buttons of the ViewPartProgram fenu to enabled. The disable
        /// method below mirrors it.
        /// </summary>
        private void EnabledViewPartProgramButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram1", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram2", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram3", "true"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram4", "true")); 
        }

        private void DisabledViewPartProgramButton()
        {
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram1", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram2", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram3", "false"));
            RaiseChangeFenuButton(this, new FenuEventArgs("ViewPartProgram", "DoViewPartProgram4", "false"));
        }

        private void RefershGcode()
        {
            // Reads 8 consecutive system variables for each group. Slots 0, 1, 2, 6 and 7 are
            // shown as G codes, and slots 4 and 5 are compared with 94 and 70 to pick feed and
            // unit captions.
            Object[] obj = Cnc.SystemVar.Dump(1, 1833, 8);
            Object[] obj2 = Cnc.SystemVar.Dump(2, 1833, 8);
            int intStdType = Cnc.Param.Polling((int)PLC_P_Reserved_3.Display_Type);
            string[] szG70G71G20G21G94G95 = { "G70", "G70", "G20", "G20" };
            string[] szG71 = { "G71", "G71", "G21", "G21" };
            string[] szG94 = { "G94", "G94", "G98", "G94" };
            string[] szG95 = { "G95", "G95", "G99", "G95" };

            m_obeMonStatus.ComponentProperty["Val_Interpolation.Caption"] = Format.ToGCode(obj[0].ToString());
            m_obeMonStatus.ComponentProperty["Val_Interpolation_2.Caption"] = Format.ToGCode(obj2[0].ToString());

            m_obeMonStatus.ComponentProperty["Val_WorkPlane.Caption"] = Format.ToGCode(obj[1].ToString());
            m_obeMonStatus.ComponentProperty["Val_WorkPlane_2.Caption"] = Format.ToGCode(obj2[1].ToString());

            m_obeMonStatus.ComponentProperty["Val_AbsRelMode.Caption"] = Format.ToGCode(obj[2].ToString());
            m_obeMonStatus.ComponentProperty["Val_AbsRelMode_2.Caption"] = Format.ToGCode(obj2[2].ToString());


            // Display types of 4 or more fall back to column 0 of the caption tables. For example,
            // type 2 with slot 4 equal to 94 shows "G98", and any other slot 4 value shows "G99".
            if (intStdType >= 4)
            {
                intStdType = 0;
            }

            if (Convert.ToInt32(obj[4]) == 94)
            {
                m_obeMonStatus.ComponentProperty["Val_FeedRate.Caption"] = szG94[intStdType];
            }
            else
            {
                m_obeMonStatus.ComponentProperty["Val_FeedRate.Caption"] = szG95[intStdType];
            }
            if (Convert.ToInt32(obj[5]) == 70)
            {
                m_obeMonStatus.ComponentProperty["Val_Unit.Caption"] = szG70G71G20G21G94G95[intStdType];
            }
            else
            {
                m_obeMonStatus.ComponentProperty["Val_Unit.Caption"] = szG71[intStdType];
            }

            if (Convert.ToInt32(obj2[4]) == 94)
            {
                m_obeMonStatus.ComponentProperty["Val_FeedRate_2.Caption"] = szG94[intStdType];
            }
            else
            {
                m_obeMonStatus.ComponentProperty["Val_FeedRate_2.Caption"] = szG95[intStdType];
            }
            if (Convert.ToInt32(obj2[5]) == 70)
            {
                m_obeMonStatus.ComponentProperty["Val_Unit_2.Caption"] = szG70G71G20G21G94G95[intStdType];
            }
            else
            {
                m_obeMonStatus.ComponentProperty["Val_Unit_2.Caption"] = szG71[intStdType];
            }

            m_obeMonStatus.ComponentProperty["Val_ToolDiaComp.Caption"] = Format.ToGCode(obj[6].ToString());
            m_obeMonStatus.ComponentProperty["Val_ToolDiaComp_2.Caption"] = Format.ToGCode(obj2[6].ToString());

            m_obeMonStatus.ComponentProperty["Val_TooLenComp.Caption"] = Format.ToGCode(obj[7].ToString());
            m_obeMonStatus.ComponentProperty["Val_TooLenComp_2.Caption"] = Format.ToGCode(obj2[7].ToString());

        }

        /// <summary>
        /// Splits seconds counters into hours, minutes and seconds. The variable named second holds
        /// whole minutes and minute holds the leftover seconds. For example, 3725 gives second =
        /// 62, minute = 5, hour = 1, then second = 2, shown as 1 h 2 min 5 s.
        /// </summary>
        private void RefershWorkTime()
        {
            int aWorkTotalTime;
            int restTime = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.Work_Accumulated_Time);
            int hour, second, minute;
            second = restTime / 60;
            minute = restTime - (second * 60);
            hour = second / 60;
            second -= hour * 60;
            m_obeMonStatus.ComponentProperty["Lab_AccHourValue.Caption"] = hour.ToString();
            m_obeMonStatus.ComponentProperty["Lab_AccMinValue.Caption"] = second.ToString();
            m_obeMonStatus.ComponentProperty["Lab_AccSecValue.Caption"] = minute.ToString();

            aWorkTotalTime = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.CCD_TRIG_INT_MASK2);
            second = aWorkTotalTime / 60;
            minute = aWorkTotalTime - (second * 60);
            hour = second / 60;
            second -= hour * 60;
            m_obeMonStatus.ComponentProperty["Lab_HourValue.Caption"] = hour.ToString();
            m_obeMonStatus.ComponentProperty["Lab_MinValue.Caption"] = second.ToString();
            m_obeMonStatus.ComponentProperty["Lab_SecValue.Caption"] = minute.ToString();

        }

        private void RefershG00Override()
        {
            long nOverride = (long)Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_1.Manual_Speed);
            string szDisplay = "0";

            // Display type 2 maps steps 1 to 4 to " F0", " 25", " 50" and "100", and any other
            // step shows "0". Otherwise the raw value is clamped to the range -100 to 100, for
            // example 130 shows "100".
            if (Cnc.Param.Polling((int)PLC_P_Reserved_3.G00_Ovr_Display_Type) == 2)
            {
                if (nOverride == 1)
                {
                    szDisplay = " F0";
                }
                if (nOverride == 2)
                {
                    szDisplay = " 25";
                }
                if (nOverride == 3)
                {
                    szDisplay = " 50";
                }
                if (nOverride == 4)
                {
                    szDisplay = "100";
                }
            }
            else
            {
                if (nOverride > 100)
                {
                    szDisplay = "100";
                }
                else if (nOverride < -100)
                {
                    szDisplay = "-100";
                }
                else
                {
                    szDisplay = nOverride.ToString();
                }
            }

            m_obeMonStatus.ComponentProperty["Lab_G00_OverrideValue.Caption"] = szDisplay;
        }

        private void RefershFeedrateAndSpindle()
        {
            // Single-group layouts have one feedrate and spindle pair. Multi-group layouts have
            // one pair for each of two groups.
            if (!Machine.isEnableAxesGroup)
            {
                m_obeMonStatus.ComponentProperty["Dis_Feedrate.Caption"] = Machine.AxesGroup.Feedrate(1);
                m_obeMonStatus.ComponentProperty["Dis_Spindle.Caption"] = Machine.AxesGroup.SpindleSpeed(1);
            }
            else
            {
                m_obeMonStatus.ComponentProperty["Dis_Feedrate_1.Caption"] = Machine.AxesGroup.Feedrate(1);
                m_obeMonStatus.ComponentProperty["Dis_Spindle_1.Caption"] = Machine.AxesGroup.SpindleSpeed(1);
                m_obeMonStatus.ComponentProperty["Dis_Feedrate_2.Caption"] = Machine.AxesGroup.Feedrate(2);
                m_obeMonStatus.ComponentProperty["Dis_Spindle_2.Caption"] = Machine.AxesGroup.SpindleSpeed(2);
            }
             
        }

        private void RefershMultiTool()
        {
            if (Machine.isEnableAxesGroup)
            {
                int nToolNo_G1;
                int nToolNo_G2;
                nToolNo_G1 = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.ToolNo_G1);
                nToolNo_G2 = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.ToolNo_G2);
                // Four tool numbers are tracked only when tool data is saved. Without that, the
                // two group tool numbers are read but nothing is stored.
                if (Machine.Param.isSaveToolData)
                {
                    int nToolNo_G3;
                    int nToolNo_G4;
                    nToolNo_G3 = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.ToolNo_G3);
                    nToolNo_G4 = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.ToolNo_G4);

                    if (m_nKeepToolNoArray[0] != nToolNo_G1)
                    {
                        Cnc.RegistryVar[10420] = nToolNo_G1;
                        m_nKeepToolNoArray[0] = nToolNo_G1;
                    }
                    if (m_nKeepToolNoArray[1] != nToolNo_G2)
                    {
                        Cnc.RegistryVar[10421] = nToolNo_G2;
                        m_nKeepToolNoArray[1] = nToolNo_G2;
                    }
                    if (m_nKeepToolNoArray[2] != nToolNo_G3)
                    {
                        Cnc.RegistryVar[10422] = nToolNo_G3;
                        m_nKeepToolNoArray[2] = nToolNo_G3;
                    }
                    if (m_nKeepToolNoArray[3] != nToolNo_G4)
                    {
                        Cnc.RegistryVar[10423] = nToolNo_G4;
                        m_nKeepToolNoArray[3] = nToolNo_G4;
                    }
                }
            }
        }
        #endregion

        #region Timer Init Procedure
        /// <summary>
        /// Status refresh on the 300 ms tick. It runs only between On_Show and the next hide or
        /// servo power off.
        /// </summary>
        void tmr_300ms_Tick(Object sender, EventArgs e)
        {
            // 更新進給
            RefershFeedrateAndSpindle();

            // 單組顯示
            if (!Machine.isNewMMI)
            {
                string szVal;
                szVal = Cnc.SystemVar.Polling(1, 1822).ToString();
                // Non-numeric values and values of 0.00001 or less are shown as "0".
                if (!(Utility.isNumber(szVal) && Convert.ToDouble(szVal) > 0.00001))
                {
                    szVal = "0";
                }
                m_obeMonStatus.ComponentProperty["Inp_FeedrateValue.Value"] = szVal;

                // 多刀補顯示
                RefershMultiTool();
            }

            // G Code  
            if (Machine.isNewMMI)
                RefershGcode();

            // 運作時間
            RefershWorkTime();

            // G00倍率
            RefershG00Override();

            //O Code
            int nCurCoord = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.Run_Cursor_Coord);
            int nNLabelValue; 
            // The N-label value comes from group 2 state when the cursor coordinate is Group2 or
            // above, and from group 1 otherwise.
            if (nCurCoord >= (int)Machine.AxesGroup.No.Group2)
            {
                int aNLabelValue = Cnc.State.Polling(30 + 2 * (int)Machine.AxesGroup.No.Group2);
                nNLabelValue = Convert.ToInt32(aNLabelValue.ToString());
            }

            else
            {
                nNLabelValue = Convert.ToInt32(Cnc.State.Polling(30 + 2 * (int)Machine.AxesGroup.No.Group1).ToString());
            }
            m_obeMonStatus.ComponentProperty["Inp_NLabelValue.Value"] = nNLabelValue.ToString();

            // Spindle Loading Rate
            if (m_bShowLoadingRate) UpdateSpindleLoadingRate();
            
        }

        private void UpdateSpindleLoadingRate()
        {
            int nAxisID = 0;
            // Always reads the active spindle at index 0, and shows the same rate in the caption
            // and the meter.
            int nLoadingRate = Machine.AxesGroup.ActiveSpindle(nAxisID).LoadingRate();
            m_obeMonStatus.ComponentProperty["Lab_LoadingRate.Caption"] = nLoadingRate.ToString();
            m_obeMonStatus.ComponentProperty["Met_LoadingRate.MeterValue"] = nLoadingRate.ToString();
        }

        /// <summary>
        /// Program view refresh on the 100 ms tick. Any exception is swallowed so the timer keeps
        /// running.
        /// </summary>
        void tmr_100ms_Tick(Object sender, EventArgs e)
        {
            int nCurLine;

            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    int nCurCoord = Cnc.PLC.RRegister.Polling((int)PLC_R_Reserved_2.Run_Cursor_Coord);
                    // On a group switch, the simulated group and its start line are updated. The
                    // view is then resized for that group and the simulation reloaded
                    // unconditionally.
                    if (m_nPreR21 != nCurCoord)//Detect the change of program
                    {
                        if (nCurCoord == (int)Machine.AxesGroup.No.Group2)
                        {
                            m_nSimuGroupID = (int)Machine.AxesGroup.No.Group2;
                            m_nSimuStartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1), "$2");
                        }
                        else
                        {
                            m_nSimuGroupID = (int)Machine.AxesGroup.No.Group1;
                            m_nSimuStartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1), "$1");
                        }

                        AdjustSimuViewSize();
                        LoadOCSimuFile(true);
                        m_nPreR21 = nCurCoord;
                    }
                    else
                    {
                        LoadOCSimuFile(false);
                    }
                    LoadOCTextFile(false);

#region Update break
                    // Cursors are moved only in single-program or MDI mode. While a worklist runs
                    // they are left as they are.
                    if (RunProgramStateFlag != (int)programSourceType.Worklist || Cnc.State.CncMode == Cnc.ECncMode.MDI)
                    {
                        UpdateAxesGroupProgramCursor((int)Machine.AxesGroup.No.Group1, m_octMonProg);
                        UpdateAxesGroupProgramCursor((int)Machine.AxesGroup.No.Group2, m_octMonProg2);
                    }
#endregion  Update break


                }
                else
                {
                    string szLine;
                    szLine = Cnc.State.Polling((int)State_InfoItem.Curr_Line_G1).ToString();
                    nCurLine = Convert.ToInt32(szLine);

                    LoadOCSimuFile(false);
                    LoadOCTextFile(false);

#region Update Cursor
                    if (nCurLine >= 1)
                    {
                        m_octMonProg.LineNo = nCurLine - 1;
                    }
                    else
                    {
                        m_octMonProg.LineNo = 0;
                    }

#endregion
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves a group's text cursor to the CNC's current line. For group 1, the line of the "$1"
        /// marker in the program file is added first. A result of 0 is treated as idle and parks
        /// the cursor at 0, and the cursor is written only when it changes.
        /// </summary>
        private void UpdateAxesGroupProgramCursor(int nCoordID, OCText octProgram)
        {
            int nCurLine;

            nCurLine = Convert.ToInt32(Cnc.State.Polling(30 + 2 * nCoordID));

            //The below is if has program code on 1st group, 2nd group program will off set 1
            if (nCoordID == (int)Machine.AxesGroup.No.Group1)
            {
                nCurLine += Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + Cnc.State.CurrentExeProgram(1), "$1");
            }
            //If idle
            if (nCurLine == 0)
            {
                octProgram.LineNo = 0;
                return;
            }

            //If the LineNo is ok
            if (octProgram.LineNo != nCurLine - 1)
                octProgram.LineNo = nCurLine - 1;
        }
        #endregion

        #region Simulator Box Procedure

        /// <summary>
        /// AUTO and EDIT show the XY plane, JOG YZ and MDI ZX. Any other mode falls back to XY.
        /// </summary>
        private OCSimuView.EOpMode GetMonitorSimuBoxMode()
        {
            OCSimuView.EOpMode nOCSimuBoxMode = OCSimuView.EOpMode.Mode_XY;

            switch (Cnc.RegistryVar[4030])
            {
                case (int)CncControl.CncMode.CNC_MODE_AUTO://AUTO
                case (int)CncControl.CncMode.CNC_MODE_EDIT://EDIT
                    nOCSimuBoxMode = OCSimuView.EOpMode.Mode_XY;
                    break;

                case (int)CncControl.CncMode.CNC_MODE_JOG://Jog
                    nOCSimuBoxMode = OCSimuView.EOpMode.Mode_YZ;
                    break;

                case (int)CncControl.CncMode.CNC_MODE_MDI: //MDI
                    nOCSimuBoxMode = OCSimuView.EOpMode.Mode_ZX;
                    break;
            }
            
            return nOCSimuBoxMode;
        }
        #endregion

        /// <summary>
        /// Closing the popup clears the active panel, ends a running line search and returns to the
        /// previous fenu. Errors are ignored.
        /// </summary>
        private void PopupScreenClose(object sender, EventArgs e)
        {
            try
            {
                ActivePanel = null;
                if (m_scrMsgDisplay.Visible)
                {
                    setScreenHide(m_scrMsgDisplay);
                    m_LineSearch.ExitBreakPointSearch();
                }
                RaiseChangeFenu(this, new HintEventArgs("..")); 
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the host for the input line, which arrives through ReadInputLine into
        /// InputLineValue, then passes that value to the sub screen that requested it.
        /// </summary>
        private void Scr_DoReadInput(object sender, ScreenBase e)
        {
            RaiseReadInputLine(this, this);
            e.ReadInputLine(InputLineValue);
        }

        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(sender, e);
        }

        private void LayoutOCText()
        {
            if (Machine.isEnableAxesGroup)
            {
                LayoutOCText_MultiAxesGroup();
            }
            else
            {
                LayoutOCText_SingleAxesGroup();
            }
        }

        private void LayoutOCText_SingleAxesGroup()
        {
            CustomApi.PanelRectangle dTagPanel;

            dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            if (dTagPanel.DataValid)
            {
                m_octMonProg.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                m_octMonProg.Size = ReLayout.Size(dTagPanel.Width, dTagPanel.Height);
                m_octMonProg.BorderStyle = dTagPanel.PanelBorder;
            }
        }

        private void LayoutOCText_MultiAxesGroup()
        {
            if (Machine.isNewMMI)
            {
                LayoutOCText_MultiAxesGroup_ARM();
            }
            else
            {
                LayoutOCText_MultiAxesGroup_X86();
            }
        }

        /// <summary>
        /// Splits the program panel in half: group 1 on the left and group 2 directly to its right
        /// at the same size. For example, a 400-wide panel gives two 200-wide boxes.
        /// </summary>
        private void LayoutOCText_MultiAxesGroup_X86()
        {
            CustomApi.PanelRectangle dTagPanel;

            //the same size as the 'm_octMonProg' on Page' #1'
            dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            if (dTagPanel.DataValid)
            {
                m_octMonProg.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                m_octMonProg.Size = ReLayout.Size(dTagPanel.Width / 2, dTagPanel.Height);
                m_octMonProg.BorderStyle = dTagPanel.PanelBorder;

                m_octMonProg2.Location = new Point(m_octMonProg.Left + m_octMonProg.Width, m_octMonProg.Top);
                m_octMonProg2.Size = m_octMonProg.Size;
                m_octMonProg2.BorderStyle = dTagPanel.PanelBorder;
            }
        }

        /// <summary>
        /// Each group uses its own panel from the layout. A missing rectangle leaves that box where
        /// it was.
        /// </summary>
        private void LayoutOCText_MultiAxesGroup_ARM()
        {
            CustomApi.PanelRectangle dTagPanel;

            //Group 1
            dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            if (dTagPanel.DataValid)
            {
                m_octMonProg.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                m_octMonProg.Size = ReLayout.Size(dTagPanel.Width, dTagPanel.Height);
                m_octMonProg.BorderStyle = dTagPanel.PanelBorder;
            }

            //Group 2
            dTagPanel = CustomApi.GetPanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram_2");
            if (dTagPanel.DataValid)
            {
                m_octMonProg2.Location = ReLayout.Point(dTagPanel.Left, dTagPanel.Top);
                m_octMonProg2.Size = ReLayout.Size(dTagPanel.Width, dTagPanel.Height);
                m_octMonProg2.BorderStyle = dTagPanel.PanelBorder;
            }
        }

        private void MMIApi_DoSelectedMainProgram(object sender, MMIApi.MainProgramEventArgs e)
        {
            RunProgramStateFlag = (int)programSourceType.SingleProgram;
        }

        enum programSourceType
        {
            SingleProgram = 1,
            Worklist = 2,
        }

        enum ECoordType
        {
            Machine = 0,
            Relative = 1,
            Absolute = 2,
            Distance = 3,
        }

        enum MonDataPageNum
        {
            GcodeState = 0,
            MonData = 1,
            SpindleInfo = 2,
        }

        #region Fenu action table
        /// <summary>
        /// Action names are matched exactly against e.Action in ProcessAction. Some handlers raise
        /// further actions by name through RaiseBrowserAction.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowMenuRun", ShowMenuRun);
            AddAction("ShowMenuRunNext", ShowMenuRunNext);
            AddAction("EscapeRunZoom", m_ocsMonitor_Play);
            AddAction("DoRunZoom", DoRunZoom);
            AddAction("DoRunReset", DoResetZoom);
            AddAction("DoParameterSet", DoParameterSet);
            AddAction("ExitBreakpointSearchBox", ExitBreakpointSearchBox);
            AddAction("SimuSwitch", SimuSwitch);
            AddAction("DoRunSimRefresh", DoRunSimRefresh);
            AddAction("DoHideSimu", DoHideSimu);
            AddAction("DoShowSimu", DoShowSimu);
            AddAction("DoToolWear", DoToolWear);
            AddAction("InvertShowToolWear", InvertShowToolWear);
            AddAction("DoShowToolWear", DoShowToolWear);
            AddAction("DoHideToolWear", DoHideToolWear);
            AddAction("ShowMenuToolSet", ShowMenuToolSet);
            AddAction("ShowMenuToolWearWithoutFenu", ShowMenuToolWearWithoutFenu);
            AddAction("ShowMenuToolSetWithoutShift", ShowMenuToolSetWithoutShift);
        }

        private void InvertShowToolWear(object sender, EventArgs e)
        {
            m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
        }

        private void DoShowToolWear(object sender, EventArgs e)
        {
            m_bKeepToolWearVisible = true;
        }

        private void DoHideToolWear(object sender, EventArgs e)
        {
            // Leaving tool wear goes back to the previous screen only when tool wear was kept
            // open.
            if (m_bKeepToolWearVisible)
            {
                RaiseBackPreScreen();
                m_bKeepToolWearVisible = false;
            }
        }

        private void ShowMenuToolWearWithoutFenu(object sender, EventArgs e)
        {
            // On the new MMI the simulation is toggled by raising the opposite action of its
            // current preference.
            if (Machine.isNewMMI)
            {
                if (m_bKeepSimulationVisible)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoHideSimu"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoShowSimu"));
                }
            }

            // If tool wear was kept open, the tool set screens are raised again. Otherwise the
            // screen goes back.
            if (m_bKeepToolWearVisible)// back to original status
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuLathe"));
                }
                else// Mill update the setting
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuMill"));
                    RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
                }
            }
            else
            {
                RaiseBackPreScreen();
            }
        }

        private void ShowMenuToolSetWithoutShift(object sender, EventArgs e)
        {
            if (Machine.isNewMMI)
            {
                if (m_bKeepSimulationVisible)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoHideSimu"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoShowSimu"));
                }
            }

            if (Machine.isLathe)
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetLathe"));
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetMill"));
                // Mill tool set switches the coordinate box to type 1 of Coord_Distance, and
                // ShowMenuRun switches it to type 3.
                m_obeMonStatus.CoordTypeChange("Coord_Distance", 1);
            }
        }

        private void ShowMenuToolSet(object sender, EventArgs e)
        {
            ShowMenuToolSetWithoutShift(sender, e);
            if (Machine.isMill)
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
            }
        }

        private void DoToolWear(object sender, EventArgs e)
        {
            // Forwards to the lathe or mill tool wear action only while tool wear is kept open.
            // Otherwise it goes back to the previous screen.
            if (m_bKeepToolWearVisible)
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoToolWearLathe"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoToolWearMill"));
                }
            }
            else
            {
                RaiseBackPreScreen();
            }
        }

        #region  FENU Action
        private void ShowMenuRun(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuRun("Run");
            m_obeMonStatus.CoordTypeChange("Coord_Distance", 3);
        }
        

        private void ShowMenuRunNext(Object sender, EventArgs e)
        {
            ShowMenuRun("RunNext");
        }

        private void m_ocsMonitor_Play(object sender, EventArgs e)
        {
            if (m_ocsMonitor != null)
            {
                PlaySimuWithUnitMode();
            }
        }

        private void DoRunZoom(object sender, EventArgs e)
        {
            m_ocsMonitor.ToggleZoomFrame();
            // Work mode sends focus to the simulation view until DoResetZoom or Enter clears it.
            m_bSimuWork = true;
        }

        private void DoResetZoom(object sender, EventArgs e)
        {
            m_ocsMonitor.CancelZoom();
            m_bSimuWork = false;
            SetChildFocus();
        }

        private void DoParameterSet(object sender, EventArgs e)
        {
            // Any kept tool wear view is closed before the parameter page is shown.
            if (m_bKeepToolWearVisible)
            {
                RaiseBackPreScreen();
                m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
            }

            if (Machine.isEnableAxesGroup)
            {
                RaiseBrowserAction(this, new ActionEventArgs("FENUBTNATTR_GCodeDisplaySwitch.Enable=true"));
                RaiseBrowserAction(this, new ActionEventArgs("FENUBTNATTR_GCodeDisplaySwitch.Visible=true"));
            }

            if (Machine.isNewMMI)
            {
                // Advances the sub page cyclically, for example 0 to 1 to 2 to 0 on ARM or 0 to 1
                // to 0 elsewhere.
                m_nMonDataCurPage = (short)(++m_nMonDataCurPage % MAXPAGENUM);
            }
            ShowParameterSet();
        }

        private void m_ocsMonitor_SendToBack(object sender, EventArgs e)
        {
            if (m_ocsMonitor != null)
            {
                m_ocsMonitor.SendToBack();
            }
        }

        /// <summary>
        /// Closes a kept tool wear view, then flips the simulation visibility preference and
        /// applies it.
        /// </summary>
        private void SimuSwitch(object sender, EventArgs e)
        {
            if (m_bKeepToolWearVisible)
            {
                RaiseBackPreScreen();
                m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
            }

            m_bKeepSimulationVisible = !m_bKeepSimulationVisible;
            ShowSimu();
        }


        private void ExitBreakpointSearchBox(object sender, EventArgs e)
        {
            // Stops the background search before hiding the popup and telling the user it was
            // aborted.
            m_LineSearch.ExitBreakPointSearch();
            setScreenHide(m_scrMsgDisplay);
            ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::Abort"), ResMap.Lookup("MMI::Run::Title"));
        }

        private void CatchSimuSetting(int[] nSimuSettingValArray)
        {
            // Slots 0 to 3 come from registry variables 4000 to 4003 and slots 4 to 12 from 4030
            // to 4038. The last slot holds the unit state, so a unit change also counts as a
            // settings change.
            for (int i = 0; i < MAX_SIMUSETTINGITEM - 1; i++)
            {
                if (i < 4)
                {
                    nSimuSettingValArray[i] = Cnc.RegistryVar[(4 * 1000) + i];
                }
                else
                {
                    nSimuSettingValArray[i] = Cnc.RegistryVar[(4 * 1000) + (3 * 10) + (i - 4)];
                }
            }
            nSimuSettingValArray[MAX_SIMUSETTINGITEM-1] = Cnc.State[13]; 
        }

        private void DoRunSimRefresh(object sender, EventArgs e)
        {
            if (m_ocsMonitor != null)
            {
                m_ocsMonitor.Abort();
                PlaySimuWithUnitMode();
            }
        }

        private void DoShowSimu(object sender, EventArgs e)
        {
            // Shows the view only when the preference says visible, so a user-hidden simulation
            // stays hidden. The sub page is shown either way.
            if (m_bKeepSimulationVisible)
            {
                m_ocsMonitor.Visible = true;
                m_ocsMonitor.RefreshEnabled = true;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = true;
            }

            SwitchSubDataPage();
        }

        private void DoHideSimu(object sender, EventArgs e)
        {
            // Hides the view temporarily without changing the preference, so DoShowSimu can bring
            // it back.
            if (m_bKeepSimulationVisible)
            {
                m_ocsMonitor.Visible = false;
                m_ocsMonitor.RefreshEnabled = false;
                CustomApi.Fbr_FunctionKey.Button["GraphAdjust"].Enabled = false;
            }
        }
        #endregion #region  FENU Action

        /// <summary>
        /// Takes a fresh copy of the settings. On the first difference it copies the whole fresh
        /// set into the baseline and returns true, so each change is reported once.
        /// </summary>
        private bool isSimuSettingChange()
        {
            int[] nSimuSettingValArray2 = new int[MAX_SIMUSETTINGITEM];
            CatchSimuSetting(nSimuSettingValArray2);
            for (int i = 0; i < MAX_SIMUSETTINGITEM; i++)
            {
                if (m_nSimuSettingValArray[i] != nSimuSettingValArray2[i])
                {
                    for (int j = 0; j < MAX_SIMUSETTINGITEM; j++)
                    {
                        m_nSimuSettingValArray[j] = nSimuSettingValArray2[j];
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Single-group files load whole into the first box. Multi-group files are split at the
        /// "$2" marker: the first box gets from the start up to "$2" and the second from "$2" to
        /// the end.
        /// </summary>
        private void LoadFiles(string szDirectoryPath, string szFileName)
        {
            m_bFileLoadErr = false;
            if (!Machine.isEnableAxesGroup)
            {
                m_scrMonSubData.SecondGroupStartLineNo = 0;
                m_octMonProg.LoadFile(szDirectoryPath + "\\" + szFileName);
                return;
            }

            if (Cnc.State.CncMode == Cnc.ECncMode.MDI)
            {
                // The second group's start line depends on MDI versus automatic mode. It is shared
                // with the sub data screen and used to offset group 2 break lines.
                m_iAxesGroupStartLineNo = Machine.AxesGroup.MDIProg2StartLineNo;
            }
            else
            {
                m_iAxesGroupStartLineNo = Machine.AxesGroup.AutoProg2StartLineNo;
            }
            m_scrMonSubData.SecondGroupStartLineNo = m_iAxesGroupStartLineNo;

            m_octMonProg.LoadFile(szDirectoryPath + "\\" + szFileName, @"BOF", @"$2");
            m_octMonProg2.LoadFile(szDirectoryPath + "\\" + szFileName, @"$2", @"EOF");
        }

        private void SimuErr(object sender, EventArgs e)
        {
            // In AUTO mode only the first alarm after a change-driven reload is shown. In other
            // modes every alarm is shown.
            if (Cnc.RegistryVar[4030] == (int)CncControl.CncMode.CNC_MODE_AUTO)
            {
                if (m_bPopAlarmYet)
                    return;
                m_bPopAlarmYet = true;
            }

            TAlarmInfo[] tmpAlarms = m_ocsMonitor.Alarm.Dump();

            // Nothing is raised when the view returns no alarm list.
            if (tmpAlarms == null) return;

            MMIAlarmEventArgs eventArgs = new MMIAlarmEventArgs(tmpAlarms);
            On_MMIAlarm(this, eventArgs);
        }
	}

    #endregion

}
