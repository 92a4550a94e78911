/*
 * Drives a diagnostic screen that shows live controller data in one OCBrowser table: PLC I, O, C,
 * S and A bytes, R registers, timers, counters, system debug values, global and coordinate
 * variables, and memory and version figures. InitFenuActionDic maps menu action names to handlers,
 * and each handler sets m_nDiag_DataType, loads the matching table XML page and picks a help file.
 * A 100 ms timer, running only between On_Show and On_Hide, calls UpdateDiagData, which dumps the
 * current page of data from the Cnc API and writes captions into browser components addressed by
 * name strings. Page Down and Page Up change per-view page indexes in KeyProcess. The Goto
 * handlers turn a typed number into a page index, and GlobalPage and CoordPage redraw those two
 * views directly.
 */
using Microsoft.Win32;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.WinOS;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen whose whole content is one browser control; the page index fields below survive view
    /// switches, so returning to a view resumes on the page last shown there.
    /// </summary>
    public class Scr_Diagnostic : ScreenBase
    {
        #region Member field

        /// <summary>
        /// Created once in On_Init and reused for every view; each view swaps its XML page in with
        /// LoadPage instead of creating new controls.
        /// </summary>
        private OCBrowser m_ocbDiagTable;
        /// <summary>
        /// Drives UpdateDiagData; created disabled in On_Init and enabled only while the screen is
        /// shown.
        /// </summary>
        private Timer m_tmr_100ms;
        /// <summary>
        /// Overwritten on every tick by the Dump result for the current bit type, so the initial
        /// 260-byte buffer only matters before the first update.
        /// </summary>
        private byte[] m_BitsData = new byte[260];
        private enum LogFindMode : ushort
        {
            Date = 1,
            Time = 2,
            TimeNextPrev = 3,
            IBit = 4,
            Alarm = 5
        }
        public enum SelectStep : int
        {
            SELECTITEM = 0,
            FILENAME = 1,
            FILECOMMENT = 2,
            QUERY = 3,
            INTERNALSBQUERY = 4,
            FILEANDITEM = 5,
            BACKFILENAME = 6,
            BACKFILECOMMENT = 7,
            BACKSELECTITEM = 8,
            BACKFILEANDITEM = 9
        }
        private const int m_nGridSystemDataMaxPage = 6;
        private const int m_nTimerCounterPage = 4;

        /// <summary>
        /// ForeColor text read from the Dis_Col1 node of TableIOCSA.xml in On_Init; UpdateDiagData
        /// writes it back to cells whose byte is not 0xFF, undoing the red used for 0xFF.
        /// </summary>
        private string m_szIOCSANormalForeColor;
        /// <summary>
        /// Number of 160-value register pages; with 410 pages the last page, 409, starts at 65440,
        /// and UpdateDiagData blanks cells past 65535.
        /// </summary>
        private int m_nGridRegMaxPage;

        /// <summary>
        /// Bit Data Type
        /// Show 0=I, 1=O, 2=C, 3=S , 4=A , 5=R Register , 6=Timer , 7=Counter ...
        /// </summary>
        private int m_nDiag_DataType;

        /// <summary>
        /// Store the Diagnostic screen showing index
        /// 0 = $0 ~$259   ,  1 = $260 ~$519
        /// Used in case m_nDiag_DataType == 0
        /// </summary>
        private int m_nIndex_I;

        /// <summary>
        /// Used in case m_nDiag_DataType == 1
        /// </summary>
        private int m_nIndex_O;

        /// <summary>
        /// Used in case m_nDiag_DataType == 2
        /// </summary>
        private int m_nIndex_C;

        /// <summary>
        /// Used in case m_nDiag_DataType == 3
        /// </summary>
        private int m_nIndex_S;

        /// <summary>
        /// Used in case m_nDiag_DataType == 4
        /// </summary>
        private int m_Index_A;

        /// <summary>
        /// Page of the system data view, 0 to 5, each page holding 80 values (5 rows of 16).
        /// </summary>
        private int m_nSysDataPageIndex;

        /// <summary>
        /// Page of the R register view, 0 to m_nGridRegMaxPage - 1; KeyProcess wraps it and
        /// GotoPLCRegVar sets it.
        /// </summary>
        private int m_nRegisterPageIndex;

        /// <summary>
        /// Page of the global variable view, 48 slots per page; KeyProcess holds it between 0 and
        /// 1909 without wrapping.
        /// </summary>
        private int m_nGlobalPageIndex;
        /// <summary>
        /// Page of the coordinate variable view, 48 values per page; KeyProcess holds it between 0
        /// and 667.
        /// </summary>
        private int m_nCoordPageIndex;
        /// <summary>
        /// Timer page, 0 to 3, each page 64 timers, so 256 timers can be reached.
        /// </summary>
        private int m_nTimerPageIndex;
        /// <summary>
        /// Counter page, 0 to 3, each page 64 counters; used only by the counter view despite its
        /// name.
        /// </summary>
        private int m_nm_nTimerPageIndex;

        /// <summary>
        /// Help file for the current view; while it is empty, F9 falls back to the general
        /// diagnostic help page.
        /// </summary>
        private string m_szHelpName = "";

        #endregion

        public Scr_Diagnostic()
        {
            // Sets the window size and names only; the browser and timer are built later in
            // On_Init.
            CreateScreen();

            m_nGridRegMaxPage = 410;

            InitFenuActionDic();
        }

        #region Private Method

        /// <summary>
        /// Lookup table used by ProcessAction, keyed by the action strings listed in
        /// InitFenuActionDic.
        /// </summary>
        private Dictionary<string, DoActionHandler> m_FenuDoAction =
                                        new Dictionary<string, DoActionHandler>();

        public void InitFenuActionDic()
        {
            AddAction("ShowMenuDiagnostic", DoShowPLC_I_Bit); // Go into default diagnostic screen.
            AddAction("DoBackToSysFile", SwitchPreScreen);


            //PLC monitor
            AddAction("ShowMenuPLC", DoShowPLC_I_Bit);

            AddAction("DoShowPLC.I.Bit", DoShowPLC_I_Bit);
            AddAction("DoShowPLC.IO.Bit", DoShowPLC_IO_Bit);
            AddAction("DoShowPLC.O.Bit", DoShowPLC_O_Bit);
            AddAction("DoShowPLC.C.Bit", DoShowPLC_C_Bit);
            AddAction("DoShowPLC.S.Bit", DoShowPLC_S_Bit);
            AddAction("DoShowPLC.A.Bit", DoShowPLC_A_Bit);
            AddAction("DoShowPLC.Reg", DoShowPLC_Reg);
            AddAction("DoPLCRegGoTo", GotoPLCRegVar);
            AddAction("DoShowPLC.Timer", DoShowPLC_Timer);
            AddAction("DoShowPLC.Counter", DoShowPLC_Counter);
            AddAction("DoDisplaySysData", DoDisplaySysData);
            AddAction("DoSysDataGoTo", DoSysDataGoTo);
            AddAction("DoDisplayComVar", DoDisplayComVar);
            AddAction("DoComVarGoTo", GotoComVar);
            AddAction("DoDisplayCoordVar", DoDisplayCoordVar);
            AddAction("DoCoordVarGoTo", GotoCoordVar);
            AddAction("DoShowFastSysData", DoShowFastSysData);
            AddAction("DoShowFastAxiesData", DoShowFastAxiesData);
        }

        /// <summary>
        /// Runs every 100 ms while shown; any exception is reported in a message box rather than
        /// escaping the timer event.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            try
            {
                UpdateDiagData();
            }
            catch (System.Exception oException)//To prevent from program crash.
            {
                ShowMessageBox.Show("DiagTimer " + oException.Message);
            }
        }

        //To create the Diagnostic screen just once
        private void CreateScreen()
        {
            // Sets ClientSize from the current Width and Height, keeping the client area equal to
            // the form's outer size values.
            ClientSize = new Size(Width, Height);
            Text = "ScrDiagnostic";
            ScreenName = "ScrDiagnostic";

            //disable screen show, not show after alarm clicked
            base.FobidPopUpAlarm();
        }

        /// <summary>
        /// Guarded by isLoaded, so the browser, the timer and the preloaded table pages are built
        /// only on the first call.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded) return;

            m_ocbDiagTable = new OCBrowser();
            m_ocbDiagTable.HStretch = ReLayout.HStretch;
            m_ocbDiagTable.VStretch = ReLayout.VStretch;
            m_ocbDiagTable.Location = new Point(0, 0);
            m_ocbDiagTable.Size = new Size(Width, Height);
            // Refresh stays off until On_Show so the hidden browser does not update.
            m_ocbDiagTable.RefreshEnabled = false;
            m_ocbDiagTable.Text = "ocBrowser1";

            m_tmr_100ms = new Timer();
            m_tmr_100ms.Interval = 100;

            m_tmr_100ms.Enabled = false;
            // The tick handler is attached once here; On_Show and On_Hide only toggle Enabled.
            m_tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);

            AddBrowserControlIntoScreen(m_ocbDiagTable);

            // All these table pages are loaded up front; the view handlers later call LoadPage
            // again for the page they need.
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableGlobal.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableSysData.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableRegister.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableLogData.xml"), true);

            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "I Bits";
            // Must run after the TableIOCSA page is known, since UpdateDiagData relies on this
            // color for every bit cell.
            m_szIOCSANormalForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), "Dis_Col1", "ForeColor");
        }

        /// <summary>
        /// Re-registers page updates and starts the timer and browser refresh, the reverse of
        /// On_Hide.
        /// </summary>
        public override void On_Show()
        {
            m_ocbDiagTable.RegisterPageUpdateInfo();
            m_ocbDiagTable.BringToFront();
            m_tmr_100ms.Enabled = true;
            m_ocbDiagTable.RefreshEnabled = true;

            PutMainTitle("STR::MMI::Diagnostic::Title");
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Hides and drops any child panel first, so it receives no keys or actions while the
            // screen is hidden.
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }

            // Stops the timer, so UpdateDiagData makes no Cnc dumps while the screen is not
            // visible.
            m_ocbDiagTable.UnRegisterPageUpdateInfo();
            m_tmr_100ms.Enabled = false;
            m_ocbDiagTable.RefreshEnabled = false;
        }

        /// <summary>
        /// Paging keys are handled by KeyProcess before the active panel sees the key; F9 then
        /// opens help for the current view.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            KeyProcess(e);

            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(this, e);
            }
            if (e.KeyData == Keys.F9)
            {
                // m_szHelpName stays empty until a view handler has set it, so only before that
                // does F9 open the general help page.
                if (m_szHelpName.Length == 0)
                {
                    RaiseShowHelp(this,new CncHelpEventArgs("HelpDiagnostic.htm",""));
                }
                else
                {
                    RaiseShowHelp(this,new CncHelpEventArgs(m_szHelpName,""));
                }
            }
        }

        /// <summary>
        /// Sends focus to the child panel if one is active, otherwise to the browser table.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
            else if (m_ocbDiagTable != null)
            {
                m_ocbDiagTable.Focus();
            }
        }

        /// <summary>
        /// Runs the handler registered for the action name; names this screen does not know raise
        /// KeyNotFoundException, which is swallowed so they only reach the active panel.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                m_FenuDoAction[e.Action](sender, e);
            }
            catch (KeyNotFoundException)
            {
            }

            // The action is forwarded to the active panel whether or not this screen had a handler
            // for it.
            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(sender, e);
            }
        }

        /// <summary>
        /// Allow to use Next Key , Prior key to change the page
        /// </summary>        
        private void KeyProcess(KeyEventArgs e)
        {
            // Page Down: the bit views toggle between their two 260-byte pages, while register,
            // timer, counter and system data pages wrap from the last page to 0.
            if (e.KeyCode == Keys.Next)
            {
                switch (m_nDiag_DataType)
                {
                    case 0: //IBits
                        if (m_nIndex_I == 0) m_nIndex_I = 1;
                        else m_nIndex_I = 0;
                        break;
                    case 1: //OBits
                        if (m_nIndex_O == 0) m_nIndex_O = 1;
                        else m_nIndex_O = 0;
                        break;
                    case 2: //CBits
                        if (m_nIndex_C == 0) m_nIndex_C = 1;
                        else m_nIndex_C = 0;
                        break;
                    case 3: //SBits
                        if (m_nIndex_S == 0) m_nIndex_S = 1;
                        else m_nIndex_S = 0;
                        break;
                    case 4: //ABits
                        if (m_Index_A == 0) m_Index_A = 1;
                        else m_Index_A = 0;
                        break;
                    case 5:
                        // Wraps to 0 after the last page; with 410 pages, 409 + 1 gives 0.
                        if (m_nRegisterPageIndex < m_nGridRegMaxPage - 1)
                        {
                            m_nRegisterPageIndex++;
                        }
                        else
                        {
                            m_nRegisterPageIndex = 0;
                        }
                        break;
                    case 6:
                        // The literal 4 is the timer page count; pages run 0 to 3.
                        if (m_nTimerPageIndex < 4 - 1)
                        {
                            m_nTimerPageIndex++;
                        }
                        else
                        {
                            m_nTimerPageIndex = 0;
                        }
                        break;
                    case 7:
                        if (m_nm_nTimerPageIndex < 4 - 1)
                        {
                            m_nm_nTimerPageIndex++;
                        }
                        else
                        {
                            m_nm_nTimerPageIndex = 0;
                        }
                        break;
                    case 11: //System Data
                        if (m_nSysDataPageIndex < 6 - 1)
                        {
                            m_nSysDataPageIndex++;
                        }
                        else
                        {
                            m_nSysDataPageIndex = 0;
                        }
                        break;
                    // Global pages stop at 1909 instead of wrapping, and GlobalPage is called at
                    // once because UpdateDiagData does not redraw this view.
                    case 12: //Global
                        int MaxGlobalIndex = 1909;
                        if (m_nGlobalPageIndex < MaxGlobalIndex)
                        {
                            m_nGlobalPageIndex++;
                        }
                        GlobalPage(m_nGlobalPageIndex);
                        break;
                    case 13: //Coord
                        // Coord pages stop at 667; the page is redrawn and focus is reset to the
                        // first cell straight away, so the key has a visible effect before the
                        // next timer tick.
                        if (m_nCoordPageIndex < 668 - 1)
                        {
                            m_nCoordPageIndex++;
                        }
                        CoordPage(m_nCoordPageIndex);
                        m_ocbDiagTable.SetFocusFirst();
                        break;
                    default:
                        break;
                }
            }
            // Page Up mirrors Page Down: bit pages toggle the same way, and the wrapping views go
            // from page 0 to their last page, such as register page 409.
            if (e.KeyCode == Keys.Prior)
            {
                switch (m_nDiag_DataType)
                {
                    case 0: //IBits
                        if (m_nIndex_I == 0) m_nIndex_I = 1;
                        else m_nIndex_I = 0;
                        break;
                    case 1: //OBits
                        if (m_nIndex_O == 0) m_nIndex_O = 1;
                        else m_nIndex_O = 0;
                        break;
                    case 2: //CBits
                        if (m_nIndex_C == 0) m_nIndex_C = 1;
                        else m_nIndex_C = 0;
                        break;
                    case 3: //SBits
                        if (m_nIndex_S == 0) m_nIndex_S = 1;
                        else m_nIndex_S = 0;
                        break;
                    case 4: //ABits
                        if (m_Index_A == 0) m_Index_A = 1;
                        else m_Index_A = 0;
                        break;
                    case 5:
                        if (m_nRegisterPageIndex > 0)
                        {
                            m_nRegisterPageIndex--;
                        }
                        else
                        {
                            m_nRegisterPageIndex = m_nGridRegMaxPage - 1;
                        }
                        break;
                    case 6:
                        if (m_nTimerPageIndex > 0)
                        {
                            m_nTimerPageIndex--;
                        }
                        else
                        {
                            m_nTimerPageIndex = 4 - 1;
                        }
                        break;
                    case 7:
                        if (m_nm_nTimerPageIndex > 0)
                        {
                            m_nm_nTimerPageIndex--;
                        }
                        else
                        {
                            m_nm_nTimerPageIndex = 4 - 1;
                        }
                        break;
                    case 11: //System Data
                        if (m_nSysDataPageIndex > 0)
                        {
                            m_nSysDataPageIndex--;
                        }
                        else
                        {
                            m_nSysDataPageIndex = m_nSysDataPageIndex = 6 - 1;
                        }
                        break;
                    // Stops at page 0 without wrapping and rebuilds the page bindings immediately.
                    case 12: //Global
                        if (m_nGlobalPageIndex > 0)
                        {
                            m_nGlobalPageIndex--;
                        }
                        GlobalPage(m_nGlobalPageIndex);
                        break;
                    case 13: //Coord
                        if (m_nCoordPageIndex > 0)
                        {
                            m_nCoordPageIndex--;
                        }
                        CoordPage(m_nCoordPageIndex);
                        m_ocbDiagTable.SetFocusFirst();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each tick first dumps the raw data for the current bit type, then fills the table cells
        /// of whichever view m_nDiag_DataType selects; errors are shown in a message box and the
        /// tick ends.
        /// </summary>
        private void UpdateDiagData()
        {
            // Bit views are 13 rows of 20 cells, 260 bytes per page, which matches the Dump length
            // and the page size used in the offsets below.
            int MaxWidthCount = 20;
            int MaxFlowCount = 13;
            int InitIndex;
            int Row = 0, Col = 0;
            // Page of the current bit type, 0 or 1, used to offset the row labels and index limits
            // by 260.
            int RecordIndex = 0;

            try
            {
                // Only bit types 0 to 4 fetch data here; every other view reads its own source in
                // the second switch.
                switch (m_nDiag_DataType)
                {
                    case 0:
                        m_BitsData = OpenCNC.Cnc.PLC.IBit.Dump(m_nIndex_I * 260, 260);
                        RecordIndex = m_nIndex_I;
                        break;
                    case 1:
                        m_BitsData = OpenCNC.Cnc.PLC.OBit.Dump(m_nIndex_O * 260, 260);
                        RecordIndex = m_nIndex_O;
                        break;
                    case 2:
                        m_BitsData = OpenCNC.Cnc.PLC.CBit.Dump(m_nIndex_C * 260, 260);
                        RecordIndex = m_nIndex_C;
                        break;
                    case 3:
                        m_BitsData = OpenCNC.Cnc.PLC.SBit.Dump(m_nIndex_S * 260, 260);
                        RecordIndex = m_nIndex_S;
                        break;
                    case 4:
                        m_BitsData = OpenCNC.Cnc.PLC.ABit.Dump(m_Index_A * 260, 260);
                        RecordIndex = m_Index_A;
                        break;
                }

                switch (m_nDiag_DataType)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        //"I" , "O" , "C" , "S" , "A" Bits 4 MMI-Bits Display
                        for (Row = 1; Row <= MaxFlowCount; Row++)
                        {
                            string strRow = Row.ToString();
                            // Row label is the absolute index of the row's first byte, for example
                            // page 1, row 3: 260 + 2 * 20 = 300.
                            InitIndex = (RecordIndex * 260) + ((Row - 1) * MaxWidthCount);
                            m_ocbDiagTable.ComponentProperty["BitsTable.lbl_GrdFlow[" + strRow + "].Caption"] = InitIndex.ToString();
                            for (Col = 1; Col <= MaxWidthCount; Col++)
                            {
                                string strCol = Col.ToString();
                                // Cells whose absolute index passes 511 are left as they were; on
                                // page 1 this stops row 13 at column 12, because 260 + 240 + 12 =
                                // 512.
                                if ((RecordIndex * 260) + ((Row - 1) * MaxWidthCount) + Col - 1 > 511)
                                {
                                    break;
                                }
                                // The byte is treated as a bit: 0xFF shows as red "FF", and any
                                // other value shows as "0" in the normal color.
                                if (m_BitsData[((Row - 1) * MaxWidthCount) + Col - 1] != 0xff)
                                {
                                    m_ocbDiagTable.ComponentProperty["BitsTable.Dis_Col" + strCol + "[" + strRow + "].ForeColor"] = m_szIOCSANormalForeColor;
                                    m_ocbDiagTable.ComponentProperty["BitsTable.Dis_Col" + strCol + "[" + strRow + "].Caption"] = "0";
                                }
                                else
                                {
                                    m_ocbDiagTable.ComponentProperty["BitsTable.Dis_Col" + strCol + "[" + strRow + "].ForeColor"] = "255,0,0";
                                    m_ocbDiagTable.ComponentProperty["BitsTable.Dis_Col" + strCol + "[" + strRow + "].Caption"] = "FF";
                                }
                            }
                        }
                        break;
                    case 5:
                        // One register page is 16 rows of 10 values, 160 in all, read from
                        // m_nRegisterPageIndex * 160.
                        int[] RegData = OpenCNC.Cnc.PLC.RRegister.Dump(m_nRegisterPageIndex * 160, 160);
                        int MaxNC_RValue = 65535;
                        for (Row = 1; Row <= 16; Row++)
                        {
                            string strRow = Row.ToString();
                            InitIndex = (m_nRegisterPageIndex * 160) + ((Row - 1) * 10);
                            // Indexes past 65535 get blank labels and cells; on page 409, row 10
                            // starts at 65530, so columns 7 to 10 are blank and rows 11 to 16 are
                            // fully blank.
                            if (InitIndex <= MaxNC_RValue)
                            {
                                m_ocbDiagTable.ComponentProperty["RegisterTable.lbl_GrdFlow[" + strRow + "].Caption"] = InitIndex.ToString();
                            }
                            else
                            {
                                m_ocbDiagTable.ComponentProperty["RegisterTable.lbl_GrdFlow[" + strRow + "].Caption"] = "";
                            }

                            for (Col = 1; Col <= 10; Col++)
                            {
                                string strCol = Col.ToString();
                                if (InitIndex + Col - 1 <= MaxNC_RValue)
                                {
                                    m_ocbDiagTable.ComponentProperty["RegisterTable.lbl_Col" + strCol + "[" + strRow + "].Caption"] = RegData[(Row - 1) * 10 + Col - 1].ToString();
                                }
                                else
                                {
                                    m_ocbDiagTable.ComponentProperty["RegisterTable.lbl_Col" + strCol + "[" + strRow + "].Caption"] = "";
                                }
                            }
                        }
                        break;
                    case 6: //Timer
                        // The new array is replaced by the Dump result straight away; 64 timers
                        // fill 4 rows of 16.
                        TPlcTimer[] Timer = new TPlcTimer[4 * 16];
                        Timer = OpenCNC.Cnc.PLC.Timer.Dump(m_nTimerPageIndex * 64, 64);
                        for (Row = 1; Row <= 4; Row++)
                        {
                            string strRow = Row.ToString();
                            for (Col = 1; Col <= 16; Col++)
                            {
                                string strCol = Col.ToString();
                                // Absolute timer number, for example page 2, row 1, column 5: 128
                                // + 0 + 4 = 132.
                                InitIndex = (m_nTimerPageIndex * 64) + ((Row - 1) * 16) + Col - 1;
                                m_ocbDiagTable.ComponentProperty["TimerCounterTable.lbl_GrdFlowCol" + strRow + "[" + strCol + "].Caption"] = InitIndex.ToString();
                                // Elapse goes in the value column and Setting in the set column.
                                m_ocbDiagTable.ComponentProperty["TimerCounterTable.lbl_Value" + strRow + "[" + strCol + "].Caption"] = Timer[(Row - 1) * 16 + Col - 1].Elapse.ToString();
                                m_ocbDiagTable.ComponentProperty["TimerCounterTable.lbl_Set" + strRow + "[" + strCol + "].Caption"] = Timer[(Row - 1) * 16 + Col - 1].Setting.ToString();
                            }
                        }
                        break;

                    case 7: //Counter
                        TPlcCounter[] Counter = new TPlcCounter[4 * 16];
                        // Counters use the same 4 by 16 layout and 64-per-page offsets as timers,
                        // showing Count instead of Elapse.
                        Counter = OpenCNC.Cnc.PLC.Counter.Dump(m_nm_nTimerPageIndex * 64, 64);
                        for (Row = 1; Row <= 4; Row++)
                        {
                            string strRow = Row.ToString();
                            for (Col = 1; Col <= 16; Col++)
                            {
                                string strCol = Col.ToString();
                                InitIndex = (m_nm_nTimerPageIndex * 64) + ((Row - 1) * 16) + Col - 1;
                                m_ocbDiagTable.ComponentProperty["TimerCounterTable.lbl_GrdFlowCol" + strRow + "[" + strCol + "].Caption"] = InitIndex.ToString();
                                m_ocbDiagTable.ComponentProperty["TimerCounterTable.lbl_Value" + strRow + "[" + strCol + "].Caption"] = Counter[(Row - 1) * 16 + Col - 1].Count.ToString();
                                m_ocbDiagTable.ComponentProperty["TimerCounterTable.lbl_Set" + strRow + "[" + strCol + "].Caption"] = Counter[(Row - 1) * 16 + Col - 1].Setting.ToString();
                            }
                        }
                        break;

                    case 11: //System Data

                        // Reads 80 debug values for the page, 5 rows of 16, starting at page * 80.
                        int[] SystemData = OpenCNC.Cnc.DebugVar.Dump(m_nSysDataPageIndex * 80, 80);

                        //讀取當下記憶體占用狀況
                        if (m_nSysDataPageIndex == 0)
                        {
                            uint uintAvailable = Mem.GetPhysicalAvailable();
                            // MMI figure is the smaller of free physical and free virtual memory.
                            uint uintVirtualAvailable = Math.Min(uintAvailable, Mem.GetVirtualAvailable());

                            // Both figures are uint and the table holds int, so values above
                            // int.MaxValue are shown as int.MaxValue instead of overflowing
                            // Convert.ToInt32.
                            if (uintAvailable > int.MaxValue)
                            {
                                SystemData[77] = int.MaxValue;
                            }
                            else
                            {
                                SystemData[77] = Convert.ToInt32(uintAvailable);
                            }
                            if (uintVirtualAvailable > int.MaxValue)
                            {
                                SystemData[78] = int.MaxValue;
                            }
                            else
                            {
                                SystemData[78] = Convert.ToInt32(uintVirtualAvailable);
                            }
                        }

                        for (Row = 1; Row <= 5; Row++)
                        {
                            string strRow = Row.ToString();
                            for (Col = 1; Col <= 16; Col++)
                            {
                                string strCol = Col.ToString();
                                InitIndex = (m_nSysDataPageIndex * 80) + ((Row - 1) * 16) + Col - 1;
                                m_ocbDiagTable.ComponentProperty["SystemDataTable.lbl_GrdFlowCol" + strRow + "[" + strCol + "].Caption"] = InitIndex.ToString();
                                // Only page 0 reaches index 79, the last cell of row 5, which
                                // shows the kernel version string instead of a number.
                                if (InitIndex == 79)
                                {
                                    m_ocbDiagTable.ComponentProperty["SystemDataTable.Dis_Col5[16].Caption"] = Ver.Kernel();
                                }
                                else
                                {
                                    // Component names here put the row number in the Dis_Col
                                    // suffix and the column number in brackets.
                                    m_ocbDiagTable.ComponentProperty["SystemDataTable.Dis_Col" + strRow + "[" + strCol + "].Caption"] = SystemData[((Row - 1) * 16) + Col - 1].ToString();
                                }
                            }

                        }
                        break;

                    case 13: //Coord
                        // Coordinate values are refreshed every tick by redrawing the current
                        // page.
                        CoordPage(m_nCoordPageIndex);
                        break;

                    // Memory and version view, filled directly from Mem, Machine and Ver; the
                    // coordinate and global views are the only ones also drawn outside the timer.
                    case 14:
                        //系統記憶體
                        m_ocbDiagTable.ComponentProperty["lbl_PhysicalMemAvail.Caption"] =
                            Mem.GetPhysicalAvailable().ToString();
                        //可用記憶體
                        m_ocbDiagTable.ComponentProperty["lbl_MMIMemAvail.Caption"] =
                                    Math.Min(Mem.GetPhysicalAvailable(),
                                    Mem.GetVirtualAvailable()).ToString();
                        m_ocbDiagTable.ComponentProperty["lbl_CncModel.Caption"] = Machine.CncModel;
                        m_ocbDiagTable.ComponentProperty["lbl_KernelVersion.Caption"] = Ver.Kernel();
                        break;
                }
            }
            catch (Exception oException) //To prevent from program crash.
            {
                ShowMessageBox.Show("Diag Update " + oException.Message);
            }

        }

        /// <summary>
        /// Builds one global variable page of 3 rows by 16: each slot gets a label, an enabled
        /// input bound by InputStorage to "@" plus its variable number, and a number format.
        /// </summary>
        private void GlobalPage(int PageIndex)
        {
            try
            {
                int Row, Col;
                int InitIndex;

                for (Row = 1; Row <= 3; Row++)
                {
                    string strRow = Row.ToString();
                    for (Col = 1; Col <= 16; Col++)
                    {
                        string strCol = Col.ToString();
                        // Slot numbers run from 1, so page 0 covers 1 to 48; for example page 41,
                        // row 3, column 16 gives 1968 + 32 + 16 = 2016.
                        InitIndex = (PageIndex * 48) + ((Row - 1) * 16) + Col;
                        // Slots 1 to 1999 are used as they are; higher slots are shifted into
                        // three further number ranges, for example 2016 + 8000 = 10016, 6096
                        // becomes 60000, and 26096 becomes 100000.
                        if (InitIndex >= 2000 && InitIndex < 6096)
                        {
                            InitIndex = InitIndex + 8000;
                        }
                        else if (InitIndex > 6095 && InitIndex < 26096)
                        {
                            InitIndex = InitIndex + 60000 - 6096;
                        }
                        else if (InitIndex > 26095)
                        {
                            InitIndex = InitIndex + 100000 - 26096;
                        }

                        // Slots whose mapped number reaches 165536 get a blank label, a "@0"
                        // binding and a disabled input.
                        int MaxGlobalIndex = 165536;
                        if (InitIndex < MaxGlobalIndex)
                        {
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.lbl_GrdFlowCol" + strRow + "[" + strCol + "].Caption"] = InitIndex.ToString();
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + strRow + "[" + strCol + "].Enabled"] = "True";
                            
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + strRow + "[" + strCol + "].InputStorage"] = "@" + InitIndex;
                            // Numbers in these three ranges are edited as Long and all others as
                            // Double with five decimals; 10016 from the example above is Long.
                            if ((InitIndex >= 401 && InitIndex <= 655) || (InitIndex >= 10000 && InitIndex <= 14095) || (InitIndex >= 100000 && InitIndex <= 165535))
                            {
                                m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + strRow + "[" + strCol + "].InputFormat"] = "Long";
                            }
                            else
                            {
                                m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + strRow + "[" + strCol + "].InputFormat"] = "Double:5F";   
                            }
                        }
                        else
                        {
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.lbl_GrdFlowCol" + strRow + "[" + strCol + "].Caption"] = "";
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + strRow + "[" + strCol + "].InputStorage"] = "@0";
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + strRow + "[" + strCol + "].Enabled"] = "False";
                        }
                    }
                }
                m_ocbDiagTable.SetFocusFirst();
                // Unregisters and re-registers page update info after the bindings change, the
                // same pair of calls used by On_Hide and On_Show.
                m_ocbDiagTable.UnRegisterPageUpdateInfo();
                m_ocbDiagTable.RegisterPageUpdateInfo();
            }
            catch (Exception oException)
            {
                ShowMessageBox.Show("Global Var " + oException.Message);
            }
        }

        /// <summary>
        /// Fills one coordinate page of 3 by 16 labels from a single 48-value SystemVar dump that
        /// starts at page * 48 + 1, so labels and values line up from 1.
        /// </summary>
        private void CoordPage(int PageIndex)
        {
            try
            {
                int Row, Col;
                int InitIndex;

                object[] CoordVar = OpenCNC.Cnc.SystemVar.Dump(1, (PageIndex * 48) + 1, 48);

                for (Row = 1; Row <= 3; Row++)
                {
                    string strRow = Row.ToString();
                    for (Col = 1; Col <= 16; Col++)
                    {
                        string strCol = Col.ToString();
                        InitIndex = (PageIndex * 48) + ((Row - 1) * 16) + Col;

                        m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_GrdFlowCol" + strRow + "[" + strCol + "].Caption"] = InitIndex.ToString();
                        m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + strRow + "[" + strCol + "].Enabled"] = "True";

                        // Null values show as blank; non-null values in 1000 to 1044 and 1048 to
                        // 1058 are shown as whole numbers, and all others as doubles with five
                        // decimals.
                        if (CoordVar[(Row - 1) * 16 + Col - 1] != null)
                        {
                            if ((InitIndex >= 1000 && InitIndex <= 1044) || (InitIndex >= 1048 && InitIndex <= 1058))
                            {
                                m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + strRow + "[" + strCol + "].Caption"]
                                    = Convert.ToInt32(
                                            (CoordVar[(Row - 1) * 16 + Col - 1])).ToString();
                            }
                            else
                            {
                                m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + strRow + "[" + strCol + "].Caption"]
                                    = Convert.ToDouble(
                                            (CoordVar[(Row - 1) * 16 + Col - 1])).ToString("F5");
                            }
                        }
                        else
                        {
                            m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + strRow + "[" + strCol + "].Caption"] = "";
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                ShowMessageBox.Show("Coord Var. " + oException.Message);
            }
        }

        /// <summary>
        /// Asks for a system data number, clamps it to 0 to 479 (6 pages of 80), and selects its
        /// page; for example 250 / 80 gives page 3, covering 240 to 319.
        /// </summary>
        private void GotoSysData()
        {
            if (InputBox.Show(ResMap.Lookup("MMI::Diagnostic::InputSysDataNo."),
                    ResMap.Lookup("MMI::Diagnostic::GoSysDataNo."), "") == DialogResult.OK)
            {
                try
                {
                    int i = Utility.IntParse(InputBox.InputValue);
                    if (i < 0)
                    {
                        i = 0;
                    }
                    if (i >= 480)
                    {
                        i = 479;
                    }
                    m_nSysDataPageIndex = i / 80;
                }
                catch
                {
                }
            }
        }

        private void SwitchPreScreen(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        private void DoShowPLC_I_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 0;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "I Bits";
            m_szHelpName = "HelpDiagIBits.htm";
            ActivePanel = null;
        }

        private bool m_isIBitPage = true;
        private void DoShowPLC_IO_Bit(object sender, EventArgs e)
        {
            if (m_isIBitPage)
            {
                DoShowPLC_I_Bit(sender, e);
            }
            else
            {
                DoShowPLC_O_Bit(sender, e);
            }
            m_isIBitPage = !m_isIBitPage;
        }

        private void DoShowPLC_O_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 1;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "O Bits";
            m_szHelpName = "HelpDiagOBits.htm";
        }

        private void DoShowPLC_C_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 2;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "C Bits";
            m_szHelpName = "HelpDiagCBits.htm";
        }

        private void DoShowPLC_S_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 3;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "S Bits";
            m_szHelpName = "HelpDiagSBits.htm";
        }

        private void DoShowPLC_A_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 4;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableIOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "A Bits";
            m_szHelpName = "HelpDiagABits.htm";
        }

        private void DoShowPLC_Reg(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 5;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableRegister.xml"), true);
            m_szHelpName = "HelpDiagRBits.htm";
        }

        /// <summary>
        /// Selects the register page that holds the typed number, capped at 65535; for example 1000
        /// / 160 gives page 6, covering 960 to 1119, and 65535 gives the last page, 409.
        /// </summary>
        private void GotoPLCRegVar(object sender, EventArgs e)
        {
            if(InputBox.Show(ResMap.Lookup("MMI::Diagnostic::InputPLCRegNo."),
                ResMap.Lookup("MMI::Diagnostic::GoPLCRegNo."), "") == DialogResult.OK)
            {
                try
                {
                    int InputNum = Utility.IntParse(InputBox.InputValue);
                    int MaxNC_RValue = 65535;
                    if (InputNum > MaxNC_RValue)
                    {
                        InputNum = MaxNC_RValue;
                    }
                    m_nRegisterPageIndex = InputNum / 160;
                }
                catch
                {
                }
                // Focus returns to the table whether or not the input parsed.
                m_ocbDiagTable.Focus();
            }

        }

        private void DoShowPLC_Timer(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 6;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableTimerCounter.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "Timer";
            m_szHelpName = "HelpDiagTimer.htm";
        }

        private void DoShowPLC_Counter(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 7;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableTimerCounter.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "Counter";
            m_szHelpName = "HelpDiagCounter.htm";
        }


        private void DoDisplaySysData(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 11;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableSysData.xml"), true);
            m_szHelpName = "HelpDiagSysData.htm";
        }

        private void DoSysDataGoTo(object sender, EventArgs e)
        {
            GotoSysData();
            m_ocbDiagTable.SetFocusFirst();
            m_ocbDiagTable.Focus();
        }

        /// <summary>
        /// Loads the global table and binds the remembered page straight away, since the timer does
        /// not redraw this view.
        /// </summary>
        private void DoDisplayComVar(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 12;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableGlobal.xml"), true);
            GlobalPage(m_nGlobalPageIndex);
            m_szHelpName = "HelpDiagGlobal.htm";
        }

        /// <summary>
        /// Undoes GlobalPage's shifts to turn a typed variable number into a slot, then shows that
        /// slot's page and focuses its input; numbers between the shown ranges are replaced by
        /// fixed values first.
        /// </summary>
        private void GotoComVar(object sender, EventArgs e)
        {
            if(InputBox.Show(ResMap.Lookup("MMI::Diagnostic::InputComVarNo."),
                ResMap.Lookup("MMI::Diagnostic::GoComVarNo."), "") == DialogResult.OK)
            {
                try
                {
                    int InitIndex, Row, Col;
                    int InputNum = Utility.IntParse(InputBox.InputValue);
                    if ((InputNum > 1999) && (InputNum < 10000))
                    {
                        InputNum = 1999;
                    }
                    else if ((InputNum > 14095) && (InputNum < 60000))
                    {
                        InputNum = 14095;
                    }
                    else if ((InputNum > 79999) && (InputNum < 100000))
                    {
                        InputNum = 79999;
                    }
                    else if ((InputNum >= 10000) && (InputNum < 60000))
                    {
                        InputNum = InputNum - 8000;
                    }
                    else if ((InputNum >= 60000) && (InputNum < 100000))
                    {
                        InputNum = InputNum - 60000 + 6096;
                    }
                    else if (InputNum >= 100000)
                    {
                        InputNum = InputNum - 100000 + 26096;
                    }
                    // Example: 10016 becomes slot 2016, so page 2015 / 48 = 41, and the remainder
                    // 47 gives row 3, column 16, the same cell GlobalPage labels 10016.
                    m_nGlobalPageIndex = (int)((InputNum - 1) / 48);
                    GlobalPage(m_nGlobalPageIndex);
                    InitIndex = (int)(((InputNum - 1) % 48) + 1);
                    Row = (int)(((InitIndex - 1) / 16) + 1);
                    Col = (int)(((InitIndex - 1) % 16) + 1);
                    m_ocbDiagTable.SetFocusTo("GlobalDataTable.Inp_Col" + Row + "[" + Col + "]");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shows the coordinate table for the remembered page and focuses its first cell.
        /// </summary>
        private void DoDisplayCoordVar(object sender, EventArgs e)
        {
            m_nDiag_DataType = 13;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableCoord.xml"), true);
            CoordPage(m_nCoordPageIndex);
            m_ocbDiagTable.SetFocusFirst();
            m_szHelpName = "HelpDiagCoord.htm";
        }

        private void GotoCoordVar(object sender, EventArgs e)
        {
            if(InputBox.Show(ResMap.Lookup("MMI::Diagnostic::InputCoordVarNo."),
                ResMap.Lookup("MMI::Diagnostic::GoCoordVarNo."), "") == DialogResult.OK)
            {
                try
                {
                    int InitIndex, Row, Col;
                    int InputNum = Utility.IntParse(InputBox.InputValue);
                    // Page and cell come straight from the typed number; for example 1010 gives
                    // page 1009 / 48 = 21 and remainder 1, so row 1, column 2.
                    m_nCoordPageIndex = (int)((InputNum - 1) / 48);

                    CoordPage(m_nCoordPageIndex);

                    InitIndex = (int)(((InputNum - 1) % 48) + 1);
                    Row = (int)(((InitIndex - 1) / 16) + 1);
                    Col = (int)(((InitIndex - 1) % 16) + 1);

                    m_ocbDiagTable.SetFocusTo("CoordDataTable.lbl_Col" + Row + "[" + Col + "]");
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Type 14 makes UpdateDiagData fill the memory, model and kernel version labels.
        /// </summary>
        private void DoShowFastSysData(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 14;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(
                "\\Common\\AppData\\TableFastSysData.xml"), true);
            m_szHelpName = "HelpDiagFastSysData.htm";
        }

        /// <summary>
        /// Loads the axis data page and its help name; m_nDiag_DataType is not changed here.
        /// </summary>
        private void DoShowFastAxiesData(object sender, EventArgs e)
        {
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(
                "\\Common\\AppData\\TableFastAxiesData.xml"), true);
            m_szHelpName = "HelpDiagFastAxiesData.htm";
        }

        #endregion
    }
}
