/*
 * Runs the auto-backup restore wizard: the AB_RESTORE selection page, then CONFIRM, then FINISH.
 * DoNext and DoBack branch on m_ActivePageId. The selection step fills m_szFilePath, m_szFileName
 * and m_szFileComment, and the confirm step uses them to check disk space and run the restore.
 * m_bProcessSuccess is cleared in Enter and set by the confirm step; on FINISH it decides whether
 * Next quits the application or returns to the MAIN operation.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net.Sockets;

using Microsoft.Win32;
using SystemAgent.Page;

namespace SystemAgent
{
    public class OperationABRestore : OperationBase
    {
        private PageABRestore m_PageABRestore;
        private PageConfirm m_PageConfirm;
        private PageFinish m_PageFinish;
        /// <summary>
        /// Filled by SA.GetABFileInfo in ABSelectToNextPage and read again in ConfirmToFinishPage,
        /// so the confirm step relies on the selection step having run first.
        /// </summary>
        private string m_szFilePath = "";
        private string m_szFileName = "";
        private string m_szFileComment = "";

        public OperationABRestore()
        {
            this.m_Operation = EOperation.AB_RESTORE;

            this.m_PageABRestore = (PageABRestore)PageManager.GetPage(EPageId.AB_RESTORE);
            this.m_PageConfirm = (PageConfirm)PageManager.GetPage(EPageId.CONFIRM);
            this.m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            this.m_FirstPageId = EPageId.AB_RESTORE;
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
                // Only a successful restore ends the whole program; otherwise Next goes back to
                // MAIN.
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
                    case EPageId.AB_RESTORE:

                        // Choosing the reinstall item hands control to the SOFTWARE_REINSTALL
                        // operation.
                        if (m_PageABRestore.SelectRestoreItem == ESelectRestore.RESTORE_REINSTALLSOFTWARE)
                        {
                            fireModeChange(EOperation.SOFTWARE_REINSTALL);
                        }

                        ABSelectToNextPage();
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
                    case EPageId.CONFIRM:
                        firePageChange(EPageId.AB_RESTORE);
                        break;
                }
            }
        }

        private void ABSelectToNextPage()
        {
            if (this.m_PageABRestore == null)
                return;

            // When CheckABRestoreFile returns false no page change is fired, so the user stays on
            // the selection page.
            if (m_PageABRestore.CheckABRestoreFile())
            {
                SA.GetABFileInfo(this.m_PageABRestore.SelectRestoreItem, ref this.m_szFilePath, ref this.m_szFileComment);

                // Every "Z" is dropped from the comment before it is shown, e.g. "AB01Z" becomes
                // "AB01".
                this.m_szFileComment = this.m_szFileComment.Replace("Z", "");

                // Only the last path part is shown, e.g. \DiskC\Backup\ab.dat gives ab.dat.
                this.m_szFileName = Path.GetFileName(this.m_szFilePath);

                firePageChange(EPageId.CONFIRM, this.m_szFileName, this.m_szFileComment);

            }
        }

        private void ConfirmToFinishPage()
        {
            string szError = "";
            if (this.m_PageConfirm != null)
            {
                // The target disk follows the selected item: RESTORE_DISKC and RESTORE_FILE are
                // checked against \DiskC, RESTORE_DISKA against \DiskA, and any other item fails
                // at once.
                switch (m_PageABRestore.SelectRestoreItem)
                {
                    case ESelectRestore.RESTORE_DISKC:
                    case ESelectRestore.RESTORE_FILE:
                        this.m_bProcessSuccess = Calleno.MMICommon.Tools.Disk.CheckSpace(@"\DiskC", this.m_szFilePath);
                        break;
                    case ESelectRestore.RESTORE_DISKA:
                        this.m_bProcessSuccess = Calleno.MMICommon.Tools.Disk.CheckSpace(@"\DiskA", this.m_szFilePath);
                        break;
                    default:
                        this.m_bProcessSuccess = false;
                        break;
                }

                if (this.m_bProcessSuccess)
                {
                    // The restore runs only when the space check passed.
                    this.m_bProcessSuccess = SA.RunABRestore(this.m_PageABRestore.SelectRestoreItem, m_szFilePath, m_szFileName, ref szError);
                }

                // szError starts empty, so it is non-empty only when SA.RunABRestore set it
                // through the ref argument; a failed space check therefore reaches FINISH with an
                // empty message.
                if (!this.m_bProcessSuccess || szError.Length != 0)
                {
                    firePageChange(EPageId.FINISH, szError);
                    return;
                }

                szError = "自動備份還原前置程序完成(The pre-process of restoring auto-backup data has finished.)";
                // Called only on the success path, before the completion text is shown.
                Calleno.MMICommon.Tools.Disk.WaitFileWriteBackDisk();
                firePageChange(EPageId.FINISH, szError);
            }
        }
    }
}
