/*
 * Runs the image-upgrade wizard over three shared pages: file dialog, confirm and finish. The
 * constructor fetches the page instances from PageManager and sets the first page, the last page
 * and the operation to return to. DoNext moves forward: the chosen path and name go to the confirm
 * page, and the confirm page runs SA.InstallImage and shows the outcome on the finish page.
 * m_bProcessSuccess, set by the install, decides whether Next may leave the finish page.
 */
using System;
using System.Windows.Forms;


using SystemAgent.Page;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon;


namespace SystemAgent
{
    public partial class OperationImgUpgrade : OperationBase
    {
		/// <summary>
		/// Shown on the finish page only after a successful install, asking the user to cut power
		/// and restart.
		/// </summary>
		private const string szFinishMsg = "映像檔安裝完成，請斷電重新啟動系統進行初始化\n(The process has finished. Please shut down and restart to initialize system.)";

        PageFileDialog m_PageFileDialog = null;
        PageConfirm m_PageConfirm = null;
        PageFinish m_PageFinish = null;
        
        public OperationImgUpgrade()
        {
            m_Operation = EOperation.IMAGE_UPGRADE;
            m_PageFileDialog = (PageFileDialog)PageManager.GetPage(EPageId.FILE_DIALOG);
            m_PageConfirm = (PageConfirm)PageManager.GetPage(EPageId.CONFIRM);
            m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            m_FirstPageId = EPageId.FILE_DIALOG;
            m_LastPageId = EPageId.FINISH;
            m_NextOperation = EOperation.MAIN;
        }

        public override void DoNext()
        {
            if (isLastPage())
            {
                // After a successful install Next does nothing, so the wizard stays on the finish
                // page; only a failed install lets Next return to the main operation.
                if (m_bProcessSuccess)
                    return;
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

                default:
                    break;
            }
        }

        public override void DoBack()
        {
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);
                return;
            }

            switch(m_ActivePageId)
            {
                case EPageId.CONFIRM:
                {
                    firePageChange(EPageId.FILE_DIALOG, null);
                    break;
                }
                case EPageId.FINISH:
                {
                    // There is no way back from the finish page because the install has already
                    // run.
                    break;
                }
            }

            
        }

        private void FileDialogToConfirmPage()
        {
            if ( m_PageFileDialog != null )
            {
                // An empty name keeps the wizard on the file dialog and shows a message box
                // instead.
                if (m_PageFileDialog.FileName.Length == 0)
                {
                    MessageBox.Show("沒有檔案被選擇(No file has chosen)");
                    return;
                }
                EPageId nextPageId = EPageId.CONFIRM;
                // Path comes before name; ConfirmToFinishPage later reads both back through
                // m_PageConfirm.
                object[] arg = {m_PageFileDialog.FilePath, m_PageFileDialog.FileName};
                firePageChange(nextPageId, arg);
            }
        }

		/*	Confirm Page */
        private void ConfirmToFinishPage()
        {
			String sMessage = "";
			
			if (m_PageConfirm != null)
			{
				// The result is kept in the field so DoNext on the finish page knows whether to
				// leave.
				m_bProcessSuccess = SA.InstallImage(m_PageConfirm.FilePath, m_PageConfirm.FileName, ref sMessage);
				if (m_bProcessSuccess == false)
				{
					// On failure the finish page shows the message filled in by InstallImage.
					EPageId nextPageId = EPageId.FINISH;
					object[] arg = { sMessage};
					firePageChange(nextPageId, arg);
					return;
				}

				sMessage = szFinishMsg;
                // Written data is flushed to disk before the user is told to cut power.
                Disk.WaitFileWriteBackDisk();
				EPageId nextPageId2 = EPageId.FINISH;
				object[] arg2 = { sMessage };
				firePageChange(nextPageId2, arg2);
			}
            
        }

    }
}
