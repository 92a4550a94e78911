/*
 * Lets the user choose internal or external backup, with one radio button per entry in
 * m_szBackupItem. A button's list index is its ESelectBackup value, so the text, explanation and
 * enum orders must match. Focusing a button writes its explanation into the instruction label.
 * Layout enables or disables the internal choice from SBUtility.bCanInternalBackup and moves the
 * focus to match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
    public class PageSB : PageBase
    {
        private Label m_lblExplain;
        private List<RadioButton> m_BackupItemList = new List<RadioButton>();
        private String[] m_szBackupItem = { "備份至內部裝置(Backup to Internal Disk)", 
                                            "備份至外部裝置(Backup to External Disk)" };
        private String[] m_szBackupItemExplain = { "備份系統資料、使用者設定檔以及操作紀錄至DiskC和DiskA(不包含驅動器參數)\n" +
                                                 "(Backup system data, Registry.dat, and OPLog to diskC and diskA, except driver parameter)",
                                                 "備份系統資料、使用者設定檔以及操作紀錄至USBDisk(不包含驅動器參數)\n" +
                                                 "(Backup system data, Registry.dat, and OPLog to USBdisk, except driver parameter)"};

        public PageSB(EPageId pgIndex)
            : base(pgIndex)
        { }

        /// <summary>
        /// Returns the index of the first checked button cast to the enum (index 1 gives value 1);
        /// with none checked it returns MAX_BACKUPSELECT.
        /// </summary>
        public ESelectBackup SelectBackupItem
        {
            get
            {
                for (int i = 0; i < m_BackupItemList.Count; i++)
                {
                    if (m_BackupItemList[i].Checked)
                    {
                        return (ESelectBackup)i;
                    }
                }
                return ESelectBackup.MAX_BACKUPSELECT;
            }
        }

        /// <summary>
        /// Buttons stack 50 pixels apart from y 95, so the two land at 95 and 145, above the
        /// instruction label at 280.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            // Explain Label
            m_lblExplain = new Label();
            m_lblExplain.Location = new System.Drawing.Point(40, 280);
            m_lblExplain.Size = new System.Drawing.Size(650, 100);
            m_lblExplain.Text = "說明(instruction):";
            m_lblExplain.Font = UIUtility._Font.Arial_12;
            Controls.Add(m_lblExplain);

            // Page hint label
            lblPageHint = new System.Windows.Forms.Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "請選擇操作模式(Please select the opeartion mode):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            Controls.Add(lblPageHint);

            for (int i = 0; i < m_szBackupItem.Length; i++)
            {
                RadioButton rdBtn = new RadioButton();
                rdBtn.Text = m_szBackupItem[i];
                rdBtn.Size = new System.Drawing.Size(400, 23);
                rdBtn.Font = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Regular);
                rdBtn.GotFocus += RadioBtn_GotFocus;
                m_BackupItemList.Add(rdBtn);
            }

            for (int i = 0; i < m_BackupItemList.Count; i++)
            {
                m_BackupItemList[i].Location = new System.Drawing.Point(40, 95 + i * 50);
                Controls.Add(m_BackupItemList[i]);
            }
        }

        /// <summary>
        /// Null data refocuses the checked button, but CheckSBBackupStatus runs afterwards and sets
        /// the focus again, so its choice wins.
        /// </summary>
        public override void Layout(EOperation OpMode, object[] data)
        {
            if (data == null)
            {
                for (int i = 0; i < m_BackupItemList.Count; i++)
                {
                    if (m_BackupItemList[i].Checked)
                    {
                        m_BackupItemList[i].Focus();
                    }
                }
            }

            CheckSBBackupStatus();
        }

        /// <summary>
        /// Finds the focused button's index by reference and shows the explanation at that same
        /// index.
        /// </summary>
        private void RadioBtn_GotFocus(object sender, EventArgs e)
        {
            RadioButton rdBtn = (RadioButton)sender;
            for (int i = 0; i < m_BackupItemList.Count; i++)
            {
                if (rdBtn == m_BackupItemList[i])
                {
                    m_lblExplain.Text = ("說明(instruction):\n\n" + m_szBackupItemExplain[i]);
                }
            }
        }

        /// <summary>
        /// Internal backup is enabled only when SBUtility allows it; focus goes to internal when it
        /// is enabled, otherwise to external, which is never disabled here.
        /// </summary>
        private void CheckSBBackupStatus()
        {
            m_BackupItemList[(int)ESelectBackup.BACKUP_INTERNAL].Enabled =
                SBUtility.bCanInternalBackup;

            if (SBUtility.bCanInternalBackup)
            {
                m_BackupItemList[(int)ESelectBackup.BACKUP_INTERNAL].Focus();
            }
            else
            {
                m_BackupItemList[(int)ESelectBackup.BACKUP_EXTERNAL].Focus();
            }
        }
    }
}
