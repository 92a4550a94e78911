/*
 * Backs up serial-servo parameters for every axis into a binary file, plus a text file that
 * describes the same values, in a destination folder. BackupSerialParam runs
 * InitSerialBackupComponent, which opens both writers, the progress box and the counters, and then
 * CreateBackupFiles, which writes each configured axis, writes the header last, closes everything
 * and applies a CRC. The data written to the files comes from the ISerialBackup action. All state
 * is in static fields that each call replaces, so calls must not overlap. The returned list holds
 * both file paths on success and is empty if the CRC step reports a message.
 */
using System.IO;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.SerialParam;

namespace Calleno.MMICommon
{
    public class SerialParamBackup
    {
        #region private property

        private static BinaryWriter m_BinWriter;
        private static TextWriter m_TxtWriter;
        private static Frm_ProgressBox m_BackupProgressBar;
        private static int m_nTotalNumOfParam;
        private static int m_nCurNumOfParam;

        private static List<string> m_szBackupFileList;
        private static string m_szBackupFilePath;
        private static string m_szDescriptionFilePath;


        #endregion

        #region public function

        /// <summary>
        /// The caller receives the list itself. An empty list means failure, and szMessage is then
        /// set. On success szMessage is left untouched.
        /// </summary>
        public static List<string> BackupSerialParam(string szDestDir, ref string szMessage)
        {             
            ISerialBackup BackupParamAction = SerialParamBackupInfo.GetSerialBackupAction();

            InitSerialBackupComponent(szDestDir);
            CreateBackupFiles(ref BackupParamAction);

            if (m_szBackupFileList.Count == 0)
            {
                szMessage = ResMap.Lookup("MMI::SerialParamBackup::CreateFailed");
            }

            return m_szBackupFileList;
        }


        #endregion

        #region Backup process

        private static void InitSerialBackupComponent(string szDestDir)
        {
            m_szBackupFilePath = szDestDir + @"\" + SerialParamBackupInfo.szBackupFileName;
            m_szDescriptionFilePath = szDestDir + @"\" + SerialParamBackupInfo.szBackupFileName + @".txt";
            m_szBackupFileList = new List<string>();

            // OpenOrCreate opens an existing backup file without truncating it, and writing then
            // starts at the header offset set in CreateBackupFiles.
            FileStream BackupFileElemnt = new FileStream(m_szBackupFilePath, FileMode.OpenOrCreate);
            m_BinWriter = new BinaryWriter(BackupFileElemnt);
            m_TxtWriter = new StreamWriter(m_szDescriptionFilePath);

            m_BackupProgressBar = new Frm_ProgressBox();

            // Total and current counts drive the progress percentage, and the current count is
            // reset on each call.
            m_nTotalNumOfParam = SerialParamBackupInfo.GetTotalParamCount();
            m_nCurNumOfParam = 0;
        }

        private static void CreateBackupFiles(ref ISerialBackup BackupParamAction)
        {
            // Parameter data starts right after the reserved header area. The header is written
            // only after the loop, because it needs the count of axes that were backed up.
            m_BinWriter.Seek(SerialParamBackupInfo.nHeaderEndIndex, SeekOrigin.Begin);

            int nBackupAxisCount = 0;

            // Only the 16 axis slots 0 to 15 are scanned. An axis counts as configured only when
            // it has a non-empty vendor class name.
            for (int nAxisID = 0; nAxisID < 16; nAxisID++)
            {
                string szVendorIdClassName = Machine.SerialServo.GetVendorIdClassName(nAxisID);
                if (szVendorIdClassName.Length != 0)
                {
                    WriteDescriptionHeader(nAxisID, szVendorIdClassName);
                    WriteSerialParamByAxis(nAxisID, ref BackupParamAction);
                    nBackupAxisCount++;
                }
            }

            BackupParamAction.WriteBackupHeader(nBackupAxisCount, ref m_BinWriter);

            // All writers are closed before the CRC step, so GetFileCRC works on the complete,
            // flushed backup file.
            m_BackupProgressBar.Close();
            m_BinWriter.Close();
            m_TxtWriter.Close();
            UpdateBackupFileCRC(ref BackupParamAction);
        }

        private static void WriteSerialParamByAxis(int nAxisID, ref ISerialBackup BackupParamAction)
        {
            List<string> ParamTitleList = SerialParamBackupInfo.GetAllParamTitleList(nAxisID);            

            if (ParamTitleList.Count == 0)
            {
                return;
            }

            for (int nParamIndex = 0; nParamIndex < ParamTitleList.Count; nParamIndex++)
            {                
                BackupParamAction.WriteBackupFile(nAxisID, ParamTitleList[nParamIndex], ref m_BinWriter, ref m_TxtWriter);
                // The counter advances once per parameter across all axes and is shown against the
                // total from GetTotalParamCount.
                m_nCurNumOfParam++;
                UpdateProgressBar();
            }
        }

        private static void WriteDescriptionHeader(int nAxisID, string szVendorIdClassName)
        {
            m_TxtWriter.WriteLine(string.Format("Axis Name     : {0}", Machine.Axis.GetName(nAxisID)));
            // The axis ID is written 1-based, so axis slot 0 appears as "Axis ID : 1".
            m_TxtWriter.WriteLine(string.Format("Axis ID       : {0}", nAxisID + 1));
            m_TxtWriter.WriteLine(string.Format("Vendor ID     : {0}", szVendorIdClassName));
            m_TxtWriter.WriteLine(string.Format(""));
            m_TxtWriter.WriteLine(string.Format("NO.               Value                 Description"));
            m_TxtWriter.WriteLine(string.Format("---------------------------------------------------"));
        }
        
        private static void UpdateProgressBar()
        {
            string szInfoText = ResMap.Lookup("MMI::SerialServo::BackupInfo");
            string szMess = ResMap.Lookup("MMI::SerialServo::ProgressInfo");
            string szText = string.Format("{0} {1}/{2} {3}",
                szInfoText, m_nCurNumOfParam, m_nTotalNumOfParam, szMess);

            // Integer percentage that rounds down. For example, 37 of 150 parameters gives 3700 /
            // 150 = 24.
            m_BackupProgressBar.Update(szText, (m_nCurNumOfParam * 100 / m_nTotalNumOfParam));
        }

        private static void UpdateBackupFileCRC(ref ISerialBackup BackupParamAction)
        {
            string szCrcMessage = "";

            // GetFileCRC may return a different path, which replaces the stored one so that the
            // list holds the final file name.
            m_szBackupFilePath = BackupParamAction.GetFileCRC(m_szBackupFilePath, ref szCrcMessage);

            // A non-empty message is shown to the user and both paths are left out, so
            // BackupSerialParam sees an empty list and reports CreateFailed.
            if (szCrcMessage.Length > 0)
            {
                ShowMessageBox.Show(szCrcMessage);
                return;
            }

            m_szBackupFileList.Add(m_szBackupFilePath);
            m_szBackupFileList.Add(m_szDescriptionFilePath);
        }                  

        #endregion
    }
}
