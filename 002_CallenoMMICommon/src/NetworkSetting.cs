/*
 * Reads and writes network settings held in the registry. These are per-adapter TCP/IP values
 * under HKEY_LOCAL_MACHINE and a CNC connection entry under
 * HKEY_CURRENT_USER\Comm\ReDir\Connections. The constructor decides how many adapters to handle,
 * opens or creates the keys, and caches every value in arrays indexed by adapter slot. Properties
 * ending in 1 and 2 read that cache. On set, they replace the cached entry and write it straight
 * into the open key. Nothing is re-read after construction, so registry changes made elsewhere are
 * not seen by an existing instance.
 */
using System;
using OpenNETCF.Win32;
using Calleno.OpenCNC;


namespace Calleno.MMICommon
{
    public class NetworkSetting
    {

        #region ConstVariables
        /// <summary>
        /// This path is relative to HKEY_CURRENT_USER and is opened with write access.
        /// </summary>
        private const string REG_REDIR_PATH = @"Comm\ReDir\Connections";
        private const string REG_CONNECTION = "CNC";
        private const string REG_CONNECTIONTYPE = "Type";
        private const string REG_CONNECTIONREMOTE = "RemoteName";
        /// <summary>
        /// There is one TCP/IP parameter path per adapter slot under HKEY_LOCAL_MACHINE. On ARM,
        /// REG_IPPATH_ARM replaces the first one.
        /// </summary>
        private const string REG_IPPATH1st = "Comm\\PCI\\E100CE1\\Parms\\TCPIP";
        private const string REG_IPPATH2nd = "Comm\\PCI\\E1Q51CE61\\Parms\\TCPIP";
        private const string REG_IPPATH_ARM = "Comm\\EMAC1\\Parms\\TCPIP";
        private const string REG_IPADDRESS = "IPAddress";
        private const string REG_SUBNETMASK = "SubnetMask";
        private const string REG_DEFGATEWAY = "DefaultGateway";
        /// <summary>
        /// The constructor reads this through Convert.ToInt32, and a missing value counts as 1.
        /// </summary>
        private const string REG_ENABLEDHCP = "EnableDHCP";
        private const string REG_WINS = "WINS";
        private const string REG_DNS = "DNS";
        private const string REG_DHCPIPADDRESS = "DhcpIPAddress";
        private const string REG_DHCPSUBNETMASK = "DhcpSubnetMask";
        private const string REG_DHCPDEFGATEWAY = "DhcpDefaultGateway";
        private const string REG_DHCPWINS = "DhcpWINS";
        private const string REG_DHCPDNS = "DhcpDNS";
        #endregion
        
        #region Members

        /// <summary>
        /// KEY_Comm and KEY_ReDir are assigned only when the Connections key had to be built.
        /// </summary>
        RegistryKey KEY_Comm;
        RegistryKey KEY_ReDir;
        RegistryKey KEY_ReDirConnect;
        /// <summary>
        /// This is the open CNC connection key. Both the RemoteName setter and Add write into it.
        /// </summary>
        RegistryKey KEY_SubReDir;

        string m_szRemoteName;

        /// <summary>
        /// This is a per-instance array, so the ARM swap in the constructor affects only this
        /// object.
        /// </summary>
        string[] REG_IPPATH = { REG_IPPATH1st, REG_IPPATH2nd };
        /// <summary>
        /// Slot j is opened only for j &lt; m_nPortCount. With one adapter, slot 1 stays null, so
        /// every setter ending in 2 may only be used once two adapters were loaded.
        /// </summary>
        RegistryKey[] KEY_IPParam = {null,null};
        /// <summary>
        /// The outer index is the adapter slot. After loading, an inner array is whatever
        /// ConvertStringsKeyValue produced, so its length can differ from 2.
        /// </summary>
        string[][] m_szIPAddressArray = {new string[2], new string[2]};
        string[][] m_szSubnetMaskArray = {new string[2],new string[2]};
        string[][] m_szDefGatewayArray = {new string[2],new string[2]};
        string[][] m_szWINSArray = { new string[2], new string[2] };
        string[][] m_szDNSArray = { new string[2], new string[2] };
        /// <summary>
        /// This holds the DHCP flag per slot as read. A slot that was never loaded keeps 0.
        /// </summary>
        int[] m_szEnabledDHCPArray = {0,0};
        string[][] m_szDhcpIPAddressArray = {new string[2],new string[2]};
        string[][] m_szDhcpSubnetMaskArray = {new string[2],new string[2]};
        string[][] m_szDhcpDefGatewayArray = {new string[2],new string[2]};
        string[][] m_szDhcpWINSArray = { new string[2], new string[2] };
        string[][] m_szDhcpDNSArray = { new string[2], new string[2] };

