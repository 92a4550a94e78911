/*
 * Shows the adjust-and-tuning menu as a browser page. Its one registered action sets the
 * AutoTuning and AdjustApplication function keys and then switches to this screen. The page is
 * built once, in On_Init, while the action runs each time the menu is opened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon
{
    public class Scr_AdjustTuningMenu : ScreenBase
    {
        OCBrowser m_OCBAdjustTuning;

        public Scr_AdjustTuningMenu()
        {
            CreateSreen();
            InitFenuActionDic();
        }
        /// <summary>
        /// Returns at once after the first load so the browser control is not created and added a
        /// second time. The page fills the whole screen and is loaded from the resource path.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_OCBAdjustTuning = new OCBrowser();

            AddBrowserControlIntoScreen(m_OCBAdjustTuning);
            m_OCBAdjustTuning.HStretch = ReLayout.HStretch;
            m_OCBAdjustTuning.VStretch = ReLayout.VStretch;
            m_OCBAdjustTuning.Location = new Point(0, 0);
            m_OCBAdjustTuning.Size = new Size(Width, Height);
            m_OCBAdjustTuning.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_OCBAdjustTuning.LoadPage(Paths.Res.RePath(@"\Common\AppData\AdjustTuningMenu.xml"), true);
        }

        private void CreateSreen()
        {
            ScreenName = "Scr_AdjustTuningMenu";
            this.Text = "Scr_AdjustTuningMenu";
        }

        void InitFenuActionDic()
        {
            AddAction("DoShowAdjustTuning", DoShowAdjustTuning);
        }

        /// <summary>
        /// Only the M3 protocol reloads the serial parameters and the axis list, and it lets
        /// isEnableAutoTuning decide the AutoTuning key while AdjustApplication stays as it was.
        /// Any other protocol disables both keys.
        /// </summary>
        private void DoShowAdjustTuning(Object sender, EventArgs e)
        {
            if (Machine.SerialServo.Protocol == SerialServoEnum.EProtocol.M3Protocol)
            {
                Machine.SerialServo.LoadSerialParam();
                Machine.SerialServo.UpdateAllAxesList();
                if (Machine.SerialServo.isEnableAutoTuning)
                {
                    CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = true;
                }
                else
                {
                    CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = false;
                }
            }
            else
            {
                CustomApi.Fbr_FunctionKey.Button["AutoTuning"].Enabled = false;
                CustomApi.Fbr_FunctionKey.Button["AdjustApplication"].Enabled = false;
            }
            RaiseSwitchScreen();
        }
    }
}
