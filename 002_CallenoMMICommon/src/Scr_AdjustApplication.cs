/*
 * Hosts the machine adjustment screen, where one browser control is shared by a display-and-API
 * pair for each adjustment kind. The spindle acceleration, positioning and tapping pairs exist on
 * serial-servo machines; the ball-bar pair always exists. A DoShow action picks the current pair,
 * the user edits parameters, and DoExecuteAdjustment starts the API run. While it runs, a 50 ms
 * timer pulls records from the API. When the CNC reports it is no longer busy, a one-second timer
 * disconnects the API and hands the dump over for results. m_adjustState gates each step, moving
 * from None to SettingParam, Executing, ShowResult and back to SettingParam.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_AdjustApplication : ScreenBase
    {
        /// <summary>
        /// None means no adjustment has been chosen since the screen was initialised or hidden.
        /// SettingParam allows execution and leaving, Executing allows abort, and ShowResult covers
        /// the wait before results are finalised.
        /// </summary>
        private enum AdjustState
        {
            None,SettingParam, Executing, ShowResult
        }

        private OCBrowser m_ocbAdjust = null;
        /// <summary>
        /// The selected pair. Both stay null until a DoShow action assigns them and are cleared
        /// again by On_Hide, so the handlers that use them rely on the state checks.
        /// </summary>
        private AdjustDisplayBase m_CurAdjustDisplay = null;
        private AdjustAPI m_CurAdjustAPI = null;

        /// <summary>
        /// The spindle pairs are created in On_Init only for serial-servo machines and stay null
        /// otherwise, which is why their DoShow actions test for null first.
        /// </summary>
        private SpindleAccDecAdjustDisplay m_SpindleAccDecAdjustDisplay = null;
        private SpindleAccDecAdjustAPI m_SpindleAccDecAdjustAPI = null;
        private SpindlePositioningAdjustDisplay m_SpindlePositioningAdjustDisplay = null;
        private SpindlePositioningAdjustAPI m_SpindlePositioningAdjustAPI = null;
        private SpindleTappingAdjustDisplay m_SpindleTappingAdjustDisplay = null;
        private SpindleTappingAdjustAPI m_SpindleTappingAdjustAPI = null;
        private BallBarAdjustDisplay m_BallBarAdjustDisplay = null; //2013/12/2 add for ballbar adjust
        private BallBarAdjustAPI m_BallBarAdjustAPI = null;

        private Timer m_tmr_DumpData;
        private Timer m_tmr_WaitToShowResult;

        private string m_szHelpName = "";
        private AdjustState m_adjustState;

        /// <summary>
        /// Names the screen, loads it, then registers the menu actions that map command names to
        /// the Do handlers below.
        /// </summary>
        public Scr_AdjustApplication()
        {
            CreateScreen();
            LoadScreen();
            InitFenuActionDic();
        }

        #region implement ScreenBase

        public override void On_Init()
        {
            // The state is reset on every call, but the controls, subscriptions and timers below
            // are only built when isLoaded is false.
            m_adjustState = AdjustState.None;
            if (isLoaded)
            {
                return;
            }
            m_ocbAdjust = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbAdjust);
            m_ocbAdjust.HStretch = ReLayout.HStretch;
            m_ocbAdjust.VStretch = ReLayout.VStretch;
            m_ocbAdjust.Size = ReLayout.Size(this.Width,this.Height);
            m_ocbAdjust.Text = "m_OCBAdjust";
            m_ocbAdjust.BringToFront();
            m_ocbAdjust.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_OCBAdjust_OnHintChanged);
            m_ocbAdjust.OnValueChanged += new OCBrowser.BrowserEventHandler(m_OCBAdjust_OnValueChanged);

            //2013/8/12 为系统加上条件判断，如为串口伺服系统，才初始化下列变量
            if (Machine.isSerialServo)
            {
                //初始化变量
                m_SpindlePositioningAdjustDisplay = new SpindlePositioningAdjustDisplay(m_ocbAdjust);
                // All displays share the one browser and report completion to the same handler.
                m_SpindlePositioningAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);

                m_SpindleAccDecAdjustDisplay = new SpindleAccDecAdjustDisplay(m_ocbAdjust);
                m_SpindleAccDecAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);

                m_SpindleTappingAdjustDisplay = new SpindleTappingAdjustDisplay(m_ocbAdjust);
                m_SpindleTappingAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);

                m_SpindleAccDecAdjustAPI = new SpindleAccDecAdjustAPI();
                m_SpindlePositioningAdjustAPI = new SpindlePositioningAdjustAPI();
                m_SpindleTappingAdjustAPI = new SpindleTappingAdjustAPI();

            }

            //2013/12/2 add for qcFunction
            m_BallBarAdjustDisplay = new BallBarAdjustDisplay(m_ocbAdjust);
            m_BallBarAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);
            m_BallBarAdjustAPI = new BallBarAdjustAPI();

            m_CurAdjustDisplay = null;
            m_CurAdjustAPI = null;

            // Only the ball-bar display reloads its text on a language change.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
            m_tmr_DumpData = new Timer();
            // Polls for records every 50 ms while an adjustment runs; it starts disabled and is
            // enabled by DoExecuteAdjustment.
            m_tmr_DumpData.Interval = 50;
            m_tmr_DumpData.Enabled = false;
            m_tmr_DumpData.Tick += new EventHandler(m_tmr_DumpData_Tick);

            m_tmr_WaitToShowResult = new Timer();
            // One-shot delay: enabled when the CNC goes idle during a run, and disabled again by
            // its own tick.
            m_tmr_WaitToShowResult.Interval = 1000;
            m_tmr_WaitToShowResult.Enabled = false;
            m_tmr_WaitToShowResult.Tick += new EventHandler(m_tmr_WaitToShowResult_Tick);

        }

        public override void On_Show()
        {
            // Status changes are only watched while the screen is shown.
            CncEvent.CncStatusChanged += new EventHandler(CncEvent_CncStatusChanged);
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in On_Show.
            CncEvent.CncStatusChanged -= new EventHandler(CncEvent_CncStatusChanged);
            m_adjustState = AdjustState.None;

            // Lets the active display leave its adjustment before the selection is dropped.
            if (m_CurAdjustDisplay != null)
            {
                m_CurAdjustDisplay.ExitAdjust();
            }
            m_CurAdjustDisplay = null;
            m_CurAdjustAPI = null;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData.Equals(Keys.F9))
            {
                // m_szHelpName is empty until a DoShow action sets it and is not cleared
                // afterwards, so F9 opens the general page only before the first adjustment is
                // chosen.
                if (m_szHelpName.Length == 0)
                {
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpAdjustApplication.htm", ""));
                }
                else
                {
                    RaiseShowHelp(this, new CncHelpEventArgs(m_szHelpName, ""));
                }
            }
        }

        public override void SetChildFocus()
        {
            m_ocbAdjust.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle cr = GetClientRect();
            // Resize can arrive before On_Init has created the browser.
            if (m_ocbAdjust != null)
            {
                m_ocbAdjust.Location = new Point(cr.X, cr.Y);
                m_ocbAdjust.Size = new Size(cr.Width, cr.Height);
            }
            base.OnResize(e);
        }

        #endregion

        #region Help implement

        private void EnableFastKey(Boolean bEnabled)
        {
            // Fast keys are turned off while an adjustment runs and back on when it is aborted or
            // its result is handled.
            Machine.KeyBoard.FastKey fk = Machine.KeyBoard.FastKey.GetFastKey();
            if (bEnabled)
                fk.Enable();
            else
                fk.Disable();
        }

        private void BackPreFenu()
        {
            // Sends the user back to the menu that matches the current display; the ball-bar
            // display has its own menu.
            if (m_CurAdjustDisplay == m_BallBarAdjustDisplay)//2013/12/2 add for qcFunction
            {
                RaiseChangeFenu(this, new HintEventArgs("BallBarAdjustNext"));
            }
            else 
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
            }           
        }
        
        private void CncEvent_CncStatusChanged(object sender, EventArgs e)
        {
            // Busy notifications are ignored; only the first idle report while Executing counts.
            if (Machine.Status.isBusy)
            {
                return;
            }
            if (m_adjustState != AdjustState.Executing)
            {
                return;
            }
            // Leaving Executing here stops later status events from re-arming the timer; record
            // dumping continues until the timer ticks.
            m_adjustState = AdjustState.ShowResult;
            m_tmr_WaitToShowResult.Enabled = true;
        }

        #endregion

        #region Screen init
        

        private void CreateScreen()
        {
            ScreenName = "Scr_SpindleAdjust";
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowAdjust", new DoActionHandler(DoShowAdjust));
            AddAction("DoExitAdjust", new DoActionHandler(DoExitAdjust));
            AddAction("DoShowAccDecAdjust", new DoActionHandler(DoShowAccDecAdjust));
            AddAction("DoShowPositionAdjust", new DoActionHandler(DoShowPositionAdjust));
            AddAction("DoShowTappingAdjust", new DoActionHandler(DoShowTappingAdjust));
            AddAction("DoGenerateAdjustCode", new DoActionHandler(DoGenerateAdjustCode));
            AddAction("DoExecuteAdjustment", new DoActionHandler(DoExecuteAdjustment));
            AddAction("DoAbortExecution", new DoActionHandler(DoAbortExecution));
            AddAction("DoSetSpindlePosition", new DoActionHandler(DoSetSpindlePosition));
            AddAction("DoShowBallBarAdjust", new DoActionHandler(DoShowBallBarAdjust));
            AddAction("DoBallbarZoomIn", new DoActionHandler(DoBallbarZoomIn));
            AddAction("DoBallbarZoomOut", new DoActionHandler(DoBallbarZoomOut));
        }


        #endregion

        #region Fenu Function

        private void DoShowAdjust(object sender, EventArgs e)
        {
            // Without serial servos or spindle ports there is nothing to adjust, so all three
            // spindle adjustment buttons are disabled.
            if (!Machine.isSerialServo || Machine.SerialServo.SpindlePortNoList.Count == 0)
            {
                CustomApi.ChangeFenuBtnAttr("AccDecleration", "Enabled", "False");
                CustomApi.ChangeFenuBtnAttr("Positioning", "Enabled", "False");
                CustomApi.ChangeFenuBtnAttr("Tapping", "Enabled", "False");
                return;
            }
            // Positioning stays disabled when CallenoSpindleCount is zero, even when
            // SpindlePortNoList is not empty.
            if (m_SpindlePositioningAdjustDisplay.CallenoSpindleCount == 0)
            {
                CustomApi.ChangeFenuBtnAttr("Positioning", "Enabled", "False");
            }
        }


        private void DoExitAdjust(object sender, EventArgs e)
        {
            // Leaving is allowed only while parameters are being set. In None, Executing or
            // ShowResult the user is warned and sent back to the adjustment menu.
            if (m_adjustState != AdjustState.SettingParam)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::DisconnectBeforeESC"), ResMap.Lookup("MMI::AdjustApplication::Warnning"), Frm_MMIMessageBox.InputButton.OK);
                BackPreFenu();
                return;
            }
            RaiseBrowserAction(this, new ActionEventArgs("DoShowAdjustTuning"));
            RaiseChangeFenu(this, new HintEventArgs("AdjustTuningMenu"));
        }


        private void DoShowAccDecAdjust(object sender, EventArgs e)
        {
            // Null on machines without serial servos.
            if (m_SpindleAccDecAdjustAPI == null) { return; }
            if (!Machine.Status.isModeAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }
            // Help page, display and API are switched together, so later actions use the same
            // pair.
            m_szHelpName = "HelpAccDecAdjust.htm";
            m_CurAdjustDisplay = m_SpindleAccDecAdjustDisplay;
            m_CurAdjustAPI = m_SpindleAccDecAdjustAPI;
            // Show reports whether the display could be prepared. On failure the serial-data
            // message appears, yet the screen still switches and the state still becomes
            // SettingParam.
            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
                CustomApi.ChangeFenuBtnAttr("SetPosition", "Visible", "False");
                CustomApi.ChangeFenuBtnAttr("AdjustGenCode", "Enabled", "True");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));
            }
            RaiseSwitchScreen();
            m_adjustState = AdjustState.SettingParam;
        }


        private void DoShowPositionAdjust(object sender, EventArgs e)
        {
            if (m_SpindlePositioningAdjustDisplay == null) { return; }
            if (!Machine.Status.isModeAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }
            m_szHelpName = "HelpPositionAdjust.htm";
            m_CurAdjustAPI = m_SpindlePositioningAdjustAPI;
            m_CurAdjustDisplay = m_SpindlePositioningAdjustDisplay;
            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
                // Among the spindle views, only positioning shows the SetPosition button;
                // acceleration and tapping hide it.
                CustomApi.ChangeFenuBtnAttr("SetPosition", "Visible", "True");
                CustomApi.ChangeFenuBtnAttr("AdjustGenCode", "Enabled", "True");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));
            }
            RaiseSwitchScreen();
            m_adjustState = AdjustState.SettingParam;
        }

        private void DoShowTappingAdjust(object sender, EventArgs e)
        {
            if (m_SpindleTappingAdjustDisplay == null) { return; }
            if (!Machine.Status.isModeAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }
            m_szHelpName = "HelpTappingAdjust.htm";
            m_CurAdjustAPI = m_SpindleTappingAdjustAPI;
            m_CurAdjustDisplay = m_SpindleTappingAdjustDisplay;
            // Unlike the other spindle views, tapping leaves the AdjustGenCode button attribute as
            // it was.
            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu(this, new HintEventArgs("AdjustNext"));
                CustomApi.ChangeFenuBtnAttr("SetPosition", "Visible", "False");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));
            }
            RaiseSwitchScreen();
            m_adjustState = AdjustState.SettingParam;
        }


        //2013/12/2 add for qcFunction
        private void DoShowBallBarAdjust(object sender, EventArgs e)
        {
            // The ball-bar view ignores the result of Show and always switches to its own menu.
            if (m_BallBarAdjustDisplay == null) { return; }

            if (!Machine.Status.isModeAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }
            m_szHelpName = "HelpBallBarAdjust.htm";
            m_CurAdjustAPI = m_BallBarAdjustAPI;
            m_CurAdjustDisplay = m_BallBarAdjustDisplay;
            m_CurAdjustDisplay.Show();
            RaiseChangeFenu(this, new HintEventArgs("BallBarAdjustNext"));
            RaiseSwitchScreen();
            m_adjustState = AdjustState.SettingParam;
        }



        private void DoSetSpindlePosition(object sender, EventArgs e)
        {
            if (m_SpindlePositioningAdjustDisplay == null) { return; }
            // The spindle angle is written only after OK; the display's return value picks the
            // success or failure message.
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ConfirmSetPosition"), ResMap.Lookup("MMI::AdjustApplication::Warnning"), Frm_MMIMessageBox.InputButton.OKCancel);
            if (result == DialogResult.OK)
            {
                if (m_SpindlePositioningAdjustDisplay.SetSpindlePosition())
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::SetSpindleAngleSuccess"));
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::SetSpindleAngleFail"));
                }
            }
        }

        private void DoGenerateAdjustCode(object sender, EventArgs e)
        {
            // Uses whichever display a DoShow action selected last.
            m_CurAdjustDisplay.GenerateAdjustCode();
        }


        private void DoExecuteAdjustment(object sender, EventArgs e)
        {
            // Ignored unless parameters are being set, so a second request during a run does
            // nothing.
            if (m_adjustState != AdjustState.SettingParam) { return; }

            if (!Machine.Status.isModeAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            // Checks run in order: mode, generated NC code, active axis group, then a final
            // confirmation. Each failure shows its warning and returns.
            if (m_CurAdjustDisplay.isNcCodeEmpty)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NcCodeEmpty"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            if (!m_CurAdjustDisplay.isActiveAxisGroup)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::AxisGroupIncorrect"), ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"), ResMap.Lookup("MMI::AdjustApplication::Warnning"), Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK) { return; }

            List<object> param = m_CurAdjustDisplay.GetAdjustParamList();
            // The display's FinishAdjustment is handed to the API as its completion callback. If
            // Start returns false, the state stays SettingParam and nothing else changes.
            bool started = m_CurAdjustAPI.Start(param, m_CurAdjustDisplay.FinishAdjustment);
            if (!started) { return; } //something wrong

            // State, dump timer, display and fast keys switch only after a successful start.
            m_adjustState = AdjustState.Executing;
            m_tmr_DumpData.Enabled = true;
            m_CurAdjustDisplay.ExecuteAdjustment();
            EnableFastKey(false);
        }

        private void DoAbortExecution(object sender, EventArgs e)
        {
            if (m_adjustState != AdjustState.Executing) { return; }

            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::WarningStopAdjustment"), ResMap.Lookup("MMI::AdjustApplication::Warnning"), Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK) { return; } //user abort ESC

            // The state leaves Executing before the reset, so the idle status that follows does
            // not arm the result timer.
            m_adjustState = AdjustState.SettingParam;
            EnableFastKey(true);
            m_tmr_DumpData.Enabled = false;
            // The CNC is reset before the API is aborted.
            Calleno.OpenCNC.Cnc.ResetCNC();
            m_CurAdjustAPI.Abort();
        }

        
        //2013/12/2 add for qcFunction
        private void DoBallbarZoomIn(object sender, EventArgs e)
        {
            // The cast assumes the current display is the ball-bar one chosen by
            // DoShowBallBarAdjust.
            if (m_BallBarAdjustDisplay == null) { return; }
            ((BallBarAdjustDisplay)m_CurAdjustDisplay).ZoomIn();
        }
        //2013/12/2 add for qcFunction
        private void DoBallbarZoomOut(object sender, EventArgs e)
        {
            if (m_BallBarAdjustDisplay == null) { return; }
            ((BallBarAdjustDisplay)m_CurAdjustDisplay).ZoomOut();
        }


        private void m_OCBAdjust_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Browser events before a DoShow action are dropped; after that, the current display
            // supplies the hint text and handles value changes.
            if (m_adjustState == AdjustState.None)
            {
                return;
            }
            RaisePutHint(this, new HintEventArgs(m_CurAdjustDisplay.OCB_OnHintChanged()));
        }


        private void m_OCBAdjust_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_adjustState == AdjustState.None)
            {
                return;
            }
            m_CurAdjustDisplay.OCB_OnValueChanged(e.ComponentName);
        }

        private void m_AdjustDisplay_OnFinishAdjustment(AdjustEnum.EAdjustState adState)
        {
            // Shared by all displays; success needs no message and unknown states are ignored.
            switch (adState)
            {
                case AdjustEnum.EAdjustState.AD_ABORT:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::UserAbort"));
                    break;
                case AdjustEnum.EAdjustState.AD_SUCCESS:
                    break;
                case AdjustEnum.EAdjustState.AD_FAIL:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::UnExpectedFail"));
                    break;
                default:
                    break;
            }
        }

        private void Param_DoLanguageChange()
        {

            // Reached through the Machine.Param.DoLanguageChange subscription made in On_Init.
            m_BallBarAdjustDisplay.ReloadDescription();
        }

        #endregion

        #region Timer function

        private void m_tmr_DumpData_Tick(object sender, EventArgs e)
        {
            // None means there is no current API, as after On_Hide, so there is nothing to dump
            // from.
            if (m_adjustState == AdjustState.None)
            {
                return;
            }
            // Keeps pulling records through both Executing and ShowResult.
            m_CurAdjustAPI.DumpRecords();
        }

        private void m_tmr_WaitToShowResult_Tick(object sender, EventArgs e)
        {
            // Disabling first makes the one-second timer fire only once per run.
            m_tmr_WaitToShowResult.Enabled = false;
            m_tmr_DumpData.Enabled = false;
            // Dumping stops before the API disconnects and then processes the collected records.
            m_CurAdjustAPI.Disconnect();
            m_CurAdjustAPI.HandleDumpFinish();
            // Returning to SettingParam allows another run or leaving the screen.
            m_adjustState = AdjustState.SettingParam;
            EnableFastKey(true);
        }

        #endregion
    }
}
