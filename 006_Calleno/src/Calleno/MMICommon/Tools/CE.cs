/*
 * Reads and writes device registry settings through the OpenNETCF Registry wrapper and turns
 * selected registry branches into XML. RegKey.DumpCNC gathers fixed lists of keys under
 * HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT and HKEY_CURRENT_USER into one WindowsRegistry element,
 * and each helper appends to and returns that same node. The PrdMMIRes helpers keep name/version
 * string pairs under one HKLM key. The Status helpers write 1/0 flags, and FTP reads or sets the
 * FTP server's start folder.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using OpenNETCF.Win32;
using System.Xml;

namespace Calleno.MMICommon.Tools
{
    public class CE
    {
        public class RegKey
        {
            /// <summary>
            /// Only on the LX CPU type does it change anything: the shell OnTop flag is written as
            /// 0 and AutoHide as 1. On other CPUs the registry is left untouched.
            /// </summary>
            public static void Initial()
            {
                // StatusOnTop
                if (Platform.CPU == Calleno.MMICommon.PlatformEnum.CPUType.LX)
                {
                    StatusOnTop(false);

                    StatusAutoHide(true);

                }

            }//public static void Initial()

            //=========================================
            public static XmlElement DumpCNC(XmlDocument TargetXML)
            {
                // The three appends run in the order local machine, classes root, current user, so
                // the RegValue children appear grouped in that order; each call hands back the
                // element it was given.
                XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");

                WindowsRegistry_Node = Calleno.MMICommon.Tools.CE.RegKey.DumpAppendLocalMachine(TargetXML,WindowsRegistry_Node);
                WindowsRegistry_Node = Calleno.MMICommon.Tools.CE.RegKey.DumpAppendClassesRoot(TargetXML, WindowsRegistry_Node);
                WindowsRegistry_Node = Calleno.MMICommon.Tools.CE.RegKey.DumpAppendCurrentUser(TargetXML, WindowsRegistry_Node);

                // Holds only SetValue entries; SavePackageXML adds its DelKey entry afterwards.
                return WindowsRegistry_Node;

            }//public static XmlElement DumpCNC(XmlDocument TargetXML)

            public static XmlElement DumpPrdMMIRes(XmlDocument TargetXML)
            {
                // Unlike DumpCNC, this builds its own WindowsRegistry element, which comes back
                // empty if the PrdMMIRes key does not open.
                return Registry.DumpPrdMMIResRegistry(TargetXML, "Software\\Calleno\\OpenCnc\\CNC\\PrdMMIRes");
            }

            //=========================================
            public static XmlElement DumpAppendLocalMachine(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            {
                // Each listed path is dumped with every value and subkey beneath it; a path that
                // does not open is skipped without error.
                List<String> KeysList = new List<String>();
                KeysList.Add(@"init");
                KeysList.Add(@"Software\Calleno");
                KeysList.Add(@"System\CurrentControlSet\Control\Layouts\00000409\PS2_AT");
                KeysList.Add(@"Drivers\HID\LoadClients\Default\Default\1_6\Keyboard");
                KeysList.Add(@"Comm\EMAC1\Parms\TCPIP");
                KeysList.Add(@"Comm\PCI\E100CE1\Parms\TCPIP");
                KeysList.Add(@"Comm\PCI\E1Q51CE61\Parms\TCPIP");
                KeysList.Add(@"HARDWARE\DEVICEMAP\TOUCH");

                KeysList.Add(@"Software\Microsoft\FontLink\SystemLink");

                return OpenNETCF.Win32.Registry.DumpWindowsLocalMachneRegistry(TargetXML, WindowsRegistry_Node, KeysList);

            }//public static XmlElement DumpAppendLocalMachine(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)

            public static XmlElement DumpAppendClassesRoot(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            {
                List<String> KeysList = new List<String>();
                // A single classes-root key, dumped with its values and subkeys.
                KeysList.Add(@"CLSID\{C8311F61-12DF-4107-B5EA-B0B0D55CEC50}");

                return OpenNETCF.Win32.Registry.DumpWindowsClassesRootRegistry(TargetXML, WindowsRegistry_Node, KeysList);

            }//public static XmlElement DumpAppendClassesRoot(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            
            public static XmlElement DumpAppendCurrentUser(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            {
                List<String> KeysList = new List<String>();
                KeysList.Add(@"ControlPanel\SIP\Installed");

                return OpenNETCF.Win32.Registry.DumpWindowsCurrentUserRegistry(TargetXML, WindowsRegistry_Node, KeysList);

            }//public static XmlElement DumpAppendCurrentUser(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)

            /// <summary>
            /// Writes AutoDST as 1 or 0, creating the clock key first when opening it fails. Any
            /// exception is swallowed, so a failed write is silent.
            /// </summary>
            public static void StatusDaylightSaving(bool bEnable)
            {
                int nEnable = bEnable ? 1 : 0;

                string szSub = @"software\microsoft\clock";

                try
                {
                    RegistryKey RK = Registry.LocalMachine.OpenSubKey(szSub, true);

                    if (null == RK)
                    {
                        Registry.LocalMachine.CreateSubKey(szSub);
                        // The key is reopened after CreateSubKey so RK is a writable handle; if it
                        // still does not open, no value is written.
                        RK = Registry.LocalMachine.OpenSubKey(szSub, true);

                    }//if (null == RK)

                    if (null != RK)
                        RK.SetValue("AutoDST", nEnable);

                }
                catch (Exception)
                {
                }
            }//public static void StatusDaylightSaving(bool bEnable)

            /// <summary>
            /// Stores the version as a string value named szName and creates the key if needed.
            /// Unlike the Status methods there is no try block, so registry errors reach the
            /// caller.
            /// </summary>
            public static void SetPrdMMIResVer(string szName, string szVer)
            {
                String Path = "Software\\Calleno\\OpenCnc\\CNC\\PrdMMIRes";
                RegistryKey RK = Registry.LocalMachine.OpenSubKey(Path, true);

                if (null == RK)
                {
                    Registry.LocalMachine.CreateSubKey(Path);
                    RK = Registry.LocalMachine.OpenSubKey(Path, true);
                }//if (null == RK)

                if (null != RK)
                    RK.SetValue(szName, szVer);

            }//public static void SetPrdMMIResVer(string szName, string szVer)

            /// <summary>
            /// Returns an empty string both when the key is missing and when szName has no value,
            /// showing a message box in each case. A stored empty string therefore reaches the
            /// caller the same way, only without the box.
            /// </summary>
            public static string GetPrdMMIResVer(string szName)
            {
                String Path = "Software\\Calleno\\OpenCnc\\CNC\\PrdMMIRes";
                RegistryKey RK = Registry.LocalMachine.OpenSubKey(Path, true);

                if (null == RK)
                {
                    MessageBox.Show("Registry Key did no exist.");
                    return "";
                }//if (null == RK)

                object rVal = RK.GetValue(szName);

                if (null == rVal)
                {
                    MessageBox.Show(szName +": Did not Register in PrdMMIRes.");
                    return "";
                }//if (null == rVal)

                return rVal.ToString();

            }//public static string GetPrdMMIResVer(string szName)

            /// <summary>
            /// Does nothing when the PrdMMIRes key is absent.
            /// </summary>
            public static void ClearPrdMMIResVer(string szName)
            {
                String Path = "Software\\Calleno\\OpenCnc\\CNC\\PrdMMIRes";
                RegistryKey RK = Registry.LocalMachine.OpenSubKey(Path, true);

                if (null == RK)
                    return;

                // Removes only the named value, leaving the key and its other entries in place.
                RK.DeleteValue(szName);
            }//public static void ClearPrdMMIResVer(string szName)
            //------------------------------------------------------------------

            private static void StatusOnTop(bool bEnable)
            {
                // Same open-or-create-then-write pattern as StatusDaylightSaving, applied to the
                // shell OnTop key's Default value; errors are swallowed.
                int nEnable = bEnable ? 1 : 0;
                try
                {
                    RegistryKey RK = Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\OnTop", true);

                    if (null == RK)
                    {
                        Registry.LocalMachine.CreateSubKey(@"software\microsoft\shell\OnTop");
                        RK = Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\OnTop", true);

                    }//if (null == RK)

                    if (null != RK)
                        RK.SetValue("Default", nEnable);

                }
                catch (Exception)
                {
                }
            }//StatusOnTop

            /// <summary>
            /// Mirror of StatusOnTop for the AutoHide key's Default value.
            /// </summary>
            private static void StatusAutoHide(bool bEnable)
            {
                int nEnable = bEnable ? 1 : 0;
                try
                {
                    RegistryKey RK = Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\AutoHide", true);

                    if (null == RK)
                    {
                        Registry.LocalMachine.CreateSubKey(@"software\microsoft\shell\AutoHide");
                        RK = Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\AutoHide", true);

                    }//if (null == RK)

                    if (null != RK)
                        RK.SetValue("Default", nEnable);

                }
                catch (Exception)
                {
                }
            }//StatusAutoHide
        }//class RegKey

        /// <summary>
        /// The device's FTP server: its start folder is the DefaultDir value of HKLM\COMM\FTPD.
        /// </summary>
        public class FTP
        {
            /// <summary>
            /// Opens COMM\FTPD read-only and returns an empty string when either the key or its
            /// DefaultDir value is missing.
            /// </summary>
            public static string DefaultPath
            {
                get
                {
                    RegistryKey RK = Registry.LocalMachine.OpenSubKey(@"COMM\FTPD", false);
                    if (RK == null)
                        return "";
                    object ob = RK.GetValue("DefaultDir");
                    RK.Close();
                    return (ob == null) ? "" : ob.ToString();
                }
            }

            /// <summary>
            /// CreateSubKey opens the key or creates it. DefaultDir is then stored with a trailing
            /// backslash: \Storage becomes \Storage\, while \Storage\ is kept as is.
            /// </summary>
            public static void ConfigServer(string szPath)
            {
                RegistryKey RK = Registry.LocalMachine.CreateSubKey(@"COMM\FTPD");
                RK.SetValue("DefaultDir", szPath.EndsWith("\\") ? szPath : szPath + "\\");
                RK.Close();
            }
        }

        public static void AntiVirusCheck()
        {
        }//public static void AntiVirusCheck()


    }//public class CE
}
