/*
 * Provides a small input dialog with a prompt, one text box and OK and Cancel buttons. It also
 * provides DllActionParameter, a holder that bundles a screen, its browser extension, the focused
 * component name and new and old input strings. A caller sets the prompt, title, default text and
 * position with SetLayout, can mask the input with SetPasswordChar, and reads InputValue once the
 * dialog closes with a DialogResult. The result comes from either the buttons or key releases, and
 * key releases within 500 ms of ActionArriveTimeTick are ignored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Frm_MMIInput : System.Windows.Forms.Form
    {
        System.Windows.Forms.Label m_labPrompt;
        System.Windows.Forms.TextBox m_txtInputValue;
        System.Windows.Forms.Button m_btnOk;
        System.Windows.Forms.Button m_btnCancel;
        /// <summary>
        /// Holds a tick count, masked to be non-negative, against which key releases are timed. It
        /// is set at construction and can be overwritten through ActionArriveTimeTick.
        /// </summary>
        int m_nActionArriveTimeTick;
        /// <summary>
        /// This is true only between a key-down and the following key-up inside this form, so a
        /// release whose press happened elsewhere is ignored.
        /// </summary>
        bool m_bkeyDownOnly;
        public Frm_MMIInput()
        {
            InitializeComponent();            
            CreateScreen();
        }

        public int ActionArriveTimeTick
        {
            set { m_nActionArriveTimeTick = value; }
        }

        /// <summary>
        /// Focus moves to the text box after the fields are set, so typing starts there.
        /// </summary>
        public void SetLayout(string szPrompt, string szTitle, string szDefault, int nX, int nY)
        {
            m_labPrompt.Text = szPrompt;
            m_txtInputValue.Text = szDefault;
            this.Text = szTitle;
            Location = new System.Drawing.Point(nX, nY);
            m_txtInputValue.Focus();
        }

        public string InputValue
        {
            get 
            {
                return m_txtInputValue.Text;
            }
            set 
            {
                m_txtInputValue.Text = value;
            }
        }

        /// <summary>
        /// If set any value to this function, the PWD mode will be on
        /// PWD mode is for the input sensitive value, ex: password
        /// </summary>
        public char SetPasswordChar(char PChar)
        {
            // The previous mask character is returned so the caller can restore it. Passing '\0'
            // turns masking off, as TextBox treats that character.
            char lOldChar = m_txtInputValue.PasswordChar;
            m_txtInputValue.PasswordChar = PChar;
            return lOldChar;
        }      
        
        #region private function
        
        /// <summary>
        /// Sets basic form properties. The client size set here is replaced by the scaled size in
        /// CreateScreen, which runs afterwards.
        /// </summary>
        private void InitializeComponent()
        {		
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Text = "Title";
            MaximizeBox = false;
            MinimizeBox = false;
        }

        private void CreateScreen()
        {
            // Masking with 0x7FFFFFFF clears the sign bit of Environment.TickCount, so the stored
            // time is never negative.
            m_nActionArriveTimeTick = System.Environment.TickCount & 0x7FFFFFFF;
            m_labPrompt     = new System.Windows.Forms.Label	();
            m_txtInputValue = new System.Windows.Forms.TextBox	();
            m_btnOk     = new System.Windows.Forms.Button   	();
            m_btnCancel = new System.Windows.Forms.Button	();

            
            //Prompt
            m_labPrompt.Location = ReLayout.Point(16, 8);
            m_labPrompt.Size = ReLayout.Size(260, 24);
            m_labPrompt.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_labPrompt.Text = "Prompt";
            
            //InputValue
            m_txtInputValue.Location = ReLayout.Point(16, 48);
            m_txtInputValue.Size = ReLayout.Size(260, 27);
            m_txtInputValue.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_txtInputValue.Text = "";
            // The text box and both buttons share the same key handlers, so Enter or Escape works
            // whichever control has focus.
            m_txtInputValue.KeyDown += new System.Windows.Forms.KeyEventHandler(btn_KeyDown);
            m_txtInputValue.KeyUp += new KeyEventHandler(btn_KeyUp);
            
            //OK
            m_btnOk.Location = ReLayout.Point(140, 90);
            m_btnOk.Size = ReLayout.Size(60, 27);
            m_btnOk.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_btnOk.Text = ResMap.Lookup("MMI::Common::BtnOK");
            m_btnOk.Click += new System.EventHandler(btn_Click);
            m_btnOk.KeyDown += new System.Windows.Forms.KeyEventHandler(btn_KeyDown);
            m_btnOk.KeyUp += new KeyEventHandler(btn_KeyUp);
            
            //Cancel
            m_btnCancel.Location = ReLayout.Point(216, 90);
            m_btnCancel.Size = ReLayout.Size(60, 27);
            m_btnCancel.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_btnCancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            m_btnCancel.Click += new System.EventHandler(btn_Click);
            m_btnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(btn_KeyDown);
            m_btnCancel.KeyUp += new KeyEventHandler(btn_KeyUp);
            
            // Positions and sizes pass through ReLayout, so the dialog scales with the screen
            // layout.
            this.ClientSize = ReLayout.Size(292, 123);
            this.Location = ReLayout.Point(150, 150);
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_btnOk);
            this.Controls.Add(m_txtInputValue);
            this.Controls.Add(m_labPrompt);
            this.GotFocus += new System.EventHandler(this.MMI_Input_GotFocus);
            this.Load += new System.EventHandler(MMI_Input_Load);
         
        }

        private void MMI_Input_Load (object sender, System.EventArgs e)
        {
            // The result is reset on each load, so a value left over from an earlier use does not
            // count as an answer.
            DialogResult = DialogResult.None;
        }

        private void MMI_Input_GotFocus(object sender, System.EventArgs e)
        {
            m_txtInputValue.Focus();
        }

        void btn_KeyDown(object sender, KeyEventArgs e) 
        {
            m_bkeyDownOnly = true;
        }

        void btn_KeyUp(object sender, KeyEventArgs e) 
        {
            // This is the time elapsed since the arrival tick. If the masked counter wraps between
            // the two readings, the difference goes negative and the release is also discarded.
            int lElapesdTimeTick = (System.Environment.TickCount & 0x7FFFFFFF) - m_nActionArriveTimeTick;
            if (lElapesdTimeTick <= 500)//discard
            {
                return;
            }
            // F1 or Enter accepts and F2 or Escape cancels. Other keys only clear the key-down
            // flag.
            if (m_bkeyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.F1:
                    case Keys.Enter:
                        DialogResult = DialogResult.OK;
                        this.Close();
                        break;
                    case Keys.F2:
                    case Keys.Escape:
                        DialogResult = DialogResult.Cancel;
                        this.Close();
                        break;
                    default:
                        break;
                }
            }
            m_bkeyDownOnly = false;            
        }

        private void btn_Click(object sender, EventArgs e) 
        {
            // The clicked button is identified by comparing its caption with the localized texts.
            // If no caption matches, DialogResult is left as it is and the form still closes.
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
            string strTmp = ((Button)sender).Text;
            if (strTmp == "<-") 
            {
                try 
                {
                    // On empty text, Substring throws and the empty catch leaves the text
                    // unchanged.
                    m_txtInputValue.Text = m_txtInputValue.Text.Substring(0, m_txtInputValue.Text.Length - 1);
                    m_txtInputValue.SelectionStart = m_txtInputValue.Text.Length;
                } 
                catch 
                {
                }
            } 
            else 
            {
                try 
                {
                    
                    // Any other caption is appended to the text, and the caret is moved to the
                    // end.
                    m_txtInputValue.Text += strTmp;
                    m_txtInputValue.SelectionStart = m_txtInputValue.Text.Length;
                } 
                catch 
                {
                }
            }
            m_txtInputValue.Focus();
        }

        #endregion
    }

    /// <summary>
    /// A read-only bundle of the values an action receives: the screen, its browser extension, the
    /// focused component name, and the new and old input strings.
    /// </summary>
    public class DllActionParameter
    {
        public ScreenBase Screen
        {
            get { return m_scr ; }
        }
        public OB_Extension Scr_Browser
        {
            get { return m_obe; }
        }
        public String FocusName
        {
            get { return m_szFocusName; }
        }
        public String InputString
        {
            get { return m_szInputString; }
        }
        public String OldInputString
        {
            get { return m_szOldInputString; }
        }
        public DllActionParameter(ScreenBase _screen, OB_Extension _scr_browser, String _focusname, String _inputstring,  String _oldinputstring )
        {
            m_scr = _screen;
            m_obe = _scr_browser;
            m_szFocusName = _focusname;
            m_szInputString = _inputstring;
            m_szOldInputString = _oldinputstring;
        }
        /// <summary>
        /// This constructor leaves the browser, the focus name and both input strings null.
        /// </summary>
        public DllActionParameter(ScreenBase _screen)
        {
            m_scr = _screen;
        }

        private ScreenBase m_scr = null;
        private OB_Extension m_obe = null;
        private String m_szFocusName = null;
        private String m_szInputString = null;
        private String m_szOldInputString = null;



    }

}
