/*
 * Displays and edits a lathe tool offset table in one of three kinds: per-axis wear, per-axis
 * length geometry, or nose radius, nose wear and nose direction. Menu actions pick the kind
 * through ShowMenuToolSet. That method relabels and reshapes the browser grid with
 * ChangeToolTable, then fills it from the CNC tool table with UpdateToolLatheData, which a 300 ms
 * timer repeats while the screen is shown. Focus changes record the selected row and column.
 * OnRequestEdit gates each edit. OnEditorClose then parses the input line for a mode or axis
 * prefix, scales the number and hands it to UpdateToolData, which range-checks it and writes it
 * back with PutLatheTool. These steps share the current table kind, page, row, column and tool
 * cursor, plus the decimal count that NormalizeValue sets.
 */
using System;

using SYMERIX.OpenInstaller.Utility.Plugin;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.OBControl;


namespace Calleno.MMICommon
{
    /// <summary>
    /// On_Init must run before the screen is shown or hidden, because the grid and the timer it
    /// drives are only created there.
    /// </summary>
    public class Scr_ToolLathe : ScreenBase
    {
        #region buffer
        /// <summary>
        /// Browser control holding the whole grid; it stays null until On_Init creates it.
        /// </summary>
        OB_Extension m_obeToolTable;
        /// <summary>
        /// Drives the periodic redraw of the current page; it is enabled only between On_Show and
        /// On_Hide.
        /// </summary>
        System.Windows.Forms.Timer m_tmr300ms;
        /// <summary>
        /// Zero-based page index; page p shows tool numbers p*m_nToolsPerPage+1 through
        /// (p+1)*m_nToolsPerPage.
        /// </summary>
        int m_nPageNo = 0;
        /// <summary>
        /// Tool number under the cursor, computed as page*m_nToolsPerPage + row with a 1-based row;
        /// for example, page 2 with 12 tools per page and row 4 gives tool 28.
        /// </summary>
        int m_nToolCursorNo = 0;
        /// <summary>
        /// 1-based row parsed from the bracket of the focused component name.
        /// </summary>
        int m_nPageRowNo = 0;
        /// <summary>
        /// Zero-based column taken from the trailing digit of the field name minus one, so Field3
        /// gives 2; UpdateToolData uses it to pick the axis when no axis prefix was typed.
        /// </summary>
        int m_nPageColNo = 0;
        /// <summary>
        /// Decimal places used for rounding and hint text; only NormalizeValue assigns it, so it
        /// reflects the most recent NormalizeValue call, which every UpdateToolLatheData refresh
        /// makes.
        /// </summary>
        int m_nFloatPoint;
        #endregion

