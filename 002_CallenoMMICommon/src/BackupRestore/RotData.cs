/*
 * Backup item for the single file RotParam.dat from the CNC parameter folder, stored as
 * RotData\RotParam.dat in the archive. Its copier is chosen once at construction: CommonDipoleCopy
 * in TCP mode, CommonCopy otherwise.
 */
namespace Calleno.MMICommon.BackupRestore
{
	public class RotData : IBackupItem
	{
		private IBackupCopy m_CopyFunc;
		private System.Collections.Generic.List<PathPair> m_PathList;
		private string m_szDirname;


		public RotData ()
		{
			this.m_PathList = new System.Collections.Generic.List<PathPair> ();
			// InitPath must run before InitCopyFunc, since the copier is built from the list that
			// InitPath fills.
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
			// Returns the list itself, not a copy.
			return this.m_PathList;
		}

		private void InitPath ()
		{
			this.m_szDirname = "RotData";
			this.m_PathList.Add (
				new PathPair (Paths.CncDir.Param + "\\RotParam.dat", "RotData\\RotParam.dat")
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
