/*
 * Wraps one installation package file. It reads the package header with PackageInfo, verifies the
 * CRC signature and checks that the package suits this machine's CPU, OS version, machine type and
 * model. It can extract the installer executable, or extract an external checker and run it. The
 * CRC result is stored by the isCRCReady getter and gates both UnzipOpenInstaller and
 * RunExtChecker, so that property must be read before either extraction.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using SYMERIX.OpenInstaller;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
    public class Package
    {
        /// <summary>
        /// Relative paths. If extracting to the relative .new path fails, UnzipOpenInstaller
        /// retries with a rooted form of it, then renames .new over .exe.
        /// </summary>
        const string m_szOIexe = @"DiskC\Shared\Dotnet\OpenInstaller.exe";
        const string m_szOInew = @"DiskC\Shared\Dotnet\OpenInstaller.new";

        public string szPkgFullPath { get { return m_szPkgFile; } }
        public string SysName { get { return m_pkgInfo.Name; } }
        public string Version { get { return m_pkgInfo.Version; } }
        public bool isCRCReady
        {
            get
            {
                // The signature check runs whenever m_bCheckCRC is false. A check that throws
                // leaves m_bCRCReady at its previous value, which starts as false.
                if (!m_bCheckCRC)
                {
                    try
                    {
                        m_bCRCReady = PackageInfo.CheckCrc32Signature(m_szPkgFile);
                    }
                    catch
                    {

                    }
                }
                return m_bCRCReady;
            }
        }
        
        public Package(string szPkgFile)
        {
            // For a missing file, or when PackageInfo throws, m_pkgInfo stays null, and the
            // methods that read it will throw.
            if (File.Exists(szPkgFile))
            {
                m_szPkgFile = szPkgFile;
                try
                {
                    m_pkgInfo = new PackageInfo(szPkgFile, false);
                }
                catch (Exception)
                {
                }
            }
        }
        
        public Err ReadAndCheckInfo()
        {
            // Checks apply only to packages whose upper-cased name contains the product marker;
            // any other package passes. They run in the order CPU, OS version, machine type,
            // model, and the first failure decides the result.
            if (m_pkgInfo.Name.ToUpper().IndexOf("CALLENO CNC") >= 0)
            {
                if (!CheckCPU())
                {
                    return Err.IncorrectCPU;
                }
                if (!CheckCEVersion())
                {
                    return Err.IncorrectWindowsVER;
                }
                if (!CheckMachineType())
                {
                    return Err.IncorrectProduct;
                }
                if (!CheckMachineModel())
                {
                    return Err.IncorrectMachineModel;
                }
            }
            return Err.Success;
        }
        public Err ReadAndCheckCPU()
        {
            if (m_pkgInfo.Name.ToUpper().IndexOf("CALLENO CNC") >= 0)
            {
                if (!CheckCPU())
                {
                    return Err.IncorrectCPU;
                }
            }
            return Err.Success;
        }
        public bool UnzipOpenInstaller()
        {
            // m_bCRCReady is set only by the isCRCReady getter, so without an earlier successful
            // read this returns false.
            if (!m_bCRCReady)
            {
                return false;
            }
            ZipFunc.EStatus nResult = ZipFunc.UnzipOneFile(m_szPkgFile, m_szOInew);
            if (nResult != ZipFunc.EStatus.None)
            {
                nResult = ZipFunc.UnzipOneFile(m_szPkgFile, @"\DiskC\Shared\Dotnet\OpenInstaller.new");
                if (nResult != ZipFunc.EStatus.None)
                {
                    return false;
                }
            }            
            // The rename runs only after a successful extraction, so a failed unzip leaves the
            // existing executable untouched by this method.
            Disk.File.SafeRename(m_szOInew, m_szOIexe);
            return true;
        }
        public Checker.Err RunExtChecker(ref int nExitCode, ref string szErrMsg)
        {
            if (!m_bCRCReady)
            {
                return Checker.Err.UnzipFail;
            }
            // Update runs both before and after extraction. An EOF result counts as success
            // without running the checker; any other status except None is UnzipFail.
            m_checker.Update();
            ZipFunc.EStatus nResult = UnzipChecker();
            if(nResult == ZipFunc.EStatus.EOF)
            {
                return Checker.Err.Success;
            }
            if (nResult != ZipFunc.EStatus.None)
            {
                return Checker.Err.UnzipFail;
            }
            m_checker.Update();

            nExitCode = m_checker.Execute();
            // Only a positive exit code is an error; zero and negative codes count as success, and
            // the checker's message is copied out only on error.
            if (nExitCode > 0)
            {
                szErrMsg = m_checker.ErrorMessage;
                return Checker.Err.Unknow;
            }
            return Checker.Err.Success;
        }
        
        bool CheckCPU()
        {
            if (m_pkgInfo.CPU != null)
            {
                // A null CPU passes. An ARM package fails on x86, an X86 package fails on ARM, and
                // any other value passes.
                if (Str.Equ(m_pkgInfo.CPU, "ARM") && Platform.isX86)
                {
                    return false;
                }
                if (Str.Equ(m_pkgInfo.CPU, "X86") && Platform.isARM)
                {
                    return false;
                }
            }
            return true;
        }
        bool CheckMachineType()
        {
            if (m_pkgInfo.Version != null)
            {
                // The package's Version string must contain the machine type, checked as a
                // case-insensitive substring search: Version ABC-XYZ passes on machine xyz. An
                // empty machine string always passes, because IndexOf of an empty string returns
                // 0.
                string szCurrMachine = Calleno.OpenCNC.Cnc.OptionProtect.Machine.ToUpper();
                string szPkgMachine = m_pkgInfo.Version.ToUpper();
                if (szPkgMachine.IndexOf(szCurrMachine) < 0)
                {
                    return false;
                }
            }
            return true;
        }
        bool CheckCEVersion()
        {
            if (m_pkgInfo.Platform != null)
            {
                // Builds the expected tag from the running OS version and looks for it in the
                // upper-cased platform string.
                string szWinCE = "WINDOWSCE_" + WinOS.Ver.ToString();
                string szPkgWinCE = m_pkgInfo.Platform.ToUpper();
                if (szPkgWinCE.IndexOf(szWinCE) < 0)
                {
                    return false;
                }
            }
            return true;
        }
        bool CheckMachineModel()
        {
            if (m_pkgInfo.Model != null)
            {
                string szCurrModel = Machine.CncModel;
                string szPkgModel = m_pkgInfo.Model;
                return isMatchModel(szCurrModel, szPkgModel);
            }
            return true;
        }

        ZipFunc.EStatus UnzipChecker()
        {
            return ZipFunc.UnzipOneFile(m_szPkgFile, m_checker.NewName);
        }
        bool isMatchModel(string szModel, string szMatchRule)
        {   
            // Only the end is anchored: rule M(5|6) becomes M(5|6)$, which matches M5 and XM6 but
            // not M55. The match is case-sensitive, and an invalid rule makes the Regex
            // constructor throw.
            szMatchRule += "$";
            Regex matchRegex = new Regex(szMatchRule);
            return matchRegex.IsMatch(szModel);
        }

        private string m_szPkgFile = "";        
        private PackageInfo m_pkgInfo;

        private Checker m_checker = new Checker();        
        private bool m_bCRCReady;
        private bool m_bCheckCRC;

        public enum Err
        {
            Success = 0,
            IncorrectCPU,
            IncorrectProduct,
            IncorrectWindowsVER,
            IncorrectMachineModel
        }
    }//class Package
}
