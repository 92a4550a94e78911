/*
 * Declares the backup item for extended parameter data: a fixed list of seven path pairs, one
 * system-resource file and six string XML files (plain and Rbit variants for the Common, CHT and
 * CHS folders), each with the same source and destination path. The constructor fills the list
 * before building the copier, so AB_CommonCopy receives m_PathList only after InitPath has filled
 * it. Both copy methods delegate to that copier, and GetItemName and GetPathList expose the item's
 * name and list.
 */
using System;
using System.Collections.Generic;

using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_ParameterExt : IBackupItem
    {
        public AB_ParameterExt()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            
            InitCopyFunc();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public string GetItemName()
        {
            return m_szDirname;
        }

        /// <summary>
        /// Returns the list field itself, not a copy.
        /// </summary>
        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            // Until InitPath runs this name is null, and GetItemName returns it as the item's
            // name.
            m_szDirname = "ParameterExt";

            string szPathToAdd = "";

            m_PathList.Add(new PathPair(
                    Paths.CncDir.SysRes + @"\PARAMEXT.PXT",
                    Paths.CncDir.SysRes + @"\PARAMEXT.PXT"));

            szPathToAdd = Paths.Res.Maker.Common + @"\String\ParamExt_COM.xml";
            m_PathList.Add(new PathPair(szPathToAdd, szPathToAdd));
            szPathToAdd = Paths.Res.Maker.CHT + @"\String" + @"\ParamExt_CHT.xml";
            m_PathList.Add(new PathPair(szPathToAdd, szPathToAdd));
            szPathToAdd = Paths.Res.Maker.CHS + @"\String" + @"\ParamExt_CHS.xml";
            m_PathList.Add(new PathPair(szPathToAdd, szPathToAdd));

            szPathToAdd = Paths.Res.Maker.Common + @"\String\ParamExt_Rbit_COM.xml";
            m_PathList.Add(new PathPair(szPathToAdd, szPathToAdd));
            szPathToAdd = Paths.Res.Maker.CHT + @"\String" + @"\ParamExt_Rbit_CHT.xml";
            m_PathList.Add(new PathPair(szPathToAdd, szPathToAdd));
            szPathToAdd = Paths.Res.Maker.CHS + @"\String" + @"\ParamExt_Rbit_CHS.xml";
            m_PathList.Add(new PathPair(szPathToAdd, szPathToAdd));
        }

        private void InitCopyFunc()
        {
            // The copier is given the same list instance that GetPathList returns.
            m_CopyFunc = new AB_CommonCopy(m_PathList);
        }

        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
    }//end class
}
