/*
 * Wraps one shared Frm_MMIInput form behind static calls, so every prompt reuses the same window
 * and its state. Each Show overload pads the title, shows the on-screen keyboard, lays out and
 * positions the form, and stamps the current tick. It then runs the form modally with OK and
 * Cancel, hides the keyboard and returns the result. SetPasswordChar puts the key handlers into a
 * mode where letter and digit keys are forwarded as a period.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon 
{
    public class InputBox
    {
        /// <summary>
        /// These optional parameterless hooks are skipped while null. MouseHandlerProc runs on
        /// every mouse move over the form, and KeyHandlerProc runs after each key down has been
        /// forwarded.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc;
        public static CustomApi.KeyHandler KeyHandlerProc;

        static Frm_MMIInput m_InputBox = null;
        /// <summary>
        /// Char.MinValue, the default, means no masking; any other value turns on the period
        /// substitution in both key handlers.
        /// </summary>
        static char m_PasswordChar;

        public static DialogResult Show(string Prompt)
        {
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top+m_InputBox.Height);
            DialogResult enu = DialogResult.Cancel;
            // Centres the form horizontally and places it 50 pixels above vertical centre. On an
            // 800x600 screen with a 400x200 form, x is (800-400)/2 = 200 and y is (600-200)/2-50 =
            // 150.
            m_InputBox.SetLayout(Prompt, "Title          ", "", (Screen.PrimaryScreen.Bounds.Width - m_InputBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2-50);
            // Environment.TickCount turns negative after about 24.9 days of uptime. Masking with
            // Int32.MaxValue clears the sign bit so the stamp stays non-negative; for example, -5
            // becomes 2147483643.
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
            enu = MMIApi.ShowDialogAndChangeFenu(m_InputBox,Frm_MMIMessageBox.InputButton.OKCancel);
            SIPKeyBoard.Hide();
            return enu;
        }
        public static DialogResult Show(string Prompt,string Title)
        {
            Title += "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult enu = DialogResult.Cancel;
            m_InputBox.SetLayout(Prompt, Title, "", (Screen.PrimaryScreen.Bounds.Width - m_InputBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2 - 50);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
            enu = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel); 
            SIPKeyBoard.Hide();
            return enu;
        }

        public static DialogResult Show(string Prompt, string Title, string Default)
        {
            Title += "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult enu = DialogResult.Cancel;
            m_InputBox.SetLayout(Prompt, Title, Default, (Screen.PrimaryScreen.Bounds.Width - m_InputBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2 - 50);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
            enu = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel); 
            SIPKeyBoard.Hide();
            return enu;
        }

        /// <summary>
        /// Uses the caller's x but keeps the same vertical placement as the centred overloads.
        /// </summary>
        public static DialogResult Show(string Prompt, string Title,string Default,int x)
        {
            Title += "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult enu = DialogResult.Cancel;
            m_InputBox.SetLayout(Prompt, Title, Default, x, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2 - 50);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
            enu = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel); 
            SIPKeyBoard.Hide();
            return enu;
        }

        public static DialogResult Show(string Prompt, string Title, string Default, int x,int y)
        {
            Title += "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult enu = DialogResult.Cancel;
            m_InputBox.SetLayout(Prompt, Title, Default, x, y);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
            enu = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel); 
            SIPKeyBoard.Hide();
            return enu;
        }
        public static string InputValue
        {
            get
            {
                return m_InputBox.InputValue;
            }
            set
            {
                m_InputBox.InputValue = value;
            }
        }

        public static char SetPasswordChar(char PasswordChar)
        {
            m_PasswordChar = PasswordChar;
            return m_InputBox.SetPasswordChar(PasswordChar);
        }

        /// <summary>
        /// Runs once before any static member is used, so m_InputBox exists whenever a Show call
        /// reads its size. KeyPreview makes the form receive key events before its focused child
        /// control does.
        /// </summary>
        static InputBox()
        {
            if (m_InputBox == null)
            {
                m_InputBox = new Frm_MMIInput();
            }
            m_InputBox.KeyPreview = true;
            m_InputBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
            m_InputBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
            m_InputBox.MouseMove += new MouseEventHandler(InputBox_MouseMove);
        }

        private static void InputBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
        }

        /// <summary>
        /// Resets the CNC when one specific key code arrives, whichever control has focus; all
        /// other keys pass through unchanged.
        /// </summary>
        private static void GroupFunctionKeyAction(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case (Keys)0xE9:
                    {
                        Calleno.OpenCNC.Cnc.ResetCNC();
                        return;
                    }
                default: break;
            }
        }

        private static void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_PasswordChar != Char.MinValue)
            {
                // Comparing KeyCode, not KeyData, keeps a letter or digit pressed with Shift,
                // Ctrl or Alt inside these ranges, so it is masked as well.
                if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
                {
                    // Replaces the event arguments instead of editing them because KeyCode is
                    // read-only. Every handler after this sees a period with no modifiers.
                    e = new KeyEventArgs(Keys.OemPeriod);
                }
            }
            // The reset key is checked first, then the shared capture handler receives the
            // possibly masked key, and the custom hook runs last.
            GroupFunctionKeyAction(e);
            MMIApi.CaptureForm_KeyDown(sender, e);

            if (KeyHandlerProc != null)
            {
                KeyHandlerProc();
            }
        }

        /// <summary>
        /// Masks the same keys as key down so both halves of a press agree. It skips the reset
        /// check, so only key down can trigger a reset.
        /// </summary>
        private static void InputBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_PasswordChar != Char.MinValue)
            {
                if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
                {
                    e = new KeyEventArgs(Keys.OemPeriod);
                }
            }
            MMIApi.CaptureForm_KeyUp(sender, e);
        }
    }
}
