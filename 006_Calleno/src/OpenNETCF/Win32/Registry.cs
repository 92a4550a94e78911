/*
 * Wraps the predefined registry roots as RegistryKey objects and walks chosen branches into XML.
 * Each public Dump method opens subkeys under one root and passes them to a recursive helper. The
 * helper appends one flat RegValue element per value to a shared WindowsRegistry element, carrying
 * the root name, subkey path, value name, type and text. The list-based methods append to the
 * caller's element and return it, so calls can be chained onto one node; DumpPrdMMIResRegistry
 * starts its own element.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

using OpenNETCF.Win32;

namespace OpenNETCF.Win32
{
    /// <summary>
    /// The Registry class provides a number of static readonly members 
    /// that correspond to the top level Registry keys. From these members you
    /// can navigate through the Registry using the RegistryKey class.
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// These are the standard Win32 predefined handle values for HKEY_CLASSES_ROOT,
        /// HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE and HKEY_USERS.
        /// </summary>
        private enum RootKeys : uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003

        }
        /// <summary>
        /// Each root is created once and shared by every caller in the process.
        /// </summary>
        public static readonly RegistryKey LocalMachine = new RegistryKey((uint)RootKeys.LocalMachine, @"\HKEY_LOCAL_MACHINE", true, true);
        public static readonly RegistryKey CurrentUser = new RegistryKey((uint)RootKeys.CurrentUser, @"\HKEY_CURRENT_USER", true, true);
        public static readonly RegistryKey ClassesRoot = new RegistryKey((uint)RootKeys.ClassesRoot, @"\HKEY_CLASSES_ROOT", true, true);
        public static readonly RegistryKey Users = new RegistryKey((uint)RootKeys.Users, @"\HKEY_USERS", true, true);

	    /// <summary>
	    /// Keys are dumped in list order. If OpenSubKey gives null for a path, DumpKey returns at
	    /// once, so that path adds nothing.
	    /// </summary>
	    public static XmlElement DumpWindowsLocalMachneRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<String> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string CrRegistry = KeysList[i];

                // Opened with writable true, though the dump only reads.
                RegistryKey localKey = Registry.LocalMachine.OpenSubKey(CrRegistry, true);
                DumpKey(localKey, TargetXML, WindowsRegistry_Node);

            }
            return WindowsRegistry_Node;
        }//public static XmlElement DumpWindowsLocalMachneRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<String> KeysList)

        /// <summary>
        /// Dumps one HKLM key into a new WindowsRegistry element; the element is returned empty
        /// when the key does not open.
        /// </summary>
        public static XmlElement DumpPrdMMIResRegistry(XmlDocument TargetXML, string szPrdMMIResKeyPath)
        {
            XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(szPrdMMIResKeyPath, true);

            if (localKey == null)
                return WindowsRegistry_Node;

            DumpKey(localKey, TargetXML, WindowsRegistry_Node);

            return WindowsRegistry_Node;
        }//public static XmlElement DumpPrdMMIResRegistry(XmlDocument TargetXML, string szPrdMMIResKeyPath)

        /// <summary>
        /// Same loop as the local-machine version, but each key is opened under HKEY_CLASSES_ROOT
        /// and walked by DumpClassesRootKey.
        /// </summary>
        public static XmlElement DumpWindowsClassesRootRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<String> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string CrRegistry = KeysList[i];
                RegistryKey localKey = Registry.ClassesRoot.OpenSubKey(CrRegistry, true);

                DumpClassesRootKey(localKey, TargetXML, WindowsRegistry_Node);

            }
            return WindowsRegistry_Node;
        }//public static XmlElement DumpWindowsClassesRootRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<String> KeysList)
         
        /// <summary>
        /// Current-user counterpart, walked by DumpCurrentUserKey.
        /// </summary>
        public static XmlElement DumpWindowsCurrentUserRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node,List<String> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string CrRegistry = KeysList[i];
                RegistryKey localKey = Registry.CurrentUser.OpenSubKey(CrRegistry, true);
                DumpCurrentUserKey(localKey, TargetXML, WindowsRegistry_Node);

            }
            return WindowsRegistry_Node;
        }//public static XmlElement DumpWindowsCurrentUserRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<String> KeysList)

        /// <summary>
        /// Depth-first walk: first every value of Key becomes a RegValue child, then each subkey is
        /// opened and walked the same way. The whole branch ends up flat under
        /// WindowsRegistry_Node, with the path kept only in the subkey attribute. A key with
        /// neither values nor subkeys adds no element.
        /// </summary>
        private static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
                return;

            // Strips the root prefix: a Name of \HKEY_LOCAL_MACHINE\Software\Calleno gives
            // Software\Calleno. The key attribute below is fixed to HKEY_LOCAL_MACHINE, so this
            // helper suits only keys opened under that root.
            string subKeyName = Key.Name.Replace(@"\HKEY_LOCAL_MACHINE\", ""); ;
            
            string[] valueNameAry;
            valueNameAry = Key.GetValueNames();
            
            // The names are fetched once into valueNameAry and read by index, with ValueCount
            // setting how many are read.
            for (int valueNameIndex = 0; valueNameIndex < Key.ValueCount; valueNameIndex++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");

                object value = Key.GetValue(valueNameAry[valueNameIndex]);
                string regType = Key.GetType(valueNameAry[valueNameIndex]);

                {
                    RegValue_Node.SetAttribute("name", valueNameAry[valueNameIndex]);
                    RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                    RegValue_Node.SetAttribute("subkey", subKeyName);
                    RegValue_Node.SetAttribute("type", regType);
                    RegValue_Node.SetAttribute("value", value.ToString());
                    // Each element is tagged action SetValue, unlike the DelKey entry that
                    // SavePackageXML adds by hand.
                    RegValue_Node.SetAttribute("action", "SetValue");
                }
               
                WindowsRegistry_Node.AppendChild(RegValue_Node);

            }//for (int valueNameIndex = 0; valueNameIndex < Key.ValueCount; valueNameIndex++)

            
            string[] subKeyNameAry;
            subKeyNameAry = Key.GetSubKeyNames();

            // Subkeys are handled after all values of the parent, so in the XML a key's own values
            // always come before those of its descendants.
            for (int subKeyNameIndex = 0; subKeyNameIndex < Key.SubKeyCount; subKeyNameIndex++)
            {
                RegistryKey fillKey = Key.OpenSubKey(subKeyNameAry[subKeyNameIndex]);
                // If Key.OpenSubKey gives null for a child, the recursive call returns at once.
                DumpKey(fillKey, TargetXML, WindowsRegistry_Node);

            }//for (int subKeyNameIndex = 0; subKeyNameIndex < Key.SubKeyCount; subKeyNameIndex++)

        }//private static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)

        /// <summary>
        /// Same walk as DumpKey, but the prefix stripped and the key attribute written are
        /// HKEY_CLASSES_ROOT. Recursion stays in this method, so descendants keep that label.
        /// </summary>
        private static void DumpClassesRootKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
                return;

            string subKeyName = Key.Name.Replace(@"\HKEY_CLASSES_ROOT\", ""); ;

            string[] valueNameAry;
            valueNameAry = Key.GetValueNames();

            for (int valueNameIndex = 0; valueNameIndex < Key.ValueCount; valueNameIndex++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");

                object value = Key.GetValue(valueNameAry[valueNameIndex]);
                string regType = Key.GetType(valueNameAry[valueNameIndex]);

                {
                    RegValue_Node.SetAttribute("name", valueNameAry[valueNameIndex]);
                    RegValue_Node.SetAttribute("key", "HKEY_CLASSES_ROOT");
                    RegValue_Node.SetAttribute("subkey", subKeyName);
                    RegValue_Node.SetAttribute("type", regType);
                    RegValue_Node.SetAttribute("value", value.ToString());
                    RegValue_Node.SetAttribute("action", "SetValue");
                }

                WindowsRegistry_Node.AppendChild(RegValue_Node);

            }//for (int valueNameIndex = 0; valueNameIndex < Key.ValueCount; valueNameIndex++)


            string[] subKeyNameAry;
            subKeyNameAry = Key.GetSubKeyNames();

            for (int subKeyNameIndex = 0; subKeyNameIndex < Key.SubKeyCount; subKeyNameIndex++)
            {
                RegistryKey fillKey = Key.OpenSubKey(subKeyNameAry[subKeyNameIndex]);
                DumpClassesRootKey(fillKey, TargetXML, WindowsRegistry_Node);
            }//for (int subKeyNameIndex = 0; subKeyNameIndex < Key.SubKeyCount; subKeyNameIndex++)

        }//private static void DumpClassesRootKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)

        /// <summary>
        /// Current-user version of the same walk, labelling every element HKEY_CURRENT_USER.
        /// </summary>
        private static void DumpCurrentUserKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
                return;

            // A Name of \HKEY_CURRENT_USER\ControlPanel\SIP\Installed gives
            // ControlPanel\SIP\Installed.
            string subKeyName = Key.Name.Replace(@"\HKEY_CURRENT_USER\", ""); ;

            string[] valueNameAry;
            valueNameAry = Key.GetValueNames();

            for (int valueNameIndex = 0; valueNameIndex < Key.ValueCount; valueNameIndex++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");

                object value = Key.GetValue(valueNameAry[valueNameIndex]);
                string regType = Key.GetType(valueNameAry[valueNameIndex]);
                {
                    RegValue_Node.SetAttribute("name", valueNameAry[valueNameIndex]);
                    RegValue_Node.SetAttribute("key", "HKEY_CURRENT_USER");
                    RegValue_Node.SetAttribute("subkey", subKeyName);
                    RegValue_Node.SetAttribute("type", regType);
                    RegValue_Node.SetAttribute("value", value.ToString());
                    RegValue_Node.SetAttribute("action", "SetValue");
                }

                WindowsRegistry_Node.AppendChild(RegValue_Node);

            }//for (int valueNameIndex = 0; valueNameIndex < Key.ValueCount; valueNameIndex++)


            string[] subKeyNameAry;
            subKeyNameAry = Key.GetSubKeyNames();

            for (int subKeyNameIndex = 0; subKeyNameIndex < Key.SubKeyCount; subKeyNameIndex++)
            {
                RegistryKey fillKey = Key.OpenSubKey(subKeyNameAry[subKeyNameIndex]);
                DumpCurrentUserKey(fillKey, TargetXML, WindowsRegistry_Node);

            }//for (int subKeyNameIndex = 0; subKeyNameIndex < Key.SubKeyCount; subKeyNameIndex++)

        }//private static void DumpCurrentUserKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
    }//class Registry
}//namespace OpenNETCF.Win32
