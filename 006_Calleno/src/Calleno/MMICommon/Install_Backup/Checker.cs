/*
 * Keeps an external checker program current and runs it. Update replaces Checker.exe with
 * Checker.new only when the new file reports a higher version, and otherwise deletes the new file.
 * Execute starts the program, waits for it to exit and, on a positive exit code, loads its message
 * file into ErrorMessage.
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
        #region enum

        public enum Err
        {
            Success = 0,
            UnzipFail,
            Unknow
        }
        #endregion

        #region static member

        private const string m_szChecker = @"DiskC\Shared\Dotnet\Checker.exe";
        private const string m_szCheckerNew = @"DiskC\Shared\Dotnet\Checker.new";
        private const string m_szCheckerMsg = @"CheckerMsg.txt";

        #endregion

        #region constructor
        // constructor
        public Checker()
        {
        }
        #endregion

        #region public property

        public string NewName
        {
            get
            {
                return m_szCheckerNew;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return m_szErrMsg;
            }
        }

        /// <summary>
        /// Stays empty until Execute sees a positive exit code while CheckerMsg.txt exists, and it
        /// is not cleared between runs.
        /// </summary>
        private string m_szErrMsg = "";
        #endregion

        #region public method

        public void Update()
        {
            System.Version currentVer = File.GetVersion(m_szChecker);
            System.Version newVer = File.GetVersion(m_szCheckerNew);

            // Equal versions do not count as newer, so in that case the pending file is removed
            // instead of renamed.
            if (newVer > currentVer)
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
            Process p = File.CheckAndExecute(m_szChecker, null);
            // Blocks the calling thread until the checker exits.
            p.WaitForExit();
            int ReturnCode = p.ExitCode;
            if (ReturnCode > 0)
            {
                ReadErrorMsg();
            }
            return ReturnCode;
        }
        #endregion

        #region private method

        private void ReadErrorMsg()
        {
            // The file name is relative, so it is resolved against the process's current
            // directory.
            if (System.IO.File.Exists(m_szCheckerMsg))
            {
                StreamReader reader = new StreamReader(m_szCheckerMsg);
                m_szErrMsg = reader.ReadToEnd();
                reader.Close();
            }
        }
        #endregion
    }
}
