/*
 * Shows spindle information on a browser page loaded from SpindleInfo.xml and refreshes it every
 * 300 ms while the screen is visible. On_Init builds the browser and the timer once, and on serial
 * servo machines it also makes the per-spindle load widgets visible. On_Show starts the timer and
 * page refresh, and On_Hide stops them. Each tick writes the load rate and the spindle value for
 * six spindles into named page properties.
 */
using System;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using System.Windows.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Scr_SpindleInfo : ScreenBase
    {
        #region UI
        private OCBrowser m_ocbSpindleInfo;
        private Timer m_tmr_300ms;
        #endregion
        public Scr_SpindleInfo()
        {
            CreateScreen();
        }

        /// <summary>
        /// 初始化顯示物件
        /// </summary>
        public override void On_Init()
        {
            // Init can run more than once, and the controls and timer handler are built only on
            // the first load.
            if (isLoaded)
                return;

            //Init Browser
            m_ocbSpindleInfo = new OCBrowser();
            m_tmr_300ms = new Timer();
            //Set Data Refreshing Rate
            m_tmr_300ms.Interval = 300;
            // The timer stays off until On_Show, so nothing is refreshed before the screen is
            // visible.
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Tick += new EventHandler(m_tmr_300ms_Tick);
            AddBrowserControlIntoScreen(m_ocbSpindleInfo);
            m_ocbSpindleInfo.HStretch = ReLayout.HStretch;
            m_ocbSpindleInfo.VStretch = ReLayout.VStretch;
            m_ocbSpindleInfo.Location = new System.Drawing.Point(0, 0);
            m_ocbSpindleInfo.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSpindleInfo.BorderStyle = BorderStyle.None;
            m_ocbSpindleInfo.RefreshEnabled = false;
            m_ocbSpindleInfo.LoadPage(Paths.Res.RePath(@"\Common\AppData\SpindleInfo.xml"),true);
            if (Machine.isSerialServo)
            {
                // Spindle i+1 gets its meter, display and percent label shown when AxisSpindle[i]
                // is within 0..16. For example, i = 0 with AxisSpindle[0] = 2 makes Met_S1Loading,
                // Dis_S1Loading and Lab_S1Percent visible.
                for (int i = 0; i < 6; i++)
                {
                    string str = (i + 1).ToString();
                    if (Machine.Param.AxisSpindle[i] >= 0 && Machine.Param.AxisSpindle[i] < 17)
                    {
                        m_ocbSpindleInfo.ComponentProperty["Met_S" + str + "Loading.Visible"] = "True";
                        m_ocbSpindleInfo.ComponentProperty["Dis_S" + str + "Loading.Visible"] = "True";
                        m_ocbSpindleInfo.ComponentProperty["Lab_S" + str + "Percent.Visible"] = "True";
                    }
                }
            }
        }

        public override void On_Show()
        {
            m_tmr_300ms.Enabled = true;
            m_ocbSpindleInfo.Focus();
            m_ocbSpindleInfo.RefreshEnabled = true;
        }

        /// <summary>
        /// uninit
        /// </summary>
        public override void On_Hide(System.Object sender, ActionEventArgs e)
        {
            // Stopping the timer first keeps ticks from writing to the page after the screen is
            // hidden.
            m_tmr_300ms.Enabled = false;
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            m_ocbSpindleInfo.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // These keys are matched but do nothing, so paging and escape have no effect on
                // this screen.
                case Keys.Escape:
                    break;
                case Keys.Prior:
                    break;
                case Keys.Next:
                    break;

            }
        }

        public override void SetChildFocus()
        {
            m_ocbSpindleInfo.Focus();
        }

        /// <summary>
        /// Determine the layout when the form is resized.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle rect = base.GetClientRect();
            // The null check is needed because a resize can arrive before On_Init has created the
            // browser, for example when CreateScreen sets ClientSize in the constructor.
            if (m_ocbSpindleInfo != null)
            {
                m_ocbSpindleInfo.Location = new System.Drawing.Point(0, 0);
                m_ocbSpindleInfo.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        private void m_tmr_300ms_Tick(object sender, EventArgs e)
        {
            RefershSpindelInfo();
        }
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);
            this.ScreenName = @"Scr_SpindleInfo";
        }

        private void RefershSpindelInfo()
        {
            // The array must hold at least six values, one per spindle, or the loop throws
            // IndexOutOfRangeException.
            long[] tmp_lUnifiedSpdVal = Machine.Spindle.GetSpindelVal();

            for (int i = 0; i < 6; i++)
            {
                int tmp_iVal = Machine.Spindle.LoadingRate(i);
                // Property keys combine widget name, 1-based spindle number and property, so i = 0
                // targets Dis_S1Loading.Caption. Caption and meter get the same load rate.
                m_ocbSpindleInfo.ComponentProperty["Dis_S" + (i + 1) + "Loading.Caption"] = tmp_iVal.ToString();
                m_ocbSpindleInfo.ComponentProperty["Met_S" + (i + 1) + "Loading.MeterValue"] = tmp_iVal.ToString();
                m_ocbSpindleInfo.ComponentProperty["Lab_SpdOverrideStatus" + (i + 1) + ".Caption"] = tmp_lUnifiedSpdVal[i].ToString();
            }
        }
    }
}
