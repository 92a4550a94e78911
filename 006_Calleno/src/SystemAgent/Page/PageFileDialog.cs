/*
 * Lets the user pick a drive and then a file or folder for the current operation, and shows
 * details of the highlighted file. Layout records the operation, resets the labels and points the
 * file list at the current drive with an operation-specific filter. Selecting a drive moves focus
 * into the file list and reveals the info labels. Moving the file list's cursor stores the
 * highlighted file and fills those labels. Afterwards, FilePath and FileName expose the list's
 * directory and the stored file.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
    //------------------------------------
    //Select file
    //------------------------------------
    public class PageFileDialog : PageBase
    {
        /// <summary>
        /// Full path of the highlighted file from the last cursor event; Layout clears it, so
        /// FileName stays empty until the cursor moves.
        /// </summary>
        String m_FileName;
        Label m_lblExplain;
        Label m_lblFileContent;
        Label m_lblFileContentText;
        Label m_lblFileComment;
        Label m_lblFileCommentText;
        Button m_btnFileDriver;
        FileListView m_FileList;
        DriverListView m_DriverList;
        /// <summary>
        /// Set by Layout; the event handlers read it to decide what to load and show.
        /// </summary>
        EOperation m_OpMode;

        public PageFileDialog(EPageId pgIndex)
            : base(pgIndex)
        {
        }

        public string FilePath
        {
            get
            {
                return m_FileList.szCurrentDir;
            }
        }
        public string FileName
        {
            get
            {
                return Disk.File.NameAndExt(m_FileName);
            }
        }

        public override void InitializeComponent()
        {
            base.InitializeComponent();

            m_lblExplain = new Label();
            m_lblExplain.Location = new System.Drawing.Point(40, 390);
            m_lblExplain.Size = new System.Drawing.Size(650, 20);
            m_lblExplain.Text = "使用'↑''↓'移動,確定請按'Enter'(Use '↑''↓' to move and 'Enter' to choose.)";
            m_lblExplain.Font = UIUtility._Font.Arial_12;
            Controls.Add(m_lblExplain);

            m_FileList = new FileListView();
            m_FileList.Location = new System.Drawing.Point(180, 80);
            m_FileList.Size = new System.Drawing.Size(560, 300);
            m_FileList.Font = UIUtility._Font.Arial_11;
            m_FileList.CursorChange += new FileListView.CursorChangeEventHandler(FileList_CursorChange);
            m_FileList.DriverBack += new FileListView.DriverBackEventHandler(FileList_DriverBack);
            m_FileList.GotFocus += new EventHandler(m_FileList_GotFocus);
            Controls.Add(m_FileList);

            m_btnFileDriver = new Button();
            m_btnFileDriver.BackColor = System.Drawing.Color.LightGray;
            m_btnFileDriver.Font = UIUtility._Font.Arial_12;
            m_btnFileDriver.Location = new System.Drawing.Point(40, 80);
            m_btnFileDriver.Size = new System.Drawing.Size(110, 24);
            m_btnFileDriver.Text = "Driver";
            Controls.Add(m_btnFileDriver);

            m_DriverList = new DriverListView();
            m_DriverList.Location = new System.Drawing.Point(40, 103);
            m_DriverList.Size = new System.Drawing.Size(110, 277);
            m_DriverList.Font = UIUtility._Font.Arial_11;
            m_DriverList.OnDriverSelected += new DriverListView.OnDriverSelectedEventHandler(DriverList_OnDriverSelected);
            m_DriverList.GotFocus += new EventHandler(m_DriverList_GotFocus);
            Controls.Add(m_DriverList);

            m_lblFileContent = new Label();
            m_lblFileContent.Location = new System.Drawing.Point(40, 415);
            m_lblFileContent.Size = new System.Drawing.Size(250, 20);
            m_lblFileContent.Text = "安裝檔資料(Package information):";
            m_lblFileContent.Font = UIUtility._Font.Arial_12;
            Controls.Add(m_lblFileContent);

            m_lblFileContentText = new Label();
            m_lblFileContentText.Location = new System.Drawing.Point(320, 415);
            m_lblFileContentText.Size = new System.Drawing.Size(440, 20);
            m_lblFileContentText.Text = "";
            m_lblFileContentText.ForeColor = System.Drawing.Color.Blue;
            m_lblFileContentText.Font = UIUtility._Font.Arial_12B;
            Controls.Add(m_lblFileContentText);

            m_lblFileComment = new Label();
            m_lblFileComment.Location = new System.Drawing.Point(40, 440);
            m_lblFileComment.Size = new System.Drawing.Size(250, 20);
            m_lblFileComment.Text = "檔案註解(File Comment):";
            m_lblFileComment.Font = UIUtility._Font.Arial_12;
            Controls.Add(m_lblFileComment);

            m_lblFileCommentText = new Label();
            m_lblFileCommentText.Location = new System.Drawing.Point(320, 440);
            m_lblFileCommentText.Size = new System.Drawing.Size(440, 20);
            m_lblFileCommentText.Text = "";
            m_lblFileCommentText.ForeColor = System.Drawing.Color.Blue;
            m_lblFileCommentText.Font = UIUtility._Font.Arial_12B;
            Controls.Add(m_lblFileCommentText);

            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "請選擇欲儲存之位置(Please select the location to save in):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            Controls.Add(lblPageHint);
        }

        public override void Layout(EOperation OpMode, object[] data)
        {
            m_OpMode = OpMode;
            m_FileName = "";

            m_lblExplain.Visible = true;
            m_lblExplain.Text = "使用'↑''↓'移動,確定請按'Enter'(Use '↑''↓' to move and 'Enter' to choose.)";
            m_DriverList.Enabled = true;

            // The info labels stay hidden until a drive is selected in
            // DriverList_OnDriverSelected.
            m_lblFileContent.Visible = false;
            m_lblFileContentText.Visible = false;
            m_lblFileComment.Visible = false;
            m_lblFileCommentText.Visible = false;

            // Each case sets the hint and the file filter: backup lists with no filter, restore
            // uses SBUtility.ExFileFilter, install shows package_*.zip and image upgrade uses
            // NK.Filter. Reinstall and OCRes removal change nothing here.
            switch (m_OpMode)
            {
                case EOperation.SYSTEM_BACKUP:
                    lblPageHint.Text = "請選擇系統資料備份之儲存位置(Please select the location to save in):";
                    m_DriverList.On_Show();
                    m_FileList.On_Show(m_DriverList.szCurrentDriver, "");
                    break;
                case EOperation.SYSTEM_RESTORE:
                    lblPageHint.Text = "請選擇系統資料還原之來源檔案(Please select the file to restore):";
                    m_DriverList.On_Show();
                    m_FileList.On_Show(m_DriverList.szCurrentDriver, SBUtility.ExFileFilter);
                    break;
                case EOperation.SOFTWARE_INSTALL:
                    lblPageHint.Text = "請選擇軟體安裝檔案(Please select the file to install):";
                    m_DriverList.On_Show();
                    m_FileList.On_Show(m_DriverList.szCurrentDriver, "package_*.zip");
                    break;
                case EOperation.IMAGE_UPGRADE:
                    lblPageHint.Text = "請選擇映像檔安裝檔案(Please select the file to install):";
                    m_DriverList.On_Show();
                    m_FileList.On_Show(m_DriverList.szCurrentDriver, NK.Filter);
                    break;
                case EOperation.SOFTWARE_REINSTALL:
                    break;
                case EOperation.PRDMMIRES_REMOVE:
                    lblPageHint.Text = "請選擇欲移除之準系統(Please select the barebone to remove):";
                    // Removal works inside a fixed folder, so the drive list is disabled; this
                    // also stops FileList_DriverBack from returning focus to it.
                    m_DriverList.Enabled = false;
                    m_FileList.On_Show(@"\DiskC\PrdMMIRes", "");
                    m_FileList.On_Focus(@"\DiskC\PrdMMIRes");
                    break;
                case EOperation.OCRES_REMOVE:
                    break;
            }
        }
        private void FileList_CursorChange(object sender, string szSelectFileName)
        {
            m_FileName = szSelectFileName;
            m_lblFileContentText.Text = "";
            m_lblFileCommentText.Text = "";
            m_lblExplain.Text = "使用'↑''↓'移動光標, 選擇檔案'(Use '↑''↓' move focus to choose file)";

            switch (m_OpMode)
            {
                case EOperation.SYSTEM_RESTORE:
                case EOperation.SOFTWARE_INSTALL:
                    // Update forces the waiting message to paint now, before reading the package
                    // blocks the UI thread.
                    if (m_FileName.Length > 0)
                    {
                        m_lblExplain.Text = "安裝訊息(Install Message):讀取檔案資訊,請稍待(Reading File Information..., Please Wait...)";
                        Update();
                        Package m_Package = new Package(m_FileName);
                        m_lblFileContentText.Text = m_Package.SysName + '\t' + m_Package.Version;
                        m_lblFileCommentText.Text = ZipFunc.GetComment(m_FileName);
                        m_lblExplain.Text = "安裝訊息(Install Message):請按下一步(Next)";
                    }
                    break;
                case EOperation.IMAGE_UPGRADE:
                    // Only names ending in .bin, in any case, are examined; other files leave the
                    // labels blank.
                    if (m_FileName.Length > 0 && (Disk.File.Ext(m_FileName)).ToUpper() == ".BIN")
                    {
                        if (!NK.IsSupportImage(Disk.File.NameAndExt(m_FileName)))
                        {
                            m_lblFileContentText.Text = "File Error";
                            break;
                        }

                        // The name without extension is split on '_'. A first part of RD, in any
                        // case, gives the test label. Exactly three parts such as A_B_C give "B
                        // image update for A", a tab and C, with NK shown as CE6. Any other count
                        // shows File Error.
                        string[] szTmpString;
                        string szImageName = Disk.File.Name(m_FileName);
                        szTmpString = szImageName.Split('_');

                        if (szTmpString[0].ToUpper() == "RD")
                        {
                            m_lblFileContentText.Text = "RD image update" + '\t' + "RD Test";
                        }
                        else if (szTmpString.Length == 3)
                        {
                            string os = ((szTmpString[0] == "NK") ? "CE6" : szTmpString[0]);
                            string msg = szTmpString[1] + " image update for " + os;
                            m_lblFileContentText.Text = msg + '\t' + szTmpString[2];
                        }
                        else
                        {
                            m_lblFileContentText.Text = "File Error";
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Raised by the file list when the user backs out past the drive root; focus returns to
        /// the drive list only while it is enabled.
        /// </summary>
        private void FileList_DriverBack(object sender, string currentDriver)
        {
            if (m_DriverList.Enabled)
            {
                m_DriverList.On_Focus();
            }
        }

        private void DriverList_OnDriverSelected(object sender, int nSelectIndex)
        {
            // A drive whose path does not exist is ignored, leaving focus and labels unchanged.
            if (!Directory.Exists(m_DriverList.szCurrentDriver))
                return;

            m_FileList.On_Focus(m_DriverList.szCurrentDriver);

            // Install and upgrade show only the package line, restore also shows the comment line,
            // and every other mode hides both.
            if (m_OpMode == EOperation.SOFTWARE_INSTALL ||
                m_OpMode == EOperation.IMAGE_UPGRADE)
            {
                m_lblFileContent.Visible = true;
                m_lblFileContentText.Visible = true;
            }
            else if (m_OpMode == EOperation.SYSTEM_RESTORE)
            {
                m_lblFileContent.Visible = true;
                m_lblFileContentText.Visible = true;
                m_lblFileComment.Visible = true;
                m_lblFileCommentText.Visible = true;
            }
            else
            {
                m_lblFileContent.Visible = false;
                m_lblFileContentText.Visible = false;
                m_lblFileComment.Visible = false;
                m_lblFileCommentText.Visible = false;
            }
        }

        void m_FileList_GotFocus(object sender, EventArgs e)
        {
            m_lblExplain.Text = "使用'↑''↓'移動光標, 選擇檔案'(Use '↑''↓' move focus to choose file)";
        }

        void m_DriverList_GotFocus(object sender, EventArgs e)
        {
            m_lblExplain.Text = "使用'↑''↓'移動,確定請按'Enter'(Use '↑''↓' to move and 'Enter' to choose.)";
        }

    }//end class PageFileDialog
}//end namespace SystemAgent.Page
