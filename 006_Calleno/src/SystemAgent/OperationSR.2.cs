/*
 * Runs the system restore wizard: SYSTEM_RESTORE selection, then FILE_DIALOG only when
 * RESTORE_FILE is chosen, then CONFIRM and FINISH. The branch is taken in SBSelectToNextPage and
 * mirrored on the way back by ConfirmToPreviousPage, both testing m_PageSR.SelectRestoreItem. The
 * confirm step passes the confirm page's path and name with the selected item to
 * SA.DoRestoreSysData. m_bProcessSuccess, cleared in Enter, then decides on FINISH whether Next
 * quits the application or returns to MAIN.
 */
using System.Windows.Forms;
using System.Net.Sockets;
using Microsoft.Win32;
using SystemAgent.Page;

namespace SystemAgent
{
    public class OperationSR : OperationBase
    {
        private PageSR m_PageSR;
        private PageFileDialog m_PageFileDialog;
        private PageConfirm m_PageConfirm;
        private PageFinish m_PageFinish;

        public OperationSR()
        {
            this.m_Operation = EOperation.SYSTEM_RESTORE;

            this.m_PageSR = (PageSR)PageManager.GetPage(EPageId.SYSTEM_RESTORE);
            this.m_PageFileDialog = (PageFileDialog)PageManager.GetPage(EPageId.FILE_DIALOG);
            this.m_PageConfirm = (PageConfirm)PageManager.GetPage(EPageId.CONFIRM);
            this.m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            this.m_FirstPageId = EPageId.SYSTEM_RESTORE;
            this.m_LastPageId = EPageId.FINISH;
            this.m_NextOperation = EOperation.MAIN;
        }
        public override void Enter()
        {
            this.m_bProcessSuccess = false;
            this.firePageChange(this.m_FirstPageId, true);
        }

        public override void DoNext()
        {
            if (isLastPage())
            {
                // Only a successful restore ends the program; otherwise Next returns to MAIN.
                if (this.m_bProcessSuccess)
                {
                    System.Windows.Forms.Application.Exit();
                    return;
                }

                fireModeChange(m_NextOperation);
            }
            else
            {
                switch (m_ActivePageId)
                {
                    case EPageId.SYSTEM_RESTORE:
                        SBSelectToNextPage();
                        break;
                    case EPageId.FILE_DIALOG:
                        FileDialogToConfirmPage();
                        break;
                    case EPageId.CONFIRM:
                        ConfirmToFinishPage();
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
                    case EPageId.FILE_DIALOG:
                        firePageChange(EPageId.SYSTEM_RESTORE);
                        break;
                    case EPageId.CONFIRM:
                        ConfirmToPreviousPage();
                        break;
                }
            }
        }

        private void SBSelectToNextPage()
        {
            if (this.m_PageSR != null)
            {
                if (m_PageSR.SelectRestoreItem == ESelectRestore.RESTORE_FILE)
                {
                    firePageChange(EPageId.FILE_DIALOG);
                }
                else
                {
                    // Items other than RESTORE_FILE skip the file dialog and hand the confirm page
                    // an empty path.
                    firePageChange(EPageId.CONFIRM, "");
                }
            }
        }

        private void FileDialogToConfirmPage()
        {
            if (this.m_PageFileDialog != null)
            {
                // An empty file name keeps the user on the file dialog after the message.
                if (m_PageFileDialog.FileName.Length == 0)
                {
                    MessageBox.Show("沒有檔案被選擇(No file has chosen)");
                    return;
                }

                firePageChange(EPageId.CONFIRM,
                    this.m_PageFileDialog.FilePath,
                    this.m_PageFileDialog.FileName);
            }
        }

        private void ConfirmToFinishPage()
        {
            string szError = "";

            if (this.m_PageConfirm != null)
            {
                // Path and name are read from the confirm page rather than the file dialog, so
                // they are whatever the previous step passed on.
                this.m_bProcessSuccess = SA.DoRestoreSysData(this.m_PageConfirm.FilePath, this.m_PageConfirm.FileName, this.m_PageSR.SelectRestoreItem, ref szError);

                // Any error text sends the user to FINISH with that text, even when the call
                // returned true.
                if (!this.m_bProcessSuccess || szError.Length != 0)
                {
                    firePageChange(EPageId.FINISH, szError);
                    return;
                }

                // Called only on the success path, before the completion text is shown.
                Calleno.MMICommon.Tools.Disk.WaitFileWriteBackDisk();

                szError = "系統還原前置程序完成(The pre-process of restoring  system data has finished.)";

                firePageChange(EPageId.FINISH, szError);

            }
        }

        private void ConfirmToPreviousPage()
        {
            // Uses the same test as SBSelectToNextPage, so Back returns to whichever page led to
            // CONFIRM.
            if (this.m_PageSR.SelectRestoreItem == ESelectRestore.RESTORE_FILE)
            {
                firePageChange(EPageId.FILE_DIALOG);
            }
            else
            {
                firePageChange(EPageId.SYSTEM_RESTORE);
            }
        }
    }
}
