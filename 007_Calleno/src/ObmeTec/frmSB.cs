/*
 * Shows a startup splash screen that reports progress and messages while the device boots, and
 * offers service key shortcuts. The constructor sizes the layout from the screen resolution,
 * builds the controls, hooks the Scandisk callbacks and starts a background thread that reads the
 * "SB" message queue. Text and progress values from that thread reach OutputMsg on the UI thread
 * through Invoke. On Load it may scan DiskA, may launch explorer, checks held arrow keys and a USB
 * settings file to run an SA program, and then signals Program that startup is done. Two timers
 * animate the percent label and a waiting spinner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.MessagingCE;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

using VolumeScan;
using Calleno.MMICommon.Tools;
using System.Drawing;
using OpenNETCF.Win32;

namespace ObmeTec
{
    public class frmSB : Form
    {
        #region Constant
        /// <summary>
        /// Passed to Receive as the timeout, so the reader thread blocks until a message or an
        /// error arrives.
        /// </summary>
        private const int INFINITE = -1;

        /// <summary>
        /// Read by GetSettingCommand; if it is present once the USB disk appears, it drives the SA
        /// run.
        /// </summary>
        private const string USB_SETTING_FILE = "\\USBDISK\\Setting0.ini";
        /// <summary>
        /// While this file exists, ExecuteSA(USB_Setting) skips the run unless OPTION is REPEAT.
        /// </summary>
        private const string USB_OUTPUT_FILE = "\\USBDISK\\Setting0.out";
        /// <summary>
        /// First choice for the SA program; the keyless ExecuteSA uses SA_RESERVE_PATH only when
        /// this file is absent.
        /// </summary>
        private const string SA_DEFAULT_PATH = "\\DiskC\\Shared\\Dotnet\\SA.exe";
        private const string SA_RESERVE_PATH = "\\Windows\\SA.exe";
        #endregion

        #region Member
        private Label m_lblPersentVal = new Label();
        private Label m_lblPersent = new Label();

        /// <summary>
        /// Message log under the logo; OutputMsg rewrites its whole text on each call.
        /// </summary>
        private TextBox m_txtMsg = new TextBox();
        private System.Windows.Forms.Timer m_tmrProgress;
        /// <summary>
        /// Target percent for the animated label; setProgressStageVal only ever raises it.
        /// </summary>
        private Int32 m_nProgressStageVal = 0;
        /// <summary>
        /// Percent currently shown; the progress timer walks it toward the stage value, and
        /// ScanProgress sets it directly.
        /// </summary>
        private Int32 m_nProgressCurVal = 0;

        private PictureBox m_pbLogo = new PictureBox();
        /// <summary>
        /// Opened under the name "SB" in InitMsgQueue and closed in Dispose.
        /// </summary>
        private System.MessagingCE.P2PMessageQueue m_SB_MsgQue;

        /// <summary>
        /// Created only when \DiskC\OpenCNC exists, so it can be null; the reader thread checks for
        /// that before stopping it.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrWaitKernel;
        /// <summary>
        /// Current spinner character, cycled by m_tmrWaitKernel_Tick.
        /// </summary>
        private string strState = "/";
        /// <summary>
        /// Set on the first non-"*" message, so the "Ready" prefix is added only once.
        /// </summary>
        private bool isKernelStart = false;
        /// <summary>
        /// Latched at 100%, so later ScanProgress callbacks are ignored.
        /// </summary>
        private bool m_isScanDone = false;
        private Int32 m_nLines = 0;
        /// <summary>
        /// Log text with the newest lines first; its capacity matches the trim threshold in
        /// OutputMsg.
        /// </summary>
        private StringBuilder m_sbBuffer = new StringBuilder(16384);

        //螢幕解析度
        private float m_HScale;
        /// <summary>
        /// Ratios of the real screen to the 800x600 layout; InitScreenScale sets them before
        /// InitializeComponent reads them.
        /// </summary>
        private float m_VScale;
        /// <summary>
        /// The smaller of the two ratios, so scaled fonts fit both dimensions.
        /// </summary>
        private float m_FontScale;
        #endregion

        /// <summary>
        /// Places the controls at fixed 800x600 coordinates with DPI auto-scaling, setting
        /// AutoScaleDimensions to 96 divided by each scale (about 75 for a 1.28 scale), while fonts
        /// are multiplied by m_FontScale directly. The logo is loaded only if its file exists, and
        /// a bad image is written to the log instead of aborting. The 200 ms progress timer starts
        /// here, before Load runs.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            Font objFont1 = new Font("Arial", m_FontScale * 12, FontStyle.Regular);
            Font objFont2 = new Font("Arial", m_FontScale * 32, FontStyle.Regular);

            AutoScaleDimensions = new System.Drawing.SizeF(96 / m_HScale, 96 / m_VScale);
            AutoScaleMode = AutoScaleMode.Dpi;

            ClientSize = new System.Drawing.Size(798, 575);
            BackColor = CusSetting.getColor(CusSetting.ClrType.Back);

            KeyPreview = true;
            KeyDown += new KeyEventHandler(frmSB_KeyDown);

            this.Load += new System.EventHandler(this.frmSB_Load);
            this.GotFocus += new System.EventHandler(this.frmSB_GotFocus);

            this.ControlBox = false; //移除XP上的按钮
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.None;

            //m_lblPersentVal
            m_lblPersentVal.Location = new Point(390, 540);
            m_lblPersentVal.Size = new Size(60, 45);
            m_lblPersentVal.Font = objFont2;
            m_lblPersentVal.Text = "0";
            m_lblPersentVal.TextAlign = ContentAlignment.TopRight;
            m_lblPersentVal.ForeColor = CusSetting.getColor(CusSetting.ClrType.EnableLbl);
            m_lblPersentVal.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            this.Controls.Add(m_lblPersentVal);

            //m_lblPersent
            m_lblPersent.Location = new Point(460, 540);
            m_lblPersent.Size = new Size(160, 45);
            m_lblPersent.Font = objFont2;
            m_lblPersent.Text = "% ...";
            m_lblPersent.TextAlign = ContentAlignment.TopLeft;
            m_lblPersent.ForeColor = CusSetting.getColor(CusSetting.ClrType.EnableLbl);
            m_lblPersent.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            this.Controls.Add(m_lblPersent);

            //m_txtMsg
            m_txtMsg.Font = objFont1;
            m_txtMsg.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            m_txtMsg.ForeColor = CusSetting.getColor(CusSetting.ClrType.EnableLbl);
            m_txtMsg.Location = new Point(0, 530);
            m_txtMsg.Size = new Size(800, 70);
            m_txtMsg.BorderStyle = BorderStyle.FixedSingle;
            m_txtMsg.Multiline = true;
            m_txtMsg.ScrollBars = ScrollBars.Vertical;
            m_txtMsg.TabStop = false;
            m_txtMsg.WordWrap = false;
            this.Controls.Add(m_txtMsg);

            //m_pbLogo
            m_pbLogo.Location = new Point(0, 0);
            m_pbLogo.Size = new Size(800, 530);
            m_pbLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            m_pbLogo.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);

            string szFile = CusSetting.getLogoFileName();
            if (System.IO.File.Exists(szFile))
            {
                try
                {
                    m_pbLogo.Image = new Bitmap(szFile);
                }
                catch
                {
                    OutputMsg(System.IO.Path.GetFileName(szFile) + " is invalid!");
                }
            }

            this.Controls.Add(m_pbLogo);

            m_tmrProgress = new System.Windows.Forms.Timer();
            m_tmrProgress.Interval = 200;
            m_tmrProgress.Enabled = true;
            m_tmrProgress.Tick += new EventHandler(m_tmrProgress_Tick);

            ResumeLayout(false);
        }

        /// <summary>
        /// Opens the queue named "SB" and starts a thread that stays in MsgReceiveThread; the
        /// constructor calls this before the kernel timer exists.
        /// </summary>
        private void InitMsgQueue()
        {
            Thread receiveMessages;
            string myQueueName = "SB";
            m_SB_MsgQue = new P2PMessageQueue(true, myQueueName);

            receiveMessages = new Thread(new ThreadStart(MsgReceiveThread));
            receiveMessages.Start();
        }
        /// <summary>
        /// Runs on the background thread: it blocks on Receive, decodes the content as ASCII and
        /// hands it to the UI thread with Invoke, since controls are only touched there. Any result
        /// other than Success returns and ends the thread.
        /// </summary>
        private void MsgReceiveThread()
        {
            for (; ; )
            {
                System.MessagingCE.Message objMsg = new System.MessagingCE.Message();
                ReadWriteResult result = m_SB_MsgQue.Receive(objMsg, INFINITE);
                if (result == ReadWriteResult.InvalidHandle)
                {
                    return;
                }
                if (result != ReadWriteResult.Success)
                {
                    return;
                }

                Byte[] bytes = objMsg.MsgContent;
                String strMsg = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.GetLength(0));
                // A message of exactly "*" hides the percent labels and adds no text.
                if (strMsg == "*")
                {
                    Invoke(new EventHandler(HideProgressComponent));
                    continue;
                }

                // The first text message ends the waiting spinner and is prefixed with a ready
                // line.
                if (!isKernelStart)
                {
                    isKernelStart = true;
                    if (m_tmrWaitKernel != null) m_tmrWaitKernel.Enabled = false;
                    strMsg = "Initial OCKrnl: Ready\r\n" + strMsg;
                }
                strMsg += "\r\n";

                OutputMsgEventHandler handler = new OutputMsgEventHandler(OutputMsg);
                // ProgressVal is the message's first byte, 0 to 255; values above 100, such as 255
                // from a message built with -1, only add text and leave the stage unchanged.
                object[] p ={ objMsg.ProgressVal, strMsg };
                Invoke(handler, p);
            }
        }

        /// <summary>
        /// InitScreenScale must run before InitializeComponent, because the layout reads the scale
        /// fields.
        /// </summary>
        public frmSB()
        {
            InitScreenScale();
            InitializeComponent();
            Scandisk.ScanProgressEvent += new Scandisk.ScanProgressDelegate(this.ScanProgress);
            Scandisk.ScanMessageEvent += new Scandisk.ScanMessageDelegate(this.ScanMessage);

            InitMsgQueue();

            // setup timer for waiting kernel running
            if (!System.IO.Directory.Exists("\\DiskC\\OpenCNC")) return;
            // Reached only when \DiskC\OpenCNC exists; otherwise m_tmrWaitKernel stays null.
            m_tmrWaitKernel = new System.Windows.Forms.Timer();
            m_tmrWaitKernel.Interval = 200;
            m_tmrWaitKernel.Tick += new EventHandler(m_tmrWaitKernel_Tick);
            m_tmrWaitKernel.Enabled = true;
        }

        /// <summary>
        /// Runs the whole startup sequence on the UI thread, so each step blocks painting and input
        /// until it ends; Show and Update paint the splash first.
        /// </summary>
        private void frmSB_Load(object sender, EventArgs e)
        {
            bool isScanDlgOK = false;
            Show();
            Update();

            // Lets the progress timer climb to 20 while the scan and later steps run.
            setProgressStageVal(20);
            if (NeedScanDisk())
            {
                // Scandisk calls ScanProgress during this call; a false result is logged as DiskA
                // not found, and otherwise the summary follows, plus a log file line when errors
                // were found.
                isScanDlgOK = Scandisk.Scan("DiskA");
                if (!isScanDlgOK)
                {
                    OutputMsg("Can NOT find DiskA!\r\n");
                }
                else {
                    // Log
                    ShowScanLog();
                    if (Scandisk.ErrorFound) DumpScanLog();
                }
            }
            // On devices with an init\Launch150 value, explorer is started now whenever
            // CheckExplorerKey had to write its launch entry.
            if (is6773())
            {
                if (!CheckExplorerKey())
                {
                    Process.Start(@"explorer.exe", null);
                }
            }
            // On AM335x CPUs waits 8 seconds in ten 800 ms steps, ticking the progress by hand and
            // repainting, since the message loop is blocked; ten ticks of +2 carry the bar from 0
            // to the stage of 20.
            if (isAM335x())
            {
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(800);
                    m_tmrProgress_Tick(null, null);
                    Update();
                }
            }
            // Program.SB_SignalStarted runs only after any SA program started here has exited,
            // because StartSAProcess waits for it.
            CheckSAKey();

            // Signal Shared Memory
            Program.SB_SignalStarted();
        }

        /// <summary>
        /// GetAsyncKeyState returns a negative value while a key is down. Left and Right held
        /// together, or either one alone on AM335x, run the local SA first. It then polls for
        /// \USBDISK up to six times, 500 ms apart, about three seconds. On the first poll that
        /// finds the disk, Up and Down held run the USB SA without arguments; otherwise the
        /// settings file, if present, drives ExecuteSA.
        /// </summary>
        private void CheckSAKey()
        {
            bool isLeft, isDown, isRight, isUp;

            isLeft = Program.GetAsyncKeyState(Keys.Left) < 0;
            isRight = Program.GetAsyncKeyState(Keys.Right) < 0;
            isUp = Program.GetAsyncKeyState(Keys.Up) < 0;
            isDown = Program.GetAsyncKeyState(Keys.Down) < 0;

            bool isStartSA = isLeft && isRight;
            if (isAM335x())
            {
                isStartSA = isLeft || isRight;
            }

            if (isStartSA)
            {
                ExecuteSA();
            }

            OutputMsg("Wait USB device for configuration ");
            for (int i = 1; i <= 6; i++)
            {
                OutputMsg(".");

                if (System.IO.Directory.Exists("\\USBDISK"))
                {
                    if (isUp && isDown)
                    {
                        ExecuteUsbSA(null);
                        break;
                    }

                    if (!System.IO.File.Exists(USB_SETTING_FILE)) break;

                    USB_Setting Setting = GetSettingCommand();

                    ExecuteSA(Setting);
                    break;
                }
                System.Threading.Thread.Sleep(500);
            }
            OutputMsg("\r\n");
        }

        /// <summary>
        /// Reads Setting0.ini line by line as KEY=value pairs. Unknown keys are ignored, and a
        /// repeated key keeps its last value. Matching is case-sensitive, and the value keeps
        /// everything after the key, e.g. "PARAMETER=a=b" gives "a=b". EXT and OPTION default to
        /// empty.
        /// </summary>
        private USB_Setting GetSettingCommand()
        {
            USB_Setting tmp = new USB_Setting();
            tmp.szExt = "";
            tmp.szOption = "";
            using (System.IO.StreamReader steamReader = new System.IO.StreamReader(USB_SETTING_FILE))
            {
                while (!steamReader.EndOfStream)
                {
                    String line = steamReader.ReadLine();

                    if (line.StartsWith("ACTION="))
                    {
                        tmp.szAction = line.Substring("ACTION=".Length);
                    }
                    else if (line.StartsWith("PARAMETER="))
                    {
                        tmp.szParam = line.Substring("PARAMETER=".Length);
                    }
                    else if (line.StartsWith("EXT="))
                    {
                        tmp.szExt = line.Substring("EXT=".Length);
                    }
                    else if (line.StartsWith("OPTION="))
                    {
                        tmp.szOption = line.Substring("OPTION=".Length);
                    }
                }
            }
            return tmp;
        }

        /// <summary>
        /// An existing Setting0.out blocks the run unless OPTION is exactly REPEAT. ACTION AUTO_SA
        /// runs the DiskC SA with no arguments; any other action is passed with its parameter and
        /// extension, space-separated, e.g. ACTION=X, PARAMETER=Y and no EXT give "X Y ".
        /// </summary>
        private void ExecuteSA(USB_Setting Setting)
        {
            if (System.IO.File.Exists(USB_OUTPUT_FILE) && !Setting.szOption.Equals("REPEAT"))
            {
                return;
            }

            OutputMsg("DiskC SA starts.\r\n");

            if (Setting.szAction.Equals("AUTO_SA"))
            {
                StartSAProcess(SA_DEFAULT_PATH, null);
            }
            else
            {
                string strArguments = string.Format("{0} {1} {2}", Setting.szAction, Setting.szParam, Setting.szExt);
                StartSAProcess(SA_DEFAULT_PATH, strArguments);
            }
        }

        /// <summary>
        /// Tries the DiskC copy of SA first and falls back to the copy in \Windows; if neither
        /// exists, only a message is written.
        /// </summary>
        private void ExecuteSA()
        {
            if (System.IO.File.Exists(SA_DEFAULT_PATH))
            {
                OutputMsg("DiskC SA starts.\r\n");
                StartSAProcess(SA_DEFAULT_PATH, null);
            }
            else if (System.IO.File.Exists(SA_RESERVE_PATH))
            {
                OutputMsg("Default SA starts.\r\n");
                StartSAProcess(SA_RESERVE_PATH, null);
            }
            else
            {
                OutputMsg("SA was not found.\r\n");
            }
        }

        /// <summary>
        /// CheckSAKey calls this only with null, so the USB copy starts without arguments.
        /// </summary>
        private void ExecuteUsbSA(string szArguments)
        {
            if (System.IO.File.Exists("\\USBDisk\\SA.exe"))
            {
                OutputMsg("USB SA starts.\r\n");
                StartSAProcess("\\USBDisk\\SA.exe", szArguments);
            }
            else
            {
                OutputMsg("USB SA was not found.\r\n");
            }
        }

        /// <summary>
        /// Blocks the caller until the started program exits; a failure to start is shown in a
        /// message box, and startup then continues.
        /// </summary>
        private void StartSAProcess(string filePath, string parameters)
        {
            try
            {
                Process hProcess = Process.Start(filePath, parameters);
                hProcess.WaitForExit();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The scan runs only on non-ARM platforms and only when CheckDependKey finds Depend57
        /// already present; since that check writes the value when it is missing, a device skips
        /// the scan on the first call.
        /// </summary>
        private bool NeedScanDisk()
        {
            if (isARM()) return false;
            if (!CheckDependKey()) return false;

            return true;
        }

        #region delegate callback of Scandisk class

        /// <summary>
        /// Logs the percentage and maps 0–100 onto the first 20 points of the bar, e.g. 45% shows
        /// 9, setting the current value directly rather than through the timer.
        /// </summary>
        public void ScanProgress(int dwPercent)  //offset=0
        {
            if (m_isScanDone)
            {
                return;
            }

            if (dwPercent == 100)
            {
                // Only this message ends with CRLF, so it stays in the log; the interim
                // percentages are shown briefly and replaced by the next message.
                OutputMsg("Scan DiskA 100%\r\n");
                m_isScanDone = true;
            }
            else
            {
                OutputMsg(@"Scan DiskA {0}%", dwPercent);
            }

            m_nProgressCurVal = dwPercent / 5;
            m_lblPersentVal.Text = m_nProgressCurVal.ToString();
            m_lblPersentVal.Update();
        }

        /// <summary>
        /// Answers every Scandisk prompt with 1 without showing it.
        /// </summary>
        public int ScanMessage(string szMessage, string szCaption, bool fYesNo)  //offset=1
        {
            return 1;
        }
        #endregion

        /// <summary>
        /// Logs the six counters when Scandisk reports an error, otherwise a single good line.
        /// </summary>
        private void ShowScanLog()
        {
            OutputMsg("Summary of scan:\r\n");
            if (Scandisk.ErrorFound)
            {
                OutputMsg("\t{0} % Fragmentation.\r\n", Scandisk.ScanResults.dwPercentFrag);
                OutputMsg("\t{0} Invalid Directories.\r\n", Scandisk.ScanResults.dwInvalidDirs);
                OutputMsg("\t{0} Invalid Files.\r\n", Scandisk.ScanResults.dwInvalidFiles);
                OutputMsg("\t{0} Invalid Clusters.\r\n", Scandisk.ScanResults.dwInvalidClusters);
                OutputMsg("\t{0} Lost Chains.\r\n", Scandisk.ScanResults.dwLostChains);
                OutputMsg("\t{0} Lost Clusters.\r\n", Scandisk.ScanResults.dwLostClusters);
            }
            else
            {
                OutputMsg("\tDiskA is GOOD.\r\n");
            }
            OutputMsg("\r\n");
        }

        /// <summary>
        /// Appends one comma-separated line per scan with errors: date, time, then the six counters
        /// in the same order as ShowScanLog.
        /// </summary>
        private void DumpScanLog()
        {
            String szFilePath = "\\DiskC\\Shared\\Dotnet\\SB.log";
            System.IO.StreamWriter hFile = new System.IO.StreamWriter(szFilePath, true);
            hFile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}",
                System.DateTime.Now.ToShortDateString(),
                System.DateTime.Now.ToShortTimeString(),
                Scandisk.ScanResults.dwPercentFrag,
                Scandisk.ScanResults.dwInvalidDirs,
                Scandisk.ScanResults.dwInvalidFiles,
                Scandisk.ScanResults.dwInvalidClusters,
                Scandisk.ScanResults.dwLostChains,
                Scandisk.ScanResults.dwLostClusters);
            hFile.Close();
        }

        /// <summary>
        /// Closes the message queue before the normal form disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_SB_MsgQue != null)
            {
                m_SB_MsgQue.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True only when HARDWARE\CPU is AM335x or AM3354; a missing key or value gives false,
        /// because the failed ToString leaves the name empty.
        /// </summary>
        private bool isAM335x()
        {
            OpenNETCF.Win32.RegistryKey keyHardware = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE", true);

            if (keyHardware == null)
            {
                // empty key
                return false;
            }
            object objCpu = keyHardware.GetValue("CPU");
            keyHardware.Close();

            String szPlatform = "";
            try
            {
                szPlatform = objCpu.ToString();
            }
            catch { }

            if (szPlatform != "AM335x" && szPlatform != "AM3354")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the init key has any Launch150 value, whatever it holds.
        /// </summary>
        private bool is6773()
        {
            OpenNETCF.Win32.RegistryKey keyHardware = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("init", true);

            if (keyHardware == null)
            {
                return false;
            }
            object objRoot = keyHardware.GetValue("Launch150");
            keyHardware.Close();

            if (objRoot != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when HARDWARE\Platform reads exactly "ARM"; a missing key or value gives
        /// false.
        /// </summary>
        private bool isARM()
        {
            OpenNETCF.Win32.RegistryKey keyHardware = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE", true);

            if (keyHardware == null)
            {
                // empty key
                return false;
            }
            object objPlatform = keyHardware.GetValue("Platform");
            keyHardware.Close();

            if (objPlatform != null)
            {
                String szPlatform = "";
                try
                {
                    szPlatform = objPlatform.ToString();
                }
                catch { }

                if (szPlatform == "ARM")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when init\Depend57 already exists. Otherwise it writes both Depend53
        /// and Depend57 and returns false, so the value is present on the next call.
        /// </summary>
        private bool CheckDependKey()
        {
            OpenNETCF.Win32.RegistryKey keyInit = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("init", true);

            if (keyInit == null)
            {
                return false;
            }
            object objKey53 = keyInit.GetValue("Depend57");
            if (objKey53 != null)
            {
                keyInit.Close();
                return true;
            }

            byte[] key53Value = { 0x14, 0x00, 0x1E, 0x00 };
            byte[] key57Value = { 0x14, 0x00, 0x1E, 0x00, 0x35, 0x00 };

            keyInit.SetValue("Depend53", key53Value);
            keyInit.SetValue("Depend57", key57Value);
            keyInit.Close();

            return false;
        }

        /// <summary>
        /// Returns true when init\Launch50 already names explorer.exe; otherwise it writes that
        /// value and returns false, so the caller starts explorer itself this time.
        /// </summary>
        private bool CheckExplorerKey()
        {
            OpenNETCF.Win32.RegistryKey keyInit = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("init", true);

            if (keyInit == null)
            {
                return false;
            }
            object objKey50 = keyInit.GetValue("Launch50");
            if (objKey50 != null)
            {
                string szValue = (string)objKey50;
                if (Str.Equ(szValue, @"explorer.exe"))
                {
                    keyInit.Close();
                    return true;
                }
            }

            keyInit.SetValue("Launch50", @"explorer.exe");
            keyInit.Close();

            return false;
        }

        /// <summary>
        /// Only raises the target; lower or equal values are ignored. Before the raise, the label
        /// is set to the previous stage value.
        /// </summary>
        private void setProgressStageVal(int val)
        {
            if (val > m_nProgressStageVal)
            {
                m_lblPersentVal.Text = m_nProgressStageVal.ToString();
                m_nProgressStageVal = val;
            }
        }

        /// <summary>
        /// Each tick adds 2 to the shown percent, capped at the stage; e.g. from 0 to a stage of 20
        /// takes ten ticks, two seconds at 200 ms.
        /// </summary>
        private void m_tmrProgress_Tick(object sender, EventArgs e)
        {
            if (m_nProgressCurVal <= m_nProgressStageVal)
            {
                m_nProgressCurVal = Math.Min(m_nProgressCurVal + 2, m_nProgressStageVal);
                m_lblPersentVal.Text = m_nProgressCurVal.ToString();
            }
        }

        /// <summary>
        /// Cycles the spinner through / - \ | one step per tick. The text has no CRLF, so each tick
        /// replaces the previous spinner line instead of adding one.
        /// </summary>
        private void m_tmrWaitKernel_Tick(object sender, EventArgs e)
        {
            switch (strState)
            {
                case "-":
                    strState = @"\";
                    break;
                case @"\":
                    strState = "|";
                    break;
                case "|":
                    strState = "/";
                    break;
                case "/":
                    strState = "-";
                    break;
            }
            OutputMsg("Initial OCKernl : " + strState);
        }

        #region x Timer hide progress bar

        /// <summary>
        /// Reached through Invoke when "*" arrives; the progress timer is stopped so the hidden
        /// label is no longer updated.
        /// </summary>
        private void HideProgressComponent(object sender, System.EventArgs e)
        {
            m_tmrProgress.Enabled = false;
            m_lblPersentVal.Hide();
            m_lblPersent.Hide();

            // Reposition Text box.
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(96 / m_HScale, 96 / m_VScale);
            ResumeLayout(false);
        }
        #endregion

        #region Key Process
        private void frmSB_GotFocus(object sender, System.EventArgs e)
        {
            m_txtMsg.Focus();
        }

        /// <summary>
        /// Ctrl or Alt combinations go to CheckKeyForRD; every other key is passed to
        /// RD.Key_StateMachine.
        /// </summary>
        private void frmSB_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Control || e.Alt)
            {
                CheckKeyForRD(e);
                return;
            }
            Calleno.MMICommon.Tools.RD.Key_StateMachine(e);
        }

        /// <summary>
        /// The three checks are independent, so Ctrl+Alt+F4 also exits, and Ctrl+Alt with 1 or 2
        /// also runs the Ctrl actions.
        /// </summary>
        private void CheckKeyForRD(System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Alt)
            {
                switch (e.KeyCode)
                {
                    //alt+F4--Leave
                    case System.Windows.Forms.Keys.F4:
                        // Dispose closes the message queue before the application exits.
                        Dispose();
                        Application.Exit();
                        break;
                }
            }
            if (e.Control && e.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.Back:	//Ctrl+Alt+Back--Reboot
                        Calleno.MMICommon.Platform.SoftReboot();
                        break;

                    case Keys.Escape:
                        Dispose();
                        Application.Exit();
                        break;

                    case Keys.E:
                        Process.Start(@"explorer.exe", null);
                        break;

                    case Keys.K:
                        Process.Start(@"cmd.exe", null);
                        break;

                    case Keys.C:
                        Calleno.MMICommon.Tools.Disk.File.CheckAndExecute("\\DiskC\\Shared\\Dotnet\\Cncmonce.exe", null);
                        break;

                    case Keys.D:
                        Calleno.MMICommon.Tools.Disk.File.CheckAndExecute("\\DiskC\\OCDown.exe", null);
                        break;

                    case Keys.R:
                        // Starts the first editor that exists, in this order, and ignores the
                        // rest.
                        string[] szRegeditFilePath = { "\\DiskC\\SolrizoRegedit.exe", "\\DiskC\\Regedit.exe", "\\Windows\\Regedit.exe",
                            "\\USBDisk\\SolrizoRegedit.exe", "\\USBDisk\\Regedit.exe"};
                        foreach (string szFileName in szRegeditFilePath)
                        {
                            if (System.IO.File.Exists(szFileName))
                            {
                                Process.Start(szFileName, null);
                                break;
                            }
                        }
                        break;

                    case Keys.M:
                        Calleno.MMICommon.WinApi.ShowCursor(true);
                        break;
                }
            }

            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.D1:       //Ctrl+D1--Open USBDisk\CE_InitTool\CEHardwareInit.exe
                        Calleno.MMICommon.WinApi.ShowCursor(true);
                        Calleno.MMICommon.Tools.Disk.File.CheckAndExecute("\\USBDisk\\CE_InitTool\\CEHardwareInit.exe", null);
                    	break;

                    case Keys.D2:       //Ctrl+D2--Open USBDisk\CE_InitTool\CE_CNCSNInit.exe
                        Calleno.MMICommon.WinApi.ShowCursor(true);
                        Calleno.MMICommon.Tools.Disk.File.CheckAndExecute("\\USBDisk\\CE_InitTool\\CE_CNCSNInit.exe", null);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Text containing CRLF is inserted at the front of the buffer, so the newest complete line
        /// appears at the top. Text without CRLF is shown after the buffered lines but not stored,
        /// so the next call replaces it; this keeps progress and spinner updates to a single line.
        /// Once the buffer passes 16384 characters, 4096 characters are removed from its front
        /// before the new text is added. The caret returns to the start.
        /// </summary>
        private void OutputMsg(string strMsg)
        {
            if (m_sbBuffer.Length > 16384)
            {
                m_sbBuffer.Remove(0, 4096);
            }

            if (strMsg.IndexOf("\r\n") > -1)
            {
                m_txtMsg.Text = m_sbBuffer.Insert(0, strMsg).ToString();
                m_nLines++;
            }
            else
            {
                m_txtMsg.Text = m_sbBuffer.ToString() + strMsg;
            }
            m_txtMsg.SelectionStart = 0;
        }

        /// <summary>
        /// Signature used with Invoke, so the reader thread can pass both the progress value and
        /// the text.
        /// </summary>
        private delegate void OutputMsgEventHandler(Int32 nProgressTargetVal, string strMsg);
        /// <summary>
        /// Only values from 0 to 100 move the progress target; any other value just logs the text.
        /// </summary>
        private void OutputMsg(Int32 nPersent, string strMsg)
        {
            if (nPersent >= 0 && nPersent <= 100)
            {
                setProgressStageVal(nPersent);
            }
            OutputMsg(strMsg);
        }

        /// <summary>
        /// Runs the text through string.Format first, so braces in it are read as placeholders.
        /// </summary>
        private void OutputMsg(string strFormat, params Object[] objs)
        {
            OutputMsg(string.Format(strFormat, objs));
        }

        /// <summary>
        /// Compares the primary screen with the 800x600 design size; e.g. 800x480 gives 1.0
        /// horizontally and 0.8 vertically, so fonts scale by 0.8.
        /// </summary>
        private void InitScreenScale()
        {
            Int32 nScreenWidth;
            Int32 nScreenHeigt;

            //取解析度
            Rectangle r = Screen.PrimaryScreen.Bounds;
            nScreenWidth = r.Width;
            nScreenHeigt = Screen.PrimaryScreen.Bounds.Height;

            m_HScale = nScreenWidth / 800.0F;
            m_VScale = nScreenHeigt / 600.0F;

            m_FontScale = m_HScale < m_VScale ? m_HScale : m_VScale;
        }
    }
}
