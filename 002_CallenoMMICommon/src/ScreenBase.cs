/*
 * A base panel for MMI screens. It sends screen-level requests (hints, exit, menu changes, help,
 * lock and unlock, input-line values, alarms) out through events fired by its Raise methods, and
 * it receives lifecycle calls through virtual hooks that subclasses override. DoShow, DoHide,
 * setScreenShow and setScreenHide drive a target screen and its nested ActivePanel. A screen is
 * loaded lazily by LoadScreen, which runs On_Init and then wires mouse handlers across the whole
 * control tree. Browsers and cycle editors added with AddBrowserControlIntoScreen report focus
 * changes, which update ActiveBrowserOrCycleEdit and m_szFocusComponent; the focus queries read
 * both. Popup mode adds a title label and a close button, draws a border, and lets the panel be
 * dragged within the platform screen bounds when IsMovable is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Subclasses fill in On_Init, On_Show, On_Hide and the other hooks. InitByParent builds the
    /// screen early only when MMIConfig marks its ScreenName for preloading; otherwise loading
    /// waits for the first DoShow.
    /// </summary>
    public class ScreenBase : Panel
    {
        #region public struct
        /// <summary>
        /// Carries the alarm array that On_MMIAlarm passes on to both alarm events.
        /// </summary>
        public class MMIAlarmEventArgs : EventArgs
        {
            public TAlarmInfo[] AlarmMsgs;

            public MMIAlarmEventArgs(TAlarmInfo[] EventParams)
            {
                AlarmMsgs = EventParams;
            }
        }
        public class HintEventArgs : EventArgs
        {
            public string Hint;
            public HintEventArgs(string szHint)
            {
                Hint = szHint;
            }
        }
        public class FenuEventArgs : EventArgs
        {
            public string FenuName;
            public string ButtonName;
            public string DoAction;
            public FenuEventArgs(string szFenu, string szButton, string szAction)
            {
                FenuName = szFenu;
                ButtonName = szButton;
                DoAction = szAction;
            }
        }
        public class CncHelpEventArgs : EventArgs
        {
            public string HelpFile;
            public string HelpSession;
            public CncHelpEventArgs(string szHelpFile,string szHelpSession)
            {
                HelpFile = szHelpFile;
                HelpSession = szHelpSession;
            }
        }
        /// <summary>
        /// Records which of the two view kinds holds focus. Type decides which field is read, and
        /// the other field may still reference an earlier instance.
        /// </summary>
        public class BrowserAndCycleEdit
        {
            public BrowserType Type;
            public OCBrowser Browser;
            public OCCycleEdit Cycleedit;
            /// <summary>
            /// Returns "" while Type is None, so every focus query gets an empty string until the
            /// first focus change. With Type OCBrowser, a name such as "X.left" is looked up in
            /// Browser.ComponentProperty.
            /// </summary>
            public string ComponentProperty(string szPropertyName)
            {
                string szReturn = "";
                switch (Type)
                {
                    case BrowserType.OCBrowser:
                        szReturn = Browser.ComponentProperty[szPropertyName];
                        break;
                    case BrowserType.Cycleedit:
                        szReturn = Cycleedit.ComponentProperty[szPropertyName];
                        break;
                }
                return szReturn;
            }
        }
        #endregion
        #region event
        /// <summary>
        /// Each event below is backed by a private delegate field with explicit add/remove, so the
        /// matching Raise method can invoke the field directly after checking that it has
        /// subscribers.
        /// </summary>
        private DoPutHintEventHandler m_DoPutHint;
        public event DoPutHintEventHandler DoPutHint
        {
            add { m_DoPutHint += value; }
            remove { m_DoPutHint -= value; }
        }
        private DoExitScreenEventHandler m_DoExitScreen;
        public event DoExitScreenEventHandler DoExitScreen
        {
            add { m_DoExitScreen += value; }
            remove { m_DoExitScreen -= value; }
        }
        private DoExitScreenEventHandler m_DoExitScreenWithoutFenu;
        public event DoExitScreenEventHandler DoExitScreenWithoutFenu
        {
            add { m_DoExitScreenWithoutFenu += value; }
            remove { m_DoExitScreenWithoutFenu -= value; }
        }
        private DoChangeFenuEventHandler m_DoChangeFenu;
        public event DoChangeFenuEventHandler DoChangeFenu
        {
            add { m_DoChangeFenu += value; }
            remove { m_DoChangeFenu -= value; }
        }
        private DoChangeFenuButtonEventHandler m_DoChangeFenuButton;
        public event DoChangeFenuButtonEventHandler DoChangeFenuButton
        {
            add { m_DoChangeFenuButton += value; }
            remove { m_DoChangeFenuButton -= value; }
        }
        private DoShowHelpEventHandler m_DoShowHelp;
        public event DoShowHelpEventHandler DoShowHelp
        {
            add { m_DoShowHelp += value; }
            remove { m_DoShowHelp -= value; }
        }
        private DoBrowserActionEventHandler m_DoBrowserAction;
        public event DoBrowserActionEventHandler DoBrowserAction
        {
            add { m_DoBrowserAction += value; }
            remove { m_DoBrowserAction -= value; }
        }
        private DoStopActionEventHandler m_DoStopAction;
        public event DoStopActionEventHandler DoStopAction
        {
            add { m_DoStopAction += value; }
            remove { m_DoStopAction -= value; }
        }
        private DoReadInputHandler m_DoReadInput;
        public event DoReadInputHandler DoReadInput
        {
            add { m_DoReadInput += value; }
            remove { m_DoReadInput -= value; }
        }
        private DoSwitchScreenHandler m_DoSwitchScreen;
        public event DoSwitchScreenHandler DoSwitchScreen
        {
            add { m_DoSwitchScreen += value; }
            remove { m_DoSwitchScreen -= value; }
        }
        private DoBackPreScreenHandler m_DoBackPreScreen;
        public event DoBackPreScreenHandler DoBackPreScreen
        {
            add { m_DoBackPreScreen += value; }
            remove { m_DoBackPreScreen -= value; }
        }
        private DoLockScreenHandler m_DoLockScreen;
        public event DoLockScreenHandler DoLockScreen
        {
            add { m_DoLockScreen += value; }
            remove { m_DoLockScreen -= value; }
        }
        private DoUnLockScreenHandler m_DoUnLockScreen;
        public event DoUnLockScreenHandler DoUnLockScreen
        {
            add { m_DoUnLockScreen += value; }
            remove { m_DoUnLockScreen -= value; }
        }
        /// <summary>
        /// Called by ChildControl_MouseMove whenever the pointer position changes over the screen
        /// or any of its child controls.
        /// </summary>
        public CustomApi.MouseHandler MouseHandlerProc;
        public CustomApi.KeyHandler KeyHandlerProc;
        private DoSendValueToInputLine m_DoSendValueToInputLine;
        public event DoSendValueToInputLine SendValueToInputLine
        {
            add { m_DoSendValueToInputLine += value; }
            remove { m_DoSendValueToInputLine -= value; }
        }
        /// <summary>
        /// Set by LoadScreen. DoShow loads only while this is false, and DoHide and DoPreHide skip
        /// the hide hooks of a screen that was never loaded.
        /// </summary>
        public bool isLoaded;
        public enum ScreenPriority
        {
            Default = 0,
            PopupAlarm = 1,
            UserTime = 2
        }
        public ScreenPriority LockScreenPriority = ScreenPriority.Default;
        private TriggerAlarmEvent m_AlarmTrigger;
        public event TriggerAlarmEvent SendAlarmEvent
        {
            add
            {
                m_AlarmTrigger += value;
            }
            remove
            {
                m_AlarmTrigger -= value;
            }
        }
        private MMIAlarmMessage m_SendAlarm;
        public event MMIAlarmMessage SendAlarmMsg
        {
            add
            {
                m_SendAlarm += value;
            }
            remove
            {
                m_SendAlarm -= value;
            }
        }
        /// <summary>
        /// Sends the raw alarm array to SendAlarmMsg first, then the whole args object to
        /// SendAlarmEvent; each event is skipped when it has no subscribers.
        /// </summary>
        public void On_MMIAlarm(object sender, MMIAlarmEventArgs e)
        {
            if (m_SendAlarm != null)
                m_SendAlarm(this,e.AlarmMsgs);
            if (m_AlarmTrigger != null)
                m_AlarmTrigger(this, e);
        }

        public virtual void On_Init()
        {

        }
        public virtual void On_Show()
        {

        }
        /// <summary>
        /// Hides the nested panel first so a child screen gets its own hide hook, then clears
        /// ActivePanel and raises UnLockScreen with a null screen. An override that does not call
        /// base leaves both the nested panel and the lock untouched.
        /// </summary>
        public virtual void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            RaiseUnLockScreen(this, null);
        }
        public virtual void On_PreHide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {

        }
        public virtual void On_KeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// DoShow calls this after On_Show; the default focuses the panel itself.
        /// </summary>
        public virtual void SetChildFocus()
        {
            Focus();
        }
        public virtual void ProcessAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
        }
        /// <summary>
        /// Stores the text in InputLineValue, where subclasses can read it later.
        /// </summary>
        public virtual void ReadInputLine(string szInputValue)
        {
            InputLineValue = szInputValue;
        }
        public virtual void InitByParent()
        {
            PreLoad();
        }
        #endregion
        #region protect variable
        /// <summary>
        /// Name of the focused component inside the active browser or cycle edit. It prefixes
        /// property names such as ".left" or ".InputRange" in the focus queries and is empty until
        /// the first focus change.
        /// </summary>
        protected string m_szFocusComponent = "";
         #endregion
        #region public variable
        public string ScreenName= "";
        public BrowserAndCycleEdit ActiveBrowserOrCycleEdit = new BrowserAndCycleEdit();
        # endregion
        #region private variable
        /// <summary>
        /// The nested screen currently shown inside this one. On_Hide and setScreenHide follow it
        /// to hide children before their parent.
        /// </summary>
        public ScreenBase ActivePanel;
        string m_szInputLineValue;
        Button m_Btn_Close;
        Label m_Lab_Title;
        bool m_bIsPopup;
        /// <summary>
        /// Set true by DoShow and false by DoHide on the screen that makes the call, not on the
        /// screen passed in. Dragging responds only while it is true.
        /// </summary>
        bool m_bShow;
        /// <summary>
        /// Maps action names to handlers; filled by AddAction and exposed through
        /// ActionsDictionary.
        /// </summary>
        Dictionary<string, DoActionHandler> m_DictionaryActions = new Dictionary<string, DoActionHandler>();

        /// <summary>
        /// Last pointer position seen by MouseMove. Both values start at -1, so the first real
        /// position counts as a change.
        /// </summary>
        private int m_nPrevX = -1;
        private int m_nPrevY = -1;

        private List<OCBrowser> m_BrowserList = new List<OCBrowser>();
        private List<OCCycleEdit> m_CycleEditList = new List<OCCycleEdit>();
        /// <summary>
        /// Page that a browser loads in place of its own page when it reports any page security
        /// error.
        /// </summary>
        private string m_szPageSecurityErrXML = Paths.Res.RePath(@"\Common\AppData\PageSecurityErr.xml");
        private Pen m_SelPen = new Pen(Color.Black);
        private bool m_bShowTitle = true;
        private bool m_bShowCloseButton = true;
        /// <summary>
        /// True:可移動  False:不可移動
        /// </summary>
        bool m_bMovable;
        /// <summary>
        /// True:正移動中
        /// </summary>
        bool m_bMoving;
        /// <summary>
        /// 禁止訊息彈出
        /// </summary>
        bool m_bPopUpAlarmForbidden;
        /// <summary>
        /// Pointer position at MouseDown, in the coordinates of the control that raised the event;
        /// each drag step measures its offset from this point.
        /// </summary>
        Point m_pRefPt;
        #endregion
        /// <summary>
        /// Only InitScrPopupBase and GetClientRect read these flags, so this must be called before
        /// SetPopupbase(true) to affect the popup chrome that gets created.
        /// </summary>
        public virtual void SetTitleBarVisible(bool isShow)
        {
            m_bShowTitle = isShow;
            m_bShowCloseButton = isShow;
        }
        /// <summary>
        /// A popup keeps a 2 px left margin and, when it has a title, starts below the label. For
        /// example, a 730x430 popup with a 20 px title gives (2, 20, 725, 403). A non-popup screen
        /// uses the whole panel.
        /// </summary>
        public virtual Rectangle GetClientRect()
        {
            if (IsPopup)
            {
                if (m_bShowTitle)
                    return new Rectangle(2, m_Lab_Title.Height, Width - 5, Height - m_Lab_Title.Height - 7);
                else
                    return new Rectangle(2, 3, Width - 5, Height - 7);
            }
            else
                return new Rectangle(0, 0, Width, Height);
        }
        /// <summary>
        /// Raises DoExitScreen with the close button as the sender.
        /// </summary>
        public virtual void Btn_Close_Click(object sender, EventArgs e)
        {
            RaiseExitScreenEvent(sender);
        }

        #region public method
        /// <summary>
        /// Hands the ID and this screen to DllAction.DoAction.
        /// </summary>
        public virtual void DoDllAction(string szDllID)
        {
            DllAction.DoAction(szDllID, this);
        }
        /// <summary>
        /// Forwards key-in completion to whichever view kind has focus; does nothing while Type is
        /// None.
        /// </summary>
        public virtual void ProcessKeyInFinish()
        {
            if (ActiveBrowserOrCycleEdit.Type == BrowserType.OCBrowser)
                ActiveBrowserOrCycleEdit.Browser.ProcessKeyInFinish();
            else if (ActiveBrowserOrCycleEdit.Type == BrowserType.Cycleedit)
                ActiveBrowserOrCycleEdit.Cycleedit.ProcessKeyInFinish();
        }
        /// <summary>
        /// Runs the target's On_Hide only if it was loaded, clears the hint line by raising an
        /// empty hint, detaches the target's nested panel, then marks this screen hidden and ends
        /// any drag in progress.
        /// </summary>
        public virtual void DoHide(ScreenBase screen)
        {
            if (screen.isLoaded)
                screen.On_Hide(this, null);
            RaisePutHint(this, new HintEventArgs(""));
            screen.ActivePanel = null;
            m_bShow = false;
            m_bMoving = false;
        }
        /// <summary>
        /// init screen and invoke on_show method
        /// </summary>
        /// <param name="screen"></param>
        public virtual void DoShow(ScreenBase screen)
        {
            // Lazy loading makes On_Init run once, before the first On_Show. On_Show and
            // SetChildFocus then run on every show, and m_bShow is set on this screen.
            if (!screen.isLoaded)
                screen.LoadScreen();
            screen.On_Show();
            screen.SetChildFocus();
            m_bShow = true;
        }
        public virtual void LockScreen()
        {
        }
        public virtual void UnLockScreen()
        {
        }
        public virtual void RegisterPollingDevice()
        {
        }
        public virtual void UnRegisterPollingDevice()
        {
        }
        #endregion
        //[For Platform]
        #region event dispatch
        public void RaisePutHint(object sender, HintEventArgs e)
        {
            // Every Raise method checks for subscribers first, because invoking a null delegate
            // would throw.
            if (m_DoPutHint != null)
                m_DoPutHint(sender, e);
        }
        public void RaiseExitScreenEvent(object sender)
        {
            if (m_DoExitScreen != null)
                m_DoExitScreen(sender, null);
        }
        public void RaiseExitScreenWithoutFenuEvent(object sender)
        {
            if (m_DoExitScreenWithoutFenu != null)
                m_DoExitScreenWithoutFenu(sender, null);
        }
        public void RaiseChangeFenu(object sender, HintEventArgs e)
        {
            if (m_DoChangeFenu != null)
                m_DoChangeFenu(sender, e);
        }
        public void RaiseChangeFenuButton(object sender, FenuEventArgs e)
        {
            if (m_DoChangeFenuButton != null)
                m_DoChangeFenuButton(sender, e);
        }
        public void RaiseShowHelp(object sender, CncHelpEventArgs e)
        {
            if (m_DoShowHelp != null)
                m_DoShowHelp(sender, e);
        }
        /// <summary>
        /// Browsers and cycle edits send their DoAction here; the event is raised with this screen
        /// as the sender instead of the view that raised it.
        /// </summary>
        public void RaiseBrowserAction(object sender, ActionEventArgs e)
        {
            if (m_DoBrowserAction != null)
                m_DoBrowserAction(this, e);
        }
        /// <summary>
        /// Cast to int when passed to the view's SetFakeFocus: 0 hides the highlight and 1 shows
        /// it.
        /// </summary>
        public enum FakeFocus
        {
            HideFakeFocus = 0,
            ShowFakeFocus = 1,
        }
        /// <summary>
        /// Acts on the focused component of the active view and does nothing while Type is None.
        /// The focus-change handlers call it in pairs: hide on the old target, show on the new one.
        /// </summary>
        public void SetFakeFocus(FakeFocus ShowOrHide)
        {
            if (ActiveBrowserOrCycleEdit == null)
                return;
            switch (ActiveBrowserOrCycleEdit.Type)
            {
                case BrowserType.OCBrowser:
                    ActiveBrowserOrCycleEdit.Browser.SetFakeFocus(m_szFocusComponent, (int)ShowOrHide);
                    break;
                case BrowserType.Cycleedit:
                    ActiveBrowserOrCycleEdit.Cycleedit.SetFakeFocus(m_szFocusComponent, (int)ShowOrHide);
                    break;
            }
        }
        public void RaiseStopAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            if (m_DoStopAction != null)
                m_DoStopAction(sender, e);
        }
        public void RaiseReadInputLine(object sender, ScreenBase e)
        {
            if (m_DoReadInput != null)
                m_DoReadInput(sender, e);
        }
        /// <summary>
        /// Passes IsPopup as the isPreScreenRefresh argument.
        /// </summary>
        public void RaiseSwitchScreen()
        {
            if (m_DoSwitchScreen != null)
                m_DoSwitchScreen(this, m_bIsPopup);
        }
        /// <summary>
        /// Switches first and then locks, and the lock is raised with a null screen.
        /// </summary>
        public void RaiseSwitchScreenAndLock()
        {
            if (m_DoSwitchScreen != null)
                m_DoSwitchScreen(this, m_bIsPopup);
            RaiseLockScreen(this, null);
        }
        public void RaiseBackPreScreen()
        {
            if (m_DoBackPreScreen != null)
                m_DoBackPreScreen(this, null);
        }
        public void RaiseLockScreen(object sender, ScreenBase e)
        {
            if (m_DoLockScreen != null)
                m_DoLockScreen(sender, e);
        }
        public void RaiseUnLockScreen(object sender, ScreenBase e)
        {
            if (m_DoUnLockScreen != null)
                m_DoUnLockScreen(sender, e);
        }
        /// <summary>
        /// Pushes a value out to the input line; nothing happens when there are no subscribers.
        /// </summary>
        public void RaiseSendValueToInputLine(string szValue)
        {
            if (m_DoSendValueToInputLine != null)
                m_DoSendValueToInputLine(szValue);
        }
        #endregion
        #region delegate
        /// <summary>
        /// These delegate types are nested, so code outside this class names them as
        /// ScreenBase.DoPutHintEventHandler and so on.
        /// </summary>
        public delegate void DoPutHintEventHandler(object sender, HintEventArgs e);
        public delegate void DoExitScreenEventHandler(object sender, EventArgs e);
        public delegate void DoChangeFenuEventHandler(object sender, HintEventArgs e);
        public delegate void DoChangeFenuButtonEventHandler(object sender, FenuEventArgs e);
        public delegate void DoShowHelpEventHandler(object sender, CncHelpEventArgs e);
        public delegate void DoBrowserActionEventHandler(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e);
        public delegate void DoStopActionEventHandler(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e);
        public delegate void DoReadInputHandler(object sender, ScreenBase e);
        public delegate void DoSwitchScreenHandler(object sender, bool isPreScreenRefresh);
        public delegate void DoBackPreScreenHandler(object sender, EventArgs e);
        public delegate void DoLockScreenHandler(object sender, ScreenBase e);
        public delegate void DoUnLockScreenHandler(object sender, ScreenBase e);
        public delegate void DoSendValueToInputLine(string KeyBoardValue);
        public delegate void DoActionHandler(object sender,Calleno.OpenCNC.Forms.ActionEventArgs e);
        #endregion
        #region Alarm Event Delegate
        public delegate void TriggerAlarmEvent(object sender, EventArgs e);
        public delegate void MMIAlarmMessage(object sender, TAlarmInfo[] Params);
        #endregion
        #region get, set
        public bool IsPopup
        {
            get { return m_bIsPopup; }
            set { m_bIsPopup = value; }
        }
        /// <summary>
        /// True:可移動  False:不可移動
        /// </summary>
        public bool IsMovable
        {
            get { return m_bMovable; }
            set { m_bMovable = value; }
        }
        /// <summary>
        /// Write-only, and like SetTitleBarVisible it matters only before InitScrPopupBase runs.
        /// </summary>
        public bool CloseButtonVisible
        {
            set { m_bShowCloseButton = value; }
        }
        /// <summary>
        /// Ignored when no title label exists, that is, on non-popup screens or when the title was
        /// turned off.
        /// </summary>
        public Color TitleForeColor
        {
            set
            {
                if (m_Lab_Title != null)
                    m_Lab_Title.ForeColor = value;
            }
        }
        public Color TitleBackColor
        {
            set
            {
                if (m_Lab_Title != null)
                    m_Lab_Title.BackColor = value;
            }
        }

        public string InputLineValue
        {
            set { m_szInputLineValue = value; }
            get { return m_szInputLineValue; }
        }
        public Dictionary<string, DoActionHandler> ActionsDictionary
        {
            get { return m_DictionaryActions; }
        }
        #endregion
        #region new Func
        /// <summary>
        /// Writes into the shared background browser's screen-title component, not into this
        /// panel's own title label.
        /// </summary>
        public void PutMainTitle(string szTitle)
        {
            CustomApi.OCB_Backgnd.ComponentProperty["Lab_ScreenTitle.Caption"] = szTitle;
        }
        public enum BrowserType
        {
            None = 0,
            OCBrowser = 1,
            Cycleedit = 2
        }
        /// <summary>
        /// Recursion hides the deepest nested screen first. For A showing B showing C, C is
        /// processed before B, and B before A. At each level On_PreHide runs while the screen is
        /// still visible, and On_Hide runs after it is hidden.
        /// </summary>
        public void setScreenHide(ScreenBase screen)
        {
            if (screen.ActivePanel != null)
            {
                setScreenHide(screen.ActivePanel);
            }
            DoPreHide(screen);
            screen.Visible = false;
            screen.SendToBack();
            DoHide(screen);
        }
        /// <summary>
        /// Makes the screen visible and topmost before DoShow, so On_Show and SetChildFocus act on
        /// a visible control.
        /// </summary>
        public void setScreenShow(ScreenBase screen)
        {
            screen.Visible = true;
            screen.BringToFront();
            DoShow(screen);
        }
        //不是Load, 不會觸發onShow, 有時候可重新取參數值
        public void setScreenFront(ScreenBase screen)
        {
            // Skips DoShow entirely, so isLoaded, m_bShow and the On_Show hook are left as they
            // are.
            screen.Visible = true;
            screen.BringToFront();
            screen.Focus();
        }
        /// <summary>
        /// Gives a loaded screen its On_PreHide call with this screen as the sender.
        /// </summary>
        public void DoPreHide(ScreenBase screen)
        {
            if (screen.isLoaded)
                screen.On_PreHide(this, null);
        }
        /// <summary>
        /// Passes the focused field name with its old and new values to OC_LogSave for the input
        /// history.
        /// </summary>
        public void WriteInputModification(string szFocusName, string szOldValue, string szNewValue)
        {
            OC_LogSave.WriteInputHistorytoFile(szFocusName, szOldValue, szNewValue);
        }
        /// <summary>
        /// Loads only screens that MMIConfig lists for preloading; the rest wait for DoShow.
        /// </summary>
        public void PreLoad()
        {
            if (MMIConfig.isPreLoad(ScreenName))
            {
                LoadScreen();
            }
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so each action name can be
        /// registered only once.
        /// </summary>
        public void AddAction(string szAction, DoActionHandler handler)
        {
            m_DictionaryActions.Add(szAction, handler);
        }
        /// <summary>
        /// Requires a focused component: with Type None ComponentProperty returns "" and
        /// Convert.ToInt32 throws FormatException. Left and top are shifted by this panel's
        /// Location; with the panel at (100, 50), left "10" and top "20" give (110, 70).
        /// </summary>
        public void GetFocusComponentLocationAndSize(ref Point location, ref Size size)
        {
            location.X = Location.X + Convert.ToInt32(ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".left"));
            location.Y = Location.Y + Convert.ToInt32(ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".top"));
            size.Width = Convert.ToInt32(ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".Width"));
            size.Height = Convert.ToInt32(ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".Height"));
        }
        /// <summary>
        /// Builds the popup chrome only when isPopup is true.
        /// </summary>
        public void SetPopupbase(bool isPopup)
        {
            IsPopup = isPopup;
            if (isPopup)
                InitScrPopupBase();
        }
        /// <summary>
        /// On_Init runs before the mouse wiring, so controls it creates receive move and drag
        /// handlers. Controls added after loading do not get them.
        /// </summary>
        public void LoadScreen()
        {
            On_Init();
            isLoaded = true;
            this.AddControlsMouseMoveEvent(this.Controls);
            this.AddControlsMouseClickEvent(this.Controls);
        }
        /// <summary>
        /// A null browser is ignored. The browser's focus and action events are routed into this
        /// screen, all four security-error events go to OnPageSecurityErr, and the list entry lets
        /// the focus handler find the browser by PageName.
        /// </summary>
        public void AddBrowserControlIntoScreen(OCBrowser Browser)
        {
            if (Browser == null)
                return;
            Browser.OnFocusChanged += new OCBrowser.BrowserEventHandler(Browser_OnFocusChanged);
            Browser.DoAction += new OCBrowser.DoActionEventHandler(RaiseBrowserAction);
            Browser.OnPageSecurityErr_MachineType += new OCBrowser.PageSecurityErr_MachineTypeEventHandler(OnPageSecurityErr);
            Browser.OnPageSecurityErr_MakerID += new OCBrowser.PageSecurityErr_MakerIDEventHandler(OnPageSecurityErr);
            Browser.OnPageSecurityErr_ModelInfo += new OCBrowser.PageSecurityErr_ModelInfoEventHandler(OnPageSecurityErr);
            Browser.OnPageSecurityErr_SerialNo += new OCBrowser.PageSecurityErr_SerialNoEventHandler(OnPageSecurityErr);

            m_BrowserList.Add(Browser);
            Controls.Add(Browser);
        }

        /// <summary>
        /// Same wiring as the browser overload, minus the page-security events.
        /// </summary>
        public void AddBrowserControlIntoScreen(OCCycleEdit CycleEdit)
        {
            if (CycleEdit == null)
                return;
            CycleEdit.OnFocusChanged += new OCCycleEdit.BrowserEventHandler(CycleEdit_OnFocusChanged);
            CycleEdit.DoAction += new OCCycleEdit.DoActionEventHandler(RaiseBrowserAction);
            m_CycleEditList.Add(CycleEdit);
            Controls.Add(CycleEdit);
        }
        /// <summary>
        /// Has no effect when no title label was created.
        /// </summary>
        public void PutTitleString(string szTitle)
        {
            if (m_Lab_Title != null)
            {
                m_Lab_Title.Text = szTitle;
                m_Lab_Title.TabStop = true;
            }
        }
        /// <summary>
        /// Reads the CustomKeyBoard property of the focused component; returns "" while no view has
        /// focus.
        /// </summary>
        public string GetKeyBoardXML()
        {
            return ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".CustomKeyBoard");
        }
        /// <summary>
        /// One-way switch: nothing in this class clears it again.
        /// </summary>
        public void FobidPopUpAlarm()
        {
            m_bPopUpAlarmForbidden = true;
        }
        public bool isForbidPopUpAlarm()
        {
            return m_bPopUpAlarmForbidden;
        }

        /// <summary>
        /// Wraps a non-empty range in parentheses before appending the hint label. For example,
        /// range "0~100" with label "mm" gives "( 0~100 ) mm"; an empty range returns the label
        /// alone.
        /// </summary>
        public string GetInputRangeHint()
        {
            string szInputRange = "";
            string szHintLabel = "";

            szInputRange = ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".InputRange");
            if (szInputRange.Length != 0)
                szInputRange = "( " + szInputRange + " ) ";
            szHintLabel = ActiveBrowserOrCycleEdit.ComponentProperty(m_szFocusComponent + ".HintLabel");

            return szInputRange + szHintLabel;
        }
        /// <summary>
        /// Reads the label directly, so it needs a popup whose title bar was created.
        /// </summary>
        public Size TitleSize
        {
            get { return m_Lab_Title.Size; }
        }
        public Point TitleLocation
        {
            get { return m_Lab_Title.Location; }
        }
        #endregion
        #region override function
        /// <summary>
        /// On a popup, keeps the close button flush with the right edge and the title full width.
        /// This runs before base, so Resize subscribers see the updated layout.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (IsPopup)
            {
                if (m_Btn_Close != null)
                    m_Btn_Close.Location = new Point(Width - m_Btn_Close.Width, 2);
                if (m_Lab_Title != null)
                    m_Lab_Title.Size = new Size(Width, m_Lab_Title.Height);
            }
            base.OnResize(e);
        }
        /// <summary>
        /// On a popup, draws a black outline from pixel 0 to Width-2, just inside the panel edge.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (IsPopup)
            {
                e.Graphics.DrawRectangle(m_SelPen, 0, 0, Width-2, Height-2);
            }
            base.OnPaint(e);
        }
        #endregion
        #region private function
        /// <summary>
        /// Only browsers respond; the error page replaces the current page, with true as the second
        /// argument to LoadPage.
        /// </summary>
        private void OnPageSecurityErr(object sender, EventArgs e)
        {
            if (sender is OCBrowser)
            {
                OCBrowser browser = (OCBrowser)sender;
                browser.LoadPage(m_szPageSecurityErrXML, true);
            }

        }
        /// <summary>
        /// Finds the cycle edit by the PageName in the event, not by sender. The fake focus is
        /// moved from the previous target to the new component, and if several entries share the
        /// name, the last match ends up active.
        /// </summary>
        void CycleEdit_OnFocusChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            for (int i = 0; i < m_CycleEditList.Count; ++i)
                if (m_CycleEditList[i].PageName == e.PageName)
                {
                    SetFakeFocus(FakeFocus.HideFakeFocus);
                    ActiveBrowserOrCycleEdit.Type = BrowserType.Cycleedit;
                    ActiveBrowserOrCycleEdit.Cycleedit = m_CycleEditList[i];
                    m_szFocusComponent = e.ComponentName;
                    SetFakeFocus(FakeFocus.ShowFakeFocus);
                }
        }
        /// <summary>
        /// Same switch as the cycle-edit handler, but for browsers: matched by PageName, with fake
        /// focus moved to the new component.
        /// </summary>
        void Browser_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            for (int i = 0; i < m_BrowserList.Count; ++i)
                if (m_BrowserList[i].PageName == e.PageName)
                {
                    SetFakeFocus(FakeFocus.HideFakeFocus);
                    ActiveBrowserOrCycleEdit.Type = BrowserType.OCBrowser;
                    ActiveBrowserOrCycleEdit.Browser = m_BrowserList[i];
                    m_szFocusComponent = e.ComponentName;
                    SetFakeFocus(FakeFocus.ShowFakeFocus);
                }
        }
        /// <summary>
        /// 給Screen 跟Screen 裡面每一個control 都加上mouseEvent
        /// </summary>
        private void AddControlsMouseMoveEvent(Control.ControlCollection controls)
        {
            // Walks nested containers recursively. The panel itself is subscribed only on the
            // top-level call, detected by comparing the collection with this.Controls.
            foreach (Control item in controls)
            {
                item.MouseMove += new MouseEventHandler(ChildControl_MouseMove);

                if (item.Controls.Count > 0)
                {
                    AddControlsMouseMoveEvent(item.Controls);
                }
            }
            if (controls == this.Controls)
                this.MouseMove += new MouseEventHandler(ChildControl_MouseMove);
        }
        /// <summary>
        /// 給Screen 跟Screen 裡面每一個control 都加上Mouse 可移動event
        /// </summary>
        /// <param name="controls"></param>
        private void AddControlsMouseClickEvent(Control.ControlCollection controls)
        {
            foreach (Control item in controls)
            {
                item.MouseDown += new MouseEventHandler(ChildControl_MouseDown);
                item.MouseUp += new MouseEventHandler(ChildControl_MouseUp);

                if (item.Controls.Count > 0)
                {
                    AddControlsMouseClickEvent(item.Controls);
                }
            }
            this.MouseDown += new MouseEventHandler(ChildControl_MouseDown);
            this.MouseUp += new MouseEventHandler(ChildControl_MouseUp);
        }

        /// <summary>
        /// Starts a drag only when the screen is shown and movable, remembering where the pointer
        /// went down.
        /// </summary>
        private void ChildControl_MouseDown(Object sender, MouseEventArgs e)
        {
            if (!m_bShow)
                return;
            if (!m_bMovable)
                return;
            m_pRefPt = new Point(e.X, e.Y);
            m_bMoving = true;
        }
        /// <summary>
        /// Ends a drag under the same shown-and-movable conditions that started it.
        /// </summary>
        private void ChildControl_MouseUp(Object sender, MouseEventArgs e)
        {
            if (!m_bShow)
                return;
            if (!m_bMovable)
                return;
            m_bMoving = false;
        }
        /// <summary>
        /// Calls MouseHandlerProc on every real position change, dragging or not, then moves the
        /// panel by the offset from m_pRefPt. For example, with the reference at (10, 5) and the
        /// pointer at (14, 8), the panel moves by (4, 3). Moving the panel brings the pointer back
        /// near the reference point.
        /// </summary>
        private void ChildControl_MouseMove(Object sender, MouseEventArgs e)
        {
            if ((e.X != m_nPrevX || e.Y != m_nPrevY))//當滑鼠有移動時
            {
                if (e.X != -1 && e.Y != -1 && MouseHandlerProc != null)
                {
                    MouseHandlerProc();
                }
            }
            m_nPrevX = e.X;
            m_nPrevY = e.Y;

            if (!m_bMoving)
                return;

            Point TmpPoint = new Point(e.X, e.Y);
            if (TmpPoint == m_pRefPt)
                return;

            int nXOffset = TmpPoint.X - m_pRefPt.X;
            int nYOffset = TmpPoint.Y - m_pRefPt.Y;
            this.MoveScreen(this.Location.X + nXOffset, this.Location.Y + nYOffset);
        }
        /// <summary>
        /// Rejects the whole move if any edge would leave the range 0..Platform.nScrWidth or
        /// 0..Platform.nScrHeight. For example, a 730-wide panel moved to x 300 on a 1024-wide
        /// screen ends at 1030 and is ignored.
        /// </summary>
        private void MoveScreen(int nX, int nY)
        {
            if (nX < 0 ||
                nX + this.Size.Width > Platform.nScrWidth ||
                nY < 0 ||
                nY + this.Size.Height > Platform.nScrHeight)
                return;
            Location = new Point(nX, nY);
            Refresh();
        }
        /// <summary>
        /// ReLayout scales the design coordinates, and the font scales by ScreenStretch. Setting
        /// ClientSize raises Resize, so OnResize then moves the close button from its design
        /// position to the right edge and widens the title.
        /// </summary>
        private void InitScrPopupBase()
        {
            if (m_bShowCloseButton)
            {
                m_Btn_Close = new Button();
                m_Btn_Close.TabIndex = 100;
                m_Btn_Close.Location = ReLayout.Point(700, 0);
                m_Btn_Close.Size = ReLayout.Size(30, 20);
                m_Btn_Close.Text = "X";
                m_Btn_Close.Click += new EventHandler(Btn_Close_Click);
                Controls.Add(m_Btn_Close);
            }

            if (m_bShowTitle)
            {
                m_Lab_Title = new Label();
                m_Lab_Title.Location = ReLayout.Point(2, 2);
                m_Lab_Title.Size = ReLayout.Size(730, 20);
                m_Lab_Title.TextAlign = ContentAlignment.TopCenter;
                m_Lab_Title.BackColor = Color.FromArgb(0, 128, 255);
                m_Lab_Title.ForeColor = Color.Black;
                m_Lab_Title.Font = new Font(MMIConfig.DefAppFontType, 12F * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            }

            ClientSize = ReLayout.Size(724, 410);
            Controls.Add(m_Lab_Title);
        }
        #endregion
    }
}