        /// <summary>
        /// Rectangle of the Pan_BackBone panel read from Backgnd.xml; ShowMenuToolSet moves the
        /// screen to its top-left corner.
        /// </summary>
        CustomApi.PanelRectangle m_Rect = CustomApi.GetPanelRectangle(Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"), "Pan_BackBone");

        /// <summary>
        /// Its integer value indexes the per-kind focus arrays and offsets registry entry 4010; it
        /// stays None until the first ShowMenuToolSet call.
        /// </summary>
        ToolSetType m_TableType = ToolSetType.None;
        /// <summary>
        /// 12 rows by 8 pages gives 96 tools; the new-MMI layout of 8 rows by 12 pages in On_Init
        /// keeps the same 96.
        /// </summary>
        int m_nToolsPerPage = 12;
        int m_nMaxPageCount = 8;

        /// <summary>
        /// Field part of the focused component, such as Field2; the nose branches and the input
        /// checks compare against it.
        /// </summary>
        string m_szToolFieldName = "";
        /// <summary>
        /// Full name of the focused input, used as the target when a written value is echoed back
        /// into the cell.
        /// </summary>
        string m_szInputFieldName = "";
        /// <summary>
        /// Axis prefix set by OnEditorClose and consumed and cleared by UpdateToolData; empty means
        /// the column decides the axis.
        /// </summary>
        string m_szAxisName = "";
        /// <summary>
        /// Cell text captured when editing starts, put back when the typed input is rejected or
        /// only switches the mode.
        /// </summary>
        string m_szOldString = "";

        /// <summary>
        /// Last focused component per table kind, indexed by the kind's value; an empty entry makes
        /// ChangeToolTable fall back to the first field of row 1.
        /// </summary>
        string[] m_szPageFocusComponent = new string[] { "", "", "", "" };
        /// <summary>
        /// Last page per table kind, restored by ChangeToolTable when that kind is shown again.
        /// </summary>
        int[] m_nPageFocusNo = new int[4];

        #region Initial
        /// <summary>
        /// Only sets the name and size and registers the menu actions; the grid and timer wait for
        /// On_Init.
        /// </summary>
        public Scr_ToolLathe()
        {
            this.ScreenName = "Scr_ToolLathe";
            this.ClientSize = Tools.ReLayout.Size(724, 410);
            InitFenuActionDic();
        }
        public override void On_Init()
        {
            // Makes repeated On_Init calls do nothing once the screen is loaded.
            if (isLoaded == true) return;

            m_obeToolTable = new OB_Extension();
            m_tmr300ms = new System.Windows.Forms.Timer();


            AddBrowserControlIntoScreen(m_obeToolTable);

            m_obeToolTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_obeToolTable.HStretch = Tools.ReLayout.HStretch;
            m_obeToolTable.VStretch = Tools.ReLayout.VStretch;
            m_obeToolTable.Location = new Point(0, 0);
            m_obeToolTable.Size = new Size(this.Width, this.Height);
            m_obeToolTable.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_obeToolTable_OnFocusChanged);
            m_obeToolTable.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_obeToolTable_OnEditorClose);
            m_obeToolTable.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(m_obeToolTable_OnErrorMessage);
            m_obeToolTable.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_obeToolTable_OnHintChanged);
            m_obeToolTable.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_obeToolTable_OnRequestEdit);

            m_obeToolTable.BackColor = System.Drawing.Color.FromArgb(208, 208, 208);
            // The layout from ToolLathe.xml supplies the component names used throughout, such as
            // TableLathe.Inp_FieldN[row], TableLathe.lbl_ToolNo[row] and Lab_FieldN.
            m_obeToolTable.LoadPage_OB_Extension(Paths.Res.RePath("\\Common\\AppData\\ToolLathe.xml"), true);

            // Refreshing stays off until On_Show turns it on.
            m_obeToolTable.RefreshEnabled = false;

            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);

            // The new-MMI layout shows fewer rows per page, so it needs more pages to cover the
            // same tools.
            if (Machine.isNewMMI)
            {
                m_nToolsPerPage = 8;
                m_nMaxPageCount = 12;
            }
            // Now that the grid exists, fit it to the client rectangle.
            OnResize(null);
        }
        /// <summary>
        /// Restarts the timer, grid refresh and coordinate updates that On_Hide stops, then gives
        /// the grid keyboard focus.
        /// </summary>
        public override void On_Show()
        {
            m_tmr300ms.Enabled = true;
            m_obeToolTable.RefreshEnabled = true;
            m_obeToolTable.UpdateCoordData(true);
            m_obeToolTable.BringToFront();
            SetChildFocus();

        }
        /// <summary>
        /// Stops the timer and grid updates so no CNC reads happen while the screen is hidden.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_tmr300ms.Enabled = false;
            m_obeToolTable.UpdateCoordData(false);
            m_obeToolTable.RefreshEnabled = false;
        }
        /// <summary>
        /// F9 opens the lathe tool help, and PageUp and PageDown page through the table with
        /// wraparound; other keys, Escape included, do nothing here.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F9:
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpLatheTool.htm", ""));
                    break;
                case Keys.PageDown:
                    // With 8 pages, PageDown from page 7 wraps to page 0. The row is kept, so row
                    // 5 lands on tool 5.
                    m_nPageNo++;
                    if (m_nPageNo >= m_nMaxPageCount) m_nPageNo = 0;
                    // Stores the new page for the current kind so ChangeToolTable restores it
                    // later; this indexes by the kind's value, so a kind must already be chosen.
                    m_nPageFocusNo[(int)m_TableType] = m_nPageNo;
                    m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                    UpdateToolLatheData(m_nPageNo);
                    break;
                case Keys.PageUp:
                    m_nPageNo--;
                    // PageUp from page 0 wraps to the last page, which is page 7 with the default
                    // 8 pages.
                    if (m_nPageNo < 0) m_nPageNo = m_nMaxPageCount - 1;
                    m_nPageFocusNo[(int)m_TableType] = m_nPageNo;
                    m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                    UpdateToolLatheData(m_nPageNo);
                    break;
                case Keys.Escape:
                    break;
            }

        }
        public override void SetChildFocus()
        {
            m_obeToolTable.Focus();
        }
        /// <summary>
        /// Stores the operator's input line; AnalysisInput parses this text when the editor closes.
        /// </summary>
        public override void ReadInputLine(string Value)
        {
            InputLineValue = Value;
        }

        /// <summary>
        /// Keeps the grid filling the client rectangle whenever the screen resizes.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rectangle = GetClientRect();
            // The grid is null until On_Init, and the constructor's ClientSize assignment can
            // already raise a resize.
            if (m_obeToolTable != null)
            {
                m_obeToolTable.Location = new Point(rectangle.X, rectangle.Y);
                m_obeToolTable.Size = new Size(rectangle.Width, rectangle.Height);
            }

            base.OnResize(e);
        }

        /// <summary>
        /// Wear, Length and Nose map to 0, 1 and 2, which index the per-kind arrays and select
        /// registry 4010, 4011 or 4012; None (-1) means no table has been chosen yet.
        /// </summary>
        enum ToolSetType
        {
            None = -1,
            Wear = 0,
            Length = 1,
            Nose = 2
        }
        #endregion

        #region "Fenu Action"
        /// <summary>
        /// Binds the action names the menu system raises to this screen's handlers; several names
        /// all open the wear table.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowMenuToolSetLathe", new ScreenBase.DoActionHandler(DoShowMenuToolWear));
            AddAction("ShowMenuToolSetWithoutFenuLathe", new ScreenBase.DoActionHandler(DoShowMenuToolWearWithoutFenu));
            AddAction("DoSetToolNose", new ScreenBase.DoActionHandler(DoShowMenuToolNose));
            AddAction("DoSetToolLength", new ScreenBase.DoActionHandler(DoShowMenuToolLength));
            AddAction("DoSetToolWear", new ScreenBase.DoActionHandler(DoShowMenuToolWear));
            AddAction("DoToolWearLathe", new ScreenBase.DoActionHandler(DoShowMenuToolWear));
            AddAction("ShowToolOffsetLastTimeUsed", new ScreenBase.DoActionHandler(ShowToolOffsetLastTimeUsed));
            AddAction("SwitchToolWearOrLength", new ScreenBase.DoActionHandler(SwitchToolWearOrLength));
            AddAction("ShowToolOffsetLastTimeUsedFK", new ScreenBase.DoActionHandler(ShowToolOffsetLastTimeUsedFK));
        }

        /// <summary>
        /// Reopens whichever kind was shown last and changes the menu; before any kind has been
        /// shown it opens Wear.
        /// </summary>
        private void ShowToolOffsetLastTimeUsed(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            if (m_TableType == ToolSetType.None)
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
            }
            else
            {
                ShowMenuToolSet(m_TableType, true);
            }
        }

        /// <summary>
        /// Keeps only Length; a last kind of Nose or None opens Wear instead.
        /// </summary>
        private void ShowToolOffsetLastTimeUsedFK(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            if (m_TableType == ToolSetType.Length)
            {
                ShowMenuToolSet(ToolSetType.Length, true);
            }
            else
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
            }
        }

        private void DoShowMenuToolWear(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Wear, true);
        }

        /// <summary>
        /// Opens the wear table but leaves the function key menu unchanged.
        /// </summary>
        private void DoShowMenuToolWearWithoutFenu(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Wear, false);
        }

        private void DoShowMenuToolNose(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Nose, true);
        }

        private void DoShowMenuToolLength(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Length, true);
        }

        /// <summary>
        /// Toggles between the two kinds: from Wear it goes to Length without changing the menu,
        /// and from any other kind it goes to Wear and changes the menu.
        /// </summary>
        private void SwitchToolWearOrLength(object sender, EventArgs e)
        {
            if (m_TableType == ToolSetType.Wear)
            {
                ShowMenuToolSet(ToolSetType.Length, false);
            }
            else
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
            }
        }

        /// <summary>
        /// The kind is stored before ChangeToolTable runs, because that method reads m_TableType to
        /// pick which remembered focus and page to restore. The order is: captions, reshape, fill,
        /// then the optional menu switch.
        /// </summary>
        private void ShowMenuToolSet(ToolSetType type, bool bChangeFenu)
        {
            RaiseSwitchScreen();
            Location = new Point(m_Rect.Left, m_Rect.Top);

            m_TableType = type;
            switch (type)
            {
                case ToolSetType.Length:                                                                     //長度
                    m_obeToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolLength");
                    // Registry 4011 holds Length's input mode: 0 shows absolute input, and any
                    // other value shows incremental. ChangeInputMode writes the same entry as 4010
                    // + 1.
                    if (Cnc.RegistryVar[4011] == 0)
                        m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
                    ChangeToolTable(1);
                    break;
                case ToolSetType.Nose:                                                                       //刀尖
                    m_obeToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNose");
                    // Registry 4012 holds the Nose input mode, the entry ChangeInputMode writes as
                    // 4010 + 2.
                    if (Cnc.RegistryVar[4012] == 0)
                        m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
                    ChangeToolTable(2);
                    break;
                // Wear branch; registry 4010 holds its input mode.
                default:                                                                                     //磨耗
                    m_obeToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolWear");
                    if (Cnc.RegistryVar[4010] == 0)
                        m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
                    ChangeToolTable(0);
                    break;
            }
            // Fills the grid from the page that ChangeToolTable just restored for this kind.
            UpdateToolLatheData(m_nPageNo);

            // The menu is swapped only when asked: the new-MMI lathe uses the Offset menu, and
            // every other machine uses MenuToolSet.
            if (bChangeFenu)
            {
                if (Machine.isNewMMI && Machine.isLathe)
                {
                    CustomApi.ChangeFenuDependOnType("Offset", 1);
                }
                else
                {
                    CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
                }
            }
        }

        /// <summary>
        /// nFunction selects the layout: 0 is wear, 1 is length, 2 is nose (three columns) and 3 is
        /// a single angle column. The method first restores this kind's remembered focus and page
        /// and recomputes the cursor from the current row.
        /// </summary>
        private void ChangeToolTable(int nFunction)
        {
            int i;
            int j;

            if (m_szPageFocusComponent[(int)m_TableType].Length > 0)
            {
                m_obeToolTable.SetFocusTo(m_szPageFocusComponent[(int)m_TableType]);
            }
            else
            {
                m_obeToolTable.SetFocusTo("TableLathe.Inp_Field1[1]");
            }

            m_nPageNo = m_nPageFocusNo[(int)m_TableType];
            m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;

            // Wear and length both use one column per axis.
            if (nFunction < 2)
            {
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    // Shows the first Machine.Axis.CountOfEnabled fields in every row; the third
                    // column gets the Double:L input format.
                    for (j = 1; j <= Machine.Axis.CountOfEnabled; j++)
                    {
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "True";
                        if (j == 3)
                            m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].InputFormat"] = "Double:L";
                    
                    }
                    // Hides the fields after the enabled count, up to the sixth.
                    for (j = Machine.Axis.CountOfEnabled + 1; j <= 6; j++)
                    {
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                    }
                }

                // Labels are numbered consecutively over axes that are enabled, visible and
                // linear. If only axes 0 and 2 qualify, Lab_Field1 and Lab_Field2 get those axis
                // names followed by the wear or length suffix.
                int nLabelIndex = 1;
                for (i = 0; i < 6; i++)
                {
                    if (Machine.Axis.isEnable(i) && Machine.Axis.isVisible(i) && Machine.Axis.isLinear(i))
                    {
                        m_obeToolTable.ComponentProperty["Lab_Field" + nLabelIndex.ToString() + ".Visible"] = "True";
                        if (nFunction == 0)
                        {
                            m_obeToolTable.ComponentProperty["Lab_Field" + nLabelIndex.ToString() + ".Caption"] = Machine.Axis.GetName(i) + ResMap.Lookup("MMI::Tool4T::ToolAxisWear");
                        }
                        if (nFunction == 1)
                        {
                            m_obeToolTable.ComponentProperty["Lab_Field" + nLabelIndex.ToString() + ".Caption"] = Machine.Axis.GetName(i) + ResMap.Lookup("MMI::Tool4T::ToolAxisLength");
                        }
                        nLabelIndex++;
                    }
                }
                // Only the captions of the leftover labels are cleared; their visibility is not
                // changed.
                for (i = nLabelIndex; i <= 6; i++)
                {
                    m_obeToolTable.ComponentProperty["Lab_Field" + i.ToString() + ".Caption"] = "";
                }
            }
            // Nose layout: column 1 is the nose radius, column 2 the nose wear, and column 3 the
            // nose direction entered as a Long integer.
            if (nFunction == 2)
            {
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    for (j = 1; j <= 3; j++)
                    {
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "True";
                        if (j == 1)
                        {
                            m_obeToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNoseRadius");
                        }
                        if (j == 2)
                        {
                            m_obeToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNoseWear");
                        }
                        if (j == 3)
                        {
                            m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].InputFormat"] = "Long";
                            m_obeToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNoseDir");
                        }
                    }
                    // Fields 4 to 6 are hidden and their labels blanked in every row.
                    for (j = 4; j <= 6; j++)
                    {
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                        m_obeToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                    }
                }
            }
            // Angle layout: column 1 alone is visible, captioned with the tool angle text.
            if (nFunction == 3)
            {
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    m_obeToolTable.ComponentProperty["TableLathe.Inp_Field1[" + i.ToString() + "].Visible"] = "True";
                    m_obeToolTable.ComponentProperty["Lab_Field1.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolAngle");
                    for (j = 2; j <= 6; j++)
                    {
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                        m_obeToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                    }
                }
            }
        }

        /// <summary>
        /// nInputMode is 0 for absolute and 1 for incremental, and szInputValue is numeric text
        /// already scaled by OnEditorClose. One value of the tool at m_nToolCursorNo is written,
        /// chosen by the table kind and the focused field. An empty szInputValue writes nothing.
        /// </summary>
        private void UpdateToolData(int nInputMode, string szInputValue)
        {
            Cnc.TLatheTool tool = null;
            int nAxisIndex = 0;
            double d = 0;
            int i = 0;
            // A copy is kept because the prefix search below clears m_szAxisName, while the later
            // length branch still needs the prefix to decide whether to zero the wear.
            string szAxisName = m_szAxisName;

            // With no prefix, the focused column is mapped to a machine axis by skipping parameter
            // axes that fail the correspondence, type or name checks.
            if (m_szAxisName.Length == 0)
            {
                int nSkipAxisCount = 0;
                // Example: for column 1 where axis 1 is skipped, axis 0 gives no match, axis 1
                // raises the skip count to 1, and axis 2 matches because 2 == 1 + 1. If no axis
                // matches, i stays 0.
                for (nAxisIndex = 1; nAxisIndex <= 6; nAxisIndex++)
                {
                    if (Machine.Param.AxisCorrespond[nAxisIndex - 1] == 0 || Machine.Param.AxisType[nAxisIndex - 1] != 0
                        || Machine.Param.AxisName[nAxisIndex - 1] > 10000)
                    {
                        nSkipAxisCount++;
                    }
                    if (nAxisIndex - 1 == m_nPageColNo + nSkipAxisCount)
                    {
                        i = nAxisIndex - 1;
                        break;
                    }
                }
            }
            else
            {
                // With an axis prefix, the axis is found among the enabled, visible, linear axes,
                // counting label positions the same way ChangeToolTable does.
                i = -1;
                int nLabelIndex = 0;
                for (int axIndex = 0; axIndex < 6; axIndex++)
                {
                    if (Machine.Axis.isEnable(axIndex) && Machine.Axis.isVisible(axIndex) && Machine.Axis.isLinear(axIndex))
                    {
                        nLabelIndex++;
                        if (Machine.Axis.GetName(axIndex) == m_szAxisName)
                        {
                            i = axIndex;
                            m_szAxisName = "";
                            // Moves focus to that axis's column in the current row so the echoed
                            // value lands in the matching cell.
                            m_obeToolTable.SetFocusTo("TableLathe.Inp_Field" + nLabelIndex.ToString() + "[" + m_nPageRowNo.ToString() + "]");
                            break;
                        }
                    }
                }
                // A prefix that names no qualifying axis clears the prefix and writes nothing.
                if (i == -1)
                {
                    m_szAxisName = "";
                    return;
                }
            }


            tool = Cnc.ToolTable.Lathe[m_nToolCursorNo];

            if ((int)m_TableType == 0 && szInputValue.Length != 0) // 磨耗補正
            {
                double nAbsValue = 0;
                if (nInputMode == 0) // 絕對輸入
                {
                    // In absolute mode the limit applies to the size of the change: a stored 0.050
                    // and a new value of 0.030 give 0.020.
                    nAbsValue = Math.Abs(tool.LengthWear[i] - Convert.ToDouble(szInputValue));
                }
                else if (nInputMode == 1) // 增量輸入
                {
                    nAbsValue = Math.Abs(Convert.ToDouble(szInputValue));
                }
                // The limit is WearCompMax scaled by NormalizeValue; for example, precision 2 in
                // metric turns 5000 into 5.0.
                d = NormalizeValue(Machine.Param.WearCompMax);
                // An over-limit change only shows a message; nothing is stored.
                if (nAbsValue > d)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                }
                else
                {
                    if (nInputMode == 1) // 增量輸入
                    {
                        tool.LengthWear[i] = tool.LengthWear[i] + Convert.ToDouble(szInputValue);
                    }
                    else if (nInputMode == 0) // 絕對輸入
                    {
                        tool.LengthWear[i] = Convert.ToDouble(szInputValue);
                    }
                    // Writes the one axis with Dimension_15, the selector used for wear writes.
                    Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, i, Cnc.ToolCompenstation.Dimension_15);
                }
                // The cell shows the rounded size of the change; the UpdateToolLatheData call that
                // follows in OnEditorClose redraws it with the stored wear.
                nAbsValue = Math.Round(nAbsValue, m_nFloatPoint);
                m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = nAbsValue.ToString();
            }
            // For length, the new geometry, whether base plus increment or the absolute value,
            // must pass CheckInputValueOverFlow; on overflow the method returns without writing.
            if (m_TableType == ToolSetType.Length) //長度
            {
                double tempVal = 0;
                if (nInputMode == 1 && szInputValue.Length != 0) // 增量輸入
                {
                    tempVal = tool.LengthGeometry[i] + Convert.ToDouble(szInputValue);
                    if (CheckInputValueOverFlow(tempVal))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }
                    tool.LengthGeometry[i] = tempVal;
                    // Wear for that axis is reset to 0 only when the typed axis prefix contains
                    // one of these letters; without a prefix szAxisName is empty and the wear is
                    // kept.
                    if ((szAxisName.IndexOf("X") > -1) || (szAxisName.IndexOf("Y") > -1) || (szAxisName.IndexOf("Z") > -1) ||
                        (szAxisName.IndexOf("B") > -1) || (szAxisName.IndexOf("C") > -1) || (szAxisName.IndexOf("U") > -1) ||
                        (szAxisName.IndexOf("V") > -1) || (szAxisName.IndexOf("W") > -1))
                        tool.LengthWear[i] = 0;
                    Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, i, Cnc.ToolCompenstation.Dimension_14);
                }
                if (nInputMode == 0 && szInputValue.Length != 0) // 絕對輸入
                {
                    tempVal = Convert.ToDouble(szInputValue);
                    if (CheckInputValueOverFlow(tempVal))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }
                    tool.LengthGeometry[i] = tempVal;
                    if ((szAxisName.IndexOf("X") > -1) || (szAxisName.IndexOf("Y") > -1) || (szAxisName.IndexOf("Z") > -1) ||
                        (szAxisName.IndexOf("B") > -1) || (szAxisName.IndexOf("C") > -1) || (szAxisName.IndexOf("U") > -1) ||
                        (szAxisName.IndexOf("V") > -1) || (szAxisName.IndexOf("W") > -1))
                        tool.LengthWear[i] = 0;
                    Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, i, Cnc.ToolCompenstation.Dimension_14);
                }
                tempVal = Math.Round(tempVal, m_nFloatPoint);
                m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tempVal.ToString();
            }
            // For the nose, the focused field decides what is written: Field1 is the radius,
            // Field2 the nose wear and Field3 the direction.
            if (m_TableType == ToolSetType.Nose) //刀尖
            {
                if (nInputMode == 1 && szInputValue.Length != 0) // 增量輸入
                {
                    if (m_szToolFieldName == "Field1") //刀尖半徑
                    {
                        // Incremental radius: the stored radius plus the input, range-checked like
                        // length, then written with Dimension_12.
                        double tempVal = tool.RadiusGeometry + Convert.ToDouble(szInputValue);
                        if (CheckInputValueOverFlow(tempVal))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            return;
                        }
                        tool.RadiusGeometry = tempVal;
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.Dimension_12);
                        tempVal = Math.Round(tempVal, m_nFloatPoint);
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tempVal.ToString();
                    }
                    if (m_szToolFieldName == "Field2") //刀尖磨耗
                    {
                        // Incremental nose wear: the wear limit applies to the increment itself,
                        // not to the resulting total.
                        double nAbsValue = Math.Abs(Convert.ToDouble(szInputValue));
                        d = NormalizeValue(Machine.Param.WearCompMax);
                        if (nAbsValue > d)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        }
                        else
                        {
                            tool.RadiusWear = tool.RadiusWear + Convert.ToDouble(szInputValue);
                            Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.Dimension_13);
                            nAbsValue = Math.Round(nAbsValue, m_nFloatPoint);
                            m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = nAbsValue.ToString();
                        }
                    }
                    // Only directions 0 to 9 are accepted. Input that fails to parse as a short is
                    // swallowed by the catch, so the stored direction is written back unchanged
                    // and shown in the cell.
                    if (m_szToolFieldName == "Field3")//刀尖方位
                    {
                        try
                        {
                            short nToolNose = Convert.ToInt16(szInputValue);
                            if (nToolNose >= 0 && nToolNose <= 9)
                                tool.ToolNose = nToolNose;
                            else
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                        }
                        catch
                        {
                        }
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.Dimension_10);
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tool.ToolNose.ToString();
                    }

                }
                if (nInputMode == 0 && szInputValue.Length != 0) // 絕對輸入
                {
                    if (m_szToolFieldName == "Field1") //刀尖半徑
                    {
                        double tempVal = Convert.ToDouble(szInputValue);
                        if (CheckInputValueOverFlow(tempVal))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            return;
                        }
                        tool.RadiusGeometry = tempVal;
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.Dimension_12);
                        tempVal = Math.Round(tempVal, m_nFloatPoint);
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tempVal.ToString();
                    }
                    if (m_szToolFieldName == "Field2") //刀尖磨耗
                    {
                        // Absolute nose wear: the limit applies to the difference between the
                        // stored and the new value, as in the wear branch.
                        double nAbsValue = Math.Abs(tool.RadiusWear - Convert.ToDouble(szInputValue));
                        d = NormalizeValue(Machine.Param.WearCompMax);
                        if (nAbsValue > d)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        }
                        else
                        {
                            tool.RadiusWear = Convert.ToDouble(szInputValue);
                            Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.Dimension_13);
                            nAbsValue = Math.Round(nAbsValue, m_nFloatPoint);
                            m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = nAbsValue.ToString();
                        }
                    }
                    if (m_szToolFieldName == "Field3")//刀尖方位
                    {
                        try
                        {
                            short nToolNose = Convert.ToInt16(szInputValue);
                            if (nToolNose >= 0 && nToolNose <= 9)
                                tool.ToolNose = nToolNose;
                            else
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                        }
                        catch
                        {
                        }
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.Dimension_10);
                        m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tool.ToolNose.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Each row's tool number is PageNo*m_nToolsPerPage + row; for example, page 1 with 12 per
        /// page makes row 3 tool 15. NormalizeValue is called first, so m_nFloatPoint is current
        /// for the hints and for the rounding OnEditorClose does later.
        /// </summary>
        private void UpdateToolLatheData(int PageNo)
        {
            try
            {
                int i;
                int j;
                int nToolNo;
                double d;

                Cnc.TLatheTool tool = null;
                d = NormalizeValue(Machine.Param.WearCompMax);

                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    nToolNo = PageNo * m_nToolsPerPage + i;
                    m_obeToolTable.ComponentProperty["TableLathe.lbl_ToolNo[" + i.ToString() + "].Caption"] = nToolNo.ToString();
                    tool = Cnc.ToolTable.Lathe[nToolNo];

                    // Nose rows fill three fields. The wear hint shows the increment limit, such
                    // as INC:+/-5.000 when m_nFloatPoint is 3, and the direction hint shows 0~9.
                    if (m_TableType == ToolSetType.Nose)
                    {
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field1[" + i.ToString() + "].Value"] = tool.RadiusGeometry.ToString();
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field1[" + i.ToString() + "].HintLabel"] = "";
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field2[" + i.ToString() + "].Value"] = tool.RadiusWear.ToString();
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field2[" + i.ToString() + "].HintLabel"] = "";
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field2[" + i.ToString() + "].HintLabel"] = "INC:+/-" + d.ToString("F" + m_nFloatPoint.ToString());
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field3[" + i.ToString() + "].Value"] = tool.ToolNose.ToString();
                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field3[" + i.ToString() + "].HintLabel"] = "0~9";
                    }
                    else
                    {
                        // Uses the same enabled, visible and linear filter as the ChangeToolTable
                        // labels, so field n always shows the axis captioned in Lab_Field n. When
                        // the kind is None, no case matches and only the tool numbers are written.
                        int nInpFieldIndex = 1;
                        for (j = 1; j <= 6; j++)
                        {
                            if (Machine.Axis.isEnable(j - 1) && Machine.Axis.isVisible(j - 1) && Machine.Axis.isLinear(j - 1))
                            {
                                switch (m_TableType)
                                {
                                    case ToolSetType.Wear:
                                        m_obeToolTable.ComponentValue["TableLathe.Inp_Field" + nInpFieldIndex.ToString() + "[" + i.ToString() + "]"] = tool.LengthWear[j - 1];
                                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + nInpFieldIndex.ToString() + "[" + i.ToString() + "].HintLabel"] = "";
                                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + nInpFieldIndex.ToString() + "[" + i.ToString() + "].HintLabel"] = "INC:+/-" + d.ToString("F" + m_nFloatPoint.ToString());
                                        break;
                                    case ToolSetType.Length:
                                        m_obeToolTable.ComponentValue["TableLathe.Inp_Field" + nInpFieldIndex.ToString() + "[" + i.ToString() + "]"] = tool.LengthGeometry[j - 1];
                                        m_obeToolTable.ComponentProperty["TableLathe.Inp_Field" + nInpFieldIndex.ToString() + "[" + i.ToString() + "].HintLabel"] = "";
                                        break;
                                }
                                nInpFieldIndex++;
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Any failure while filling the grid is shown as a message box; the timer calls
                // this method every 300 ms.
                ShowMessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Returns true when the value falls outside the input limits; the unit setting picks the
        /// metric or the inch pair of limits.
        /// </summary>
        private bool CheckInputValueOverFlow(double Value)
        {
            if (Machine.State.isSI_Unit)
            {
                if ((Value > Machine.Limit.InputMaxValue) || (Value < Machine.Limit.InputMinValue))
                    return true;
            }
            else
            {
                if ((Value > Machine.Limit.InputInchMaxValue) || (Value < Machine.Limit.InputInchMinValue))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a raw integer to display units and sets m_nFloatPoint. Example: precision 3 in
        /// metric turns 12345 into 1.2345 with 4 decimals, and in inch divides by 10 again to
        /// 0.12345 with 5 decimals. Only precisions 1 to 3 scale the value or set m_nFloatPoint
        /// outright.
        /// </summary>
        private double NormalizeValue(double Value)
        {
            switch (Machine.Param.CtrlPrecision)
            {
                case 1:
                    m_nFloatPoint = 2;
                    Value = Value / 100;
                    break;
                case 2:
                    m_nFloatPoint = 3;
                    Value = Value / 1000;
                    break;
                case 3:
                    m_nFloatPoint = 4;
                    Value = Value / 10000;
                    break;
            }
            if (!(Machine.State.isSI_Unit))
            {
                m_nFloatPoint++;
                Value = Value / 10;
            }
            return Value;
        }

        enum InpFormat
        {
            prefix_mode = 0,
            prefix_axis = 1,
            nonPrefix = 2,
        }

        /// <summary>
        /// Checks the number part against what the current kind and field accept: a plain number is
        /// always checked as a number, while the prefixes are allowed only in some cases.
        /// </summary>
        private bool CheckInpFormatValid(InpFormat inpType, string szRootPart)
        {
            switch (inpType)
            {
                case InpFormat.nonPrefix:
                    {
                        return Utility.isNumber(szRootPart);
                    }
                case InpFormat.prefix_axis:
                    {
                        if (m_TableType == ToolSetType.Length)
                        {
                            return Utility.isNumber(szRootPart);
                        }
                        return false; // Wear. Nose not allow to use axis mode
                    }
                case InpFormat.prefix_mode:
                    {
                        // The nose direction field takes no mode prefix.
                        if ((m_TableType == ToolSetType.Nose) && (m_szToolFieldName == "Field3"))
                            return false;
                        return ((szRootPart.Length == 0) || Utility.isNumber(szRootPart));
                    }
                default:
                    {
                        return false;
                    }
            }
        }
        private InpFormat AnalysisInput(out string szPrefixMode, out string szPrefixAxis, out string szRootPart)
        {
            szPrefixMode = "";
            szPrefixAxis = "";
            szRootPart = "";
            int Equ;
            string szTmp;

            // Empty input is reported as nonPrefix with an empty number part.
            if (InputLineValue.Length <= 0)
            {
                return InpFormat.nonPrefix;
            }
            Equ = InputLineValue.IndexOf("=");
            // In the equals form, the text before = must name a qualifying axis; otherwise the
            // whole string, such as Q=1, becomes the number part and fails the number check later.
            if (Equ >= 0)
            {
                szTmp = InputLineValue.Substring(0, Equ);
                if (Machine.Axis.isEnable(szTmp) && Machine.Axis.isVisible(szTmp) && Machine.Axis.isLinear(szTmp))
                {
                    szPrefixAxis = szTmp;
                    szRootPart = InputLineValue.Substring(Equ + 1);
                }
                else
                {
                    szRootPart = InputLineValue;
                }
            }
            else
            {
                szTmp = InputLineValue.Substring(0, 1);
                if ((szTmp == "A") || (szTmp == "I"))
                {
                    szPrefixMode = szTmp;
                    szRootPart = InputLineValue.Substring(1);
                }
                else if (Machine.Axis.isEnable(szTmp) && Machine.Axis.isVisible(szTmp) && Machine.Axis.isLinear(szTmp))
                {
                    szPrefixAxis = szTmp;
                    szRootPart = InputLineValue.Substring(1);
                }
                else
                {
                    szRootPart = InputLineValue;
                }
            }
            // A mode prefix takes precedence over an axis prefix when the format is reported.
            if (szPrefixMode.Length != 0)
                return InpFormat.prefix_mode;
            if (szPrefixAxis.Length != 0)
                return InpFormat.prefix_axis;
            return InpFormat.nonPrefix;
        }
        /// <summary>
        /// When the input has no decimal point and the machine uses standard decimal entry, it is
        /// read as a raw integer and scaled; for example, 1500 becomes 1.5 at precision 2 in
        /// metric. A failed integer parse falls through to plain double parsing.
        /// </summary>
        private double getNormalizeVal(string szInputVal)
        {
            if (NeedToNormalize(szInputVal))
            {
                try
                {
                    return NormalizeValue(Convert.ToInt64(szInputVal));
                }
                catch
                {
                }
            }
            return Convert.ToDouble(szInputVal);
        }
        /// <summary>
        /// The nose direction field is excluded so a direction such as 3 is not scaled to a
        /// fraction.
        /// </summary>
        private bool NeedToNormalize(string szInputVal)
        {
            if ((m_TableType == ToolSetType.Nose) && (m_szToolFieldName == "Field3")) // exception case
            {
                return false;
            }
            else
            {
                if (szInputVal.IndexOf(".") < 0 && Machine.Param.isStdDecType)
                    return true;
                return false;
            }
        }
        private void ChangeInputMode(string szInputMode)
        {
            if (szInputMode == "A")
            {
                Cnc.RegistryVar[4010 + (int)m_TableType] = 0;
                m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
            }
            else if (szInputMode == "I")
            {
                Cnc.RegistryVar[4010 + (int)m_TableType] = 1;
                m_obeToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
            }
        }
        /// <summary>
        /// Sums two CNC state entries for the axis, scales the sum down by 10 to the power of a
        /// third entry, and subtracts the typed value. For example, a sum of 123450 with exponent 3
        /// and an input of 20 gives 103.45.
        /// </summary>
        private double ToolLengthMeasureInput(int nAxisID, double input)
        {
            return (Convert.ToDouble((Cnc.State[181 + nAxisID] + Cnc.State[301 + nAxisID]) / Math.Pow(10, Cnc.State[261 + nAxisID]))) - input;
        }


        #endregion
        #region event handler

        /// <summary>
        /// Parses a name such as TableLathe.Inp_Field2[5] into Field2, row 5, column 1 and cursor
        /// page*m_nToolsPerPage + 5, and remembers the name for the current kind. A name without
        /// Inp_ or brackets stops at the failing step inside the empty catch; m_szInputFieldName is
        /// already updated by then.
        /// </summary>
        private void m_obeToolTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szToolFieldName = "";
            string szToolRowNo = "";
            int nStart = 0;
            int nLeft = 0;
            int nRight = 0;
            try
            {
                m_szInputFieldName = e.ComponentName;
                szToolFieldName = e.ComponentName;
                nStart = szToolFieldName.IndexOf("Inp_");
                nLeft = szToolFieldName.IndexOf("[");
                nRight = szToolFieldName.IndexOf("]");
                m_szToolFieldName = szToolFieldName.Substring(nStart + 4, nLeft - nStart - 4);
                szToolRowNo = szToolFieldName.Substring(nLeft + 1, nRight - nLeft - 1);
                m_nPageRowNo = Convert.ToInt32(szToolRowNo);
                m_nPageColNo = (Convert.ToInt32((m_szToolFieldName.Substring(m_szToolFieldName.Length - 1, 1)))) - 1;
                m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + Convert.ToInt32(szToolRowNo);
                m_szPageFocusComponent[(int)m_TableType] = e.ComponentName;
            }
            catch
            {
            }

        }
        /// <summary>
        /// Forwards the grid's current hint line to the host screen.
        /// </summary>
        private void m_obeToolTable_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_obeToolTable.HintLine));
        }
        /// <summary>
        /// Marks every error the grid raises as handled; input problems are reported by
        /// OnEditorClose and UpdateToolData instead.
        /// </summary>
        private void m_obeToolTable_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
        }
        /// <summary>
        /// Fetches the input line first, then checks the permission for the edit action matching
        /// the current kind. When the kind is None, the action name stays empty.
        /// </summary>
        private void m_obeToolTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            RaiseReadInputLine(this, this);
            string szAction = "";


            if (m_TableType == ToolSetType.Wear)
            {
                szAction = "EditToolWear";
            }
            else if (m_TableType == ToolSetType.Length)
            {
                szAction = "EditToolLength";
            }
            else if (m_TableType == ToolSetType.Nose)
            {
                szAction = "EditToolNose";
            }

            // A denied permission marks the request handled and returns before anything else.
            if (!AuthoManager.CheckActionValid(szAction))
            {
                e.bHandled = true;
                return;
            }


            // Saves the cell text so OnEditorClose can restore it.
            m_szOldString = m_obeToolTable.ComponentProperty[e.ComponentName + ".Value"];
            // While a cycle is started or feed-held, only wear remains editable; length and nose
            // edits are refused with a message.
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                switch (m_TableType)
                {
                    case ToolSetType.Wear:
                        break;
                    default:
                        e.bHandled = true;
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4T::SetToolLengthInthibit"),
                                             ResMap.Lookup("MMI::Tool4T::Title"));
                        break;
                }
            }
        }

        /// <summary>
        /// Parses and validates the input line, applies any mode or axis prefix, scales and rounds
        /// the number, writes it through UpdateToolData, redraws the page, and returns focus to the
        /// grid.
        /// </summary>
        private void m_obeToolTable_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            int nAbsInc;
            string szPrefixMode, szPrefixAxis, szRootPart;
            InpFormat ifType = AnalysisInput(out szPrefixMode, out szPrefixAxis, out szRootPart);
            // Invalid input restores the old text; the error message appears only if something was
            // actually typed.
            if (CheckInpFormatValid(ifType, szRootPart) == false)
            {
                m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_szOldString;
                if (szRootPart.Length + szPrefixAxis.Length + szPrefixMode.Length != 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                }
                return;
            }

            // The axis prefix is left for UpdateToolData, which consumes and clears it.
            if (szPrefixAxis.Length != 0)
            {
                m_szAxisName = szPrefixAxis;
            }
            // A mode prefix switches the kind's stored mode, which persists. When no number
            // follows, as with A alone, only the mode changes and the cell is restored.
            if (szPrefixMode.Length != 0)
            {
                ChangeInputMode(szPrefixMode);
                if (szRootPart.Length == 0)
                {
                    m_obeToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_szOldString;
                    return;
                }
            }

            // Rounded to m_nFloatPoint decimals, which the latest NormalizeValue call has set.
            double InputVal = Math.Round(getNormalizeVal(szRootPart), m_nFloatPoint);
            string TmpVal = InputVal.ToString();
            // For length with an axis prefix, the typed value is turned into a measured length,
            // and absolute mode is forced regardless of the stored mode.
            if (m_TableType == ToolSetType.Length && szPrefixAxis.Length != 0)
            {
                TmpVal = ToolLengthMeasureInput(Machine.Axis.GetID(m_szAxisName), Convert.ToDouble(TmpVal)).ToString();
                nAbsInc = 0;
            }
            else
            {
                // Otherwise, the kind's mode stored at registry 4010 + kind decides between
                // absolute and incremental.
                nAbsInc = Cnc.RegistryVar[4010 + (int)m_TableType];
            }

            // The write comes first, then the page is redrawn so the cell shows the value actually
            // stored rather than the echo written by UpdateToolData.
            UpdateToolData(nAbsInc, TmpVal);
            UpdateToolLatheData(m_nPageNo);

            m_obeToolTable.Focus();
        }

        /// <summary>
        /// Redraws the current page from the CNC tool table on every tick while the screen is
        /// shown.
        /// </summary>
        private void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            UpdateToolLatheData(m_nPageNo);

        }
        #endregion

    }
}
