/*
 * Drives the reinstall flow: a confirm page showing the backup software version, then a result
 * page. Enter resets the success flag and shows the confirm page. Next on that page runs
 * SA.ReInstallSoftware and shows INSTALL_FINISH with the error text. The shared m_bProcessSuccess
 * decides what Next does on the FINISH page: exit the application on success, otherwise switch to
 * the MAIN operation.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using SYMERIX.OpenInstaller.Utility;
using SYMERIX.OpenInstaller.Utility.Logging;

using SystemAgent.Page;

namespace SystemAgent
{
    /// <summary>
    /// ReInstall 流程
    /// </summary>
    public class OperationReInstall : OperationBase
    {
        private PageConfirm m_PageConfirm;
        private PageFinish m_PageFinish;

        public OperationReInstall()
        {
            m_Operation = EOperation.SOFTWARE_REINSTALL;

            m_PageConfirm = PageManager.GetPage(EPageId.CONFIRM) as PageConfirm;
            m_PageFinish = PageManager.GetPage(EPageId.FINISH) as PageFinish;

            m_FirstPageId = EPageId.CONFIRM;
            m_LastPageId = EPageId.FINISH;
            m_NextOperation = EOperation.MAIN;
        }

        public override void Enter()
        {
            m_bProcessSuccess = false;

            string szVesion = SA.GetBackupSoftwareVer();
            firePageChange(m_FirstPageId, new object[] { "請按下一步確認重新安裝此軟體版本 : " + szVesion + " " +
                                                         "\nPlease press next to confirm reinstall software ( Version " + szVesion + " )" });
        }

        public override void DoNext()
        {
            switch (m_ActivePageId)
            {
                case EPageId.CONFIRM:
                    ReinstallToFinishPage();
                    break;
                case EPageId.FINISH:
                    if (m_bProcessSuccess)
                    {
                        Application.Exit();
                    }
                    else
                    {
                        fireModeChange(m_NextOperation);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Back on the confirm page leaves this flow for the MAIN operation. On FINISH it shows
        /// LIVE_UPDATE_FINISH with an empty message.
        /// </summary>
        public override void DoBack()
        {
            EPageId pageId = m_ActivePageId;
            switch (pageId)
            {
                case EPageId.CONFIRM:
                    fireModeChange(m_NextOperation);
                    break;
                case EPageId.FINISH:
                    firePageChange(EPageId.LIVE_UPDATE_FINISH, new object[] { "" });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the confirm page was not found, so the flow stays where it is. Success
        /// and failure both end on INSTALL_FINISH, carrying whatever text ReInstallSoftware left in
        /// strErrorMsg.
        /// </summary>
        private void ReinstallToFinishPage()
        {
            string strErrorMsg = "";
            if (m_PageConfirm == null)
            {
                return;
            }

            m_bProcessSuccess = SA.ReInstallSoftware(ref strErrorMsg);
            if (m_bProcessSuccess == false)
            {
                firePageChange(EPageId.INSTALL_FINISH, new object[] { strErrorMsg });
                return;
            }

            // Only the success path waits in Disk.WaitFileWriteBackDisk before the result page
            // appears. The failure branch above skips this wait.
            Disk.WaitFileWriteBackDisk();
            firePageChange(EPageId.INSTALL_FINISH, new object[] { strErrorMsg });

        }
    }
}
