/*
 * Wraps a native registry key handle from coredll.dll and offers managed methods to open, create,
 * copy, delete and enumerate subkeys and to read, write and delete values. Most members first
 * check that the handle is nonzero and throw ObjectDisposedException if it is not. Close zeroes
 * the handle, so a key cannot be used after Close or Dispose, except a root key, which Close
 * leaves open. Values are read with two RegQueryValueEx calls, the first for the size and the
 * second for the data. GetValue and SetValue convert between KeyType codes and .NET types. The
 * writable flag is kept only in managed code and gates SetValue and DeleteValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace OpenNETCF.Win32
{
    /// <summary>
    /// Handles the basic opening and closing of registry keys. This class is a 
    /// lightweight wrapper around the native Windows CE registry APIs.
    /// </summary>
    public class RegistryKey : MarshalByRefObject, IDisposable
    {
        #region Interop
        /// <summary>
        /// The enumeration loops stop when the native call returns this code, which ends their
        /// index-by-index walk over names.
        /// </summary>
        private const int m_nERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// Every import returns the native status code, where 0 means success; the callers test
        /// that return value and never read the last-error value.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(uint hKey, string lpSubKey, int ulOptions, int samDesired, ref uint phkResult);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(uint hKey, string lpSubKey, int lpReserved, string lpClass, int dwOptions, int samDesired, IntPtr lpSecurityAttributes, ref uint phkResult, ref uint lpdwDisposition);

        /// <summary>
        /// Unicode marshalling lets the native call write the name into a char[] buffer; the class,
        /// reserved and filetime arguments are passed as zero or null because only the name is
        /// used.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumKeyEx(uint hKey, int iIndex, char[] sKeyName, ref int iKeyNameLen, int iReservedZero, byte[] sClassName, int iClassNameLenZero, int iFiletimeZero);
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumValue(uint hKey, int iIndex, char[] sValueName, ref int iValueNameLen, int iReservedZero, int iTypeZero, byte[] byData, int iDataLenZero);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegQueryInfoKey(uint hKey, char[] lpClass, ref int lpcbClass, int reservedZero, out int cSubkey, out int iMaxSubkeyLen, out int lpcbMaxSubkeyClassLen, out int cValueNames, out int iMaxValueNameLen, out int iMaxValueLen, int securityDescriptorZero, int lastWriteTimeZero);

        /// <summary>
        /// Called twice for each value: first with a null buffer to learn the type and byte size,
        /// then with a buffer of that size.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, ref KeyType lpType, byte[] lpData, ref int lpcbData);

        /// <summary>
        /// Bound explicitly to the wide-character entry point RegSetValueExW.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RegSetValueExW", SetLastError = true)]
        private static extern int RegSetValueEx(uint hKey, string lpValueName, int lpReserved, KeyType lpType, byte[] lpData, int lpcbData);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCloseKey(uint hKey);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegDeleteKey(uint hKey, string keyName);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegDeleteValue(uint hKey, string valueName);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegFlushKey(uint hKey);

        /// <summary>
        /// The native value type codes that the value methods know; GetValue and GetType send any
        /// other code to their default branch.
        /// </summary>
        private enum KeyType : int
        {
            String = 1,
            ExpandString = 2,
            Binary = 3,
            DWord = 4,
            MultiString = 7
        }
        #endregion

        /// <summary>
        /// Native handle; zero marks the key as closed, and this is the only thing CheckHKey tests.
        /// </summary>
        private uint m_nHandle;
        private string m_szName;
        /// <summary>
        /// Set when the key object is built; it gates SetValue and DeleteValue, and keys made by
        /// CreateSubKey inherit it.
        /// </summary>
        private bool m_bWritable;
        /// <summary>
        /// Marks a root key, whose handle Close leaves open.
        /// </summary>
        private bool m_broot;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle">Handle to open key.</param>
        /// <param name="name">Name of opened key.</param>
        public RegistryKey(uint handle, string name, bool writable, bool isroot)
        {
            // The object takes the handle as given; Close or Dispose releases it, except for root
            // keys.
            m_nHandle = handle;
            m_szName = name;
            m_bWritable = writable;
            m_broot = isroot;
        }

        #region Properties

        /// <summary>
        /// Gets the registry key name.
        /// </summary>
        public string Name
        {
            get { return m_szName; }
        }
        /// <summary>
        /// Returns string representation of registry key object by name plus address.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: name "Software\App" with handle 418 gives "Software\App [0x1A2]"; the
            // handle is printed in uppercase hex with no padding.
            if(CheckHKey())
                return m_szName + " [0x" + m_nHandle.ToString("X") + "]";
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
       }

        #endregion

        #region Methods
        /// <summary>
        /// Writes registry settings from cache to Registry Manager.
        /// </summary>
        public void Flush()
        {
            // The handle is passed without a check, so after Close this does not throw
            // ObjectDisposedException, and the native result is discarded.
            RegFlushKey(m_nHandle);
        }
        /// <summary>
        /// Close child registry key object.
        /// </summary>
        public void Close()
        {
            //can't close the root keys
            if (m_broot) return;

            // A second Close does nothing, because the handle is already zero.
            if (CheckHKey())
            {
                int iResult = RegCloseKey(m_nHandle);
                // The handle is zeroed only on success, so every later checked call throws
                // ObjectDisposedException; if the native close fails, the key keeps its handle.
                if (iResult == 0)
                    m_nHandle = 0;
                else
                    throw new ExternalException("Error closing RegistryKey");
            }
        }
        #endregion


        #region Access subkeys

        /// <summary>
        /// Create new subkey if subkey doesn't exist or opens for writing if subkey does exist.
        /// </summary>
        /// <param name="subkey">Name of child registry key object to create or open.</param>
        /// <returns>Child registry key object.</returns>
        public RegistryKey CreateSubKey(string subkey)
        {
            if (CheckHKey())
            {
                if (subkey == null) throw new ArgumentNullException("The specified subkey is null.");
                // Names of 256 characters or more are rejected, so 255 is the longest name
                // accepted.
                if (subkey.Length >= 256) throw new ArgumentException(
                            "The length of the specified subkey is longer than the maximum length allowed (255 characters).");
                uint handle = 0;
                uint lpdwDisposition = 0;
                // Zero options and a zero access mask are passed; the disposition output, which
                // tells whether the key was new, is not read.
                int iResult = RegCreateKeyEx(m_nHandle, subkey, 0, null, 0, 0, IntPtr.Zero, ref handle, ref lpdwDisposition);
                // The child inherits this key's writable flag and is never a root key; its name is
                // the parent name, a backslash and the subkey, e.g. "Software" and "App" give
                // "Software\App".
                if (iResult == 0)
                    return new RegistryKey(handle, m_szName + "\\" + subkey, m_bWritable, false);
                else
                    throw new ExternalException("An error occured creating the registry key.");
            }
            else
                throw new ObjectDisposedException("The RegistryKey on which this method is being invoked is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Open registry subkey.
        /// </summary>
        /// <param name="name">Name of registry subkey to open.</param>
        /// <returns>Child registry key object.</returns>
        public RegistryKey OpenSubKey(string name)
        {
            // The key opens read-only by default, so SetValue and DeleteValue on the result throw
            // UnauthorizedAccessException.
            return OpenSubKey(name, false);
        }
        /// <summary>
        /// Open registry subkey.
        /// </summary>
        /// <param name="name">Name of registry subkey to open.</param>
        /// <param name="writable">Wtether the key is writable.</param>
        /// <returns>Child registry key object.</returns>
        public RegistryKey OpenSubKey(string name, bool writable)
        {
            if (CheckHKey())
            {
                if (name == null) throw new ArgumentNullException("name is null.");
                if (name.Length >= 256) throw new ArgumentException(
                         "The length of the specified subkey is longer than the maximum length allowed (255 characters).");
                uint handle = 0;
                // The writable flag is not passed to the native call; it is only stored on the
                // returned object for the managed checks.
                int iResult = RegOpenKeyEx(m_nHandle, name, 0, 0, ref handle);
                // A failed open returns null instead of throwing, so callers must test the result,
                // as GetDirKeyValue does.
                if (iResult == 0)
                    return new RegistryKey(handle, m_szName + "\\" + name, writable, false);
                else
                    return null;
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Copy the sub key.
        /// </summary>
        /// <param name="srcSubkey">Source Sub key.</param>
        /// <param name="dstSubKey">destination sub key.</param>
        public void CopySubKey(string srcSubkey, string dstSubKey)
        {
            if (CheckHKey())
            {
                if (srcSubkey == null) throw new ArgumentNullException("The specified subkey is null.");
                if (dstSubKey == null) throw new ArgumentNullException("The specified subkey is null.");
                if (srcSubkey.Length >= 256) throw new ArgumentException(
                         "The length of the specified subkey is longer than the maximum length allowed (255 characters).");
                if (dstSubKey.Length >= 256) throw new ArgumentException(
                         "The length of the specified subkey is longer than the maximum length allowed (255 characters).");
                if (srcSubkey == dstSubKey) throw new ArgumentException("The length of the specified subkey is longer than the maximum length allowed (255 characters).");

                int iResult;
                uint handleSrc = 0;
                uint handleDst = 0;
                uint lpdwDisposition = 0;
                // The source must already exist; if it does not, the method throws
                // ExternalException before anything is written.
                iResult = RegOpenKeyEx(m_nHandle, srcSubkey, 0, 0, ref handleSrc);
                if (iResult != 0)
                    throw new ExternalException("An error occured retrieving the registry key");
                // The destination is opened if it exists and created if not; values it already
                // holds stay unless a source value of the same name overwrites them.
                iResult = RegOpenKeyEx(m_nHandle, dstSubKey, 0, 0, ref handleDst);
                if (iResult != 0)
                    RegCreateKeyEx(m_nHandle, dstSubKey, 0, null, 0, 0, IntPtr.Zero, ref handleDst, ref lpdwDisposition);

                // Copy value
                List<string> valueNames = new List<string>();
                // All value names are gathered into a list before any value data is read or
                // written.
                int i = 0;
                // Names go into a 256-character buffer; the length is reset before each call
                // because the native call replaces it with the length of the name it wrote.
                char[] valueBuf = new char[256];
                int valueLength = valueBuf.Length;
                iResult = RegEnumValue(handleSrc, i , valueBuf, ref valueLength, 0, 0, null, 0);
                while (iResult != m_nERROR_NO_MORE_ITEMS)
                {
                    valueNames.Add(new string(valueBuf, 0, valueLength));
                    i++;
                    valueLength = valueBuf.Length;
                    iResult = RegEnumValue(handleSrc, i, valueBuf, ref valueLength, 0, 0, null, 0);
                }
                

                KeyType type = 0;
                int dataLength = 0;
                // Each value is written with its original type code, so binary and multi-string
                // values keep their form; only values are copied, and subkeys of the source are
                // not enumerated.
                for (int j = 0; j < valueNames.Count; ++j)
                {
                    type = 0;
                    dataLength = 0;

                    iResult = RegQueryValueEx(handleSrc, valueNames[j], 0, ref type, null, ref dataLength);
                    // A result of 87 from the size query ends the method at this value, and the
                    // values after it are not copied.
                    if (iResult == 87)
                        return;

                    // The buffer is sized from the first query; the second call fills it and may
                    // update dataLength, which is then used as the write length.
                    byte[] data = new byte[dataLength];
                    RegQueryValueEx(handleSrc, valueNames[j], 0, ref type, data, ref dataLength);
               
                    iResult = RegSetValueEx(handleDst, valueNames[j], 0, type, data, dataLength);
                    if (iResult != 0) throw new ExternalException("Error writing to the RegistryKey");
                }

                // Both temporary handles are closed here; they are never wrapped in RegistryKey
                // objects.
                RegCloseKey(handleSrc);
                RegCloseKey(handleDst);

            }
            else
                throw new ObjectDisposedException("The RegistryKey on which this method is being invoked is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Deletes a subkey.
        /// </summary>
        /// <param name="subkey"></param>
        public void DeleteSubKey(string subkey)
        {
            // Throwing is on, so a failed delete raises ArgumentException.
            DeleteSubKey(subkey, true);
        }
        /// <summary>
        /// Deletes a subkey.
        /// </summary>
        /// <param name="subkey"></param>
        /// <param name="throwOnMissingSubKey">If true and subkey doesn't exist, an exception is thrown.</param>
        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            // Null and empty names are rejected before the handle check, so a closed key given an
            // empty name throws ArgumentNullException rather than ObjectDisposedException.
            if (subkey == null || subkey.Length == 0)
                throw new ArgumentNullException("The subkey is null");

            if (CheckHKey())
            {
                int iReturn = RegDeleteKey(m_nHandle, subkey);
                // Any non-zero native result counts as a missing subkey; when throwOnMissingSubKey
                // is false it is ignored.
                if (iReturn != 0)
                {
                    if (throwOnMissingSubKey)
                        throw new ArgumentException("The specified subkey is not a valid reference to a registry key");
                }
            }
            else
                throw new ObjectDisposedException("The RegistryKey on which this method is being invoked is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Deletes a subkey.
        /// </summary>
        /// <param name="subkey"></param>
        public void DeleteSubKeyTree(string subkey)
        {
            // Makes the same single native delete call as DeleteSubKey(subkey, true); no managed
            // code walks the child keys.
            DeleteSubKey(subkey, true);
        }
        /// <summary>
        /// Read sub registry key names.
        /// </summary>
        /// <returns>An array of names of subkeys.</returns>
        public string[] GetSubKeyNames()
        {
            if(CheckHKey())
            {          
                int iResult = 0;
                List<string> arrKeys = new List<string>();
                int i = 0;
                // The names go into a 256-character buffer; nLength is reset before each call
                // because the native call replaces it with the length of the name it wrote.
                char[] buf = new char[256];
                int nLength = buf.Length;
                iResult = RegEnumKeyEx(m_nHandle, i, buf, ref nLength, 0, null, 0, 0);
                while (iResult != m_nERROR_NO_MORE_ITEMS)
                {
                    arrKeys.Add(new string(buf,0,nLength));
                    i++;
                    nLength = buf.Length;
                    iResult = RegEnumKeyEx(m_nHandle, i, buf, ref nLength, 0, null, 0, 0);
                }
                // Sorted with the default string comparer, so names come back in sorted order
                // rather than the registry's enumeration order.
                arrKeys.Sort();
                return arrKeys.ToArray();
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Gets number of subkeys in current registry key.
        /// </summary>
        public int SubKeyCount
        {
            get
            {
                if (CheckHKey())
                {
                    int iSubKeyCount;
                    int iMaxSubKeyLength;
                    int iMaxClassLenSubkey;
                    int iValueCount;
                    int iMaxValueNameLen;
                    int iMaxValueLen;
                    int iClassNameLength;
                    // RegQueryInfoKey fills several counts and lengths through its out slots; only
                    // the subkey count is returned.
                    char[] className = new char[256];
                    iClassNameLength = className.Length;
                    int iResult = RegQueryInfoKey(m_nHandle, className, ref iClassNameLength, 0, out iSubKeyCount, out iMaxSubKeyLength, out iMaxClassLenSubkey, out iValueCount, out iMaxValueNameLen, out iMaxValueLen, 0, 0);
                    if (iResult == 0)
                        return iSubKeyCount;
                    else
                        throw new ExternalException("Error retrieving registry properties");
                }
                else
                    throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");

            }
        }
        #endregion


        #region Access values
        /// <summary>
        /// Return value from current key
        /// </summary>
        /// <param name="name">Name of value to read in current key</param>
        /// <returns>Value from current key</returns>
        public object GetValue(string name)
        {
            // Returns null when the value is absent or its type is not one of the handled KeyType
            // codes.
            return GetValue(name, null);
        }
        /// <summary>
        /// Get value from current key and return default value if not previously stored.
        /// </summary>
        /// <param name="name">Name of value to read in current key.</param>
        /// <param name="defaultValue">Default value to return if value is nonexist.</param>
        /// <returns>Value from current key or default if nonexist.</returns>
        public object GetValue(string name, object defaultValue)
        {
            if (CheckHKey())
            {
                KeyType keytype = 0;
                byte[] data;
                int dataLength = 0;

                // With a null buffer the call only reports the type and byte size; a result of 87
                // is taken to mean the value is absent, and defaultValue is returned.
                int iResult = RegQueryValueEx(m_nHandle, name, 0, ref keytype, null, ref dataLength);
                if (iResult == 87)
                    return defaultValue;

                data = new byte[dataLength];
                // Reads the data into a buffer of exactly the size reported by the first call.
                iResult = RegQueryValueEx(m_nHandle, name, 0, ref keytype, data, ref dataLength);

                switch (keytype)
                {
                    case KeyType.Binary:
                        return (data);
                    case KeyType.DWord:
                        // DWORD data always comes back as uint, even when it was written from an
                        // int, so -1 written by SetValue reads back as 4294967295.
                        return BitConverter.ToUInt32(data, 0);
                    case KeyType.String:
                    case KeyType.ExpandString:
                        // String data is UTF-16 and trailing NULs are trimmed, so "ab" stored as 6
                        // bytes comes back as "ab".
                        return Encoding.Unicode.GetString(data, 0, dataLength).TrimEnd(new char[] { '\0' });
                    case KeyType.MultiString:
                        // Trailing terminators are trimmed before the split, e.g. stored
                        // "a\0b\0\0" becomes "a\0b" and then the array {"a","b"}.
                        string strTemp = Encoding.Unicode.GetString(data, 0, dataLength).TrimEnd(new char[] { '\0' });
                        return strTemp.Split(new char[] { '\0' });
                    default:
                        return defaultValue;
                }
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }

        /// <summary>
        /// An overload of object.GetType(), not a replacement for it. It reads the value the same
        /// two-step way as GetValue and returns "Binary", "DWORD", "String" (also for expand
        /// strings) or "MultiString". It returns an empty string when the value is absent or of
        /// another type.
        /// </summary>
        public string GetType(string name)
        {
            if (CheckHKey())
            {
                KeyType keytype = 0;
                byte[] data;
                int dataLength = 0;

                int iResult = RegQueryValueEx(m_nHandle, name, 0, ref keytype, null, ref dataLength);
                if (iResult == 87)
                    return "";

                data = new byte[dataLength];
                iResult = RegQueryValueEx(m_nHandle, name, 0, ref keytype, data, ref dataLength);

                switch (keytype)
                {
                    case KeyType.Binary:
                        return ("Binary");
                    case KeyType.DWord:
                        return ("DWORD");
                    case KeyType.String:
                    case KeyType.ExpandString:
                        return ("String");
                    case KeyType.MultiString:
                        string strTemp = Encoding.Unicode.GetString(data, 0, dataLength).TrimEnd(new char[] { '\0' });
                        strTemp.TrimEnd(new char[] { '\0' });
                        return ("MultiString");
                    default:
                        return "";
                }
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }

        /// <summary>
        /// Gets a directory path of the controller.
        /// </summary>
        /// <param name="valueName">" - Shared - Shared Dir path\r\n" - System - System Dir path"</param>
        /// <returns></returns>
        public string GetDirKeyValue(string valueName)
        {
            // Opens a fixed key under Registry.LocalMachine instead of using this instance's
            // handle, so the result does not depend on the key it is called on, and the method
            // does not check whether this key is closed.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Calleno\OpenCNC\Dirs", true);

            // A missing key, a name other than those listed below, or a value that is not a string
            // all give "Unknown".
            if (registryKey == null)
                return "Unknown";

            try
            {
            // Only "Shared" and "System" are accepted.
            switch (valueName)
            {
                case "Shared":
                case "System":
                    {
                        if (registryKey.GetType(valueName) != "String")
                            return "Unknown";
                        break;
                    }
                default:
                    return "Unknown"; ;
            }
            // The type check above means GetValue returns a string here.
            return registryKey.GetValue(valueName).ToString();
            }
            finally
            {
                // The key opened by this method is closed on every path once the open has
                // succeeded.
                registryKey.Close();
            }
        }


        /// <summary>
        /// 取得CNC
        /// </summary>
        /// <param name="valueName">
        /// 
        /// -  ProductVersion
        /// -  KernelVersion
        /// -  MachineType
        /// -  MachineModule
        /// -  SerialNo
        /// -  UseTimeUntil
        /// -  CncOption
        /// -  MakerID
        /// </param>
        /// <returns></returns>
        public string GetCNCKeyValue(string valueName)
        {
            // Like GetDirKeyValue, this reads a fixed key under Registry.LocalMachine and ignores
            // this instance's handle.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Calleno\OpenCNC\CNC"
                , true);

            if (registryKey == null)
                return "Unknown";

            try
            {
            switch (valueName)
            {
                case "KernelVersion":
                    {
                        // KernelVersion must be a DWORD; GetValue then returns a uint, so ToString
                        // gives decimal text, e.g. 0x00010002 becomes "65538".
                        if (registryKey.GetType(valueName) != "DWORD")
                            return "Unknown";
                        break;
                    }
                case "ProductVersion":
                case "MachineType":
                case "MachineModule":
                case "SerialNo":
                case "UseTimeUntil":
                case "CncOption":
                case "MakerID":
                    {
                        // Each of these names must be a string value.
                        if (registryKey.GetType(valueName) != "String")
                            return "Unknown";
                        break;
                    }
                default:
                    return "Unknown"; ;
            }
            return registryKey.GetValue(valueName).ToString();
            }
            finally
            {
                registryKey.Close();
            }
        }


        /// <summary>
        /// Set value in current key.
        /// </summary>
        /// <param name="name">Name of value to set in current key.</param>
        /// <param name="value">Value to write.</param>
        public void SetValue(string name, object value)
        {
            // The writable check runs before the handle check, so a closed read-only key throws
            // UnauthorizedAccessException.
            if (m_bWritable == false) throw new UnauthorizedAccessException("Cannot set value on RegistryKey which was opened as ReadOnly");

            if (CheckHKey())
            {
                KeyType keytype = 0;
                byte[] data;
                // The type is picked by the runtime type's full name, so only these exact types
                // match; a null value throws NullReferenceException here, and types such as long
                // or short go to the default branch.
                switch (value.GetType().ToString())
                {
                    case "System.String":
                        keytype = KeyType.String;
                        // A NUL terminator is appended, so "ab" becomes 6 bytes.
                        data = Encoding.Unicode.GetBytes((string)value + '\0');
                        break;
                    case "System.String[]":
                        // Each string is followed by a NUL and one extra NUL ends the list:
                        // {"a","b"} becomes "a\0b\0\0", which is 10 bytes.
                        StringBuilder strBuilder = new StringBuilder();
                        foreach (string str in (string[])value)
                            strBuilder.Append(str + '\0');
                        strBuilder.Append('\0');
                        keytype = KeyType.MultiString;
                        data = Encoding.Unicode.GetBytes(strBuilder.ToString());
                        break;
                    case "System.Byte[]":
                        keytype = KeyType.Binary;
                        data = (byte[])value;
                        break;
                    case "System.Int32":
                        keytype = KeyType.DWord;
                        // Signed and unsigned ints are both stored as 4-byte DWORDs, and GetValue
                        // returns either one as uint.
                        data = BitConverter.GetBytes((int)value);
                        break;
                    case "System.UInt32":
                        keytype = KeyType.DWord;
                        data = BitConverter.GetBytes((uint)value);
                        break;
                    default:
                        throw new ArgumentException("value is not a supported type");
                }
                int dataLength = data.Length;
                int iResult = RegSetValueEx(m_nHandle, name, 0, keytype, data, dataLength);
                if (iResult != 0) throw new ExternalException("Error writing to the RegistryKey");
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }


        /// <summary>
        /// Delete value from current key
        /// </summary>
        /// <param name="name"></param>
        public void DeleteValue(string name)
        {
            DeleteValue(name, true);
        }
        /// <summary>
        /// Delete value from current key.
        /// </summary>
        /// <param name="name">Name of value to delete from current key.</param>
        /// <param name="throwOnMissingValue">If true and value doesn't exist, an exception is thrown.</param>
        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            // As in SetValue, the read-only check runs before the handle check.
            if (m_bWritable == false) throw new UnauthorizedAccessException("Cannot delete a value from a RegistryKey opened as ReadOnly.");

            if (CheckHKey())
            {
                if (name == null) throw new ArgumentException("name is null");
                int iResult = RegDeleteValue(m_nHandle, name);
                // Only a result of 87 is treated as a missing value, and it throws only when
                // throwOnMissingValue is true.
                if (iResult == 87)
                {
                    if (throwOnMissingValue)
                        throw new ArgumentException("name is not a valid reference to a value (and throwOnMissingValue is true) or name is null");
                }
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Read value name in current key.
        /// </summary>
        /// <returns>An array of value names in current key.</returns>
        public string[] GetValueNames()
        {
            if (CheckHKey())
            {
                int iResult = 0;
                List<string> arrValues = new List<string>();
                int i = 0;
                // Uses the same 256-character buffer and length reset as GetSubKeyNames, and the
                // result is sorted in the same way.
                char[] buf = new char[256];
                int nLength = buf.Length;
                iResult = RegEnumValue(m_nHandle, i, buf, ref nLength, 0, 0, null, 0);
                while (iResult != m_nERROR_NO_MORE_ITEMS)
                {
                    arrValues.Add(new string(buf, 0, nLength));
                    i++;
                    nLength = buf.Length;
                    iResult = RegEnumValue(m_nHandle, i, buf, ref nLength, 0, 0, null, 0);
                }
                arrValues.Sort();
                return arrValues.ToArray();
            }
            else
                throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
        }
        /// <summary>
        /// Retrieve count of values in current key.
        /// </summary>
        public int ValueCount
        {
            get
            {
                if (CheckHKey())
                {
                    int iSubKeyCount;
                    int iMaxSubKeyLength;
                    int iMaxClassLenSubkey;
                    int iValueCount;
                    int iMaxValueNameLen;
                    int iMaxValueLen;
                    int iClassNameLength;
                    char[] className = new char[256];
                    iClassNameLength = className.Length;

                    // Same call as in SubKeyCount, but here only the value count is returned.
                    int iResult = RegQueryInfoKey(m_nHandle, className, ref iClassNameLength, 0, out iSubKeyCount, out iMaxSubKeyLength, out iMaxClassLenSubkey, out iValueCount, out iMaxValueNameLen, out iMaxValueLen, 0, 0);
                    if (iResult == 0)
                        return iValueCount;
                    else
                        throw new ExternalException("Error retrieving registry properties");
                }
                else
                    throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");

            }
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Closes (releases) the RegistryKey. Implemented to support IDisposable for 'using' blocks
        /// </summary>
        public void Dispose()
        {
            // Close leaves root keys open, so disposing a root key has no effect.
            this.Close();
        }
        #endregion

        private bool CheckHKey()
        {
            // A key counts as closed only when its handle is zero; the native side is never asked
            // whether the handle is still valid.
            if (m_nHandle == 0)
                return false;
            else
                return true;
        }
    }
}
