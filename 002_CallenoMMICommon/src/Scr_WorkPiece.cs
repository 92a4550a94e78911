/*
 * Shows and edits the controller's workpiece coordinate frames as a grid inside one browser
 * control, with rows for the external shift, each numbered frame and, when enabled, a handwheel
 * (MPG) shift row. On_Init reads the row and frame counts and builds the axis-slot tables in
 * SelectionAxis. UpdateLayout and UpdateWorkPieceData then map the current page and coordinate
 * page onto the TableTop/TableBottom cells, and a 300 ms timer keeps the values current while the
 * screen is shown. Focus changes record which row and axis are being edited. Every write path
 * (direct edit, popup modify, latch/teach actions, clear) resolves that selection through
 * GetCurWorkPieceIndexAndOffset and GetCurWorkpieceFrame, checks Checkauthority, and writes to
 * Cnc.WorkpieceFrame or, for the MPG row, to per-axis system variables.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_WorkPiece : ScreenBase
    {
        /// <summary>
        /// Number of axis columns shown at once; the axis slots are paged through in groups of this
        /// size by m_nCoordPageNo.
        /// </summary>
        private const int m_nMaxCoordCount = 5;
        private OB_Extension m_obeWorkPiece;
        private Timer m_tmr300ms;
        private int m_nCoordPageNo;
        /// <summary>
        /// Count of axis-column pages; SelectionAxis recomputes it from the visible axes, so this
        /// initial value only holds until On_Init runs.
        /// </summary>
        private int m_nCoordPageNumber = 4;

        /// <summary>
        /// Current workpiece page; On_KeyDown wraps it between 0 and m_nWorkPiecePage - 1.
        /// </summary>
        private int m_nPageNo;
        /// <summary>
        /// Row within the page of the focused input, parsed from its component name; bottom-table
        /// names already carry row + m_nWorkPieceLineCount, so this is 0..(rows per page - 1).
        /// </summary>
        private int m_nPieceNo;
        /// <summary>
        /// 1-based axis slot of the focused input, including the coordinate-page offset; it indexes
        /// m_nAxisNumberWorkpiece after subtracting 1.
        /// </summary>
        private int m_nAxisNo;
        private string m_szInputFieldName;
        /// <summary>
        /// Default frame count; On_Init replaces it from workpiece.xml and falls back to 32 if
        /// reading fails.
        /// </summary>
        private int m_nMaxWorkPieceNum = Machine.CncWorkPieceNum;
        private int m_nWorkPieceLineCount = 3;
        /// <summary>
        /// Rows per page (top plus bottom table), set in On_Init as twice m_nWorkPieceLineCount.
        /// </summary>
        private int m_nWorkPiecePageCount;
        /// <summary>
        /// Total number of workpiece pages, used as the wrap limit for Page Up/Page Down.
        /// </summary>
        private int m_nWorkPiecePage;
        // MPG平移座標系號碼
        private const int m_nMPGShiftPageNo = 0;
        /// <summary>
        /// Row, within page 0, that holds the MPG shift; with the default three rows per table,
        /// this is the first bottom-table row.
        /// </summary>
        private const int m_nMPGShiftWorkPieceNo = 3;
        /// <summary>
        /// Controller axis index of the focused column, taken from m_nAxisNumberWorkpiece; every
        /// write path uses it as the index into Origin and the system variables.
        /// </summary>
        private int m_nAxisNumberNow;
        /// <summary>
        /// Selects the branch in sncLatchMachCord: 0, 1 and 2 for the three latch actions, 9 for
        /// incremental input and 10 for teach.
        /// </summary>
        int m_nSettingType = 1;


        /// <summary>
        /// Per-slot tables filled by SelectionAxis: visible axes are packed from slot 0 and hidden
        /// second axes follow them, with m_nAxisNumberWorkpiece holding each slot's controller axis
        /// index.
        /// </summary>
        string[] m_szAxisNameWorkpiece = new string[16];
        int[] m_nAxisNumberWorkpiece = new int[16];
        bool[] m_bHiddenAxis = new bool[16];

        public Scr_WorkPiece()
        {
            // Runs from the constructor, so the action table and the client size exist before
            // On_Init builds the browser control.
            CreateScreen();
        }

        /// <summary>
        /// Do nothing when initialization after ok
        /// </summary>
        public override void On_Init()
        {
            // On_Init may be called again after the first load; the browser, timer and event
            // handlers are created only once.
            if (isLoaded)
            {
                return;
            }
            m_obeWorkPiece = new OB_Extension();
            m_tmr300ms = new Timer();
            AddBrowserControlIntoScreen(m_obeWorkPiece);
            m_obeWorkPiece.HStretch = Tools.ReLayout.HStretch;
            m_obeWorkPiece.VStretch = Tools.ReLayout.VStretch;
            m_obeWorkPiece.Location = new Point(0, 0);
            m_obeWorkPiece.Size = new Size(Width, Height);
            m_obeWorkPiece.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_obeWorkPiece_OnRequestEdit);
            m_obeWorkPiece.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_obeWorkPiece_OnFocusChanged);
            m_obeWorkPiece.RefreshEnabled = false;
            m_obeWorkPiece.BringToFront();

            // The timer starts disabled; On_Show and On_Hide switch it so that refreshes happen
            // only while the screen is visible.
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(m_tmr_300ms_Tick);

            try
            {
                // An empty attribute keeps the existing default; only an exception resets both
                // values to 32 and 3.
                string count = CustomApi.GetXmlAttributeValue(Paths.Res.RePath("\\Common\\AppData\\workpiece.xml"), "Screen", "WorkPieceNumber");
                if (count.Length != 0)
                {
                    m_nMaxWorkPieceNum = Utility.FastIntParse(count);
                }

                count = CustomApi.GetXmlAttributeValue(Paths.Res.RePath("\\Common\\AppData\\workpiece.xml"), "Screen", "RowCount");
                if (count.Length != 0)
                {
                    m_nWorkPieceLineCount = Utility.FastIntParse(count);
                }
            }
            catch
            {
                m_nMaxWorkPieceNum = 32;
                m_nWorkPieceLineCount = 3;
            }

            // Each page holds a top and a bottom table of m_nWorkPieceLineCount rows each.
            // Example: 32 frames plus the external and handwheel shift rows with 3 rows give 6
            // rows per page and Ceiling(34 / 6) = 6 pages.
            m_nWorkPiecePageCount = m_nWorkPieceLineCount * 2;
            m_nWorkPiecePage = (int)Math.Ceiling((m_nMaxWorkPieceNum + 1 + (Machine.MPGShiftUsable ? 1 : 0)) / (double)m_nWorkPiecePageCount);

            // The page must be loaded before the ComponentProperty writes below, which address
            // components by name.
            m_obeWorkPiece.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\WorkPiece.xml"), true);

            m_nPageNo = 0;
            m_nPieceNo = 0;
            m_nAxisNo = 0;
            m_nCoordPageNo = 0;

            // SelectionAxis must run before UpdateLayout because that method reads m_bHiddenAxis
            // and relies on m_nCoordPageNumber having been recomputed.
            SelectionAxis();

            // Blanks the five axis-name captions in every top and bottom row; UpdateWorkPieceData
            // later fills only the captions of visible slots.
            for (int nRowNo = 0; nRowNo < m_nWorkPieceLineCount; nRowNo++)
            {
                m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + nRowNo + "[1].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + nRowNo + "[2].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + nRowNo + "[3].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + nRowNo + "[4].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + nRowNo + "[5].Caption"] = "";
                int Temp = nRowNo + m_nWorkPieceLineCount;
                m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + Temp + "[1].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + Temp + "[2].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + Temp + "[3].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + Temp + "[4].Caption"] = "";
                m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + Temp + "[5].Caption"] = "";
            }

            UpdateLayout();
        }

        public override void On_Show()
        {
            m_obeWorkPiece.RegisterPageUpdateInfo();

            m_tmr300ms.Enabled = true;

            // The WorkpieceNextPage function key is enabled in all four menu variants only when
            // the visible axes need more than one column page.
            if (m_nCoordPageNumber > 1)
            {
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord", "WorkpieceNextPage", "true"));
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord_Lathe", "WorkpieceNextPage", "true"));
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord_Mill", "WorkpieceNextPage", "true"));
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord_Mill_Next", "WorkpieceNextPage", "true"));

            }
            else
            {
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord", "WorkpieceNextPage", "false"));
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord_Lathe", "WorkpieceNextPage", "false"));
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord_Mill", "WorkpieceNextPage", "false"));
                RaiseChangeFenuButton(this, new ScreenBase.FenuEventArgs("MenuWorkPieceCord_Mill_Next", "WorkpieceNextPage", "false"));
            }

            // Data is filled before refresh is turned on at the end, so the first repaint already
            // shows current values.
            UpdateWorkPieceData(m_nPageNo);
            m_obeWorkPiece.Focus();

            m_obeWorkPiece.UpdateCoordData(true);
            
            m_obeWorkPiece.RefreshEnabled = true;
        }

        public override void On_Hide(object sender,ActionEventArgs e)
        {
            m_obeWorkPiece.UnRegisterPageUpdateInfo();

            m_tmr300ms.Enabled = false;
            m_obeWorkPiece.UpdateCoordData(false);
            m_obeWorkPiece.RefreshEnabled = false;
        }


        /// <summary>
        /// Handle keyboard input
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // The key checks are separate ifs, not else-ifs, so each key is tested on its own.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs("HelpWorkPiece.htm", ""));
            }
            // Page Down advances and wraps to page 0 after the last page; Page Up below wraps from
            // 0 to the last page. UpdateLayout runs first so that rows beyond the frame count are
            // hidden before values are written.
            if (e.KeyCode == Keys.Next)
            {
                m_nPageNo++;
                if (m_nPageNo >= m_nWorkPiecePage)
                {
                    m_nPageNo = 0;
                }
                UpdateLayout();
                UpdateWorkPieceData(m_nPageNo);
            }
            if (e.KeyCode == Keys.Prior)
            {
                m_nPageNo--;
                if (m_nPageNo < 0)
                {
                    m_nPageNo = m_nWorkPiecePage - 1;
                }
                UpdateLayout();
                UpdateWorkPieceData(m_nPageNo);
            }

        }

        public override void SetChildFocus()
        {
            m_obeWorkPiece.Focus();
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                // Only the popup-input completion is handled, and only when it comes from a
                // Scr_PopupInput; all other actions are ignored.
                case "ScrPopupInputModifyFinish":
                    {
                        if (sender is Scr_PopupInput)
                        {
                            DoScrPopupInputModifyFinish(sender as Scr_PopupInput);
                        }
                    }
                    return;
            }
        }

        public override void ReadInputLine(string Value)
        {
            InputLineValue = Value;
            try
            {
                Convert.ToDouble(InputLineValue);
            }
            catch
            {
                InputLineValue = "";
            }
        }

        public void PutHint(object sender, ScreenBase.HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rc = GetClientRect();

            // A resize can arrive from the ClientSize set in CreateScreen, before On_Init has
            // created the browser, hence the null check.
            if (m_obeWorkPiece != null)
            {
                m_obeWorkPiece.Location = new Point(rc.X, rc.Y);
                m_obeWorkPiece.Size = new Size(rc.Width, rc.Height);
            }

            base.OnResize(e);
        }

        private void CreateScreen()
        {
            ClientSize = Tools.ReLayout.Size(724, 410);
            ScreenName = "Scr_WorkPiece";

            // Maps the action names used by menus and function keys to the handlers below; the
            // five check actions only set m_nSettingType and go through ShowMessage.
            AddAction("ShowMenuWorkPieceCord", new DoActionHandler(SwitchWorkpieceScreen));
            AddAction("ShowMenuWorkPieceCordWithoutFenu", new DoActionHandler(ShowMenuWorkPieceCordWithoutFenu));
            AddAction("LatchMachCordCheck", new DoActionHandler(LatchMachCordCheck));
            AddAction("LatchRelCordCheck", new DoActionHandler(LatchRelCordCheck));
            AddAction("LatchAuxCordCheck", new DoActionHandler(LatchAuxCordCheck));
            AddAction("CoordIncInputCheck", new DoActionHandler(CoordIncInputCheck));
            AddAction("MachCoordTeachCheck", new DoActionHandler(MachCoordTeachCheck));
            AddAction("DoSwitchNextWorkpiecePage", new DoActionHandler(DoSwitchNextWorkpiecePage));
            AddAction("ClearCurrentWorkPieceTable", new DoActionHandler(ClearCurrentWorkPieceTable));
        }

        private void m_tmr_300ms_Tick(object sender, EventArgs e)
        {
            // Refreshes the whole current page, then rewrites the MPG row from the system
            // variables; UpdateMPGShiftWorkPieceData does nothing unless page 0 is shown.
            UpdateWorkPieceData(m_nPageNo);
            if (Machine.MPGShiftUsable)
            {
                UpdateMPGShiftWorkPieceData(m_nPageNo, m_nMPGShiftPageNo, m_nMPGShiftWorkPieceNo);
            }
        }

        private void SwitchWorkpieceScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void ShowMenuWorkPieceCordWithoutFenu(object sender, EventArgs e)
        {
            // Switches to this screen and then changes the function-key menu through
            // ChangeFenuDependOnType with the "Offset" type.
            RaiseSwitchScreen();
            CustomApi.ChangeFenuDependOnType("Offset", 1);
        }

        private void LatchMachCordCheck(object sender, EventArgs e)
        {
            // Each latch or check handler only records its mode and delegates confirmation and the
            // write to ShowMessage and sncLatchMachCord.
            m_nSettingType = 0;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetMachCoord"), ResMap.Lookup("MMI::Machine::Title"));

        }
        private void LatchRelCordCheck(object sender, EventArgs e)
        {
            m_nSettingType = 1;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetRelCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }
        private void LatchAuxCordCheck(object sender, EventArgs e)
        {
            m_nSettingType = 2;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetAuxCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void CoordIncInputCheck(object sender, EventArgs e)
        {
            m_nSettingType = 9;
            ShowMessage(ResMap.Lookup("MMI::Machine::CoordIncInput"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void MachCoordTeachCheck(object sender, EventArgs e)
        {
            m_nSettingType = 10;
            ShowMessage(ResMap.Lookup("MMI::Machine::MachCoordTeach"), ResMap.Lookup("MMI::Machine::Title"));
        }

        private void DoSwitchNextWorkpiecePage(object sender, EventArgs e)
        {
            // The field name is saved first because the calls below can change focus and with it
            // m_szInputFieldName.
            string fieldName = m_szInputFieldName;

            m_obeWorkPiece.CoordBoxPageDown();

            // Steps through the axis-column pages and wraps to the first after m_nCoordPageNumber
            // - 1.
            m_nCoordPageNo++;
            if (m_nCoordPageNo >= m_nCoordPageNumber)
            {
                m_nCoordPageNo = 0;
            }
            UpdateLayout();
            UpdateWorkPieceData(m_nPageNo);
            // Re-runs the focus handler with the saved name so that m_nAxisNo and m_nAxisNumberNow
            // match the new column page. Example: column [2] on page 0 is slot 2; after paging it
            // becomes slot 7.
            m_obeWorkPiece_OnFocusChanged(this, new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs(fieldName, m_obeWorkPiece.PageName));
            m_obeWorkPiece.SetFocusTo(fieldName);

        }

        private void FenuLinkChange(object sender, ScreenBase.HintEventArgs e)
        {
            RaiseChangeFenu(this, e);
        }

        private void ShowMessage(string Prompt, string Title)
        {
            // Validates the selected row before asking for confirmation; focus is returned to the
            // browser on every exit.
            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);

            // Index 3 is the MPG shift row when that feature is usable; the latch and teach
            // actions are refused there with a message.
            if (nPageNo == 3 && Machine.MPGShiftUsable)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::MPGTeachMsg"), ResMap.Lookup("MMI::Machine::Title"), Frm_MMIMessageBox.InputButton.OK);
                m_obeWorkPiece.Focus();
                return;
            }

            if (!Checkauthority(nPageNo))
            {
                m_obeWorkPiece.Focus();
                return;
            }

            // Only a Yes answer runs the write; a No or a closed dialog leaves the frame
            // unchanged.
            if (ShowMessageBox.Show(Prompt, Title, Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
            {
                sncLatchMachCord(m_nSettingType);
            }

            m_obeWorkPiece.Focus();
        }

        private void m_obeWorkPiece_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            try
            {
                m_szInputFieldName = e.ComponentName;
                string nowComponentName = e.ComponentName;
                // Field names look like "TableBottom.Inp_Axis_4[2]": the number after "Inp_Axis_"
                // is the row and the number in brackets is the 1-based column.
                int indexOfInp = nowComponentName.IndexOf("Inp_Axis_");
                int indexOfLBracket = nowComponentName.IndexOf("[");
                int indexOfRBracket = nowComponentName.IndexOf("]");

                string pageNum = nowComponentName.Substring(indexOfInp + 9, (indexOfLBracket - indexOfInp - 9));
                string axisNum = nowComponentName.Substring(indexOfLBracket + 1, (indexOfRBracket - indexOfLBracket - 1));

                m_nPieceNo = Utility.FastIntParse(pageNum);
                // Example: on column page 1, "TableTop.Inp_Axis_1[2]" gives m_nPieceNo 1 and
                // m_nAxisNo 2 + 1*5 = 7, so m_nAxisNumberNow becomes m_nAxisNumberWorkpiece[6].
                m_nAxisNo = Utility.FastIntParse(axisNum) + m_nCoordPageNo * m_nMaxCoordCount;//確認編輯座標軸是哪一軸，從第幾行進來+座標頁*每頁座標數目
                m_nAxisNumberNow = m_nAxisNumberWorkpiece[m_nAxisNo - 1];

            }
            catch
            {
            }
        }

        private void SelectionAxis()
        {
            int nAxisNumber;

            // All 16 slots start hidden and unnamed; only axes accepted below are made visible.
            for (nAxisNumber = 0; nAxisNumber < 16; nAxisNumber++)
            {
                m_szAxisNameWorkpiece[nAxisNumber] = "";
                m_bHiddenAxis[nAxisNumber] = true;
            }

            string szAxisName = "";
            int nAxesNum = 0;
            int i;
            string[] hiddenSecondAxisName = new string[16];
            int[] hiddenSecondAxisNumber = new int[16];
            int nHiddenAxisNum = 0;

            // Accepts controller axes with AxisCorrespond above 0 and a name code from 100 to 999.
            // Codes from 10100 to 10999 are accepted with 10000 subtracted, but they are kept
            // aside as hidden second axes.
            for (i = 0; i < 16; i++)
            {
                bool hiddenSecondAxis = false;
                int nAxName = Machine.Param.AxisName[i]; 

                if (Machine.Param.AxisCorrespond[i] > 0)
                {
                    if (nAxName >= 10100 && nAxName <= 10999)
                    {
                        hiddenSecondAxis = true;
                        nAxName -= 10000;
                    }

                    if (nAxName >= 100 && nAxName <= 999)
                    {
                        szAxisName = Machine.Axis.GetName(i);
                        if (hiddenSecondAxis)
                        {
                            hiddenSecondAxisName[nHiddenAxisNum] = szAxisName;
                            hiddenSecondAxisNumber[nHiddenAxisNum] = i;
                            nHiddenAxisNum++;
                        }
                        else
                        {
                            m_bHiddenAxis[nAxesNum] = false;
                            m_szAxisNameWorkpiece[nAxesNum] = szAxisName;
                            m_nAxisNumberWorkpiece[nAxesNum] = i;
                            nAxesNum++;
                        }
                    }
                }
            }

            // Column pages are computed from the visible axes only, before hidden ones are
            // appended. Example: 7 visible axes give 6/5 + 1 = 2 pages; 0 visible axes give 0 + 1
            // = 1 page.
            m_nCoordPageNumber = (nAxesNum - 1) / m_nMaxCoordCount + 1;

            // Hidden second axes occupy the slots after the visible ones but keep m_bHiddenAxis
            // true, so their cells are never shown.
            for (int nHiddenIndex = 0; nHiddenIndex < nHiddenAxisNum; nHiddenIndex++)
            {
                m_bHiddenAxis[nAxesNum] = true;
                m_szAxisNameWorkpiece[nAxesNum] = hiddenSecondAxisName[nHiddenIndex];
                m_nAxisNumberWorkpiece[nAxesNum] = hiddenSecondAxisNumber[nHiddenIndex];
                nAxesNum++;
            }

        }

        /// <summary>
        /// Update workpiece data between page and page
        /// </summary>
        private void UpdateLayout()
        {
            int Index;
            int nPieceNoOffset;
            // For each top row and its partner bottom row (row + m_nWorkPieceLineCount), columns
            // 1..5 show slots m_nCoordPageNo*5+1 to m_nCoordPageNo*5+5; slots past 16 or marked
            // hidden are made invisible.
            for (int nRowNo = 0; nRowNo < m_nWorkPieceLineCount; nRowNo++)
            {
                nPieceNoOffset = 0;
                string szRowNo = nRowNo.ToString();
                string ColumnNo; string szGroupY;
                int CoordPageNo;
                string nCoordPageNo;

                for (CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                {
                    int nColumnNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount);
                    ColumnNo = nColumnNo.ToString();

                    if (CoordPageNo <= 16)
                    {
                        if (!m_bHiddenAxis[CoordPageNo - 1])
                        {
                            m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + szRowNo + "[" + ColumnNo + "].Visible"] = "true";
                            m_obeWorkPiece.ComponentProperty["TableTop.Inp_Axis_" + szRowNo + "[" + ColumnNo + "].Visible"] = "true";
                        }
                        else
                        {

                            m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + szRowNo + "[" + ColumnNo + "].Visible"] = "false";
                            m_obeWorkPiece.ComponentProperty["TableTop.Inp_Axis_" + szRowNo + "[" + ColumnNo + "].Visible"] = "false";
                        }
                    }
                    else
                    {
                        m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + szRowNo + "[" + ColumnNo + "].Visible"] = "false";
                        m_obeWorkPiece.ComponentProperty["TableTop.Inp_Axis_" + szRowNo + "[" + ColumnNo + "].Visible"] = "false";
                    }
                }

                Index = nRowNo + m_nWorkPieceLineCount;
                szGroupY = Index.ToString();

                for (CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                {
                    int nColumnNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount);
                    nCoordPageNo = nColumnNo.ToString();

                    if (CoordPageNo <= 16)
                    {
                        if (!m_bHiddenAxis[CoordPageNo - 1])
                        {
                            m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + szGroupY + "[" + nCoordPageNo + "].Visible"] = "true";
                            m_obeWorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + szGroupY + "[" + nCoordPageNo + "].Visible"] = "true";
                        }
                        else
                        {
                            m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + szGroupY + "[" + nCoordPageNo + "].Visible"] = "false";
                            m_obeWorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + szGroupY + "[" + nCoordPageNo + "].Visible"] = "false";
                        }
                    }
                    else
                    {
                        m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + szGroupY + "[" + nCoordPageNo + "].Visible"] = "false";
                        m_obeWorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + szGroupY + "[" + nCoordPageNo + "].Visible"] = "false";
                    }
                }

                // Global row index of this top row. With MPG usable, rows after index 2 are
                // shifted by one because index 3 is the MPG row and not a frame.
                int nPageOfTheRow = m_nPageNo * m_nWorkPiecePageCount + nRowNo;

                if (nPageOfTheRow > 2 && Machine.MPGShiftUsable)
                {
                    nPieceNoOffset = 1;
                }

                // Hides whole rows whose frame number would exceed m_nMaxWorkPieceNum, for example
                // the unused rows on the last page.
                if (nPageOfTheRow - nPieceNoOffset > m_nMaxWorkPieceNum)
                {
                    for (CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                    {
                        nCoordPageNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                        m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + szRowNo + "[" + nCoordPageNo + "].Visible"] = "false";
                        m_obeWorkPiece.ComponentProperty["TableTop.Inp_Axis_" + szRowNo + "[" + nCoordPageNo + "].Visible"] = "false";
                    }
                }

                Index = nRowNo + m_nWorkPieceLineCount;
                szGroupY = Index.ToString();

                nPageOfTheRow  = m_nPageNo * m_nWorkPiecePageCount + Index;

                // The bottom row reuses the offset computed for its top partner; the bottom row's
                // index is always larger, so the offset is 1 whenever the top row's is.
                if (nPageOfTheRow - nPieceNoOffset > m_nMaxWorkPieceNum)
                {
                    string szBottomPageNo;

                    for (int nPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; nPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; nPageNo++)
                    {
                        int nColumnNo = (nPageNo - m_nCoordPageNo * m_nMaxCoordCount);
                        szBottomPageNo = nColumnNo.ToString();
                        m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + szGroupY + "[" + szBottomPageNo + "].Visible"] = "false";
                        m_obeWorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + szGroupY + "[" + szBottomPageNo + "].Visible"] = "false";
                    }

                }

            }

        }

        private void UpdateWorkPieceData(int nPageNo)
        {
            string szTitle = "";
            for (int nRowNo = 0; nRowNo < m_nWorkPiecePageCount; nRowNo++)
            {
                int nPieceNoOffset = 0, nWorkPieceNo, nIndex;
                
                string szRowNo = nRowNo.ToString();
                // The index starts at 53 so that titles can be built from it. Example with MPG
                // usable on page 0: row 4 gives index 57, an offset of 1, frame 3, and the title
                // "G54P3(G56)".
                nIndex = 53 + nPageNo * m_nWorkPieceLineCount * 2 + nRowNo;

                // The external shift (index 53) and MPG shift (index 56) titles are preset here; a
                // non-empty G54P resource text for the frame number replaces any title.
                if (nIndex == 53)
                {
                    szTitle = ResMap.Lookup("MMI::Machine::ExternalShift");
                }
                else if (nIndex == 56 && Machine.MPGShiftUsable)
                {
                    szTitle = ResMap.Lookup("MMI::Machine::MPGShift");
                }

                if (nIndex > 55 && Machine.MPGShiftUsable)
                {
                    nPieceNoOffset = 1;
                }

                nWorkPieceNo = nIndex - 53 - nPieceNoOffset;

                // Without a resource text, a title is built from the index range: 54-55 give
                // G54/G55, the next four give G56-G59, then G59.1-G59.9, then plain G54Pn. Each
                // range beyond 55 moves up by one when the MPG row is present.
                if (ResMap.Lookup("MMI::Machine::G54P" + nWorkPieceNo).Length == 0)
                {
                    if (nIndex >= 54 && nIndex <= 55)
                    {
                        szTitle = "G54P" + nWorkPieceNo + "(G" + nIndex + ")";
                    }
                    if (nIndex >= 56 + nPieceNoOffset && nIndex <= 59 + nPieceNoOffset)
                    {
                        szTitle = "G54P" + nWorkPieceNo + "(G" + (nIndex - nPieceNoOffset) + ")";
                    }
                    if (nIndex >= 60 + nPieceNoOffset && nIndex <= 68 + nPieceNoOffset)
                    {
                        int ExNo = nIndex - 59 - nPieceNoOffset;
                        szTitle = "G54P" + nWorkPieceNo + "(G59." + ExNo + ")";
                    }
                    if (nIndex >= 69 + nPieceNoOffset && nIndex <= 153 + nPieceNoOffset)
                    {
                        szTitle = "G54P" + nWorkPieceNo;
                    }
                }
                else
                {
                    szTitle = ResMap.Lookup("MMI::Machine::G54P" + nWorkPieceNo);
                }

                m_obeWorkPiece.ComponentProperty["lbl_Title_" + szRowNo + ".Caption"] = szTitle;

                // Rows beyond the last frame get an empty title and no values. Example with 32
                // frames and MPG usable: global row 33 is frame 32 and shown, while row 34 is
                // skipped.
                if (nPageNo * m_nWorkPieceLineCount * 2 + nRowNo - nPieceNoOffset > m_nMaxWorkPieceNum)
                {
                    m_obeWorkPiece.ComponentProperty["lbl_Title_" + szRowNo + ".Caption"] = "";
                    continue;
                }

                int CoordPageNo;
                string nCoordPageNo;
                Calleno.OpenCNC.TWorkpieceFrame workpieceframe;

                if (nIndex == 53)
                {
                    // The external shift row reads frame 0; the MPG row builds a frame from the 16
                    // system variables starting at 1881, keeping only axes whose AxesGroupOfAxis
                    // is 1 and zeroing the rest.
                    workpieceframe = Cnc.WorkpieceFrame[0];
                }
                else if (nIndex == 56 && Machine.MPGShiftUsable)
                {
                    workpieceframe = new Calleno.OpenCNC.TWorkpieceFrame();
                    object[] RPara = Cnc.SystemVar.Dump(1, 1881, 16);
                    for (int n = 0; n < 16; n++)
                    {
                        if (Machine.Param.AxesGroupOfAxis[n] == 1)
                        {
                            workpieceframe.Origin[n] = Convert.ToDouble(RPara[n]);
                        }
                        else
                        {
                            workpieceframe.Origin[n] = 0.0;
                        }
                    }
                }
                else
                {
                    workpieceframe = Cnc.WorkpieceFrame[nPageNo * m_nWorkPieceLineCount * 2 + nRowNo - nPieceNoOffset];
                }

                // Rows below m_nWorkPieceLineCount belong to TableTop and the rest to TableBottom;
                // each cell shows Origin of the slot's controller axis to five decimals.
                if (nRowNo < m_nWorkPieceLineCount)
                {
                    for (CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                    {
                        int nColumnNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount);
                        nCoordPageNo = nColumnNo.ToString();

                        if (CoordPageNo <= 16 && !m_bHiddenAxis[CoordPageNo - 1])
                        {
                            m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + szRowNo + "[" + nCoordPageNo + "].Caption"] = m_szAxisNameWorkpiece[CoordPageNo - 1].ToString();
                            int nAxisNo = m_nAxisNumberWorkpiece[CoordPageNo - 1];
                            m_obeWorkPiece.ComponentProperty["TableTop.Inp_Axis_" + szRowNo + "[" + nCoordPageNo + "].Value"] = workpieceframe.Origin[nAxisNo].ToString("0.00000");

                        }
                    }
                }
                else
                {
                    for (CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                    {
                        nCoordPageNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount).ToString();

                        if (CoordPageNo <= 16 && !m_bHiddenAxis[CoordPageNo - 1])
                        {
                            m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + szRowNo + "[" + nCoordPageNo + "].Caption"] = m_szAxisNameWorkpiece[CoordPageNo - 1].ToString();
                            int nAxisNo = m_nAxisNumberWorkpiece[CoordPageNo - 1];
                            m_obeWorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + szRowNo + "[" + nCoordPageNo + "].Value"] = workpieceframe.Origin[nAxisNo].ToString("0.00000");
                        }
                    }
                }
            }
        }

        /// <summary>
        ///   處理MPG動態平移不在軸可見欄位中的資料處理
        /// </summary>
        /// <param name="nPageNo"> 該MPG平移資料所在整體工件座標的頁數</param>
        /// <param name="nMPGShiftPageNo">該MPG平移資料所在整體工件座標稽位於此編輯頁面的第幾頁顯示 (如nPageNo==nMPGShiftPageNo)</param>
        /// <param name="nMPGShiftWorkPieceNo">該MPG平移資料所在整體工件座標稽位於此編輯頁面中第幾筆資料(如nRowNo==nMPGShiftWorkPieceNo)</param>
        private void UpdateMPGShiftWorkPieceData(int nPageNo, int nMPGShiftPageNo, int nMPGShiftWorkPieceNo)
        {
            // Only page 0 contains the MPG row, so other pages are left alone.
            if (nPageNo != nMPGShiftPageNo)
            {
                return;
            }


            Calleno.OpenCNC.TWorkpieceFrame workpieceframe = new Calleno.OpenCNC.TWorkpieceFrame();

            for (int n = 0; n < 16; n++)
            {
                if (Machine.Param.AxesGroupOfAxis[n] == 1)
                {
                    // Reads each system variable on its own, with the same group-1 filter used in
                    // UpdateWorkPieceData.
                    workpieceframe.Origin[n] = Convert.ToDouble(Cnc.SystemVar[1, 1881 + n]);
                }
                else
                {
                    workpieceframe.Origin[n] = 0.0;
                }
            }


            string szCoord = nMPGShiftWorkPieceNo.ToString();

            // The given row picks the table the same way as UpdateWorkPieceData: below the row
            // count is TableTop, otherwise TableBottom with the same row number.
            if (nMPGShiftWorkPieceNo < m_nWorkPieceLineCount)
            {
                for (int CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                {
                    string nCoordPageNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount).ToString();

                    if (CoordPageNo <= 16 && !m_bHiddenAxis[CoordPageNo - 1])
                    {
                        m_obeWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + szCoord + "[" + nCoordPageNo + "].Caption"] = m_szAxisNameWorkpiece[CoordPageNo - 1].ToString();
                        int nAxisNo = m_nAxisNumberWorkpiece[CoordPageNo - 1];
                        m_obeWorkPiece.ComponentProperty["TableTop.Inp_Axis_" + szCoord + "[" + nCoordPageNo + "].Value"] = workpieceframe.Origin[nAxisNo].ToString("0.00000");
                    }
                }
            }
            else
            {
                for (int CoordPageNo = m_nCoordPageNo * m_nMaxCoordCount + 1; CoordPageNo <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; CoordPageNo++)
                {
                    string nCoordPageNo = (CoordPageNo - m_nCoordPageNo * m_nMaxCoordCount).ToString();

                    if (CoordPageNo <= 16 && !m_bHiddenAxis[CoordPageNo - 1])
                    {
                        m_obeWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + szCoord + "[" + nCoordPageNo + "].Caption"] = m_szAxisNameWorkpiece[CoordPageNo - 1].ToString();
                        int nAxisNo = m_nAxisNumberWorkpiece[CoordPageNo - 1];
                        m_obeWorkPiece.ComponentProperty["TableBottom.Inp_Axis_" + szCoord + "[" + nCoordPageNo + "].Value"] = workpieceframe.Origin[nAxisNo].ToString("0.00000");
                    }
                }
            }

             
        }

        private void sncLatchMachCord(int AutoSetMode)
        {
            try
            {
                TWorkpieceFrame workpieceframe;
                int nPageNo = 0, nOffset = 0;
                // Works on a copy of the selected frame from GetCurWorkpieceFrame and writes it
                // back only at the end, on the current axis m_nAxisNumberNow.
                GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);

                workpieceframe = GetCurWorkpieceFrame(nPageNo, nOffset);


                switch (AutoSetMode)
                {
                    case 0:
                        // Modes 0 and 1 take an integer controller state value for the axis and
                        // scale it by 10 to the power of another state value. Example: 123456 with
                        // exponent 3 becomes 123.456.
                        workpieceframe.Origin[m_nAxisNumberNow] = ((double)Cnc.State[101 + m_nAxisNumberNow] / Math.Pow(10, Cnc.State[261 + m_nAxisNumberNow]));
                        break;
                    case 1:
                        workpieceframe.Origin[m_nAxisNumberNow] = ((double)Cnc.State[141 + m_nAxisNumberNow] / Math.Pow(10, Cnc.State[261 + m_nAxisNumberNow]));
                        break;
                    case 2:
                        double multiple = 0.001;
                        // Mode 2 scales PLC R registers by a factor chosen from Cnc.Param[17] (1 →
                        // 0.01, 3 → 0.0001, anything else → 0.001), divided by 25.4 outside SI
                        // units. Only axes 0, 1 and 2 have a register; other axes keep their
                        // value.
                        switch (Cnc.Param[17])
                        {
                            case 1:
                                multiple = 0.01;
                                break;
                            case 2:
                                multiple = 0.001;
                                break;
                            case 3:
                                multiple = 0.0001;
                                break;
                        }
                        multiple = Machine.State.isSI_Unit ? multiple : multiple / 25.4;
                        switch (m_nAxisNumberNow)
                        {
                            case 0:
                                workpieceframe.Origin[0] = Cnc.PLC.RRegister[1026] * multiple;
                                break;
                            case 1:
                                workpieceframe.Origin[1] = Cnc.PLC.RRegister[1029] * multiple;
                                break;
                            case 2:
                                workpieceframe.Origin[2] = Cnc.PLC.RRegister[1032] * multiple;
                                break;
                        }
                        break;
                    case 9:
                        RaiseReadInputLine(this, this);
                        workpieceframe.Origin[m_nAxisNumberNow] += Convert.ToDouble(InputLineValue);
                        break;
                    case 10:
                        RaiseReadInputLine(this, this);
                        workpieceframe.Origin[m_nAxisNumberNow] = ((double)Cnc.State[101 + m_nAxisNumberNow] / Math.Pow(10, Cnc.State[261 + m_nAxisNumberNow])) + Convert.ToDouble(InputLineValue);
                        break;
                }
                if (Machine.MPGShiftUsable)
                {
                    // Outside incremental input (mode 9), a latch or teach also resets the current
                    // axis's MPG shift system variable to 0.0.
                    if (AutoSetMode == 0 ||
                      AutoSetMode == 1 ||
                      AutoSetMode == 2 ||
                      AutoSetMode == 10)
                    {
                        Cnc.SystemVar[1, 1881 + m_nAxisNumberNow] = 0.0;
                    }
                }

                // The input field is updated before the frame is stored, so the display already
                // shows the new value if the store then throws.
                m_obeWorkPiece.ComponentProperty[m_szInputFieldName + ".Value"] = workpieceframe.Origin[m_nAxisNumberNow].ToString("0.00000");

                // Index 0 is the external shift frame; index 3 with MPG goes back to system
                // variables for group-1 axes; every other row is stored at index minus offset.
                if (nPageNo == 0)
                {
                    Cnc.WorkpieceFrame[0] = workpieceframe;
                }
                else if (nPageNo == 3 && Machine.MPGShiftUsable)
                {
                    for (int n = 0; n < 16; n++)
                    {
                        if (Machine.Param.AxesGroupOfAxis[n] == 1)
                        {
                            Cnc.SystemVar[1, 1881 + n] = workpieceframe.Origin[n];
                        }
                    }
                }
                else
                {
                    Cnc.WorkpieceFrame[nPageNo - nOffset] = workpieceframe;
                }

                m_obeWorkPiece.Focus();
            }
            catch
            {
                m_obeWorkPiece.Focus();
            }
        }

        private void m_obeWorkPiece_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Marks the edit as handled so that the browser does not apply the input itself; this
            // method stores the value.
            e.bHandled = true;
            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);

            bool isWritable = Checkauthority(nPageNo);
            if (!isWritable)
            {
                // The input line is still read when editing is refused, before returning.
                RaiseReadInputLine(this, this);
                m_obeWorkPiece.Focus();
                return;
            }
            TWorkpieceFrame workpieceFrame = GetCurWorkpieceFrame(nPageNo, nOffset);

            RaiseReadInputLine(this, this);
             
            // An empty input line is accepted and leaves the frame as it was. A rejected value
            // shows a range message, but the unchanged frame is still written back and redisplayed
            // below.
            bool isSetted = SetValueIntoWorkpieceFram(ref workpieceFrame, InputLineValue, m_nAxisNumberNow);

            if (!isSetted)
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
            }

            // The MPG row updates only the system variable of the current axis and posts an
            // operation log entry; other rows replace the whole frame.
            if (nPageNo == 3 && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881 + m_nAxisNumberNow] = workpieceFrame.Origin[m_nAxisNumberNow];
                Cnc.OPLogPost(49, 101);
            }
            else
            {
                Cnc.WorkpieceFrame[nPageNo - nOffset] = workpieceFrame; 
            }

            
            m_obeWorkPiece.ComponentProperty[m_szInputFieldName + ".Value"] = workpieceFrame.Origin[m_nAxisNumberNow].ToString("0.00000");
        }

        private void GetCurWorkPieceIndexAndOffset(ref int nIndex, ref int nOffset)
        {
            // Converts the page and focused row into a global row index. Example with 3 rows per
            // table and MPG usable: page 1, row 4 gives 1*6 + 4 = 10, offset 1, so frame 9.
            nIndex = m_nPageNo * m_nWorkPieceLineCount * 2 + m_nPieceNo;
            nOffset = 0;

            if (nIndex > 2 && Machine.MPGShiftUsable)
            {
                nOffset = 1;
            }
        }

        private bool Checkauthority(int nWorkpieceFrameIndex)
        {
            // The first gate fails silently; the next two explain the refusal in a message box.
            if (!AuthoManager.CheckActionValid("EditWorkPiece"))
            {
                return false;
            }
            if (!Machine.Param.isSetWorkPieceCoordVisible)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::WorkPieceDisabled"), ResMap.Lookup("MMI::Machine::Title"));
                return false;
            }

            if (!isWritableWorkPiece(nWorkpieceFrameIndex))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::SetInhibit"), ResMap.Lookup("MMI::Machine::Title"));
                return false;
            }
            return true;
        }

        private TWorkpieceFrame GetCurWorkpieceFrame(int nWorkpieceFrameIndex, int nOffset)
        {
            TWorkpieceFrame workpieceframe;
            // Index 3 with MPG usable has no frame slot, so a frame is assembled from the system
            // variables; otherwise the controller frame at index minus offset is returned.
            if (nWorkpieceFrameIndex == 3 && Machine.MPGShiftUsable)
            {
                workpieceframe = new Calleno.OpenCNC.TWorkpieceFrame();
                for (int nAxisIndex = 0; nAxisIndex < 16; nAxisIndex++)
                {
                    if (Machine.Param.AxesGroupOfAxis[nAxisIndex] == 1)
                    {
                        workpieceframe.Origin[nAxisIndex] = Convert.ToDouble(Cnc.SystemVar[1, 1881 + nAxisIndex]);
                    }
                    else
                    {
                        workpieceframe.Origin[nAxisIndex] = 0.0;
                    }
                }
            }
            else
            {
                workpieceframe = Cnc.WorkpieceFrame[nWorkpieceFrameIndex - nOffset];
            }

            return workpieceframe;
        }

        private bool SetValueIntoWorkpieceFram(ref TWorkpieceFrame wf, string szInupt, int nAxisNumber)
        {
            //Cannot set null
            if (szInupt.Length != 0)
            {
                double dInputValue;

                try
                {
                    dInputValue = Convert.ToDouble(szInupt);
                }
                catch
                {
                    return false;
                }
                // The parsed value must lie inside the machine input limits for the active unit
                // system before it is stored.
                bool isSetted = isValueAcceptable(dInputValue);
                if (!isSetted)
                {
                    return false;
                }
                else
                {
                    wf.Origin[nAxisNumber] = dInputValue;
                }
            }

            return true;
        }

        private bool isValueAcceptable(double dInputValue)
        {
            // Both bounds are inclusive, and the SI or inch limits are chosen from
            // Machine.State.isSI_Unit.
            if (Machine.State.isSI_Unit)
            {
                if (dInputValue > Machine.Limit.InputMaxValue || dInputValue < Machine.Limit.InputMinValue)
                {
                    return false;
                }
            }
            else if (dInputValue > Machine.Limit.InputInchMaxValue || dInputValue < Machine.Limit.InputInchMinValue)
            {
                return false;
            }


            return true;
        }

        private void ShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }

        private bool isWritableWorkPiece(int nWorkpieceFrameIndex)
        {

            // 空閒中，可設定任何座標值
            if (Machine.Status.isNotBusy)
            {
                return true;
            }
            // B 功能中，可設定任何座標值
            if (Machine.Status.isBStop)
            {
                return true;
            }
            // 進給保持中，且所選擇設定的座標系非目前使用中的座標系時，可設定座標值
            if (Machine.Status.isFeedHold && (!isUsingWorkPieceSetting(nWorkpieceFrameIndex)))
            {
                return true;
            }

            return false;
        }


        private bool isUsingWorkPieceSetting(int nWorkpieceFrameIndex)
        {
            int isOffset = 0;
            // The external shift (index 0) and the MPG row are always treated as in use, so feed
            // hold never allows writing them.
            if (nWorkpieceFrameIndex == 0)
            {
                return true;
            }
            if (nWorkpieceFrameIndex == 3 && Machine.MPGShiftUsable)
            {
                // 尺動態平移工件座標系
                return true;
            }

            if (nWorkpieceFrameIndex > 2 && Machine.MPGShiftUsable)
            {
                isOffset = 1;
            }
            int nCurFrameIndex = nWorkpieceFrameIndex - isOffset;

            // Any other frame counts as in use when its frame index, after the MPG offset, equals
            // Cnc.State[25].
            if (nCurFrameIndex == Cnc.State[25])
            {
                return true;
            }

            return false;
        }

        private void DoScrPopupInputModifyFinish(Scr_PopupInput Scr)
        {
            // 取出原先的值
            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);

            // Authority is checked once here for all three modify types; modify types other than
            // the three listed are ignored.
            bool isWritable = Checkauthority(nPageNo);
            if (!isWritable)
            {
                return;
            }

            Scr_PopupInput.ModifyType nModifyType = Scr.GetModifyType();

            switch (nModifyType)
            {
                case Scr_PopupInput.ModifyType.Type_Absolute:
                    DoAbsoluteModify(Scr.GetTxtBoxContent(1));
                    break;
                case Scr_PopupInput.ModifyType.Type_Incremental:
                    DoIncrementalModify(Scr.GetTxtBoxContent(1));
                    break;
                case Scr_PopupInput.ModifyType.Type_MassModify:
                    DoMassModify(Scr.GetTxtBoxContent(1), Scr.GetTxtBoxContent(2), Scr.GetTxtBoxContent(3));
                    break;
            }
        }

        private void DoAbsoluteModify(string szModifyValue)
        {
            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);
            TWorkpieceFrame workpieceFrame = GetCurWorkpieceFrame(nPageNo, nOffset);

            // Same storage rules as a direct edit, but invalid input returns silently, with no
            // message and no write.
            bool isSetted = SetValueIntoWorkpieceFram(ref workpieceFrame, szModifyValue, m_nAxisNumberNow);
            if (!isSetted)
            {
                return;
            }

            if (nPageNo == 3 && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881 + m_nAxisNumberNow] = workpieceFrame.Origin[m_nAxisNumberNow];
                Cnc.OPLogPost(49, 101);
            }
            else
            {
                Cnc.WorkpieceFrame[nPageNo - nOffset] = workpieceFrame;
            }

            m_obeWorkPiece.ComponentProperty[m_szInputFieldName + ".Value"] = workpieceFrame.Origin[m_nAxisNumberNow].ToString("0.00000");
        }

        private void DoIncrementalModify(string szModifyValue)
        {
            double dModifyValue = 0;
            try
            {
                dModifyValue = Convert.ToDouble(szModifyValue);
            }
            catch
            {
                return;
            }

            // The limit check applies to the increment itself, not to the resulting origin.
            // Example: origin 10.0 with increment 2.5 becomes 12.5.
            bool isSetted = isValueAcceptable(dModifyValue);
            if (!isSetted)
            {
                return;
            }

            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);
            TWorkpieceFrame workpieceFrame = GetCurWorkpieceFrame(nPageNo, nOffset);

            workpieceFrame.Origin[m_nAxisNumberNow] += dModifyValue;

            if (nPageNo == 3 && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881 + m_nAxisNumberNow] = workpieceFrame.Origin[m_nAxisNumberNow];
                Cnc.OPLogPost(49, 101);
            }
            else
            {
                Cnc.WorkpieceFrame[nPageNo - nOffset] = workpieceFrame;
            }
            m_obeWorkPiece.ComponentProperty[m_szInputFieldName + ".Value"] = workpieceFrame.Origin[m_nAxisNumberNow].ToString("0.00000");
        }

        /// <summary>
        /// Adds one value to a range of 1-based controller axis numbers in the selected frame; the
        /// numbers index Origin directly and do not go through the slot table. The display is
        /// updated only by the next timer tick.
        /// </summary>
        private void DoMassModify(string szFrom, string szEnd, string szModifyValue)
        {
            int nFrom = 0;
            int nEnd = 0;
            double dModifyValue = 0;
            try
            {
                nFrom = Convert.ToInt32(szFrom);
                nEnd = Convert.ToInt32(szEnd);
                dModifyValue = Convert.ToDouble(szModifyValue);
            }
            catch
            {
                return;
            }

            bool isSetted = isValueAcceptable(dModifyValue);
            if (!isSetted)
            {
                return;
            }

            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);
            TWorkpieceFrame workpieceFrame = GetCurWorkpieceFrame(nPageNo, nOffset);


            // Clamps the range to 1..16. Example: 0 to 20 becomes 1 to 16; if the start is greater
            // than the end, no axis changes, but the non-MPG branch still writes the frame back.
            nFrom = (nFrom > 1) ? nFrom : 1;
            nEnd = (nEnd < 16) ? nEnd : 16;

            if (nPageNo == 3 && Machine.MPGShiftUsable)
            {
                // On the MPG row each axis in range is written to its own system variable with a
                // log entry, regardless of its axes group.
                for (int nAxisNo = nFrom; nAxisNo <= nEnd; nAxisNo++)
                {
                    workpieceFrame.Origin[nAxisNo - 1] += dModifyValue;
                    Cnc.SystemVar[1, 1881 + (nAxisNo - 1)] = workpieceFrame.Origin[nAxisNo - 1];
                    Cnc.OPLogPost(49, 101);
                }
            }
            else
            {
                for (int nAxisNo = nFrom; nAxisNo <= nEnd; nAxisNo++)
                {
                    workpieceFrame.Origin[nAxisNo - 1] += dModifyValue;
                }
                Cnc.WorkpieceFrame[nPageNo - nOffset] = workpieceFrame;
            }
        }

        private void ClearCurrentWorkPieceTable(object sender, EventArgs e)
        {
            // At the prompt, only an explicit No aborts.
            DialogResult isClear = ShowMessageBox.Show(ResMap.Lookup("MMI::Message::ClearCurrentWorkPieceTable"), "ClearCurrentWorkPieceTable", Frm_MMIMessageBox.InputButton.YesNo);
            if (isClear == DialogResult.No)
            {
                return;
            }

            // Authority is checked only after the confirmation, so a refusal message appears after
            // the user has already said yes.
            int nPageNo = 0, nOffset = 0;
            GetCurWorkPieceIndexAndOffset(ref nPageNo, ref nOffset);
            if (!Checkauthority(nPageNo))
            {
                return;
            }
            // The selected row is replaced by a newly constructed frame; on the MPG row all 16
            // system variables are written from it, with a log entry per axis.
            TWorkpieceFrame workpieceFrame = new Calleno.OpenCNC.TWorkpieceFrame();

            if (nPageNo == 3 && Machine.MPGShiftUsable)
            {
                for (int nAxisNo = 1; nAxisNo <= 16; nAxisNo++)
                {
                    Cnc.SystemVar[1, 1881 + (nAxisNo - 1)] = workpieceFrame.Origin[nAxisNo - 1];
                    Cnc.OPLogPost(49, 101);
                }
            }
            else
            {
                Cnc.WorkpieceFrame[nPageNo - nOffset] = workpieceFrame;
            }
        }

    }
}
