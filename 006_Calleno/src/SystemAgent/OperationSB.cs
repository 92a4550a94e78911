/*
 * Runs the system backup flow over two pages, the backup page and a file dialog. Next from the
 * backup page opens the file dialog with the page's source path, an empty string and, when the
 * info page's save disk is a removable drive, a third element set to true. Further Next returns to
 * SYSTEM_FUNC mode. Back from the dialog returns to the backup page, and from the first page it
 * returns to SYSTEM_FUNC.
 */
using System;
using System.IO;
using SystemAgent.Page;
using Calleno.MMICommon.Install_Backup;
using static Calleno.MMICommon.Tools.Disk;

namespace SystemAgent
{
    public class OperationSB : OperationBase
    {
        /*實際使用在操控邏輯中的頁面*/
        private PageSB m_PageSB;
        private PageFileDialog m_PageFileDialog;

        /// <summary>
        /// Constructor
        /// 物件初值設定
        /// </summary>
        public OperationSB()
        {
            m_Operation = EOperation.SYSTEM_BACKUP;
            m_PageSB = (PageSB)PageManager.GetPage(EPageId.SYSTEM_BACKUP);
            m_PageFileDialog = (PageFileDialog)PageManager.GetPage(EPageId.FILE_DIALOG);
            m_FirstPageId = EPageId.SYSTEM_BACKUP;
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
                case EPageId.SYSTEM_BACKUP:
                    SAInfo backupInfo = (SAInfo)SA.GetInfoPage();
                    // The checks run in order, so a missing info object or save disk falls through
                    // to the two-element array instead of throwing.
                    if ((backupInfo != null) && (backupInfo.SaveDisk != null) && (backupInfo.SaveDisk.DriveType == DriveType.Removable))
                    {
                        this.fireNextPage(EPageId.FILE_DIALOG, new Object[] { m_PageSB.SrcPath, "", true });     //USB Disk設定為輸入型式
                    }
                    else
                    {
                        this.fireNextPage(EPageId.FILE_DIALOG, new Object[] { m_PageSB.SrcPath, "" });
                    }
                    break;
                // Reached only when the last-page check above did not already leave the operation.
                case EPageId.FILE_DIALOG:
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
                case EPageId.SYSTEM_BACKUP:
                    // Back on the backup page does nothing here; the first-page check above
                    // handles leaving.
                    break;
                case EPageId.FILE_DIALOG:
                    this.fireBackPage(EPageId.SYSTEM_BACKUP, null);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 非虛擬
        #endregion
    }
}
