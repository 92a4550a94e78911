/*
 * Shows live rotation-axis monitor data in a browser grid of 14 rows by 3 axes. Row titles and
 * axis headers come from localized resources and are refilled when the language changes. The
 * values are read from Calleno.OpenCNC.Rot for each axis and rewritten every 100 ms by a timer
 * that runs only while the screen is shown. On_Init fills titles and values once, so the page has
 * content before the first tick.
 */
using System;
using Calleno.OpenCNC;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_RotDiag : ScreenBase
    {
        private OCBrowser m_ocbRotDiag;
        private Timer m_tmr100ms;

        private const int ROWS_PerPage = 14; 
        private const int COLS_PerPage = 3;

        /// <summary>
        /// The row order here must match the switch in FillMonitorData. The array also needs at
        /// least ROWS_PerPage entries, because FillMonitorTitle indexes it by row.
        /// </summary>
        private string[] m_szDataContent = 
            {   "Mode",
                "Running",
                "Feedhold",
                "Alarm",
                "Ready",
                "ServoOn",
                "InPosition",
                "HomeLatched",
                "TarToolNo",
                "CurToolNo",
                "CurTorqueLimit",
                "CurTorqueLoad",
                "CurPosition",
                "CurVelocity"
            };

        public Scr_RotDiag()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        #region Public Methods

        /// <Summary>
        /// On_Init is called when it's first time the screen shows.
        /// </Summary>
        public override void On_Init()
        {
            // When the screen is already loaded, this returns without creating another browser,
            // another timer or another language handler.
            if (isLoaded)
            {
                return;
            }

            m_ocbRotDiag = new OCBrowser();
            m_tmr100ms = new Timer();

            AddBrowserControlIntoScreen(m_ocbRotDiag);
            m_ocbRotDiag.HStretch = ReLayout.HStretch;
            m_ocbRotDiag.VStretch = ReLayout.VStretch;

            m_ocbRotDiag.Location = new System.Drawing.Point(0, 0);
            m_ocbRotDiag.Size = new System.Drawing.Size(Width, Height);
            m_ocbRotDiag.BorderStyle = BorderStyle.None;

            m_tmr100ms.Interval = 100;
            m_tmr100ms.Enabled = false;
            m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);

            // Titles depend on the language, so they are rebuilt when the machine's language
            // parameter changes. Values are numbers and are left to the timer.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);

            m_ocbRotDiag.LoadPage(Paths.Res.RePath(@"\Common\AppData\RotMonitor.xml"), true);

            FillMonitorTitle();
            FillMonitorData();
        }

        /// <Summary>
        /// On_Show is called when the screen is about to be showed.
        /// </Summary>
        public override void On_Show()
        {
            // Page updates, browser refresh and the timer start together here and stop together in
            // On_Hide, so no polling happens while the screen is hidden.
            m_ocbRotDiag.RegisterPageUpdateInfo();
            m_ocbRotDiag.RefreshEnabled = true;
            m_tmr100ms.Enabled = true;
        }

        /// <Summary>
        /// On_Hide is called when the screen is about to be hide.
        /// </Summary>
        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbRotDiag.UnRegisterPageUpdateInfo();
            m_ocbRotDiag.RefreshEnabled = false;
            m_tmr100ms.Enabled = false;
        }

        /// <Summary>
        /// SetChildFoucus is used to set the child object focus.
        /// </Summary>
        public override void SetChildFocus()
        {
            m_ocbRotDiag.Focus();
        }

        #endregion

        #region Private Methods

        private void CreateSreen()
        {
            base.ScreenName = "Scr_RotDiag";       //The key	
            this.Text = "Scr_RotDiag";				//The label	                
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowRotDiagnostic", new DoActionHandler(DoShowRotDiagnostic));
        }

        private void DoShowRotDiagnostic(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }


        private void FillMonitorTitle()
        {
            m_ocbRotDiag.ComponentProperty["Lab_MonitorTitleHead.Caption"] = ResMap.Lookup("Browser::RotMonitor::Title");

            // Set Axis Title
            for (int nAxis = 1; nAxis <= COLS_PerPage; nAxis++)
            {
                string sbAxis = nAxis.ToString();
                m_ocbRotDiag.ComponentProperty["Lab_AxisHead_" + sbAxis + ".Caption"] = ResMap.Lookup("Browser::RotParam::AxisTitle::" + sbAxis);
            }

            // Set Monitor Data Title
            for (int nRow = 1; nRow <= ROWS_PerPage; nRow++)
            {
                string sbRow = nRow.ToString();
                // Each row title key is built from the matching entry of m_szDataContent; for
                // example, row 1 uses Browser::RotMonitor::Mode.
                string strTitle = ResMap.Lookup("Browser::RotMonitor::" + m_szDataContent[nRow - 1]);
                m_ocbRotDiag.ComponentProperty["MonitorGrid.Lab_RotMonitorTitle[" + sbRow + "].Caption"] = strTitle;
            }
        }

        private void FillMonitorData()
        {
            string strComponent;
            string strValue;

            // Set Monitor Data
            for (int nAxis = 1; nAxis <= COLS_PerPage; nAxis++)
            {
                int nPhyAxis = nAxis;

                TRotMonitor MonitorValue;
                // Axes are 1-based in cell names but 0-based for GetMonitorData, so axis 1 reads
                // index 0.
                MonitorValue = Calleno.OpenCNC.Rot.GetMonitorData(nPhyAxis - 1);

                for(int nRow = 1; nRow <= ROWS_PerPage; nRow++)
                {
                    // Example cell name: axis 2, row 5 gives
                    // MonitorGrid.Lab_RotMonitor_2[5].Caption.
                    strComponent = "MonitorGrid.Lab_RotMonitor_" + nAxis + "[" + nRow + "].Caption";

                    switch (nRow - 1)
                    {
						case 0: strValue = ModeDisplay(MonitorValue.nMode);				break;
                        case 1: strValue = BitDisplay(MonitorValue.bRunning);			break;
                        case 2: strValue = BitDisplay(MonitorValue.bFeedhold);			break;
                        case 3: strValue = BitDisplay(MonitorValue.bAlarm);				break;
                        case 4: strValue = BitDisplay(MonitorValue.bReady);				break;
                        case 5: strValue = BitDisplay(MonitorValue.bServoOn);			break;
                        case 6: strValue = BitDisplay(MonitorValue.bInPosition);		break;
                        case 7: strValue = BitDisplay(MonitorValue.bHomeLatched);		break;
                        case 8: strValue = TarToolDisplay(MonitorValue.TarToolNo);		break;
                        case 9: strValue = MonitorValue.CurToolNo.ToString();			break;
                        case 10: strValue = MonitorValue.CurTorqueLimit.ToString();		break;
                        case 11: strValue = MonitorValue.TorqueLoad.ToString();			break;
                        // Position is divided by 1000 and shown with three decimals; for example,
                        // 12345 becomes 12.345.
                        case 12: strValue = (Convert.ToDouble(MonitorValue.CurPos) / 1000).ToString("0.000");	break;
                        case 13:strValue = MonitorValue.CurVel.ToString();				break;
                        default: strValue = "---";										break;
                    }
                    m_ocbRotDiag.ComponentProperty[strComponent] = strValue;
                }
            }
        }

        /// <summary>
        /// Any nonzero flag shows as FF and zero shows as 0.
        /// </summary>
        private string BitDisplay(int nValue)
        {
			if (nValue != 0)
			{
				return "FF";
			}
            return "0";
        }

        /// <summary>
        /// -1 selects the CW label and -2 the CCW label. Every other value, including 0, shows the
        /// Auto label.
        /// </summary>
        private string ModeDisplay(int nMode)
        {
			if (nMode == -1)
			{
				return ResMap.Lookup("Browser::RotMonitor::Mode::CW");
			}
			else if (nMode == -2)
			{
				return ResMap.Lookup("Browser::RotMonitor::Mode::CCW");
			}
			else
			{
				return ResMap.Lookup("Browser::RotMonitor::Mode::Auto");
			}
        }

        /// <summary>
        /// Negative tool numbers show as NA instead of the number.
        /// </summary>
        private string TarToolDisplay(int nTarToolNo)
        {
			if (nTarToolNo < 0)
			{
				return "NA";
			}
            return nTarToolNo.ToString();            
        }

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            FillMonitorData();
        }

        private void Param_DoLanguageChange()
        {
            FillMonitorTitle();
        }

        #endregion
    }
}
