/*
 * Shows live monitor values of the serial PLC axes on a browser page, three axes per page as
 * columns with twelve values each as rows. On_Init builds the page once and fills the titles and
 * the first page. On_Show registers the page and starts a 100 ms timer that redraws the data, and
 * On_Hide stops both. Left and Right change m_nCurrentPage and the arrow labels, and the next tick
 * draws the new page. A language change refreshes the row titles.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_SerialPLCAxisDiag : ScreenBase
    {
        #region Declartion

        /// <summary>
        /// The twelve rows match the twelve m_szDataContent names and the twelve switch cases in
        /// FillMonitorData.
        /// </summary>
        private const int ROWS_PerPage = 12;
        private const int COLS_PerPage = 3;
        OCBrowser m_ocbSPLCADiag;
        Timer m_tmr100ms;

        /// <summary>
        /// Current page.
        /// </summary>
        private int m_nCurrentPage;
        /// <summary>
        /// Total page.
        /// </summary>
        private int m_nTotalPage;

        /// <summary>
        /// Row k uses entry k-1 as the suffix of its title key, and the switch in FillMonitorData
        /// fills row k from the same position, so the two orders must stay in step.
        /// </summary>
        string[] m_szDataContent = new string[12]
        {
            "Mode",
            "Running",
            "Feedhold",
            "Alarm",
            "Ready",
            "InPosition",
            "AbsMode",
            "ServoOn",
            "TargetPosition",
            "TargetVelocity",
            "CurPosition",
            "CurVelocity",
        };
        #endregion

        #region Class Guts

        public Scr_SerialPLCAxisDiag()
        {
            CreateScreen();
            // Registers DoShowSPLCADiagnostic, which calls RaiseSwitchScreen.
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            // Controls are built only on the first call.
            if (isLoaded)
                return;

            m_ocbSPLCADiag = new OCBrowser();
            m_tmr100ms = new System.Windows.Forms.Timer();

            this.AddBrowserControlIntoScreen(m_ocbSPLCADiag);
            m_ocbSPLCADiag.HStretch = ReLayout.HStretch;
            m_ocbSPLCADiag.VStretch = ReLayout.VStretch;

            m_ocbSPLCADiag.Location = new Point(0, 0);
            m_ocbSPLCADiag.Size = new Size(this.Width, this.Height);
            m_ocbSPLCADiag.BorderStyle = BorderStyle.None;


            m_tmr100ms.Interval = 100;
            m_tmr100ms.Enabled = false;
            // The timer starts disabled; On_Show enables it.
            m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);
            MMICommon.Machine.Param.DoLanguageChange += new MMICommon.Machine.Param.LanguageChange(Param_DoLanguageChange);

            m_nCurrentPage = 1;
            // Pages round up, e.g. 7 axes give 7/3 = 2 plus 1 for the remainder, so 3 pages.
            m_nTotalPage = SerialPLCAxis.NumOfAxis / COLS_PerPage;
            if (SerialPLCAxis.NumOfAxis % COLS_PerPage != 0)
                m_nTotalPage += 1;

            m_ocbSPLCADiag.LoadPage(Paths.Res.RePath(@"\Common\AppData\SerialPLCAxisMonitor.xml"), true);

            // Titles, the first page and the arrow labels are drawn once at load.
            FillMonitorTitle();

            FillMonitorData();

            ChangeLabelState();//初始化上下页按键图标
        }

        public override void On_Show()
        {
            m_ocbSPLCADiag.RegisterPageUpdateInfo();
            m_ocbSPLCADiag.RefreshEnabled = true;
            m_tmr100ms.Enabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Hiding unregisters the page and stops the timer, so no updates run off screen.
            m_ocbSPLCADiag.UnRegisterPageUpdateInfo();
            m_ocbSPLCADiag.RefreshEnabled = false;
            m_tmr100ms.Enabled = false;
        }

        /// <summary>
        /// Scr_SerialPLCAxisDiag On KeyDown Events
        /// 
        /// 1.Right:下页
        /// 2.Left:上页
        /// </summary>
        /// <param name="sender">Scrren object</param>
        /// <param name="e">Event args</param>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                //向右键：下页
                case Keys.Right:
                    // Only the page number and the arrow labels change here; the values follow on
                    // the next timer tick.
                    if (m_nCurrentPage < m_nTotalPage)
                    {
                        m_nCurrentPage++;
                        ChangeLabelState();//改变上下页按键图标
                    }
                    break;
                //向左键：上页
                case Keys.Left:
                    if (m_nCurrentPage > 1)
                    {
                        m_nCurrentPage--;
                        ChangeLabelState();//改变上下页按键图标
                    }
                    break;

                default:
                    // Other keys are left unhandled.
                    return;
            }
        }

        public override void SetChildFocus()
        {
            m_ocbSPLCADiag.Focus();
        }

        #endregion

        #region Inner Functions

        #region Creat Screen

        private void CreateScreen()
        {
            this.ScreenName = "Scr_SerialPLCAxisDiag";
            this.Text = "Scr_SerialPLCAxisDiag";
        }

        /// <summary>
        /// Scr_SerialPLCAxisDiag Init ActionDic
        /// </summary>
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowSPLCADiagnostic", DoShowSPLCADiagnostic);
        }

        #endregion

        #region DoAction

        private void DoShowSPLCADiagnostic(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        #endregion

        #region Screen Data Fill

        private void FillMonitorTitle()
        {
            // Titles come from Browser::SPLCAMonitor:: plus the name, e.g. row 1 uses
            // Browser::SPLCAMonitor::Mode.
            for (int i = 1; i <= 12; i++)
            {
                string szRow = i.ToString();
                string szTitle = ResMap.Lookup("Browser::SPLCAMonitor::" + m_szDataContent[i - 1]);
                m_ocbSPLCADiag.ComponentProperty["MonitorGrid.Lab_SPLCAMonitorTitle[" + szRow + "].Caption"] = szTitle;
            }
        }

        private void FillMonitorData()
        {
            int i;
            int nIndex;
            string szLabel;
            string szData;

            for (i = 1; i <= COLS_PerPage; i++)//3列
            {
                // nIndex is the 1-based axis number, e.g. page 2, column 1 gives 1 + 3 = 4; a
                // column past the last axis has its header and all twelve cells blanked.
                nIndex = i + (m_nCurrentPage - 1) * COLS_PerPage;
                if (nIndex > SerialPLCAxis.NumOfAxis)//已经是最后一页
                {
                    m_ocbSPLCADiag.ComponentProperty["Lab_AxisHead_" + i.ToString() + ".Caption"] = "";

                    for (int j = 1; j <= ROWS_PerPage; j++)//12行
                    {
                        szLabel = string.Format("MonitorGrid.Lab_SPLCAMonitor_{0}[{1}].Caption", i, j);
                        m_ocbSPLCADiag.ComponentProperty[szLabel] = "";
                    }
                    continue;
                }

                TSPLCAMonitor Monitor = SerialPLCAxis.GetMonitorData(nIndex);

                // The header is the No resource, the axis number and the Axis resource, looked up
                // on every tick.
                string szTemp = ResMap.Lookup("Browser::SPLCAParam::AxisTitle::No") + nIndex.ToString() + ResMap.Lookup("Browser::SPLCAParam::AxisTitle::Axis");
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisHead_" + i.ToString() + ".Caption"] = szTemp;

                //行
                for (int j = 1; j <= ROWS_PerPage; j++)
                {
                    szLabel = string.Format("MonitorGrid.Lab_SPLCAMonitor_{0}[{1}].Caption", i, j);
                    // Row j shows value j-1 of the monitor record.
                    switch (j - 1)
                    {
                        case 0:
                            szData = Monitor.nMode.ToString();
                            break;
                        case 1:
                            szData = BitDisplay(Monitor.bRunning);
                            break;
                        case 2:
                            szData = BitDisplay(Monitor.bFeedhold);
                            break;
                        case 3:
                            szData = BitDisplay(Monitor.bAlarm);
                            break;
                        case 4:
                            szData = BitDisplay(Monitor.bReady);
                            break;
                        case 5:
                            szData = BitDisplay(Monitor.bInPosition);
                            break;
                        case 6:
                            szData = BitDisplay(Monitor.bAbsMode);
                            break;
                        case 7:
                            szData = BitDisplay(Monitor.bServoOn);
                            break;
                        case 8:
                            // Positions are divided by 1000 and shown with three decimals, e.g.
                            // 12345 shows 12.345; velocities are shown as they are.
                            Double d = (Convert.ToDouble(Monitor.TargetPosition) / 1000);
                            szData = d.ToString("0.000");
                            break;
                        case 9:
                            szData = Monitor.TargetVelocity.ToString();
                            break;
                        case 10:
                            szData = (Convert.ToDouble(Monitor.CurPosition) / 1000).ToString("0.000");
                            break;
                        case 11:
                            szData = Monitor.CurVelocity.ToString();
                            break;

                        default:
                            szData = "---";
                            break;
                    }

                    m_ocbSPLCADiag.ComponentProperty[szLabel] = szData;
                }
            }
        }

        /// <summary>
        /// Prev is hidden on page 1 and Next on the last page; with a single page both are hidden.
        /// </summary>
        private void ChangeLabelState()
        {
            //上页               
            if (m_nCurrentPage == 1)
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            else
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisPrev.Visible"] = "True";


            //下页
            if (m_nCurrentPage == m_nTotalPage)
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            else
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisNext.Visible"] = "True";
        }

        /// <summary>
        /// Flags show FF when non-zero, otherwise 0.
        /// </summary>
        private string BitDisplay(int nValue)
        {
            if (nValue != 0)
                return "FF";
            else
                return "0";
        }
        #endregion

        #region Renew Time for Monitor
        /// <summary>
        /// Renew screen once every 0.1sec.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Event args</param>
        void tmr_100ms_Tick(object sender, EventArgs e)
        {
            FillMonitorData();
        }

        /// <summary>
        /// Only the row titles are redone here; axis headers take the new language on the next
        /// tick.
        /// </summary>
        void Param_DoLanguageChange()
        {
            FillMonitorTitle();
        }

        #endregion

        #endregion

    }
}
