/*
 * Shows a communication diagnostic page for one serial remote-interface port at a time. It has a
 * status lamp, the real scan time and a ten-row grid of error flags and counters for stations 1 to
 * 16. The browser control and a 300 ms timer are built once in On_Init. On_Show selects COM 1,
 * lays out the first page and starts the timer, and On_Hide stops it. Action handlers change the
 * port or page through RefreshDeviceNo, which sets row visibility and station numbers, while each
 * tick reads fresh port and station state through SRI and writes it into the grid. The selected
 * port and the top station number are the state these paths share.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.CallenoRemoteInterface;

namespace Calleno.MMICommon
{
    public class Scr_SRIDiagnostic : ScreenBase
    {
        private Calleno.OpenCNC.Forms.OCBrowser m_ocbDiagnostic;
        /// <summary>
        /// Drives all live updates and only runs between On_Show and On_Hide.
        /// </summary>
        private Timer m_tmr300ms;

        /// <summary>
        /// The 1-based port on display; it is 0 until On_Show, which the tick handler treats as no
        /// port.
        /// </summary>
        private int m_nComNo;
        /// <summary>
        /// Station number shown in the first grid row; the page actions set it to 1 or 11.
        /// </summary>
        private int m_nTopStnNo;
        /// <summary>
        /// Row count of the grid and also the page step, so the second page starts at station 11.
        /// </summary>
        private int m_nGridRepeat = 10;

        public Scr_SRIDiagnostic()
        {
            ScreenName = "Scr_SRIDiagnostic";
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            // Prevents building a second browser and timer when the screen is initialised again.
            if (isLoaded)
                return;

            m_ocbDiagnostic = new Calleno.OpenCNC.Forms.OCBrowser();
            m_tmr300ms = new Timer();

            AddBrowserControlIntoScreen(m_ocbDiagnostic);            

            m_ocbDiagnostic.HStretch = Tools.ReLayout.HStretch;
            m_ocbDiagnostic.VStretch = Tools.ReLayout.VStretch;
            m_ocbDiagnostic.Location = new Point(0, 0);
            m_ocbDiagnostic.Size = new Size(this.Width, this.Height);
            
            m_ocbDiagnostic.LoadPage(Paths.Res.RePath(@"\Common\AppData\" + @"SRI_Diagnostic.xml"), true);
            // Refresh stays off until On_Show so the page is not redrawn while hidden.
            m_ocbDiagnostic.RefreshEnabled = false;

            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
            // The handler is attached here but the timer is only enabled in On_Show.
            m_tmr300ms.Enabled = false;
        }

        public override void On_Show()
        {
            // When SRI failed to initialise, its error is shown and the timer never starts, so the
            // grid is never filled.
            if (!SRI.bInitSuccess)
            {
                ShowMessageBox.Show(SRI.ErrorMessage);
                return;
            }

            m_nComNo = 1;
            m_ocbDiagnostic.ComponentProperty["Lbl_ComPortTitle.Caption"] = string.Format("COM {0}", m_nComNo.ToString());
            // Each show starts again on COM 1, page one.
            RefreshDeviceNo(1);

            m_tmr300ms.Enabled = true;
            // The grid is laid out before the timer and browser refresh are turned on.
            m_ocbDiagnostic.RefreshEnabled = true;

            m_ocbDiagnostic.Focus();
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Stopping the timer stops all SRI polling while the screen is hidden.
            m_tmr300ms.Enabled = false;
            m_ocbDiagnostic.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            if (m_ocbDiagnostic != null)
                m_ocbDiagnostic.Focus();
        }

        #region Rezise...
        protected override void OnResize(EventArgs e)
        {
            Rectangle myRect = GetClientRect();
            // The null check covers resizes that arrive before On_Init has created the browser.
            if (m_ocbDiagnostic != null)
            {
                m_ocbDiagnostic.Location = new Point(myRect.X, myRect.Y);
                m_ocbDiagnostic.Size = new Size(myRect.Width, myRect.Height);
            }
            base.OnResize(e);
        }
        #endregion Rezise...

        #region Fenu Action...
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowSriDiagnostic", new DoActionHandler(DoShowSriDiagnostic));

            this.AddAction("DoShowSriCom1State", new DoActionHandler(DoShowSriCom1State));
            this.AddAction("DoShowSriCom2State", new DoActionHandler(DoShowSriCom2State));
            this.AddAction("DoShowSriCom3State", new DoActionHandler(DoShowSriCom3State));

            this.AddAction("DoShowSriDiagPrevPage", new DoActionHandler(DoShowSriDiagPrevPage));
            this.AddAction("DoShowSriDiagNextPage", new DoActionHandler(DoShowSriDiagNextPage));
        }

        private void DoShowSriDiagnostic(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoShowSriCom1State(object sender, EventArgs e)
        {
            DoShowCOMState(1);
        }

        private void DoShowSriCom2State(object sender, EventArgs e)
        {
            DoShowCOMState(2);
        }

        private void DoShowSriCom3State(object sender, EventArgs e)
        {
            DoShowCOMState(3);
        }

        private void DoShowCOMState(int nComPortNo)
        {
            // Only ports 1..MaxSupportComNum are accepted, e.g. COM 3 shows NotSupport when two
            // ports are supported; a valid choice resets to the first page.
            if (nComPortNo <= 0 || nComPortNo > SRI.MaxSupportComNum)
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::NotSupport"));
                return;
            }

            m_nComNo = nComPortNo;
            m_ocbDiagnostic.ComponentProperty["Lbl_ComPortTitle.Caption"] = string.Format("COM {0}", m_nComNo.ToString());
            RefreshDeviceNo(1);
        }
             

        /// <summary>
        /// With 16 stations and ten rows there are only two pages, so this always returns to
        /// station 1 and the next-page action always goes to station 11.
        /// </summary>
        private void DoShowSriDiagPrevPage(object sender, EventArgs e)
        {
            RefreshDeviceNo(1);
        }

        private void DoShowSriDiagNextPage(object sender, EventArgs e)
        {
            RefreshDeviceNo(m_nGridRepeat+1);
        }
        #endregion Fenu Action...

        #region Refresh Info...
        /// <summary>
        /// Sets which stations the rows show; the values are filled in by RefreshDeviceStatus on
        /// the next tick.
        /// </summary>
        private void RefreshDeviceNo(int nStartNo)
        {
            m_nTopStnNo = nStartNo;

            #region Refresh Org Data...
            for (int i = 0; i < m_nGridRepeat; i++)
            {
                string szIdx;
                szIdx = (i + 1).ToString();
                // Rows past station 16 are hidden: with nStartNo 11, rows 1 to 6 show stations 11
                // to 16, and rows 7 to 10 (stations 17 to 20) are hidden.
                if (i + nStartNo > 16)
                {
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lab_DeviceNo[" + szIdx + "].Visible"] = "False";                    
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorFlag[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_CRCErrorFlag[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ByteErrorFlag[" + szIdx + "].Visible"] = "False";                    
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorCode[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorCount[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_TimeoutCount[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_CRCErrorCount[" + szIdx + "].Visible"] = "False";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ByteErrorCount[" + szIdx + "].Visible"] = "False";
                }
                else
                {
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lab_DeviceNo[" + szIdx + "].Visible"] = "True";
                    // The caption is the real station number, not the row index.
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lab_DeviceNo[" + szIdx + "].Caption"] = (i + nStartNo).ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorFlag[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_CRCErrorFlag[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ByteErrorFlag[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorCode[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorCount[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_TimeoutCount[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_CRCErrorCount[" + szIdx + "].Visible"] = "True";
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ByteErrorCount[" + szIdx + "].Visible"] = "True";
                }                                
            }
            #endregion Refresh Org Data...
        }

        /// <summary>
        /// For each shown row, the station's state is reread through SRI and then copied into that
        /// row's captions.
        /// </summary>
        private void RefreshDeviceStatus()
        {
            for (int i = 0; i < m_nGridRepeat; i++)
            {
                int nTrueStn = i + m_nTopStnNo;
                string szIdx = (i + 1).ToString();
                // Rows are filled in order, so the first station past 16 ends the loop and hidden
                // rows keep their old captions.
                if (nTrueStn > 16)
                    return;

                SRI.RefreshStationState(m_nComNo, nTrueStn);

                Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TStationDbState data = new Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TStationDbState();
                // If the read fails the row keeps its previous values.
                if (SRI.GetStationDbStateData(m_nComNo, nTrueStn, ref data))
                {
                    // Flags show as the bool text True or False.
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorFlag[" + szIdx + "].Caption"] = data.bErrorFlag.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_TimeoutFlag[" + szIdx + "].Caption"] = data.bTimeoutFlag.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_CRCErrorFlag[" + szIdx + "].Caption"] = data.bCRCErrorFlag.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ByteErrorFlag[" + szIdx + "].Caption"] = data.bByteErrorFlag.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorCode[" + szIdx + "].Caption"] = data.nErrorCode.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ErrorCount[" + szIdx + "].Caption"] = data.ErrorCount.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_TimeoutCount[" + szIdx + "].Caption"] = data.TimeoutCount.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_CRCErrorCount[" + szIdx + "].Caption"] = data.CRCErrorCount.ToString();
                    m_ocbDiagnostic.ComponentProperty["StatusGrid.Lbl_ByteErrorCount[" + szIdx + "].Caption"] = data.ByteErrorCount.ToString();
                }
            }    
        }
        #endregion Refresh Info...

        #region Tmr300ms...
        private void m_tmr300ms_Tick(object sender, EventArgs e)
        {            
            // All ports are refreshed, though only the selected one is displayed.
            SRI.RefreshComPortState();

            // Skips ticks that arrive before a port has been selected, while m_nComNo is still 0.
            if ( m_nComNo<=0 || m_nComNo>SRI.MaxSupportComNum ) return;
            Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TComPortDbState data = new Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TComPortDbState();
            if (!SRI.GetComDbStateData(m_nComNo, ref data)) return;

            // Running paints the status label green with black text; otherwise text and background
            // are the same grey, so the label looks blank.
            if (data.bRunning)
            {
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.ForeColor"] = "0,0,0";
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.BackColor"] = "0,220,0";                
            }
            else
            {
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.ForeColor"] = "192,192,192";
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.BackColor"] = "192,192,192";
            }
            m_ocbDiagnostic.ComponentProperty["Lbl_RealScanTime.Caption"] = data.nRealScanTime.ToString();

            // Station rows are refreshed last, on the same tick.
            RefreshDeviceStatus();            
        }
        #endregion Tmr300ms...
    }
}
