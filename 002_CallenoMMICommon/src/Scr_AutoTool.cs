/*
 * Drives an automatic tool-setting page. It loads a browser page chosen by registry variable 4024
 * and five-axis support, refreshes reference and Z-delta values every 300 ms, and builds G-code
 * blocks from the page's inputs to run on the CNC. On_Init replaces zero or unsupported registry
 * values, so later code sees non-zero modes. On_Show loads the page, registers polled devices in
 * TCP mode and starts the timer, and On_Hide reverses these steps. The registered actions either
 * teach current positions into parameters and registry variables, or call autoToolAction or
 * DoZDeltaSet. Before executing, those two check PLC S bits 16 to 18, which gate the not-homed
 * messages, and autoToolAction also checks the CNC mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// AutoTool (Gauge + XY + WorkPiece)
    /// </summary>
    public class Scr_AutoTool : ScreenBase
    {
        // ///////////////////////////////////////////////////////////
        #region Member Variables

        // OB控制項
        OB_Extension m_obeAutoTool;
        /// <summary>
        /// Set by OnFocusChanged. DoZMachTeach uses it to pick which registry variable receives the
        /// Z position.
        /// </summary>
        string m_szFocusField;

        //定時器,用於間隔更新資訊
        private System.Windows.Forms.Timer m_tmr_300ms;

        #endregion

        // ///////////////////////////////////////////////////////////
        #region Constructor

        public Scr_AutoTool()
        {
            // Sets the client size and screen name and registers the six menu actions, before
            // On_Init runs.
            CreateScreen();
        }

        #endregion

        // ///////////////////////////////////////////////////////////
        #region Member Functions

        public override void On_Init()
        {
            // 確定不會重複Loading
            if (isLoaded)
                return;

            m_obeAutoTool = new OB_Extension();

            m_tmr_300ms = new System.Windows.Forms.Timer();
            // OB控制項在此dialog的lifetime中不會釋放
            AddBrowserControlIntoScreen(m_obeAutoTool);

            //設定介面的延展
            m_obeAutoTool.HStretch = ReLayout.HStretch;
            m_obeAutoTool.VStretch = ReLayout.VStretch;

            m_obeAutoTool.Location = new Point(0, 0);
            m_obeAutoTool.Size = new Size(Width, Height);
            m_obeAutoTool.BorderStyle = BorderStyle.None;

            m_obeAutoTool.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AutoTool_OnFocusChanged);
            m_obeAutoTool.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_AutoTool_OnHintChanged);
            m_obeAutoTool.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_AutoTool_OnRequestEdit);
            m_obeAutoTool.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_AutoTool_OnValueChanged);

            // Page refresh stays off until On_Show and is turned off again in On_Hide.
            m_obeAutoTool.RefreshEnabled = false;
            m_obeAutoTool.BringToFront();

            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

            // This runs before the zero check below. Either way, 4024 ends up as 1 whenever it was
            // 0, or was 4 without five-axis support.
            if (!Machine.isEnable5Axes && Cnc.RegistryVar[4024] == 4)
            { //不支援五軸機則切回TCP
                Cnc.RegistryVar[4024] = 1;
            }

            //保護可能檔案在首次開啟時被設定為None
            if (Cnc.RegistryVar[4024] == 0)
            {
                Cnc.RegistryVar[4024] = 1;
            }

            // 4016 is the work-piece number that DisplayWorkPieceNo shows. A zero becomes 1, which
            // displays as G54.
            if (Cnc.RegistryVar[4016] == 0)
            {
                Cnc.RegistryVar[4016] = 1;
            }

            if (Cnc.RegistryVar[4025] == 0)
            {
                Cnc.RegistryVar[4025] = 1;
            }
        }

        public override void On_Show()
        {
            // The page is loaded first because the following steps write into its components.
            // switchAutotoolMode also calls DisplayWorkPieceNo itself.
            switchAutotoolMode();
            DisplayWorkPieceNo();
            m_obeAutoTool.Focus();
            RegisterPollingDevice();

            m_tmr_300ms.Enabled = true;
            // Coordinate data and refresh are switched on last, after the page and the polling
            // registration exist. On_Hide switches them off in the same pair.
            m_obeAutoTool.UpdateCoordData(true);
            m_obeAutoTool.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();

            m_tmr_300ms.Enabled = false;
            RaisePutHint(this, new HintEventArgs(""));

            m_obeAutoTool.UpdateCoordData(false);
            m_obeAutoTool.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData is compared, so F9 pressed with a modifier does not open help. Page Down and
            // Page Up scroll the coordinate box.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new CncHelpEventArgs(@"HelpAutoTool.htm", ""));
            }

            if (e.KeyCode == Keys.Next)
            {
                m_obeAutoTool.CoordBoxPageDown();
            }
            if (e.KeyCode == Keys.Prior)
            {
                m_obeAutoTool.CoordBoxPageUp();
            }

        }

        public override void SetChildFocus()
        {
            m_obeAutoTool.Focus();
        }

        public override void RegisterPollingDevice()
        {
            // 不支援TCP時,略過此動作
            if (!OcApiTCP.IsTCPMode())
                return;

            List<CncDeviceObject> lstDeviceObject = new List<CncDeviceObject>();

            // Polled items: state variables 261 to 263, which the timer reads as decimal-place
            // counts, parameters 4053 and 4054, and custom variable 2099. They are registered
            // against the browser's handle, and UnRegisterPollingDevice releases them by the same
            // handle.
            lstDeviceObject.Add(new CncDeviceObject(EDevice_Type.CNC_STATE_VARIABLE, 261));
            lstDeviceObject.Add(new CncDeviceObject(EDevice_Type.CNC_STATE_VARIABLE, 262));
            lstDeviceObject.Add(new CncDeviceObject(EDevice_Type.CNC_STATE_VARIABLE, 263));
            lstDeviceObject.Add(new CncDeviceObject(EDevice_Type.AUTO_TOOL, 4053));
            lstDeviceObject.Add(new CncDeviceObject(EDevice_Type.AUTO_TOOL, 4054));
            lstDeviceObject.Add(new CncDeviceObject(EDevice_Type.CUSTOM_VARIABLE, 2099, (byte)1));

            Cnc.RegisterDeviceBuffer(m_obeAutoTool.Handle, lstDeviceObject);
            m_obeAutoTool.RegisterPageUpdateInfo();
        }

        public override void UnRegisterPollingDevice()
        {
            // 不支援TCP時,略過此動作
            if (!OcApiTCP.IsTCPMode())
                return;
            Cnc.UnRegisterDeviceBuffer(m_obeAutoTool.Handle);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle recClient = GetClientRect();

            if ((m_obeAutoTool != null))
            {
                m_obeAutoTool.Location = new Point(recClient.X, recClient.Y);
                m_obeAutoTool.Size = new Size(recClient.Width, recClient.Height);
            }

            // Call the base class
            base.OnResize(e);
        }

        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // These three values are used as numbers of decimal places when scaling and formatting
            // the values below.
            int nReferenceXCoord = Cnc.State.Polling(261);
            int nReferenceYCoord = Cnc.State.Polling(262);
            int nCurrentCoord = Cnc.State.Polling(263);
            TWorkpieceFrame tWorkpieceFrame = Cnc.WorkpieceFrame[0];

            // The Z delta (Origin[2] of workpiece frame 0) is only rewritten when the decimal
            // count is between 2 and 5. Otherwise the caption keeps its last text.
            if (nCurrentCoord <= 5 && nCurrentCoord >= 2) //符合小數位abcde
            {
                m_obeAutoTool.ComponentProperty["Dis_ZDeltaValue.Caption"] = tWorkpieceFrame.Origin[2].ToString(getFormat(nCurrentCoord));
            }

            //依據公司製顯示正確位數的Ref
            double dUnitConvert = Machine.State.isSI_Unit ? (double)1 : 0.393700787401575;
            // The parameter is an integer scaled by 10^decimals. For example, 123456 with 3
            // decimals in SI gives 123.456, formatted as "0.000". When not in SI units, the value
            // is first multiplied by the constant.
            m_obeAutoTool.ComponentProperty["lbl_ReferenceX.Caption"] = (Cnc.Param.Polling(4053) * dUnitConvert / Math.Pow(10, nReferenceXCoord)).ToString(getFormat(nReferenceXCoord));
            m_obeAutoTool.ComponentProperty["lbl_ReferenceY.Caption"] = (Cnc.Param.Polling(4054) * dUnitConvert / Math.Pow(10, nReferenceYCoord)).ToString(getFormat(nReferenceYCoord));

            //2099 對刀數據Record位置
            if (Convert.ToString(Cnc.SystemVar.Polling(1, 2099)) != "" && Convert.ToInt32(Cnc.SystemVar.Polling(1, 2099)) != 0)
            {
                Cnc.RegistryVar[4039] = Convert.ToInt32(Cnc.SystemVar.Polling(1, 2099));
            }
        }

        private string getFormat(int nDecimalNuber)
        {
            // Builds a format string with the given number of decimals. For example, 0 gives "0"
            // and 3 gives "0.000".
            if (nDecimalNuber == 0)
            {
                return "0";
            }

            string sFormat = "0.";
            for (int i = 0; i < nDecimalNuber; i++)
            {
                sFormat += "0";
            }

            return sFormat;

        }
        #region 視覺元件初始化..
        /// <summary>
        /// 初始化 Form的長和寬
        /// </summary>
        private void CreateScreen()
        {
            // Form的長和寬
            this.ClientSize = ReLayout.Size(724, 410);

            //Action註冊
            ScreenName = @"Scr_AutoTool";

            AddAction("DoAutoTool", SwitchAutoToolScreen);
            AddAction("DoAutoToolStart", DoAutoToolStart);
            AddAction("DoZDeltaSet", DoZDeltaSet);
            AddAction("DoGaugeToolSetting", DoGaugeToolSetting);
            AddAction("DoXYRefTeach", DoXYRefTeach);
            AddAction("DoZMachTeach", DoZMachTeach);

        }
        #endregion

        private void SwitchAutoToolScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoAutoToolStart(object sender, EventArgs e)
        {
            autoToolAction(1);
        }

        private void DoZDeltaSet(object sender, EventArgs e)
        {

            // S bit 18 being 0 produces the "Z not home" message and nothing is executed.
            if (Cnc.PLC.SBit[18] == 0)
            {
                ShowMessageBox.Show("Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            // With 4024 = 2 and inputs P = 3 and D = 2 the block is "G999002 P3 D2;". Other modes
            // omit the P word.
            string szGCode = "G999002";//前置G碼

            //工件座標(G54 ~ G59 代換成對應工件座標系1~6)
            if (Cnc.RegistryVar[4024] == 2)
            {
                szGCode = szGCode + " P" + m_obeAutoTool.ComponentProperty["Inp_WorkPieceNo2.Value"];
            }

            if (Cnc.RegistryVar[4024] == 3)
            {
                szGCode = szGCode + " P" + m_obeAutoTool.ComponentProperty["Inp_WorkPieceNo2.Value"];
            }

            szGCode = szGCode + " D" + m_obeAutoTool.ComponentProperty["Inp_Mode1.Value"];

            szGCode += @";";

            Cnc.ExecuteBlocks(szGCode);
        }

        private void DoGaugeToolSetting(object sender, EventArgs e)
        {
            autoToolAction(0);
        }

        private void DoXYRefTeach(object sender, EventArgs e)
        {
            //軸HOME OK後才可執行
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
            {
                ShowMessageBox.Show("X or Y  " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            DialogResult dr;
            Frm_MMIMessageBox.InputButton button = Frm_MMIMessageBox.InputButton.YesNo;
            dr = ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::DoTeachXYRefCoord"), ResMap.Lookup("MMI::AutoTool::Title"), button);
            if (dr == DialogResult.Yes)
            {
                double UnitConvert = Machine.State.isSI_Unit ? (double)1 : 0.393700787401575; 
                // Reverses the unit factor applied in tmr_300ms_Tick before storing. The int cast
                // truncates toward zero.
                Cnc.Param[4053] = (int)(Cnc.State[101] / UnitConvert);
                Cnc.Param[4054] = (int)(Cnc.State[102] / UnitConvert);
            }
        }

        private void DoZMachTeach(object sender, EventArgs e)
        {

            if (Cnc.PLC.SBit[18] == 0)
            {
                ShowMessageBox.Show("Z  " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            // Teaching only applies when focus is on Inp_RefZ or Inp_MinZCoord. After the Yes
            // confirmation, State[103] goes to 4028 or 4029 respectively.
            if (m_szFocusField != "Inp_RefZ" && m_szFocusField != "Inp_MinZCoord")
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::CannotSetCoord"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            DialogResult dr;
            Frm_MMIMessageBox.InputButton button = Frm_MMIMessageBox.InputButton.YesNo;
            dr = ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::DoCoordSet"), ResMap.Lookup("MMI::AutoTool::Title"), button);
            if (dr == DialogResult.Yes)
            {
                if (m_szFocusField == "Inp_RefZ")
                {
                    Cnc.RegistryVar[4028] = Cnc.State[103];
                }
                if (m_szFocusField == "Inp_MinZCoord")
                {
                    Cnc.RegistryVar[4029] = Cnc.State[103];
                }
            }
        }

        private void OCB_AutoTool_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_obeAutoTool.HintLine));
        }

        private void OCB_AutoTool_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusField = e.ComponentName;
        }

        private void OCB_AutoTool_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the EditAutoToolInpMode right, editing Inp_Mode1 is routed to
            // RaiseReadInputLine and the request is marked handled.
            if (e.ComponentName == "Inp_Mode1" && !AuthoManager.CheckActionValid("EditAutoToolInpMode"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
            }
        }

        private void OCB_AutoTool_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (e.ComponentName == "Inp_Mode1")
            {
                // A mode change reloads the whole page. A work-piece change only updates its
                // label.
                switchAutotoolMode();
            }
            if (e.ComponentName == "Inp_WorkPieceNo2")
            {
                DisplayWorkPieceNo();
            }
        }

        private void switchAutotoolMode()
        {
            // AutoTool4.xml is loaded only when five axes are enabled and 4024 is 4. The
            // GaugeZTeach and ZDeltaSet function keys are enabled in opposite ways for the two
            // pages.
            if (Machine.isEnable5Axes && Cnc.RegistryVar[4024] == 4)
            {//五軸功能Enable 顯示五軸畫面
                m_obeAutoTool.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoTool4.xml"), true);
                CustomApi.Fbr_FunctionKey.Button["GaugeZTeach"].Enabled = true;
                CustomApi.Fbr_FunctionKey.Button["ZDeltaSet"].Enabled = false;
            }
            else
            {
                m_obeAutoTool.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoTool.xml"), true);
                CustomApi.Fbr_FunctionKey.Button["GaugeZTeach"].Enabled = false;
                CustomApi.Fbr_FunctionKey.Button["ZDeltaSet"].Enabled = true;
            }
            

            //設定 模式hint
            if (Machine.isEnable5Axes)
            {
                m_obeAutoTool.ComponentProperty["Lab_Modehint4.Visible"] = "True";
                m_obeAutoTool.ComponentProperty["Inp_Mode1.InputRange"] = "1~4";
            }
            else
            {
                m_obeAutoTool.ComponentProperty["Lab_Modehint4.Visible"] = "False";
                m_obeAutoTool.ComponentProperty["Inp_Mode1.InputRange"] = "1~3";
            }

            // Writes the work-piece label into the page that was just loaded.
            DisplayWorkPieceNo();
        }

        private void DisplayWorkPieceNo()
        {
            //工件座標擺放區
            int nWorkPicieceNo = Cnc.RegistryVar[4016];
            // Below 0 or above 100 gives an empty label. 1 to 6 map to G54 to G59 (for example 3
            // gives G56). 0 and 7 to 100 give "G54P" plus the number, for example 12 gives G54P12.
            if (nWorkPicieceNo < 0 || nWorkPicieceNo > 100)
            {
                m_obeAutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = @"";
            }
            else if (nWorkPicieceNo > 0 && nWorkPicieceNo < 7)
            {
                m_obeAutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = @"G" + (nWorkPicieceNo + 53).ToString();
            }
            else
            {
                m_obeAutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = @"G54P" + nWorkPicieceNo;
            }
        }

        /// <summary>
        /// Builds one G999001 block after checking that S bits 16 to 18 are all non-zero and the
        /// CNC is in Auto mode. The argument nMode chooses Q0 (gauge setting) or Q1 (start).
        /// </summary>
        private void autoToolAction(int nMode)
        {
            //軸HOME OK後才可執行G999001
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0 || Cnc.PLC.SBit[18] == 0)
            {
                ShowMessageBox.Show("X or Y or Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            //Error handler
            if (Cnc.State.CncMode != Cnc.ECncMode.Auto)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::NotInAuto"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            string szGCode;
            if (nMode == 0)
            {
                szGCode = @"G999001 Q0";
            }
            else
            {
                szGCode = @"G999001 Q1";
            }

            //ATC Landing position
            if (Cnc.RegistryVar[4027] == 1)
            {
                szGCode = szGCode + " X" + m_obeAutoTool.ComponentProperty["lbl_ReferenceX.Caption"];
                szGCode = szGCode + " Y" + m_obeAutoTool.ComponentProperty["lbl_ReferenceY.Caption"];
            }

            //工件座標(僅TCP)(G54 ~ G59 代換成對應工件座標系1~6)
            if (Cnc.RegistryVar[4024] == 1 ||
                Cnc.RegistryVar[4024] == 0)
            {
                szGCode = szGCode + " P" + m_obeAutoTool.ComponentProperty["Inp_WorkPieceNo.Value"];
            }

            //刀號
            if (Cnc.RegistryVar[4024] == 3 ||
                Cnc.RegistryVar[4024] == 4)
            {
                szGCode = szGCode + " T" + m_obeAutoTool.ComponentProperty["Inp_ToolNo.Value"];
            }

            if (nMode == 1)
            {
                szGCode = szGCode + " R" + Convert.ToString(Cnc.RegistryVar[4039]);
            }

            // The Z, F, H, D, I, J and K words are appended on every call that passes the checks,
            // in this order, using the page values as raw strings. For example: "G999001 Q0 P1 Z..
            // F.. H.. D1 I.. J.. K..;".
            szGCode = szGCode + " Z" + m_obeAutoTool.ComponentProperty["Inp_RefZ.Value"];
            szGCode = szGCode + " F" + m_obeAutoTool.ComponentProperty["Inp_Feedrate.Value"];
            szGCode = szGCode + " H" + m_obeAutoTool.ComponentProperty["Inp_MinZCoord.Value"];
            szGCode = szGCode + " D" + m_obeAutoTool.ComponentProperty["Inp_Mode1.Value"];
            szGCode = szGCode + " I" + m_obeAutoTool.ComponentProperty["Inp_AirBlowOn.Value"];
            szGCode = szGCode + " J" + m_obeAutoTool.ComponentProperty["Inp_AirBlowOff.Value"];
            szGCode = szGCode + " K" + m_obeAutoTool.ComponentProperty["Inp_SafeZCoord.Value"];
            szGCode = szGCode + @";";

            // When MPGShiftUsable is set, system variable 1883 is cleared before the block runs.
            if (Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1883] = 0d;
            }

            Cnc.ExecuteBlocks(szGCode);
        }
        #endregion
    }
}
