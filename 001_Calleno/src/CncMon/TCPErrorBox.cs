using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace CncMon
{
    /// <summary>
    /// The box shown while the connection to the kernel server is retried: a title, the retry message
    /// and a Cancel button (F2 or Esc too). The retry thread writes to it and closes it: every call
    /// may come from any thread. Cancel, by the operator or by Cancel(), leaves DialogResult Cancel;
    /// CloseSafe closes it with the result it has.
    /// </summary>
    public class TCPErrorBox : Form
    {
        delegate void SetTextCallback(string szText);
        delegate void CloseCallback();

        private Label m_labMsg;
        private Button m_btnCancel;

        public TCPErrorBox()
        {
            this.SuspendLayout();
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = ReLayout.Size(400, 200);

            m_labMsg = new Label();
            m_labMsg.Location = ReLayout.Point(10, 10);
            m_labMsg.Size = ReLayout.Size(380, 140);
            m_labMsg.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);

            m_btnCancel = new Button();
            m_btnCancel.Location = ReLayout.Point(160, 160);
            m_btnCancel.Size = ReLayout.Size(80, 28);
            m_btnCancel.Font = m_labMsg.Font;
            m_btnCancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            m_btnCancel.Click += new EventHandler(btnCancel_Click);

            this.Controls.Add(m_labMsg);
            this.Controls.Add(m_btnCancel);
            this.KeyPreview = true;
            this.KeyUp += new KeyEventHandler(TCPErrorBox_KeyUp);
            this.ResumeLayout(false);
        }

        public void SetTitle(string szTitle)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetTextCallback(SetTitle), new object[] { szTitle });
                return;
            }
            this.Text = szTitle;
        }

        public void SetErrMsg(string szMsg)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new SetTextCallback(SetErrMsg), new object[] { szMsg });
                return;
            }
            m_labMsg.Text = szMsg;
        }

        /// <summary>Ends the box as if the operator had chosen Cancel.</summary>
        public void Cancel()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CloseCallback(Cancel));
                return;
            }
            this.DialogResult = DialogResult.Cancel;
            CloseSafe();
        }

        /// <summary>Closes the box, keeping its result; nothing happens once it is closed.</summary>
        public void CloseSafe()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new CloseCallback(CloseSafe));
                return;
            }
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void TCPErrorBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2 || e.KeyCode == Keys.Escape)
            {
                Cancel();
            }
        }
    }
}
