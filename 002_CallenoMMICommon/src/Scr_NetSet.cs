/*
 * Runs the CNC network settings screen, whose one OCBrowser page is loaded from an XML layout; on
 * ATOM platforms a second port is handled too. On show, LoadNetworkInfo copies the machine
 * identity, the remote share and each port's DHCP and static values into the cached string arrays
 * and onto the page. Edits go through OnRequestEdit, which records the focused component and
 * checks permission, and then OnEditorClose, which checks the IP text and updates the cache for
 * that component. DoNetInputOk saves the cache through NetworkSetOK into m_NetValue and MMIConfig,
 * flushes the config and reconnects the "CNC" share. Index 0 of each array is the first port and
 * index 1 the second.
 */
using System;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.CE;


namespace Calleno.MMICommon
{
    public class Scr_NetSet : ScreenBase
    {
        /// <summary>
        /// Created in On_Init, so it is null during construction; OnResize checks for that.
        /// </summary>
        private Calleno.OpenCNC.Forms.OCBrowser m_ocbNetSet;

        /// <summary>
        /// Holds the stored per-port values that the page shows, and NetworkSetOK writes into it;
        /// its RemoteName also sets WNet.szRemoteFolder in the constructor.
        /// </summary>
        NetworkSetting m_NetValue = new NetworkSetting();

        /// <summary>
        /// Count of ports that NetworkSetOK saves: 1 by default, 2 on ATOM, so on other platforms
        /// the second-port cache is never written back.
        /// </summary>
        private int m_nPortCount = 1;
        /// <summary>
        /// DHCP flag per port, as text. "0" enables the static address fields, and NetworkSetOK
        /// treats only "1" as DHCP, so null or any other value is saved as static.
        /// </summary>
        private string [] m_szEnableDHCPArray = new string [2];
        /// <summary>
        /// Cached address text per port, shared by the five arrays below. It is set by
        /// OnEditorClose, by EnableIPAddressSet's page sync and, for port 2, by LoadNetworkInfo. It
        /// is formatted again only when NetworkSetOK saves.
        /// </summary>
        private string [] m_szIPAddressArray = new string [2];
        private string [] m_szSubnetMaskArray = new string [2];
        private string [] m_szDefGatewayArray = new string [2];
        private string [] m_szPriDNSArray = new string [2];
        private string [] m_szPriWINSArray = new string [2];
        /// <summary>
        /// These three identity strings are loaded from MMIConfig when the screen is shown. They
        /// are put back onto the remote page each time it loads and are written to MMIConfig by
        /// NetworkSetOK.
        /// </summary>
        private string m_szCncMachineID = "";
        private string m_szCncLocation = "";
        private string m_szCncRemoteUrl = "";

        private const string IP_DEFAULT = "0.0.0.0";	

        /// <summary>
        /// CreateScreen runs first because it sets the client size. At that point OnResize can run
        /// while the browser does not yet exist.
        /// </summary>
        public Scr_NetSet()
        {
            CreateScreen();
            if ( Platform.isATOM )
            {
                m_nPortCount = 2;
            }
            // Only a first value. ReadRemoteDataFromMMIConfig replaces it when the config holds a
            // remote name.
            WNet.szRemoteFolder = m_NetValue.RemoteName;

            InitFenuActionDic();
        }

        /// <summary>
        /// Builds the browser once; isLoaded makes later calls return at once. The event handlers
        /// are attached before LoadPage, so they are already in place when the first page loads.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded) return;

            m_ocbNetSet = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbNetSet);
            m_ocbNetSet.HStretch = ReLayout.HStretch;
            m_ocbNetSet.VStretch = ReLayout.VStretch;
            m_ocbNetSet.Location = ReLayout.Point(0, 0);
            m_ocbNetSet.Size = ReLayout.Size(560, 380);
            
