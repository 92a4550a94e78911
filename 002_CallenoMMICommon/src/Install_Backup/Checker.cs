/*
 * Keeps the external Checker program up to date and runs it. Update installs Checker.new over
 * Checker.exe only when the new file's version is higher, and otherwise deletes it. Execute runs
 * the checker and waits for it, and on a positive exit code it loads the checker's message file
 * into ErrorMessage.
 */
using System;
using System.Diagnostics;
using System.IO;
using static Calleno.MMICommon.Tools.Disk;
using File = Calleno.MMICommon.Tools.Disk.File;

namespace Calleno.MMICommon.Install_Backup
{
	public class Checker
	{
		public enum Err
		{
			Success = 0,
			UnzipFail,
			Unknow,
			Fail
		}

		const string m_szChecker = @"DiskC\Shared\Dotnet\Checker.exe";
		const string m_szCheckerNew = @"DiskC\Shared\Dotnet\Checker.new";
		const string m_szCheckerMsg = @"CheckerMsg.txt";

		public string NewName{ get {return m_szCheckerNew; }}
		public string ErrorMessage { get { return m_szErrMsg; } }

		string m_szErrMsg = "";

		public Checker()
		{

		}

		public void Update()
		{
			Version vecold, vecnew;
			vecold = File.GetVersion(m_szChecker);
			vecnew = File.GetVersion(m_szCheckerNew);
			if (vecnew > vecold)
			{
				File.SafeRename(m_szCheckerNew, m_szChecker);
			}
			else
			{
				File.CheckAndRemove(m_szCheckerNew);
			}
		}

		public int Execute()
		{
			Process p;
			p = File.CheckAndExecute (m_szChecker, null);
			// Blocks the calling thread until the checker process exits.
			p.WaitForExit ();
			int exitCode = p.ExitCode;
			if (exitCode > 0)
				ReadErrorMsg ();
			return exitCode;
		}

		void ReadErrorMsg()
		{
			// The message file is a relative path, so it is looked up in the current working
			// directory. When the file is absent, ErrorMessage keeps its previous text.
			if (!System.IO.File.Exists (m_szCheckerMsg))
				return;
			StreamReader sr = new StreamReader (m_szCheckerMsg);
			m_szErrMsg = sr.ReadToEnd ();
			sr.Close ();
		}
	}
}
