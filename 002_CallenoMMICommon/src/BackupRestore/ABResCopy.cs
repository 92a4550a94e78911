/*
 * Backs up maker resources and authorization data. AB_OCResCopy copies the whole maker resource
 * root into DiskC\OCRes under the user temp folder. On restore it puts each file found under the
 * zip's OCRes folder at the same relative path below DiskC\OCRes in the destination. AB_AuthoData
 * fills its path list in the constructor and leaves all copying to AB_CommonCopy.
 */
using System.Collections.Generic;
using System.IO;

namespace Calleno.MMICommon.BackupRestore
{
	
	public class AB_OCResCopy : IBackupCopy
	{
		private List<PathPair> m_PathList;

		public AB_OCResCopy (List<PathPair> PathList)
		{
			this.m_PathList = new List<PathPair> ();
			foreach (PathPair path in PathList) {
				this.m_PathList.Add (path);
			}
		}

		public bool CopyCNCDataTo (string szDestFolder)
		{
			string cncfolder = "";
			List<string> lResPath = new List<string> ();
			cncfolder = Paths.Res.Maker.Root;
			// The argument is overwritten, so the copy always lands in UserTmp\DiskC\OCRes, and
			// the method always returns true.
			szDestFolder = Paths.Dir.UserTmp + "\\DiskC\\OCRes";
			Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate (Paths.Res.Maker.Root);
			Calleno.MMICommon.Tools.Disk.Dir.Copy (cncfolder, szDestFolder, true);
			
			return true;
		}

		public void CopyZipDataTo (string szZipDir, string szDesDir)
		{
			string szCncFolder = "\\DiskC\\OCRes";
			List<string> lSrc = new List<string> ();
			Calleno.MMICommon.Tools.Disk.GetAllSubFiles (lSrc, szZipDir + "\\OCRes");
			foreach (string zipFilePath in lSrc) {
				string src = zipFilePath;
				string fileName = Path.GetFileName (src);
				// For Z\OCRes\img\a.bmp, IndexOf plus 5 points at the backslash after OCRes, so
				// des becomes D\DiskC\OCRes\img\a.bmp.
				string des = szDesDir + szCncFolder + src.Substring (src.IndexOf ("OCRes\\") + 5);
				Calleno.MMICommon.Tools.DiskUI.m_FileCopyBox.CopyTo (src, des, true, true);
			}	
		}
	}
	
	public class AB_AuthoData : IBackupItem
	{
		private IBackupCopy m_CopyFunc;
		private List<PathPair> m_PathList;
		private string m_szDirname;

		public AB_AuthoData ()
		{
			this.m_PathList = new List<PathPair> ();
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

		public List<PathPair> GetPathList ()
		{
			return this.m_PathList;
		}

		private void InitPath ()
		{
			m_szDirname = "AuthoData";
			
			string cncAuthoXml = Calleno.MMICommon.AuthoManager.GetMakerBackupXml();
			string szAuthoFileName = Tools.Disk.File.NameAndExt(cncAuthoXml);
			
			if ( szAuthoFileName.Length == 0 ) {
				return ;
			}
			// The backup file name only decides whether this pair is added; the pair always uses
			// Param\Autho.xml on both sides, and with no name the list stays empty.
			this.m_PathList.Add (
			    new PathPair (Paths.Dir.Param+ "\\Autho.xml", Paths.Dir.Param+ "\\Autho.xml")
			);
		}

		private void InitCopyFunc ()
		{
			this.m_CopyFunc = new AB_CommonCopy (this.m_PathList);
		}
		
		
	}

}
