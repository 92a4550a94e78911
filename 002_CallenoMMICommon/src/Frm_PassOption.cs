/*
 * Shows a modal dialog that collects an option password typed across six text boxes, next to the
 * serial seed read from Cnc.OptionProtect. A caller runs SetLayout to clear the boxes and fill the
 * labels, then ShowDialogAndChangeFenu to show the form with the function key bar and on-screen
 * keyboard. Arrow keys, Backspace and a filled box move focus between the boxes through a
 * wrap-around array. Enter/F1 or the OK button joins the boxes into InputValue and closes with OK.
 * Escape/F2 clears it and closes with Cancel, and the Cancel button closes with Abort.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Frm_PassOption : Form
    {
        private Panel m_Pan_Pass;
        private Button m_btn_Ok;
        private Button m_btn_Cancel;
        private TextBox m_txt_Pass6;
        private TextBox m_txt_Pass5;
        private TextBox m_txt_Pass4;
        private TextBox m_txt_Pass3;
        private TextBox m_txt_Pass2;
        private TextBox m_txt_Pass1;
        /// <summary>
        /// Boxes sit at indices 1 to 6; index 0 repeats the sixth box and index 7 repeats the
        /// first, so index - 1 and index + 1 stay in range and wrap around. For example, Down in
        /// the sixth box (index 6) reaches index 7, the first box.
        /// </summary>
        private TextBox[] m_txt_Collection;
        private Label m_lab_TitlePassword;
        private Label m_lab_SerialValue;
        private Label m_lab_TitleSerial;
        private Label m_lab_PassStatus;

        /// <summary>
        /// Holds the joined password from the last confirmed entry; it stays empty until OK, Enter
        /// or F1, and Escape or F2 resets it to empty.
        /// </summary>
        private string m_szPasswordInput = "";

        public Frm_PassOption()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run before each showing: it clears all six boxes, fills the title and labels from
        /// resources, shows the protection seed as the serial value, places the form at (x, y) and
        /// focuses the first box. Errors go to a message box instead of being thrown.
        /// </summary>
        public void SetLayout(int x, int y, string PasswordHintString)
        {
            try
            {
                // set layout	
                m_txt_Pass1.Text = "";
                m_txt_Pass2.Text = "";
                m_txt_Pass3.Text = "";
                m_txt_Pass4.Text = "";
                m_txt_Pass5.Text = "";
                m_txt_Pass6.Text = "";
                Text = ResMap.Lookup("MMI::OptionPassword::Title");
                m_lab_PassStatus.Text = PasswordHintString;
                m_lab_TitleSerial.Text = ResMap.Lookup("MMI::Password::CheckNo");
                m_lab_TitlePassword.Text = ResMap.Lookup("MMI::Password::PassNo");
                m_lab_SerialValue.Text = Cnc.OptionProtect.PassSeed;
                m_Pan_Pass.BringToFront();
                Location = new Point(x, y);
                m_txt_Pass1.Focus();
            }
            catch (Exception e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The bar is switched to the OK/Cancel set and the keyboard is placed just under the form
        /// before the modal call. After the dialog closes, the bar goes back up a level and the
        /// keyboard is hidden.
        /// </summary>
        public DialogResult ShowDialogAndChangeFenu()
        {
            if (CustomApi.Fbr_FunctionKey != null)
            {
                CustomApi.Fbr_FunctionKey.LinkTo("PassOptionOkCancel");
            }

            SIPKeyBoard.Show(Left, Top + Height);
            DialogResult result = ShowDialog();
            // 設之前的功能
            if (CustomApi.Fbr_FunctionKey != null)
            {
                CustomApi.Fbr_FunctionKey.LinkTo("..");
            }
            SIPKeyBoard.Hide();
            return result;
        }
        public string InputValue
        {
            get { return m_szPasswordInput; }
        }

        private void InitializeComponent()
        {
            KeyDown += new KeyEventHandler(btn_KeyDown);
            KeyUp += new KeyEventHandler(btn_KeyUp);
            m_Pan_Pass = new Panel();
            m_btn_Ok = new Button();
            m_btn_Cancel = new Button();
            m_txt_Pass6 = new TextBox();
            m_txt_Pass5 = new TextBox();
            m_txt_Pass4 = new TextBox();
            m_txt_Pass3 = new TextBox();
            m_txt_Pass2 = new TextBox();
            m_txt_Pass1 = new TextBox();
            m_lab_TitlePassword = new Label();
            m_lab_SerialValue = new Label();
            m_lab_TitleSerial = new Label();
            m_lab_PassStatus = new Label();
            // 
            // m_Pan_Pass
            // 
            m_Pan_Pass.Controls.Add(m_btn_Cancel);
            m_Pan_Pass.Controls.Add(m_btn_Ok);
            m_Pan_Pass.Controls.Add(m_txt_Pass6);
            m_Pan_Pass.Controls.Add(m_txt_Pass5);
            m_Pan_Pass.Controls.Add(m_txt_Pass4);
            m_Pan_Pass.Controls.Add(m_txt_Pass3);
            m_Pan_Pass.Controls.Add(m_txt_Pass2);
            m_Pan_Pass.Controls.Add(m_txt_Pass1);
            m_Pan_Pass.Controls.Add(m_lab_TitlePassword);
            m_Pan_Pass.Controls.Add(m_lab_SerialValue);
            m_Pan_Pass.Controls.Add(m_lab_TitleSerial);
            m_Pan_Pass.Controls.Add(m_lab_PassStatus);
            m_Pan_Pass.Location = ReLayout.Point(0, 0);
            m_Pan_Pass.Size = ReLayout.Size(360, 173);
            m_Pan_Pass.TabIndex = 9;
            // 
            // m_btn_Cancel
            // 
            m_btn_Cancel.Location = ReLayout.Point(266, 136);
            m_btn_Cancel.Size = ReLayout.Size(90, 30);
            m_btn_Cancel.TabIndex = 8;
            m_btn_Cancel.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            m_btn_Cancel.Click += new EventHandler(btn_Cancel_Click);
            m_btn_Cancel.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btn_Cancel.KeyUp += new KeyEventHandler(btn_KeyUp);
            // 
            // m_btn_Ok
            // 
            m_btn_Ok.Location = ReLayout.Point(160, 136);
            m_btn_Ok.Size = ReLayout.Size(90, 30);
            m_btn_Ok.TabIndex = 7;
            m_btn_Ok.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            m_btn_Ok.Click += new EventHandler(btn_Ok_Click);
            m_btn_Ok.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btn_Ok.KeyUp += new KeyEventHandler(btn_KeyUp);
            // 
            // m_txt_Pass6
            // 
            m_txt_Pass6.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Pass6.Location = ReLayout.Point(276, 101);
            m_txt_Pass6.MaxLength = 3;
            m_txt_Pass6.Size = ReLayout.Size(24, 26);
            m_txt_Pass6.TabIndex = 6;
            m_txt_Pass6.Text = "";
            m_txt_Pass6.KeyDown += new KeyEventHandler(txt_Pass6_KeyDown);
            m_txt_Pass6.KeyUp += new KeyEventHandler(btn_KeyUp);
            // 
            // m_txt_Pass5
            // 
            m_txt_Pass5.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Pass5.Location = ReLayout.Point(192, 101);
            m_txt_Pass5.MaxLength = 7;
            m_txt_Pass5.Size = ReLayout.Size(80, 26);
            m_txt_Pass5.TabIndex = 5;
            m_txt_Pass5.Text = "";
            m_txt_Pass5.KeyDown += new KeyEventHandler(txt_Pass5_KeyDown);
            m_txt_Pass5.KeyUp += new KeyEventHandler(btn_KeyUp);
            m_txt_Pass5.TextChanged += new EventHandler(txt_Pass5_TextChanged);
            // 
            // m_txt_Pass4
            // 
            m_txt_Pass4.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Pass4.Location = ReLayout.Point(108, 101);
            m_txt_Pass4.MaxLength = 7;
            m_txt_Pass4.Size = ReLayout.Size(80, 26);
            m_txt_Pass4.TabIndex = 4;
            m_txt_Pass4.Text = "";
            m_txt_Pass4.KeyDown += new KeyEventHandler(txt_Pass4_KeyDown);
            m_txt_Pass4.KeyUp += new KeyEventHandler(btn_KeyUp);
            m_txt_Pass4.TextChanged += new EventHandler(txt_Pass4_TextChanged);
            // 
            // m_txt_Pass3
            // 
            m_txt_Pass3.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Pass3.Location = ReLayout.Point(276, 71);
            m_txt_Pass3.MaxLength = 7;
            m_txt_Pass3.Size = ReLayout.Size(80, 26);
            m_txt_Pass3.TabIndex = 3;
            m_txt_Pass3.Text = "";
            m_txt_Pass3.KeyDown += new KeyEventHandler(txt_Pass3_KeyDown);
            m_txt_Pass3.KeyUp += new KeyEventHandler(btn_KeyUp);
            m_txt_Pass3.TextChanged += new EventHandler(txt_Pass3_TextChanged);
            // 
            // m_txt_Pass2
            // 
            m_txt_Pass2.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Pass2.Location = ReLayout.Point(192, 71);
            m_txt_Pass2.MaxLength = 7;
            m_txt_Pass2.Size = ReLayout.Size(80, 26);
            m_txt_Pass2.TabIndex = 2;
            m_txt_Pass2.Text = "";
            m_txt_Pass2.KeyDown += new KeyEventHandler(txt_Pass2_KeyDown);
            m_txt_Pass2.KeyUp += new KeyEventHandler(btn_KeyUp);
            m_txt_Pass2.TextChanged += new EventHandler(txt_Pass2_TextChanged);
            // 
            // m_txt_Pass1
            // 
            m_txt_Pass1.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Pass1.Location = ReLayout.Point(108, 71);
            m_txt_Pass1.MaxLength = 7;
            m_txt_Pass1.Size = ReLayout.Size(80, 26);
            m_txt_Pass1.TabIndex = 1;
            m_txt_Pass1.Text = "";
            m_txt_Pass1.KeyDown += new KeyEventHandler(txt_Pass1_KeyDown);
            m_txt_Pass1.KeyUp += new KeyEventHandler(btn_KeyUp);
            m_txt_Pass1.TextChanged += new EventHandler(txt_Pass1_TextChanged);
            // 
            // m_lab_TitlePassword
            // 
            m_lab_TitlePassword.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_lab_TitlePassword.Location = ReLayout.Point(8, 71);
            m_lab_TitlePassword.Size = ReLayout.Size(100, 24);
            m_lab_TitlePassword.Text = "Password";
            // 
            // m_lab_SerialValue
            // 
            m_lab_SerialValue.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_lab_SerialValue.Location = ReLayout.Point(108, 39);
            m_lab_SerialValue.Size = ReLayout.Size(228, 24);
            m_lab_SerialValue.Text = "1234";
            // 
            // m_lab_TitleSerial
            // 
            m_lab_TitleSerial.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_lab_TitleSerial.Location = ReLayout.Point(8, 39);
            m_lab_TitleSerial.Size = ReLayout.Size(100, 24);
            m_lab_TitleSerial.Text = "Serial:";
            // 
            // m_lab_PassStatus
            // 
            m_lab_PassStatus.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_lab_PassStatus.Location = ReLayout.Point(8, 7);
            m_lab_PassStatus.Size = ReLayout.Size(312, 24);

            // wrap-around neighbours for arrow-key navigation
            m_txt_Collection = new TextBox[] { m_txt_Pass6, m_txt_Pass1, m_txt_Pass2, m_txt_Pass3, m_txt_Pass4, m_txt_Pass5, m_txt_Pass6, m_txt_Pass1 };
            // 
            // Frm_PassOption
            // 
            Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            ClientSize = ReLayout.Size(372, 173);
            Controls.Add(m_Pan_Pass);
            Text = "Form1";
        }

        private void btn_Ok_Click(object sender, EventArgs e)
        {
            InputProcess();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Abort rather than Cancel marks a click on this button, while Escape/F2 gives Cancel,
            // so callers can tell the two apart.
            DialogResult = DialogResult.Abort;
            Close();
        }

        /// <summary>
        /// Set by a key press inside this form and cleared on release, so a key-up whose press
        /// happened elsewhere does not confirm or cancel the dialog.
        /// </summary>
        private bool m_bKeyDownOnly = false;

        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_bKeyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.Enter:
                    case Keys.F1:
                        InputProcess();
                        break;
                    case Keys.Escape:
                    case Keys.F2:
                        InputEscape();
                        break;
                }
                m_bKeyDownOnly = false;
            }
        }

        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            m_bKeyDownOnly = true;
        }

        /// <summary>
        /// The index is the box's slot in m_txt_Collection. Enter, Escape, F1 and F2 only arm the
        /// key-up action here, because the text boxes send key-down here instead of to btn_KeyDown.
        /// </summary>
        private void ProcessKeyDown(int index, Keys keyCode)
        {
            switch (keyCode)
            {
                case Keys.Enter:
                case Keys.Escape:
                case Keys.F1:
                case Keys.F2:
                    m_bKeyDownOnly = true;
                    break;
                case Keys.Back:
                    // Backspace at the start of any box but the first deletes the last character
                    // of the previous box and puts the caret at its end. The first box is excluded
                    // so it does not wrap to the sixth.
                    if (index != 1 && m_txt_Collection[index].SelectionStart == 0)
                    {
                        if (m_txt_Collection[index - 1].TextLength > 0)
                        {
                            m_txt_Collection[index - 1].Text = m_txt_Collection[index - 1].Text.Remove(m_txt_Collection[index - 1].TextLength - 1, 1);
                        }

                        m_txt_Collection[index - 1].SelectionStart = m_txt_Collection[index - 1].TextLength;
                        m_txt_Collection[index - 1].Focus();
                    }
                    break;
                case Keys.Down:
                    m_txt_Collection[index + 1].SelectionStart = m_txt_Collection[index + 1].TextLength;
                    m_txt_Collection[index + 1].Focus();
                    break;
                case Keys.Right:
                    // Right and Left leave a box only when the caret is already at its end or
                    // start; Up and Down always move and land at the end of the neighbour.
                    if (m_txt_Collection[index].SelectionStart >= m_txt_Collection[index].TextLength)
                    {
                        m_txt_Collection[index + 1].SelectionStart = 0;
                        m_txt_Collection[index + 1].Focus();
                    }
                    break;
                case Keys.Up:
                    m_txt_Collection[index - 1].SelectionStart = m_txt_Collection[index - 1].TextLength;
                    m_txt_Collection[index - 1].Focus();
                    break;
                case Keys.Left:
                    if (m_txt_Collection[index].SelectionStart <= 0)
                    {
                        m_txt_Collection[index - 1].SelectionStart = m_txt_Collection[index - 1].TextLength;
                        m_txt_Collection[index - 1].Focus();
                    }
                    break;
            }
        }

        private void txt_Pass1_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(1, e.KeyCode);
        }

        private void txt_Pass2_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(2, e.KeyCode);
        }

        private void txt_Pass3_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(3, e.KeyCode);
        }

        private void txt_Pass4_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(4, e.KeyCode);
        }

        private void txt_Pass5_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(5, e.KeyCode);
        }

        private void txt_Pass6_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(6, e.KeyCode);
        }

        private void ProcessTextChanged(int index)
        {
            // Five or more characters with no '^' sends focus to the next box, so typing the fifth
            // character in box 2 jumps to box 3. The sixth box has no such handler, so it never
            // wraps to the first.
            if (m_txt_Collection[index].Text.IndexOf('^') == -1 && m_txt_Collection[index].Text.Length > 4)
            {
                m_txt_Collection[index + 1].Focus();
                m_txt_Collection[index + 1].SelectionStart = 0;
            }
        }

        private void txt_Pass1_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(1);
        }

        private void txt_Pass2_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(2);
        }

        private void txt_Pass3_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(3);
        }

        private void txt_Pass4_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(4);
        }

        private void txt_Pass5_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(5);
        }

        private void InputProcess()
        {
            // Each box is trimmed and joined in order with no separator. For example, "AB12 ",
            // "CD34" and four empty boxes give "AB12CD34".
            m_szPasswordInput = m_txt_Pass1.Text.Trim()
                + m_txt_Pass2.Text.Trim()
                + m_txt_Pass3.Text.Trim()
                + m_txt_Pass4.Text.Trim()
                + m_txt_Pass5.Text.Trim()
                + m_txt_Pass6.Text.Trim();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InputEscape()
        {
            m_szPasswordInput = "";
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
