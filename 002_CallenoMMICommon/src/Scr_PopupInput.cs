/*
 * Pops up a small input box with one to three labelled text fields. Menu actions set it up for an
 * absolute value, an incremental value, or a mass modify with from, end and modify fields; each
 * calls SetLayout and SetLocationAndSize and records the ModifyType. Up and Down cycle focus
 * through the active boxes. Return moves to the next box or, on the last active one, goes back to
 * the previous screen and raises the "ScrPopupInputModifyFinish" browser action, after which a
 * caller can read GetTxtBoxContent and GetModifyType. GotFocus handlers keep m_nCurTxtNum in step
 * with the focused box, so key navigation starts from the right place.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_PopupInput : ScreenBase
    {
        /// <summary>
        /// Kind of edit requested; the action handlers here set Type_Absolute, Type_Incremental or
        /// Type_MassModify.
        /// </summary>
        public enum ModifyType
        {
            Type_First = 0,
            Type_Second,
            Type_Third,
            Type_Absolute,
            Type_Incremental,
            Type_MassModify,
        }

        /// <summary>
        /// Direction for GotoNextTextBox: the Down key moves forward, the Up key backward.
        /// </summary>
        private enum TxtBoxMoveDir
        {
            Dir_Forward = 0,
            Dir_Backward,
        }

        private Label       m_lab_First  ;
        private Label       m_lab_Second ;
        private Label       m_lab_Third  ;
        private TextBox     m_txt_First  ;
        private TextBox     m_txt_Second ;
        private TextBox     m_txt_Third  ;

        /// <summary>
        /// Number of boxes that take part in navigation and Return handling; SetLayout caps it at
        /// 3.
        /// </summary>
        private int         m_nMax_txtNum = 1;
        /// <summary>
        /// 1-based number of the focused box, set by the GotFocus handlers and by GotoNextTextBox.
        /// </summary>
        private int         m_nCurTxtNum  = 1;
        /// <summary>
        /// Mode read back through GetModifyType; it stays Type_Absolute until an action or
        /// SetModifyType changes it.
        /// </summary>
        private ModifyType  m_ModifyType = ModifyType.Type_Absolute;

        /// <summary>
        /// Registers the menu actions; the controls are created later in On_Init.
        /// </summary>
        public Scr_PopupInput()
        {
            CreateScreen();
            AddAction("DoAbsoluteModifyValue"  , DoAbsoluteModifyValue);
            AddAction("DoIncrementalModifyValue", DoIncrementalModifyValue);
            AddAction("DoMassModifyValue"      , DoMassModifyValue);
            AddAction("GetScrPopupInput"       , GetScrPopupInput);
            AddAction("DoExitScrPopupInput"    , DoExitScrPopup_Input);
        }

        #region Override Windows Functions
        /// <summary>
        /// Builds the three label and box pairs, returning at once when isLoaded is set. All three
        /// pairs are added even when fewer are active, and positions and sizes go through
        /// Tools.ReLayout.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded) {  return ;  }

            m_lab_First  = new System.Windows.Forms.Label();
            m_lab_Second = new System.Windows.Forms.Label();
            m_lab_Third  = new System.Windows.Forms.Label();
            m_txt_First  = new System.Windows.Forms.TextBox();
            m_txt_Second = new System.Windows.Forms.TextBox();
            m_txt_Third  = new System.Windows.Forms.TextBox();

            //
            // m_lab_First
            //
            m_lab_First.Location = Tools.ReLayout.Point(8, 33);
            m_lab_First.Size = Tools.ReLayout.Size(100, 24);
            m_lab_First.Name = "lab_First";
            m_lab_First.TabIndex = 6;
            m_lab_First.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);

            //
            // m_lab_Second
            //
            m_lab_Second.Location = Tools.ReLayout.Point(8, 73);
            m_lab_Second.Size = Tools.ReLayout.Size(100, 24);
            m_lab_Second.Name = "lab_Second";
            m_lab_Second.TabIndex = 7;
            m_lab_Second.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);

            //
            // m_lab_Third
            //
            m_lab_Third.Location = Tools.ReLayout.Point(8, 113);
            m_lab_Third.Size = Tools.ReLayout.Size(100, 24);
            m_lab_Third.Name = "lab_Third";
            m_lab_Third.TabIndex = 7;
            m_lab_Third.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);

            // 
            // m_txt_First
            // 
            m_txt_First.Location = Tools.ReLayout.Point(110, 33);
            m_txt_First.Size = Tools.ReLayout.Size(180, 27);
            m_txt_First.Name = "txt_First";
            m_txt_First.TabIndex = 4;
            m_txt_First.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_txt_First.Text = "";
            // All three boxes share txt_KeyDown; each box has its own GotFocus handler that
            // records its number.
            m_txt_First.KeyDown += new KeyEventHandler(txt_KeyDown);
            m_txt_First.GotFocus += new System.EventHandler(txt_First_GotFocus);

            // 
            // m_txt_Second
            // 
            m_txt_Second.Location = Tools.ReLayout.Point(110, 73);
            m_txt_Second.Size = Tools.ReLayout.Size(180, 27);
            m_txt_Second.Name = "txt_First";
            m_txt_Second.TabIndex = 5;
            m_txt_Second.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_txt_Second.Text = "";
            m_txt_Second.KeyDown += new KeyEventHandler(txt_KeyDown);
            m_txt_Second.GotFocus += new System.EventHandler(txt_Second_GotFocus);

            // 
            // m_txt_Third
            // 
            m_txt_Third.Location = Tools.ReLayout.Point(110, 113);
            m_txt_Third.Size = Tools.ReLayout.Size(180, 27);
            m_txt_Third.Name = "txt_Third";
            m_txt_Third.TabIndex = 5;
            m_txt_Third.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_txt_Third.Text = "";
            m_txt_Third.KeyDown += new KeyEventHandler(txt_KeyDown);
            m_txt_Third.GotFocus += new System.EventHandler(txt_Third_GotFocus);

            // 
            // ScrPopupInput
            // 
            this.ClientSize = Tools.ReLayout.Size(300, 150);
            this.Controls.Add(this.m_txt_First);
            this.Controls.Add(this.m_txt_Second);
            this.Controls.Add(this.m_txt_Third);
            this.Controls.Add(this.m_lab_First);
            this.Controls.Add(this.m_lab_Second);
            this.Controls.Add(this.m_lab_Third);
        }

        public override void SetChildFocus()
        {
            m_txt_First.Focus();
        }
        #endregion
        
        /// <summary>
        /// Sets labels, default texts and the title. nNum above 3 is capped at 3, and it only
        /// limits navigation: all three boxes still receive their text.
        /// </summary>
        public void SetLayout(int nNum, string szLFirst, string szLSecond, string szLThird,
                                     string szTitle,
                                     string szDefault1, string szDefault2, string szDefault3)
        {
            // Loads the screen when isLoaded is false, before any of the controls are written.
            if (!isLoaded) {  LoadScreen() ;  }

            m_nMax_txtNum = nNum < 3 ? nNum : 3;
 
            m_lab_First .Text = szLFirst  ;
            m_lab_Second.Text = szLSecond ;
            m_lab_Third .Text = szLThird  ;
            m_txt_First .Text = szDefault1;
            m_txt_Second.Text = szDefault2;
            m_txt_Third .Text = szDefault3;

            PutTitleString(szTitle);
            this.Text = szTitle;
        }

        /// <summary>
        /// Size and position both go through Tools.ReLayout, so callers pass layout values such as
        /// the 300 by 70 used for single-field input.
        /// </summary>
        public void SetLocationAndSize(Point NewLocation, Size NewSize)
        {
            Size = Tools.ReLayout.Size(NewSize.Width, NewSize.Height);
            Location = Tools.ReLayout.Point(NewLocation.X, NewLocation.Y);
        }

        public ModifyType GetModifyType()
        {
            return m_ModifyType;
        }

        public void SetModifyType(ModifyType type)
        {
            m_ModifyType = type;
        }


        /// <summary>
        /// Returns the text of box 1, 2 or 3; any other number gives an empty string. Like
        /// SetLayout, it loads the screen first if needed.
        /// </summary>
        public string GetTxtBoxContent(int nNum)
        {
            if (!isLoaded) {  LoadScreen() ;  }

            string strContent = "";

            switch (nNum)
            {
                case 1:
                    strContent = m_txt_First.Text;
                    break;
                case 2:
                    strContent = m_txt_Second.Text;
                    break;
                case 3:
                    strContent = m_txt_Third.Text;
                    break;
                default:
                    break;
            }
           
            return strContent;
        }
        #region User comman functions
        private void CreateScreen()
        {
            // 
            // Scr_PopupInput
            //
            this.CloseButtonVisible = false;
            this.Name = "Scr_Input";          
        }
        private void txt_Third_GotFocus(object sender, EventArgs e)
        {
            m_nCurTxtNum = 3;
        }

        private void txt_Second_GotFocus(object sender, EventArgs e)
        {
            m_nCurTxtNum = 2;
        }

        private void txt_First_GotFocus(object sender, EventArgs e)
        {
            m_nCurTxtNum = 1;
        }

        /// <summary>
        /// Handles Down, Up and Return in every box; other keys are left to the text box.
        /// </summary>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Forward);
            }
            else if (e.KeyCode == Keys.Up)
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Backward);
            }
            else if (e.KeyCode == Keys.Return)
            {
                OnTxtReturnHappen();
            }
        }

        private void GotoNextTextBox(TxtBoxMoveDir dir)
        {
            if (dir == TxtBoxMoveDir.Dir_Forward)
            {
                // Forward wrap: with 3 active boxes focus goes 1→2→3→1; with 1 active box it stays
                // at 1.
                m_nCurTxtNum = (m_nCurTxtNum % m_nMax_txtNum) + 1; 
            }
            else
            {
               // Backward wrap: from box 1 it goes to the last active box, e.g. 1→3 when three are
               // active.
               m_nCurTxtNum--;
               if (m_nCurTxtNum == 0)
               {
                   m_nCurTxtNum = m_nMax_txtNum;
               }
            }

            // Focusing a box also fires its GotFocus handler, which sets m_nCurTxtNum to the same
            // number.
            switch (m_nCurTxtNum)
            {
                case 1:
                    m_txt_First.Focus();
                    break;
                case 2:
                    m_txt_Second.Focus();
                    break;
                case 3:
                    m_txt_Third.Focus();
                    break;
            }
        }

        /// <summary>
        /// The remainder is 0 when the focused box number is a multiple of the active count, which
        /// for boxes 1 to max means the last one. With 3 boxes, Return on box 3 finishes and Return
        /// on box 1 or 2 moves on; with 1 box, Return always finishes.
        /// </summary>
        private void OnTxtReturnHappen()
        {
            int nRevNumber = (m_nCurTxtNum % m_nMax_txtNum);

            if (nRevNumber == 0)
            {
                txt_KeyInFinish();
            }
            else
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Forward);
            }
        }

        /// <summary>
        /// Goes back to the previous screen first, then raises the finish action that tells the
        /// caller the values are ready.
        /// </summary>
        private  void txt_KeyInFinish()
        {
            RaiseBackPreScreen();
            RaiseBrowserAction(this, new ActionEventArgs("ScrPopupInputModifyFinish"));
        }

        #endregion
        #region Action Dictionay's functions
        /// <summary>
        /// One field labelled with the "New" text in a 300 by 70 popup, with empty default text.
        /// </summary>
        private void DoAbsoluteModifyValue(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
            SetLayout(1, ResMap.Lookup("MMI::Scr_Input::New"), "", "", ResMap.Lookup("MMI::Scr_Input_Absolute"),
                      "", "", "");
            SetLocationAndSize(new Point(250, 200), new Size(300, 70));
            m_ModifyType = ModifyType.Type_Absolute;
        }

        private void DoIncrementalModifyValue(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
            SetLayout(1, ResMap.Lookup("MMI::Scr_Input::Modify"), "", "", ResMap.Lookup("MMI::Scr_Input_Incremental"),
                      "", "", "");
            SetLocationAndSize(new Point(250, 200), new Size(300, 70));
            m_ModifyType = ModifyType.Type_Incremental;
        }

        /// <summary>
        /// Three fields (from, end, modify) in a taller 300 by 150 popup. The null defaults leave
        /// the boxes empty, because a WinForms TextBox turns a null Text into an empty string.
        /// </summary>
        private void DoMassModifyValue(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
            SetLayout(3, ResMap.Lookup("MMI::Scr_Input::From"), ResMap.Lookup("MMI::Scr_Input::End"), ResMap.Lookup("MMI::Scr_Input::Modify"), ResMap.Lookup("MMI::Scr_Input_Mass"),
                      null, null, null);
            SetLocationAndSize(new Point(250, 160), new Size(300, 150));
            m_ModifyType = ModifyType.Type_MassModify;
        }

        /// <summary>
        /// Only raises "ReturnScrPopupInput" for another screen to handle; nothing in this screen
        /// changes.
        /// </summary>
        private void GetScrPopupInput(object sender, System.EventArgs e)
        {            
            RaiseBrowserAction(this, new ActionEventArgs("ReturnScrPopupInput"));
        }

        /// <summary>
        /// Leaves without raising the finish action and hides the on-screen keyboard.
        /// </summary>
        private void DoExitScrPopup_Input(object sender, System.EventArgs e)
        {
            RaiseBackPreScreen();
            SIPKeyBoard.Hide();
        }
        #endregion
    }
}
