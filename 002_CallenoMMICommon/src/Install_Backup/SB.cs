/*
 * Backs up and restores the controller's two internal disks through zip packages, and installs a
 * package onto them. LocalBackup builds the file lists from SBUtility, then takes one of two
 * paths. With bInternalDisk set, it zips each disk's files onto the other disk. Otherwise it zips
 * everything into one external archive, together with driver parameters and the system and servo
 * info text files. Before each zip, SavePackageXML rewrites the shared PackageXML manifest that
 * goes into it, and ZipFiles then names each archive after its CRC. Init resets the shared static
 * mode fields, and WriteMsg needs InitMsgQueue to have opened the "SB" message queue first.
 */
using System;
using System.IO;
using System.MessagingCE;
using System.Xml;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;


namespace Calleno.MMICommon.Install_Backup
{
    public class SB
    {
        #region Public Member
        public enum SBType { Null = -1, SB_Backup = 0, SB_Install = 1, Install = 2 };
        /// <summary>
        /// Selects LocalBackup's path: true writes the backups to the internal disks themselves,
        /// false writes one external archive.
        /// </summary>
        public static bool bInternalDisk = false;
        public static SBType Type = SBType.Null;

        public static void Init()
        {
            bInternalDisk = false;
            Type = SBType.Null;
        }
        public static void InitMsgQueue()
        {
            // Opens the queue that both WriteMsg overloads send on; m_SB_MsgQue stays null until
            // this runs, and DeinitMsgQueue closes it.
            m_SB_MsgQue = new P2PMessageQueue(false, "SB");
        }
        public static void DeinitMsgQueue()
        {
            m_SB_MsgQue.Close();
        }
        public static void WriteMsg(string szFormat, params object[] objs)
        {
            // The formatted text is sent as ASCII bytes, so any character outside ASCII arrives as
            // '?'.
            System.MessagingCE.Message objMsgTemp = new System.MessagingCE.Message(
                System.Text.Encoding.ASCII.GetBytes(string.Format(szFormat, objs)), false);

            m_SB_MsgQue.Send(objMsgTemp, 0);
        }
        public static void WriteMsg(int nPersent, string szFormat, params object[] objs)
        {
            // Same as the overload above, but nPersent is also handed to the message alongside the
            // text.
            System.MessagingCE.Message objMsgTemp = new System.MessagingCE.Message(nPersent,
                System.Text.Encoding.ASCII.GetBytes(string.Format(szFormat, objs)), false);

            m_SB_MsgQue.Send(objMsgTemp, 0);
        }

        public static bool bCanRestoreInternalDisk
        {
            get 
            {
                // Restoring the internal disks needs both per-disk backups to be restorable.
                return (SBUtility.bCanRestoreDiskC && SBUtility.bCanRestoreDiskA);
            }
            
        }