            // Refresh stays off until On_Show has filled the page.
            m_ocbNetSet.RefreshEnabled = false;
            m_ocbNetSet.Text = "ocBrowser1";
            m_ocbNetSet.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_NetSet_OnRequestEdit);
            m_ocbNetSet.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_NetSet_OnEditorClose);
            m_ocbNetSet.OnPageLoad += new OCBrowser.PageLoadEventHandler(OCB_NetSet_OnPageLoad);
            // On ATOM the first-port page is loaded; otherwise the single-port page is loaded.
            if (Platform.isATOM)
            {
                m_ocbNetSet.LoadPage(Paths.Res.RePath("\\Common\\AppData\\NetworkSet_1st.xml"), true);
            }
            else
            {
                m_ocbNetSet.LoadPage(Paths.Res.RePath("\\Common\\AppData\\NetworkSet.xml"), true);
            }
            
            // Fits the browser to the client rectangle, which replaces the fixed 560x380 size set
            // above.
            OnResize(null);
        }

        /// <summary>
        /// LoadNetworkInfo fills the page before update info is registered and refresh is turned
        /// on, so the first refresh already shows the stored values. On_Hide undoes the last two
        /// steps.
        /// </summary>
        public override void On_Show()
        {
            
            LoadNetworkInfo();            
            m_ocbNetSet.RegisterPageUpdateInfo();
             m_ocbNetSet.RefreshEnabled = true;
            m_ocbNetSet.Focus();
            PutMainTitle("STR::Fenu::Parameter::NetworkSet");
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbNetSet.UnRegisterPageUpdateInfo();
            m_ocbNetSet.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            m_ocbNetSet.Focus();
        }

        /// <summary>
        /// Keeps the browser filling the whole client area; the null check covers calls made before
        /// On_Init.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rectClient = GetClientRect();
            if (m_ocbNetSet != null)
            {
                m_ocbNetSet.Location = new Point(rectClient.X, rectClient.Y);
                m_ocbNetSet.Size = new Size(rectClient.Width, rectClient.Height);
            }

            base.OnResize(e);
        }

        /// <summary>
        /// ExitNetworkSet and DoNetInputCancel share one handler. That handler only returns to the
        /// previous screen, so edits in the cache are not saved.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoNetworkSet", new DoActionHandler(DoNetworkSet));
            AddAction("DoNetInputOk", new DoActionHandler(DoNetInputOk));
            AddAction("DoNetInputCancel", new DoActionHandler(DoNetInputCancel));
            AddAction("ExitNetworkSet", new DoActionHandler(DoNetInputCancel));
        }
        #region Screen Setting

        private void CreateScreen()
        {
            CloseButtonVisible = false;
            this.ClientSize = ReLayout.Size(560, 350);
            ScreenName = "Scr_NetSet";
        }

        #endregion

        #region Position

        #endregion

        #region OCBrowser Event

        /// <summary>
        /// Runs each time the browser loads a page. It puts the cached remote identity back on its
        /// page, so edits survive moving between pages. For the second-port page it reads the DHCP
        /// flag again from m_NetValue, replacing the cached value, and then sets the address fields
        /// to match.
        /// </summary>
        private void OCB_NetSet_OnPageLoad(object sender, OCBrowser.PageLoadEventArgs e)
        {
            if (m_ocbNetSet.PageName == "NetworkRemoteSettingScreen")
            {
                m_ocbNetSet.ComponentProperty["Inp_CncLocation.Value"] = m_szCncLocation;
                m_ocbNetSet.ComponentProperty["Inp_CncName.Value"] = m_szCncMachineID;
                m_ocbNetSet.ComponentProperty["Inp_WebUrl.Value"] = m_szCncRemoteUrl;
            }
            if (m_ocbNetSet.PageName == "NetworkSet_2nd")
            {
                m_szEnableDHCPArray[1] = m_NetValue.EnableDHCP2.ToString();
                m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP2nd.Value"] = m_NetValue.EnableDHCP2.ToString();

                // "0" means static addresses: the fields are enabled and filled from the stored
                // static values. Any other value disables them and shows the DHCP-assigned values.
                if (m_szEnableDHCPArray[1] == "0")
                {
                    EnableIPAddressSet(true, 1);
                }
                else
                {
                    EnableIPAddressSet(false, 1);
                }
            }
        }

        /// <summary>
        /// If the "EditNetworkSet" action is not allowed, the request is marked handled and the
        /// component is not recorded. Otherwise the component name is kept for OnEditorClose, which
        /// uses it to decide which cache entry to update.
        /// </summary>
        private void OCB_NetSet_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditNetworkSet"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
                return;
            }

            m_szFocusComponent = e.ComponentName;
        }

        /// <summary>
        /// Updates exactly the cache entry that matches the component recorded by OnRequestEdit.
        /// The DHCP toggles also switch their port's address fields. IP fields go through
        /// CheckAndFormatIPString, so a bad entry caches IP_DEFAULT and leaves the field blank. The
        /// remote identity fields are copied unchanged.
        /// </summary>
        private void OCB_NetSet_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_szFocusComponent == "Inp_IsEnableDHCP")
            {
                m_szEnableDHCPArray[0] = m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP.Value"];
                if (m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP.Value"] == "0")
                {
                    EnableIPAddressSet(true);
                }
                else
                {
                    EnableIPAddressSet(false);
                }
            }
            if (m_szFocusComponent == "Inp_IsEnableDHCP2nd")
            {
                m_szEnableDHCPArray[1] = m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP2nd.Value"];
                if (m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP2nd.Value"] == "0")
                {
                    EnableIPAddressSet(true, 1);
                }
                else
                {
                    EnableIPAddressSet(false, 1);
                }
            }
            if (m_szFocusComponent == "Inp_IPAddress")
            {
                m_szIPAddressArray[0] = CheckAndFormatIPString("Inp_IPAddress");
            }
            if (m_szFocusComponent == "Inp_SubnetMask")
            {
                m_szSubnetMaskArray[0] = CheckAndFormatIPString("Inp_SubnetMask");
            }
            if (m_szFocusComponent == "Inp_DefGateway")
            {
                m_szDefGatewayArray[0] = CheckAndFormatIPString("Inp_DefGateway");
            }
            if (m_szFocusComponent == "Inp_PriDNS")
            {
                m_szPriDNSArray[0] = CheckAndFormatIPString("Inp_PriDNS");
            }
            if (m_szFocusComponent == "Inp_PriWINS")
            {
                m_szPriWINSArray[0] = CheckAndFormatIPString("Inp_PriWINS");
            }

            if (m_szFocusComponent == "Inp_IPAddress2nd")
            {
                m_szIPAddressArray[1] = CheckAndFormatIPString("Inp_IPAddress2nd");
            }
            if (m_szFocusComponent == "Inp_SubnetMask2nd")
            {
                m_szSubnetMaskArray[1] = CheckAndFormatIPString("Inp_SubnetMask2nd");
            }
            if (m_szFocusComponent == "Inp_DefGateway2nd")
            {
                m_szDefGatewayArray[1] = CheckAndFormatIPString("Inp_DefGateway2nd");
            }
            if (m_szFocusComponent == "Inp_PriDNS2nd")
            {
                m_szPriDNSArray[1] = CheckAndFormatIPString("Inp_PriDNS2nd");
            }
            if (m_szFocusComponent == "Inp_PriWINS2nd")
            {
                m_szPriWINSArray[1] = CheckAndFormatIPString("Inp_PriWINS2nd");
            }

            if (m_szFocusComponent == "Inp_CncLocation")
            {
                m_szCncLocation = m_ocbNetSet.ComponentProperty["Inp_CncLocation.Value"];
            }
            if (m_szFocusComponent == "Inp_CncName")
            {
                m_szCncMachineID = m_ocbNetSet.ComponentProperty["Inp_CncName.Value"];
            }
            if (m_szFocusComponent == "Inp_WebUrl")
            {
                m_szCncRemoteUrl = m_ocbNetSet.ComponentProperty["Inp_WebUrl.Value"];
            }

            // Gives focus back to the browser after the editor closes, including after a
            // format-error message box.
            m_ocbNetSet.Focus();
        }

        #endregion

        #region Network

        private string FormatIPString(string szInput)
        {
            string szRet = "";
            string [] szArray = null;
            int nValue;
 
            if (szInput == null)
                return szRet;

            szArray = szInput.Split(".".ToCharArray());
            if ( szArray.Length == 4 )
            {
                for ( int i=0; i<szArray.Length; i++ )
                {
                    string nTmp = szArray[i];
                    try
                    {
                        // Each part is parsed and written back with int.ToString, so the result is
                        // built from the numbers rather than the original text.
                        nValue = Utility.IntParse(nTmp);
                        if ( nValue < 0 || nValue > 255 )
                        {
                            szRet = IP_DEFAULT;
                            break;
                        }
                        
                        if ( szRet.Length == 0 )
                        {
                            szRet += nValue.ToString();
                        }
                        else
                        {
                            szRet = szRet + "." + nValue.ToString();
                        }
                    }
                    catch
                    {
                        szRet = IP_DEFAULT;
                        break;
                    }
                }
            }
            else
            {
                szRet = IP_DEFAULT;
            }
            
            return szRet;
        }

        /// <summary>
        /// Reads the named field's Value, formats it, and writes the result back into the field. A
        /// rejected entry, including a blank one, clears the field and shows the format error. The
        /// returned string can still be IP_DEFAULT, and the callers cache it as it is.
        /// </summary>
        private string CheckAndFormatIPString(string szInputFieldName)
        {
            string szTmp = m_ocbNetSet.ComponentProperty[szInputFieldName + ".Value"];
            string szIP = FormatIPString(szTmp);
            if ( szIP == IP_DEFAULT)
            {
                m_ocbNetSet.ComponentProperty[szInputFieldName + ".Value"] = "";
                ShowMessageBox.Show(ResMap.Lookup("MMI:NETSET::IP_FormatErr"));
            }
            else
            {
                m_ocbNetSet.ComponentProperty[szInputFieldName + ".Value"] = szIP;
            }
            return szIP;
        }

        /// <summary>
        /// Hides the IP_DEFAULT value so the page shows a blank field instead of 0.0.0.0.
        /// </summary>
        private string DisplayIPString(string szInput)
        {
            if ( szInput == IP_DEFAULT )
            {
                return "";
            }
            else
            {
                return szInput;
            }
        }

        /// <summary>
        /// Acts on the first port only.
        /// </summary>
        private void EnableIPAddressSet(bool bEnable)
        {
            EnableIPAddressSet(bEnable, 0);
        }

        /// <summary>
        /// nPortNo 0 means the first port and any other value the second. Enabling fills the fields
        /// from the stored static addresses, with IP_DEFAULT shown blank. Disabling fills them with
        /// the DHCP-assigned values. Only element [0] of each stored array is used.
        /// </summary>
        private void EnableIPAddressSet(bool bEnable, int nPortNo)
        {
            if (bEnable)
            {
                if ( nPortNo == 0 )
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS.Enabled"] = "True";
                }
                else
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress2nd.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask2nd.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway2nd.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS2nd.Enabled"] = "True";
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS2nd.Enabled"] = "True";
                }

                if ( nPortNo == 0 )
                {
                    
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress.Value"] = DisplayIPString(m_NetValue.IPAddress1[0]);
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Value"] = DisplayIPString(m_NetValue.SubnetMask1[0]);
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway.Value"] = DisplayIPString(m_NetValue.DefaultGateway1[0]);
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS.Value"] = DisplayIPString(m_NetValue.DNS1[0]);
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS.Value"] = DisplayIPString(m_NetValue.WINS1[0]);
                }
                else
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress2nd.Value"] = DisplayIPString(m_NetValue.IPAddress2[0]);
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask2nd.Value"] = DisplayIPString(m_NetValue.SubnetMask2[0]);
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway2nd.Value"] = DisplayIPString(m_NetValue.DefaultGateway2[0]);
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS2nd.Value"] = DisplayIPString(m_NetValue.DNS2[0]);
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS2nd.Value"] = DisplayIPString(m_NetValue.WINS2[0]);
                }
            }
            else
            {
                if ( nPortNo == 0 )
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS.Enabled"] = "False";
                }
                else
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress2nd.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask2nd.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway2nd.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS2nd.Enabled"] = "False";
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS2nd.Enabled"] = "False";
                }

                if ( nPortNo == 0 )
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress.Value"] = m_NetValue.DHCPIPAddress1[0];
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Value"] = m_NetValue.DHCPSubnetMask1[0];
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway.Value"] = m_NetValue.DHCPDefaultGateway1[0];
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS.Value"] = m_NetValue.DHCPDNS1[0];
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS.Value"] = m_NetValue.DHCPWINS1[0];
                }
                else
                {
                    m_ocbNetSet.ComponentProperty["Inp_IPAddress2nd.Value"] = m_NetValue.DHCPIPAddress2[0];
                    m_ocbNetSet.ComponentProperty["Inp_SubnetMask2nd.Value"] = m_NetValue.DHCPSubnetMask2[0];
                    m_ocbNetSet.ComponentProperty["Inp_DefGateway2nd.Value"] = m_NetValue.DHCPDefaultGateway2[0];
                    m_ocbNetSet.ComponentProperty["Inp_PriDNS2nd.Value"] = m_NetValue.DHCPDNS2[0];
                    m_ocbNetSet.ComponentProperty["Inp_PriWINS2nd.Value"] = m_NetValue.DHCPWINS2[0];
                }
            }
            // Copies the shown values into the cache for whichever page is loaded now, which is
            // not always the port in nPortNo. On any other page the cache is left as it is.
            switch (m_ocbNetSet.PageName)
            {
                case "NetworkSet_1st":
                case "NetworkSettingScreen":
                    m_szIPAddressArray[0] = m_ocbNetSet.ComponentProperty["Inp_IPAddress.Value"];
                    m_szSubnetMaskArray[0] = m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Value"];
                    m_szDefGatewayArray[0] = m_ocbNetSet.ComponentProperty["Inp_DefGateway.Value"];
                    m_szPriDNSArray[0] = m_ocbNetSet.ComponentProperty["Inp_PriDNS.Value"];
                    m_szPriWINSArray[0] = m_ocbNetSet.ComponentProperty["Inp_PriWINS.Value"];
                    break;
                case "NetworkSet_2nd":
                    m_szIPAddressArray[1] = m_ocbNetSet.ComponentProperty["Inp_IPAddress2nd.Value"];
                    m_szSubnetMaskArray[1] = m_ocbNetSet.ComponentProperty["Inp_SubnetMask2nd.Value"];
                    m_szDefGatewayArray[1] = m_ocbNetSet.ComponentProperty["Inp_DefGateway2nd.Value"];
                    m_szPriDNSArray[1] = m_ocbNetSet.ComponentProperty["Inp_PriDNS2nd.Value"];
                    m_szPriWINSArray[1] = m_ocbNetSet.ComponentProperty["Inp_PriWINS2nd.Value"];
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the remote share and identity to MMIConfig, then each port's settings into
        /// m_NetValue, but does not flush. Each static port gets new two-element arrays whose [0]
        /// holds the formatted address and whose [1] stays null. A cached blank is saved as
        /// IP_DEFAULT and a cached null as "". For a DHCP port only the flag is set and its stored
        /// addresses stay unchanged.
        /// </summary>
        private void NetworkSetOK()
        {
            WriteRemoteDataToMMIConfig();
            MMIConfig.ConfigInfo.szMachineID = m_szCncMachineID;
            MMIConfig.ConfigInfo.szLocation = m_szCncLocation;
            MMIConfig.ConfigInfo.szRemoteUrl = m_szCncRemoteUrl;
            string [][] szIPAddress = { new string[2] , new string[2] } ;
            string [][] szSubnetMask = { new string[2] , new string[2] };
            string [][] szDefGateway = { new string[2] , new string[2] };
            string [][] szPriDNS = { new string[2] , new string[2] };
            string [][] szPriWINS = { new string[2] , new string[2] };

            for ( int i=0; i<m_nPortCount; i++ )
            {
                if ( m_szEnableDHCPArray[i] == "1" )
                {
                    // Use DHCP
                    if ( i == 0 ) m_NetValue.EnableDHCP1 = 1;
                    else m_NetValue.EnableDHCP2 = 1;
                }
                else
                {
                    szIPAddress[i][0] = FormatIPString(m_szIPAddressArray[i]);
                    szSubnetMask[i][0] = FormatIPString(m_szSubnetMaskArray[i]);
                    szDefGateway[i][0] = FormatIPString(m_szDefGatewayArray[i]);
                    szPriDNS[i][0] = FormatIPString(m_szPriDNSArray[i]);
                    szPriWINS[i][0] = FormatIPString(m_szPriWINSArray[i]);
                    
                    if ( i == 0 )
                    {
                        m_NetValue.EnableDHCP1 = 0;
                        m_NetValue.IPAddress1 = szIPAddress[0];
                        m_NetValue.SubnetMask1 = szSubnetMask[0];
                        m_NetValue.DefaultGateway1 = szDefGateway[0];
                        m_NetValue.DNS1 = szPriDNS[0];
                        m_NetValue.WINS1 = szPriWINS[0];
                    }
                    else
                    {
                        m_NetValue.EnableDHCP2 = 0;
                        m_NetValue.IPAddress2 = szIPAddress[1];
                        m_NetValue.SubnetMask2 = szSubnetMask[1];
                        m_NetValue.DefaultGateway2 = szDefGateway[1];
                        m_NetValue.DNS2 = szPriDNS[1];
                        m_NetValue.WINS2 = szPriWINS[1];
                    }
                }
            }
        }

        #endregion

        #region Processing Func

        private void DoNetworkSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Order matters here. The cache is saved and flushed, then the old "CNC" connection is
        /// dropped, and then a new one is made from net place 0, which WriteRemoteDataToMMIConfig
        /// has just written.
        /// </summary>
        private void DoNetInputOk(object sender, EventArgs e)
        {
            NetworkSetOK();
            MMIConfig.ConfigInfo.Flush();
            WNet.CancelConnection("CNC");
            MMIConfig.ConfigInfo.NetPlace netPlace = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            WNet.AddConnection(netPlace.szRemoteName, "CNC", netPlace.szUserName, netPlace.szPassword);
            m_ocbNetSet.Focus();
            RaiseBackPreScreen();
        }

        private void DoNetInputCancel(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }
        #endregion

        #region MMI Setting Value

        /// <summary>
        /// Fills the share fields from net place 0. A name like \\PC\Share splits on backslashes
        /// into "", "", "PC", "Share": four parts, giving the computer and folder names. Any other
        /// depth blanks both fields. A null or empty remote name leaves every field and
        /// WNet.szRemoteFolder unchanged.
        /// </summary>
        private void ReadRemoteDataFromMMIConfig()
        {
            MMIConfig.ConfigInfo.NetPlace netPlace = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            if ( netPlace.szRemoteName != null && netPlace.szRemoteName.Length != 0 )
            {
                string [] szRemoteName = netPlace.szRemoteName.Split('\\');
                if ( szRemoteName.Length == 4 )
                {
                    m_ocbNetSet.ComponentProperty["Input_PCName.Value"] = szRemoteName[2];
                    m_ocbNetSet.ComponentProperty["Input_DirName.Value"] = szRemoteName[3];
                }
                else
                {
                    m_ocbNetSet.ComponentProperty["Input_PCName.Value"] = "";
                    m_ocbNetSet.ComponentProperty["Input_DirName.Value"] = "";
                }
                m_ocbNetSet.ComponentProperty["Input_UserName.Value"] = netPlace.szUserName;
                m_ocbNetSet.ComponentProperty["Input_DirPassword.Value"] = netPlace.szPassword;
                WNet.szRemoteFolder = netPlace.szRemoteName;
            }
        }

        /// <summary>
        /// Builds net place 0 from the page's share fields, with the local name "CNC", the same
        /// name that DoNetInputOk reconnects. For example, computer " PC " and folder "Share" give
        /// the remote name \\PC\Share.
        /// </summary>
        private void WriteRemoteDataToMMIConfig()
        {
            string szCompName = m_ocbNetSet.ComponentProperty["Input_PCName.Value"];
            string szRemoteDir = m_ocbNetSet.ComponentProperty["Input_DirName.Value"];
            string szSharedName = m_ocbNetSet.ComponentProperty["Input_UserName.Value"];
            string szInPassword = m_ocbNetSet.ComponentProperty["Input_DirPassword.Value"];

            string szRemoteName = "\\\\" + szCompName.Trim() + "\\" + szRemoteDir.Trim();
            MMIConfig.ConfigInfo.NetPlace netPlace = new MMIConfig.ConfigInfo.NetPlace();
            netPlace.szLocalName = "CNC";
            netPlace.szRemoteName = szRemoteName;
            netPlace.szUserName = szSharedName;
            netPlace.szPassword = szInPassword;
            MMIConfig.ConfigInfo.szRemoteComputerName = szCompName.Trim();
            // For folder "Share" this stores \Share\. in szRemoteFolderName.
            MMIConfig.ConfigInfo.szRemoteFolderName = "\\" + szRemoteDir.Trim() + "\\" + ".";
            MMIConfig.ConfigInfo.PutNetWorkPlace(0, netPlace);
        }

        #endregion

        #region LoadNetworkInfo

        /// <summary>
        /// Loads every cached and shown value for the screen, then tries to connect to the network
        /// folder. If any step inside the try throws, the exception's message is shown. In that
        /// case the status caption keeps the code-only text set before the try.
        /// </summary>
        private void LoadNetworkInfo()
        {
            m_szCncMachineID = MMIConfig.ConfigInfo.szMachineID;
            m_szCncLocation = MMIConfig.ConfigInfo.szLocation;
            m_szCncRemoteUrl = MMIConfig.ConfigInfo.szRemoteUrl;
            ReadRemoteDataFromMMIConfig();

            // Shows the last status code before connecting, so the caption has a value even if the
            // steps below fail.
            m_ocbNetSet.ComponentProperty["Lab_NetStatusValue.Caption"] = "Code：" + WNet.nStatusCode.ToString();

            // DHCP
            try
            {
                m_szEnableDHCPArray[0] = m_NetValue.EnableDHCP1.ToString();
                m_szEnableDHCPArray[1] = m_NetValue.EnableDHCP2.ToString();
                // Port 2's cached values start from its stored static settings, so a save keeps
                // them when its page is not opened.
                if ( m_nPortCount == 2 )
                {
                    m_szIPAddressArray[1] = m_NetValue.IPAddress2[0];
                    m_szSubnetMaskArray[1] = m_NetValue.SubnetMask2[0];
                    m_szDefGatewayArray[1] = m_NetValue.DefaultGateway2[0];
                    m_szPriDNSArray[1] = m_NetValue.DNS2[0];
                    m_szPriWINSArray[1] = m_NetValue.WINS2[0];
                }
                
                // The first port's toggle is set before EnableIPAddressSet, so the toggle and its
                // address fields agree.
                m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP.Value"] = m_NetValue.EnableDHCP1.ToString();
                if ( m_szEnableDHCPArray[0] == "0")
                {
                    EnableIPAddressSet(true);
                }
                else
                {
                    EnableIPAddressSet(false);
                }

                m_ocbNetSet.ComponentProperty["Lab_SharedFolderPath.Caption"] = FTP.DefaultPath;
                
                WNet.ConnectToNetDir();

                // After ConnectToNetDir the caption shows the new status code together with WNet's
                // text for that code.
                string strCodeValue = "Code：" + WNet.nStatusCode.ToString() + " " + WNet.Interpretation(WNet.nStatusCode);
                
                m_ocbNetSet.ComponentProperty["Lab_NetStatusValue.Caption"] = strCodeValue;
            }
            catch (Exception fex)
            {
                ShowMessageBox.Show(fex.Message, "Network Setting");
                m_ocbNetSet.Focus();
            }
        }

        #endregion
    
    }
}
