/*
 * Runs a blocking native breakpoint search on a worker thread and reports its progress while it
 * runs. Start stores the file and line, enables a 5-second Windows Forms timer and starts the
 * thread. Each timer tick polls the native percent, data position and busy state and raises
 * GetPercentage. When the native search call returns, the thread reads the same three values once
 * more, stops the timer, raises GetPercentage with the final values and aborts itself. The thread
 * and the timer share the percent, position and busy fields, which ProcessPercentage and IsBusy
 * read back.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

// 用來將原先的 CEMMI_BreakPointSearch 函式和 log 上顯示出來的 timer 分開

namespace Calleno.MMICommon
{
    public class O888800_BPHandler
    {
        //------------------------------------------------------
        public event GetPercentageHandler GetPercentage;
        /// <summary>
        /// Receives the search percent and the file data position. It is raised from the worker
        /// thread when the search ends and from the UI thread on timer ticks, so handlers run on
        /// both threads.
        /// </summary>
        public delegate void GetPercentageHandler(int nPercentage, int nSearchFileDataPosition);

        private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        private Thread m_thrdBreakPoint;

        private string m_szSearchFile = "";
        private int m_nSearchLineNo;
        private int m_nSearchPercent;
        private int m_nBusy;
        /// <summary>
        /// Stays -1 until a timer poll or the end of the search reads a position.
        /// </summary>
        private int m_nSearchFileDataPosition = -1;
        //------------------------------------------------------

        [DllImport("CEMMIAPI.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int CEMMI_BreakPointSearch(string FileName, int lineNo);

        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_BreakPointSearchPercent();

        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_BreakPointIsBusy();

        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern void CEMMI_ExitBreakPointSearch();

        [DllImport("CEMMIAPI.dll", SetLastError = true)]
        public static extern int CEMMI_GetBreakPointSearchDataPosition();

        //------------------------------------------------------

        public O888800_BPHandler()
        {
            m_timer.Tick += new EventHandler(m_timer_Tick);
            m_timer.Interval = 5000;
        }

        public void Start(string szFilePath, int nLineNo)
        {
            m_szSearchFile = szFilePath;
            m_nSearchLineNo = nLineNo;
            m_timer.Enabled = true;
            m_thrdBreakPoint = new Thread(new ThreadStart(BreakPointSearch));
            m_thrdBreakPoint.Priority = ThreadPriority.AboveNormal;
            m_thrdBreakPoint.Start();
        }

        public void ExitBreakPointSearch()
        {
            // Any exception from the native call is swallowed, so stopping never throws.
            try
            {
                CEMMI_ExitBreakPointSearch();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 讀取百分比
        /// </summary>
        public int ProcessPercentage()
        {
            return m_nSearchPercent;
        }

        /// <summary>
        /// 讀取是否忙碌
        /// </summary>
        public int IsBusy()
        {
            return m_nBusy;
        }

        private void BreakPointSearch()
        {
            try
            {
                // Blocks until the native search returns; meanwhile, progress comes only from the
                // timer.
                CEMMI_BreakPointSearch(m_szSearchFile, m_nSearchLineNo);
                m_nSearchPercent = CEMMI_BreakPointSearchPercent();
                m_nSearchFileDataPosition = CEMMI_GetBreakPointSearchDataPosition();
                m_nBusy = CEMMI_BreakPointIsBusy();
                m_timer.Enabled = false;
                if (GetPercentage != null)
                    GetPercentage(m_nSearchPercent, m_nSearchFileDataPosition);
                // Aborting its own thread raises ThreadAbortException, which the first catch
                // swallows.
                m_thrdBreakPoint.Abort();
            }
            catch (ThreadAbortException)
            {
            }
            catch
            {
                // On any other failure the timer stops and percent and busy are set to 0, without
                // raising GetPercentage.
                m_timer.Enabled = false;
                m_nSearchPercent = 0;
                m_nBusy = 0;
                m_thrdBreakPoint.Abort();
            }
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            //Get process percentage
            try
            {
                m_nSearchPercent = CEMMI_BreakPointSearchPercent();
                m_nSearchFileDataPosition = CEMMI_GetBreakPointSearchDataPosition();
                m_nBusy = CEMMI_BreakPointIsBusy();
                if (GetPercentage != null)
                    GetPercentage(m_nSearchPercent, m_nSearchFileDataPosition);
            }
            catch
            {
                m_nSearchPercent = 0;
                m_nBusy = 0;
            }
        }
        //------------------------------------------------------
    }
}
