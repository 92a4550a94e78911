/*
 * Backup item for serial PLC axis parameter files. The constructor collects one CNC/archive path
 * pair for each parameter file that exists. It then picks a copy strategy depending on TCP mode,
 * and both copy methods delegate to that strategy.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class SPLCAData : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;
        /// <summary>
        /// InitPath must run before InitCopyFunc so the list is already filled when it is handed to
        /// the copy object.
        /// </summary>
        public SPLCAData()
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
        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        void InitPath()
        {
            m_szDirname = "SPLCAData";

            int iMax = SerialPLCAxis.NumOfAxis;
            // Files are numbered from 1 to NumOfAxis and missing ones are skipped. With 3 axes and
            // only file 2 present the list holds one pair, and with no axes it stays empty.
            for (int i = 1; i <= iMax; i++)
            {
                string szCNCPath = Paths.CncDir.Param + "\\SerialPLC\\Param\\SerialPLCParam" + i.ToString() + ".dat";
                string szZipPath = "SPLCAData\\SerialPLCParam" + i.ToString() + ".dat";

                if (Tools.Disk.File.Exist(szCNCPath))
                {
                    m_PathList.Add(new PathPair(szCNCPath, szZipPath));
                }
            }
        }

        void InitCopyFunc()
        {
            // TCP mode selects CommonDipoleCopy, otherwise CommonCopy; both receive the same path
            // list.
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }
    }
}
