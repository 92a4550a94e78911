/*
 * Drives a servo auto-tuning wizard on a browser page, with function-key actions feeding a
 * TuneFlowManager that steps through flow-chart states. Pressing next at step 1 starts a run for
 * the axis picked in Param1 and hands AT_StateMachine to the manager as its callback. The manager
 * then reports each state, and the callback loads pages, changes the Fenu, fills results and reads
 * the servo. Values travel by component name: the manager gives names whose first character is
 * dropped, and the remaining digits pick the ParamN or ResultN component. The axis index, vendor,
 * step and state fields are shared by the callback and the actions, so a run's axis stays fixed
 * until step 1 comes round again.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon
{
    public class Scr_STAutoTune : ScreenBase
    {
        /// <summary>
        /// DoSetLimit1 and DoSetLimit2 need exactly this many names from the manager: the first
        /// receives the displayed coordinate and the second the axis position command.
        /// </summary>
        const int m_nLimitItemCount = 2;
 
        private OCBrowser m_ocbAutoTune;
        private TuneFlowManager m_tFlowManager;
        /// <summary>
        /// Index into the connected-servo list, taken from Param1 when a run starts; the limit
        /// actions use it to find the axis.
        /// </summary>
        private int m_nAxisIndex;
        /// <summary>
        /// Step number shown on the page; it equals the numeric value of the current state.
        /// DoNextStep starts a new run only while it is 1, and the Result state and
        /// DoShowAutoTuning put it back to 1.
        /// </summary>
        private int m_nLabStep = 1;
        /// <summary>
        /// Armed in SetAxis and cleared after the first SetLimit state, so that coming back to
        /// SetLimit keeps the limit captions already captured.
        /// </summary>
        private bool m_bUpdateLimit;
        /// <summary>
        /// Last state reported by the manager; EXIT_Action asks for an abort only while this is
        /// Tunning.
        /// </summary>
        private FlowChart.AT_State m_State = FlowChart.AT_State.SetAxis;
        /// <summary>
        /// Vendor of the axis chosen at step 1; it picks the Fenu shown at Result and the hint text
        /// set.
        /// </summary>
        private SerialServoEnum.Vendor m_AxisVender = SerialServoEnum.Vendor.VENDOR_UNKNOWN;
        /// <summary>
        /// Only the first entry into AdavncedMode of a run reads the parameters from the servo.
        /// Starting a new run at step 1 sets this back to true.
        /// </summary>
        private bool m_bInitAdvancedPar = true;
        /// <summary>
        /// Last Fenu raised by the callback, raised again when an exit is declined.
        /// </summary>
        private string m_szCurFenu = "ST_AutoTuning_Home";

        /// <summary>
        /// Actions are registered here, before any can be invoked, and the one flow manager is kept
        /// for every run of this screen.
        /// </summary>
        public Scr_STAutoTune()
        {
            ScreenName = "Scr_STAutoTune";
            Location = ReLayout.Point(0, 0);
            ClientSize = ReLayout.Size(800, 470);

            InitFenuActionDic();
			
            m_tFlowManager = new TuneFlowManager();
        }

        /// <summary>
        /// The isLoaded guard keeps the browser from being built twice. Hint changes in the page
        /// are forwarded to the screen's hint line.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_ocbAutoTune = new OCBrowser();

            SuspendLayout();

            AddBrowserControlIntoScreen(m_ocbAutoTune);
            m_ocbAutoTune.HStretch = ReLayout.HStretch;
            m_ocbAutoTune.VStretch = ReLayout.VStretch;
            m_ocbAutoTune.Location = new Point(0, 0);
            m_ocbAutoTune.Size = new Size(Width, Height);
            m_ocbAutoTune.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_ocbAutoTune.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbAutoTun_OnHintChanged);
            DoShowHelp += ShowHelp;
            ResumeLayout(false);
        }

        public override void On_Show()
        {
            Focus();
            m_ocbAutoTune.Focus();
        }

        public override void On_Hide(Object sender, ActionEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(""));
        }

        /// <summary>
        /// An active panel takes every key. Otherwise only F9 is handled, opening a help page named
        /// by the manager's vendor, for example "HelpSTAutoTune_" + vendor name + ".htm".
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(sender, e);
                return;
            }

            if (e.KeyData == System.Windows.Forms.Keys.F9)
            {
                RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs("HelpSTAutoTune_" + m_tFlowManager.GetVendor().ToString() + ".htm", ""));
                return;
            }

        }

        public override void SetChildFocus()
        {
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
                return;
            }
            m_ocbAutoTune.Focus();
        }
        /// <summary>
        /// Before On_Init the browser is still null, hence the check; afterwards it is kept the
        /// size of the client rectangle.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle r = GetClientRect();
            if (m_ocbAutoTune != null)
            {
                m_ocbAutoTune.Location = new Point(r.X, r.Y);
                m_ocbAutoTune.Size = new Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }
        /// <summary>
        /// Each handler is registered under the action name the function keys and pages use to
        /// reach it.
        /// </summary>
        void InitFenuActionDic()
        {
            AddAction("DoShowAutoTuning", DoShowAutoTuning);
            AddAction("DoExitAutoTuning", DoExitAutoTuning);
            AddAction("DoNextStep", DoNextStep);
            AddAction("DoPrevStep", DoPrevStep);
            AddAction("DoSetLimit1", DoSetLimit1);
            AddAction("DoSetLimit2", DoSetLimit2);
            AddAction("DoAbortAutoTuning", DoAbortAutoTuning);
            AddAction("DoSwitchAdvance", DoSwitchAdvance);
            AddAction("DoSwitchNormal", DoSwitchNormal);
            AddAction("DoEnableAuxFunction", DoEnableAuxFunction);
            AddAction("DoJogMotor", DoJogMotor);
            AddAction("DoStopMotor", DoStopMotor);
            AddAction("DoCalculateGain", DoCalculateGain);
            AddAction("DoSetParam", DoSetParam);
            AddAction("ShowPermaStorage", ShowPermaStorage);
        }
        /// <summary>
        /// Callback handed to the manager in StartStep and called for each state. Empty szScr or
        /// szFenu keep the current page or Fenu, and a null ret leaves the results alone. The page
        /// is loaded first so that results and captions land on it. The return value is false only
        /// when the QueryStartTun confirmation is not answered OK, and true otherwise.
        /// </summary>
        bool AT_StateMachine(FlowChart.AT_State state, int nAxisIndex, string szScr, string szFenu, FlowChart.AT_ResultInfo[] ret)
        {
            m_State = state;
            m_nLabStep = (int)state;

            Machine.SerialServo.AxisInfo AxisInfo = Machine.SerialServo.GetAxisInfo(nAxisIndex);
            int nAxisID = AxisInfo.nAxisID;
            if (szScr != "")
            {
                String szLoadPath = Paths.Res.RePath(String.Format(@"\Common\AppData\{0}", szScr));
                m_ocbAutoTune.LoadPage(szLoadPath, true);
            }

            if (szFenu != "")
            {
                m_szCurFenu = szFenu;
                RaiseChangeFenu(this, new HintEventArgs(m_szCurFenu));
            }

            if (ret != null)
                FillResultList(ret);

            // Caption keys end in the step number, for example a state with value 3 gives
            // "Browser::AutoTuning::Chart::Step3".
            m_ocbAutoTune.ComponentProperty["TStep.Caption"] = ResMap.Lookup("Browser::AutoTuning::Chart::Step" + m_nLabStep);
            m_ocbAutoTune.ComponentProperty["TAction.Caption"] = ResMap.Lookup(GetHintMsgPath(AxisInfo, m_nLabStep));
            switch (state)
            {
                case FlowChart.AT_State.SetAxis:
                    {
                        m_bUpdateLimit = true;
                    }
                    break;
                case FlowChart.AT_State.SetLimit:
                    {
                        // A CNC state read at the per-axis offset nAxisID goes into the display
                        // format. For axis ID 2 with a state value of 3, the source becomes "K103"
                        // and the format "Long:3F".
                        int nParamNo = Cnc.State[(int)Calleno.OpenCNC.Cnc.EState.stLIU8_PD40_1_AD + nAxisID];
                        m_ocbAutoTune.ComponentProperty["DCoord.DisplaySource"] = String.Format("K{0}", 101 + nAxisID);
                        m_ocbAutoTune.ComponentProperty["DCoord.DisplayFormat"] = String.Format("Long:{0}F", nParamNo);

                        // On the first SetLimit of a run, both limit pairs are filled by calling
                        // the limit handlers directly, with null event args.
                        if (m_bUpdateLimit)
                        {
                            DoSetLimit1(this, null);
                            DoSetLimit2(this, null);
                            m_bUpdateLimit = false;
                        }
                    }
                    break;
                case FlowChart.AT_State.SetMode:
                    UpdateModeBrowser(nAxisIndex);
                    break;
                case FlowChart.AT_State.QueryStartTun:
                    {
                        DialogResult rs = ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::CheckMachine"), ResMap.Lookup("MMI::AutoTuning::Title::CheckMachine"), Frm_MMIMessageBox.InputButton.OKCancel);
                        if (rs != DialogResult.OK)
                            return false;
                    }
                    break;
                case FlowChart.AT_State.StartTun:
                    UpdateResultBrowser(nAxisIndex);
                    break;
                case FlowChart.AT_State.Result:
                    UpdateResultBrowser(nAxisIndex);

                    // A Calleno axis gets its own result Fenu, which replaces any szFenu raised
                    // above, and the AdvancedMode key is shown only if the manager supports
                    // advanced tuning.
                    if (m_AxisVender == SerialServoEnum.Vendor.VENDOR_CALLENO)
                    {
                        RaiseChangeFenu(this, new HintEventArgs("ST_AutoTuning_Calleno_Result"));
                        CustomApi.Fbr_FunctionKey.Button["AdvancedMode"].Visible = m_tFlowManager.isSupportAdvanceTunging();
                    }
                    else
                    {
                        RaiseChangeFenu(this, new HintEventArgs("ST_AutoTuning_Finish"));
                    }

                    // Resetting to 1 means the next DoNextStep starts a fresh run with whatever
                    // axis Param1 then holds.
                    m_nLabStep = 1;
                    break;
                case FlowChart.AT_State.AdavncedMode:
                    if (m_bInitAdvancedPar)
                    {
                        UpdateModeBrowser(nAxisIndex);
                        m_bInitAdvancedPar = false;
                    }
                    break;
                case FlowChart.AT_State.Tunning:
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns the wizard to its home page. The axis list is refreshed before FillListItems so
        /// that Param1 offers only the servos now connected. m_bInitAdvancedPar is not reset here;
        /// that happens when a run starts.
        /// </summary>
        private void DoShowAutoTuning(Object sender, EventArgs e)
        {

            RaiseSwitchScreen();
            m_ocbAutoTune.LoadPage(Paths.Res.RePath(@"\Common\AppData\AutoTuning_Home.xml"), true);
            m_nLabStep = 1;
            m_State = FlowChart.AT_State.SetAxis;
            m_szCurFenu = "ST_AutoTuning_Home";
            Machine.SerialServo.UpdateAllAxesList();
            m_ocbAutoTune.ComponentProperty["Param1.ListItems"] = FillListItems();
        }

        /// <summary>
        /// Outside Tunning the exit goes through at once. During Tunning, declining the abort
        /// raises the current Fenu again and stays on this screen.
        /// </summary>
        private void DoExitAutoTuning(Object sender, EventArgs e)
        {
            if (!EXIT_Action())
            {
                RaiseChangeFenu(this, new HintEventArgs(m_szCurFenu));
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::EndTuning"));
            RaiseBackPreScreen();
            RaiseChangeFenu(this, new HintEventArgs("AdjustTuningMenu"));
        }

        private void DoPrevStep(Object sender, EventArgs e)
        {
            m_tFlowManager.PrevStep();
        }

        /// <summary>
        /// Starts a run when at step 1, then sends the values of every parameter the manager names
        /// for the current page to NextStep and shows any results that come back.
        /// </summary>
        private void DoNextStep(Object sender, EventArgs e)
        {
            FlowChart.AT_ResultInfo[] ret = null;

            // Param1 must hold a boxed int, or the cast throws. Its values are servo indices from
            // FillListItems; with 3 servos connected, a value of 2 starts a run, while a value of
            // 3 skips the start and goes straight to NextStep.
            if ((m_nLabStep == 1) && (Machine.SerialServo.NumOfConnectServo > (int)m_ocbAutoTune.ComponentValue["Param1"]))
            {
                m_nAxisIndex = (int)m_ocbAutoTune.ComponentValue["Param1"];
                // Re-arms the one-time read of advanced parameters for the new run.
                m_bInitAdvancedPar = true;
                m_tFlowManager.StartStep(m_nAxisIndex, new FlowChart.HandleStateCallback(AT_StateMachine));
                Machine.SerialServo.AxisInfo AxisInfo = Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
                m_AxisVender = AxisInfo.VendorID;
            }

            string[] ParamNameList = m_tFlowManager.GetScrUsedParamName();
            int nArraySize = ParamNameList.Length;
            object[] ParamValueList = new object[nArraySize];
            for (int nIdx = 0; nIdx < nArraySize; nIdx++)
            {
                // For a name such as "P12" the first character is dropped and 12 selects
                // "Param12"; a name whose remainder is not a number throws FormatException.
                int nNameIndex = Convert.ToInt32(ParamNameList[nIdx].Substring(1));
                ParamValueList[nIdx] = m_ocbAutoTune.ComponentValue[String.Format("Param{0}", nNameIndex)];
                //Don't have Name, that is ParamValue is Vacant.
                if (ParamValueList[nIdx].GetType() == typeof(Vacant))
                    ParamValueList[nIdx] = m_ocbAutoTune.ComponentProperty[String.Format("Param{0}.Caption", nNameIndex)];
            }

            // ret is filled by reference, and FillResultList returns at once if it is still null.
            FlowChart.ErrCode rc = m_tFlowManager.NextStep(ParamValueList, ref ret);
            if (rc == FlowChart.ErrCode.Succeed)
            {
                FillResultList(ret);
            }
        }

        /// <summary>
        /// Fills the two SetLimit1 parameter captions: the first takes the coordinate value shown
        /// in DCoord, and the second takes the position command sent to the axis chosen at step 1.
        /// </summary>
        private void DoSetLimit1(Object sender, EventArgs e)
        {
            string[] ParamNameArray;
            int nAxisID, nParamIndex;
            ParamNameArray = m_tFlowManager.QueryActionParamList("SetLimit1");
            if (ParamNameArray == null || ParamNameArray.Length != m_nLimitItemCount)
            {
                ShowMessageBox.Show("ERROR: Set Limit 1st\r\n");
                return;
            }
            Machine.SerialServo.AxisInfo AxisInfo = Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
            nAxisID = AxisInfo.nAxisID;

            nParamIndex = Convert.ToInt32(ParamNameArray[0].Substring(1));
            m_ocbAutoTune.ComponentProperty[String.Format("Param{0}.Caption", nParamIndex)] = m_ocbAutoTune.ComponentProperty["DCoord.Value"];

            nParamIndex = Convert.ToInt32(ParamNameArray[1].Substring(1));
            // Reads one debug value at the per-axis offset nAxisID and keeps element 0.
            double nParamValue = Cnc.DebugVar.Dump((int)Cnc.EDebugVars.axLIU8_SEND_POSI_CMD_1 + nAxisID, 1)[0];
            m_ocbAutoTune.ComponentProperty[String.Format("Param{0}.Caption", nParamIndex)] = nParamValue.ToString();

        }

        /// <summary>
        /// Same steps as DoSetLimit1, using the names the manager lists for SetLimit2.
        /// </summary>
        private void DoSetLimit2(Object sender, EventArgs e)
        {
            string[] ParamNameArray;
            int nAxisID, nParamIndex;
            ParamNameArray = m_tFlowManager.QueryActionParamList("SetLimit2");
            if (ParamNameArray == null || ParamNameArray.Length != m_nLimitItemCount)
            {
                ShowMessageBox.Show("ERROR: Set Limit 2nd\r\n");
                return;
            }
            Machine.SerialServo.AxisInfo AxisInfo = Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
            nAxisID = AxisInfo.nAxisID;

            nParamIndex = Convert.ToInt32(ParamNameArray[0].Substring(1));
            m_ocbAutoTune.ComponentProperty[String.Format("Param{0}.Caption", nParamIndex)] = m_ocbAutoTune.ComponentProperty["DCoord.Value"];

            nParamIndex = Convert.ToInt32(ParamNameArray[1].Substring(1));
            double nParamValue = Cnc.DebugVar.Dump((int)Cnc.EDebugVars.axLIU8_SEND_POSI_CMD_1 + nAxisID, 1)[0];
            m_ocbAutoTune.ComponentProperty[String.Format("Param{0}.Caption", nParamIndex)] = nParamValue.ToString();
        }

        /// <summary>
        /// The confirm result is not used here; EXIT_Action is the only caller that reads it.
        /// </summary>
        private void DoAbortAutoTuning(Object sender, EventArgs e)
        {
            isAbortAutoTuning();
        }

        /// <summary>
        /// Tells the manager which branch of the flow chart to follow next; DoSwitchNormal picks
        /// the other branch.
        /// </summary>
        private void DoSwitchAdvance(Object sender, EventArgs e)
        {
            m_tFlowManager.ChooseCase(FlowChart.Branch.Advanced);
            return;
        }

        private void DoSwitchNormal(Object sender, EventArgs e)
        {
            m_tFlowManager.ChooseCase(FlowChart.Branch.Normal);
            return;
        }

        /// <summary>
        /// Collects the page values just as DoNextStep does, but without the caption fallback for
        /// Vacant values, and passes them to the auxiliary function.
        /// </summary>
        private void DoEnableAuxFunction(Object sender, EventArgs e)
        {

            string[] ParamNameList = m_tFlowManager.GetScrUsedParamName();
            int nArraySize = ParamNameList.Length;
            object[] ParamValueList = new object[nArraySize];
            for (int nIdx = 0; nIdx < nArraySize; nIdx++)
            {
                int nNameIndex = Convert.ToInt32(ParamNameList[nIdx].Substring(1));
                ParamValueList[nIdx] = m_ocbAutoTune.ComponentValue[String.Format("Param{0}", nNameIndex)];
            }

            m_tFlowManager.EnableAuxFunction(ParamValueList);
        }

        private void DoJogMotor(Object sender, EventArgs e)
        {
            m_tFlowManager.JogMotor();
        }

        private void DoStopMotor(Object sender, EventArgs e)
        {
            m_tFlowManager.StopMotor();
        }
        
        /// <summary>
        /// The first listed name is the loop-gain input, and gain k-1 goes to name k. For example,
        /// with names P1, P4 and P5, Param1 is read as the loop gain, the first gain is written to
        /// Param4 and the second to Param5. The gain array must therefore hold at least one fewer
        /// item than the name list.
        /// </summary>
        private void DoCalculateGain(Object sender, EventArgs e)
        {
            string[] ParamNameArray;
            ParamNameArray = m_tFlowManager.QueryActionParamList("CalculateGain");
            if (ParamNameArray == null)
            {
                ShowMessageBox.Show("ERROR: Calculate Gain\r\n");
                return;
            }
            int nParamName = Convert.ToInt32(ParamNameArray[0].Substring(1));
            int nLoopGain = (int)m_ocbAutoTune.ComponentValue[String.Format("Param{0}", nParamName)];

            double[] nGainValue = m_tFlowManager.CalculateGain(nLoopGain);

            for (int nIdx = 1; nIdx < ParamNameArray.Length; nIdx++)
            {
                nParamName = Convert.ToInt32(ParamNameArray[nIdx].Substring(1));
                m_ocbAutoTune.ComponentValue[String.Format("Param{0}", nParamName)] = nGainValue[nIdx - 1];
            }
        }

        /// <summary>
        /// Gathers values just as DoNextStep does, with Vacant values replaced by the component
        /// caption, and hands them to the manager to write.
        /// </summary>
        private void DoSetParam(Object sender, EventArgs e)
        {

            string[] ParamNameList = m_tFlowManager.GetScrUsedParamName();
            int nArraySize = ParamNameList.Length;
            object[] ParamValueList = new object[nArraySize];
            for (int nIdx = 0; nIdx < nArraySize; nIdx++)
            {
                int nNameIndex = Convert.ToInt32(ParamNameList[nIdx].Substring(1));
                ParamValueList[nIdx] = m_ocbAutoTune.ComponentValue[String.Format("Param{0}", nNameIndex)];

                //Don't have Name, that is ParamValue is Vacant.
                if (ParamValueList[nIdx].GetType() == typeof(Vacant))
                    ParamValueList[nIdx] = m_ocbAutoTune.ComponentProperty[String.Format("Param{0}.Caption", nNameIndex)];
            }

            m_tFlowManager.SetParameter(ParamValueList);
        }

        /// <summary>
        /// The motor is stopped before the question, so it stays stopped even if the user answers
        /// No.
        /// </summary>
        private void ShowPermaStorage(Object sender, EventArgs e)
        {
            m_tFlowManager.StopMotor();
            isPermaStorage();
        }

        /// <summary>
        /// A result name such as "R2" sets "Result2.Caption" to the text of its data.
        /// </summary>
        private void FillResultList(FlowChart.AT_ResultInfo[] ret)
        {
            if (ret == null)
                return;

            for (int nIdx = 0; nIdx < ret.Length; nIdx++)
            {
                Int32 Num = Convert.ToInt32((ret[nIdx].Name).Substring(1));
                m_ocbAutoTune.ComponentProperty[String.Format("Result{0}.Caption", Num)] = ret[nIdx].Data.ToString();
            }
        }

        /// <summary>
        /// Builds the item list for the Param1 axis picker. Only servos whose vendor supports auto
        /// tuning are listed, and each item's value is the servo's index, not its position in the
        /// list: with servos 0, 1 and 2 where only 0 and 2 qualify, the values are 0 and 2. With
        /// none connected, the result is just the empty ListItems element.
        /// </summary>
        private string FillListItems()
        {
            string ltstr = "<ListItems>";
            for (int i = 0; i < Machine.SerialServo.NumOfConnectServo; ++i)
            {
                SerialServoEnum.Vendor vendorID = Machine.SerialServo.GetAxisInfo(i).VendorID;
                if (Machine.SerialServo.isSupportAutoTuning(vendorID))
                {
                    ltstr += "<Item>";
                    ltstr += "<ItemCaption>" + Machine.SerialServo.GetAxisInfo(i).szName + "</ItemCaption>";
                    ltstr += "<ItemValue>" + i + "</ItemValue>";
                    ltstr += "</Item>";
                }
            }
            return ltstr += "</ListItems>";
        }

        /// <summary>
        /// Fills each page parameter with its value read from the servo. The HintLabel holds a
        /// command key, or key:description after the first pass, so the part before the colon is
        /// the key looked up for the axis vendor. Empty labels and unknown keys are skipped. A
        /// failed read shows a message and leaves the component unchanged.
        /// </summary>
        void UpdateModeBrowser(int nAxisIndex)
        {

            string[] ParamNameList = m_tFlowManager.GetScrUsedParamName();
            int nArraySize = ParamNameList.Length;
            Machine.SerialServo.AxisInfo AxisInfo = Machine.SerialServo.GetAxisInfo(nAxisIndex);

            for (int i = 0; i < nArraySize; i++)
            {
                int nNameIndex = Convert.ToInt32(ParamNameList[i].Substring(1));
                String ParamName = String.Format("Param{0}", nNameIndex);
                string szLabel = m_ocbAutoTune.ComponentProperty[ParamName + ".HintLabel"];

                if (szLabel.Length == 0)
                    continue;

                Int32 nPortID = AxisInfo.nPortID;
                Int32 nData = 0;
                bool isCommand = (szLabel.IndexOf(":") > -1);
                if (isCommand)
                    szLabel = szLabel.Substring(0, szLabel.IndexOf(":"));

                Calleno.MMICommon.TunningClass.TunningCommand cmd = ServoCmdInfo.FindFuncCmd(AxisInfo.VendorID, szLabel);
                if (cmd == null)
                    continue;

                // The description is appended only once, since later passes find the colon.
                if (!isCommand)
                    m_ocbAutoTune.ComponentProperty[ParamName + ".HintLabel"] += (":" + cmd.szDescription);

                if (!Machine.SerialServo.ReadData(nPortID, cmd.nIndex, cmd.nSubIndex, ref nData))
                {
                    ShowMessageBox.Show("ERROR: Read ServoData\r\n" + "Item = " + szLabel);
                    continue;
                }
                m_ocbAutoTune.ComponentValue[ParamName] = nData;
            }
        }

        /// <summary>
        /// Shows every entry of the vendor's parameter table in the component named category-item.
        /// For example, data 120 with unit rpm is shown as "120 (rpm)". A failed read shows a
        /// message and then still writes 0.
        /// </summary>
        void UpdateResultBrowser(int nAxisIndex)
        {
            Machine.SerialServo.AxisInfo AxisInfo = Machine.SerialServo.GetAxisInfo(nAxisIndex);
            System.Collections.Generic.List<Calleno.MMICommon.TunningClass.TunningCommand> ltCommadTable = ServoCmdInfo.GetParaTable(AxisInfo.VendorID);
            Int32 nPortID = AxisInfo.nPortID;

            foreach (Calleno.MMICommon.TunningClass.TunningCommand cmd in ltCommadTable)
            {
                Int32 nData = 0;
                string szName = String.Format("{0}-{1}", cmd.szCategoryName, cmd.szItemName);
                if (!Machine.SerialServo.ReadData(nPortID, cmd.nIndex, cmd.nSubIndex, ref nData))
                    ShowMessageBox.Show("ERROR: Read ServoData\r\n" + "Category = " + cmd.szCategoryName + ", Item = " + cmd.szItemName);

                m_ocbAutoTune.ComponentProperty[szName + ".Value"] = nData.ToString() + " (" + cmd.szUnit + ")";
            }
        }

        /// <summary>
        /// Only OK tells the manager to abort and returns true; any other answer returns false and
        /// changes nothing.
        /// </summary>
        private bool isAbortAutoTuning()
        {
            DialogResult drAbort = ShowMessageBox.Show(
                // Confirm Abort Auto Tuning?
                ResMap.Lookup("MMI::AutoTuning::MSG::ConfirmAbortTuning"),
                ResMap.Lookup("MMI::AutoTuning::Title::ConfirmAbortTuning"),
                Frm_MMIMessageBox.InputButton.OKCancel);
            if (drAbort != DialogResult.OK)
                return false;
            m_tFlowManager.AbortAutoTuning();
            return true;

        }

        /// <summary>
        /// Only a Yes answer makes the manager store the parameters permanently and returns true.
        /// </summary>
        private bool isPermaStorage()
        {
            DialogResult rs = ShowMessageBox.Show(
                ResMap.Lookup("MMI::AutoTuning::MSG::ShowPermaStorage"),
                ResMap.Lookup("MMI::AutoTuning::Title::ShowPermaStorage"),
                Frm_MMIMessageBox.InputButton.YesNo);
            if (rs != DialogResult.Yes)
                return false;
            m_tFlowManager.PermaStorage();
            return true;
        }

        void m_ocbAutoTun_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {

            RaisePutHint(this, new HintEventArgs(m_ocbAutoTune.HintLine));
        }

        /// <summary>
        /// Hooked to DoShowHelp in On_Init; it passes help requests on unchanged.
        /// </summary>
        private void ShowHelp(Object sender, ScreenBase.CncHelpEventArgs e)
        {
            RaiseShowHelp(this, e);
        }

        /// <summary>
        /// Outside Tunning the exit is always allowed; during Tunning it is allowed only when the
        /// abort is confirmed.
        /// </summary>
        private bool EXIT_Action()
        {
            if (m_State != FlowChart.AT_State.Tunning)
                return true;

            if (!isAbortAutoTuning())
                return false;

            return true;
        }

        /// <summary>
        /// For example, step 2 on a Calleno TAS axis gives
        /// "Browser::AutoTuning::Action::Calleno::Hint2", and any other axis gives
        /// "Browser::AutoTuning::Action::Hint2".
        /// </summary>
        private string GetHintMsgPath(Machine.SerialServo.AxisInfo AxisInfo, int nStep)
        {
            string szPath = "";

            // Calleno TAS axes get their own hint set. All other axes use the common one.
            if (m_AxisVender == SerialServoEnum.Vendor.VENDOR_CALLENO && AxisInfo.nAxisType == (Int32)SerialServoEnum.AxisType.AXIS_TAS)
            {
                szPath = "Browser::AutoTuning::Action::Calleno::Hint" + nStep.ToString();
            }
            else
            {
                szPath = "Browser::AutoTuning::Action::Hint" + nStep.ToString();
            }

            return szPath;
        }
    }
}
