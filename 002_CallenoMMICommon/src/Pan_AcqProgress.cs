/*
 * Shows acquisition progress as a bar with a title label and a percentage label, all created once
 * in the constructor. Callers push the percentage through UpdateProgress and the sample time
 * through UpdateProgressTitle, and OnResize lays the three controls out again against the panel's
 * current size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Pan_AcqProgress : Panel
    {
        private ProgressBar m_AcqProgress;
        private Label m_ProgressTitle;
        private Label m_ProgressValue;

        public Pan_AcqProgress()
            : base()
        {
            // The controls must exist before any resize or update runs, since OnResize and both
            // Update methods dereference them.
            CreateScreen();
        }

        #region Implementation
        public void UpdateProgress(int nAcqPercentage)
        {
            // The bar's range is 0 to 100 from CreateScreen, so a value outside it makes the
            // ProgressBar throw ArgumentOutOfRangeException before the label changes.
            m_AcqProgress.Value = nAcqPercentage;
            m_ProgressValue.Text = nAcqPercentage.ToString() + " %";
        }

        public void UpdateProgressTitle(int nSampleTime)
        {
            // Replaces the default title set in CreateScreen; for example 500 gives "500u "
            // followed by the looked-up text.
            m_ProgressTitle.Text = nSampleTime.ToString() + "u " +
                ResMap.Lookup("MMI::Diagnostic::AcqProgress");
        }
        #endregion

        #region Inherit
        protected override void OnResize(EventArgs e) 
        {
            this.m_AcqProgress.Location = new Point(50, 60);
            // The bar keeps 50 px margins on each side and stops 30 px above the bottom; on the
            // 724 x 410 default size that is 624 x 320.
            this.m_AcqProgress.Size = new Size(this.Width - 100, this.Height - 90);
            this.m_ProgressTitle.Location = new Point(50, 20);
            this.m_ProgressTitle.Size = new Size(this.Width - 150, 30);
            this.m_ProgressValue.Location = new Point(this.Width - 100, 20);
            this.m_ProgressValue.Size = new Size(50, 30);
            base.OnResize(e);
        }
        #endregion

        #region private
        private void CreateScreen()
        {
			this.m_AcqProgress = new ProgressBar();
			this.m_ProgressTitle = new Label();
            this.m_ProgressValue = new Label();

			this.m_AcqProgress.Location = new Point(128, 336);
			this.m_AcqProgress.Size = new Size(312, 30);
			this.m_AcqProgress.Maximum = 100;
			this.m_AcqProgress.Minimum = 0;

            this.m_ProgressTitle.Location = new Point(128, 10);
			this.m_ProgressTitle.Size = new Size(312, 30);
            this.m_ProgressTitle.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular);
            this.m_ProgressTitle.Text = ResMap.Lookup("MMI::Diagnostic::AcqProgress");

            this.m_ProgressValue.Location = new Point(128, 10);
            this.m_ProgressValue.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular); 
			this.m_ProgressValue.Size = new Size(312, 30);

			this.ClientSize = new Size(724, 410);
			this.Controls.Add(this.m_ProgressTitle);
            this.Controls.Add(this.m_ProgressValue);
			this.Controls.Add(this.m_AcqProgress);
        }
        #endregion
    }
}
