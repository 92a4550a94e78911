/*
 * Shows Frm_MMIMessageBox modally through static overloads that all end in one private Show with
 * defaults. The title, padded with three spaces, is also the key used to find the window. If a
 * window with that title is already open, Show returns Abort without showing a second box. After
 * the dialog returns, any window still carrying that title is sent WM_CLOSE. The auto-close
 * overload uses the fixed title AutoClosedMessage and a shared timer that closes the box after
 * nTick ms.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;




namespace Calleno.MMICommon
{
    public class ShowMessageBox
    {
        #region Declartion

        private const int WM_CLOSE = 0x0010;

        private static Calleno.MMICommon.Frm_MMIMessageBox m_MessageBox;
        /// <summary>
        /// One timer shared by every auto-closing call.
        /// </summary>
        private static Timer m_tmrTick = new Timer();

        #endregion

        #region Class Guts

        public static DialogResult Show(string Prompt)
        {
            return Show(Prompt, "MessageBox", Frm_MMIMessageBox.InputButton.None, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0);
        }

        public static DialogResult Show(string Prompt, string Title)
        {
            return Show(Prompt, Title, Frm_MMIMessageBox.InputButton.None, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0);
        }

        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons)
        {
            return Show(Prompt, Title, buttons, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0);
        }

        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, bool bUseEsc)
        {
            return Show(Prompt, Title, buttons, Frm_MMIMessageBox.ButtonDefault.Button1, bUseEsc, 0);
        }

        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, 
            Frm_MMIMessageBox.ButtonDefault nButton)
        {
            return Show(Prompt, Title, buttons, nButton, false, 0);
        }

        /// <summary>
        /// Show Message Box for Auto closed in special time
        /// </summary>
        /// <param name="Prompt">Prompt</param>
        /// <param name="nTick">Auto closed in special time, unit:ms</param>
        public static void Show(string Prompt, int nTick)
        {
            // The fixed title lets the tick handler find this box; the dialog result is discarded.
            Show(Prompt, "AutoClosedMessage", Frm_MMIMessageBox.InputButton.None, Frm_MMIMessageBox.ButtonDefault.Button1, false, nTick);
        }

        private static DialogResult Show(
            string szPrompt, string szTitle, Frm_MMIMessageBox.InputButton buttons,
            Frm_MMIMessageBox.ButtonDefault nButton, bool bUseEsc, int nTick)
        {
            // The padded title must match what m_tmrTick_Tick and CloseMessageBox search for.
            szTitle += "   ";

            //find title in screen
            IntPtr hwnd;

            hwnd = WinApi.FindWindow(null, szTitle);
            // An open box with the same title blocks a second one.
            if (hwnd != IntPtr.Zero) return DialogResult.Abort;


            m_MessageBox = new Frm_MMIMessageBox(buttons, nButton);
            m_MessageBox.KeyPreview = true;
            m_MessageBox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_MessageBox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_MessageBox.SetLayout(szPrompt, szTitle, "");
            m_MessageBox.UseEsc = bUseEsc;

            if (nTick > 0)
            {
                // The interval is in milliseconds, so the box closes after nTick ms without any
                // user input.
                m_tmrTick.Interval = nTick;
                m_tmrTick.Enabled = true;
                m_tmrTick.Tick += new EventHandler(m_tmrTick_Tick);
            }

            // Blocks until the box is closed.
            DialogResult Res = MMIApi.ShowDialogAndChangeFenu(m_MessageBox, buttons);
            CloseMessageBox(szTitle);

            return Res;
        }

        //Test Code::2010/04/08,
        private static void m_tmrTick_Tick(object sender, EventArgs e)
        {
            CloseMessageBox("AutoClosedMessage   ");
            m_tmrTick.Enabled = false;
            // The timer is disabled and its handler detached, so one tick closes one box.
            m_tmrTick.Tick -= new EventHandler(m_tmrTick_Tick);
        }

        private static void CloseMessageBox(string szTitle)
        {
            IntPtr hwnd;
            hwnd = WinApi.FindWindow(null, szTitle);
            if (hwnd != IntPtr.Zero)
                WinApi.PostMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        #endregion
    }
}
