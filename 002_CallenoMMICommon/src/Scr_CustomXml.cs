/*
 * Hosts a text-driven screen in which an XML-defined browser page, a cycle-table editor and a .cyc
 * file list share one client area; m_ShowType records which of them was last brought to front.
 * ProcessAction trims and upper-cases each action and first looks it up in the local handler
 * dictionary filled by InitialLocalCustomAction. Unmatched actions either add or remove key
 * bindings for the shared cycle editor, or are passed on to the active panel and then to the base
 * screen. Cycle data moves between XMLDB, the editor's Header text and .cyc files in the work
 * directory, and the open file name is kept in a registry variable so it can be reopened at
 * start-up. In TCP mode, file operations go through OcApiTCP and the TCP file list, and newly
 * created or selected files are downloaded with a progress dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Text.RegularExpressions;

using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;


using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Forms = Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.Cnc;
using static Calleno.MMICommon.Tools.Disk;
using File = System.IO.File;

namespace Calleno.MMICommon
{
    /// <summary>
    /// An instance is either a full screen or a popup, chosen by the constructor argument; only the
    /// full screen publishes its cycle editor through CustomApi.OCC_Custom.
    /// </summary>
    public class Scr_CustomXml : ScreenBase_Ex
    {
        /// <summary>
        /// Tells SetChildFocus which of the three overlapping views should get focus when no panel
        /// is active. Values start at 1; the field itself starts as Browser.
        /// </summary>
        private enum EShowType {
            Browser = 1,
            CycleEdit,
            FileList
        }

        /// <summary>
        /// Extension added to every cycle file path built here; names kept in fields and in the
        /// registry are stored without it.
        /// </summary>
        const string m_szEXTENSION_Name = ".cyc";
        /// <summary>
        /// Upper limit on a typed file name; empty or longer input is rejected before any file
        /// operation is attempted.
        /// </summary>
        const int m_nMaxFileNameLen = 80;
        /// <summary>
        /// Registry variable slot that remembers the open cycle file name. It is written whenever a
        /// file is created or loaded, and read back at start-up when boot reload is enabled.
        /// </summary>
        const int m_nRegOpenFileName = 3980;
        /// <summary>
        /// Key passed to Utility.StreamReader when reading the project file and table files.
        /// </summary>
        const string m_szStreamPassword = "PLACEHOLDER_PASSWORD";
        /// <summary>
        /// Maps an upper-case action name to its handler. The lookup text must equal a key exactly,
        /// so actions that carry arguments only match after the caller has cut the argument off
        /// (CUSTOMTABLE cuts at the first '=').
        /// </summary>
        private Dictionary<string, ScreenBase.DoActionHandler> m_LocalCustomDoAction = new Dictionary<string, ScreenBase.DoActionHandler>();    
        
        #region Variable

        /// <summary>
        /// Import/export panel; SwitchScreen makes it the active panel and DOI_E_EXIT hides it
        /// again.
        /// </summary>
        private Scr_FilI_O m_FileI_E = null;
        /// <summary>
        /// Cycle-table editor holding the open table file's lines; its Header carries the table
        /// name and cycle data written by SaveTableFile and SaveCycle.
        /// </summary>
        private Calleno.OpenCNC.Forms.OCCycleEdit m_OC_CustomTable;
        /// <summary>
        /// Browser that shows the page named by a CUSTOMXML_ action; component values are read and
        /// written through ComponentProperty with keys of the form Component.Property.
        /// </summary>
        private Calleno.MMICommon.OBControl.OB_Extension m_obeCustomXml;
        /// <summary>
        /// Local .cyc file list, used when not in TCP mode.
        /// </summary>
        private Calleno.MMICommon.OBControl.OBFileList m_OB_FileList;
        /// <summary>
        /// File list used in TCP mode; each layout change made to the local list is copied here, so
        /// either list can be shown with the same geometry.
        /// </summary>
        private Calleno.MMICommon.OBControl.OBDipoleFileList m_OB_DipoleFileList;

        /// <summary>
        /// Popup panel for POPUPPAN_ actions; its browser actions are forwarded through
        /// RaiseBrowserAction.
        /// </summary>
        private Scr_PopupCustomPanel m_scrPopupCustomPan = null; 
             
        /// <summary>
        /// Value of the focused component captured when editing starts; DoDllAction passes it on as
        /// the old value.
        /// </summary>
        private string m_szOldStringBackup = "";
        /// <summary>
        /// Component that last reported focus, in either the browser or the table editor.
        /// </summary>
        private string m_szFocusName = "";
        private string m_szXmlName = "";
        /// <summary>
        /// Help page opened on F9, derived from the name of the last loaded XML page.
        /// </summary>
        private string m_szHelpName = "";

        /// <summary>
        /// Directory holding the .cyc files; ProcessAction reloads it from CustomApi on every
        /// action.
        /// </summary>
        private string m_szWorkFilePath = "";
        #region Table
        /// <summary>
        /// Table type: it names both the layout page Common\AppData\&lt;name&gt;.xml and the XMLDB
        /// cycle that each table line is built from.
        /// </summary>
        private string m_szCustomTableName = "";

        /// <summary>
        /// Open cycle file name without extension. Empty means no file is open, and in that case
        /// SaveCycle and LoadCycle return at once.
        /// </summary>
        private string m_szOpenFileName = "";
        #endregion
        /// <summary>
        /// Name of the panel last loaded into the popup, so repeating POPUPPAN_ with the same name
        /// only shows the panel again.
        /// </summary>
        private string m_szCustomPanCache = "";
        /// <summary>
        /// Latest value of the focused component, updated on value change and handed to DllAction.
        /// </summary>
        private string m_szInputString;

        private EShowType m_ShowType = EShowType.Browser;
        /// <summary>
        /// Result of the last LoadPage_ExtComp for a browser page; it is passed to UpdateCoordData.
        /// </summary>
        private bool m_isDotnetExtension = false;

        /// <summary>
        /// Actions raised, in order, after a file is selected in either list; taken from the A=
        /// part of a CUSTOMFILESYSTEM page action.
        /// </summary>
        private string[] m_szCustomFileSystemActions = null;
        /// <summary>
        /// Key bindings of the form Key-Action(n), read by OCC_Custom_KeyDown; the list is created
        /// by the first CUSTOMKEYACTS+= action.
        /// </summary>
        private List<string> m_szCustomKeyActions = null;
        /// <summary>
        /// Property-to-storage pairs from the last CUSTOMTABLE_PROPERTY_ action, applied by
        /// ProcessCEProperty.
        /// </summary>
        private string[] m_szCycleEditorProperty = null;
        #endregion

        #region Create Destory screen

        /// <summary>
        /// The parameterless form builds a full, non-popup screen.
        /// </summary>
        public Scr_CustomXml() : this(false) { }

        /// <summary>
        /// Order matters: CreateScreen builds the controls that InitiallCustomFileSystem configures
        /// and may load a table into; the action dictionary is filled afterwards.
        /// </summary>
        public Scr_CustomXml(bool isPopup)
        {
            CreateScreen(isPopup);
            InitiallCustomFileSystem();
            InitialLocalCustomAction();
        }

        /// <summary>
        /// On the version warning page, the two version labels are refilled each time the screen is
        /// shown, and the function key bar is linked to ExitPopup before the base show runs.
        /// </summary>
        public override void On_Show()
        {
            if (Str.Equ(m_obeCustomXml.PageName, "VERCONFICKWARNING"))
            {
                m_obeCustomXml.ComponentProperty["Lab_MMIVerValue.Caption"] = Ver.Client();
                m_obeCustomXml.ComponentProperty["Lab_KernelVerValue.Caption"] = Ver.Kernel();
                CustomApi.Fbr_FunctionKey.LinkTo("ExitPopup");
            }

            base.On_Show();
        }

        /// <summary>
        /// Hides any active panel first, then stops coordinate updates on the browser and turns off
        /// refresh on both file lists, so hidden views stop refreshing.
        /// </summary>
        public override void On_Hide(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (this.ActivePanel != null)
            {
                DoHide(this.ActivePanel);
                this.ActivePanel = null;
            }

            m_obeCustomXml.UpdateCoordData(false);
            m_OB_FileList.DisableRefresh();
            m_OB_DipoleFileList.DisableRefresh();
            base.On_Hide(sender, e);
        }

        #endregion

        #region Key event

        /// <summary>
        /// The active panel receives the key first; F9 then still opens help, using the name set by
        /// the last CUSTOMXML_ page load.
        /// </summary>
        public override void On_KeyDown(Object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(sender, e);
            }

            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs(m_szHelpName,""));

            }
        }

        #endregion

        #region SetFocus

        /// <summary>
        /// An active panel takes focus first. Otherwise focus follows m_ShowType: the file list
        /// branch picks the same list as SwitchToFileList, and the browser branch gives focus to an
        /// extension component if SetFocusToExtComp accepts it.
        /// </summary>
        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
            else
            {
                switch (m_ShowType)
                {
                    case EShowType.CycleEdit:
                        m_OC_CustomTable.Focus();
                        break;
                    case EShowType.FileList:
                        if (OcApiTCP.IsTCPMode())
                        {
                            m_OB_DipoleFileList.Focus();
                            m_OB_DipoleFileList.SetFocus();
                        }
                        else
                        {
                            m_OB_FileList.Focus();
                            m_OB_FileList.SetFocus();
                        }
                        break;
                    default:
                        if (!SetFocusToExtComp())
                        {
                            m_obeCustomXml.Focus();
                        }
                        break;
                }
            }
        }
        #endregion

        #region ProcessAction

        /// <summary>
        /// Processing order is the local dictionary, then the CUSTOMKEYACTS commands, then the
        /// active panel and the base screen; SetChildFocus runs at the end only for actions that
        /// reach that last stage.
        /// </summary>
        public override void ProcessAction(System.Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Reloading the work path on every action keeps file operations in step with
            // CustomApi.
            m_szWorkFilePath = CustomApi.m_XMLDB_DataBaseDir;

            #region ProcessCannedAction
            // Matching uses the trimmed upper-case text, so " doexitpopup " finds the DOEXITPOPUP
            // handler.
            string CustomAction = e.Action;
            CustomAction = CustomAction.Trim();
            CustomAction = CustomAction.ToUpper();

            // A missing key throws and the empty catch absorbs it, so the action falls through to
            // the next stage; an exception thrown inside a matched handler is absorbed the same
            // way and also falls through.
            try
            {
                m_LocalCustomDoAction[CustomAction](sender, e);                
                return;
            }
            catch
            {
            }

            #region consume keydown event feature
            try
            {
                // CUSTOMKEYACTS+=F5-ACT1(1),F6-ACT2 appends bindings. The list is cut from
                // e.Action, so it keeps its case, which matters because keys are compared with
                // Keys names. Removing the handler before adding it keeps a single subscription on
                // the shared editor no matter how often this runs.
                if (CustomAction.StartsWith("CUSTOMKEYACTS+="))
                {
                    if (m_szCustomKeyActions == null)
                    {
                        m_szCustomKeyActions = new List<string>();
                    }
                    m_szCustomKeyActions.AddRange(e.Action.Substring("CUSTOMKEYACTS+=".Length).Split(','));
                    CustomApi.OCC_Custom.KeyDown -= OCC_Custom_KeyDown;
                    CustomApi.OCC_Custom.KeyDown += OCC_Custom_KeyDown;
                    return;
                }

                // Detaches the key handler and empties the binding list.
                if (CustomAction.StartsWith("CUSTOMKEYACTS--"))
                {
                    CustomApi.OCC_Custom.KeyDown -= OCC_Custom_KeyDown;
                    m_szCustomKeyActions.Clear();
                    return;
                }

                // Removes every copy of each listed binding; the text must match an entry exactly,
                // including case and the (n) suffix.
                if (CustomAction.StartsWith("CUSTOMKEYACTS-="))
                {
                    if (m_szCustomKeyActions != null)
                    {
                        string[] arrRemoveKeyActions = e.Action.Substring("CUSTOMKEYACTS-=".Length).Split(',');
                        foreach (string keyAction in arrRemoveKeyActions)
                        {
                            while (m_szCustomKeyActions.Contains(keyAction))  //using while loop to make sure remove all
                            {
                                m_szCustomKeyActions.Remove(keyAction);
                            }
                        }
                    }
                    return;
                }
            }
            catch
            {
            }
            #endregion

            // Unmatched actions reach both the active panel and the base screen.
            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(sender, e);
            }
            base.ProcessAction(sender, e);
            SetChildFocus();
            #endregion
        }
        #endregion

        /// <summary>
        /// Runs when a popup input finishes. The sender is the input popup, which supplies the mode
        /// and the text of field 1; modes other than absolute and incremental change nothing.
        /// </summary>
        private void DOSCRPOPUPINPUTMODIFYFINISH(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            Scr_PopupInput scrPopupInput = (Scr_PopupInput)sender;
            Scr_PopupInput.ModifyType iModifyType = scrPopupInput.GetModifyType();

            switch (iModifyType)
            {
                case Scr_PopupInput.ModifyType.Type_Absolute: DoAbsoluteModify(scrPopupInput.GetTxtBoxContent(1)); break;
                case Scr_PopupInput.ModifyType.Type_Incremental: DoIncrementalModify(scrPopupInput.GetTxtBoxContent(1)); break;
                default: break; 
            }
        }

        /// <summary>
        /// Replaces the focused component's value; input that is not a number is ignored. Example:
        /// '7.25' sets Value to 7.25.
        /// </summary>
        private void DoAbsoluteModify(string szModifyValue)
        {
            double dblModifyValue = 0;

            if( false == Utility.isNumber(szModifyValue) ) return ;

            dblModifyValue = Double.Parse(szModifyValue);

            m_obeCustomXml.ComponentProperty[m_szFocusComponent + ".Value"] = dblModifyValue.ToString();
        }

        /// <summary>
        /// Adds the typed amount to the focused component's current value, and both must be numbers
        /// or nothing changes. Example: current '10.5' with input '-0.5' gives '10'.
        /// </summary>
        private void DoIncrementalModify(string szModifyValue)
        {
            double dblModifyValue = 0;
            double dblModifiedValue = 0;
            string szModifiedValue = m_obeCustomXml.ComponentProperty[m_szFocusComponent + ".Value"];

            if ( false == ( Utility.isNumber(szModifyValue) && Utility.isNumber(szModifiedValue) ) ) return;

            dblModifyValue = Double.Parse(szModifyValue);
            dblModifiedValue = Double.Parse(szModifiedValue); 

            dblModifiedValue += dblModifyValue;

            m_obeCustomXml.ComponentProperty[m_szFocusComponent + ".Value"] = dblModifiedValue.ToString();
        }

        #region Method
        /// <summary>
        /// Input lines go only to an active panel; with no panel shown they are dropped.
        /// </summary>
        public override void ReadInputLine(string Value)
        {
            if (ActivePanel != null)
            {
                ActivePanel.ReadInputLine(Value);
            }
        }

        /// <summary>
        /// Hands the DLL action the browser together with the focus name, latest value and pre-edit
        /// value gathered by the event handlers below.
        /// </summary>
        public override void DoDllAction(string dllID) {
            DllAction.DoAction(dllID, this, m_obeCustomXml, m_szFocusName, m_szInputString, m_szOldStringBackup);
        }
        #endregion

        #region Cano

        /// <summary>
        /// The whole upper-cased action is first tried as a dictionary key, so fixed names such as
        /// CUSTOMFILE_SAVEFILE run there; the code below handles CUSTOMFILE_NEWFILE, which is not a
        /// key.
        /// </summary>
        public void CUSTOMFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {

            string CustomAction = e.Action.ToUpper();
            try
            {
                m_LocalCustomDoAction[CustomAction](sender, e);                
                return;
            }
            catch
            {
            }



            // In CUSTOMFILE_NEWFILE_A=ACT1,ACT2, the list after _A= gives follow-up actions, taken
            // from the upper-cased text.
            if (CustomAction.StartsWith("CUSTOMFILE_NEWFILE"))
            {
                string[] arrSubAction = null;
                if (CustomAction.IndexOf("_A=") >= 0)
                {
                    arrSubAction = CustomAction.Substring(CustomAction.IndexOf("_A=") + 3).Split(',');
                }
                // A file is created only when the dialog is confirmed, the name is 1 to 80
                // characters long and no .cyc of that name exists; otherwise nothing happens and
                // no follow-up action runs.
                if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title")) == DialogResult.OK 
                    && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= m_nMaxFileNameLen
                    && !File.Exists(m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name))
                {
                    // Resets the CustomXMLDBData cycle and saves it under the new name, which
                    // writes the file.
                    XMLDB.newCycleData("CustomXMLDBData");
                    XMLDB.saveCycleData(InputBox.InputValue, "CustomXMLDBData");
                    if (OcApiTCP.IsTCPMode())
                    {
                        // Reassigning DirPath makes the visible list read the directory again and
                        // show the new file.
                        m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                    }
                    else
                    {
                        m_OB_FileList.DirPath = m_szWorkFilePath;
                    }
                    // The new file becomes the open one and is remembered for boot reload.
                    m_szOpenFileName = InputBox.InputValue;
                    RegistryVar.PutString(m_nRegOpenFileName, m_szOpenFileName);
                    if (arrSubAction != null)
                    {
                        foreach (string subAction in arrSubAction)
                        {
                            RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(subAction));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LOADCYCFILE_NAME=PART loads PART into XMLDB, with the name upper-cased and trimmed. With
        /// LOADCYCFILE_STORAGE=, CustomApi.ProcessCycFileName turns the rest into a name, and an
        /// empty result loads nothing.
        /// </summary>
        public void LOADCYCFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string CustomAction = e.Action.ToUpper();
            if (CustomAction.StartsWith("LOADCYCFILE_NAME="))
            {
                string szFileName = CustomAction.Substring("LOADCYCFILE_NAME=".Length).Trim();
                if (szFileName.Length > 0)
                {
                    XMLDB.loadCycleData(szFileName);
                }
            }
            else if (CustomAction.StartsWith("LOADCYCFILE_STORAGE="))
            {
                string szFileName = CustomApi.ProcessCycFileName(CustomAction.Substring("LOADCYCFILE_STORAGE=".Length));
                if (szFileName.Length > 0)
                {
                    XMLDB.loadCycleData(szFileName);
                }
            }
        }

        /// <summary>
        /// Saves the CustomXMLDBData cycle under a name given directly or resolved from storage,
        /// after a Yes/No question showing name.cyc; an empty name or the answer No saves nothing.
        /// </summary>
        public void SAVECYCFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string CustomAction = e.Action.ToUpper();
            if (CustomAction.StartsWith("SAVECYCFILE_NAME="))
            {
                string szFileName = CustomAction.Substring("SAVECYCFILE_NAME=".Length); 
                if (szFileName.Length > 0)
                {
                    // Confirm File GB151119-028
                    DialogResult dlgResult = ShowMessageBox.Show(ResMap.Lookup("MMI::CustomAct::SaveConfirm") + szFileName + ".cyc ?", ResMap.Lookup("MMI::CustomAct::Title"), Frm_MMIMessageBox.InputButton.YesNo, false);
                    if (dlgResult == DialogResult.Yes)
                        XMLDB.saveCycleData(szFileName, "CustomXMLDBData");
                }
            }
            else if (CustomAction.StartsWith("SAVECYCFILE_STORAGE="))
            {
                string szFileName = CustomApi.ProcessCycFileName(CustomAction.Substring("SAVECYCFILE_STORAGE=".Length));
                if (szFileName.Length > 0)
                {
                    // Confirm File GB151119-028
                    DialogResult dlgResult = ShowMessageBox.Show(ResMap.Lookup("MMI::CustomAct::SaveConfirm") + szFileName + ".cyc ?", ResMap.Lookup("MMI::CustomAct::Title"), Frm_MMIMessageBox.InputButton.YesNo, false);
                    if (dlgResult == DialogResult.Yes)
                        XMLDB.saveCycleData(szFileName, "CustomXMLDBData");
                }
            }
        }

        /// <summary>
        /// Shows either an XML page in the browser or, for CUSTOMFILESYSTEM, the file list. The
        /// first 10 characters are the CUSTOMXML_ prefix, so CUSTOMXML_MAIN.XML yields MAIN.XML.
        /// </summary>
        public void CUSTOMXML(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string CustomAction = e.Action.ToUpper();

            RaiseSwitchScreen(); //to avoid function key attached to new screen be overwritten by Cano_on_hide of old screen.
            string szActionContent = CustomAction.Substring(10, CustomAction.Length - 10);

            // Any panel on top is hidden so it does not cover the requested view.
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }

            // Layout options follow the 16-character CUSTOMFILESYSTEM keyword as _K=value parts.
            // Example: CUSTOMXML_CUSTOMFILESYSTEM_X=10_W=300 splits into '', 'X=10' and 'W=300';
            // the empty part is skipped, the list moves to x 10 and becomes 300 wide. Values are
            // used as given, without stretch, except the font size.
            if ( szActionContent.StartsWith("CUSTOMFILESYSTEM"))
            {
                // Everything after A= becomes the list of actions run on file selection; a page
                // action without A= keeps the previous list.
                if (szActionContent.IndexOf("A=") != -1)
                {
                    m_szCustomFileSystemActions = e.Action.ToUpper().Substring(e.Action.IndexOf("A=") + 2).Split(',');
                }
                string[] arrFileSystemAction = szActionContent.Substring(16).Split('_');
                foreach (string szSubAction in arrFileSystemAction)
                {
                    // Parts shorter than three characters, parts without '=' in second place and
                    // unknown letters such as the A= part are ignored.
                    if (szSubAction.Length < 3) continue;
                    if (szSubAction[1] != '=') continue;
                    switch (szSubAction[0])
                    {
                        case 'X':
                            m_OB_FileList.Location = new Point(Utility.FastIntParse(szSubAction.Substring(2)), m_OB_FileList.Location.Y);
                            // The TCP list copies the local list's coordinates, so both stay in
                            // the same place.
                            m_OB_DipoleFileList.Location = new Point(Utility.FastIntParse(szSubAction.Substring(2)), m_OB_FileList.Location.Y);
                            break;
                        case 'Y':
                            m_OB_FileList.Location = new Point(m_OB_FileList.Location.X, Utility.FastIntParse(szSubAction.Substring(2)));
                            m_OB_DipoleFileList.Location = new Point(m_OB_FileList.Location.X, Utility.FastIntParse(szSubAction.Substring(2)));
                            break;
                        case 'W':
                            m_OB_FileList.Size = new Size(Utility.FastIntParse(szSubAction.Substring(2)), m_OB_FileList.Size.Height);
                            m_OB_DipoleFileList.Size = new Size(Utility.FastIntParse(szSubAction.Substring(2)), m_OB_FileList.Size.Height);
                            break;
                        case 'H':
                            m_OB_FileList.Size = new Size(m_OB_FileList.Size.Width, Utility.FastIntParse(szSubAction.Substring(2)));
                            m_OB_DipoleFileList.Size = new Size(m_OB_FileList.Size.Width, Utility.FastIntParse(szSubAction.Substring(2)));
                            break;
                        case 'N':
                            m_OB_FileList.NameLength = Utility.FastIntParse(szSubAction.Substring(2));
                            m_OB_DipoleFileList.NameLength = Utility.FastIntParse(szSubAction.Substring(2));
                            break;
                        case 'D':
                            m_OB_FileList.DateLength = Utility.FastIntParse(szSubAction.Substring(2));
                            m_OB_DipoleFileList.DateLength = Utility.FastIntParse(szSubAction.Substring(2));
                            break;
                        case 'S':
                            m_OB_FileList.SizeLength = Utility.FastIntParse(szSubAction.Substring(2));
                            m_OB_DipoleFileList.SizeLength = Utility.FastIntParse(szSubAction.Substring(2));
                            break;
                        case 'C':
                            m_OB_FileList.CommentLength = Utility.FastIntParse(szSubAction.Substring(2));
                            m_OB_DipoleFileList.CommentLength = Utility.FastIntParse(szSubAction.Substring(2));
                            break;
                        case 'F':
                            // The font keeps its face and is rebuilt at the given size times
                            // ScreenStretch.
                            m_OB_FileList.Font = new System.Drawing.Font(m_OB_FileList.Font.Name, Utility.FastIntParse(szSubAction.Substring(2)) * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                            m_OB_DipoleFileList.Font = new System.Drawing.Font(m_OB_FileList.Font.Name, Utility.FastIntParse(szSubAction.Substring(2)) * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                            break;
                        default:
                            break;
                    }
                }
                // Resetting DirPath reads the directory again; the browser is disabled and its
                // coordinate updates are stopped while the list is shown.
                m_OB_FileList.DirPath = m_szWorkFilePath;
                m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                m_obeCustomXml.Enabled = false;
                SwitchToFileList();
                m_obeCustomXml.UpdateCoordData(false);
            }
            else
            {
                // Page updates are unregistered before the page is replaced and registered again
                // once the new page is shown.
                m_obeCustomXml.UnRegisterPageUpdateInfo();

                SwitchToBrowser();
                m_obeCustomXml.Enabled = true;
                DeleteExtComponent();
                // Existing extension components are deleted before loading, so components of the
                // previous page do not remain.
                m_isDotnetExtension = LoadPage_ExtComp(m_obeCustomXml, Paths.Res.RePath("\\Common\\AppData\\" + szActionContent), true);
                DoShow(this);
                m_obeCustomXml.UpdateCoordData(m_isDotnetExtension);
                m_szXmlName = szActionContent;
                // Every 'XML' in the upper-cased name becomes 'HTM', so MAIN.XML gives MAIN.HTM as
                // the F9 help page.
                m_szHelpName = m_szXmlName.Replace("XML", "HTM");
                m_obeCustomXml.RegisterPageUpdateInfo();
            }
        }

        /// <summary>
        /// The action is cut at its first '=' before the dictionary lookup, so
        /// CUSTOMTABLE_TOPLINE=5 runs the TOPLINE handler, which reads its argument from the full
        /// e.Action.
        /// </summary>
        public void CUSTOMTABLE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            RaiseSwitchScreen();

            string CustomAction = e.Action.ToUpper();

            int iEqualIndex = CustomAction.IndexOf("=");
            if (iEqualIndex != -1)
            {
                CustomAction = CustomAction.Substring(0, iEqualIndex);
            }

            #region Local Action
            try
            {
                m_LocalCustomDoAction[CustomAction](sender, e);
                return;
            }
            catch
            {
            }
            #endregion
            string szActionContent = e.Action.ToUpper();

            // CUSTOMTABLE_PROPERTY_ is 21 characters long; the rest is a comma list such as
            // LNO=L00004,MODE=L00005, which is stored and applied at once. Its cut form, for
            // example CUSTOMTABLE_PROPERTY_LNO, is not a registered key, so it gets here.
            if (szActionContent.StartsWith("CUSTOMTABLE_PROPERTY_"))
            {
                m_szCycleEditorProperty = szActionContent.Substring(21).Split(',');
                ProcessCEProperty();
            }
        }

        public void CUSTOMATTR(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string szAction = e.Action;
            int iEqualIndex = szAction.Trim().LastIndexOf(".", szAction.Trim().IndexOf("=")) + 1;
            int iValueIndex = szAction.Trim().IndexOf("=") + 1;

            // "CUSTOMATTR_Comp.Prop=Value": the component is between the 11-character prefix and
            // the last '.' before the first '=', the property runs to that '=', and the value is
            // the rest. For example, "CUSTOMATTR_Lab_A.Caption=1.5" sets Lab_A.Caption to "1.5".
            string componentName = szAction.Trim().Substring(11, iEqualIndex - 1 - 11);
            string propertyName = szAction.Trim().Substring(iEqualIndex, iValueIndex - 1 - iEqualIndex);
            string propertyValue = szAction.Substring(iValueIndex);
            m_obeCustomXml.ComponentProperty[componentName + "." + propertyName] = propertyValue;
        }

        /// <summary>
        /// CUSTOMDEFAULT_ is 14 characters long; the rest, in its original case, is the cycle name
        /// passed to XMLDB.newCycleData.
        /// </summary>
        public void CUSTOMDEFAULT(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string szCycleName = e.Action.Substring(14);
            XMLDB.newCycleData(szCycleName);
        }
        #endregion Cano

        #region Custom xml popup

        /// <summary>
        /// The text after POPUPXML_ (9 characters) carries the page name and optional size,
        /// position and title settings, which getScreenParameter parses.
        /// </summary>
        public void POPUPXML(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            RaiseSwitchScreen();
            string szXmlName = e.Action.Substring(9);
            OCB_CustomXml_Load_Page_With_Property(szXmlName);
        }

        /// <summary>
        /// The popup panel reloads only when a different name is requested, compared
        /// case-sensitively on the raw text; it is made visible and raised in both cases.
        /// </summary>
        public void POPUPPAN(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string szPanName = e.Action.Substring(9);
            if (szPanName != m_szCustomPanCache)
            {
                m_scrPopupCustomPan.OCB_CustomXml_Load_Page_With_Property(szPanName);
                m_szCustomPanCache = szPanName;
            }
            m_scrPopupCustomPan.Visible = true;
            m_scrPopupCustomPan.BringToFront();
        }

        public void DOCLOSEPOPUP(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            setScreenHide(m_scrPopupCustomPan);
        }
        #endregion Cano xml popup

        /// <summary>
        /// All four views are stacked on the same client rectangle, and the SwitchTo methods choose
        /// which one is in front. The null checks let a resize that arrives before CreateScreen has
        /// built a control pass without error.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle r = GetClientRect();

            
            if (m_obeCustomXml != null)
            {
                m_obeCustomXml.Location = new Point(r.X, r.Y);
                m_obeCustomXml.Size = new Size(r.Width, r.Height);
            }

            if (m_OB_FileList != null)
            {
                m_OB_FileList.Location = new Point(r.X, r.Y);
                m_OB_FileList.Size = new Size(r.Width, r.Height);
            }

            if (m_OB_DipoleFileList != null)
            {
                m_OB_DipoleFileList.Location = new Point(r.X, r.Y);
                m_OB_DipoleFileList.Size = new Size(r.Width, r.Height);
            }

            if (m_OC_CustomTable != null)
            {
                m_OC_CustomTable.Location = new Point(r.X, r.Y);
                m_OC_CustomTable.Size = new Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }



        #region FileSystem import / export more

        /// <summary>
        /// When the external device is the network share, it must connect first; otherwise a
        /// message is shown and nothing changes. The import/export panel replaces any other active
        /// panel, and calling this while it is already active does nothing.
        /// </summary>
        private void SwitchScreen(Object sender, string szScreenName)
        {
            if (MMIApi.ExternalDevice() == "\\NetWork\\CNC")
            {
                if (!WNet.ConnectToNetDir())
                {
                    ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                    return;
                }
            }

            if (ActivePanel != m_FileI_E)
            {
                if (ActivePanel != null)
                {
                    this.setScreenHide(ActivePanel);
                }

                this.setScreenFront(m_FileI_E);
                DoShow(m_FileI_E);
                ActivePanel = m_FileI_E;
                RaiseChangeFenu(this, new HintEventArgs("FileImportExport"));
            }
        }

        /// <summary>
        /// Forwards the function-bar change with this screen as the sender.
        /// </summary>
        private void FenuLinkChange(object sender, HintEventArgs e)
        {
            RaiseChangeFenu(this, e);
        }

        #endregion

        #region Custom xml standard
        
        /// <summary>
        /// Fills layout values for a popup page from '_'-separated action text. Defaults are 400 x
        /// 400 at (192, 100), scaled by ReLayout stretch, with the title on and no file. The last
        /// part decides the form: if it contains .XML the whole text is the file name, if it
        /// contains '=' it is a key=value setting after the file, otherwise the last two parts are
        /// width and height.
        /// </summary>
        private void getScreenParameter(string szActionContent, ref string szFileName, ref int nWidth, ref int nHeight, ref int nLeft, ref int nTop, ref int nIsShowTitle)
        {
            nWidth = (int)(400 * ReLayout.HStretch);
            nHeight = (int)(400 * ReLayout.VStretch);
            nLeft = (int)(192 * ReLayout.HStretch);
            nTop = (int)(100 * ReLayout.VStretch);
            nIsShowTitle = 1;
            szFileName = "";
            
            #region Action
            string[] arrAction = szActionContent.Split( '_');
            int iActionLength = arrAction.Length;
            try
            {
                /////////////////Compatible v1.0.1.9
                if (arrAction[iActionLength - 1].ToUpper().IndexOf(".XML") > -1)
                {
                    szFileName = arrAction[0];
                    for (int i = 1; i < iActionLength; i++)
                    {
                        szFileName += "_" + arrAction[i];
                    }
                    return;
                }
                /////////////////////////////////////////////
                if (arrAction[iActionLength - 1].ToUpper().IndexOf("=") > -1)
                {
                    // Parts are read from the end: PAGE.XML_W=300_T=0 first turns the title off,
                    // then sets width 300, then stops at PAGE.XML, which becomes the file name. A
                    // part without '=' as its second character ends parsing with no file name.
                    // Values in this form are not multiplied by stretch.
                    for (int i = iActionLength - 1; i >= 0; i--)
                    {
                        ////////////////////////Compatible v1.0.1.9
                        if (arrAction[i].ToUpper().IndexOf(".XML") > -1)
                        {
                            szFileName = arrAction[0];
                            for (int index = 1; index <= i; index++)
                            {
                                szFileName += "_" + arrAction[index];
                            }
                            return;
                        }
                        ///////////////////////////////////////// 
                        if (arrAction[i][1] != '=') return;
                        switch (arrAction[i].ToUpper()[0])
                        {
                            // U and V are accepted but change nothing.
                            case 'U': break;
                            case 'V': break;
                            case 'W': nWidth = Utility.FastIntParse(arrAction[i].Substring(2)); break;
                            case 'H': nHeight = Utility.FastIntParse(arrAction[i].Substring(2)); break;
                            case 'X': nLeft = Utility.FastIntParse(arrAction[i].Substring(2)); break;
                            case 'Y': nTop = Utility.FastIntParse(arrAction[i].Substring(2)); break;
                            case 'T': nIsShowTitle = Utility.FastIntParse(arrAction[i].Substring(2)); break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Example: PAGE.XML_300_200 gives a width of 300 and a height of 200, each
                    // times its stretch factor, and the file name PAGE.XML; the position keeps its
                    // default.
                    nWidth = (int)(Utility.FastIntParse(arrAction[iActionLength - 2]) * ReLayout.HStretch);
                    nHeight = (int)(Utility.FastIntParse(arrAction[iActionLength - 1]) * ReLayout.VStretch);
                    szFileName = arrAction[0];
                    for (int i = 1; i < iActionLength - 2; i++)
                    {
                        szFileName += "_" + arrAction[i];
                    }
                    return;
                }
            }
            catch
            {
                // If indexing fails or a parse throws, the size, position and title defaults are
                // restored, and the file name stays empty.
                nWidth = (int)(400 * ReLayout.HStretch);
                nHeight = (int)(400 * ReLayout.VStretch);
                nLeft = (int)(192 * ReLayout.HStretch);
                nTop = (int)(100 * ReLayout.VStretch);
                nIsShowTitle = 1;
            }
            #endregion Action
        }
        #endregion Custom xml standard

         #region Custom execute CYC file function
        #region OCCycleEdit
        /// <summary>
        /// Bindings are Key-Action(n), where Key is compared with the name of the pressed key code.
        /// An n of 0 leaves the key unhandled, any other number marks it handled, and a missing or
        /// unreadable number counts as handled. The raised text runs from after the first hyphen up
        /// to the closing parenthesis, or to the end when there is none. Every matching binding
        /// fires, in list order.
        /// </summary>
        private void OCC_Custom_KeyDown(object sender, KeyEventArgs e)
        {
            // parse instruction : Key-Action1(1),Key-Action2(0)
            // Key = enum Keys:ToString()
            // (1) handled = true
            // (0) handled = false
            if (m_szCustomKeyActions != null)
            {
                foreach (string szKeyAction in m_szCustomKeyActions)
                {
                    int iHyphenPos = szKeyAction.IndexOf("-");
                    if (iHyphenPos >= 0)
                    {                        
                        string szKey = szKeyAction.Substring(0, iHyphenPos);
                        bool bHandledTag = true;

                        if ((szKey == e.KeyCode.ToString()))
                        {
                            int iHandleNumPosL = szKeyAction.IndexOf("(");
                            int iHandleNumPosR = szKeyAction.IndexOf(")");
                            if (iHandleNumPosL >= 0 && iHandleNumPosR >= 0)
                            {
                                try
                                {
                                    bHandledTag = (Convert.ToInt32(szKeyAction.Substring(iHandleNumPosL + 1, iHandleNumPosR - iHandleNumPosL - 1)) == 0 ? false : true);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                iHandleNumPosR = szKeyAction.Length;
                            }

                            RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(szKeyAction.Substring(iHyphenPos + 1, iHandleNumPosR - iHyphenPos - 1)));
                            e.Handled = bHandledTag;
                        }
                    }
                }
            }
        }

         /// <summary>
         /// CYCNAME=@00001,CYCNAME=L00002,LENGTH=R00003,LNO=L00004,MODE=L00005,MODIFY=L00006
         /// </summary>
        private void ProcessCEProperty()
        {
            // Copies the editor's current state into the storage named by each pair. In this file
            // it runs only after a CUSTOMTABLE_PROPERTY_ action, so the stored values are those of
            // that moment. Example: LNO=L00004 writes the current line number to registry variable
            // 4.
            if (m_szCycleEditorProperty != null)
            {
                foreach (string szStoragePair in m_szCycleEditorProperty)
                {
                    if (szStoragePair.StartsWith("LNO"))
                    {
                        PutCEProperty(m_OC_CustomTable.LineNo, szStoragePair.Substring("LNO=".Length));
                    }
                    if (szStoragePair.StartsWith("LENGTH"))
                    {
                        PutCEProperty(m_OC_CustomTable.Length, szStoragePair.Substring("LENGTH=".Length));
                    }
                    if (szStoragePair.StartsWith("MODE"))
                    {
                        int iMode = 0;
                        // Mode codes are 0 for EDIT and anything unlisted, 1 for MONITOR and 2 for
                        // BROWSER.
                        switch (m_OC_CustomTable.OpMode)
                        {
                            case Forms.OCCycleEdit.EOpMode.MONITOR:
                                iMode = 1; break;
                            case Forms.OCCycleEdit.EOpMode.BROWSER:
                                iMode = 2; break;
                            case Forms.OCCycleEdit.EOpMode.EDIT:
                            default:
                                break;
                        }
                        PutCEProperty(iMode, szStoragePair.Substring("MODE=".Length));
                    }
                    if (szStoragePair.StartsWith("MODIFY"))
                    {
                        PutCEProperty((m_OC_CustomTable.Modify ? 1 : 0), szStoragePair.Substring("MODIFY=".Length));
                    }
                    if (szStoragePair.StartsWith("CYCNAME"))
                    {
                        // The character after CYCNAME= selects the store and the digits after it
                        // give the offset; the open name plus .cyc, for example PART.cyc, is
                        // written as a string. An offset that is not a number is ignored.
                        string szPrefix = szStoragePair.Substring("CYCNAME=".Length, 1);

                        try
                        {
                            int iOffset = Convert.ToInt32(szStoragePair.Substring("CYCNAME=".Length + 1));
                            switch (szPrefix)
                            {
                                case "@":
                                    GlobalVar.PutString(iOffset, m_szOpenFileName + m_szEXTENSION_Name);
                                    break;
                                case "R":
                                    PLC.RRegister.PutString(iOffset, m_szOpenFileName + m_szEXTENSION_Name);
                                    break;
                                case "L":
                                    RegistryVar.PutString(iOffset, m_szOpenFileName + m_szEXTENSION_Name);
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// szStorage is a prefix character followed by a decimal offset: '@' a global variable, 'R'
        /// a PLC R register, 'L' a registry variable. 'R00003' stores nVal in R register 3; an
        /// unknown prefix or a non-numeric offset stores nothing.
        /// </summary>
        private void PutCEProperty(int nVal, string szStorage)
        {
            try
            {
                int iOffset = Convert.ToInt32(szStorage.Substring(1));
                switch (szStorage[0])
                {
                    case '@':
                        GlobalVar[iOffset] = nVal;
                        break;
                    case 'R':
                        PLC.RRegister[iOffset] = nVal;
                        break;
                    case 'L':
                        RegistryVar[iOffset] = nVal;
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        #endregion OCCycleEdit

        #region Table

        /// <summary>
        /// When exists double name file,return false
        /// </summary>
        private bool NewTableFile(string szFileName, string szTableName)
        {
            // Creates an empty file for a new table of type szTableName and opens it;
            // LoadTableFile then fills the empty file with a first line. Returns false if the user
            // declines to overwrite or if the name is the open file, checked in that order.
            string szNewTableFile = m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name;

            if (Disk.File.Exist(szNewTableFile))
            {
                string szConfirm = InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWrite");
                if (ShowMessageBox.Show(szConfirm,
                                        ResMap.Lookup("MMI::FileMgr::Title"),
                                        Frm_MMIMessageBox.InputButton.YesNo) != DialogResult.Yes)
                {
                    return false;
                }
            }

            // The open file cannot be replaced, even after the overwrite question was answered
            // Yes.
            if (szFileName == m_szOpenFileName)
            {
                ShowMessageBox.Show((szFileName + ResMap.Lookup("MMI::Program::OverWriteInhibit")), ResMap.Lookup("MMI::FileMgr::Title"));
                return false;
            }

            // In TCP mode the file is recreated on the controller through OcApiTCP and then
            // downloaded to the same local path; otherwise the local file is removed and recreated
            // empty.
            if (OcApiTCP.IsTCPMode())
            {
                if(Disk.File.Exist(szNewTableFile)) {
                    OcApiTCP.TCPFileDelete(szNewTableFile);
                }
                OcApiTCP.TCPFileNew(szNewTableFile);

                List<TFileTransferParameter> fileList = new List<TFileTransferParameter>();
                fileList.Add(new TFileTransferParameter
                    {
                        DestFileName = szNewTableFile,
                        LocalFileName = szNewTableFile,
                    });
                DownLoadDipoleData(fileList);
            }
            else
            {
                Disk.File.CheckAndRemove(szNewTableFile);
                File.Create(szNewTableFile).Close();
            }

            // The table type must be set before its layout page is loaded and before
            // LoadTableFile, which uses it to build the first line of an empty file.
            m_szCustomTableName = szTableName;
            LoadPage_ExtComp(m_OC_CustomTable, Paths.Res.RePath("Common\\AppData\\" + m_szCustomTableName + ".xml"), true);

            m_OB_FileList.DirPath = m_szWorkFilePath;
            m_OB_DipoleFileList.DirPath = m_szWorkFilePath;

            LoadTableFile(szFileName);
            return true;
        }

        /// <summary>
        /// The header starts with the CustomTableName element that GetTableScreenName reads back,
        /// followed by the XMLDB data of the table cycle; both are saved with the lines to the
        /// given .cyc file.
        /// </summary>
        private void SaveTableFile(string szFileName)
        {
            m_OC_CustomTable.Header = "<CustomTableName>" + m_szCustomTableName + "</CustomTableName>\n";
            m_OC_CustomTable.Header += XMLDB.getCycleData(m_szCustomTableName);
            m_OC_CustomTable.SaveCycleFile(m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name);
        }

        /// <summary>
        /// Writes the current XMLDB data of one cycle into the header and saves the open file. An
        /// existing Cycle block with that Name is cut out up to its first closing tag and the new
        /// data is put in its place; a self-closing Cycle element is replaced the same way;
        /// otherwise the data is appended.
        /// </summary>
        private void SaveCycle(string szCycleName)
        {
            if (m_szOpenFileName.Length == 0) return;

            string szOldCycle = "<Cycle Name=\"" + szCycleName + "\">";
            #region replace empty cycle
            string szEmptyCycle = "<Cycle Name=\"" + szCycleName + "\"/>";
            #endregion

            int iOldCycleIndex = m_OC_CustomTable.Header.IndexOf(szOldCycle);
            if (iOldCycleIndex != -1)
            {
                string szOldCycleData = m_OC_CustomTable.Header.Substring(iOldCycleIndex);
                // Length from the block start to the end of the first closing tag after it.
                // Example: for <Cycle Name="A"><P/></Cycle>, the removal spans 16 + 4 + 8 = 28
                // characters.
                int iOldCycleLength = szOldCycleData.IndexOf("</Cycle>") + "</Cycle>".Length;
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Remove(iOldCycleIndex, iOldCycleLength);
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Insert(iOldCycleIndex, XMLDB.getCycleData(szCycleName));
            }
            #region replace empty cycle
            else if (m_OC_CustomTable.Header.IndexOf(szEmptyCycle) != -1)
            {
                int iOldCycleIndex_2 = m_OC_CustomTable.Header.IndexOf(szEmptyCycle);
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Remove(iOldCycleIndex_2, szEmptyCycle.Length);
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Insert(iOldCycleIndex_2, XMLDB.getCycleData(szCycleName));
            }
            #endregion
            else
            {
                m_OC_CustomTable.Header += XMLDB.getCycleData(szCycleName);
            }

            m_OC_CustomTable.SaveCycleFile(m_szWorkFilePath + "\\" + m_szOpenFileName + m_szEXTENSION_Name);
        }

        /// <summary>
        /// Works in the opposite direction to SaveCycle: copies the named cycle block, or its
        /// self-closing form, from the header into XMLDB. If the cycle is not in the header or no
        /// file is open, XMLDB is left unchanged.
        /// </summary>
        private void LoadCycle(string szCycleName)
        {
            if (m_szOpenFileName.Length == 0) return;

            string szOldCycle = "<Cycle Name=\"" + szCycleName + "\">";
            #region replace empty cycle
            string szEmptyCycle = "<Cycle Name=\"" + szCycleName + "\"/>";
            #endregion

            int iOldCycleIndex = m_OC_CustomTable.Header.IndexOf(szOldCycle);
            if (iOldCycleIndex != -1)
            {
                string szOldCycleData = m_OC_CustomTable.Header.Substring(iOldCycleIndex);
                int iOldCycleLength = szOldCycleData.IndexOf("</Cycle>") + "</Cycle>".Length;

                XMLDB.putCycleData(szOldCycleData.Substring(0, iOldCycleLength));
            }
            #region replace empty cycle
            else if (m_OC_CustomTable.Header.IndexOf(szEmptyCycle) != -1)
            {
                XMLDB.putCycleData(szEmptyCycle);
            }
            #endregion
        }

        /// <summary>
        /// Scans the file for the first CustomTableName element and returns the text after it as
        /// the table type. A missing file, no such element, or any read or parse error returns
        /// false and leaves szScreenName unchanged.
        /// </summary>
        private bool GetTableScreenName(string szFilePath, ref string szScreenName)
        {
            if (! File.Exists(szFilePath)) return false;
            try
            {
                using (XmlTextReader reader = new XmlTextReader(Utility.StreamReader(szFilePath, m_szStreamPassword)))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && Str.Equ(reader.Name, "CustomTableName"))
                        {
                            // Moves from the element start to its text node, whose Value is the
                            // name.
                            reader.Read();
                            szScreenName = reader.Value;
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Opens a table file given by name without extension. A zero-length file is first given
        /// one line of the current table type and saved, so it gains a header. The table type is
        /// then read from the header; if that fails, the method returns false before the view
        /// changes.
        /// </summary>
        private bool LoadTableFile(string szFileName)
        {
            string szTableFile = m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name;

            if (!File.Exists(szTableFile))
            {
                return false;
            }

            if (Disk.File.GetSize(szTableFile) == 0)
            {
                m_OC_CustomTable.NewCycleFile(szTableFile);
                m_OC_CustomTable.InsertCycle(0, m_szCustomTableName);
                XMLDB.newCycleData(m_szCustomTableName);
                SaveTableFile(szFileName);
            }

            if (!GetTableScreenName(szTableFile, ref m_szCustomTableName))
            {
                return false;
            }
            // The layout page for the table type is replaced between unregistering and
            // re-registering page updates, and then the file's lines are loaded.
            m_OC_CustomTable.UnRegisterPageUpdateInfo();

            LoadPage_ExtComp(m_OC_CustomTable, Paths.Res.RePath("Common\\AppData\\" + m_szCustomTableName + ".xml"), true);

            m_OC_CustomTable.RegisterPageUpdateInfo();

            m_OC_CustomTable.LoadCycleFile(szTableFile);

            // Everything from the first "<Cycle Name=" in the header onward is passed to
            // XMLDB.putCycleData.
            if (m_OC_CustomTable.Header.IndexOf("<Cycle Name=") >= 0)
            {
                XMLDB.putCycleData(m_OC_CustomTable.Header.Substring(m_OC_CustomTable.Header.IndexOf("<Cycle Name=")));
            }

            if (m_OC_CustomTable.UseExtendInputs)
            {
                XMLDB.putCycleData(m_OC_CustomTable.LineXml[0]);
            }

            // Only a successful load updates the open name and the registry slot that is read back
            // at start-up.
            m_szOpenFileName = szFileName;
            RegistryVar.PutString(m_nRegOpenFileName, m_szOpenFileName);
            SwitchToCycleEdit();

            return true;
        }

        #endregion
        #endregion

        #region Help mthod
        /// <summary>
        /// Sets up the work directory, the XMLDB locations, the list filters and the editor schema,
        /// then optionally reopens the remembered file. A failure to create the directory is
        /// ignored.
        /// </summary>
        private void InitiallCustomFileSystem()
        {
            m_szWorkFilePath = CustomApi.m_XMLDB_DataBaseDir;

            try
            {
                Disk.Dir.CheckAndCreate(m_szWorkFilePath);	//Create the project data storage path
            }
            catch
            {
            }
            XMLDB.DatabaseLocation = m_szWorkFilePath;
            XMLDB.SchemaLocation = Paths.Res.Maker.Common + "\\Schema";

            m_OB_FileList.DirPath = m_szWorkFilePath;
            m_OB_FileList.Filter = "*.cyc";
            m_OB_FileList.ShowExtName = false;
            m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
            m_OB_DipoleFileList.Filter = "*.cyc";
            m_OB_DipoleFileList.ShowExtName = false;
            m_OC_CustomTable.CycleSchema = Paths.Res.Maker.Common + "\\Schema" + "\\*.xml";
            // Gives the editor an empty cycle-editor screen before any table page is loaded.
            m_OC_CustomTable.LoadXML("<Screen Type=\"Calleno.CycleEditor\"></Screen>");

            // With boot reload off, the remembered name is not read and m_szOpenFileName stays
            // empty.
            if (!MMIConfig.isCycleDataBootReload)
                return;

            m_szOpenFileName = RegistryVar.GetString(m_nRegOpenFileName);
            if (m_szOpenFileName.Length > 0)
            {
                // The name is tried as a table file first; if that fails, it is loaded as plain
                // XMLDB cycle data.
                if (!LoadTableFile(m_szOpenFileName))
                {
                    XMLDB.loadCycleData(m_szOpenFileName);
                }
            }
        }
        /// <summary>
        /// Builds the browser, the table editor, both file lists, the popup panel and the
        /// import/export panel, wires their events, then preloads the project pages. Each view
        /// starts at (0,0) at the full screen size, and OnResize later fits them to the client
        /// rectangle.
        /// </summary>
        private void CreateScreen(bool isPopup)
        {
            m_obeCustomXml = new Calleno.MMICommon.OBControl.OB_Extension(this);
            m_OB_FileList = new Calleno.MMICommon.OBControl.OBFileList();
            m_OB_DipoleFileList = new Calleno.MMICommon.OBControl.OBDipoleFileList();

            m_FileI_E = new Scr_FilI_O();
            this.m_FileI_E.SetPopupbase(true);

            #region m_obeCustomXml
            this.AddBrowserControlIntoScreen(m_obeCustomXml);
            m_obeCustomXml.HStretch = ReLayout.HStretch;
            m_obeCustomXml.VStretch = ReLayout.VStretch;
            m_obeCustomXml.Location = new System.Drawing.Point(0, 0);
            m_obeCustomXml.Size = new System.Drawing.Size(Width, Height);
            m_obeCustomXml.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_obeCustomXml.OnHintChanged += new Forms.OCBrowser.HintChangedEventHandler(this.OCB_CustomXml_OnHintChanged);
            m_obeCustomXml.OnFocusChanged += new Forms.OCBrowser.BrowserEventHandler(this.OCB_CustomXml_OnFocusChanged);
            m_obeCustomXml.OnRequestEdit += new Forms.OCBrowser.RequestEditEventHandler(this.OCB_OnRequestEdit);
            m_obeCustomXml.OnErrorMessage += new Forms.OCBrowser.ErrorMessageEventHandler(this.OCB_OnErrorMessage);
            m_obeCustomXml.OnValueChanged += new Forms.OCBrowser.BrowserEventHandler(this.OCB_CustomXml_OnValueChanged);
            #endregion m_obeCustomXml

            #region m_OC_CustomTable
            #region Initial OCCycleEditor
            this.m_OC_CustomTable = new Calleno.OpenCNC.Forms.OCCycleEdit();
            this.AddBrowserControlIntoScreen(m_OC_CustomTable);
            m_OC_CustomTable.HStretch = ReLayout.HStretch;
            m_OC_CustomTable.VStretch = ReLayout.VStretch;
            m_OC_CustomTable.Location = new System.Drawing.Point(0, 0);
            m_OC_CustomTable.Size = new System.Drawing.Size(Width, Height);
            m_OC_CustomTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_OC_CustomTable.OnHintChanged += new Forms.OCCycleEdit.HintChangedEventHandler(this.OC_CustomTable_OnHintChanged);
            m_OC_CustomTable.OnFocusChanged += new Forms.OCCycleEdit.BrowserEventHandler(this.OC_CustomTable_OnFocusChanged);
            m_OC_CustomTable.OnErrorMessage += new Forms.OCCycleEdit.ErrorMessageEventHandler(this.OC_CustomTable_OnErrorMessage);
            m_OC_CustomTable.OnRequestEdit += new Forms.OCCycleEdit.RequestEditEventHandler(this.OC_CustomTable_OnRequestEdit);
            m_OC_CustomTable.OnValueChanged += new Forms.OCCycleEdit.BrowserEventHandler(this.OC_CustomTable_OnValueChanged);
            this.m_OC_CustomTable.Text = "OC_CustomTable";
            #endregion Init
            #endregion m_OC_CustomTable

            #region m_scrPopupCustomPan
            m_scrPopupCustomPan = new Scr_PopupCustomPanel();
            this.m_scrPopupCustomPan.SetPopupbase(true);
            this.m_scrPopupCustomPan.Location = ReLayout.Point(58, 0);
            this.m_scrPopupCustomPan.Size = ReLayout.Size(540, 460);
            this.m_scrPopupCustomPan.Parent = this;
            this.m_scrPopupCustomPan.Visible = false;
            this.m_scrPopupCustomPan.DoBrowserAction += RaiseBrowserAction;
            #endregion
            // The CUSTOMKEYACTS commands attach to whatever editor CustomApi.OCC_Custom holds, so
            // in a popup instance they do not act on this instance's editor.
            if (!isPopup)
            {
                CustomApi.OCC_Custom = m_OC_CustomTable;
            }
            #region FileList
            this.m_OB_FileList.BorderStyle = BorderStyle.Fixed3D;
            this.m_OB_FileList.BackColor = Color.White;
            this.m_OB_FileList.OnFileSelected += OB_FileList_OnFileSelected;
            m_OB_FileList.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            this.m_OB_DipoleFileList.BorderStyle = BorderStyle.Fixed3D;
            this.m_OB_DipoleFileList.BackColor = Color.White;
            this.m_OB_DipoleFileList.OnFileSelected += OB_DipoleFileList_OnFileSelected;
            m_OB_DipoleFileList.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            #endregion
            #region m_FileI_E
            m_FileI_E.Location = ReLayout.Point(0, 5);
            m_FileI_E.Size = ReLayout.Size(730, 460);
            m_FileI_E.SendToBack();
            m_FileI_E.Visible = false;
            m_FileI_E.Text = "m_FileI_E";
            #endregion
            ClientSize = ReLayout.Size(724, 410);
            Controls.Add(m_OB_FileList);
            Controls.Add(m_OB_DipoleFileList);
            Controls.Add(m_FileI_E);

            // Preloading needs the browser created above.
            CustomXml_PreLoad();
        }

        /// <summary>
        /// Keys are upper case because ProcessAction, CUSTOMFILE and CUSTOMTABLE upper-case the
        /// action before the lookup. Dictionary.Add throws on a repeated key, so each name must be
        /// unique.
        /// </summary>
        private void InitialLocalCustomAction()
        {
            m_LocalCustomDoAction.Add("DOI_E_EXIT", DOI_E_EXIT);
            m_LocalCustomDoAction.Add("DOEXITPOPUP", DOEXITPOPUP);
            m_LocalCustomDoAction.Add("DOEXITPOPUPWITHOUTFENU", DOEXITPOPUPWITHOUTFENU);
            m_LocalCustomDoAction.Add("SCRPOPUPINPUTMODIFYFINISH", DOSCRPOPUPINPUTMODIFYFINISH);

            m_LocalCustomDoAction.Add("TEACHMACHINECOORD", TEACHMACHINECOORD);

            m_LocalCustomDoAction.Add("CUSTOMFILE_OPENFILE", CUSTOMFILE_OPENFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_LOADFILE", CUSTOMFILE_LOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVEFILE", CUSTOMFILE_SAVEFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVETO", CUSTOMFILE_SAVETO);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVEAS", CUSTOMFILE_SAVEAS);
            m_LocalCustomDoAction.Add("CUSTOMFILE_COPYFILE", CUSTOMFILE_COPYFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_DELFILE", CUSTOMFILE_DELFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_RENFILE", CUSTOMFILE_RENFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_IMPORTFILE", CUSTOMFILE_IMPORTFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_EXPORTFILE", CUSTOMFILE_EXPORTFILE);

            m_LocalCustomDoAction.Add("CUSTOMTABLE_SAVEFILE", CUSTOMTABLE_SAVEFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_LOADFILE", CUSTOMTABLE_LOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_RELOADFILE", CUSTOMTABLE_RELOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_APPENDLINE", CUSTOMTABLE_APPENDLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_INSERTLINE", CUSTOMTABLE_INSERTLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_DELETELINE", CUSTOMTABLE_DELETELINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_EDITMODE", CUSTOMTABLE_EDITMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_MONITORMODE", CUSTOMTABLE_MONITORMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_BROWSERMODE", CUSTOMTABLE_BROWSERMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_UNDO", CUSTOMTABLE_UNDO);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_TOPLINE", CUSTOMTABLE_TOPLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_NEWFILE", CUSTOMTABLE_NEWFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_SAVECYCLE", CUSTOMTABLE_SAVECYCLE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_LOADCYCLE", CUSTOMTABLE_LOADCYCLE);
        }

        #region pre load page
        /// <summary>
        /// Reads the project file, if present, through the stream key. For each FILE element, the
        /// value of its first attribute is reduced to name and extension and that page is loaded
        /// into the browser ahead of use. A RequestEditMode element sets the browser's edit trigger
        /// from its text, and any value other than the two known names gives REMODE_ENTER.
        /// </summary>
        private void CustomXml_PreLoad()
        {
            string szProjectPath = Paths.Res.Maker.RePath("Common\\AppData\\Project.beproj");
            if (File.Exists(szProjectPath))
            {
                XmlTextReader reader = new XmlTextReader(Utility.StreamReader(szProjectPath, m_szStreamPassword));
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && Str.Equ(reader.Name, "FILE"))
                    {
                        // An element without attributes leaves the reader on the element itself,
                        // whose Value is empty, so it is skipped.
                        reader.MoveToNextAttribute();
                        if (reader.Value.Length > 0)
                        {
                            string szFileXMLName = Disk.File.NameAndExt(reader.Value);
                            LoadPage_ExtComp(m_obeCustomXml, Paths.Res.RePath("\\Common\\AppData\\" + szFileXMLName), true);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.Element && Str.Equ(reader.Name, "RequestEditMode"))
                    {
                        reader.Read();
                        switch (reader.Value.ToUpper())
                        {
                            case "REMODE_ENTER":
                                m_obeCustomXml.RequestEditMode = Calleno.OpenCNC.Forms.OCBrowser.Parm_RequestEditMode.REMODE_ENTER;
                                break;
                            case "REMODE_NUMORLETTERORSTAR":
                                m_obeCustomXml.RequestEditMode = Calleno.OpenCNC.Forms.OCBrowser.Parm_RequestEditMode.REMODE_NUMORLETTERORSTAR;
                                break;
                            default:
                                m_obeCustomXml.RequestEditMode = Calleno.OpenCNC.Forms.OCBrowser.Parm_RequestEditMode.REMODE_ENTER;
                                break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Xml DB File

        /// <summary>
        /// Makes the selected list entry the open file and loads it into XMLDB. The name is cut at
        /// its first dot, so PART.cyc gives PART; a name with no dot, or one starting with a dot,
        /// loads nothing. Exceptions are ignored.
        /// </summary>
        private void LoadXMLDBFile()
        {
            try
            {
                if (OcApiTCP.IsTCPMode())
                {
                    m_szOpenFileName = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
                }
                else
                {
                    m_szOpenFileName = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
                }

                int index = m_szOpenFileName.IndexOf(".");
                if (index > 0)
                {
                    m_szOpenFileName = m_szOpenFileName.Substring(0, index);
                    RegistryVar.PutString(m_nRegOpenFileName, m_szOpenFileName);
                    XMLDB.loadCycleData(m_szOpenFileName);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Raises the actions configured by the A= part of the file-system page, in order, after a
        /// selection; with none configured nothing happens. Handlers such as CUSTOMFILE_OPENFILE
        /// then read the selection from FileIndex.
        /// </summary>
        private void OB_FileList_OnFileSelected(Object sender, OBControl.OBFileList.SelectEventArgs e)
        {
            if (m_szCustomFileSystemActions == null)
            {
                return;
            }

            foreach (string subAction in m_szCustomFileSystemActions)
            {
                RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(subAction));
            }
        }

        /// <summary>
        /// The selected .cyc is first downloaded from the controller to the same local path, and
        /// then the configured actions run.
        /// </summary>
        private void OB_DipoleFileList_OnFileSelected(Object sender, OBControl.OBFileList.SelectEventArgs e)
        {
            string szFileName = Disk.File.Name(m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex));
            string szNewTableFile = m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name;
            List<TFileTransferParameter> fileList = new List<TFileTransferParameter>();
            fileList.Add(new TFileTransferParameter
            {
                DestFileName = szNewTableFile,
                LocalFileName = szNewTableFile,
            });
            DownLoadDipoleData(fileList);
            OB_FileList_OnFileSelected(sender, e);
        }
        #endregion

        private void OC_CustomTable_OnHintChanged(object sender, Forms.OCCycleEdit.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_OC_CustomTable.HintLine));
        }

        private void OC_CustomTable_OnFocusChanged(object sender, Forms.OCCycleEdit.BrowserEventArgs e)
        {
            m_szFocusName = e.ComponentName;
        }

        /// <summary>
        /// Marking the event handled replaces the control's own error display with a message box
        /// showing the looked-up text.
        /// </summary>
        private void OC_CustomTable_OnErrorMessage(object sender, Forms.OCCycleEdit.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
            ShowMessageBox.Show(ResMap.Lookup(e.ErrorMessageID), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }

        private void OCB_CustomXml_OnHintChanged(object sender, Forms.OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's hint line to the hint bar.
            RaisePutHint(this, new HintEventArgs(m_obeCustomXml.HintLine));
        }

        /// <summary>
        /// If the newly focused component has an empty EmptyVal property, it is set to 'confirm'.
        /// </summary>
        private void OCB_CustomXml_OnFocusChanged(object sender, Forms.OCBrowser.BrowserEventArgs e)
        {
            m_szFocusName = e.ComponentName;
            if (m_obeCustomXml.ComponentProperty[m_szFocusName + ".EmptyVal"] == "")
            {
                m_obeCustomXml.ComponentProperty[m_szFocusName + ".EmptyVal"] = "confirm";
            }
        }

        /// <summary>
        /// Keeps the value from before editing so DoDllAction can pass it on.
        /// </summary>
        private void OCB_OnRequestEdit(object sender, Forms.OCBrowser.RequestEditEventArgs e)
        {
            m_szOldStringBackup = m_obeCustomXml.ComponentProperty[m_szFocusName + ".Value"];
        }

        private void OCB_OnErrorMessage(object sender, Forms.OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
            ShowMessageBox.Show(ResMap.Lookup(e.ErrorMessageID), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"), Frm_MMIMessageBox.InputButton.OK);
        }

        private void OC_CustomTable_OnRequestEdit(object sender, Forms.OCCycleEdit.RequestEditEventArgs e)
        {
            m_szOldStringBackup = m_OC_CustomTable.ComponentProperty[m_szFocusName + ".Value"];
        }

        private void OCB_CustomXml_OnValueChanged(object sender, Forms.OCBrowser.BrowserEventArgs e)
        {
            // Records the new value so DoDllAction can pass it on.
            m_szInputString = m_obeCustomXml.ComponentProperty[m_szFocusName + ".Value"];
        }

        private void OC_CustomTable_OnValueChanged(object sender, Forms.OCCycleEdit.BrowserEventArgs e)
        {
            m_szInputString = m_obeCustomXml.ComponentProperty[m_szFocusName + ".Value"];
        }

        /// <summary>
        /// Hides the active panel and raises a function-bar change with the '..' hint.
        /// </summary>
        private void m_FileI_E_DoExitScreen(object sender, EventArgs e)
        {
            if (ActivePanel != null)
            {
                this.setScreenHide(ActivePanel);
            }
            RaiseChangeFenu(this, new HintEventArgs(".."));
        }

        /// <summary>
        /// Each SwitchTo method records its view for SetChildFocus and brings that view above the
        /// others.
        /// </summary>
        private void SwitchToBrowser()
        {
            m_ShowType = EShowType.Browser;
            m_obeCustomXml.BringToFront();
            m_obeCustomXml.Focus();
        }

        private void SwitchToCycleEdit()
        {
            m_ShowType = EShowType.CycleEdit;
            m_OC_CustomTable.BringToFront();
            m_OC_CustomTable.Focus();
        }

        /// <summary>
        /// In TCP mode the TCP list is the one raised.
        /// </summary>
        private void SwitchToFileList()
        {
            m_ShowType = EShowType.FileList;
            if (OcApiTCP.IsTCPMode())
            {
                m_OB_DipoleFileList.BringToFront();
                m_OB_DipoleFileList.SetFocus();
            }
            else
            {
                m_OB_FileList.BringToFront();
                m_OB_FileList.SetFocus();
            }
        }

        /// <summary>
        /// Closes the import/export panel; resetting DirPath reads the directory again so imported
        /// files appear, and refresh is then turned off.
        /// </summary>
        private void DOI_E_EXIT(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            setScreenHide(m_FileI_E);
            ActivePanel = null;
            if (OcApiTCP.IsTCPMode())
            {
                m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                m_OB_DipoleFileList.DisableRefresh();
                return;
            }
            m_OB_FileList.DirPath = m_szWorkFilePath;
            m_OB_FileList.DisableRefresh();
        }

        private void DOEXITPOPUP(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            RaiseExitScreenEvent(this);
        }

        #region TEACH_MARCHINE_COORD
        /// <summary>
        /// Fills the focused input with a machine coordinate. Its Name must split on '_' into
        /// exactly INP, an axis name and MACHINECOORD (case-insensitive), and the axis must be one
        /// letter from X-Z, A-C or U-W followed by up to two digits; anything else returns without
        /// change.
        /// </summary>
        private void TEACHMACHINECOORD(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            bool bStandardInputName = false;

            int iInputAxisNumber = 0;
            int iParamAxisNumber = 0;
            double dblMachineCoord = 0.0;

            int iInputNameParaSize = 3;
            string szPatternInput = "^[X-ZA-CU-W][0-9]{0,2}$";
            string[] szStringListName = m_obeCustomXml.ComponentProperty[m_szFocusComponent + ".Name"].Split('_');

            #region Pattern filter string
            if (szStringListName.Length != iInputNameParaSize) return;
            for (int i = 0; i < iInputNameParaSize; i++) szStringListName[i] = szStringListName[i].ToUpper();
            string szInputString = szStringListName[1];
            if (szStringListName[0] != "INP") return;
            bStandardInputName = Regex.IsMatch(szInputString, szPatternInput);
            if (!bStandardInputName) return;
            if (szStringListName[2] != "MACHINECOORD") return;
            #endregion

            // The axis name becomes a code, which is searched for in parameters 321 to 340; the
            // first match gives the axis index i - 321.
            iInputAxisNumber = DecodeAxesName(szInputString);

            #region Find axis parm are the same name as Input name
            bool bAxisNumFinding = false;
            for (int i = 321; i <= 340; i++)
            {
                if (Param[i] == iInputAxisNumber)
                {
                    iParamAxisNumber = i - 321;
                    bAxisNumFinding = true;
                    break;
                }
            }

            if (!bAxisNumFinding) return;
            #endregion

            // A raw state value is divided by ten to the power of the state entry at the same
            // offset from 261. Example: with index 1, State[102] = 12345 and State[262] = 3 give
            // 12.345, written as '12.34500'.
            dblMachineCoord = State[101 + iParamAxisNumber] / Math.Pow(10, State[261 + iParamAxisNumber]);
            m_obeCustomXml.ComponentProperty[m_szFocusComponent + ".Value"] = dblMachineCoord.ToString("0.00000");
        }

        /// <summary>
        /// The letter picks the hundreds in the order XYZABCUVW (X 100 up to W 900) and the digits
        /// are added: 'Z' gives 300, 'Y2' gives 202 and 'A12' gives 412. The caller's pattern check
        /// makes sure the letter is in the table.
        /// </summary>
        private int DecodeAxesName(string szAxesName)
        {
            string szK, szV;
            int iValue;
            string szIDArray;
            int[] arrInt;
            
            char cKey = szAxesName[0];
            szK = cKey.ToString();
            iValue=0;
            szIDArray = "XYZABCUVW";
            arrInt = new int[9] { 100, 200, 300, 400, 500, 600, 700, 800, 900 };
            int iIndexValue = szIDArray.IndexOf(szK);
            iValue= arrInt[iIndexValue];

            switch (szAxesName.Length)
            {
                case 1:
                    szV = "0";
                    break;
                case 2:
                    char cValue = szAxesName[1];
                    szV = cValue.ToString();
                    break;
                case 3:
                    char cValue1 = szAxesName[1];
                    szV = cValue1.ToString() + szAxesName[2].ToString();
                    break;
                default:
                    szV = "0";
                    break;
            }
            iValue += Convert.ToInt32(szV);
            return iValue;
        }
        #endregion

        private void DOEXITPOPUPWITHOUTFENU(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            RaiseExitScreenWithoutFenuEvent(this);
        }

        #region CustomFileSystem
        /// <summary>
        /// Saves the current XMLDB data into the open file, if there is one, before replacing it
        /// with the selected file.
        /// </summary>
        private void CUSTOMFILE_OPENFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (m_szOpenFileName.Length != 0)
            {
                XMLDB.saveCycleData(m_szOpenFileName, "CustomXMLDBData");
            }
            LoadXMLDBFile();
        }

        private void CUSTOMFILE_LOADFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            LoadXMLDBFile();
        }

        private void CUSTOMFILE_SAVEFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (m_szOpenFileName.Length != 0)
            {
                XMLDB.saveCycleData(m_szOpenFileName, "CustomXMLDBData");
            }
        }

        /// <summary>
        /// Writes the current XMLDB data into the selected file, cut at its first dot, without
        /// changing which file is open; an entry without a dot, or starting with one, saves
        /// nothing.
        /// </summary>
        private void CUSTOMFILE_SAVETO(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string SelectedFileName = "";

            if (OcApiTCP.IsTCPMode())
            {
                SelectedFileName = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                SelectedFileName = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }

            int index = SelectedFileName.IndexOf(".");
            if (index > 0)
            {
                SelectedFileName = SelectedFileName.Substring(0, index);
                XMLDB.saveCycleData(SelectedFileName, "CustomXMLDBData");
            }
        }

		/// <summary>
		/// Saves the current data under a typed name, asking before an existing .cyc is
		/// overwritten; the open file name does not change.
		/// </summary>
		private void CUSTOMFILE_SAVEAS(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{
			if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title")) == DialogResult.OK 
				&& InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= m_nMaxFileNameLen)
			{
                if (File.Exists(m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name))
				{
					Frm_MMIMessageBox.InputButton eButton = Frm_MMIMessageBox.InputButton.YesNo;
					string szMsg = InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWrite");
					if (ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::FileMgr::Title"), eButton) != DialogResult.Yes)
					{
						return;
					}
				}
				XMLDB.saveCycleData(InputBox.InputValue, "CustomXMLDBData");
				if (OcApiTCP.IsTCPMode())
				{
					m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
				}
				else
				{
					m_OB_FileList.DirPath = m_szWorkFilePath;
				}
			}
		}

		/// <summary>
		/// Copies the selected entry to a typed name plus .cyc.
		/// </summary>
		private void CUSTOMFILE_COPYFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{
			string szSrcFile = "";
			if (OcApiTCP.IsTCPMode())
			{
				szSrcFile = m_szWorkFilePath + "\\" + m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
			}
			else
			{
				szSrcFile = m_szWorkFilePath + "\\" + m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
			}
			if (InputBox.Show(ResMap.Lookup("MMI::Program::CopyFile"), ResMap.Lookup("MMI::FileMgr::Title")) == DialogResult.OK 
				&& InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= m_nMaxFileNameLen)
			{
				if (InputBox.InputValue == m_szOpenFileName)  //Can not copy name on editor or same to editor(GB151119-025)
				{
					ShowMessageBox.Show((m_szOpenFileName + ResMap.Lookup("MMI::Program::OverWriteInhibit")),
										ResMap.Lookup("MMI::FileMgr::Title"));
					return;
				}
                string szRootFile = m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name;
				if (OcApiTCP.IsTCPMode() && Environment.OSVersion.Platform == PlatformID.WinCE) //Windows CSharp IDE system will make trouble
				{
					OcApiTCP.TCPFileCopy(szSrcFile, szRootFile);
					m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
				}
				else
				{
					// Otherwise the local list does the copy and then reads the directory again.
					m_OB_FileList.CopyFile(szSrcFile, szRootFile);
					m_OB_FileList.DirPath = m_szWorkFilePath;
				}
			}
		}

		/// <summary>
		/// The selected entry is compared with the open name plus .cyc, and the open file cannot be
		/// deleted. In TCP mode a Yes/No question comes before deletion on the controller;
		/// otherwise the local list's DeleteFile is called.
		/// </summary>
		private void CUSTOMFILE_DELFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{
			string szSrcFile = "";
			if (OcApiTCP.IsTCPMode())
			{
				szSrcFile = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
			}
			else
			{
				szSrcFile = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
			}
			if (szSrcFile == (m_szOpenFileName + m_szEXTENSION_Name))
			{
				ShowMessageBox.Show((szSrcFile + ResMap.Lookup("MMI::Program::DelFileInhibit")),
									ResMap.Lookup("MMI::FileMgr::Title"));
				return;
			}

			string szDelFile = m_szWorkFilePath + "\\" + szSrcFile;
			if (OcApiTCP.IsTCPMode())
			{
				string szConfirm = ResMap.Lookup("MMI::Program::DelFileCheck") + szDelFile + "?";
				DialogResult delFileConfirm = ShowMessageBox.Show(szConfirm, ResMap.Lookup("MMI::FileMgr::Title"), Frm_MMIMessageBox.InputButton.YesNo);
				if (delFileConfirm != DialogResult.Yes)
				{
					return;
				}
				OcApiTCP.TCPFileDelete(szDelFile);
				m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
			}
			else
			{
				m_OB_FileList.DeleteFile(szDelFile);
				m_OB_FileList.DirPath = m_szWorkFilePath;
			}
		}

        /// <summary>
        /// Renames the selected entry to a typed name plus .cyc, and the open file cannot be
        /// renamed. In TCP mode the controller file is moved and the TCP list entry is renamed as
        /// well.
        /// </summary>
        private void CUSTOMFILE_RENFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string szSrcFile = "";
            if (OcApiTCP.IsTCPMode())
            {
                szSrcFile = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                szSrcFile = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }

            if (szSrcFile == (m_szOpenFileName + m_szEXTENSION_Name))
            {
                ShowMessageBox.Show((szSrcFile + ResMap.Lookup("MMI::Program::RenFileInhibit")));
                return;
            }

            string szOldName = m_szWorkFilePath + "\\" + szSrcFile;
            if (InputBox.Show(ResMap.Lookup("MMI::Program::RenFile"), ResMap.Lookup("MMI::FileMgr::Title")) == DialogResult.OK 
                && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= m_nMaxFileNameLen)
            {
                string szNewFileName = m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name;

                if (OcApiTCP.IsTCPMode())
                {
                    OcApiTCP.TCPFileMove(szOldName, szNewFileName);
                    m_OB_DipoleFileList.RenameFile(szOldName, szNewFileName);
                    m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                }
                else
                {
                    m_OB_FileList.RenameFile(szOldName, szNewFileName);
                    m_OB_FileList.DirPath = m_szWorkFilePath;
                }
            }
        }
        #endregion
        #region FileSystemXml
        /// <summary>
        /// Import copies from the external device into the work directory and export goes the other
        /// way; the last argument tells the panel which direction is meant.
        /// </summary>
        private void CUSTOMFILE_IMPORTFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            SwitchScreen(this, null);
            m_FileI_E.Set_I_E_Path(MMIApi.ExternalDevice(), m_szWorkFilePath, false);
        }

        private void CUSTOMFILE_EXPORTFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            SwitchScreen(this, null);
            m_FileI_E.Set_I_E_Path(m_szWorkFilePath, MMIApi.ExternalDevice(), true);
        }
        #endregion
        #region CustomTableXml
        private void CUSTOMTABLE_SAVEFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Saves the table into the open file name.
            SaveTableFile(m_szOpenFileName);
        }

        /// <summary>
        /// Nothing happens without a selection (an index below 0). The extension is removed, so
        /// PART.cyc opens as PART.
        /// </summary>
        private void CUSTOMTABLE_LOADFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            int index = -1;

            if (OcApiTCP.IsTCPMode())
            {
                index = m_OB_DipoleFileList.FileIndex;
            }
            else
            {
                index = m_OB_FileList.FileIndex;
            }

            if (index < 0) return;

            string SelectedFileName = "";

            if (OcApiTCP.IsTCPMode())
            {
                SelectedFileName = m_OB_DipoleFileList.GetFileName(index);
            }
            else
            {
                SelectedFileName = m_OB_FileList.GetFileName(index);
            }
            LoadTableFile(Path.GetFileNameWithoutExtension(SelectedFileName));
        }

        /// <summary>
        /// Reads the open file again, discarding edits that were not saved.
        /// </summary>
        private void CUSTOMTABLE_RELOADFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            LoadTableFile(m_szOpenFileName);
        }

        /// <summary>
        /// Inserts a new line of the table type after the current line; INSERTLINE below inserts it
        /// at the current line instead.
        /// </summary>
        private void CUSTOMTABLE_APPENDLINE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            
            m_OC_CustomTable.InsertCycle(m_OC_CustomTable.LineNo + 1, m_szCustomTableName);
            SwitchToCycleEdit();
        }

        private void CUSTOMTABLE_INSERTLINE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_OC_CustomTable.InsertCycle(m_OC_CustomTable.LineNo, m_szCustomTableName);
            SwitchToCycleEdit();
        }

        private void CUSTOMTABLE_DELETELINE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_OC_CustomTable.DeleteCycle(m_OC_CustomTable.LineNo);
            SwitchToCycleEdit();
        }

        /// <summary>
        /// Only edit mode brings the table to front; monitor and browser modes change the mode
        /// alone.
        /// </summary>
        private void CUSTOMTABLE_EDITMODE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_OC_CustomTable.OpMode = Forms.OCCycleEdit.EOpMode.EDIT;
            SwitchToCycleEdit();
        }

        private void CUSTOMTABLE_MONITORMODE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_OC_CustomTable.OpMode = Forms.OCCycleEdit.EOpMode.MONITOR;
        }

        private void CUSTOMTABLE_BROWSERMODE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_OC_CustomTable.OpMode = Forms.OCCycleEdit.EOpMode.BROWSER;
        }

        private void CUSTOMTABLE_UNDO(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_OC_CustomTable.Undo();
        }

        private void CUSTOMTABLE_TOPLINE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            string szLineNum = e.Action.ToUpper().Substring(20);
            m_OC_CustomTable.TopLine = Utility.FastIntParse(szLineNum);
            SwitchToCycleEdit();
        }
			/// <summary>
			/// CUSTOMTABLE_NEWFILE=TOOLS_A=CUSTOMXML_T.XML gives the table type TOOLS and the
			/// follow-up action CUSTOMXML_T.XML, which runs only if NewTableFile succeeds. The _A=
			/// search is case-sensitive on the raw text.
			/// </summary>
			private void CUSTOMTABLE_NEWFILE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
			{
				string szTableName = e.Action.Substring(20);
				if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title")) == DialogResult.OK 
					&& InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= m_nMaxFileNameLen)
				{
					string[] arrSubAction = null;
					if (szTableName.IndexOf("_A=") > 0)
					{
						arrSubAction = e.Action.Substring(e.Action.IndexOf("_A=") + 3).Split(',');
						szTableName = szTableName.Substring(0, szTableName.IndexOf("_A="));
					}
					if (NewTableFile(InputBox.InputValue, szTableName) && arrSubAction != null)
					{
						foreach (string subAction in arrSubAction)
						{
							RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(subAction));
						}
					}

				}
		}

		/// <summary>
		/// The prefix CUSTOMTABLE_SAVECYCLE plus one separator is 22 characters, so
		/// CUSTOMTABLE_SAVECYCLE=SPEED saves the cycle SPEED; LOADCYCLE below uses the same layout.
		/// </summary>
		private void CUSTOMTABLE_SAVECYCLE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{
			string szCycleName = e.Action.Substring(22);
			SaveCycle(szCycleName);
		}

		private void CUSTOMTABLE_LOADCYCLE(Object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{
			string szCycleName = e.Action.Substring(22);
			LoadCycle(szCycleName);
		}
        #endregion

        #region Custom xml popup method
        /// <summary>
        /// Sizes and places the window from the parsed settings, sets the title bar, then loads the
        /// page. OnResize runs after the title bar change so the views fill the new client area;
        /// when the title is shown, its text is the file name.
        /// </summary>
        private void OCB_CustomXml_Load_Page_With_Property(string XmlName)
        {
            #region Up Function page Preview setting
            string szFileName = "";
            int nWidth = 0;
            int nHeight = 0;
            int nLeft = 0;
            int nTop = 0;
            int nIsShowTitle = 0;
            getScreenParameter(XmlName, ref szFileName, ref nWidth, ref nHeight, ref nLeft, ref nTop, ref nIsShowTitle);
            this.Size = ReLayout.Size(nWidth, nHeight);
            this.Location = ReLayout.Point(nLeft, nTop);
            if (nIsShowTitle == 0)
            {
                SetTitleBarVisible(false);
                OnResize(new EventArgs());
            }
            else
            {
                SetTitleBarVisible(true);
                this.OnResize(new EventArgs());
                PutTitleString(Disk.File.Name(szFileName));
            }
            #endregion
            OCB_CustomXml_Load_Page(szFileName);
        }
        /// <summary>
        /// Goes through CUSTOMXML by adding the 10-character prefix that CUSTOMXML strips.
        /// </summary>
        private void OCB_CustomXml_Load_Page(string filename)
        {

            CUSTOMXML(this, new Forms.ActionEventArgs("CUSTOMXML_" + filename));
        }
        #endregion

        #region Dipole download
        /// <summary>
        /// An empty list returns without opening a dialog. Otherwise a transfer form is created
        /// with success and failure texts and started on the list, and Download_Stopped handles its
        /// end.
        /// </summary>
        private void DownLoadDipoleData(List<TFileTransferParameter> DownloadFileList)
        {
			if (DownloadFileList.Count == 0)
			{
				return;
			}

			Frm_TCPFileDownload TCPFileDowoload = new Frm_TCPFileDownload();
			TCPFileDowoload.Stopped += Download_Stopped;

			#region backup/restore
			Frm_Progress<TFileTransferParameter>.TStoppedPara stoppedPara = default(Frm_Progress<TFileTransferParameter>.TStoppedPara);
			stoppedPara.SuccessMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
			stoppedPara.FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::SysDataackup") + ResMap.Lookup("MMI::Setup::CopyFail");

			TCPFileDowoload.StoppedParameter = stoppedPara;
			#endregion backup/restore
			TCPFileDowoload.Text = ResMap.Lookup("MMI::Backup::MsgTitle");
			TCPFileDowoload.Start(DownloadFileList);
        }

		private void Download_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
		{
			// A user stop returns without a message.
			if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.UserStopped)
			{
				return;
			}
			ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));			
		}
        #endregion
        #endregion

    }
}
