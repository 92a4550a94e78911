/*
 * Backup item for controller register data, named "SysData". The constructor first builds the list
 * of CNC-side files paired with their paths inside the backup archive. It then picks a copier for
 * that list according to whether the TCP interface is in use. Copy requests are passed straight to
 * that copier.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class SysData : IBackupItem 
    {
        IBackupCopy m_CopyFunc;

        List<PathPair> m_PathList;
        string m_szDirname;

        public SysData()
        { 
            m_PathList = new List<PathPair>();

            InitPath();
            InitCopyFunc();
        }
        public bool    CopyCNCDataTo(String szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }
        public void    CopyZipDataTo(String szZipDir, String szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }
        public string  GetItemName()
        {
            return m_szDirname;
        }
        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        void InitPath()
        {
            m_szDirname = "SysData";

            String szTargetDir = Paths.CncDir.Data + "\\SerialPLC\\Registry";
            int nLoop;
            string szCNCPath,szZipPath;
           
            // The 32 serial PLC register files are listed only when their folder exists; for nLoop
            // 5 the pair is Data\SerialPLC\Registry\SerialPLCReg5.dat and
            // SysData\SerialPLCReg5.dat.
            if (Disk.Dir.Exist(szTargetDir))
            {
                for (nLoop = 1; nLoop< 33; nLoop++ )
                {
                    szCNCPath = (szTargetDir + "\\" + "SerialPLCReg" + nLoop.ToString() + ".dat");
                    szZipPath = ("SysData" + "\\" + "SerialPLCReg" + nLoop.ToString() + ".dat");

                    m_PathList.Add(new PathPair(szCNCPath, szZipPath));
                }
            }

            // RotReg.dat and SriReg.dat are always listed, whether or not the files exist.
            String szTargetDir2 = Paths.CncDir.Data + "\\RotReg.dat";
            m_PathList.Add(new PathPair(szTargetDir2, "SysData\\RotReg.dat"));

            String szTargetDir3 = Paths.CncDir.Data + "\\SriReg.dat";
            m_PathList.Add(new PathPair(szTargetDir3, "SysData\\SriReg.dat"));
        }

        /// <summary>
        /// Runs after InitPath so the chosen copier receives the filled list; TCP mode uses
        /// SysDataDipoleCopy, and otherwise SysDataCopy is used.
        /// </summary>
        void InitCopyFunc()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new SysDataDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new SysDataCopy(m_PathList);
            }
        }
    }
}
