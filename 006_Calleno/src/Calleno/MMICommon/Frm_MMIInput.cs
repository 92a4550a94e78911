/*
 * Shows a small input dialog with a prompt, one text box and OK/Cancel buttons, and reports the
 * outcome through DialogResult and InputValue. The constructor must run InitializeComponent before
 * CreateScreen, because CreateScreen builds every control and overrides the client size. OK or
 * Cancel can be chosen by clicking, or by releasing Enter/F1 or Escape/F2. A key release counts
 * only when more than 500 ms have passed since the reference tick and the key-down was also seen
 * by one of the form's controls.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
	public class Frm_MMIInput : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label      m_labPrompt;
		private System.Windows.Forms.Button     m_btnOk;
		private System.Windows.Forms.Button     m_btnCancel;
        private System.Windows.Forms.TextBox    m_txtInputValue;
        /// <summary>
        /// Reference tick for the 500 ms key-up guard; it is taken in CreateScreen and can be
        /// replaced through ActionArriveTimeTick.
        /// </summary>
        private int                             m_nActionArriveTimeTick;
        /// <summary>
        /// Set by any key-down on the text box or buttons, so a key pressed somewhere else and
        /// released here does not close the form.
        /// </summary>
        private bool m_bkeyDownOnly = false;

		public Frm_MMIInput()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must follow InitializeComponent, since CreateScreen replaces the 292x273 client size
			// with 292x123 and adds the controls.
			this.CreateScreen() ;
		}
        public int ActionArriveTimeTick
        {
            set { m_nActionArriveTimeTick = value; }
        }

		public void SetLayout ( string szPrompt, string szTitle, string szDefault, int nX, int nY )
		{
			m_labPrompt.Text = szPrompt ;
			m_txtInputValue.Text = szDefault ;
			this.Text = szTitle ;
			this.Location = new Point(nX, nY) ;
		}

		public string InputValue
		{
			get
			{
				return m_txtInputValue.Text ;
			}
			set
			{
                m_txtInputValue.Text = value;
			}
		}

		public char SetPasswordChar ( char PChar )
		{
			char ReturnChar;
            // Returns the previous masking character so the caller can restore it later; '\0'
            // leaves the text unmasked.
            ReturnChar = m_txtInputValue.PasswordChar;
            m_txtInputValue.PasswordChar = PChar;
			return ReturnChar;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.ClientSize = new Size(292, 273);
			this.Text = "Title" ;
			this.MaximizeBox     = false ;        //No Max button
			this.MinimizeBox     = false ;        //No Min button
		}
		#endregion


        private void CreateScreen ()
		{
			// Clearing the sign bit keeps the tick non-negative; btn_KeyUp applies the same mask
			// before subtracting.
			m_nActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
			m_labPrompt      = new Label();
			m_txtInputValue    = new TextBox();
			m_btnOk			= new Button();
			m_btnCancel		= new Button();

			//*******************************
			// m_labPrompt
			//*******************************
			m_labPrompt.Location = new Point(16, 8);
			m_labPrompt.Size = new Size(260, 24);
			m_labPrompt.Font = new Font("Times New Roman", 12, FontStyle.Regular);
			m_labPrompt.Text = "Prompt" ;
			//*******************************
			// m_txtInputValue
			//*******************************
			m_txtInputValue.Location = new Point(16, 48);
			m_txtInputValue.Size = new Size(260, 27);
			m_txtInputValue.Font = new Font("Times New Roman", 12, FontStyle.Regular);
			m_txtInputValue.Text = "";
            m_txtInputValue.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_txtInputValue.KeyUp += new KeyEventHandler(btn_KeyUp);
			//*******************************
			// m_btnOk
			//*****************************
			m_btnOk.Location = new Point(140, 90);
			m_btnOk.Size = new Size(60, 27);
			m_btnOk.Text = "OK";
			// Both buttons share btn_Click, which tells them apart only by their Text, so renaming
			// "OK" or "Cancel" changes the result.
			m_btnOk.Click += new EventHandler ( this.btn_Click );
            m_btnOk.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btnOk.KeyUp += new KeyEventHandler(btn_KeyUp);
			//*******************************
			// m_btnCancel
			//*****************************
			m_btnCancel.Location = new Point(216, 90);
			m_btnCancel.Size = new Size(60, 27);
			m_btnCancel.Text = "Cancel";
			m_btnCancel.Click += new EventHandler ( this.btn_Click );
            m_btnCancel.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btnCancel.KeyUp += new KeyEventHandler(btn_KeyUp);

			//*******************************
			// Form
			//*******************************
			this.ClientSize = new Size ( 292, 123 );
			this.Location = new Point ( 150, 150 );

			this.Controls.Add ( this.m_txtInputValue ) ;
			this.Controls.Add ( this.m_btnCancel ) ;
			this.Controls.Add ( this.m_btnOk ) ;
			this.Controls.Add ( this.m_labPrompt ) ;

			this.Load += new EventHandler( this.MMI_Input_Load ) ;
		}

		private  void MMI_Input_Load(object sender, EventArgs e)
		{
			// Resets the result on load so a value left from an earlier showing of this instance
			// does not carry over.
			this.DialogResult = DialogResult.None ;
		}

        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            m_bkeyDownOnly = true;
        }

        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            // Example: with a reference of 1000, a key-up at tick 1400 gives 400 and is ignored,
            // while one at 1600 gives 600 and is handled. A difference that comes out negative
            // also falls inside the guard.
            int nElapseTimeTick = ((Environment.TickCount & Int32.MaxValue) - m_nActionArriveTimeTick);
            if (nElapseTimeTick <= 500)
            {
                return;
            }
            if (m_bkeyDownOnly == true)
            {
                if ((e.KeyCode == Keys.Escape) || (e.KeyCode == Keys.F2))
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
                else if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.F1))
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            // Cleared after any key-up that passes the time guard, whether or not the key is
            // mapped; a key-up inside the guard returns earlier and leaves the flag set.
            m_bkeyDownOnly = false;
        }

		private  void btn_Click(object sender, EventArgs e)
		{
			// Any other button text leaves DialogResult unchanged, but the form is still closed.
			if (((Button) sender).Text == "OK")
				this.DialogResult = DialogResult.OK ;
			else
			if (((Button) sender).Text == "Cancel")
				this.DialogResult = DialogResult.Cancel
					;
		
			this.Close();
		}
		private  void m_btnKeypad_Click(object sender, EventArgs e)
		{
			string RCBT ;
			RCBT = ((Button) sender).Text ;
			if (RCBT == "<-")
			{
				try
				{
					m_txtInputValue.Text = m_txtInputValue.Text.Substring(0, m_txtInputValue.Text.Length-1) ;
					m_txtInputValue.SelectionStart = m_txtInputValue.Text.Length ;
				}
				catch
				{}
			}
			else
			{
				try
				{
					m_txtInputValue.Text = m_txtInputValue.Text + RCBT ;
					m_txtInputValue.SelectionStart = m_txtInputValue.Text.Length ;
				}
				catch
				{}
			}

			m_txtInputValue.Focus() ;

		}
	}
}
