/*
 * Shows a small progress window that appears as soon as it is built and closes itself once
 * progress reaches 100 percent. Update may be called from any thread and forwards to the UI thread
 * before touching the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Frm_ProgressBox : Form
    {
        private Label m_lblInfo;
        private Label m_lblPercent;
        private ProgressBar m_GenProgressBar;

        public Frm_ProgressBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This can be called from any thread
        /// The same update function in this case
        /// </summary>
        private delegate void SetUpdateCallback(string szContext, int nPercent);
        /// <summary>
        /// Invoke blocks the calling thread until the UI thread has run this update. nPercent must
        /// lie in the bar's range, 0 to 100 by default, or setting Value throws.
        /// </summary>
        public void Update(string szContext, int nPercent)
        {

            if (this.InvokeRequired)
            {
                // Invoke method
                SetUpdateCallback d = new SetUpdateCallback(Update);
                this.Invoke(d, new object[] { szContext, nPercent });
            }
            else
            {
                // UI control assertion
                // Set the caption
                m_lblInfo.Text = szContext;

                // Set the Percentage text
                m_lblPercent.Text = nPercent.ToString() + "%";

                // Set the progress bar value
                m_GenProgressBar.Value = nPercent;

                // Update the entire form
                this.Update();
                
                if(nPercent >= 100)
                {
                    // The pause runs on the UI thread, so the window stays frozen at 100% for half
                    // a second before closing.
                    Thread.Sleep(500);  // Waiting for user invisible progress
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Any resize snaps the client area back to 300 by 100 and centres the window on an 800 by
        /// 600 screen scaled by the stretch factors. With both factors at 1, the left edge is 400
        /// minus half the window width.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            // Resize the form
            this.ClientSize = new System.Drawing.Size(300, 100);

            // Relocate the window
            this.Location = new System.Drawing.Point((int)Math.Round(800d * ReLayout.HStretch / 2d - this.Width / 2), (int)Math.Round(600d * ReLayout.VStretch / 2d - this.Height / 2));

            base.OnResize(e);

        }

        private void InitializeComponent()
        {
            this.m_lblInfo = new System.Windows.Forms.Label();
            this.m_GenProgressBar = new System.Windows.Forms.ProgressBar();
            m_lblPercent = new Label();
            this.SuspendLayout();
            // 
            // m_lblInfo
            // 
            this.m_lblInfo.Location = new System.Drawing.Point(4, 24);
            this.m_lblInfo.Name = "Lab_Caption";
            this.m_lblInfo.Size = new System.Drawing.Size(Size.Width - 40, 36);
            this.m_lblInfo.Text = "Progress ...";
            // 
            // m_GenProgressBar
            // 
            this.m_GenProgressBar.Location = new System.Drawing.Point(12, 66);
            this.m_GenProgressBar.Name = "m_GenProgressBar";
            this.m_GenProgressBar.Size = new System.Drawing.Size(240, 21);
            // 
            // m_lblPercent
            // 
            this.m_lblPercent.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12F * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lblPercent.Location = new System.Drawing.Point(255, 66);
            this.m_lblPercent.Name = "Lab_TxtContext";
            this.m_lblPercent.Size = new System.Drawing.Size(40, 19);
            this.m_lblPercent.Text = "0%";
            // 
            // Frm_ProgressBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.Controls.Add(this.m_lblPercent);
            this.Controls.Add(this.m_GenProgressBar);
            this.Controls.Add(this.m_lblInfo);
            this.ClientSize = new System.Drawing.Size(300, 100);
            this.Name = "ProgressBar";
            this.Location = new System.Drawing.Point((int)Math.Round(800d * ReLayout.HStretch / 2d - this.Width / 2), (int)Math.Round(600d * ReLayout.VStretch / 2d - this.Height / 2));
            this.Text = ResMap.Lookup("MMI::Common::Progress");
            this.Show();
            this.ResumeLayout(false);
        }
    }
}
