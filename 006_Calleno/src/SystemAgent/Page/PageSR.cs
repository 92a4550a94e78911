/*
 * Restore-choice page with three radio buttons: restore DiskC, restore DiskA, and restore from an
 * external disk. Each button's index in m_RestoreItemList is its ESelectRestore value, so the
 * label, explanation and enum orders must match. Focusing a button shows its explanation. Layout
 * enables the DiskC and DiskA choices from SBUtility flags and always focuses the external one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon.Install_Backup;

namespace SystemAgent.Page
{
    public class PageSR : PageBase
    {
        private Label m_lblExplain;
        private List<RadioButton> m_RestoreItemList = new List<RadioButton>();
        private String[] m_szRestoreItem = { "還原DiskC裝置(Restore DiskC)", 
                                            "還原DiskA裝置(Restore DiskA)", 
                                            "選擇從外部裝置還原(Restore from USBDisk)" };

        private String[] m_szRestoreItemExplain = { "從DiskA還原DiskC之系統資料\n(Restore diskC's data from diskA)", 
                                                      "從DiskC還原DiskA之使用者設定檔\n" +
                                                      "(Restore diskA's file, Registry.dat, from diskC)",
                                                      "從外部裝置同時還原系統資料與使用者設定檔\n" +
                                                      "(Restore diskC and diskA's data from USBdisk)" };

        public PageSR(EPageId pgIndex)
            : base(pgIndex)
        { }

        /// <summary>
        /// Index of the first checked button cast to the enum, or MAX_RESTORESELECT when none is
        /// checked.
        /// </summary>
        public ESelectRestore SelectRestoreItem
        {
            get
            {
                for (int i = 0; i < m_RestoreItemList.Count; i++)
                {
                    if (m_RestoreItemList[i].Checked)
                    {
                        return (ESelectRestore)i;
                    }
                }
                return ESelectRestore.MAX_RESTORESELECT;
            }
        }

        /// <summary>
        /// Buttons land at y 95, 145 and 195, 50 pixels apart, above the instruction label at 280.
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

            for (int i = 0; i < m_szRestoreItem.Length; i++)
            {
                RadioButton rdBtn = new RadioButton();
                rdBtn.Text = m_szRestoreItem[i];
                rdBtn.Size = new System.Drawing.Size(400, 23);
                rdBtn.Font = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Regular);
                rdBtn.GotFocus += RadioBtn_GotFocus;
                m_RestoreItemList.Add(rdBtn);
            }

            for (int i = 0; i < m_RestoreItemList.Count; i++)
            {
                m_RestoreItemList[i].Location = new System.Drawing.Point(40, 95 + i * 50);
                Controls.Add(m_RestoreItemList[i]);
            }
        }

        /// <summary>
        /// Any refocus of the checked button is overridden by CheckSBRestoreStatus, which runs
        /// last.
        /// </summary>
        public override void Layout(EOperation OpMode, object[] data)
        {
            if (data == null)
            {
                for (int i = 0; i < m_RestoreItemList.Count; i++)
                {
                    if (m_RestoreItemList[i].Checked)
                    {
                        m_RestoreItemList[i].Focus();
                    }
                }
            }

            CheckSBRestoreStatus();
        }

        /// <summary>
        /// Finds the focused button's index by reference and shows the explanation at that index.
        /// </summary>
        private void RadioBtn_GotFocus(object sender, EventArgs e)
        {
            RadioButton rdBtn = (RadioButton)sender;
            for (int i = 0; i < m_RestoreItemList.Count; i++)
            {
                if (rdBtn == m_RestoreItemList[i])
                {
                    m_lblExplain.Text = ("說明(instruction):\n\n" + m_szRestoreItemExplain[i]);
                }
            }
        }

        /// <summary>
        /// Only the DiskC and DiskA choices can be disabled; external restore stays enabled and
        /// always receives the focus, so a disabled option is never the focused one after Layout.
        /// </summary>
        private void CheckSBRestoreStatus()
        {
            m_RestoreItemList[(int)ESelectRestore.RESTORE_DISK_C].Enabled =
                SBUtility.bCanRestoreDiskC;

            m_RestoreItemList[(int)ESelectRestore.RESTORE_DISK_A].Enabled =
                SBUtility.bCanRestoreDiskA;

            m_RestoreItemList[(int)ESelectRestore.RESTORE_EXTERNAL].Focus();

        }
    }
}
