/*
 * Installs a package or a system image on a Windows CE (coredll) system. ProcessOption parses the
 * package path and the programs to start, and StartInstall then installs and launches them. Files
 * whose names start with NK and whose extension contains BIN go to an external updater process
 * that is polled until it exits. Any other file is opened as a package: its platform is checked,
 * then directories, files, registry entries and auto-run settings are handled through Installer.
 * Either path first raises the storage share of memory and then sets it back to the value it read.
 * Three events tell listeners about progress, and the file sizes that Installer reports are summed
 * against the package total to give a percentage.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SYMERIX.OpenInstaller.Dipole;
using SYMERIX.OpenInstaller.Packing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SYMERIX.OpenInstaller.XmlConfiguration;

namespace SYMERIX.OpenInstaller
{
    /// <summary>
    /// Represents the installer for installing software packages.
    /// </summary>
    ///
    public class OpenInstaller
    {
        #region Event region
        /// <summary>
        /// Represents the method that will handle the LoadPackageCompleted
        /// event of a OpenInstaller instance.
        /// </summary>
        public delegate void LoadPackageCompletedEventHandler(object sender, LoadPackageCompletedEventArgs e);
        /// <summary>
        /// Represents the method that will handle the ProgressChanged event of a
        /// OpenInstaller instance.
        /// </summary>
        public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
        /// <summary>
        /// Represents the method that will handle the HandlingFileChanged event of a
        /// OpenInstaller instance.
        /// </summary>
        public delegate void HandlingFileChangedEventHandler(object sender, FileEventArgs e);

        /// <summary>
        /// Occurs when the install package is loaded.
        /// </summary>
        public event LoadPackageCompletedEventHandler LoadPackageCompleted;
        /// <summary>
        /// Occurs when the progress bar is updated.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Occurs when a file in the package is extracted. 
        /// </summary>
        public event HandlingFileChangedEventHandler HandlingFileChanged;
        #endregion

        /// <summary>
        /// Package path taken from the first command-line argument. It is used to pick the image
        /// path by file name and to open the package.
        /// </summary>
        private string _package;

        /// <summary>
        /// Built by ProcessOption, so ProcessOption must return true before StartInstall or
        /// StartApp is called. strProcess and strProcArgs are always added to in pairs, so index i
        /// of one belongs with index i of the other.
        /// </summary>
        private RunSetting _AutoRunSetting;

        /// <summary>
        /// Total byte size of the package's files, set before any file is installed. It is the
        /// denominator of the progress percentage.
        /// </summary>
        private long _totalSize;
        /// <summary>
        /// Running sum of the reported file sizes, clamped to _totalSize so progress never passes
        /// 100.
        /// </summary>
        private long _actualInstallSize;

        /// <summary>
        /// Initializes a new instance of the OpenInstaller class. 
        /// </summary>
        public OpenInstaller()
        {
            this.LoadPackageCompleted = null;
            this.HandlingFileChanged = null;
            this.ProgressChanged = null;

            // Both counters start at zero, and the progress ratio only has meaning once
            // InstallationProcedure sets _totalSize.
            this._totalSize = 0;
            this._actualInstallSize = 0;
        }
        /// <summary>
        /// Processes the command-line options.
        /// </summary>
        public bool ProcessOption(string[] args)
        {
            // With no arguments there is no package to install, so usage is printed and false
            // tells the caller not to go on.
            if (args == null || args.Length == 0)
            {
                Console.WriteLine("");
                Console.WriteLine("Need argument 1, 2");
                Console.WriteLine("");
                ShowHelp();
                return false;
            }

            // Only the first argument is checked for a help switch, so /? in a later position is
            // treated as an ordinary argument.
            switch (args[0])
            {
                case "/h":
                case "/H":
                case "/?":
                    ShowHelp();
                    return false;
            }

            // At least two arguments are needed: the package and one auto-run item or /p group.
            if (args.Length < 2)
            {
                Console.WriteLine("");
                Console.WriteLine("Need argument 2");
                Console.WriteLine("");
                ShowHelp();
                return false;
            }

            _package = args[0];

            _AutoRunSetting = new RunSetting();
            // Example: {pkg, app.exe, -x, /p, tool.exe, a} gives FileName app.exe with CommandLine
            // -x, then tool.exe with a. After the loop app.exe is appended, so strProcess ends as
            // [tool.exe, app.exe] and strProcArgs as [a, -x].
            for (int i = 1; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "/p":
                        // A trailing /p with nothing after it adds nothing.
                        if (i + 1 < args.Length)
                        {
                            i++;
                            _AutoRunSetting.strProcess.Add(args[i]);
                            if (i + 1 < args.Length && args[i + 1] != "/p")
                            {   
                                i++;
                                _AutoRunSetting.strProcArgs.Add(args[i]);
                            }
                            else
                                _AutoRunSetting.strProcArgs.Add("");
                        }
                        break;
                    default:
                        // Only a second argument that is not /p becomes FileName. Any later
                        // argument that is not /p and not consumed as arguments is skipped.
                        if( i == 1 )
                        {
                            _AutoRunSetting.FileName = args[1];
                            if (i + 1 < args.Length && args[i + 1] != "/p")
                                _AutoRunSetting.CommandLine = args[++i];
                            else
                                _AutoRunSetting.CommandLine = "";
                        }
                        break;
                }
            }
            // When FileName was set, the positional program is added after every /p program, so it
            // comes last in the launch lists.
            if( _AutoRunSetting.FileName != null )
            {
                _AutoRunSetting.strProcess.Add(_AutoRunSetting.FileName);
                _AutoRunSetting.strProcArgs.Add(_AutoRunSetting.CommandLine);
            }
            
            return true;
        }
        /// <summary>
        /// Start installing...
        /// </summary>
        public void StartInstall()
        {
            // The value DIPOLE in the positional program slot selects a mode in which a listening
            // service runs during the install and this method waits for it afterward.
            bool bDipoleMode = false;
            // for dipole, create dipole engine
            InstallerService svc = new InstallerService(this);
            // The service is started before installing so it listens for the whole install.
            if (_AutoRunSetting.FileName == "DIPOLE")
            {
                bDipoleMode = true;
                svc.StartupListenService();
            }
            //install file and reg
            InstallationProcedure();
            StartApp();
            if (bDipoleMode)
            {
                // Pumps window messages every 100 ms until the service reports it is finished,
                // which keeps the UI responsive while waiting.
                while (!svc.isFinish)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }

            }

            // Reached in both modes; in the normal mode LaunchApplication has already called Exit.
            Application.Exit();
        }
        /// <summary>
        /// Starts the installed application.
        /// </summary>
        public void StartApp()
        {
            // In DIPOLE mode no programs are launched here.
            if (_AutoRunSetting.FileName == "DIPOLE")
                return;

            LaunchApplication();
        }
        /// <summary>
        /// Start to check 
        /// </summary>
        /// <returns>true:file is exists, false:file is not exists</returns>
        public bool InstallFileExists()
        {
            // Only checks that a file exists at _package; its contents are not examined.
            if (File.Exists(_package))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Storage share read by ExtendRamdisk and written back by RestoreRamdisk. ExtendRamdisk
        /// must run first so this holds the value read from the system.
        /// </summary>
        int m_nOriginalRamdiskSize;
        /// <summary>
        /// Extend the ramdisk size to install a large software package.
        /// </summary>
        private void ExtendRamdisk()
        {
			int ram = 0;
			int pageSize = 0;

			// Reads the current storage share in pages, the RAM share, and the page size in bytes.
			// The storage value is kept for restoring.
			GetSystemMemoryDivision(ref m_nOriginalRamdiskSize, ref ram, ref pageSize);

			// The target is 5 MB expressed in pages. With a 4096-byte page that is 5242880 / 4096
			// = 1280 pages. The share is only raised, never lowered.
			if (m_nOriginalRamdiskSize < (5 * 1024 * 1024) / (int)pageSize)
			{
				try
				{
					// A failure to resize is ignored, and the install goes on with the current
					// size.
					SetSystemMemoryDivision((5 * 1024 * 1024) / (int)pageSize);
				}catch {}
				
			}
        }
        /// <summary>
        /// Restore the ramdisk size.
        /// </summary>
        private void RestoreRamdisk()
        {
            // Sets the share back to what ExtendRamdisk read, even when it was not changed.
            SetSystemMemoryDivision(m_nOriginalRamdiskSize);
        }
        /// <summary>
        /// Installation procedure
        /// This procedure =  Extend ramdisk size + unpack file + write windows registry + restore ramdisk size.
        /// </summary>
        private void InstallationProcedure()
        {
            // Raises storage first. Every explicit return below calls RestoreRamdisk before
            // leaving, and the normal end reaches the call at the bottom. A file name that starts
            // with NK and has an extension containing BIN (case-insensitive) takes the image path;
            // any other file is opened as a package.
            ExtendRamdisk();

            //Detect Image or Not
            if (Path.GetFileName(_package).ToUpper().IndexOf("NK") == 0 && 
                Path.GetExtension(_package).ToUpper().IndexOf("BIN") >= 0)
            {
                // ret holds the outcome: the updater's exit code, 1 when the process could not be
                // created, 2 on an exception, or 3 when the name does not split into three parts.
                // Only 0 counts as success.
                int ret = -1;
                // Example: NK_ABC_12.bin splits into NK, ABC and 12, so listeners get "ABC Image
                // update" as the name and 12 as the version.
                string[] cpbinName = Path.GetFileNameWithoutExtension(_package).Split('_');
                //Verificate CP1025 CP1062N...
                if (cpbinName.Length == 3)
                {
                    FireLoadPackageCompletedEvent( cpbinName[1] + " Image update", cpbinName[2]);
                    // The single image file is reported through the string overload, which passes
                    // this instance as sender, so it does not add to the size-based progress.
                    FireHandlingFileChangedEvent(_package);
                    FireProgressChangedEvent(0);
                    try
                    {
                        PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
                        // Runs the updater with "U" and the image path as its command line. A
                        // result of 1 is taken as success; anything else sets ret to 1.
                        int result = CreateProcessCE(
                            @"\DiskC\Shared\Dotnet\ImgUpdate.exe",
                            "U " + _package,
                            IntPtr.Zero,
                            IntPtr.Zero,
                            0,
                            0,
                            IntPtr.Zero,
                            IntPtr.Zero,
                            IntPtr.Zero,
                            pi);
                        if (1 == result)
                        {
                            int percent = 0;
                            // 0x102 is WAIT_TIMEOUT, so the loop runs while the updater is still
                            // going. Progress steps by 1 every 300 ms and holds at 99 until the
                            // updater ends; for example, a 45-second run gives 150 polls but shows
                            // 99.
                            while (WaitForSingleObject(pi.hProcess, 300) == 0x102)
                            {
                                if (percent < 99)
                                    percent++;

                                FireProgressChangedEvent(percent);
                            }
                            // The updater's exit code becomes ret.
                            GetExitCodeProcess(pi.hProcess, out ret);
                        }
                        else
                        {
                            ret = 1;
                        }
                    }
                    catch
                    {
                        ret = 2;
                    }
                    finally
                    {
                        // Progress is set to 100 whether the update worked or failed.
                        FireProgressChangedEvent(100);
                    }
                }
                else
                {
                    ret = 3;
                }

                // The message shows the code both as a number and as the text from
                // GetImgUpdateErrString.
                if (ret != 0)
                {
                    RestoreRamdisk();
                    MessageBox.Show("Image update error.\nErrcode = " + ret.ToString() + "\n" + GetImgUpdateErrString(ret));
                    return;
                }

            }//Load Package
            else
            {
                // Load the package information.
                PackageInfo packageInfo = null;
                try
                {
                    // Any exception while reading the package is reported as a corrupted package.
                    packageInfo = new PackageInfo(_package);
                }
                catch
                {
                    RestoreRamdisk();
                    MessageBox.Show("The installation package is corrupted.\nInstallation progress is aborted.");
                    return;
                }

                #region Package/platform 類型不符
                // Packages without a Platform value skip this check.
                if (packageInfo.Platform != null)
                {
                    string platform = null;
                    switch (Environment.OSVersion.Platform)
                    {
                        case PlatformID.WinCE:
                        case PlatformID.Unix: // this machine stands in for the CE device
                            // Builds a key from the OS major version. For example, major 6 gives
                            // WINDOWSCE_6 here and WINDOWS_6 for the Win32 cases; the package's
                            // Platform must contain it, ignoring case.
                            platform = "WINDOWSCE_" + Environment.OSVersion.Version.Major.ToString();
                            break;
                        case PlatformID.Win32S:
                        case PlatformID.Win32Windows:
                        case PlatformID.Win32NT:
                            platform = "WINDOWS_" + Environment.OSVersion.Version.Major.ToString();
                            break;
                        default:
                            platform = null;
                            break;
                    }
                    // With a platform ID outside the listed cases, platform stays null and ToUpper
                    // throws here, so only CE (Unix taken as CE) and Win32 systems get this check.
                    if (packageInfo.Platform.ToUpper().IndexOf(platform.ToUpper()) == -1)
                    {
                        // On a mismatch the package file is deleted so the rejected package does
                        // not stay on disk, and any error from the delete is ignored.
                        RestoreRamdisk();
                        MessageBox.Show("The platform of the installation package is inconsistent to the current system.\nInstallation progress is aborted.");
                        try
                        {
                            File.Delete(packageInfo.FileName);
                        }
                        catch
                        {
                        }
                        return;
                    }
                }
                #endregion

                #region Update Softkey page
                // For this one package name, the StdMMIRes folder under the directory in the
                // Shared registry value is deleted with its contents before the new files go in.
                if (packageInfo.Name == "Calleno Cnc")
                {
                    RegistryKey hmiInstallPathRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALLENO\OpenCNC\Dirs");
                    if (null != hmiInstallPathRegKey)
                    {
                        // A missing Shared value falls back to an empty string.
                        string hmiShared = ((string)hmiInstallPathRegKey.GetValue("Shared", "")).Trim();
                        if( Directory.Exists(hmiShared + @"\StdMMIRes") )
                            Directory.Delete(hmiShared + @"\StdMMIRes", true);
                    }
                }
                #endregion

                // Listeners get the name and version before extraction starts.
                FireLoadPackageCompletedEvent(packageInfo.Name, 
                    packageInfo.Version);

                // Install files and directories.
                Installer installer = new Installer();
                // Subscribed before any install call, so each file Installer reports with a sender
                // other than this instance adds its size to the progress.
                installer.InstallOneFileStart += new Installer.FileEventHandler(FireHandlingFileChangedEvent);

                // The total must be known before files are installed, because each file event
                // divides by it.
                _totalSize = installer.GetTotalFileSize(packageInfo.FileName);

                // With no Install section no directories or files are extracted, but the registry
                // and auto-run steps below still run.
                if (packageInfo.XmlConfiguration.Install != null)
                {
                    installer.InstallDirectories(packageInfo.FileName,(XmlDirectory[])packageInfo.XmlConfiguration.Install.GetContent(EXmlInstallContent.Directory));
                    installer.InstallFiles(packageInfo.FileName,(XmlFile[])packageInfo.XmlConfiguration.Install.GetContent(EXmlInstallContent.File));
                }
                // Handle Registries.
                installer.HandleWindowsRegistry(packageInfo.XmlConfiguration.WindowsRegistry);
                // Restore Auto-Run
                installer.RestoreAutoRun( _AutoRunSetting );

                // The package file is removed after the install. A delete failure is ignored, and
                // progress is still forced to 100.
                try
                {
                    File.Delete(packageInfo.FileName);
                }catch{}
                finally
                {
                    FireProgressChangedEvent(100);
                }
            }
            // The normal end of either path sets the storage share back to its original value.
            RestoreRamdisk();
        }

        /// <summary>
        ///  Get imgUpdate return message, only use under cp1025
        /// </summary>
        private string GetImgUpdateErrString(int errcode)
        {
            // Codes 1, 2 and 3 are the values InstallationProcedure sets itself. The other listed
            // values are compared with ret as the updater returned it, and anything unlisted gives
            // UNKNOWN_ERR.
            switch (errcode)
            {
                case 1:
                    return "ERR_CREATE_PROC";
                case 2:
                    return "ERR_EXCEPTION_IMG_UPDATE";
                case 3:
                    return "ERR_INVALID_CMD";
                case 0x01000001:
                    return "ERR_INVALID_HANDLE";
                case 0x10000004:
                    return "ERR_OPEN_FILE";
                case 0x10000005:
                    return "ERR_FILE_TYPE";
                case 0x10000006:
                    return "ERR_READ_FILE";
                case 0x10000007:
                    return "ERR_WRITE_FILE";
                case 0x10000008:
                    return "ERR_CHECKSUM_FAULT";
                case 0x10000009:
                    return "ERR_INVALID_TOC";
                case 0x1000000A:
                    return "ERR_CREATE_DEV";
                case 0x1000000B:
                    return "ERR_READ_DEV";
                case 0x1000000C:
                    return "ERR_WRITE_DEV";
                case 0x1000000D:
                    return "ERR_ERASE_DEV";
                case 0x1000000E:
                    return "ERR_GET_DEV_INFO";
                case 0x1000000F:
                    return "ERR_BOOTSECTION";
                case 0x10000010:
                    return "ERR_IMG_SIZE";
                case 0x10000020:
                    return "ERR_INVALID_CMD";
                case 0x10000030:
                    return "ERR_IMG_NOSUPPORT";
                default:
                    return "UNKNOWN_ERR";
            }
        }

        #region P/Invoke
        /// <summary>
        /// CreateProcess from coredll, bound under a different managed name. The caller treats a
        /// return of 1 as success and then reads the handle from pi.
        /// </summary>
        [DllImport("coredll", EntryPoint = "CreateProcess", SetLastError = true)]
        static extern int CreateProcessCE(string pszImageName,
                                      string pszCmdLine,
                                      IntPtr psaProcess,
                                      IntPtr psaThread,
                                      int fInheritHandles,
                                      int fdwCreate,
                                      IntPtr pvEnvironment,
                                      IntPtr pszCurDir,
                                      IntPtr psiStartInfo,
                                      PROCESS_INFORMATION pi);

        /// <summary>
        /// Fields are laid out in sequence to match the native structure. hProcess is the handle
        /// that is waited on and queried for the exit code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class PROCESS_INFORMATION
        {
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;
            public int dwProcessID = 0;
            public int dwThreadID = 0;
        }

        /// <summary>
        /// Returns 0x102 while the wait times out, and that value drives the polling loop.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool GetExitCodeProcess(IntPtr ProcessHandle, out int ExitCode);

        /// <summary>
        /// All three values come back through ref parameters: storage in pages, pageSize in bytes.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        static extern int GetSystemMemoryDivision(ref int storage, ref int ram, ref int pageSize);

        [DllImport("coredll", SetLastError = true)]
        static extern int SetSystemMemoryDivision(int pages);
        #endregion


        /// <summary>
        /// A helper method to run exe.
        /// </summary>
        private void LaunchApplication()
        {
            // Installer starts the programs listed in _AutoRunSetting, and then the whole
            // application exits.
            Installer installer = new Installer();
            installer.LaunchApplication(_AutoRunSetting);

            Application.Exit();
        }

        /// <summary>
        /// Fires the LoadPackageCompleteEvent.
        /// </summary>
        /// <param name="packageName">The name of the package.</param>
        /// <param name="packageVersion">The version of the package.</param>
        private void FireLoadPackageCompletedEvent(string packageName, string packageVersion)
        {
            // The null check skips raising the event when nobody is subscribed.
            if (this.LoadPackageCompleted != null)
                this.LoadPackageCompleted(this,new LoadPackageCompletedEventArgs(packageName,packageVersion));
        }
        /// <summary>
        /// Fires the ProgressChangedEvent.
        /// </summary>
        /// <param name="progress">The percentage of the progress.</param>
        private void FireProgressChangedEvent(int progress)
        {
            if (this.ProgressChanged != null)
                this.ProgressChanged(this,new ProgressChangedEventArgs(progress));
        }
        /// <summary>
        /// Fires the HandlingFileChangedEvent.
        /// </summary>
        /// <param name="sender">The object that reports the file.</param>
        /// <param name="e">The file that is being extracted.</param>
        private void FireHandlingFileChangedEvent(object sender, FileEventArgs e)
        {
            if (this.HandlingFileChanged != null)
                this.HandlingFileChanged(this, e);

            // Events whose sender is this instance (the string overload, size 0) are passed on but
            // not counted. Others add their size; for example, with _totalSize 2000, reports of
            // 500 and then 1000 give 25 and then 75 percent.
            if (sender.GetHashCode() != this.GetHashCode())
            {
                _actualInstallSize += e.FileSize;
                // Clamping keeps the percentage at 100 or below if the sizes add up past the
                // measured total.
                if (_actualInstallSize > _totalSize) _actualInstallSize = _totalSize;
                FireProgressChangedEvent(Convert.ToInt32((float)_actualInstallSize / (float)_totalSize * 100));
            }
        }
        /// <summary>
        /// Wraps a bare file name in FileEventArgs with size 0, with this instance as sender.
        /// </summary>
        private void FireHandlingFileChangedEvent(string filename)
        {
            FireHandlingFileChangedEvent(this, new FileEventArgs(filename,0));
        }
        
        /// <summary>
        /// Show how to use this app with arguments.
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("-----------------------------------------------------------");
            Console.WriteLine("OpenInstaller");
            Console.WriteLine("-----------------------------------------------------------");
            Console.WriteLine("");
            // The usage line matches ProcessOption: the package first, an optional auto-run
            // program with its arguments, then any number of /p groups.
            Console.WriteLine("Usage : OpenInstaller Package [AutoRunApplication] [/p App1 [ Args1 | \"Args1 Args2 ...\"]]");
            Console.WriteLine("");
            Console.WriteLine("Package : Package name with full path.");
            Console.WriteLine("AutoRunApplication : Auto run setting for HMI which will be restored to auto run setting.");
        }
    }
}
