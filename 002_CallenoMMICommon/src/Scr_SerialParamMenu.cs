/*
 * Shows the serial servo vendors found on the machine as radio options and, when one is chosen,
 * raises a browser action named for that vendor. The constructor registers the two action handlers
 * and resets state, and On_Init builds the browser and loads its XML page. On_Show, for protocol 2
 * or 3, rebuilds a vendor-to-axes dictionary from machine data and fills radio slots 0 to 4 in a
 * fixed vendor order. On the "SelectSerialServoType" action, the selected caption is matched back
 * to a vendor by name, stored in a static field that other code can read, and turned into a switch
 * action. The protocol 2 (_M2) and protocol 3 (_M3) paths mirror each other, each with its own
 * enum, dictionary and order array.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_SerialParamMenu : ScreenBase
    {
        #region Constructor
        /// <summary>
        /// Only sets the screen name, action bindings and defaults; the browser that later steps
        /// use is not created until On_Init.
        /// </summary>
        public Scr_SerialParamMenu()
        {
            CreateScreen();
            InitFenuActionDic();
            InitPrivateValue();
        }
        #endregion

        #region override ScreenBase
        /// <summary>
        /// On_Show and the action handlers all read or write m_OCBrowser, so they rely on this
        /// having run first.
        /// </summary>
        public override void On_Init()
        {
            InitOCBrowser();
        }
        public override void On_Show()
        {
            // Any protocol other than 2 or 3 leaves the page as loaded, with no vendor list
            // rebuilt and no option preselected.
            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol._2:
                    UpdateSerialServoList_M2();
                    UpdateBrowserComposing_M2();
                    // Preselects slot 0, which the composing loop fills first whenever at least
                    // one known vendor is connected, so a selection exists before the user moves
                    // focus.
                    this.m_OCBrowser.ComponentProperty[m_szFirstOptionName + ".select"] = "True";
                    break;

                case SerialServoEnum.EProtocol._3:
                    UpdateSerialServoList_M3();
                    UpdateBrowserComposing_M3();
                    this.m_OCBrowser.ComponentProperty[m_szFirstOptionName + ".select"] = "True";
                    break;

                default:
                    break;
            }
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
        }
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // No screen-specific keys; all key handling is left to the base class.
            base.On_KeyDown(sender, e);
        }
        public override void SetChildFocus()
        {
            // Focus always goes to slot 0, the same option that On_Show preselects.
            m_OCBrowser.SetFocusTo(m_szFirstOptionName);
        }
        #endregion
        #region Private Function
        private void CreateScreen()
        {
            this.ScreenName = "Scr_SerialParamSelect";
        }
        private void InitFenuActionDic()
        {
            // Binds each action name to its handler, so these strings must match the names the
            // page raises.
            AddAction("DoShowSerialTuningSetting", new DoActionHandler(DoShowSerialTuningSetting));
            AddAction("SelectSerialServoType", new DoActionHandler(SelectSerialServoType));
        }
        private void InitOCBrowser()
        {
            m_OCBrowser = new OCBrowser();
            m_OCBrowser.HStretch = ReLayout.HStretch;
            m_OCBrowser.VStretch = ReLayout.VStretch;
            m_OCBrowser.Location = new Point(0, 0);
            m_OCBrowser.Size = new Size(Width, Height);
            m_OCBrowser.BorderStyle = BorderStyle.None;
            m_OCBrowser.RefreshEnabled = true;
            // This handler makes focus drive selection: a radio slot becomes selected as soon as
            // it gets focus.
            m_OCBrowser.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_OCBrowser_OnFocusChanged);
            AddBrowserControlIntoScreen(m_OCBrowser);
            // The loaded page must contain the components SerialServoType.RB_ServoType0 to
            // RB_ServoType4, which every loop in this class addresses by name.
            m_OCBrowser.LoadPage(Paths.Res.RePath( @"\Common\AppData\SerialParamSelect.xml"), true);
        }
        private void InitPrivateValue()
        {
            m_ServoInfoList_M2 = new Dictionary<SerialServoEnum.Vendor, ServoInfo_M2>();
            m_ServoInfoList_M3 = new Dictionary<SerialServoEnum.EVendorID, ServoInfo_M3>();

            // The selection fields are static, so each new instance resets the value that the
            // public getters expose.
            m_SelectedServoType_M2 = (SerialServoEnum.Vendor)(-9999);
            m_SelectedServoType_M3 = SerialServoEnum.EVendorID.Unknown;

            // Sets the on-screen order of protocol 2 vendors. Its five entries match
            // MAX_OPTIONCOUNT, so every present vendor can get a slot.
            VendorOrder_M2 = new SerialServoEnum.Vendor[]{
                SerialServoEnum.Vendor.CALLENO,
                SerialServoEnum.Vendor.YasskawaSigma5,
                SerialServoEnum.Vendor.YasskawaSigma7S,
                SerialServoEnum.Vendor.YasskawaSigmaM,
                SerialServoEnum.Vendor.ThirdParty
            };

            // Protocol 3 has only four ordered vendors and no third-party entry, which matches the
            // cases UpdateSerialServoList_M3 accepts.
            VendorOrder_M3 = new SerialServoEnum.EVendorID[]{
                SerialServoEnum.EVendorID.CALLENO,
                SerialServoEnum.EVendorID.Yaskawa_Sigma5,
                SerialServoEnum.EVendorID.Yaskawa_Sigma7S,
                SerialServoEnum.EVendorID.Yaskawa_SigmaM
            };
        }
        private void UpdateBrowserComposing_M2()
        {
            
            // Clearing first hides slots filled by an earlier show, for example when fewer vendors
            // are connected now than before.
            ClearRadioButtonStatus();

            int indexOfVendor = 0;
            // Each slot takes the next vendor in VendorOrder_M2 that is present in the dictionary.
            // For example, with only Sigma5 and ThirdParty connected, slot 0 gets Sigma5 and slot
            // 1 gets ThirdParty; on slot 2 indexOfVendor is 5, so the loop stops and slots 2 to 4
            // stay hidden.
            for (int i = 0; i < MAX_OPTIONCOUNT; i++)
            {
                string szComponentName = "SerialServoType.RB_ServoType" + i.ToString(); 
                string szRadioCaption  = szComponentName + ".Caption";
                string szRadioVisible  = szComponentName + ".Visible";
                string szHint          = szComponentName + ".HintLabel";

                if (indexOfVendor >= VendorOrder_M2.Length)
                { break; }

                // Skips over vendors with no connected axes. If the order runs out here, the
                // current slot stays hidden and the next pass breaks.
                while (indexOfVendor < VendorOrder_M2.Length)
                {
                    SerialServoEnum.Vendor type = VendorOrder_M2[indexOfVendor];
                    ServoInfo_M2 serovInfo = new ServoInfo_M2();

                    bool bIsFound = m_ServoInfoList_M2.TryGetValue(type, out serovInfo);

                    if (bIsFound == false) 
                    { indexOfVendor++; continue; }

                    this.m_OCBrowser.ComponentProperty[szRadioVisible] = "True";
                    this.m_OCBrowser.ComponentProperty[szRadioCaption] = serovInfo.szName;
                    // The hint shows the axes that use this vendor, joined by GetUsedAxis.
                    this.m_OCBrowser.ComponentProperty[szHint]         = GetUsedAxis(serovInfo.usedAxes);

                    indexOfVendor++;
                    break;
                }
            }
        }
        /// <summary>
        /// Same slot-filling scheme as UpdateBrowserComposing_M2, driven by VendorOrder_M3 and the
        /// protocol 3 dictionary.
        /// </summary>
        private void UpdateBrowserComposing_M3()
        {
            int indexOfVendor = 0;
            ClearRadioButtonStatus();

            for (int i = 0; i < MAX_OPTIONCOUNT; i++)
            {
                string szComponentName = "SerialServoType.RB_ServoType" + i.ToString();
                string szRadioCaption  = szComponentName + ".Caption";
                string szRadioVisible  = szComponentName + ".Visible";
                string szHint          = szComponentName + ".HintLabel";

                if (indexOfVendor >= VendorOrder_M3.Length)
                { break; }

                while (indexOfVendor < VendorOrder_M3.Length)
                {
                    SerialServoEnum.EVendorID type = VendorOrder_M3[indexOfVendor];
                    ServoInfo_M3 serovInfo = new ServoInfo_M3();

                    bool bIsFound = m_ServoInfoList_M3.TryGetValue(type, out serovInfo);

                    if (bIsFound == false) 
                    { indexOfVendor++; continue; }

                    this.m_OCBrowser.ComponentProperty[szRadioVisible] = "True";
                    this.m_OCBrowser.ComponentProperty[szRadioCaption] = serovInfo.szName;
                    this.m_OCBrowser.ComponentProperty[szHint]         = GetUsedAxis(serovInfo.usedAxes);

                    indexOfVendor++;
                    break;
                }
            }
        }

        /// <summary>
        /// Turns the stored vendor into its switch action. A value that matches no case raises
        /// nothing.
        /// </summary>
        private void SendFenuAction_M2()
        {
            switch (m_SelectedServoType_M2)
            {
                case SerialServoEnum.Vendor.CALLENO:           RaiseBrowserAction(this, new ActionEventArgs("DoSwitchCALLENO"));         break;
                case SerialServoEnum.Vendor.YasskawaSigma5:   RaiseBrowserAction(this, new ActionEventArgs("DoSwitchYASSigma5"));      break;
                case SerialServoEnum.Vendor.YasskawaSigma7S:  RaiseBrowserAction(this, new ActionEventArgs("DoSwitchYASSigma7S"));     break;
                case SerialServoEnum.Vendor.YasskawaSigmaM:   RaiseBrowserAction(this, new ActionEventArgs("DoSwitchYASSigmaM"));      break;
                case SerialServoEnum.Vendor.ThirdParty:       RaiseBrowserAction(this, new ActionEventArgs("DoSwitch3rdParty"));       break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Protocol 3 version. It has no third-party case, so only the four Yaskawa or CALLENO
        /// vendors raise an action.
        /// </summary>
        private void SendFenuAction_M3()
        {
            switch (m_SelectedServoType_M3)
            {
                case SerialServoEnum.EVendorID.CALLENO:          RaiseBrowserAction(this, new ActionEventArgs("DoSwitchCALLENO"));      break;
                case SerialServoEnum.EVendorID.Yaskawa_Sigma5:  RaiseBrowserAction(this, new ActionEventArgs("DoSwitchYASSigma5"));   break;
                case SerialServoEnum.EVendorID.Yaskawa_Sigma7S: RaiseBrowserAction(this, new ActionEventArgs("DoSwitchYASSigma7S"));  break;
                case SerialServoEnum.EVendorID.Yaskawa_SigmaM:  RaiseBrowserAction(this, new ActionEventArgs("DoSwitchYASSigmaM"));   break;
                default:
                    break;
            }
        }
        #endregion
        #region Event Handler        
        void m_OCBrowser_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szSelectedElementID = e.ComponentName;
            // Ignores components whose name lacks "RB_ServoType", and null names, so focus on
            // other page elements does not change the selection.
            if (szSelectedElementID == null || szSelectedElementID.IndexOf("RB_ServoType") == -1 )            
            { return; }

            string szRadioSelected = szSelectedElementID + ".Select";
            this.m_OCBrowser.ComponentProperty[szRadioSelected] = "True";
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Reverse lookup from caption to vendor, since the page only reports captions. If no name
        /// matches, for example with an empty caption, the previous selection is left unchanged.
        /// </summary>
        private void StoreSelectVendorType_M2(string szVendorName)
        {
            foreach (ServoInfo_M2 info in m_ServoInfoList_M2.Values)
            {
                if(info.szName == szVendorName)
                { m_SelectedServoType_M2 = info.type; return; }
            }
        }
        private void StoreSelectVendorType_M3(string szVendorName)
        {
            foreach (ServoInfo_M3 info in m_ServoInfoList_M3.Values)
            {
                if (info.szName == szVendorName)
                { m_SelectedServoType_M3 = info.type; return; }
            }
        }
        /// <summary>
        /// Scans only visible slots and returns the caption of the first one marked selected, or an
        /// empty string if none is.
        /// </summary>
        private string GetSelectedRadioCation()
        {
            string szCaption = "";
            for (int i = 0; i < MAX_OPTIONCOUNT; i++)
            {
                string szComponentName = "SerialServoType.RB_ServoType" + i.ToString();
                string szRadioVisible = szComponentName + ".Visible";
                string szRadioSelect  = szComponentName + ".Select";
                string szRadioCaption = szComponentName + ".Caption";

                bool bIsVisible = (this.m_OCBrowser.ComponentProperty[szRadioVisible] == "True");
                if (bIsVisible == true)
                {
                    bool bIsSelect = (this.m_OCBrowser.ComponentProperty[szRadioSelect] == "True");
                    if (bIsSelect == true)
                    {
                        szCaption = this.m_OCBrowser.ComponentProperty[szRadioCaption];
                        break;
                    }
                }
            }
            return szCaption;
        }
        private string GetFocusedRadioCation()
        {
            string szCaption = "";
            for (int i = 0; i < MAX_OPTIONCOUNT; i++)
            {
                string szComponentName = "SerialServoType.RB_ServoType" + i.ToString();
                string szRadioVisible = szComponentName + ".Visible";
                string szRadioFocus   = szComponentName + ".";
                string szRadioCaption = szComponentName + ".Caption";

                bool bIsVisible = (this.m_OCBrowser.ComponentProperty[szRadioVisible] == "True");
                if (bIsVisible == true)
                {
                    bool bIsSelect = (this.m_OCBrowser.ComponentProperty[szRadioFocus] == "True");
                    if (bIsSelect == true)
                    {
                        szCaption = this.m_OCBrowser.ComponentProperty[szRadioCaption];
                        break;
                    }
                }
            }
            return szCaption;
        }
        /// <summary>
        /// Resets all five slots to hidden with a placeholder caption. The ".Select" flags are not
        /// touched here.
        /// </summary>
        private void ClearRadioButtonStatus()
        {
            for (int i = 0; i < MAX_OPTIONCOUNT; i++)
            {
                string szComponentName = "SerialServoType.RB_ServoType" + i.ToString();
                string szRadioCaption = szComponentName + ".Caption";
                string szRadioVisible = szComponentName + ".Visible";

                this.m_OCBrowser.ComponentProperty[szRadioCaption] = "N/A";
                this.m_OCBrowser.ComponentProperty[szRadioVisible] = "False";
            }
        }
        private void DoShowSerialTuningSetting(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }
        /// <summary>
        /// Runs on the "SelectSerialServoType" action. It reads the currently selected slot, stores
        /// the matching vendor for the active protocol, then raises that vendor's switch action.
        /// </summary>
        private void SelectSerialServoType(object sender, EventArgs e)
        {
            string szSelectedVendorName = GetSelectedRadioCation();

            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol._2:
                    StoreSelectVendorType_M2(szSelectedVendorName);
                    SendFenuAction_M2();
                    break;
                case SerialServoEnum.EProtocol._3:
                    StoreSelectVendorType_M3(szSelectedVendorName);
                    SendFenuAction_M3();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Rebuilds the vendor-to-axes dictionary from scratch on each show, so vendors that are no
        /// longer connected disappear from the list.
        /// </summary>
        private void UpdateSerialServoList_M2()
        {
            m_ServoInfoList_M2.Clear();
            // Refreshes the machine's axis list before NumOfConnectServo and GetAxisInfo are read.
            Machine.SerialServo.UpdateAllAxesList();
            for (int i = 0; i < Machine.SerialServo.NumOfConnectServo; i++)
            {
                Machine.SerialServo.AxisInfo serovAxisInfo = Machine.SerialServo.GetAxisInfo(i);
                SerialServoEnum.Vendor vendor = serovAxisInfo.VendorID;

                ServoInfo_M2 servoInfo = new ServoInfo_M2();
                servoInfo.usedAxes = new List<string>();
                // On a repeated vendor, TryGetValue returns a copy of the struct, but its usedAxes
                // field still refers to the same List, so adding to it updates the stored entry.
                // The list allocated just above is then dropped.
                if ( m_ServoInfoList_M2.ContainsKey(vendor) )
                {
                    m_ServoInfoList_M2.TryGetValue(vendor, out servoInfo);
                    servoInfo.usedAxes.Add(serovAxisInfo.szName);
                }
                else
                {
                    // Each known vendor gets its display name here. These names become slot
                    // captions and are what StoreSelectVendorType_M2 matches against later.
                    switch (vendor)
                    {
                        case SerialServoEnum.Vendor.CALLENO:
                            servoInfo.type = SerialServoEnum.Vendor.CALLENO;
                            servoInfo.szName = "CALLENO";
                            servoInfo.usedAxes.Add(serovAxisInfo.szName);
                            m_ServoInfoList_M2.Add(SerialServoEnum.Vendor.CALLENO, servoInfo);
                            break;
                        case SerialServoEnum.Vendor.YasskawaSigma5:
                            servoInfo.type = SerialServoEnum.Vendor.YasskawaSigma5;
                            servoInfo.szName = "YASKAWA_SIGMA_5";
                            servoInfo.usedAxes.Add(serovAxisInfo.szName);
                            m_ServoInfoList_M2.Add(SerialServoEnum.Vendor.YasskawaSigma5, servoInfo);
                            break;
                        case SerialServoEnum.Vendor.YasskawaSigma7S:
                            servoInfo.type = SerialServoEnum.Vendor.YasskawaSigma7S;
                            servoInfo.szName = "YASKAWA_SIGMA_7S";
                            servoInfo.usedAxes.Add(serovAxisInfo.szName);
                            m_ServoInfoList_M2.Add(SerialServoEnum.Vendor.YasskawaSigma7S, servoInfo);
                            break;
                        case SerialServoEnum.Vendor.YasskawaSigmaM:
                            servoInfo.type = SerialServoEnum.Vendor.YasskawaSigmaM;
                            servoInfo.szName = "YASKAWA_SIGMA_M";
                            servoInfo.usedAxes.Add(serovAxisInfo.szName);
                            m_ServoInfoList_M2.Add(SerialServoEnum.Vendor.YasskawaSigmaM, servoInfo);
                            break;
                        case SerialServoEnum.Vendor.ThirdParty:
                            servoInfo.type = SerialServoEnum.Vendor.ThirdParty;
                            servoInfo.szName = "3rd_PARTY";
                            servoInfo.usedAxes.Add(serovAxisInfo.szName);
                            m_ServoInfoList_M2.Add(SerialServoEnum.Vendor.ThirdParty, servoInfo);
                            break;
                        // Vendors outside these five are not added, so their axes never appear on
                        // the screen.
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Protocol 3 reads vendors from a per-axis array rather than from connected servo records.
        /// </summary>
        private void UpdateSerialServoList_M3()
        {
            m_ServoInfoList_M3.Clear();
            SerialServoEnum.EVendorID[] vendorList = Machine.SerialServo.VendorIDByAxisArray;
            // Reads entries 1 to Length-1 and skips entry 0. For example, with an array length of
            // 4, i runs 0..2, vendors come from vendorList[1..3], and axis names come from
            // GetName(0..2).
            for (int i = 0; i < Machine.SerialServo.VendorIDByAxisArray.Length - 1; i++)
            {
                int realAxisId = i + 1;
                SerialServoEnum.EVendorID vendor = vendorList[realAxisId];

                ServoInfo_M3 servoInfo = new ServoInfo_M3();
                servoInfo.usedAxes = new List<string>();
                if (m_ServoInfoList_M3.ContainsKey(vendor))
                {
                    m_ServoInfoList_M3.TryGetValue(vendor, out servoInfo);
                    // The axis name uses i, while the vendor uses i + 1, so entry k of the array
                    // is labelled with the name of axis k-1.
                    servoInfo.usedAxes.Add(Machine.Axis.GetName(i, true));
                }
                else
                {
                    // Unknown or unlisted vendor IDs fall to the default branch and are left out
                    // of the dictionary.
                    switch (vendor)
                    {
                        case SerialServoEnum.EVendorID.CALLENO:
                            servoInfo.type = SerialServoEnum.EVendorID.CALLENO;
                            servoInfo.szName = "CALLENO";
                            servoInfo.usedAxes.Add(Machine.Axis.GetName(i, true));
                            m_ServoInfoList_M3.Add(SerialServoEnum.EVendorID.CALLENO, servoInfo);
                            break;
                        case SerialServoEnum.EVendorID.Yaskawa_Sigma5:
                            servoInfo.type = SerialServoEnum.EVendorID.Yaskawa_Sigma5;
                            servoInfo.szName = "YASKAWA_SIGMA_5";
                            servoInfo.usedAxes.Add(Machine.Axis.GetName(i, true));
                            m_ServoInfoList_M3.Add(SerialServoEnum.EVendorID.Yaskawa_Sigma5, servoInfo);
                            break;
                        case SerialServoEnum.EVendorID.Yaskawa_Sigma7S:
                            servoInfo.type = SerialServoEnum.EVendorID.Yaskawa_Sigma7S;
                            servoInfo.szName = "YASKAWA_SIGMA_7S";
                            servoInfo.usedAxes.Add(Machine.Axis.GetName(i, true));
                            m_ServoInfoList_M3.Add(SerialServoEnum.EVendorID.Yaskawa_Sigma7S, servoInfo);
                            break;
                        case SerialServoEnum.EVendorID.Yaskawa_SigmaM:
                            servoInfo.type = SerialServoEnum.EVendorID.Yaskawa_SigmaM;
                            servoInfo.szName = "YASKAWA_SIGMA_M";
                            servoInfo.usedAxes.Add(Machine.Axis.GetName(i, true));
                            m_ServoInfoList_M3.Add(SerialServoEnum.EVendorID.Yaskawa_SigmaM, servoInfo);
                            break;

                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Joins axis names with ", ". For example, ["X","Y","Z"] gives "X, Y, Z", a single name
        /// gives that name alone, and an empty list gives "".
        /// </summary>
        private string GetUsedAxis(List<string> list)
        {
            string returnList = "";
            string splitChar = ", ";

            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    returnList += splitChar;
                }
                returnList += list[i];
            }
            return returnList;
        }
        #endregion

        #region Private Member
        /// <summary>
        /// One entry per protocol 2 vendor: the enum value to store on selection, the caption shown
        /// in a slot, and the names of axes using that vendor.
        /// </summary>
        private struct ServoInfo_M2
        {
            public SerialServoEnum.Vendor type;
            public string szName;
            public List<string> usedAxes;
        };
        /// <summary>
        /// Protocol 3 counterpart of ServoInfo_M2, keyed by EVendorID.
        /// </summary>
        private struct ServoInfo_M3
        {
            public SerialServoEnum.EVendorID type;
            public string szName;
            public List<string> usedAxes;
        };

        /// <summary>
        /// Keyed by vendor, so each vendor occupies at most one slot however many axes use it.
        /// </summary>
        private Dictionary<SerialServoEnum.Vendor, ServoInfo_M2> m_ServoInfoList_M2;
        private Dictionary<SerialServoEnum.EVendorID, ServoInfo_M3> m_ServoInfoList_M3;

        private SerialServoEnum.Vendor[] VendorOrder_M2;
        private SerialServoEnum.EVendorID[] VendorOrder_M3;

        /// <summary>
        /// Slot 0 is both the preselected option in On_Show and the focus target in SetChildFocus.
        /// </summary>
        private string m_szFirstOptionName = "SerialServoType.RB_ServoType0";

        private OCBrowser m_OCBrowser;
        /// <summary>
        /// Number of radio slots addressed on the page, RB_ServoType0 to RB_ServoType4. Vendors
        /// beyond this count would not be shown.
        /// </summary>
        private const Int32 MAX_OPTIONCOUNT = 5;

        /// <summary>
        /// Static, so the last stored vendor is shared by all instances and readable through
        /// SelectedServoType_M2, for example by the screens reached through the switch actions.
        /// </summary>
        static private SerialServoEnum.Vendor m_SelectedServoType_M2;
        static public SerialServoEnum.Vendor SelectedServoType_M2
        {
            get { return m_SelectedServoType_M2; }
        }
        /// <summary>
        /// Protocol 3 counterpart, starting at EVendorID.Unknown until a caption is matched.
        /// </summary>
        static private SerialServoEnum.EVendorID m_SelectedServoType_M3;
        static public SerialServoEnum.EVendorID SelectedServoType_M3
        {
            get { return m_SelectedServoType_M3; }
        }
        #endregion
    };
}
