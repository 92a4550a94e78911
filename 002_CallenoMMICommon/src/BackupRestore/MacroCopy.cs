/*
 * Backs up and restores macro files by listing directories rather than through a path list. Backup
 * copies the files in the CNC macro directory plus three alarm macro string files. Restore copies
 * every file under the backup's Macro folder back below Paths.CncDir.Macro.
 */
using System.IO;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class MacroCopy : IBackupCopy
    {
        /*
         * Data member
         */
        List<PathPair> m_PathList;

        /*
         * Public functions
         */
        public MacroCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();

            foreach (PathPair Path in PathList)
            {
                m_PathList.Add(Path);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            string SrcFilename;
            string DesFilename ;
            List<string> SrcFileList;

            #region Copy Macro B/C/D
            SrcFilename = Paths.CncDir.Macro;
            DesFilename = szDesDir + "\\Macro";
            SrcFileList = new List<string>();

            // The directory is prepared before DirectoryInfo.GetFiles, which throws for a missing
            // folder; GetFiles("*") lists only top-level files, so subfolders are not included.
            Disk.Dir.CheckAndCreate(Paths.CncDir.Macro);
            DirectoryInfo Directory = new DirectoryInfo(SrcFilename);
            FileInfo[] FInfoArry = Directory.GetFiles("*");
            foreach (FileInfo info in FInfoArry)
            {
                SrcFileList.Add(SrcFilename + "\\" + info.Name);
            }

            DiskUI.m_FileCopyBox.ListCopyTo(SrcFileList, DesFilename, true, false);
            // Emptied so that the second batch holds only the three string files.
            SrcFileList.Clear();
            #endregion
            #region Copy Macro String File
            // These files go to a fixed folder under Paths.Dir.UserTmp, not to szDesDir.
            DesFilename = Paths.Dir.UserTmp + "\\AlarmMacro";

            SrcFilename = Paths.Res.Maker.Common + "\\" + "String" + "\\" + @"AlarmMacro_COM.xml";
            SrcFileList.Add(SrcFilename);

            SrcFilename = Paths.Res.Maker.CHT + "\\" + "String" + "\\" + @"AlarmMacro_CHT.xml";
            SrcFileList.Add(SrcFilename);

            SrcFilename = Paths.Res.Maker.CHS + "\\" + "String" + "\\" + @"AlarmMacro_CHS.xml";
            SrcFileList.Add(SrcFilename);

            DiskUI.m_FileCopyBox.ListCopyTo(SrcFileList, DesFilename, true, false);

            #endregion

            // Reports success even when the macro folder held no files.
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string SrcFilename;
            string DesFilename;

            string Dir = Paths.CncDir.Macro;

            // Copy Macro
            List<string> list = new List<string>();
            Calleno.MMICommon.Tools.Disk.GetAllSubFiles(list, szZipDir+"\\Macro");
            foreach (string file in list)
            {
                SrcFilename= file;
                // Adding 5 instead of 6 keeps the backslash: for "Z\Macro\O9000" the tail is
                // "\O9000", giving szDesDir + Paths.CncDir.Macro + "\O9000". The first "Macro\"
                // anywhere in the full path decides the cut.
                DesFilename= szDesDir +Dir+ SrcFilename.Substring(SrcFilename.IndexOf(@"Macro\")+5);
                DiskUI.m_FileCopyBox.CopyTo(SrcFilename, DesFilename, true, true);
            }
        }
    }
}
