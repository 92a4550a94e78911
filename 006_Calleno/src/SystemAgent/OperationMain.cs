/*
 * Controls the main-menu mode: it gathers the menu and selection pages from PageManager and turns
 * the user's choice into either a page change or a switch to another operation mode. DoNext reads
 * PageMain.NextPageID, records it as m_LastPageId and lets the base class's isLastPage test decide
 * what follows. When that test holds, the recorded page is mapped to a mode through the NextOp
 * helpers; otherwise the chosen page is shown. DoBack on the first page asks whether to quit the
 * application and on any other page returns to the main page.
 */
using System.Windows.Forms;
using SystemAgent.Page;

namespace SystemAgent
{
    public class OperationMain : OperationBase
    {
        SystemAgent.Page.PageMain m_PageMain;
        SystemAgent.Page.PageSelectBackup m_PageSelectBackup;
        SystemAgent.Page.PageSelectRestore m_PageSelectRestore;
        SystemAgent.Page.PageSelectInstall m_PageSelectInstall;
        SystemAgent.Page.PageSysFunc m_PageSysFunc;

        public OperationMain()
            : base()
        {
            m_Operation = EOperation.MAIN;
            m_PageMain = (PageMain)PageManager.GetPage(EPageId.MAIN);
            m_PageSelectBackup = (PageSelectBackup)PageManager.GetPage(EPageId.SELECT_BACKUP);
            m_PageSelectRestore = (PageSelectRestore)PageManager.GetPage(EPageId.SELECT_RESTORE);
            m_PageSelectInstall = (PageSelectInstall)PageManager.GetPage(EPageId.SELECT_INSTALL);
            m_PageSysFunc = (PageSysFunc)PageManager.GetPage(EPageId.SYSTEM_FUNCTION);

            // Both start at MAIN; each DoNext call rewrites m_LastPageId to the page the main menu
            // selected.
            m_FirstPageId = EPageId.MAIN;
            m_LastPageId = EPageId.MAIN;
        }

        public override void DoNext()
        {
            // INFO is not shown as a page here, so it is recorded as MAIN and turned into the INFO
            // mode by NextOpMain in the last-page branch.
            if (m_PageMain.NextPageID != EPageId.INFO)
            {
                m_LastPageId = m_PageMain.NextPageID;
            }
            else
            {
                m_LastPageId = EPageId.MAIN;
            }

            if (isLastPage())
            {
                switch (m_LastPageId)
                {
                    case EPageId.MAIN:
                        NextOpMain();
                        break;

                    case EPageId.SELECT_BACKUP:
                        NextOpBackup();
                        break;

                    case EPageId.SELECT_RESTORE:
                        NextOpSelRestore();
                        break;

                    case EPageId.SELECT_INSTALL:
                        NextOpSelInstall();
                        break;

                    case EPageId.SYSTEM_FUNCTION:
                        NextOpSysFunc();
                        break;
                }
            }
            else
            {
                // An INFO selection makes no page change in this branch.
                if (m_PageMain.NextPageID != EPageId.INFO)
                {
                    firePageChange(m_PageMain.NextPageID, null);
                }
            }
        }

        public override void DoBack()
        {
            if (isFirstPage())
            {
                // Exit needs confirmation; Cancel leaves the user on the current page.
                if (MessageBox.Show("確定離開(Exit)?\n(OK:Enter, Cancel:Esc)", "提示(Hint)", MessageBoxButtons.OKCancel,
                   MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                {
                    Application.Exit();
                }
            }
            else
            {
                if (m_PageMain != null)
                {
                    firePageChange(EPageId.MAIN, null);
                }
            }
        }

        private void NextOpMain()
        {
            if (m_PageMain != null)
            {
                // show system information
                fireModeChange(EOperation.INFO);
            }
        }

        private void NextOpBackup()
        {
            if (m_PageSelectBackup != null)
            {
                fireModeChange(EOperation.SYSTEM_BACKUP);
            }
        }

        /// <summary>
        /// MAX_OPERATION_MODE is skipped, so no mode change fires for it.
        /// </summary>
        private void NextOpSelRestore()
        {
            if ((m_PageSelectRestore != null) && (m_PageSelectRestore.SelectRestore != EOperation.MAX_OPERATION_MODE))
            {
                fireModeChange(m_PageSelectRestore.SelectRestore);
            }
        }

        private void NextOpSelInstall()
        {
            if ((m_PageSelectInstall != null) && (m_PageSelectInstall.SelectInstall != EOperation.MAX_OPERATION_MODE))
            {
                fireModeChange(m_PageSelectInstall.SelectInstall);
            }
        }

        /// <summary>
        /// Maps the chosen system function to its operation mode; a value outside the four cases
        /// fires nothing.
        /// </summary>
        private void NextOpSysFunc()
        {
            if (m_PageSysFunc != null)
            {
                switch (m_PageSysFunc.SelectSysFunc)
                {
                    case ESysFunc.RM_OCRES:   // 還原刪除功能
                        fireModeChange(EOperation.OCRES_REMOVE);
                        break;
                    case ESysFunc.RM_PRDMMIRES:   // 還原刪除功能
                        fireModeChange(EOperation.PRDMMIRES_REMOVE);
                        break;
                    case ESysFunc.SET_LCD:
                        fireModeChange(EOperation.SET_LCD);
                        break;
                    case ESysFunc.FORMAT_DISKA:   // 磁碟 A 格式化
                        fireModeChange(EOperation.FORMAT_DISKA);
                        break;
                }
            }
        }
    }
}
