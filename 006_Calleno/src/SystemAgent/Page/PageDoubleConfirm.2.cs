/*
 * Shows a fixed two-label page warning that formatting erases all data on DiskA, and telling the
 * user that Next formats and Previous goes back.
 */
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
    public class PageDoubleConfirm : PageBase
    {
        private Label lblFormatWarning;
        private Label lblFormatConfirm;

        public PageDoubleConfirm(EPageId pgIndex)
            : base(pgIndex)
        { }

        public override void InitializeComponent()
        {
            base.InitializeComponent();

            // Warning label
            this.lblFormatWarning = new System.Windows.Forms.Label();
            this.lblFormatWarning.Location = new System.Drawing.Point(30, 30);
            this.lblFormatWarning.Size = new System.Drawing.Size(650, 50);
            this.lblFormatWarning.Text = "警告：格式化將會消除磁碟A(DiskA)上所有的資料\n" +
                                    "(Warning : Formatting will destroy all of datas on the DiskA.)";
            this.lblFormatWarning.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(this.lblFormatWarning);

            // Confirm label
            this.lblFormatConfirm = new System.Windows.Forms.Label();
            this.lblFormatConfirm.Font = UIUtility._Font.Arial_14;
            this.lblFormatConfirm.Location = new System.Drawing.Point(60, 110);
            this.lblFormatConfirm.Size = new System.Drawing.Size(650, 50);
            this.lblFormatConfirm.Text = "按<下一步>來進行磁碟格式化，或返回<上一步>\n" +
                                "(Press < Next > to format DiskA, or press < Previous > to go back.)";
            this.Controls.Add(this.lblFormatConfirm);

        }
    }
}
