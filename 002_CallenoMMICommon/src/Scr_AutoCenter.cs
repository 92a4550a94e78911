/*
 * Drives a CNC centering screen that hosts one browser page and switches it among three XML
 * layouts (AutoCenter, ManualCenter, ThreePtsCenter) according to registry variables 4022 and
 * 4023. Values typed on the AutoCenter page become one G999000 block sent to the controller. Teach
 * actions copy PLC registers 31 and 32 into fixed result registers, and both the per-axis midpoint
 * teaches and the three-point calculation write their center into registers 1026 and 1029. Edits
 * arrive through OnRequestEdit, which acts on the field last reported by the focus event and on
 * the number filtered by ReadInputLine. On_Init must run before On_Show and On_Hide, because those
 * use the browser control it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class Scr_AutoCenter : ScreenBase
    {
        #region components

        #endregion
        /// <summary>
        /// The single browser control that shows whichever XML page is loaded; it is null until
        /// On_Init runs.
        /// </summary>
        private OB_Extension m_obeAutoCenter;

        /// <summary>
        /// Name of the page component that last received focus; OnRequestEdit switches on it to
        /// decide which value an edit changes.
        /// </summary>
        private string m_szFocusField;
        /// <summary>
        /// The in/out option, held as "0" or "1", that is appended as the P word of the G999000
        /// block.
        /// </summary>
        private string m_szInOutOption;

        /// <summary>
        /// Values entered on the AutoCenter page are cached here so they can be written back each
        /// time that page is reloaded by On_Show or by an Inp_Mode edit.
        /// </summary>
        private Double m_LengthCenter;
        private Double m_WidthCenter;
        private Double m_Feedrate;
        private Double m_SafeZ;
        private Double m_SaftHeight;

        #region Constructors and Destructors

        public Scr_AutoCenter()
        {
            CreateScreen();
        }

        #endregion

        #region methods

        public override void On_Init()
        {
            // Guards against adding a second browser control when initialization is requested
            // again.
            if (isLoaded) return;

            m_obeAutoCenter = new Calleno.MMICommon.OBControl.OB_Extension();
            this.AddBrowserControlIntoScreen((Calleno.OpenCNC.Forms.OCBrowser)m_obeAutoCenter);

            m_obeAutoCenter.HStretch = ReLayout.HStretch;
            m_obeAutoCenter.VStretch = ReLayout.VStretch;

            m_obeAutoCenter.Location = new Point(0, 0);
            m_obeAutoCenter.Size = new Size(this.Width, this.Height);
            m_obeAutoCenter.BorderStyle = BorderStyle.None;

            m_obeAutoCenter.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(OCB_AutoCenter_OnFocusChanged);
            m_obeAutoCenter.OnHintChanged += new Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventHandler(OCB_AutoCenter_OnHintChanged);
            m_obeAutoCenter.OnRequestEdit += new Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventHandler(OCB_AutoCenter_OnRequestEdit);

            // Refreshing stays off while the screen is hidden; On_Show turns it on and On_Hide
            // turns it off again.
            m_obeAutoCenter.RefreshEnabled = false;


            m_obeAutoCenter.BringToFront();
            // A first page is loaded here, but On_Show reloads the page that matches the registry
            // settings every time the screen appears.
            m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoCenter.xml"), true);


        }

        public override void On_Show()
        {
            
            // Picks the same page that SwitchAutoCenterScreen picks as a menu: 4022 nonzero gives
            // the AutoCenter page, otherwise 4023 chooses between ManualCenter (0) and
            // ThreePtsCenter (1).
            if (Cnc.RegistryVar[4022] == 0)
            {
                if (Cnc.RegistryVar[4023] == 0)
                {
                    m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ManualCenter.xml"), true);
                }
                else
                {
                    m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ThreePtsCenter.xml"), true);
                }
            }
            else
            {

                m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoCenter.xml"), true);

                // The freshly loaded AutoCenter page is filled from the cached fields, so values
                // typed earlier reappear after the screen is shown again.
                m_obeAutoCenter.ComponentProperty["Inp_Length.Value"] = m_LengthCenter.ToString();
                m_obeAutoCenter.ComponentProperty["Inp_Width.Value"] = m_WidthCenter.ToString();
                m_obeAutoCenter.ComponentProperty["Inp_SafeDistance.Value"] = m_SaftHeight.ToString();
                m_obeAutoCenter.ComponentProperty["Inp_Feedrate.Value"] = m_Feedrate.ToString();
                m_obeAutoCenter.ComponentProperty["Inp_ZCoord.Value"] = m_SafeZ.ToString();

            }

            // The in/out option is read back from the page; any text other than "0" or "1" leaves
            // the previous option unchanged.
            if (m_obeAutoCenter.ComponentProperty["Inp_OUTINMode.Value"] == "0")
            {
                m_szInOutOption = "0";
            }
            else if (m_obeAutoCenter.ComponentProperty["Inp_OUTINMode.Value"] == "1")
            {
                m_szInOutOption = "1";
            }
            
            

            // Registration, focus and coordinate updates start here and are undone in the same
            // group in On_Hide, so the two methods must stay paired.
            m_obeAutoCenter.RegisterPageUpdateInfo();
            m_obeAutoCenter.Focus();

            m_obeAutoCenter.UpdateCoordData(true);
            m_obeAutoCenter.RefreshEnabled = true;


        }

        public override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            m_obeAutoCenter.UnRegisterPageUpdateInfo();
            // An empty hint clears any hint text this screen left on the shared hint line.
            RaisePutHint(this, new ScreenBase.HintEventArgs(""));

            m_obeAutoCenter.UpdateCoordData(false);
            m_obeAutoCenter.RefreshEnabled = false;

        }

        public override void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only F9 pressed alone opens help, while the page
            // keys below use KeyCode and respond with or without modifiers.
            if (e.KeyData == Keys.F9)
            {
                RaiseShowHelp(this, new ScreenBase.CncHelpEventArgs("HelpAutoCenter.htm",""));
            }

            //
            // These code handle coordinates page change.
            //
            if (e.KeyCode == Keys.Next)
            {
                m_obeAutoCenter.CoordBoxPageDown();
            }

            if (e.KeyCode == Keys.Prior)
            {
                m_obeAutoCenter.CoordBoxPageUp();
            }

        }

        public override void SetChildFocus()
        {
            m_obeAutoCenter.Focus();
        }

        /// <summary>
        /// 檢查輸入數字是否合理，對於一些不合理的輸入將其初始化
        /// </summary>
        /// <param name="Value"></param>
        public override void ReadInputLine(string Value)
        {

            InputLineValue = Value;

            // convert to number if possible
            try
            {
                System.Convert.ToDouble(InputLineValue);
            }
            catch
            {
                InputLineValue = "";
            }
        }

        #endregion

        #region Events

        // Screen Resize..
        protected override void OnResize(EventArgs e)
        {
            Rectangle	rectClient;

            rectClient = this.GetClientRect();

            // Setting ClientSize in the constructor can raise a resize before On_Init has created
            // the browser control, so the null check is required.
            if( null != m_obeAutoCenter)
            {
                m_obeAutoCenter.Location = new Point( rectClient.X, rectClient.Y);
                m_obeAutoCenter.Size = new Size( rectClient.Width, rectClient.Height);
            }

            base.OnResize(e);
        }
     
        #endregion


        #region private methods

        private void CreateScreen()
        {
			this.ClientSize = ReLayout.Size( 724, 410);
			ScreenName = "Scr_AutoCenter";
           
            // Each action name maps a browser action to a handler; OnRequestEdit raises
            // "DoAutoCenter" itself after a mode change so the menu follows the new page.
            AddAction("DoAutoCenter", this.SwitchAutoCenterScreen);
            AddAction("DoTeachPx1", this.DoTeachPx1);
            AddAction("DoTeachPx2", this.DoTeachPx2);
            AddAction("DoTeachPy1", this.DoTeachPy1);
            AddAction("DoTeachPy2", this.DoTeachPy2);
            AddAction("DoAutoCenterStart", this.DoAutoCenterStart);
            AddAction("DoZSafeHeightTeach", this.DoZSafeHeightTeach);

            AddAction("DoTeach3PtsP1", this.DoTeach3PtsP1);
            AddAction("DoTeach3PtsP2", this.DoTeach3PtsP2);
            AddAction("DoTeach3PtsP3", this.DoTeach3PtsP3);

            AddAction("Do3PtsCenterResult", this.Do3PtsCenterResult);
        }

        private void SwitchAutoCenterScreen(object sender, EventArgs e)
        {

            // The menu chosen here must match the page On_Show and OnRequestEdit load for the same
            // registry values.
            if (Cnc.RegistryVar[4022] == 0)     // 手動兩點找心模式  // 自動雷射找心模式為1
            {
                if (Cnc.RegistryVar[4023] == 0)     // 輪廓內圈
                {
                    RaiseChangeFenu(this, new ScreenBase.HintEventArgs("ManualCenter"));
                }
                else                                // 輪廓外圈
                {
                    RaiseChangeFenu(this, new ScreenBase.HintEventArgs("ThreePtsCenter"));
                }
            }
            else {
                RaiseChangeFenu(this, new ScreenBase.HintEventArgs("AutoCenter"));
            }

            RaiseSwitchScreen();

            // On the new MMI with the eight-key menu, the favorite buttons are refreshed after the
            // screen switch.
            if (Machine.isNewMMI && Machine.is8KeyFenu)
            {
                FavorInfo.ChangeFavorBtn();
            }
        }

        private void DoTeachPx1(object sender, EventArgs e)
        {

            if (Cnc.PLC.SBit[16] == 0)         // 若X軸非歸零
            {
                ShowMessageBox.Show(("X " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            // Stores the first X reading in 1024 and recomputes the midpoint of 1024 and 1025 into
            // 1026, so the two X points can be taught in either order; until both are taught, the
            // midpoint uses whatever 1025 already holds.
            Cnc.PLC.RRegister[1024] = Cnc.PLC.RRegister[31];

            // Example: 1024 = 1000 and 1025 = 3000 give 1026 = 2000; if the registers hold
            // integers, an odd sum such as 1000 + 3001 is truncated to 2000.
            Cnc.PLC.RRegister[1026] = (Cnc.PLC.RRegister[1024] + Cnc.PLC.RRegister[1025]) / 2;

        }

        private void DoTeachPx2(object sender, EventArgs e)
        {

            if (Cnc.PLC.SBit[16] == 0)         // 若X軸非歸零
            {
                ShowMessageBox.Show(("X " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            // Same midpoint as DoTeachPx1, but this updates the second X point.
            Cnc.PLC.RRegister[1025] = Cnc.PLC.RRegister[31];

            Cnc.PLC.RRegister[1026] = (Cnc.PLC.RRegister[1024] + Cnc.PLC.RRegister[1025]) / 2;
        }

        private void DoTeachPy1(object sender, EventArgs e)
        {

            if (Cnc.PLC.SBit[17] == 0)         // 若Y軸非歸零
            {
                ShowMessageBox.Show(("Y " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            // The Y teaches mirror the X teaches, using register 32 as the source and 1027, 1028
            // and 1029 for the two points and their midpoint.
            Cnc.PLC.RRegister[1027] = Cnc.PLC.RRegister[32];

            Cnc.PLC.RRegister[1029] = (Cnc.PLC.RRegister[1027] + Cnc.PLC.RRegister[1028]) / 2;

        }


        private void DoTeachPy2(object sender, EventArgs e)
        {

            if (Cnc.PLC.SBit[17] == 0)         // 若Y軸非歸零
            {
                ShowMessageBox.Show(("Y " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            Cnc.PLC.RRegister[1028] = Cnc.PLC.RRegister[32];

            Cnc.PLC.RRegister[1029] = (Cnc.PLC.RRegister[1027] + Cnc.PLC.RRegister[1028]) / 2;
        }


        private void DoAutoCenterStart(object sender, EventArgs e)
        {
            // The block is sent only when both X and Y are homed and the controller is in AUTO
            // mode; any failed check shows a message and sends nothing.
            if ((Cnc.PLC.SBit[16] == 0)||(Cnc.PLC.SBit[17] == 0))         // 若XY軸未歸零
            {
                ShowMessageBox.Show(("X or Y "+ResMap.Lookup("MMI::Axis::Not_Home")),ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }


            if (Cnc.State.CncMode != Cnc.ECncMode.AUTO)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoCenter::NotInAuto"), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }


            // The page text is inserted verbatim, so with Length 100, Width 50, SafeDistance 5,
            // Feedrate 1000, ZCoord -10 and option 0 the block reads "G999000 I100 J50 H5 F1000
            // Z-10 P0".
            string szCommand = "G999000";
            szCommand = (szCommand + " I" + m_obeAutoCenter.ComponentProperty["Inp_Length.Value"]);
            szCommand = (szCommand + " J" + m_obeAutoCenter.ComponentProperty["Inp_Width.Value"]);
            szCommand = (szCommand + " H" + m_obeAutoCenter.ComponentProperty["Inp_SafeDistance.Value"]);
            szCommand = (szCommand + " F" + m_obeAutoCenter.ComponentProperty["Inp_Feedrate.Value"]);
            szCommand = (szCommand + " Z" + m_obeAutoCenter.ComponentProperty["Inp_ZCoord.Value"]);
            szCommand = (szCommand + " P" + m_szInOutOption.ToString());

            //
            // Send commands to controller for execution
            //
            Cnc.ExecuteBlocks(szCommand);

            return;
        }

        private void DoZSafeHeightTeach(object sender, EventArgs e)
        {

            if (Cnc.PLC.SBit[18] == 0)         // 若Z軸非歸零
            {
                ShowMessageBox.Show(("Z " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            // The current Z reading overwrites the page value only after the user answers Yes.
            Frm_MMIMessageBox.InputButton Button1 = Frm_MMIMessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::AutoCenter::DoCoordSet"), ResMap.Lookup("MMI::AutoCenter::Title"), Button1) == DialogResult.Yes)
            {
             
                 // The raw state value is scaled by ten to the power of state 263; for example
                 // 12345 with 3 gives 12.345.
                 Double DataValue = Cnc.State[103] / Math.Pow(10, Cnc.State[263]);
                 m_obeAutoCenter.ComponentProperty["Inp_ZCoord.Value"] = DataValue.ToString("0.000");
                 // m_SafeZ is parsed back from the three-decimal text, so the cached value matches
                 // the displayed rounding.
                 m_SafeZ = Convert.ToDouble(m_obeAutoCenter.ComponentProperty["Inp_ZCoord.Value"]);
                

            }          

        }


        private void DoTeach3PtsP1(object sender, EventArgs e)
        {

            if ((Cnc.PLC.SBit[16] == 0) || (Cnc.PLC.SBit[17] == 0))         // 若XY軸非歸零
            {
                ShowMessageBox.Show(("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            // The three teach handlers fill 5910 through 5915 as consecutive pairs (P1 in
            // 5910/5911, P2 in 5912/5913, P3 in 5914/5915); Do3PtsCenterResult reads that block in
            // this order, so the layout must not change.
            Cnc.PLC.RRegister[5910] = Cnc.PLC.RRegister[31];
            Cnc.PLC.RRegister[5911] = Cnc.PLC.RRegister[32];

        }

        private void DoTeach3PtsP2(object sender, EventArgs e)
        {

            if ((Cnc.PLC.SBit[16] == 0) || (Cnc.PLC.SBit[17] == 0))         // 若XY軸非歸零
            {
                ShowMessageBox.Show(("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            Cnc.PLC.RRegister[5912] = Cnc.PLC.RRegister[31];
            Cnc.PLC.RRegister[5913] = Cnc.PLC.RRegister[32];

        }

        private void DoTeach3PtsP3(object sender, EventArgs e)
        {

            if ((Cnc.PLC.SBit[16] == 0) || (Cnc.PLC.SBit[17] == 0))         // 若XY軸非歸零
            {
                ShowMessageBox.Show(("X or Y " + ResMap.Lookup("MMI::Axis::Not_Home")), ResMap.Lookup("MMI::AutoCenter::Title"));
                return;
            }

            Cnc.PLC.RRegister[5914] = Cnc.PLC.RRegister[31];
            Cnc.PLC.RRegister[5915] = Cnc.PLC.RRegister[32];

        }



        /// <summary>
        /// Computes the center of the circle through the three taught points, writes its
        /// coordinates into 1026 and 1029 (the same registers as the midpoint teaches) and the
        /// radius, rounded to an integer, into 5916.
        /// </summary>
        private void Do3PtsCenterResult(object sender, EventArgs e)
        {
            // 获取参数值，直接取PLC寄存器值
            int[] ReadFigureData = Cnc.PLC.RRegister.Dump(5910, 6);

            // Q values are the register 31 readings and R values the register 32 readings of each
            // taught point.
            Double Q1 = ReadFigureData[0];
            Double R1 = ReadFigureData[1];
            Double Q2 = ReadFigureData[2];
            Double R2 = ReadFigureData[3];
            Double Q3 = ReadFigureData[4];
            Double R3 = ReadFigureData[5];

            //本式分母为机床坐标系下三点构成的三角形面积的两倍
            Double div = (Q1 * (R3 - R2) + Q2 * (R1 - R3) + Q3 * (R2 - R1));

            int Result1 = 0;
            int Result2 = 0;
            int Result3 = 0;

            try
            {
                // Worked example: points (0,0), (2,0) and (0,2) give div = -4; the first numerator
                // is 0*4 - 2*4 = -8, so Result1 = -8 / 2 / -4 = 1, and likewise Result2 = 1,
                // placing the center at (1,1).
                Result1 = Convert.ToInt32((((R2 - R1) * (Math.Pow(Q3, 2) - Math.Pow(Q1, 2) + (Math.Pow(R3, 2) - Math.Pow(R1, 2)))) - ((R3 - R1) * (Math.Pow(Q2, 2) - Math.Pow(Q1, 2) + (Math.Pow(R2, 2) - Math.Pow(R1, 2))))) / 2 / div);
                Result2 = Convert.ToInt32((((Q1 - Q2) * (Math.Pow(Q3, 2) - Math.Pow(Q1, 2) + (Math.Pow(R3, 2) - Math.Pow(R1, 2)))) - ((Q1 - Q3) * (Math.Pow(Q2, 2) - Math.Pow(Q1, 2) + (Math.Pow(R2, 2) - Math.Pow(R1, 2))))) / 2 / div);
                // The radius is the distance from the integer center to the first point; for the
                // example above it is sqrt(2) ≈ 1.414, which Convert.ToInt32 rounds to 1.
                Result3 = Convert.ToInt32(Math.Sqrt(Math.Pow(Result1 - Q1, 2) + Math.Pow(Result2 - R1, 2)));
                // No register is written until all three results have been computed, so a failure
                // leaves 1026, 1029 and 5916 unchanged.
                Cnc.PLC.RRegister[1026] = Result1;
                Cnc.PLC.RRegister[1029] = Result2;
                Cnc.PLC.RRegister[5916] = Result3;
            }
            catch
            {
                // When the three points lie on one line, div is zero, the division gives infinity
                // or NaN, and Convert.ToInt32 throws an OverflowException, which lands here.
                ShowMessageBox.Show(ResMap.Lookup("MMI::ManualCenter::PointInLine"));
            }
        }

        private void OCB_AutoCenter_OnHintChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new ScreenBase.HintEventArgs(m_obeAutoCenter.HintLine));
        }

        private void OCB_AutoCenter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusField = e.ComponentName;
        }

        private void OCB_AutoCenter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            try
            {
                // The edit is marked handled before the permission check, so an edit denied by
                // AuthoManager is consumed without changing anything.
                e.bHandled = true;

                // The switch below reads InputLineValue, which ReadInputLine sets to the entered
                // text, or to an empty string when the text is not a number.
                RaiseReadInputLine(this, this);

                if (!AuthoManager.CheckActionValid("EditAutoCenter"))
                {
                    return;
                }


                switch (m_szFocusField)
                {
                    case "Inp_Mode":
                        // Changing the mode loads the matching page, refills the AutoCenter page
                        // from the cached fields, and then raises "DoAutoCenter" so
                        // SwitchAutoCenterScreen selects the matching menu.
                        Cnc.RegistryVar[4022] = Utility.IntParse(InputLineValue);
                        if (Cnc.RegistryVar[4022] == 0)
                        {
                            if (Cnc.RegistryVar[4023] == 0)
                                m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ManualCenter.xml"), true);
                            else
                                m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ThreePtsCenter.xml"), true);
                        }
                        else
                        {
                            m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\AutoCenter.xml"), true);

                            m_obeAutoCenter.ComponentProperty["Inp_Length.Value"] = m_LengthCenter.ToString();
                            m_obeAutoCenter.ComponentProperty["Inp_Width.Value"] = m_WidthCenter.ToString();
                            m_obeAutoCenter.ComponentProperty["Inp_SafeDistance.Value"] = m_SaftHeight.ToString();
                            m_obeAutoCenter.ComponentProperty["Inp_Feedrate.Value"] = m_Feedrate.ToString();
                            m_obeAutoCenter.ComponentProperty["Inp_ZCoord.Value"] = m_SafeZ.ToString();
                        }
                        RaiseChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                        RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));

                        break;

                    case "Inp_OUTINMode":

                        // In auto mode the option only changes the P word; in the other mode it
                        // also writes 4023 and swaps between the ManualCenter and ThreePtsCenter
                        // pages.
                        if (Cnc.RegistryVar[4022] == 1)
                        {
                            if (InputLineValue == "0")
                            {
                                m_szInOutOption = "0";
                            }
                            if (InputLineValue == "1")
                            {
                                m_szInOutOption = "1";
                            }
                            m_obeAutoCenter.ComponentProperty["Inp_OUTINMode.Value"] = m_szInOutOption.ToString();
                        }
                        else
                        {
                            if (InputLineValue == "0")
                            {
                                m_szInOutOption = "0";
                                Cnc.RegistryVar[4023] = 0;
                                m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ManualCenter.xml"), true);
                                RaiseChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                                RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));

                            }
                            if (InputLineValue == "1")
                            {
                                m_szInOutOption = "1";
                                Cnc.RegistryVar[4023] = 1;
                                m_obeAutoCenter.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\ThreePtsCenter.xml"), true);
                                RaiseChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                                RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                            }
                            // Input other than "0" or "1" writes the previous option back to the
                            // page, undoing the invalid text.
                            m_obeAutoCenter.ComponentProperty["Inp_OUTINMode.Value"] = m_szInOutOption.ToString();


                        }

                        break;

                    case "Inp_Length":
                        // An empty or non-numeric input throws here, and the outer catch leaves
                        // both the cached field and the page unchanged.
                        m_LengthCenter = Convert.ToDouble(InputLineValue);
                        m_obeAutoCenter.ComponentValue[m_szFocusField] = m_LengthCenter;
                        break;

                    case "Inp_Width":
                        m_WidthCenter = Convert.ToDouble(InputLineValue);
                        m_obeAutoCenter.ComponentValue[m_szFocusField] = m_WidthCenter;
                        break;

                    case "Inp_SafeDistance":
                        m_SaftHeight = Convert.ToDouble(InputLineValue);
                        m_obeAutoCenter.ComponentValue[m_szFocusField] = m_SaftHeight;
                        break;

                    case "Inp_Feedrate":
                        m_Feedrate = Convert.ToDouble(InputLineValue);
                        m_obeAutoCenter.ComponentValue[m_szFocusField] = m_Feedrate;
                        break;

                    case "Inp_ZCoord":
                        m_SafeZ = Convert.ToDouble(InputLineValue);
                        m_obeAutoCenter.ComponentValue[m_szFocusField] = m_SafeZ;
                        break;

                    default:
                        // Fields not listed above are reported as unhandled.
                        e.bHandled = false;
                        break;
                }
                m_obeAutoCenter.Focus();
            }
            catch
            {
            }
        }
        #endregion

    }
}
