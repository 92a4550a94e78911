/*
 * A small fixed-size progress window that shows itself as soon as it is constructed. Worker
 * threads call Update with a caption and a percentage, the call is marshalled onto the UI thread,
 * and the window closes itself half a second after reaching 100.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
	public class Frm_ProgressBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_lblInfo;
		private System.Windows.Forms.Label m_lblPercent;
		private System.Windows.Forms.ProgressBar m_GenProgressBar;

        public Frm_ProgressBox()
		{
			InitializeComponent();
		}

        private delegate void SetUpdateCallback( string szContext , int nPercent );

        /// <summary>
        /// nPercent must lie within the bar's default 0–100 range, or setting Value throws.
        /// </summary>
        public void Update(string szContext, int nPercent)
        {
            if (this.InvokeRequired == true)
            {
                SetUpdateCallback d = new SetUpdateCallback(this.Update);
                this.Invoke(d, new object[] { szContext, nPercent });

            }//if (this.InvokeRequired == true)
            else
            {
                m_lblInfo.Text = szContext;
                m_lblPercent.Text = nPercent.ToString() + "%";
                m_GenProgressBar.Value = nPercent;

                // The no-argument overload is Control.Update, which repaints now so the new text
                // shows before the sleep below.
                this.Update();

                if (nPercent >= 100)
                {
                    Thread.Sleep(500);
                    this.Close();
                }

            }//else

		}//public void Update ( string szContext , int nPercent )

		protected override void OnResize(EventArgs e)
		{
            this.ClientSize = new Size(300, 100);
			this.Location = new Point( 250 , 300 );

			// call base
			base.OnResize( e );
		}

		private void InitializeComponent()
		{
			this.m_lblInfo = new System.Windows.Forms.Label();
			this.m_GenProgressBar = new System.Windows.Forms.ProgressBar();
			this.m_lblPercent = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_lblInfo
			// 
			this.m_lblInfo.Location = new System.Drawing.Point( 4 , 24 );
			this.m_lblInfo.Name = "Lab_Caption";
			this.m_lblInfo.Size = new System.Drawing.Size( this.Size.Width - 40 , 36 );
			this.m_lblInfo.Text = "Progress ...";
			// 
			// m_GenProgressBar
			// 
			this.m_GenProgressBar.Location = new System.Drawing.Point( 12 , 66 );
			this.m_GenProgressBar.Name = "m_GenProgressBar";
			this.m_GenProgressBar.Size = new System.Drawing.Size( 240 , 21 );
			// 
			// m_lblPercent
			// 
			this.m_lblPercent.Font = new Font("Times New Roman",12,FontStyle.Regular);
			this.m_lblPercent.Location = new System.Drawing.Point( 255 , 66 );
			this.m_lblPercent.Name = "Lab_TxtContext";
			this.m_lblPercent.Size = new System.Drawing.Size( 40 , 19 );
			this.m_lblPercent.Text = "0%";
			// 
			// GenProgress
			// 

			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F , 12F );
			this.Controls.Add( this.m_lblPercent );
			this.Controls.Add( this.m_GenProgressBar );
			this.Controls.Add( this.m_lblInfo );
			this.ClientSize = new System.Drawing.Size( 300 , 100 );
			this.Name = "ProgressBar";
			this.Location = new Point( 250 , 300 );
			this.Text = "Progress";

			this.Show();
			this.ResumeLayout( false );
		}

	}
}
