/*
 * Shows a prompt window with OK/Cancel, Yes/No, a single OK button or no buttons, and reports the
 * choice through DialogResult. The constructors store the button style and default before
 * InitializeComponent builds the controls from them. Keys act on key-up only after a key-down was
 * seen here, with Escape, F1 and F2 mapped to results per style. In auto mode with a wait time, a
 * one-second timer counts down in the prompt, closes the form and calls
 * BackToReciprocalResultProc. Mouse and key activity is passed to two static hooks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class Frm_MMIMessageBox : Form
    {
        /// <summary>
        /// Used by CloseSafe and SetPrompt to call themselves again on the UI thread.
        /// </summary>
        delegate void SetCloseCallback();
        delegate void SetTextCallback(string szMsg);
        public delegate void ReciprocalFinishCallBackFunc();
        /// <summary>
        /// Must be assigned before an auto-mode countdown can run out, because the timer tick calls
        /// it directly after closing the form.
        /// </summary>
        public ReciprocalFinishCallBackFunc BackToReciprocalResultProc;
        /// <summary>
        /// Static hooks shared by all instances: the mouse hook runs when the pointer reaches a new
        /// position, and the key hook runs on key-down.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc = null;
        public static CustomApi.KeyHandler KeyHandlerProc = null;

        public enum InputButton
        {
            None = 0,
            OKCancel,
            YesNo,
            OK
        }

        /// <summary>
        /// Picks which of the two buttons gets tab index 0 and so comes first in tab order; it has
        /// no effect for OK and None.
        /// </summary>
        public enum ButtonDefault
        {
            Button1 = 0,
            Button2
        }
        private Label m_labPrompt;
        private Button m_btnOk;
        private Button m_btnCancel;
        private Button m_btnYes;
        private Button m_btnNo;
        /// <summary>
        /// Set on key-down and cleared after key-up, so a key-up with no matching key-down on this
        /// form does nothing.
        /// </summary>
        private bool bKeyDownOnly = false;
        private InputButton m_ButtonStyle = InputButton.None;
        private ButtonDefault m_Button = ButtonDefault.Button1;
        private System.Windows.Forms.Timer m_tmr1000ms;
        /// <summary>
        /// When set, button clicks and the Escape/F1/F2 keys are ignored.
        /// </summary>
        private bool bAutoMode;
        /// <summary>
        /// Countdown length in milliseconds; the tick adds 1000 per second and compares against it.
        /// </summary>
        private int nWaitTime;
        /// <summary>
        /// Milliseconds counted so far; starts at 0 and is not reset.
        /// </summary>
        private int nReciprocalTime;
        /// <summary>
        /// Escape then gives Abort instead of Cancel for OK-style and no-button boxes, and is
        /// ignored for Yes/No.
        /// </summary>
        private bool bUseEsc;
        /// <summary>
        /// Last mouse position; -1 until the first move, and used to skip move events at an
        /// unchanged point.
        /// </summary>
        private int nPrevX = -1;
        private int nPrevY = -1;
        #region - Init -

        public Frm_MMIMessageBox()
        {
            InitializeComponent();
        }

        public Frm_MMIMessageBox(InputButton buttons)
        {
            // Style and default button have to be stored before InitializeComponent, because
            // CreateScreen reads both.
            this.m_ButtonStyle = buttons;
            InitializeComponent();
        }

        public Frm_MMIMessageBox(InputButton buttons, ButtonDefault nButton)
        {
            this.m_ButtonStyle = buttons;
            this.m_Button = nButton;
            InitializeComponent();
        }

        /// <summary>
        /// Sizes the form to fit the measured prompt with at least a scaled 200 by 75 label, moves
        /// each created button just under the label, and centers the form a little above screen
        /// middle.
        /// </summary>
        public void SetLayout(string szPrompt, string szTitle, string szDefault)
        {
            this.Text = szTitle;

            SizeF szPromt = this.CreateGraphics().MeasureString(szPrompt, m_labPrompt.Font);

            // Example with stretch 1 and text measured at 300 by 20: the label becomes 310 by 75,
            // the form 330 by 160, and the buttons move to y 95.
            szPromt.Width = (float)Math.Max(200 * Tools.ReLayout.HStretch, szPromt.Width + 10);
            szPromt.Height = (float)Math.Max(75 * Tools.ReLayout.VStretch, szPromt.Height + 10);

            this.Width = (int)(szPromt.Width + 20 * Tools.ReLayout.HStretch);
            this.Height = (int)(szPromt.Height + 85 * Tools.ReLayout.VStretch);
            m_labPrompt.Text = szPrompt;
            m_labPrompt.Location = new Point(10, 10);
            m_labPrompt.Width = (int)szPromt.Width;
            m_labPrompt.Height = (int)szPromt.Height;
            
            // Only Y changes; X keeps the place CreateScreen gave each button.
            if (m_btnCancel != null)
            {
                m_btnCancel.Location = new Point(m_btnCancel.Location.X, (int)szPromt.Height + 20);
            }
            if (m_btnOk != null)
            {
                m_btnOk.Location = new Point(m_btnOk.Location.X, (int)szPromt.Height + 20);
            }
            if (m_btnYes != null)
            {
                m_btnYes.Location = new Point(m_btnYes.Location.X, (int)szPromt.Height + 20);
            }
            if (m_btnNo != null)
            {
                m_btnNo.Location = new Point(m_btnNo.Location.X, (int)szPromt.Height + 20);
            }

            // Example on a 1024 by 768 screen with a 330 by 160 form: (347, 304) raised by 50
            // gives (347, 254).
            this.Location = new Point((Screen.PrimaryScreen.Bounds.Width - this.Width) / 2,
                            (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);
            this.Focus();
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it runs itself again through Invoke,
        /// which waits until the form has closed.
        /// </summary>
        public void CloseSafe()
        {
            if (this.InvokeRequired)
            {
                SetCloseCallback d = new SetCloseCallback(CloseSafe);
                this.Invoke(d);
            }
            else
            {
                // The countdown also closes through here, so a countdown that runs out leaves
                // DialogResult as Cancel.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// During a countdown, the next tick replaces everything from the last space on, so text
        /// set here can lose its last word.
        /// </summary>
        public void SetPrompt(string szMsg)
        {
            if (m_labPrompt.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetPrompt);
                this.Invoke(d, new object[] { szMsg });
            }
            else
            {
                m_labPrompt.Text = szMsg;
            }
        }

        /// <summary>
        /// Turning this on without WaitTime blocks input but never starts the timer, because
        /// activation also needs a nonzero wait.
        /// </summary>
        public bool Auto
        {
            set
            {
                bAutoMode = value;
            }
        }

        /// <summary>
        /// Setting a wait always turns auto mode on; the value is in milliseconds.
        /// </summary>
        public int WaitTime
        {
            set
            {
                bAutoMode = true;
                nWaitTime = value;
            }
        }
        public bool UseEsc
        {
            set
            {
                bUseEsc = value;
            }
        }
        /// <summary>
        /// CreateScreen runs last and replaces the ClientSize set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.AutoValidate = AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new Size(292, 273);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MMI_ShowMessageBox";
            this.Text = "";
            this.MouseMove += MMI_MessageBox_MouseMove;
            this.ResumeLayout(false);
            this.CreateScreen();
        }

        private void CreateScreen()
        {
            // The form and each button both get the key-down and key-up handlers, so keys are
            // handled whether the form or a button receives them.
            this.KeyDown += new KeyEventHandler(btn_KeyDown);
            this.KeyUp += new KeyEventHandler(btn_KeyUp);
            this.KeyDown += MMI_MessageBox_KeyDown;
            this.m_labPrompt = new Label();
            this.m_labPrompt.Location = Tools.ReLayout.Point(30, 15);
            // Without buttons, the label gets the height the buttons would use.
            if (m_ButtonStyle == InputButton.None)
            {
                this.m_labPrompt.Size = Tools.ReLayout.Size(260, 140);
            }
            else
            {
                this.m_labPrompt.Size = Tools.ReLayout.Size(260, 50);
            }
            this.m_labPrompt.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.m_labPrompt.Text = "Prompt";

            switch (this.m_ButtonStyle)
            {
                case InputButton.OKCancel:
                    {
                        this.m_btnOk = new Button();
                        this.m_btnCancel = new Button();
                        this.m_btnOk.Location = Tools.ReLayout.Point(10, 75);
                        this.m_btnOk.Size = Tools.ReLayout.Size(60, 24);
                        this.m_btnOk.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
                        // btn_Click later finds which button was pressed by comparing its text
                        // with these same lookups.
                        this.m_btnOk.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
                        this.m_btnOk.Click += new System.EventHandler(btn_Click);
                        this.m_btnOk.KeyDown += new KeyEventHandler(btn_KeyDown);
                        this.m_btnOk.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                        this.m_btnOk.KeyUp += btn_KeyUp;
                        this.m_btnCancel.Location = Tools.ReLayout.Point(90, 75);
                        this.m_btnCancel.Size = Tools.ReLayout.Size(60, 24);
                        this.m_btnCancel.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
                        this.m_btnCancel.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnCancel");
                        this.m_btnCancel.Click += new System.EventHandler(btn_Click);
                        this.m_btnCancel.KeyDown += new KeyEventHandler(btn_KeyDown);
                        this.m_btnCancel.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                        this.m_btnCancel.KeyUp += btn_KeyUp;

                        // With Button2, the second button gets tab index 0 and the first gets 1.
                        if (m_Button == ButtonDefault.Button1)
                        {
                            this.m_btnOk.TabIndex = 0;
                            this.m_btnCancel.TabIndex = 1;
                        }
                        if (m_Button == ButtonDefault.Button2)
                        {
                            this.m_btnCancel.TabIndex = 0;
                            this.m_btnOk.TabIndex = 1;
                        }
                        this.Controls.Add(this.m_btnOk);
                        this.Controls.Add(this.m_btnCancel);
                    } break;
                case InputButton.YesNo:
                    {
                        this.m_btnYes = new Button();
                        this.m_btnNo = new Button();
                        this.m_btnYes.Location = Tools.ReLayout.Point(10, 75);
                        this.m_btnYes.Size = Tools.ReLayout.Size(60, 24);
                        this.m_btnYes.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
                        this.m_btnYes.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnYes");
                        this.m_btnYes.Click += new System.EventHandler(btn_Click);
                        this.m_btnYes.KeyDown += new KeyEventHandler(btn_KeyDown);
                        this.m_btnYes.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                        this.m_btnYes.KeyUp += btn_KeyUp;
                        this.m_btnNo.Location = Tools.ReLayout.Point(90, 75);
                        this.m_btnNo.Size = Tools.ReLayout.Size(60, 24);
                        this.m_btnNo.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
                        this.m_btnNo.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnNo");
                        this.m_btnNo.Click += new System.EventHandler(btn_Click);
                        this.m_btnNo.KeyDown += new KeyEventHandler(btn_KeyDown);
                        this.m_btnNo.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                        this.m_btnNo.KeyUp += btn_KeyUp;
                        if (m_Button == ButtonDefault.Button1)
                        {
                            this.m_btnYes.TabIndex = 0;
                            this.m_btnNo.TabIndex = 1;
                        }
                        if (m_Button == ButtonDefault.Button2)
                        {
                            this.m_btnNo.TabIndex = 0;
                            this.m_btnYes.TabIndex = 1;
                        }
                        this.Controls.Add(this.m_btnYes);
                        this.Controls.Add(this.m_btnNo);
                    } break;
                case InputButton.OK:
                    {
                        this.m_btnOk = new Button();
                        this.m_btnCancel = new Button();
                        // X of 120 places the single button to the right of where the paired
                        // buttons sit, at 10 and 90.
                        this.m_btnOk.Location = Tools.ReLayout.Point(120, 75);
                        this.m_btnOk.Size = Tools.ReLayout.Size(60, 24);
                        this.m_btnOk.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
                        this.m_btnOk.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
                        this.m_btnOk.Click += new System.EventHandler(btn_Click);
                        this.m_btnOk.KeyUp += btn_KeyUp;
                        this.m_btnOk.KeyDown += btn_KeyDown;
                        this.m_btnOk.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                        this.Controls.Add(this.m_btnOk);
                    } break;
                case InputButton.None:
                    break;
            }
            this.Controls.Add(this.m_labPrompt);
            // Client height becomes 60 without buttons and 120 with them, scaled; SetLayout later
            // sets the outer size again.
            if (this.m_ButtonStyle == InputButton.None)
            {
                this.ClientSize = Tools.ReLayout.Size(292, 60);
            }
            else
            {
                this.ClientSize = Tools.ReLayout.Size(292, 120);
            }

            // Starts disabled and is switched on only when the form is activated in auto mode with
            // a nonzero wait.
            m_tmr1000ms = new System.Windows.Forms.Timer();
            this.m_tmr1000ms.Interval = 1000;
            this.m_tmr1000ms.Enabled = false;
            this.m_tmr1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
            // SetLayout later replaces this position with a centered one.
            this.Location = Tools.ReLayout.Point(150, 150);
            this.Load += new EventHandler(MMI_MessageBox_Load);
            this.Activated += MMI_MessageBox_Actived;
        }
        #endregion - Init -

        #region - GroupFunctionKeyAction -

        private void GroupFunctionKeyAction(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // The case label is one combined value, the bitwise OR of two key codes, so the
                // CNC reset runs only when KeyCode equals that combined value.
                case Keys.NumPad9 | Keys.F17:
                    Calleno.OpenCNC.Cnc.ResetCNC();
                    break;

                default:
                    break;
            }
            return;
        }
        #endregion - GroupFunctionKeyAction -

        #region - Event handler-

        /// <summary>
        /// Ignored in auto mode; otherwise it marks that a key went down here, so the matching
        /// key-up is acted on.
        /// </summary>
        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            if (bAutoMode)
            {
                return;
            }
            bKeyDownOnly = true;
            GroupFunctionKeyAction(e);
        }

        /// <summary>
        /// Forwards key-down on a button to the static key hook; key-down on the form reaches the
        /// same hook through MMI_MessageBox_KeyDown.
        /// </summary>
        private void ScreenSaver_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyHandlerProc != null)
            {
                KeyHandlerProc();
            }
        }

        /// <summary>
        /// Escape gives Abort or Cancel for OK-style and no-button boxes, and No for Yes/No. F1
        /// gives OK or Yes. F2 gives Cancel or No, and only closes OKCancel and YesNo boxes.
        /// </summary>
        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            if (bAutoMode)
            {
                return;
            }
            if (bKeyDownOnly == true)
            {
                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        {
                            switch (m_ButtonStyle)
                            {
                                case InputButton.OKCancel:
                                case InputButton.None:
                                case InputButton.OK:
                                    {
                                        if (bUseEsc)
                                        {
                                            DialogResult = DialogResult.Abort;
                                        }
                                        else
                                        {
                                            DialogResult = DialogResult.Cancel;
                                        }
                                        Close();
                                    } break;
                                case InputButton.YesNo:
                                    {
                                        if (bUseEsc)
                                        {
                                            // This return also skips hiding the soft keyboard and
                                            // leaves bKeyDownOnly set until a later key-up.
                                            return;
                                        }
                                        DialogResult = DialogResult.No;
                                        Close();
                                    } break;
                            }

                            SIPKeyBoard.Hide();
                        } break;
                    case Keys.F1:
                        {
                            switch (m_ButtonStyle)
                            {
                                case InputButton.OKCancel:
                                case InputButton.None:
                                case InputButton.OK:
                                    {
                                        DialogResult = DialogResult.OK;
                                        Close();
                                    } break;
                                case InputButton.YesNo:
                                    {
                                        DialogResult = DialogResult.Yes;
                                        Close();
                                    } break;
                            }
                            SIPKeyBoard.Hide();
                        } break;
                    // For OK and None styles, F2 closes nothing but still hides the soft keyboard.
                    case Keys.F2:
                        {
                            switch (m_ButtonStyle)
                            {
                                case InputButton.OKCancel:
                                    {
                                        DialogResult = DialogResult.Cancel;
                                        Close();
                                    } break;
                                case InputButton.YesNo:
                                    {
                                        DialogResult = DialogResult.No;
                                        Close();
                                    } break;
                            }
                            SIPKeyBoard.Hide();
                        } break;
                    default:
                        break;
                }
            }
            // Cleared on each key-up that reaches the end, so the next key-up needs a new key-down
            // first.
            bKeyDownOnly = false;
        }
        private void MMI_MessageBox_Load(object sender, System.EventArgs e)
        {
            // Each load starts with no result set.
            DialogResult = DialogResult.None;
        }
        private void MMI_MessageBox_Actived(object sender, System.EventArgs e)
        {
            // The countdown starts only here, on activation, not when WaitTime is set.
            if (nWaitTime != 0 && bAutoMode == true)
            {
                m_tmr1000ms.Enabled = true;
            }
        }

        void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            if (nWaitTime != 0 && bAutoMode == true)
            {
                // Example with a 3000 ms wait: the ticks show 2, 1 and 0, and the fourth tick
                // closes the form, about four seconds after activation.
                if (nReciprocalTime < nWaitTime)
                {
                    nReciprocalTime = nReciprocalTime + 1000;
                    // A prompt without a space keeps its whole text before the count.
                    string szText = m_labPrompt.Text;
                    // Everything from the last space on is dropped and the new count is appended;
                    // "Wait a moment" with 3000 ms becomes "Wait a \n2", then "Wait a \n1".
                    int nSpace = szText.LastIndexOf(" ");
                    m_labPrompt.Text = szText.Substring(0, nSpace < 0 ? szText.Length : nSpace) + " \n" + ((nWaitTime - nReciprocalTime) / 1000).ToString();
                }
                else
                {
                    // The timer stops before closing so no further tick runs, and the callback
                    // runs only after the form has closed.
                    m_tmr1000ms.Enabled = false;
                    CloseSafe();
                    BackToReciprocalResultProc();
                }
            }
        }

        private void btn_Click(object sender, System.EventArgs e)
        {
            if (bAutoMode)
            {
                return;
            }
            // Finds the button by its shown text, using the same resource lookups CreateScreen
            // used to label it.
            if (((Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK"))
            {
                this.DialogResult = DialogResult.OK;
            }
            else if (((Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnCancel"))
            {
                this.DialogResult = DialogResult.Cancel;
            }
            else if (((Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnYes"))
            {
                this.DialogResult = DialogResult.Yes;
            }
            else if (((Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnNo"))
            {
                this.DialogResult = DialogResult.No;
            }
            Close();
            SIPKeyBoard.Hide();
        }

        private void MMI_MessageBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Calls the mouse hook only when the position differs from the last event and neither
            // coordinate is -1; the position is recorded either way.
            if (e.X != nPrevX || e.Y != nPrevY)
            {
                if (e.X != -1 && e.Y != -1)
                {
                    if (MouseHandlerProc != null)
                    {
                        MouseHandlerProc();
                    }
                }
            }
            nPrevX = e.X;
            nPrevY = e.Y;
        }

        private void MMI_MessageBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyHandlerProc != null)
            {
                KeyHandlerProc();
            }
        }
        #endregion - Event handler-
    }
}
