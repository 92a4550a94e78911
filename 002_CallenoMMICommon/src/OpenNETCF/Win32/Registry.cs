/*
 * Exposes the registry roots as shared RegistryKey instances and turns registry subtrees into
 * installer XML. Each Dump method walks a key depth-first. For every value it adds one RegValue
 * element with action SetValue to a WindowsRegistry element, holding the value's name, root,
 * sub-path without the root prefix, type and text form. The three private walkers differ only in
 * the root name they strip and write.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace OpenNETCF.Win32
{
    public class Registry
    {
        /// <summary>
        /// Each root is built from its handle in RootKeys and its path name; the walkers later
        /// strip that path name from Key.Name.
        /// </summary>
        public static readonly RegistryKey LocalMachine = new RegistryKey(
            (uint)RootKeys.LocalMachine, "\\HKEY_LOCAL_MACHINE",
            true, true);
        public static readonly RegistryKey CurrentUser = new RegistryKey(
            (uint)RootKeys.CurrentUser, "\\HKEY_CURRENT_USER",
            true, true);
        public static readonly RegistryKey ClassesRoot = new RegistryKey(
            (uint)RootKeys.ClassesRoot, "\\HKEY_CLASSES_ROOT",
            true, true);
        public static readonly RegistryKey Users = new RegistryKey(
            (uint)RootKeys.Users, "\\HKEY_USERS",
            true, true);


        /// <summary>
        /// Each listed path is opened under HKEY_LOCAL_MACHINE, and a path whose key comes back
        /// null adds nothing. Elements are appended to the passed node, which is returned
        /// unchanged.
        /// </summary>
        public static XmlElement DumpWindowsLocalMachneRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string strSubDir = KeysList[i];
                RegistryKey Key = LocalMachine.OpenSubKey(strSubDir, true);
                DumpKey(Key, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;
        }

        public static XmlElement DumpPrdMMIResRegistry(XmlDocument TargetXML,string szPrdMMIResKeyPath)
        {
            // Unlike the other dumps, this one builds its own WindowsRegistry element and returns
            // it empty when the key can't be opened.
            XmlElement ret = TargetXML.CreateElement("WindowsRegistry");

            RegistryKey Key = LocalMachine.OpenSubKey(szPrdMMIResKeyPath, true);

            if (Key == null)
            {
                return ret;
            }

            DumpKey(Key, TargetXML, ret);

            return ret;
        }


        /// <summary>
        /// Same as the LocalMachine dump, but under HKEY_CLASSES_ROOT.
        /// </summary>
        public static XmlElement DumpWindowsClassesRootRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string strSubDir = KeysList[i];
                RegistryKey Key = ClassesRoot.OpenSubKey(strSubDir, true);
                DumpClassesRootKey(Key, TargetXML, WindowsRegistry_Node);
            }

            return WindowsRegistry_Node;
        }

        /// <summary>
        /// Same as the LocalMachine dump, but under HKEY_CURRENT_USER.
        /// </summary>
        public static XmlElement DumpWindowsCurrentUserRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string strSubDir = KeysList[i];
                RegistryKey Key = CurrentUser.OpenSubKey(strSubDir, true);
                DumpCurrentUserKey(Key, TargetXML, WindowsRegistry_Node);
            }

            return WindowsRegistry_Node;
        }
        private static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
            {
                return;
            }
            // Example: "\HKEY_LOCAL_MACHINE\SOFTWARE\A" gives the subkey "SOFTWARE\A".
            string strKeyName = Key.Name.Replace(@"\HKEY_LOCAL_MACHINE\", "");
            string[] strValueName = Key.GetValueNames();

            // A key's own values are written before any of its subkeys' values, so parents precede
            // their children in the output.
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object strValue = Key.GetValue(strValueName[i]);
                string strType = Key.GetType(strValueName[i]);

                RegValue_Node.SetAttribute("name", strValueName[i]);
                RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                RegValue_Node.SetAttribute("subkey", strKeyName);
                RegValue_Node.SetAttribute("type", strType);
                RegValue_Node.SetAttribute("value", ValueToString(strValue));
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }


            string[] strSubKeys = Key.GetSubKeyNames();
            // Subkeys are dumped recursively into the same flat node, so the XML has no nesting
            // per key.
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey SubKey = Key.OpenSubKey(strSubKeys[i]);
                DumpKey(SubKey, TargetXML, WindowsRegistry_Node);
            }

        }

        private static void DumpClassesRootKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
            {
                return;
            }
            // Strips the HKEY_CLASSES_ROOT prefix the same way DumpKey strips the LocalMachine
            // one.
            string strKeyName = Key.Name.Replace(@"\HKEY_CLASSES_ROOT\", "");
            string[] strValueName = Key.GetValueNames();

            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object strValue = Key.GetValue(strValueName[i]);
                string strType = Key.GetType(strValueName[i]);

                RegValue_Node.SetAttribute("name", strValueName[i]);
                RegValue_Node.SetAttribute("key", "HKEY_CLASSES_ROOT");
                RegValue_Node.SetAttribute("subkey", strKeyName);
                RegValue_Node.SetAttribute("type", strType);
                RegValue_Node.SetAttribute("value", ValueToString(strValue));
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }


            string[] strSubKeys = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey SubKey = Key.OpenSubKey(strSubKeys[i]);
                DumpClassesRootKey(SubKey, TargetXML, WindowsRegistry_Node);
            }

        }

        private static void DumpCurrentUserKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
            {
                return;
            }
            // Strips the HKEY_CURRENT_USER prefix the same way DumpKey strips the LocalMachine
            // one.
            string strKeyName = Key.Name.Replace(@"\HKEY_CURRENT_USER\", "");
            string[] strValueName = Key.GetValueNames();

            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object strValue = Key.GetValue(strValueName[i]);
                string strType = Key.GetType(strValueName[i]);

                RegValue_Node.SetAttribute("name", strValueName[i]);
                RegValue_Node.SetAttribute("key", "HKEY_CURRENT_USER");
                RegValue_Node.SetAttribute("subkey", strKeyName);
                RegValue_Node.SetAttribute("type", strType);
                RegValue_Node.SetAttribute("value", ValueToString(strValue));
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }


            string[] strSubKeys = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey SubKey = Key.OpenSubKey(strSubKeys[i]);
                DumpCurrentUserKey(SubKey, TargetXML, WindowsRegistry_Node);
            }

        }

        /// <summary>
        /// Binary data becomes hex bytes parted by spaces ("0A FF 10"), as the installer reads them
        /// back, and multi-strings are joined by newlines; other values use their own text form.
        /// </summary>
        private static string ValueToString(object value)
        {
            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                // BitConverter.ToString yields dash-separated hex, which is turned into the spaced
                // form.
                return BitConverter.ToString(bytes).Replace("-", " ");
            }
            string[] strings = value as string[];
            if (strings != null)
            {
                return string.Join("\n", strings);
            }
            // Other types, such as strings and numbers, use ToString.
            return value.ToString();
        }

        /// <summary>
        /// These are the Win32 predefined handle values for the four roots.
        /// </summary>
        private enum RootKeys : uint
        {
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003
        };
    }
}
