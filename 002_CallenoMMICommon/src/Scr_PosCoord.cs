/*
 * Shows a machine position screen whose layout comes from an XML page hosted in one OB_Extension
 * browser control, and keeps its values live while the screen is visible. On_Init builds the
 * control and a 300 ms timer once. On_Show registers polled CNC devices, starts the timer,
 * coordinate updates and refresh, and On_Hide switches them off again. Each tick writes feedrate,
 * spindle, commanded values, work time and tool number into named page components. Text typed into
 * the page editor is parsed into relative axis positions, and a page action rotates which of four
 * coordinate types sits in each display slot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
    public class Scr_PosCoord : ScreenBase
    {
        /// <summary>
        /// Hosts the whole page. Its Handle keys the device buffer registered for polling, and its
        /// ComponentProperty indexer is how every value is read from or written to the page.
        /// </summary>
        private OB_Extension m_obePosCoord;
        private System.Windows.Forms.Timer m_tmr300ms;

        /// <summary>
        /// Current slot rotation, 0 to 3. DoCoordinateSwitch advances it modulo 4, so the first
        /// switch moves to mode 1.
        /// </summary>
        private int m_nCoordMode = 0;

        public Scr_PosCoord()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // When the screen is already loaded, this returns early so the browser control and
            // timer are not built and wired a second time.
            if (isLoaded)
                return;

            m_obePosCoord = new OB_Extension();
            m_tmr300ms = new System.Windows.Forms.Timer();

            AddBrowserControlIntoScreen(m_obePosCoord);

            m_obePosCoord.HStretch = ReLayout.HStretch;
            m_obePosCoord.VStretch = ReLayout.VStretch;

            m_obePosCoord.Location = new Point(0, 0);
            // Initial size only; OnResize later fits the control to the client rectangle.
            m_obePosCoord.Size = new Size(Width, Height);
            m_obePosCoord.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_obePosCoord_OnEditorClose);

            m_obePosCoord.BorderStyle = BorderStyle.None;
            // Page refresh stays off until On_Show turns it on, and On_Hide turns it off again.
            m_obePosCoord.RefreshEnabled = false;

            m_obePosCoord.BringToFront();

            m_obePosCoord.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\PosCoord.xml"), true);

            m_tmr300ms.Interval = 300;
            // The timer only runs between On_Show and On_Hide.
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new System.EventHandler(tmr_300ms_Tick);
        }

        /// <summary>
        /// 螢幕顯示事件
        /// </summary>
        public override void On_Show()
        {
            // Polling registration, the timer, coordinate updates and page refresh are all
            // switched on here and switched off again in On_Hide.
            RegisterPollingDevice();
            m_tmr300ms.Enabled = true;
            m_obePosCoord.Focus();
            PutMainTitle("STR::Fenu::Main::MenuMachine");
            m_obePosCoord.UpdateCoordData(true);
            m_obePosCoord.RefreshEnabled = true;
        }
        
        /// <summary>
        /// 螢幕隱藏事件
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            m_tmr300ms.Enabled = false;
            m_obePosCoord.UpdateCoordData(false);
            m_obePosCoord.RefreshEnabled = false;
        }

        /// <summary>
        /// 鍵盤按下事件
        /// </summary>
        /// <param name="sender">觸發來源</param> 
        /// <param name="e">鍵盤事件參數</param>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so help opens only for F9 without Shift, Ctrl or
            // Alt. Page Down (Keys.Next) and Page Up (Keys.Prior) are tested by KeyCode, so they
            // react even with modifiers held.
            if (e.KeyData == Keys.F9)
                RaiseShowHelp(this, new CncHelpEventArgs("HelpPosition.htm", ""));

            if (e.KeyCode == Keys.Next)
                m_obePosCoord.CoordBoxPageDown();

            if (e.KeyCode == Keys.Prior)
                m_obePosCoord.CoordBoxPageUp();
        }

        public override void SetChildFocus()
        {
            m_obePosCoord.Focus();
        }

        public override void RegisterPollingDevice()
        {
            // Device buffers are only used in TCP mode. Otherwise nothing is registered and
            // RegisterPageUpdateInfo is not called either.
            if (!OcApiTCP.IsTCPMode())
                return;

            List<CncDeviceObject> Devices = new List<CncDeviceObject>();

            // The timer reads system variables 1822 and 1823 for the commanded feedrate and
            // spindle labels, and RefershWorkTime reads R1010. Without isNewMMI an empty list is
            // still registered.
            if (Machine.isNewMMI)
            {
                Devices.Add(new CncDeviceObject(EDevice_Type.SYS, 1822, 1));
                Devices.Add(new CncDeviceObject(EDevice_Type.SYS, 1823, 1));
                
                //R2:當機時間 / R1010:查看生產機稼動率用
                Devices.Add(new CncDeviceObject(EDevice_Type.PLC, 2));
                Devices.Add(new CncDeviceObject(EDevice_Type.R, 1010));
            }

            Cnc.RegisterDeviceBuffer(m_obePosCoord.Handle, Devices);
            m_obePosCoord.RegisterPageUpdateInfo();
        }

        public override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;
            // Releases the buffer keyed by the same handle used in RegisterPollingDevice.
            Cnc.UnRegisterDeviceBuffer(m_obePosCoord.Handle);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rClient = GetClientRect();

            // OnResize can run before On_Init has created the control, for example when
            // CreateScreen sets ClientSize during construction, hence the null check.
            if (m_obePosCoord != null)
            {
                m_obePosCoord.Location = new Point(rClient.X, rClient.Y);
                m_obePosCoord.Size = new Size(rClient.Width, rClient.Height);
            }



            base.OnResize(e);
        }

        private void CreateScreen()
        {
            //萤幕大小
            ClientSize = ReLayout.Size(724, 410);

            ScreenName = "Scr_PosCoord";

            // Both menu actions lead to the same handler, which only raises a screen switch.
            AddAction("ShowMenuMain", new DoActionHandler(SwitchPosScreen));
            AddAction("ShowMenuMachine", new DoActionHandler(SwitchPosScreen));

            // Raised from the page to rotate the coordinate display; see ChangeCoordDisplayMode.
            AddAction("DoCoordinateSwitch", new DoActionHandler(DoCoordinateSwitch));

        }

        private void m_obePosCoord_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Whatever the editor left in the Inp_Temp component is applied as a relative
            // coordinate when the editor closes.
            MMISetRelativeCoordinate(m_obePosCoord.ComponentProperty["Inp_Temp.Value"]);
        }

        /// <summary>
        /// 坐標點設定
        /// </summary>
        private void MMISetRelativeCoordinate(string szInputString)
        {
            // Accepts either one assignment such as "X=1.5" or a run of axis letters with values
            // such as "X1.5Y2". Blank input is ignored.
            szInputString = szInputString.Trim();

            if (szInputString.Length < 1)
                return;

            // Assignment form: only the text before the first '=' and the text between the first
            // and second '=' are used.
            if (szInputString.IndexOf("=") > -1)
            {
                string[] szListValue = szInputString.Split(("=").ToCharArray());

                // An unknown axis name gives -1, and then the input is dropped.
                int nID = Machine.Axis.GetID(szListValue[0].Trim());

                if (nID > -1)
                {
                    string szValue = szListValue[1];
                    szValue = szValue.Trim();

                    double lfValue;

                    try
                    {
                        // A value that is not a number leaves every position unchanged.
                        lfValue = Convert.ToDouble(szValue);
                    }
                    catch
                    {
                        return;
                    }

                    // Results beyond the int range raise OverflowException, which is swallowed, so
                    // the position keeps its old value.
                    try
                    {
                        // A decimal point means the value is scaled by 10 to the power
                        // Cnc.State[261 + nID] and rounded to an integer. For example, 1.5 with a
                        // state value of 3 gives 1500, while "15" without a point is stored as 15
                        // unscaled.
                        if (szValue.IndexOf(".") != -1)
                        {
                            Cnc.State.RelativePosition[(int)nID] = Convert.ToInt32(lfValue * Math.Pow((double)10, Cnc.State[261 + nID]));
                        }

                        else
                        {
                            Cnc.State.RelativePosition[(int)nID] = Convert.ToInt32(lfValue);
                        }
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }
            else
            {
                // Letter form: since nIndex is reset to 0 on every pass, the loop always inspects
                // the first character of the remaining text. Each pass consumes either one
                // non-axis character or one axis letter together with its value.
                string szTemp = szInputString;
                int nIndex = 0;
                while (nIndex < szTemp.Length)
                {
                    int nID = Machine.Axis.GetID(szTemp.Substring(nIndex, 1));
                    if (nID > -1)
                    {
                        // Splitting on all axis letters makes segment 1 the text after the leading
                        // letter, up to the next axis letter. For "X1.5Y2" this gives "1.5" and
                        // the next line cuts the remainder to "Y2". On the following pass the
                        // value is "2" and the remainder becomes empty, which ends the loop.
                        string[] szListValue = szTemp.Split(("xXyYzZaAbBcCUuVvWw").ToCharArray());
                        string szValue = szListValue[1];
                        szTemp = szTemp.Substring(nIndex + 1 + szValue.Length, szTemp.Length - szValue.Length - 1);
                        nIndex = 0;
                        szValue = szValue.Trim();

                        // Decimal values are scaled as in the assignment form. A parse failure or
                        // overflow here is swallowed and leaves the position unchanged.
                        if (szValue.IndexOf(".") != -1)
                        {
                            double lfValue;
                            try
                            {
                                lfValue = Convert.ToDouble(szValue);
                                Cnc.State.RelativePosition[(int)nID] = Convert.ToInt32(lfValue * Math.Pow((double)10, Cnc.State[261 + nID]));
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                // Integer values are stored as they are, but if parsing throws,
                                // the axis is set to 0 instead of being left alone.
                                int nValue = Utility.IntParse(szValue);
                                Cnc.State.RelativePosition[(int)nID] = nValue;
                            }
                            catch
                            {
                                Cnc.State.RelativePosition[(int)nID] = 0;
                            }
                        }

                    }
                    else
                    {
                        // Drops one leading character that is not an axis letter, such as a space
                        // or a separator.
                        szTemp = szTemp.Substring(nIndex + 1, szTemp.Length - 1);
                        nIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// 切換顯示模式
        /// </summary>
        /// <param name="sender">觸發來源</param> 
        /// <param name="e">事件參數</param>
        private void DoCoordinateSwitch(object sender, EventArgs e)
        {
            // Cycles 0, 1, 2, 3, 0, so the default case in ChangeCoordDisplayMode is never reached
            // from here.
            m_nCoordMode++;
            m_nCoordMode %= 4;
            ChangeCoordDisplayMode(m_nCoordMode);
        }

        /// <summary>
        /// 切換到系統畫面
        /// </summary>
        /// <param name="sender">觸發來源</param> 
        /// <param name="e">事件參數</param>
        private void SwitchPosScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// 更新工作時間
        /// </summary>
        void RefershWorkTime()
        {
            // R1010 is treated as seconds and split into hours, minutes and seconds. For example,
            // 3725 gives nMin 62 and nSec 5, and then nHour 1 and nMin 2.
            int nTime = Cnc.PLC.RRegister[1010];
            int nMin = nTime / 60;
            int nSec = nTime - nMin * 60;
            int nHour = nMin / 60;
            nMin -= nHour * 60;

            m_obePosCoord.ComponentProperty["Lab_HourValue.Caption"] = (nHour).ToString();
            m_obePosCoord.ComponentProperty["Lab_MinValue.Caption"] = (nMin).ToString();
            m_obePosCoord.ComponentProperty["Lab_SecValue.Caption"] = (nSec).ToString();
        }
         
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // Feedrate and spindle speed of axes group 1 are shown on every tick; the remaining
            // labels are only written for isNewMMI.
            m_obePosCoord.ComponentProperty["Dis_Feedrate.Caption"] = Machine.AxesGroup.Feedrate(1);
            m_obePosCoord.ComponentProperty["Dis_Spindle.Caption"] = Machine.AxesGroup.SpindleSpeed(1);

            if (Machine.isNewMMI)
            {
                // Commanded feedrate comes from system variable 1822 with three decimals and
                // commanded spindle speed from 1823; both are registered in RegisterPollingDevice.
                m_obePosCoord.ComponentProperty["Lab_FeedrateCMD.Caption"] = Convert.ToDouble(Cnc.SystemVar.Polling(1, 1822)).ToString("0.000");
                m_obePosCoord.ComponentProperty["Lab_SpindleCMD.Caption"] = Cnc.SystemVar.Polling(1, 1823).ToString();
                RefershWorkTime();

                // Lathes show the tool number zero-padded to four digits, so 5 becomes "0005".
                // Other machines show it unpadded.
                if (Machine.isLathe)
                    m_obePosCoord.ComponentProperty["Dis_T.Caption"] = Cnc.State.Polling(2).ToString("0000");
                else
                    m_obePosCoord.ComponentProperty["Dis_T.Caption"] = Cnc.State.Polling(2).ToString();
            }
        }
        # region Coordinate Mode

        private void ChangeCoordDisplayMode(int nDisplayMode)
        {

            // Each mode rotates the four coordinate types by one slot. Counting Machine, Relative,
            // Absolute and Distance as 0 to 3, type t goes to slot (t + mode) % 4, so mode 2 puts
            // Absolute in slot 0 and Machine in slot 2.
            switch (nDisplayMode)
            {
                // Values outside 0 to 3 change nothing.
                default:
                    return;

                //機械 相對 絕對 距離
                case 0:
                    m_obePosCoord.CoordTypeChange("Coord_Machine", 0);
                    m_obePosCoord.CoordTypeChange("Coord_Relative", 1);
                    m_obePosCoord.CoordTypeChange("Coord_Absolute", 2);
                    m_obePosCoord.CoordTypeChange("Coord_Distance", 3);
                    break;

                //距離 機械 相對 絕對
                case 1:
                    m_obePosCoord.CoordTypeChange("Coord_Machine", 1);
                    m_obePosCoord.CoordTypeChange("Coord_Relative", 2);
                    m_obePosCoord.CoordTypeChange("Coord_Absolute", 3);
                    m_obePosCoord.CoordTypeChange("Coord_Distance", 0);
                    break;
				
				//絕對 距離 機械 相對
                case 2:
                    m_obePosCoord.CoordTypeChange("Coord_Machine", 2);
                    m_obePosCoord.CoordTypeChange("Coord_Relative", 3);
                    m_obePosCoord.CoordTypeChange("Coord_Absolute", 0);
                    m_obePosCoord.CoordTypeChange("Coord_Distance", 1);
                    break;

                //相對 絕對 距離 機械
                case 3:
                    m_obePosCoord.CoordTypeChange("Coord_Machine", 3);
                    m_obePosCoord.CoordTypeChange("Coord_Relative", 0);
                    m_obePosCoord.CoordTypeChange("Coord_Absolute", 1);
                    m_obePosCoord.CoordTypeChange("Coord_Distance", 2);
                    break;

            }

        }

        # endregion

        void ShowHelp(object sender, CncHelpEventArgs e)
        {
            base.RaiseShowHelp(this, e);
        }
    }

}
