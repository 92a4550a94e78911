/*
 * Drives the software-install wizard across three pages: choose a file, confirm it, and see the
 * result. DoNext moves from FILE_DIALOG to CONFIRM, passing the chosen path and name, and on
 * CONFIRM calls SA.InstallSoftware and shows the returned message on FINISH. On the last page, a
 * successful install exits the application, and any other outcome returns control to the MAIN
 * operation.
 */
using System;
using Calleno.MMICommon;
using System.Windows.Forms;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;

namespace SystemAgent
{
    public class OperationSFInstall : OperationBase
    {
        #region constructor
        public OperationSFInstall()
		{
			m_Operation = EOperation.SOFTWARE_INSTALL;
            // Pages are fetched from PageManager once, here, and cast to their concrete types for
            // reading FileName, FilePath and the like.
            m_PageFileDialog = (SystemAgent.Page.PageFileDialog)SystemAgent.Page.PageManager.GetPage(EPageId.FILE_DIALOG);
            m_PageConfirm = (SystemAgent.Page.PageConfirm)SystemAgent.Page.PageManager.GetPage(EPageId.CONFIRM);
            m_PageFinish = (SystemAgent.Page.PageFinish)SystemAgent.Page.PageManager.GetPage(EPageId.FINISH);

            m_FirstPageId = EPageId.FILE_DIALOG;
            m_LastPageId = EPageId.FINISH;
            m_NextOperation = EOperation.MAIN;
		}
        #endregion

        SystemAgent.Page.PageFileDialog m_PageFileDialog;
        SystemAgent.Page.PageConfirm m_PageConfirm;
        SystemAgent.Page.PageFinish m_PageFinish;

        #region implemented from base class
        public override void DoNext()
        {
            // m_bProcessSuccess is set in ConfirmToFinishPage, so on FINISH it reflects the last
            // install attempt.
            if (isLastPage())
            {
                if (m_bProcessSuccess)
                {
                    Application.Exit();
                    return;
                }
                fireModeChange(m_NextOperation);
                return;
            }

            switch (m_ActivePageId)
            {
                case EPageId.FILE_DIALOG: 
                    FileDialogToConfirmPage(); 
                    break;
                case EPageId.CONFIRM: 
                    ConfirmToFinishPage(); 
                    break;
            }
        }

        public override void DoBack()
        {
            // Back on the first page leaves the wizard for MAIN. On FINISH, Back does nothing, so
            // the user can only move forward.
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);
                return;
            }

            switch (m_ActivePageId)
            {
                case EPageId.CONFIRM: 
                    {
                        firePageChange(EPageId.FILE_DIALOG);
                        break;
                    }

                case EPageId.FINISH: 
                    {
                        break;
                    }
            }
        }
        #endregion

        private void FileDialogToConfirmPage()
        {
            if (m_PageFileDialog != null)
            {
                // An empty file name keeps the wizard on the file page and shows a message;
                // otherwise CONFIRM receives the path and name in that order.
                if (m_PageFileDialog.FileName.Length == 0)
                {
                    MessageBox.Show("沒有檔案被選擇(No file has chosen)");
                    return;
                }
                firePageChange(EPageId.CONFIRM, new object[] { m_PageFileDialog.FilePath, m_PageFileDialog.FileName });
            }
        }

        private void ConfirmToFinishPage()
        {
            String msg = "";

            if (m_PageConfirm != null)
            {
                // msg is passed by ref so that the failure text set by the install call can be
                // shown on FINISH.
                m_bProcessSuccess = SA.InstallSoftware(m_PageConfirm.FilePath, m_PageConfirm.FileName, true, ref msg);

                //===== Failed, show the message and return
                if (!m_bProcessSuccess)
                {
                    firePageChange(EPageId.FINISH, new object[] { msg });
                    return;
                }

                msg = "軟體安裝前置程序完成(The pre-process of installing software has finished.)";

                // Runs only on success, before the finish page is shown.
                Disk.WaitFileWriteBackDisk();

                firePageChange(EPageId.FINISH, new object[] { msg });

                return;

            }
        }
    }
}
