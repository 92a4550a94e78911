/*
 * Drives the disk A format flow through three pages: the format warning, a second confirmation and
 * a finish page. Next moves FORMAT_CONFIRM to DOUBLE_CONFIRM, and Next on DOUBLE_CONFIRM runs the
 * format and shows FINISH with the outcome text. Next on the last page hands control back to MAIN
 * mode. Back steps back one page, or from the first page also returns to MAIN mode.
 */
using System;
using SystemAgent.Page;

namespace SystemAgent
{
    public class OperationFormatDisk : OperationBase
    {
        /// <summary>
        /// Shown on the finish page in place of the error text when the format succeeds.
        /// </summary>
        private const string m_szFinishMsg = "格式化磁碟機A完成\n(Formating DiskA process has finished.)";

        /*實際使用在操控邏輯中的頁面*/
        private PageFormatConfirm m_PageFormatConfirm;
        private PageDoubleConfirm m_PageDoubleConfirm;
        private PageFinish m_PageFinish;

        /// <summary>
        /// 初值設定
        /// </summary>
        public OperationFormatDisk()
        {
            m_Operation = EOperation.FORMAT_DISKA;
            m_PageFormatConfirm = (PageFormatConfirm)PageManager.GetPage(EPageId.FORMAT_CONFIRM);
            m_PageDoubleConfirm = (PageDoubleConfirm)PageManager.GetPage(EPageId.DOUBLE_CONFIRM);
            m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            m_FirstPageId = EPageId.FORMAT_CONFIRM;
            m_LastPageId = EPageId.FINISH;
            m_NextOperation = EOperation.MAIN;
        }

        #region 覆蓋基底方法

        /// <summary>
        /// 覆蓋基底的DoNext()
        /// </summary>
        public override void DoNext()
        {
            // When the base reports the last page, Next leaves this operation for m_NextOperation
            // without consulting the switch.
            if (this.isLastPage())
            {
                this.fireModeChange(m_NextOperation);
                return;
            }

            switch (m_ActivePageId)
            {
                case EPageId.FORMAT_CONFIRM:
                    this.firePageChange(EPageId.DOUBLE_CONFIRM, null);
                    break;
                case EPageId.DOUBLE_CONFIRM:
                    this.ConfirmToFinishPage();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 覆蓋基底的DoBack()
        /// </summary>
        public override void DoBack()
        {
            if (this.isFirstPage())
            {
                this.fireModeChange(m_NextOperation);
                return;
            }

            switch (m_ActivePageId)
            {
                case EPageId.FORMAT_CONFIRM:
                    this.firePageChange(EPageId.MAIN, null);
                    break;
                case EPageId.DOUBLE_CONFIRM:
                    this.firePageChange(EPageId.FORMAT_CONFIRM, null);
                    break;
                // Back on the finish page leaves the page as it is.
                case EPageId.FINISH:
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region non virtual 內部
        
         /// <summary>
        /// 執行格式化磁碟機A
        /// 並依此結果跳頁至完成頁面
        /// </summary>
        private void ConfirmToFinishPage()
        {
            string szErrMsg = "";

            // If the double-confirm page was not found, nothing runs and the flow stays on the
            // current page.
            if (m_PageDoubleConfirm != null)
            {
                // The call's result decides the text. On success szErrMsg is replaced by
                // m_szFinishMsg; otherwise whatever the call left in it is passed on as the only
                // element of the data array for the finish page.
                m_bProcessSuccess = SA.RunFormatDiskA(ref szErrMsg);
                if (m_bProcessSuccess)
                {
                    szErrMsg = m_szFinishMsg;    
                }
                this.firePageChange(EPageId.FINISH, new Object[] { szErrMsg });
            }
        }
        #endregion
    }
}
