/*
 * Lets the operator pick a bitmap, checks it, previews it and then writes it as the boot picture,
 * reporting each outcome on a panel. Two child panels fill the screen: a tips panel for messages
 * and a preview panel for the image. ActivePanel records which of them is in front.
 * DoSelectBootPicture opens the file dialog and validates the choice, and only a passing picture
 * reaches the preview. DoUpdateBootPicture then rereads the path from FileDialogBox's static
 * selection, so it depends on that earlier selection. Every result path fills a
 * Scr_SimpleTips.LayoutInfo, links the function keys to "ExitBootPic" and shows the tips panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    public class Scr_SelBootPic : ScreenBase
    {
        /// <summary>
        /// Message panel used for every error, too-old and success report; it is the only child
        /// whose browser actions are forwarded to this screen.
        /// </summary>
        private Scr_SimpleTips m_scrSimpleTips;
        /// <summary>
        /// Shows the chosen bitmap once the format check passes.
        /// </summary>
        private Scr_PreviewPic m_scrPreviewPic;

        /// <summary>
        /// Creates and adds both child panels, then registers the named actions the menu system can
        /// call.
        /// </summary>
        public Scr_SelBootPic()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            if (isLoaded)
            {
            }
        }

        public override void On_Show()
        {
        }

        /// <summary>
        /// Hides whichever panel is in front and clears ActivePanel, so the next show call has
        /// nothing left to hide.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
        }

        /// <summary>
        /// Only these three methods can be reached by action name; the other Do and Handle methods
        /// are called from inside this class.
        /// </summary>
        public void InitFenuActionDic()
        {
            AddAction("DoSelectBootPicture", DoSelectBootPicture);
            AddAction("DoUpdateBootPicture", DoUpdateBootPicture);
            AddAction("DoExitBootPic", DoExitBootPic);
        }

        /// <summary>
        /// Both panels are stretched over the whole screen at the origin; the null checks cover a
        /// resize raised before CreateScreen has created them.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (m_scrSimpleTips != null)
            {
                m_scrSimpleTips.Location = new Point(0, 0);
                m_scrSimpleTips.Size = new Size(Width, Height);
            }
            if (m_scrPreviewPic != null)
            {
                m_scrPreviewPic.Location = new Point(0, 0);
                m_scrPreviewPic.Size = new Size(Width, Height);
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            m_scrSimpleTips = new Scr_SimpleTips();
            m_scrSimpleTips.Text = "Scr_SimpleTips";
            m_scrSimpleTips.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrPreviewPic = new Scr_PreviewPic();
            m_scrPreviewPic.Text = "Scr_PreviewPic";
            Controls.Add(m_scrSimpleTips);
            Controls.Add(m_scrPreviewPic);
        }

        /// <summary>
        /// Always raises the screen switch, brings the tips panel forward if another panel is
        /// active, then passes the action to it. The Handle methods pass a null e here, and
        /// ProcessAction receives it unchanged.
        /// </summary>
        private void DoShowTips(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();

            if (ActivePanel != m_scrSimpleTips)
            {
                if (ActivePanel != null)
                {
                    setScreenHide(ActivePanel);
                }
                setScreenShow(m_scrSimpleTips);
                ActivePanel = m_scrSimpleTips;
            }
            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(sender, e);
            }
        }
        /// <summary>
        /// The dialog starts in the external-device path with "Bootcepc.bmp" as the default name.
        /// On OK, a new MMI first goes back to the system-file view, then every variant shows the
        /// diagnostic menu before validation. The action is forwarded to ActivePanel whether or not
        /// the dialog succeeded.
        /// </summary>
        private void DoSelectBootPicture(object sender, ActionEventArgs e)
        {
            if (FileDialogBox.ShowOpen(ResMap.Lookup("MMI::UpdateBootPic::SelectBMPTitle"), MMIApi.GetParamExternalDevice(), "Bootcepc.bmp") == DialogResult.OK)
            {
                if (Machine.isNewMMI)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("DoBackToSysFile"));
                }
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuDiagnostic"));
                DoShowBootPicTips(sender, e);
            }
            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(sender, e);
            }
        }

        /// <summary>
        /// Builds the full path by joining directory and name with a backslash, so directory
        /// "D:\Pic" and name "a.bmp" give "D:\Pic\a.bmp". A missing file only shows a message box
        /// and leaves the panels as they are.
        /// </summary>
        private void DoShowBootPicTips(object sender, ActionEventArgs e)
        {
            string szFilepath = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
            if (!File.Exists(szFilepath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return;
            }
            //BootPicture must match with ARMVer.
            Upgrade.ErrorCode ErrCode = Upgrade.PrevCheckARMBootPicFormat(szFilepath);
            // PASS loads the preview, links the keys to "BootPicSuccess" and shows it.
            // ERR_OLD_NKVER gets the version message, and every other code goes to the
            // format-error list.
            if (ErrCode == Upgrade.ErrorCode.PASS)
            {
                m_scrPreviewPic.SetPicturePath(szFilepath);
                CustomApi.Fbr_FunctionKey.LinkTo("BootPicSuccess");
                DoShowPrevPicture(sender, e);
                return;
            }
            else if (ErrCode == Upgrade.ErrorCode.ERR_OLD_NKVER)
            {
                HandleImageTooOld(sender, e);
            }
            else
            {
                HandleBMPFormatFail(ErrCode);
            }
        }
        /// <summary>
        /// Unlike DoShowTips, this raises the screen switch only when the panel actually changes,
        /// after the old panel is hidden. It uses setScreenFront rather than setScreenShow.
        /// </summary>
        private void DoShowPrevPicture(object sender, EventArgs e)
        {
            if (ActivePanel != m_scrPreviewPic)
            {
                if (ActivePanel != null)
                {
                    setScreenHide(ActivePanel);
                }
                RaiseSwitchScreen();
                setScreenFront(m_scrPreviewPic);
                ActivePanel = m_scrPreviewPic;
            }
        }

        /// <summary>
        /// Platform.isARM picks the ARM or x86 writer; both read the path from the last dialog
        /// selection. Each branch finishes by showing a success or failure tips panel.
        /// </summary>
        private void DoUpdateBootPicture(object sender, EventArgs e)
        {
            Upgrade.ErrorCode ErrCode = Upgrade.ErrorCode.ERR_BOOTSECTION;
            Scr_SimpleTips.LayoutInfo tips = new Scr_SimpleTips.LayoutInfo();
            if (Platform.isARM)
            {
                ErrCode = Upgrade.ARMBootPicture(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName);
                if (ErrCode != Upgrade.ErrorCode.PASS)
                {
                    HandleARMUpdateBootPicFail(ErrCode);
                    return;
                }
                HandleARMUpdateBootPicSuccess();
                return;
            }

            ErrCode = Upgrade.X86BootPicture(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName);
            if (ErrCode != Upgrade.ErrorCode.PASS)
            {
                HandleX86UpdateBootPicFail(ErrCode);
                return;
            }
            HandleX86UpdateBootPicSuccess();
        }

        /// <summary>
        /// Returns to the system-file view on a new MMI, or to the diagnostic menu otherwise. The
        /// function-key set depends on whether the machine uses the 5-key layout. Clearing
        /// ActivePanel here means the next show call hides nothing first.
        /// </summary>
        private void DoExitBootPic(object sender, EventArgs e)
        {
            if (Machine.isNewMMI)
            {
                RaiseBrowserAction(this, new ActionEventArgs("DoBackToSysFile"));
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuDiagnostic"));
            }
			if (Machine.is5KeyFenu)
			{
				CustomApi.Fbr_FunctionKey.LinkTo("DisagnosticSysAdminNext");
			}
			else
			{
				CustomApi.Fbr_FunctionKey.LinkTo("DisagnosticSysAdmin");
			}
            ActivePanel = null;
        }

        private void HandleImageTooOld(object sender, ActionEventArgs e)
        {
            Scr_SimpleTips.LayoutInfo tips;
            //宣告LayoutInfo介面所需的輸入架構資料變數
            tips = new Scr_SimpleTips.LayoutInfo();
            //設定五行訊息文字
            tips.strFirst = ResMap.Lookup("MMI::UpdateBootPic::ImageTooOld1");
            tips.strSecond = ResMap.Lookup("MMI::UpdateBootPic::ImageTooOld2");
            tips.strSecond += Platform.NKVer.Text;
            tips.strThird = ResMap.Lookup("MMI::UpdateBootPic::ImageTooOld3");
            tips.strFourth = ResMap.Lookup("MMI::UpdateBootPic::ImageTooOld4");
            tips.strFifth = ResMap.Lookup("MMI::UpdateBootPic::ImageTooOld5");

            //刷新顯示Panel
            m_scrSimpleTips.SetLayout(Paths.Res.RePath(@"\Common\AppData\CheckVerFail.xml"), tips);
            //設定FBR
            CustomApi.Fbr_FunctionKey.LinkTo("ExitBootPic");
            //送到後端刷新畫面
            DoShowTips(sender, e);
        }

        /// <summary>
        /// The first two lines are a fixed heading; the third is "1. " followed by one reason
        /// chosen from the error code. For example, ERR_BMP_WIDTH gives "1. " plus the
        /// WidthPixelFail text. Open and read failures share one text, and unlisted codes get the
        /// unknown-format text.
        /// </summary>
        private void HandleBMPFormatFail(Upgrade.ErrorCode ErrCode)
        {
            Scr_SimpleTips.LayoutInfo tips;
            tips = new Scr_SimpleTips.LayoutInfo();
            tips.strFirst = ResMap.Lookup("MMI::UpdateBootPic::BMPFormatError");
            tips.strSecond = ResMap.Lookup("MMI::UpdateBootPic::BMPFormatErrorList");
            tips.strThird = "1. ";
            switch (ErrCode)
            {
                case Upgrade.ErrorCode.ERR_OPEN_FILE:
                case Upgrade.ErrorCode.ERR_READ_FILE:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::OpenOrReadFail");
                    break;

                case Upgrade.ErrorCode.ERR_BMP_FORMAT:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::BMPFormatFail");
                    break;

                case Upgrade.ErrorCode.ERR_BMP_UNKOWN_SIZE:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::FileBroken");
                    break;

                case Upgrade.ErrorCode.ERR_BMP_WIDTH:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::WidthPixelFail");
                    break;

                case Upgrade.ErrorCode.ERR_BMP_HEIGHT:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::HeightPixelFail");
                    break;

                case Upgrade.ErrorCode.ERR_BMP_PIXEL:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::PixelFormatFail");
                    break;
                case Upgrade.ErrorCode.ERR_BMP_DATA_SIZE:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::DataSizeFail");
                    break;

                default:
                    tips.strThird += ResMap.Lookup("MMI::UpdateBootPic::UnknownBMPFail");
                    break;
            }

            // Here the tips panel is shown with a "DoShowBackupTips" action before its layout is
            // set, the reverse of the order used by the other handlers.
            DoShowTips(this, new ActionEventArgs("DoShowBackupTips"));
            m_scrSimpleTips.SetLayout(Paths.Res.RePath(@"\Common\AppData\CheckBootPicBMPFail.xml"), tips);
            CustomApi.Fbr_FunctionKey.LinkTo("ExitBootPic");
        }


        /// <summary>
        /// Maps four ARM write errors to their own texts and all others to a generic failure. The
        /// numeric code is appended in lowercase hex without padding, so a code of 26 reads
        /// "ErrorCode=0x1a".
        /// </summary>
        void HandleARMUpdateBootPicFail(Upgrade.ErrorCode ErrCode)
        {
            Scr_SimpleTips.LayoutInfo layoutinfo = new Scr_SimpleTips.LayoutInfo();
            string strMsg = "";
            switch (ErrCode)
            {
                case Upgrade.ErrorCode.ERR_READ_FILE:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::FileReadFail");
                    break;
                case Upgrade.ErrorCode.ERR_BMPSECTION:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBootSector");
                    break;
                case Upgrade.ErrorCode.ERR_BMP_MORE_SIZE:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBMPTooBig");
                    break;
                case Upgrade.ErrorCode.ERR_WRITE_DEV:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            layoutinfo.strFirst = strMsg + "\nErrorCode=0x" + System.Convert.ToString((int)ErrCode, 16);
            m_scrSimpleTips.SetLayout(Paths.Res.RePath(@"\Common\AppData\UpdateBootPicFail.xml"), layoutinfo);
            CustomApi.Fbr_FunctionKey.LinkTo("ExitBootPic");
            DoShowTips(this, null);
        }

        /// <summary>
        /// Fills one success line, points the exit key at "ExitBootPic" and shows the tips panel.
        /// </summary>
        void HandleARMUpdateBootPicSuccess()
        {
            Scr_SimpleTips.LayoutInfo layoutinfo = new Scr_SimpleTips.LayoutInfo();
            layoutinfo.strFirst = ResMap.Lookup("MMI::UpdateBootPic::UpdateSuccess");
            m_scrSimpleTips.SetLayout(Paths.Res.RePath(@"\Common\AppData\UpdateBootPicSuccess.xml"), layoutinfo);
            CustomApi.Fbr_FunctionKey.LinkTo("ExitBootPic");
            DoShowTips(this, null);
        }

        /// <summary>
        /// The x86 path distinguishes only a device-write failure; every other code gets the
        /// generic text plus its hex value.
        /// </summary>
        void HandleX86UpdateBootPicFail(Upgrade.ErrorCode ErrCode)
        {
            Scr_SimpleTips.LayoutInfo layoutinfo = new Scr_SimpleTips.LayoutInfo();
            string strMsg = "";
            switch (ErrCode)
            {
                case Upgrade.ErrorCode.ERR_WRITE_DEV:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default:
                    strMsg = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            layoutinfo.strFirst = strMsg + "\nErrorCode=0x" + System.Convert.ToString((int)ErrCode, 16);
            m_scrSimpleTips.SetLayout(Paths.Res.RePath(@"\Common\AppData\UpdateBootPicFail.xml"), layoutinfo);
            CustomApi.Fbr_FunctionKey.LinkTo("ExitBootPic");
            DoShowTips(this, null);
        }

        /// <summary>
        /// Same success report as the ARM path, using the same layout file.
        /// </summary>
        void HandleX86UpdateBootPicSuccess()
        {
            Scr_SimpleTips.LayoutInfo layoutinfo = new Scr_SimpleTips.LayoutInfo();
            layoutinfo.strFirst = ResMap.Lookup("MMI::UpdateBootPic::UpdateSuccess");
            m_scrSimpleTips.SetLayout(Paths.Res.RePath(@"\Common\AppData\UpdateBootPicSuccess.xml"), layoutinfo);
            CustomApi.Fbr_FunctionKey.LinkTo("ExitBootPic");
            DoShowTips(this, null);
        }
    }
}
