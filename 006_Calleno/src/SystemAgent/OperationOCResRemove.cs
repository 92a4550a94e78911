/*
 * Runs the two-page flow that removes the OCRes resource directory. A confirm page comes first,
 * then a finish page showing either the removal error or an instruction, and finally a return to
 * the main operation. Back on the confirm page also returns to the main operation.
 */
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace SystemAgent
{
    public class OperationOCResRemove : OperationBase
    {
        SystemAgent.Page.PageConfirm m_PageConfirm;
        SystemAgent.Page.PageFinish m_PageFinish;
        
        public OperationOCResRemove()
        {
            this.m_Operation = EOperation.OCRES_REMOVE;

            m_PageConfirm = (SystemAgent.Page.PageConfirm)Page.PageManager.GetPage(EPageId.CONFIRM);
            m_PageFinish = (SystemAgent.Page.PageFinish)Page.PageManager.GetPage(EPageId.FINISH);

            m_FirstPageId = EPageId.CONFIRM;
            m_LastPageId = EPageId.FINISH;
            m_NextOperation = EOperation.MAIN;
        }

        public override void Enter()
        {
            // The confirm page receives a single empty string as its data.
            firePageChange(this.m_FirstPageId, new object[] { "" });
        }

        public override void DoNext()
        {
            // On the finish page Next leaves for MAIN; on the confirm page it performs the
            // removal.
            if (isLastPage())
            {
                fireModeChange(m_NextOperation);
            }
            else
            {
                switch (m_ActivePageId)
                {
                    case EPageId.CONFIRM:
                        string szErrMsg = "";                        
                        SA.RemoveResDir("\\DiskC\\OCRes", ref szErrMsg);

                        // A non-empty message from RemoveResDir is treated as failure and shown
                        // unchanged on the finish page.
                        if (szErrMsg.Length != 0)
                        {
                            firePageChange(EPageId.FINISH, new object[] { szErrMsg });
                        }
                        else
                        {
                            // Waits for pending writes to reach the disk before telling the user
                            // to return to the main screen and exit.
                            Calleno.MMICommon.Tools.Disk.WaitFileWriteBackDisk();
                            szErrMsg = "請務必先按\"下一步\"回到SA畫面，再按\"離開\"鍵結束SA程序 進入開機程序，此時人機客製檔案才會完整被移除。\r\n(Please press \"NEXT\" return to SA main screen, then press \"EXIT\" return to system booting, and OCRES contains will be removed during system booting.)";
                            firePageChange(EPageId.FINISH, new object[] { szErrMsg});
                        }
                        break;
                }
            }
        }

        public override void DoBack()
        {
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);
                return;
            }

            switch (m_ActivePageId)
            {
                // Back on the finish page does nothing.
                case EPageId.FINISH:
                    break;
            }
        }
    }
}
