using System.Windows.Forms;
using Calleno.MMICommon;

namespace CncMon
{
    /// <summary>
    /// A message with a title, shown without buttons on a thread of its own while the caller works;
    /// the caller ends it by aborting the thread that runs ThreadProc.
    /// </summary>
    public class ThreadWithMessage
    {
        private string m_szTitle;
        private string m_szMessage;

        public ThreadWithMessage(string szTitle, string szMessage)
        {
            m_szTitle = szTitle;
            m_szMessage = szMessage;
        }

        public void ThreadProc()
        {
            Frm_MMIMessageBox box = new Frm_MMIMessageBox(Frm_MMIMessageBox.InputButton.None);
            box.SetLayout(m_szMessage, m_szTitle, "");
            box.Auto = true;
            try
            {
                Application.Run(box);
            }
            finally
            {
                box.Dispose();
            }
        }
    }
}
