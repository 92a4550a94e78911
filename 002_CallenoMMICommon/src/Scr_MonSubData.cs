/*
 * Monitoring sub-screen that shows one axis group's modal G-codes, feedrate, spindle, work time,
 * break point and high-speed settings in a browser control loaded from MonGData.xml. On_Init
 * builds the control and a 100 ms timer. On_Show starts the timer and control refresh, On_Hide
 * stops both, and each tick copies CNC system variables and state into component captions and
 * values. Operator edits arrive through the control's edit request, which writes feedrate and
 * spindle variables, authorized part counts or high-speed levels. m_nAxisGroupID, toggled by
 * ProcessAction, selects the group that every read and write uses.
 */
using System;
using System.Drawing;
using Calleno.MMICommon;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Scr_MonSubData : ScreenBase
    {
        Calleno.MMICommon.OBControl.OB_Extension m_obeMonData;
        /// <summary>
        /// Axis group, 1 or 2, used as the first index of every SystemVar read and write;
        /// DoGCodeSwitch cycles it.
        /// </summary>
        int m_nAxisGroupID = 1;
        System.Windows.Forms.Timer m_tmr100ms;
        /// <summary>
        /// Line offset subtracted from the break line number, applied only while group 2 is shown.
        /// </summary>
        int m_nSecondGroupStartLineNo;
        /// <summary>
        /// Holds the focused component's value as captured at the start of each edit request.
        /// </summary>
        string szOldString = "";

        /// <summary>
        /// Only sets size and name; the browser control and the timer are created later in On_Init.
        /// </summary>
        public Scr_MonSubData()
        {
            CreateScreen();
        }

        /// <summary>
        /// Write-only; RefershBreakPointNumber reads the stored value.
        /// </summary>
        public int SecondGroupStartLineNo
        {
            set { m_nSecondGroupStartLineNo = value; }
        }

        public override void On_Init()
        {
            // Prevents the control and the timer from being built a second time.
            if (isLoaded) { return; }
            m_obeMonData = new Calleno.MMICommon.OBControl.OB_Extension();
            m_tmr100ms = new System.Windows.Forms.Timer();
            // Created stopped. On_Show enables it and On_Hide disables it, so the 100 ms refresh
            // runs only while the screen is visible.
            m_tmr100ms.Enabled = false;
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);

            AddBrowserControlIntoScreen(m_obeMonData);

            m_obeMonData.HStretch = Calleno.MMICommon.Tools.ReLayout.HStretch;
            m_obeMonData.VStretch = Calleno.MMICommon.Tools.ReLayout.VStretch;
            m_obeMonData.Location = new System.Drawing.Point(0, 0);
            m_obeMonData.Size = new System.Drawing.Size(Width, Height);
            m_obeMonData.OnRequestEdit += new global::Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventHandler(m_obeMonData_OnRequestEdit);
            // Control refresh also stays off until On_Show.
            m_obeMonData.RefreshEnabled = false;
            m_obeMonData.LoadPage_OB_Extension(Calleno.MMICommon.Paths.Res.RePath(
                "\\Common\\AppData\\MonGData.xml"), true);
        }

        void m_obeMonData_OnRequestEdit(object sender, global::Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventArgs e)
        {
            // Any exception, such as a failed number conversion, is swallowed by the empty catch
            // below, so a bad entry is simply dropped.
            try
            {
                // Captured before the input line is read, while the component still holds its old
                // value.
                szOldString = m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"];

                RaiseReadInputLine(this, this);
                e.bHandled = true;
                // Blank input ends the edit with no change. ReadInputLine below clears any value
                // that does not parse as a double, so non-numeric entries stop here too.
                if (InputLineValue.Trim().Length == 0) return;

                switch (m_szFocusComponent)
                {
                    case "Inp_FeedrateValue":
                        // Values that Utility.isPositiveInt accepts and other numbers take
                        // separate paths with different lower bounds. The first path needs at
                        // least 1 in both feed modes. Other values need 0.001 in G95 mode and 1
                        // otherwise, so 0.5 is accepted in G95 mode but rejected in the other
                        // mode.
                        if (Utility.isPositiveInt(InputLineValue))      //為了相容高階通訊協定測試
                        {
                            int iFeedrateValue = System.Convert.ToInt32(InputLineValue);
                            if (Machine.Param.isG95FeedMode)
                            {
                                if (iFeedrateValue < 1)
                                {
                                    ShowMessageBox.Show(ResMap.Lookup("MMI::Run::BLU_FeedrateToless"),
                                                        ResMap.Lookup("MMI::Run::Title"));
                                    // break leaves the switch, so system variable 1822 keeps its
                                    // old value.
                                    break;
                                }
                                Cnc.SystemVar[m_nAxisGroupID, 1822] = iFeedrateValue;
                            }
                            else
                            {
                                if (iFeedrateValue < 1)
                                {
                                    ShowMessageBox.Show(ResMap.Lookup("MMI::Run::FeedrateToless"),
                                                        ResMap.Lookup("MMI::Run::Title"));
                                    break;
                                }
                                Cnc.SystemVar[m_nAxisGroupID, 1822] = System.Convert.ToDouble(iFeedrateValue);
                            }
                        }
                        else
                        {
                            double dFeedrateValue = System.Convert.ToDouble(InputLineValue);
                            if (Machine.Param.isG95FeedMode)
                            {
                                if (dFeedrateValue < 0.001)
                                {
                                    ShowMessageBox.Show(ResMap.Lookup("MMI::Run::BLU_FeedrateToless"),
                                                        ResMap.Lookup("MMI::Run::Title"));
                                    break;
                                }
                            }
                            else
                            {
                                if (dFeedrateValue < 1)
                                {
                                    ShowMessageBox.Show(ResMap.Lookup("MMI::Run::FeedrateToless"),
                                                        ResMap.Lookup("MMI::Run::Title"));
                                    break;
                                }
                            }
                            // Variable 1822 is the same one RefershFeedrateAndSpindle reads back
                            // into Inp_FeedrateValue on every tick.
                            Cnc.SystemVar[m_nAxisGroupID, 1822] = System.Convert.ToDouble(InputLineValue);
                        }
                        break;
                    case "Inp_SpindleValue":
                        // 1823 is read back into Inp_SpindleValue on each tick.
                        Cnc.SystemVar[m_nAxisGroupID, 1823] = Utility.IntParse(InputLineValue);
                        break;
                    case "Inp_TotalAcumPartCount":
                        // Without the named permission the edit is dropped silently and the
                        // component keeps its value; the two part-count cases below work the same
                        // way.
                        if (AuthoManager.CheckActionValid("EditTotalAcumPartCount"))
                            m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"] = InputLineValue;
                        break;
                    case "Inp_AcumPartCount":
                        if (AuthoManager.CheckActionValid("EditAcumPartCount"))
                            m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"] = InputLineValue;
                        break;
                    case "Inp_RequiredPartCount":
                        if (AuthoManager.CheckActionValid("EditRequiredPartCount"))
                            m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"] = InputLineValue;
                        break;

                    case "Inp_HSHPSpeedLevel":
                    case "Inp_HSHPSmoothLevel":
                        if (AuthoManager.CheckActionValid("EditHSHPLevel") == false)
                            break;

                        // Levels cannot be changed while the machine is busy; return skips the
                        // rest of the handler.
                        if (Machine.Status.isBusy)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Run::CannotInput"),
                                                ResMap.Lookup("OCBrowser::HSHPLevelInpTitle"));
                            return;
                        }
                        else
                        {
                            if (m_szFocusComponent == "Inp_HSHPSpeedLevel")
                            {
                                // The display is refilled from Cnc.Param after the write, so it
                                // shows what the parameter returns rather than the typed text.
                                Cnc.Param.SpeedLevel = Utility.FastIntParse(InputLineValue);
                                m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"]
                                    = Cnc.Param.SpeedLevel.ToString();
                            }
                            else
                            {
                                Cnc.Param.SmoothLevel = Utility.FastIntParse(InputLineValue);
                                m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"]
                                    = Cnc.Param.SmoothLevel.ToString();
                            }
                        }
                        break;

                    default:
                        // Any other input is written only to the component, not to the CNC.
                        m_obeMonData.ComponentProperty[m_szFocusComponent + ".Value"] = InputLineValue;
                        break;
                }
            }
            catch
            {
            }
        }

        public override void ReadInputLine(string szValue)
        {
            InputLineValue = szValue;
            try
            {
                System.Convert.ToDouble(InputLineValue);
            }
            catch
            {
                InputLineValue = "";
            }
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rcClient = GetClientRect();
            // Resize can arrive before On_Init creates the control, for instance when CreateScreen
            // sets ClientSize in the constructor.
            if (m_obeMonData != null)
            {
                m_obeMonData.Location = new System.Drawing.Point(0, 0);
                m_obeMonData.Size = new System.Drawing.Size(rcClient.Width, rcClient.Height);
            }
            base.OnResize(e);
        }

        public override void On_Show()
        {
            m_tmr100ms.Enabled = true;
            m_obeMonData.Focus();

            // The HSHP level inputs are loaded once per show and only on mill machines;
            // RefreshHSHPStatus also runs only on mill machines.
            if (Machine.isMill)
            {
                m_obeMonData.ComponentProperty["Inp_HSHPSpeedLevel.Value"] = Cnc.Param.SpeedLevel.ToString();
                m_obeMonData.ComponentProperty["Inp_HSHPSmoothLevel.Value"] = Cnc.Param.SmoothLevel.ToString();
            }


            // Coordinate updates and refresh are turned on after the values are set; On_Hide turns
            // both off again.
            m_obeMonData.UpdateCoordData(true);
            m_obeMonData.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Hides any open panel before stopping the refresh.
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            m_tmr100ms.Enabled = false;
            m_obeMonData.UpdateCoordData(false);
            m_obeMonData.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            m_obeMonData.Focus();
        }

        public override void ProcessAction(object sender,Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "DoGCodeSwitch":
                    {
                        // Cycles the group 1, 2, 1.
                        ++m_nAxisGroupID;
                        if (m_nAxisGroupID > 2)
                        {
                            m_nAxisGroupID = 1;
                        }
                    }
                    break;
                case "SetDeltaAngleGroup1":
                case "SetDeltaAngleGroup2":
                case "SetDeltaAngleGroup3":
                    {
                        // The prefix SetDeltaAngleGroup is 18 characters long, so the remainder is
                        // the group number: SetDeltaAngleGroup2 gives 2.
                        int i_nGroup = Utility.FastIntParse(e.Action.Substring(18));
                        SpindleSync.SetDeltaAngle(i_nGroup);
                    }
                    break;
            }
        }
        void tmr_100ms_Tick(object sender, EventArgs e)
        {
            if (m_obeMonData == null) return;
            // Work time, G-code and spindle panels refresh only when not on the new MMI. Feedrate,
            // spindle value and break point refresh on every tick.
            if (Machine.isNewMMI == false)
            {
                RefershWorkTime();
                RefershGcode();
                RefershSpindelInfo();
            }
            if (Machine.isMill)
            {
                RefreshHSHPStatus();
            }
            RefershFeedrateAndSpindle();
            RefershBreakPointNumber();
        }

        void CreateScreen()
        {
            ClientSize = Tools.ReLayout.Size(724, 410);
            ScreenName = "Scr_MonSubData";
        }

        void RefershGcode()
        {
            // Reads 15 consecutive system variables starting at 1833 for the current group.
            // Indexes 0 to 14 feed the captions below in order. Indexes 4 and 5 go through the
            // feed mode and unit tables instead of ToGCode.
            object[] objGcode = Calleno.OpenCNC.Cnc.SystemVar.Dump(m_nAxisGroupID,
                1833, 15);

            int iControlType = Machine.Param.ControlType;

            // Each table is indexed by control type. Indexes 2 and 3 show G20/G21 instead of
            // G70/G71, and only index 2 shows G98/G99 instead of G94/G95.
            string[] MILL_LathUnitArr = new string[4] { "G70", "G70", "G20", "G20" };
            string[] MILL_LathUnitArr1 = new string[4] { "G71", "G71", "G21", "G21" };
            string[] MILL_LathFeedModeArr = new string[4] { "G94", "G94", "G98", "G94" };
            string[] MILL_LatFeedModearr1 = new string[4] { "G95", "G95", "G99", "G95" };



            m_obeMonData.ComponentProperty["Lab_AxesGroupTitle.Caption"] = "$" + m_nAxisGroupID.ToString();
            m_obeMonData.ComponentProperty["Val_Interpolation.Caption"] = Format.ToGCode(objGcode[0].ToString());
            m_obeMonData.ComponentProperty["Val_WorkPlane.Caption"] = Format.ToGCode(objGcode[1].ToString());
            m_obeMonData.ComponentProperty["Val_AbsRelMode.Caption"] = Format.ToGCode(objGcode[2].ToString());
            m_obeMonData.ComponentProperty["Val_2ndStroke.Caption"] = Format.ToGCode(objGcode[3].ToString());

            // Any control type of 4 or more falls back to index 0. For example, type 2 with
            // objGcode[4] equal to 94 shows G98, and any other value shows G99.
            if (iControlType >= 4) iControlType = 0;
            if (System.Convert.ToInt32(objGcode[4]) == 94)
            {
                m_obeMonData.ComponentProperty["Val_FeedRate.Caption"] = MILL_LathFeedModeArr[iControlType];
            }
            else
            {
                m_obeMonData.ComponentProperty["Val_FeedRate.Caption"] = MILL_LatFeedModearr1[iControlType];
            }

            // Only a stored 70 picks the first unit table; every other value picks the second.
            if (System.Convert.ToInt32(objGcode[5]) == 70)
                m_obeMonData.ComponentProperty["Val_Unit.Caption"] = MILL_LathUnitArr[iControlType];
            else
                m_obeMonData.ComponentProperty["Val_Unit.Caption"] = MILL_LathUnitArr1[iControlType];

            m_obeMonData.ComponentProperty["Val_ToolDiaComp.Caption"] = Format.ToGCode(objGcode[6].ToString());
            m_obeMonData.ComponentProperty["Val_TooLenComp.Caption"] = Format.ToGCode(objGcode[7].ToString());
            m_obeMonData.ComponentProperty["Val_Scale.Caption"] = Format.ToGCode(objGcode[8].ToString());
            m_obeMonData.ComponentProperty["Val_ConstSurfSpeed.Caption"] = Format.ToGCode(objGcode[9].ToString());
            m_obeMonData.ComponentProperty["Val_FeedControl.Caption"] = Format.ToGCode(objGcode[10].ToString());
            m_obeMonData.ComponentProperty["Val_RotationMode.Caption"] = Format.ToGCode(objGcode[11].ToString());
            m_obeMonData.ComponentProperty["Val_SpindleCheck.Caption"] = Format.ToGCode(objGcode[12].ToString());
            m_obeMonData.ComponentProperty["Val_PolarCord.Caption"] = Format.ToGCode(objGcode[13].ToString());
            m_obeMonData.ComponentProperty["Val_PolarCmd.Caption"] = Format.ToGCode(objGcode[14].ToString());
        }
        void RefershWorkTime()
        {

            // The value is divided by 60 twice and the leftover seconds are dropped: 7384 gives
            // 123 minutes, shown as 2 hours and 3 minutes.
            long lPower_On_Time = Cnc.State[9];
            long lHour = 0;
            long lMin = lPower_On_Time / 60;
            lHour = lMin / 60;
            lMin = lMin - (lHour * 60);

            m_obeMonData.ComponentProperty["Lab_HourValue.Caption"] = lHour.ToString();
            m_obeMonData.ComponentProperty["Lab_MinValue.Caption"] = lMin.ToString();
        }
        void RefershSpindelInfo()
        {
            //Spindle override
            long[] lOverride = Machine.Spindle.GetSpindelVal();

            // Expects at least six override values; the labels are numbered 1 to 6.
            for (int i = 0; i < 6; i++)
            {
                m_obeMonData.ComponentProperty["Lab_SpdOverrideStatus" + (i + 1).ToString() + ".Caption"]
                    = lOverride[i].ToString();
            }

            double deltaAngle = 0.0;
            double diffAngle = 0.0;

            // Covers sync groups 1 to 3, each angle shown with three decimals.
            for (int i = 1; i <= 3; i++)
            {
                SpindleSync.getSyncStatus(i, ref deltaAngle, ref diffAngle);
                m_obeMonData.ComponentProperty["Lab_SyncDeltaAngle" + i.ToString() + ".Caption"]
                    = deltaAngle.ToString("0.000");
                m_obeMonData.ComponentProperty["Lab_SyncDiffAngle" + i.ToString() + ".Caption"]
                    = diffAngle.ToString("0.000");
            }
        }
        void RefershBreakPointNumber()
        {
            int nStartLine = 0;
            // Only group 2 has an offset; for group 1 nStartLine stays 0.
            if (m_nAxisGroupID == 2)
                nStartLine = m_nSecondGroupStartLineNo;

            string szTmp = Cnc.SystemVar[m_nAxisGroupID, 1616].ToString();

            // A vacant variable is shown as 0 rather than as the vacant marker.
            if (szTmp != CustomApi.CallenoVacant)
            {
                m_obeMonData.ComponentProperty["Lab_BreakToolN.Caption"] = szTmp;
            }
            else
            {
                m_obeMonData.ComponentProperty["Lab_BreakToolN.Caption"] = "0";
            }

            string szTmp2 = Cnc.SystemVar[m_nAxisGroupID, 1618].ToString();
            int nBreak = 0;
            if (szTmp2 != CustomApi.CallenoVacant)
            {
                nBreak = Convert.ToInt32(szTmp2);
            }
            if (nBreak > nStartLine)
            {
                m_obeMonData.ComponentProperty["Lab_BreakToolL.Caption"] = (nBreak - nStartLine).ToString();
            }
            else
            {
                m_obeMonData.ComponentProperty["Lab_BreakToolL.Caption"] = nBreak.ToString();
            }
        }

        void RefershFeedrateAndSpindle()
        {
            string szVal = Cnc.SystemVar[m_nAxisGroupID, 1822].ToString();
            string szFeedRate = "0";
            // Non-numeric values and values at or below 0.00001 display as 0.
            if (Utility.isNumber(szVal))
            {
                //fix bug for roll back to 0
                if (Convert.ToDouble(szVal) > 0.00001)
                {
                    szFeedRate = szVal;
                }
            }
            m_obeMonData.ComponentProperty["Inp_FeedrateValue.Value"] = szFeedRate;

            szVal = Cnc.SystemVar[m_nAxisGroupID, 1823].ToString();
            // A vacant spindle value displays as 0.
            if (szVal != CustomApi.CallenoVacant)
            {
                m_obeMonData.ComponentProperty["Inp_SpindleValue.Value"] = szVal;
            }
            else
            {
                m_obeMonData.ComponentProperty["Inp_SpindleValue.Value"] = "0";
            }
        }

        void RefreshHSHPStatus()
        {
            Cnc.EHSHPParamMode emode = Cnc.Param.GetHSHPParamDisplayMode(m_nAxisGroupID);

            bool bShowSpeedAndSmoothLevel = false;
            bool bShowPresicionParam = false;

            // Only the two listed modes show anything. For any other mode both flags stay false
            // and every HSHP label and input is hidden.
            switch (emode)
            {
                case Cnc.EHSHPParamMode.EMPM_PrecisionHighSpeed:
                    {
                        int nPrecisionNo = Convert.ToInt32(Cnc.SystemVar[m_nAxisGroupID, 1829]);

                        string szTmp = "G120.1";
                        bShowPresicionParam = true;

                        if (nPrecisionNo == 0)
                        {
                            szTmp += " P0";
                        }
                        else
                        {
                            // Splits the precision number into P and Q in groups of three: 3 gives
                            // P1 Q3, 4 gives P2 Q1, and 5 gives P2 Q2.
                            int nPTmp = (nPrecisionNo - 1) / 3 + 1;
                            int nQTmp = (nPrecisionNo - 1) % 3 + 1;
                            szTmp = szTmp + " P" + nPTmp.ToString() + " Q" + nQTmp.ToString();

                        }
                        m_obeMonData.ComponentProperty["Lab_HSHPPrecisionParam.Caption"] = szTmp;
                        break;
                    }
                case Cnc.EHSHPParamMode.EMPM_CheckDegreeAndLocalSmooth:
                    bShowSpeedAndSmoothLevel = true;
                    break;
            }
            // Visibility is rewritten on every tick as the string True or False.
            m_obeMonData.ComponentProperty["Lab_HSHPSpeedLevel.Visible"] = bShowSpeedAndSmoothLevel.ToString();
            m_obeMonData.ComponentProperty["Inp_HSHPSpeedLevel.Visible"] = bShowSpeedAndSmoothLevel.ToString();
            m_obeMonData.ComponentProperty["Lab_HSHPSmoothLevel.Visible"] = bShowSpeedAndSmoothLevel.ToString();
            m_obeMonData.ComponentProperty["Inp_HSHPSmoothLevel.Visible"] = bShowSpeedAndSmoothLevel.ToString();
            m_obeMonData.ComponentProperty["Lab_HSHPPrecisionParam.Visible"] = bShowPresicionParam.ToString();
        }
    }
}
