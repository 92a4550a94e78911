/*
 * Runs a wizard that removes PrdMMIRes content: a FILE_DIALOG path choice, then CONFIRM, then
 * FINISH, after which Next always returns to MAIN. The chosen path is handed to the confirm page
 * and read back from it for SA.RemoveResDir. A non-empty message from that call is shown as the
 * result; otherwise the finish page tells the user to go back to the SA screen and exit so the
 * removal completes during booting.
 */
using System.Windows.Forms;
using System.Net.Sockets;
using Microsoft.Win32;
using SystemAgent.Page;

namespace SystemAgent
{
    public class OperationPrdMMIResRemove : OperationBase
    {
        private PageFileDialog m_PageFileDialog;
        private PageConfirm m_PageConfirm;
        private PageFinish m_PageFinish;

        public OperationPrdMMIResRemove()
        {
            this.m_Operation = EOperation.PRDMMIRES_REMOVE;

            this.m_PageFileDialog = (PageFileDialog)PageManager.GetPage(EPageId.FILE_DIALOG);
            this.m_PageConfirm = (PageConfirm)PageManager.GetPage(EPageId.CONFIRM);
            this.m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            this.m_FirstPageId = EPageId.FILE_DIALOG;
            this.m_LastPageId = EPageId.FINISH;
            this.m_NextOperation = EOperation.MAIN;
        }

        public override void DoNext()
        {
            // This operation keeps no success flag, so FINISH never exits the application.
            if (isLastPage())
            {
                fireModeChange(m_NextOperation);
            }
            else
            {
                string szMsg;

                DialogResult dialogResult;
                switch (m_ActivePageId)
                {
                    case EPageId.FILE_DIALOG:
                        // Picking the PrdMMIRes root itself, matched by exact string comparison,
                        // asks for an extra OK before continuing; Cancel leaves the user on the
                        // file dialog.
                        if (this.m_PageFileDialog.FilePath == @"\DiskC\PrdMMIRes")
                        {
                            dialogResult = MessageBox.Show("確定刪除所有準系統(Remove all PrdMMIRes files)?", "",
                                                           MessageBoxButtons.OKCancel, MessageBoxIcon.None,
                                                           MessageBoxDefaultButton.Button1);

                            if (dialogResult == DialogResult.Cancel)
                            {
                                return;
                            }
                        }

                        // The confirm page carries the path on, and the CONFIRM step reads it from
                        // there rather than from the file dialog.
                        firePageChange(EPageId.CONFIRM, this.m_PageFileDialog.FilePath);

                        break;
                    case EPageId.CONFIRM:
                        szMsg = "";

                        // szMsg is reset just before, so any text after the call came back through
                        // the ref argument and is shown on FINISH as the outcome.
                        SA.RemoveResDir(m_PageConfirm.FilePath, false, ref szMsg);

                        if (szMsg.Length != 0)
                        {
                            firePageChange(EPageId.FINISH, szMsg);

                            break;
                        }

                        // Reached only when szMsg stayed empty.
                        Calleno.MMICommon.Tools.Disk.WaitFileWriteBackDisk();

                        szMsg = "請務必先按\"下一步\"回到SA畫面，再按\"離開\"鍵結束SA程序 進入開機程序，此時準系統檔案才會完整被移除。\r\n" +
                                    "(Please press \"NEXT\" return to SA main screen, then press \"EXIT\" return to system booting, and PrdMMIRes contains will be removed during system booting.)";

                        firePageChange(EPageId.FINISH, szMsg);

                        break;
                }
            }
        }

        public override void DoBack()
        {
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);
            }
            else
            {
                switch (m_ActivePageId)
                {
                    case EPageId.CONFIRM:
                        firePageChange(EPageId.FILE_DIALOG);
                        break;
                }
            }
        }
    }
}
