/*
 * Shows the first data item as text in a label and hides the escape and back controls; null data
 * leaves the label unchanged.
 */
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon;

namespace SystemAgent.Page
{
	public class PageFinish : PageBase
	{
		public PageFinish(EPageId pgIndex):
			base(pgIndex)
		{
		}
		
		public override void InitializeComponent()
		{
			base.InitializeComponent();
            pbxEsc.Visible = false;
            btnBack.Visible = false;
            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(750, 100);
            lblPageHint.Font = UIUtility._Font.Arial_14;
            Controls.Add(lblPageHint);
        }

        public override void Layout(EOperation OpMode, object[] data)
		{
            if (data == null)
                return;

            lblPageHint.Text = (string)data[0];

			pbxF11.Focus();
		}

    }
}
