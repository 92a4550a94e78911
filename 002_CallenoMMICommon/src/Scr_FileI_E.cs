/*
 * Screen for importing and exporting files. It is built from a device list, a source file list, a
 * destination file list and a second source list that export shows in TCP mode, all laid over an
 * OCBrowser background page loaded from XML. Actions arrive as strings through ProcessAction. The
 * show routines load the import or export page, set m_nIsExport, choose which source list is
 * visible, and then place the controls from the page's ComponentProperty values. m_nIsExport
 * decides whether a device choice redirects the source or the destination list, and which folder
 * DirPath reports. CheckedList returns the selection captured by the most recent SaveCheckedItem
 * call.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_FileI_E : ScreenBase
    {
        /// <summary>
        /// Its text is replaced by m_szFileIETitle whenever a layout is shown with a non-empty
        /// title.
        /// </summary>
        OCLabel m_oclblFileIETitle;
        OBFileList m_FileSrc = null;
        OBFileList m_FileDes;
        /// <summary>
        /// Shown only by ShowExportLayout in TCP mode. Its Visible flag is what the selection
        /// actions and SaveCheckedItem test to decide which source list they work on.
        /// </summary>
        OBDipoleFileList m_DipoleFileSrc;
        OBDriverList m_FileDevice = null;
        /// <summary>
        /// Refreshed from Disk.GetFreeSpace each time a device selection is accepted.
        /// </summary>
        UInt64 m_nDiskFreeSpace;
        /// <summary>
        /// Supplies both the page's layout coordinates and the path caption properties, so it must
        /// have a page loaded before ComponentLayoutAdjust or the caption writes run.
        /// </summary>
        OCBrowser m_ocbBackgnd = null;
        /// <summary>
        /// 1 while an export layout is shown and 0 for import; set by ShowImportLayout,
        /// ShowExportLayout and Set_Import_Path.
        /// </summary>
        int m_nIsExport = 0;  // Export file data
        /// <summary>
        /// Null until one of the show actions looks it up. The layout methods, including
        /// Set_Import_Path, read its Length, so one of those actions must have run first.
        /// </summary>
        String m_szFileIETitle;

        /// <summary>
        /// SaveCheckedItem replaces this whole list; it never appends to it.
        /// </summary>
        private List<String> m_szCheckedList = new List<String>();

        /// <summary>
        /// Only the screen name is set here; the controls are built later in On_Init.
        /// </summary>
        public Scr_FileI_E()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // Returns at once when the base class's isLoaded flag is set, so the controls are not
            // created and added a second time.
            if (isLoaded) return;

            m_oclblFileIETitle = new OCLabel();
            // The size scales with MMIConfig.ScreenStretch, e.g. a stretch of 1.5 gives 12 × 1.5 =
            // 18 points.
            m_oclblFileIETitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, (float)(12f * MMIConfig.ScreenStretch), System.Drawing.FontStyle.Regular);
            m_oclblFileIETitle.Location = ReLayout.Point(0, 0);
            m_oclblFileIETitle.Size = ReLayout.Size(800, 25);
            m_oclblFileIETitle.BorderStyle = BorderStyle.Fixed3D; //Fixed3D
            // This text stays until a show method supplies a non-empty title.
            m_oclblFileIETitle.Text = "OCL_FileImportitle";
            m_oclblFileIETitle.BackColor = System.Drawing.Color.Blue;
            m_oclblFileIETitle.ForeColor = System.Drawing.Color.White;
            m_oclblFileIETitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.Controls.Add(m_oclblFileIETitle);

            // File Device
            m_FileDevice = new OBDriverList(
                OBControl.ImagePicture.NormalImageList);
            m_FileDevice.ForeColor = System.Drawing.Color.Black;
            m_FileDevice.BackColor = System.Drawing.Color.White;
            m_FileDevice.TabIndex = 2;
            // 60 - 35 = 25 places the list directly under the 25-high title label in design
            // coordinates.
            m_FileDevice.Location = ReLayout.Point(10, 60 - 35);
            m_FileDevice.Size = ReLayout.Size(790, 75);
            // The device choice redirects either the source or the destination list, depending on
            // m_nIsExport.
            m_FileDevice.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            this.Controls.Add(m_FileDevice);

            // File Source
            m_FileSrc = new OBFileList();
            m_FileSrc.MultiSelected = true;
            m_FileSrc.ForeColor = System.Drawing.Color.Black;
            m_FileSrc.BackColor = System.Drawing.Color.White;
            m_FileSrc.ShowItemImage = true;
            m_FileSrc.ShowExtName = true;
            m_FileSrc.ShowSubDir = true;
            m_FileSrc.TabIndex = 1;
            m_FileSrc.Location = ReLayout.Point(10, 125);
            // A placeholder size; ComponentLayoutAdjust later sets the real bounds from the loaded
            // page.
            m_FileSrc.Size = ReLayout.Size(10, 10);
            m_FileSrc.NameLength = 200;
            // The same action string that ProcessAction handles by moving focus back to the device
            // list.
            m_FileSrc.BackAction = "DoI_E_DeviceChange";
            m_FileSrc.Font = new System.Drawing.Font(MMIConfig.DefAppFontType,
                (float)(MMIConfig.FileList_FontSize * MMIConfig.ScreenStretch), System.Drawing.FontStyle.Regular);
            m_FileSrc.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
            m_FileSrc.RaiseEvent += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
            Controls.Add(m_FileSrc);

            // File Destination
            m_FileDes = new OBFileList();
            // Do_I_E_SwitchFocus toggles focus only while this flag is true.
            m_FileDes.Selected = true;
            m_FileDes.ForeColor = System.Drawing.Color.Black;
            m_FileDes.BackColor = System.Drawing.Color.White;
            m_FileDes.ShowItemImage = true;
            m_FileDes.ShowExtName = true;
            m_FileDes.ShowSubDir = true;
            m_FileDes.TabIndex = 1;
            m_FileDes.Location = ReLayout.Point(370, 125);
            m_FileDes.Size = ReLayout.Size(10, 10);
            m_FileDes.NameLength = 200;
            m_FileDes.BackAction = "DoI_E_DeviceChange";
            m_FileDes.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
            m_FileDes.RaiseEvent += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
            Controls.Add(m_FileDes);


            //Dipole file list
            m_DipoleFileSrc = new OBDipoleFileList();
            m_DipoleFileSrc.MultiSelected = true;
            m_DipoleFileSrc.Location = ReLayout.Point(10, 125);
            m_DipoleFileSrc.Size = ReLayout.Size(10, 10);

            m_DipoleFileSrc.BackColor = System.Drawing.Color.White;
            m_DipoleFileSrc.ForeColor = System.Drawing.Color.Black;
            m_DipoleFileSrc.ShowItemImage = true;
            m_DipoleFileSrc.ShowExtName = true;
            m_DipoleFileSrc.ShowSubDir = true;
            m_DipoleFileSrc.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, (float)(14f * MMIConfig.ScreenStretch), System.Drawing.FontStyle.Regular);
            m_DipoleFileSrc.Text = "m_DipoleFileSrc";
            this.Controls.Add(m_DipoleFileSrc);

            // Background
            m_ocbBackgnd = new OCBrowser();
            m_ocbBackgnd.Parent = this;
            m_ocbBackgnd.HStretch = ReLayout.HStretch;
            m_ocbBackgnd.VStretch = ReLayout.VStretch;
            m_ocbBackgnd.Location = new System.Drawing.Point(0, 0);
            // Starts at the full screen size; OnResize then fits it to the client rectangle.
            m_ocbBackgnd.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            m_ocbBackgnd.Text = "m_Backgnd";
            m_ocbBackgnd.TabStop = false;
            // The import page is loaded first, so the layout properties exist before any show
            // method runs.
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFile_I.xml"), true);
        }

        public override void On_Show()
        {
            // Device detection is switched on last here and off in On_Hide, so it runs only while
            // the screen is shown.
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;	
            m_FileDevice.RefreshDeviceStatus();
            m_FileSrc.RefreshFileList();
            m_FileSrc.Focus();
            m_FileDevice.DetectRuntimeEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.DetectRuntimeEnabled = false;
        }

        /// <summary>
        /// Unknown actions are ignored, and any exception from a handler is reported with one
        /// generic message box instead of propagating.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case "DoI_E_SelectFile":
                        // Selection actions go to whichever source list is visible; the second
                        // list is visible only after an export in TCP mode.
                        if (m_DipoleFileSrc.Visible == true)
                        {
                            m_DipoleFileSrc.SelectFile();
                        }
                        else
                        {
                            m_FileSrc.SelectFile();
                        }
                        break;
                    case "DoI_E_SelectAll":

                        if (m_DipoleFileSrc.Visible == true)
                        {
                            m_DipoleFileSrc.SelectAllFile(true);
                        }
                        else
                        {
                            m_FileSrc.SelectAllFile(true);
                        }
                        break;
                    case "DoI_E_SelectCancel":
                        if (m_DipoleFileSrc.Visible == true)
                        {
                            m_DipoleFileSrc.SelectAllFile(false);
                        }
                        else
                        {
                            m_FileSrc.SelectAllFile(false);
                        }
                        break;
                    case "DoI_E_DeviceChange":
                        m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
                        m_FileDevice.SetFocus();
                        break;
                    case "Do_I_E_SwitchFocus":
                        // Nothing happens unless the destination list's Selected flag is set. In
                        // TCP mode the toggle runs between the second source list and the
                        // destination; otherwise it runs between the plain source list and the
                        // destination.
                        if (m_FileDes.Selected == true)
                        {
                            if (OcApiTCP.IsTCPMode())
                            {
                                if (m_DipoleFileSrc.Focused)
                                {
                                    m_FileDes.SetFocus();
                                }
                                else
                                {
                                    m_DipoleFileSrc.SetFocus();
                                }
                            }
                            else
                            {
                                if (m_FileSrc.Focused == true)
                                {
                                    m_FileDes.SetFocus();
                                }
                                else
                                {
                                    m_FileSrc.SetFocus();
                                }
                            }
                        }
                        break;
                    case "ShowExportMacro":
                        ShowExportMacro();
                        break;
                    case "ShowImportMacro":
                        ShowImportMacro();
                        break;
                    case "DoSysFileImport":
                        DoSysFileImport();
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
        /// Takes the selection from whichever source list is visible at the time of the call.
        /// CheckedList returns this copy, so it only reflects the current selection after this
        /// handler has run.
        /// </summary>
        public void SaveCheckedItem(object sender, EventArgs e)
        {
            if (m_DipoleFileSrc.Visible == true)
            {
                m_szCheckedList = m_DipoleFileSrc.GetSelectedFiles();
            }
            else
            {
                m_szCheckedList = m_FileSrc.GetSelectedFiles();
            }
        }

        public List<String> CheckedList
        {
            get
            {
                return m_szCheckedList;
            }
        }

        public String DirPath
        {
            get
            {
                // On export the destination folder is reported; otherwise it is the source list's
                // folder.
                if (m_nIsExport == 1)
                {
                    return m_FileDes.InnerDirPath;
                }
                return m_FileSrc.InnerDirPath;
            }
        }

        // Override

        protected override void OnResize(EventArgs e)
        {
            // The background is fitted to the client rectangle and sent to the back so the lists
            // and labels draw on top of it. The null check covers a resize that arrives before
            // On_Init has created it.
            System.Drawing.Rectangle rcClient = base.GetClientRect();
            if (m_ocbBackgnd != null)
            {
                m_ocbBackgnd.Location = new System.Drawing.Point(rcClient.X, rcClient.Y);
                m_ocbBackgnd.Size = new System.Drawing.Size(rcClient.Width, rcClient.Height);
                m_ocbBackgnd.SendToBack();
            }
            base.OnResize(e);
        }

        void CreateScreen()
        {
            ScreenName = "Scr_File_E";
        }

        private void DoSysFileImport()
        {
            RaiseSwitchScreen();
            m_szFileIETitle = Calleno.OpenCNC.ResMap.Lookup("MMI::SysFile::Import::SysFileTitle");
            // Patterns are separated by semicolons, and each ? matches one character, e.g.
            // CParam?.dat matches CParam1.dat. The machine flags below append extra patterns; the
            // two SerialPLCParam entries cover one- and two-character suffixes.
            m_FileSrc.Filter = "cnc.lad;" +
                                "AlarmPLC_???.xml;" +
                                "Registry.dat;" +
                                "ScanTable.dat;" +
                                "Param.dat;" +
                                "CParam?.dat;" +
                                "Paramext.pxt;" +
                                "Paramext_???.xml;" +
                                "Paramext_RBit_???.xml;" +
                                "AlarmMacro_???.xml";

            if (Machine.isEnableSerialPLCAxis == true)
            {
                m_FileSrc.Filter += ";SerialPLCParam?.dat";
                m_FileSrc.Filter += ";SerialPLCParam??.dat";
            }

            if (Machine.isEnableECam == true)
            {
                m_FileSrc.Filter += ";ECam.xml";
            }

            if (Machine.isEnableRotTurrent == true)
            {
                m_FileSrc.Filter += ";RotParam.dat";
            }

            // Source is the external device and the destination caption is empty, because import
            // shows no destination list.
            ShowImportLayout(MMIApi.ExternalDevice(), "");
        }

        private void ShowImportMacro()
        {
            RaiseSwitchScreen();
            m_szFileIETitle = Calleno.OpenCNC.ResMap.Lookup("MMI::SysFile::Import::MacroTitle");
            m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            ShowImportLayout(MMIApi.ExternalDevice(), "");

        }

        private void ShowExportMacro()
        {
            RaiseSwitchScreen();
            m_szFileIETitle = Calleno.OpenCNC.ResMap.Lookup("MMI::SysFile::Expoert::MacroTitle");
            // The filter is written only when it differs from the configured file type.
            if (m_FileSrc.Filter != MMIConfig.ScrFilemgr_FileType)
            {
                m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            }
            // Export goes from the CNC macro folder to the external device.
            ShowExportLayout(Paths.CncDir.Macro, MMIApi.ExternalDevice());
        }

        /// <summary>
        /// Must run after LoadPage, because it reads each panel's Top, Left, Width and Height from
        /// the current page. Each control goes to client origin plus offset, with 2 extra pixels to
        /// the right; e.g. client X 0 and Left 10 give X 12.
        /// </summary>
        private void ComponentLayoutAdjust()
        {
            int nTop, nLeft, nWidth, nHeight;
            System.Drawing.Rectangle rcClient = base.GetClientRect();

            // Fix the title line up to top of the window
            if (m_oclblFileIETitle != null)
            {
                nTop = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Top"]);
                nLeft = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Left"]);
                nWidth = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Width"]);
                nHeight = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Height"]);

                m_oclblFileIETitle.Location = new System.Drawing.Point(rcClient.X + nLeft + 2, rcClient.Y + nTop);
                m_oclblFileIETitle.Size = new System.Drawing.Size(nWidth, nHeight);
            }

            if (m_FileSrc != null ||
                m_DipoleFileSrc != null)
            {
                nTop = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
                nLeft = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
                nWidth = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
                nHeight = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);

                m_FileSrc.Location = new System.Drawing.Point(rcClient.X + nLeft + 2, rcClient.Y + nTop);
                m_FileSrc.Size = new System.Drawing.Size(nWidth, nHeight);

                // Both source lists share the PanelSrc rectangle, since only one of them is
                // visible at a time.
                m_DipoleFileSrc.Location = new System.Drawing.Point(rcClient.X + nLeft + 2, rcClient.Y + nTop);
                m_DipoleFileSrc.Size = new System.Drawing.Size(nWidth, nHeight);

            }

            // On the import page the destination list is hidden and keeps its previous bounds.
            if (m_FileDes != null &&
                m_FileDes.Visible == true)
            {
                nTop = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
                nLeft = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
                nWidth = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
                nHeight = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);

                m_FileDes.Location = new System.Drawing.Point(rcClient.X + nLeft + 2, rcClient.Y + nTop);
                m_FileDes.Size = new System.Drawing.Size(nWidth, nHeight);
            }

            if (m_FileDevice != null)
            {
                nTop = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
                nLeft = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
                nWidth = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
                nHeight = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);

                m_FileDevice.Location = new System.Drawing.Point(rcClient.X + nLeft + 2, rcClient.Y + nTop);
                m_FileDevice.Size = new System.Drawing.Size(nWidth, nHeight);
            }
        }

        // Event Handle Section
        private void m_FileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // The caption shows the list's current folder after each file selection.
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.InnerDirPath;
        }

        private void m_FileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.InnerDirPath;
        }

        private void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            string szDisk = e.SelectDevice;

            // The network entry is special: the share must first be connected, and after that the
            // list root becomes the CNC folder under it.
            if (Str.Equ(szDisk, "\\NETWORK"))
            {
                if (!WNet.ConnectToNetDir())
                {
                    ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::DirNotExist"),
                        Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                szDisk = "\\NETWORK\\CNC";
            }
            else if (Directory.Exists(szDisk) == false)
            {
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::DirNotExist"),
                    Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }

            // m_nIsExport picks the list that receives the device: the destination on export and
            // the source on import.
            if (m_nIsExport == 1)
            {
                m_FileDes.DirPath = szDisk;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.DirPath;
                m_FileDes.SetFocus();
            }
            else
            {
                m_FileSrc.DirPath = szDisk;
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.DirPath;
                m_FileSrc.SetFocus();
            }
            m_nDiskFreeSpace = Disk.GetFreeSpace(szDisk);
        }

        /// <summary>
        /// Loads the import page, hides the destination list and the second source list, and widens
        /// the file names to 270 from the 200 set in On_Init. The folder is reassigned only when it
        /// differs, the selection is cleared, and focus goes to the source list when the folder
        /// exists; otherwise it goes to the device list so the user can pick a device.
        /// </summary>
        private void ShowImportLayout(string szSrcPath, string szDesPath)
        {
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFile_I.xml"), true);
            m_nIsExport = 0;

            m_FileDes.Visible = false;
            m_DipoleFileSrc.Visible = false;
            m_FileSrc.Visible = true;
            m_FileSrc.NameLength = 270;

            if (m_FileSrc.InnerDirPath != szSrcPath)
            {
                m_FileSrc.DirPath = szSrcPath;

            }
            m_FileSrc.SelectAllFile(false);
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
            ComponentLayoutAdjust();

            if (m_szFileIETitle.Length != 0)
            {
                m_oclblFileIETitle.Text = m_szFileIETitle;
            }

            if (Directory.Exists(szSrcPath))
            {
                m_FileSrc.SetFocus();
            }
            else
            {
                m_FileDevice.SetFocus();
            }
        }

        private void ShowExportLayout(String szSrcPath, string szDesPath)
        {
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFile_E.xml"), true);
            m_nIsExport = 1;
            m_FileDes.Visible = true;

            if (m_FileDes.InnerDirPath != szDesPath)
            {
                m_FileDes.DirPath = szDesPath;
            }

            // In TCP mode the second source list replaces the plain one and gets its folder and
            // filter through SetPathFilter, followed by an explicit refresh.
            if (OcApiTCP.IsTCPMode())
            {
                m_FileSrc.Visible = false;
                m_DipoleFileSrc.Visible = true;

                m_DipoleFileSrc.SetPathFilter(szSrcPath, MMIConfig.ScrFilemgr_FileType);
                m_DipoleFileSrc.RefreshFileList();
            }
            else
            {
                m_FileSrc.Visible = true;
                m_DipoleFileSrc.Visible = false;

                if (m_FileSrc.InnerDirPath != szSrcPath)
                {
                    m_FileSrc.DirPath = szSrcPath;
                }
                m_FileSrc.SelectAllFile(false);

            }
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
            ComponentLayoutAdjust();

            if (m_szFileIETitle.Length != 0)
            {
                m_oclblFileIETitle.Text = m_szFileIETitle;
            }

            // In TCP mode focus always goes to the second source list, whether or not szSrcPath
            // exists.
            if (OcApiTCP.IsTCPMode())
            {
                this.m_DipoleFileSrc.SetFocus();
            }
            else if (Directory.Exists(szSrcPath))
            {
                m_FileSrc.SetFocus();
            }
            else
            {
                m_FileDevice.SetFocus();
            }
        }

        /// <summary>
        /// Loads a page supplied by the caller and always uses the plain source list. bExport
        /// chooses between export and import mode; NameLength is widened only for import, so export
        /// keeps whatever width was set earlier. Any exception is swallowed, and the steps that ran
        /// before it stay applied.
        /// </summary>
        public void Set_Import_Path(String szSrcPath, String szDesPath, String szOCBFile, bool bExport)
        {
            try
            {
                m_ocbBackgnd.LoadPage(szOCBFile, true);
                m_DipoleFileSrc.Visible = false;
                m_FileSrc.Visible = true;

                if (bExport)
                {
                    m_nIsExport = 1;
                    m_FileDes.Visible = true;
                    if (m_FileDes.InnerDirPath != szDesPath)
                    {
                        m_FileDes.DirPath = szDesPath;
                    }
                }
                else
                {
                    m_nIsExport = 0;
                    m_FileDes.Visible = false;
                    m_FileSrc.NameLength = 270;
                }

                if (m_FileSrc.InnerDirPath != szSrcPath)
                {
                    m_FileSrc.DirPath = szSrcPath;
                }
                m_FileSrc.SelectAllFile(false);
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
                ComponentLayoutAdjust();

                if (m_szFileIETitle.Length != 0)
                {
                    m_oclblFileIETitle.Text = m_szFileIETitle;
                }

                if (Directory.Exists(szSrcPath))
                {
                    m_FileSrc.SetFocus();
                }
                else
                {
                    m_FileDevice.SetFocus();
                }
            }
            catch { }
        }
    }
}
