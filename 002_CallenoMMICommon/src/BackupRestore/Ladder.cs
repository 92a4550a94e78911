/*
 * Backup item for the ladder program and its PLC alarm string files in three languages. The
 * constructor fills the CNC-to-zip path pairs and then picks the copier from the connection mode.
 * Every copy or restore call is passed straight to that copier.
 */
namespace Calleno.MMICommon.BackupRestore
{
	public class Ladder : IBackupItem
	{
		private IBackupCopy m_CopyFunc;
		private System.Collections.Generic.List<PathPair> m_PathList;
		private string m_szDirname;

		public Ladder ()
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
			this.m_szDirname = "Ladder";
			string szCNCPath = "";
			string szZipPath = "";
			// The zip side is a path relative to the archive, and every entry sits under the
			// Ladder folder.
			this.m_PathList.Add (
				new PathPair (Paths.CncDir.Ladder + "\\cnc.lad", "Ladder\\cnc.lad")
			);

			szCNCPath = Paths.Res.Maker.Common + "\\String\\AlarmPLC_COM.xml";
			szZipPath = m_szDirname + "\\AlarmPLC_COM.xml";
			this.m_PathList.Add (
				new PathPair (szCNCPath, szZipPath)
			);

			szCNCPath = Paths.Res.Maker.CHT + "\\String\\AlarmPLC_CHT.xml";
			szZipPath = m_szDirname + "\\AlarmPLC_CHT.xml";
			this.m_PathList.Add (
				new PathPair (szCNCPath, szZipPath)
			);

			szCNCPath = Paths.Res.Maker.CHS + "\\String\\AlarmPLC_CHS.xml";
			szZipPath = m_szDirname + "\\AlarmPLC_CHS.xml";
			this.m_PathList.Add (
				new PathPair (szCNCPath, szZipPath)
			);
		}

		private void InitCopyFunc ()
		{
			// In TCP mode CommonDipoleCopy gets the list, otherwise CommonCopy does; the check
			// runs once, so a mode change after construction is not seen.
			if (Calleno.OpenCNC.OcApiTCP.IsTCPMode ()) {
				this.m_CopyFunc = new CommonDipoleCopy (this.m_PathList);
			}
			else {
				this.m_CopyFunc = new CommonCopy (this.m_PathList);
			}
		}
	}
}
