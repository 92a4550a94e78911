/*
 * Lets the operator tick groups of controller system files (PLC ladder and alarm texts,
 * parameters, extension-parameter texts, macro alarms, registry data, and the optional serial PLC
 * axis, ECam and rotary data) on a browser page and copy them to a chosen directory. The steps run
 * in order: DoSysFileExportSelect shows the checkbox step, DoSelectESysFileLoc records the ticked
 * items in m_bCheckList and asks for a target directory, and DoExportSysFile turns m_bCheckList
 * into source paths and copies them. In TCP mode the copy runs through a download progress form
 * whose Stopped event reports the outcome; otherwise a file-copy box copies the files and the
 * result is shown at once. m_bSelectMode decides whether Space toggles checkboxes or does nothing
 * while the summary step is shown.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.WindowsCE.Forms;
    using Calleno.MMICommon.OBControl;
    using Calleno.MMICommon.Tools;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;

    public class Scr_ExportItem : ScreenBase
    {
        #region Variables
        /// <summary>
        /// Browser control hosting the XML page with the ExportGroup checkboxes; every checkbox
        /// state is read and written as a string through ComponentProperty keys such as
        /// "ExportGroup.Cbx_PLC.Select".
        /// </summary>
        private OCBrowser m_ocbExportItem = null;
        /// <summary>
        /// Used only for the success and failure texts built in On_Init, which Download_Stopped
        /// shows when a TCP transfer ends.
        /// </summary>
        private Frm_Progress<TFileTransferParameter>.TStoppedPara m_stoppedParam = new Frm_Progress<TFileTransferParameter>.TStoppedPara();
        /// <summary>
        /// True while the checkbox step is shown; only then does Space invert the focused checkbox.
        /// </summary>
        private bool m_bSelectMode = true;
        /// <summary>
        /// One flag per ExportItem, filled by GetAndCheckExistItem when the target directory is
        /// requested and read later by ExportTo, after the checkboxes have been disabled.
        /// </summary>
        private bool[] m_bCheckList = new bool[(int)ExportItem.MAX_SELECTITEM];
        /// <summary>
        /// Component names in ExportItem order, so the enum value is the index:
        /// m_szItemList[(int)ExportItem.PLC] is "Cbx_PLC". Both must change together, and the array
        /// must keep MAX_SELECTITEM (9) entries, because GetAndCheckExistItem writes m_bCheckList
        /// at each of its indexes.
        /// </summary>
        private string[] m_szItemList = new string[]{"Cbx_SelectAll", "Cbx_PLC","Cbx_Parameter", "Cbx_ParameterExt",
                                                  "Cbx_MacroAlarm", "Cbx_Registry","Cbx_SerialPLCAxisParam",
                                                  "Cbx_ECamData","Cbx_RotParam"};
        /// <summary>
        /// MAX_SELECTITEM is a count, not an item, and sizes m_bCheckList. ALLSELECT has no case in
        /// ExportTo, so it never adds files.
        /// </summary>
        private enum ExportItem
        {
            ALLSELECT = 0,//固定在0
            PLC,
            PARAMETER,
            PARAMETEREXT,
            MACROALARM,
            REGISTRY,
            SPLCADATA,
            ECAMDATA,
            ROTDATA,
            MAX_SELECTITEM,
        }
        /// <summary>
        /// Selects which page state DoShowExportItem opens: the checkbox list or the summary that
        /// shows the target path.
        /// </summary>
        private enum SelectStep
        {
            SELECTITEM = 0,
            QUERY,
        }
        #endregion

        public Scr_ExportItem()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            // The isLoaded guard keeps the browser from being created again and the page from
            // being reloaded on repeated calls.
            if (isLoaded)
            {
                return;
            }
            this.ClientSize = ReLayout.Size(800, 470);

            m_ocbExportItem = new OCBrowser();
            m_ocbExportItem.HStretch =  ReLayout.HStretch;
            m_ocbExportItem.VStretch = ReLayout.VStretch;

            
            m_ocbExportItem.Location = new System.Drawing.Point(0, 0);
            m_ocbExportItem.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbExportItem.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_ocbExportItem.RefreshEnabled = false;
            AddBrowserControlIntoScreen(m_ocbExportItem);

            m_ocbExportItem.LoadPage(Paths.Res.RePath("\\Common\\AppData\\SysFileExportSelect.xml"),true);
            // Pre-ticks each optional group only when the machine has that feature. For example, a
            // machine without ECam starts with Cbx_ECamData unticked, and SetCheckBoxStatus also
            // keeps that box disabled.
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.SPLCADATA] + ".Select"] = Machine.isEnableSerialPLCAxis.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.ECAMDATA] + ".Select"] = Machine.isEnableECam.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.ROTDATA] + ".Select"] = Machine.isEnableRotTurrent.ToString();

            // These texts are prepared here because Download_Stopped runs after ExportTo has
            // already returned.
            m_stoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Export::Success");
            m_stoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Export::Fail");
        }

        public override void On_Show()
        {
             //取得多國語言支援
            DirectoryInfo ModuleRoot = new DirectoryInfo(Paths.Res.Maker.Root);

            // Each subdirectory of the maker resource root counts as one language, and "common" is
            // shown as COM. Example: directories common, ENG and CHT give the caption suffix
            // "(COM/ENG/CHT)".
            DirectoryInfo[] ModuleLanguage = ModuleRoot.GetDirectories();

            string LanList = "(";
            for (int i = 0; i < ModuleLanguage.Length; i++)
            {
                DirectoryInfo tLanguageInfo = ModuleLanguage[i];
                if (Str.Equ(tLanguageInfo.Name, "common"))
                {
                    LanList += "COM/";
                }
                else
                {
                    LanList += tLanguageInfo.Name  + "/";
                }
            }
            // Drops the '/' left after the last name, turning "(COM/ENG/" into "(COM/ENG".
            LanList = LanList.Remove(LanList.Length-1,1);
            LanList += ")";

            m_ocbExportItem.ComponentProperty["Lab_MLanguageTitle.Caption"] = ResMap.Lookup("MMI::SysFile::Export::MultiLanguage") + LanList;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // In the summary step the boxes are disabled, so the key is ignored there.
            if (m_bSelectMode)
            {
                Keys key = e.KeyCode;
                switch (key)
                {
                    case Keys.Space:
                        DoInvertSelect(this, null);
                        break;
                }
            }
        }

        public override void SetChildFocus()
        {
            m_ocbExportItem.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            this.BackColor = System.Drawing.Color.FromArgb(192, 192, 192);
            base.OnResize(e);
        }

        #region Private Function
        private void CreateScreen()
        {
            ScreenName = "Scr_ExportItem";
        }
        private void InitFenuActionDic()
        {
            this.AddAction("DoSysFileExportSelect", new DoActionHandler(DoSysFileExportSelect));
            this.AddAction("DoExportSysFile", new DoActionHandler(this.DoExportSysFile));
            this.AddAction("DoSelectESysFileLoc", new DoActionHandler(DoSelectESysFileLoc));
            this.AddAction("DoInvertSelect", new DoActionHandler(DoInvertSelect));
        }
        /// <summary>
        /// Uses the directory last chosen in FileDialogBox. m_bCheckList must already have been
        /// filled by DoSelectESysFileLoc. The DialogResult from ExportTo is discarded.
        /// </summary>
        private void DoExportSysFile(object sender, EventArgs e)
        {
            ExportTo(FileDialogBox.SelectedDirPath);
        }
        private void DoSelectESysFileLoc(object sender, EventArgs e)
        {
            // The boxes are read into m_bCheckList now, before OpenQueryInfo disables them. Read
            // later, a disabled box would count as not selected.
            if (!GetAndCheckExistItem())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return;
            }

            // Select mode ends before the dialog opens, so Space cannot toggle boxes meanwhile.
            // Any result other than OK restores it below.
            this.m_bSelectMode = false;
            FileDialogBox.RaiseEvent += new DoBrowserActionEventHandler(this.RaiseBrowserAction);
            DialogResult result = FileDialogBox.ShowDirectory(ResMap.Lookup("MMI::SysFile::Expoert::SysFileTitle"),
                                                              MMIApi.GetParamExternalDevice(), "",
                                                              "");
            // OK moves to the summary step. Any other result sends the ".." hint and returns to
            // select mode.
            if (result == DialogResult.OK)
            {
                RaiseChangeFenu(this, new HintEventArgs("SysFileE_Item_Compelete"));
                this.DoShowExportItem(SelectStep.QUERY);
            }
            else
            {
                RaiseChangeFenu(this, new HintEventArgs(".."));
                this.m_bSelectMode = true;
            }
        }
        private void DoSysFileExportSelect(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            DoShowExportItem(SelectStep.SELECTITEM);
            this.SetChildFocus();
        }
        private void DoShowExportItem(SelectStep tStepInfo)
        {
            // Hides any active panel and brings this screen to the front before the page state
            // changes.
            if (this.ActivePanel != null)
            {
                this.setScreenHide(this.ActivePanel);
                this.setScreenFront(this);
                this.ActivePanel = null;
            }

            if (tStepInfo == SelectStep.QUERY)
            {
                OpenQueryInfo();
            }
            else
            {
                OpenSelectItem();
            }
        }
        private void DoInvertSelect(object sender, EventArgs e)
        {
            // m_szFocusComponent names the focused component. Only the exact string "True" becomes
            // "False"; any other value, including an empty one, becomes "True".
            if (m_ocbExportItem.ComponentProperty[m_szFocusComponent + ".Select"] == "True")
            {
                m_ocbExportItem.ComponentProperty[m_szFocusComponent + ".Select"] = "False";
            }
            else
            {
                m_ocbExportItem.ComponentProperty[m_szFocusComponent + ".Select"] = "True";
            }
        }
        private void OpenQueryInfo()
        {
            // Summary step: every box is disabled, the comment panel and conclusion label appear,
            // and the hint grows to font size 14 to show the target path.
            SetCheckBoxStatus(false);

            m_ocbExportItem.ComponentProperty["Pan_Comment.Visible"] = true.ToString();
            m_ocbExportItem.ComponentProperty["Lab_ExportConclusion.Visible"] = true.ToString();
            m_ocbExportItem.ComponentProperty["Lab_ItemHint.FontSize"] = 14.ToString();

            m_ocbExportItem.ComponentProperty["Lab_ItemHint.Caption"] = ResMap.Lookup("MMI::SysFile::Export::FilePath") + "\n" + FileDialogBox.SelectedDirPath;

            this.m_bSelectMode = false;
        }
        private void OpenSelectItem()
        {
            // Select step: the boxes are enabled again, the summary-only labels are hidden, and
            // the hint returns to font size 12.
            SetCheckBoxStatus(true);

            m_ocbExportItem.ComponentProperty["Pan_Comment.Visible"] = bool.FalseString;
            m_ocbExportItem.ComponentProperty["Lab_ExportConclusion.Visible"] = bool.FalseString;
            m_ocbExportItem.ComponentProperty["Lab_ItemHint.FontSize"] =  12.ToString();
            
            this.m_bSelectMode = true;
        }
        private void SetCheckBoxStatus(bool bEnabled)
        {
            string szEnabled = bEnabled.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.ALLSELECT]+ ".Enabled"] = szEnabled;
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.PLC] + ".Enabled"] = szEnabled;
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.PARAMETER] + ".Enabled"] = szEnabled;
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.PARAMETEREXT] + ".Enabled"] = szEnabled;
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.MACROALARM] + ".Enabled"] = szEnabled;
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.REGISTRY] + ".Enabled"] = szEnabled;
            // Optional groups follow bEnabled only when the machine feature is on; otherwise they
            // stay "False". So SetCheckBoxStatus(true) never enables Cbx_ECamData on a machine
            // without ECam.
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.SPLCADATA] + ".Enabled"] = (Machine.isEnableSerialPLCAxis == true) ? szEnabled : false.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.ECAMDATA] + ".Enabled"] = (Machine.isEnableECam == true) ? szEnabled : false.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[(int)ExportItem.ROTDATA] + ".Enabled"] = (Machine.isEnableRotTurrent == true) ? szEnabled : false.ToString();

        }
        private bool GetAndCheckExistItem()
        {
            // A box counts only when both its Enabled and Select strings equal "True", so a ticked
            // but disabled optional group is left out. Index 0 (Cbx_SelectAll) is also tested. A
            // lone Select All tick therefore passes this check, although ExportTo adds no files
            // for it.
            for (int j = 0; j < m_szItemList.Length; j++)
            {
                if (m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[j] + ".Enabled"] == bool.TrueString &&
                    m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[j] + ".Select"] == bool.TrueString)
                {
                    m_bCheckList[j] = true;
                }
                else
                {
                    m_bCheckList[j] = false;
                }
            }
            for (int i = 0; i < m_bCheckList.Length; i++)
            {
                if (m_bCheckList[i])
                {
                    return true;
                }
            }
            return false;

        }
        private DialogResult ExportTo(string szDesPath)
        {
            //取得選取項目檔名
            List<string> szSrcFiles = new List<string>();

            // Each flagged item maps to paths. The PLC, extension-parameter, macro-alarm and
            // serial PLC groups expand to several files. The others add fixed names under the CNC
            // Param or User folders.
            for (int i = 0; i < m_bCheckList.Length; i++)
            {
                if (m_bCheckList[i])
                {
                    switch ((ExportItem)i)
                    {
                        case ExportItem.PLC:
                                szSrcFiles.AddRange(GetLadderFiles());
                            break;
                        case ExportItem.PARAMETER:
                                szSrcFiles.Add(Paths.CncDir.Param + "\\param.dat");
                            break;
                        case ExportItem.PARAMETEREXT:
                                szSrcFiles.AddRange(GetParamExtFiles());
                            break;
                        case ExportItem.MACROALARM:
                                szSrcFiles.AddRange(GetMacroAlarmFiles());
                            break;
                        case ExportItem.REGISTRY:
                                szSrcFiles.Add(Paths.CncDir.User+"\\Registry.dat");
                                szSrcFiles.Add(Paths.CncDir.User + "\\ScanTable.dat");
                            break;
                        case ExportItem.SPLCADATA:
                                szSrcFiles.AddRange(GetSerialPLCFiles());
                            break;
                        case ExportItem.ECAMDATA:
                                szSrcFiles.Add(Paths.CncDir.Param+"\\ECAM.xml");
                            break;
                        case ExportItem.ROTDATA:
                                szSrcFiles.Add(Paths.CncDir.Param + "\\RotParam.dat");
                            break;
                    }
                }
            }

            // Reached when only Select All was flagged, or when the multi-file groups found no
            // files. Nothing is copied and Abort is returned.
            if (szSrcFiles.Count == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return DialogResult.Abort;
            }

            // In TCP mode OK only means the transfer was started; its outcome arrives later in
            // Download_Stopped.
            if (OpenCNC.OcApiTCP.IsTCPMode())// For Windows x86
            {
                Download_CopyFilesTo(szSrcFiles, szDesPath);
                return DialogResult.OK;
            }
            else
            {
                // A false result from the copy box is reported as a missing external device and
                // returns Cancel. On success the code waits for the disk write-back before
                // announcing success.
                if (DiskUI.m_FileCopyBox.ListCopyTo(szSrcFiles, szDesPath, false, false) == false)
                {
                    ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                    return DialogResult.Cancel;
                }

                Disk.WaitFileWriteBackDisk();

                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Export::Success"));
                return DialogResult.OK;
            }
        }

        private List<string> GetLadderFiles()
        {
            List<string> szSrcFiles = new List<string>();
		    // cnc.lad is always listed, without an existence check. Each language directory's PLC
		    // alarm text is added only if present: a directory ending in "\ENG" yields
		    // String\AlarmPLC_ENG.xml, and "common" yields AlarmPLC_COM.xml.
		    List<string> tDirList = Paths.Res.Maker.GetLanguageDirs();
		
		    szSrcFiles.Add(Paths.CncDir.Ladder+"\\cnc.lad");
		    for (int i = 0; i<tDirList.Count; i++)
		    {
                string szLanguage = tDirList[i].Substring(tDirList[i].LastIndexOf("\\") + 1);
			
			    if (Str.Equ(szLanguage, "common"))
			    {
				    szLanguage = "COM";
			    }

			    string szDefPLCAlarmPath = tDirList[i] + "\\String\\AlarmPLC_" + szLanguage + ".xml";
                if (Disk.File.Exist(szDefPLCAlarmPath))
			    {
				    szSrcFiles.Add(szDefPLCAlarmPath);
			    }
		    }	
		    return szSrcFiles;
        }
        private List<string> GetParamExtFiles()
        {
            List<string> szSrcFiles = new List<string>();
		    // Adds paramext.pxt if it exists. Then, for each language, both ParamExt_<lang>.xml
		    // and ParamExt_RBit_<lang>.xml are added when present, with the same rule that turns
		    // "common" into COM.
		    List<string> tDirList = Paths.Res.Maker.GetLanguageDirs();
		
            if (Disk.File.Exist(Paths.CncDir.SysRes + "\\paramext.pxt"))
            {
                szSrcFiles.Add(Paths.CncDir.SysRes + "\\paramext.pxt");
            }
		    for (int i = 0; i<tDirList.Count; i++)
		    {
			    string szLanguage = tDirList[i].Substring(tDirList[i].LastIndexOf("\\")+1);
			
			    if (Str.Equ(szLanguage,"common"))
			    {
				    szLanguage = "COM";
			    }		

			    string szDefPLCAlarmPath = tDirList[i] + "\\String\\ParamExt_"+szLanguage+".xml";
			    if (Disk.File.Exist(szDefPLCAlarmPath))
			    {
				    szSrcFiles.Add(szDefPLCAlarmPath);
			    }
			
			    szDefPLCAlarmPath = tDirList[i] + "\\String\\ParamExt_RBit_"+szLanguage+".xml";		
			    if (Disk.File.Exist(szDefPLCAlarmPath))
			    {
				    szSrcFiles.Add(szDefPLCAlarmPath);
			    }
		    }	
		    return szSrcFiles;
        }
        private List<string> GetMacroAlarmFiles()
        {
            List<string> szSrcFiles = new List<string>();
		    // Same language walk as GetLadderFiles, keeping only the AlarmMacro_<lang>.xml files
		    // that exist.
		    List<string> tDirList = Paths.Res.Maker.GetLanguageDirs();
		
		    for (int i = 0; i<tDirList.Count; i++)
		    {
			    string szLanguage = tDirList[i].Substring(tDirList[i].LastIndexOf("\\")+1);
			
			    if (Str.Equ(szLanguage,"common"))
			    {
				    szLanguage = "COM";
			    }		
		    
			    string szDefPLCAlarmPath = tDirList[i] + "\\String\\AlarmMacro_"+szLanguage+".xml";
			    if (Disk.File.Exist(szDefPLCAlarmPath))
			    {
				    szSrcFiles.Add(szDefPLCAlarmPath);
			    }
		    }	
		    return szSrcFiles;
        }
        private List<string> GetSerialPLCFiles()
        {
            List<string> szSrcFiles = new List<string>();

            // Axis numbers start at 1. With NumOfAxis 3 the loop checks SerialPLCParam1.dat to
            // SerialPLCParam3.dat and keeps only those that exist, so the list can come back
            // empty.
            int numOfAxis = Calleno.OpenCNC.SerialPLCAxis.NumOfAxis;
            for (int i = 1; i <= numOfAxis; i++)
            {
                string szParamSaveFilePath = Paths.CncDir.Param + "\\SerialPLC\\Param\\SerialPLCParam" + i.ToString() + ".dat";

                if (Disk.File.Exist(szParamSaveFilePath))
                {
                    szSrcFiles.Add(szParamSaveFilePath);
                }
            }

            return szSrcFiles;
        }
        private void Download_CopyFilesTo(List<string> szSrcFileList, string szDstFolder)
        {
            List<TFileTransferParameter> tFtpList = new List<TFileTransferParameter>();
            for (int i = 0; i < szSrcFileList.Count; i++)
            {
                TFileTransferParameter tFtp = new TFileTransferParameter();
                tFtp.DestFileName = szSrcFileList[i];
                // The source path goes into DestFileName and the built path into LocalFileName.
                // The Substring keeps the name with its leading backslash: "...\Param\param.dat"
                // with folder "E:\Out" gives "E:\Out\param.dat".
                tFtp.LocalFileName = szDstFolder + szSrcFileList[i].Substring(szSrcFileList[i].LastIndexOf("\\"));
                tFtpList.Add(tFtp);
            }
            Frm_TCPFileDownload frm = new Frm_TCPFileDownload();
            // Stopped is subscribed before Start, so the end of the transfer reaches
            // Download_Stopped.
            frm.Stopped += new EventHandler<Frm_Progress<TFileTransferParameter>.StoppedArgs>(Download_Stopped);
            frm.Text = OpenCNC.ResMap.Lookup("MMI::SysFile::Export::MsgTitle");
            frm.Start(tFtpList);
        }
        private void Download_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // Only the Completed status counts as success; every other finish status shows the
            // failure text.
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                ShowMessageBox.Show(m_stoppedParam.SuccessMessage, OpenCNC.ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            }
            else
            {
                ShowMessageBox.Show(m_stoppedParam.FailMessage, OpenCNC.ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            }

        }

        #endregion
    }
}
