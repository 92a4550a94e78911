using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// TCP mode: the controller's macro files are downloaded into the user temp Macro and
    /// AlarmMacro folders; a restore copies them back as MacroCopy does.
    /// </summary>
    public class MacroDipoleCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        private DipoleDownload m_DipoleDownload;

        public MacroDipoleCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>(PathList);
            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            m_DipoleDownload.RemoteDownLoadFile(OcApiTCP.TModifyMethods.Macro);
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            new MacroCopy(m_PathList).CopyZipDataTo(szZipDir, szDesDir);
        }
    }
}
