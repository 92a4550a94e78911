/*
 * Small hint window without a control box. ShowHint sets the text, shows the form and calls Update
 * so the label paints at once, even if the caller then keeps the UI thread busy; HideHint hides
 * the form without disposing it.
 */
using System.Windows.Forms;

namespace SystemAgent
{
    public class frmMsg : Form
    {
        private System.Windows.Forms.Label lblMsg;
        public string m_strInput = "";

        public frmMsg()
        {
            InitializeComponent();
        }

        public void ShowHint(string strHint)
        {
            this.lblMsg.Text = strHint;
            this.Show();
            this.Update();
        }

        public void HideHint()
        {
            this.Hide();
        }

        private void InitializeComponent()
        {
            this.lblMsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // frmMsg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.ClientSize = new System.Drawing.Size(332, 60);
            this.Location = new System.Drawing.Point(234, 350);
            this.MaximizeBox = false;
            this.ControlBox = false;
            this.Text = "Hint";
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            // 
            // lblMsg
            // 
            this.lblMsg.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.lblMsg.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
            this.lblMsg.Location = new System.Drawing.Point(20, 20);
            this.lblMsg.Size = new System.Drawing.Size(280, 30);
            this.lblMsg.Name = "lblMsg";

            this.Controls.Add(lblMsg);

            this.ResumeLayout(false);

        }
    }
}
