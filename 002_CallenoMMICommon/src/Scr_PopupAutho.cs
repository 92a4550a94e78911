/*
 * Runs one popup screen that hosts a single browser page for logging in, resetting a password and
 * changing a password, plus logging out and a forgot-password message. The constructor binds named
 * actions to the handlers. Each Show handler sets m_ShowType, switches the screen and makes its
 * mode's fields visible and enabled. On_Show sizes the window from that mode, Do handlers pass
 * field values to AuthoManager, and DoExit handlers blank the fields and leave. On_Hide hides and
 * disables the mode's fields, unregisters page updates and resets m_ShowType to Null, so every
 * mode starts from the same hidden page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 登入、登出、更改密碼、重設密碼為不同的畫面，
    /// 用ShowManager一起訂在同一個子畫面切換
    /// </summary>
    public class Scr_PopupAutho : ScreenBase
    {
        
        /// <summary>
        /// Null means no mode is active: On_Show then skips sizing and refresh, On_Hide clears no
        /// fields, and the focus handler changes no hint.
        /// </summary>
        private enum EShowType { Null, StdLogIn, ResetPassword, ChangePassword };

        /// <summary>
        /// Current mode. It is set by the Show handlers and read by On_Show, On_Hide and the focus
        /// handler. On_Hide sets it back to Null.
        /// </summary>
        private EShowType m_ShowType;
        /// <summary>
        /// The one browser whose page holds the fields of all modes; the modes differ only in which
        /// components are visible and enabled.
        /// </summary>
        private OCBrowser m_ocbActive;
        /// <summary>
        /// Scaled in On_Init from 340x190; used for the login and reset modes, which show two
        /// inputs.
        /// </summary>
        private Size m_SizeForStdLogIn;
        /// <summary>
        /// Scaled from 340x230, 40 units taller than the login size; used only when the three
        /// password inputs of the change mode are shown.
        /// </summary>
        private Size m_SizeForChangePwd; 

        /// <summary>
        /// 初始化
        /// </summary>
        public Scr_PopupAutho()
        {
            // Handlers are bound by string name here, so renaming an action string cuts off any
            // caller that uses the old name.
            CreateScreen();
        }

        /// <summary>
        /// 畫面的初始化前處理
        /// </summary>
        public override void On_Init()
        {
            // One-time guard: a second pass would create another browser, add it to the screen and
            // subscribe its focus event again.
            if (isLoaded)
                return;
            ScreenName = "ScrPopupAutho";

            // The browser takes the same stretch factors as the rest of the layout, so the page
            // scales with the screen.
            double thHStretch = ReLayout.HStretch;
            double thVStretch = ReLayout.VStretch;
            m_ocbActive = new OCBrowser();
            m_ocbActive.HStretch = thHStretch;
            m_ocbActive.VStretch = thVStretch;
            m_ocbActive.Location = new Point(0, 0);
            // Refresh stays off until On_Show turns it on, and On_Hide turns it off again.
            m_ocbActive.RefreshEnabled = false;
            AddBrowserControlIntoScreen(m_ocbActive);
            // Focus changes drive both the input hints and the key-log protection flag below.
            m_ocbActive.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ActiveOCB_OnFocusChanged);
            m_SizeForStdLogIn = ReLayout.Size(340, 190);
            m_SizeForChangePwd = ReLayout.Size(340, 230);            

            // The page is loaded once; every mode reuses the components from this one page.
            m_ocbActive.LoadPage(Paths.Res.RePath("\\Common\\AppData\\AuthoPopup.xml"), true);
        }
        public override void On_Show()
        {
            // Without a mode set by a Show handler, size, registration and refresh are left as
            // they were.
            if (m_ShowType != EShowType.Null)
            {
                if (m_ShowType == EShowType.ChangePassword)
                    this.ClientSize = m_SizeForChangePwd;
                else
                    this.ClientSize = m_SizeForStdLogIn;
                // The browser takes the screen's outer Size, read after ClientSize has just
                // changed it.
                m_ocbActive.Size = this.Size;
                m_ocbActive.BringToFront();
                // Paired with UnRegisterPageUpdateInfo in On_Hide, which runs for every mode.
                m_ocbActive.RegisterPageUpdateInfo();
                m_ocbActive.RefreshEnabled = true;
            }
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // 清除畫面欄位
            switch (m_ShowType)
            {
                // Login and reset share the name and password inputs, so both are cleared the same
                // way.
                case EShowType.StdLogIn:
                case EShowType.ResetPassword:
                    // Fields are disabled as well as hidden, so the next Show handler starts from
                    // a hidden page and turns on only its own fields.
                    m_ocbActive.ComponentProperty["Inp_UserName.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Inp_UserPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Lab_Name.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Lab_Password.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_UserName.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_UserPassword.Visible"] = "False";
                    break;
                case EShowType.ChangePassword:
                    m_ocbActive.ComponentProperty["Inp_NowPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Inp_NewPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Lab_NowPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Lab_NewPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Lab_ConfirmPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_NowPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_NewPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Visible"] = "False";
                    break;
                default:
                    break;
            }
            // Runs for every mode, Null included, after the mode's fields are hidden.
            m_ocbActive.UnRegisterPageUpdateInfo();
            m_ocbActive.RefreshEnabled = false;
            // Reset so a later On_Show without a fresh Show handler does nothing, and the focus
            // handler stops putting hints.
            m_ShowType = EShowType.Null;
        }

        /// <summary>
        /// 鍵盤事件，處理防止操作失誤
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the four password inputs are guarded; keys in the name input leave the flag
            // alone.
            if (m_szFocusComponent == "Inp_UserPassword"
                || m_szFocusComponent == "Inp_NowPassword"
                || m_szFocusComponent == "Inp_NewPassword"
                || m_szFocusComponent == "Inp_ConfirmPassword")
            {
                // KeyCode excludes modifier bits, so letter, top-row digit and numeric-keypad
                // digit keys fall inside these ranges with or without modifiers.
                if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) // 0x41-0x5A
                    || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
                    || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
                {
                    // The flag is only set here and never cleared in this class.
                    MMIApi.bProtectOPLogPostKeydown = true;
                }
            }
        }

        public override void SetChildFocus()
        {
            // Focus goes to the page's first component, whichever mode's fields are currently
            // enabled.
            m_ocbActive.SetFocusFirst();
        }

        /// <summary>
        /// 建立畫面Action
        /// </summary>
        private void CreateScreen()
        { 
            // stdlogIn
            AddAction("ShowLogIn", new DoActionHandler(ShowLogIn));
            // The login, reset and change modes each have a Show, a Do and a DoExit action.
            AddAction("DoLogIn", new DoActionHandler(DoLogIn));
            AddAction("DoExitLogIn", new DoActionHandler(DoExitLogIn));
            // logOut
            AddAction("DoLogOut", new DoActionHandler(DoLogOut));
            // reset&forget Pwd
            AddAction("ShowForgetPassword", new DoActionHandler(ShowForgetPassword));
            // Reset reuses the login fields; only the captions and the AuthoManager call differ.
            AddAction("ShowResetPassword", new DoActionHandler(ShowResetPassword));
            AddAction("DoResetPassword", new DoActionHandler(DoResetPassword));
            AddAction("DoExitResetPassword", new DoActionHandler(DoExitResetPassword));
            // changePwd
            AddAction("ShowChangePassword", new DoActionHandler(ShowChangePassword));
            AddAction("DoChangePassword", new DoActionHandler(DoChangePassword));
            AddAction("DoExitChangePassword", new DoActionHandler(DoExitChangePassword));
        }

        #region StdLogIn事件
        /// <summary>
        /// LogIn畫面事件
        /// </summary>
        private void ShowLogIn(object sender, EventArgs e)
        {
            m_ShowType = EShowType.StdLogIn;
            // The mode is set before the screen switch because On_Show does nothing while it is
            // Null and picks the window size from it.
            RaiseSwitchScreen();

            // Captions come from ResMap keys; Lab_Password gets a different key here than in the
            // reset mode, since both modes share that label.
            m_ocbActive.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleLogIn");
            m_ocbActive.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptInputNamePwd");
            m_ocbActive.ComponentProperty["Lab_Password.Caption"] = ResMap.Lookup("Autho::Lab_Password");
            m_ocbActive.ComponentProperty["Lab_Name.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_Password.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Enabled"] = "True";
        }
        private void DoLogIn(object sender, EventArgs e)
        {
            string szMsg = "";
            bool blnSuccess = false;

            // Values are read as raw text with ToString and passed on unchanged.
            string szUserName = m_ocbActive.ComponentValue["Inp_UserName"].ToString();
            string szPassword = m_ocbActive.ComponentValue["Inp_UserPassword"].ToString();

            // On failure AuthoManager fills szMsg through ref; it is shown as an error and the
            // popup stays open so the user can try again.
            blnSuccess = AuthoManager.LogIn(szUserName, szPassword, ref szMsg);
            if (!blnSuccess)
            {
                ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                return;
            }
            // Reached only after a successful login.
            CustomApi.Fbr_FunctionKey.LinkTo("..");
        }
        private void DoExitLogIn(object sender, EventArgs e)
        {
            // EmptyVal is set to "accept" just around writing an empty Value and then back to
            // "ignor", so the blank is written under the first setting and the field keeps the
            // second afterward.
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserName.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";
            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";
            // Fields are blanked before the exit, so the next opening shows no old name or
            // password.
            RaiseExitScreenEvent(this);
        }
        #endregion

        #region LogOut事件
        private void DoLogOut(object sender, EventArgs e)
        {
            // Logs out without changing the mode, the fields or the screen.
            AuthoManager.LogOut();
        }
        #endregion
        #region forget Pwd事件
        private void ShowForgetPassword(object sender, EventArgs e)
        {
            // Only shows a message box with an OK button; m_ShowType and the fields are unchanged.
            ShowMessageBox.Show(ResMap.Lookup("Autho::ForgetPassword"),
                                ResMap.Lookup("Autho::TitleForgetPassword"), Frm_MMIMessageBox.InputButton.OK);
        }
        #endregion

        #region Reset Password事件
        /// <summary>
        /// Reset畫面事件
        /// </summary>
        private void ShowResetPassword(object sender, EventArgs e)
        {
            // Same field set as the login mode, with reset captions.
            m_ShowType = EShowType.ResetPassword;
            RaiseSwitchScreen();

            m_ocbActive.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleResetPassword");
            m_ocbActive.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptResetPwd");
            m_ocbActive.ComponentProperty["Lab_Password.Caption"] = ResMap.Lookup("Autho::Lab_ResetPassword");
            m_ocbActive.ComponentProperty["Lab_Name.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_Password.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Enabled"] = "True";
        }
        private void DoResetPassword(object sender, EventArgs e)
        {
            string szMsg = "";
            bool blnSuccess = false;
            string szUserName = m_ocbActive.ComponentValue["Inp_UserName"].ToString();
            string szPassword = m_ocbActive.ComponentValue["Inp_UserPassword"].ToString();

            // The password input carries the value for the reset, sent with the user name.
            blnSuccess = AuthoManager.ResetPassword(szUserName, szPassword, ref szMsg);
            if (!blnSuccess)
            {
                ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                return;
            }
            // The success message is shown before the navigation, which also happens only on
            // success.
            ShowMessageBox.Show(ResMap.Lookup("Autho::ResetPasswordSuccess"), ResMap.Lookup("Autho::Success"));
            CustomApi.Fbr_FunctionKey.LinkTo("..");            
        }
        private void DoExitResetPassword(object sender, EventArgs e)
        {
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserName.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";
            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";
            RaiseExitScreenEvent(this);
        }
        #endregion

        #region Change Password事件
        /// <summary>
        /// Change畫面事件
        /// </summary>
        private void ShowChangePassword(object sender, EventArgs e)
        {
            m_ShowType = EShowType.ChangePassword;
            RaiseSwitchScreen();

            m_ocbActive.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleChangePassword");
            m_ocbActive.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptChangePwd");
            m_ocbActive.ComponentProperty["Lab_NowPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_NewPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_ConfirmPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_NowPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_NewPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_NowPassword.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_NewPassword.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Enabled"] = "True";
        }
        private void DoChangePassword(object sender, EventArgs e)
        {
            string szMsg = "";
            bool blnSuccess = false;
            string szNowPwd = m_ocbActive.ComponentValue["Inp_NowPassword"].ToString();
            string szNewPwd = m_ocbActive.ComponentValue["Inp_NewPassword"].ToString();
            string szConfirmPwd = m_ocbActive.ComponentValue["Inp_ConfirmPassword"].ToString();

            // This handler does no check of its own; the three strings go to ChangePassword, and
            // any check between them is left to that call.
            blnSuccess = AuthoManager.ChangePassword(szNowPwd, szNewPwd, szConfirmPwd, ref szMsg);
            if (!blnSuccess)
            {
                ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup("Autho::ChangePasswordSuccess"), ResMap.Lookup("Autho::Success"));
            CustomApi.Fbr_FunctionKey.LinkTo("..");
        }
        private void DoExitChangePassword(object sender, EventArgs e)
        {
            // All three inputs of the change mode get the same EmptyVal sequence as the login
            // fields.
            m_ocbActive.ComponentProperty["Inp_NowPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_NowPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_NowPassword.EmptyVal"] = "ignor";
            m_ocbActive.ComponentProperty["Inp_NewPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_NewPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_NewPassword.EmptyVal"] = "ignor";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.EmptyVal"] = "ignor";
            RaiseExitScreenEvent(this);
        }
        #endregion

        #region Component 事件
        /// <summary>
        /// Puts the hint that fits the mode and the focused input, then sets the key-log flag when
        /// a password input has focus.
        /// </summary>
        private void m_ActiveOCB_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            switch (m_ShowType)
            {
                case EShowType.StdLogIn:
                    if (m_szFocusComponent == "Inp_UserPassword")
                    {
                        // The name is read as the Value property string through ComponentProperty,
                        // not through ComponentValue.
                        string szName = m_ocbActive.ComponentProperty["Inp_UserName.Value"];
                        // The number is fetched before the empty-name check, so GetValidatedNumber
                        // runs even for an empty name.
                        string szValidatedNumber = AuthoManager.GetValidatedNumber(szName);
                        
                        // With no user name or no validated number there is nothing to show, so
                        // the switch is left and the current hint stays as it is.
                        if (szName.Length == 0 || szValidatedNumber.Length == 0)
                            break;

                        // 如果是Syntec@Root，就打出ValidateNumber
                        if (szName == "CALLENO")
                            RaisePutHint(this, new HintEventArgs(string.Format(ResMap.Lookup("Autho::LogInValidateNumberHint"), szValidatedNumber)));
                    }
                    else
                        RaisePutHint(this, new HintEventArgs(""));
                    // Leaving the case skips nothing below: the key-log check after the switch
                    // still runs.
                    break;
                // Reset inverts the name test of login: the hint is put for every non-empty name
                // except the single fixed name. For example, name "OP1" with number "123" puts the
                // reset hint formatted with "123".
                case EShowType.ResetPassword:
                    // Any other focused component puts an empty hint instead.
                    if (m_szFocusComponent == "Inp_UserPassword")
                    {
                        string szName = m_ocbActive.ComponentProperty["Inp_UserName.Value"];
                        string szValidatedNumber = AuthoManager.GetValidatedNumber(szName);

                        // Same early exit as in login: with an empty name or number, the current
                        // hint is left as it is.
                        if (szName.Length == 0 || szValidatedNumber.Length == 0)
                            break;

                        // 如果不是Syntec@Root，就打出ValidateNumber
                        if (szName != "CALLENO")
                            RaisePutHint(this, new HintEventArgs(string.Format(ResMap.Lookup("Autho::ResetValidateNumberHint"), szValidatedNumber)));
                    }
                    else
                        RaisePutHint(this, new HintEventArgs(""));
                    break;
                case EShowType.ChangePassword:
                    // Only the new and confirm inputs get the expression hint; the
                    // current-password input gets an empty hint.
                    if (m_szFocusComponent == "Inp_NewPassword"
                        || m_szFocusComponent == "Inp_ConfirmPassword")
                        RaisePutHint(this, new HintEventArgs(ResMap.Lookup("Autho::ExpressionHint")));
                    else
                        RaisePutHint(this, new HintEventArgs(""));
                    break;
                // With no mode active, the hint is left untouched.
                default:
                    break;
            }

            // 防誤打
            if (m_szFocusComponent == "Inp_UserPassword"
                || m_szFocusComponent == "Inp_NowPassword"
                || m_szFocusComponent == "Inp_NewPassword"
                || m_szFocusComponent == "Inp_ConfirmPassword")
            {
                // Set when focus reaches a password input as well as on key presses, for every
                // mode, even after an early break from the switch.
                MMIApi.bProtectOPLogPostKeydown = true;
            }
        }
        #endregion
    }
}
