/*
 * Progress form that downloads one file over the TCP link. DoTransfer makes sure the local folder
 * exists and starts the download. On success it reports the total size and starts a one-second
 * timer that polls progress and repaints the form on its UI thread. When the download object
 * raises Stopped, the timer is disposed and Finished is called with whether the download ended
 * without error. A mutex guards the timer field so the start, the poll and the stop never touch it
 * at the same time.
 */
using Calleno.OpenCNC;
using System.Threading;
using static Calleno.MMICommon.Tools.Disk;

namespace Calleno.MMICommon
{
    public class Frm_TCPFileDownload : Frm_Progress<TFileTransferParameter>
    {
        private delegate void SafeRefreshCallback();
        private OcApiTCP.FileDownload m_Fp;
        private Timer m_tmrProgressUpdate;
        private Mutex m_TimerMutex;

        public Frm_TCPFileDownload()
        {
            m_Fp = new OcApiTCP.FileDownload();
            m_Fp.Stopped += new OcApiTCP.FileDownloadStoppedEventHandler(TransferStoppedEvent);
            m_TimerMutex = new Mutex(false);
        }

        ~Frm_TCPFileDownload()
        {
            m_Fp.Dispose();
        }

        public void TransferStoppedEvent(OcApiTCP.FileDownload Sender,
                                         OcApiTCP.TErrorCode ErrorNO)
        {
            m_TimerMutex.WaitOne();
            if (m_tmrProgressUpdate != null)
                m_tmrProgressUpdate.Dispose();
            m_tmrProgressUpdate = null;
            m_TimerMutex.ReleaseMutex();
            Finished(ErrorNO == OcApiTCP.TErrorCode.TEC_NoError);
        }

        protected override bool DoTransfer(TFileTransferParameter File, ref string szItemName,
                                           ref uint nItemSize)
        {
            string szDir = Calleno.MMICommon.Tools.Disk.File.Path(File.LocalFileName);
            Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(szDir);

            m_TimerMutex.WaitOne();
            // The mutex is held through Start, so a Stopped event raised meanwhile waits until the
            // timer exists and then disposes it.
            if (m_Fp.Start(File.LocalFileName, File.DestFileName))
            {
                nItemSize = m_Fp.TotalProgress();
                szItemName = File.LocalFileName;
                // The first tick fires at once, then one every 1000 ms.
                m_tmrProgressUpdate = new Timer(new TimerCallback(ProgressUpdateTimer_Elapsed), null, 0, 1000);
                m_TimerMutex.ReleaseMutex();
                return true;
            }
            else
            {
                nItemSize = 0;
                szItemName = "";
                m_TimerMutex.ReleaseMutex();
                return false;
            }
        }

        protected override void TerminateTransfer() { }

        private void SafeRefresh()
        {
            if (InvokeRequired)
            {
                SafeRefreshCallback d = new SafeRefreshCallback(SafeRefresh);
                // Timer callbacks run on a pool thread, so the repaint is passed to the form's own
                // thread.
                this.Invoke(d, new object[] { });
            }
            else
            {
                this.Refresh();
            }
        }

        private void ProgressUpdateTimer_Elapsed(object sender)
        {
            m_TimerMutex.WaitOne();
            // A callback already queued when the timer was disposed sees null here and does
            // nothing.
            if (m_tmrProgressUpdate != null)
            {
                TotalProgress = m_Fp.TotalProgress();
                CurrentProgress = m_Fp.CurrentProgress();
                SafeRefresh();
            }
            m_TimerMutex.ReleaseMutex();
        }
    }
}
