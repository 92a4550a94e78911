using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using SYMERIX.OpenInstaller.Packing;
using SYMERIX.OpenInstaller.Utility;
using SYMERIX.OpenInstaller.XmlConfiguration;
using OpenNETCF.Win32;

namespace SYMERIX.OpenInstaller
{
    /// <summary>
    /// Wraps a Packer and re-raises its per-file start event from this object, so subscribers
    /// receive the Installer as sender.
    /// </summary>
    class Installer
    {
        private Packer _packer;

        public delegate void FileEventHandler(object sender, FileEventArgs e);
        public event FileEventHandler InstallOneFileStart;

        public Installer()
        {
            _packer = new Packer();
            // Subscribing here means every file unpacked through any method below is reported
            // through InstallOneFileStart.
            _packer.UnpactFileStart += new Packer.FileEventHandler(_packer_UnpactOneFileStart);

            InstallOneFileStart = null;
        }

        /// <summary> Execute a batch file </summary>
        /// <param name="filename"> Batch filename. </param>
        public void ExecuteBatch(string filename)
        {
        }

        /// <summary> Installing a list of directories </summary>
        /// <param name="package"> Package filename. </param>
        /// <param name="directories"> XmlDirectory array, contains directories which are to be installed. </param>
        public void InstallDirectories(string package, XmlDirectory[] directories)
        {
            // A null directory list is a no-op here, whereas InstallFiles throws on a null list.
            if (directories != null)
            {
                foreach (XmlDirectory one in directories)
                {
                    _packer.UnpackingDirectory(package, one.Source, one.Destination, one.Recursive);
                }
            }
        }

        /// <summary> Installing a list of files. </summary>
        /// <param name="package"> Package filename. </param>
        /// <param name="files"> XmlFile array, contains files which are to be installed. </param>
        public void InstallFiles(string package, XmlFile[] files)
        {
            if (files == null)
            {
                throw new ArgumentNullException();
            }

            foreach (XmlFile one in files)
            {
                // An existing destination is kept only for NotReplaceIt entries; every other entry
                // is unpacked.
                if( !((one.Right == EFileRight.NotReplaceIt) && File.Exists(one.Destination)) )
                {
                    _packer.Unpacking(package, one.Source, one.Destination);
                }
            }
        }

        /// <summary> Handle Windows registry  </summary>
        /// <param name="registry"> XmlWindowsRegistry, which is operate window registry </param>
        public void HandleWindowsRegistry(XmlWindowsRegistry registry)
        {
            // RegValue
            XmlRegValue[] regValues = (XmlRegValue[])registry.GetContent(EXmlWindowsRegistryContent.RegValue);
            // Only RegValue content is processed; a null result means there is nothing to apply.
            if (regValues != null)
            {
                foreach (XmlRegValue one in regValues)
                {
                    HandleOneWindowsRegistryValue(one);
                }
            }
        }

        /// <summary> Restore AutoRun of the installer </summary>
        /// <param name="setting"> RunSetting, AutoRun setting to be restoring </param>
        public void RestoreAutoRun(RunSetting setting)
        {
            AutoRunSetting autorun;
            try
            {
                autorun = new AutoRunSetting();
            }
            catch  (Exception e)
            {
                // A RegistryException while reading autorun settings leaves autorun untouched; any
                // other exception propagates.
                if(e is RegistryException)
                {
                    return;
                }
                throw e;
            }

            // Entries are matched by this assembly's name, and only the first match is updated;
            // null means no entry, so nothing changes.
            int[] indexOfRegs = autorun.Find(Assembly.GetExecutingAssembly().GetName().Name);

            if (indexOfRegs != null)
            {
                autorun.Set(indexOfRegs[0], setting);
            }
        }

