/*
 * Shows an input dialog with a hint line, a chosen number of rows that each pair a prompt label
 * with a text box, and OK and Cancel buttons. The constructor builds only the fixed buttons.
 * SetLayout must then create and fill the rows and size and place the window, because the focus
 * handling indexes the first text box. The dialog closes on a button click or on a qualifying
 * key-up in a button or text box, after which InputValueList reads the typed values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Calleno.OpenCNC;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Frm_MMIMultiInput : Form
    {
        #region Constructor

        public Frm_MMIMultiInput()
        {
            InitializeComponent();
            CreateScreen();
            m_nInputNum = 0;
            m_nFocusedIndex = 0;
            m_InputValList = new List<string>();
        }

        #endregion

        // --- Attribute ---
        #region Attribute

        public int ActionArriveTimeTick
        {
            // Resets the reference tick that btn_KeyUp measures its 500 ms guard from, so a caller
            // can restart the guard.
            set { m_nActionArriveTimeTick = value; }
        }
        #endregion

        // --- Public Interface ---
        #region Public_Interface

        public void SetLayout(
            string szTitle,
            string szHintText,
            int nInputNum,
            List<string> szPromptList,
            List<string> szDefValList,
            int nX,
            int nY)
        {
            // Controls from an earlier layout are removed and disposed first, so the same form can
            // be laid out again with a different row count.
            ClearHintLab();
            ClearLabPromptList();
            ClearTxtInpurBoxList();

            m_nInputNum = nInputNum;
            InitHintLab();
            InitLabPromptList();
            InitTxtInputBoxList();
            // Runs after the row count is updated, because it places the buttons below the last
            // row.
            SetButonPosition();

            m_labHintPromp.Text = szHintText;
            // szPromptList and szDefValList need at least nInputNum entries each, and nInputNum
            // must be at least 1 because the first text box is focused at the end.
            for (int i = 0; i < nInputNum; i++)
            {
                m_labPromptList[i].Text = szPromptList[i];
                m_txtInputBoxList[i].Text = szDefValList[i];
            }

            this.Text = szTitle;
            // Height grows by 30 per row: with 3 rows the size passed to ReLayout.Size is 320 by
            // 220.
            this.ClientSize = ReLayout.Size(320, 130 + m_nInputNum * 30);
            this.Location = new System.Drawing.Point(nX, nY);

            // Default focus on first input box
            m_txtInputBoxList[0].Focus();
        }

        public List<string> InputValueList
        {
            get {
                // Rebuilds the values from the text boxes on every read and returns a new list, so
                // callers always see the current text and cannot alter the stored one.
                m_InputValList.Clear();
                foreach (TextBox Txt in m_txtInputBoxList)
                {
                    m_InputValList.Add(Txt.Text);
                }
                return new List<string>(m_InputValList);
            }
        }
        #endregion


        // --- Private attribute ---

        private Label               m_labHintPromp;
        private List<Label>         m_labPromptList;
        private List<TextBox>       m_txtInputBoxList;
        private List<string>        m_InputValList;
        private Button              m_btnOk;
        private Button              m_btnCancel;
        /// <summary>
        /// Row count set by SetLayout; the label and text box loops run to it.
        /// </summary>
        private int m_nInputNum;
        private int m_nFocusedIndex;
        /// <summary>
        /// Tick, masked to be non-negative, that marks when the 500 ms key-up guard started.
        /// </summary>
        private int m_nActionArriveTimeTick;
        /// <summary>
        /// Set by a key-down on a button or text box and cleared after every key-up, so only a key
        /// pressed while one of this form's controls had focus can close it.
        /// </summary>
        private bool m_bkeyDownOnly;

        // --- Private Method ---

        #region Private Method

        // Initialize Windows form
        private void InitializeComponent()
        {
            this.Text = "Title";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        // Create Screen
        private void CreateScreen()
        {
            // Masking with 0x7FFFFFFF clears the sign bit, so this tick and the one btn_KeyUp
            // computes are both non-negative and can be subtracted directly.
            m_nActionArriveTimeTick = System.Environment.TickCount & 0x7FFFFFFF;

            m_btnOk = new Button();
            m_btnCancel = new Button();
            m_labPromptList = new List<Label>();
            m_txtInputBoxList = new List<TextBox>();

            // Set OK pos size text event
            m_btnOk.Location = ReLayout.Point(140, 90);
            m_btnOk.Size = ReLayout.Size(60, 27);
            m_btnOk.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular);
            m_btnOk.Text = ResMap.Lookup("MMI::Common::BtnOK");
            // Both buttons share btn_Click and the key handlers; btn_Click tells them apart by
            // caption.
            m_btnOk.Click += new EventHandler(btn_Click);
            m_btnOk.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btnOk.KeyUp += new KeyEventHandler(btn_KeyUp);

            // Set Cancel pos size text event
            m_btnCancel.Location = ReLayout.Point(216, 90);
            m_btnCancel.Size = ReLayout.Size(60, 27);
            m_btnCancel.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular);
            m_btnCancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            m_btnCancel.Click += new EventHandler(btn_Click);
            m_btnCancel.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btnCancel.KeyUp += new KeyEventHandler(btn_KeyUp);

            // Set form size and location
            this.ClientSize = ReLayout.Size(300, 180);
            this.Location = ReLayout.Point(150, 150);

            // Add control to form
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_btnOk);

            this.GotFocus += new EventHandler(MMI_Input_GotFocus);
            this.Load += new EventHandler(MMI_Input_Load);

        }

        // Update which TextBox is focused 
        private void m_updateFocusedIndex()
        {
            for(int i=0; i<m_nInputNum; i++)
            {
                if (m_txtInputBoxList[i].Focused)
                {
                    m_nFocusedIndex = i;
                }
            }
        }
        #endregion

        // --- Event Handler ---
        #region Event_Handler
        private void MMI_Input_Load(object sender, EventArgs e)
        {
            // Clears any result when the form loads, so only the click and key handlers set one.
            this.DialogResult = DialogResult.None;
        }

        private void MMI_Input_GotFocus(object sender, EventArgs e)
        {
            // Passes focus to the first text box, so SetLayout with at least one row must run
            // before the form can get focus.
            m_txtInputBoxList[0].Focus();
        }

        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            m_bkeyDownOnly = true;
        }

        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            int curTick = System.Environment.TickCount & 0x7FFFFFFF;
            // Key-ups within 500 ms of the reference tick are ignored: with the tick at 10000, a
            // key-up at 10400 gives 400 and does nothing, while one at 10600 is handled.
            if ((curTick - m_nActionArriveTimeTick) <= 500)
            {
                return;
            }

            // Esc or F2 cancels and Enter or F1 confirms, but only after a matching key-down; any
            // other key just clears the flag.
            if (m_bkeyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                    case Keys.F2:
                        this.DialogResult = DialogResult.Cancel;
                        this.Close();
                        break;
                    case Keys.Return:
                    case Keys.F1:
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        break;
                }
            }

            m_bkeyDownOnly = false;
        }

        private void btn_Click(object sender, EventArgs e)
        {
            // Matches the caption against the resource strings; the Yes and No branches apply only
            // to a button whose caption equals those strings, and any other caption still closes
            // the form with the result unchanged.
            if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnOK"))
            {
                DialogResult = DialogResult.OK;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnCancel"))
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnYes"))
            {
                DialogResult = DialogResult.Yes;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnNo"))
            {
                DialogResult = DialogResult.No;
            }

            this.Close();
        }

        private void m_btnKeypad_Click(object sender, EventArgs e)
        {
            String Key = ((Button)sender).Text;
            if (Key == "<-")
            {
                try
                {
                    m_txtInputBoxList[m_nFocusedIndex].Text = m_txtInputBoxList[m_nFocusedIndex].Text.Substring(
                        0, m_txtInputBoxList[m_nFocusedIndex].Text.Length - 1);                                                                                   
                    m_txtInputBoxList[m_nFocusedIndex].SelectionStart = m_txtInputBoxList[m_nFocusedIndex].Text.Length;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    m_txtInputBoxList[m_nFocusedIndex].Text =  m_txtInputBoxList[m_nFocusedIndex].Text + Key;
                    m_txtInputBoxList[m_nFocusedIndex].SelectionStart = m_txtInputBoxList[m_nFocusedIndex].Text.Length;
                }
                catch
                {
                }
            }
            m_txtInputBoxList[m_nFocusedIndex].Focus();
        }
        #endregion

        #region DynamicLayoutTool

        private void InitHintLab()
        {
            Label lab_Hint = new Label();
            lab_Hint.Name = "lab_HintPromt";
            lab_Hint.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            lab_Hint.Location = ReLayout.Point(20, 20);
            lab_Hint.Size = ReLayout.Size(260, 22);
            lab_Hint.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular);
            this.Controls.Add(lab_Hint);
            // Kept so that ClearHintLab can remove and dispose this label on the next layout.
            m_labHintPromp = lab_Hint;
        }

        private void ClearHintLab()
        {
            if (m_labHintPromp != null)
            {
                this.Controls.Remove(m_labHintPromp);
                m_labHintPromp.Dispose();
            }
        }

        private void InitLabPromptList()
        {
            for (int i = 0; i < m_nInputNum; i++)
            {
                Label lab = new Label();
                // Each row sits 30 lower than the one before, with labels starting at 53 and boxes
                // at 50, so row 2 has its label at 113 and its box at 110.
                lab.Location = ReLayout.Point(30, 53 + i * 30);
                lab.Size = ReLayout.Size(150, 22);
                lab.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular);
                lab.Text = "Prompt_" + i;
                this.Controls.Add(lab);
                m_labPromptList.Add(lab);
            }
        }

        private void ClearLabPromptList()
        {
            foreach (Label lab in m_labPromptList)
            {
                this.Controls.Remove(lab);
                lab.Dispose();
            }
            m_labPromptList.Clear();
        }

        private void InitTxtInputBoxList()
        {
            for (int i = 0; i < m_nInputNum; i++)
            {
                TextBox txt = new TextBox();
                txt.Location = new Point(200, 50 + i * 30);
                txt.Size = new Size(100, 22);
                txt.Font = new Font(MMIConfig.DefAppFontType, 12*MMIConfig.FontStretch, FontStyle.Regular);
                // Placeholder text that SetLayout overwrites with the row's default value.
                txt.Text = "Prompt_" + i;
                // Text boxes share the button key handlers, so Enter or F1 in a box confirms and
                // Esc or F2 cancels.
                txt.KeyDown += new KeyEventHandler(btn_KeyDown);
                txt.KeyUp += new KeyEventHandler(btn_KeyUp);
                
                this.Controls.Add(txt);
                m_txtInputBoxList.Add(txt);
            }
        }

        private void ClearTxtInpurBoxList()
        {
            foreach (TextBox txt in m_txtInputBoxList)
            {
                this.Controls.Remove(txt);
                txt.Dispose();
            }
            m_txtInputBoxList.Clear();
        }

        private void SetButonPosition()
        {
            // With 3 rows both buttons are placed at y 160, below the last box at 110, with OK at
            // x 75 and Cancel at x 185.
            m_btnOk.Location = ReLayout.Point(75, 70 + m_nInputNum * 30);
            m_btnCancel.Location = ReLayout.Point(185, 70 + m_nInputNum * 30);
        }
        #endregion
    }
}
