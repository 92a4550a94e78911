/*
 * Second confirmation page shared by the backup, restore and disk A format flows. Layout chooses
 * the warning text and the Next label from the operation mode and ignores data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SystemAgent.Page {
    public class PageDoubleConfirm
        : PageBase {
        /// <summary>
        /// Constructor
        /// 設定顯示碼與使用尺寸
        /// </summary>
        /// <param name="pgIndex">顯示碼</param>
        public PageDoubleConfirm ( EPageId pgIndex )
            : base( pgIndex ) {
        }

        /// <summary>
        /// 子類別實做抽象方法
        /// 使得此子類別為一可實例化子類別
        /// </summary>
        public override void InitializeComponent () { //實作抽象方法
            base.InitializeComponent ( );

            btnBack.Text = TextDefine.ExitPlatform;

            lblPageHint = new Label ( );
            lblPageHint.Location = new Point ( 30, 30 );
            lblPageHint.Size = new Size ( 650, 25 );
            lblPageHint.Text = "";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add ( lblPageHint );

        }

        public override void Layout ( EOperation OpMode, Object[] data ) {
            // Resized on every Layout, replacing the 650x25 size set in InitializeComponent.
            lblPageHint.Size = new Size ( 700, 200 );
            if (OpMode == EOperation.SYSTEM_BACKUP) 
            {
                lblPageHint.Text = "警告：請先確認您所插入的SD卡沒要保存的資料，系統儲存過程中SD卡會自動格式化而清除內容物。";
                // Each known mode gives Next the same label, so the modes differ only in the
                // warning text.
                btnNext.Text = "下一步(Next)";
            }
            else if (OpMode == EOperation.SYSTEM_RESTORE) 
            {
                lblPageHint.Text = "警告：還原前，系統會自動格式化DOM磁碟，所有資料會被清除。請確認欲儲存的資料已備份好。"; 
                btnNext.Text = "下一步(Next)";
            }
            else if (OpMode == EOperation.FORMAT_DISKA)
            {

                lblPageHint.Text = "確認是否真的要『格式化磁碟機A』？"; 
                btnNext.Text = "下一步(Next)";
            }
            else 
            {
                // Other modes hide Next and leave the hint text as it was; the branches above do
                // not change Visible.
                btnNext.Visible = false;
            }
        }
    }
}
