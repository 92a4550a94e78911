/*
 * Wraps the four registry roots as RegistryKey objects and dumps chosen subtrees into XML. Each
 * public Dump method opens the listed keys below one root and passes them to a recursive walker.
 * The walker appends one RegValue element per value to a caller-supplied WindowsRegistry element,
 * then descends into every subkey. Each element carries the value's name, root key, subkey path,
 * type, value text and an action of SetValue, so the output lists values to write back. The three
 * walkers differ only in which root name they write and strip from the key path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Calleno.MMICommon;

namespace OpenNETCF.Win32
{
    /// <summary>
    /// Managed Registry class
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// Defines the valid Registry Hives
        /// </summary>
        private enum RootKeys : uint
        {
            /// <summary>HKEY_CLASSES_ROOT</summary>
            ClassesRoot =       0x80000000,
            /// <summary>HKEY_CURRENT_USER</summary>
            CurrentUser =       0x80000001,
            /// <summary>HKEY_LOCAL_MACHINE</summary>
            LocalMachine =      0x80000002,
            /// <summary>HKEY_USERS</summary>
            Users =             0x80000003,
        }

        /// <summary>Local Machine Hive [HKEY_LOCAL_MACHINE]</summary>
        public static readonly RegistryKey LocalMachine = new RegistryKey((uint)RootKeys.LocalMachine, @"\HKEY_LOCAL_MACHINE", true, true);
        /// <summary>Current User Hive [HKEY_CURRENT_USER]</summary>
        public static readonly RegistryKey CurrentUser = new RegistryKey((uint)RootKeys.CurrentUser, @"\HKEY_CURRENT_USER", true, true);
        /// <summary>Classes Root Hive [HKEY_CLASSES_ROOT]</summary>
        public static readonly RegistryKey ClassesRoot = new RegistryKey((uint)RootKeys.ClassesRoot, @"\HKEY_CLASSES_ROOT", true, true);
        /// <summary>Users Hive [HKEY_USERS]</summary>
        public static readonly RegistryKey Users = new RegistryKey((uint)RootKeys.Users, @"\HKEY_USERS", true, true);

        #region DumpRegistryLocalMachine
        /// <summary>
        /// Appends the dump of each path in KeysList, taken relative to HKEY_LOCAL_MACHINE, to
        /// WindowsRegistry_Node and returns that same element; a path that opens as null is skipped
        /// by DumpKey. An empty list returns the element untouched.
        /// </summary>
        public static XmlElement DumpWindowsLocalMachneRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string szKey = KeysList[i];
                RegistryKey RootKey = Registry.LocalMachine.OpenSubKey(szKey, true);
                DumpKey(RootKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node; 
        }
        /// <summary>
        /// Unlike the other dumpers, it creates its own WindowsRegistry element and dumps a single
        /// path; CreateElement does not attach that element to TargetXML, so the caller must append
        /// it.
        /// </summary>
        public static XmlElement DumpPrdMMIResRegistry(XmlDocument TargetXML, string szPrdMMIResKeyPath)
        {
            XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry"); 

            RegistryKey RootKey = Registry.LocalMachine.OpenSubKey(szPrdMMIResKeyPath, true); 
            // A missing key yields an empty WindowsRegistry element rather than null.
            if (RootKey == null) { return WindowsRegistry_Node; }
            DumpKey(RootKey, TargetXML, WindowsRegistry_Node);
            return WindowsRegistry_Node; 
        }
        /// <summary>
        /// Same as the local machine dump, but relative to HKEY_CLASSES_ROOT, with
        /// DumpClassesRootKey as the walker.
        /// </summary>
        public static XmlElement DumpWindowsClassesRootRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string szKey = KeysList[i];
                RegistryKey RootClassesRootKey = Registry.ClassesRoot.OpenSubKey(szKey, true);
                DumpClassesRootKey(RootClassesRootKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;
        }
        /// <summary>
        /// Same pattern for HKEY_CURRENT_USER, through DumpCurrentUserKey.
        /// </summary>
        public static XmlElement DumpWindowsCurrentUserRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string szKey = KeysList[i];               
                RegistryKey RootCurrentUserKey = Registry.CurrentUser.OpenSubKey(szKey, true);
                DumpCurrentUserKey(RootCurrentUserKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;            
        }
        /// <summary>
        /// Depth-first walk: the key's own values are written before any subkey, and all output
        /// goes flat into one parent element, so nesting shows only in the subkey attribute.
        /// </summary>
        private static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null) { return; }
            // Strips the root prefix to leave a relative path; for a key named
            // \HKEY_LOCAL_MACHINE\Software\Foo, the subkey attribute becomes Software\Foo.
            string SubKeyValue = Key.Name.Replace("\\HKEY_LOCAL_MACHINE\\", "");

            string[] ValueNames = Key.GetValueNames();
            // Key.GetType here takes a value name and returns a string type name for that value,
            // not the CLR type; the value itself is stored as its ToString text.
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object Keyvalue = Key.GetValue(ValueNames[i]);
                string KeyvalueType = Key.GetType(ValueNames[i]);
                RegValue_Node.SetAttribute("name", ValueNames[i]);
                // The root is written as a fixed name rather than read from the key.
                RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                RegValue_Node.SetAttribute("subkey", SubKeyValue);
                RegValue_Node.SetAttribute("type", KeyvalueType);
                RegValue_Node.SetAttribute("value", Keyvalue.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");
                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            // Each subkey is opened with the one-argument OpenSubKey and recursed into; the null
            // guard at the top of the method covers a subkey that comes back null.
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey subKey = Key.OpenSubKey(SubKeyNames[i]);
                DumpKey(subKey, TargetXML, WindowsRegistry_Node);
            }
        }
        #endregion 

        #region DumpRegistryClassesRoot
        /// <summary>
        /// Copy of DumpKey for HKEY_CLASSES_ROOT: only the stripped prefix and the key attribute
        /// differ, so a change to one walker's output format must be repeated in all three.
        /// </summary>
        private static void DumpClassesRootKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null) { return; }
            string SubKeyValue = Key.Name.Replace("\\HKEY_CLASSES_ROOT\\", "");

            string[] ValueNames = Key.GetValueNames();
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object Keyvalue = Key.GetValue(ValueNames[i]);
                string KeyvalueType = Key.GetType(ValueNames[i]);
                RegValue_Node.SetAttribute("name", ValueNames[i]);
                RegValue_Node.SetAttribute("key", "HKEY_CLASSES_ROOT");
                RegValue_Node.SetAttribute("subkey", SubKeyValue);
                RegValue_Node.SetAttribute("type", KeyvalueType);
                RegValue_Node.SetAttribute("value", Keyvalue.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");
                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey subKey = Key.OpenSubKey(SubKeyNames[i]);
                DumpClassesRootKey(subKey, TargetXML, WindowsRegistry_Node);
            }
        }
        #endregion

        #region DumpRegistryCurrentUser
        /// <summary>
        /// Copy of DumpKey for HKEY_CURRENT_USER, with the same depth-first order and flat output.
        /// </summary>
        private static void DumpCurrentUserKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null) { return; }
            string SubKeyValue = Key.Name.Replace("\\HKEY_CURRENT_USER\\", "");

            string[] ValueNames = Key.GetValueNames();
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                object Keyvalue = Key.GetValue(ValueNames[i]);
                string KeyvalueType = Key.GetType(ValueNames[i]);
                RegValue_Node.SetAttribute("name", ValueNames[i]);
                RegValue_Node.SetAttribute("key", "HKEY_CURRENT_USER");
                RegValue_Node.SetAttribute("subkey", SubKeyValue);
                RegValue_Node.SetAttribute("type", KeyvalueType);
                RegValue_Node.SetAttribute("value", Keyvalue.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");
                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey subKey = Key.OpenSubKey(SubKeyNames[i]);
                DumpCurrentUserKey(subKey, TargetXML, WindowsRegistry_Node);
            }
        }
        #endregion
    }
}