        /// <summary> Launch the application </summary>
        /// <param name="Cmd"> RunSetting, processes to be launched </param>
        public void LaunchApplication(RunSetting Cmd)
        {
            int i; 
            // Every process but the last runs in turn, each waiting for the previous to exit.
            // strProcArgs is indexed in parallel, so it needs at least as many entries as
            // strProcess.
            for(i=0; i < Cmd.strProcess.Count - 1; i++)  // first wait
            {
                try
                {
                    Process.Start( Cmd.strProcess[i], Cmd.strProcArgs[i] ).WaitForExit();
                }
                catch( Exception )
                {
                    // Any start failure replaces the original exception with this generic one, and
                    // the remaining processes are not started.
                    throw new Exception( "Cannot Create Process" );
                }
            }

            // The last process is started without waiting, so the installer can finish while it
            // runs. With one entry, the loop is skipped and only this start happens.
            int lastProcess = Cmd.strProcess.Count - 1; // last notwait
            try
            {
                Process.Start( Cmd.strProcess[lastProcess], Cmd.strProcArgs[lastProcess] );
            }
            catch( Exception )
            {
                throw new Exception( "Cannot Create Process" );
            }
        }
        
        #region "Static Functions"

        /// <summary> Get total file size of a package. </summary>
        /// <param name="package"> string, a full name of a package. </param>
        /// <returns> long, file's size </returns>
        public long GetTotalFileSize(string package)
        {
            return _packer.GetTotalFileSize(package);
        }

        [DllImport("coredll", EntryPoint = "CreateProcess", SetLastError = true)]
        private static extern int CreateProcessCE(
              string pszImageName,    // Application name
              string pszCmdLine,      // Process args
              IntPtr psaProcess,      // Process attribute
              IntPtr psaThread,       // Thread attribute
              int fInheritHandles,    // Inheritance flag
              int fdwCreate,          // Creation flags
              IntPtr pvEnvironment,   // New environment
              IntPtr pszCurDir,       // Current directory
              IntPtr psiStartInfo,    // Startup info
              PROCESS_INFORMATION pi); // Process information
        
        private sealed class PROCESS_INFORMATION
        {
            public IntPtr hProcess = IntPtr.Zero;  // Process handle
            public IntPtr hThread = IntPtr.Zero;   // Thread handle
            public Int32 dwProcessID = 0;   // Process ID
            public Int32 dwThreadID = 0;    // Thread ID
        }

        #endregion

        #region "Private Functions"

        /// <summary> Handles Windows registry value </summary>
        /// <param name="xmlreg"> XmlRegValue, which describes registry </param>
        private void HandleOneWindowsRegistryValue(XmlRegValue xmlreg)
        {
            // Unknown actions are ignored.
            switch (xmlreg.Action)
            {
                case ERegValueAction.SetValue:
                    SetWindowsRegistryValue(xmlreg.Key, xmlreg.SubKey, xmlreg.Name, xmlreg.Type, xmlreg.Value);
                    break;

                case ERegValueAction.DelValue:
                    DeleteWindowsRegistryValue(xmlreg.Key, xmlreg.SubKey, xmlreg.Name);
                    break;

                case ERegValueAction.DelKey:
                    DeleteWindowsRegistryKey(xmlreg.Key, xmlreg.SubKey);
                    break;

                default:
                    break;
            }
        }

