/*
 * Install-package picker dialog that shows a browser panel under the file list with the selected
 * file's system name, version, install name and a status message. Moving the cursor onto a file
 * puts its name in the hidden name box, shows a reading message and starts a one-second timer. The
 * tick stops the timer and parses whatever name that box holds at that moment. Names with a BIN
 * extension are read as image names; anything else is opened as an install package and kept in
 * FileDialogBox.SelectPkg. Confirming copies the chosen name and directory to FileDialogBox and
 * closes the dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;


namespace Calleno.MMICommon.Dialog 
{
    public class Frm_InstallFileDialog : Frm_FileDialog
    {

        private OCBrowser m_ocbInstall = new OCBrowser();
        private Timer m_tmrInsallerFileView = new Timer();
        /// <summary>
        /// True only while the timer tick is reading a file. Dispose waits on it, so disposal does
        /// not proceed in the middle of a read.
        /// </summary>
        private bool m_bReadingFile = false;


        public Frm_InstallFileDialog()
            : base()
        {
            this.InitializeComponent();
        }
        

        protected override void MyLayout(string SaveDefualtName)
        {
            #region Layout
            // Leaves 103 pixels of width and 220 of height free. The install panel sits 200 pixels
            // above the client bottom, as set in InitializeComponent.
            FileListBox.Size = new Size(this.ClientSize.Width - 103,
                                        this.ClientSize.Height - 220);

            m_ocbInstall.Visible = true;

            this.LabFileNameTitle.Visible = false;
            this.TxtFileName.Visible = false;
            #endregion
            #region 安裝選項
            // The panel layout comes from an XML page. Its four value labels are cleared so that
            // details from an earlier file do not remain.
            m_ocbInstall.LoadPage(Paths.Res.RePath("\\Common\\AppData\\InstallScreen.xml"), true);

            m_ocbInstall.ComponentProperty["Lab_SystemNameValue.Caption"] = "";
            m_ocbInstall.ComponentProperty["Lab_SystemVerValue.Caption"] = "";
            m_ocbInstall.ComponentProperty["Lab_InstallNameValue.Caption"] = "";
            m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = "";
            #endregion

            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = Color.Black;

            // Starts the device list on the disk configured as the external one and gives it
            // focus.
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();

            m_nCurrentControl = 1;
        }


        #region 資料區域
        protected override void Dispose(bool disposing)
        {
            // Stops further ticks first, then blocks in 100 ms steps until any read in progress
            // has finished, and only then lets the base dispose the controls.
            this.m_tmrInsallerFileView.Enabled = false;
            while (this.m_bReadingFile)
            {
                System.Threading.Thread.Sleep(100);
            }

            base.Dispose(disposing);
        }
        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            // A negative index means no item. The labels are left untouched, but the status text
            // below is still refreshed.
            if (e.m_SelectItem >= 0)
            {
                if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                {
                    m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::ReadInstallInfo");
                    m_ocbInstall.Update();
                    // The tick reads TxtFileName rather than this index, so the name set on the
                    // next line is what gets parsed.
                    this.m_tmrInsallerFileView.Enabled = true;
                    TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
                }
                else
                {
                    // Directories clear the details, but TxtFileName keeps the last file name.
                    m_ocbInstall.ComponentProperty["Lab_SystemNameValue.Caption"] = "";
                    m_ocbInstall.ComponentProperty["Lab_SystemVerValue.Caption"] = "";
                    m_ocbInstall.ComponentProperty["Lab_InstallNameValue.Caption"] = "";
                    m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = "";
                }
            }

            this.FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void ProcessInput()
        {
            // An empty name returns without closing the dialog.
            SelectedFileName = TxtFileName.Text;
            if (String.IsNullOrEmpty(SelectedFileName))
            {
                return;
            }

            // FileDialogBox receives the name before the existence check, so it keeps the name
            // even when the local SelectedFileName is cleared for a missing file.
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            if (!System.IO.File.Exists(SelectedDirPath + "\\" + SelectedFileName))
            {
                SelectedFileName = "";
            }
            Deinit();
        }
        /// <summary>
        /// Creates the panel hidden, 450 by 170, near the client bottom, and creates the timer
        /// disabled with a 1000 ms interval. MyLayout later makes the panel visible.
        /// </summary>
        private void InitializeComponent()
        {

            this.SuspendLayout();
            // 
            // m_ocbInstall
            // 
            this.m_ocbInstall.Location = new System.Drawing.Point(100, this.ClientSize.Height - 200);
            this.m_ocbInstall.Size = new System.Drawing.Size(450, 170);
            this.m_ocbInstall.TabIndex = 3;
            this.m_ocbInstall.TabStop = false;
            this.m_ocbInstall.Text = "OCB_Install";
            this.m_ocbInstall.Visible = false;
            this.Controls.Add(this.m_ocbInstall);

            // 
            // m_tmrInsallerFileView
            // 
            this.m_tmrInsallerFileView.Interval = 1000;
            this.m_tmrInsallerFileView.Enabled = false;
            this.m_tmrInsallerFileView.Tick += new EventHandler(m_tmr_InsallerFileView_Tick);
            this.ResumeLayout(false);

        }


        private void m_tmr_InsallerFileView_Tick(object sender, EventArgs e)
        {
            // Disabled at once so that each start of the timer yields a single read.
            this.m_tmrInsallerFileView.Enabled = false;

            this.m_bReadingFile = true;
            ReadInstallInfo(this.TxtFileName.Text);
            this.m_bReadingFile = false;
        }

        /// <summary>
        ///     讀取選取檔案的資訊.
        /// </summary>
        /// <param name="FileName"></param>
        private void ReadInstallInfo(string FileName)
        {

            // Upper-casing makes the test case-insensitive, and IndexOf matches BIN anywhere in
            // the extension text.
            if (Tools.Disk.File.Ext(FileName).ToUpper().IndexOf("BIN") >= 0)
            {
                try
                {
                    // An unsupported image stops here with the error message, and its name is not
                    // parsed.
                    if (Tools.NK.IsSupportImage(Tools.Disk.File.NameAndExt(FileName)) == false)
                    {
                        m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::FileError");
                        // 圖檔不支援,所以不用判斷是否為詭異機型.
                        return;
                    }

                    // The name is split on underscores, and the parts decide which labels are
                    // filled.
                    string[] strFileInfo = Tools.Disk.File.Name(FileName).Split('_');
                    // RD 格式:"RD_XX.bin"...表是RD給我們test用的image權....
                    if (Tools.Str.Equ(strFileInfo[0], "RD"))
                    {
                        // A leading RD part fills fixed labels no matter how many parts follow.
                        m_ocbInstall.ComponentProperty["Lab_SystemNameValue.Caption"] = "RD image update";
                        m_ocbInstall.ComponentProperty["Lab_SystemVerValue.Caption"] = "RD Test";
                        m_ocbInstall.ComponentProperty["Lab_InstallNameValue.Caption"] = Tools.Disk.File.NameAndExt(FileName);
                        m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::InstallFileFound");
                        return;
                    }
                    else if (strFileInfo.Length == 3)
                    {
                        // Exactly three parts are read as system, name and version. For parts NK,
                        // X and V, the system label reads "X image update for CE6" and the version
                        // label reads "V". Any first part other than NK is shown as it is.
                        string strCE = (strFileInfo[0] == "NK") ? "CE6" : strFileInfo[0];

                        m_ocbInstall.ComponentProperty["Lab_SystemNameValue.Caption"] = strFileInfo[1] + " image update for " + strCE;
                        m_ocbInstall.ComponentProperty["Lab_SystemVerValue.Caption"] = strFileInfo[2];
                        m_ocbInstall.ComponentProperty["Lab_InstallNameValue.Caption"] = Tools.Disk.File.NameAndExt(FileName);
                        m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::InstallFileFound");
                        return;
                    }

                    // Any other part count is reported as a file error.
                    m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::FileError");
                    return;
                }
                catch (Exception ex)
                {
                    // Any exception in this branch is shown as its message followed by the error
                    // text.
                    m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ex.Message + " " + ResMap.Lookup("MMI::Setup::FileError");
                    return;
                }
            }
            else
            {
                try
                {
                    string strFilePath = SelectedDirPath + "\\" + FileName;
                    // If constructing the package throws, the catch sets SelectPkg to null, so the
                    // previous package does not stay selected.
                    FileDialogBox.SelectPkg = new Install_Backup.Package(strFilePath);

                    m_ocbInstall.ComponentProperty["Lab_SystemNameValue.Caption"] = FileDialogBox.SelectPkg.SysName;
                    m_ocbInstall.ComponentProperty["Lab_SystemVerValue.Caption"] = FileDialogBox.SelectPkg.Version;
                    // Unlike the BIN branch, the install-name label here shows the full path.
                    m_ocbInstall.ComponentProperty["Lab_InstallNameValue.Caption"] = strFilePath;
                    m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::InstallFileFound");
                    return;
                }
                catch (Exception ex)
                {
                    FileDialogBox.SelectPkg = null;
                    m_ocbInstall.ComponentProperty["Lab_InstallMsgValue.Caption"] = ex.Message + " " + ResMap.Lookup("MMI::Setup::FileError");
                    return;
                }
            }
        }
        #endregion
    }
}
