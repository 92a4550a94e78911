/*
 * Turns the system-function menu into a mode switch. The menu is this operation's only page, so
 * isFirstPage and isLastPage both return true, and Back always returns to MAIN mode. Next reads
 * the menu's option list and fires the mode change for the first checked entry.
 */
using SystemAgent.Page;
using static Calleno.MMICommon.Tools.Disk;

namespace SystemAgent
{
    public class OperationSystemFunction : OperationBase
    {
        /*使用中頁面*/
        private PageSysFunc m_PageSysFunc;
        private PageInfo m_PageInfo;

        /// <summary>
        /// 初值設定
        /// </summary>
        public OperationSystemFunction()
        {
            m_Operation = EOperation.SYSTEM_FUNC;
            m_PageSysFunc = (PageSysFunc)PageManager.GetPage(EPageId.SYSTEM_FUNCTION);
            m_PageInfo = (PageInfo)PageManager.GetPage(EPageId.INFO);
            m_FirstPageId = EPageId.SYSTEM_FUNCTION;
            m_LastPageId = EPageId.SYSTEM_FUNCTION;
            m_NextOperation = EOperation.MAIN;
        }

        #region 覆蓋基底方法

        /// <summary>
        /// 覆蓋基底的DoNext()
        /// </summary>
        public override void DoNext()
        {
            switch (m_ActivePageId)
            {
                case EPageId.SYSTEM_FUNCTION:
                    // Entries are tested in order from 0 to 7 and the first checked one wins, so
                    // the list order fixes the mapping: 0 SYSTEM_BACKUP, 1 SYSTEM_RESTORE, 2
                    // INSTALL, 3 AB_RESTORE, 5 OTHER, 6 SET_LCD, 7 FORMAT_DISKA. If entry 4 is the
                    // first checked one, or if none is checked, no mode change fires.
                    if (this.m_PageSysFunc.m_OpItemList[0].Checked)
                    {
                        this.fireModeChange(EOperation.SYSTEM_BACKUP);
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[1].Checked)
                    {
                        this.fireModeChange(EOperation.SYSTEM_RESTORE);
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[2].Checked)
                    {
                        this.fireModeChange(EOperation.INSTALL);
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[3].Checked)
                    {
                        this.fireModeChange(EOperation.AB_RESTORE);
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[4].Checked)
                    {
                        //保留 無小程式設計
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[5].Checked)
                    {
                        this.fireModeChange(EOperation.OTHER);
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[6].Checked)
                    {
                        this.fireModeChange(EOperation.SET_LCD);
                    }
                    else if (this.m_PageSysFunc.m_OpItemList[7].Checked)
                    {
                        this.fireModeChange(EOperation.FORMAT_DISKA);
                    }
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
            // Back ignores the active page and always leaves for m_NextOperation with no data.
            this.fireBackMode(m_NextOperation, null);
        }
        #endregion

        #region non virtual 內部

        /// <summary>
        /// 快速檢查是否為首頁
        /// </summary>
        /// <returns>是首頁:true 其他:false</returns>
        public override bool isFirstPage()
        {
            // Returns true whatever the active page is, and isLastPage below does the same, so
            // base logic treats the menu as both first and last page.
            return true;
        }

        /// <summary>
        /// 快速檢查是否為末頁
        /// </summary>
        /// <returns>是末頁:true 其他:false</returns>
        public override bool isLastPage()
        {
            return true;
        }
        #endregion
    }
}
