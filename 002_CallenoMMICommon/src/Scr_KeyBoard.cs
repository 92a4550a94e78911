/*
 * Provides an on-screen keyboard for touch machines. Another screen fires the CustomKeyBoard
 * action with itself as sender. This screen then loads that caller's keyboard page (or the default
 * one), places it beside the caller's focused component and switches to it. Button presses arrive
 * in ProcessAction as action names that edit a value kept in the page's value caption. Enter hands
 * that value to the input line and tells the caller input is finished. The caller stays stored
 * from the action until Enter or Esc clears it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 萬國鍵盤
    /// </summary>
    public class Scr_KeyBoard : ScreenBase
    {
        /// <summary>
        /// 軟體鍵盤相關物件
        /// </summary>
        private OCBrowser m_ocbCustomKeyBoard = null;
        /// <summary>
        /// 向誰要求軟體鍵盤服務
        /// </summary>
        private ScreenBase m_scrCallKeyBoard = null;
        /// <summary>
        /// 預設軟體鍵盤
        /// </summary>
        private string m_szCallenoDefaultKeyBoardXML = "CallenoKeyBoard.xml";
        /// <summary>
        /// 輸入範圍顯示
        /// </summary>
        private string m_szInputRangeHint = "";
        /// <summary>
        /// 建構子
        /// </summary>
        public Scr_KeyBoard()
        {
            CreateScreen();
        }

        #region Implenet ScreenBase Method
        public override void On_Init()
        {

            // The browser is created and the default keyboard loaded only once. The screen starts
            // at zero size and gets its real size in SetKeyBoardLocationAndSize.
            if (!isLoaded)
            {
                this.m_ocbCustomKeyBoard = new OCBrowser();
                this.AddBrowserControlIntoScreen(this.m_ocbCustomKeyBoard);

                this.Location = new Point(0, 0);
                this.Size = new Size(0, 0);
                this.m_ocbCustomKeyBoard.Location = new Point(0, 0);
                this.m_ocbCustomKeyBoard.LoadPage(Paths.Res.RePath("\\Common\\AppData\\" + this.m_szCallenoDefaultKeyBoardXML), true);

                this.CloseButtonVisible = false;
                this.SetTitleBarVisible(false);
                IsMovable = true;

                this.isLoaded = true;
            }
        }

        /// <summary>
        /// 鍵盤本身不啟動按鍵計數器
        /// 方向鍵移動除外
        /// </summary>
        public override void On_Show()
        {
            this.RaiseLockScreen(this, this);
        }
        /// <summary>
        /// 處理需求
        /// </summary>
        /// <param name="sender">誰來要求</param>
        /// <param name="e">要求內容</param>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            // The value being typed lives only in this caption; each action reads it, edits it and
            // writes it back.
            String _szValue = this.m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"];
            // The prefix match ignores case, but the key name keeps the action's own case. Only
            // upper-case names reach the named cases; anything else is appended as typed text,
            // e.g. SYNTECKEYEVENT_A adds A.
            Boolean _isActionMatch = e.Action.ToUpper().StartsWith("SYNTECKEYEVENT_");
            
            if (_isActionMatch)
            {
                String _szKeyName = e.Action.Substring("SYNTECKEYEVENT_".Length);
                switch (_szKeyName)
                {
                    case "BACKSPACE":
                        // Backspace on an empty value does nothing.
                        if (_szValue.Length > 0)
                            _szValue = _szValue.Substring(0, _szValue.Length - 1);
                        break;
                    case "CLEAR":
                        _szValue = "";
                        break;
                    case "ESC":
                        // Esc leaves without sending anything to the caller.
                        RaiseBackPreScreen();
                        this.m_scrCallKeyBoard = null;
                        break;
                    case "ENTER":
                        // Enter with no caller returns at once, before the value caption is
                        // written back.
                        if (this.m_scrCallKeyBoard == null)
                            return;
                        // Order: leave the keyboard, send the value, let the caller finish its
                        // input, and only then drop the caller.
                        this.RaiseBackPreScreen();
                        this.RaiseSendValueToInputLine(_szValue);
                        this.m_scrCallKeyBoard.ProcessKeyInFinish();
                        this.m_scrCallKeyBoard = null;
                        break;
                    default:
                        _szValue += _szKeyName;
                        break;
                }
            }

            _isActionMatch = e.Action.ToUpper().StartsWith("LOADANOTHERKEYBOARD_");

            if (_isActionMatch)
            {
                // Switches layout, e.g. LOADANOTHERKEYBOARD_x.xml loads that file from
                // Common\AppData. The hint is set again on the new page, and the value read before
                // the load is written back below, so typed text survives the switch.
                String _szXMLFileName = e.Action.Substring("LOADANOTHERKEYBOARD_".Length);
                this.m_ocbCustomKeyBoard.LoadPage(Paths.Res.RePath("\\Common\\AppData\\" + _szXMLFileName), true);
                this.m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDRANGEHINT.caption"] = this.m_szInputRangeHint;
            }
            this.m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"] = _szValue;

        }

        #endregion
        /// <summary>
        /// 建立鍵盤畫面
        /// </summary>
        private void CreateScreen()
        {
            LoadScreen();
            this.ClientSize = ReLayout.Size(1, 1);  //根據解析度調整page大小
            this.ScreenName = "Scr_KeyBoard";
            InitFenuActionDic();
        }
        /// <summary>
        /// 初始化部分FUNCTION對應的PROCESSACTION與FUNCTION
        /// </summary>
        private void InitFenuActionDic()
        {
            // Registers the handler that other screens fire to open the keyboard.
            this.AddAction("CustomKeyBoard", new DoActionHandler(this.CustomKeyBoard));
        }
        /// <summary>
        /// 自訂鍵盤event
        /// </summary>
        /// <param name="sender">呼叫者</param>
        /// <param name="e">無</param>
        private void CustomKeyBoard(object sender, EventArgs e)
        {
            // Without touch input enabled, the keyboard is never opened.
            if (!Machine.Param.isTouchEnable)
                return;

            if (sender is ScreenBase)               
            {
                this.m_scrCallKeyBoard = (ScreenBase)sender;                
                // The screen switches only when setup succeeds. The caller stays stored and the
                // captions are reset either way.
                if (SetUpKeyBoard())                
                    this.RaiseSwitchScreen();              
                this.m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"] = "";
                this.m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDRANGEHINT.caption"] = this.m_szInputRangeHint;
            }
        }
        /// <summary>
        /// 設定鍵盤
        /// </summary>
        /// <returns>是否設定成功</returns>
        private Boolean SetUpKeyBoard()
        {    // 鍵盤XML
            String _szKeyBoardXML = this.m_scrCallKeyBoard.GetKeyBoardXML();
            // An empty name from the caller selects the default keyboard file.
            if (_szKeyBoardXML.Length == 0)    // 找不到指定鍵盤                
                _szKeyBoardXML = this.m_szCallenoDefaultKeyBoardXML;             

            _szKeyBoardXML = Paths.Res.RePath("\\Common\\AppData\\" + _szKeyBoardXML);
            //找不到指定檔案
            if (!File.Exists(_szKeyBoardXML))
                return false;

            // Any exception while positioning the keyboard or reading the hint counts as a setup
            // failure, so the keyboard is not shown.
            try
            {
                this.SetKeyBoardLocationAndSize(_szKeyBoardXML);
                this.m_szInputRangeHint = this.GetInputRangeAndHint();
            }
            catch 
            {                
                return false;
            }

            return true;
        }
        /// <summary>
        /// 設定鍵盤位置
        /// </summary>
        /// <param name="XML">XML路徑</param>
        private void SetKeyBoardLocationAndSize(String XML)
        {
            // Loaded first so PageWidth and PageHeight give this keyboard's size, then loaded
            // again after the browser is resized.
            this.m_ocbCustomKeyBoard.LoadPage(XML, true);
            //呼叫Caller的位置&大小
            Point _lbComponentLocation = new Point(0, 0);
            Size _lbComponentSize = new Size(0, 0);
            this.m_scrCallKeyBoard.GetFocusComponentLocationAndSize(ref _lbComponentLocation, ref _lbComponentSize);
            //計算出鍵盤應該設定的位置
            Point _KeyBoardLocatioin = new Point(0, 0);
            Size _KeyBoardSize = new Size(this.m_ocbCustomKeyBoard.PageWidth, this.m_ocbCustomKeyBoard.PageHeight);
            this.AutoDeterminKeyBoardLocation(_lbComponentLocation, _lbComponentSize, _KeyBoardSize, ref _KeyBoardLocatioin);
            //設定鍵盤位置&大小
            this.Location = _KeyBoardLocatioin;
            this.Size = _KeyBoardSize;
            this.m_ocbCustomKeyBoard.Size = _KeyBoardSize;            
            this.m_ocbCustomKeyBoard.LoadPage(XML, true);
        }
        /// <summary>
        /// 自動決定鍵盤顯示區域大小
        /// </summary>
        /// <param name="ComponentLocation">目標控制項位置</param>
        /// <param name="ComponentSize">目標控制項大小</param>
        /// <param name="KeyBoardSize">鍵盤大小</param>
        /// <param name="Location">鍵盤位置結果</param>
        private void AutoDeterminKeyBoardLocation(Point ComponentLocation, Size ComponentSize, Size KeyBoardSize, ref Point Location)
        {
            int _nHeightRange = Platform.nScrHeight;
            int _nWidthRange = Platform.nScrWidth;

            int _nLBLocX = ComponentLocation.X;
            int _nLBLocY;

            int _nCompWidthAddition = _nLBLocX + KeyBoardSize.Width;

            // Keeps the component's X if the keyboard fits to its right; otherwise the keyboard
            // ends at the screen's right edge. Example: screen width 800, X 600 and keyboard width
            // 300 give X 500.
            if (_nCompWidthAddition < _nWidthRange)     // 橫向只要能放得下推 X 座標                
                Location.X = _nLBLocX;                
            else
                Location.X = _nWidthRange - KeyBoardSize.Width;

            // Placed just below the component if it fits, otherwise directly above it. Example:
            // screen height 600, component Y 400 and height 30, keyboard height 250. 680 is not
            // below 600, so Y becomes 150.
            int _nCompHeighAddition = ComponentLocation.Y + ComponentSize.Height;
            _nLBLocY = _nCompHeighAddition + KeyBoardSize.Height;
            // 縱向放不下時以上方顯示
            if (_nLBLocY < _nHeightRange)               
                Location.Y = _nCompHeighAddition;                
            else               
                Location.Y = ComponentLocation.Y - KeyBoardSize.Height;

        }

        /// <summary>
        /// 取得允許輸入範圍及提示字串
        /// </summary>
        private String GetInputRangeAndHint()
        {
            String strInputRangeAndHintResult = "";

            // The hint text comes from the caller and is shown in the range hint caption.
            strInputRangeAndHintResult = this.m_scrCallKeyBoard.GetInputRangeHint();

            return strInputRangeAndHintResult;
        }
    }
}
