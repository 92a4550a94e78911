/*
 * Popup screen that shows a reboot notice, loaded from RebootHint.xml into a browser control,
 * refreshing the page only while the screen is visible.
 */
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    public class Scr_RebootHint : ScreenBase
    {

        OCBrowser m_ocbRebootHint;
        public Scr_RebootHint()
        {
            ScreenName = "Scr_RebootHint";
            this.ClientSize = ReLayout.Size(410, 320);
            this.CloseButtonVisible = false;
            this.SetPopupbase(true);
        }

        public override void On_Init()
        {
            // The browser is created only here; On_Show and On_Hide use it without a null check,
            // so On_Init must run first.
            if (this.isLoaded) return;
            m_ocbRebootHint = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbRebootHint);
            m_ocbRebootHint.HStretch = ReLayout.HStretch;
            m_ocbRebootHint.VStretch = ReLayout.VStretch;

            m_ocbRebootHint.Location = new Point(0, 0);
            m_ocbRebootHint.Size = new Size(this.Width, this.Height);
            m_ocbRebootHint.BorderStyle = BorderStyle.None;
            m_ocbRebootHint.Text = "OCB_RebootHint";
            m_ocbRebootHint.LoadPage(Paths.Res.RePath("\\Common\\AppData\\RebootHint.xml"), true);
            // Refresh starts off and is switched on by On_Show and off by On_Hide, so a hidden
            // page is not refreshed.
            m_ocbRebootHint.RefreshEnabled = false;
        }

        public override void On_Show()
        {
            m_ocbRebootHint.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbRebootHint.RefreshEnabled = false;
        }
    }
}
