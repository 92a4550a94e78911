/*
 * Shows CNC system parameters grouped by subject, lets the operator jump to a parameter number and
 * edit values, and loads pitch-error compensation from an RTL text file. Construction reads the
 * subject list from the parameter XML into ParamFilter objects and, for the Error Compensation
 * subject, builds an axis-by-row descriptor table. On_Init then creates one browser control and
 * four display helpers that all draw into it, so On_Init must run before any group is shown.
 * Function-key actions and CUSTOMPARAM_ actions all go through ShowParamGroup, which picks a
 * helper by group name and makes it m_ActiveParamDisplay. Key, focus, edit, hint and language
 * events are then forwarded to that helper, while the RTL loader writes its results straight into
 * Cnc.Param.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Xml;
using System.Text;
using System.IO;

namespace Calleno.MMICommon
{
    public partial class Scr_Param : ScreenBase
    {
        /// <summary>
        /// Group last shown by ShowParamGroup or found by DoGotoParameter; on the next switch its
        /// name becomes m_szOldGroupName, which decides whether the new display jumps to its first
        /// parameter.
        /// </summary>
        private ParamFilter m_ParamGroup;
        /// <summary>
        /// Axis-by-row descriptor table for Error Compensation, built once in
        /// ConstructNormalParamArray and handed to the axes display whenever that group is shown;
        /// it stays null if the group has no 2D index rows.
        /// </summary>
        private ParamDescriptorZone m_ParamInfo;
        /// <summary>
        /// Single browser control shared by all four display helpers; it is null until On_Init
        /// runs.
        /// </summary>
        private OCBrowser m_ocbSysParam;
        /// <summary>
        /// Progress panel that stays hidden until Load_Rtl_File shows it; DoLoadPitchTableFile
        /// hides it again after all decoding attempts.
        /// </summary>
        private Pan_AcqProgress m_FileLoadProgress;

        /// <summary>
        /// One ParamFilter per Subject element, in XML order. Index 0 is the default group used by
        /// ShowMenuParameter, and FindAndCheckEditAuthority starts its search at index 1.
        /// </summary>
        private List<ParamFilter> m_LtGroupParamArray = new List<ParamFilter>();

        /// <summary>
        /// Helper that receives all forwarded events; it is null until the first group is shown, so
        /// every forwarder checks for null.
        /// </summary>
        private ParamDisplayBase m_ActiveParamDisplay = null;
        private NormalParamDisplay m_NormalParamDisplay = null;
        private RBitParamDisplay m_RBitParamDisplay = null;
        private AxesParamDisplay m_AxesParamDisplay = null;
        private PitchErrParamDisplay m_PitchErrParamDisplay = null;

        /// <summary>
        /// Path of the XML that lists the subjects; both the reader in ConstructNormalParamArray
        /// and every ParamFilter read this file.
        /// </summary>
        private string m_szParamXmlPath = Paths.Res.RePath("\\Common\\CallenoParam.Xml");
        /// <summary>
        /// Schema array. ParamFilter index lists hold positions in this array, not parameter
        /// numbers, so m_ps[index].No gives the number. As a field initializer it runs before the
        /// constructor body that uses it.
        /// </summary>
        TParamSpec[] m_ps = Cnc.Param.GetSchema();
        /// <summary>
        /// Help page opened by F9; when it is empty, On_KeyDown falls back to HelpParameter.htm.
        /// </summary>
        string m_szHelpName = "";

        string m_szOldGroupName = "";

        /// <summary>
        /// Number of text encodings DoLoadPitchTableFile tries; it matches the three cases of that
        /// method's switch.
        /// </summary>
        int m_nSupportedLangNum = 3;

        /// <summary>
        /// Order matters here: CreateScreen sets up the progress panel and the language hook, the
        /// XML parse fills the group list, and the actions are registered last. The browser and the
        /// display helpers are not created until On_Init.
        /// </summary>
        public Scr_Param()
        {
            this.CreateScreen();

            ConstructNormalParamArray();

            InitFenuActionDic();
        }

        public override void On_Init()
        {
            // Repeated init calls return here, so a second browser is never added and no event
            // handler is subscribed twice.
            if (this.isLoaded)
                return;

            m_ocbSysParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSysParam);
            m_ocbSysParam.HStretch = Tools.ReLayout.HStretch;
            m_ocbSysParam.VStretch = Tools.ReLayout.VStretch;
            m_ocbSysParam.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSysParam.Text = "OCB_SysParam";
            m_ocbSysParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_SysParam_OnFocusChanged);
            m_ocbSysParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_SysParam_OnRequestEdit);
            m_ocbSysParam.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_SysParam_OnEditorClose);
            m_ocbSysParam.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_SysParam_OnErrorMessage);
            m_ocbSysParam.OnHintChanged+=new OCBrowser.HintChangedEventHandler(OCB_SysParam_OnHintChanged);
            m_ocbSysParam.RefreshEnabled = false;
            m_ocbSysParam.BringToFront();

            // Each helper gets its own layout XML but the same browser, so only the active helper
            // should write to it at a time.
            m_NormalParamDisplay = new NormalParamDisplay(@Paths.Res.RePath("\\Common\\AppData\\SysParam.xml"), m_ocbSysParam);
            m_RBitParamDisplay = new RBitParamDisplay(@Paths.Res.RePath("\\Common\\AppData\\SysParam_RBit.xml"), m_ocbSysParam);
            m_AxesParamDisplay = new AxesParamDisplay(@Paths.Res.RePath("\\Common\\AppData\\SysParam_Axes.xml"), m_ocbSysParam);
            m_PitchErrParamDisplay = new PitchErrParamDisplay(@Paths.Res.RePath("\\Common\\AppData\\SysParam_PitchError.xml"), m_ocbSysParam);
        }

        public override void On_Show()
        {
            PutMainTitle("STR::MMI::Parameter::Title");

            // If the XML produced no groups, the active helper is shown with its group and schema
            // cleared instead of with stale data.
            if (m_ActiveParamDisplay != null)
            {
                if (m_LtGroupParamArray.Count <= 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::NoParamGroup"), ResMap.Lookup("MMI::NoParamGroup"));
                    m_ActiveParamDisplay.ParamGroup = null;
                    m_ActiveParamDisplay.ParamSpec = null;
                }

                m_ActiveParamDisplay.Show();
            }
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
                m_ActiveParamDisplay.Hide();
        }

        /// <summary>
        /// The active helper sees each key first; only a key it leaves unhandled can reach the F9
        /// help check.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnKeyDown(e);
                if (e.Handled)
                    return;
            }

            if (e.KeyData == Keys.F9)
            {
                if (m_szHelpName.Length == 0)
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpParameter.htm", ""));
                else
                    RaiseShowHelp(this, new CncHelpEventArgs(m_szHelpName, ""));
                return;
            }
        }

        public override void SetChildFocus()
        {
            if (m_ActiveParamDisplay != null)
                m_ActiveParamDisplay.Focus();
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            // ProcessDefault handles CUSTOMPARAM_ actions before the base dispatch. Any exception
            // from either is swallowed after a generic message box.
            try
            {
                this.ProcessDefault(e);
                base.ProcessAction(sender, e);
            }
            catch
            { ShowMessageBox.Show("Error: ScrParam => ProcessAction"); }
        }

        private void CreateScreen()
        {
            m_FileLoadProgress = new Pan_AcqProgress();
            m_FileLoadProgress.Parent = this;
            m_FileLoadProgress.Location = Tools.ReLayout.Point(200, 150);
            m_FileLoadProgress.Size = Tools.ReLayout.Size(400, 120);
            m_FileLoadProgress.BackColor = System.Drawing.Color.WhiteSmoke;
            m_FileLoadProgress.Visible = false;
            ScreenName = "ScrParam";
            this.Text = "ScrParam";
            // The language hook makes the active helper refill its data; the other helpers are
            // refilled only when they are next shown.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }

        /// <summary>
        /// Streams the subject XML and creates one ParamFilter per Subject element; Error
        /// Compensation is built with false as the last argument, every other group with true. For
        /// Error Compensation, cell [axisIndex, rIndex] of the table loads the schema entry at
        /// IndexArray2D[rIndex][axisId]. Example: with supported axis IDs {1,2,3} and Paramsize 4,
        /// the table is 3 by 4 and cell [1,2] uses IndexArray2D[2][1].
        /// </summary>
        private void ConstructNormalParamArray()
        {
            XmlTextReader xr = new XmlTextReader(
                (StreamReader)Utility.StreamReader(m_szParamXmlPath, "PARAM_FILE_KEY_PLACEHOLDER"));
            // With a null XmlResolver the reader does not resolve external entities or DTD
            // references.
            xr.XmlResolver = null;
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element && xr.Name == "Subject")
                {
                    // Moves to the element's first attribute; from here on xr.Value is that
                    // attribute's value, used as the group name. The group name must therefore be
                    // the first attribute of Subject.
                    xr.MoveToNextAttribute();
                    ParamFilter pf;

                    if (xr.Value == "Error Compensation")
                    {
                        pf = new ParamFilter(m_ps, m_szParamXmlPath, xr.Value, false);

                        if (pf.IndexArray2D.Count > 0)
                        {
                            int nAxisNum = Machine.Axis.SupportAxesName.Count;
                            int nGroupSize = pf.Paramsize;
                            ParamDescriptorZone ParamInfo = new ParamDescriptorZone(Calleno.MMICommon.ParamEnum.EParamType.SysParam, nAxisNum, nGroupSize);

                            for (int rIndex = 0; rIndex < nGroupSize; rIndex++)
                            {
                                for (int axisIndex = 0; axisIndex < nAxisNum; axisIndex++)
                                {
                                    // Supported axis IDs are 1-based, so subtracting one gives the
                                    // column within the row. If a row is shorter than an axis's
                                    // column, the remaining axes of that row are skipped and their
                                    // cells stay unloaded.
                                    int axisId = Machine.Axis.SupportAxesID[axisIndex] - 1;
                                    if (axisId >= pf.IndexArray2D[rIndex].Count)
                                        break;

                                    ParamInfo[axisIndex, rIndex].LoadParamInfo(
                                        m_ps[pf.IndexArray2D[rIndex][axisId]].No.ToString(),
                                        m_ps[pf.IndexArray2D[rIndex][axisId]]);
                                }
                            }
                            m_ParamInfo = ParamInfo;
                        }
                    }
                    else
                        pf = new ParamFilter(m_ps, m_szParamXmlPath, xr.Value, true);

                    // The R Bit group is pruned before it is stored, so later lookups never see
                    // its out-of-range entries.
                    if (xr.Value == "PLC R Bit")
                        RBitParamRangeCheck(pf);

                    m_LtGroupParamArray.Add(pf);
                }
            }
        }

        /// <summary>
        /// Removes every entry whose parameter number falls outside 3401..3420 inclusive. The i--
        /// after RemoveAt makes the element that shifted into slot i get checked next. Example:
        /// numbers [3400, 3401, 3500] remove index 0, then keep 3401, then remove 3500, leaving
        /// [3401].
        /// </summary>
        private void RBitParamRangeCheck(ParamFilter RBitGroup)
        {
            for (int i = 0; i < RBitGroup.IndexArray.Count; i++)
            {
                int nParamNo = m_ps[RBitGroup.IndexArray[i]].No;
                if (nParamNo < 3401 || nParamNo > 3420)
                {
                    RBitGroup.IndexArray.RemoveAt(i);
                    i--;
                }
            }
        }

        private void InitFenuActionDic()
        {
            AddAction("ShowMenuParameter", new DoActionHandler(ShowMenuParameter));

            AddAction("DoShowEndUser", new DoActionHandler(DoShowEndUser));
            AddAction("DoShowService", new DoActionHandler(DoShowService));
            AddAction("DoShowMaker", new DoActionHandler(DoShowMaker));
            AddAction("DoShowErrorCompensation", new DoActionHandler(DoShowErrorCompensation));
            AddAction("DoShowPitchTable", new DoActionHandler(DoShowPitchTable));

            AddAction("DoGoToHome", new DoActionHandler(DoGoToHome));
            AddAction("DoShowPrev10Point", new DoActionHandler(DoShowPrev10Point));
            AddAction("DoShowNext10Point", new DoActionHandler(DoShowNext10Point));
            AddAction("DoLoadPitchTableFile", new DoActionHandler(DoLoadPitchTableFile));


            AddAction("DoGotoParameter", new DoActionHandler(DoGotoParameter));
            AddAction("DoFiveAxis", new DoActionHandler(DoFiveAxis));
            AddAction("DoShowElectronic", new DoActionHandler(DoShowElectronic));
            // Both exit actions share one handler.
            AddAction("DoExitConnectRemoteServer", new DoActionHandler(ExitFenuSpace));
            AddAction("DoExitConnectKernelServer", new DoActionHandler(ExitFenuSpace));

            AddAction("DoShowPLCRbit", new DoActionHandler(DoShowPLCRbit));
        }

        private void ProcessDefault(ActionEventArgs e)
        {
            // The prefix test ignores case, but the group name is cut from the original string,
            // and GetParamGroup compares it exactly. Example: "CustomParam_End User" gives the
            // group "End User" and the help page HelpParamEndUser.htm. An unknown name makes
            // GetParamGroup show a message and return null, and ShowParamGroup then falls back to
            // the normal display.
            if (e.Action.ToUpper().StartsWith("CUSTOMPARAM_"))
            {
                string szGroupName = e.Action.Substring("CUSTOMPARAM_".Length);
                m_ocbSysParam.BringToFront();
                ShowParamGroup(GetParamGroup(szGroupName));
                m_szHelpName = "HelpParam" + szGroupName.Replace(" ", "") + ".htm";
            }
        }

        #region Fenu

        private void ShowMenuParameter(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_szOldGroupName = "";

            // The first group in XML order is the default. Pitch Error and Calleno use help names
            // outside the "HelpParam" + name rule.
            string szGroupName = m_LtGroupParamArray[0].GroupName;
            ShowParamGroup(GetParamGroup(szGroupName));
            switch (szGroupName)
            {
                case "Pitch Error":
                    m_szHelpName = "HelpParamPitchTable.htm";
                    break;
                case "Calleno":
                    m_szHelpName = "HelpParamElectronic.htm";
                    break;
                default:
                    m_szHelpName = "HelpParam" + szGroupName.Replace(" ", "") + ".htm";
                    break;
            }
        }

        /// <summary>
        /// End User and PLC R Bit also raise a screen switch; the other group actions only change
        /// the displayed group.
        /// </summary>
        private void DoShowEndUser(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowParamGroup(GetParamGroup("End User"));
            m_szHelpName = "HelpParamEndUser.htm";
        }

        private void DoShowService(Object sender, EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Service"));
            m_szHelpName = "HelpParamService.htm";
        }

        private void DoShowMaker(Object sender, EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Maker"));
            m_szHelpName = "HelpParamMaker.htm";
        }

        private void DoShowErrorCompensation(Object sender, EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Error Compensation"));
            m_szHelpName = "HelpParamErrorCompensation.htm";
        }

        private void DoShowPitchTable(Object sender, EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Pitch Error"));
            // ParamGroup on the pitch helper is set only if the Pitch Error group was actually
            // shown; otherwise the function-key bar returns to the Parameter menu.
            if (m_PitchErrParamDisplay.ParamGroup != null)
                m_PitchErrParamDisplay.GoToAxisHome();
            else
                CustomApi.Fbr_FunctionKey.LinkTo("Parameter");
            m_szHelpName = "HelpParamPitchTable.htm";
        }

        // PitchTable Action
        private void DoGoToHome(Object sender, EventArgs e)
        {
            // The null checks cover actions that arrive before On_Init has created the helpers.
            if (m_PitchErrParamDisplay != null)
                m_PitchErrParamDisplay.GoToAxisHome();
        }
        private void DoShowPrev10Point(Object sender, EventArgs e)
        {
            if (m_PitchErrParamDisplay != null)
                m_PitchErrParamDisplay.ShowPrev10Point();
        }
        private void DoShowNext10Point(Object sender, EventArgs e)
        {
            if (m_PitchErrParamDisplay != null)
                m_PitchErrParamDisplay.ShowNext10Point();
        }
        private void DoLoadPitchTableFile(Object sender, EventArgs e)
        {
            // The open dialog starts on the parameter external device and filters for *.RTL files.
            DialogResult retv = FileDialogBox.ShowOpen(ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"), MMIApi.GetParamExternalDevice(), "*.RTL");

            if (retv == System.Windows.Forms.DialogResult.OK)
            {
                string szFile = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
                if (!File.Exists(szFile))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"), ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"));
                    // On a missing file the function-key bar moves up one level and focus returns
                    // to the browser.
                    CustomApi.Fbr_FunctionKey.LinkTo("..");
                    m_ocbSysParam.SetFocusFirst();
                    return;
                }

                //Do Load Rtl File

                bool bSuccess = false;
                // Each attempt re-reads the whole file from the start, with code page 0 (the
                // system default), then 950, then 936, and stops at the first success. The loop
                // count must not exceed the number of cases, or later passes run no case.
                for (int i = 0; i < m_nSupportedLangNum; i++)
                {
                    switch (i)
                    {
                        case 0:
                            bSuccess = Load_Rtl_File(szFile, 0);
                            break;
                        case 1:
                            bSuccess = Load_Rtl_File(szFile, 950);//950 for traditional Chinese 
                            break;
                        case 2:
                            bSuccess = Load_Rtl_File(szFile, 936);//936 for simplified Chinese
                            break;
                    }
                    if (bSuccess) break;
                }      

                if (!bSuccess)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::LoadPitchFileError"), ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"));
                }

                // The progress panel is hidden only here, so a Load_Rtl_File call that returns
                // false leaves it visible until the loop ends.
                m_FileLoadProgress.Visible = false;
                m_FileLoadProgress.SendToBack();   
            }

            m_ocbSysParam.SetFocusFirst();
        }
        //End of Pitchtable

        private void DoGotoParameter(Object sender, EventArgs e)
        {
            // Empty input or Cancel does nothing beyond refocusing the browser. Groups are
            // searched in list order, so a number found in several groups opens the first one. A
            // parse exception sets ret to -1 and gives the same "not exist" message as a number
            // that no group holds.
            if (InputBox.Show(ResMap.Lookup("MMI::Parameter::InputNo."), ResMap.Lookup("MMI::Parameter::Title"), "")
                == System.Windows.Forms.DialogResult.OK)
            {
                if (InputBox.InputValue != null && InputBox.InputValue.Length > 0)
                {
                    int nParamNo;
                    int ret = 0;
                    try
                    {
                        nParamNo = Utility.IntParse(InputBox.InputValue);
                        for (int i = 0; i < m_LtGroupParamArray.Count; i++)
                            if (m_LtGroupParamArray[i].isParamExist(nParamNo))
                            {
                                ScrollToParam(m_LtGroupParamArray[i], nParamNo);
                                ret = 1;
                                // ScrollToParam has already set m_ParamGroup through
                                // ShowParamGroup when the group exists; this assignment also
                                // covers groups whose bParamGroupExist is false.
                                m_ParamGroup = m_LtGroupParamArray[i];
                                break;
                            }
                    }
                    catch
                    {
                        ret = -1;
                    }

                    if (ret != 1)
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::No.NotExist"));
                }
            }
            m_ocbSysParam.Focus();
        }

        private void DoFiveAxis(Object sender, EventArgs e)
        {
            ShowParamGroup(GetParamGroup("FiveAxis"));
            m_szHelpName = "HelpParamFiveAxis.htm";
        }

        private void DoShowElectronic(Object sender, EventArgs e)
        {
            ShowParamGroup(GetParamGroup("Calleno"));
            m_szHelpName = "HelpParamElectronic.htm";
        }

        private void ExitFenuSpace(Object sender, EventArgs e)
        {
            // The screen switch happens only when Machine.isNewMMI is false.
            if (!Machine.isNewMMI)
                RaiseSwitchScreen();
        }

        private void DoShowPLCRbit(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowParamGroup(GetParamGroup("PLC R Bit"));
            m_ocbSysParam.Focus();
        }
        #endregion

        #region event

        private void OCB_SysParam_OnFocusChanged(Object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
                m_ActiveParamDisplay.OnFocusChanged(e);
        }

        private void OCB_SysParam_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Edit authority is checked first. In the "All" group it is looked up per parameter,
            // since that group mixes parameters from other groups; in any other group the helper
            // decides. On denial, e.bHandled is set and the method returns.
            if (m_ActiveParamDisplay == null)
                return;

            // 檢查權限用
            if (m_ActiveParamDisplay.ParamGroup.GroupName == "All")
            {
                if (!FindAndCheckEditAuthority())
                {
                    RaiseReadInputLine(this, this);
                    e.bHandled = true;
                    return;
                }
            }
            else
            {
                if (!m_ActiveParamDisplay.OnRequestEdit())
                {
                    RaiseReadInputLine(this, this);
                    e.bHandled = true;
                    return;
                }
            }

            // Only the axes display carries ParamInfo. Its edits take the input line into the
            // focused component's Value property, and the helper then reads the value back from
            // that property.
            if (m_ActiveParamDisplay.ParamInfo != null)
            {
                RaiseReadInputLine(this, this);
                if (InputLineValue.Length > 0)
                {
                    m_ocbSysParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
                    m_ActiveParamDisplay.SetCurrentParam(m_ocbSysParam.ComponentProperty[e.ComponentName + ".Value"]);
                }
                e.bHandled = true;
            }

            // For R Bit the raw input line goes to the helper; this runs even if the ParamInfo
            // branch above already read a line.
            if (m_ActiveParamDisplay.ParamGroup.GroupName == "PLC R Bit")
            {
                RaiseReadInputLine(this, this);
                m_ActiveParamDisplay.ReadInputLine(InputLineValue);
            }
        }

        private void OCB_SysParam_OnEditorClose(Object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
                m_ActiveParamDisplay.OnEditorClose();
        }

        private void OCB_SysParam_OnErrorMessage(Object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            OnErrorMessage(e);
            m_ocbSysParam.Focus();
        }

        private void OCB_SysParam_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
                RaisePutHint(this, new HintEventArgs(m_ActiveParamDisplay.OnHintChanged()));
        }

        private void OnErrorMessage(OCBrowser.ErrorMessageEventArgs e)
        {
            // Marking the event handled before the box is shown keeps the browser from acting on
            // the error itself; the message ID is looked up through ResMap.
            e.bHandled = true;
            ShowMessageBox.Show(ResMap.Lookup(e.ErrorMessageID), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }

        private void Param_DoLanguageChange()
        {
            if (m_ActiveParamDisplay != null)
                m_ActiveParamDisplay.FillData();
        }

        /// <summary>
        /// The jump is skipped if ShowParamGroup left no active helper.
        /// </summary>
        private void ScrollToParam(ParamFilter Group, int nParamNo)
        {
            ShowParamGroup(Group);
            if (m_ActiveParamDisplay != null)
                m_ActiveParamDisplay.JumpToParamNo(nParamNo);
        }

        /// <summary>
        /// Linear, case-sensitive search returning the first group with the exact name. If none
        /// matches, a message box names the missing group and null is returned, which
        /// ShowParamGroup treats as "show the normal display".
        /// </summary>
        private ParamFilter GetParamGroup(string szGroupName)
        {
            for (int i = 0; i < m_LtGroupParamArray.Count; i++)
            {
                ParamFilter pf = m_LtGroupParamArray[i];
                if (pf.GroupName == szGroupName)
                    return pf;
            }
            ShowMessageBox.Show(szGroupName + " " + ResMap.Lookup("MMI::Parameter::NoParamGroup"),
                ResMap.Lookup("MMI::Parameter::NoParamGroup"));
            return null;
        }

        private void ShowParamGroup(ParamFilter paramGroup)
        {
            //Normal Page

            if (paramGroup == null)
            {
                m_ActiveParamDisplay = m_NormalParamDisplay;
                m_ActiveParamDisplay.Show();
                return;
            }

            // A group whose bParamGroupExist is false changes nothing: the helper, m_ParamGroup
            // and the function-key bar all stay as they were.
            if (paramGroup.bParamGroupExist)
            {
                if (m_ParamGroup != null)
                    m_szOldGroupName = m_ParamGroup.GroupName;

                m_ParamGroup = paramGroup;

                switch (paramGroup.GroupName)
                {
                    case "PLC R Bit":
                        m_ActiveParamDisplay = m_RBitParamDisplay;
                        break;
                    case "Error Compensation":
                        m_ActiveParamDisplay = m_AxesParamDisplay;
                        // The axes helper gets the table built at construction, which is null if
                        // the XML had no 2D rows for this group.
                        m_ActiveParamDisplay.ParamInfo = m_ParamInfo;
                        CustomApi.Fbr_FunctionKey.LinkTo("ErrorCompensation");
                        break;
                    case "Pitch Error":
                        m_ActiveParamDisplay = m_PitchErrParamDisplay;
                        CustomApi.Fbr_FunctionKey.LinkTo("PitchTable");
                        break;

                    default:
                        m_ActiveParamDisplay = m_NormalParamDisplay;
                        break;

                }

                // Group and schema must be assigned before Show so the helper draws the new group.
                m_ActiveParamDisplay.ParamGroup = paramGroup;
                m_ActiveParamDisplay.ParamSpec = m_ps;
                m_ActiveParamDisplay.Show();

                // Re-showing the same group keeps the scroll position. Example: choosing Maker
                // twice gives an old name of "Maker" on the second call, so no jump to the first
                // parameter happens.
                if (m_szOldGroupName != m_ParamGroup.GroupName)
                    m_ActiveParamDisplay.JumpToFirstParam();

            }
        }

        /// <summary>
        /// 讀RTL檔
        /// </summary>
        /// <param name="szFileName">檔案路徑</param>
        /// <returns>成功與否</returns>
        private bool Load_Rtl_File(string szFileName, int nCodepage)
        {
            m_FileLoadProgress.UpdateProgress(0);
            m_FileLoadProgress.Visible = true;
            m_FileLoadProgress.BringToFront();
            m_FileLoadProgress.Update();

            // 100 slots per direction. Each axis owns 2 × TABLE_SIZE = 200 consecutive parameters,
            // starting at 8001 + nAxes × 200.
            int TABLE_SIZE = 100; // 存兩百筆資訊   +負

            int nTargetCount = 0;
            int DataCount = 0;   //讀取的amp值個數
            double dIntv = 0;

            int nAxes = 0;
            int nRunCount = 0;
            int nStatus = 0;
            double UsingSizeCount = 0;//讀取的資料百分比 初值為0
            StreamReader Reader = null;
            try
            {
                Reader = new StreamReader(szFileName, System.Text.Encoding.GetEncoding(nCodepage));

                double[] AMP_Zplus_Temp = new double[TABLE_SIZE];
                double[] AMP_Zminus_Temp = new double[TABLE_SIZE];

                string szTempString;

                string[] Temp;

                int nStep = 1;
                while ((szTempString = Reader.ReadLine()) != null)
                {
                    Temp = SeparateString(szTempString);
                    // Blank lines give a null first word and are skipped in every step.
                    if (Temp[0] == null)
                        continue;
                    switch (nStep)
                    {
                        case 1:
                            if (Temp[0] == "FILE" && Temp[1] == "TYPE" && Temp[2] == "RTL")
                            {
                                nStatus = 1;
                                nStep = 2;
                            }
                            break;

                        case 2:
                            if (Temp[0] == "TARGET-COUNT")
                            {
                                if (nStatus != 1)
                                {
                                    return false;
                                }
                                else
                                {
                                    nTargetCount = Utility.IntParse(Temp[1]);
                                    nStatus = 2;
                                    nStep = 3;
                                }
                            }
                            break;

                        case 3:
                            if (Temp[0] == "TARGETS")
                            {
                                if (nStatus != 2)
                                {
                                    return false;
                                }
                                else
                                {
                                    nStatus = 3;
                                    nStep = 4;
                                }
                            }
                            break;

                        case 4:
                           
                            // The first numeric row after TARGETS sets the interval as its second
                            // value minus its first. Example: "0 10 20" gives dIntv = 10, while "0
                            // -10" gives -10; the sign later selects the write direction.
                            if (Temp[0][0] >= '0' && Temp[0][0] <= '9')
                            {
                                if (nStatus != 3)
                                {
                                    return false;
                                }
                                else
                                {
                                    dIntv = Convert.ToDouble(Temp[1]) - Convert.ToDouble(Temp[0]);
                                    nStatus = 4;
                                    nStep = 5;
                                }
                            }
                            break;

                        case 5:
                            // The axis keyword is accepted in English or either Chinese form; a
                            // negative ID from GetID is rejected after the loop.
                            if (isMatchString(Temp[0], "AXIS"))
                            {
                                if (nStatus != 4)
                                {
                                    return false;
                                }
                                else
                                {
                                    nAxes = Machine.Axis.GetID(Temp[1]);
                                    nStatus = 5;
                                    nStep = 6;
                                }
                            }
                            break;

                        case 6:
                            if (Temp[0] == "RUN-COUNT")
                            {
                                if (nStatus != 5)
                                {
                                    return false;
                                }
                                else
                                {
                                    nRunCount = Utility.IntParse(Temp[1]);
                                    nStatus = 6;
                                    nStep = 7;
                                }
                            }
                            break;

                        case 7:
                            if (Temp[0] == "RUN" &&
                                Temp[1] == "TARGET" &&
                                Temp[2] == "DATA")
                            {
                                if (nStatus != 6)
                                {
                                    return false;
                                }
                                else
                                {
                                    nStatus = 7;
                                    nStep = 8;
                                }
                            }
                            break;

                        case 8:
                            if (Temp[0][0] >= '0' && Temp[0][0] <= '9')
                            {
                                // Columns follow the RUN TARGET DATA header, and the target number
                                // is 1-based. Odd runs add the negated value to the plus array,
                                // even runs to the minus array. Example: the row "1 3 0.002"
                                // subtracts 0.002 from AMP_Zplus_Temp[2].
                                int nPointIndex = Utility.IntParse(Temp[1]) - 1;
                                if (nPointIndex < 0 || nPointIndex >= TABLE_SIZE)
                                {
                                    return false;
                                }
                                if (Utility.IntParse(Temp[0]) % 2 == 1)
                                {
                                    AMP_Zplus_Temp[nPointIndex] += -1 * Convert.ToDouble(Temp[2]);
                                }
                                else
                                {
                                    AMP_Zminus_Temp[nPointIndex] += -1 * Convert.ToDouble(Temp[2]);
                                }
                                DataCount++;
                                nStatus = 8;
                            }
                            else
                            {
                                if (nStatus != 8)
                                {
                                    return false;
                                }
                                else
                                {
                                    nStatus = 9999;
                                    nStep = 9;
                                }
                            }
                            break;
                    }
                }
                Reader.Close();

                if (nStatus != 9999)   //讀檔錯誤
                {
                    return false;
                }

                // The row count must equal targets × runs. Example: 21 targets and 4 runs need
                // exactly 84 data rows.
                if (nTargetCount < 1 || nTargetCount > 99 || (nTargetCount * nRunCount) != DataCount)
                {
                    return false;
                }

                /*取得資料並傳送*/
                if (nAxes < 0)
                {
                    return false;
                }
                if (nRunCount <= 0)
                {
                    return false;
                }

                double Value = 0;

                // Progress denominator: the steps are 100 scaling ticks, 200 clearing ticks and
                // nTargetCount + 1 writing ticks. Example: with 21 targets, Value = 3.21, and the
                // last tick (count 321) reports 321 / 3.21 = 100.
                Value = TABLE_SIZE + 200 + nTargetCount; //檔的傳送點數
                Value /= 100;


                //填入間距值
                if (dIntv > 0)
                    Calleno.OpenCNC.Cnc.Param[1321 + nAxes] = Convert.ToInt32(dIntv * 1000);
                else
                    Calleno.OpenCNC.Cnc.Param[1321 + nAxes] = Convert.ToInt32(dIntv * -1000);

                //填入nintv                依據 nTargetCount 大小 判別方向
                if (nTargetCount < 50)
                    Calleno.OpenCNC.Cnc.Param[1341 + nAxes] = 50; //計算有多方向
                else if (dIntv > 0)
                    Calleno.OpenCNC.Cnc.Param[1341 + nAxes] = 1;
                else
                    Calleno.OpenCNC.Cnc.Param[1341 + nAxes] = 100;

                // Each direction summed nRunCount / 2 runs, so dividing by nRunCount / 2 averages
                // them; case 1 also multiplies by 10 and case 3 divides by a further 10. Example:
                // nRunCount 4 and a sum of -0.004 in case 2 give -0.002. A precision outside 1..3
                // leaves the sums unscaled and skips those 100 progress ticks.
                switch (Machine.Param.CtrlPrecision)
                {
                    case 1://CTRL_PRECISION_2 = 1    0.1um
                        for (int i = 0; i < TABLE_SIZE; i++)
                        {
                            AMP_Zplus_Temp[i] /= ((double)nRunCount / 2) / 10;
                            AMP_Zminus_Temp[i] /= ((double)nRunCount / 2) / 10;
                            
                            m_FileLoadProgress.UpdateProgress(Convert.ToInt32(UsingSizeCount / Value));
                            UsingSizeCount = UsingSizeCount + 1;
                            m_FileLoadProgress.Update();
                        }
                        break;

                    case 2://CTRL_PRECISION_3 = 2   0.01um
                        for (int i = 0; i < TABLE_SIZE; i++)
                        {
                            AMP_Zplus_Temp[i] /= ((double)nRunCount / 2);
                            AMP_Zminus_Temp[i] /= ((double)nRunCount / 2);

                            m_FileLoadProgress.UpdateProgress(Convert.ToInt32(UsingSizeCount / Value));
                            UsingSizeCount = UsingSizeCount + 1;
                            m_FileLoadProgress.Update();
                        }
                        break;

                    case 3://CTRL_PRECISION_4 = 3  0.001um
                        for (int i = 0; i < TABLE_SIZE; i++)
                        {
                            AMP_Zplus_Temp[i] /= ((double)nRunCount / 2) * 10;
                            AMP_Zminus_Temp[i] /= ((double)nRunCount / 2) * 10;

                            m_FileLoadProgress.UpdateProgress(Convert.ToInt32(UsingSizeCount / Value));
                            UsingSizeCount = UsingSizeCount + 1;
                            m_FileLoadProgress.Update();
                        }
                        break;
                }

                // Fills slot nTargetCount with the last target's plus value, because the write
                // loop below runs to i <= nTargetCount.
                AMP_Zplus_Temp[nTargetCount] = AMP_Zplus_Temp[nTargetCount - 1];

                // The axis's 200 parameters are zeroed first, so a table shorter than the previous
                // one leaves no old values behind.
                for (int i = 0; i < TABLE_SIZE * 2; i++)
                {
                    Calleno.OpenCNC.Cnc.Param[8001 + nAxes * TABLE_SIZE * 2 + i] = 0;
                    m_FileLoadProgress.UpdateProgress(Convert.ToInt32(UsingSizeCount / Value));
                    UsingSizeCount = UsingSizeCount + 1;
                    m_FileLoadProgress.Update();
                }

                // A positive interval writes upward, from 8050 (fewer than 50 targets) or 8001
                // plus the axis base; a non-positive interval writes downward from 8150/8050 or
                // 8200/8100. Example: axis 1 (base 200), positive interval, 21 targets puts the
                // plus values at 8250..8271 and the minus values at 8350..8371.
                for (int i = 0; i <= nTargetCount; i++)
                {
                    if (dIntv > 0)
                    {
                        if (nTargetCount < 50)
                        {
                            Calleno.OpenCNC.Cnc.Param[8050 + nAxes * TABLE_SIZE * 2 + i] = Convert.ToInt32(AMP_Zplus_Temp[i]);
                            Calleno.OpenCNC.Cnc.Param[8050 + nAxes * TABLE_SIZE * 2 + TABLE_SIZE + i] = Convert.ToInt32(AMP_Zminus_Temp[i]);
                        }
                        else
                        {
                            Calleno.OpenCNC.Cnc.Param[8001 + nAxes * TABLE_SIZE * 2 + i] = Convert.ToInt32(AMP_Zplus_Temp[i]);
                            Calleno.OpenCNC.Cnc.Param[8001 + nAxes * TABLE_SIZE * 2 + TABLE_SIZE + i] = Convert.ToInt32(AMP_Zminus_Temp[i]);
                        }
                    }
                    else
                    {
                        if (nTargetCount < 50)
                        {
                            Calleno.OpenCNC.Cnc.Param[8150 + nAxes * TABLE_SIZE * 2 - i] = Convert.ToInt32(AMP_Zplus_Temp[i]);
                            Calleno.OpenCNC.Cnc.Param[8050 + nAxes * TABLE_SIZE * 2 - i] = Convert.ToInt32(AMP_Zminus_Temp[i]);
                        }
                        else
                        {
                            Calleno.OpenCNC.Cnc.Param[8200 + nAxes * TABLE_SIZE * 2 - i] = Convert.ToInt32(AMP_Zplus_Temp[i]);
                            Calleno.OpenCNC.Cnc.Param[8100 + nAxes * TABLE_SIZE * 2 - i] = Convert.ToInt32(AMP_Zminus_Temp[i]);
                        }
                    }


                    m_FileLoadProgress.UpdateProgress(Convert.ToInt32(UsingSizeCount / Value));
                    UsingSizeCount = UsingSizeCount + 1;
                    m_FileLoadProgress.Update();
                }

                return true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
            }
        }

        /// <summary>
        /// Only "AXIS" has aliases; any other target returns false.
        /// </summary>
        private bool isMatchString(string szSource, string szTarget)
        {
            bool bMatch = false;

            switch (szTarget)
            {
                case "AXIS":
                    if (szSource == "AXIS" || szSource == "軸向" || szSource == "轴")
                        bMatch = true;
                    break;
            }
            return bMatch;
        }

        /// <summary>
        /// Splits an RTL line into its blank- or tab-separated words. The array has at least three
        /// entries, so the header checks can read Temp[0..2]; a missing word is null.
        /// </summary>
        private string[] SeparateString(string szLine)
        {
            // RemoveEmptyEntries collapses runs of blanks and tabs. A blank line yields [null,
            // null, null], which Load_Rtl_File skips.
            string[] szWords = szLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string[] szResult = new string[Math.Max(szWords.Length, 3)];
            szWords.CopyTo(szResult, 0);
            return szResult;
        }

        /// <summary>
        /// Takes the text between the first "[" and the last character of the focused component
        /// name as a row index. It reads that row's number label, finds the first group from index
        /// 1 that holds the number, and checks the action "Edit" + group + "Param". Example: "End
        /// User" checks "EditEnd UserParam", and no match checks "EditParam".
        /// </summary>
        private bool FindAndCheckEditAuthority()
        {
            string szGroup = "";
            int nRow = m_szFocusComponent.IndexOf("[");
            int nParamIndex = Utility.FastIntParse(m_szFocusComponent.Substring(nRow + 1, m_szFocusComponent.Length - nRow - 2));
            int nParamNo = Utility.FastIntParse(m_ocbSysParam.ComponentProperty["ParamGrid.Lab_ParamNo[" + nParamIndex.ToString() + "].Caption"]);
            for (int i = 1; i < m_LtGroupParamArray.Count; i++)
            {
                if (m_LtGroupParamArray[i].isParamExist(nParamNo))
                {
                    szGroup = m_LtGroupParamArray[i].GroupName;
                    break;
                }
            }
            return AuthoManager.CheckActionValid("Edit" + szGroup + "Param");
        }

        #endregion
    }
}
