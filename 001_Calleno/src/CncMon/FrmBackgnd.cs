/*
 * Runs the machine monitor's main window: Main makes sure only one copy runs through a named
 * event, optionally brings up the TCP link to the kernel, then runs this form until it closes. The
 * constructor fills the action dictionaries, builds the controls and screens, and then subscribes
 * to kernel events, so any action raised during setup already finds its handler. Every button,
 * browser, state-machine and screen action arrives as a ";"-separated string at
 * Fbr_FunctionKey_DoAction. That method tries a high-priority table, then the screen manager, then
 * the fenu table, and last the active screen. Three timers poll PLC registers for the fenu state
 * machine and the MPG popup, and they drive the idle screen saver. DNC files are streamed to the
 * kernel through a ten-slot string ring filled and drained on a background thread, and static
 * callbacks handle TCP retries and restarts.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;
using OpenNETCF.Win32;
using Microsoft.WindowsCE.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Dipole;
using Calleno.MMICommon.Install_Backup;

using Keys = System.Windows.Forms.Keys;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using BackupRestore = Calleno.MMICommon.BackupRestore;
using OBControl = Calleno.MMICommon.OBControl;

namespace CncMon
{
    public partial class FrmBackgnd : System.Windows.Forms.Form
    {
        /// <summary>
        /// Number of slots in the DNC string ring; the producer and consumer indices wrap modulo
        /// this count, so index 9 advances to 0.
        /// </summary>
        const int DNC_BuffNum = 10;
        const long DNC_BuffSize = 1024 * 1;

        #region Property

        /// <summary>
        /// SetLastError lets a caller read the native error code through Marshal.GetLastWin32Error
        /// right after the call.
        /// </summary>
        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_CheckDevice();
        #endregion

        #region Var-Timer
        /// <summary>
        /// The 1000 ms timer drives the idle counter and the backup listener, the 50 ms timer polls
        /// R5998 and hot-key bits, and the 300 ms timer polls R606 and the wake bit; all three are
        /// created stopped and only enabled at the end of a successful Load.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrTime;
        private System.Windows.Forms.Timer m_tmr50ms;
        private System.Windows.Forms.Timer m_tmr300ms;
        #endregion

        /// <summary>
        /// Hosts the background page loaded from Backgnd.xml; the input line is its
        /// "Inl_Inputbox.Value" property, which ReadInputLine reads and clears.
        /// </summary>
        private OCBrowser m_ocbBackgnd;
        /// <summary>
        /// Container into which the screen manager places every full screen; in POPUP_RELATIVE mode
        /// its Left and Top also offset popup positions.
        /// </summary>
        private Panel m_panBackBone;
        /// <summary>
        /// Function-key bar whose buttons are addressed by name, either bare ("MDI") or as
        /// "fenu.button" ("Parameter.FiveAxis"); most button state in this form is set by indexing
        /// it this way.
        /// </summary>
        private OCFenuBar m_fbrFunctionKey;
        private ScreenManager m_screenManager;
        /// <summary>
        /// MPG popup that becomes the active screen while bit 0 of R606 is set in AUTO or MDI mode;
        /// DoChangeMPGShiftFBtn and ExitMPG swap it in and out.
        /// </summary>
        private Scr_PopupMPG m_scrPopupMPG;
        /// <summary>
        /// Its fenu actions and fenu-link changes route back into Fbr_FunctionKey_DoAction and
        /// FenuLinkChange, and its hot-key event restores the screen manager's stack.
        /// </summary>
        private MMIState m_mmiState = new MMIState();
        private BackgndActionList m_backgndActionList = new BackgndActionList();
        /// <summary>
        /// Starts false so that the first one-second tick calls UseTimeProcess exactly once, after
        /// the form is running.
        /// </summary>
        private bool m_bShowUseTimeHint;
        /// <summary>
        /// Active screen and the one before it; ExitMPG moves the backup back into the active slot
        /// and clears it.
        /// </summary>
        private ScreenBase m_scrActive;
        private ScreenBase m_scrActiveBak;

        /// <summary>
        /// Previous kernel status; Cnc_OnCncStatusChanged compares against it to detect the step
        /// into CYCLE_START.
        /// </summary>
        private Cnc.ECncStatus m_preStatus;

        /// <summary>
        /// Set by the RollBackFenu action or by a failed CUSTOMPASS without "|"; the next key-up
        /// links the bar to ".." and clears it.
        /// </summary>
        private bool m_bRollBackFenu;


        /// <summary>
        /// Idle time in seconds before the screen saver shows, taken as Cnc.Param[3225] minutes
        /// times 60, so 5 gives 300 one-second ticks; 0 disables the saver logic in tmr_Time_Tick.
        /// It is recomputed on every parameter change.
        /// </summary>
        private int m_nScreenSaverSetting = (int)Cnc.Param[3225] * 60;
        /// <summary>
        /// Last seen mouse position; -1 marks that no position has been recorded, so the first
        /// MouseMove only stores the point and does not wake the saver.
        /// </summary>
        private int m_nPreX = -1, m_nPreY = -1;

        /// <summary>
        /// Offsets added to popup positions; they stay 0 unless PopupScreenPosType is
        /// POPUP_RELATIVE, and they are set in CreateScreen before any popup that uses them is
        /// added.
        /// </summary>
        private int m_nBackBoneShiftLeft;
        private int m_nBackBoneShiftTop;

        /// <summary>
        /// Last value of R5998; the 50 ms tick runs check_action only when the polled value differs
        /// from it.
        /// </summary>
        private int m_nR5998 = 0;
        /// <summary>
        /// Last value of R606; the 300 ms tick re-evaluates the MPG popup whenever the polled value
        /// differs.
        /// </summary>
        private int m_nR606 = 0;

        /// <summary>
        /// Listener id from Listener_Init, stays -1 until RegisterChangeRegistryEvent runs at the
        /// end of Load; the one-second tick dumps records with it.
        /// </summary>
        int m_nAutoBackupListenId = -1;

		#region internet retry
        /// <summary>
        /// Count of consecutive retry callbacks; static because the TCP callbacks are static.
        /// TCPRetried and a successful restart reset it to 0.
        /// </summary>
        private static int m_nRetryNO = 0;
        /// <summary>
        /// Retry limit, defaulting to 3 and replaced by the "RetryMax" config value when that value
        /// is not empty; 0 also skips the error box's message loop.
        /// </summary>
        private static int m_nRetryMax = 3;
        /// <summary>
        /// Milliseconds slept between retries, replaced by "DelayTime" when present; the message
        /// shows it divided by 1000, so 5000 shows as 5.
        /// </summary>
        private static int m_nRetryWait = 5000;
        /// <summary>
        /// Sleep per retry while a restart is in progress; after more than 200 such retries the
        /// process relaunches.
        /// </summary>
        private static int m_nRetryWaitInRestart = 1000;
        /// <summary>
        /// Last retry outcome, only updated by TCPRetryResult once at least one retry has happened.
        /// </summary>
        private static bool m_bServerIsActive = false;

		/// <summary>
		/// Hint text built by InitDipole from the init error code and shown by the network-setting
		/// dialog.
		/// </summary>
		private static string m_szShowMsg = "";
        /// <summary>
        /// Incremented by the dialog's retry callback and passed as the first argument when the
        /// process relaunches, where Main puts it into OcApiTCP.RetriedTime.
        /// </summary>
        private static uint m_nAutoRetryCount = 0;

        /// <summary>
        /// Error box created on its own thread by ErrorMsgProcess; TCPRetrying polls every 100 ms
        /// until it is non-null before using it.
        /// </summary>
        private static TCPErrorBox m_ErrorBox = null;
        private static Thread m_ErrorMsgThread = null;

        /// <summary>
        /// Restart message box run on its own thread; closed when the restart succeeds or after 200
        /// failed retries.
        /// </summary>
        private static Frm_MMIMessageBox m_RestartMsg = null;
        private static Thread m_RestartMsgThread = null;
		#endregion

        #region DNC
        /// <summary>
        /// DNC ring; an empty string marks a free slot, and ResetDNCData sets every slot to "".
        /// </summary>
        private string[] m_szDNCBuffArray = new string[DNC_BuffNum];
        /// <summary>
        /// Loop condition of DNC_Work; cleared by ResetDNCData or when the file has been read to
        /// its end and the current slot is empty.
        /// </summary>
        private bool m_isDncMode;
        /// <summary>
        /// Producer index into the ring, used by the fill-side check isDNCBuffFull.
        /// </summary>
        private int m_nDNC_CurrentBuffCount;
        /// <summary>
        /// Consumer index; DNC_SendBuffDataIntoKernal sends this slot, clears it and advances
        /// modulo DNC_BuffNum.
        /// </summary>
        private int m_nDNC_CurrentDataCount;
        private StreamReader m_srDNCFileReader;
        /// <summary>
        /// Read position in the DNC file; CheckDNCMode keeps it across its reset only when a
        /// break-point search set it.
        /// </summary>
        private long m_nDNCFileReadPosition;
        private bool m_bDNCFileReadToEnd;
        private int m_nDNCFileReadFailCount;
        /// <summary>
        /// Background thread running DNC_Work; it is aborted by ResetDNCData and Dispose.
        /// </summary>
        private Thread m_DNCThread;
        /// <summary>
        /// Looked up before the screen manager, so its entries cannot be claimed by a screen; keys
        /// are upper-case prefixes.
        /// </summary>
        private Dictionary<string, DoActionHandler> m_HighPriorityAction = new Dictionary<string, DoActionHandler>();

        /// <summary>
        /// Fallback table for actions the screen manager did not process; a missing key falls
        /// through to the active screen.
        /// </summary>
        private Dictionary<string, DoActionHandler> m_FenuDoAction = new Dictionary<string, DoActionHandler>();

        /// <summary>
        /// Set by DNCVar_DoDNCBreakPointSearch so the next cycle start resumes from
        /// m_nDNCFileReadPosition instead of the file start.
        /// </summary>
        private bool m_bDNC_BreakPointSearch;
        #endregion


        #region ScreenSaver
        /// <summary>
        /// Borderless black form covering the primary screen; its Visible flag is the screen-saver
        /// state everywhere in this class.
        /// </summary>
        System.Windows.Forms.Form m_frmScreenSaver;
        /// <summary>
        /// Window that was in the foreground when the saver appeared; waking restores it, or the
        /// active screen's focus when it is zero.
        /// </summary>
        IntPtr m_TopestWnd;
        /// <summary>
        /// Seconds since the last input while the saver is enabled; any input resets it to 0
        /// through ScreenSaver_MouseAndKeyHandle.
        /// </summary>
        int m_bScreenSaverCounter;
        /// <summary>
        /// Set when the saver is shown and cleared on the next one-second tick, so mouse moves in
        /// between do not wake it at once.
        /// </summary>
        bool m_bScreenSaverSkipMouseMove;
        #endregion

        #region CncMon Instance handle & name
        /// <summary>
        /// Handle of the named event "CncMon" whose existence marks a running instance; Main closes
        /// it after Run returns.
        /// </summary>
        static IntPtr CncMonInstanceHandle = IntPtr.Zero;

        /// <summary>
        /// SetLastError lets Main read ERROR_ALREADY_EXISTS, which Win32 sets when an event with
        /// this name already exists.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
        #endregion

        #region Construct and Initial
        /// <summary>
        /// The order matters: Phase1 runs before the PLC is read, the action dictionaries are
        /// filled before CreateScreen because CreateScreen dispatches actions, and
        /// InitializeComponent creates the bar and browser that CreateScreen uses.
        /// </summary>
        public FrmBackgnd()
        {
			#region initial
            SB.WriteMsg(40, "MMI: FrmBackgnd()");
            SB.WriteMsg("MMI: Init.MMI_Phase1()");
            Init.MMI_Phase1();
            
            SB.WriteMsg("MMI: Frm_PassAP()");
            
            // Baseline for the 50 ms poll, so check_action only runs on later changes of R5998.
            m_nR5998 = Cnc.PLC.RRegister[5998];

            NcFile.Initial();

            // Clears a NETDNC main program left from an earlier run, since the DNC ring starts
            // empty.
            InitialMainProg();

			// All three tables must exist before any action is dispatched; the custom table adds
			// upper-case prefixes to m_FenuDoAction, so no key may repeat across the two Fenu
			// calls or Add throws.
			InitHighPriorityDic();
			InitFenuActionDic();
            InitCustomFenuDoActionDic();
            SB.WriteMsg("MMI: InitializeComponent()");
            InitializeComponent();
            SB.WriteMsg(90, "MMI: CreateScreen()");
            CreateScreen();


          
            // Runs after every screen exists.
            Init.MMI_Phase2();

            // Warn when client and kernel versions differ
            if (Ver.Client() != Ver.Kernel())
            {
                // Dispatched like any action: the text before the first "_" upper-cased
                // ("POPUPXML") is the lookup key.
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("POPUPXML_VerConfictWarning.xml_430_300"));
            }

            
            // Key "DLL": unless the screen manager claims it, the DLL handler runs
            // "InitializedActs" on the innermost active panel of the active screen.
            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DLL_InitializedActs"));

            // save mmi release version & kernel version info
            Init.WriteRegInfo();

            // Kernel events are subscribed only after the screens and buttons exist, because the
            // handlers index buttons by name.
            CncEvent.CncParamChanged += new System.EventHandler(Cnc_OnParamChanged);
            CncEvent.CncResetHappen += new System.EventHandler(Cnc_OnResetHappen);
            CncEvent.CncModeChanged += new System.EventHandler(Cnc_OnCncModeChanged);
            CncEvent.CncStatusChanged += new System.EventHandler(Cnc_OnCncStatusChanged);
            // When alarms are shown as a popup, the marquee handler is not attached; CreateScreen
            // adds Scr_PopupAlarm instead.
            if (!MMIConfig.isAlarmPopup)
            {
                CncEvent.CncAlarmChanged += new System.EventHandler(Cnc_OnAlarmChanged);
            }
            // Servo-side parameter edits are mirrored into the CNC parameters by
            // Machine_SerialParamChange.
            Machine.SerialParamChange += new Machine.SerialServoEventHandler(Machine_SerialParamChange);

            // Starts with an empty DNC ring and a reset kernel DNC buffer.
            ResetDNCData(this, null);

            DNCVar.DoDNCBreakPointSearch += new DNCVar.DoDNCBreakPointSearchEventHandler(DNCVar_DoDNCBreakPointSearch);

            CncEvent.CncAbsCoordChanged += new System.EventHandler(Cnc_OnAbsCoordChanged);
            // A servo power-off opens a modal top-most shutdown dialog.
            CncEvent.CncSvoPowerOff += new EventHandler(Cnc_SvoPowerOff);   // register power off event
            #endregion
        }

        /// <summary>
        /// Shows the cursor again, aborts the DNC thread and closes the message queue before the
        /// base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            WinApi.ShowCursor(true);

            if (m_DNCThread != null)
            {
                m_DNCThread.Abort();
                m_DNCThread = null;
            }

            SB.DeinitMsgQueue();

            // Clears bit 0 of R606 on shutdown and keeps the other bits.
            Cnc.PLC.RRegister[606] &= ~0x1;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles only the first matching change kind and returns; changes that are neither Kp nor
        /// spindle home offset are ignored.
        /// </summary>
        private void Machine_SerialParamChange(int nPortID, int nIndex, int nSubIndex, int nValue)
        {
            if (Machine.SerialServo.isKpChange(nPortID, nIndex, nSubIndex))
            {
                SyncCncKpFromSerialServo(nPortID, nValue);
                return;
            }

            if (Machine.SerialServo.isCallenoSpdHomeOffsetChange(nPortID, nIndex, nSubIndex))
            {
                SyncSpdHomeOffsetFromServo(nPortID, nValue);
                return;
            }
        }

        /// <summary>
        /// Maps the port to an axis (-1 means none) and converts the servo Kp to the CNC scale. It
        /// writes Param[180 + axis] only when the value differs, so axis 2 updates Param[182].
        /// </summary>
        private void SyncCncKpFromSerialServo(int nPortID, int nValue)
        {
            int nAxisID = Machine.SerialServo.GetAxisIdByPort(nPortID);
            if (nAxisID == -1)
            {
                return;
            }
            int iStandardValue = Machine.SerialServo.StanderlizeKpParamValue(SerialServoEnum.StandlizeType.ToCNCMMI, nAxisID, nValue);
            int iPrevVal = Cnc.Param[180 + nAxisID];
            if (iPrevVal == iStandardValue)
            {
                return;
            }
            Cnc.Param[180 + nAxisID] = iStandardValue;
        }

        /// <summary>
        /// Same pattern for spindles, without conversion: the raw value goes to Param[1770 +
        /// spindle] when it differs.
        /// </summary>
        private void SyncSpdHomeOffsetFromServo(int nPortID, int nValue)
        {
            int nAxisID = Machine.SerialServo.GetSpindleIdByPort(nPortID);
            if (nAxisID == -1)
            {
                return;
            }
            int iPrevVal = Cnc.Param[1770 + nAxisID];
            if (iPrevVal == nValue)
            {
                return;
            }
            Cnc.Param[1770 + nAxisID] = nValue;
        }

        /// <summary>
        /// Each control takes its rectangle from the named panel in Backgnd.xml scaled by the
        /// layout stretch (width 800 at stretch 1.28 gives 1024); invalid data falls back to fixed
        /// defaults. KeyPreview lets the form see keys before child controls, and the timers are
        /// created here but started only in Load.
        /// </summary>
        private void InitializeComponent()
        {
            m_ocbBackgnd = new OCBrowser();
            m_panBackBone = new Panel();
            m_fbrFunctionKey = new OCFenuBar();
            m_tmrTime = new System.Windows.Forms.Timer();
            m_tmr300ms = new System.Windows.Forms.Timer();      //MPG
            m_tmr50ms = new System.Windows.Forms.Timer();       //External Button
           
            m_frmScreenSaver = new System.Windows.Forms.Form();

            //
            // m_ocbBackgnd
            //          

            Controls.Add(m_ocbBackgnd);
            m_ocbBackgnd.HStretch = MMIConfig.LayoutHStretch;
            m_ocbBackgnd.VStretch = MMIConfig.LayoutVStretch;

            CustomApi.PanelRectangle rect = CustomApi.GetPanelRectangle(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), "Pan_Backgnd");
            if (rect.DataValid)
            {
                m_ocbBackgnd.Location = new Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                m_ocbBackgnd.Size = new Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
                m_ocbBackgnd.BorderStyle = rect.PanelBorder;
            }
            else
            {
                m_ocbBackgnd.Location = new Point(0, 0);
                m_ocbBackgnd.Size = new Size((int)(800 * MMIConfig.LayoutHStretch), (int)(550 * MMIConfig.LayoutVStretch));
                m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            }

            m_ocbBackgnd.DoAction += new OCBrowser.DoActionEventHandler(OCB_Backgnd_DoAction);
            m_ocbBackgnd.Text = "Backgnd Browser";
            if (Machine.isNewMMI)
            {
                m_ocbBackgnd.Font = new Font("Monaco", 12f * MMIConfig.FontStretch, FontStyle.Regular);
            }

            CustomApi.OCB_Backgnd = m_ocbBackgnd;

            //
            // m_panBackbone
            //
            rect = CustomApi.GetPanelRectangle(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), "Pan_BackBone");

            if (rect.DataValid)
            {
                m_panBackBone.Location = new Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                m_panBackBone.Size = new Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
            }
            else
            {
                m_panBackBone.Location = new Point(1, 21);
                m_panBackBone.Size = new Size(798, 478);
            }

            //
            // m_fbrFunctionKey
            //
            rect = CustomApi.GetPanelRectangle(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), "Pan_FenuBar");

            if (rect.DataValid)
            {
                m_fbrFunctionKey.Location = new Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                m_fbrFunctionKey.Size = new Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
            }
            else
            {
                m_fbrFunctionKey.Location = new Point(0, 550);
                m_fbrFunctionKey.Size = new Size(800, 45);
            }

            m_fbrFunctionKey.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.nFenubarFontSize * MMIConfig.FontStretch, FontStyle.Regular);
            m_fbrFunctionKey.Text = "ocFenuBar1";
            m_fbrFunctionKey.DoAction += new OCFenuBar.DoActionEventHandler(Fbr_FunctionKey_DoAction);
            m_fbrFunctionKey.GotFocus += new EventHandler(Fbr_GotFocus);

            //
            // m_tmr50ms
            //
            m_tmr50ms.Interval = 50;
            m_tmr50ms.Tick += new System.EventHandler(this.tmr_50ms_Tick);

            //
            // m_tmr300ms
            //
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new System.EventHandler(this.tmr_300ms_Tick);

            //
            // m_tmrTime
            //
            m_tmrTime.Interval = 1000;
            m_tmrTime.Tick += new System.EventHandler(this.tmr_Time_Tick);


            // 
            // m_frmScreenSaver
            //
            m_frmScreenSaver.FormBorderStyle = FormBorderStyle.None;
            m_frmScreenSaver.StartPosition = FormStartPosition.Manual;
            m_frmScreenSaver.Location = new Point(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y);
            m_frmScreenSaver.Size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            m_frmScreenSaver.BackColor = Color.Black;
            m_frmScreenSaver.Visible = false;
            

            //
            // Self
            // 
            ClientSize = new Size(Machine.Param.ScrResolutionWidth, Machine.Param.ScrResolutionHeight);
            KeyPreview = true;

            this.KeyDown += new KeyEventHandler(Fbr_KeyDown);
            this.KeyUp += new KeyEventHandler(Fbr_KeyUp);

            Controls.Add(m_fbrFunctionKey);

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Text = "CNC Monitor";
            this.Load += new System.EventHandler(this.FrmBackgnd_Load);
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }

        /// <summary>
        /// Only Escape and F1 to F12 are forwarded as bar key-downs; the form also has
        /// Fbr_FunctionKey_KeyDown from CreateScreen, and both run in subscription order.
        /// </summary>
        private void Fbr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12))
            {
                m_fbrFunctionKey.SendKeyDown(e.KeyCode);
            }
        }

        /// <summary>
        /// Mirror of Fbr_KeyDown for key-up; the same key range reaches the bar.
        /// </summary>
        private void Fbr_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12))
            {
                m_fbrFunctionKey.SendKeyUp(e.KeyCode);
            }
        }

        /// <summary>
        /// The bar never keeps focus: it hands focus to the active screen's child and counts as
        /// user activity for the saver.
        /// </summary>
        private void Fbr_GotFocus(object sender, EventArgs e)
        {
            if (m_scrActive != null)
            {
                m_scrActive.SetChildFocus();
            }
            this.ScreenSaver_MouseAndKeyHandle();
        }

        /// <summary>
        /// Picks CncFenu.xml with 8 buttons or CncFenu5.xml with 5, loads the extension files, and
        /// only then sets button states, because those lookups need the buttons that the XML and
        /// extensions define.
        /// </summary>
        private void DealWithFenubar()
        {
            string szNowFenubar = "CncFenu.xml";

            if (Machine.is8KeyFenu)
            {
                m_fbrFunctionKey.NumOfButton = 8;
            }
            else
            {
                m_fbrFunctionKey.NumOfButton = 5;
                szNowFenubar = "CncFenu5.xml";
            }

            m_fbrFunctionKey.FenuXML = Paths.Res.RePath(@"\Common\" + szNowFenubar);
            Attach_and_Modify_Fbr(szNowFenubar);

            if (Machine.isNewMMI)
            {
                if (Machine.is8KeyFenu)
                {
                    FavorInfo.ChangeFavorBtn();
                }
            }
            CheckMachineModelConfig();
            // Five-axis buttons are shown only when five-axis control is enabled.
            CheckFiveAxis();
            ChangeBtnStateDependentOnModeAndStatus();

            changeToolManagBtn();
            changeSetToolLengthBtn();
            changeGaugeZTeachBtn();
            changeRotTurrentBtn();
            changeConnSettingBtn();
            SetFenubarProperty();
        }


        /// <summary>
        /// Extension fenus load in a fixed order: every standard root, then every product root,
        /// then the maker folder's Cus file, standard dirs and custom dirs. Attach directories pass
        /// false and Modify directories pass true.
        /// </summary>
        private void Attach_and_Modify_Fbr(string szMainFenubar)
        {
            string szCurrentResPath;
            string szAttachPath;
            string szModifyPath;
            string szAttachPath2;
            string szModifyPath2;

            for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
            {
                // Each root contributes <root>\Common\StandardFenu\AttachFenu and ...\ModifyFenu.
                szCurrentResPath = Paths.Res.Std.Roots[i] + "\\Common";
                szAttachPath = szCurrentResPath + "\\StandardFenu\\AttachFenu";
                szModifyPath = szCurrentResPath + "\\StandardFenu\\ModifyFenu";
                AddExtFenuDir(szAttachPath, false);
                AddExtFenuDir(szModifyPath, true);
            }

            for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
            {
                szCurrentResPath = Paths.Res.Prd.Roots[i] + "\\Common";
                szAttachPath = szCurrentResPath + "\\StandardFenu\\AttachFenu";
                szModifyPath = szCurrentResPath + "\\StandardFenu\\ModifyFenu";
                AddExtFenuDir(szAttachPath, false);
                AddExtFenuDir(szModifyPath, true);
            }

            //
            // For maker
            //
            szCurrentResPath = Paths.Res.Maker.Common;
            szAttachPath = szCurrentResPath + "\\StandardFenu\\AttachFenu";
            szModifyPath = szCurrentResPath + "\\StandardFenu\\ModifyFenu";

            szAttachPath2 = szCurrentResPath + "\\CustomFenu\\AttachFenu";
            szModifyPath2 = szCurrentResPath + "\\CustomFenu\\ModifyFenu";

            // For main file CncFenu5.xml this looks for CusCncFenu5.xml in the maker's Common
            // folder; when present it is loaded and main.CusF3 is enabled and shown.
            if (File.Exists(szCurrentResPath + "\\Cus" + szMainFenubar))
            {
                m_fbrFunctionKey.addExtendFenu(szCurrentResPath + "\\Cus" + szMainFenubar, false);
                m_fbrFunctionKey.Button["main.CusF3"].Enabled = true;
                m_fbrFunctionKey.Button["main.CusF3"].Visible = true;
            }
            AddExtFenuDir(szAttachPath, false);
            AddExtFenuDir(szModifyPath, true);
            AddExtFenuDir(szAttachPath2, false);
            AddExtFenuDir(szModifyPath2, true);
        }

        /// <summary>
        /// A missing directory is skipped. Files load in Directory.GetFiles order, and only those
        /// whose extension matches ".xml" through Str.Equ are passed on.
        /// </summary>
        private void AddExtFenuDir(string fenuDir, bool isModify)
        {

            if (Directory.Exists(fenuDir))
            {
                string[] fuSubFilePath = Directory.GetFiles(fenuDir);
                for (int j = 0; j < fuSubFilePath.Length; j++)
                {
                    if (Str.Equ(Disk.File.Ext(fuSubFilePath[j]), ".xml", true))
                    {
                        m_fbrFunctionKey.addExtendFenu(fuSubFilePath[j], isModify);
                    }
                }
            }
        }

        /// <summary>
        /// Also called on a parameter change, so the ToolManagement button follows
        /// Machine.Param.isToolMgrEnable.
        /// </summary>
        private void changeToolManagBtn()
        {
            bool enMMIEnableToolManager = Machine.Param.isToolMgrEnable;
            m_fbrFunctionKey.Button["ToolManagement"].Enabled = enMMIEnableToolManager;
        }

        /// <summary>
        /// Only lathes change SetToolLength; other machines keep the XML state.
        /// </summary>
        private void changeSetToolLengthBtn()
        {
            if (Machine.isLathe == true)
            {
                m_fbrFunctionKey.Button["SetToolLength"].Enabled = Machine.Param.isSetToolLengthEnable;
            }
        }

        /// <summary>
        /// Only mills change GaugeZTeach, which is shown just when five axes are enabled.
        /// </summary>
        private void changeGaugeZTeachBtn()
        {
            if (Machine.isMill == true)
            {
                m_fbrFunctionKey.Button["GaugeZTeach"].Visible = Machine.isEnable5Axes;
            }
        }

        /// <summary>
        /// Both rotary-turret buttons follow the same machine flag.
        /// </summary>
        private void changeRotTurrentBtn()
        {
            m_fbrFunctionKey.Button["RotParameter"].Visible = Machine.isEnableRotTurrent;
            m_fbrFunctionKey.Button["RotMonitor"].Visible = Machine.isEnableRotTurrent;
        }

        /// <summary>
        /// ConnSetting is visible only on HHB machines and hidden on every other machine.
        /// </summary>
        private void changeConnSettingBtn()
        {
            if (Machine.isHHB)
            {
                m_fbrFunctionKey.Button["ConnSetting"].Visible = true;
            }
            else
            {
                m_fbrFunctionKey.Button["ConnSetting"].Visible = false;
            }
        }

        private void CheckMachineModelConfig()
        {
        }

        /// <summary>
        /// With five axes enabled nothing changes; otherwise the five-axis buttons are hidden and
        /// disabled. The 8-key bar has one such button and the 5-key bar has one on each of two
        /// parameter pages.
        /// </summary>
        private void CheckFiveAxis()
        {
            if (Machine.isEnable5Axes)
            {
                return;
            }
            if (Machine.is8KeyFenu)
            {
                m_fbrFunctionKey.Button["Parameter.FiveAxis"].Visible = false;
                m_fbrFunctionKey.Button["Parameter.FiveAxis"].Enabled = false;
            }
            else
            {
                m_fbrFunctionKey.Button["ParameterNext.FiveAxis"].Visible = false;
                m_fbrFunctionKey.Button["ParameterNext.FiveAxis"].Enabled = false;
                m_fbrFunctionKey.Button["ParameterNext3.FiveAxis"].Visible = false;
                m_fbrFunctionKey.Button["ParameterNext3.FiveAxis"].Enabled = false;
            }
        }

        /// <summary>
        /// Each config string is applied only when recognised: "TRUE" or "FALSE" for the flags, a
        /// positive integer for Alignment and Level3D (for example "2" sets 2). Any other text
        /// leaves the bar's current value.
        /// </summary>
        private void SetFenubarProperty()
        {
            if (MMIConfig.FenubarAlignment.Length > 0 && Utility.isPositiveInt(MMIConfig.FenubarAlignment))
            {
                m_fbrFunctionKey.Alignment = Convert.ToInt32(MMIConfig.FenubarAlignment);
            }

            if (Str.Equ(MMIConfig.FenubarButton3D, "TRUE"))
            {
                m_fbrFunctionKey.Button3D = true;
            }
            else if (Str.Equ(MMIConfig.FenubarButton3D, "FALSE"))
            {
                m_fbrFunctionKey.Button3D = false;
            }

            if (MMIConfig.FenubarLevel3D.Length > 0 && Utility.isPositiveInt(MMIConfig.FenubarLevel3D))
            {
                m_fbrFunctionKey.Level3D = Convert.ToInt32(MMIConfig.FenubarLevel3D);
            }

            if (Str.Equ(MMIConfig.FenubarNoFunc, "TRUE"))
            {
                m_fbrFunctionKey.NoFunc = true;
            }
            else if (Str.Equ(MMIConfig.FenubarNoFunc, "FALSE"))
            {
                m_fbrFunctionKey.NoFunc = false;
            }

            if (Str.Equ(MMIConfig.FenubarNoLR, "TRUE"))
            {
                m_fbrFunctionKey.NoLR = true;
            }
            else if (Str.Equ(MMIConfig.FenubarNoLR, "FALSE"))
            {
                m_fbrFunctionKey.NoLR = false;
            }

            if (Str.Equ(MMIConfig.FenubarBigLR, "TRUE"))
            {
                m_fbrFunctionKey.BigLR = true;
            }
            else if (Str.Equ(MMIConfig.FenubarBigLR, "FALSE"))
            {
                m_fbrFunctionKey.BigLR = false;
            }

            if (Str.Equ(MMIConfig.FenubarTextOverPic, "TRUE"))
            {
                m_fbrFunctionKey.TextOverPic = true;
            }
            else if (Str.Equ(MMIConfig.FenubarTextOverPic, "FALSE"))
            {
                m_fbrFunctionKey.TextOverPic = false;
            }
        }

        /// <summary>
        /// Builds everything that needs the controls: registry defaults, action sources, the fenu
        /// bar, the screen manager and its event routing, the saver hooks, all screens and popups,
        /// plugins and then the home page.
        /// </summary>
        private void CreateScreen()
        {
            // KeyBoard initial                
            if (Cnc.RegistryVar.RegistryVersion == 0)
            {
                // A registry version of 0 seeds variables 4001, 4002 and 4008 with fixed values;
                // on later versions only a zero 4008 is filled from 4001.
                Cnc.RegistryVar[4001] = 0xFF00FF;
                Cnc.RegistryVar[4002] = 0xFFFF00;
                Cnc.RegistryVar[4008] = 0xFF00FF;
            }
            else if (Cnc.RegistryVar[4008] == 0)
            {
                Cnc.RegistryVar[4008] = Cnc.RegistryVar[4001];
            }

            // Backgnd_Action initial         
            m_backgndActionList.Load_Backgnd_File(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"));
            // The background action list loads from the same Backgnd.xml, and its actions go to
            // the common dispatcher.
            m_backgndActionList.DoFenuAction += new BackgndActionList.DoFenuActionHandler(Fbr_FunctionKey_DoAction);
            // MMIState initial
            m_mmiState.DoFenuAction += new MMIState.DoFenuActionHandler(Fbr_FunctionKey_DoAction);
            // MMIState fenu-link changes take the same path as screen-requested ones.
            m_mmiState.DoChangeFenu += new MMIState.DoChangeFenuEventHandler(FenuLinkChange);
            // A hot key handled by MMIState restores the screen manager's active-screen stack.
            m_mmiState.OnHotKeyProcess += new MMIState.hOnHotKeyProcess(this.ScreenMgr_RestoreActiveScreenStack);
            // custom button        
            CustomApi.Fbr_FunctionKey = m_fbrFunctionKey;

            // CustomApi.Fbr_FunctionKey is set just before, so custom code run during fenu setup
            // can reach the bar.
            DealWithFenubar();

            // Key handlers run in subscription order: Fbr_KeyDown from InitializeComponent, then
            // the capture handler, then Fbr_FunctionKey_KeyDown, then the saver handler added
            // below.
            KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            KeyDown += new KeyEventHandler(Fbr_FunctionKey_KeyDown);

            KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            KeyUp += new KeyEventHandler(Fbr_FunctionKey_KeyUp);

            // Keeps the bar above the browser that was added to Controls earlier.
            m_fbrFunctionKey.BringToFront();

            // Screens live inside the backbone panel; the manager's hint, input-line, fenu, help
            // and browser-action events come back to this form.
            m_screenManager = new ScreenManager(m_panBackBone);
            m_screenManager.DoPutHint += new ScreenManager.DoPutHintEventHandler(PutHint);
            m_screenManager.DoReadInput += new ScreenManager.DoReadInputHandler(ReadInputLine);
            m_screenManager.DoChangeFenu += new ScreenManager.DoChangeFenuEventHandler(FenuLinkChange);
            m_screenManager.DoChangeFenuButton += new ScreenManager.DoChangeFenuButtonEventHandler(FenuButtonChange);
            m_screenManager.DoShowHelp += new ScreenManager.DoShowHelpEventHandler(ShowHelp);
            m_screenManager.DoBrowserAction += new ScreenManager.DoBrowserActionEventHandler(Fbr_FunctionKey_DoAction);
            m_screenManager.ActiveScreenChanged += new ScreenManager.ActiveScreenChangedHandler(ScreenMgr_ActiveScreenChanged);

            // keyboard value is sent back to the input line
            m_screenManager.SendKeyBoardValueToInputLine += new ScreenManager.DoSendKeyBoardValueToInputLine(ScreenMgr_SendKeyBoardValueToInputLine);

            //
            // Popup MPG
            //
            m_scrPopupMPG = new Scr_PopupMPG();
            // The MPG popup is placed at (100,150) with size 300x200, both scaled by the stretch
            // values.
            m_scrPopupMPG.Location = new Point((int)(100 * MMIConfig.LayoutHStretch), (int)(150 * MMIConfig.LayoutHStretch));
            m_scrPopupMPG.Size = new System.Drawing.Size((int)(300 * MMIConfig.LayoutHStretch), (int)(200 * MMIConfig.LayoutHStretch));
            m_scrPopupMPG.Parent = this;
            // Closing the MPG popup runs PopupMessageClose, which dispatches DoExitPopup and
            // returns the bar to its parent fenu.
            m_scrPopupMPG.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(this.PopupMessageClose);
            m_scrPopupMPG.Visible = false;

            //
            // Register ScreenSaver event
            // 
            this.KeyDown += new KeyEventHandler(Frm_ScreenSaver_KeyDown);
            // Only mouse moves over the browser and over the saver form are watched for waking.
            m_ocbBackgnd.MouseMove += new MouseEventHandler(Frm_ScreenSaver_MouseMove);

            m_frmScreenSaver.KeyDown += new KeyEventHandler(Frm_ScreenSaver_KeyDown);
            m_frmScreenSaver.MouseMove += new MouseEventHandler(Frm_ScreenSaver_MouseMove);

            // Losing focus or being deactivated also wakes the saver, so another window coming
            // forward clears it.
            m_frmScreenSaver.LostFocus += new EventHandler(Frm_ScreenSaver_LostFocus);
            m_frmScreenSaver.Deactivate += new EventHandler(Frm_ScreenSaver_Deactivate);

            // KeyDown event
            Frm_MMIMessageBox.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            // Static hooks on the shared dialogs, so input inside a message box, input box, file
            // dialog or login box also resets the idle counter.
            Frm_MMIMessageBox.KeyHandlerProc = ScreenSaver_MouseAndKeyHandle;

            InputBox.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            InputBox.KeyHandlerProc = ScreenSaver_MouseAndKeyHandle;

            FileDialogBox.KeyHandlerProc = ScreenSaver_MouseAndKeyHandle;
            FileDialogBox.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;

            Frm_LogInBox.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            Frm_LogInBox.KeyHandlerProc = ScreenSaver_MouseAndKeyHandle;

            // Added with +=, so the manager may call other handlers as well.
            m_screenManager.MouseHandlerProc += ScreenSaver_MouseAndKeyHandle;

            OBControl.OBFileList.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;
            OBControl.OBDriverList.MouseHandlerProc = ScreenSaver_MouseAndKeyHandle;

            /* New Screen Setting always add before AddPopUpScreen*/
            #region AddScreen

            // Add Screens
            m_screenManager.AddScreen(new Scr_FeatureCoordinate(), this);
            // Screens are created once here and kept by the manager; actions later select them by
            // name.
            m_screenManager.AddScreen(new Scr_PosCoord(), this);
            m_screenManager.AddScreen(new Scr_WorkPiece(), this);
            m_screenManager.AddScreen(new Scr_ExportItem(), this);
            m_screenManager.AddScreen(new Scr_AutoCenter(), this);

            // tool measurement screens
            m_screenManager.AddScreen(new Scr_AutoTool(), this);
            m_screenManager.AddScreen(new Scr_ToolManagement(), this);

            
            m_screenManager.AddScreen(new Scr_Monitor(), this);

            // Lathes get the lathe tool and workpiece-shift screens; other machines get Scr_ToolNo
            // and the Scr_ToolMill popup at (0,0), sized 800x470.
            if (Machine.isLathe)
            {
                m_screenManager.AddScreen(new Scr_ToolLathe(), this);
                m_screenManager.AddScreen(new Scr_LatheWorkpieceShift(), this);
            }
            else
            {
                m_screenManager.AddScreen(new Scr_ToolNo(), this);

                //
                // Popup
                //
                m_screenManager.AddPopupScreen(new Scr_ToolMill(), this, ReLayout.Point(0, 0), ReLayout.Size(800, 470));
            }

            //
            // Full
            //

            m_screenManager.AddScreen(new Scr_TxtEditor(), this);

            //
            // Back
            //
            m_screenManager.AddScreen(new Scr_FileMgr(), this);

            m_screenManager.AddScreen(new Scr_Simu(), this);

            m_screenManager.AddScreen(new Scr_Param(), this);

            m_screenManager.AddScreen(new Scr_SystemSet(), this);

            m_screenManager.AddScreen(new Scr_ClientConf(), this);
            m_screenManager.AddScreen(new Scr_ServerConf(), this);

            m_screenManager.AddScreen(new Scr_HSHPParam(), this);
            m_screenManager.AddScreen(new Scr_HSHPQuickParam(), this);
            
            m_screenManager.AddScreen(new Scr_Diagnostic(), this);

            m_screenManager.AddScreen(new Scr_InstallSW(), this);

            m_screenManager.AddScreen(new Scr_Backup(), this);

            m_screenManager.AddScreen(new Scr_Restore(), this);

            m_screenManager.AddScreen(new Scr_MacroMgr(), this);

            m_screenManager.AddScreen(new Scr_SysFileMgr(), this);

            m_screenManager.AddScreen(new Scr_SelBootPic(), this);
            
            m_screenManager.AddScreen(new Scr_InstallImg(), this);

            m_screenManager.AddScreen(new Scr_SysInfo(), this);

            m_screenManager.AddScreen(new Scr_Alarm(), this);

            m_screenManager.AddScreen(new Scr_SystemInfo(), this);

            m_screenManager.AddScreen(new Scr_Ladder(), this);

            m_screenManager.AddScreen(new Scr_DipoleLog(), this);
            m_screenManager.AddScreen(new Scr_WorkRecord(), this);
            m_screenManager.AddScreen(new Scr_MCodeGroupTable(), this);

            // Serial-servo screens exist only on serial-servo machines, and the SAFE protocol uses
            // the M3 tuning screen.
            if (Machine.isSerialServo == true)
            {
                if (Machine.SerialServo.Protocol == SerialServoEnum.EProtocol.SAFE)
                {
                    m_screenManager.AddScreen(new Scr_SerialTuningM3(), this);
                }
                else
                {
                    m_screenManager.AddScreen(new Scr_SerialTunning(), this);
                }
                m_screenManager.AddScreen(new Scr_SerialParamMenu(), this);
                m_screenManager.AddScreen(new Scr_STAutoTune(), this);
                m_screenManager.AddScreen(new Scr_AbsoluteSetting(), this);
                m_screenManager.AddScreen(new Scr_SerialParam(), this);
                m_screenManager.AddScreen(new Scr_SerialServoInfo(), this);
            }

            m_screenManager.AddScreen(new Scr_AdjustApplication(), this);
            m_screenManager.AddScreen(new Scr_AdjustTuningMenu(), this);

            // customize screen
            m_screenManager.AddScrCustomXML(new Scr_CustomXml(), this);

            m_screenManager.AddScreen(new Scr_AuthoManager(), this);

            m_screenManager.AddScreen(new Scr_MMIConfig(), this);

            m_screenManager.AddScreen(new Scr_DeviceManager(), this);

            // The favourites screen needs both the new MMI and the 8-key bar, the same condition
            // under which DealWithFenubar updates the favourite button.
            if (Machine.isNewMMI && Machine.is8KeyFenu)
            {
                m_screenManager.AddScreen(new Scr_MyFavorite(), this);
            }

            if (Machine.isEnableSerialPLCAxis == true)
            {
                m_screenManager.AddScreen(new Scr_SerialPLCAxisParam(), this);
                m_screenManager.AddScreen(new Scr_SerialPLCAxisDiag(), this);
            }

            if (Machine.isEnableRotTurrent == true)
            {
                m_screenManager.AddScreen(new Scr_RotParam(), this);
                m_screenManager.AddScreen(new Scr_RotDiag(), this);
            }

            // Set before the popups below use it and after the full screens are added; the
            // Scr_ToolMill popup above uses absolute coordinates.
            if (MMIConfig.PopupScreenPosType == MMIConfig.EPopupScreenPosType.POPUP_RELATIVE)
            {
                m_nBackBoneShiftLeft = m_panBackBone.Left;
                m_nBackBoneShiftTop = m_panBackBone.Top;
            }

            m_screenManager.AddScreen(new Scr_NetSet(), this);
            m_screenManager.AddScreen(new Scr_About(), this);

            m_screenManager.AddScreen(new Scr_SRIComParam(), this);
            m_screenManager.AddScreen(new Scr_SRIDeviceParam(), this);
            m_screenManager.AddScreen(new Scr_SRIDiagnostic(), this);

            //
            // Main Component
            //
            m_screenManager.AddScrPopupCustomXML(new Scr_CustomXml(true), this);

            // popup windows are placed relative to the backbone shift
            m_screenManager.AddPopupScreen(new Scr_PassAP(), this, ReLayout.Point(m_nBackBoneShiftLeft + 230, m_nBackBoneShiftTop + 150), ReLayout.Size(340, 160));
            // With the default backbone at (1,21) in relative mode, these password and authority
            // popups sit at (231,171) before ReLayout scaling.
            m_screenManager.AddPopupScreen(new Scr_PopupAutho(), this, ReLayout.Point(m_nBackBoneShiftLeft + 230, m_nBackBoneShiftTop + 150), ReLayout.Size(340, 190));
            m_screenManager.AddPopupScreen(new Scr_MDI(), this, ReLayout.Point(m_nBackBoneShiftLeft + 195, m_nBackBoneShiftTop + 100), ReLayout.Size(410, 320));
            m_screenManager.AddPopupScreen(new Scr_FileSel(), this, ReLayout.Point(m_nBackBoneShiftLeft + 50, m_nBackBoneShiftTop + 5), ReLayout.Size(700, 455));
            m_screenManager.AddPopupScreen(new Scr_SimuParam(), this, ReLayout.Point(m_nBackBoneShiftLeft + 80, m_nBackBoneShiftTop + 55), ReLayout.Size(640, 450));

            // Keyboard and popup-input screens are added with zero position and size.
            m_screenManager.AddPopupScreen(new Scr_KeyBoard(), this, new Point(0, 0), new Size(0, 0));
            m_screenManager.AddPopupScreen(new Scr_PopupInput(), this, new Point(0, 0), new Size(0, 0));
            m_screenManager.AddPopupScreen(new Scr_CallenoFileSystem(), this, ReLayout.Point(m_nBackBoneShiftLeft + 50, m_nBackBoneShiftTop + 15), ReLayout.Size(700, 455));
            #endregion

            // Plugins load after every built-in screen, and PluginExits depends on this call.
            m_screenManager.PluginLoad(this);

            // Home page choice: a CustomHomePage plugin first, then MainF3.xml in AppData, then
            // the machine menu.
            if (m_screenManager.PluginExits("CustomHomePage") == true)
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMPLUGIN_CustomHomePage"));
            }
            else
            {
                // an old plugin may not subscribe the needed events,
                // so only check for a specific file
                if (File.Exists(Paths.Res.RePath(@"\Common\AppData\MainF3.xml")) == true)
                {
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMXML_MainF3.xml"));
                }
                else
                {
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuMachine"));
                }
            }

            //
            // Popup Alarm need special screen size
            //
            if (MMIConfig.isAlarmPopup == true)
            {
                // The popup alarm is sized 600x194 at (100,150), scaled, and is added after the
                // home page has been chosen.
                m_screenManager.AddPopupScreen(new Scr_PopupAlarm(), this, new Point((int)(100 * MMIConfig.LayoutHStretch), (int)(150 * MMIConfig.LayoutVStretch)), new Size((int)(600 * MMIConfig.LayoutHStretch), (int)(194 * MMIConfig.LayoutVStretch)));
            }
               
            // User changes update the caption and the login-button states.
            AuthoManager.OnUserChanged += new AuthoManager.OnUserChangedEventHandler(AuthorityManager_OnUserChanged);
        }

        /// <summary>
        /// A null screen is ignored; otherwise the old active screen becomes the backup.
        /// </summary>
        void ScreenMgr_ActiveScreenChanged(ScreenBase NewScreen)
        {
            if (NewScreen != null)
            {
                m_scrActiveBak = m_scrActive;
                m_scrActive = NewScreen;
            }
        }

        /// <summary>
        /// Keyboard popup input lands in the browser's input line, where ReadInputLine reads it.
        /// </summary>
        void ScreenMgr_SendKeyBoardValueToInputLine(string KeyBoardValue)
        {
            m_ocbBackgnd.ComponentProperty["Inl_Inputbox.Value"] = KeyBoardValue;
        }

        void ScreenMgr_RestoreActiveScreenStack(object sender)
        {
            m_screenManager.RestoreActiveScreenStack();
        }

        void Frm_ScreenSaver_MouseMove(object sender, MouseEventArgs e)
        {
            ScreenSaver_MouseMove(sender, e);
        }
        
        /// <summary>
        /// Every key on the form or on the saver counts as activity.
        /// </summary>
        void Frm_ScreenSaver_KeyDown(object sender, KeyEventArgs e)
        {
            ScreenSaver_MouseAndKeyHandle();
        }
        
        /// <summary>
        /// The saver form losing focus counts as activity, so switching away clears it.
        /// </summary>
        void Frm_ScreenSaver_LostFocus(object sender, EventArgs e)
        {
            ScreenSaver_MouseAndKeyHandle();
        }
        
        void Frm_ScreenSaver_Deactivate(object sender, EventArgs e)
        {
            ScreenSaver_MouseAndKeyHandle();
        }
        
        void Frm_SoftPanel_DoFrmDeactive(object sender, EventArgs e)
        {
            this.Focus();
        }
        #endregion
        #region Main Routine

        /// <summary>
        /// The single-instance wait is skipped when args[1] parses to non-zero. ErrorMsgProcess
        /// relaunches with "0 1" while the old process still holds the event, whereas the dialog
        /// relaunch passes only a retry count and so does wait.
        /// </summary>
        private static void Main(string[] args)
        {
            #region GetInstanceHandle
            const int ERROR_ALREADY_EXISTS = 183;

            // Main() may be call by itself

            if (args.Length < 2 || Utility.IntParse(args[1]) == 0)
            {
                // Up to five CreateEvent attempts one second apart while ERROR_ALREADY_EXISTS is
                // reported; on the sixth pass the process returns without starting. The handle
                // from the last attempt stays in CncMonInstanceHandle.
                int nRet;
                int rty = 0;
                do
                {
                    rty++;
                    if (rty > 5)
                    {
                        return;
                    }
                    else if (rty > 1)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    CncMonInstanceHandle = CreateEvent(IntPtr.Zero, false, false, "CncMon");
                    nRet = Marshal.GetLastWin32Error();
                } while (nRet == ERROR_ALREADY_EXISTS);
            }
            #endregion

            // The message queue starts before any SB.WriteMsg call below.
            CncSetting.StartUp = false;
            SB.InitMsgQueue();

            SB.WriteMsg(30, "MMI: StartUp");

            SB.CheckAndRemoveRedundantFile();
            Init.DelStdFilesInOCRes();
            // A TransferMode other than "0" means TCP. When LocalServerTemp is not "0" this launch
            // skips the link setup and only resets that flag to "0".
            if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") != "0")
            {
                if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("LocalServerTemp") == "0")
                {
                    if (args.Length > 0)
                    {
                        // args[0] carries the auto-retry count from a relaunch and is written to
                        // OcApiTCP.RetriedTime.
                        OcApiTCP.RetriedTime = (uint)Utility.FastIntParse(args[0]);
                    }

                    SB.WriteMsg("MMI: InitDipole");
                    InitDipole();
                }
                else
                {
                    Scr_ClientConf.ConfigFile.SetConfigNodeValue("LocalServerTemp", "0");
                }
            }

            SB.WriteMsg("MMI: LoadKernelServerConfig");
            // Config value "1" starts the local kernel server executable.
            LoadKernelServerConfig();

            #region SoftKey recovery
            // Check if SoftKey data recovery is necessary.
            if (!OcApiTCP.IsTCPMode() && System.IO.File.Exists(Paths.Dir.UserTmp + @"\StartInstall.txt"))
            {
                // Recovery runs only outside TCP mode and only while the marker StartInstall.txt
                // exists in the user temp folder.
                RecoverSysDataInstall();
            }
            #endregion

            SB.WriteMsg("MMI: Run()");
            Cnc.OPLogPost(4098, 0);
            // Run blocks until the form closes; OPLogPost is called with one code before and
            // another after.
            Application.Run(new FrmBackgnd());
            Cnc.OPLogPost(4099, 0);
            if (CncMonInstanceHandle != null)
            {
                WinApi.CloseHandle(CncMonInstanceHandle);
            }
        }
        #endregion

        #region init
        /// <summary>
        /// On an init error the hint locale follows the UI culture LCID and the hint text follows
        /// the error code. NetworkSettingDialogShow then ends the process, so the retry setup below
        /// runs only after a successful init.
        /// </summary>
        private static void InitDipole()
        {
            /* Remove old one */
            String szOldDipoleSetPath = @"\DiskC\OCRes\Common\" + "DipoleSettings.old";

            // Deletes the ".old" dipole settings file if present.
            Disk.File.CheckAndRemove(szOldDipoleSetPath);
            OcApiTCP.TInitialErrorCode initialError = OcApiTCP.InitOcFormLibrary();
            if (initialError != OcApiTCP.TInitialErrorCode.OcApi_szOk)
            {
                if (System.Globalization.CultureInfo.CurrentUICulture.LCID == 1028)
                    ResMap.Locale = 1;
                else if (System.Globalization.CultureInfo.CurrentUICulture.LCID == 2052)
                    ResMap.Locale = 119;
                else
                    ResMap.Locale = 0;

                // Duplicated and missing serial numbers both include the configured SerialNo in
                // the hint; unknown codes use the IP hint when TransferMode is "1" and the
                // kernel-error hint otherwise.
                if (initialError == OcApiTCP.TInitialErrorCode.OcApi_SerialNoIsDuplicated)
                {
                    m_szShowMsg = @"Hint:" +
                        ResMap.Lookup("TCP::Hint::FindFailMsg") +
                        Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo") +
                        ResMap.Lookup("TCP::Hint::FindAnotherCnc");
                }
                else if (initialError == OcApiTCP.TInitialErrorCode.OcApi_SerialNoNotFound)
                {
                    m_szShowMsg = @"Hint:" +
                        ResMap.Lookup("TCP::Hint::FindFailMsg") +
                        Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo");
                }
                else if (initialError == OcApiTCP.TInitialErrorCode.OcApi_UserCancelAutoConnet)
                {
                    m_szShowMsg = @"Hint:" + ResMap.Lookup("TCP::Hint::UserCancelAutoConnet");
                }
                else if (initialError == OcApiTCP.TInitialErrorCode.OcApi_SearchTimeout)
                {
                    m_szShowMsg = @"Hint:" + ResMap.Lookup("TCP::Hint::SearchTimeout");
                }
                else if (initialError == OcApiTCP.TInitialErrorCode.OcApi_DelayTimeFail)
                {
                    m_szShowMsg = @"Hint:" + ResMap.Lookup("TCP::Hint::DelayTimeFail");
                }
                else if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") == "1")
                {
                    m_szShowMsg = @"Hint:" + ResMap.Lookup("TCP::Hint::IPConnectFail");
                }
                else
                {
                    m_szShowMsg = @"Hint:" + ResMap.Lookup("TCP::KernelError");
                }
                NetworkSettingDialogShow();
            }

            // The retry count starts at 0 and the retry settings are loaded before the static
            // callbacks are attached.
            m_nAutoRetryCount = 0;
            LoadNetworkConfig();
            OcApiTCP.TCPRetrying += new OcApiTCP.RetryingEventHandler(TCPRetrying);
            OcApiTCP.TCPRetried += new OcApiTCP.RetriedEventHandler(TCPRetried);
            OcApiTCP.TCPConfirmRetry += new OcApiTCP.ConfirmRetryEventHandler(TCPRetryResult);
        }

        /// <summary>
        /// Copies the Macro and NcFiles backups from the user temp folder back to their targets
        /// while a message runs on its own thread. opResult keeps the last error, and success is
        /// shown or reported for about 3 s. Only a fully successful run deletes the temp folder
        /// with the StartInstall.txt marker, so a failed recovery is tried again on the next start.
        /// </summary>
        private static void RecoverSysDataInstall()
        {
            ThreadWithMessage reinstallThread = new ThreadWithMessage("Install SysData", "Start Re-Install SysData...");
            Thread thread = new Thread(reinstallThread.ThreadProc);
            thread.Start();

            String tempBakFolderPath = Paths.Dir.UserTmp;          
            String ncTempBackPath = Paths.Dir.UserTmp + @"\NcFiles";     
            String macroTempBackPath = Paths.Dir.UserTmp + @"\Macro";
            String hshpTempBackPath = Paths.Dir.UserTmp + @"\HSHP";
            string opResult = "";
            ulong requireSpace = 0;

            //
            // Macro
            //
            if (Directory.Exists(macroTempBackPath) == true) 
            {
                List<string> macroFilelist = new List<string>();
                DirectoryInfo macroDirInfo = new DirectoryInfo(macroTempBackPath);
                foreach (FileInfo fInfo in macroDirInfo.GetFiles("*"))
                {
                    // The file name is joined to the folder with a "\" between them.
                    macroFilelist.Add(macroTempBackPath + "\\" + fInfo.Name);
                }
                // If the backup folder's total size exceeds the free space at the target, copying
                // is skipped and "Disk is Full" is recorded.
                requireSpace = Disk.GetSize(macroTempBackPath);
                if (requireSpace > Disk.GetFreeSpace(Paths.Dir.Macro))
                {
                    opResult = "Disk is Full";
                }
                else if (DiskUI.m_FileCopyBox.ListCopyTo(macroFilelist, Paths.Dir.Macro, true,true) == false)
                {
                    opResult = "Copy File Fail in Macro";
                }
            }

            //
            // NC
            //
            if (Directory.Exists(ncTempBackPath) == true) 
            {
                List<string> ncFilelist = new List<string>();
                DirectoryInfo ncDirInfo = new DirectoryInfo(ncTempBackPath);
                foreach (FileInfo fInfo in ncDirInfo.GetFiles("*"))
                {
                    ncFilelist.Add(ncTempBackPath + "\\" + fInfo.Name);
                }
                // Same space check for NC files; an NC error overwrites an earlier macro error in
                // opResult.
                requireSpace = Disk.GetSize(ncTempBackPath);
                if (requireSpace > Disk.GetFreeSpace(Paths.CncDir.NC))
                {
                    opResult = "Disk is Full";
                }
                else if (DiskUI.m_FileCopyBox.ListCopyTo(ncFilelist, Paths.CncDir.NC, true,  true) == false)
                {
                    opResult = "Copy File Fail in NCFile";
                }
            }

            //
            // All OP Complete
            //
            if (thread != null)
            {
                // The progress message thread is aborted once both copies finish.
                thread.Abort();
            }
            if (opResult.Length == 0)
            {
                //
                // Recopy Successfully Message
                //
                ThreadWithMessage installFinishThread = new ThreadWithMessage("Re-Install Finish", "Re-Install SysData Success.");
                Thread thread1 = new Thread(installFinishThread.ThreadProc);
                thread1.Start();
                // The result message stays up for 3 s before its thread is aborted.
                Thread.Sleep(3000);
                if (thread1 != null)
                {
                    thread1.Abort();
                }
            }
            else
            {
                //
                // Error Message
                //
                ThreadWithMessage installFinishThread = new ThreadWithMessage("Re-Install Fail", opResult);
                Thread thread1 = new Thread(installFinishThread.ThreadProc);
                thread1.Start();
                Thread.Sleep(3000);
                if (thread1 != null)
                {
                    thread1.Abort();
                }
            }
            //
            // remove temp files in \diskc\user\tmp
            //          
            if (opResult.Length == 0)
            {
                // Deleting the whole temp folder also removes the marker that triggers this
                // recovery.
                Disk.Dir.CheckAndRemove(tempBakFolderPath);
            }
            
        }    
        #endregion

        #region BackGnd Process
        #region OCB Event
        /// <summary>
        /// Browser actions go through the same dispatcher as function keys, with the form as
        /// sender.
        /// </summary>
        private void OCB_Backgnd_DoAction(object sender, ActionEventArgs e)
        {
            Fbr_FunctionKey_DoAction(this, e);
        }
        #endregion

        #region Form Event - Load

        /// <summary>
        /// nStep records the last completed step, so an exception anywhere in the try is reported
        /// later as a four-digit code, for example a throw in RegisterPollingDevice gives "0003". A
        /// failed watchdog init shows its own warning and returns, skipping auto-backup and
        /// listener registration.
        /// </summary>
        private void FrmBackgnd_Load(object sender, EventArgs e)
        {
            short nStep = 0; /* use to indicate the last processed step*/
            bool isError = false;
            try
            {
                SB.WriteMsg("MMI: LoadPage()");
                // The page must load before InitDipoleStatus and RegisterPollingDevice, which use
                // the browser's components and handle.
                m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"), true);
                m_ocbBackgnd.RegisterPageUpdateInfo();
                nStep = 1;

                SB.WriteMsg("MMI: InitDipoleStatus()");
                InitDipoleStatus();
                
                nStep = 2;
                SB.WriteMsg(98, "MMI: InitFenuButtonStatus()");
                InitFenuButtonStatus();
                nStep = 3;
                RegisterPollingDevice();
                nStep = 4;

                #region Start Timer
                // Timers start only after the page, button states and device registration are in
                // place, since their ticks use all of them.
                m_tmrTime.Enabled = true;
                m_tmr300ms.Enabled = true;
                m_tmr50ms.Enabled = true;
                #endregion
                

                Init.MMI_Phase3();
                SB.WriteMsg("MMI: Init.MMI_Phase4()");
                Init.MMI_Phase4();
                SB.WriteMsg("MMI: NcStartControlSystem()");
                Cnc.NcStartControlSystem();
                nStep = 6;
                SB.WriteMsg("*");

                #region Check whether Installed image or not
                // When an installed image needs a reboot, file writes are flushed to disk before
                // the restart dialog shows.
                if (Upgrade.NeedReboot())
                {
                    nStep = 7;
                    Disk.WaitFileWriteBackDisk();
                    Upgrade.ShowRestartDialog();
                }
                nStep = 8;
                #endregion

                /* 
                 * Fail to Init Autho but continue booting if it just fails.
                 */
                if (!AuthoManager.Init())
                {
                    // Without the authority manager, all five login-related buttons are disabled
                    // and booting continues.
                    m_fbrFunctionKey.Button["LogIn"].Enabled = false;
                    m_fbrFunctionKey.Button["LogOut"].Enabled = false;
                    m_fbrFunctionKey.Button["ForgetPassword"].Enabled = false;
                    m_fbrFunctionKey.Button["AuthorityManager"].Enabled = false;
                    m_fbrFunctionKey.Button["ResetPassword"].Enabled = false; 
                }
            }
			catch
			{
                isError = true;
			}
            
            // Runs even after an exception, so a watchdog failure takes precedence over the step
            // warning.
            if (ImageSetting.WatchDogInitial() == false)
            {
                Err.Show(Err.Status.WARNING, Err.Code.MMI_Interface_Start_Failed, "");
                return;
            }

            if (isError)
            {
                Err.Show(Err.Status.WARNING, Err.Code.MMI_WithError_Now_Step, nStep.ToString("D4"));
            }
        
            // Auto-backup starts in the background only after a successful Load.
            RunAutoBackup();

            RegisterChangeRegistryEvent();
        }

        /// <summary>
        /// Check if Imagewatchdog has existed or not.
        /// <para> If exist, 675 and 5086 are needed to be processed</para>
        /// </summary>
        private bool ImageWatchDogExist()
        {
            // Returns true whenever the ImageWatchDog value exists, whatever it holds.
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Calleno", true);
            if (key.GetValue("ImageWatchDog") == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Show the connected kernel in TCP mode
        /// </summary>
        private void InitDipoleStatus()
        {
            // IsTCPMode fills ipAndName by reference; in TCP mode the caption shows the connect
            // text and the IP/name on a second line, otherwise the label is hidden.
            string ipAndName = "";
            if (OcApiTCP.IsTCPMode(ref ipAndName))
            {
                m_ocbBackgnd.ComponentProperty["Tcp_Mode.Caption"] = ResMap.Lookup("TCP::ConnectTo") + "\n" + ipAndName;
            }
            else
            {
                m_ocbBackgnd.ComponentProperty["Tcp_Mode.Visible"] = "False";
            }          
        }

        /// <summary>
        /// Sets button states that depend only on machine type, parameters and options; it runs
        /// once during Load after the bar is loaded.
        /// </summary>
        private void InitFenuButtonStatus()
        {
            //Only Mill Strngly suggest to use this button.
            bool enable = Machine.isMill || Machine.isGG || Machine.isCARV || Machine.isWood;
            m_fbrFunctionKey.Button["AutoTool"].Visible = enable;

            m_fbrFunctionKey.Button["SystemManager"].Enabled = Machine.Param.isSysMgrVisible;
            m_fbrFunctionKey.Button["WorkPiece"].Enabled = Machine.Param.isSetWorkPieceCoordVisible;
            m_fbrFunctionKey.Button["TouchAdjust"].Enabled = Machine.Param.isTouchEnable;

            // FeatureCoord and FiveAxes follow option 13 being reported as 1.
            enable = Cnc.OptionProtect.isOptionEnabled(13) == 1 ? true : false;
            m_fbrFunctionKey.Button["FeatureCoord"].Enabled = enable;
            m_fbrFunctionKey.Button["FiveAxes"].Visible = enable;

            // serial servo functions are shown only when enabled
            enable = Machine.isSerialServo;
            m_fbrFunctionKey.Button["SerialTunning"].Visible = enable; 
            m_fbrFunctionKey.Button["NormalAxisInfo"].Visible = enable;
            m_fbrFunctionKey.Button["SpindleInfo"].Visible = enable;

            m_fbrFunctionKey.Button["MPGShift"].Visible = Machine.MPGShiftUsable;

            // KernelServSet is shown only when the kernel server executable is on disk.
            m_fbrFunctionKey.Button["KernelServSet"].Visible = System.IO.File.Exists(@"\DiskC\Shared\DOTNET\OCAPIServer_WinCE.exe");
        }
        #endregion

        #region setScreenFront Hide Show
        /// <summary>
        /// The three wrappers ignore null and let the screen apply hide, front or show to itself.
        /// </summary>
        private void setScreenHide(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenHide(screen);
            }
        }

        private void setScreenFront(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenFront(screen);
            }
        }

        private void DoShow(ScreenBase screen)
        {
            if (screen != null)
            {
                screen.setScreenShow(screen);
            }
        }

        #endregion
        #region Action
        /// <summary>
        /// All actions in the string must pass authority or none run. Each ";" segment is
        /// dispatched in turn, and a trailing ";" yields an empty segment that still reaches the
        /// active screen.
        /// </summary>
        private void Fbr_FunctionKey_DoAction(object sender, ActionEventArgs e)
        {
            if (CheckActionAuthority(e.Action) == false)
            {
                return;
            }
            string[] actions = e.Action.Split(";".ToCharArray());
            foreach (string s in actions)
            {
                ActionEventArgs eachAction = new ActionEventArgs(s);

                if (string.IsNullOrEmpty(s) == false) 
                    Log.PostActionLog(s);

                // The key is the part before the first "_" in upper case ("FENULINKTO_.." gives
                // "FENULINKTO"); without "_" the whole segment keeps its case, which is why
                // camel-case keys such as "DoEsc" match.
                int i = s.IndexOf("_");
                string key = s;
                if (i != -1)
                {
                    key = s.ToUpper().Substring(0, i);
                }
                // High-priority handlers skip the screen manager entirely.
                if (m_HighPriorityAction.ContainsKey(key))
                {
                    m_HighPriorityAction[key](sender, eachAction);
                }
                else
                {
                    // Returns true when a screen consumed the action; only then are the fenu table
                    // and the active screen skipped.
                    bool isProcess = m_screenManager.ProcessAction(sender, eachAction, key);
                    if (isProcess == false)
                    {
                        try
                        {
                            // A missing key raises KeyNotFoundException, which sends the action to
                            // the active screen; other exceptions from handlers are not caught
                            // here.
                            m_FenuDoAction[key](sender, eachAction);
                        }
                        catch (KeyNotFoundException)
                        {
                            if (m_scrActive != null)
                            {
                                m_scrActive.ProcessAction(sender, eachAction);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Exiting a popup also hides the MPG popup when it is showing and links the bar back to
        /// its parent.
        /// </summary>
        private void PopupMessageClose(object sender, EventArgs e)
        {
            Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoExitPopup"));

            if (m_scrPopupMPG.Visible == true)
            {
                m_fbrFunctionKey.LinkTo("..");
                m_scrPopupMPG.Visible = false;
                m_scrPopupMPG.SendToBack();
            }
        }

        /// <summary>
        /// Rolling back on key-up instead of key-down lets the key's own action finish first.
        /// </summary>
        private void Fbr_FunctionKey_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_bRollBackFenu == true)
            {
                m_fbrFunctionKey.LinkTo("..");
                m_bRollBackFenu = false;
            }
        }

        /// <summary>
        /// MMIState sees every key first, honoring the screen lock, then the active screen, then
        /// plugins. The one key combination tested is passed to the screen as F9, the key
        /// ShowHelpWindow also sends.
        /// </summary>
        private void Fbr_FunctionKey_KeyDown(object sender, KeyEventArgs e)
        {
            m_mmiState.MMIHotKeyProcess(e, m_screenManager.bScreenLocked);

            if (e.KeyCode == (Keys.F17 | Keys.Decimal))
            {
                this.m_scrActive.On_KeyDown(sender, new KeyEventArgs(Keys.F9));
            }
            else
            {
                m_scrActive.On_KeyDown(sender, e);
            }
            m_screenManager.PluginHotKeyDown(e);
        }

        /// <summary>
        /// The two overloads serve the screen manager and individual screens; both consume the
        /// input line.
        /// </summary>
        private void ReadInputLine(object sender, ScreenManager e)
        {
            e.SetInputLine(ReadInputLine());
        }

        private void ReadInputLine(object sender, ScreenBase e)
        {
            e.ReadInputLine(ReadInputLine());
        }

        /// <summary>
        /// Reads the trimmed input and clears it, so a second call returns "".
        /// </summary>
        private string ReadInputLine()
        {
            string szResult = m_ocbBackgnd.ComponentProperty["Inl_Inputbox.Value"].Trim();
            m_ocbBackgnd.ComponentProperty["Inl_Inputbox.Value"] = "";
            return szResult;
        }
        #endregion
        #region Timer_Tick

        /// <summary>
        /// With a 5-minute setting (300 s), the saver shows on the tick where the counter reaches
        /// 301. The three listed users are logged out once the counter exceeds 300, or the setting
        /// while the saver is hidden. SBit[88] mirrors the saver state as 0xFF or 0, and with a
        /// setting of 0 the counter never advances.
        /// </summary>
        private void tmr_Time_Tick(object sender, EventArgs e)
        {
            m_mmiState.backgndtmr_1000ms_Tick(m_ocbBackgnd);

            /* regular process Screen Saver operation */           
            if (m_nScreenSaverSetting != 0)
            {
                m_bScreenSaverCounter++;

                // sometimes MouseMove will always trigger cause screen looks wrong
                if (m_bScreenSaverSkipMouseMove == true)
                {
                    m_bScreenSaverSkipMouseMove = false;
                }

                // log out privileged users after idle time
                if ((m_bScreenSaverCounter > 300)
                      || (m_frmScreenSaver.Visible == false) && (m_bScreenSaverCounter > m_nScreenSaverSetting))
                {
                    if (AuthoManager.CurrentUser == "CALLENO" || AuthoManager.CurrentUser == "M" || AuthoManager.CurrentUser == "U")
                    {
                        AuthoManager.LogOut();
                    }
                }

                if ((m_frmScreenSaver.Visible == false) && (m_bScreenSaverCounter > m_nScreenSaverSetting))
                {
                    m_bScreenSaverSkipMouseMove = true;
                    DoScreenSaver(this, null);
                }

                if (m_frmScreenSaver.Visible)
                {
                    Cnc.PLC.SBit[88] = 0xFF;
                }
                else
                { 
                    Cnc.PLC.SBit[88] = 0;
                }
            }

            // Runs UseTimeProcess on the first tick only.
            if (m_bShowUseTimeHint == false)
            {
                m_bShowUseTimeHint = true;
                m_mmiState.UseTimeProcess();
            }

            // Any record caught by the registered kernel-event listener since the last tick sets
            // the disk A backup flag.
            List<EventTriggerStruct.DataRecord> dataList = new List<EventTriggerStruct.DataRecord>();
            if (Cnc.Listener_DumpRecords(m_nAutoBackupListenId, ref dataList) > 0)
            {
                BackupRestore.AB.DiskA_CreateFlag();
            }
        }

        /// <summary>
        /// R5998 is polled every 50 ms and drives the background action state machine only on
        /// change; MMIState also checks hot-key bits here. An exception shows a message box and
        /// that tick is skipped.
        /// </summary>
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            // fenubar state machine.
            int nCurrentR5998 = Cnc.PLC.RRegister.Polling(5998);
            try
            {
                if (m_nR5998 != nCurrentR5998)
                {
                    m_nR5998 = nCurrentR5998;
                    m_backgndActionList.check_action();
                }

                m_mmiState.backgndtmr_CBitHotKeyDetect(this.m_screenManager.bScreenLocked);
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: FrmBackgnd => tmr_50ms_Tick " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// A change in R606 re-evaluates the MPG popup. While the saver shows, CBit[88] equal to
        /// 0xFF wakes it as if a key were pressed.
        /// </summary>
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            int nCurrentR606 = Cnc.PLC.RRegister.Polling(606);

            m_mmiState.backgndtmr_300ms_Tick(m_ocbBackgnd);

            if (m_nR606 != nCurrentR606)
            {
                DoChangeMPGShiftFBtn(sender, e);
            }
            m_nR606 = nCurrentR606;

            /* regular process Screen Saver operation */
            if (m_frmScreenSaver.Visible && Cnc.PLC.CBit[88] == 0xFF)
            {
                ScreenSaver_MouseAndKeyHandle();
            }
        }
        #endregion

        #region CncEvent

        private void Cnc_OnAlarmChanged(object sender, EventArgs e)
        {
            RefreshAlarmMarquee();
        }

        /// <summary>
        /// With no pending alarms the marquee is cleared and hidden; otherwise it is cleared and
        /// refilled with one item per alarm at index 0..n-1 and made visible.
        /// </summary>
        private void RefreshAlarmMarquee()
        {
            TAlarmInfo[] pendingAlarms = Cnc.Alarm.GetPending();
            if (pendingAlarms == null || pendingAlarms.Length == 0)
            {
                m_ocbBackgnd.ComponentProperty["Marq_Alarm.Visible"] = "false";
                m_ocbBackgnd.Component["Marq_Alarm"].ClearItems();
                return;
            }

            // Marquee items are added by index after the old items are cleared.
            m_ocbBackgnd.Component["Marq_Alarm"].ClearItems();
            if (Cnc.Alarm.PendingCount > 0)
            {
                for (int i = 0; i < pendingAlarms.Length; i++)
                {
                    m_ocbBackgnd.Component["Marq_Alarm"].AddItem(i, "Caption", MMIApi.AlarmInfo(false, pendingAlarms[i]));
                }
            }
            m_ocbBackgnd.ComponentProperty["Marq_Alarm.Visible"] = "true";
        }

        /// <summary>
        /// A CNC reset also stops DNC and empties the ring.
        /// </summary>
        private void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            ResetDNCData(this, null);
        }

        /// <summary>
        /// A mode change refreshes the mode-dependent buttons, re-evaluates the MPG popup (it
        /// closes on leaving AUTO or MDI) and re-checks absolute home set.
        /// </summary>
        private void Cnc_OnCncModeChanged(object sender, EventArgs e)
        {
            int n1483 = Cnc.UseTime.Status;
            if (n1483 > 1000)
            {
                n1483 -= 1000;
            }

            ChangeBtnStateDependentOnModeAndStatus();
            DoChangeMPGShiftFBtn(sender, e);            // hide or show MPG shift button on mode change
            CheckAbsUsable();
        }

        /// <summary>
        /// The step into CYCLE_START is counted only when the previous status has a lower numeric
        /// value. Only then does use time update and DNC start, and another CYCLE_START event while
        /// already in CYCLE_START does neither.
        /// </summary>
        private void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            bool isCycleStart = false;
            Cnc.ECncStatus stat = Cnc.State.CncStatus;
            ChangeBtnStateDependentOnModeAndStatus();

            if ((int)m_preStatus < (int)Cnc.ECncStatus.CYCLE_START && stat == Cnc.ECncStatus.CYCLE_START)
            {
                this.m_preStatus = stat;
                m_mmiState.UseTimeProcess();
                CheckDNCMode();
                isCycleStart = true;
            }
            else
            {
                this.m_preStatus = stat;
                isCycleStart = false;
            }

            /* Absset cycle start bit check*/
            CheckAbsUsable();

            // Cycle start disable Adjust button
            SetAdjustUsable(isCycleStart);
        }

        /// <summary>
        /// Refreshes the machine model, then reacts only to the parameters that changed; button
        /// states, the saver setting and the disk C backup flag are applied on every change.
        /// </summary>
        private void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            Machine.Refresh();

            if (Machine.Param.ScrResolution_isChange())
            {
                MMIApi.ModifyCELoadResolution();
            }
            if (Machine.Param.ToolMgr_isChange())
            {
                changeToolManagBtn();
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("P3228Change"));
            }
            if (Machine.Param.SetToolLength_isChange())
            {
                changeSetToolLengthBtn();
            }

            m_fbrFunctionKey.Button["SystemManager"].Enabled = Machine.Param.isSysMgrVisible;
            m_fbrFunctionKey.Button["WorkPiece"].Enabled = Machine.Param.isSetWorkPieceCoordVisible;

            //
            // DNC file path changed
            //

            if (Machine.Param.Disk2_ID_isChange())
            {
                // When the DNC disk changes, main program 1 is reassigned under the new NcFiles
                // directory and the FTP server root moves there.
                string szPath = Cnc.LookupDirs("NcFiles");
                Cnc.AssignMainProgram(1, szPath + "\\" + Cnc.State.MainProgram(1), 0, 1);
                //
                // Config ftp server start Path
                //
                CE.FTP.ConfigServer(szPath);
            }

            // Screen Save trick
            m_nScreenSaverSetting = (int)Cnc.Param[3225] * 60;
            // Any parameter change restarts the idle count along with the new setting.
            m_bScreenSaverCounter = 0;

            // Touch driver errors are ignored, so a bad touch setting does not stop the handler.
            if (Machine.Param.TouchType_isChange())
            {
                try
                {
                    Touch.ModifyTouchDriverSetting();
                }
                catch { }
            }

            BackupRestore.AB.DiskC_CreateFlag();
        }
        
        // for new backup method
        private void Cnc_OnAbsCoordChanged(object sender, EventArgs e)
        {
            BackupRestore.AB.DiskA_CreateFlag();
        }
     
        // Power Off message
        private void Cnc_SvoPowerOff(object sender, EventArgs e)
        {
            // Modal and top-most, so it blocks the UI thread until closed.
            frmReboot frmPowerOff = new frmReboot(ResMap.Lookup("MMI::Common::PowerOffShutDown"));
            frmPowerOff.TopMost = true;
            frmPowerOff.ShowDialog();
        }

        #endregion

        /// <summary>
        /// When idle, MDI mode enables only MDI and the other modes enable program selection, run
        /// and edit instead; DNC file manager and macro delete stay on. When busy, all six buttons
        /// are disabled.
        /// </summary>
        private void ChangeBtnStateDependentOnModeAndStatus()
        {
            if (Machine.Status.isNotBusy)
            {
                if ((Cnc.ECncMode)Cnc.State.CncMode == Cnc.ECncMode.MDI)
                {
                    m_fbrFunctionKey.Button["MDI"].Enabled = true;
                    m_fbrFunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = false;
                    m_fbrFunctionKey.Button["Prog_ToRun"].Enabled = false;
                    m_fbrFunctionKey.Button["MainProgToEdit"].Enabled = false;
                }
                else
                {
                    m_fbrFunctionKey.Button["MDI"].Enabled = false;
                    m_fbrFunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = true;
                    m_fbrFunctionKey.Button["Prog_ToRun"].Enabled = true;
                    m_fbrFunctionKey.Button["MainProgToEdit"].Enabled = true;
                }

                m_fbrFunctionKey.Button["DNC_ProgramFileManager"].Enabled = true;
                m_fbrFunctionKey.Button["MacroManager.DelMacroMenu"].Enabled = true;

            }
            else
            {
                m_fbrFunctionKey.Button["MDI"].Enabled = false;
                m_fbrFunctionKey.Button["Run_Mill.SelectMainProg"].Enabled = false;
                m_fbrFunctionKey.Button["Prog_ToRun"].Enabled = false;
                m_fbrFunctionKey.Button["MainProgToEdit"].Enabled = false;
                m_fbrFunctionKey.Button["DNC_ProgramFileManager"].Enabled = false;
                m_fbrFunctionKey.Button["MacroManager.DelMacroMenu"].Enabled = false;
            }
        }

        #region Timer_Events

        private void PutMainTitle(string TitleName)
        {
            m_ocbBackgnd.ComponentProperty["Lab_ScreenTitle.Caption"] = TitleName;
        }

        private void PutHint(object sender, ScreenBase.HintEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_Hint.Caption"] = e.Hint;
        }

        private void FenuLinkChange(object sender, ScreenBase.HintEventArgs e)
        {
            m_fbrFunctionKey.LinkTo(e.Hint);
        }
        /// <summary>
        /// An empty FenuName addresses the bare button name; otherwise "fenu.button". The enable
        /// flag comes from Convert.ToBoolean on DoAction.
        /// </summary>
        private void FenuButtonChange(object sender, ScreenBase.FenuEventArgs e)
        {
            if (e.FenuName.Length == 0)
            {
                m_fbrFunctionKey.Button[e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            }
            else
            {
                m_fbrFunctionKey.Button[e.FenuName + "." + e.ButtonName].Enabled = Convert.ToBoolean(e.DoAction);
            }
        }
        /// <summary>
        /// The bar links to "Empty" while help is open, and focus returns to the form when it
        /// closes.
        /// </summary>
        private void ShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            m_fbrFunctionKey.LinkTo("Empty");
            HelpBox.Show(e);
            this.Focus();
        }
        #endregion

        #region Register device address
        /// <summary>
        /// Only in TCP mode, registers the device addresses the background page needs buffered,
        /// including R5998 and R606 that the timers poll and CBits 90 to 96.
        /// </summary>
        private void RegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            List<CncDeviceObject> h2c = new List<CncDeviceObject>();
            h2c.Add(new CncDeviceObject(EDevice_Type.HOLDING, 5998));
            for (int i = 90; i <= 96; i++)
            {
                h2c.Add(new CncDeviceObject(EDevice_Type.CBIT, i));
            }
            h2c.Add(new CncDeviceObject(EDevice_Type.HOLDING, 606));

            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 25));		//Alarm naming rule
            h2c.Add(new CncDeviceObject(EDevice_Type.HOLDING, 21));	//Tool meassurement
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 31));		//Alarm status not register
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 33));		//Alarm status not register
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 32));		//Alarm status not register
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 34));		//Alarm status not register
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 10));		//Alarm status not register
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 11));		//Alarm status not register

            h2c.Add(new CncDeviceObject(EDevice_Type.INPUT_REG, 31));
            h2c.Add(new CncDeviceObject(EDevice_Type.INPUT_REG, 41));
            h2c.Add(new CncDeviceObject(EDevice_Type.INPUT_REG, 34));	//Spindle actual speed; Part Counter
            h2c.Add(new CncDeviceObject(EDevice_Type.HOLDING, 43));	    //PartCounter
            h2c.Add(new CncDeviceObject(EDevice_Type.CBIT, 89));
            h2c.Add(new CncDeviceObject(EDevice_Type.HOLDING, 13));
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 13));
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 12));
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 14));
            h2c.Add(new CncDeviceObject(EDevice_Type.Macro, 17));
            h2c.Add(new CncDeviceObject(EDevice_Type.ALM, 76));

            Cnc.RegisterDeviceBuffer(m_ocbBackgnd.Handle, h2c);
        }

        #endregion
        #region mmi
        #region ScreenSaver
        /// <summary>
        /// Waking hides the saver, turns the backlight on and restores focus to the remembered
        /// window or the active screen, ignoring any exception. The counter is reset on every call,
        /// which is how every input restarts the idle time.
        /// </summary>
        private void ScreenSaver_MouseAndKeyHandle()
        {
            if (m_frmScreenSaver.Visible)
            {
                m_frmScreenSaver.Visible = false;
                m_frmScreenSaver.SendToBack();
                try
                {
                    Calleno.MMICommon.Platform.BackLightOn();
                    if (m_TopestWnd == IntPtr.Zero)
                    {
                        m_scrActive.SetChildFocus();
                    }
                    else
                    {
                        WinApi.SetForegroundWindow(m_TopestWnd);
                    }
                }
                catch { }
            }
            m_bScreenSaverCounter = 0;
        }

        /// <summary>
        /// Ignored while the skip flag is set, when the position has not changed, and on the first
        /// recorded position.
        /// </summary>
        private void ScreenSaver_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_bScreenSaverSkipMouseMove == true)
            {
                return;
            }

            if (e.X != m_nPreX || e.Y != m_nPreY)
            {
                if (m_nPreX != -1 && m_nPreY != -1)
                {
                    ScreenSaver_MouseAndKeyHandle();
                }
            }
            m_nPreX = e.X;
            m_nPreY = e.Y;
        }
        #endregion

        #region AbsPosition

        /// <summary>
        /// Only on serial-servo machines, the two home-set buttons follow EnableAbsHomeSet, and
        /// screens are told to resume or suspend through an action.
        /// </summary>
        private void CheckAbsUsable()
        {
            if (Machine.isSerialServo)
            {
                if (Machine.SerialServo.EnableAbsHomeSet())
                {
                    m_fbrFunctionKey.Button["AbsoluteHomeSet"].Enabled = true;
                    m_fbrFunctionKey.Button["HomeSet"].Enabled = true;
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoResumeAbsHomeSet"));
                }
                else
                {
                    m_fbrFunctionKey.Button["AbsoluteHomeSet"].Enabled = false;
                    m_fbrFunctionKey.Button["HomeSet"].Enabled = false;
                    Fbr_FunctionKey_DoAction(this, new ActionEventArgs("DoSuspendAbsHomeSet"));
                }
            }
        }
        #endregion
        // Cycle start disable Adjust button
        private void SetAdjustUsable(bool isCycleStart)
        {
            // Only serial-servo machines: Adjust is disabled at the step into cycle start and
            // re-enabled on any other status change.
            if (Machine.isSerialServo == false)
            {
                return;
            }

            if (isCycleStart == true)
            {
                m_fbrFunctionKey.Button["AdjustApplication"].Enabled = false;
            }
            else
            {
                m_fbrFunctionKey.Button["AdjustApplication"].Enabled = true;
            }
        }

        // current user display.
        #region Authority
        private void AuthorityManager_OnUserChanged(string userName)
        {
            // When a localized name exists, the caption gets the "STR::" key for the browser to
            // resolve; otherwise the raw user name is shown.
            string current = ResMap.Lookup("Autho::User::" + userName);
            if (current.Length == 0)
            {
                current = userName;
            }
            else
            {
                current = "STR::Autho::User::" + userName;
            }

            m_ocbBackgnd.ComponentProperty["Lab_CurrentUser.Caption"] = current;

            // The user named DEFAULT can log in and use password recovery; any other user can only
            // log out.
            if (AuthoManager.CurrentUser == "DEFAULT")
            {
                m_fbrFunctionKey.Button["LogIn"].Enabled = true;
                m_fbrFunctionKey.Button["LogOut"].Enabled = false;
                m_fbrFunctionKey.Button["ForgetPassword"].Enabled = true;
                m_fbrFunctionKey.Button["ResetPassword"].Enabled = true;
            }
            else   //Set UI's visiblity according to different User type            
            {
                m_fbrFunctionKey.Button["LogIn"].Enabled = false;
                m_fbrFunctionKey.Button["LogOut"].Enabled = true;
                m_fbrFunctionKey.Button["ForgetPassword"].Enabled = false;
                m_fbrFunctionKey.Button["ResetPassword"].Enabled = false;
            }
        }
        #endregion
        /// <summary>
        /// An empty string is rejected; otherwise every ";" segment must pass, so one denied action
        /// blocks the whole string.
        /// </summary>
        private bool CheckActionAuthority(string Actions)
        {
            if (Actions.Length == 0)
            {
                return false;
            }
            string[] actions = Actions.Split(";".ToCharArray());
            foreach (string action in actions)
            {
                if (AuthoManager.CheckActionValid(action) == false)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion





        #region DNC
        /// <summary>
        /// Full when the slot after the producer index is occupied, for example producer 9 checks
        /// slot 0, which leaves one slot as a gap.
        /// </summary>
        private bool isDNCBuffFull()
        {
            if (m_szDNCBuffArray[(m_nDNC_CurrentBuffCount + 1) % DNC_BuffNum].Length != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends slots while the kernel reports more than 1024 free. It stops when the next slot is
        /// not ready, and ends DNC mode when the current slot is empty and the file is read to its
        /// end; each sent slot is cleared and the index wraps modulo 10.
        /// </summary>
        private void DNC_SendBuffDataIntoKernal()
        {
            if (m_szDNCBuffArray[m_nDNC_CurrentDataCount].Length == 0)
            {
                return;
            }

            while (Cnc.DNC.GetBufferSize() > 1024)
            {
                if (!DNCBuffReady())
                {
                    return;
                }

                if (m_szDNCBuffArray[m_nDNC_CurrentDataCount].Length == 0 && m_bDNCFileReadToEnd)
                {
                    m_isDncMode = false;
                    break;
                }
                Cnc.DNC.PutBlocks(m_szDNCBuffArray[m_nDNC_CurrentDataCount]);
                m_szDNCBuffArray[m_nDNC_CurrentDataCount] = "";
                m_nDNC_CurrentDataCount++;
                m_nDNC_CurrentDataCount %= DNC_BuffNum;
            }
        }

        /// <summary>
        /// Ready when the slot after the consumer is filled or the file has ended, so the consumer
        /// never sends the last filled slot before the reader is done.
        /// </summary>
        private bool DNCBuffReady()
        {
            int nNextBuffCount = (m_nDNC_CurrentDataCount + 1) % DNC_BuffNum;
            if (m_szDNCBuffArray[nNextBuffCount].Length == 0
                && !m_bDNCFileReadToEnd)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts DNC only in AUTO mode with main program NETDNC. A break-point search position is
        /// kept across the reset, so the new background thread resumes from it.
        /// </summary>
        private void CheckDNCMode()
        {
            if (Cnc.State.CncMode != Cnc.ECncMode.AUTO)
            {
                return;
            }
            if (Cnc.State.MainProgram(1) != "NETDNC")
            {
                return;
            }
            long backup = 0;
            if (m_bDNC_BreakPointSearch)
            {
                backup = m_nDNCFileReadPosition;
            }
            ResetDNCData(this, null);
            m_nDNCFileReadPosition = backup;

            m_nDNCFileReadPosition = backup;
            m_isDncMode = true;
            m_DNCThread = new Thread(DNC_Work);
            m_DNCThread.Priority = ThreadPriority.BelowNormal;
            m_DNCThread.IsBackground = true;
            m_DNCThread.Start();
        }

        /// <summary>
        /// Aborts a running DNC thread and ignores abort errors, resets the kernel DNC buffer, and
        /// returns every index, flag and slot to its start value.
        /// </summary>
        private void ResetDNCData(object sender, EventArgs e)
        {
            if (m_DNCThread != null)
            {
                try
                {
                    m_DNCThread.Abort();
                }
                catch { }
                m_DNCThread = null;
            }
            m_isDncMode = false;
            Cnc.DNC.Reset();
            m_nDNC_CurrentBuffCount = 0;
            m_nDNC_CurrentDataCount = 0;
            m_srDNCFileReader = null;
            m_nDNCFileReadPosition = 0;
            m_bDNCFileReadToEnd = false;
            m_nDNCFileReadFailCount = 0;
            m_bDNC_BreakPointSearch = false;
            for (int i = 0; i < DNC_BuffNum; i++)
            {
                m_szDNCBuffArray[i] = "";
            }
        }

        /// <summary>
        /// Ignored while busy. A chosen file becomes the DNC file, main program is set to NETDNC
        /// with a clean ring and the run menu shows; cancelling returns the bar to its parent.
        /// </summary>
        private void ShowDNCProgFileMang(object sender, EventArgs e)
        {
            if (Machine.Status.isBusy)
            {
                return;
            }

            if (FileDialogBox.ShowOpen("DNC", MMIApi.ExternalDevice(), "*.*"
                , false, "", false) == DialogResult.OK)
            {
                DNCVar.DNC_FileName = Path.GetFullPath(FileDialogBox.SelectedDirPath) + "\\" + FileDialogBox.SelectedFileName;
                Cnc.AssignMainProgram(1, "NETDNC", 0, 1);
                ResetDNCData(this, null);
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuRun"));
            }
            else
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("FENULINKTO_.."));
            }
        }

        /// <summary>
        /// Five passes at AboveNormal each read and send, then one pass drops to BelowNormal
        /// without work. This repeats with no sleep until m_isDncMode is cleared.
        /// </summary>
        private void DNC_Work()
        {
            int nWaitCnt = 0;
            int nWaitCntThreshold = 5;

            while (m_isDncMode)
            {
                if (nWaitCnt < nWaitCntThreshold)
                {
                    nWaitCnt++;
                    m_DNCThread.Priority = ThreadPriority.AboveNormal;  /* Up thread Priority when loop count isn't enough*/
                    DNC_ReadFileIntoMemoryBuff();

                    DNC_SendBuffDataIntoKernal();
                }
                else
                {
                    nWaitCnt = 0;
                    m_DNCThread.Priority = ThreadPriority.BelowNormal;
                }
            }
        }

        /// <summary>
        /// Ignored without a DNC file or for position -1; otherwise the position is kept for the
        /// next cycle start.
        /// </summary>
        private void DNCVar_DoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            if (DNCVar.DNC_FileName.Length == 0 || SearchDataPos == -1)
            {
                return;
            }
            m_bDNC_BreakPointSearch = true;

            m_nDNCFileReadPosition = SearchDataPos;
        }

        /// <summary>
        /// Static so it can be called without the form instance; it shows the localized DNC
        /// read-failure message.
        /// </summary>
        private static void ShowDNCFileReadFailMessage(object sender, EventArgs e)
        {
            ShowMessageBox.Show(ResMap.Lookup("MMI::DNC::ReadDNCFileFailure"), ResMap.Lookup("MMI::DNC::Title"));
        }
        #endregion
        #region InitialMainProg

        /// <summary>
        /// MDI mode needs nothing. A NETDNC main program from before is cleared because no DNC data
        /// survives a restart, and any other program is reassigned from the one currently
        /// executing.
        /// </summary>
        private void InitialMainProg()
        {
            if (Cnc.State.CncMode == Cnc.ECncMode.MDI)
            {
                return;
            }

            if (Cnc.State.MainProgram(1) == "NETDNC")
            {
                SB.WriteMsg("MMI: NETDNC;");
                Cnc.DNC.Reset();
                Cnc.AssignMainProgram(1, "", 0, 1);
            }
            else
            {
                MMIApi.AssignMainProgram(Cnc.State.CurrentExeProgram(1));
            }
        }
        #endregion


        #region Param_DoLanguageChange
        /// <summary>
        /// A language change redraws the bar so button captions are re-read.
        /// </summary>
        private void Param_DoLanguageChange()
        {
            m_fbrFunctionKey.ReDraw();
        }
        #endregion

        #region Run Auto Backup
        /// <summary>
        /// Auto Backup support.
        /// </summary>
        private void RunAutoBackup()
        { 
            // for auto backup
            Thread threadLocalBackup = new Thread(BackupRestore.AB.DoAutoBackup);
            // Background and below normal priority, so the backup never keeps the process alive or
            // competes with the UI.
            threadLocalBackup.IsBackground = true;
            threadLocalBackup.Priority = ThreadPriority.BelowNormal;
            threadLocalBackup.Start();
        }

        // Listen to kernel events that require creating the server-side restore flag
        private void RegisterChangeRegistryEvent()
        {
            // One listener carries three kernel event ids on the MMI channel; the one-second tick
            // dumps its records and sets the disk A backup flag when any arrive.
            m_nAutoBackupListenId = Cnc.Listener_Init(2048);
            Cnc.CEvt evt = new Cnc.CEvt();

            evt.nEvtID = 32;
            evt.nEvtArg = 0;
            evt.nStartID = 0;
            evt.nStartArg = 0;
            evt.nEndID = 0;
            evt.nEndArg = 0;
            Cnc.Listener_Register(m_nAutoBackupListenId, evt, (uint)(Cnc.ETriggerChannel.MMI), 0);// blocklimit =2048
            Cnc.CEvt evt2 = new Cnc.CEvt();

            evt2.nEvtID = 30;
            evt2.nEvtArg = 0;
            evt2.nStartID = 0;
            evt2.nStartArg = 0;
            evt2.nEndID = 0;
            evt2.nEndArg = 0;
            Cnc.Listener_Register(m_nAutoBackupListenId, evt2, (uint)(Cnc.ETriggerChannel.MMI), 0);// blocklimit =2048
            Cnc.CEvt evt3 = new Cnc.CEvt();

            evt3.nEvtID = 48;
            evt3.nEvtArg = 0;
            evt3.nStartID = 0;
            evt3.nStartArg = 0;
            evt3.nEndID = 0;
            evt3.nEndArg = 0;
            Cnc.Listener_Register(m_nAutoBackupListenId, evt3, (uint)(Cnc.ETriggerChannel.MMI), 0);// blocklimit =2048
        }
        #endregion
        #endregion
        #region Internet
        #region TCP retry
        /// <summary>
        /// An empty config value keeps the current default.
        /// </summary>
        private static void LoadNetworkConfig()
        {
            string retryMax = Scr_ClientConf.ConfigFile.GetConfigNodeValue("RetryMax");
            if (retryMax.Length != 0)
            {
                m_nRetryMax = Utility.FastIntParse(retryMax);
            }
            string delayTime = Scr_ClientConf.ConfigFile.GetConfigNodeValue("DelayTime");
            if (delayTime.Length != 0)
            {
                m_nRetryWait = Utility.FastIntParse(delayTime);
            }
        }
        /// <summary>
        /// <para>Program local KernelServer </para>
        /// </summary>
        private static void LoadKernelServerConfig()
        {
            // Only the config value "1" starts the server, which runs without UI.
            string kServer = Calleno.MMICommon.Dipole.ConfigFile.GetConfigNodeValue("KernelServer");
            if (kServer == "1")
            {
                RunKernelServer();
            }
        }

        private static void RunKernelServer()
        {
            string szCommand = @"\DiskC\Shared\DOTNET\OCAPIServer_WinCE.exe";
            Disk.File.CheckAndExecute(szCommand, "NO_UI");
        }

        /// <summary>
        /// Show prompt message and other operation when Network error occurs.
        /// </summary>
        private static void ErrorMsgProcess()

        {
            // Runs on its own thread with its own message loop, centred on screen. When the box
            // closes with Cancel, the process relaunches with "0 1" (zero retries, skip the
            // single-instance wait) and kills itself.
            m_ErrorBox = new TCPErrorBox();
            m_ErrorBox.SetTitle(ResMap.Lookup("TCP::InternetError"));
            m_ErrorBox.Location = new Point(
                Screen.PrimaryScreen.Bounds.Width / 2 - m_ErrorBox.Width / 2,
                Screen.PrimaryScreen.Bounds.Height / 2 - m_ErrorBox.Height / 2);
            m_ErrorBox.Activate();

            if (m_nRetryMax > 0)
            {
                Application.Run(m_ErrorBox);
            }

            m_ErrorBox.CloseSafe();
            if (m_ErrorBox.DialogResult == DialogResult.Cancel)
            {
                ProcessStartInfo psiOpt1 = new ProcessStartInfo(
                System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, "0 1");
                Process.Start(psiOpt1);
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Show network setting dialog if network is disconnected.
        /// </summary>
        public static void NetworkSettingProcess()
        {
            // The dialog ends the process in every case, so Join only holds the calling thread
            // until then.
            Thread thread = new Thread(NetworkSettingDialogShow);
            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Called back by the dialog; each true result adds one to the count passed on relaunch.
        /// </summary>
        public static void SetAutoRetry(bool bRet)
        {
            if (bRet == true)
            {
                m_nAutoRetryCount++;
            }
        }

		/// <summary>
		/// Network disconnection initialization setting.
		/// </summary>
        private static void NetworkSettingDialogShow()
        {
            // OK relaunches with the auto-retry count as the only argument, and any other result
            // just exits. The instance handle is closed before the kill in both cases, so the
            // relaunch's single-instance wait can succeed.
            Frm_ClientErrorConf netSettingDlg = new Frm_ClientErrorConf();
            netSettingDlg.setPromptMsg(m_szShowMsg);
            netSettingDlg.GetRetryResultProc = SetAutoRetry;

            netSettingDlg.Location = new Point(
                Screen.PrimaryScreen.Bounds.Width / 2 - netSettingDlg.Width / 2,
                Screen.PrimaryScreen.Bounds.Height / 2 - netSettingDlg.Height / 2);
            netSettingDlg.Activate();
            Application.Run(netSettingDlg);
            switch (netSettingDlg.DialogResult)
            {
                case DialogResult.OK:
                    {
                        string ret = m_nAutoRetryCount.ToString();
                        ProcessStartInfo psiOpt1 = new ProcessStartInfo(
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, ret);

                        Process.Start(psiOpt1);
                    }
                    break;
                default: // "Exit" button click => exit CncMon.
                    break;
            }
            netSettingDlg.Dispose();
            if (CncMonInstanceHandle != null)
            {
                WinApi.CloseHandle(CncMonInstanceHandle);
            }

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// When Network Disconnection, display restarting message
        /// </summary>
        private static void RestartingMsg()
        {
            // Runs its own message loop on the restart thread; Auto is set before it shows.
            m_RestartMsg = new Frm_MMIMessageBox();
            m_RestartMsg.SetLayout(ResMap.Lookup("MMI::Setup::Restarting") + ".    ", "", "");
            m_RestartMsg.Auto = true;
            m_RestartMsg.Activate();
            Application.Run(m_RestartMsg);
        }

        /// <summary>
        /// TCP retry callback function
        /// </summary>
        /// <param name="uErrorNO">Error type(uint)</param>
        /// <param name="lpFunctionName">function name</param>
        /// <param name="bCancel">Continue trying connection status</param>
        public static void TCPRetrying(OcApiTCP.TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel)
        {
            //
            // Retry
            //
            m_nRetryNO++;

            // During a restart, each retry shows "Restarting" followed by m_nRetryNO % 6 dots (the
            // 8th retry gives two) and waits m_nRetryWaitInRestart. After 200 retries the restart
            // is abandoned and the process relaunches and kills itself.
            if (Frm_Install.bStopRetry == true)
            {
                if (m_RestartMsgThread == null)
                {
                    m_RestartMsgThread = new Thread(RestartingMsg);
                    m_RestartMsgThread.Start();
                }

                if (m_RestartMsg != null)
                {
                    string eclipse = "";
                    for (int i = 0; i < m_nRetryNO % 6; i++)
                    {
                        eclipse += ".";
                    }
                    m_RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::Restarting") + eclipse);
                }

                Thread.Sleep(m_nRetryWaitInRestart);

                if (m_nRetryNO > 200)
                {
                    m_RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::RestartFail"));
                    Frm_Install.bStopRetry = false;
                    if (m_RestartMsg != null)
                    {
                        m_RestartMsg.CloseSafe();
                    }
                    m_RestartMsgThread.Join();
                    Thread.Sleep(m_nRetryWaitInRestart * 3);

                    ProcessStartInfo psiOpt1 = new ProcessStartInfo(
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, "");
                    Process.Start(psiOpt1);
                    Process.GetCurrentProcess().Kill();
                    bCancel = true;
                }
            }
            else
            {
                // Otherwise the error box thread starts once. Once m_nRetryNO passes m_nRetryMax
                // (the 4th retry with the default 3), the retry is cancelled, the box is closed
                // and its thread joined.
                if (m_ErrorMsgThread == null)
                {
                    m_ErrorMsgThread = new Thread(ErrorMsgProcess);
                    m_ErrorMsgThread.Start();
                }

                if (m_nRetryNO > m_nRetryMax)
                {
                    bCancel = true;
                    while (m_ErrorBox == null)
                    {
                        Thread.Sleep(100);
                    }
                    m_ErrorBox.Cancel();
                    m_ErrorMsgThread.Join();
                    return;
                }
               

                // The box is created on another thread, so it is polled every 100 ms until it
                // exists.
                while (m_ErrorBox == null)
                {
                    Thread.Sleep(100);
                }
                // A known error code shows its help text; an unknown one shows the code in hex.
                string help = Calleno.MMICommon.Dipole.Error.ErrorCodeHelp(uErrorNO);

                string msg = ResMap.Lookup("TCP::Retry") + @": " + m_nRetryNO.ToString();
                if (help != null)
                {
                    msg += "\n" + "\n" + help + "\n";
                }
                else
                {
                    msg += string.Format( "\n{0}: 0x{1,04:X}\n",ResMap.Lookup("TCP::ErrorCode"), uErrorNO );
                }

                // The delay text is RetryDelay1, the seconds (m_nRetryWait / 1000) and
                // RetryDelay2, with a separating space only when the resource is non-empty.
                msg += "\n"
                    + ResMap.Lookup("TCP::RetryDelay1") + (ResMap.Lookup("TCP::RetryDelay1").Length == 0 ? "" : " ")
                    + Convert.ToString(m_nRetryWait / 1000)
                    + (ResMap.Lookup("TCP::RetryDelay2").Length == 0 ? "" : " ") + ResMap.Lookup("TCP::RetryDelay2")
                    + "...";
                m_ErrorBox.SetErrMsg(msg);

                // The whole delay is slept before checking whether the user cancelled; a cancel
                // opens network settings, which ends the process.
                Thread.Sleep(m_nRetryWait);

                if (m_ErrorBox.DialogResult == DialogResult.Cancel)
                {
                    m_ErrorMsgThread.Join();
                    NetworkSettingProcess();
                }
                else
                {
                    m_ErrorBox.SetErrMsg(ResMap.Lookup("TCP::Retry") + @": " + m_nRetryNO.ToString()
                        + "\n" + ResMap.Lookup("TCP::Retrying") + "...");
                }
            }
        }


        /// <summary>
        /// TCP retried callback function
        /// </summary>
        /// <param name="lpFunctionName"></param>
        public static void TCPRetried(string lpFunctionName)
        {
            // A successful retry closes and disposes the box, clears the thread and resets the
            // count, so the next failure starts fresh.
            if (m_ErrorBox != null) // retry successfully
            {
                m_ErrorBox.CloseSafe();
                m_ErrorMsgThread.Join();
                m_ErrorMsgThread = null;
                m_ErrorBox.Dispose();
                m_ErrorBox = null;
                m_nRetryNO = 0;
            }
        }

        /// <summary>
        /// The server state is only updated after a retry has happened. A success during a restart
        /// clears the restart flag and the count, closes the message and restarts the client API.
        /// </summary>
        public static void TCPRetryResult(bool bSuccess)
        {
            if (m_nRetryNO > 0)
            {
                m_bServerIsActive = bSuccess;
            }

            if (Frm_Install.bStopRetry == true && m_bServerIsActive == true)
            {
                Frm_Install.bStopRetry = false;
                m_nRetryNO = 0;
                if (m_RestartMsg != null)
                {
                    m_RestartMsg.CloseSafe();
                }
                // restart Client API reset
                Cnc.Restart(0, 30000, true, true);
            }
        }
        #endregion
        #endregion TCP retry



        #region Fenu OnClick
        /// <summary>
        /// Handlers taking EventArgs bind to this delegate through parameter contravariance, which
        /// is why both kinds of handler share the tables.
        /// </summary>
        private delegate void DoActionHandler(object sender, ActionEventArgs e);
        private void InitHighPriorityDic()
        {
            // CUSTOMDEV bypasses the screen manager so device writes cannot be consumed by a
            // screen.
            m_HighPriorityAction.Add("CUSTOMDEV", CUSTOMDEV);
        }
        private void InitFenuActionDic()
        {
            // These keys have no "_" and match only whole actions without an underscore, case
            // kept.
            m_FenuDoAction.Add("DoHalfCoordiante", DoHalfCoordiante);
            m_FenuDoAction.Add("DoClearCoordinate", DoClearCoordinate);
            m_FenuDoAction.Add("DoClearAllCoordinate", DoClearAllCoordinate);

            m_FenuDoAction.Add("DoCustomF3", DoCustomF3);

            m_FenuDoAction.Add("DoClearCycleTime", DoClearCycleTime);
            m_FenuDoAction.Add("CycleStart", CycleStart);
            m_FenuDoAction.Add("Reset", Reset);
            m_FenuDoAction.Add("DoEnd", DoEnd);

            m_FenuDoAction.Add("ShowMenuOffset", ShowMenuOffset);

            m_FenuDoAction.Add("DoChangeMPGShiftFBtn", DoChangeMPGShiftFBtn);

            m_FenuDoAction.Add("ExitMPG", ExitMPG);

            m_FenuDoAction.Add("DoEsc", DoEsc);



            // For DNC
            m_FenuDoAction.Add("ShowDNCProgFileMang", ShowDNCProgFileMang);
            // A reset can be triggered from a fenu button as well as by a CNC reset.
            m_FenuDoAction.Add("ResetDNCData", ResetDNCData);

            m_FenuDoAction.Add("RollBackFenu", FenuRollBack);

            m_FenuDoAction.Add("CustomSIPOnOff", CustomSIPOnOff);

            m_FenuDoAction.Add("DoScreenSaver", DoScreenSaver);

            m_FenuDoAction.Add("DoTouchAdjust", DoTouchAdjust);

            // Wrapping in EventHandler picks the EventArgs overload, so "ShowHelpWindow" sends F9,
            // while the upper-case key below runs the topic overload.
            m_FenuDoAction.Add("ShowHelpWindow", new DoActionHandler(new EventHandler(ShowHelpWindow)));
        }
        private void InitCustomFenuDoActionDic()
        {
            // These are upper-case prefixes; each handler strips "PREFIX_" by a fixed length, for
            // example "FENULINKTO_" is 11 characters.
            m_FenuDoAction.Add("FENULINKTO", FENULINKTO);

            m_FenuDoAction.Add("CUSTOMFENU", CUSTOMFENU);

            m_FenuDoAction.Add("PUTMAINTITLE", PutMainTitle);

            m_FenuDoAction.Add("DOSELECTFILE", DoSelectFile);

            m_FenuDoAction.Add("SHOWHELPWINDOW", ShowHelpWindow);

            m_FenuDoAction.Add("CUSTOMPASS", CUSTOMPASS);

            m_FenuDoAction.Add("CUSTOMACT", CUSTOMACT);

            m_FenuDoAction.Add("CUSTOMDEVSTR", CUSTOMDEVSTR);

            m_FenuDoAction.Add("CUSTOMSIP", CUSTOMSIP);

            m_FenuDoAction.Add("DLL", DLL);

            m_FenuDoAction.Add("FENUBTNATTR", FENUBTNATTR);

            m_FenuDoAction.Add("BACKGNDATTR", BACKGNDATTR);

            // Both spellings are registered because actions without "_" are looked up with their
            // case unchanged.
            m_FenuDoAction.Add("PAGE UP", KEYCODE_PAGEUP);

            m_FenuDoAction.Add("PAGE DOWN", KEYCODE_PAGEDOWN);

            m_FenuDoAction.Add("Page Up", KEYCODE_PAGEUP);

            m_FenuDoAction.Add("Page Down", KEYCODE_PAGEDOWN);

            m_FenuDoAction.Add("KEYCODE", KEYCODE);
        }

        // Switch screen with set target screen
        private void SwitchScreen(ScreenBase TargetScreen)
        {
            // Switching to the screen already active does nothing. A popup target keeps the
            // previous screen visible, and the old screen becomes the backup.
            if (m_scrActive != TargetScreen)
            {
                if (m_scrActive != null && (isHidePreScreen(TargetScreen)))
                {
                    setScreenHide(m_scrActive);
                }
                setScreenFront(TargetScreen);
                m_scrActiveBak = m_scrActive;
                m_scrActive = TargetScreen;
            }
        }
        /// <summary>
        /// Same as SwitchScreen but also tells the target to show itself.
        /// </summary>
        private void SwitchScreenAndDoShow(ScreenBase TargetScreen)
        {
            if (m_scrActive != TargetScreen)
            {
                if (m_scrActive != null && (isHidePreScreen(TargetScreen)))
                {
                    setScreenHide(m_scrActive);
                }
                setScreenFront(TargetScreen);
                DoShow(TargetScreen);
                m_scrActiveBak = m_scrActive;
                m_scrActive = TargetScreen;
            }
        }
        // support popup Screen
        private bool isHidePreScreen(ScreenBase screen)
        {
            // Only non-popup targets hide the screen beneath them.
            if (screen.IsPopup)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads an axis name such as "X" from the input line and halves that relative position;
        /// empty input or an unknown axis does nothing.
        /// </summary>
        private void DoHalfCoordiante(object sender, EventArgs e)
        {
            int iAxisID;
            string input = ReadInputLine();
            if (input.Length < 1)
            {
                return;
            }

            iAxisID = Machine.Axis.GetID(input);
            if (iAxisID < 0)
            {
                return;
            }
            Cnc.State.RelativePosition[iAxisID] /= 2;
        }

        /// <summary>
        /// Same lookup as DoHalfCoordiante, but sets the relative position to 0.
        /// </summary>
        private void DoClearCoordinate(object sender, EventArgs e)
        {
            int iAxisID;
            string input = ReadInputLine();
            if (input.Length < 1)
            {
                return;
            }

            iAxisID = Machine.Axis.GetID(input);
            if (iAxisID < 0)
            {
                return;
            }
            Cnc.State.RelativePosition[iAxisID] = 0;
        }

        /// <summary>
        /// Clears relative positions 0 to 15.
        /// </summary>
        private void DoClearAllCoordinate(object sender, EventArgs e)
        {
            for (int i = 0; i < 16; i++)
            {
                Cnc.State.RelativePosition[i] = 0;
            }
        }

        /// <summary>
        /// A CustomF3 plugin wins over CustomF3.xml; the active screen then also gets an empty
        /// action.
        /// </summary>
        private void DoCustomF3(object sender, EventArgs e)
        {
            string doAction = "";

            if (m_screenManager.PluginExits("CustomF3"))
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMPLUGIN_CustomF3"));
            }
            else
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("CUSTOMXML_CustomF3" + ".xml"));
            }
            if (m_scrActive != null)
            {
                m_scrActive.ProcessAction(this, new ActionEventArgs(doAction));
            }
        }

        private void FenuDoActionDefault(string subString)
        {
            //do nothing
        }

        /// <summary>
        /// Cycle time is cleared only after a Yes answer, and both R1011 and registry variable
        /// 10020 are zeroed.
        /// </summary>
        private void DoClearCycleTime(object sender, EventArgs e)
        {
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Run::ClearCycleTime"), ResMap.Lookup("MMI::Run::Title"), Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
            {
                Cnc.PLC.RRegister[1011] = 0;
                Cnc.RegistryVar[10020] = 0;
            }
        }

        private void CycleStart(object sender, EventArgs e)
        {
            Cnc.CycleStart();
        }

        private void Reset(object sender, EventArgs e)
        {
            Cnc.ResetCNC();
        }

        /// <summary>
        /// Closes the message queue and ends the message loop, so Main continues after
        /// Application.Run.
        /// </summary>
        private void DoEnd(object sender, EventArgs e)
        {
            SB.DeinitMsgQueue();
            Application.Exit();
        }

        /// <summary>
        /// The follow-up action depends on the active screen's type name and the machine type, and
        /// the title is set last for every branch.
        /// </summary>
        private void ShowMenuOffset(object sender, EventArgs e)
        {
            CustomApi.ChangeFenuDependOnType("Offset", 1);

            if (m_scrActive.GetType().Name == "Scr_WorkPiece")
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuToolSetWithoutShift"));
            }
            else if (Machine.isLathe == true)
            {
                if (m_scrActive.GetType().Name == "Scr_ToolLathe")
                {
                    Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("SwitchToolWearOrLength"));
                }
                else
                {
                    Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("ShowToolOffsetLastTimeUsedFK"));
                }
            }
            else
            {
                Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("ShowMenuWorkPieceCord"));
                Fbr_FunctionKey_DoAction(sender, new ActionEventArgs("FenuLinkTo_MenuWorkPieceCord"));
            }
            PutMainTitle("STR::Fenu::Main::MenuOffsetSetting");
        }

        /// <summary>
        /// With bit 0 of R606 set (0x5 qualifies) in AUTO or MDI, the MPG popup becomes active and
        /// the previous screen is saved. Otherwise, if the popup is active, it is exited through
        /// the ExitMPG action.
        /// </summary>
        private void DoChangeMPGShiftFBtn(object sender, EventArgs e)
        {
            Cnc.ECncMode machineMode = Cnc.State.CncMode;

            if ((Cnc.PLC.RRegister.Polling(606) & 0x00001) == 0x00001)
            {
                if (machineMode == Cnc.ECncMode.AUTO || machineMode == Cnc.ECncMode.MDI)
                {
                    m_scrActiveBak = m_scrActive;
                    m_scrActive = m_scrPopupMPG;
                    setScreenFront(m_scrPopupMPG);
                    DoShow(m_scrPopupMPG);
                    return;
                }
            }

            if (m_scrActive == m_scrPopupMPG)
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ExitMPG"));
            }
        }

        /// <summary>
        /// Hides the popup, restores the saved screen if any, and leaves the MPGMessage fenu when
        /// it is showing.
        /// </summary>
        private void ExitMPG(object sender, EventArgs e)
        {
            setScreenHide(m_scrPopupMPG);
            if (m_scrActiveBak != null)
            {
                m_scrActive = m_scrActiveBak;
                m_scrActiveBak = null;
            }
            if (m_fbrFunctionKey.ActiveFenu == "MPGMessage")
            {
                m_fbrFunctionKey.LinkTo("..");
            }

            if (m_scrActive != null)
            {
                m_scrActive.SetChildFocus();
            }
        }

        /// <summary>
        /// Escape returns the bar to its parent fenu.
        /// </summary>
        private void DoEsc(object sender, EventArgs e)
        {
            CustomApi.Fbr_FunctionKey.LinkTo("..");
        }

        /// <summary>
        /// Help is opened by sending F9 to the active screen.
        /// </summary>
        private void ShowHelpWindow(object sender, EventArgs e)
        {
            if (m_scrActive != null)
            {
                KeyEventArgs kk = new KeyEventArgs(Keys.F9);
                m_scrActive.On_KeyDown(this, kk);
            }
        }

        /// <summary>
        /// The roll-back happens on the next key-up in Fbr_FunctionKey_KeyUp.
        /// </summary>
        private void FenuRollBack(object sender, EventArgs e)
        {
            m_bRollBackFenu = true;
        }

        /// <summary>
        /// Substring(11) drops "FENULINKTO_" from the original text, case kept, so "FENULINKTO_.."
        /// links to "..".
        /// </summary>
        private void FENULINKTO(object sender, ActionEventArgs e)
        {
            string doFenu = e.Action.Substring(11);
            FenuLinkChange(this, new ScreenBase.HintEventArgs(doFenu));
        }

        /// <summary>
        /// "CUSTOMFENU_" is also 11 characters, so it behaves like FENULINKTO.
        /// </summary>
        private void CUSTOMFENU(object sender, ActionEventArgs e)
        {
            string doFenu = e.Action.Substring(11);
            FenuLinkChange(this, new ScreenBase.HintEventArgs(doFenu));
        }

        /// <summary>
        /// Drops the 13-character "PUTMAINTITLE_" prefix and shows the rest as the title.
        /// </summary>
        private void PutMainTitle(object sender, ActionEventArgs e)
        {
            string subString = e.Action.Substring(13);
            PutMainTitle(subString);
        }

        /// <summary>
        /// Drops "DOSELECTFILE_" and selects the named main program.
        /// </summary>
        private void DoSelectFile(object sender, ActionEventArgs e)
        {
            string subString = e.Action.Substring(13);
            MMIApi.SelectMainProgram(subString);
        }

        /// <summary>
        /// Drops "SHOWHELPWINDOW_" and raises help for that topic from the active screen.
        /// </summary>
        private void ShowHelpWindow(object sender, ActionEventArgs e)
        {
            string subString = e.Action.Substring(15);
            if (m_scrActive != null)
            {
                m_scrActive.RaiseShowHelp(m_scrActive, new ScreenBase.CncHelpEventArgs(subString, ""));
            }
        }

        /// <summary>
        /// The first "|" segment after "CUSTOMPASS_" is the password. A wrong one with no "|" rolls
        /// the fenu back on key-up; with "|" the INCOR branch is parsed, or the COR branch when
        /// correct. Any parsed actions are dispatched.
        /// </summary>
        private void CUSTOMPASS(object sender, ActionEventArgs e)
        {
            string doAction = ""; //do nothing
            string[] doSubFenu = e.Action.Split("|".ToCharArray());

            if (CustomApi.CustomPasswordCheck(doSubFenu[0].Substring(11, doSubFenu[0].Length - 11)) == false)
            {
                if (e.Action.IndexOf("|") == -1)
                {
                    m_bRollBackFenu = true;
                }
                else
                {
                    CustomApi.ParseActions(doSubFenu, "INCOR", ref doAction);
                }
            }
            else
            {
                if (e.Action.IndexOf("|") != -1)
                {
                    CustomApi.ParseActions(doSubFenu, "COR", ref doAction);
                }
            }

            if (doAction.Length == 0)
            {
                return;
            }

            Fbr_FunctionKey_DoAction(sender, new ActionEventArgs(doAction));
        }

        /// <summary>
        /// Strips the 10-character "CUSTOMACT_" prefix.
        /// </summary>
        private void CUSTOMACT(object sender, ActionEventArgs e)
        {
            CustomApi.CustomDefineAction(e.Action.Substring(10, e.Action.Length - 10));
        }

        /// <summary>
        /// Strips "CUSTOMDEV_" (10 characters) and writes the device value.
        /// </summary>
        private void CUSTOMDEV(object sender, ActionEventArgs e)
        {
            CustomApi.CustomSetDeviceValue(e.Action.Substring(10, e.Action.Length - 10));
        }

        /// <summary>
        /// Strips the 13-character "CUSTOMDEVSTR_" prefix.
        /// </summary>
        private void CUSTOMDEVSTR(object sender, ActionEventArgs e)
        {
            CustomApi.CustomSetDeviceStr(e.Action.Substring(13, e.Action.Length - 13));
        }

        /// <summary>
        /// Strips "CUSTOMSIP_". KEYPAD_ON selects and shows the custom input method, and LG_ON
        /// selects "LargeKB" if installed before showing. Any other command is ignored.
        /// </summary>
        private void CUSTOMSIP(object sender, ActionEventArgs e)
        {
            string szCommand = e.Action.Substring(10, e.Action.Length - 10);

            // use CallenoSIP for the current input method
            if (Str.Equ(szCommand, "CUSTOM_KEYPAD_ON"))
            {
                CallenoSIP.SetCurrentIMToCalleno();  
                CallenoSIP.ShowIM(true);
            }
            else if (Str.Equ(szCommand, "CUSTOM_KEYPAD_LG_ON"))
            {
                using (InputPanel ip = new InputPanel())
                {
                    foreach (InputMethod sip in ip.InputMethods)
                    {
                        if (sip.Name == "LargeKB")
                        {
                            ip.CurrentInputMethod = sip;
                            break;
                        }
                    }
                }
                CallenoSIP.ShowIM(true);
            }
            else if (Str.Equ(szCommand, "CUSTOM_KEYPAD_OFF"))
            {
                CallenoSIP.ShowIM(false);
            }
        }

        /// <summary>
        /// A screen sender runs the method itself; otherwise the ActivePanel chain is followed from
        /// the active screen to the innermost panel. "DLL_" is stripped.
        /// </summary>
        private void DLL(object sender, ActionEventArgs e)
        {
            ScreenBase curScr = null;
            if (sender is ScreenBase)
            {
                curScr = (ScreenBase)sender;
            }
            else
            {
                curScr = m_scrActive;
                while (curScr.ActivePanel != null)
                {
                    curScr = curScr.ActivePanel;
                }
            }
            string doMethod = e.Action.Substring(4, e.Action.Length - 4);
            curScr.DoDllAction(doMethod);
        }

        /// <summary>
        /// Trace with "FENUBTNATTR_main.NcHelp.Text=test": "=" is at 28 so index is 29, and the
        /// last "." before it is at 23 so index2 is 24. That gives button "main.NcHelp", attribute
        /// "Text" and value "test".
        /// </summary>
        private void FENUBTNATTR(object sender, ActionEventArgs e)
        {// : FENUBTNATTR_main.NcHelp.Text=test
            int index = e.Action.IndexOf("=") + 1;
            int index2 = e.Action.Trim().Substring(0, index - 2).LastIndexOf(".") + 1;
            string btnName = e.Action.Trim().Substring(12, index2 - 1 - 12);
            string btnAttr = e.Action.Substring(index2, index - 1 - index2);
            string btnStr = e.Action.Substring(index);
            CustomApi.ChangeFenuBtnAttr(btnName, btnAttr, btnStr);
        }

        /// <summary>
        /// "BACKGNDATTR_Lab_Hint.Caption=Hi" sets browser property "Lab_Hint.Caption" to "Hi"; the
        /// name is everything between the 12-character prefix and "=".
        /// </summary>
        private void BACKGNDATTR(object sender, ActionEventArgs e)
        {
            int nLastComa = e.Action.Trim().LastIndexOf(".");
            int index = e.Action.IndexOf("=") + 1;
            string btnName = e.Action.Trim().Substring(12, index - 1 - 12);
            string btnStr = e.Action.Substring(index);

            m_ocbBackgnd.ComponentProperty[btnName] = btnStr;
        }

        /// <summary>
        /// Both page keys are sent as virtual-key scripts.
        /// </summary>
        private void KEYCODE_PAGEUP(object sender, ActionEventArgs e)
        {
            OPLogKeysConverter.ScriptToSendVKCode("PAGE UP");
        }

        private void KEYCODE_PAGEDOWN(object sender, ActionEventArgs e)
        {
            OPLogKeysConverter.ScriptToSendVKCode("PAGE DOWN");
        }

        /// <summary>
        /// Strips "KEYCODE_" (8 characters) and sends the rest as a key script.
        /// </summary>
        private void KEYCODE(object sender, ActionEventArgs e)
        {
            string keycode = e.Action.Substring(8);
            OPLogKeysConverter.ScriptToSendVKCode(keycode);
        }

        #region ScreenSaver
        private void CustomSIPOnOff(object sender, EventArgs e)
        {
            CallenoSIP.SwitchIM();
        }

        /// <summary>
        /// Records the foreground window before showing the saver so waking can restore it; a
        /// backlight error is ignored.
        /// </summary>
        private void DoScreenSaver(object sender, EventArgs e)
        {
            m_TopestWnd = WinApi.GetForegroundWindow();

            m_frmScreenSaver.Visible = true;
            m_frmScreenSaver.TopMost = true;

            try
            {
                Calleno.MMICommon.Platform.BackLightOff();
            }
            catch { }
        }

        // self touch adjust.
        private void DoTouchAdjust(object sender, EventArgs e)
        {
            // Only a failed calibration shows a message.
            bool bRet = Touch.DoTouchCalibration();
            if (bRet == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AdjustFail"), ResMap.Lookup("MMI::Parameter::Title"));
            }
        }
        #endregion ScreenSaver
        #endregion
    }
}
