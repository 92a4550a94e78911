/*
 * Runs a file import/export screen: the user picks files in a source list and copies them into a
 * destination list, either with a local disk copy or, when the controller is in TCP mode, by
 * uploading or downloading through progress forms. On_Init builds the device list, two local file
 * lists and two remote "dipole" lists once and loads the background page, and Set_I_E_Path then
 * stores both paths and chooses which list of each pair is visible. ProcessAction turns action
 * strings into copy, selection and focus moves. After an upload, received files are moved from a
 * server staging directory onto their targets, with a prompt before any overwrite. Event handlers
 * keep the page's path and status labels in step with the lists.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections.Generic;


using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen object that owns every child list and the background page; its controls exist only
    /// after On_Init has run.
    /// </summary>
    public class Scr_FilI_O : ScreenBase 
    {
        /// <summary>
        /// Remembers which child control last had focus so SetChildFocus can give it back; FileSrc
        /// is 0, so a new screen starts on the source list.
        /// </summary>
        private enum ScrFileFocusLoc
        {
            FileSrc = 0,
            FileDes = 1,
            FileDevice = 2
        }
        private OBFileList m_FileSrc;
        private OBFileList m_FileDes;
        /// <summary>
        /// Remote lists sit in the same rectangles as m_FileSrc and m_FileDes, and each layout
        /// method shows exactly one list of each pair.
        /// </summary>
        private OBDipoleFileList m_DipoleFileSrc;
        private OBDipoleFileList m_DipoleFileDes;
        private OBDriverList m_FileDevice;
        private OCBrowser m_ocbBackgnd;
         private ScrFileFocusLoc m_preFocusLoc;
        /// <summary>
        /// Set from the free space of the last device picked in the device list.
        /// </summary>
        private ulong m_nDiskFreeSpace;
        /// <summary>
        /// Starting directories given to Set_I_E_Path; picking a device replaces one of them, and
        /// LocalCopyFile overwrites m_szDesPath with the destination list's current directory.
        /// </summary>
        private String m_szSrcPath;
        private String m_szDesPath;
        /// <summary>
        /// Message pairs filled in On_Init, handed to the progress forms and read again by the
        /// Stopped handlers.
        /// </summary>
        private Frm_Progress<TFileTransferParameter>.TStoppedPara
            m_downloadStoppedParam = new Frm_Progress<TFileTransferParameter>.TStoppedPara();
        private Frm_Progress<TFileTransferParameter>.TStoppedPara
            m_uploadStoppedParam = new Frm_Progress<TFileTransferParameter>.TStoppedPara();

        /// <summary>
        /// Only names the screen and hides its close button; the child controls are built later in
        /// On_Init.
        /// </summary>
        public Scr_FilI_O()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // Set_I_E_Path also calls On_Init, so this check is what stops the controls from being
            // created and added a second time once isLoaded is true.
            if (isLoaded == true) return;

            m_ocbBackgnd = new OCBrowser();
            m_FileDevice = new OBDriverList(ImagePicture.NormalImageList);
            m_FileSrc = new OBFileList();
            m_FileDes = new OBFileList();
 
            // Setup MainScreen Backgnd
            m_ocbBackgnd.Parent = this;
            m_ocbBackgnd.HStretch = ReLayout.HStretch;
            m_ocbBackgnd.VStretch = ReLayout.VStretch;
            m_ocbBackgnd.Location = new Point(0, 0);
            m_ocbBackgnd.Size  = new Size(this.Width, this.Height);
            m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            m_ocbBackgnd.Text = "m_Backgnd";
            m_ocbBackgnd.TabStop = false;

            //Setup m_FileDevice 
            m_FileDevice.ForeColor = Color.Black;
            m_FileDevice.BackColor = Color.White;        
            m_FileDevice.TabIndex = 2;
            m_FileDevice.Location = new Point(10, 25);
            m_FileDevice.Size  = new Size(700, 75);
            m_FileDevice.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            this.Controls.Add(m_FileDevice);

            //Create m_FileSrc
            m_FileSrc.MultiSelected = true;
            m_FileSrc.ForeColor = Color.Black;
            m_FileSrc.BackColor = Color.White;        
            m_FileSrc.ShowItemImage = true;
            m_FileSrc.ShowExtName = true;
            m_FileSrc.ShowSubDir = true;
            m_FileSrc.TabIndex = 1;
            m_FileSrc.Location = new Point(10, 125);
            m_FileSrc.Size  = new Size(340, 305);
            // When the list raises this action, ProcessAction upper-cases it, matches
            // DOI_E_DEVICECHANGE and moves focus to the device list.
            m_FileSrc.BackAction    = "DoI_E_DeviceChange";
            m_FileSrc.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
            m_FileSrc.CursorChange += new OBFileList.CursorChangeEventHandler(m_FileSrc_CursorChange);
            // Other browser actions from the list are passed on to the screen's own action
            // handling.
            m_FileSrc.RaiseEvent += new DoBrowserActionEventHandler(this.RaiseBrowserAction);
            m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            this.Controls.Add(m_FileSrc);

            //Create  m_FileDes:
            m_FileDes.Selected = false;
            m_FileDes.ForeColor = Color.Black;
            m_FileDes.BackColor = Color.White;        
            m_FileDes.ShowItemImage = true;
            m_FileDes.ShowExtName = true;
            m_FileDes.ShowSubDir = true;
            m_FileDes.TabIndex = 1;
            m_FileDes.Location = new Point(370, 125);
            m_FileDes.Size  = new Size(340, 305);
            m_FileDes.BackAction = "DoI_E_DeviceChange";
            m_FileDes.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
            m_FileDes.RaiseEvent += new DoBrowserActionEventHandler(this.RaiseBrowserAction);
            m_FileDes.Filter = MMIConfig.ScrFilemgr_FileType;
 
            this.Controls.Add(m_FileDes);


            // Web OB List
            m_DipoleFileSrc = new OBDipoleFileList();
            m_DipoleFileSrc.MultiSelected = true;
            m_DipoleFileSrc.ForeColor = Color.Black;
            m_DipoleFileSrc.BackColor = Color.White;
            m_DipoleFileSrc.ShowItemImage = true;
            m_DipoleFileSrc.ShowExtName = true;
            m_DipoleFileSrc.ShowSubDir = true;
            m_DipoleFileSrc.Location = ReLayout.Point(10, 125);
            m_DipoleFileSrc.Size = ReLayout.Size(340, 305);
            m_DipoleFileSrc.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_DipoleFileSrc_OnFileSelected);
            m_DipoleFileSrc.CursorChange += new OBFileList.CursorChangeEventHandler(m_DipoleFileSrc_CursorChange);
            this.Controls.Add(m_DipoleFileSrc);

            m_DipoleFileDes = new OBDipoleFileList();
            m_DipoleFileDes.Selected = false;
            m_DipoleFileDes.ForeColor = Color.Black;
            m_DipoleFileDes.BackColor = Color.White;
            m_DipoleFileDes.ShowItemImage = true;
            m_DipoleFileDes.ShowExtName = true;
            m_DipoleFileDes.ShowSubDir = true;
            m_DipoleFileDes.Location = ReLayout.Point(370, 125);
            m_DipoleFileDes.Size = ReLayout.Size(340, 305);
            m_DipoleFileDes.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_DipoleFileDes_OnFileSelected);
            this.Controls.Add(m_DipoleFileDes);


            // The page must be loaded before OnResize runs, because ComponentLayoutAdjust reads
            // the panel rectangles from its ComponentProperty values.
            m_ocbBackgnd.LoadPage(Paths.Res.RePath
                ("\\Common\\AppData\\FileI_E.xml"), true);

            // 下載停止後要顯示的訊息
            m_downloadStoppedParam.SuccessMessage = ResMap.Lookup
                ("MMI::SysFile::Export::Success");
            m_downloadStoppedParam.FailMessage = ResMap.Lookup
                ("MMI::SysFile::Export::Fail");

            // 上傳停止後要顯示的訊息
            m_uploadStoppedParam.SuccessMessage = ResMap.Lookup
                ("MMI::SysFile::Import::Success");
            m_uploadStoppedParam.FailMessage = ResMap.Lookup
                ("MMI::SysFile::Import::Fail");

            // Places the background and lists now that the page's panel geometry is available.
            OnResize(null);
        }

        public override void On_Show()
        {
            PutTitleString(ResMap.Lookup("MMI::FileMgr::Title"));
            // Device runtime detection is switched on only while the screen is shown and is
            // switched off again in On_Hide.
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID; 
            m_FileDevice.RefreshDeviceStatus();
            m_FileSrc.SetFocus();
            m_FileDevice.DetectRuntimeEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.DetectRuntimeEnabled = false;
        }

        public override void SetChildFocus()
        {
            switch(m_preFocusLoc)
            {
                case ScrFileFocusLoc.FileSrc:
                    m_FileSrc.SetFocus();
                    break;
                    
                case ScrFileFocusLoc.FileDes:
                    m_FileDes.SetFocus();
                    break;
                    
                case ScrFileFocusLoc.FileDevice:
                    m_FileDevice.SetFocus();
                    break;

                // Handles any value outside the three enum members by falling back to the source
                // list and recording that choice.
                default:
                    m_FileSrc.SetFocus();
                    RecordFocusLoc(ScrFileFocusLoc.FileSrc);
                    break;
            }
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                // Actions are compared in upper case, so "DoI_E_DeviceChange" from the lists
                // matches DOI_E_DEVICECHANGE.
                switch (e.Action.ToUpper())
                {
                    case "DOI_E_COPYFILE":
						// In TCP mode a visible remote source list means the export layout, so
						// files are downloaded from the controller; otherwise they are uploaded to
						// it.
						if(OcApiTCP.IsTCPMode())
						{
							if(m_DipoleFileSrc.Visible)
								RemoteDownloadFile();
							else
								RemoteUploadFile();
						}
						else
							LocalCopyFile();
                        break;
                        		
                    // Source-list actions go to whichever source list the current layout shows.
                    case "DOI_E_SELECTFILE":
                        if(m_FileSrc.Visible)
                            m_FileSrc.SelectFile();
                        else if(m_DipoleFileSrc.Visible)
                            m_DipoleFileSrc.SelectFile();
                        break;
                        
                    case "DOI_E_SELECTALL":
                        if(m_FileSrc.Visible == true)
                            m_FileSrc.SelectAllFile(true);
                        else if(m_DipoleFileSrc.Visible)
                            m_DipoleFileSrc.SelectAllFile(true);
                        break;
                        
                    case "DOI_E_SELECTCANCEL":
                        if(m_FileSrc.Visible == true)
                            m_FileSrc.SelectAllFile(false);
                        else if(m_DipoleFileSrc.Visible)
                            m_DipoleFileSrc.SelectAllFile(false);
                        break;
                        
                    case "DOI_E_DEVICECHANGE":
                        m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID; 
                        m_FileDevice.SetFocus();
                        RecordFocusLoc(ScrFileFocusLoc.FileDevice);
                        break;

                    // Leaving a source list moves focus only to a visible destination list whose
                    // Selected is true, but FileDes is recorded in either case.
                    case "DO_I_E_SWITCHFOCUS":
						if(m_FileSrc.Focused || m_DipoleFileSrc.Focused)
						{
							if(m_FileDes.Visible && m_FileDes.Selected == true)
								m_FileDes.SetFocus();
							else if(m_DipoleFileDes.Visible && m_DipoleFileDes.Selected == true)
								m_DipoleFileDes.SetFocus();
							RecordFocusLoc(ScrFileFocusLoc.FileDes);
						}
						else
						{
							if(m_FileSrc.Visible == true)
								m_FileSrc.SetFocus();
							else if(m_DipoleFileSrc.Visible)
								m_DipoleFileSrc.SetFocus();
							
							RecordFocusLoc(ScrFileFocusLoc.FileSrc);
						}
                        break;
                        
                    default:
                        break;
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: File Import/Export => ProcessAction");
            }
        }

        /// <summary>
        /// Takes the exact position and size of a panel placed beside this screen.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// Fills a parent panel: origin position with the panel's size.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        /// <summary>
        /// On_Init must come first so the lists and page exist, and the paths must be stored before
        /// the layout methods read m_szSrcPath and m_szDesPath.
        /// </summary>
        public void Set_I_E_Path (String SrcPath, String DesPath, bool isExport)
        {
            On_Init();
            m_szSrcPath = SrcPath;
            m_szDesPath = DesPath;

            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = SrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = DesPath;
            
            if (isExport == true)
                ShowExportLayout();
            else
                ShowImportLayout();
        }

        /// <summary>
        /// May run before On_Init, so the background is touched only once it exists; it is sent to
        /// the back so the lists stay drawn above it.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();

            if (m_ocbBackgnd != null)
            {
                m_ocbBackgnd.Location = new Point(rect.X, rect.Y);
                m_ocbBackgnd.Size = new Size(rect.Width, rect.Height); ;
                m_ocbBackgnd.SendToBack();
            }

            ComponentLayoutAdjust();

            base.OnResize(e);
        }

        private void RecordFocusLoc(ScrFileFocusLoc newFocusLoc)
        {
            if(newFocusLoc != m_preFocusLoc)
            {
                m_preFocusLoc = newFocusLoc;
            }
        }

        private void CreateScreen()
        {
            ScreenName        = "ScrFilI_O";
            CloseButtonVisible   = false;
        }

        /// <summary>
        /// Each list takes its rectangle from the background page, offset by the client area plus 2
        /// pixels on the left; with rect.X 0, PanelSrc.Left 10 and Top 100, m_FileSrc lands at (12,
        /// 100).
        /// </summary>
        private void ComponentLayoutAdjust()
        {
            int nTop;
            int nLeft;
            int nWidth;
            int nHeight;
            Rectangle rect = GetClientRect();

            if (m_FileSrc != null)
            {
                nTop = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
                nLeft = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
                nWidth = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
                nHeight = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);

                m_FileSrc.Location = new Point(rect.X + nLeft + 2, rect.Y + nTop);
                m_FileSrc.Size = new Size(nWidth, nHeight);
            }

            if (m_FileDes != null)
            {
                nTop = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
                nLeft = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
                nWidth = Utility.FastIntParse(
                   m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
                nHeight = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);

                m_FileDes.Location = new Point(rect.X + nLeft + 2, rect.Y + nTop);
                m_FileDes.Size = new Size(nWidth, nHeight);
            }

            if (m_FileDes != null)
            {
                nTop = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
                nLeft = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
                nWidth = Utility.FastIntParse(
                   m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
                nHeight = Utility.FastIntParse(
                    m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);

                m_FileDevice.Location = new Point(rect.X + nLeft + 2, rect.Y + nTop);
                m_FileDevice.Size = new Size(nWidth, nHeight);
            }
        }

        /// <summary>
        /// Import: in TCP mode the local source list is paired with the remote destination list,
        /// otherwise both local lists are shown; the destination is left unselected, so a device
        /// choice changes the source.
        /// </summary>
        private void ShowImportLayout()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_DipoleFileSrc.Visible = false;
                m_FileDes.Visible = false;
                m_FileDes.Selected = false;
                m_FileSrc.Visible = true;
                m_FileSrc.DirPath = m_szSrcPath;
                m_FileSrc.SetFocus();
                m_DipoleFileDes.Visible = true;
                m_DipoleFileDes.Selected = false;
                m_DipoleFileDes.DirPath = m_szDesPath;
            }
            else
            {
                m_DipoleFileSrc.Visible = false;
                m_DipoleFileDes.Visible = false;
                m_FileSrc.Visible = true;
                m_FileSrc.DirPath = m_szSrcPath;
                m_FileSrc.SetFocus();
                m_FileDes.Visible = true;
                m_FileDes.Selected = false;
                m_FileDes.DirPath = m_szDesPath;
            }

        }

        /// <summary>
        /// Export: in TCP mode the remote source list is paired with the local destination list;
        /// the destination is marked Selected, so a device choice changes the destination.
        /// </summary>
        private void ShowExportLayout()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_FileSrc.Visible = false;
                m_DipoleFileDes.Visible = false;
                m_DipoleFileSrc.Visible = true;
                m_DipoleFileSrc.DirPath = m_szSrcPath;
                m_DipoleFileSrc.SetFocus();
                m_FileDes.Visible = true;
                m_FileDes.Selected = true;
                m_FileDes.DirPath = m_szDesPath;
            }
            else
            {
                m_DipoleFileSrc.Visible = false;
                m_DipoleFileDes.Visible = false;
                m_FileSrc.Visible = true;
                m_FileSrc.DirPath = m_szSrcPath;
                m_FileSrc.SetFocus();
                m_FileDes.Visible = true;
                m_FileDes.Selected = true;
                m_FileDes.DirPath = m_szDesPath;
            }

        }
        /// <summary>
        /// Copies into the directory the destination list is browsing right now, not the one
        /// Set_I_E_Path gave.
        /// </summary>
        private void LocalCopyFile()
        {
            m_szDesPath = m_FileDes.InnerDirPath;

            String szfile;
            List<String> szSelectFiles = m_FileSrc.GetSelectedFiles();
            // Filtering happens while the list still holds bare names, so the names removed match
            // those compared against the program names.
            if (m_szDesPath == Paths.CncDir.NC)
                RemoveInhibitFilesFromList(szSelectFiles);
            // Turns each name into a full path in place; source directory "D:" and file "P1" give
            // "D:\P1".
            for (int i = 0; i < szSelectFiles.Count; i++)
            {
                szfile = m_FileSrc.InnerDirPath + "\\" + szSelectFiles[i] ;
                szSelectFiles[i] = szfile;
            }

            if (szSelectFiles.Count > 0)
            {
                // Compares the total size of all selected files with the free space at the
                // destination and copies nothing if they do not fit.
                if (Disk.GetSize(szSelectFiles) > Disk.GetFreeSpace(m_szDesPath))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                    return;
                }

                DiskUI.m_FileCopyBox.MergeHugeNcs(szSelectFiles, m_szDesPath, false);
                // Setting DirPath again reloads the destination list so the copied files show up.
                m_FileDes.DirPath = m_szDesPath;
            }
            m_FileSrc.Focus();
        }

        /// <summary>
        /// Removes from the caller's list any file that would overwrite the channel-1 main program
        /// or the program being edited, unless the user allows it.
        /// </summary>
        private void RemoveInhibitFilesFromList(List<String> szSelectFiles)
        {
            List<String> szRemoveFiles = new List<String>();
            for (int i = 0; i < szSelectFiles.Count; i++)
            {
                String szFileName = Path.GetFileName(szSelectFiles[i]);
                // While the machine is busy, the main program is always dropped with a message,
                // and the edited program is dropped unless the user answers Yes.
                if (Machine.Status.isBusy == true)
                {
                    if (Str.Equ(szFileName, Cnc.State.MainProgram(1)))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BusyOverWriteInhibit"));
                        szRemoveFiles.Add(szSelectFiles[i]);
                    }

                    if (Str.Equ(szFileName, Cnc.EditProgramName))
                    {
                        String overWriteMsg = szFileName +
                            ResMap.Lookup("MMI::Program::OverWriteRequirement");
                        String caption = ResMap.Lookup("MMI::FileCopy");
                        DialogResult result = ShowMessageBox.Show(overWriteMsg,
                            caption, Frm_MMIMessageBox.InputButton.YesNo);

                        if (result != DialogResult.Yes)
                            szRemoveFiles.Add(szSelectFiles[i]);
                    }
                }
                else if (Str.Equ(szFileName, Cnc.State.MainProgram(1)) ||
                    Str.Equ(szFileName, Cnc.EditProgramName))
                {
                    String overWriteMsg = szFileName +
                        ResMap.Lookup("MMI::Program::OverWriteRequirement");
                    String caption = ResMap.Lookup("MMI::FileCopy");
                    DialogResult result = ShowMessageBox.Show(overWriteMsg,
                        caption, Frm_MMIMessageBox.InputButton.YesNo);

                    if (result != DialogResult.Yes)
                        szRemoveFiles.Add(szSelectFiles[i]);
                }
            }

            // Removals are collected first and applied afterwards so the index loop above never
            // walks a list that is shrinking.
            for(int i = 0 ; i < szRemoveFiles.Count ; i++)
                szSelectFiles.Remove(szRemoveFiles[i]);
        }

        /// <summary>
        /// Files that Machine.isFileInUse reports as in use are reported and left out; the rest are
        /// sent to the controller under m_szDesPath with their original names.
        /// </summary>
        private void RemoteUploadFile()
        {
            List<String> installFileNameList = m_FileSrc.GetSelectedFiles();
            List<TFileTransferParameter> transferParameterList = 
                new List<TFileTransferParameter>();
			String szFileName;
			TFileTransferParameter transferParameter;

            for (int i = 0; i < installFileNameList.Count; i++)
            {
				szFileName = installFileNameList[i];

                if (Machine.isFileInUse(szFileName) == true)
                {
                    // 檔案正在使用中，跳過
                    ShowMessageBox.Show(
                        szFileName + ResMap.Lookup("MMI::Program::OverWriteInhibit"),
                        ResMap.Lookup("MMI::FileMgr::Title"));
                }
				else
				{
					transferParameter = new TFileTransferParameter();
					// The local path comes from the directory the source list is browsing; the
					// remote path is built from m_szDesPath as set by Set_I_E_Path.
					transferParameter.LocalFileName = 
						m_FileSrc.InnerDirPath + "\\" + szFileName;
					transferParameter.DestFileName = 
						m_szDesPath + "\\" + szFileName;
					transferParameterList.Add(transferParameter);
				}
            }
			
    		// The upload form reports its end through Upload_Stopped, which finishes placing the
    		// files on the controller.
    		Frm_TCPFileSend progress = new Frm_TCPFileSend();
    		progress.Stopped += Upload_Stopped;
    		progress.StoppedParameter = m_uploadStoppedParam;
    		progress.Start(transferParameterList);
        }

        /// <summary>
        /// Any status other than Completed shows the failure message and stops before any file is
        /// moved.
        /// </summary>
        private void Upload_Stopped(object sender,
            Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus !=
                Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                // 有任何檔案更新失敗，則顯示更新失敗訊息
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }
            
            // 檢查暫存目錄是否存在
            String szSourceDir = "\\DiskC\\ServerTmp" + m_szDesPath;
            if (!OcApiTCP.TCPDirExists(szSourceDir))
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            OBDipoleFileListData obdData = new OBDipoleFileListData();
            obdData.SetPathFilter(
                szSourceDir,
                "*.*",
                true);
			
            // 檢查是否每個檔案都收到
            for (int i = 0; i < obdData.FileList.Count; i++)
            {
                String szSourceFile = szSourceDir + "\\"
                    + obdData.GetFileName(i);
                String szTargetFile = m_szDesPath + "\\"
                    + obdData.GetFileName(i);

                if (OcApiTCP.TCPFileExists(szTargetFile))
                {
                    // 目標檔案存在時，秀對話盒給使用者確認
                    String szMsg = ResMap.Lookup("MMI::Program::OverWrite")
                        + "\n" + szTargetFile;

                    DialogResult re = ShowMessageBox.Show(
                        szMsg,
                        ResMap.Lookup("MMI::SysFile::MacroName"),
                        Frm_MMIMessageBox.InputButton.OKCancel,
                        true);

                    // Declining deletes only the staged copy; the other files are still processed,
                    // and the success message still appears at the end.
                    if (re != DialogResult.OK)
                    {
                        // 不覆蓋，刪除收到的暫存檔
                        OcApiTCP.TCPFileDelete(szSourceFile);
                        continue;
                    }
                    else
                    {
                        // 覆蓋舊檔
                        if (!OcApiTCP.TCPFileMove(szSourceFile, szTargetFile
                            + "_Temp"))
                        {
                            // 覆蓋失敗，把暫存檔刪掉，並且秀訊息出來
                            ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                            OcApiTCP.TCPFileDelete(szSourceFile);
                            return;
                        }
                        else
                        {
                            // The steps run in a fixed order: delete, then move "_Temp" onto
                            // the target. If the move fails, "_Temp" is kept so a complete copy
                            // of the new file stays present.
                            OcApiTCP.TCPFileDelete(szTargetFile);
                            if (!OcApiTCP.TCPFileMove(szTargetFile + "_Temp", szTargetFile))
                            {
                                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                                return;
                            }
                            continue;
                        }
                    }
                }
                else
                {
                    // 把暫存檔搬移到CNC端
                    if (!OcApiTCP.TCPFileMove(szSourceFile, szTargetFile))
                    {
                        // 覆蓋失敗，把暫存檔刪掉，並且秀訊息出來
                        ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                        OcApiTCP.TCPFileDelete(szSourceFile);
                        return;
                    }
                }
            }
            
            // Reached only when every staged file was moved or declined.
            ShowMessageBox.Show(m_uploadStoppedParam.SuccessMessage);
        }

        /// <summary>
        /// Pairs each selected remote file with a local path of the same name in the destination
        /// list's current directory; DestFileName holds the remote path and LocalFileName the local
        /// one.
        /// </summary>
        private void RemoteDownloadFile()
        {
            List<String> szlInstallName = m_DipoleFileSrc.GetSelectedFiles();
            List<TFileTransferParameter> transferParameterList =
                new List<TFileTransferParameter>();

            for (int i = 0; i < szlInstallName.Count; i++)
            {
                TFileTransferParameter transferParameter = new TFileTransferParameter();
                transferParameter.DestFileName = m_DipoleFileSrc.InnerDirPath + "\\" + szlInstallName[i];
                transferParameter.LocalFileName = m_FileDes.InnerDirPath + "\\" + szlInstallName[i];
                transferParameterList.Add(transferParameter);
            }

            Frm_TCPFileDownload downloadFileProcessForm = new Frm_TCPFileDownload();
            downloadFileProcessForm.Stopped += Download_Stopped;
            downloadFileProcessForm.StoppedParameter = m_downloadStoppedParam;
            downloadFileProcessForm.Start(transferParameterList);
        }

        /// <summary>
        /// Only a Completed status counts as success; every other finish status shows the failure
        /// message under the same title.
        /// </summary>
        private void Download_Stopped(object sender,
            Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            bool isDownloadSuccess = e.FinishStatus ==
                Frm_Progress<TFileTransferParameter>.TFinish.Completed;

            if (isDownloadSuccess)
            {
                ShowMessageBox.Show(
                    m_downloadStoppedParam.SuccessMessage,
                    ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            }
            else
            {
                ShowMessageBox.Show(
                    m_downloadStoppedParam.FailMessage,
                    ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            }
        }
        /// <summary>
        /// Shows the status text for the item under the cursor in the source list.
        /// </summary>
        private void m_FileSrc_CursorChange(object sender,
            OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_Status.Caption"] =
                m_FileSrc.GetStatusText(e.m_SelectItem);
        }

				
        /// <summary>
        /// Puts the directory the source list is now in into the source path label, which can
        /// differ from m_szSrcPath after browsing.
        /// </summary>
        private void m_FileSrc_OnFileSelected(object sender,
            OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] =
                m_FileSrc.InnerDirPath;
        }

        private void m_DipoleFileSrc_CursorChange(object sender,
            OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_Status.Caption"] =
                m_DipoleFileSrc.GetStatusText(e.m_SelectItem);
        }


        private void m_DipoleFileSrc_OnFileSelected(object sender,
            OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] =
                m_DipoleFileSrc.InnerDirPath;
        }

        /// <summary>
        /// Same as for the source list, but for the destination path label.
        /// </summary>
        private void m_FileDes_OnFileSelected(object sender,
            OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] =
                m_FileDes.InnerDirPath;
        }
        private void m_DipoleFileDes_OnFileSelected(object sender,
            OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] =
                m_DipoleFileDes.InnerDirPath;
        }

        /// <summary>
        /// "\NETWORK" first needs a successful share connection and then browses "\NETWORK\CNC";
        /// any other device is used only if it exists as a directory.
        /// </summary>
        private void m_FileDevice_OnDriverSelected(object sender,
            OBDriverList.SelectEventArgs e)
        {
            string szSelectDevice = e.SelectDevice;
            if (Str.Equ(szSelectDevice, "\\NETWORK"))
            {
                // 與NETWORK中的CNC共用目錄連線
                if (!WNet.ConnectToNetDir())
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::FileMgr::DirNotExist"),
                        ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }

                // 連線成功後設定連線目錄
                szSelectDevice = "\\NETWORK\\CNC";
            }
            else
            {
                // 其他網路磁碟格式皆為D:,F:這種格式
                if (!Directory.Exists(szSelectDevice))
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::FileMgr::DirNotExist"),
                        ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
            }

            // The destination gets the device only when it is marked Selected, which happens in
            // the export layout; in all other cases the source list does.
            if (m_FileDes.Selected == true)
            {
                m_szDesPath = szSelectDevice;
                m_FileDes.DirPath = szSelectDevice;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] =
                    m_FileDes.DirPath;
            }
            else
            {
                m_szSrcPath = szSelectDevice;
                m_FileSrc.DirPath = szSelectDevice;
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] =
                    m_FileSrc.DirPath;
            }

            m_nDiskFreeSpace = Disk.GetFreeSpace(szSelectDevice);
            // Focus returns to the source list, but m_preFocusLoc is not updated here.
            m_FileSrc.SetFocus();
        }
    }
}
