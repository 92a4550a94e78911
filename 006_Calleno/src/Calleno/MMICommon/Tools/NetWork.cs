/*
 * Loads the TCP/IP settings of one network adapter from a registry key under HKEY_LOCAL_MACHINE
 * when constructed and exposes them as properties. The constructor picks the key from the adapter
 * name, opens it for writing and keeps it in KEY_IPParam. Each static-setting setter then stores
 * its value in the field and writes it straight back to that key. The Dhcp-prefixed values are
 * read once at construction and have no setters, so they show the registry only as it was then.
 * String settings pass through ConvertStringsKeyValue, which accepts both multi-string and
 * single-string registry values.
 */
using System;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Tools
{
    public class NetWork
    {
        #region 宣告
        //windows ggoupID 的IP設定值
        private const string REG_IPPATH1st = @"Comm\PCI\E100CE1\Parms\TCPIP";
        private const string REG_IPPATH2nd = @"Comm\PCI\E1Q51CE61\Parms\TCPIP";

        //ARM IP設定值
        private const string REG_IPPATH_ARM = @"Comm\EMAC1\Parms\TCPIP";
        private const string REG_IPPATH_ARM_LAN2 = @"Comm\DM9000\Parms\TCPIP";

        #region Registry Key
        private const string REG_ENABLEDHCP = "EnableDHCP";
        private const string REG_IPADDRESS = "IPAddress";
        private const string REG_SUBNETMASK = "SubnetMask";
        private const string REG_DEFGATEWAY = "DefaultGateway";
        private const string REG_WINS = "WINS";
        private const string REG_DNS = "DNS";
        private const string REG_DHCPIPADDRESS = "DhcpIPAddress";
        private const string REG_DHCPSUBNETMASK = "DhcpSubnetMask";
        private const string REG_DHCPDEFGATEWAY = "DhcpDefaultGateway";
        private const string REG_DHCPWINS = "DhcpWINS";
        private const string REG_DHCPDNS = "DhcpDNS";
        #endregion

        private int m_EnabledDHCP;
        /// <summary>
        /// Held open for the object's lifetime so the setters can write without reopening it; it
        /// stays null when the subkey could not be opened.
        /// </summary>
        private OpenNETCF.Win32.RegistryKey KEY_IPParam;

        #endregion

        /// <summary>
        /// Defaults to the first adapter, LAN1.
        /// </summary>
        public NetWork()
            : this("LAN1")
        {
        }

        public NetWork(string szLAN)
        {
            string RegPath = REG_IPPATH_ARM;
            // The comparison is ordinal and case-sensitive, so any name other than exactly "LAN2",
            // "lan2" included, falls back to the LAN1 path.
            if (szLAN.Equals("LAN2"))
            {
                RegPath = REG_IPPATH_ARM_LAN2;
            }

            // Opened with write access (second argument true) because the property setters write
            // through this same key.
            KEY_IPParam = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(RegPath, true);

            // On failure the constructor stops here: every string array keeps its single null
            // element and EnableDHCP reads 0.
            if (KEY_IPParam == null)
            { //open Registry faied !
                return;
            }

            object KeyValue;

            KeyValue = KEY_IPParam.GetValue(REG_IPADDRESS);
            ConvertStringsKeyValue(ref m_IPAddress, KeyValue);

            KeyValue = KEY_IPParam.GetValue(REG_SUBNETMASK);
            ConvertStringsKeyValue(ref m_SubnetMask, KeyValue);

            KeyValue = KEY_IPParam.GetValue(REG_DEFGATEWAY);
            ConvertStringsKeyValue(ref m_DefGateway, KeyValue);

            KeyValue = KEY_IPParam.GetValue(REG_ENABLEDHCP);
            // A missing EnableDHCP value is taken as 1, so an adapter without it is reported as
            // DHCP enabled.
            if (KeyValue == null)
            //無EnableDHCP這個Key
            {
                m_EnabledDHCP = 1;
            }
            else
            {
                m_EnabledDHCP = Convert.ToInt32(KeyValue);
            }

            KeyValue = KEY_IPParam.GetValue(REG_WINS);
            ConvertStringsKeyValue(ref m_WINS, KeyValue);


            KeyValue = KEY_IPParam.GetValue(REG_DNS);
            ConvertStringsKeyValue(ref m_DNS, KeyValue);


            KeyValue = KEY_IPParam.GetValue(REG_DHCPIPADDRESS);
            ConvertStringsKeyValue(ref m_DhcpIPAddress, KeyValue);


            KeyValue = KEY_IPParam.GetValue(REG_DHCPSUBNETMASK);
            ConvertStringsKeyValue(ref m_DhcpSubnetMask, KeyValue);


            KeyValue = KEY_IPParam.GetValue(REG_DHCPDEFGATEWAY);
            ConvertStringsKeyValue(ref m_DhcpDefGateway, KeyValue);


            KeyValue = KEY_IPParam.GetValue(REG_DHCPWINS);
            ConvertStringsKeyValue(ref m_DhcpWINS, KeyValue);


            KeyValue = KEY_IPParam.GetValue(REG_DHCPDNS);
            ConvertStringsKeyValue(ref m_DhcpDNS, KeyValue);
        }

        /// <summary>
        /// Stores a registry value into a string-array field. A null (absent) value sets element 0
        /// to an empty string and keeps the existing array. A string[] value replaces the array
        /// reference, so the field's length follows the registry; for example, two DNS entries give
        /// a length-2 array. Any other value is cast to string and placed in element 0 of the
        /// existing array.
        /// </summary>
        private static void ConvertStringsKeyValue(ref string[] KeyStrings, object KeyValue)
        {
            if (KeyValue == null)
            {
                KeyStrings[0] = "";
                return;
            }

            try
            {
                // Multi-string registry values come back as string[]; a plain string makes this
                // cast throw and fall through to the catch.
                KeyStrings = (string[])KeyValue;
            }
            catch
            {
                KeyStrings[0] = (string)KeyValue;
            }
        }

        #region 靜態IP屬性系列
        /// <summary>
        /// Starts as a one-element array so element 0 can be assigned before or without a registry
        /// read.
        /// </summary>
        private string[] m_IPAddress = new string[1];
        public string[] IPAddress
        {
            get { return m_IPAddress; }
            // Assigning replaces the cached array and writes it to the registry at once as an
            // array value, even when it holds a single address.
            set
            {
                m_IPAddress = value;
                KEY_IPParam.SetValue(REG_IPADDRESS, m_IPAddress);
            }
        }

        private string[] m_SubnetMask = new string[1];
        public string[] SubnetMask
        {
            get { return m_SubnetMask; }
            set
            {
                m_SubnetMask = value;
                KEY_IPParam.SetValue(REG_SUBNETMASK, m_SubnetMask);
            }
        }

        private string[] m_DefGateway = new string[1];
        public string[] DefaultGateway
        {
            get { return m_DefGateway; }
            set
            {
                m_DefGateway = value;
                KEY_IPParam.SetValue(REG_DEFGATEWAY, m_DefGateway);
            }
        }

        /// <summary>
        /// Write-through like the array setters, but stored as an integer.
        /// </summary>
        public int EnableDHCP
        {
            get { return m_EnabledDHCP; }
            set
            {
                m_EnabledDHCP = value;
                KEY_IPParam.SetValue(REG_ENABLEDHCP, m_EnabledDHCP);
            }
        }

        private string[] m_WINS = new string[1];
        public string[] WINS
        {
            get { return m_WINS; }
            set
            {
                m_WINS = value;
                KEY_IPParam.SetValue(REG_WINS, m_WINS);
            }
        }

        private string[] m_DNS = new string[1];
        public string[] DNS
        {
            get { return m_DNS; }
            set
            {
                m_DNS = value;
                KEY_IPParam.SetValue(REG_DNS, m_DNS);
            }
        }
        #endregion

        #region 動態IP屬性系列
        /// <summary>
        /// Read-only: filled only at construction from the Dhcp-prefixed registry values.
        /// </summary>
        private string[] m_DhcpIPAddress = new string[1];
        public string[] DHCPIPAddress
        {
            get { return m_DhcpIPAddress; }
        }

        private string[] m_DhcpSubnetMask = new string[1];
        public string[] DHCPSubnetMask
        {
            get { return m_DhcpSubnetMask; }
        }

        private string[] m_DhcpDefGateway = new string[1];
        public string[] DHCPDefaultGateway
        {
            get { return m_DhcpDefGateway; }
        }

        private string[] m_DhcpWINS = new string[1];
        public string[] DHCPWINS
        {
            get { return m_DhcpWINS; }
        }

        private string[] m_DhcpDNS = new string[1];
        public string[] DHCPDNS
        {
            get { return m_DhcpDNS; }
        }
        #endregion
    }
}
