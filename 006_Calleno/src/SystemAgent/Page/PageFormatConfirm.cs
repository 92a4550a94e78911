/*
 * A wizard page with two fixed labels that warn that DiskA will be erased and ask for Next or
 * Previous.
 */
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon;

namespace SystemAgent.Page
{
    public class PageFormatConfirm : PageBase
    {
        Label lblFormatWarning;
        Label lblFormatConfirm;

        public PageFormatConfirm(EPageId pgIndex)
            : base(pgIndex)
        {


        }
        public override void InitializeComponent()
        {
            base.InitializeComponent();


            lblFormatWarning = new Label();
            lblFormatWarning.Location = new System.Drawing.Point(30, 30);
            lblFormatWarning.Size = new System.Drawing.Size(650, 50);
            lblFormatWarning.Text = "警告：此動作會清除DiskA上所有加工資料，是否繼續？\n(Warning : This action will clear all of files on DiskA. Continue or Not?)";
            lblFormatWarning.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblFormatWarning);

            lblFormatConfirm = new Label();
            lblFormatConfirm.Font = UIUtility._Font.Arial_14;
            lblFormatConfirm.Location = new System.Drawing.Point(60, 110);
            lblFormatConfirm.Size = new System.Drawing.Size(650, 50);
            lblFormatConfirm.Text = "按<下一步>來繼續，或按<上一步>來結束操作\n(Press < Next > to continue, or press < Previous > to end process.)";
            this.Controls.Add(lblFormatConfirm);

        }

        
    }
}
