/*
 * Implements the NC program text editor screen with two OCText panes. When axes groups are enabled
 * and the edited file fits the axes group count, the panes show the $1 and $2 groups of the same
 * file; otherwise only the first pane is used. On_Init builds the browser controls, reads the pane
 * rectangles and sets up the panes, and On_Show checks the file before starting the 100 ms timer.
 * That timer follows register R21 for the layout, refreshes the title labels, extends a block
 * selection and polls teach input. A 50 ms timer watches C bit 89 to switch the function buttons,
 * and key presses decide whether the panes may be edited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public partial class Scr_TxtEditor : ScreenBase_Ex
    {
        #region ...........................Enum & Const & Define.............................
        /// <summary>
        /// Key under which the first pane is registered with ExtCompManager; CheckAxesGpNum sets
        /// its nAxesGp, and save actions are built as "COMP_OCTSAVE_" plus this name.
        /// </summary>
        const string m_szOCT1_NAME = "ScrProgramEditor_Txt1";
        /// <summary>
        /// Key for the second pane, used the same way as the first; in multi-group files this pane
        /// holds the $2 section.
        /// </summary>
        const string m_szOCT2_NAME = "ScrProgramEditor_Txt2";

        /// <summary>
        /// Upper limit on Keyword groups read from KeywordSetting.xml; with 12 groups in the file
        /// only the first 10 are applied.
        /// </summary>
        const int MAXKEYWORDCOUNT = 10;
        /// <summary>
        /// Keyword items longer than this are skipped, so "G00" (3 characters) is added and
        /// "SPINDLE" (7) is not.
        /// </summary>
        const int MAXKEYWORDITEMLENGTH = 5;
        /// <summary>
        /// Cached CNC status, refreshed by Cnc_OnCncStatusChanged; OnResetHappen compares it
        /// against Busy_On to decide whether to move the caret.
        /// </summary>
        Cnc.ECncStatus m_CurStatus = Cnc.State.CncStatus;
        /// <summary>
        /// Layout mode used only by SetReplaceBoxPosition; ChangeProgramScreen switches it when the
        /// user toggles between split and full view.
        /// </summary>
        private enum EScreenCondition
        {
            FullScreen,
            SeperateScreen
        }
        #endregion

        #region .......................Private Data..........................................
        /// <summary>
        /// Pane that editing actions operate on; stays null until FocusToOCText picks one, and is
        /// set to null when neither pane has been shown.
        /// </summary>
        private OCText m_octCurrentFocus;
        /// <summary>
        /// First pane: the whole file, or the $1 section in a multi-group file.
        /// </summary>
        private OCText m_octProgEditor;
        /// <summary>
        /// Second pane: the $2 section of a multi-group file; it starts in browse mode.
        /// </summary>
        private OCText m_octProgEditor2;
        private EScreenCondition m_ScreenCondition;

        /// <summary>
        /// Set only when InitialOCText has to create the first pane instead of finding it
        /// registered; while true the layout methods keep that pane hidden.
        /// </summary>
        private bool m_bNeverShown_OCT1;
        /// <summary>
        /// Same as the flag above, for the second pane; ChangeProgramScreen does nothing while
        /// either flag is set.
        /// </summary>
        private bool m_bNeverShown_OCT2;

        /// <summary>
        /// Rectangle for a single pane filling the edit area, from "Pan_SingleText" in
        /// ProgramEditor.xml.
        /// </summary>
        private CustomApi.PanelRectangle m_rect_single_OCT;
        /// <summary>
        /// Rectangles for the left and right panes in split view, from "Pan_Text1" and "Pan_Text2".
        /// </summary>
        private CustomApi.PanelRectangle m_rect_seprate_OCT1;
        private CustomApi.PanelRectangle m_rect_seprate_OCT2;
        /// <summary>
        /// Background panel rectangle from Backgnd.xml; SetReplaceBoxPosition anchors the find box
        /// to its right edge and top.
        /// </summary>
        private CustomApi.PanelRectangle m_PanBackRect;

        /// <summary>
        /// Teach coordinate panel; its window handle is the target of the polled device buffer, so
        /// it must exist before RegisterPollingDevice runs.
        /// </summary>
        private OB_Extension m_obeTeachCoord;// Teach infomation
        /// <summary>
        /// Browser that holds the labels lbl_Text1 and lbl_Text2 above the panes; the layout and
        /// title code write their properties through ComponentProperty.
        /// </summary>
        private OCBrowser m_ocbProgram;

        /// <summary>
        /// Teach helper whose Put* methods are bound straight to the teach actions in
        /// InitFenuActionDic.
        /// </summary>
        private TeachFunc m_TeachUtil = new TeachFunc();

        /// <summary>
        /// Find/replace popup; while it is ActivePanel, key presses go to it instead of the panes.
        /// </summary>
        private Scr_MMIReplace m_ReplaceBox;
        /// <summary>
        /// Runs from On_Init onward, whether or not the screen is shown, to track C bit 89.
        /// </summary>
        private Timer m_tmr_50ms;
        /// <summary>
        /// Enabled in On_Show and disabled in On_Hide, so layout, title and teach polling happen
        /// only while the screen is visible.
        /// </summary>
        private Timer m_tmr_100ms;// Focus, Position Update, Teach
        /// <summary>
        /// Write time of the program file, recorded after each save.
        /// </summary>
        private DateTime m_LastWriteTime;

        /// <summary>
        /// Canned cycle menu popup; its DoCycleSelected event feeds Scr_Menu_DoCycleSelected.
        /// </summary>
        private Scr_CycleMenu m_scrMenu;
        /// <summary>
        /// Canned cycle parameter form; its DoInputOk event returns the finished block to
        /// Scr_CycleInput_DoInputOk.
        /// </summary>
        private Scr_CycleInput m_scrCycleInput;

        /// <summary>
        /// Holds a CycleInputType value: Insert adds the cycle block as a new line after the cursor
        /// line, and any other value replaces the cursor line.
        /// </summary>
        private int m_nInsertMode;
        /// <summary>
        /// Zero-based start line of the block selection; the 100 ms tick swaps start and end so
        /// that start is never greater than end there.
        /// </summary>
        private int m_nBlockStartPos;
        private int m_nBlockEndPos;
        /// <summary>
        /// Block edit state: 0 is idle, 1 means a start line is marked and the selection follows
        /// the cursor, 2 means the block is fixed; a selection change in state 2 drops back to 0.
        /// </summary>
        private int m_nInBlockEdit;
        /// <summary>
        /// Set to 1 by ShowBlockMenu and back to 0 by ExitBlockEdit; DisableFunctionButton uses it
        /// to leave the block menu when C bit 89 locks editing.
        /// </summary>
        private int m_nInEditSubMenu;
        /// <summary>
        /// 0 means nothing to paste, 1 means the clip came from a cut and is pasted once, and 2
        /// means it came from a copy and can be pasted repeatedly.
        /// </summary>
        private int m_nPasteMode;
        /// <summary>
        /// Cursor line seen at the previous 100 ms tick, so the block selection is recomputed only
        /// when the line changes.
        /// </summary>
        private int m_nPreLineNo;

        /// <summary>
        /// Text held by block cut/copy; it is separate from the text moved by the Ctrl-key actions
        /// DoKCut, DoKCopy and DoKPaste.
        /// </summary>
        private string m_szClipText;
        private string m_szFind;
        private string m_szReplace;

        /// <summary>
        /// True only when axes groups are enabled and the file fits the axes group count; it
        /// selects the "Multi" function key types, the two-pane save and the $1/$2 title form.
        /// </summary>
        private bool m_isValidMultiFile;
        /// <summary>
        /// Result of NcFile.isFitAxesGpNumber for the edited file.
        /// </summary>
        private bool m_isValidFile;

        /// <summary>
        /// True while both panes are shown side by side; ChangeProgramScreen toggles it and
        /// ChangeSeperatedStateByR21 sets it from R21.
        /// </summary>
        private bool m_bSeperated;
        /// <summary>
        /// Last R21 value seen; it starts at 0, so a first reading of 0 causes no relayout.
        /// </summary>
        private int m_nPreR21;
        /// <summary>
        /// Last C bit 89 value seen; the buttons change only when the polled value differs from
        /// this.
        /// </summary>
        private byte m_nPre_C89;
        /// <summary>
        /// Set when AssignMainProgToEditFile throws; ShowMenuProgram then shows m_szLoadErr.
        /// </summary>
        private bool m_bFileLoadErr;
        private string m_szLoadErr = "";

        /// <summary>
        /// Button set for the delete-line confirmation.
        /// </summary>
        private Frm_MMIMessageBox.InputButton m_buttons = Frm_MMIMessageBox.InputButton.YesNo;
        #endregion

        /// <summary>
        /// Creates the popups and fills the action table, so both exist before On_Init creates the
        /// browser controls.
        /// </summary>
        public Scr_TxtEditor()
        {
            CreateScreen();
            InitFenuActionDic();
            m_szClipText = "";

            // Passes the same register number that RegisterPollingDevice registers as a CAN device
            // for the teach panel.
            m_TeachUtil.SetUseRegister(604);
        }

        public override void On_Init()
        {
            // On_Init can be called again; the guard stops a second set of controls, timers and
            // handlers from being created.
            if (isLoaded)
            {
                return;
            }
            m_obeTeachCoord = new OB_Extension();
            m_ocbProgram = new OCBrowser();
            m_tmr_100ms = new Timer();
            m_tmr_50ms = new Timer();

            AddBrowserControlIntoScreen(m_obeTeachCoord);
            m_obeTeachCoord.HStretch = MMIConfig.LayoutHStretch;
            m_obeTeachCoord.VStretch = MMIConfig.LayoutVStretch;
            m_obeTeachCoord.BorderStyle = BorderStyle.Fixed3D;
            m_obeTeachCoord.BackColor = Color.Black;
            m_obeTeachCoord.RefreshEnabled = false;
            m_obeTeachCoord.Visible = false;

            AddBrowserControlIntoScreen(m_ocbProgram);
            m_ocbProgram.HStretch = MMIConfig.LayoutHStretch;
            m_ocbProgram.VStretch = MMIConfig.LayoutVStretch;
            m_ocbProgram.BorderStyle = BorderStyle.Fixed3D;
            m_ocbProgram.BackColor = Color.Black;
            m_ocbProgram.RefreshEnabled = true;
            m_ocbProgram.Visible = true;
            m_ocbProgram.Location = ReLayout.Point(0, 0);
            m_ocbProgram.Size = ReLayout.Size(800, 470);

            // Must follow the creation of m_obeTeachCoord, because the device buffer is bound to
            // that control's handle.
            RegisterPollingDevice();

            #region timer
            m_tmr_100ms.Enabled = false;
            m_tmr_100ms.Interval = 100;
            m_tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);

            m_tmr_50ms.Enabled = true;
            m_tmr_50ms.Interval = 50;
            m_tmr_50ms.Tick += new EventHandler(tmr_50ms_Tick);
            #endregion
            // Each rectangle is read first from the active resource path and, if the data is not
            // valid there, from the standard resource path.
            m_rect_single_OCT = CustomApi.GetPanelRectangle(
                Paths.Res.RePath("Common\\Appdata\\ProgramEditor.xml"), "Pan_SingleText");
            if (!m_rect_single_OCT.DataValid)
            {
                m_rect_single_OCT = CustomApi.GetPanelRectangle(
                Paths.Res.Std.RePath("Common\\Appdata\\ProgramEditor.xml"), "Pan_SingleText");
            }

            m_rect_seprate_OCT1 = CustomApi.GetPanelRectangle(
                Paths.Res.RePath("Common\\Appdata\\ProgramEditor.xml"), "Pan_Text1");
            if (!m_rect_seprate_OCT1.DataValid)
            {
                m_rect_seprate_OCT1 = CustomApi.GetPanelRectangle(
                Paths.Res.Std.RePath("Common\\Appdata\\ProgramEditor.xml"), "Pan_Text1");
            }
            
            m_rect_seprate_OCT2 = CustomApi.GetPanelRectangle(
                Paths.Res.RePath("Common\\Appdata\\ProgramEditor.xml"), "Pan_Text2");
            if (!m_rect_seprate_OCT2.DataValid)
            {
                m_rect_seprate_OCT2 = CustomApi.GetPanelRectangle(
                Paths.Res.Std.RePath("Common\\Appdata\\ProgramEditor.xml"), "Pan_Text2");
            }

            m_PanBackRect = CustomApi.GetPanelRectangle(
                Paths.Res.RePath("\\Common\\AppData\\Backgnd.xml"), "Pan_BackBone");
            // Loads the label page into the program browser before InitialOCText adds the panes to
            // the screen.
            LoadPage_ExtComp(m_ocbProgram, Paths.Res.RePath("Common\\Appdata\\ProgramEditor.xml"), true);

            // Finds or creates the two panes, then applies fonts, colours, handlers and keyword
            // settings.
            InitialOCText();
        }

        public override void On_Show()
        {
            // Runs before the 100 ms timer starts, so the first tick already sees the multi-file
            // flag for the current file; if the file does not exist, the previous flags are kept.
            CheckAxesGpNum(Paths.CncDir.NC + "\\" + Cnc.EditProgramName);
            PutMainTitle("STR::Fenu::Main::MenuProgram");

            RegisterPollingDevice();
            m_tmr_100ms.Enabled = true;
            base.On_Show();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Closes any open popup first, so no popup stays active while the screen is hidden.
            setActivePanelHide();
            m_obeTeachCoord.UnRegisterPageUpdateInfo();
            m_tmr_100ms.Enabled = false;

            // Stops coordinate updates for the teach panel while hidden; ShowTeachInfoPanel turns
            // them back on.
            m_obeTeachCoord.UpdateCoordData(false);
            m_obeTeachCoord.RefreshEnabled = false;
            
            base.On_Hide(sender, e);
            // Runs after the base hide; depending on MMIConfig.ScrTxtEditor_AutoSave, it either
            // saves modified panes or asks, and reloads the panes if the user declines.
            SaveFileResult();
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // An open popup (find box, cycle menu or form) takes every key, and the panes'
            // editable state is left as it was.
            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(this, e);
                return;
            }

            if (m_octCurrentFocus == null)
            {
                return;
            }

            // F9 raises help, and the key still goes through the checks below.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpProgram.htm", ""));
            }

            // With C bit 89 at 0xff, both panes are locked, and the listed key codes raise a
            // warning.
            if (Cnc.PLC.CBit[89] == 0xff)
            {
                m_octProgEditor.isEditable = false;
                m_octProgEditor2.isEditable = false;
                if ((e.KeyValue >= 0x2e && e.KeyValue <= 0x6f)
                    || (e.KeyValue >= 0x7c && e.KeyValue <= 0xff)
                    || e.KeyValue == 0x20
                    || e.KeyValue == 0x08
                    || e.KeyValue == 0x0D //Enter键
                    || e.KeyValue == 0x10)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::C89EditProhibit"));
                }
            }
            else if (Machine.Status.isBusy
                    && Cnc.EditProgramName == Cnc.State.CurrentExeProgram(1))
            {
                // While the machine is busy, the program that is running cannot be edited in
                // either pane; only edit keys as judged by KeyBoard.CheckKeyEditProg raise the
                // warning.
                m_octProgEditor.isEditable = false;
                m_octProgEditor2.isEditable = false;
                if (KeyBoard.CheckKeyEditProg(e.KeyValue))
                {
                    ShowMessageBox.Show(
                           ResMap.Lookup("MMI::Program::EditProhibit"),
                           ResMap.Lookup("MMI::Program::Title"));
                }
            }
            else if ((e.KeyValue >= 0x2e && e.KeyValue <= 0x6f)
                   || (e.KeyValue >= 0x7c && e.KeyValue <= 0xff)
                  || e.KeyValue == 0x20
                  || e.KeyValue == 0x08
                  || e.KeyValue == 0x0D //Enter键
                  || e.KeyValue == 0x10)
            {
                // For the listed key codes the EditProgram permission decides editability; keys
                // outside the list leave the isEditable flags unchanged.
                if (!AuthoManager.CheckActionValid("EditProgram"))
                {
                    m_octProgEditor.isEditable = false;
                    m_octProgEditor2.isEditable = false;
                    return;
                }
                m_octProgEditor.isEditable = true;
                m_octProgEditor2.isEditable = true;
            }
        }

        /// <summary>
        /// Focus goes to an open popup if there is one, otherwise to the active pane.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
                return;
            }
            FocusToOCText();
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            // The action is trimmed and upper-cased, so "dll_save" and "DLL_SAVE" both reach
            // DllAction as "SAVE".
            string szAction = e.Action.Trim().ToUpper();
            string szEntry;

            bool bDllAction = szAction.StartsWith("DLL_");
            if (bDllAction)
            {
                szEntry = szAction.Substring(4, szAction.Length - 4);
                DllAction.DoAction(szEntry, this);
            }
            if (szAction.StartsWith("SHOW::"))
            {
                // Takes the text after the last "::", so "SHOW::G81" opens the cycle input form
                // for "G81" in insert mode.
                string szGCodeValue = szAction.Substring(szAction.LastIndexOf("::") + 2);
                m_nInsertMode = (int)CycleInputType.Insert;
                InsertCycleInput(szGCodeValue);
            }

        }

        public override void RegisterPollingDevice()
        {
            // In TCP mode no device buffer is registered, and UnRegisterPollingDevice also returns
            // without doing anything.
            if (OcApiTCP.IsTCPMode())
            {
                return;
            }
            // Registers one CAN device with the same number given to the teach helper, with the
            // teach panel's window as the update target.
            List<CncDeviceObject> DeviceList = new List<CncDeviceObject>();
            DeviceList.Add(new CncDeviceObject(EDevice_Type.CanDevice, 604));
            Cnc.RegisterDeviceBuffer(m_obeTeachCoord.Handle, DeviceList);
            m_obeTeachCoord.RegisterPageUpdateInfo();
        }

        public override void UnRegisterPollingDevice()
        {
            if (OcApiTCP.IsTCPMode())
            {
                return;
            }
            Cnc.UnRegisterDeviceBuffer(m_obeTeachCoord.Handle);
        }

        public void Scr_Menu_DoCycleSelected(object sender, string szActionValue)
        {
            // The handler returns for a null value or when no pane has focus; the prefix is found
            // with IndexOf, so it may appear anywhere in the value.
            if (szActionValue == null)
            {
                return;
            }
            szActionValue = szActionValue.ToUpper();
            if (m_octCurrentFocus == null)
            {
                return;
            }

            if (szActionValue.IndexOf("SHOW::") != -1)
            {
                // "SHOW::" opens the parameter form for the code after the last "::", and the menu
                // stays open.
                string szGCodeValue = szActionValue.Substring(szActionValue.LastIndexOf("::") + 2);
                InsertCycleInput(szGCodeValue);
            }
            if (szActionValue.IndexOf("INSERT::") != -1)
            {
                // "INSERT::" writes the code at once; for "INSERT::G80" in insert mode, "\rG80;"
                // is added after the cursor line, and in modify mode the line becomes "G80;".
                string szGCodeValue = szActionValue.Substring(szActionValue.LastIndexOf("::") + 2);

                if (m_nInsertMode == (int)CycleInputType.Insert)
                {
                    InsertLine("\r" + szGCodeValue + ";");
                }
                else
                {
                    ReplaceLine(szGCodeValue + ";");
                }
                // After a direct insert, the menu closes, the focus goes back to the pane, and the
                // function keys return to the program set for single or multi files.
                setScreenHide(m_scrMenu);
                ActivePanel = null;
                FocusToOCText();
                if (!m_isValidMultiFile)
                {
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                }
                else
                {
                    CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            try
            {
                Rectangle panelRect = GetClientRect();
                // The cycle menu uses the configured X/Y/W/H when a width or height is set;
                // otherwise it is 300x360, placed at the right edge of the client area and 40
                // pixels down.
                if (m_scrMenu != null)
                {
                    if (Init.m_CanCycle.m_MenuW.Length != 0 || Init.m_CanCycle.m_MenuH.Length != 0)
                    {
                        Rectangle rectNew =
                                new Rectangle(panelRect.X + Utility.FastIntParse(Init.m_CanCycle.m_MenuX),
                                              panelRect.Y + Utility.FastIntParse(Init.m_CanCycle.m_MenuY),
                                              Utility.FastIntParse(Init.m_CanCycle.m_MenuW),
                                              Utility.FastIntParse(Init.m_CanCycle.m_MenuH));
                        m_scrMenu.Bounds = rectNew;
                    }
                    else
                    {
                        Rectangle rectNew =
                            new Rectangle(panelRect.Width - 300, panelRect.Y + 40, 300, 360);
                        m_scrMenu.Bounds = rectNew;
                    }
                }
                // Any exception in this method, including one from the base resize, is swallowed.
                base.OnResize(e);
            }
            catch { }
        }

        private void OnResetHappen()
        {
            // Returns until both panes exist, since reset events can arrive before InitialOCText
            // has run.
            if (m_octProgEditor == null || m_octProgEditor2 == null)
                return;
            FocusToOCText();
            // Relies on the enum order: for any status up to Busy_On, the caret goes back to the
            // start of the text.
            if (m_CurStatus <= Cnc.ECncStatus.Busy_On)
            {
                if (m_octCurrentFocus != null)
                    m_octCurrentFocus.SelectionStart = 0;
            }
        }

        private void InitialOCText()
        {
            #region OCText
            // Reuses a pane that is already registered under this name; only a newly created pane
            // is flagged as never shown.
            if (ExtCompManager.FindCompInfo(m_szOCT1_NAME) != null)
            {
                m_octProgEditor = (OCText)ExtCompManager.FindCompInfo(m_szOCT1_NAME).obj;
            }
            else
            {
                m_octProgEditor = new OCText();
                AddExtComponent(m_octProgEditor, m_szOCT1_NAME);
                m_bNeverShown_OCT1 = true;
            }
            if (ExtCompManager.FindCompInfo(m_szOCT2_NAME) != null)
            {
                m_octProgEditor2 = (OCText)ExtCompManager.FindCompInfo(m_szOCT2_NAME).obj;
            }
            else
            {
                m_octProgEditor2 = new OCText();
                AddExtComponent(m_octProgEditor2, m_szOCT2_NAME);
                m_bNeverShown_OCT2 = true;
            }
            // Publishes both panes through CustomApi so that other code can reach this editor's
            // panes.
            CustomApi.OCT_TxtEditor_First = m_octProgEditor;
            CustomApi.OCT_TxtEditor_Second = m_octProgEditor2;
            m_octProgEditor.Font =
                new Font(MMIConfig.ProgFontType,
                        MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch,
                        FontStyle.Regular);
            m_octProgEditor.Text = "";

            m_octProgEditor.OnSelChanged += new EventHandler(OCT_ProgEditor_OnSelChanged);
            m_octProgEditor.TextChanged += new EventHandler(OCT_ProgEditor_TextChanged);

            // A configured colour is applied only when it differs from black background or RGB
            // 51,204,102 text; if the setting equals these values, the control keeps its own
            // colours.
            if (MMIConfig.ScrTxtEditorBackColor != Color.FromArgb(0, 0, 0))
            {
                m_octProgEditor.BackColor = MMIConfig.ScrTxtEditorBackColor;
            }
            if (MMIConfig.ScrTxtEditorForeColor != Color.FromArgb(51, 204, 102))
            {
                m_octProgEditor.ForeColor = MMIConfig.ScrTxtEditorForeColor;
            }

            m_octProgEditor2.Font =
                new Font(MMIConfig.ProgFontType,
                        MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch,
                        FontStyle.Regular);
            m_octProgEditor2.Text = "";

            m_octProgEditor2.OnSelChanged += new EventHandler(OCT_ProgEditor_OnSelChanged);
            m_octProgEditor2.TextChanged += new EventHandler(OCT_ProgEditor_TextChanged);

            if (MMIConfig.ScrTxtEditorBackColor != Color.FromArgb(0, 0, 0))
            {
                m_octProgEditor2.BackColor = MMIConfig.ScrTxtEditorBackColor;
            }
            if (MMIConfig.ScrTxtEditorForeColor != Color.FromArgb(51, 204, 102))
            {
                m_octProgEditor2.ForeColor = MMIConfig.ScrTxtEditorForeColor;
            }

            // The second pane starts in browse mode; FocusToOCText and SwitchOCTextFocus put the
            // focused pane in edit mode and the other in browse mode.
            m_octProgEditor2.OpMode = OCText.EOpMode.OP_BROWSEMODE;
            this.Controls.Add(m_octProgEditor);
            this.Controls.Add(m_octProgEditor2);
            // Keyword colours are loaded last, after both panes exist, because each setting is
            // applied to both.
            InitialKeywordSetting();
            #endregion
        }

        private void InitialKeywordSetting()
        {
            string szXmlPath = Paths.Res.RePath("\\Common\\KeywordSetting.xml");

            // If KeywordSetting.xml is missing, neither the error colour, the modified-line colour
            // nor any keyword is set.
            if (!System.IO.File.Exists(szXmlPath))
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(szXmlPath);
            XmlElement root = xmlDoc.DocumentElement;

            XmlNode node;

            // Error/ForeColor and Modify/BackColor are applied only when their config switches are
            // on, and are read before the keyword switch can end the method.
            if (MMIConfig.isGrammarCheckEnable())
            {
                node = root.SelectSingleNode("Error/ForeColor");
                if (node != null)
                {
                    m_octProgEditor.ErrCodeColor = Format.StringToColor(node.InnerText);
                    m_octProgEditor2.ErrCodeColor = Format.StringToColor(node.InnerText);
                }
            }
            if (MMIConfig.isModifyColorEnable())
            {
                node = root.SelectSingleNode("Modify/BackColor");
                if (node != null)
                {
                    m_octProgEditor.ModifyColor = Format.StringToColor(node.InnerText);
                    m_octProgEditor2.ModifyColor = Format.StringToColor(node.InnerText);

                }
            }
            if (!MMIConfig.isKeywordEnable())
            {
                return;
            }

            // Expects Keyword elements, each with ForeColor, an optional isPrefix ("true" in any
            // case) and ID/Item children; a group without ForeColor is skipped entirely.
            XmlNodeList xmlList = root.SelectNodes("Keyword");
            int nMaxListCount = xmlList.Count;

            if (nMaxListCount > MAXKEYWORDCOUNT)
            {
                nMaxListCount = MAXKEYWORDCOUNT;
            }

            for (int i = 0; i < nMaxListCount; i++)
            {
                bool IsPrefix = false;
                node = xmlList[i].SelectSingleNode("ForeColor");
                if (node != null)
                {
                    Color ForeColor = Format.StringToColor(node.InnerText);

                    XmlNode isPrefixNode = xmlList[i].SelectSingleNode("isPrefix");
                    if (isPrefixNode != null)
                    {
                        if (string.Compare(isPrefixNode.InnerText, "true", true) == 0)
                        {
                            IsPrefix = true;
                        }
                    }

                    XmlNodeList itemList = xmlList[i].SelectNodes("ID/Item");

                    for (int itemCount = 0; itemCount < itemList.Count; itemCount++)
                    {
                        string szItemText = itemList[itemCount].InnerText;
                        // Each item that passes the length check is added to both panes with the
                        // group's colour and prefix flag.
                        if (szItemText.Length <= MAXKEYWORDITEMLENGTH)
                        {
                            m_octProgEditor.AddKeyword(itemList[itemCount].InnerText, IsPrefix, ForeColor);
                            m_octProgEditor2.AddKeyword(itemList[itemCount].InnerText, IsPrefix, ForeColor);
                        }
                    }
                }
            }
        }

        private void CreateScreen()
        {
            #region Create Screen

            // Builds the popups hidden; they are shown later through SwitchScreen or the replace
            // box calls.
            m_ReplaceBox = new Scr_MMIReplace();
            m_scrMenu = new Scr_CycleMenu();
            m_scrMenu.SetPopupbase(true);
            m_scrCycleInput = new Scr_CycleInput();
            m_scrCycleInput.SetPopupbase(true);

            // The screen starts in split layout mode, while m_bSeperated starts false until the
            // user or R21 changes it.
            m_ScreenCondition = EScreenCondition.SeperateScreen;

            m_ReplaceBox.Visible = false;
            m_ReplaceBox.SetLayout(ResMap.Lookup("MMI::Program::ReplaceSearch"), ResMap.Lookup("MMI::Program::ReplaceStr"),
                ResMap.Lookup("MMI::Program::Title"), "", "");

            m_scrMenu.Location = ReLayout.Point(200, 50);
            m_scrMenu.Size = ReLayout.Size(400, 300);
            m_scrMenu.DoCycleSelected += new Scr_CycleMenu.DoCycleSelectEventHandler(Scr_Menu_DoCycleSelected);
            m_scrMenu.Visible = false;

            m_scrCycleInput.Location = ReLayout.Point(30, 20);
            m_scrCycleInput.Size = ReLayout.Size(740, 420);
            m_scrCycleInput.DoInputOk += new Scr_CycleInput.DoInputOkEventHandler(Scr_CycleInput_DoInputOk);
            m_scrCycleInput.DoPutHint += new DoPutHintEventHandler(PutHint);
            m_scrCycleInput.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrCycleInput.Visible = false;

            this.ClientSize = ReLayout.Size(794, 415);
            // Static CNC events: a reset moves the caret, servo power-off requests a save through
            // the action table, and a status change refreshes m_CurStatus.
            CncEvent.CncResetHappen += new EventHandler(Cnc_OnResetHappen);
            CncEvent.CncSvoPowerOff += new EventHandler(Cnc_SvoPowerOff);
            CncEvent.CncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);

            this.Controls.Add(m_ReplaceBox);
            this.Controls.Add(m_scrMenu);
            this.Controls.Add(m_scrCycleInput);
            this.Text = "ScrTxtEdit";
            this.ScreenName = "ScrTxtEditor";
            m_bSeperated = false;
            #endregion
        }

        /// <summary>
        /// Shows one pane filling the single-text rectangle: 2 selects the second pane and any
        /// other value the first, and the other pane and its label are hidden.
        /// </summary>
        private void SetSingleOCTextFull(int nOCTexNo)
        {
            if (nOCTexNo == 2)
            {
                m_octProgEditor.Visible = false;
                // A pane flagged as never shown stays hidden even when chosen, but it is still
                // placed and its label shown.
                if (m_bNeverShown_OCT2)
                {
                    m_octProgEditor2.Visible = false;
                }
                else
                {
                    m_octProgEditor2.Visible = true;
                }

                m_ocbProgram.ComponentProperty["lbl_Text1.Visible"] = "false";
                m_ocbProgram.ComponentProperty["lbl_Text2.Visible"] = "true";

                m_ocbProgram.ComponentProperty["lbl_Text2.Left"] = m_rect_single_OCT.Left.ToString();
                m_ocbProgram.ComponentProperty["lbl_Text2.Width"] = m_rect_single_OCT.Width.ToString();

                m_octProgEditor2.Location = ReLayout.Point(m_rect_single_OCT.Left, m_rect_single_OCT.Top);
                m_octProgEditor2.Size = ReLayout.Size(m_rect_single_OCT.Width, m_rect_single_OCT.Height);
            }
            else
            {
                if (m_bNeverShown_OCT1)
                {
                    m_octProgEditor.Visible = false;
                }
                else
                {
                    m_octProgEditor.Visible = true;
                }
                m_octProgEditor2.Visible = false;

                m_ocbProgram.ComponentProperty["lbl_Text1.Visible"] = "true";
                m_ocbProgram.ComponentProperty["lbl_Text2.Visible"] = "false";

                m_ocbProgram.ComponentProperty["lbl_Text1.Left"] = m_rect_single_OCT.Left.ToString();
                m_ocbProgram.ComponentProperty["lbl_Text1.Width"] = m_rect_single_OCT.Width.ToString();

                m_octProgEditor.Location = ReLayout.Point(m_rect_single_OCT.Left, m_rect_single_OCT.Top);
                m_octProgEditor.Size = ReLayout.Size(m_rect_single_OCT.Width, m_rect_single_OCT.Height);
            }
        }

        /// <summary>
        /// Places both panes and labels side by side using the split rectangles; each pane is
        /// visible unless it is flagged as never shown.
        /// </summary>
        private void SetSplitOCText()
        {
            if (m_bNeverShown_OCT1)
            {
                m_octProgEditor.Visible = false;
            }
            else
            {
                m_octProgEditor.Visible = true;
            }

            if (m_bNeverShown_OCT2)
            {
                m_octProgEditor2.Visible = false;
            }
            else
            {
                m_octProgEditor2.Visible = true;
            }

            m_ocbProgram.ComponentProperty["lbl_Text1.Visible"] = "true";
            m_ocbProgram.ComponentProperty["lbl_Text2.Visible"] = "true";
            m_octProgEditor.Location = ReLayout.Point(m_rect_seprate_OCT1.Left, m_rect_seprate_OCT1.Top);
            m_octProgEditor.Size = ReLayout.Size(m_rect_seprate_OCT1.Width, m_rect_seprate_OCT1.Height);

            m_octProgEditor2.Location = ReLayout.Point(m_rect_seprate_OCT2.Left, m_rect_seprate_OCT2.Top);
            m_octProgEditor2.Size = ReLayout.Size(m_rect_seprate_OCT2.Width, m_rect_seprate_OCT2.Height);

            m_ocbProgram.ComponentProperty["lbl_Text1.Left"] = m_rect_seprate_OCT1.Left.ToString();
            m_ocbProgram.ComponentProperty["lbl_Text1.Width"] = m_rect_seprate_OCT1.Width.ToString();
            m_ocbProgram.ComponentProperty["lbl_Text2.Left"] = m_rect_seprate_OCT2.Left.ToString();
            m_ocbProgram.ComponentProperty["lbl_Text2.Width"] = m_rect_seprate_OCT2.Width.ToString();
        }

        private void RelayoutText()
        {
            // With a multi-group file, R21 0 gives split view and R21 2 shows only the second
            // pane; every other case, including single files, shows only the first pane.
            if (m_isValidMultiFile && Cnc.PLC.RRegister[21] == 0)
            {
                SetSplitOCText();
            }
            else if (m_isValidMultiFile && Cnc.PLC.RRegister[21] == 2)
            {
                SetSingleOCTextFull(2);
            }
            else
            {
                SetSingleOCTextFull(1);
            }
        }

        private void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            // Runs for every status change, even while the screen is hidden.
            m_CurStatus = Cnc.State.CncStatus;
        }

        private void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            // The event can fire before On_Init creates the timer.
            if (m_tmr_100ms == null)
                return;
            // The enabled 100 ms timer stands for the screen being shown, so a reset moves the
            // caret only on a visible screen and only when the machine is not busy.
            if (m_tmr_100ms.Enabled && Machine.Status.isNotBusy)
            {
                OnResetHappen();
            }
        }

        private void Cnc_SvoPowerOff(object sender, EventArgs e)
        {
            // A servo power-off goes through the action table to DoSaveFile, which saves only when
            // a pane is modified.
            RaiseBrowserAction(this, new ActionEventArgs("DoSaveFile"));
        }

        private void CheckAxesGpNum(string filename)
        {
            if (!System.IO.File.Exists(filename))
                return;

            // Resets the split flag for each new file; the layout is then set by R21 or by
            // ChangeProgramScreen.
            m_bSeperated = false;

            // An unfit file is still opened, after a message, and treated as a single-pane file.
            m_isValidFile = NcFile.isFitAxesGpNumber(filename);
            if (!m_isValidFile)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::InvalidFile"));
            }

            m_isValidMultiFile = Machine.isEnableAxesGroup && m_isValidFile;

            // Sets on the registered entries which axes group each pane loads: 1 and 2 for a
            // multi-group file, -1 for both otherwise.
            if (m_isValidMultiFile)
            {
                ((TextWnd.Info)ExtCompManager.FindCompInfo(m_szOCT1_NAME)).nAxesGp = 1;
                ((TextWnd.Info)ExtCompManager.FindCompInfo(m_szOCT2_NAME)).nAxesGp = 2;
            }
            else
            {
                ((TextWnd.Info)ExtCompManager.FindCompInfo(m_szOCT1_NAME)).nAxesGp = -1;
                ((TextWnd.Info)ExtCompManager.FindCompInfo(m_szOCT2_NAME)).nAxesGp = -1;
            }
        }

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // R21 controls the layout only for multi-group files; single files keep the first pane
            // full.
            if (m_isValidMultiFile)
            {
                ChangeSeperatedStateByR21();
            }

            UpdateProgramTitle();

            // The title is refreshed before this check, so it updates even when no pane has focus.
            if (m_octCurrentFocus == null)
            {
                return;
            }

            // BlockEdit
            if (m_nInBlockEdit == 1)
            {
                if (m_octCurrentFocus.LineNo != m_nPreLineNo)
                {
                    m_nBlockEndPos = m_octCurrentFocus.LineNo;
                    if (m_nBlockEndPos < m_nBlockStartPos)
                    {
                        int tmp = m_nBlockStartPos;

                        m_nBlockStartPos = m_nBlockEndPos;
                        m_nBlockEndPos = tmp;
                    }
                    m_octCurrentFocus.SelectionStart = m_nBlockStartPos * 256;
                    m_octCurrentFocus.SelectionLength = (m_nBlockEndPos - m_nBlockStartPos) * 256;
                }
            }
            m_nPreLineNo = m_octCurrentFocus.LineNo;

            //Teach
            m_TeachUtil.GetTeachAction();
            if (m_octCurrentFocus == m_octProgEditor2)
            {
                ScreenVar.ScrTxEditorFocus = 2;
            }
            else
            {
                ScreenVar.ScrTxEditorFocus = 1;
            }
            
        }
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            // The bit is read outside the try, so m_nPre_C89 records the new value even if a
            // button update throws.
            byte bStatus_C89 = Cnc.PLC.CBit.Polling(89);
            try
            {
                if (m_nPre_C89 != bStatus_C89)
                {
                    // 0xff disables the editing buttons; any other value enables them again. Both
                    // happen only when the value changes.
                    if (bStatus_C89 == 0xff)
                    {
                        DisableFunctionButton();
                    }
                    else
                    {
                        EnabledFunctionButton();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: ScrTxtEditor => tmr_50ms_Tick " + ex.Message);
            }

            m_nPre_C89 = bStatus_C89;
        }
        private void OCT_ProgEditor_OnSelChanged(object sender, EventArgs e)
        {
            // Any selection change after a block has been fixed ends block mode and disables Cut,
            // Copy and Delete.
            if (m_nInBlockEdit == 2)
            {

                m_nInBlockEdit = 0;
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCut", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockCopy", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("BlockEdit", "BlockDelete", "false"));
            }
        }

        private void OCT_ProgEditor_TextChanged(object sender, EventArgs e)
        {
            if (!ProgEditable())
                return;
        }

        private void InsertCycleInput(string GCodeValue)
        {
            // Shows the function keys for the input form (single or multi file), then opens the
            // form with an empty current line, so the form starts blank.
            if (!m_isValidMultiFile)
            {
                RaiseChangeFenu(this, new HintEventArgs("CycleInputOk"));
            }
            else
            {
                RaiseChangeFenu(this, new HintEventArgs("CycleInputOk2"));
            }
            SwitchScreen(m_scrCycleInput, true);
            m_scrCycleInput.ShowCycleInput(GCodeValue, "");
        }

        private void EditCycle()
        {
            // Reads the cycle code from the cursor line and opens either a menu or an XML
            // parameter form for it.
            string szCode;
            string szCycleCode = "";
            char[] charCode;
            int nGIndex = 0, nMIndex = 0;

            if (m_octCurrentFocus == null)
            {
                return;
            }
            // Uses the cursor line of the active pane, trimmed.
            szCode = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo].Trim();

            if (szCode.Length == 0 || szCode == null)
            {
                if (!m_isValidMultiFile)
                {
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                }
                else
                {
                    CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                }
                return;
            }
            // A G is taken before an M wherever each stands, so "M03 G00" gives G00.
            nGIndex = szCode.IndexOf("G");
            nMIndex = szCode.IndexOf("M");

            if (nGIndex >= 0)
            {
                szCycleCode = szCode.Substring(nGIndex, 1);
                szCode = szCode.Substring(nGIndex);
            }
            else if (nMIndex >= 0)
            {
                szCycleCode = szCode.Substring(nMIndex, 1);
                szCode = szCode.Substring(nMIndex);
            }

            charCode = szCode.ToCharArray();

            // Collects digits, '-' and '.' after the letter up to the first other character; "N10
            // G81.1 X5" becomes "G81.1".
            for (int nCount = 1; nCount < szCode.Length; nCount++)
            {
                if ((charCode[nCount] >= '0' && charCode[nCount] <= '9') ||
                    charCode[nCount] == '-' || charCode[nCount] == '.')
                {
                    szCycleCode = szCycleCode + charCode[nCount].ToString();
                }
                else
                {
                    break;
                }
            }
            CanCycleUtil.CycleInfo info = Init.m_CanCycle.GetCycleInfo(szCycleCode);

            // An empty CycleCodeValue in the returned info means the code is not defined as a
            // cycle.
            if (info.CycleCodeValue.Length == 0)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::CannedCycle::GCodeNotDefine"),
                    ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                return;
            }

            // A MENU-type cycle opens the cycle menu at its own root over the editor, and the
            // function keys go to the empty "FenuSpace" set.
            if (info.CodeType == (int)CanCycleUtil.Type.MENU)
            {
                SwitchScreen(m_scrMenu, false);
                m_scrMenu.SetRootFenu(info.FenuName);
                RaiseChangeFenu(this, new HintEventArgs("FenuSpace"));
            }

            if (info.CodeType == (int)CanCycleUtil.Type.XML)
            {
                // An XML-type cycle needs its form file; the original line text goes to the form
                // so that it can fill in the existing values.
                if (!System.IO.File.Exists(info.CycleFileName))
                {
                    ShowMessageBox.Show(info.CycleFileName + ResMap.Lookup("MMI::CannedCycle::FileNotExist"),
                        ResMap.Lookup("MMI::CannedCycle::InputTitle"));

                    if (!m_isValidMultiFile)
                    {
                        CustomApi.ChangeFenuDependOnType("Program", 0);
                    }
                    else
                    {
                        CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
                    }
                    return;
                }
                SwitchScreen(m_scrCycleInput, false);
                m_scrCycleInput.ShowCycleInput(info.CycleCodeValue, m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo]);
                if (!m_isValidMultiFile)
                {
                    RaiseChangeFenu(this, new HintEventArgs("CycleEditInputOk"));
                }
                else
                {
                    RaiseChangeFenu(this, new HintEventArgs("CycleEditInputOk2"));
                }
            }
        }

        private void Scr_CycleInput_DoInputOk(object sender, string szBlock)
        {
            // The mode was set when the menu or editor opened the form; insert adds the block as a
            // new line after the cursor line, and modify replaces the cursor line.
            if (m_nInsertMode == (int)CycleInputType.Insert)
            {
                InsertLine("\r" + szBlock);
            }
            else
            {
                ReplaceLine(szBlock);
            }
            FocusToOCText();
        }

        private void PutHint(object sender, HintEventArgs e)
        {
            RaisePutHint(this, e);
        }

        private void ShowHelp(object sender, CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }

        /// <summary>
        /// Takes a 1-based line number and clamps anything below 1 to 1, so 0 or -3 go to the first
        /// line.
        /// </summary>
        private void GotoLine(int nLineNo)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            if (nLineNo < 1)
            {
                nLineNo = 1;
            }

            // The pane is put in browse mode while LineNo is set, then back to edit mode.
            m_octCurrentFocus.OpMode = OCText.EOpMode.OP_BROWSEMODE;
            m_octCurrentFocus.LineNo = nLineNo - 1;
            m_octCurrentFocus.OpMode = OCText.EOpMode.OP_EDITMODE;
        }

        private void ReplaceLine(string szLineData)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // SelectionStart minus Col is the start of the cursor line; the whole line is
            // selected, replaced, and the caret moved to the start of the new text's line.
            m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;
            m_octCurrentFocus.SelectionLength = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo].Length;
            m_octCurrentFocus.SelectionText = szLineData;
            m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;
            m_octCurrentFocus.Focus();
        }

        private void InsertLine(string szLineData)
        {
            try
            {
                if (m_octCurrentFocus == null)
                {
                    return;
                }
                // Moves the caret to the end of the cursor line; text beginning with "\r"
                // therefore becomes a new line below it, and the caret ends at the start of that
                // line.
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col +
                    m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo].Length;
                m_octCurrentFocus.SelectionText = szLineData;
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;
                m_octCurrentFocus.Focus();
            }
            catch (Exception eee)
            {
                // Any exception here is shown in a message box rather than passed on.
                ShowMessageBox.Show(eee.Message);
            }

        }

        private void DeleteLine()
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            // The line count is kept so the method can tell afterwards whether the line break was
            // removed.
            int nPreLineCount = m_octCurrentFocus.LineCount;

            m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;
            // Selects one line span of 256 positions from the start of the cursor line; the last
            // line uses 255.
            m_octCurrentFocus.SelectionLength = 256;

            if (m_octCurrentFocus.LineCount == (m_octCurrentFocus.LineNo + 1))
            {
                m_octCurrentFocus.SelectionLength = 255;
            }
            else
            {
                m_octCurrentFocus.SelectionLength = 256;
            }
            m_octCurrentFocus.SelectionText = "";

            // If the line count did not change, only the text went, and a Backspace press and
            // release (virtual key 8, flags 1 then 3) removes the remaining break.
            if (nPreLineCount == m_octCurrentFocus.LineCount)
            {
                WinApi.keybd_event(8, 69, 1, 0);
                WinApi.keybd_event(8, 69, 3, 0);
            }

            m_octCurrentFocus.Focus();
        }

        /// <summary>
        /// Returns the index found by searching forward from the caret to the end, or -1 when there
        /// is no match or no focused pane.
        /// </summary>
        private int TextSearch(string szSearchData)
        {
            if (m_octCurrentFocus == null)
            {
                return -1;
            }
            int nIndex = m_octCurrentFocus.Find(szSearchData, m_octCurrentFocus.SelectionStart, int.MaxValue);
            return nIndex;
        }

        private void TextReplace(string szReplaceData)
        {
            if (m_octCurrentFocus == null)
            {
                return;
            }
            m_octCurrentFocus.Focus();
            // Replaces only a non-empty selection, which is normally the match that TextSearch
            // selected.
            if (m_octCurrentFocus.SelectionText.Length != 0)
            {
                m_octCurrentFocus.SelectionText = szReplaceData;
            }
        }
    }
}
