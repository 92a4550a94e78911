/*
 * Shows serial servo drive parameters as a grid with one column per axis or spindle and one row
 * per parameter, grouped by drive vendor, and lets the operator edit them. On_Init loads the
 * driver schemas into the shared m_CommandList and builds each vendor's title lists, then starts a
 * one-second timer. Once the servo link is up, that timer starts a worker thread. The thread waits
 * for servo data and builds one ParamDescriptorZone per table into m_ParamInfo, in the order of
 * ServoParamType. The vendor switch actions wait for that thread, showing a progress form on a
 * second thread, and FillServoParam then shows the zone indexed by the current type. Edits come
 * from the input line or a popup and are written into the focused ParamDescriptor.
 */
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using Calleno.OpenCNC;
using System.Linq;
using Calleno.MMICommon.TunningClass;

namespace Calleno.MMICommon
{
    public partial class Scr_SerialTunning : ScreenBase
    {
        #region Members
        const int m_nVersion = 999;
        /// <summary>
        /// Static, so it is shared by every instance of this screen. PreAttachConfiguration
        /// replaces it, and VendorId is a string compared against the vendor enum rendered as
        /// decimal text.
        /// </summary>
        static List<SerialParamSchemaList> m_CommandList = new List<SerialParamSchemaList>();
        static byte[] m_bySignHead = { 0xFF, 0x1D, 0xDB, 0x07, 0x04, 0x1D, 0x00, 0x00 };

        /// <summary>
        /// The numeric value of each member is also its index into m_ParamInfo. Every vendor has a
        /// common and an all pair, except third party, which has one table.
        /// </summary>
        enum ServoParamType
        {
            YASKAWA_S5_COM,
            YASKAWA_S5_ALL,
            CALLENO_COM,
            CALLENO_ALL,
            YASKAWA_S7_COM,
            YASKAWA_S7_ALL,
            YASKAWA_SM_COM,
            YASKAWA_SM_ALL,
            CALLENO_3rd_PARTY_ALL,
        }

        /// <summary>
        /// Polls every second whether the serial servo is connected. PreLoadScreen disables it once
        /// the connection is seen.
        /// </summary>
        private System.Windows.Forms.Timer m_CTimeBackgnd;
        private AxesParamDisplay m_ServoDisplay;
        OCBrowser m_ocbServoParam;
        /// <summary>
        /// Each "All" list holds every parameter title in a vendor schema, and each "Com" list is
        /// the subset picked by a Subject in SerialParam.xml. Both are filled by
        /// ConstructSerialParamList and read by PreLoadSchema.
        /// </summary>
        private List<string> m_YAS_S5_ParamAll = new List<string>();
        private List<string> m_YAS_S5_ParamCom = new List<string>();
        private List<string> m_SYN_ParamAll = new List<string>();
        private List<string> m_SYN_ParamCom = new List<string>();
        private List<string> m_YAS_S7_ParamAll = new List<string>();
        private List<string> m_YAS_S7_ParamCom = new List<string>();
        private List<string> m_YAS_SM_ParamAll = new List<string>();
        private List<string> m_YAS_SM_ParamCom = new List<string>();
        private List<string> m_SYN_3rd_Party_Param = new List<string>();
        /// <summary>
        /// Runs PreLoadSchema. It is created only when null, and ReleaseWorkingThreads clears it so
        /// a later PreLoadScreen can create a new one.
        /// </summary>
        private Thread m_PreLoadThread;
        private Thread m_ProgressThread;
        /// <summary>
        /// Created on m_ProgressThread and updated from the preload thread while both run.
        /// </summary>
        private Frm_ProgressBox m_progressbar;
        /// <summary>
        /// Set only at the end of PreLoadSchema. While it is false and the preload thread is alive,
        /// InitialSerialTuningSetting blocks until the tables exist.
        /// </summary>
        private bool m_bTableReady;

        /// <summary>
        /// One zone per table, appended by ConstructParamDescriptor.
        /// </summary>
        private List<ParamDescriptorZone> m_ParamInfo = new List<ParamDescriptorZone>();

        Scr_TunningInput m_scrPopupInput;
        private ServoParamType m_CurServoParamType;
        /// <summary>
        /// When true, the next FillServoParam moves the cursor to the first parameter. Every table
        /// switch sets it again.
        /// </summary>
        private bool m_bFirstShow = true;
        #endregion Members

        #region Constructor

        /// <summary>
        /// Registers the screen name and calls LoadScreen before mapping the function-key actions
        /// to handlers.
        /// </summary>
        public Scr_SerialTunning()
        {
            CreateScreen();
            LoadScreen();
            InitFenuActionDic();
        }
        #endregion Constructor

        #region Public Method

        #region Override Method

