/*
 * Runs the system restore flow over the restore page and a file dialog. Next from the restore page
 * opens the file dialog with no preset path (first element null) and an empty string, plus a third
 * element set to true when the info page's save disk is a removable drive. Further Next returns to
 * SYSTEM_FUNC mode. Back from the dialog returns to the restore page, and from the first page it
 * returns to SYSTEM_FUNC.
 */
using System;
using System.IO;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;
using SystemAgent.Page;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.MMICommon;

namespace SystemAgent
{
    public class OperationSR : OperationBase
    {
        /*實際使用在操控邏輯中的頁面*/
        private PageSR m_PageSR;
        private PageFileDialog m_PageFileDialog;

        /// <summary>
        /// 初值設定
        /// </summary>
        public OperationSR()
            : base()
        {
            m_Operation = EOperation.SYSTEM_RESTORE;
            m_PageSR = (PageSR)PageManager.GetPage(EPageId.SYSTEM_RESTORE);
            m_PageFileDialog = (PageFileDialog)PageManager.GetPage(EPageId.FILE_DIALOG);
            m_FirstPageId = EPageId.SYSTEM_RESTORE;
            m_LastPageId = EPageId.FILE_DIALOG;
            m_NextOperation = EOperation.SYSTEM_FUNC;
        }

        #region 覆蓋基底方法

        /// <summary>
        /// 覆蓋基底的DoNext()
        /// </summary>
        public override void DoNext()
        {
            if (this.isLastPage())
            {
                this.fireModeChange(m_NextOperation);
                return;
            }

            switch (m_ActivePageId)
            {
                case EPageId.SYSTEM_RESTORE:
                    SAInfo restoreInfo = (SAInfo)SA.GetInfoPage();
                    // Short-circuit order lets a null info object or save disk fall through to the
                    // two-element data array without throwing.
                    if ((restoreInfo != null) && (restoreInfo.SaveDisk != null) && (restoreInfo.SaveDisk.DriveType == DriveType.Removable))
                    {
                        this.fireNextPage(EPageId.FILE_DIALOG, new Object[] { null, "", true });
                    }
                    else
                    {
                        this.fireNextPage(EPageId.FILE_DIALOG, new Object[] { null, "" });
                    }
                    break;
                case EPageId.FILE_DIALOG:
                    // Reached only when the last-page check above did not already leave the
                    // operation.
                    this.fireModeChange(m_NextOperation);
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
                case EPageId.SYSTEM_RESTORE :
                    // No action here; the first-page check above handles leaving from this page.
                    break;
                case EPageId.FILE_DIALOG:
                    // Uses m_FirstPageId rather than a literal id, so it follows whatever first
                    // page the constructor sets.
                    this.fireBackPage(m_FirstPageId, null);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region non virtual 內部
        #endregion
    }
}
