/*
 * Runs the LCD-resolution mode as two pages, the selection page and then the finish page. Next on
 * the selection page applies the chosen resolution through Platform.SetLcdResolution, turns the
 * result code into a bilingual message and shows it on the finish page. Next on the finish page
 * returns to the main mode. Back acts only on the first page, so Back on the finish page does
 * nothing.
 */
using System;
using System.Windows.Forms;
using SystemAgent.Page;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace SystemAgent
{
    public class OperationSetLcd : OperationBase
    {
        SystemAgent.Page.PageSetLcd m_PageSetLcd;
        SystemAgent.Page.PageFinish m_PageFinish;

        public OperationSetLcd()
            : base()
        {
            m_Operation = EOperation.SET_LCD;
            m_PageSetLcd = (PageSetLcd)PageManager.GetPage(EPageId.SET_LCD);
            m_PageFinish = (PageFinish)PageManager.GetPage(EPageId.FINISH);

            m_FirstPageId = EPageId.SET_LCD;
            m_LastPageId = EPageId.FINISH;

            m_NextOperation = EOperation.MAIN;
        }

        public override void Enter()
        {
            m_bProcessSuccess = false;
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
                if (m_PageSetLcd != null)
                {
                    // Starts as NotSupport, so a selection outside the three listed resolutions
                    // reports the not-supported message without calling the platform.
                    Calleno.MMICommon.PlatformApiEnum.PAPI_LcdResResult _PAPI_LcdResResult = Calleno.MMICommon.PlatformApiEnum.PAPI_LcdResResult.NotSupport;
                    string szMsg = "";

                    switch (m_PageSetLcd.SelectLcdDpi)
                    {
                        case ELcdDpi.LCD_1024x768:
                            _PAPI_LcdResResult = Calleno.MMICommon.Platform.SetLcdResolution(Calleno.MMICommon.PlatformEnum.ScrResolution.E1024x768);
                            break;
                        case ELcdDpi.LCD_800x600:
                            _PAPI_LcdResResult = Calleno.MMICommon.Platform.SetLcdResolution(Calleno.MMICommon.PlatformEnum.ScrResolution.E800x600);
                            break;
                        case ELcdDpi.LCD_800x480:
                            _PAPI_LcdResResult = Calleno.MMICommon.Platform.SetLcdResolution(Calleno.MMICommon.PlatformEnum.ScrResolution.E800x480);
                            break;
                    }

                    // A result code not listed here leaves szMsg empty, and the finish page then
                    // receives an empty message.
                    switch (_PAPI_LcdResResult)
                    {
                        case Calleno.MMICommon.PlatformApiEnum.PAPI_LcdResResult.Success:
                            szMsg = "設定成功, 重開機後生效(Setting success, please reboot to confirm.)";
                            break;
                        case Calleno.MMICommon.PlatformApiEnum.PAPI_LcdResResult.NotSupport:
                            szMsg = "設定失敗, 請使用最新映像檔版本或需要回原廠重刷處理(Setting error, please update image, or need re-flash bootloader.)";
                            break;
                        case Calleno.MMICommon.PlatformApiEnum.PAPI_LcdResResult.ReadWriteFail:
                            szMsg = "設定失敗, 請重試或需要回原廠重刷處理(Setting error, please re-try, or need re-flash bootloader.)";
                            break;
                    }
                    // The finish page is shown whatever the outcome; m_bProcessSuccess stays false
                    // as set in Enter.
                    firePageChange(EPageId.FINISH, new Object[] { szMsg });
                }
            }
        }

        public override void DoBack()
        {
            if (isFirstPage())
            {
                fireModeChange(m_NextOperation);
            }
        }
    }
}
