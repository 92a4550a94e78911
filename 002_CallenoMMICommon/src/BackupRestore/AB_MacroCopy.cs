/*
 * Backs up and restores the CNC macro folder. CopyCNCDataTo copies the macro directory and three
 * alarm-macro string XML files into a backup folder. CopyZipDataTo copies every file found under
 * an extracted archive's Macro folder back under the CNC macro directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_MacroCopy : IBackupCopy
    {
        List<PathPair> m_PathList;
        /// <summary>
        /// Copies the entries into a new list, so later adds or removes on the caller's list do not
        /// change this one.
        /// </summary>
        public AB_MacroCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair data in PathList)
            {
                m_PathList.Add(data);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            //Copy Macro
            string szCNCPath = Paths.CncDir.Macro;
            // The macro folder keeps the same relative name inside szDesDir.
            string szDestPath = szDesDir + "\\" + Paths.CncDir.Macro;
            string szSource = "";
            string szDest = "";
            Tools.Disk.Dir.CheckAndCreate(Paths.CncDir.Macro);
            Tools.Disk.Dir.Copy(szCNCPath, szDestPath, true);

            //CopyFile
            #region COM
            szSource = Paths.Res.Maker.Common + "\\String\\AlarmMacro_COM.xml";
            // The resource path is appended to szDesDir with no separator added, so the backup
            // mirrors the resource layout under the backup folder.
            szDest = szDesDir + Paths.Res.Maker.Common + "\\String\\AlarmMacro_COM.xml";
            Tools.Disk.File.CopyFile(szSource, szDest, false, true);
            #endregion
            #region CHT
            szSource = Paths.Res.Maker.CHT + "\\String\\AlarmMacro_CHT.xml";
            szDest = szDesDir + Paths.Res.Maker.CHT + "\\String\\AlarmMacro_CHT.xml";
            Tools.Disk.File.CopyFile(szSource, szDest, false, true);
            #endregion
            #region CHS
            szSource = Paths.Res.Maker.CHS + "\\String\\AlarmMacro_CHS.xml";
            szDest = szDesDir + Paths.Res.Maker.CHS + "\\String\\AlarmMacro_CHS.xml";
            Tools.Disk.File.CopyFile(szSource, szDest, false, true);
            #endregion

            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szCncMacroDir = Paths.CncDir.Macro;          
            List<string> SubFileList = new List<string>();

            Tools.Disk.GetAllSubFiles(SubFileList, szZipDir + "\\Macro");

            foreach (string tmpSource in SubFileList)
            {
                string szSource = tmpSource;                  

                // The tail after the word Macro is appended to the CNC macro directory: for
                // ...\Zip\Macro\Sub\O1 the tail is \Sub\O1. The first "Macro\" in the full path is
                // the one used. If none is found, IndexOf returns -1 and the cut starts at index
                // 4.
                string szDest = szDesDir + 
                    (szCncMacroDir + szSource.Substring(szSource.IndexOf("Macro\\") + 5));

                Tools.DiskUI.m_FileCopyBox.CopyTo(szSource, szDest, true, true);
            }
        }
    }
}
