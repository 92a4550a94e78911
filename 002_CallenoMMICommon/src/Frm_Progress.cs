using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Modal progress window that transfers a list of items one after another. A subclass starts
    /// one item in DoTransfer and reports its end through Finished, from any thread; it sets
    /// TotalProgress and CurrentProgress and calls Refresh to move the bar. Start returns once
    /// every item is done, one has failed or the operator has stopped; the Stopped event tells
    /// which, with StoppedParameter handed back as CallBackParameter.
    /// </summary>
    public abstract class Frm_Progress<T> : Form
    {
        public struct TStoppedPara
        {
            public string SuccessMessage;
            public string FailMessage;
            public Calleno.OpenCNC.OcApiTCP.TModifyMethods Method;
        }

        public enum TFinish { Completed, Failed, UserStopped }

        public class StoppedArgs : EventArgs
        {
            public TFinish FinishStatus;
            public object CallBackParameter;

            public StoppedArgs(TFinish status, object parameter)
            {
                FinishStatus = status;
                CallBackParameter = parameter;
            }
        }

        public event EventHandler<StoppedArgs> Stopped;
        public object StoppedParameter;

        protected uint TotalProgress;
        protected uint CurrentProgress;

        private delegate void FinishedCallback(bool bSuccess);
        private List<T> m_Items;
        private int m_nIndex;
        private volatile bool m_bEnded;
        private TFinish m_Status;
        private Label m_lblItem = new Label();
        private ProgressBar m_pbItem = new ProgressBar();
        private Button m_btnStop = new Button();

        protected Frm_Progress()
        {
            ClientSize = new Size(400, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            KeyPreview = true;
            m_lblItem.SetBounds(10, 10, 380, 20);
            m_pbItem.SetBounds(10, 40, 380, 20);
            m_btnStop.SetBounds(310, 72, 80, 28);
            m_btnStop.Text = "Stop";
            m_btnStop.Click += new EventHandler(Stop_Click);
            Controls.Add(m_lblItem);
            Controls.Add(m_pbItem);
            Controls.Add(m_btnStop);
        }

        /// <summary>
        /// Starts the item and gives its name and size; false when it can't be started.
        /// </summary>
        protected abstract bool DoTransfer(T Item, ref string szItemName, ref uint nItemSize);

        /// <summary>
        /// Stops the item under way when the operator stops.
        /// </summary>
        protected abstract void TerminateTransfer();

        public void Start(List<T> Items)
        {
            m_Items = Items;
            m_nIndex = -1;
            m_bEnded = false;
            ShowDialog();
            if (Stopped != null)
                Stopped(this, new StoppedArgs(m_Status, StoppedParameter));
        }

        /// <summary>
        /// The current item has ended: the next one starts, or the window closes on a failure.
        /// </summary>
        protected void Finished(bool bSuccess)
        {
            if (m_bEnded)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new FinishedCallback(Finished), new object[] { bSuccess });
                return;
            }
            if (bSuccess)
                NextItem();
            else
                End(TFinish.Failed);
        }

        public override void Refresh()
        {
            m_pbItem.Value = (TotalProgress == 0) ? 0 : (int)(Math.Min(CurrentProgress, TotalProgress) * 100L / TotalProgress);
            base.Refresh();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            NextItem();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
                Stop_Click(this, EventArgs.Empty);
        }

        private void NextItem()
        {
            m_nIndex++;
            if (m_nIndex >= m_Items.Count)
            {
                End(TFinish.Completed);
                return;
            }
            string szItemName = "";
            uint nItemSize = 0;
            CurrentProgress = 0;
            if (!DoTransfer(m_Items[m_nIndex], ref szItemName, ref nItemSize))
            {
                End(TFinish.Failed);
                return;
            }
            m_lblItem.Text = (m_nIndex + 1).ToString() + "/" + m_Items.Count.ToString() + "  " + szItemName;
            TotalProgress = nItemSize;
            Refresh();
        }

        private void Stop_Click(object sender, EventArgs e)
        {
            if (m_bEnded)
                return;
            TerminateTransfer();
            End(TFinish.UserStopped);
        }

        private void End(TFinish status)
        {
            if (m_bEnded)
                return;
            m_bEnded = true;
            m_Status = status;
            Close();
        }
    }
}