        /// <summary>
        /// Clearing ActivePanel sends later keys and focus back to the parameter grid.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.On_Hide(this, e);
                ActivePanel = null;
            }
        }

        /// <summary>
        /// An open panel such as the input popup takes every key. Otherwise the grid display gets
        /// the key first, and only keys it leaves unhandled reach the base screen.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(sender, e);
                return;
            }

            if (m_ServoDisplay != null)
            {
                m_ServoDisplay.OnKeyDown(e);
                if (e.Handled)
                    return;
            }

            base.On_KeyDown(sender, e);
        }

        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
                return;
            }
            else
            {
                if (m_ServoDisplay != null)
                {
                    m_ServoDisplay.Focus();
                    return;
                }
            }
        }

        /// <summary>
        /// DoInputOK closes the popup before reading its value. When GetValue returns -99999999,
        /// nothing is written and the grid is only redrawn.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "DoInputOK":
                    SwitchScreen(this, e.Action);
                    
                    int nValue = m_scrPopupInput.GetValue();
                    if (nValue == -99999999)
                    {
                        FillServoParam();
                        return;
                    }
                    
                    // The value goes into the descriptor under the grid cursor, and FillServoParam
                    // then redraws the grid with it.
                    ParamDescriptor ps = m_ServoDisplay.GetCurrentParamDescriptor();
                    ps.Value = nValue;
                    
                    FillServoParam();
                    break;
                case "DoInputCancel":
                    SwitchScreen(this, e.Action);
                    FillServoParam();
                    break;
                default:
                    // Actions other than the popup's two results are forwarded only when a panel
                    // is open, and are dropped otherwise.
                    if (ActivePanel != null)
                        ActivePanel.ProcessAction(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Runs once, guarded by isLoaded. The timer stays disabled until PreAttachConfiguration
        /// has filled m_CommandList and the title lists, because the preload thread it starts reads
        /// them.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_scrPopupInput = new Scr_TunningInput();

            m_ocbServoParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbServoParam);
            m_ocbServoParam.HStretch = ReLayout.HStretch;
            m_ocbServoParam.VStretch = ReLayout.VStretch;
            m_ocbServoParam.Size = new Size(Width, Height);
            m_ocbServoParam.Text = "OCB_ServoParam";
            m_ocbServoParam.OnFocusChanged +=new OCBrowser.BrowserEventHandler(OCB_ServoParam_OnFocusChanged);
            m_ocbServoParam.OnHintChanged +=new OCBrowser.HintChangedEventHandler(OCB_ServoParam_OnHintChanged);
            m_ocbServoParam.OnRequestEdit +=new OCBrowser.RequestEditEventHandler(OCB_ServoParam_OnRequestEdit);
            m_ocbServoParam.BringToFront();

            // The popup is placed through ReLayout and stays hidden until SwitchScreen shows it.
            m_scrPopupInput.Location = ReLayout.Point(195, 100);
            m_scrPopupInput.Size = ReLayout.Size(410, 360);
            m_scrPopupInput.Visible = false;
            m_scrPopupInput.DoPutHint += TunningInput_DoPutHint;

            m_CTimeBackgnd = new System.Windows.Forms.Timer();
            m_CTimeBackgnd.Enabled = false;
            m_CTimeBackgnd.Interval = 1000;
            m_CTimeBackgnd.Tick += new EventHandler(CTimeBackgnd_Tick);

            // The display renders parameter zones into the browser using the given layout file.
            m_ServoDisplay = new AxesParamDisplay(Paths.Res.RePath(@"\Common\AppData\SerialTunning_Layout.xml"), m_ocbServoParam);
            
            Controls.Add(m_scrPopupInput);

            PreAttachConfiguration();
            m_CTimeBackgnd.Enabled = true;
        }

        /// <summary>
        /// If any ready servo port has a vendor missing from the driver info, nothing is refreshed.
        /// Otherwise the worker threads are released before the current table is drawn.
        /// </summary>
        public override void On_Show()
        {
            if (!CheckServoOK())
                return;
            ReleaseWorkingThreads();

            FillServoParam();
        }

        /// <summary>
        /// The browser fills the client rectangle. It is null until On_Init runs, which the null
        /// check covers.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle clientRect = GetClientRect();

            if (m_ocbServoParam != null)
            {
                m_ocbServoParam.Location = new Point(clientRect.X, clientRect.Y);
                m_ocbServoParam.Size = new Size(clientRect.Width, clientRect.Height);
            }
            base.OnResize(e);
        }

        #endregion Override Method

        #endregion Public Method

        #region Private Method

        #region Initialize
        
        private void CreateScreen()
        {
            ScreenName = "Scr_SerialTunning";
        }

        private void InitFenuActionDic()
        {
            AddAction("DoSwitchYASSigma5", DoSwitchYASSigma5);
            AddAction("DoSwitchCALLENO", DoSwitchCALLENO);
            AddAction("DoSwitchYASSigma7S", DoSwitchYASSigma7S);
            AddAction("DoSwitchYASSigmaM", DoSwitchYASSigmaM);
            AddAction("DoSwitch3rdParty", DoSwitch3rdParty);
            AddAction("DoShowComParam", DoShowComParam);
            AddAction("DoShowAllParam", DoShowAllParam);
        }

        /// <summary>
        /// The order matters: ConstructSerialParamList reads the schemas that GetDriverInfo has
        /// just stored.
        /// </summary>
        private void PreAttachConfiguration()
        {
            m_CommandList = DriverInfo.GetDriverInfo();

            ConstructSerialParamList();
        }

        /// <summary>
        /// Called on every timer tick. It acts only once the servo link is connected, stopping the
        /// timer, starting the preload thread and enabling the servo-related function keys.
        /// </summary>
        private void PreLoadScreen()
        {
            if (Machine.SerialServo.isConnect)
            {
                m_CTimeBackgnd.Enabled = false;
                if (m_PreLoadThread == null)
                    m_PreLoadThread = new Thread(PreLoadSchema);
                m_PreLoadThread.Start();
                CustomApi.Fbr_FunctionKey.Button["SerialTunning"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["AdjustTuningApplication"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["NormalAxisInfo"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["SpindleInfo"].Enabled = true;
            }
        }

        /// <summary>
        /// Runs on m_PreLoadThread. It polls isServoDataReady every 1.5 s, advancing the progress
        /// by 1 from 10 to at most 99, then builds the zones in enum order. After that come fixed
        /// progress steps of 20, 40, 60, 80 and 100.
        /// </summary>
        private void PreLoadSchema()
        {
            ActivePanel = null;
            // If the vendor check fails, m_bTableReady stays false and no zone is added.
            // FillServoParam's count check then stops the grid from drawing.
            if (!CheckServoOK())
                return;

            int nProgress = 10;
            while (!Machine.SerialServo.isServoDataReady)
            {
                if (m_progressbar != null)
                    if (nProgress < 99)
                    {
                        nProgress++;
                        m_progressbar.Update(
                            ResMap.Lookup("MMI::SerialServo::UpdateSerialData"),
                            nProgress);
                    }
                Thread.Sleep(1500);
            }

            if (m_progressbar != null)
                m_progressbar.Update(
                    string.Format(
                        "{0}: {1}",
                        ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                        "YASKAWAParamCom"),
                    20);
            // 0x03e8 is 1000, the Sigma-5 ID. Common is built before all, so they land at indexes
            // 0 and 1, matching ServoParamType.
            ConstructParamDescriptor(0x03e8, m_YAS_S5_ParamCom.ToArray());
            ConstructParamDescriptor(0x03e8, m_YAS_S5_ParamAll.ToArray());
            
            if (m_progressbar != null)
                m_progressbar.Update(
                    string.Format(
                        "{0}: {1}",
                        ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                        "CallenoCom"),
                    40);
            // 0x07d0 is 2000, the Calleno ID, for indexes 2 and 3.
            ConstructParamDescriptor(0x07d0, m_SYN_ParamCom.ToArray());
            ConstructParamDescriptor(0x07d0, m_SYN_ParamAll.ToArray());

            if (m_progressbar != null)
                m_progressbar.Update(
                    string.Format(
                        "{0}: {1}",
                        ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                        "YASKAWAParamCom"),
                    60);
            // 0x044c is 1100, the Sigma-7S ID, for indexes 4 and 5.
            ConstructParamDescriptor(0x044c, m_YAS_S7_ParamCom.ToArray());
            ConstructParamDescriptor(0x044c, m_YAS_S7_ParamAll.ToArray());

            if (m_progressbar != null)
                m_progressbar.Update(
                    string.Format(
                        "{0}: {1}",
                        ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                        "YASKAWAParamCom"),
                    80);
            // 0x04B0 is 1200, the Sigma-M ID, for indexes 6 and 7.
            ConstructParamDescriptor(0x04B0, m_YAS_SM_ParamCom.ToArray());
            ConstructParamDescriptor(0x04B0, m_YAS_SM_ParamAll.ToArray());

            // 0x0258 is 600, the third party ID, whose single table lands at index 8.
            ConstructParamDescriptor(0x0258, m_SYN_3rd_Party_Param.ToArray());

            if (m_progressbar != null)
                m_progressbar.Update(
                    ResMap.Lookup("MMI::SerialServo::FinishUpdateSerialTable"),
                    100);
            m_bTableReady = true;
        }

        /// <summary>
        /// Runs on m_ProgressThread. Application.Run gives the form its own message loop and blocks
        /// this thread until that loop ends, and ReleaseWorkingThreads joins this thread.
        /// </summary>
        private void ShowLoadProgress()
        {
            m_progressbar = new Frm_ProgressBox();
            m_progressbar.ControlBox = false;
            m_progressbar.Update(
                ResMap.Lookup("MMI::SerialServo::UpdateSerialData"),
                10);
            m_progressbar.Activate();
            Application.Run(m_progressbar);
        }

        #endregion

        #region Panel Actions

        /// <summary>
        /// DoShowInput hides any open panel, then shows and focuses the popup. DoInputOK and
        /// DoInputCancel hide it and return focus to the grid. Any other name does nothing.
        /// </summary>
        private void SwitchScreen(object sender, string szScreenName)
        {
            switch (szScreenName)
            {
                case "DoShowInput":
                    if (ActivePanel != null)
                        setScreenHide(ActivePanel);
                    setScreenShow(m_scrPopupInput);
                    ActivePanel = m_scrPopupInput;
                    ActivePanel.SetChildFocus();
                    return;

                case "DoInputOK":
                case "DoInputCancel":
                    if (ActivePanel != null)
                        setScreenHide(ActivePanel);
                    ActivePanel = null;
                    SetChildFocus();
                    return;
            }
        }

        /// <summary>
        /// InitialSerialTuningSetting runs first because it may block until the preload thread
        /// finishes, so FillServoParam then finds the zone. Every vendor switch starts on that
        /// vendor's common table.
        /// </summary>
        private void DoSwitchYASSigma5(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();
            m_CurServoParamType = ServoParamType.YASKAWA_S5_COM;
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
            SetTitle("Yaskawa Sigma-5");
        }

        private void DoSwitchCALLENO(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();
            m_CurServoParamType = ServoParamType.CALLENO_COM;
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
            SetTitle("Calleno");
        }

        private void DoSwitchYASSigma7S(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();
            m_CurServoParamType = ServoParamType.YASKAWA_S7_COM;
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
            SetTitle("Yaskawa Sigma-7S");
        }

        private void DoSwitchYASSigmaM(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();
            m_CurServoParamType = ServoParamType.YASKAWA_SM_COM;
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
            SetTitle("Yaskawa Sigma-M");
        }

        /// <summary>
        /// Third party has only one table, so the keys for common, all and default parameters are
        /// hidden.
        /// </summary>
        private void DoSwitch3rdParty(object sender, EventArgs e)
        {
            InitialSerialTuningSetting();
            m_CurServoParamType = ServoParamType.CALLENO_3rd_PARTY_ALL;
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
            SetTitle("3rd Party");
            CustomApi.Fbr_FunctionKey.Button["SerialParm_COM"].Visible = false;
            CustomApi.Fbr_FunctionKey.Button["SerialParm_ALL"].Visible = false;
            CustomApi.Fbr_FunctionKey.Button["DefaultParam"].Visible = false;
            
        }
        /// <summary>
        /// Maps either member of a vendor pair to its common table. Third party matches no case, so
        /// its type stays unchanged and the table is only redrawn from the top.
        /// </summary>
        private void DoShowComParam(object sender, EventArgs e)
        {
            switch (m_CurServoParamType)
            {
                case ServoParamType.CALLENO_COM:
                case ServoParamType.CALLENO_ALL:
                    {
                        m_CurServoParamType = ServoParamType.CALLENO_COM;
                        break;
                    }
                case ServoParamType.YASKAWA_S5_COM:
                case ServoParamType.YASKAWA_S5_ALL:
                    {
                        m_CurServoParamType = ServoParamType.YASKAWA_S5_COM;
                        break;
                    }
                case ServoParamType.YASKAWA_S7_COM:
                case ServoParamType.YASKAWA_S7_ALL:
                    {
                        m_CurServoParamType = ServoParamType.YASKAWA_S7_COM;
                        break;
                    }
                case ServoParamType.YASKAWA_SM_COM:
                case ServoParamType.YASKAWA_SM_ALL:
                    {
                        m_CurServoParamType = ServoParamType.YASKAWA_SM_COM;
                        break;
                    }
            }
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
        }

        /// <summary>
        /// Maps either member of a vendor pair to its all table. As in DoShowComParam, third party
        /// stays unchanged.
        /// </summary>
        private void DoShowAllParam(object sender, EventArgs e)
        {
            switch (m_CurServoParamType)
            {
                case ServoParamType.CALLENO_COM:
                case ServoParamType.CALLENO_ALL:
                    {
                        m_CurServoParamType = ServoParamType.CALLENO_ALL;
                        break;
                    }
                case ServoParamType.YASKAWA_S5_COM:
                case ServoParamType.YASKAWA_S5_ALL:
                    {
                        m_CurServoParamType = ServoParamType.YASKAWA_S5_ALL;
                        break;
                    }
                case ServoParamType.YASKAWA_S7_COM:
                case ServoParamType.YASKAWA_S7_ALL:
                    {
                        m_CurServoParamType = ServoParamType.YASKAWA_S7_ALL;
                        break;
                    }
                case ServoParamType.YASKAWA_SM_COM:
                case ServoParamType.YASKAWA_SM_ALL:
                    {
                        m_CurServoParamType = ServoParamType.YASKAWA_SM_ALL;
                        break;
                    }
            }
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
        }

        #endregion Panel Actions

        #region TimerEvents

        private void CTimeBackgnd_Tick(object sender, EventArgs e)
        {
            PreLoadScreen();
        }

        #endregion TimerEvents

        #region Control's Events

        /// <summary>
        /// Hints from the popup are passed on as hints of this screen.
        /// </summary>
        private void TunningInput_DoPutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        private void OCB_ServoParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ServoDisplay == null)
                return;
            m_ServoDisplay.OnFocusChanged(e);
        }

        /// <summary>
        /// The hint text is taken from the display, not from the event arguments.
        /// </summary>
        private void OCB_ServoParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ServoDisplay == null)
                return;

            RaisePutHint(this,
                new HintEventArgs(m_ServoDisplay.OnHintChanged()));
        }

        /// <summary>
        /// Without the EditSerialTuningParam permission, the input line is still read and the edit
        /// is marked handled, so no value changes. With permission, an empty input line opens the
        /// popup and returns without setting bHandled.
        /// </summary>
        private void OCB_ServoParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_ServoDisplay == null)
                return;

            if (!AuthoManager.CheckActionValid("EditSerialTuningParam"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
                return;
            }
            
            RaiseReadInputLine(this, this);
            if (InputLineValue.Length == 0)
            {
                ShowInputScreen();
                return;
            }
            else
            {
                // The input is written into the cell and read back, and that read-back text is
                // what the display parses. The display's own formatted value is then written back
                // into the cell.
                m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
                string sz = m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"];
                m_ServoDisplay.SetCurrentParam(sz);
                m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"] = m_ServoDisplay.GetCurrentParam();
            }
            e.bHandled = true;
        }

        #endregion Control's Events

        /// <summary>
        /// If the tables are still being built, this starts the progress form on its own thread and
        /// joins the preload thread, which blocks the caller until PreLoadSchema returns. It then
        /// enables the home-set and auto-tuning keys from the servo's capabilities.
        /// </summary>
        private void InitialSerialTuningSetting()
        {
            if (!m_bTableReady && m_ProgressThread == null && m_PreLoadThread != null && m_PreLoadThread.IsAlive)
            {
                m_ProgressThread = new Thread(ShowLoadProgress);
                m_ProgressThread.Start();

                if (m_PreLoadThread != null)
                    m_PreLoadThread.Join();
            }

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

            if (Machine.SerialServo.isEnableAutoTuning)
            {
                CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = true;
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = false;
            }

            RaiseChangeFenu(this, new HintEventArgs("SerialTunning"));
            
        }

        /// <summary>
        /// Input containing an "h" in any case is read as hexadecimal after lowercase "h" is
        /// removed: "1Fh" gives 31, while "10" gives 10. Any parse failure returns 0.
        /// </summary>
        private int StringToNumber(string szValue)
        {
            try
            {
                if (szValue.ToLower().IndexOf("h") > -1)
                    return Convert.ToInt32(szValue.Replace("h", ""), 16);
                else
                    return Convert.ToInt32(szValue);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Port 0 returns an empty name. Otherwise it returns the name of the first schema whose
        /// VendorId matches the port's vendor, or an empty string when none matches.
        /// </summary>
        private static string SearchVendorName(int nPortID)
        {
            if (nPortID == 0) return "";

            for (int i = 0; i < m_CommandList.Count; i++)
            {
                string szVendorID = ((int)Machine.SerialServo.VendorIdByPortList[nPortID]).ToString();
                if (m_CommandList[i].VendorId == szVendorID)
                {
                    return m_CommandList[i].VendorName;
                }
            }

            return "";
        }

        /// <summary>
        /// Counts, for each connected servo, the items in every category of the first schema
        /// matching its vendor. Two such axes with categories of 10, 5 and 2 items give 34.
        /// </summary>
        private static int GetTotalBackupRecord()
        {
            int nTotalBackupRecordCount = 0;
            for (int nIndex = 0; nIndex < Machine.SerialServo.NumOfConnectServo; nIndex++)
            {
                Machine.SerialServo.AxisInfo aInfo = Machine.SerialServo.GetAxisInfo(nIndex);

                for (int i = 0; i < m_CommandList.Count; i++)
                {
                    if (Utility.FastIntParse(m_CommandList[i].VendorId) == Convert.ToInt32(aInfo.VendorID))
                    {
                        for (int j = 0; j < m_CommandList[i].GetCategoriesCount(); j++)
                        {
                            List<TunningClass.TunningCommand> tempTC = m_CommandList[i].fetchItemList(m_CommandList[i].FetchCategories()[j]);
                            nTotalBackupRecordCount += tempTC.Count;
                        }
                        break;
                    }
                }
            }
            return nTotalBackupRecordCount;
        }

        /// <summary>
        /// Checks 16 axis slots mapped through AxisCorrespond to port numbers, but only ports
        /// reporting ready. It returns false as soon as one ready port's vendor has no schema, and
        /// true when no port is ready.
        /// </summary>
        private bool CheckServoOK()
        {
            for (int i = 0; i < 16; i++)
            {
                int nPortNo = Machine.Param.AxisCorrespond[i];

                if (Machine.SerialServo.isReady(nPortNo))
                {
                    bool bIsExisted = false;
                    for (int j = 0; j < m_CommandList.Count; j++)
                    {
                        string szVendor = ((int)Machine.SerialServo.VendorIdByPortList[nPortNo]).ToString();
                        if (m_CommandList[j].VendorId == szVendor)
                        {
                            bIsExisted = true;
                            break;
                        }
                    }

                    if (!bIsExisted)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one zone with a column for each axis, then each spindle, whose port vendor equals
        /// nVendorID, and a row for each title. With three axes, two of them matching, plus one
        /// matching spindle, there are 3 columns: two axis names, then "S" and the spindle ID.
        /// </summary>
        private void ConstructParamDescriptor(int nVendorID, string[] szArrayList)
        {
            // Insert Param
            int nVendorAxesCount = 0;
            List<int> rnVendorAxes = new List<int>();
            List<int> rnVendorSpindles = new List<int>();

            for (int i = 0;
                i < Machine.SerialServo.AxesPortNoList.Count;
                i++)
            {
                Calleno.OpenCNC.SerialServoEnum.Vendor eVendor = Machine.SerialServo.VendorIdByPortList[
                    Machine.SerialServo.AxesPortNoList[i]];
                if ((int)eVendor == nVendorID)
                {
                    nVendorAxesCount++;
                    // Stores the position in AxesPortNoList rather than the port number, so
                    // AxesIdList and AxesPortNoList can be read with the same index later.
                    rnVendorAxes.Add(i);
                }
            }

            for (int i = 0;
                i < Machine.SerialServo.SpindlePortNoList.Count;
                i++)
            {
                int nSpindlePortNo = Machine.SerialServo.SpindlePortNoList[i];
                Calleno.OpenCNC.SerialServoEnum.Vendor eVendor = Machine.SerialServo.VendorIdByPortList[nSpindlePortNo];

                if ((int)eVendor == nVendorID)
                {
                    nVendorAxesCount++;
                    rnVendorSpindles.Add(i);
                }
            }

            // Stays 0 when no schema matches nVendorID, so the first schema is then used.
            int nSchemaIndex = 0;
            for (int i = 0; i < m_CommandList.Count; i++)
            {
                if (Utility.FastIntParse(m_CommandList[i].VendorId) == nVendorID)
                {
                    nSchemaIndex = i;
                    break;
                }
            }

            ParamDescriptorZone pParamDescriptorZone = new ParamDescriptorZone(
                ParamEnum.EParamType.SerialParam,
                nVendorAxesCount,
                szArrayList.Length);
            // Columns below rnVendorAxes.Count are axes. The rest index rnVendorSpindles from
            // zero, since i minus the axis count is the spindle's position in that list.
            for (int i = 0; i < nVendorAxesCount; i++)
            {
                int nCur = 0;
                if (i < rnVendorAxes.Count)
                {
                    int nIndex = rnVendorAxes[i];
                    nCur = Machine.SerialServo.AxesPortNoList[nIndex];
                    // The AxesIdList value is passed to GetName less one.
                    pParamDescriptorZone.SetColumnTitle(i,
                        Machine.Axis.GetName((Machine.SerialServo.AxesIdList[nIndex] - 1), true));
                }
                else
                {
                    int nIndex = rnVendorSpindles[i - rnVendorAxes.Count];
                    int nSpindleID = Machine.SerialServo.SpindleIdList[nIndex];
                    nCur = Machine.SerialServo.SpindlePortNoList[nIndex];
                    pParamDescriptorZone.SetColumnTitle(i, "S" + nSpindleID.ToString());
                }

                for (int j = 0; j < szArrayList.Length; j++)
                {
                    // Every cell loads the info for row title j from the vendor schema, bound to
                    // the port of its column.
                    pParamDescriptorZone[i, j].LoadParamInfo(
                       szArrayList[j], m_CommandList[nSchemaIndex], nCur);
                }
            }

            // Appended even with zero columns, so the zone indexes stay aligned with
            // ServoParamType.
            m_ParamInfo.Add(pParamDescriptorZone);
        }

        /// <summary>
        /// The vendor IDs are matched as integers: 1000 is Sigma-5, 1100 is Sigma-7S, 1200 is
        /// Sigma-M, 2000 is Calleno and 600 is third party. A list stays empty when its ID is not in
        /// the driver info, so PreLoadSchema still adds an empty zone for it.
        /// </summary>
        private void ConstructSerialParamList()
        {
            for (int i = 0; i < m_CommandList.Count; i++)
            {
                switch (Utility.FastIntParse(m_CommandList[i].VendorId))
                {
                    case 1000:
                        m_YAS_S5_ParamAll = m_CommandList[i].GetAllParamTitleList();
                        m_YAS_S5_ParamCom = ConstructSerialServoParamArray("YASKAWACom", m_YAS_S5_ParamAll);
                        break;
                    case 2000:
                        List<string> l = m_CommandList[i].GetAllParamTitleList();
                        m_SYN_ParamAll = ConstructSerialServoParamArray("CALLENOAll", l);
                        m_SYN_ParamCom = ConstructSerialServoParamArray("CALLENOCom", l);
                        break;
                    case 1100:
                        m_YAS_S7_ParamAll = m_CommandList[i].GetAllParamTitleList();
                        m_YAS_S7_ParamCom = ConstructSerialServoParamArray("YASKAWACom", m_YAS_S7_ParamAll);
                        break;
                    case 1200:
                        m_YAS_SM_ParamAll = m_CommandList[i].GetAllParamTitleList();
                        m_YAS_SM_ParamCom = ConstructSerialServoParamArray("YASKAWA_SigmaM_Com", m_YAS_SM_ParamAll);
                        break;
                    case 600:
                        m_SYN_3rd_Party_Param = m_CommandList[i].GetAllParamTitleList();
                        break;
                }
            }
        }

        /// <summary>
        /// Reads SerialParam.xml and collects titles from the Subject whose first attribute equals
        /// szSubjectName, keeping only titles present in szParamAllList. A null list gives null.
        /// </summary>
        private List<string> ConstructSerialServoParamArray(string szSubjectName, List<string> szParamAllList)
        {
            if (szParamAllList == null) return null;
            List<string> rPreLoadParamDescriptor = new List<string>();
            string szCurrentParamName = "";

            XmlTextReader xmlReader = new XmlTextReader(Utility.StreamReader(Paths.Res.RePath(@"\Common\SerialParam.xml"), "PSEUDO_KEY_PLACEHOLDER"));
            xmlReader.XmlResolver = null;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == "Subject")
                        {
                            bool bPointCorrectIndex = false;

                            // Only the first attribute is compared, whatever its name.
                            xmlReader.MoveToNextAttribute();

                            if (xmlReader.Value == szSubjectName)
                                bPointCorrectIndex = true;

                            // Skip passes over the whole non-matching Subject, so its children are
                            // never read.
                            if (!bPointCorrectIndex)
                                xmlReader.Skip();
                        }
                        if (xmlReader.Name == "Parameter")
                        {
                            szCurrentParamName = xmlReader.ReadString();
                            if (szParamAllList.Contains(szCurrentParamName))
                                rPreLoadParamDescriptor.Add(szCurrentParamName);
                        }
                        // A Category adds every title from the first to the last one containing
                        // "Category-". If category "Pn1" matches titles at indexes 3 and 7, titles
                        // 3 to 7 are added, including any between them that lack the text.
                        if (xmlReader.Name == "Category")
                        {
                            string szCategory = xmlReader.ReadString();
                            szCategory += "-";
                            
                            int nPF = szParamAllList.FindIndex(
                                s => s.IndexOf(szCategory) >= 0);

                            int nKF = szParamAllList.FindLastIndex(
                              s => s.IndexOf(szCategory) >= 0);

                            // No matching title adds nothing. The break leaves only the switch,
                            // and reading goes on.
                            if (nPF < 0)
                                break;

                            for (int i = nPF; i <= nKF; i++)
                            {
                                rPreLoadParamDescriptor.Add(szParamAllList[i]);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (xmlReader.Name == "Subject")
                        {
                            // Closing the reader makes the next Read return false, so reading
                            // stops after the end of the first Subject that was entered.
                            xmlReader.Close();
                        }
                        break;
                }
            }
            return rPreLoadParamDescriptor;
        }

        /// <summary>
        /// Does nothing when no parameter is under the cursor. Otherwise it maps the current table
        /// to its vendor ID, fetches the command for the parameter's title, and sizes and fills the
        /// popup from its sub-item count before showing it.
        /// </summary>
        private void ShowInputScreen()
        {
            if (m_ServoDisplay == null) return;
            
            ParamDescriptor pCurSrc = m_ServoDisplay.GetCurrentParamDescriptor();
            if (pCurSrc == null) return;

            int nVendorID = 0;
            switch (m_CurServoParamType)
            {
                case ServoParamType.YASKAWA_S5_COM:
                case ServoParamType.YASKAWA_S5_ALL:
                    {
                        nVendorID = 1000;
                        break;
                    }
                case ServoParamType.YASKAWA_S7_COM:
                case ServoParamType.YASKAWA_S7_ALL:
                    {
                        nVendorID = 1100;
                        break;
                    }
                case ServoParamType.YASKAWA_SM_COM:
                case ServoParamType.YASKAWA_SM_ALL:
                    {
                        nVendorID = 1200;
                        break;
                    }
                case ServoParamType.CALLENO_COM:
                case ServoParamType.CALLENO_ALL:
                    {
                        nVendorID = 2000;
                        break;
                    }
                case ServoParamType.CALLENO_3rd_PARTY_ALL:
                    {
                        nVendorID = 600;
                        break;
                    }
            }

            SerialParamSchemaList pSerialSchemaList = DriverInfo.GetDriverListByVendorID(nVendorID);
            TunningCommand singleCommand = pSerialSchemaList.FetchCommand(pCurSrc.Title);
            int nSubItemCount = 0;
            if (singleCommand.SubItems != null)
                nSubItemCount = singleCommand.SubItems.Count;

            ProcessPopupInputXML(nSubItemCount);
            ProcessPopupInputInfo(nSubItemCount, pCurSrc, singleCommand);
            SwitchScreen(this, "DoShowInput");
        }

        /// <summary>
        /// Zero sub-items selects Input1, more than four selects Input2, and one to four selects
        /// Input3. The Repeat="4" text is then replaced with the real count, so 6 sub-items give
        /// Repeat="6".
        /// </summary>
        private void ProcessPopupInputXML(int nSubItemCount)
        {
            string szPopupInputStyleName = "";
            if (nSubItemCount == 0) szPopupInputStyleName = "SerialTunning_Input1.xml";
            else if (nSubItemCount > 4) szPopupInputStyleName = "SerialTunning_Input2.xml";
            else szPopupInputStyleName = "SerialTunning_Input3.xml";

            StreamReader stmreader = new StreamReader(Paths.Res.RePath(String.Format(@"\Common\AppData\{0}",
                szPopupInputStyleName)));
            string szScreenXML = stmreader.ReadToEnd();
            stmreader.Close();

            if (nSubItemCount > 0)
            {
                String szSubItemCount = "Repeat=\"" + Convert.ToString(nSubItemCount) + "\"";
                szScreenXML = szScreenXML.Replace("Repeat=\"4\"", szSubItemCount);
            }
            m_scrPopupInput.UpdateScreen(szScreenXML, szPopupInputStyleName);
        }

        /// <summary>
        /// A command without sub-items gets one decimal or hex field. A command with sub-items gets
        /// one hex field per bit group, cut out of the parameter value.
        /// </summary>
        private void ProcessPopupInputInfo(int nSubItemCount, ParamDescriptor PD,
            TunningCommand ACommand)
        {
            Scr_TunningInput.InputScreenType eInputType = 
                Scr_TunningInput.InputScreenType.Singal;
            List<InputDetail> rInputDetail = new List<InputDetail>();
            // A range containing "H" in any case marks the value as hexadecimal.
            bool bTitleInHex = (PD.Range.ToUpper().IndexOf("H") >= 0);
            string szPageTitle = "";
            string szStepMessage = "";

            if (nSubItemCount == 0)
            {
                InputDetail RecordInput = new InputDetail();
                if (bTitleInHex)
                {
                    szPageTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") +
                        " -- " + ResMap.Lookup("MMI::SerialServo::HexadecimalType");
                    // A 32-bit command shows 8 hex digits and anything else shows 4, so 255
                    // becomes "00FF" for a 16-bit parameter.
                    RecordInput.szValue = (ACommand.nBitSize == 32) ?
                        PD.Value.ToString("X8") : PD.Value.ToString("X4");
                    RecordInput.szFormat = (ACommand.nBitSize == 32) ?
                        "Long:8H" : "Long:4H";
                }
                else
                {
                    szPageTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") +
                        " -- " + ResMap.Lookup("MMI::SerialServo::DecimalType");
                    RecordInput.szValue = PD.Value.ToString();
                    RecordInput.szFormat = "Long";
                }
                RecordInput.szRange = PD.Range;
                RecordInput.szPermission = ACommand.szPermission;
                rInputDetail.Add(RecordInput);
            }
            else
            {
                eInputType = Scr_TunningInput.InputScreenType.Multi;

                szPageTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") +
                        " -- " + ResMap.Lookup("MMI::SerialServo::HexadecimalType");

                foreach (SubItem subAttribute in ACommand.SubItems)
                {
                    InputDetail subRecordInput = new InputDetail();
                    // The digit count is the bit count divided by 4, rounded up: 5 bits give 1 + 1
                    // = 2 digits.
                    int nTotalBits = subAttribute.nTotalBits / 4 +
                    ((subAttribute.nTotalBits % 4) > 0 ? 1 : 0);

                    // For 3 bits starting at bit 4, the mask is 7 << 4 = 0x70. A value of 0x5A
                    // then gives (0x5A & 0x70) >> 4 = 5.
                    uint nMask = Convert.ToUInt32(Math.Pow(2, subAttribute.nTotalBits) - 1);
                    nMask = nMask << subAttribute.nBitStart;
                    subRecordInput.szValue = String.Format("{0:X}",
                        ((PD.Value & nMask) >> subAttribute.nBitStart));
                    subRecordInput.szFormat = "Long:" + Convert.ToString(nTotalBits) + "H";
                    // A range of "--" becomes the full span of the bit field, so 3 bits give
                    // "0h~7h".
                    if (subAttribute.szRange != "--")
                        subRecordInput.szRange = subAttribute.szRange;
                    else
                        subRecordInput.szRange = "0h~" + String.Format("{0:X}",
                            Convert.ToInt32(Math.Pow(2, subAttribute.nTotalBits) - 1)) + "h";

                    subRecordInput.nBits = subAttribute.nTotalBits;
                    subRecordInput.nStartBits = subAttribute.nBitStart;
                    subRecordInput.szCaption = subAttribute.szSubName;
                    subRecordInput.szPermission = subAttribute.szSubPermission;
                    rInputDetail.Add(subRecordInput);
                }
            }
            m_scrPopupInput.PutTitleString(szPageTitle);
            m_scrPopupInput.SetInputDetail(rInputDetail, szStepMessage, eInputType);
        }

        /// <summary>
        /// Joins the progress thread, which waits for its form loop to end, then drops the form and
        /// preload thread references. The preload thread is dropped without being joined.
        /// </summary>
        private void ReleaseWorkingThreads()
        {
            if (m_ProgressThread != null)
            {
                m_ProgressThread.Join();
                m_ProgressThread = null;
            }
            if (m_progressbar != null)
            {
                m_progressbar = null;
            }
            
            if (m_PreLoadThread != null)
            {
                m_PreLoadThread = null;
            }
        }

        /// <summary>
        /// Returns without drawing while the zone for the current type is not built yet. For
        /// example, type 4 needs at least 5 zones in m_ParamInfo.
        /// </summary>
        private void FillServoParam()
        {
            if ((int)m_CurServoParamType >= m_ParamInfo.Count)
                return;
            switch (m_CurServoParamType)
            {
                case ServoParamType.YASKAWA_S5_COM:
                case ServoParamType.YASKAWA_S5_ALL:
                case ServoParamType.CALLENO_COM:
                case ServoParamType.CALLENO_ALL:
                case ServoParamType.YASKAWA_S7_COM:
                case ServoParamType.YASKAWA_S7_ALL:
                case ServoParamType.YASKAWA_SM_COM:
                case ServoParamType.YASKAWA_SM_ALL:
                case ServoParamType.CALLENO_3rd_PARTY_ALL:
                    // The index into m_ParamInfo is the enum value, so it relies on PreLoadSchema
                    // adding zones in this order: S5 common (0), S5 all (1), Calleno common (2),
                    // Calleno all (3), S7 common (4), S7 all (5), Sigma-M common (6), Sigma-M all
                    // (7) and third party (8). Reordering either side shows the wrong table.
                    m_ServoDisplay.ParamInfo =
                        m_ParamInfo[(int)m_CurServoParamType];
                    break;
            }

            // The cursor jumps to the first parameter only after a table switch. Redraws after an
            // edit keep it where it was.
            if (m_bFirstShow)
            {
                m_ServoDisplay.JumpToFirstParam();
                m_bFirstShow = false;
            }
            m_ServoDisplay.Show();
        }

        /// <summary>
        /// Writes the caption of a label defined in the browser layout.
        /// </summary>
        private void SetTitle(string szTitle)
        {
            string propertyName = "Lab_SerialServoTypeName.Caption";
            m_ocbServoParam.ComponentProperty[propertyName] =
                    szTitle;
        }

        #endregion Private Method
    }
}
