/*
 * Drives the system-backup mode as a page sequence: the backup-choice page, then the file dialog
 * (external backup only), the confirm page and the finish page. DoNext and DoBack switch on the
 * active page. Next on the finish page, or Back on the first page, switches to m_NextOperation,
 * the main mode. The backup itself runs synchronously in ConfirmToFinishPage, which hands the
 * finish page either the text returned by the backup call or a success message.
 */
using System;
using System.Windows.Forms;
using SystemAgent.Page;

namespace SystemAgent
{
    public class OperationSB : OperationBase
    {
        SystemAgent.Page.PageSB m_PageSB;
        SystemAgent.Page.PageFileDialog m_PageFileDialog;
        SystemAgent.Page.PageConfirm m_PageConfirm;
        SystemAgent.Page.PageFinish m_PageFinish;

        public OperationSB()
            : base()
        {
            m_Operation = EOperation.SYSTEM_BACKUP;
            m_PageSB = (PageSB)PageManager.GetPage(EPageId.SYSTEM_BACKUP);
            m_PageFileDialog = (PageFileDialog)PageManager.GetPage(EPageId.FILE_DIALOG);
            m_PageConfirm = (PageConfirm)PageManager.GetPage(EPageId.CONFIRM);
            m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            m_FirstPageId = EPageId.SYSTEM_BACKUP;
            m_LastPageId = EPageId.FINISH;

            m_NextOperation = EOperation.MAIN;
        }

        public override void Enter()
        {
            m_bProcessSuccess = false;
            // Resets the success flag on every entry and passes true as page data, so PageSB's
            // Layout skips its null-data refocus loop.
            firePageChange(m_FirstPageId, new object[] { true });
        }

        public override void DoNext()
        {
            if (isLastPage())
            {
                fireModeChange(m_NextOperation);
            }
            else
            {
                switch (m_ActivePageId)
                {
                    case EPageId.SYSTEM_BACKUP:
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

        /// <summary>
        /// Back on the finish page matches no case and does nothing.
        /// </summary>
        public override void DoBack()
        {
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);    // to system_backup_page->main page
            }
            else
            {
                switch (m_ActivePageId)
                {
                    case EPageId.FILE_DIALOG:
                        firePageChange(EPageId.SYSTEM_BACKUP, null);
                        break;

                    case EPageId.CONFIRM:
                        ConfirmToPreviousPage();
                        break;
                }
            }
        }

        private void SBSelectToNextPage()
        {
            if (m_PageSB != null)
            {
                if (m_PageSB.SelectBackupItem == ESelectBackup.BACKUP_EXTERNAL)
                {
                    firePageChange(EPageId.FILE_DIALOG, null);
                }
                else
                {
                    // Internal backups skip the file dialog and hand the confirm page an empty
                    // path.
                    firePageChange(EPageId.CONFIRM, new Object[] { "" });
                }
            }
        }

        private void FileDialogToConfirmPage()
        {
            if (m_PageFileDialog != null)
            {
                firePageChange(EPageId.CONFIRM, new Object[] { m_PageFileDialog.FilePath });
            }
        }

        private void ConfirmToFinishPage()
        {
            string szMsg = "";

            if (m_PageConfirm != null)
            {
                // szMsg stays empty on success; any returned text is shown as is on the finish
                // page, replacing the success message and skipping the write-back wait.
                SA.DoBackupSysData(m_PageConfirm.FilePath, m_PageConfirm.FileName, m_PageConfirm.FileComment, m_PageSB.SelectBackupItem, ref szMsg);
                if (szMsg.Length != 0)
                {
                    firePageChange(EPageId.FINISH, new Object[] { szMsg });
                    return;
                }

                szMsg = "系統備份完成(System backup process has finished.)";
                // Runs the disk write-back wait before the success message is shown.
                Calleno.MMICommon.Tools.Disk.WaitFileWriteBackDisk();
                firePageChange(EPageId.FINISH, new Object[] { szMsg });
            }
        }

        /// <summary>
        /// Mirrors the forward path, so Back from CONFIRM returns to the file dialog only when
        /// external backup was chosen.
        /// </summary>
        private void ConfirmToPreviousPage()
        {
            if (m_PageSB.SelectBackupItem == ESelectBackup.BACKUP_EXTERNAL)
            {
                firePageChange(EPageId.FILE_DIALOG, null);
            }
            else
            {
                firePageChange(EPageId.SYSTEM_BACKUP, null);
            }
        }
    }
}
