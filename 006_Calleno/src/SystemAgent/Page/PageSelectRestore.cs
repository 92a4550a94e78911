/*
 * Restore-selection page offering two radio buttons. InitializeComponent builds the controls once
 * and checks the first option. Layout focuses the checked button on each entry. SelectRestore maps
 * the checked button to an operation.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using SystemAgent;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon;

namespace SystemAgent.Page
{
    public class PageSelectRestore : PageBase
    {


        private Label m_lblWarning;
        private Label m_lblWarningText;

        List<RadioButton> m_OpItemList = new List<RadioButton>();
		/// <summary>
		/// The order of these strings sets the button indexes that SelectRestore relies on.
		/// </summary>
		private string[] m_szOpMode = {"原廠資料還原(Restore System Data)","自動備份資料還原(Restore AutoBackup Data)"};
        public PageSelectRestore(EPageId pgIndex)
            : base(pgIndex)
        {
        }

        /// <summary>
        /// 產生使用者選擇的 Restore
        /// </summary>
        public EOperation SelectRestore
        {
            get
            {
                // Index 0 maps to system restore and index 1 to auto-backup restore.
                if (m_OpItemList[0].Checked == true)
                    return EOperation.SYSTEM_RESTORE;
                else if (m_OpItemList[1].Checked == true)
                    return EOperation.AB_RESTORE;
                // Reached only if neither button is checked.
                return EOperation.MAX_OPERATION_MODE;
            }
        }

		/// <summary>
		/// 程序功能:初始化此頁面,只執行一次.
		/// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();
			btnBack.Text = "離開(Exit)";
            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
			lblPageHint.Size = new Size(650, 25);
			lblPageHint.Text = "請選擇欲進行的程序(Please select the process to execute):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(this.lblPageHint);

			// Warning Message - Hide
			m_lblWarning = new Label();
			m_lblWarning.Location = new Point(30, 420);
			m_lblWarning.Size = new Size(140, 50);
			m_lblWarning.Text = "警告(Warning):";
			m_lblWarning.Visible = false;
            m_lblWarning.Font = UIUtility._Font.Arial_12B;
			this.Controls.Add(m_lblWarning);

			m_lblWarningText = new Label();
			m_lblWarningText.Location = new Point(180, 420);
			m_lblWarningText.Size = new Size(570, 50);
            m_lblWarningText.Font = UIUtility._Font.Arial_12B;
			this.Controls.Add(m_lblWarningText);

			for (int i = 0; i < m_szOpMode.Length; i++)
			{
                RadioButton op = new RadioButton();
				op.Text = m_szOpMode[i];
                op.Size = new Size(420, 23);
                op.Font = new Font("Arial", 14, FontStyle.Regular);
                if (i == 0)
                    op.Location = new Point(45, 90);
                else
				    op.Location = new Point(45, (100 + i * 35));
				m_OpItemList.Add(op);
				this.Controls.Add(m_OpItemList[i]);
			}
			m_OpItemList[0].Checked = true;
        }
		
		/// <summary>
		/// 程序功能:一進入此頁面就會執行到此函式，
		///           可在此函式更新頁面所會更改之資訊
		/// </summary>
		/// <param name="data">參數</param>
		public override void Layout(EOperation OpMode, Object[] data)
		{
			// Moves focus to whichever option is checked, so keyboard input starts on the current
			// choice.
			for (int i = 0; i < m_OpItemList.Count; i++)
			{
				if (m_OpItemList[i].Checked == true)
				{
					m_OpItemList[i].Focus();
				}
			}
		}      

    }
}
