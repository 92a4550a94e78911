/*
 * Shows the A/B restore notice: one hint label whose text is data[0] followed by a fixed emergency
 * line, with only the Back button visible.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SystemAgent.Page
{
    public class PageABRestore : PageBase
    {
        /// <summary>
        /// Constructor
        /// 設定顯示碼與使用尺寸
        /// </summary>
        /// <param name="pgIndex">顯示碼</param>
        public PageABRestore(EPageId pgIndex) : base(pgIndex)
        {
        }

        public override void InitializeComponent()      //實作抽象方法
        {
            base.InitializeComponent();

            btnBack.Text = TextDefine.ExitPlatform;

            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(650, 25);
            lblPageHint.Text = "";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            lblPageHint.Size = new Size(700, 200);
            
            this.Controls.Add(lblPageHint);


        }

        public override void Layout(EOperation OpMode, Object[] data)       //實作抽象方法
        {
            // data must be non-null with at least one element; a null first element gives just the
            // fixed line.
            if (data[0] != null)
            {
                lblPageHint.Text = data[0].ToString();
            }
            else
            {
                lblPageHint.Text = "";
            }
            lblPageHint.Text += "\n緊急事件 : C Drive異常, 進入A/B面備份模式";

            btnBack.Visible = true;
            btnNext.Visible = false;
        }
    }
}
