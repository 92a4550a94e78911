/*
 * First page of the disk A format flow; other modes can also use it to show one line of text.
 * Layout picks the text, font and size from the mode and data. It then clears any labels named
 * LED_0 to LED_21 found within this page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SystemAgent.Page
{
    public class PageFormatConfirm : PageBase
    {
        /// <summary>
        /// Constructor
        /// 設定顯示碼與使用尺寸
        /// </summary>
        /// <param name="pgIndex">顯示碼</param>
        public PageFormatConfirm(EPageId pgIndex)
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

            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(650, 25);
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

        }
        
        public override void Layout(EOperation OpMode, Object[] data)
        {
            if (OpMode == EOperation.FORMAT_DISKA)
            {
                // Null data selects the built-in warning. A one-element array shows that text
                // instead and gives Next the same label as Back. Any other length leaves the
                // previous text.
                if (data == null)
                {
                    lblPageHint.Text = "警告：格式化DiskA會清除磁碟機A的所有資料。\n\n" +
                                        "警器人員或與警器簽約進行保固維修的合格維修人員，於使用情境1、2、3時\n" +
                                        "第6部門同意進行換片作業；非警器相關人員進行換片作業時，會導致系統故障。\n";
                    btnNext.Text = "下一步(Next)";
                    lblPageHint.Font = UIUtility._Font.Arial_14;
                }
                else if (data.Length == 1)
                {
                    lblPageHint.Text = data[0].ToString();
                    btnNext.Text = btnBack.Text;
                    lblPageHint.Font = new Font ( "Arial", 9, FontStyle.Regular ) ;
                }
                lblPageHint.Size = new Size(700, 200);
            }
            else
            {
                // Outside FORMAT_DISKA, data must be non-null with at least one element.
                if (data[0] != null)
                {
                    lblPageHint.Text = data[0].ToString();
                }
                else
                {
                    lblPageHint.Text = "";
                }
                lblPageHint.Size = new Size(650, 25);
                lblPageHint.Font = new Font("Arial", 10, FontStyle.Regular);
            }

            for (int i = 0; i < 22; i++)
            {
                // Find searches all child controls of this page. On each hit the label is cleared
                // and only the Back button is left visible.
                if (this.Controls.Find("LED_" + i, true).Length > 0)
                {
                    ((Label)this.Controls.Find("LED_" + i, true)[0]).Text = "";
                    btnBack.Visible = true;
                    btnNext.Visible = false;
                }
            }
        }
    }
}
