/*
 * Shows the About screen as a page loaded from an XML layout into a browser control, with captions
 * for versions, hardware, serial number, model and platform. On_Init builds and fills the page
 * once, guarded by isLoaded. On_Show and On_Hide turn page updates on and off around that.
 * UpdateButtonStatus marks the DoAbout function key orange and sets m_bShowHint whenever no
 * internal backup can be restored or the client and kernel versions differ. UpdateHintStatus then
 * shows two hint labels that explain which of those cases applies.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Scr_About : ScreenBase
    {
        #region ScreenBase virtual function

        private OCBrowser m_ocbAbout;
        /// <summary>
        /// Set only by SetAboutOrange. It is true exactly when the DoAbout key is shown in orange.
        /// </summary>
        private bool m_bShowHint;

        public Scr_About()
            : base()
        {
            ScreenName = "Scr_About";
            // Actions are registered before the button status is computed, so the DoAbout key
            // handled by SetAboutOrange already has its handler.
            InitFenuActionDic();
            UpdateButtonStatus();
        }

        public override void On_Init()
        {
            if (isLoaded)
            {
                return;
            }

            this.m_ocbAbout = new OCBrowser();

            AddBrowserControlIntoScreen(this.m_ocbAbout);

            this.m_ocbAbout.HStretch = Tools.ReLayout.HStretch;
            this.m_ocbAbout.VStretch = Tools.ReLayout.VStretch;
            this.m_ocbAbout.Location = new Point(0, 0);
            this.m_ocbAbout.Size = new Size(this.Width, this.Height);
            this.m_ocbAbout.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_ocbAbout.BackColor = Color.White;
            this.m_ocbAbout.RefreshEnabled = false;
            this.m_ocbAbout.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            
            // Every caption is set inside one try block with an empty catch. If any lookup or
            // platform call throws, every caption after that point keeps the value from the XML
            // page, and the screen still loads.
            try
            {
                this.m_ocbAbout.LoadPage(Paths.Res.RePath("\\Common\\AppData\\CncAbout.xml"), true);

                this.m_ocbAbout.ComponentProperty["Lab_SystemNameValue.Caption"] = ResMap.Lookup("ABOUT::ProductType") + "_" + Ver.Kernel();
                this.m_ocbAbout.ComponentProperty["Lab_MMIVerValue.Caption"] = Ver.Client();
                this.m_ocbAbout.ComponentProperty["Lab_KernelVerValue.Caption"] = Ver.Kernel();
                this.m_ocbAbout.ComponentProperty["Lab_CPUBoradInfo.Caption"] = Cnc.Hardware.MainBoardPlatformName;

                this.m_ocbAbout.ComponentProperty["Lab_CNCSerialNoInfo.Caption"] = Cnc.OptionProtect.SerialNo;


                // Gives "<alias>.<n> Axes" for serial-servo machines. Otherwise
                // GetEnabledAxesNumString returns an empty string, so the text is just the alias
                // followed by a trailing dot.
                string szCNCModelValueText = string.Format("{0}.{1}", Machine.GetModelAliasName(), GetEnabledAxesNumString());                

                this.m_ocbAbout.ComponentProperty["Lab_CNCModelInfo.Caption"] = szCNCModelValueText;
                this.m_ocbAbout.ComponentProperty["Lab_MachinTypeInfo.Caption"] = Cnc.OptionProtect.Machine;

                // PlatformID values Win32S, Win32Windows and Win32NT are 0 to 2, so all desktop
                // Windows variants show as "Win32". WinCE is checked separately.
                if ((int)(Environment.OSVersion.Platform) <= 2)
                {
                    this.m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = "Win32";
                }
                else if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // WinCE 6 and later show as "Windows CE". Older versions show their number,
                    // for example "CE5".
                    if (Tools.WinOS.Ver >= 6)
                    {
                        this.m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = "Windows CE";
                    }
                    else
                    {
                        this.m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = "CE" + Tools.WinOS.Ver;
                    }
                }
                else
                {
                    this.m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = Environment.OSVersion.Platform.ToString();
                }

                this.m_ocbAbout.ComponentProperty["Lab_ImageVerValue.Caption"] = Platform.NKVer.Text;

                int BLVersion = 0;
                if (PlatformAPI.GetBLVersion(ref BLVersion) == PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT)
                {
                    this.m_ocbAbout.ComponentProperty["Lab_BLVerValue.Caption"] = "Not Define";
                }
                else
                {
                    // Bits 16 to 23, 8 to 15 and 0 to 7 become the three dotted parts, and the top
                    // byte is ignored. For example, 0x010203 is shown as "1.2.3".
                    int nBL1 = (BLVersion & 0xFF0000) >> 16;
                    int nBL2 = (BLVersion & 0x00FF00) >> 8;
                    int nBL3 = BLVersion & 0x0000FF;
                    this.m_ocbAbout.ComponentProperty["Lab_BLVerValue.Caption"] = string.Format("{0}.{1}.{2}", nBL1, nBL2, nBL3);
                }
            }
            catch
            {
            }
        }

        public override void On_Show()
        {
            // The button status must be recomputed before the hint status, because
            // UpdateHintStatus reads the m_bShowHint flag that it sets. This also relies on
            // On_Init having created m_ocbAbout.
            UpdateButtonStatus();
            UpdateHintStatus();

            // Page updates and refresh are enabled only while the screen is visible. On_Hide
            // reverses both steps.
            this.m_ocbAbout.RegisterPageUpdateInfo();
            this.m_ocbAbout.RefreshEnabled = true;
            this.m_ocbAbout.Focus();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            this.m_ocbAbout.UnRegisterPageUpdateInfo();
            this.m_ocbAbout.RefreshEnabled = false;
        }

        #endregion

        #region private function

        private void InitFenuActionDic()
        {
            // Binds the function-key action names to handlers. DoAbout opens this screen, and
            // DoExitAbout returns to the screen shown before it.
            AddAction("DoAbout", new DoActionHandler(DoAbout));
            AddAction("DoExitAbout", new DoActionHandler(DoExitAbout));
        }

        private void DoAbout(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoExitAbout(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        private void UpdateButtonStatus()
        {
            if (!Install_Backup.SB.bCanRestoreInternalDisk || (Ver.Client() != Ver.Kernel()))
            {
                SetAboutOrange(true);
            }
            else
            {
                SetAboutOrange(false);
            }
        }

        private void UpdateHintStatus()
        {
            // The page property expects text, so the visibility flag is passed as "True" or
            // "False".
            this.m_ocbAbout.ComponentProperty["Lab_Hint1.Visible"] = this.m_bShowHint.ToString();
            this.m_ocbAbout.ComponentProperty["Lab_Hint2.Visible"] = this.m_bShowHint.ToString();

            if (!this.m_bShowHint)
                return;

            // A missing internal backup takes priority. When a backup exists, the hint can only be
            // showing because the client and kernel versions differ, and the ABOUT hints cover
            // that case.
            if (!Install_Backup.SB.bCanRestoreInternalDisk)
            {
                this.m_ocbAbout.ComponentProperty["Lab_Hint1.Caption"] = ResMap.Lookup("MMI::Setup::SB::NoInternalBackup");
                this.m_ocbAbout.ComponentProperty["Lab_Hint2.Caption"] = ResMap.Lookup("MMI::Setup::SB::DoInternalBackup");
            }
            else
            {
                this.m_ocbAbout.ComponentProperty["Lab_Hint1.Caption"] = ResMap.Lookup("ABOUT::Hint1");
                this.m_ocbAbout.ComponentProperty["Lab_Hint2.Caption"] = ResMap.Lookup("ABOUT::Hint2");            
            }
        }

        private void SetAboutOrange(bool bShow)
        {
            if (bShow)
            {
                CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor =  Color.Orange;
            }
            else
            {
                // Clearing the highlight resets the key to the function-key bar's own background
                // color.
                CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = CustomApi.Fbr_FunctionKey.BackColor;
            }
            this.m_bShowHint = bShow;
        }
        

        /// <summary>
        /// Returns an empty string for machines without serial servo, so the model caption then has
        /// no axis count.
        /// </summary>
        private string GetEnabledAxesNumString()
        {
            string szEnabledAxes = "";

            if (Machine.isSerialServo)
            {
                szEnabledAxes = string.Concat(Cnc.OptionProtect.getEnabledAxes(), " Axes");
            }

            return szEnabledAxes;
        }

        #endregion
    }
}