        /// <summary>
        /// The count stays 1 unless the platform is ATOM and OcApiTCP.IsTCPMode() returns false, in
        /// which case it is 2.
        /// </summary>
        int m_nPortCount = 1;
        #endregion

        #region Private Function
        /// <summary>
        /// Turns a registry value into a string array through ref. A null value sets element 0 to
        /// "" and leaves the other elements as they were. A string[] value replaces the caller's
        /// slot with that array, whatever its length. Any other value is cast to string into
        /// element 0; a value that is neither, such as an integer, makes that cast throw out of the
        /// constructor.
        /// </summary>
        private void ConvertStringsKeyValue(ref string[] szKeyArray,Object keyVal)
        {
            if (keyVal == null)
            {
                szKeyArray[0] = "";
                return;
            }
            try
            {
                // A value that is not a string array throws InvalidCastException here, which
                // routes into the catch.
                szKeyArray = (string[])keyVal;
            }
            catch
            {
                szKeyArray[0] = (string)keyVal;
            }
        }
        #endregion

        #region Construct
        public NetworkSetting()
        {
            int i, j = 0;

            // Every slot gets a two-element array, so the null and single-string paths of
            // ConvertStringsKeyValue always have an element 0 to write.
            for (i = 0; i < 2; i++)
            {
                m_szIPAddressArray[i] = new string[2];
                m_szSubnetMaskArray[i] = new string[2];
                m_szDefGatewayArray[i] = new string[2];
                m_szWINSArray[i] = new string[2];
                m_szDNSArray[i] = new string[2];

                m_szDhcpIPAddressArray[i] = new string[2];
                m_szDhcpSubnetMaskArray[i] = new string[2];
                m_szDhcpDefGatewayArray[i] = new string[2];
                m_szDhcpWINSArray[i] = new string[2];
                m_szDhcpDNSArray[i] = new string[2];
            }

            // Only ATOM changes the count: TCP mode gives 1 adapter and any other mode gives 2.
            if (Platform.isATOM)
            {
                if (OcApiTCP.IsTCPMode())
                {
                    m_nPortCount = 1;
                }
                else
                {
                    m_nPortCount = 2;
                }
            }


            // A null result means the path is absent, and the chain below builds it.
            KEY_ReDirConnect = Registry.CurrentUser.OpenSubKey(REG_REDIR_PATH, true);

            if (KEY_ReDirConnect == null)
            {
                KEY_Comm = Registry.CurrentUser.OpenSubKey("Comm", true);
                if (KEY_Comm == null)
                {
                    KEY_Comm = Registry.CurrentUser.CreateSubKey("Comm");
                }
                // CreateSubKey also opens ReDir if it already exists, which covers a partly
                // present path.
                KEY_ReDir = KEY_Comm.CreateSubKey("ReDir");
                if (KEY_ReDir == null)
                {
                    // If ReDir cannot be made under Comm, it is created directly under
                    // HKEY_CURRENT_USER instead.
                    KEY_ReDir = Registry.CurrentUser.CreateSubKey("ReDir");
                }

                KEY_ReDirConnect = KEY_ReDir.CreateSubKey("Connections");

            }

            // The CNC subkey is opened for writing, or created if absent, so KEY_SubReDir is ready
            // for later writes.
            KEY_SubReDir = KEY_ReDirConnect.OpenSubKey(REG_CONNECTION, true);

            if (KEY_SubReDir == null)
                KEY_SubReDir = KEY_ReDirConnect.CreateSubKey(REG_CONNECTION);

            // A missing RemoteName reads as an empty string.
            Object obj = KEY_SubReDir.GetValue(REG_CONNECTIONREMOTE);
            if (obj == null)
            {
                m_szRemoteName = "";
            }
            else
            {
                m_szRemoteName = obj.ToString();
            }

            // This must run before the loop so that slot 0 opens the ARM adapter path.
            if (Platform.isARM)
            {
                REG_IPPATH[0] = REG_IPPATH_ARM;
            }

            for (j = 0; j < m_nPortCount; j++)
            {
                // A missing adapter key aborts construction with a bare Exception, so no object is
                // returned.
                KEY_IPParam[j] = Registry.LocalMachine.OpenSubKey(REG_IPPATH[j], true);
                if (KEY_IPParam[j] == null)
                {
                    throw new Exception();
                }

                obj = KEY_IPParam[j].GetValue(REG_IPADDRESS);
                ConvertStringsKeyValue(ref m_szIPAddressArray[j],obj);

                obj = KEY_IPParam[j].GetValue(REG_SUBNETMASK);
                ConvertStringsKeyValue(ref m_szSubnetMaskArray[j], obj);

                obj = KEY_IPParam[j].GetValue(REG_DEFGATEWAY);
                ConvertStringsKeyValue(ref m_szDefGatewayArray[j], obj);


                // A missing EnableDHCP counts as 1, and a present value goes through
                // Convert.ToInt32.
                obj = KEY_IPParam[j].GetValue(REG_ENABLEDHCP);
                if (obj == null)
                {
                    m_szEnabledDHCPArray[j] = 1;
                }
                else
                {
                    m_szEnabledDHCPArray[j] = Convert.ToInt32(obj);
                }

                obj = KEY_IPParam[j].GetValue(REG_WINS);
                ConvertStringsKeyValue(ref m_szWINSArray[j], obj);

                obj = KEY_IPParam[j].GetValue(REG_DNS);
                ConvertStringsKeyValue(ref m_szDNSArray[j], obj);


                // The Dhcp values come from the same adapter key as the static ones and are cached
                // separately.
                obj = KEY_IPParam[j].GetValue(REG_DHCPIPADDRESS);
                ConvertStringsKeyValue(ref m_szDhcpIPAddressArray[j], obj);

                obj = KEY_IPParam[j].GetValue(REG_DHCPSUBNETMASK);
                ConvertStringsKeyValue(ref m_szDhcpSubnetMaskArray[j], obj);

                obj = KEY_IPParam[j].GetValue(REG_DHCPDEFGATEWAY);
                ConvertStringsKeyValue(ref m_szDhcpDefGatewayArray[j], obj);

                obj = KEY_IPParam[j].GetValue(REG_DHCPWINS);
                ConvertStringsKeyValue(ref m_szDhcpWINSArray[j], obj);

                obj = KEY_IPParam[j].GetValue(REG_DHCPDNS);
                ConvertStringsKeyValue(ref m_szDhcpDNSArray[j], obj);
            }
        }
        #endregion

