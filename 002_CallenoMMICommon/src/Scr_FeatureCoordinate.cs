/*
 * Drives a screen that defines and applies a tilted feature coordinate system on a CNC controller.
 * On init it loads one of four browser pages, chosen by the guidance mode in registry variable
 * 4750, and a 100 ms timer keeps the modal-state captions and the page in step with that mode
 * while the screen is shown. The setup action copies PLC-reported tool positions into registry
 * variables. The complete action then builds the X, Y and Z feature axes from those variables,
 * turns them into three Euler angles and a tool-radius-compensated origin, and after confirmation
 * sends a G68.2 block. The cancel action sends G69.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;using Calleno.MMICommon.Tools;using System.Drawing;

namespace Calleno.MMICommon
{
    public class Scr_FeatureCoordinate : ScreenBase
    {
        #region Screen Data
        /// <summary>
        /// Browser control that hosts the loaded page. It receives resizes, hint and focus events,
        /// and the caption updates from the timer.
        /// </summary>
        private OB_Extension m_obeFeatureCoordinate;
        /// <summary>
        /// Name of the page component that last took focus, or null before any focus change.
        /// DoSetupCoord reads it to decide which registry triple to fill.
        /// </summary>
        private string m_szFocusField;
        /// <summary>
        /// Feature axes filled by GetFeatureAxis and normalised at its end. SolveEulerAngle reads
        /// them as the columns of the feature matrix.
        /// </summary>
        private Vector3D m_FeatureAxisX;
        private Vector3D m_FeatureAxisY;
        private Vector3D m_FeatureAxisZ;
        /// <summary>
        /// Origin in the same units as the registry values after division by 1000, so a stored
        /// 12500 becomes 12.5. It is shifted along the feature Z axis by the tool radius.
        /// </summary>
        private Vector3D m_FeatureOrigin;
        /// <summary>
        /// Unit machine axis from parameter 3002. The tool-direction mode crosses it with the tool
        /// axis to get a feature X axis.
        /// </summary>
        private Vector3D m_ActualZAxis;
        /// <summary>
        /// Euler angles in degrees, written into the I, J and K words of the G68.2 block.
        /// </summary>
        private double m_Euler1;
        private double m_Euler2;
        private double m_Euler3;
        /// <summary>
        /// One-based indexes of the two rotary axes found by GetRotaryAxisID. Each keeps its
        /// previous value, initially 0, when no axis matches.
        /// </summary>
        private int m_nMasterRotaryAxis;
        private int m_nSlaveRotaryAxis;
        /// <summary>
        /// Text of the last G68.2 block that was built. It is rebuilt on every completed setup.
        /// </summary>
        private string m_szExeBlockString;
        /// <summary>
        /// Set by every branch of GetFeatureAxis. It gates DoCompleteSetup so that failed axis
        /// input never produces a G68.2 block.
        /// </summary>
        private bool m_bGetFeatureAxisFail;
        /// <summary>
        /// Runs only between On_Show and On_Hide.
        /// </summary>
        private Timer m_tmr_100ms;
        /// <summary>
        /// Mode whose page is currently loaded. The timer compares the polled registry 4750 against
        /// it to know when to reload.
        /// </summary>
        private int m_nGuidanceMode;
        #endregion

        #region Override Screen Functions
        public Scr_FeatureCoordinate()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // On_Init can be called again for a screen that is already loaded. The guard stops a
            // second browser control, and doubled event handlers, from being added.
            if (isLoaded.Equals(true))
            {
                return;
            }
            m_obeFeatureCoordinate = new OB_Extension();
            AddBrowserControlIntoScreen(m_obeFeatureCoordinate);
            m_obeFeatureCoordinate.HStretch = ReLayout.HStretch;
            m_obeFeatureCoordinate.VStretch = ReLayout.VStretch;
            m_obeFeatureCoordinate.Location = ReLayout.Point(0, 0);
            m_obeFeatureCoordinate.Size = ReLayout.Size(Width, Height);

            m_obeFeatureCoordinate.BorderStyle = BorderStyle.None;
            m_obeFeatureCoordinate.OnHintChanged += OCB_FeatureCoordinate_OnHintChanged;
            m_obeFeatureCoordinate.OnFocusChanged += OCB_FeatureCoordinate_OnFocusChanged;
            m_obeFeatureCoordinate.RefreshEnabled = false;
            // The timer is created disabled here. On_Show and On_Hide then switch it so that
            // polling only runs while the screen is visible.
            m_tmr_100ms = new Timer();
            m_tmr_100ms.Enabled = false;
            m_tmr_100ms.Interval = 100;
            m_tmr_100ms.Tick += tmr_100ms_Tick;
            // Both lookups run once here because they depend on machine parameters.
            // GetRotaryAxisID is called again before each posture check in SetToolTipLocation.
            GetRotaryAxisID();
            GetActualZAxis();
            
            // Mode 0 is three points, 1 is tool direction, 2 is Euler angles and 3 is two vectors.
            // These are the same values that GetFeatureAxis and SolveEulerAngle switch on.
            switch (Cnc.RegistryVar[4750])
            {
                case 2:
                    m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_EULER.xml"), true);
                    break;
                case 1:
                    m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_TOOL.xml"), true);
                    break;
                case 0:
                    m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_3PTS.xml"), true);
                    break;
                case 3:
                    m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_2VECS.xml"), true);
                    break;
                // Any value outside 0 to 3 shows the Euler page. GetFeatureAxis then leaves the
                // axes as they are, and SolveEulerAngle computes only when the value is exactly 2.
                default:
                    m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_EULER.xml"), true);
                    break;
            }
            // Recording the mode here stops the first timer tick from reloading the page it just
            // loaded.
            m_nGuidanceMode = Cnc.RegistryVar[4750];
        }

        public override void On_Show()
        {
            // Polling is registered before the timer starts. This lets the first tick read fresh
            // values of the polled states and registry variable.
            RegisterPollingDevice();
            m_obeFeatureCoordinate.UpdateCoordData(true);
            m_tmr_100ms.Enabled = true;
            m_obeFeatureCoordinate.RefreshEnabled = true;
        }

        /// <summary>
        /// Undoes On_Show in mirror order and clears the status hint, so a hidden screen neither
        /// polls the controller nor leaves its hint shown.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            RaisePutHint(this, new HintEventArgs(""));
            m_obeFeatureCoordinate.UpdateCoordData(false);
            m_tmr_100ms.Enabled = false;
            m_obeFeatureCoordinate.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            if (m_obeFeatureCoordinate != null)
            {
                m_obeFeatureCoordinate.Focus();
            }
        }

        /// <summary>
        /// Buffered polling is used only in TCP mode. In other modes nothing is registered, and the
        /// timer reads values through Polling directly.
        /// </summary>
        public override void RegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            List<CncDeviceObject> lstRegisterDevice = new List<CncDeviceObject>();

            // These three items are exactly the ones tmr_100ms_Tick polls: state 78, state 82 and
            // registry 4750.
            lstRegisterDevice.Add(new CncDeviceObject(EDevice_Type.DEV_STATE, 78));
            lstRegisterDevice.Add(new CncDeviceObject(EDevice_Type.DEV_STATE, 82));
            lstRegisterDevice.Add(new CncDeviceObject(EDevice_Type.DEV_REGISTRY, 4750));

            // The buffer is keyed by the browser handle, and UnRegisterPollingDevice removes it by
            // that same handle.
            Cnc.RegisterDeviceBuffer(m_obeFeatureCoordinate.Handle, lstRegisterDevice);
            m_obeFeatureCoordinate.RegisterPageUpdateInfo();
        }

        public override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }
            Cnc.UnRegisterDeviceBuffer(m_obeFeatureCoordinate.Handle);
        }

        /// <summary>
        /// OnResize can fire before On_Init has created the browser, hence the null check. The
        /// browser is made to fill the client rectangle.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            if (m_obeFeatureCoordinate != null)
            {
                m_obeFeatureCoordinate.Location = new Point(rect.X, rect.Y);
                m_obeFeatureCoordinate.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region Screen Custom Functions
        private void CreateScreen()
        {
            // Design size is 724 by 410 units, scaled through ReLayout.
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_FeatureCoordinate";
            // Each action name is bound to a handler here. The page or menu invokes the handler by
            // that name.
            AddAction("DoSetupCoord", DoSetupCoord);
            AddAction("DoCompleteSetup", DoCompleteSetup);
            AddAction("DoCancelFeature", DoCancelFeature);
            AddAction("ShowMenuFeatureCoord", SwitchFeatureCoordScreen);
        }

        private void OCB_FeatureCoordinate_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_obeFeatureCoordinate.HintLine));
        }

        /// <summary>
        /// Keeps only the name, so a later setup press works on whichever input field was focused
        /// last.
        /// </summary>
        private void OCB_FeatureCoordinate_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusField = e.ComponentName;
        }
        #endregion

        #region Screen Event Handlers
        /// <summary>
        /// Fills one registry triple with the current tool position. It acts only while state 82 is
        /// 69, which the timer shows as "G69", so points are taken with no feature coordinate
        /// system active.
        /// </summary>
        private void DoSetupCoord(object sender, EventArgs e)
        {
            if (Cnc.State[82] != 69)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::BackToG69"));
            }
            else
            {
                // The origin fields map to 4751 to 4753. GetFeatureAxis and DoCompleteSetup read
                // these as the origin point or the origin position.
                if (m_szFocusField == "Inp_OriginX" || m_szFocusField == "Inp_OriginY" || m_szFocusField == "Inp_OriginZ")
                {
                    SetToolTipLocation(4751, 4752, 4753);
                }
                else if (m_szFocusField == "Inp_Point2X" || m_szFocusField == "Inp_Point2Y" || m_szFocusField == "Inp_Point2Z")
                {
                    // Point 2 maps to 4754 to 4756. In three-point mode GetFeatureAxis uses it as
                    // the point that defines the X direction.
                    SetToolTipLocation(4754, 4755, 4756);
                }
                else if (m_szFocusField == "Inp_Point3X" || m_szFocusField == "Inp_Point3Y" || m_szFocusField == "Inp_Point3Z")
                {
                    // Point 3 maps to 4757 to 4759. It fixes the plane together with the origin
                    // and point 2. If the focused field is none of the three groups, nothing
                    // happens.
                    SetToolTipLocation(4757, 4758, 4759);
                }
            }
        }

        /// <summary>
        /// Completes the setup: computes the axes, angles and origin, then asks for confirmation
        /// before any G-code is sent.
        /// </summary>
        private void DoCompleteSetup(object sender, EventArgs e)
        {
            Frm_MMIMessageBox.InputButton MsgType = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult MsgResult;
            GetFeatureAxis();
            if (m_bGetFeatureAxisFail == false)
            {
                // This must run before the origin offset below. In Euler mode GetFeatureAxis
                // leaves the axes untouched, and this call is what rebuilds m_FeatureAxisZ from
                // the stored angles.
                SolveEulerAngle();

                // Any exception from the tool lookup, such as an index not present in the mill
                // table, falls back to the raw registry point with no radius offset.
                try
                {
                    var nIndex = Cnc.State[16];
                    var pWorkingMillTool = Cnc.ToolTable.Mill[nIndex];
                    // The offset moves the origin back along the feature Z axis by the effective
                    // radius, which is geometry minus wear. For example, 10000 with Z = (0,0,1)
                    // and radius 5 minus 0 gives Z = 10 − 5 = 5.
                    m_FeatureOrigin.X = Cnc.RegistryVar[4751] / 1000.0 - m_FeatureAxisZ.X * (pWorkingMillTool.RadiusGeometry - pWorkingMillTool.RadiusWear);
                    m_FeatureOrigin.Y = Cnc.RegistryVar[4752] / 1000.0 - m_FeatureAxisZ.Y * (pWorkingMillTool.RadiusGeometry - pWorkingMillTool.RadiusWear);
                    m_FeatureOrigin.Z = Cnc.RegistryVar[4753] / 1000.0 - m_FeatureAxisZ.Z * (pWorkingMillTool.RadiusGeometry - pWorkingMillTool.RadiusWear);
                }
                catch
                {
                    m_FeatureOrigin.X = Cnc.RegistryVar[4751] / 1000.0;
                    m_FeatureOrigin.Y = Cnc.RegistryVar[4752] / 1000.0;
                    m_FeatureOrigin.Z = Cnc.RegistryVar[4753] / 1000.0;
                }

                // Builds a block of the form "G68.2 X10.000 Y0.000 Z5.000 I0.000 J90.000 K0.000",
                // with every value written to three decimals.
                m_szExeBlockString = "G68.2 X" + m_FeatureOrigin.X.ToString("0.000");
                m_szExeBlockString = m_szExeBlockString + " Y" + m_FeatureOrigin.Y.ToString("0.000");
                m_szExeBlockString = m_szExeBlockString + " Z" + m_FeatureOrigin.Z.ToString("0.000");
                m_szExeBlockString = m_szExeBlockString + " I" + m_Euler1.ToString("0.000") + " J" + m_Euler2.ToString("0.000") + " K" + m_Euler3.ToString("0.000");
                // A Yes/No box is used, so any answer other than Yes discards the block.
                MsgResult = ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTransform"), ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTitle"), MsgType);
                if (MsgResult == DialogResult.Yes)
                {
                    Cnc.ExecuteBlocks(m_szExeBlockString);
                }
            }
        }

        /// <summary>
        /// Sends G69 straight away with no confirmation. This cancels whatever feature coordinate
        /// system is active.
        /// </summary>
        private void DoCancelFeature(object sender, EventArgs e)
        {
            Cnc.ExecuteBlocks("G69");
        }

        private void SwitchFeatureCoordScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }
                
        /// <summary>
        /// X, Y and Z are registry indexes, not coordinates. PLC registers 26 to 28 are copied into
        /// them.
        /// </summary>
        private void SetToolTipLocation(int X, int Y, int Z)
        {
            // When state 78 is 43004, which the timer shows as "G43.4", the position is copied
            // unconditionally.
            if (Cnc.State[78] == 43004)
            {
                Cnc.RegistryVar[X] = Cnc.PLC.RRegister[26];
                Cnc.RegistryVar[Y] = Cnc.PLC.RRegister[27];
                Cnc.RegistryVar[Z] = Cnc.PLC.RRegister[28];
            }
            else if (Cnc.State[78] == 43)
            {
                // The rotary axes are looked up again here so that the register check below uses
                // the current parameters.
                GetRotaryAxisID();
                // Register indexes are offset by 0x2d0, which is 720. A master axis of 4 is
                // therefore checked at register 724. Both registers must read 0 before the
                // position is accepted.
                if (Cnc.PLC.RRegister[m_nMasterRotaryAxis + 0x2d0] == 0 && Cnc.PLC.RRegister[m_nSlaveRotaryAxis + 0x2d0] == 0)
                {
                    Cnc.RegistryVar[X] = Cnc.PLC.RRegister[26];
                    Cnc.RegistryVar[Y] = Cnc.PLC.RRegister[27];
                    Cnc.RegistryVar[Z] = Cnc.PLC.RRegister[28];
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::PostureNotReady"));
                }
            }
            else
            {
                // Any other tool-length state refuses the capture and shows only a message.
                ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::ChooseTool"));
            }
        }

        private void GetActualZAxis()
        {
            // Values 1, 2 and 3 select the X, Y or Z unit vector. Any other value also falls back
            // to Z.
            switch (Cnc.Param[3002])
            {
                case 1:
                    m_ActualZAxis = new Vector3D(1.0d, 0.0d, 0.0d);
                    break;
                case 2:
                    m_ActualZAxis = new Vector3D(0.0d, 1.0d, 0.0d);
                    break;
                case 3:
                    m_ActualZAxis = new Vector3D(0.0d, 0.0d, 1.0d);
                    break;
                default:
                    m_ActualZAxis = new Vector3D(0.0d, 0.0d, 1.0d);
                    break;
            }
        }

        /// <summary>
        /// AxisName values are read as a group number times 100 plus a sub-number.
        /// </summary>
        private void GetRotaryAxisID()
        {
            int nId;
            int nRotaryAxisPartialNumber = 100;
            // Parameters 3005 and 3006 give the group, minus 3, of the master and slave rotary
            // axes.
            int[] ParaRotaryAxisType = new int[2] { Cnc.Param[3005], Cnc.Param[3006] };

            // Get Master Rotary Axis ID
            for (int nCount = 0; nCount < 16; nCount++)
            {
                // Strips the sub-number. For example, 401 gives (401 − 1) / 100 = 4.
                nId = (Machine.Param.AxisName[nCount] - (Machine.Param.AxisName[nCount] % 100)) / 100;
                // An axis qualifies only if its group matches, its sub-number is lower than the
                // best so far, and AxisCorrespond is nonzero. The lowest sub-number wins.
                if (nId == ParaRotaryAxisType[0] + 3 && Machine.Param.AxisName[nCount] % 100 < nRotaryAxisPartialNumber && Machine.Param.AxisCorrespond[nCount] != 0)
                {
                    nRotaryAxisPartialNumber = Machine.Param.AxisName[nCount] % 100;
                    m_nMasterRotaryAxis = nCount + 1;
                    // Sub-number 0 cannot be beaten, so the search stops. With 401 at index 3 and
                    // 400 at index 5 and a group of 4, the master becomes 4 and then 6.
                    if (nRotaryAxisPartialNumber == 0)
                        break;
                }
            }

            // Resets the best sub-number so the slave search starts from the same bound of 100.
            nRotaryAxisPartialNumber = 100;

            // Get Slave Rotary Axis ID
            for (int nCount = 0; nCount < 16; nCount++)
            {
                nId = (Machine.Param.AxisName[nCount] - (Machine.Param.AxisName[nCount] % 100)) / 100;
                if (nId == ParaRotaryAxisType[1] + 3 && Machine.Param.AxisName[nCount] % 100 < nRotaryAxisPartialNumber && Machine.Param.AxisCorrespond[nCount] != 0)
                {
                    nRotaryAxisPartialNumber = Machine.Param.AxisName[nCount] % 100;
                    m_nSlaveRotaryAxis = nCount + 1;
                    if (nRotaryAxisPartialNumber == 0)
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the feature axes for the mode in registry 4750 and sets m_bGetFeatureAxisFail.
        /// All three axes are normalised at the end in every case, including failures and the
        /// default case.
        /// </summary>
        private void GetFeatureAxis()
        {
            switch (Cnc.RegistryVar[4750])
            {
                case 0:
                    {
                        // Point 2 minus the origin, converted from thousandths. An origin of
                        // (0,0,0) and point 2 of (10000,0,0) give X = (1,0,0).
                        m_FeatureAxisX.X = (Convert.ToDouble(Cnc.RegistryVar[4754] - Cnc.RegistryVar[4751])) / 1000;
                        m_FeatureAxisX.Y = (Convert.ToDouble(Cnc.RegistryVar[4755] - Cnc.RegistryVar[4752])) / 1000;
                        m_FeatureAxisX.Z = (Convert.ToDouble(Cnc.RegistryVar[4756] - Cnc.RegistryVar[4753])) / 1000;
                        m_FeatureAxisX = m_FeatureAxisX.Normalize();

                        // Point 3 minus the origin. It only needs to lie in the feature plane and
                        // is not required to be perpendicular to X.
                        Vector3D vectorNew = new Vector3D();
                        vectorNew.X = (Convert.ToDouble(Cnc.RegistryVar[4757] - Cnc.RegistryVar[4751])) / 1000;
                        vectorNew.Y = (Convert.ToDouble(Cnc.RegistryVar[4758] - Cnc.RegistryVar[4752])) / 1000;
                        vectorNew.Z = (Convert.ToDouble(Cnc.RegistryVar[4759] - Cnc.RegistryVar[4753])) / 1000;
                        vectorNew = vectorNew.Normalize();

                        // Collinearity is judged by the cross product of the two normalized
                        // directions being near zero, in either direction.
                        Vector3D vectorCross = m_FeatureAxisX * vectorNew;
                        // Squared length of at most 1e-8 means a cross product length of at most
                        // 1e-4. Points that are coincident or in line are rejected before any axes
                        // are set.
                        if (vectorCross.dot(vectorCross) <= 0.0001 * 0.0001)
                        {

                            ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear"));
                            m_bGetFeatureAxisFail = true;
                        }
                        else
                        {
                            // The Z axis is normal to the plane through the three points. With X =
                            // (1,0,0) and point 3 along (0,1,0), Z = (0,0,1).
                            m_FeatureAxisZ = m_FeatureAxisX * vectorNew;
                            // Y is computed as Z cross X, which completes a right-handed set. In
                            // the example, (0,0,1) × (1,0,0) = (0,1,0).
                            m_FeatureAxisY = m_FeatureAxisZ * m_FeatureAxisX;
                            m_bGetFeatureAxisFail = false;
                        }

                        break;
                    }

                case 1:
                    {
                        // Tool direction is read from system variables 1404 to 1406 and taken as
                        // the feature Z axis.
                        m_FeatureAxisZ.X = Convert.ToDouble(Cnc.SystemVar[1, 1404]);
                        m_FeatureAxisZ.Y = Convert.ToDouble(Cnc.SystemVar[1, 1405]);
                        m_FeatureAxisZ.Z = Convert.ToDouble(Cnc.SystemVar[1, 1406]);

                        // An exact match with a machine axis gets a fixed frame. That avoids
                        // crossing the tool axis with a parallel machine axis, which would give a
                        // zero X.
                        if (m_FeatureAxisZ.Normalize().X == 1)
                        {
                            m_FeatureAxisX = new Vector3D(0, 1, 0);
                            m_FeatureAxisY = new Vector3D(0, 0, 1);
                            m_FeatureAxisZ = new Vector3D(1, 0, 0);
                        }
                        else if (m_FeatureAxisZ.Normalize().Y == 1)
                        {
                            m_FeatureAxisX = new Vector3D(0, 0, 1);
                            m_FeatureAxisY = new Vector3D(1, 0, 0);
                            m_FeatureAxisZ = new Vector3D(0, 1, 0);
                        }
                        else if (m_FeatureAxisZ.Normalize().Z == 1)
                        {
                            m_FeatureAxisX = new Vector3D(1, 0, 0);
                            m_FeatureAxisY = new Vector3D(0, 1, 0);
                            m_FeatureAxisZ = new Vector3D(0, 0, 1);
                        }
                        else
                        {
                            // For a tilted tool, X is perpendicular to both the machine axis and
                            // the tool axis. The result is normalised only at the end of the
                            // method.
                            m_FeatureAxisX = m_ActualZAxis * m_FeatureAxisZ;
                            m_FeatureAxisY = m_FeatureAxisZ * m_FeatureAxisX;
                        }

                        // Registry 4760 holds an angle in thousandths of a degree, so 90000 gives
                        // π/2 radians.
                        double Theta = (Convert.ToDouble(Cnc.RegistryVar[4760]) / 1000) / 180 * Math.PI;
                        // This rotation about the local Z axis spins X and Y within the feature
                        // plane and leaves Z unchanged.
                        Matrix3D matrixTcpRotation = new Matrix3D(Math.Cos(Theta), -Math.Sin(Theta), 0,
                                                                  Math.Sin(Theta), Math.Cos(Theta), 0,
                                                                  0, 0, 1);
                        Matrix3D matrixTcpSystem = new Matrix3D(m_FeatureAxisX, m_FeatureAxisY, m_FeatureAxisZ);
                        Matrix3D matrixTrans = matrixTcpSystem * matrixTcpRotation;
                        // The new axes are read from the first two columns of the product. At 90°,
                        // the first column is cos·X + sin·Y, which equals the old Y.
                        m_FeatureAxisX = new Vector3D(matrixTrans.M11, matrixTrans.M21, matrixTrans.M31);
                        m_FeatureAxisY = new Vector3D(matrixTrans.M12, matrixTrans.M22, matrixTrans.M32);

                        m_bGetFeatureAxisFail = false;
                        break;
                    }

                case 3:
                    {
                        // In two-vector mode the inputs are the X direction and the Z direction,
                        // in thousandths. They do not need to be unit length.
                        m_FeatureAxisX.X = Convert.ToDouble(Cnc.RegistryVar[4754]) / 1000;
                        m_FeatureAxisX.Y = Convert.ToDouble(Cnc.RegistryVar[4755]) / 1000;
                        m_FeatureAxisX.Z = Convert.ToDouble(Cnc.RegistryVar[4756]) / 1000;
                        m_FeatureAxisZ.X = Convert.ToDouble(Cnc.RegistryVar[4757]) / 1000;
                        m_FeatureAxisZ.Y = Convert.ToDouble(Cnc.RegistryVar[4758]) / 1000;
                        m_FeatureAxisZ.Z = Convert.ToDouble(Cnc.RegistryVar[4759]) / 1000;
                        // Y is computed before the checks. If a check fails, Y still holds this
                        // product when it is normalised at the end.
                        m_FeatureAxisY = m_FeatureAxisZ * m_FeatureAxisX;

                        // Each component below 0.001 means every raw registry value is between −1
                        // and 1. Such a vector counts as zero.
                        if (Math.Abs(m_FeatureAxisX.X) < 0.001 && Math.Abs(m_FeatureAxisX.Y) < 0.001 && Math.Abs(m_FeatureAxisX.Z) < 0.001)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                            m_bGetFeatureAxisFail = true;
                        }
                        else if (Math.Abs(m_FeatureAxisZ.X) < 0.001 && Math.Abs(m_FeatureAxisZ.Y) < 0.001 && Math.Abs(m_FeatureAxisZ.Z) < 0.001)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                            m_bGetFeatureAxisFail = true;
                        }
                        else if (Math.Abs(m_FeatureAxisX.dot(m_FeatureAxisZ)) <= 0.0001)
                        {
                            // Z is recomputed as X cross Y. Within the 1e-4 dot tolerance, this
                            // yields an exactly orthogonal frame. X = (1,0,0) with Z = (0,0,1)
                            // gives Y = (0,1,0) and Z = (0,0,1).
                            m_FeatureAxisZ = m_FeatureAxisX * m_FeatureAxisY;
                            m_bGetFeatureAxisFail = false;
                        }
                        else
                        {
                            // The dot-product test uses the unnormalised inputs. Longer vectors
                            // therefore get a stricter angular tolerance.
                            ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsNotVertical"));
                            m_bGetFeatureAxisFail = true;
                        }

                        break;
                    }
                // Euler mode lands here and always succeeds. The axes are then rebuilt by
                // SolveEulerAngle instead.
                default:
                    {
                        m_bGetFeatureAxisFail = false;
                        break;
                    }
            }

            m_FeatureAxisX = m_FeatureAxisX.Normalize();
            m_FeatureAxisY = m_FeatureAxisY.Normalize();
            m_FeatureAxisZ = m_FeatureAxisZ.Normalize();
        }

        /// <summary>
        /// Produces the three angles in degrees that feed the I, J and K words.
        /// </summary>
        private void SolveEulerAngle()
        {
            Matrix3D matrixFeatrue;
            Vector3D vector_x;
            int nGuidanMode = Cnc.RegistryVar[4750];

            // Mode 2 takes the stored angles as they are. It derives only the Z axis, which
            // DoCompleteSetup needs for the radius offset.
            if (nGuidanMode == 2) //Euler
            {
                m_Euler1 = (Convert.ToDouble(Cnc.RegistryVar[4760])) / 1000;
                m_Euler2 = (Convert.ToDouble(Cnc.RegistryVar[4761])) / 1000;
                m_Euler3 = (Convert.ToDouble(Cnc.RegistryVar[4762])) / 1000;
                double dEuler1 = m_Euler1 / 180 * Math.PI;
                double dEuler2 = m_Euler2 / 180 * Math.PI;
                // This is the third column of a Z–X–Z rotation. For example, angles of 0 and 90°
                // give Z = (0,−1,0).
                m_FeatureAxisZ = new Vector3D(Math.Sin(dEuler1) * Math.Sin(dEuler2), -Math.Cos(dEuler1) * Math.Sin(dEuler2), Math.Cos(dEuler2));
                return;
            }
            else
            {
                // The feature axes form the matrix. M13, M23 and M33 below are the components of
                // the Z axis.
                matrixFeatrue = new Matrix3D(m_FeatureAxisX, m_FeatureAxisY, m_FeatureAxisZ);

                // The first angle comes from the horizontal projection of Z. Z = (0,−1,0) gives
                // atan2(0, 1) = 0.
                m_Euler1 = Math.Atan2(matrixFeatrue.M13, -matrixFeatrue.M23); //Solve Euler Angle
                // The second angle is the tilt of Z from vertical. With Z = (0,−1,0), atan2(0·0 +
                // 1·1, 0) = 90°.
                m_Euler2 = Math.Atan2(matrixFeatrue.M13 * Math.Sin(m_Euler1) - matrixFeatrue.M23 * Math.Cos(m_Euler1), matrixFeatrue.M33);
                // Rotates the first-angle direction into feature coordinates. The third angle is
                // then measured as an in-plane twist.
                vector_x = matrixFeatrue.Transpose() * new Vector3D(Math.Cos(m_Euler1), Math.Sin(m_Euler1), 0);
                m_Euler3 = Math.Atan2(-vector_x.Y, vector_x.X);

                //RadianToDegree
                m_Euler1 = m_Euler1 / Math.PI * 180;
                // Conversion from radians to degrees. For example, π/2 becomes 90.
                m_Euler2 = m_Euler2 / Math.PI * 180;
                m_Euler3 = m_Euler3 / Math.PI * 180;
            }
        }
        #endregion
        #region Screen Devices Polling
        /// <summary>
        /// Refreshes the two modal-state captions. It reloads the page when registry 4750 has
        /// changed since the last load.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // 43004 is shown as "G43.4". Every other value is shown as "G" followed by the raw
            // number, so 49 appears as "G49".
            if (Cnc.State.Polling(78) == 43004)
            {
                m_obeFeatureCoordinate.ComponentProperty["ToolLengthState.Caption"] = "G43.4";
            }
            else
            {
                m_obeFeatureCoordinate.ComponentProperty["ToolLengthState.Caption"] = "G" + Cnc.State.Polling(78).ToString();
            }

            // 68002 is shown as "G68.2". Any other value, such as 69, is printed as it is.
            if (Cnc.State.Polling(82) == 68002)
            {
                m_obeFeatureCoordinate.ComponentProperty["CoordState.Caption"] = "G68.2";
            }
            else
            {
                m_obeFeatureCoordinate.ComponentProperty["CoordState.Caption"] = "G" + Cnc.State.Polling(82).ToString();
            }

            // Unlike On_Init, this switch has no default. A value outside 0 to 3 keeps the current
            // page, but it is still recorded below.
            if (m_nGuidanceMode != Cnc.RegistryVar.Polling(4750))
            {
                //follow function change, update figure.
                switch (Cnc.RegistryVar.Polling(4750))
                {
                    case 2:
                        m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_EULER.xml"), true);
                        break;
                    case 1:
                        m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_TOOL.xml"), true);
                        break;
                    case 0:
                        m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_3PTS.xml"), true);
                        break;
                    case 3:
                        m_obeFeatureCoordinate.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\FeatureCoord_2VECS.xml"), true);
                        break;
                }
                // Recording the polled value prevents the page from reloading on every tick until
                // the mode changes again.
                m_nGuidanceMode = Cnc.RegistryVar.Polling(4750);
            }
        }
        #endregion
    }
}