        /// <summary> Set Windows registry value. </summary>
        /// <param name="root"> ERegRootKeys, defined Registry root keys. </param>
        /// <param name="path"> string, registry subkey name. </param>
        /// <param name="name"> string, name of which is to be set. </param>
        /// <param name="type"> ERegValueType, the type of value of which is record in registry. </param>
        /// <param name="setting"> string, a value. </param>
        private void SetWindowsRegistryValue(ERegRootKeys root, string path, string name, ERegValueType type, string setting)
        {
            RegistryKey regKey = null;
            try
            {
                // Opening with create means a missing subkey is created before the value is
                // written.
                regKey = OpenRegistryKey(root, path, true);
                if (regKey != null)
                {
                    object value = ConvertRegistryValue(type, setting);
                    // A value that fails to convert is null, and nothing is written.
                    if (value != null)
                    {
                        regKey.SetValue(name, value);
                    }
                }
            }
            catch
            {/* Do nothing */}
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        /// <summary> Delete windows registry </summary>
        /// <param name="root"> ERegRootKeys, defined Registry root keys. </param>
        /// <param name="path"> string, registry subkey name. </param>
        /// <param name="name"> string, name of which is to be Deleted. </param>
        private void DeleteWindowsRegistryValue(ERegRootKeys root, string path, string name)
        {
            RegistryKey regKey = null;
            try
            {
                // With create set, a missing subkey is created empty before the delete is
                // attempted.
                regKey = OpenRegistryKey(root, path, true);
                if (regKey != null)
                {
                    regKey.DeleteValue(name);
                }
            }
            catch
            {/* Do nothing */}
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        /// <summary> Delete windows registry key, sub keys are included </summary>
        /// <param name="root"> ERegRootKeys, defined Registry root keys. </param>
        /// <param name="path"> string, registry subkey name. </param>
        private void DeleteWindowsRegistryKey(ERegRootKeys root, string path)
        {
            RegistryKey regKey = null;
            try
            {
                // The root itself is opened so that DeleteSubKeyTree removes path along with all
                // of its subkeys.
                regKey = OpenRegistryKey(root, null, true);
                if (regKey != null)
                {
                    regKey.DeleteSubKeyTree(path);
                }
            }
            catch
            {/* Do nothing */}
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        /// <summary> Open a Registry key </summary>
        /// <param name="root"> ERegRootKeys, defined Registry root keys. </param>
        /// <param name="path"> string, registry subkey name. </param>
        /// <param name="isCreateIt"> it is true if there is no path </param>
        private RegistryKey OpenRegistryKey(ERegRootKeys root, string path, bool isCreateIt)
        {
            RegistryKey retKey = null;
            switch (root)
            {
                case ERegRootKeys.HKEY_CLASSES_ROOT:
                    retKey = Registry.ClassesRoot;
                    break;

                case ERegRootKeys.HKEY_CURRENT_USER:
                    retKey = Registry.CurrentUser;
                    break;

                case ERegRootKeys.HKEY_LOCAL_MACHINE:
                    retKey = Registry.LocalMachine;
                    break;

                case ERegRootKeys.HKEY_USERS:
                    retKey = Registry.Users;
                    break;

                default:
                    break;
            }

            if (retKey != null)
            {
                // A null path returns the root key itself rather than a subkey.
                if (path == null)
                {
                    return retKey;
                }
                // The subkey is opened writable. Without isCreateIt, a missing subkey returns
                // null.
                RegistryKey ret = retKey.OpenSubKey(path, true);
                if (isCreateIt && ret == null)
                {
                    ret = retKey.CreateSubKey(path);
                }
                return ret;
            }
            // A root not in the switch yields null, and callers then do nothing.
            return null;
        }

        /// <summary> Convert value be to storage at registry to build in value type </summary>
        /// <param name="type"> ERegValueType, the type of value of which is record in registry. </param>
        /// <param name="setting"> string, value which is record in registry. </param>
        private object ConvertRegistryValue(ERegValueType type, string setting)
        {
            object ret = null;
            try
            {
                switch (type)
                {
                    case ERegValueType.Binary:
                        {
                            // Binary text is space-separated hex bytes, e.g. "0A FF 10" becomes
                            // {0x0A, 0xFF, 0x10}. A token above FF or an empty token from doubled
                            // spaces throws, making the whole value null.
                            string[] strs = setting.Split(' ');
                            if (strs != null)
                            {
                                byte[] vals = new byte[strs.Length];
                                for (int i = 0; i < strs.Length; i++)
                                {
                                    vals[i] = Convert.ToByte(strs[i], 16);
                                }
                                ret = vals;
                            }
                        }
                        break;

                    case ERegValueType.DWORD:
                        // Decimal text up to 4294967295. A negative or larger number throws,
                        // giving null. A null setting converts to 0, so 0 is written.
                        ret = Convert.ToUInt32(setting);
                        break;

                    case ERegValueType.String:
                        // A null setting stays null, so nothing is written.
                        ret = setting;
                        break;
                    default:
                        break;
                }
            }
            catch
            {/* Do nothing */}
            return ret;
        }

        #endregion

        #region "Events"

        private void _packer_UnpactOneFileStart(object sender, FileEventArgs e)
        {
            if (InstallOneFileStart != null)
            {
                InstallOneFileStart(this, e);
            }

        }

        #endregion
    }
}