        #region Public Function
        /// <summary>
        /// The getter returns the cached array itself, so editing its elements changes the cache
        /// but not the registry. Only assigning through the setter writes the whole array under
        /// IPAddress in slot 0's key.
        /// </summary>
        public string[] IPAddress1
        {
            get { return m_szIPAddressArray[0]; }
            set 
            {
                m_szIPAddressArray[0] = value;
                KEY_IPParam[0].SetValue(REG_IPADDRESS,m_szIPAddressArray[0]);
            }
        }
        /// <summary>
        /// This writes to slot 1's key, which exists only in the two-adapter case.
        /// </summary>
        public string[] IPAddress2
        {
            get { return m_szIPAddressArray[1]; }
            set
            {
                m_szIPAddressArray[1] = value;
                KEY_IPParam[1].SetValue(REG_IPADDRESS, m_szIPAddressArray[1]);
            }
        }
        public string[] SubnetMask1
        {
            get { return m_szSubnetMaskArray[0]; }
            set
            {
                m_szSubnetMaskArray[0] = value;
                KEY_IPParam[0].SetValue(REG_SUBNETMASK, m_szSubnetMaskArray[0]);
            }
        }
        public string[] SubnetMask2
        {
            get { return m_szSubnetMaskArray[1]; }
            set
            {
                m_szSubnetMaskArray[1] = value;
                KEY_IPParam[1].SetValue(REG_SUBNETMASK, m_szSubnetMaskArray[1]);
            }
        }
        public string[] DefaultGateway1
        {
            get { return m_szDefGatewayArray[0]; }
            set
            {
                m_szDefGatewayArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DEFGATEWAY, m_szDefGatewayArray[0]);
            }
        }
        public string[] DefaultGateway2
        {
            get { return m_szDefGatewayArray[1]; }
            set
            {
                m_szDefGatewayArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DEFGATEWAY, m_szDefGatewayArray[1]);
            }
        }
        /// <summary>
        /// The value is written back as an int, the same form the constructor reads through
        /// Convert.ToInt32.
        /// </summary>
        public int EnableDHCP1
        {
            get { return m_szEnabledDHCPArray[0]; }
            set
            {
                m_szEnabledDHCPArray[0] = value;
                KEY_IPParam[0].SetValue(REG_ENABLEDHCP, m_szEnabledDHCPArray[0]);
            }
        }
        public int EnableDHCP2
        {
            get { return m_szEnabledDHCPArray[1]; }
            set
            {
                m_szEnabledDHCPArray[1] = value;
                KEY_IPParam[1].SetValue(REG_ENABLEDHCP, m_szEnabledDHCPArray[1]);
            }
        }

        public string[] WINS1
        {
            get { return m_szWINSArray[0]; }
            set
            {
                m_szWINSArray[0] = value;
                KEY_IPParam[0].SetValue(REG_WINS, m_szWINSArray[0]);
            }
        }

        public string[] WINS2
        {
            get { return m_szWINSArray[1]; }
            set
            {
                m_szWINSArray[1] = value;
                KEY_IPParam[1].SetValue(REG_WINS, m_szWINSArray[1]);
            }
        }

        public string[] DNS1
        {
            get { return m_szDNSArray[0]; }
            set
            {
                m_szDNSArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DNS, m_szDNSArray[0]);
            }
        }

        public string[] DNS2
        {
            get { return m_szDNSArray[1]; }
            set
            {
                m_szDNSArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DNS, m_szDNSArray[1]);
            }
        }


        /// <summary>
        /// The Dhcp setters write to the registry too, like the static values.
        /// </summary>
        public string[] DHCPIPAddress1
        {
            get { return m_szDhcpIPAddressArray[0]; }
            set
            {
                m_szDhcpIPAddressArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPIPADDRESS, m_szDhcpIPAddressArray[0]);
            }
        }
        public string[] DHCPIPAddress2
        {
            get { return m_szDhcpIPAddressArray[1]; }
            set
            {
                m_szDhcpIPAddressArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPIPADDRESS, m_szDhcpIPAddressArray[1]);
            }
        }
        public string[] DHCPSubnetMask1
        {
            get { return m_szDhcpSubnetMaskArray[0]; }
            set
            {
                m_szDhcpSubnetMaskArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPSUBNETMASK, m_szDhcpSubnetMaskArray[0]);
            }
        }
        public string[] DHCPSubnetMask2
        {
            get { return m_szDhcpSubnetMaskArray[1]; }
            set
            {
                m_szDhcpSubnetMaskArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPSUBNETMASK, m_szDhcpSubnetMaskArray[1]);
            }
        }
        public string[] DHCPDefaultGateway1
        {
            get { return m_szDhcpDefGatewayArray[0]; }
            set
            {
                m_szDhcpDefGatewayArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPDEFGATEWAY, m_szDhcpDefGatewayArray[0]);
            }
        }
        public string[] DHCPDefaultGateway2
        {
            get { return m_szDhcpDefGatewayArray[1]; }
            set
            {
                m_szDhcpDefGatewayArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPDEFGATEWAY, m_szDhcpDefGatewayArray[1]);
            }
        }

        public string[] DHCPWINS1
        {
            get { return m_szDhcpWINSArray[0]; }
            set
            {
                m_szDhcpWINSArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPWINS, m_szDhcpWINSArray[0]);
            }
        }

        public string[] DHCPWINS2
        {
            get { return m_szDhcpWINSArray[1]; }
            set
            {
                m_szDhcpWINSArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPWINS, m_szDhcpWINSArray[1]);
            }
        }

        public string[] DHCPDNS1
        {
            get { return m_szDhcpDNSArray[0]; }
            set
            {
                m_szDhcpDNSArray[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPDNS, m_szDhcpDNSArray[0]);
            }
        }

        public string[] DHCPDNS2
        {
            get { return m_szDhcpDNSArray[1]; }
            set
            {
                m_szDhcpDNSArray[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPDNS, m_szDhcpDNSArray[1]);
            }
        }





        /// <summary>
        /// Setting this writes Type as 1 together with RemoteName, so a connection key that was
        /// just created gets both values.
        /// </summary>
        public string RemoteName
        {
            get { return m_szRemoteName; }
            set { m_szRemoteName = value; 
                KEY_SubReDir.SetValue(REG_CONNECTIONTYPE,1);
                KEY_SubReDir.SetValue(REG_CONNECTIONREMOTE, m_szRemoteName);
            }
        }
        /// <summary>
        /// This writes the same two values as the RemoteName setter but leaves m_szRemoteName
        /// alone. RemoteName keeps returning the old name until a new instance reads the registry.
        /// </summary>
        public void Add(string RemotePath)
        {
            KEY_SubReDir.SetValue(REG_CONNECTIONTYPE, 1);
            KEY_SubReDir.SetValue(REG_CONNECTIONREMOTE, RemotePath);
        }
        #endregion

    }
}