        public static void CheckAndRemoveRedundantFile()
        {
            // ZipFiles leaves the un-suffixed archive beside its CRC-named copy; this removes
            // those "SB.zip" leftovers in both backup folders, and any "*_SB_CRC.zip" in \DiskA.
            if (System.IO.Directory.Exists(SBUtility.Dir_DiskA))
                Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskA, "SB.zip");
            if (System.IO.Directory.Exists(SBUtility.Dir_DiskC))
                Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskC, "SB.zip");
            if (System.IO.Directory.Exists("\\DiskA"))
                Tools.Disk.File.DeletePattern("\\DiskA", "*_SB_CRC.zip");
        }

        //************************************
        // 目的: 從某一個檔案將資料寫到DiskC及DiskA中
        // 使用時機:對兩颗硬碟(DiskC, DiskA)備份還原
        //************************************
        public static void LocalInstall(string szSourceDir,string szFile,ref string szMsg)
        {
            string szInstallPackagePath = szSourceDir + "\\" + szFile;
            string szDiskPath = @"\DiskC\";
            string szPackageName;
            string szCRC = "";
            // The CRC computed while checking the package becomes part of the copy's name. On a
            // CRC or space failure a message box is shown and szMsg is left unchanged; szMsg is
            // set only after ReplaceInstallPackage returns.
            if (!Tools.Disk.File.CheckCRC(szInstallPackagePath, ref szCRC))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"));
                return;
            }
            if (!Tools.Disk.CheckSpace(szDiskPath, szInstallPackagePath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }
            // Example: a CRC of c gives \DiskC\package_c.zip; an existing file of that name is
            // overwritten.
            szPackageName = szDiskPath + "package_" + szCRC + ".zip";
            System.IO.File.Copy(szInstallPackagePath, szPackageName, true);
            
            CEInit.ReplaceInstallPackage(szPackageName);

            szMsg = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
        }

        //************************************
        // 目的: 將資料從DiskC及DiskA中備份到一個檔案中
        // 使用時機:對兩颗硬碟(DiskC, DiskA)備份還原
        //************************************
        public static void LocalBackup(string szFileName, string szFilePath, ref string szMsg)
        {
            System.Collections.Generic.List<string> DiskC_Files = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> DiskA_Files = new System.Collections.Generic.List<string>();

            // Both backup folders must exist before the lists are built and the zips are written
            // into them.
            Tools.Disk.Dir.CheckAndCreate(SBUtility.Dir_DiskC);
            Tools.Disk.Dir.CheckAndCreate(SBUtility.Dir_DiskA);

            SBUtility.ProcessDiskCFileList(DiskC_Files);
            SBUtility.ProcessDiskAFileList(DiskA_Files);
                      

            // The internal backup keeps the two disks apart. The external one merges them into one
            // archive, after appending the driver parameter files to the DiskC list.
            if (bInternalDisk)
            {
                BackupToInternalDisk(DiskC_Files, DiskA_Files, ref szMsg);
            }
            else
            {
                ProcessDriverParamFileList(DiskC_Files);
                DiskC_Files.AddRange(DiskA_Files);
                BackupToExternalDisk(szFileName,szFilePath,DiskC_Files, ref szMsg);
            }
        }

        //備份到兩顆硬碟中
        private static void BackupToInternalDisk(System.Collections.Generic.List<string> DiskC_Files, System.Collections.Generic.List<string> DiskA_Files, ref string strMsg)
        {
            //PackageXML內容處理
            SavePackageXML(EPackageType.DiskC);

            //Add PackageXML in DiskC_Files 
            DiskC_Files.Add(SBUtility.PackageXML);
            // PackageXML is a single shared path, so the DiskC manifest has to be zipped before
            // SavePackageXML rewrites it for DiskA below.
            string[] szFiles_DiskC = DiskC_Files.ToArray();

            // The DiskC files are stored in the DiskA folder and the DiskA files in the DiskC
            // folder, so each disk holds the other's backup; files there matching FileFilter are
            // removed first.
            Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskA, SBUtility.FileFilter);

            //壓縮DiskC

            ZipFiles(szFiles_DiskC, SBUtility.Dir_DiskA, "SB", ref strMsg);
            // A non-empty message from ZipFiles ends the backup here, so the DiskA archive is not
            // written.
            if (strMsg.Length != 0)
                return;

            //PackageXML內容處理
            SavePackageXML(EPackageType.DiskA);
            //Add PackageXML in DiskA_Files
            DiskA_Files.Add(SBUtility.PackageXML);
            string[] szFiles_DiskA = DiskA_Files.ToArray();
            Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskC, SBUtility.FileFilter);

            //壓縮DiskA
            ZipFiles(szFiles_DiskA, SBUtility.Dir_DiskC, "SB", ref strMsg);
        }

        //備份到外部硬碟中
        private static void BackupToExternalDisk(string szFileName,string szFilePath,System.Collections.Generic.List<string> Disk_Files, ref string strMsg)
        {
            // szFileName is cut at ".zip" when it holds it. "Mill.zip" becomes "Mill_SB",
            // and "Mill_SB.zip" stays "Mill_SB".
            if (szFileName.IndexOf(".zip") >= 0)
                szFileName = szFileName.Substring(0, szFileName.IndexOf(".zip"));
            // "_SB" anywhere in the name counts, so "Mill_SB2" is kept as it is.
            if (szFileName.LastIndexOf("_SB") < 0)
                szFileName += "_SB";
            //PackageXML內容處理
            SavePackageXML(EPackageType.DiskC_DiskA);
            //Add PackageXML in Disk_Files 
            Disk_Files.Add(SBUtility.PackageXML);

            //備份系統資訊
            Tools.Disk.Dir.CheckAndCreate("SystemInfoTxt");
            // An empty name from CreateConfigTxtFile means no file was made, and nothing is added;
            // the same holds for the servo info below.
            string szSysInfoName;
            szSysInfoName = Tools.SystemInfo.CreateConfigTxtFile("SystemInfoTxt");
            if (szSysInfoName.Length > 0)
                Disk_Files.Add(szSysInfoName);
            //備份伺服器資訊
            SerialServoInfo.Refresh();
            szSysInfoName = SerialServoInfo.CreateConfigTxtFile("SystemInfoTxt");
            if (szSysInfoName.Length > 0)
                Disk_Files.Add(szSysInfoName);

            string[] szFiles = Disk_Files.ToArray();
            // Writes <szFilePath>\<name>.zip plus its CRC-named copy.
            ZipFiles(szFiles, szFilePath, szFileName, ref strMsg);

            // The temporary text folder is removed whether or not zipping set strMsg.
            Tools.Disk.Dir.CheckAndRemove("SystemInfoTxt");

        }
        //************************************
        // 目的: 將InstallPackage及檔案清單寫入PackageXML
        // 使用時機:備份檔案時
        //************************************
        private static void SavePackageXML(EPackageType pkgType)
        {
            // The manifest is <OpenInstaller> holding one <Install> element with a <Directory> per
            // backed-up root, followed by one <WindowsRegistry> element.
            XmlDocument TargetXML = new XmlDocument();
            XmlElement OpenInstaller_Node = TargetXML.CreateElement("OpenInstaller");
            TargetXML.AppendChild(OpenInstaller_Node);

            //config install package
            XmlElement Install_Node = PackageInstallNode(TargetXML, OpenInstaller_Node);

            //config Files & Folders
            if ((pkgType & EPackageType.DiskC) > 0)
            {
                PackageDirNode("\\DiskC", TargetXML, Install_Node);
                PackageDirNode("\\Windows", TargetXML, Install_Node);
            }

            if ((pkgType & EPackageType.DiskA) > 0)
                PackageDirNode("\\DiskA", TargetXML, Install_Node);

            // For DiskC_DiskA both bits are set, so the directories cover \DiskC, \Windows and
            // \DiskA, and this DiskC branch supplies the registry. A DiskA-only package gets an
            // empty WindowsRegistry element instead.
            if ((pkgType & EPackageType.DiskC) > 0)
            {
                #region C package
                XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
                WindowsRegistry_Node = Tools.CE.RegKey.DumpCNC(TargetXML);
                // This DelKey entry for the Authority subkey goes first, ahead of every dumped
                // entry in document order.
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                RegValue_Node.SetAttribute("subkey", "SOFTWARE\\Calleno\\OpenCNC\\CNC\\Authority");
                RegValue_Node.SetAttribute("action", "DelKey");
                // Prepend the node before the first child in the collection
                WindowsRegistry_Node.PrependChild(RegValue_Node);
                OpenInstaller_Node.AppendChild(WindowsRegistry_Node);
                #endregion
            }
            else if ((pkgType & EPackageType.DiskA) > 0)
            {
               
                #region A Package
                XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
                OpenInstaller_Node.AppendChild(WindowsRegistry_Node);
                #endregion
            }

            // Saving overwrites the previous manifest at the shared PackageXML path.
            TargetXML.Save(SBUtility.PackageXML);
        }

        //config install package
        private static XmlElement PackageInstallNode(XmlDocument TargetXML, XmlElement OpenInstaller_Node)
        {

            XmlElement Install_Node = null;

            int nWinOSVer = WinOS.Ver;
            string szKernel = Ver.Kernel();
            string szCPU = Platform.isARM ? "ARM" : "X86";
            string szPlatform = @"WindowsCE_" + nWinOSVer.ToString();

            string szMachine = OptionProtect.Machine;
            // Example: machine "M", OS version 6 and kernel "2.1" give version "M6_2.1" and
            // platform "WindowsCE_6"; cpu is "ARM" or "X86".
            string szVersion = szMachine + nWinOSVer.ToString() + "_" + szKernel;


            Install_Node = TargetXML.CreateElement("Install");
            Install_Node.SetAttribute("name", @"Calleno Cnc");
            Install_Node.SetAttribute("version", szVersion);
            Install_Node.SetAttribute("platform", szPlatform);
            Install_Node.SetAttribute("cpu", szCPU);
            Install_Node.SetAttribute("model", Machine.CncModel);
            OpenInstaller_Node.AppendChild(Install_Node);

            return Install_Node;
        }

        /// <summary>
        /// Each root is restored to the same path it came from, including its subfolders.
        /// </summary>
        private static void PackageDirNode(string strDir, XmlDocument TargetXML, XmlElement Install_Node)
        {
            XmlElement Dir_Node = TargetXML.CreateElement("Directory");
            Dir_Node.SetAttribute("source", strDir);
            Dir_Node.SetAttribute("destination", strDir);
            Dir_Node.SetAttribute("recursive", "True");
            Install_Node.AppendChild(Dir_Node);
        }

        /// <summary>
        /// Adds the serial servo parameter files written to \DriverParameter to the DiskC list. If
        /// servo data isn't ready, or the backup call returns null or reports a message, nothing is
        /// added and the backup goes on without them; that message is not passed on.
        /// </summary>
        private static void ProcessDriverParamFileList(System.Collections.Generic.List<string> DiskC_Files)
        {
            string szMsg = "";
            System.Collections.Generic.List<string> Params = null;

            if (!Machine.SerialServo.isServoDataReady)
                return;
            if (!System.IO.Directory.Exists("\\DriverParameter"))
            {
                System.IO.Directory.CreateDirectory("\\DriverParameter");
            }
            //暫時路徑
            Params = SerialParamBackup.BackupSerialParam("\\DriverParameter", ref szMsg);
            if (Params == null || szMsg.Length > 0)
                return;

            DiskC_Files.AddRange(Params);
        }

        //************************************
        // 目的: 壓縮檔案
        // 使用時機:備份檔案時
        //************************************
        private static void ZipFiles(string[] strFiles, string strTargetDir, string strFileName, ref string strMsg)
        {
            ZipBox objZipFile;
            string szCRC = "";
            // Compresses to <dir>\<name>.zip, computes that file's CRC and copies it to a
            // CRC-named file beside it; the first file stays. On failure, strMsg holds the text
            // from Compress or the CRC lookup, and no copy is made.
            string szFileCRC = strTargetDir + @"\" + strFileName + ".zip";

            objZipFile = new ZipBox();
            objZipFile.PutContext(ResMap.Lookup("MMI::Zip") + strFileName + ".zip");
            strMsg = objZipFile.Compress(
                strFiles, strFiles, szFileCRC, 5, FileDialogBox.FileComment);
            if (strMsg.Length != 0)
                return;

            if (!Tools.Disk.File.GetCRC(szFileCRC, ref szCRC))
            {
                //~ 計算壓縮檔CRC碼失敗
                strMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }

            string szFileName;
            // Example with CRC c: "Mill_SB_CRC" becomes "Mill_SB_c.zip", since every "CRC" in the
            // name is replaced, while "SB" becomes "SB_c.zip".
            if (strFileName.IndexOf("_CRC") > -1)
                szFileName = strTargetDir + @"\" + strFileName.Replace("CRC", szCRC) + ".zip";
            else
                szFileName = strTargetDir + @"\" + strFileName + "_" + szCRC + ".zip";

            // An older file with the same CRC name is removed before copying.
            Tools.Disk.File.CheckAndRemove(szFileName);
            Tools.Disk.File.CopyFile(szFileCRC, szFileName, true, true);
        }

        #endregion
        #region Private Member


        /// <summary>
        /// Bit flags; SavePackageXML tests each bit with &amp;, so DiskC_DiskA selects both disks'
        /// content.
        /// </summary>
        enum EPackageType
        {
            DiskC = 0x01,
            DiskA = 0x02,
            DiskC_DiskA = DiskC | DiskA,
        }
        
        #endregion

        #region Private Member

        /// <summary>
        /// Shared by all WriteMsg calls, and null until InitMsgQueue.
        /// </summary>
        private static P2PMessageQueue m_SB_MsgQue = null;

        #endregion
    }
}
