/*
 * Shows a confirmation page before a backup, restore, install, image upgrade or removal runs,
 * filling its fields from the data handed to Layout. The first data element is a file path. When
 * it is empty, the file fields are hidden and only an operation-specific prompt remains. Otherwise
 * each operation chooses which fields appear and whether the name and comment can be edited.
 * SetFileComponent applies the common visibility, after which some cases adjust single controls,
 * and callers read the result back through FilePath, FileName and FileComment.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Install_Backup;

namespace SystemAgent.Page
{
    //------------------------------------
    //Check Infomation
    //------------------------------------
    public class PageConfirm : PageBase
    {
        Label lblExplain;
        Label lblFilePath;
        TextBox tbxFilePath;
        Label lblFileName;
        TextBox tbxFileName;
        Label lblFileExtension;
        Label lblFileComment;
        TextBox tbxFileComment;

        public PageConfirm(EPageId pgIndex)
            : base(pgIndex)
        {
        }

        public string FilePath
        {
            get
            {
                return tbxFilePath.Text;
            }
        }
        /// <summary>
        /// Joins the edited name with the suffix label, so a backup name "S_yyyyMMdd" yields
        /// "S_yyyyMMdd_SB_CRC.zip". Restore and install clear the suffix, so for them this returns
        /// the name alone.
        /// </summary>
        public string FileName
        {
            get
            {
                return tbxFileName.Text + lblFileExtension.Text;
            }
        }
        public string FileComment
        {
            get
            {
                return tbxFileComment.Text;
            }
        }

        /// <summary>
        /// Creates the controls once; Layout only changes their text and visibility and so depends
        /// on this having run first.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            lblExplain = new Label();
            lblExplain.Location = new System.Drawing.Point(40, 260);
            lblExplain.Size = new System.Drawing.Size(650, 25);
            lblExplain.Text = "使用'Enter'可切換至檔案註解(Change to file comment by pressing 'Enter'.)";
            lblExplain.Font = UIUtility._Font.Arial_12;
            Controls.Add(lblExplain);

            //File Path.
            lblFilePath = new Label();
            lblFilePath.Font = UIUtility._Font.Arial_14;
            lblFilePath.Location = new System.Drawing.Point(40, 120);
            lblFilePath.Size = new System.Drawing.Size(240, 25);
            lblFilePath.Text = "檔案路徑(File path):";
            Controls.Add(lblFilePath);

            tbxFilePath = new TextBox();
            tbxFilePath.BackColor = System.Drawing.Color.White;
            tbxFilePath.Font = UIUtility._Font.Arial_12;
            tbxFilePath.Location = new System.Drawing.Point(300, 120);
            tbxFilePath.Size = new System.Drawing.Size(300, 25);
            Controls.Add(tbxFilePath);

            //File Name.
            lblFileName = new Label();
            lblFileName.Font = UIUtility._Font.Arial_14;
            lblFileName.Location = new System.Drawing.Point(40, 160);
            lblFileName.Size = new System.Drawing.Size(240, 25);
            lblFileName.Text = "檔案名稱(File name):";
            Controls.Add(lblFileName);

            tbxFileName = new TextBox();
            tbxFileName.Font = UIUtility._Font.Arial_12;
            tbxFileName.Location = new System.Drawing.Point(300, 160);
            tbxFileName.Size = new System.Drawing.Size(420, 25);
            tbxFileName.KeyDown += new KeyEventHandler(tbxFileName_KeyDown);
            Controls.Add(tbxFileName);

            lblFileExtension = new Label();
            lblFileExtension.Font = UIUtility._Font.Arial_12;
            lblFileExtension.Location = new System.Drawing.Point(615, 163);
            lblFileExtension.Size = new System.Drawing.Size(150, 22);
            lblFileExtension.Text = "_SB_CRC.zip";
            Controls.Add(lblFileExtension);

            //File Comment.
            lblFileComment = new Label();
            lblFileComment.Font = UIUtility._Font.Arial_14;
            lblFileComment.Location = new System.Drawing.Point(40, 200);
            lblFileComment.Size = new System.Drawing.Size(240, 25);
            lblFileComment.Text = "檔案註解(File comment):";
            Controls.Add(lblFileComment);

            tbxFileComment = new TextBox();
            tbxFileComment.BackColor = System.Drawing.Color.White;
            tbxFileComment.Font = UIUtility._Font.Arial_12;
            tbxFileComment.Location = new System.Drawing.Point(300, 200);
            tbxFileComment.Size = new System.Drawing.Size(420, 25);
            Controls.Add(tbxFileComment);

            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(700, 50);
            lblPageHint.Text = "請確認檔案資訊\n(Please confirm the infomation):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            Controls.Add(lblPageHint);
        }

        public override void Layout(EOperation OpMode, object[] data)
        {
            // Null data leaves the page exactly as the previous Layout left it.
            if (data == null)
            {
                return;
            }

            // data[0] must be a string; its length picks between the no-file branch and the file
            // branch below.
            tbxFilePath.Text = (string)data[0];
            if (tbxFilePath.Text.Length == 0)
            {
                SetFileComponent(false, false);
                // Operations not listed here keep whatever hint text was set before.
                switch (OpMode)
                {
                    case EOperation.SYSTEM_BACKUP:
                        lblPageHint.Text = "按下一步以進行系統備份至內部裝置(Please press next to start process.)";
                        break;
                    case EOperation.SYSTEM_RESTORE:
                        lblPageHint.Text = "按下一步以進行系統還原(Please press next to start process.)";
                        break;
                    case EOperation.OCRES_REMOVE:
                        lblPageHint.Text = "按下一步以進行人機客製檔案刪除(Please press next to remove OCRes files.)";
                        break;
                }
            }
            else
            {
                switch (OpMode)
                {
                    case EOperation.SYSTEM_BACKUP:
                        lblPageHint.Text = "請輸入檔案名稱或註解並按下一步開始進行系統備份至外部裝置\n"
                                       + "(Please input the file name or comment, then press next to start process.)";
                        SetFileComponent(true, false);

                        // The default backup name is the SerialNo registry value, an underscore
                        // and the date as yyyyMMdd with zero padding, so month 3 and day 7 become
                        // "0307".
                        DateTime dtNow = DateTime.Now;
                        string strYear = String.Format("{0:0000}", dtNow.Year);
                        string strMonth = String.Format("{0:00}", dtNow.Month);
                        string strDay = String.Format("{0:00}", dtNow.Day);
                        string serialNo = OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("SerialNo");
                        string filename = serialNo + "_" + strYear + strMonth + strDay;

                        tbxFileName.Text = filename;
                        lblFileExtension.Text = "_SB_CRC.zip";
                        break;
                    case EOperation.SYSTEM_RESTORE:
                        lblPageHint.Text = "請確認檔案資訊並按下一步開始進行系統還原\n"
                                       + "(Please confirm the infomation, then press next to start process.)";
                        SetFileComponent(true, true);

                        // The displayed name comes from the optional second data element, falling
                        // back to "Unknown".
                        if (data.Length > 1)
                        {
                            tbxFileName.Text = (string)data[1];
                        }
                        else
                        {
                            tbxFileName.Text = "Unknown";
                        }
                        tbxFileComment.Text = "";
                        lblFileExtension.Text = "";
                        break;
                    case EOperation.SOFTWARE_INSTALL:
                    case EOperation.IMAGE_UPGRADE:
                        lblPageHint.Text = "請確認檔案資訊並按下一步開始進行安裝\n"
                                       + "(Please confirm the infomation, then press next to start process.)";
                        SetFileComponent(true, true);

                        if (data.Length > 1)
                        {
                            tbxFileName.Text = (string)data[1];
                        }
                        else
                        {
                            tbxFileName.Text = "Unknown";
                        }
                        tbxFileComment.Text = "";
                        lblFileExtension.Text = "";
                        break;
                    case EOperation.SOFTWARE_REINSTALL:
                        // For reinstall the path element itself becomes the prompt text, and no
                        // file fields are shown.
                        lblPageHint.Text = (string)data[0];
                        SetFileComponent(false, false);
                        break;
                    case EOperation.PRDMMIRES_REMOVE:
                        // Only the name, suffix, comment and explain controls are hidden here; the
                        // path label and box keep whatever visibility they had before.
                        lblPageHint.Text = "請確認檔案資訊並按下一步以進行準系統檔案刪除\n"
                                       + "(Please press next to remove PrdMMIRes files.)";
                        lblFileName.Visible = false;
                        tbxFileName.Visible = false;
                        lblFileExtension.Visible = false;
                        lblFileComment.Visible = false;
                        tbxFileComment.Visible = false;
                        lblExplain.Visible = false;
                        break;
                    case EOperation.AB_RESTORE:
                        // Everything is hidden first, then the name and comment are shown again.
                        // The name box receives data[0], the same string as the path, and the
                        // comment receives data[1], so this case expects at least two strings.
                        SetFileComponent(false, false);
                        lblPageHint.Text = "按下一步以進行自動備份還原(Please press next to start process.)";
                        tbxFileName.Text = (string)data[0];
                        tbxFileComment.Text = (string)data[1];
                        lblFileName.Visible = true;
                        tbxFileName.Visible = true;
                        lblFileComment.Visible = true;
                        tbxFileComment.Visible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Enter in the name box moves focus to the comment box, as the explain label tells the
        /// user.
        /// </summary>
        private void tbxFileName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                tbxFileComment.Focus();
            }
        }

        /// <summary>
        /// If bNeedFile is false, every file control is hidden. Otherwise the path is shown outside
        /// the tab order, and bFileExist chooses between an existing file (name shown but not
        /// tabbable, with no suffix, comment or hint) and a new file (name focused and tabbable,
        /// with suffix, comment box and Enter hint).
        /// </summary>
        void SetFileComponent(bool bNeedFile, bool bFileExist)
        {
            if (!bNeedFile)
            {
                lblFilePath.Visible = false;
                tbxFilePath.Visible = false;
                lblFileName.Visible = false;
                tbxFileName.Visible = false;
                lblFileExtension.Visible = false;
                lblFileComment.Visible = false;
                tbxFileComment.Visible = false;
                lblExplain.Visible = false;
                return;
            }

            lblFilePath.Visible = true;
            tbxFilePath.Visible = true;
            tbxFilePath.TabStop = false;
            lblFileName.Visible = true;
            tbxFileName.Visible = true;

            if (bFileExist)
            {
                tbxFileName.TabStop = false;
                lblFileExtension.Visible = false;
                lblFileComment.Visible = false;
                tbxFileComment.Visible = false;
                tbxFileComment.TabStop = false;

                lblExplain.Visible = false;
            }
            else
            {
                tbxFileName.TabStop = true;
                tbxFileName.Focus();
                lblFileExtension.Visible = true;
                lblFileComment.Visible = true;
                tbxFileComment.Visible = true;
                tbxFileComment.TabStop = true;

                lblExplain.Visible = true;
            }
        }

    }//end class PageConfirm
}//end namespace SystemAgent.Page
