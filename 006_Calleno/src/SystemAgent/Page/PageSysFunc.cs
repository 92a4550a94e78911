/*
 * Shows the system-function menu as one radio button per entry in m_szOpMode and reports the
 * checked one as an ESysFunc chosen by its index. Layout disables entries whose target folders are
 * missing on DiskC and moves the check and the focus to an entry that can still be used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.Install_Backup;

namespace SystemAgent.Page
{
    public class PageSysFunc:PageBase
    {
        #region constructor
        public PageSysFunc(EPageId pgIndex)
            : base( pgIndex)
        {

        }

        #endregion

        private List< RadioButton > m_OpItemList = new List<RadioButton>();

        Label m_lblWarning;
        Label m_lblWarningText;

        String[] m_szOpMode = new String[] {
            "移除人機客製檔案(Remove OCRes)",
            "移除準系統檔案(Remove PrdMMIRes)",
            "變更LCD解析度(Change LCD Resolution)",            
            "格式化硬碟(Format DiskA)",
        };
 
        public ESysFunc SelectSysFunc
        {
            get
            {
                // Button index maps directly to ESysFunc, e.g. the third button gives (ESysFunc)2;
                // with no button checked, MAX_SYSFUNC is returned.
                for (int i = 0; i < m_OpItemList.Count; i++)
                {
                    if (m_OpItemList[i].Checked)
                    {
                        return (ESysFunc)i;
                    }
                }

                return ESysFunc.MAX_SYSFUNC;
            }
        }

        public override void InitializeComponent()
        {
            base.InitializeComponent();
            btnBack.Text = "離開(Exit)";

            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "請選擇欲進行的程序(Please select the process to execute):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

            m_lblWarning = new Label();
            m_lblWarning.Location = new System.Drawing.Point(30, 420);
            m_lblWarning.Size = new System.Drawing.Size(140, 50);
            m_lblWarning.Text = "警告(Warning):";
            m_lblWarning.Visible = false;
            m_lblWarning.Font = UIUtility._Font.Arial_12B;
            this.Controls.Add(m_lblWarning);

            m_lblWarningText = new Label();
            m_lblWarningText.Location = new System.Drawing.Point(180, 420);
            m_lblWarningText.Size = new System.Drawing.Size(570, 50);
            m_lblWarningText.Font = UIUtility._Font.Arial_12B;
            this.Controls.Add(m_lblWarningText);

            for (int i = 0; i < m_szOpMode.Length; i++)
            {
                RadioButton Op = new RadioButton();
                Op.Text = m_szOpMode[i];
                Op.Size = new System.Drawing.Size(420, 23);
                Op.Font = new Font("Arial", 14, FontStyle.Regular); ;

                if (i == 0)
                {
                    Op.Location = new System.Drawing.Point(45, 90);
                }
                else
                {
                    Op.Location = new System.Drawing.Point(45, 100 + (i * 35));
                }

                m_OpItemList.Add(Op);
                this.Controls.Add(m_OpItemList[i]);
            }
            m_OpItemList[0].Checked = true;
        }

        public override void Layout(EOperation OpMode, Object[] data)
        {
            // If Shared or OpenCNC is missing, SA.bDiskCisEmpty is set, a warning is shown, the
            // two remove entries are disabled and the LCD entry is checked.
            if ((Directory.Exists("\\DiskC\\Shared") == false) ||
                 (Directory.Exists("\\DiskC\\OpenCNC") == false) )
            {
                SA.bDiskCisEmpty = true;

                m_lblWarning.Visible = true;
                m_lblWarningText.Text = "系統資料遺失，請執行原廠資料還原或軟體安裝\n" + "(Miss system datas, please restore system or install software.)";

                m_OpItemList[0].Enabled = false;
                m_OpItemList[1].Enabled = false;
                m_OpItemList[2].Checked = true;

                m_OpItemList[2].Focus();

                return;
            }

            // Each missing-folder check returns early, so checks further down are skipped.
            if (!Directory.Exists("\\DiskC\\OCRes"))
            {
                m_OpItemList[0].Enabled = false;
                m_OpItemList[2].Checked = true;
                m_OpItemList[2].Focus();
                return;
            }

            if (!Directory.Exists("\\DiskC\\PrdMMIRes"))
            {
                m_OpItemList[1].Enabled = false;
                m_OpItemList[2].Focus();
                return;
            }

            // No folder is missing, so focus goes to the button that is checked.
            for (int i = 0; i < m_OpItemList.Count; i++)
            {
                if (m_OpItemList[i].Checked)
                {
                    m_OpItemList[i].Focus();
                }
            }
        }
    }
}
