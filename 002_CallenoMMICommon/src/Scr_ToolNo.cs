/*
 * Shows a three-page table of tool numbers from TableToolNo.xml and writes numeric input-line
 * entries into the focused field. UpdateToolNoData rebinds the ten rows of three label and input
 * cells for the current page. Next and Prior cycle through pages 0 to 2. Editing works as a
 * handshake: OnRequestEdit raises ReadInputLine, and ReadInputLine stores the entered text. The
 * handler then writes that text to the component last reported by OnFocusChanged, but only if it
 * parses as a number. The "DoShowToolNo" action switches to this screen and fills the current
 * page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_ToolNo : ScreenBase
    {
        private OCBrowser m_ocbToolNo;
        /// <summary>
        /// Current page, kept in 0..2 by On_KeyDown.
        /// </summary>
        private int m_nPageNo;

        /// <summary>
        /// Name of the component that last took focus; edits are written to its ".Value" property.
        /// </summary>
        private String m_szToolNoFiledName = "";
        private String m_szToolFieldName = "";
        /// <summary>
        /// Filled by ReadInputLine while OnRequestEdit is waiting on RaiseReadInputLine.
        /// </summary>
        private String m_szInputLineValue = "";
        enum InpFormat
        {
            prefix_mode = 0,
            prefix_axis,
            nonPrefix
        }

        public Scr_ToolNo()
        {
            CreateScreen();
            AddAction("DoShowToolNo", new DoActionHandler(DoShowMenuToolSet));
        }

        public override void On_Init()
        {
            if (this.isLoaded) return;

            m_ocbToolNo = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbToolNo);
            m_ocbToolNo.HStretch = ReLayout.HStretch;
            m_ocbToolNo.VStretch = ReLayout.VStretch;

            // [OCBrowser_ToolNo] Initializing
            m_ocbToolNo.Location = new Point(0, 0);
            m_ocbToolNo.Size = new Size(Width, Height);
            m_ocbToolNo.BackColor = System.Drawing.Color.FromArgb(208, 208, 208);
            m_ocbToolNo.Visible = true;

            // [Event Delegation Register]
            m_ocbToolNo.OnFocusChanged +=new OCBrowser.BrowserEventHandler(OCB_ToolNo_OnFocusChanged);
            m_ocbToolNo.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_ToolNo_OnErrorMessage);
            m_ocbToolNo.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ToolNo_OnRequestEdit);

            // Refresh stays off until On_Show.
            m_ocbToolNo.RefreshEnabled = false;
            m_ocbToolNo.Text = "OCB_ToolNo";
            m_ocbToolNo.LoadPage(Paths.Res.RePath("\\Common\\AppData\\TableToolNo.xml"), true);

            m_nPageNo = 0;
            m_nPageNo = 0;

            // Fits the browser to the client rectangle, replacing the full-size bounds set above.
            OnResize(null);
        }

        public override void On_Show()
        {
            m_ocbToolNo.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Clears any hint text when the screen is hidden.
            this.RaisePutHint(this, new ScreenBase.HintEventArgs(""));
            m_ocbToolNo.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Next:
                    m_nPageNo++;
                    // Wraps around: Next on page 2 goes to page 0, and Prior on page 0 (below)
                    // goes to page 2.
                    if (m_nPageNo >= 3) m_nPageNo = 0;
                    UpdateToolNoData(m_nPageNo);
                    break;
                case Keys.Prior:
                    m_nPageNo--;
                    if (m_nPageNo < 0) m_nPageNo = 2;
                    UpdateToolNoData(m_nPageNo);
                    break;
                case Keys.F9:
                    // Show shortcut help
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpMillTool.htm", ""));
                    break;
            }
        }
        public override void SetChildFocus()
        {
            m_ocbToolNo.Focus();
        }

        public override void ReadInputLine(String Value)
        {
            // During cycle start or feed hold, only ToolWear and LengthWear accept a value. Any
            // other field shows a message and leaves the value empty, so nothing is written.
            if(Machine.Status.isCycleStartOrFeedHold) 
            {
                switch (m_szToolFieldName)
                {
                    case "ToolWear":
                    case "LengthWear":
                        m_szInputLineValue = Value;
                        break;
                    default:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
                        break;
                }
            }
            else 
            {
                m_szInputLineValue = Value;
            }
        }

        private void OCB_ToolNo_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            e.bHandled = true;
            // Reset first, so a value left from an earlier edit is never written if no new value
            // arrives.
            m_szInputLineValue = "";
            // The value is read back right after this call, so only a value stored by
            // ReadInputLine during it is used.
            RaiseReadInputLine(this, this);
            m_szInputLineValue = m_szInputLineValue.Trim();

            try
            {
                // Used only as a check: "12.5" is kept, while "abc" or an empty string throws and
                // clears the value.
                Convert.ToDouble(m_szInputLineValue);
            }
            catch
            {
                m_szInputLineValue = "";
            }
            
            // An empty value, whether rejected or never entered, leaves the field unchanged.
            if (m_szInputLineValue.Length != 0)
            {
                m_ocbToolNo.ComponentProperty[m_szToolNoFiledName + ".Value"] = m_szInputLineValue;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = base.GetClientRect();
            // The null check covers a resize before On_Init creates the browser.
            if (m_ocbToolNo != null)
            {
                m_ocbToolNo.Location = new Point(rect.X, rect.Y);
                m_ocbToolNo.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);
            this.Text = "Scr_ToolMill";
            this.ScreenName = "Scr_ToolMill";
        }

        private void OCB_ToolNo_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szToolNoFiledName = e.ComponentName;
        }

        private void OCB_ToolNo_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
        }

        private void DoShowMenuToolSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            // Refills the page the screen was last left on, not page 0.
            UpdateToolNoData(m_nPageNo);
        }

        private void UpdateToolNoData(int nPageNo)
        {
            try
            {
                int iToolNo = 0;
                // Each page covers 30 tools in three columns of ten, and tool n is bound to
                // register R(n + 102). For example, page 1 row 1 shows tools 31, 41 and 51 with
                // R133, R143 and R153.
                for (int i = 1; i <= 10; i++)
                {
                    String szNum = i.ToString();
                    iToolNo = nPageNo * 30 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol1[" + szNum + "].Caption"] = iToolNo.ToString();
                    iToolNo = nPageNo * 30 + 102 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.Inp_Col1[" + szNum + "].InputStorage"] = "R" + iToolNo.ToString();


                    iToolNo = nPageNo * 30 + 10 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol2[" + szNum + "].Caption"] = iToolNo.ToString();
                    iToolNo = nPageNo * 30 + 112 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.Inp_Col2[" + szNum + "].InputStorage"] = "R" + iToolNo.ToString();

                    iToolNo = nPageNo * 30 + 20 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol3[" + szNum + "].Caption"] = iToolNo.ToString();
                    iToolNo = nPageNo * 30 + 122 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.Inp_Col3[" + szNum + "].InputStorage"] = "R" + iToolNo.ToString();
                }

            }
            catch (Exception Ex)
            {
               // A failing property write stops the loop and shows its message; cells already set
               // keep their new values.
               ShowMessageBox.Show(Ex.Message);
            }
        }
    }
}
