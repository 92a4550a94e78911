/*
 * Shows a browser page laid out from DipoleLog.xml together with an editable text box holding
 * \DiskC\ServLOG.txt. While the screen is shown, a 300 ms timer compares the log's last write time
 * with the time recorded at the last load and reloads the box when they differ; hiding stops the
 * timer. PageUp and PageDown move the text box 22 lines at a time. The DoDipoleLog action switches
 * to this screen only when the log file exists.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;
using System.IO;

namespace Calleno.MMICommon
{
    public class Scr_DipoleLog : ScreenBase
    {
        private OCBrowser m_ocbDipoleLog;
        private OCText m_octDipoleLog;
        private Timer m_tmr_300ms;

        /// <summary>
        /// LoadOCTextFile sets this value. It starts at DateTime's default, so the first tick
        /// reloads unless the file's time equals that default.
        /// </summary>
        private DateTime m_szLastFileWriteTime;

        /// <summary>
        /// This is the line step used by PageUp and PageDown.
        /// </summary>
        private int m_nLinesPerPage = 22;

        private string m_szServLogPath = @"\DiskC\ServLOG.txt";

        public Scr_DipoleLog()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // Controls are built only on the first On_Init; later calls return here.
            if (isLoaded)
            {
                return;
            }

            m_ocbDipoleLog = new OCBrowser();
            m_ocbDipoleLog.HStretch = ReLayout.HStretch;
            m_ocbDipoleLog.VStretch = ReLayout.VStretch;
            m_ocbDipoleLog.Location = new Point(0, 0);
            m_ocbDipoleLog.Size = new Size(Width, Height);
            m_ocbDipoleLog.BorderStyle = BorderStyle.Fixed3D;
            m_ocbDipoleLog.BackColor = Color.White;
            m_ocbDipoleLog.RefreshEnabled = false;
            m_ocbDipoleLog.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            this.Controls.Add(m_ocbDipoleLog);

            m_octDipoleLog = new OCText();
            m_octDipoleLog.BackColor = Color.FromArgb(0xFF, 0xFF, 0xFF);
            m_octDipoleLog.ForeColor = Color.FromArgb(0, 0, 0);
            m_octDipoleLog.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            m_octDipoleLog.Visible = true;
            m_octDipoleLog.OpMode = OCText.EOpMode.AlwaysEdit;
            this.Controls.Add(m_octDipoleLog);

            m_tmr_300ms = new Timer();
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Tick += new EventHandler(m_tmr_300ms_Tick);

            // isLoaded is set before the page load, so a failure inside the try is swallowed and
            // never retried by a later On_Init.
            isLoaded = true;

            try
            {
                m_ocbDipoleLog.LoadPage(Paths.Res.RePath(@"\Common\AppData\DipoleLog.xml"), true);
                OnResize(null);
            }
            catch
            { } 
        }

        public override void On_Show()
        {
            m_ocbDipoleLog.RefreshEnabled = true;

            m_ocbDipoleLog.Focus();

            m_tmr_300ms.Enabled = true;

            // Only when PLC S bit 98 reads 0xFF does showing raise the text box and load the log
            // at once. Otherwise the box is not raised here, and the log is first loaded by a
            // timer tick.
            if (Cnc.PLC.SBit[98] == 0xFF)
            {
                m_octDipoleLog.BringToFront();
                LoadOCTextFile();
            }
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_tmr_300ms.Enabled = false;

            m_ocbDipoleLog.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            bool bIsPageUp = true;

            // Keys.Next is PageDown and Keys.Prior is PageUp; all other keys are ignored.
            if (e.KeyCode == Keys.Next)
            {
                ChangePage(!bIsPageUp);
            }

            if (e.KeyCode == Keys.Prior)
            {
                ChangePage(bIsPageUp);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // OnResize can run before On_Init creates the controls, for example when CreateScreen
            // sets ClientSize, hence the null checks.
            Rectangle szRc = base.GetClientRect();

            if (m_ocbDipoleLog != null)
            {
                m_ocbDipoleLog.Location = new Point(szRc.X, szRc.Y);
                m_ocbDipoleLog.Size = new Size(szRc.Width, szRc.Height);
            }

            if (m_octDipoleLog != null)
            {
                CustomApi.PanelRectangle szParam = CustomApi.GetPanelRectangle(Paths.Res.RePath(@"\Common\AppData\DipoleLog.xml"), "Pan_DipoleLog");

                // The Pan_DipoleLog geometry from the XML is used when valid; otherwise a computed
                // fallback applies.
                if (szParam.DataValid)
                {
                    m_octDipoleLog.Location = ReLayout.Point(szParam.Left, szParam.Top);
                    m_octDipoleLog.Size = ReLayout.Size(szParam.Width, szParam.Height);
                    m_octDipoleLog.BorderStyle = szParam.PanelBorder;
                }
                else
                {
                    // For a 724×410 client area at (0,0) with ScreenStretch 1.0, X = 482 - 30 =
                    // 452 and Y = 205 + 5 = 210. The size is the full client area, so the box
                    // extends past the right and bottom edges.
                    m_octDipoleLog.Location = new Point( szRc.X + (int)(szRc.Width * 2.0 / 3.0) - (int)(30 * MMIConfig.ScreenStretch), szRc.Height / 2 + (int)(5 * MMIConfig.ScreenStretch));
                    m_octDipoleLog.Size = new Size(szRc.Width, szRc.Height);
                    m_octDipoleLog.BorderStyle = BorderStyle.Fixed3D;
                }
            }

            base.OnResize(e);
        }

        #region Private Methods


        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);

            this.ScreenName = "Scr_DipoleLog";

            // This binds DoDipoleLog to the action name "DoDipoleLog".
            AddAction("DoDipoleLog", new DoActionHandler(DoDipoleLog));
        }

        void m_tmr_300ms_Tick(object sender, EventArgs e)
        {
            if (m_ocbDipoleLog == null)
            {
                return;
            }
            // Polling only compares write times, so a rewrite that leaves the time unchanged is
            // not picked up.
            if (IsLogChanged())
            {
                LoadOCTextFile();
            }
        }

        private void DoDipoleLog(object sender, EventArgs e)
        {
            // Without the log file, a message is shown and the screen is not switched.
            if (!File.Exists(m_szServLogPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("DipoleLog::FileNotFound"));
                return;
            }

            RaiseChangeFenu(this, new HintEventArgs("DipoleLog"));

            RaiseSwitchScreen();
        }

        private void LoadOCTextFile()
        {
            if (isLoaded)
            {
                m_octDipoleLog.Text = "";
                m_octDipoleLog.LoadFile(m_szServLogPath);
                // The view jumps to the last line so the newest entries show after each reload.
                m_octDipoleLog.LineNo = m_octDipoleLog.LineCount - 1;
                // The time is recorded after loading, so the next tick treats this version as
                // unchanged.
                m_szLastFileWriteTime = GetLastFileWriteTime();
            }
        }

        private void ChangePage(bool bIsPageUp)
        {
            if (bIsPageUp)
            {
                // For example, LineNo 30 becomes 8, and LineNo 15 becomes 0.
                if (m_octDipoleLog.LineNo > m_nLinesPerPage)
                {
                    m_octDipoleLog.LineNo -= m_nLinesPerPage;
                }
                else
                {
                    m_octDipoleLog.LineNo = 0;
                }
            }
            else
            {
                // For example, with LineCount 100, LineNo 70 becomes 92, while LineNo 80 is
                // clamped to 99.
                if (m_octDipoleLog.LineCount - 1 > m_octDipoleLog.LineNo + m_nLinesPerPage)
                {
                    m_octDipoleLog.LineNo += m_nLinesPerPage;
                }
                else
                {
                    m_octDipoleLog.LineNo = m_octDipoleLog.LineCount - 1;
                }
            }
        }

        private bool IsLogChanged()
        {
            DateTime szFileWriteTime = GetLastFileWriteTime();
            if (szFileWriteTime == m_szLastFileWriteTime)
            {
                return false;
            }
            return true;
        }

        private DateTime GetLastFileWriteTime()
        {
            // A new FileInfo is made on every call, so each poll reads the current time from disk.
            FileInfo szFileInfo = new System.IO.FileInfo(m_szServLogPath);
            return szFileInfo.LastWriteTime;
        }
        #endregion
    }
}
