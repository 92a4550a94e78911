/*
 * Shows CNC help pages in a WebBrowser that fills a fixed-size form, with the form's position and
 * size scaled by the ReLayout stretch factors. HelpNavigate finds a help file under the current
 * locale's Help folder, falling back to Common\Help, and sends the browser there with an optional
 * section anchor. Closing the form and each finished page load move the cursor; on one OS version
 * a page load also sends a click, and parameter 3251 controls both steps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Frm_Help : System.Windows.Forms.Form
    {
        private System.Windows.Forms.WebBrowser Help_Browser;
        /// <summary>
        /// Read once when the form is created, so a later change to parameter 3251 does not affect
        /// a form that is already open.
        /// </summary>
        private int m_nPr3251 = Cnc.Param[3251];
        double m_HStretch, m_VStretch;
        public Frm_Help()
        {
            CreateScreen();
        }

        /// <summary>
        /// Looks for HelpFile in a Help folder named by the last backslash-separated segment of
        /// ResMap.LocaleDirectory, then in Common\Help. A file: URI is built from the RePath
        /// result, and #HelpSession is added only when the section is not empty. The form title
        /// shows the final path.
        /// </summary>
        public void HelpNavigate(ScreenBase.CncHelpEventArgs HelpPath)
        {
            string HelpFilePath = "";
            string[] arrLocaleDirectory = ResMap.LocaleDirectory.Split(new char[] { '\\' });

            if (File.Exists(Paths.Res.RePath(arrLocaleDirectory[arrLocaleDirectory.Length - 1] + "\\Help\\" + HelpPath.HelpFile)))
            {
                if (HelpPath.HelpSession.Length == 0)
                {
                    HelpFilePath = "file:\\\\" + Paths.Res.RePath(arrLocaleDirectory[arrLocaleDirectory.Length - 1] + "\\Help\\" + HelpPath.HelpFile);
                }
                else
                {
                    HelpFilePath = "file:\\\\" + Paths.Res.RePath(arrLocaleDirectory[arrLocaleDirectory.Length - 1] + "\\Help\\" + HelpPath.HelpFile) + "#" + HelpPath.HelpSession;
                }
            }
            else if (File.Exists(Paths.Res.RePath("\\Common" + "\\Help\\" + HelpPath.HelpFile)))
            {
                if (HelpPath.HelpSession.Length == 0)
                {
                    HelpFilePath = "file:\\\\" + Paths.Res.RePath("Common" + "\\Help\\" + HelpPath.HelpFile);
                }
                else
                {
                    HelpFilePath = "file:\\\\" + Paths.Res.RePath("Common" + "\\Help\\" + HelpPath.HelpFile) + "#" + HelpPath.HelpSession;
                }
            }
            this.Text = "Cnc Help " + HelpFilePath;

            try
            {
                // If neither file exists the path stays empty, so new Uri throws
                // UriFormatException and the catch writes the message into the browser instead.
                Help_Browser.Navigate(new Uri(HelpFilePath));
            }
            catch (Exception e)
            {
                Help_Browser.DocumentText = e.Message + " " + HelpFilePath + " not found!";
            }
        }

        protected override void Dispose(bool disposing)
        {
            Help_Browser.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unless parameter 3251 is 9, the cursor is moved to the screen's top-left corner when
            // the form closes.
            if (m_nPr3251 != 9) WinApi.SetCursorPos(0, 0);
            base.OnClosed(e);
        }

        private void Help_Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Help_Browser.Location = new Point(0, 0);
            // This runs only when WinOS.Ver is 7. The cursor goes to (750, 70) scaled by the
            // stretch factors, e.g. (1125, 105) at a stretch of 1.5, and a left press and release
            // are sent there. The cursor is then hidden unless parameter 3251 is 9.
            if (Calleno.MMICommon.Tools.WinOS.Ver == 7)
            {
                WinApi.SetCursorPos((int)(750 * m_HStretch), (int)(70 * m_VStretch));
                WinApi.mouse_event(WinApi.MEF_LEFTDOWN, 0, 0, 0, IntPtr.Zero);
                WinApi.mouse_event(WinApi.MEF_LEFTUP, 0, 0, 0, IntPtr.Zero);
                if (m_nPr3251 != 9) Cursor.Hide();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // KeyPreview lets the form see Escape even while the browser has focus. A KeyDown
            // handler that sets Handled in base.OnKeyDown keeps the form open.
            if (!e.Handled && e.KeyCode == Keys.Escape)
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }
        private void CreateScreen()
        {
            m_HStretch = MMICommon.Tools.ReLayout.HStretch;
            m_VStretch = MMICommon.Tools.ReLayout.VStretch;

            this.Help_Browser = new System.Windows.Forms.WebBrowser();
            this.Help_Browser.Dock = DockStyle.Fill;
            this.Help_Browser.Location = new System.Drawing.Point(1, 1);
            this.Help_Browser.Name = "Help_Browser";
            this.Help_Browser.TabIndex = 0;
            this.Help_Browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Help_Browser_DocumentCompleted);

            this.Location = new System.Drawing.Point((int)(35 * m_HStretch), (int)(40 * m_VStretch));
            this.ClientSize = new System.Drawing.Size((int)(724 * m_HStretch), (int)(450 * m_VStretch));
            this.Controls.Add(Help_Browser);

            this.KeyPreview = true;
            this.Text = "Cnc Help";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_Help";
        }

    }
}
