/*
 * Reads the install header of a zip package and decides whether the package may be installed on
 * this controller, then extracts helper programs from it. The constructor checks the file's CRC
 * and extracts OpenInstallerConfigurationFile.xml to a temporary file. It copies the attributes of
 * the first Install element into m_pkgInfo, and every later check reads only that cached struct.
 * The ReadAndCheck methods compare those attributes with the running platform, registry or CNC
 * values and return the first mismatch as an Err. UnzipOpenInstaller and RunExtChecker both refuse
 * to run unless the CRC check passed at construction.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;
using ZipFunc = Calleno.MMICommon.Tools.ZipFunc;

namespace Calleno.MMICommon.Install_Backup
{
    public class Package
    {
        /// <summary>
        /// Result of the compatibility checks; Success is 0 and the failure codes follow in
        /// declaration order from 1.
        /// </summary>
        public enum Err
        {
            Success = 0,
            IncorrectCPU,
            IncorrectProduct,
            IncorrectWindowsVER,
            IncorrectMachineModel,
            IncorrectDriverType
        }
        /// <summary>
        /// These paths have no leading backslash; UnzipOpenInstaller adds one when renaming the
        /// extracted file.
        /// </summary>
        private const string m_szOIexe = "DiskC\\Shared\\Dotnet\\OpenInstaller.exe";
        private const string m_szOInew = "DiskC\\Shared\\Dotnet\\OpenInstaller.new";
        private const string m_szOIxml = "OpenInstallerConfigurationFile.xml";
        private string m_szPkgFile = "";
        /// <summary>
        /// Filled only by GetPackageXmlInfo. While it is unset every field is null, so the info
        /// checks below treat the package as unrestricted and SysName and Version return empty
        /// strings.
        /// </summary>
        private pkgInfo m_pkgInfo;
        private Checker m_checker = new Checker();
        /// <summary>
        /// Set once from the CRC check in UpdatePackageInfo and never changed afterwards; stays
        /// false when the file did not exist.
        /// </summary>
        private bool m_bCRCReady;

        public string szPkgFullPath
        {
            get { return m_szPkgFile; }
        }
        public string SysName
        {
            get
            { if (m_pkgInfo.szName != null) return m_pkgInfo.szName; return ""; }
        }
        public string Version
        {
            get
            { if (m_pkgInfo.szVersion != null) return m_pkgInfo.szVersion; return ""; }
        }
        public bool isCRCReady
        {
            get
            { return m_bCRCReady; }
        }
        public bool isFront
        {
            // Exact, case-sensitive comparison, so "True" or "TRUE" reads as false.
            get { return m_pkgInfo.szFront != null && m_pkgInfo.szFront.Equals("true"); }
        }
        /// <summary>
        /// Mirrors the attributes of the Install element; an attribute absent from the XML leaves
        /// its field null.
        /// </summary>
        public struct pkgInfo
        {
            public string szName;
            public string szCPU;
            public string szVersion;
            public string szPlatform;
            public string szModel;
            public string szFront;
        }
        /// <summary>
        /// A missing file leaves the path empty and all info null. Any exception while reading the
        /// package is swallowed, so the object is always constructed and callers learn of problems
        /// only through the check results and isCRCReady.
        /// </summary>
        public Package(string szPkgFile)
        {
            if (File.Exists(szPkgFile))
            {
                m_szPkgFile = szPkgFile;

                try
                {
                    UpdatePackageInfo();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Case-insensitive substring test on the package name: code 0 needs "Single_Drive", code 1
        /// needs "4in1_Drive", and any other code fails. For example, a name containing
        /// "4in1_drive" passes for code 1 and fails for code 0. A package with no name always fails
        /// here, unlike ReadAndCheckInfo.
        /// </summary>
        public Err ReadAndCheckDriverType(int nDriverTypeCode)
        {
            if (this.m_pkgInfo.szName == null)
            {
                return Err.IncorrectDriverType;
            }
            else
            {
                if (nDriverTypeCode == 0)
                {
                    if (m_pkgInfo.szName.IndexOf("Single_Drive", StringComparison.CurrentCultureIgnoreCase) < 0)
                        return Err.IncorrectDriverType;
                }
                else if (nDriverTypeCode == 1)
                {
                    if (m_pkgInfo.szName.IndexOf("4in1_Drive", StringComparison.CurrentCultureIgnoreCase) < 0)
                        return Err.IncorrectDriverType;
                }
                else
                {
                    return Err.IncorrectDriverType;
                }
            }
            return Err.Success;
        }
        /// <summary>
        /// Only packages whose name contains "CALLENO CNC" are checked; any other name, or none,
        /// returns Success. Checks run in a fixed order and the first failure is returned, so a
        /// package wrong in both CPU and model reports IncorrectCPU.
        /// </summary>
        public Err ReadAndCheckInfo(bool bCheckLocal)
        {
            if (m_pkgInfo.szName != null && m_pkgInfo.szName.IndexOf("CALLENO CNC", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // When bCheckLocal is false the CPU and CE version tests are skipped, but machine
                // type and model are still compared against the registry values.
                if (bCheckLocal)
                { 
                    if (CheckCPU() == false)
                    {
                        return Err.IncorrectCPU;
                    }

                    if (CheckCEVersion() == false)
                    {
                        return Err.IncorrectWindowsVER;
                    }
                }

                if (CheckMachineType(bCheckLocal) == false)
                {
                    return Err.IncorrectProduct;
                }


                if (CheckMachineModel(bCheckLocal) == false)
                {
                    return Err.IncorrectMachineModel;
                }
            }
            return Err.Success;
        }

        /// <summary>
        /// Same gate and order as the overload above, but it always checks CPU and CE version and
        /// takes the machine type and model from OptionProtect.Machine and Machine.CncModel rather
        /// than the registry.
        /// </summary>
        public Err ReadAndCheckInfo()
        {
            // Upper-casing gives the case-insensitive match that the other overloads get from
            // StringComparison.
            if (m_pkgInfo.szName != null && m_pkgInfo.szName.ToUpper().IndexOf("CALLENO CNC") >= 0)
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

        public Err ReadAndCheckCPU(){
            if(m_pkgInfo.szName != null && m_pkgInfo.szName.IndexOf("CALLENO CNC", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                if (CheckCPU() == false)
                {
                    return Err.IncorrectCPU;
                }
            }
            return Err.Success;
        }
        /// <summary>
        /// Writes OpenInstaller.new first and only then renames it over OpenInstaller.exe, so a
        /// failed extraction leaves the existing executable in place.
        /// </summary>
        public bool UnzipOpenInstaller()
        {
            if (m_bCRCReady == false)
                return false;

            ZipFunc.EStatus eRet;
            eRet = Calleno.MMICommon.Tools.ZipFunc.UnzipOneFile(m_szPkgFile, m_szOInew);

            if (eRet != ZipFunc.EStatus.Success)
            {
                // Retries the same entry with a rooted destination path when extraction to the
                // relative path fails; if both fail the method returns false.
                eRet = Calleno.MMICommon.Tools.ZipFunc.UnzipOneFile(m_szPkgFile, "\\DiskC\\Shared\\Dotnet\\OpenInstaller.new");
                if (eRet != ZipFunc.EStatus.Success)
                {
                    return false;
                }
            }
            // Returns true once extraction succeeded; the outcome of SafeRename is not examined
            // here.
            Calleno.MMICommon.Tools.Disk.File.SafeRename("\\" + m_szOInew, "\\" + m_szOIexe);

            return true;
        }
        /// <summary>
        /// Extracts the checker program from the package and runs it. nExitCode and szErrMsg are
        /// written only when the checker actually runs.
        /// </summary>
        public Checker.Err RunExtChecker(ref int nExitCode, ref string szErrMsg)
        {
            if (m_bCRCReady == false)
            {
                // File CRC Error!
                return Checker.Err.UnzipFail;
            }
            // m_checker is refreshed both before and after extraction, so its state reflects the
            // file that UnzipChecker has just written.
            m_checker.Update();
            ZipFunc.EStatus eRet = UnzipChecker();

            // An EOF status from extraction is taken as success without running anything; any
            // other non-success status is reported as an unzip failure.
            if (eRet == ZipFunc.EStatus.EOF)
                return Checker.Err.Success;
            else if (eRet != ZipFunc.EStatus.Success)
            {
                // Unzip process error
                return Checker.Err.UnzipFail;
            }
            m_checker.Update();
            nExitCode = m_checker.Execute();

            // Only a positive exit code is an error; zero or negative counts as Success.
            if (nExitCode > 0)
            {
                szErrMsg = m_checker.ErrorMessage;
                return Checker.Err.Unknow;
            }

            return Checker.Err.Success;
        }

        /// <summary>
        /// The CRC result is stored before the XML is read, so isCRCReady is valid even when
        /// extraction or parsing fails. The XML goes to a fixed file in \DiskC\ that is deleted
        /// after parsing; if extraction fails, m_pkgInfo keeps its default null fields.
        /// </summary>
        private void UpdatePackageInfo()
        {
            m_bCRCReady = Calleno.MMICommon.Tools.Disk.File.CheckCRC(m_szPkgFile);

            string szTempXmlPath = "\\DiskC\\" + m_szOIxml;
            ZipFunc.EStatus eRet = Calleno.MMICommon.Tools.ZipFunc.UnzipOneFile(m_szPkgFile, m_szOIxml, szTempXmlPath);
            if (eRet == ZipFunc.EStatus.Success && File.Exists(szTempXmlPath))
            {
                GetPackageXmlInfo(szTempXmlPath);
                File.Delete(szTempXmlPath);
            }
        }

        /// <summary>
        /// Fails only on a clear mismatch: an ARM package on an x86 platform, or an X86 package on
        /// ARM. A missing cpu attribute or any other value passes.
        /// </summary>
        private bool CheckCPU()
        {
            if (this.m_pkgInfo.szCPU != null)
            {
                if (Str.Equ(m_pkgInfo.szCPU, "ARM") && Platform.isX86)
                    return false;
                if (Str.Equ(m_pkgInfo.szCPU, "X86") && Platform.isARM)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Passes when the package version attribute contains the registry MachineType as a
        /// case-insensitive substring. For example, version "V2_MT300_MT500" with MachineType
        /// "mt500" passes. A package without a version attribute passes.
        /// </summary>
        private bool CheckMachineType(bool bCheckLocal)
        {
            if (this.m_pkgInfo.szVersion != null)
            {
                {
                    string szMachineType = Registry.LocalMachine.GetCNCKeyValue("MachineType");

                    string szInstallPkgVersion = this.m_pkgInfo.szVersion;
                    if (szInstallPkgVersion.IndexOf(szMachineType, StringComparison.CurrentCultureIgnoreCase) < 0)
                        return false;

                }
            }
            return true;
        }

        /// <summary>
        /// Builds "WINDOWSCE_" plus WinOS.Ver and requires that text inside the platform attribute.
        /// With Ver 7 the local string is "WINDOWSCE_7", which a platform of
        /// "WindowsCE_6;WindowsCE_7" contains.
        /// </summary>
        private bool CheckCEVersion()
        {
            if (this.m_pkgInfo.szPlatform != null)
            {
                {
                    string szLocalCEVersion = "WINDOWSCE_" + WinOS.Ver.ToString();

                    string szInstallCEVersion = this.m_pkgInfo.szPlatform;
                    if (szInstallCEVersion.IndexOf(szLocalCEVersion, StringComparison.CurrentCultureIgnoreCase) < 0)
                        return false;

                }
            }
            return true;
        }

        /// <summary>
        /// The model attribute is a regular expression tested against the registry MachineModule
        /// value; without a model attribute every machine passes.
        /// </summary>
        private bool CheckMachineModel(bool bCheckLocal)
        {
            if (this.m_pkgInfo.szModel != null)
            {
                {
                    string szMachineModel = Registry.LocalMachine.GetCNCKeyValue("MachineModule");
                    return isMatchModel(szMachineModel, this.m_pkgInfo.szModel);
                }
            }
            return true;
        }

        /// <summary>
        /// Same case-insensitive substring test as the registry overload, but against
        /// OptionProtect.Machine.
        /// </summary>
        bool CheckMachineType()
        {
            if (m_pkgInfo.szVersion != null)
            {
                string szCurrMachine = Calleno.OpenCNC.Cnc.OptionProtect.Machine.ToUpper();
                string szPkgMachine = m_pkgInfo.szVersion.ToUpper();
                if (szPkgMachine.IndexOf(szCurrMachine) < 0)
                {
                    return false;
                }
            }
            return true;
        }
        bool CheckMachineModel()
        {
            if (m_pkgInfo.szModel != null)
            {
                string szCurrModel = Machine.CncModel;
                string szPkgModel = m_pkgInfo.szModel;
                return isMatchModel(szCurrModel, szPkgModel);
            }
            return true;
        }

        private bool CheckHHBType()
        {
            if (this.m_pkgInfo.szVersion != null)
            {
                string szMachineType = this.m_pkgInfo.szVersion;

                if (szMachineType.IndexOf("HHB", StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        private ZipFunc.EStatus UnzipChecker()
        {
            return ZipFunc.UnzipOneFile(m_szPkgFile, m_checker.NewName);
        }

        /// <summary>
        /// The rule is used as a regular expression with "$" appended, so its match must end at the
        /// end of the model but may start anywhere. Rule "M[12]" matches "M1" and "XM2" but not
        /// "M1A". A rule with invalid regex syntax makes the Regex constructor throw.
        /// </summary>
        private bool isMatchModel(string szModel, string szMatchRule)
        {
            szMatchRule += "$";

            Regex re = new Regex(szMatchRule);
            return (re.IsMatch(szModel));
        }

        /// <summary>
        /// Starts from a fresh empty struct, so values from an earlier read never survive. Reading
        /// stops at the first node named Install, and attributes missing from it stay null.
        /// </summary>
        private void GetPackageXmlInfo(string szXmlPath)
        {
            m_pkgInfo = new pkgInfo();

            XmlTextReader xmlreader = new XmlTextReader(szXmlPath);
            // With no resolver set, external DTDs and entities referenced by the XML are not
            // fetched.
            xmlreader.XmlResolver = null;
            while (xmlreader.Read())
            {
                if (xmlreader.Name == "Install")
                {
                    m_pkgInfo.szName = xmlreader.GetAttribute("name");
                    m_pkgInfo.szCPU = xmlreader.GetAttribute("cpu");
                    m_pkgInfo.szVersion = xmlreader.GetAttribute("version");
                    m_pkgInfo.szPlatform = xmlreader.GetAttribute("platform");
                    m_pkgInfo.szModel = xmlreader.GetAttribute("model");
                    m_pkgInfo.szFront = xmlreader.GetAttribute("front");
                    break;
                }
            }
            xmlreader.Close();
        }
    }
}
