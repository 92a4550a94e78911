/*
 * Shows and edits a milling tool offset table (radius and length, geometry and wear) inside an
 * OB_Extension browser control loaded from ToolMill.xml. The table is split into pages of tools.
 * Focus changes in the control set the page row and tool cursor. ReadInputLine stores the typed
 * text, and OnEditorClose parses it as an absolute or incremental value or a Z-axis measurement,
 * checks it against the inhibit rules and limits, and writes it back with PutMillTool.
 * UpdateToolMillData refills the visible page after paging, actions and timer ticks.
 * NormalizeValue also sets m_nFloatPoint, the rounding digits shared by editing and display.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Paths = Calleno.MMICommon.Paths;

namespace Calleno.MMICommon
{
    public class Scr_ToolMill : ScreenBase
    {
        private OBControl.OB_Extension m_obeToolTable;
        /// <summary>
        /// Panel rectangle read from Backgnd.xml; its Left and Top are used to position this screen
        /// when it is shown as a menu or tool-wear view.
        /// </summary>
        private CustomApi.PanelRectangle m_Rect = CustomApi.GetPanelRectangle(
                            Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"),
                            "Pan_BackBone");

        /// <summary>
        /// Input mode read from registry variable 4013 and kept in step with it by ChangeInputMode:
        /// 0 is absolute input, 1 is incremental input.
        /// </summary>
        private int m_nInputMode = Cnc.RegistryVar[4013];

        /// <summary>
        /// Rows per page and page count; On_Init changes them to 8 and 12 on the new MMI, so both
        /// layouts cover 96 tools (12 x 8 or 8 x 12).
        /// </summary>
        private int m_nToolsPerPage = 12;
        private int m_nMaxPageCount = 8;
        /// <summary>
        /// Zero-based page index; tool numbers on page p run from p * m_nToolsPerPage + 1 to (p +
        /// 1) * m_nToolsPerPage.
        /// </summary>
        private int m_nPageNo;
        // the cursor position for entire tool table
        private int m_nToolCursorNo;
        // the cursor position in current page
        private int m_nPageRowNo;
        // the tool field of input field
        private string m_szToolFieldName = "";
        // the input field name in OB_Extension
        private string m_szInputFieldName = "";
        /// <summary>
        /// Polling timer, enabled only between On_Show and On_Hide, that refreshes the page while a
        /// cycle is running.
        /// </summary>
        private Timer m_tmr300ms;

        /// <summary>
        /// True on 6, 11 and 21 series machines, where the tool-wear action also moves the table
        /// control back to the origin.
        /// </summary>
        private bool m_b_6_11_21Series = Machine.is6Series || Machine.is11Series || Machine.is21Series;

        public Scr_ToolMill()
        {
            // CreateScreen sets ClientSize, which fires OnResize before On_Init has created the
            // table control; OnResize checks for null for this reason.
            CreateScreen();
            InitFenuActionDic();
            SetTitleBarVisible(false);
        }
        #region Screen基本接口函数

        public override void On_Init()
        {
            // On_Init can be called again for a screen that is already loaded; the guard stops the
            // control, handlers and timer from being created and attached twice.
            if (isLoaded)
            {
                return;
            }

            m_obeToolTable = new OB_Extension();
            m_tmr300ms = new Timer();

            AddBrowserControlIntoScreen(m_obeToolTable);

            m_obeToolTable.BorderStyle = BorderStyle.Fixed3D;
            m_obeToolTable.HStretch = ReLayout.HStretch;
            m_obeToolTable.VStretch = ReLayout.VStretch;
            m_obeToolTable.Location = new System.Drawing.Point(0, 0);
            m_obeToolTable.Size = new Size(Width, Height);
            m_obeToolTable.OnFocusChanged += m_obeToolTable_OnFocusChanged;
            m_obeToolTable.OnRequestEdit += m_obeToolTable_OnRequestEdit;
            m_obeToolTable.OnEditorClose += m_obeToolTable_OnEditorClose;
            m_obeToolTable.OnErrorMessage += m_obeToolTable_OnErrorMessage;
            m_obeToolTable.OnHintChanged += m_obeToolTable_OnHintChanged;

            m_obeToolTable.BackColor = Color.FromArgb(208,208,208);
            m_obeToolTable.RefreshEnabled = false;

            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new System.EventHandler(this.m_tmr300ms_Tick);
            // The page layout, including the TableMill.Inp_* cells and labels used below, comes
            // from this XML file.
            m_obeToolTable.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ToolMill.xml"), true);

            m_nPageNo = 0;

            // Paging arithmetic everywhere uses these two fields, so they must be set before any
            // page is drawn.
            if (Machine.isNewMMI)
            {
                m_nToolsPerPage = 8;
                m_nMaxPageCount = 12;
            }

            // Sizes the table to the current client area now that the control exists.
            OnResize(null);
        }

        public override void On_Show()
        {
            m_obeToolTable.BringToFront();
            
            m_obeToolTable.Focus();

            // Registers for page updates, starts polling and enables refresh only while the screen
            // is visible; On_Hide undoes each step and also clears the hint line.
            m_obeToolTable.RegisterPageUpdateInfo();

            m_tmr300ms.Enabled = true;
            
            m_obeToolTable.UpdateCoordData(true);
            m_obeToolTable.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_obeToolTable.UnRegisterPageUpdateInfo();
            m_tmr300ms.Enabled = false;
            RaisePutHint(this, new HintEventArgs(""));
            m_obeToolTable.UpdateCoordData(false);
            m_obeToolTable.RefreshEnabled = false;
        }
        public override void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Next:
                    // Page down wraps around, e.g. with 8 pages page 7 goes to 0; the cursor keeps
                    // the same row, so with 12 per page row 3 on page 0 becomes tool 15 on page 1.
                    m_nPageNo++;
                    if (m_nPageNo >= m_nMaxPageCount)
                    {
                        m_nPageNo = 0;
                    }
                    m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                    UpdateToolMillData(m_nPageNo);
                    break;
                case Keys.Prior:
                    // Page up wraps from 0 to the last page, m_nMaxPageCount - 1.
                    m_nPageNo--;
                    if (m_nPageNo < 0)
                    {
                        m_nPageNo = m_nMaxPageCount - 1;
                    }
                    m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                    UpdateToolMillData(m_nPageNo);
                    break;

                case Keys.F9:
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpMillTool.htm", ""));
                    break;

            }
        }
        public override void SetChildFocus()
        {
            m_obeToolTable.Focus();
        }

        public override void ReadInputLine(string Value)
        {
            // While a cycle is running or feed hold is on, only the wear columns take new input;
            // for other fields a message is shown and m_szInputLineValue keeps its previous text.
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                switch (m_szToolFieldName)
                {
                    case "ToolWear":
                    case "LengthWear":
                        
                        m_szInputLineValue = Value;
                        break;
                    default:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
                        break;
                }
            }
            else
            {
                m_szInputLineValue = Value;
            }
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "DoClearXRelPos":
                    Cnc.State.RelativePosition[0] = 0;
                    break;
                case "DoClearYRelPos":
                    Cnc.State.RelativePosition[1] = 0;
                    break;
                case "DoClearZRelPos":
                    Cnc.State.RelativePosition[2] = 0;
                    break;

                case "DoAutoToolLenSet":
                    if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::MachTeach"),
                                ResMap.Lookup("MMI::Tool4M::Title"),
                                Frm_MMIMessageBox.InputButton.YesNo,
                                 Frm_MMIMessageBox.ButtonDefault.Button1)
                             == DialogResult.Yes)
                    {
                        // Uses the same page-and-row tool index as m_nToolCursorNo, so the teach
                        // writes to the tool under the cursor.
                        Calleno.OpenCNC.Cnc.TMillTool oTemp = Cnc.ToolTable.Mill[m_nPageNo * m_nToolsPerPage + m_nPageRowNo];
                        // State[103] is divided by 10 raised to State[263]; with a state value of
                        // 123450 and 3 decimals the length becomes 123.45.
                        oTemp.LengthGeometry = Cnc.State[103] / Math.Pow(10, (Cnc.State[263] == 0) ? 0 : Cnc.State[263]);
                        Cnc.ToolTable.Mill[m_nPageNo * m_nToolsPerPage + m_nPageRowNo] = oTemp;
                        UpdateToolMillData(m_nPageNo);
                    }
                    m_obeToolTable.Focus();
                    break;

                case "DoClearToolPage":
                    if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::ClrPage"),
                                 ResMap.Lookup("MMI::Tool4M::Title"),
                                 Frm_MMIMessageBox.InputButton.YesNo,
                                 Frm_MMIMessageBox.ButtonDefault.Button1)
                              == DialogResult.Yes)
                    {
                        int tno;
                        // Clears every tool on the current page; for page 1 with 12 per page the
                        // loop covers tools 13 through 24.
                        tno = m_nPageNo * m_nToolsPerPage + 1;

                        while (tno <= m_nPageNo * m_nToolsPerPage + m_nToolsPerPage)
                        {
                            Calleno.OpenCNC.Cnc.TMillTool tool;
                            tool = Cnc.ToolTable.Mill[tno];
                            tool.LengthGeometry = 0;
                            tool.LengthWear = 0;
                            tool.RadiusGeometry = 0;
                            tool.RadiusWear = 0;
                            Cnc.ToolTable.Mill[tno] = tool;
                            tno++;
                        }
                        UpdateToolMillData(m_nPageNo);
                    }
                    m_obeToolTable.Focus();
                    break;
                case "ShowMenuToolSetMill":
                case "DoToolWear":
                    DoShow(this);
                    if (m_b_6_11_21Series)
                    {
                        m_obeToolTable.Location = ReLayout.Point(0, 0);
                    }
                    UpdateToolMillData(m_nPageNo);
                    break;
                case "DoSetToolMachCoord":
                case "DoSetToolRelCoord":
                    if (Machine.Status.isCycleStartOrFeedHold)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
                        break;
                    }
                    // The confirmation text key is built from the action name, so each of the two
                    // actions has its own message.
                    if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::" + e.Action),
                                        ResMap.Lookup("MMI::Tool4M::Title"),
                                        Frm_MMIMessageBox.InputButton.OKCancel)
                                     == DialogResult.OK)
                    {
                        Calleno.OpenCNC.Cnc.TMillTool oTemp;
                        double dblTemp = 0;
                        if (e.Action == "DoSetToolMachCoord")
                        {
                            // The machine coordinate comes from State[103] and the relative
                            // coordinate from State[143], both scaled by 10 to the power
                            // State[263].
                            dblTemp = Convert.ToDouble(Cnc.State[103]) / Math.Pow(10, Cnc.State[263]);
                        }
                        else
                        {
                            dblTemp = Convert.ToDouble(Cnc.State[143]) / Math.Pow(10, Cnc.State[263]);
                        }

                        oTemp = Cnc.ToolTable.Mill[m_nToolCursorNo];

                        oTemp.LengthGeometry = dblTemp;
                        // Setting a new length geometry also clears the length wear, and both the
                        // table and the two visible cells of the cursor row are updated.
                        oTemp.LengthWear = 0;
                        Cnc.ToolTable.Mill.PutMillTool(oTemp, m_nToolCursorNo, Cnc.ToolCompenstation.LENGTH_GEO);
                        m_obeToolTable.ComponentValue["TableMill.Inp_LengthGeometry[" + m_nPageRowNo.ToString() + "]"] = oTemp.LengthGeometry;
                        m_obeToolTable.ComponentValue["TableMill.Inp_LengthWear[" + m_nPageRowNo.ToString() + "]"] = oTemp.LengthWear;

                        m_obeToolTable.SetFocusTo("TableMill.Inp_LengthGeometry[" + m_nPageRowNo.ToString() + "]");
                    }
                    break;
            }
        }
        #endregion
        protected override void OnResize(System.EventArgs e)
        {
            System.Drawing.Rectangle rect = this.GetClientRect();
            // Null when OnResize runs from the constructor, before On_Init has created the
            // control.
            if (m_obeToolTable != null)
            {
                m_obeToolTable.Size = new Size(rect.Width, rect.Height);
            }

            base.OnResize(e);
        }

        private void m_tmr300ms_Tick(object sender, System.EventArgs e)
        {
            // Refreshes only while cycle start is active, so offsets the controller changes during
            // machining appear without a key press.
            if ((Machine.Status.isCycleStart))
            {
                this.UpdateToolMillData(m_nPageNo);
            }
        }

        // 刀具偏置-铣床
        private void ShowToolWear(Object sender, EventArgs e)
        {
            // Shows the screen as a normal screen, not as a popup, and sets the x position by
            // layout: the panel's left edge on the new MMI, otherwise 400 scaled by the horizontal
            // stretch.
            SetPopupbase(false);
            RaiseSwitchScreen();
            UpdateToolMillData(m_nPageNo);
            if (Machine.isNewMMI)
            {
                Location = new Point(m_Rect.Left, m_Rect.Top);
            }
            else
            {
                Location = new Point(((int)(400 * ReLayout.HStretch)), m_Rect.Top); 
            }
            CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
        }
        
        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            this.ScreenName = "Scr_ToolMill";
        }
        
        private void InitFenuActionDic()
        {
            // Maps action names to handlers; the names include those the fenu menu raises to show
            // or move this screen.
            AddAction("DoToolWearMill", ShowToolWear);
            AddAction("ShowMenuToolSetMill", DoShowMenuToolSet);
            AddAction("ShowMenuToolSetWithoutFenuMill", DoShowMenuToolSetWithoutFenu);
            AddAction("ShiftToolWearMill", ShiftToolWear);
        }

        private void ShiftToolWear(Object sender, EventArgs e)
        {
            // Moves the screen horizontally only: 425 scaled units on the new MMI, 400 otherwise,
            // with the panel's top edge.
            if (Machine.isNewMMI)
            {
                Location = new Point(((int)(425 * ReLayout.HStretch)), m_Rect.Top);
            }
            else
            {
                Location = new Point(((int)(400 * ReLayout.HStretch)), m_Rect.Top); 
            }
        }

        private void m_obeToolTable_OnHintChanged(object sender, OB_Extension.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_obeToolTable.HintLine));
        }

        private void m_obeToolTable_OnFocusChanged(object sender, OB_Extension.BrowserEventArgs e)
        {
            // Parses the focused cell name to find which column and which row are being edited.
            // For "TableMill.Inp_LengthWear[3]" the field is "LengthWear" and the row is 3; on
            // page 2 with 12 per page the tool cursor becomes 27.
            Calleno.OpenCNC.Cnc.TMillTool oTool = null;
            string szInpName = "";
            string szTemp = "";

            int nBraIdx = 0;
            int nEqualSignIdx = 0;
            int nKetIdx = 0;

            try
            {
                // Stored before parsing, so a name without the Inp_[n] pattern still updates
                // m_szInputFieldName while the empty catch keeps the previous field name, row and
                // cursor.
                m_szInputFieldName = e.ComponentName;
                szInpName = e.ComponentName;

                // get the tool field name
                nBraIdx = szInpName.IndexOf("Inp_");
                nEqualSignIdx = szInpName.IndexOf("[");
                nKetIdx = szInpName.IndexOf("]");
                m_szToolFieldName = szInpName.Substring(nBraIdx + 4, nEqualSignIdx - nBraIdx - 4);

                // get the row number in current page
                szTemp = szInpName.Substring(nEqualSignIdx + 1, nKetIdx - nEqualSignIdx - 1);
                m_nPageRowNo = Convert.ToInt32(szTemp);
                m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;

                // get the tool data
                oTool = Calleno.OpenCNC.Cnc.ToolTable.Mill[m_nToolCursorNo];

                // Saves the current value of the focused column so the editor-close paths can put
                // it back when an entry is rejected.
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry":
                        m_ToolOldValue = oTool.RadiusGeometry;
                        break;
                    case "ToolWear":
                        m_ToolOldValue = oTool.RadiusWear;
                        break;
                    case "LengthGeometry":
                        m_ToolOldValue = oTool.LengthGeometry;
                        break;
                    case "LengthWear":
                        m_ToolOldValue = oTool.LengthWear;
                        break;
                }
             }
            catch { }
        }

        private void ChangeInputMode(string szPrefix)
        {
            switch (szPrefix)
            {
                case "A":
                    Cnc.RegistryVar[4013] = 0;
                    m_nInputMode = 0;
                    m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4M::AbsInput");
                    break;

                case "I":
                    Cnc.RegistryVar[4013] = 1;
                    m_nInputMode = 1;
                    m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4M::IncInput");
                    break;
            }
        }

        private enum InpFormat
        {
            prefix_mode = 0,
            prefix_axis = 1,
            nonPrefix = 2,
        }

        /// <summary>
        /// Rules per kind: a plain entry must be a number, a Z entry must have nothing after the Z,
        /// and a mode entry may be just the letter or the letter plus a number, e.g. "I" or
        /// "I0.05".
        /// </summary>
        private bool CheckInpFormatValid(InpFormat inpType, string szRootPart)
        {
            switch (inpType)
            {
                case InpFormat.nonPrefix:
                    return Utility.isNumber(szRootPart);					
                case InpFormat.prefix_axis:
                    if (szRootPart.Length != 0)
                        return false;
                    else
                        return true;
                case InpFormat.prefix_mode:
                    if (szRootPart.Length == 0 || Utility.isNumber(szRootPart))
                        return true;
                    else
                        return false;
            }
            // Reached only for enum values outside the three handled cases.
            return false;
        }

        /// <summary>
        /// Raw text from the input line, set by ReadInputLine and parsed by AnalysisInput when the
        /// editor closes.
        /// </summary>
        private string m_szInputLineValue = "";


        /// <summary>
        /// 分析IPL輸入格式
        /// </summary>
        /// <param name="szPrefix_Mode">刀補 inc/abs模式</param>
        /// <param name="szPrefix_Axis">刀補 量測位置</param>
        /// <param name="szRootPart">刀補量測數字</param>
        /// <returns>輸入格式種類</returns>
        private InpFormat AnalysisInput(out string szPrefix_Mode, out string szPrefix_Axis, out string szRootPart)
        {
            // All three outputs start empty, so an empty input line gives nonPrefix with an empty
            // root.
            szPrefix_Mode = "";
            szPrefix_Axis = "";
            szRootPart = "";
        
            if (m_szInputLineValue.Length > 0)
            {
                string szFirstPart = m_szInputLineValue.Substring(0, 1);
                if (szFirstPart == "A" || szFirstPart == "I")
                {
                    szPrefix_Mode = szFirstPart;
                    szRootPart = m_szInputLineValue.Substring(1);
                }
                else if (szFirstPart == "Z")
                {
                    // A Z prefix is accepted only when the Z axis is enabled, visible and linear;
                    // otherwise all outputs stay empty and the entry is treated as an empty plain
                    // number.
                    if (Machine.Axis.isEnable(szFirstPart) && Machine.Axis.isVisible(szFirstPart) && Machine.Axis.isLinear(szFirstPart))
                    {
                        szPrefix_Axis = szFirstPart;
                        szRootPart = m_szInputLineValue.Substring(1);
                    }
                }
                else
                {
                    szRootPart = m_szInputLineValue;
                }
            }

            // The mode prefix is checked first, but the two prefix kinds come from different first
            // letters, so at most one can be set.
            if (szPrefix_Mode.Length != 0)
            {
                return InpFormat.prefix_mode;
            }
            else if (szPrefix_Axis.Length != 0)
            {
                return InpFormat.prefix_axis;
            }

            return InpFormat.nonPrefix;
        }
       
        /// <summary>
        /// Decimal places for rounding and hint text. Only NormalizeValue sets it, so its value
        /// comes from whichever call ran last.
        /// </summary>
        private int m_nFloatPoint;

        /// <summary>
        /// 修正輸入值成正確單位
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        private double NormalizeValue(double Value)
        {
            // Turns a count of the smallest control increments into units. Precision 1, 2 and 3
            // divide by 100, 1000 and 10000 and give 2, 3 and 4 decimals; e.g. 1500 at precision 2
            // becomes 1.5 with 3 decimals.
            switch (Machine.Param.CtrlPrecision)
            {
                case 1:
                    m_nFloatPoint = 2;
                    Value /= 100;
                    break;
                case 2:
                    m_nFloatPoint = 3;
                    Value /= 1000;
                    break;
                case 3:
                    m_nFloatPoint = 4;
                    Value /= 10000;
                    break;
            }
            // Non-SI units add one more decimal place and divide again by 10, so 1500 at precision
            // 2 becomes 0.15 with 4 decimals.
            if (Machine.State.isSI_Unit == false)
            {
                m_nFloatPoint += 1;
                Value /= 10;
            }
                
            return Value;

        }
        private void DoShowMenuToolSet(Object sender, EventArgs e)
        {
            // Shows the popup first and then chooses the fenu type: "Offset" on a new-MMI lathe,
            // "MenuToolSet" otherwise.
            DoShowMenuToolSetWithoutFenu(sender, e);
            if (Machine.isNewMMI && Machine.isLathe)
            {
                CustomApi.ChangeFenuDependOnType("Offset", 1);
            }
            else
            {
                CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
            }
        }

        private void DoShowMenuToolSetWithoutFenu(Object sender, EventArgs e)
        {
            // Shows the screen as a popup, refreshes the page, and uses a fixed 800 x 470 layout
            // size at the panel's top-left corner.
            SetPopupbase(true);
            RaiseSwitchScreen();
            UpdateToolMillData(m_nPageNo);
            this.Size = ReLayout.Size(800, 470);
            Location = new Point(m_Rect.Left, m_Rect.Top);
        }

        /// <summary>
        /// 判斷第一個字元是不是純字串也不是front gage轉換
        /// </summary>
        /// <param name="szInputVal">input str</param>
        /// <returns>true:need to normalize</returns>
        private bool NeedToNormalize(string szInputVal)
        {
            // Text with no decimal point is treated as a count of increments, but only when the
            // standard decimal type parameter is set; "1500" is normalized and "1.5" is not.
            if (szInputVal.IndexOf(".") < 0)
            {
                if (Machine.Param.isStdDecType)
                {
                    return true;
                }
            }
            return false;
        }
        private double getNormalizeVal(string szInputVal)
        {
            if (NeedToNormalize(szInputVal))
            {
                try
                {
                    // If the text does not convert to a 64-bit integer, the exception is swallowed
                    // and the text is converted as a double below.
                    return NormalizeValue(Convert.ToInt64(szInputVal));
                }
                catch
                {
                }
            }
            return Convert.ToDouble(szInputVal);
        }

        private void m_obeToolTable_OnErrorMessage(object sender, OB_Extension.ErrorMessageEventArgs e)
        {
            // Every error message from the control is marked handled here.
            e.bHandled = true;
        }


        private void m_obeToolTable_OnRequestEdit(object sender, OB_Extension.RequestEditEventArgs e)
        {
            // Requests the input line for this screen before the edit starts; the EditToolSet
            // authority check then decides whether the request is marked handled.
            RaiseReadInputLine(this, this);
            //unify authority's button
            if (!AuthoManager.CheckActionValid("EditToolSet"))
            {
                e.bHandled = true;
            }
        }

        /// <summary>
        /// Value of the focused cell when focus arrived; rejected entries restore it, and a stored
        /// entry replaces it.
        /// </summary>
        double m_ToolOldValue = 0;
        private void m_obeToolTable_OnEditorClose(object sender, OB_Extension.EditorCloseEventArgs e)
        {
            Calleno.OpenCNC.Cnc.TMillTool oTmpToolValue = null;
            double dblNormalValue = 0;
            bool bCycleStartOrFeedHold = false; // 加工模式
            double offsetRange = 0;
            double newOffset = 0;

            string szPrefix_Mode, szPrefix_Axis, szRootPart;

            // Splits the input line into mode prefix, axis prefix and numeric part before anything
            // is changed.
            InpFormat inpValue = AnalysisInput(out szPrefix_Mode, out szPrefix_Axis, out szRootPart);

            if (!CheckInpFormatValid(inpValue, szRootPart))
            {
                m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                // A bare invalid prefix with no number, such as Z on a machine whose Z axis is not
                // accepted, just restores the cell with no message.
                if (szRootPart.Length != 0)
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                return;
            }

            if (szPrefix_Mode.Length != 0)
            {
                // A mode prefix switches abs/inc mode first; a bare "A" or "I" only switches the
                // mode and restores the cell, while "I0.05" switches and then applies 0.05.
                ChangeInputMode(szPrefix_Mode);
                if (szRootPart.Length == 0)
                {
                    m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    return;
                }
            }

            oTmpToolValue = Cnc.ToolTable.Mill[m_nToolCursorNo];
            if(szPrefix_Axis.Length != 0)
            {
                if (szPrefix_Axis == "Z")
                {
                    // A Z entry uses the relative coordinate in State[143], scaled like the
                    // set-tool actions, as the value instead of the typed number.
                    dblNormalValue = Convert.ToDouble(Cnc.State[143]) / Math.Pow(10, (Cnc.State[263] == 0) ? 0 : Cnc.State[263]); ;

                    if (m_szToolFieldName != "LengthGeometry")
                    {
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    }
                }
                // After a Z entry, focus and the displayed result go to the LengthGeometry cell of
                // the same row.
                m_szInputFieldName = "TableMill.Inp_LengthGeometry[" + m_nPageRowNo.ToString() + "]";
            }
            else
            {
                // Rounded with the current m_nFloatPoint, which getNormalizeVal updates when it
                // normalizes an integer entry.
                dblNormalValue = Math.Round(getNormalizeVal(szRootPart), m_nFloatPoint);
            }

            m_obeToolTable.SetFocusTo(m_szInputFieldName);

            if (Machine.Status.isCycleStartOrFeedHold)
            {
                bCycleStartOrFeedHold = true;
            }

            // Geometry columns cannot be changed while a cycle is running or feed hold is on; wear
            // columns pass on to the range checks.
            if (bCycleStartOrFeedHold)
            {
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry":
                    case "LengthGeometry":
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::OpInhibit"));
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                        return;
                }
            }

            if (m_nInputMode == 0)
            {
                // In absolute mode the wear change is the gap between the old and new value: wear
                // 0.1 set to 0.7 is a change of 0.6.
                switch (m_szToolFieldName)
                {
                    case "ToolWear":
                        offsetRange = Math.Abs(oTmpToolValue.RadiusWear - dblNormalValue);
                        break;
                    case "LengthWear":
                        offsetRange = Math.Abs(oTmpToolValue.LengthWear - dblNormalValue);
                        break;
                }
            }
            else if (m_nInputMode == 1)
            {
                // In incremental mode the change is the size of the increment itself, whatever the
                // column.
                offsetRange = Math.Abs(dblNormalValue);
            }

            // The wear limit parameter is normalized like an entry, e.g. 500 at precision 2 in SI
            // units gives 0.5, so the 0.6 change above is rejected; this limit applies only to the
            // wear columns.
            newOffset = NormalizeValue(Machine.Param.WearCompMax);
            if (offsetRange > newOffset)
            {
                switch (m_szToolFieldName)
                {
                    case "ToolWear":
                    case "LengthWear":
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                        return;
                }
            }

            // Absolute mode replaces the column value; in incremental mode the branch below adds
            // to it and sets dblNormalValue to the new total so the limit check and display use
            // the result.
            if (m_nInputMode == 0)
            {
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry":
                        oTmpToolValue.RadiusGeometry = dblNormalValue;
                        break;

                    case "ToolWear":
                        oTmpToolValue.RadiusWear = dblNormalValue;
                        break;
                    case "LengthGeometry":
                        oTmpToolValue.LengthGeometry = dblNormalValue;
						// 若刀补经方式是刀长测量补偿，清除相应刀补磨损值
                        if (szPrefix_Axis == "Z")
                        {
                            oTmpToolValue.LengthWear = 0;
                            m_obeToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + m_nPageRowNo.ToString() + "].Value"] = oTmpToolValue.LengthWear.ToString();
                        }
                        break;
                    case "LengthWear":
                        oTmpToolValue.LengthWear = dblNormalValue;
                        break;
                }
            }
            else if (m_nInputMode == 1)
            {
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry":
                        oTmpToolValue.RadiusGeometry += dblNormalValue;
                        dblNormalValue = oTmpToolValue.RadiusGeometry;
                        break;

                    case "ToolWear":
                        oTmpToolValue.RadiusWear += dblNormalValue;
                        dblNormalValue = oTmpToolValue.RadiusWear;
                        break;
                    case "LengthGeometry":

                        // A Z measurement in incremental mode still sets the length outright,
                        // because the measured position is an absolute length.
                        if (szPrefix_Axis == "Z")
                        {
                            // 若刀補經方式是刀長測量補償，清除相應刀補磨損值
                            oTmpToolValue.LengthGeometry = dblNormalValue;
                            oTmpToolValue.LengthWear = 0;
                            m_obeToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + m_nPageRowNo.ToString() + "].Value"] = oTmpToolValue.LengthWear.ToString();
                        }
                        else
                        {
                            oTmpToolValue.LengthGeometry += dblNormalValue;
                        }


                        dblNormalValue = oTmpToolValue.LengthGeometry;
                        break;
                    case "LengthWear":
                        oTmpToolValue.LengthWear += dblNormalValue;
                        dblNormalValue = oTmpToolValue.LengthWear;
                        break;
                }
            }

            // The resulting value must lie within the metric or inch input limits, chosen by the
            // unit setting; outside them the cell is restored and nothing is written.
            if (Machine.State.isSI_Unit)
            {
                if (dblNormalValue > Machine.Limit.InputMaxValue || dblNormalValue < Machine.Limit.InputMinValue)
                {
                    m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                    return;
                }
            }
            else if (dblNormalValue > Machine.Limit.InputInchMaxValue ||
                        dblNormalValue < Machine.Limit.InputInchMinValue
                      )
            {
                m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                return;
            }

            // The stored value is rounded, saved as the new old value so a later rejection
            // restores it, and shown before it is written to the table.
            dblNormalValue = Math.Round(dblNormalValue, m_nFloatPoint);
            m_ToolOldValue = dblNormalValue;
            m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = dblNormalValue.ToString();

            // Each column is written with its own compensation kind, so only that offset of the
            // tool is updated; an unrecognised field name writes nothing.
            switch (m_szToolFieldName)
            {
                case "ToolGeometry":
                    Calleno.OpenCNC.Cnc.ToolTable.Mill.PutMillTool(oTmpToolValue, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.RADIUS_GEO);
                    break;
                case "ToolWear":
                    Calleno.OpenCNC.Cnc.ToolTable.Mill.PutMillTool(oTmpToolValue, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.RADIUS_WEAR);
                    break;
                case "LengthGeometry":
                    Calleno.OpenCNC.Cnc.ToolTable.Mill.PutMillTool(oTmpToolValue, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.LENGTH_GEO);
                    break;
                case "LengthWear":
                    Calleno.OpenCNC.Cnc.ToolTable.Mill.PutMillTool(oTmpToolValue, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.LENGTH_WEAR);
                    break;
            }
        }


        private void UpdateToolMillData(int nPageNo)
        {
            try
            {
                int nToolNo = 0;
                // Normalizing the wear limit also sets m_nFloatPoint, which the hint labels below
                // use as their decimal count.
                double wearMax = NormalizeValue(Machine.Param.WearCompMax);
                Calleno.OpenCNC.Cnc.TMillTool oTemp = null;

                // Rows in the cell names are 1-based; row r on page p shows tool p *
                // m_nToolsPerPage + r, e.g. row 1 on page 2 with 12 per page is tool 25.
                for (int nRowIdx = 1; nRowIdx <= m_nToolsPerPage; nRowIdx++)
                {
                    string szRowNo = nRowIdx.ToString();

                    nToolNo = nPageNo * m_nToolsPerPage + nRowIdx;
                    m_obeToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + szRowNo + "].Caption"] = nToolNo.ToString();

                    oTemp = Cnc.ToolTable.Mill[nToolNo];

                    m_obeToolTable.ComponentValue["TableMill.Inp_ToolGeometry[" + szRowNo + "]"] = oTemp.RadiusGeometry;
                    m_obeToolTable.ComponentValue["TableMill.Inp_ToolWear[" + szRowNo + "]"] = oTemp.RadiusWear;
                    // Hint labels show the allowed wear change, e.g. "INC:+/-0.500" for a limit of
                    // 0.5 with 3 decimals.
                    m_obeToolTable.ComponentProperty["TableMill.Inp_ToolWear[" + szRowNo + "].HintLabel"] = ("INC:+/-") + wearMax.ToString("F" + m_nFloatPoint.ToString());

                    m_obeToolTable.ComponentValue["TableMill.Inp_LengthGeometry[" + szRowNo + "]"] = oTemp.LengthGeometry;
                    m_obeToolTable.ComponentValue["TableMill.Inp_LengthWear[" + szRowNo + "]"] = oTemp.LengthWear;
                    m_obeToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + szRowNo + "].HintLabel"] = ("INC:+/-") + wearMax.ToString("F" + m_nFloatPoint.ToString());
                }
            }
            catch (Exception E)
            {
                // Any exception while filling the page is shown as a message instead of being
                // passed on; rows filled before it keep their new values.
                ShowMessageBox.Show(E.Message);
            }
        }
    }
}
