/*
 * Backup item for two SRI parameter files, SriParam.dat and SriReg.dat, from the CNC parameter
 * folder. As with the other items, the constructor fills the path pairs and then picks a TCP or
 * local copier. Each copy call is passed to that copier.
 */
namespace Calleno.MMICommon.BackupRestore
{
	public class SRIParameter : IBackupItem
	{
		private IBackupCopy m_CopyFunc;
		private System.Collections.Generic.List<PathPair> m_PathList;
		private string m_szDirname;

		public SRIParameter ()
		{
			this.m_PathList = new System.Collections.Generic.List<PathPair> ();
			this.InitPath ();
			this.InitCopyFunc ();
		}

		public bool CopyCNCDataTo (string szDesDir)
		{
			return this.m_CopyFunc.CopyCNCDataTo (szDesDir);
		}

		public void CopyZipDataTo (string szZipDir, string szDesDir)
		{
			this.m_CopyFunc.CopyZipDataTo (szZipDir, szDesDir);
		}

		public string GetItemName ()
		{
			return this.m_szDirname;
		}

		public System.Collections.Generic.List<PathPair> GetPathList ()
		{
			return this.m_PathList;
		}

		private void InitPath ()
		{
			this.m_szDirname = "SRIParameter";
			// The archive folder is written literally as SriParameter rather than built from
			// m_szDirname.
			this.m_PathList.Add (
				new PathPair (Paths.CncDir.Param + "\\SriParam.dat", "SriParameter\\SriParam.dat")
			);
			this.m_PathList.Add (
				new PathPair (Paths.CncDir.Param + "\\SriReg.dat", "SriParameter\\SriReg.dat")
			);
		}

		private void InitCopyFunc ()
		{
			if (Calleno.OpenCNC.OcApiTCP.IsTCPMode ()) {
				this.m_CopyFunc = new CommonDipoleCopy (this.m_PathList);
			}
			else {
				this.m_CopyFunc = new CommonCopy (this.m_PathList);
			}
		}
	}
}
