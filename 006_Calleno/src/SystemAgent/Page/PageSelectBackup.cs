/*
 * Backup selection page that lists one radio option, checked at creation; Layout puts the focus on
 * the checked option.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace SystemAgent.Page
{
    public class PageSelectBackup : PageBase
    {
        private List<RadioButton> m_OpItemList = new List<RadioButton>();
        /// <summary>
        /// One radio button is created per entry. Entry 0 sits at y=90 and entry i&gt;0 at
        /// (i-1)*35+100, so for example i=2 sits at y=135.
        /// </summary>
        private String[] m_szOpMode = new String[] { "原廠資料備份(Backup System Data)" };
        /// <summary>
        /// Created hidden, while the text label beside it starts empty; this class changes neither
        /// of them.
        /// </summary>
        private Label m_lblWarning = null;
        private Label m_lblWarningText = null;

        /// <summary>
        /// Constructor
        /// 設定顯示碼與使用尺寸
        /// </summary>
        /// <param name="pgIndex">顯示碼</param>
        public PageSelectBackup(EPageId pgIndex) : base(pgIndex)
        {
        }

        /// <summary>
        /// 子類別實做抽象方法
        /// 使得此子類別為一可實例化子類別
        /// </summary>
        public override void InitializeComponent()      //實作抽象方法
        {
            base.InitializeComponent();

            btnBack.Text = "離開(Exit)";

            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(650, 25);
            lblPageHint.Text = "請選擇欲進行的程序(Please select the process to execute):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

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

            for(int i = 0; i < m_szOpMode.Length; i++)
            {
                RadioButton radOpItem = new RadioButton();
                radOpItem.Text = m_szOpMode[i];
                radOpItem.Size = new Size(400, 23);
                radOpItem.Font = new Font("Arial", 14, FontStyle.Regular);
                if(i == 0)
                {
                    radOpItem.Location = new Point(45, 90);
                }
                else
                {
                    radOpItem.Location = new Point(45, (i - 1) * 35 + 100);
                }

                m_OpItemList.Add(radOpItem);        //加入List運作
                this.Controls.Add(m_OpItemList[i]); //將Control加入頁面
            }

            m_OpItemList[0].Checked = true;
        }

        public override void Layout(EOperation OpMode, Object[] data)
        {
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
