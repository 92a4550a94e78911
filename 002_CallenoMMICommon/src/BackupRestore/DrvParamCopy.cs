/*
 * Backs up and restores servo driver parameters through the serial parameter helpers. Backup
 * creates DriverParameter and SystemInfoTxt folders under the destination. It refreshes the serial
 * servo information before writing its text file, then saves the parameters into DriverParameter.
 * Restore reads them back from the DriverParameter folder of the unpacked archive.
 */
using System;
using System.Collections.Generic;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class DrvParamCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;

        /// <summary>
        /// Copies the entries into a list of its own, so later adds or removes on the caller's list
        /// do not reach this object.
        /// </summary>
        public DrvParamCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();

            foreach (PathPair tPath in PathList)
            {
                m_PathList.Add(tPath);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            string szErrorMessage = "";

            // Serial和analog抓不到資料，要重新取一次
            String szData = szDesDir + "\\" + "DriverParameter";
            String szTxtData = szDesDir + "\\" + "SystemInfoTxt";
            Tools.Disk.Dir.CheckAndCreate(szData);
            Tools.Disk.Dir.CheckAndCreate(szTxtData);

            
            SerialServoInfo.Refresh();
            SerialServoInfo.CreateConfigTxtFile(szTxtData);

            SerialParamBackup.BackupSerialParam(szData, ref szErrorMessage);



            // Reports success in every case; the text left in szErrorMessage is not read here.
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {

            // resotre driver parameter
            string szErrorMessage = "";
            SerialParamRestore.RestoreSerialParam(string.Format("{0}\\DriverParameter", szZipDir), ref szErrorMessage);

        }
    }
}
