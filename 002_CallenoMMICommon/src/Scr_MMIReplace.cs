/*
 * Popup for entering search and replace strings. It has a find-only mode and a find-and-replace
 * mode, and the text typed into the boxes is kept when switching between them. ShowFindBox and
 * ShowReplaceBox switch the mode, set the prompts through SetLayout and then call On_Show, which
 * focuses the find box and opens the on-screen keyboard. Return moves focus between the two boxes
 * and selects the text there. Escape sends the form to the back and hides the keyboard rather than
 * closing it.
 */
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_MMIReplace : ScreenBase
    {
        private Label m_labPromptFind;
        private Label m_labPromptReplace;
        private TextBox m_txtFindValue;
        private TextBox m_txtReplaceValue;

        public Scr_MMIReplace()
        {
            CreateScreen();
        }

        /// <summary>
        /// The keyboard is placed below the form, offset by a further label height. With Top 100,
        /// Height 150 and a label 24 high, it appears at y 274.
        /// </summary>
        public override void On_Show()
        {
            m_txtFindValue.Focus();
            SIPKeyBoard.Show(this.Left, this.Top + this.Height + m_labPromptFind.Height);
        }

        /// <summary>
        /// The two default strings overwrite whatever is in the boxes. The Show methods pass the
        /// boxes' current texts back in, so the user's input survives a mode switch. The title goes
        /// both to the base title area and to the form's Text.
        /// </summary>
        public void SetLayout(string szPromptFind,
                              string szPromptReplace,
                              string szTitle,
                              string szDefault1,
                              string szDefault2)
        {
            m_labPromptFind.Text = szPromptFind;
            m_labPromptReplace.Text = szPromptReplace;
            m_txtFindValue.Text = szDefault1;
            m_txtReplaceValue.Text = szDefault2;
            PutTitleString(szTitle);
            Text = szTitle;
        }

        public string FindInput
        {
            get { return m_txtFindValue.Text; }
            set { m_txtFindValue.Text = value; }
        }

        public string ReplaceInput
        {
            get { return m_txtReplaceValue.Text; }
            set { m_txtReplaceValue.Text = value; }
        }

        /// <summary>
        /// The replace controls are hidden and the height shrinks to 75, so only the find row at y
        /// 33 remains. The replace text stays in its hidden box, and the replace prompt is set to
        /// an empty string.
        /// </summary>
        public void ShowFindBox()
        {
            if (!Visible)
            {
                Visible = true;
            }

            BringToFront();

            m_txtReplaceValue.Visible = false;
            m_labPromptReplace.Visible = false;

            ClientSize = ReLayout.Size(300, 75);
            SetLayout(ResMap.Lookup("MMI::Program::SearchStr"),
                     "",
                     ResMap.Lookup("MMI::Program::SearchTitle1"),
                     m_txtFindValue.Text,
                     m_txtReplaceValue.Text);
            On_Show();
        }

        /// <summary>
        /// This mirrors ShowFindBox: it restores the 150 height and both rows, so the replace row
        /// at y 73 shows again with its earlier text.
        /// </summary>
        public void ShowReplaceBox()
        {
            if (!Visible)
            {
                Visible = true;
            }

            BringToFront();

            m_txtReplaceValue.Visible = true;
            m_labPromptReplace.Visible = true;

            ClientSize = ReLayout.Size(300, 150);
            SetLayout(ResMap.Lookup("MMI::Program::ReplaceSearch"),
                     ResMap.Lookup("MMI::Program::ReplaceStr"),
                     ResMap.Lookup("Fenu::ProgramReplace::Replace"),
                     m_txtFindValue.Text,
                     m_txtReplaceValue.Text);
            On_Show();
        }

        /// <summary>
        /// All text is selected so new typing replaces the previous search. An empty box skips the
        /// selection, and focus moves only if the box is visible.
        /// </summary>
        public void SetFindBoxSelected()
        {
            if (m_txtFindValue.Visible)
            {
                m_txtFindValue.Focus();
            }

            if (m_txtFindValue.Text.Length != 0)
            {
                m_txtFindValue.SelectionStart = 0;
                m_txtFindValue.SelectionLength = m_txtFindValue.Text.Length;
            }
        }

        /// <summary>
        /// The placeholder texts set here are replaced by SetLayout before the form is shown. The
        /// starting 300 by 150 size matches replace mode. Labels sit at x 8 and are 100 wide, and
        /// the boxes start at x 110, so each label and box pair shares a row.
        /// </summary>
        private void CreateScreen()
        {
            CloseButtonVisible = false;
            SetPopupbase(true);

            //Scr_MMIReplace
            m_labPromptFind = new Label();
            m_labPromptReplace = new Label();
            m_txtFindValue = new TextBox();
            m_txtReplaceValue = new TextBox();

            //Label
            m_labPromptFind.Location = ReLayout.Point(8, 33);
            m_labPromptFind.Size = ReLayout.Size(100, 24);
            m_labPromptFind.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_labPromptFind.Text = "Prompt Find";

            m_labPromptReplace.Location = ReLayout.Point(8, 73);
            m_labPromptReplace.Size = ReLayout.Size(100, 24);
            m_labPromptReplace.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_labPromptReplace.Text = "Prompt Replace";

            //TextBox
            m_txtFindValue.Location = ReLayout.Point(110, 33);
            m_txtFindValue.Size = ReLayout.Size(180, 27);
            m_txtFindValue.Font = new Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_txtFindValue.Text = "";
            m_txtFindValue.KeyDown += new KeyEventHandler(txt_FindValue_KeyDown);

            m_txtReplaceValue.Location = ReLayout.Point(110, 73);
            m_txtReplaceValue.Size = ReLayout.Size(180, 27);
            m_txtReplaceValue.Font = new Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_txtReplaceValue.Text = "";
            m_txtReplaceValue.KeyDown += new KeyEventHandler(txt_ReplaceValue_KeyDown);

            //Scr_MMIReplace
            this.ClientSize = ReLayout.Size(300, 150);

            this.Controls.Add(m_txtFindValue);
            this.Controls.Add(m_txtReplaceValue);
            this.Controls.Add(m_labPromptFind);
            this.Controls.Add(m_labPromptReplace);
        }

        /// <summary>
        /// In find-only mode the replace box is hidden, so focus stays on the find box, but the
        /// replace box's text is still selected. Escape only sends the form back, so a later Show
        /// call brings it forward with its texts unchanged.
        /// </summary>
        private void txt_FindValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (m_txtReplaceValue.Visible)
                {
                    m_txtReplaceValue.Focus();
                }

                if (m_txtReplaceValue.Text.Length != 0)
                {
                    m_txtReplaceValue.SelectionStart = 0;
                    m_txtReplaceValue.SelectionLength = m_txtReplaceValue.Text.Length;
                }
            }

            if (e.KeyCode == Keys.Escape)
            {
                SendToBack();
                SIPKeyBoard.Hide();
            }
        }

        /// <summary>
        /// Return here sends focus back to the find box and selects its text, so pressing Return
        /// repeatedly cycles between the two boxes.
        /// </summary>
        private void txt_ReplaceValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (m_txtFindValue.Visible)
                {
                    m_txtFindValue.Focus();
                }

                if (m_txtFindValue.Text.Length != 0)
                {
                    m_txtFindValue.SelectionStart = 0;
                    m_txtFindValue.SelectionLength = m_txtFindValue.Text.Length;
                }
            }

            if (e.KeyCode == Keys.Escape)
            {
                SendToBack();
                SIPKeyBoard.Hide();
            }
        }
    }
}
