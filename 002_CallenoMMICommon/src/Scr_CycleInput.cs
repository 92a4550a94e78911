/*
 * Shows a canned-cycle entry form in an OCBrowser page, pre-filled from the current program block,
 * and turns the entered values into G-code block text sent out through DoInputOk. ShowCycleInput
 * looks up the cycle and parses each macro address's value out of the block into m_ArguValue. It
 * then loads the cycle's page and copies those values into its fields. While editing, the X/U, Y/V
 * and Z/W flags track which absolute and incremental fields hold input, so paired entries draw a
 * warning. On the confirm action, field text is copied back into m_ArguValue and checked once
 * more, and InputOk assembles the block, using different layouts for some lathe cycle files.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;


namespace Calleno.MMICommon
{
    /// <summary>
    /// How the editor puts a chosen cycle into the program: as a new line below the current one,
    /// or in place of the current line.
    /// </summary>
    public enum CycleInputType
    {
        Insert,
        Modify
    }

    /// <summary>
    /// On_Init must run before ShowCycleInput, On_Show and the input handlers, since they use the
    /// browser On_Init creates.
    /// </summary>
    public class Scr_CycleInput : ScreenBase
    {
        /// <summary>
        /// Raised by InputOk with the finished block text: one or two lines, each ended by ';'.
        /// </summary>
        public event DoInputOkEventHandler DoInputOk;
        public delegate void DoInputOkEventHandler(object sender, string BlockString);

        /// <summary>
        /// Text of the current program block passed to ShowCycleInput; FillInitVal parses each
        /// argument value out of it.
        /// </summary>
        string m_szArgument="";
        /// <summary>
        /// Indexed in step with m_GValue.ArguAddr, so entry i belongs to address i; first parsed
        /// from the block, later overwritten with field text by StoreInputValue.
        /// </summary>
        List<string> m_ArguValue = new List<string>();
        /// <summary>
        /// Name of the component that last took focus; CheckInputValue tests only this field when
        /// deciding whether to clear an axis flag.
        /// </summary>
        string m_szInputField ="";

        public Scr_CycleInput()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // The isLoaded guard keeps a repeat call from adding a second browser and duplicate
            // event handlers.
            if (isLoaded) return;

            m_ocbCycleInput = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbCycleInput);
            m_ocbCycleInput.HStretch = ReLayout.HStretch;
            m_ocbCycleInput.VStretch = ReLayout.VStretch;
            m_ocbCycleInput.Location = ReLayout.Point(0, 0);
            m_ocbCycleInput.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbCycleInput.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;

            // Hint changes are forwarded to the host, edit requests mark axis fields as used, and
            // focus changes record the active field.
            m_ocbCycleInput.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_CycleInput_OnHintChanged);
            m_ocbCycleInput.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_CycleInput_OnRequestEdit);
            m_ocbCycleInput.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_CycleInput_OnFocusChanged);

            m_ocbCycleInput.ForeColor = System.Drawing.Color.Blue;
            // Refresh stays off until On_Show, and On_Hide turns it off again.
            m_ocbCycleInput.RefreshEnabled = false;

            this.ClientSize = ReLayout.Size(724, 410);
        }

        void OCB_CycleInput_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Only these six axis fields are tracked; a request to edit one marks that axis letter
            // as holding input, which CheckInputValue compares with its paired field.
            switch (e.ComponentName)
            {
                case "Inp_Abs_X":
                    m_isXInput = true;
                    break;
                case "Inp_Inc_U":
                    m_isUInput = true;
                    break;
                case "Inp_Abs_Y":
                    m_isYInput = true;
                    break;
                case "Inp_Inc_V":
                    m_isVInput = true;
                    break;
                case "Inp_Abs_Z":
                    m_isZInput = true;
                    break;
                case "Inp_Inc_W":
                    m_isWInput = true;
                    break;
            }
        }

        void OCB_CycleInput_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // CheckInputValue reads this name to know which field's emptiness to test.
            m_szInputField = e.ComponentName;
        }

        void OCB_CycleInput_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(this.m_ocbCycleInput.HintLine));
        }


        OCBrowser m_ocbCycleInput;

        /// <summary>
        /// Each flag is true while its Inp_Abs_* or Inp_Inc_* field holds or is being given a
        /// value; set on edit requests and by ResetInputHistory, cleared by CheckInputValue when
        /// the focused field is empty.
        /// </summary>
        bool m_isXInput;
        bool m_isUInput;
        bool m_isYInput;
        bool m_isVInput;
        bool m_isZInput;
        bool m_isWInput;

        /// <summary>
        /// Definition of the cycle on screen: its code text, page file and list of input names with
        /// their macro addresses.
        /// </summary>
        CanCycleUtil.CycleInfo m_GValue;

        public override void On_Show()
        {
            this.PutTitleString(ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            m_ocbCycleInput.RefreshEnabled = true;
            m_ocbCycleInput.Focus();

            // The on-screen keyboard is placed at this screen's left edge, just below its bottom.
            SIPKeyBoard.Show(this.Left, this.Top + this.Height);
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbCycleInput.RefreshEnabled = false;

            SIPKeyBoard.Hide();
        }

        public override void SetChildFocus()
        {
            m_ocbCycleInput.Focus();
        }

        private void FillValToInput()
        {
            // Relies on m_ArguValue holding an entry per address, which FillInitVal provides by
            // adding exactly one for each.
            for (int i = 0; i < m_GValue.ArguAddr.Count; ++i)
            {
                m_ocbCycleInput.ComponentProperty[m_GValue.ArguAddr[i].InputName + ".Value"] = "";//先清空
                m_ocbCycleInput.ComponentProperty[m_GValue.ArguAddr[i].InputName + ".Value"] = m_ArguValue[i];//填值
            }
        }

        /// <summary>
        /// Returns the numeric text after macroAddr in arg, or "" when arg is empty or the address
        /// is absent. Example: arg "G90X10.5Z-3" with macroAddr "X" finds "X" at 3, takes "10.5Z-3"
        /// and keeps digits, '-' and '.' up to 'Z', returning "10.5".
        /// </summary>
        string GetMacroValue(string arg, string macroAddr)
        {
            string result = "";
            string temp = "";

            if (arg.Length == 0)//不是Macro值
                return "";

            int index=0;

            // For an address ending in a digit, the search requires a following "=", so an address
            // such as "P1" does not match inside "P10".
            if (Utility.isNumber(macroAddr.Substring(macroAddr.Length - 1, 1)))//MacroAddr包含等號
            {
                index = arg.IndexOf(macroAddr + "=");

            }
            else
            {
                index = arg.IndexOf(macroAddr);
            }

            if (index < 0)
                return "";

            // The bounds check keeps Substring from reading past the end when the address is the
            // last text in arg; the result is then "" and "" is returned.
            if (index + macroAddr.Length < arg.Length && arg.Substring(index + macroAddr.Length, 1) == "=")
            {
                result = arg.Substring(index + macroAddr.Length + 1);
            }
            else
            {
                result = arg.Substring(index + macroAddr.Length);
            }

            char[] arr = result.Trim().ToCharArray();
           
            for (int i = 0; i < arr.Length; ++i)
            {
                // ASCII 48 to 57 are the characters '0' to '9'.
                if ((arr[i] >= 48 && arr[i] <= 57) || arr[i] == '-' || arr[i] == '.')
                {
                    temp += arr[i];
                }
                else if (arr[i] == '=')
                {
                    // An '=' inside the number means this match was the start of a longer name
                    // with its own value, so the search restarts on the remainder. Example: arg
                    // "P1=3P7" with macroAddr "P" first gives "1=3P7"; the scan hits '=' after
                    // "1", and the call on "1=3P7" finds "P7" and returns "7".
                    return GetMacroValue(result, macroAddr);
                }
                else
                    break;
            }
            // Holds "" when the text after the address starts with anything other than a digit,
            // '-' or '.'.
            return temp;
        }

        /// <summary>
        /// //Gcode參數代入畫面相對應輸入欄位
        /// </summary>
        private void FillInitVal()
        {
            //集合至目前為止，定義的MacroAddr及Name
            CanCycleUtil.InputInfo IAddr;
            List<CanCycleUtil.InputInfo> AddrList = m_GValue.ArguAddr;

            //集合目前程式段的Macro & 值
            string BlockStr = m_szArgument.Replace(" ", "");
            string val = "";

            // Spaces were removed from the block first, so a space inside a value does not end
            // GetMacroValue's scan early.
            for (int i = 0; i < AddrList.Count; ++i)//比對兩個集合
            {
                val = "";
                IAddr = AddrList[i];
                val = GetMacroValue(BlockStr, IAddr.MacroAddr);
                // One entry per address, "" when absent, so index i still matches AddrList[i].
                m_ArguValue.Add(val);

            }
        }

        /// <summary>
        /// 判斷是否該額外增加等號
        /// </summary>
        /// <param name="MacroAddr"></param>
        /// <returns></returns>
        private bool IsExtMacroAddr(string MacroAddr)
        {
            // Example: "AB" gets "=" appended in InputOk and prints as "AB=5", while one-character
            // addresses such as "X" and comma-led ones such as ",C" print with no "=".
            if (MacroAddr.Length < 2)
                return false;

            if (MacroAddr.StartsWith(","))
                return false;
            else
                return true;
        }

        #region CheckInputFieldVal
        /// <summary>
        /// Output限制同字母且不同符號者為空值
        /// </summary>
        private void CheckInputValue()
        {
            // A flag drops only when the focused field is empty; other fields keep their flags
            // until focused and emptied.
            if (m_ocbCycleInput.ComponentProperty[m_szInputField + ".Value"] == "")
            {
                switch (m_szInputField)
                {
                    case "Inp_Abs_X":
                        m_isXInput = false;
                        break;
                    case "Inp_Inc_U":
                        m_isUInput = false;
                        break;
                    case "Inp_Abs_Y":
                        m_isYInput = false;
                        break;
                    case "Inp_Inc_V":
                        m_isVInput = false;
                        break;
                    case "Inp_Abs_Z":
                        m_isZInput = false;
                        break;
                    case "Inp_Inc_W":
                        m_isWInput = false;
                        break;
                }
            }

            // Each conflicting pair shows its own message, and StoreInputValue still stores the
            // values afterward.
            if (m_isXInput && m_isUInput)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_X_U"),
                                ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
            if (m_isYInput && m_isVInput)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_Y_V"),
                                ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
            if (m_isZInput && m_isWInput)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_Z_W"),
                                ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
        }
        #endregion

        #region OuputInfoDescrip
        /// <summary>
        /// 重新載入時同軸內容值要刷掉
        /// </summary>
        private void ResetInputHistory()
        {
            // Each flag is rebuilt from what its field holds right after the page is filled, so
            // flags from a previous cycle do not carry over.
            if (m_ocbCycleInput.ComponentProperty["Inp_Abs_X.Value"] == "")
                m_isXInput = false;
            else
                m_isXInput = true;

            if (m_ocbCycleInput.ComponentProperty["Inp_Inc_U.Value"] == "")
                m_isUInput = false;
            else
                m_isUInput = true;

            if (m_ocbCycleInput.ComponentProperty["Inp_Abs_Y.Value"] == "")
                m_isYInput = false;
            else
                m_isYInput = true;

            if (m_ocbCycleInput.ComponentProperty["Inp_Inc_V.Value"] == "")
                m_isVInput = false;
            else
                m_isVInput = true;

            if (m_ocbCycleInput.ComponentProperty["Inp_Abs_Z.Value"] == "")
                m_isZInput = false;
            else
                m_isZInput = true;

            if (m_ocbCycleInput.ComponentProperty["Inp_Inc_W.Value"] == "")
                m_isWInput = false;
            else
                m_isWInput = true;
        }
        /// <summary>
        /// 確認所有輸入欄位可送串答案
        /// </summary>
        private void FinalCheck()
        {
            // This only shows a message; ProcessAction calls InputOk next either way.
            if ((m_isXInput && m_isUInput) || (m_isZInput && m_isWInput) || (m_isYInput && m_isVInput))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_XU_YV_ZW"),
                                ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
        }
        #endregion

        /// <summary>
        /// Builds the block text from m_ArguValue and the cycle definition, raises DoInputOk with
        /// it and returns it; addresses with empty values are left out.
        /// </summary>
        private string InputOk()
        {
            List<CanCycleUtil.InputInfo> AddrList;
            CanCycleUtil.InputInfo IAddr;
            string BlockWithPara;

            string BlockStr = "";
            string BlockPara = "";

            string BlockPara2 = "";
            string BlockPara3 = "";

            string BlockHead = "";


            AddrList = m_GValue.ArguAddr;

            BlockStr = m_GValue.CycleCodeValue;
            string szFileName = System.IO.Path.GetFileName(m_GValue.CycleFileName);


            for (int i = 0; i < AddrList.Count; ++i)
            {
                IAddr = AddrList[i];

                // Multi-character addresses not starting with ',' get "=" appended, so values
                // print as "AB=5".
                if (IsExtMacroAddr(IAddr.MacroAddr))
                    IAddr.MacroAddr = IAddr.MacroAddr + "=";

                string voir = "";
                voir = m_ArguValue[i];
                if (voir.Length != 0)
                {
                    if (IAddr.MacroAddr == "N")
                    {
                        // The N address becomes a sequence-number prefix padded to four digits:
                        // "12" becomes "N0012".
                        voir = voir.PadLeft(4, '0');
                        BlockHead = IAddr.MacroAddr + voir;
                    }
                    else if (Machine.isMill || Machine.isGG || Machine.isEHMC)
                    {
                        // On these machine types, each address other than N goes onto the single
                        // parameter line in list order.
                        BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                    }
                    else//車床
                    {
                        //自定義GCode格式
                        
                        switch (szFileName)
                        {
                            // For the tool change, the value is appended straight onto the cycle
                            // code with no letter or space.
                            case "T.xml"://換刀
                                BlockStr += voir;
                                break;
                            case "G73.xml"://G73錐度車削
                                // Cycles with a two-line layout move some addresses onto the first
                                // line under other letters (here D as U and E as R); the rest go
                                // onto the second line.
                                if (IAddr.MacroAddr == "D")
                                    BlockPara2 += " " + "U" + voir;
                                else if (IAddr.MacroAddr == "E")
                                    BlockPara2 += " " + "R" + voir;
                                else
                                    BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                                break;
                            case "G74.xml"://G74正面車削粗車
                                if (IAddr.MacroAddr == "D")
                                    BlockPara2 += " " + "W" + voir;
                                else if (IAddr.MacroAddr == "E")
                                    BlockPara2 += " " + "R" + voir;
                                else
                                    BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                                break;
                            case "G75.xml"://G75側面車削粗車
                                if (IAddr.MacroAddr == "I")
                                    BlockPara2 += " " + "U" + voir;
                                else if (IAddr.MacroAddr == "K")
                                    BlockPara2 += " " + "W" + voir;
                                else if (IAddr.MacroAddr == "D")
                                    BlockPara2 += " " + "R" + voir;
                                else
                                    BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                                break;
                            case "G76.xml"://G76複合型螺紋粗車
                            case "G77.xml":
                                if (IAddr.MacroAddr == "E")
                                    BlockPara2 += " " + "R" + voir;
                                else
                                    BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                                break;
                            case "G78.xml"://G78螺紋循環
                                if (IAddr.MacroAddr == "K")
                                    BlockPara2 += " " + "P" + voir;
                                else if (IAddr.MacroAddr == "C" || IAddr.MacroAddr == "A")
                                    BlockPara2 += " " + voir;
                                else if (IAddr.MacroAddr == "D")
                                    BlockPara2 += " " + "Q" + voir;
                                else if (IAddr.MacroAddr == "B")
                                    BlockPara2 += " " + "R" + voir;
                                else
                                    BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                                break;
                            default://G90端面車削循環,其他
                                BlockPara3 = BlockPara3 + " " + IAddr.MacroAddr + voir;
                                break;
                        }
                    }
                }
            }

            // Example: cycle code "G73" with D=1.5, E=2 and X=20 in that order gives BlockPara2 "
            // U1.5 R2" and BlockPara3 " X20", so the text is "G73  U1.5 R2;\nG73  X20;". Without
            // first-line parameters the text is the single line "G73  X20;". Each parameter
            // carries a leading space, so two spaces follow the code.
            if (BlockPara2.Length == 0)
                BlockWithPara = BlockStr + " " + BlockPara3 + ";";
            else
                BlockWithPara = BlockStr + " " + BlockPara2 + ";" + "\n" + BlockStr + " " + BlockPara3 + ";";


            // The sequence number goes only in front of the first line.
            if (BlockHead != "")
                BlockWithPara = BlockHead + " " + BlockWithPara;

            // The text is returned whether or not a handler is attached.
            if (DoInputOk!=null)
                this.DoInputOk(this, BlockWithPara);
                
            return BlockWithPara;
        }

        public override void ProcessAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            switch (e.Action)
            {
                // 每次確認輸入資訊的鍵
                case "ScrCanCycleDoInputOk":
                    {
                        // Order matters: StoreInputValue copies field text into m_ArguValue and
                        // updates the flags, FinalCheck warns on those flags, and InputOk builds
                        // from the stored values.
                        this.StoreInputValue();
                        this.FinalCheck();
                        this.InputOk();

                        break;
                    }
            }
        }

        private void StoreInputValue()
        {
            CanCycleUtil.InputInfo IAddr;

            string[] InputVal = new string[m_GValue.ArguAddr.Count];

            CheckInputValue();

            for (int i = 0; i < m_GValue.ArguAddr.Count; ++i)
            {
                IAddr = m_GValue.ArguAddr[i];

                InputVal[i] = m_ocbCycleInput.ComponentProperty[IAddr.InputName + ".Value"];

                // An empty field clears the value already read from the block.
                m_ArguValue[i] = InputVal[i];
            }
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Page Down and Page Up save the current field values into m_ArguValue.
            if (e.KeyCode == Keys.Next)
            {
                StoreInputValue();
            }
            if (e.KeyCode == Keys.Prior)
            {
                StoreInputValue();
            }
        }
        #region ShowCycleInput(要顯示的循環，目前程式段同循環值)

        /// <summary>
        /// 需要顯示循環指令的輸入視窗+目前已輸入的參數值
        /// </summary>
        /// <param name="GCode">要顯示的循環</param>
        /// <param name="Argument">目前程式段同循環值</param>
        public void ShowCycleInput(string GCode, string Argument)
        {
            this.m_szArgument = Argument;
            m_GValue = Init.m_CanCycle.GetCycleInfo(GCode);

            // An empty code value means the cycle is not defined, so a message is shown and no
            // page is loaded.
            if (m_GValue.CycleCodeValue.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::GCodeNotDefine"),
                                    ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                return;
            }

            // When the argument addresses are not ready, they are built from the cycle file and
            // the info is fetched again, because m_GValue still holds the copy read before the
            // update.
            if (m_GValue.DataReady == false)
            {
                Init.m_CanCycle.UpdateCycleArguAddr(GCode, m_GValue.CycleFileName);
                //重新讀取
                m_GValue = Init.m_CanCycle.GetCycleInfo(GCode);
            }
            //重設後再進行操作
            m_ArguValue.Clear();
            // Clearing first stops values from a previous cycle from shifting the indexes that
            // FillInitVal adds.
            m_ArguValue.TrimExcess();
            FillInitVal();

            // The page must be loaded before FillValToInput writes its fields, and
            // ResetInputHistory reads them afterward.
            m_ocbCycleInput.LoadPage(m_GValue.CycleFileName, true);
            m_ocbCycleInput.Focus();

            // With an empty argument, the fields keep the page's own initial values.
            if (Argument != "")
                FillValToInput();

            ResetInputHistory();
        }
        #endregion

        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle rect = GetClientRect();
            // The browser exists only after On_Init, so a resize before that skips it.
            if (m_ocbCycleInput != null)
            {
                m_ocbCycleInput.Location = new System.Drawing.Point(rect.X, rect.Y);
                m_ocbCycleInput.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            this.ScreenName = "Scr_CycleInput";
            CloseButtonVisible = false;
        }
    }
}
