/*
 * Shows four restore choices as radio buttons, each enabled only when its source exists, and an
 * explanation label that follows focus. InitializeComponent builds the label, the hint and the
 * buttons. Layout then calls CheckABRestoreFile, which probes for backup archives and backup
 * software and sets four flags, and then SetABRestoreStatus, which enables buttons from those
 * flags and focuses one. SelectRestoreItem turns the checked button's index into an ESelectRestore
 * value, so the button order must match that enum's values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using System.IO;

namespace SystemAgent.Page
{
    public class PageABRestore : PageBase
    {
        /// <summary>
        /// Buttons kept in the order of m_szRestoreItem, so index i stands for ESelectRestore value
        /// i.
        /// </summary>
        List<RadioButton> m_RestoreItemList = new List<RadioButton>();
        string[] m_szRestoreItem = { "還原DiskC裝置(Restore DiskC)",
                                       "還原DiskA裝置(Restore DiskA)", 
                                       "還原DiskC客製人機(Restore DiskC OCRes)", 
                                       "軟體重新安裝(ReInstall Software)" };

        /// <summary>
        /// One explanation per restore item, in the same order, plus a final entry that serves as
        /// the warning when nothing can be restored.
        /// </summary>
        string[] m_szRestoreItemExplain = { "從DiskA還原DiskC之系統資料\n(Restore diskC's data from diskA)",
                                    "從DiskC還原DiskA之使用者設定檔\n(Restore diskA's file, Registry.dat, from diskC)",
                                    "從DiskA還原DiskC之客製人機資料\n(Restore diskC's OCRes data from diskA)",
                                    "重新安裝上次的軟體版本\n(Restore last install software)",
                                    "沒有自動備份檔案存在，請按上一步返回\n(The AutoBackup file did not exist.)" };

        Label m_lblExplain;

        /// <summary>
        /// These four flags are set by CheckABRestoreFile and read by SetABRestoreStatus to enable
        /// each button.
        /// </summary>
        bool m_isExistsRestoreDiskC;
        bool m_isExistsRestoreDiskA;
        bool m_isExistsRestoreDiskCOCRes;
        bool m_isExistsRestoreBackupSoftware;

        public PageABRestore(EPageId pgIndex)
            : base(pgIndex)
        {
        }

        /// <summary>
        /// Returns the index of the first checked button as an ESelectRestore value, or
        /// MAX_RESTORESELECT when no button is checked.
        /// </summary>
        public ESelectRestore SelectRestoreItem
        {
            get
            {
                for (int i = 0; i < m_RestoreItemList.Count; ++i)
                {
                    if (m_RestoreItemList[i].Checked)
                        return (ESelectRestore)i;
                }
                return ESelectRestore.MAX_RESTORESELECT;
            }
        }

        /// <summary>
        /// Buttons start at y=95 and are spaced 50 pixels apart, so the fourth sits at 95+3*50=245,
        /// above the explanation label at 280; each button's GotFocus handler updates the
        /// explanation text.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            m_lblExplain = new Label();
            m_lblExplain.Location = new System.Drawing.Point(40, 280);
            m_lblExplain.Size = new System.Drawing.Size(650, 100);
            m_lblExplain.Text = "說明(instruction):";
            m_lblExplain.Font = Calleno.OpenCNC.UIUtility._Font.Arial_12;
            this.Controls.Add(m_lblExplain);

            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "請選擇操作模式(Please select the opeartion mode):";
            lblPageHint.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

            pbxF11.Visible = true;
            btnNext.Visible = true;
            //**************************
            // Restore item 
            //**************************
            for (int i = 0; i < m_szRestoreItem.Length; ++i)
            {
                RadioButton btn = new RadioButton();
                btn.Text = m_szRestoreItem[i];
                btn.Size = new System.Drawing.Size(400, 23);
                btn.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
                btn.GotFocus += new System.EventHandler(this.RadioBtn_GotFocus);

                m_RestoreItemList.Add(btn);
            }

            for (int i = 0; i < m_RestoreItemList.Count; ++i)
            {
                m_RestoreItemList[i].Location = new System.Drawing.Point(40, 95 + (i * 50));
                this.Controls.Add(m_RestoreItemList[i]);
            }
        }

        /// <summary>
        /// Rechecks which restores are available on every call and hides F11 and Next when none is;
        /// SetABRestoreStatus runs last and may move focus away from the checked item focused here.
        /// </summary>
        public override void Layout(EOperation OpMode, object[] data)
        {
            // Without data, focus the checked restore item.
            if (data == null)
            {
                // Focusing a button raises RadioBtn_GotFocus, which shows that item's explanation.
                for (int i = 0; i < m_RestoreItemList.Count; ++i)
                {
                    if (m_RestoreItemList[i].Checked)
                    { m_RestoreItemList[i].Focus(); }
                }
            }

            // Check restore partition type whether exists 
            if (!CheckABRestoreFile())
            {
                // With nothing to restore, both ways forward are hidden; CheckABRestoreFile has
                // already put the warning in the explanation label.
                pbxF11.Visible = false;
                btnNext.Visible = false;
            }
            
            // Runs even when nothing exists, in which case all four buttons end up disabled.
            SetABRestoreStatus();
        }

        /// <summary>
        /// Returns true when at least one restore source exists; otherwise it writes the warning
        /// into the explanation label and returns false.
        /// </summary>
        public bool CheckABRestoreFile()
        {
            bool m_bResult = false;
            // Restoring DiskC looks for archives under \DiskA\AB\, and restoring DiskA looks under
            // \DiskC\AB\; each restore takes its source from the other disk.
            m_isExistsRestoreDiskC = Calleno.MMICommon.Tools.Disk.File.CheckPattern(@"\DiskA\AB\", "*_AB_*.zip");
            m_isExistsRestoreDiskA = Calleno.MMICommon.Tools.Disk.File.CheckPattern(@"\DiskC\AB\", "*_AB_*.zip");
            m_isExistsRestoreDiskCOCRes = Calleno.MMICommon.Tools.Disk.File.CheckPattern(@"\DiskA\AB\", "*_AB_OCRes_*.zip");
            m_isExistsRestoreBackupSoftware = SA.isBackupSoftwareExist();

            // True only when all four sources are missing, so a true m_bResult here means there is
            // nothing to restore.
            m_bResult = (!m_isExistsRestoreDiskC &&
                         !m_isExistsRestoreDiskA &&
                         !m_isExistsRestoreDiskCOCRes &&
                         !m_isExistsRestoreBackupSoftware);

            // Check 確認有沒有還原項目可以用
            if (m_bResult)
            {
                // The last explanation entry is the warning; with five entries, Length - 1 is 4.
                m_lblExplain.Text = "警告(Warning):\n\n" + m_szRestoreItemExplain[(int)m_szRestoreItemExplain.Length - 1];
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the focused button in m_RestoreItemList by reference and shows the explanation at
        /// the same index.
        /// </summary>
        void RadioBtn_GotFocus(object sender, EventArgs e)
        {
            RadioButton btn = (RadioButton)sender;

            for (int i = 0; i < m_RestoreItemList.Count; ++i)
            {
                if (btn == m_RestoreItemList[i])
                {
                    m_lblExplain.Text = "說明(instruction):\n\n" + m_szRestoreItemExplain[i];
                }
            }
        }

        /// <summary>
        /// Enables each button from its flag, then focuses the available items from last to first,
        /// so the last Focus call wins and the lowest-indexed available item ends up focused; for
        /// example, with only DiskA and backup software available, RESTORE_DISKA gets the focus.
        /// </summary>
        void SetABRestoreStatus()
        {
            m_RestoreItemList[(int)ESelectRestore.RESTORE_DISKC].Enabled = m_isExistsRestoreDiskC;
            m_RestoreItemList[(int)ESelectRestore.RESTORE_DISKA].Enabled = m_isExistsRestoreDiskA;
            m_RestoreItemList[(int)ESelectRestore.RESTORE_DISKC_OCRES].Enabled = m_isExistsRestoreDiskCOCRes;
            m_RestoreItemList[(int)ESelectRestore.RESOTRE_BACKUPSOFTWARE].Enabled = m_isExistsRestoreBackupSoftware;

            if (m_isExistsRestoreBackupSoftware)
                m_RestoreItemList[(int)ESelectRestore.RESOTRE_BACKUPSOFTWARE].Focus();
            if (m_isExistsRestoreDiskCOCRes)
                m_RestoreItemList[(int)ESelectRestore.RESTORE_DISKC_OCRES].Focus();
            if (m_isExistsRestoreDiskA)
                m_RestoreItemList[(int)ESelectRestore.RESTORE_DISKA].Focus();
            if (m_isExistsRestoreDiskC)
                m_RestoreItemList[(int)ESelectRestore.RESTORE_DISKC].Focus();
        }
    }
}
