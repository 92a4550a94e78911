/*
 * Shows the server log in a read-only text box. The constructor subscribes Log to
 * ServerLog.UILogEvent, and Log moves calls from worker threads onto the UI thread before
 * appending. TriggerHideTimer arms a one-shot timer that hides the window once the message loop
 * runs. The Exit button ends Application.Run so that MainEntry can close the servers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OCAPIServer
{
    public class Frm_Main : System.Windows.Forms.Form
    {
        public Frm_Main()
        {
            InitializeComponent();
            // as on CE, the windows exist from here on, so that Log marshals the other threads' messages
            IntPtr hWnd = Handle, hLogWnd = m_LogTextBox.Handle;
            ServerLog.UILogEvent += new ServerLog.UILogCallBack(Log);
        }

        public void TriggerHideTimer()
        {
            m_TmrHide.Enabled = true;
        }

        private void Log(string szTxt)
        {
            if (m_LogTextBox.InvokeRequired)
            {
                // Invoke blocks the logging thread until the UI thread has run Log, and the return
                // keeps the line from being appended twice.
                this.Invoke(new ServerLog.UILogCallBack(Log), new object[] { szTxt });
                return;
            }
            m_LogTextBox.Text += szTxt + "\r\n";
            // Placing the caret at the end lets ScrollToCaret keep the newest line in view.
            m_LogTextBox.SelectionStart = m_LogTextBox.Text.Length;
            m_LogTextBox.ScrollToCaret();
        }

        private void tmr_Hide_Tick(object sender, EventArgs e)
        {
            // Disabling the timer before hiding makes this handler run only once per
            // TriggerHideTimer call.
            m_TmrHide.Enabled = false;
            this.Hide();
        }

        private void m_BtnExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        #region Windows Form Designer generated code
        // Required designer variable.
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TextBox m_LogTextBox;
        private System.Windows.Forms.Button m_BtnExit;
        private System.Windows.Forms.Timer m_TmrHide;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A new delegate for the same method and instance compares equal, so this removes
                // the handler added in the constructor.
                ServerLog.UILogEvent -= new ServerLog.UILogCallBack(Log);
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            m_LogTextBox = new System.Windows.Forms.TextBox();
            m_BtnExit = new System.Windows.Forms.Button();
            m_TmrHide = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // m_LogTextBox
            // 
            this.m_LogTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LogTextBox.BackColor = System.Drawing.SystemColors.MenuText;
            this.m_LogTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_LogTextBox.ForeColor = System.Drawing.Color.Lime;
            this.m_LogTextBox.Location = new System.Drawing.Point(10, 10);
            this.m_LogTextBox.Multiline = true;
            this.m_LogTextBox.Name = "m_LogTextBox";
            this.m_LogTextBox.ReadOnly = true;
            this.m_LogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_LogTextBox.Size = new System.Drawing.Size(684, 435);
            this.m_LogTextBox.TabIndex = 0;
            // 
            // m_BtnExit
            // 
            this.m_BtnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnExit.BackColor = System.Drawing.SystemColors.HighlightText;
            this.m_BtnExit.Location = new System.Drawing.Point(700, 415);
            this.m_BtnExit.Name = "m_BtnExit";
            this.m_BtnExit.Size = new System.Drawing.Size(90, 30);
            this.m_BtnExit.TabIndex = 1;
            this.m_BtnExit.Text = "Exit";
            this.m_BtnExit.Click += new System.EventHandler(this.m_BtnExit_Click);
            // 
            // m_TmrHide
            // 
            this.m_TmrHide.Interval = 1;
            this.m_TmrHide.Tick += new System.EventHandler(this.tmr_Hide_Tick);
            // 
            // Frm_Main
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Desktop;
            this.ClientSize = new System.Drawing.Size(798, 455);
            this.ControlBox = false;
            this.Controls.Add(this.m_BtnExit);
            this.Controls.Add(this.m_LogTextBox);
            this.Name = "Frm_Main";
            this.Text = "OCAPIServer";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
