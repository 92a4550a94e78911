/*
 * Hosts a parameter page loaded from ParamSet.xml in an OCBrowser and connects it to the system
 * clock, the CNC operating mode and a program font size setting. On_Init builds the browser and a
 * 300 ms timer. On_Show then registers polling, enables browser refresh and starts the timer, and
 * On_Hide switches all three off again. While the screen is shown, each timer tick overwrites the
 * date, time and operating mode fields with live values. When an editor closes, the field that had
 * focus decides whether the Windows date, the Windows time or the machine unit mode changes;
 * errors appear in message boxes and focus returns to the browser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_SystemSet : ScreenBase
    {
        /// <summary>
        /// Browser that shows the parameter page. It is created in On_Init, so every member that
        /// uses it expects On_Init to have run first.
        /// </summary>
        private Calleno.OpenCNC.Forms.OCBrowser m_ocbParamSet;

        /// <summary>
        /// Once On_Init sets it up it ticks every 300 ms, but it is enabled only between On_Show
        /// and On_Hide.
        /// </summary>
        System.Windows.Forms.Timer m_tmr300ms = new System.Windows.Forms.Timer();

        //----------------------------------------------------------------------
        // Construction Function
        //----------------------------------------------------------------------
        public Scr_SystemSet()
            : base()
        {
            // CreateScreen sets ScreenName and InitFenuActionDic registers the action; neither
            // touches the browser, which does not exist until On_Init.
            CreateScreen();
            InitFenuActionDic();
        }

        //----------------------------------------------------------------------
        // Implement of Abstract Method : ScreenBase
        //----------------------------------------------------------------------
        public override void On_Init()
        {
            // Once isLoaded is true, the browser, timer and handlers are left as they are, so the
            // event handlers are not attached a second time.
            if (this.isLoaded) return;

            m_ocbParamSet = new Calleno.OpenCNC.Forms.OCBrowser();
            m_tmr300ms = new System.Windows.Forms.Timer();

            AddBrowserControlIntoScreen(m_ocbParamSet);
            m_ocbParamSet.HStretch = ReLayout.HStretch;
            m_ocbParamSet.VStretch = ReLayout.VStretch;
            m_ocbParamSet.Size = new Size(this.Width, this.Height);
            m_ocbParamSet.Text = "OCB_ParamSet";
            m_ocbParamSet.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ParamSet_OnRequestEdit);
            m_ocbParamSet.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_ParamSet_OnEditorClose);
            m_ocbParamSet.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_ParamSet_OnErrorMessage);
            m_ocbParamSet.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_ParamSet_OnHintChanged);

            // Refresh stays off until On_Show, so the page is not refreshed while the screen is
            // hidden.
            m_ocbParamSet.RefreshEnabled = false;

            m_ocbParamSet.BringToFront();
            m_tmr300ms.Interval = 300;
            // The timer starts disabled; On_Show turns it on.
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);

            // The layout comes from ParamSet.xml under the resource path; the Inp_ component names
            // used in this class refer to components on that page.
            m_ocbParamSet.LoadPage(Paths.Res.RePath("\\Common\\AppData\\ParamSet.xml"), true);
            m_ocbParamSet.Visible = true;
        }

        public override void On_Show()
        {
            PutMainTitle("STR::MMI::Parameter::Title");
            // The font size field is rewritten from MMIConfig on every show, so a value changed
            // elsewhere appears when the screen returns.
            m_ocbParamSet.ComponentProperty["Inp_ProgFontSize.Value"] = MMIConfig.ScrParam_ProgFontSize.ToString();

            // Polling is registered before refresh and the timer are switched on.
            RegisterPollingDevice();
            m_ocbParamSet.RefreshEnabled = true;
            this.m_tmr300ms.Enabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            this.m_tmr300ms.Enabled = false;
            m_ocbParamSet.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // F9 opens this screen's help page; this override acts on no other key.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs("HelpParamSet.htm", ""));
            }
        }

        public override void SetChildFocus()
        {
            m_ocbParamSet.Focus();
        }

        /// <summary>
        /// Issues the command to the CNC to periodically stream the Own buffer we contain.
        /// </summary>
        public override void RegisterPollingDevice()
        {
            // Outside TCP mode nothing is registered. UnRegisterPollingDevice skips in the same
            // case, so the two calls stay paired.
            if (!OcApiTCP.IsTCPMode()) return;
            m_ocbParamSet.RegisterPageUpdateInfo();
        }

        /// <summary>
        /// Called when we are hiding, this tells the CNC to stop streaming our buffer.
        /// </summary>
        public override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode()) return;
            // Unregisters by the browser's window handle.
            Cnc.UnRegisterDeviceBuffer(m_ocbParamSet.Handle);
        }

        //----------------------------------------------------------------------
        // Sub-Functions for Construction
        //----------------------------------------------------------------------
        private void CreateScreen()
        {
            this.ScreenName = "Scr_SystemSet";
        }

        private void InitFenuActionDic()
        {
            // Binds the action name to DoSystemSet, which raises the screen switch request.
            this.AddAction("DoSystemSet", new DoActionHandler(DoSystemSet));
        }

        //----------------------------------------------------------------------
        // event handler for FenuActionDic
        //----------------------------------------------------------------------
        void DoSystemSet(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen();
        }

        //----------------------------------------------------------------------
        // event handler for Controls
        //----------------------------------------------------------------------
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // A single DateTime.Now read feeds all six fields, so they show the same instant.
            DateTime time = DateTime.Now;

            m_ocbParamSet.ComponentProperty["Inp_DateSetYear.Value"] = time.Year.ToString();
            m_ocbParamSet.ComponentProperty["Inp_DateSetMonth.Value"] = time.Month.ToString();
            m_ocbParamSet.ComponentProperty["Inp_DateSetDay.Value"] = time.Day.ToString();

            // Time parts are zero-padded to two digits, so 9:05:03 shows as 09, 05 and 03; date
            // parts are not padded.
            m_ocbParamSet.ComponentProperty["Inp_TimeSetHour.Value"] = time.Hour.ToString("00");
            m_ocbParamSet.ComponentProperty["Inp_TimeSetMinute.Value"] = time.Minute.ToString("00");
            m_ocbParamSet.ComponentProperty["Inp_TimeSetSecond.Value"] = time.Second.ToString("00");

            // The operating mode is polled from the CNC state on each tick and shown as its
            // integer value.
            m_ocbParamSet.ComponentProperty["Inp_OpMode.Value"] = Cnc.State.Polling((int)CncCntlEnum.ECncCntlID.OpMode).ToString();
        }

        private void OCB_ParamSet_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the EditSystemSet permission, the input line is raised and the edit request
            // is marked handled before any other check runs.
            if (!AuthoManager.CheckActionValid("EditSystemSet"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
                return;
            }
            // The request is also marked handled when the input box on the background browser is
            // empty.
            if (CustomApi.OCB_Backgnd.ComponentProperty["Inl_Inputbox.Value"] == "")
            {
                e.bHandled = true;
            }
        }

        private void OCB_ParamSet_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            string szValue;
            bool bDone = false;
            bool bDone2 = false;
            // The date and time are captured once on entry, and every part not being edited is
            // taken from this snapshot.
            DateTime time = DateTime.Now;

            // The new value is read from the component that had focus when the editor closed, with
            // surrounding spaces trimmed.
            szValue = m_ocbParamSet.ComponentProperty[m_szFocusComponent + ".Value"];
            szValue = szValue.Trim();

            if (m_szFocusComponent.StartsWith("Inp_DateSet") == true)
            {
                try
                {
                    switch (m_szFocusComponent)
                    {
                        case "Inp_DateSetYear":
                            // Only the edited part changes. For example, on day 15 of year Y,
                            // setting the month to "3" calls SetSystemDate(Y, 3, 15).
                            bDone = Tools.WinOS.SetSystemDate(Convert.ToInt16(szValue), Convert.ToInt16(time.Month), Convert.ToInt16(time.Day));
                            break;
                        case "Inp_DateSetMonth":
                            bDone = Tools.WinOS.SetSystemDate(Convert.ToInt16(time.Year), Convert.ToInt16(szValue), Convert.ToInt16(time.Day));
                            break;
                        case "Inp_DateSetDay":
                            bDone = Tools.WinOS.SetSystemDate(Convert.ToInt16(time.Year), Convert.ToInt16(time.Month), Convert.ToInt16(szValue));
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                    // Convert.ToInt16 throws on empty or non-numeric text and on values outside
                    // -32768..32767, which lands here; the date error is shown and the rest of the
                    // method is skipped.
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::DateInputError"),
                        ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
                // A false result from SetSystemDate gets the same message and also ends the
                // method.
                if (!bDone)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::DateInputError"),
                        ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
            }
            if (m_szFocusComponent.StartsWith("Inp_TimeSet") == true)
            {
                try
                {
                    switch (m_szFocusComponent)
                    {
                        case "Inp_TimeSetHour":
                            // Follows the same pattern as the date case. For example, setting the
                            // minute to "30" at 14:05:20 calls SetSystemTime(14, 30, 20), with the
                            // seconds taken from the snapshot.
                            bDone2 = Tools.WinOS.SetSystemTime(Convert.ToInt16(szValue), Convert.ToInt16(time.Minute), Convert.ToInt16(time.Second));
                            break;
                        case "Inp_TimeSetMinute":
                            bDone2 = Tools.WinOS.SetSystemTime(Convert.ToInt16(time.Hour), Convert.ToInt16(szValue), Convert.ToInt16(time.Second));
                            break;
                        case "Inp_TimeSetSecond":
                            bDone2 = Tools.WinOS.SetSystemTime(Convert.ToInt16(time.Hour), Convert.ToInt16(time.Minute), Convert.ToInt16(szValue));
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TimeInputError"),
                        ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
                if (!bDone2)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TimeInputError"),
                        ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
            }
            // The mode changes only when the machine reports it is not busy. Otherwise a message
            // says it cannot be modified, and the field keeps the typed text until the next timer
            // tick rewrites it.
            if (m_szFocusComponent == "Inp_OpMode")
            {
                int nControlType = Machine.Param.ControlType;
                if (Machine.Status.isNotBusy)
                {
                    // The field text is parsed with Utility.IntParse and cast straight to Mode.
                    Machine.UnitMode.SystemUnitMode = (Machine.UnitMode.Mode)Utility.IntParse(m_ocbParamSet.ComponentProperty["Inp_OpMode.Value"]);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::CannotModifyOp"),
                        ResMap.Lookup("MMI::Parameter::Title"));
                }
            }
        }

        private void OCB_ParamSet_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // The error is shown first, and then focus goes back to the browser.
            this.OnErrorMessage(e);
            m_ocbParamSet.Focus();
        }

        private void OCB_ParamSet_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current HintLine as a hint event.
            RaisePutHint(this, new ScreenBase.HintEventArgs(m_ocbParamSet.HintLine));
        }

        private void OnErrorMessage(OCBrowser.ErrorMessageEventArgs e)
        {
            // Marks the error handled, then shows the message looked up from its ID under the
            // browser's warning title.
            e.bHandled = true;
            ShowMessageBox.Show(ResMap.Lookup(e.ErrorMessageID), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }
    }
}
