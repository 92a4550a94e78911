/*
 * Restores a software package from external media onto DiskC and rewires the next boot to install
 * it. A caller first stores the package path and name with SetRestorePath, then DoRestoreFile runs
 * the sequence: clear old packages, verify CRC and free space, copy with a progress box, then
 * change the startup entry. The progress form and byte counter are shared fields that each copy
 * resets before the copy starts, and Callback reads them. Failures come back only through strMsg;
 * every method returns rather than throwing.
 */
using System;
using System.Text;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Tools.DiskEnum;
using SYMERIX.OpenInstaller;
using Microsoft.Win32;


using SystemAgent;
using Calleno.MMICommon.Install_Backup;


namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Note: This class only for execute action and return status. DO NOT regard it as API. 
    /// </summary>
    public class RestoreAction
    {
        private string m_szPackageName;
        private string m_szPackagePath;
        Frm_ProgressBox m_SA_CopyProgressbar;
        /// <summary>
        /// Running total of bytes reported by Callback during the current copy; both copy paths set
        /// it to zero before copying so percentages restart at 0.
        /// </summary>
        int m_nByteAcc;

        public RestoreAction()
        {

        }
        public void SetRestorePath(string szPackagePath, string szPackageName)
        {
            m_szPackagePath = szPackagePath;
            m_szPackageName = szPackageName;
        }
        /// <summary>
        /// SetRestorePath must run first, otherwise the stored path and name are still null.
        /// </summary>
        public void DoRestoreFile(ref string strMsg)
        {
            PrepareInstallProcess(m_szPackagePath, m_szPackageName, ref strMsg);
        }
        /// <summary>
        /// Copies a file with the same progress reporting as the restore copy; returns false when
        /// Disk.CopyFile does.
        /// </summary>
        public bool SWPackageDuplicate(string szSrcPath, string szDesPath)
        {
            m_SA_CopyProgressbar = new Frm_ProgressBox();
            m_nByteAcc = 0;
            bool res = Disk.CopyFile(szSrcPath, szDesPath,
                CopyFileOptions.None, new CopyFileCallback(Callback), false, true);
            return res;
        }
        /// <param name="strMsg">Error message</param>
        private void PrepareInstallProcess(string szPackagePath, string szPackageName, ref string strMsg)
        {
            //Delete file from DiskC
            Disk.File.DeletePattern(@"\DiskC\", "package_*.zip");

            //Check CRC
            if (!Disk.File.CheckCRC(szPackagePath))
            {
                strMsg = "Check CRC Fail.";
                return;
            }
            //Check Size
            if (!Disk.CheckSpace(@"\DiskC\", szPackagePath))
            {
                strMsg = "Warning: The space of DiskC is not enough";
                return;
            }

            //Copy package from USB to DiskC for updating                   
            m_SA_CopyProgressbar = new Frm_ProgressBox();
            m_nByteAcc = 0;
            if (!Disk.CopyFile(szPackagePath, @"\DiskC\" + szPackageName,
                    CopyFileOptions.None, new CopyFileCallback(Callback), false, true))
            {
                // Any earlier failure returns before this point, so the startup entry is changed
                // only after a complete copy; on success strMsg keeps whatever value the caller
                // passed in.
                strMsg = "Copy package to DiskC fail.";
                return;
            }

            //Modify CE_HW_Init according to Package name
            ModifyCEInit(@"\DiskC\" + szPackageName);
        }
        //進度條
        private CopyFileCallbackAction Callback(FileInfo src, FileInfo dst,
                                            long nFileSize, long nBytesTransferred)
        {
            // Returning Quiet for a zero-length file avoids a divide by zero in the percentage
            // below.
            Int32 FileSize = (Int32)nFileSize;
            if (FileSize == 0)
                return CopyFileCallbackAction.Quiet;

            //Determine how many bytes have been sent.
            this.m_nByteAcc = this.m_nByteAcc + (int)nBytesTransferred;
            //Calulate percent and send feedback to user.
            m_SA_CopyProgressbar.Update("Copy File..., Please wait...", (int)((long)m_nByteAcc * 100 / FileSize));
            return CopyFileCallbackAction.Continue;
        }
        //更改CE init
        private bool ModifyCEInit(string InstallFileName)
        {
            bool bModifyCEInitSuccess = false;

            // On OS major version 6 and above the library call does the whole change; the branches
            // below handle older systems.
            if (Tools.WinOS.Ver >= 6)
            {
                //Call Lib to update CE init.
                bModifyCEInitSuccess = Tools.CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else
            {
                if (Platform.isLX)
                {
                    try
                    {
                        //alter Startup
                        string[] szOrignalCEInit;
                        using (StreamReader file = new StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk", System.Text.Encoding.UTF8))
                        {
                            string ReadCEInit = file.ReadLine();
                            // The shortcut's first line is split on spaces, and every token from
                            // index 2 onward is joined back into element 2; e.g. "A B C D" becomes
                            // parts "A", "B", "C D".
                            szOrignalCEInit = ReadCEInit.Split(' ');

                            for (int i = 3; i < szOrignalCEInit.Length; i++)
                            {
                                szOrignalCEInit[2] += " " + szOrignalCEInit[i];
                            }
                        }

                        using (StreamWriter file2 = new StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk", false, System.Text.Encoding.UTF8))
                        {
                            // Writes token 0, then the quoted package path in place of token 1,
                            // then the rejoined rest, giving A "\DiskC\pkg.zip" C D for the
                            // example above. A line with fewer than three tokens throws, and the
                            // catch leaves the result false.
                            file2.Write(szOrignalCEInit[0] + " \"" + InstallFileName + "\" " + szOrignalCEInit[2]);
                        }

                        bModifyCEInitSuccess = true;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    //Open Auto Run File
                    AutoRunSetting myAutoRunSetting = new AutoRunSetting();

                    //Get last item's filename.
                    int nItemCount = myAutoRunSetting.Count;
                    // The last autorun entry is removed and its program name is kept, so that it
                    // can be passed on to the installer entry added below.
                    RunSetting myRunSetting = myAutoRunSetting.Get(nItemCount - 1);
                    String szOriginalName = myRunSetting.FileName;
                    bool DeleteSuccess = myAutoRunSetting.Delete(nItemCount - 1);

                    //Add new install file from USB
                    myRunSetting = new RunSetting();
                    myRunSetting.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
                    // The command line is the quoted package path followed by the program name
                    // taken from the removed entry.
                    myRunSetting.CommandLine = "\"" + InstallFileName + "\" " + szOriginalName;
                    myAutoRunSetting.Add(myRunSetting);

                    bModifyCEInitSuccess = true;

                }
            }
            return bModifyCEInitSuccess;
        }
    }
}
