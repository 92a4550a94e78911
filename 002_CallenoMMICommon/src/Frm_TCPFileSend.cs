/*
 * A progress form that sends one file through the TCP file-send API and polls its progress once a
 * second. DoTransfer starts the send and a polling timer; the stopped event tears the timer down
 * and reports the result through Finished. One mutex guards the timer field and the stopped flag,
 * because the event, the timer callback and DoTransfer can run on different threads.
 */
using Calleno.OpenCNC;



namespace Calleno.MMICommon
{
    public class Frm_TCPFileSend : Frm_Progress<TFileTransferParameter>
    {
        OpenCNC.OcApiTCP.FileSend m_Fp;
        System.Threading.Timer m_ProgressUpdateTimer;
        System.Threading.Mutex m_TimerMutex;
        bool m_Stopped;
        public Frm_TCPFileSend()
        {
            this.m_Fp = new Calleno.OpenCNC.OcApiTCP.FileSend();
            this.m_Fp.Stopped += new OpenCNC.OcApiTCP.FileSendStoppedEventHandler(TransferStoppedEvent);
            m_TimerMutex = new System.Threading.Mutex(false);
        }

        ~Frm_TCPFileSend()
        {
            this.m_Fp.Dispose();
        }

        public void TransferStoppedEvent(OpenCNC.OcApiTCP.FileSend Sender, OpenCNC.OcApiTCP.TErrorCode ErrorNO)
        {
            this.m_TimerMutex.WaitOne();
            this.m_Stopped = true;
            if (this.m_ProgressUpdateTimer != null)
                this.m_ProgressUpdateTimer.Dispose();
            this.m_ProgressUpdateTimer = null;
            this.m_TimerMutex.ReleaseMutex();
            // Finished runs after the mutex is released and reports success only for error code 0.
            Finished(ErrorNO == 0);
        }

        protected override bool DoTransfer(TFileTransferParameter File, ref string szItemName, ref uint nItemSize)
        {
            this.m_TimerMutex.WaitOne();
            this.m_Stopped = false;
            this.m_TimerMutex.ReleaseMutex();
            if (this.m_Fp.Start(File.LocalFileName, File.DestFileName))
            {
                nItemSize = this.m_Fp.TotalProgress();
                szItemName = File.LocalFileName;
                this.m_TimerMutex.WaitOne();
                // The send can stop before this point; the flag keeps a timer from being created
                // after the stop handler has already run, which would leave a timer running with
                // nothing to dispose it.
                if (!this.m_Stopped)
                    this.m_ProgressUpdateTimer = new System.Threading.Timer(
                        ProgressUpdateTimer_Elapsed, null, 0, 1000
                        );
                this.m_TimerMutex.ReleaseMutex();
                return true;
            }
            else
            {
                nItemSize = 0;
                szItemName = "";
                return false;
            }
        }
        protected override void TerminateTransfer()
        {
        }


        private delegate void SafeRefreshCallback();
        private void SafeRefresh()
        {
            // Timer ticks run off the UI thread, so Refresh is marshalled to the form's thread
            // through Invoke.
            if (InvokeRequired)
            {
                object[] pList = new object[] { };

                SafeRefreshCallback d = new SafeRefreshCallback(SafeRefresh);
                Invoke(d, pList);
            }
            else
            {
                this.Refresh();
            }

        }

        void ProgressUpdateTimer_Elapsed(object sender)
        {
            this.m_TimerMutex.WaitOne();
            // A tick already queued when the timer is disposed finds the field null and does
            // nothing.
            if (this.m_ProgressUpdateTimer != null)
            {
                this.TotalProgress = this.m_Fp.TotalProgress();
                this.CurrentProgress = this.m_Fp.CurrentProgress();
                SafeRefresh();
            }
            this.m_TimerMutex.ReleaseMutex();
        }

    }
}
