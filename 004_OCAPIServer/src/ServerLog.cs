/*
 * Timestamps each message, passes it to UILogEvent subscribers and appends it to the log file. An
 * unnamed, process-local mutex keeps file writes from several threads apart. LogFileInit runs at
 * startup, keeps two earlier logs by rotation and empties the current one.
 */
using System;
using System.IO;
using System.Threading;

namespace OCAPIServer
{ 
    public class ServerLog
    {
        public delegate void UILogCallBack(string szTxt);
        public static event UILogCallBack UILogEvent;

        static private Mutex m_WriterMutex = new Mutex();
        static private StreamWriter m_StreamWriter;
        // the log that CncMon shows (Scr_DipoleLog), and its two earlier ones
        private const string m_szServerLogPath = @"\DiskC\ServLOG.txt";
        private const string m_szServerLogPathBak1 = @"\DiskC\ServLOG_1.txt";
        private const string m_szServerLogPathBak2 = @"\DiskC\ServLOG_2.txt";

        static public void LogFileInit()
        {
            if (File.Exists(m_szServerLogPathBak1))
            {
                // _1 is copied to _2 before the current log overwrites _1, so the older content is
                // moved first and is not lost.
                File.Copy(m_szServerLogPathBak1, m_szServerLogPathBak2, true);
            }
            
            if (File.Exists(m_szServerLogPath))
            {
                File.Copy(m_szServerLogPath, m_szServerLogPathBak1, true);
            }

            FileStream fs = File.Create(m_szServerLogPath);
            fs.Close();
        }

        static public void LogMsg(string szMessage)
        {
            DateTime crtTime = System.DateTime.Now;
            // Local time in the default DateTime format is prefixed, e.g. "[<time>] Server start".
            szMessage = "[" + crtTime.ToString() + "] " + szMessage;

            if (UILogEvent != null)
            {
                // Subscribers run on the caller's thread, outside the mutex and before the file
                // write.
                UILogEvent(szMessage);
            }

            m_WriterMutex.WaitOne();
            try
            {
                // write to log file
                m_StreamWriter = new StreamWriter(m_szServerLogPath, true); // Create log file if not exist
                m_StreamWriter.WriteLine(szMessage);
                m_StreamWriter.Close();
            }
            finally
            {
                // The finally releases the mutex even when the write throws, so later callers are
                // not blocked.
                m_WriterMutex.ReleaseMutex();
            }
        }
    }
}
