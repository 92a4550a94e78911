/*
 * Result page for an operation. Layout shows either a success label, or a red failure label
 * together with the error text, depending on whether data[0] is empty. A small status label,
 * LED_21, is kept in a static field and is shown only on failure.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SystemAgent.Page
{
    public class PageFinish : PageBase
    {
        /// <summary>
        /// Static, so every PageFinish instance shares one reference, which points at the label of
        /// the most recently initialized instance.
        /// </summary>
        public static Label LED_21;
        /// <summary>
        /// 供不同Mode選擇
        /// </summary>
        private Label lblFinishSuccess;
        private Label lblFinishFail;

        /// <summary>
        /// Constructor
        /// 設定顯示碼與使用尺寸
        /// </summary>
        /// <param name="pgIndex">顯示碼</param>
        public PageFinish(EPageId pgIndex)
            :
            base(pgIndex)
        {
        }

        /// <summary>
        /// 子類別實做抽象方法
        /// 使得此子類別為一可實例化子類別
        /// </summary>
        public override void InitializeComponent()  //實作抽象方法
        {
            base.InitializeComponent();

            btnBack.Text = TextDefine.ExitPlatform;

            //顯示經過操作後的結果資訊
            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(650, 25);
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

            lblFinishSuccess = new Label();
            lblFinishSuccess.Location = new Point(30, 140);
            lblFinishSuccess.Size = new Size(650, 25);
            lblFinishSuccess.Font = UIUtility._Font.Arial_14;
            lblFinishSuccess.Text = "操作已達成";
            this.Controls.Add(lblFinishSuccess);

            lblFinishFail = new Label();
            lblFinishFail.Location = new Point(230, 380);
            lblFinishFail.Size = new Size(300, 50);
            lblFinishFail.Font = UIUtility._Font.Arial_18BB;
            lblFinishFail.Text = "操作失敗！";
            lblFinishFail.ForeColor = Color.Red;
            this.Controls.Add(lblFinishFail);

            PageFinish.LED_21 = new Label();
            PageFinish.LED_21.Name = "LED_21";
            PageFinish.LED_21.Location = new Point(600, 460);
            PageFinish.LED_21.Size = new Size(12, 12);
            this.Controls.Add(PageFinish.LED_21);
        }

        /// <summary>
        /// 依照使用模式設定畫面顯示
        /// </summary>
        /// <param name="OpMode"></param>
        /// <param name="data"></param>
        public override void Layout(EOperation OpMode, Object[] data)
        {
            if (OpMode == EOperation.SYSTEM_BACKUP)
            {
                btnNext.Visible = false;
            }
            else if (OpMode == EOperation.SYSTEM_RESTORE)
            {
                btnNext.Visible = false;
            }
            else
            {
                //格式化磁碟機快顯MsgBox
                btnNext.Visible = false;
                // Modes other than backup and restore move the hint lower and enlarge it so it can
                // hold a longer message.
                lblPageHint.Size = new Size(650, 150);
                lblPageHint.Location = new Point(30, 160);
                lblPageHint.Font = UIUtility._Font.Arial_14;
            }

            // data must be non-null with a non-null first element; any non-empty text is treated
            // as failure.
            if (data[0].ToString() != "")
            {
                lblPageHint.Text = data[0].ToString();
                lblFinishFail.Visible = true;
                lblFinishSuccess.Visible = false;
                PageFinish.LED_21.Visible = true;
            }
            else
            {
                // On success the hint label is not cleared, so it keeps any earlier text.
                lblFinishSuccess.Visible = true;
                lblFinishFail.Visible = false;
                PageFinish.LED_21.Visible = false;
            }
        }
    }
}
