/*
 * The main full-screen form of the system agent. It holds a list of operations and a PageManager.
 * Each operation raises PageChange to show a page and ModeChange to hand control to another
 * operation. The form tracks the active operation in m_NowOpMode and forwards Back/Next buttons,
 * Escape and F10/F11 to that operation. Ctrl and Alt key combinations instead launch maintenance
 * tools or close the application.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

using SystemAgent.Page;
using SystemAgent.Properties;

namespace SystemAgent
{
    public class frmSA : Form
    {
        private Label lblTitle;
        PictureBox pbxCallenoLogo;
        private List<OperationBase> m_OperationList = new List<OperationBase>();
        private PageManager m_PageManager;

        private EOperation m_NowOpMode;
        private void InitializeComponent()
        {
            this.SuspendLayout();


            this.AutoScaleDimensions = new System.Drawing.SizeF(96 / UIUtility._Screen.HScale, 96 / UIUtility._Screen.VScale);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            this.ClientSize = new System.Drawing.Size(798, 575);
            this.BackColor = UIUtility._Color.Back;

            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(frmSA_KeyDown);
            this.Load += new System.EventHandler(frmSA_Load);

            this.ControlBox = false;
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.None;

            pbxCallenoLogo = new PictureBox();
            pbxCallenoLogo.BackColor = UIUtility._Color.Back;
            pbxCallenoLogo.Location = new System.Drawing.Point(601, 10);
            pbxCallenoLogo.Size = new System.Drawing.Size(189, 55);
            pbxCallenoLogo.Image = Properties.Resources.CallenoLogo;
            this.Controls.Add(pbxCallenoLogo);

            lblTitle = new Label();
            lblTitle.BackColor = UIUtility._Color.Back;
            lblTitle.Location = new System.Drawing.Point(0, 28);
            lblTitle.Size = new System.Drawing.Size(800, 48);
            lblTitle.Text = " System Agent";
            lblTitle.Font = UIUtility._Font.Arial_18;
            lblTitle.ForeColor = Color.White;
            this.Controls.Add(lblTitle);

            m_PageManager = new PageManager();
            m_PageManager.Location = new Point(0, 50);
            m_PageManager.Size = new Size(800, 550);
            m_PageManager.TabStop = false;
            m_PageManager.StepChangeEvent += new PageManager.StepChangeDelegate(StepBtnClickHandler);
            this.Controls.Add(m_PageManager);

        }


        public frmSA()
        {


            InitializeComponent();

            // Operations are later looked up as m_OperationList[(int)EOperation], so the add order
            // must match each operation's EOperation value.
            m_OperationList.Add(new OperationMain());
            m_OperationList.Add(new OperationInfo());
            m_OperationList.Add(new OperationSB());
            m_OperationList.Add(new OperationSR());
            m_OperationList.Add(new OperationSFInstall());
            m_OperationList.Add(new OperationReInstall());
            m_OperationList.Add(new OperationImgUpgrade());
            m_OperationList.Add(new OperationOCResRemove());
            m_OperationList.Add(new OperationPrdMMIResRemove());

            m_OperationList.Add(new OperationSetLcd());
            m_OperationList.Add(new OperationFormatDisk());
            m_OperationList.Add(new OperationABRestore());

            for (int i = 0; i < m_OperationList.Count; i++)
            {
                m_OperationList[i].PageChange += new OperationBase.PageChangeEventHandler(frmSA_PageChange);
                m_OperationList[i].ModeChange += new OperationBase.ModeChangeEventHandler(frmSA_ModeChange);
            }
        }

        /// <summary>
        /// This overload only calls Settings.USB_Start; it builds no controls and fills no
        /// operation list.
        /// </summary>
        public frmSA(string[] szArgs)
        {
            Settings.USB_Start(szArgs);
        }


        void frmSA_Load(object sender, EventArgs e)
        {
            m_NowOpMode = EOperation.MAIN;
            // Starting in MAIN relies on MAIN's position in the list matching its enum value.
            m_OperationList[(int)m_NowOpMode].Enter();
        }

        void frmSA_PageChange(EPageId PageId, EOperation OpMode, Object[] data)
        {

            if (m_PageManager != null)
            {
                m_PageManager.PageLayout(PageId, OpMode, data);
                // The page's EPageId value is used directly as the PageManager's selected index.
                m_PageManager.SelectedIndex = (int)PageId;
            }
        }

        void frmSA_ModeChange(EOperation NextOpMode)
        {

            for (int i = 0; i < m_OperationList.Count; i++)
            {
                // A mode with no matching operation leaves the current mode unchanged.
                if (m_OperationList[i].OpMode == NextOpMode)
                {
                    m_NowOpMode = NextOpMode;
                    m_OperationList[(int)m_NowOpMode].Enter();
                    break;
                }
            }

        }

        private void frmSA_KeyDown(object sender, KeyEventArgs e)
        {
            //Ensure that the Control or Alt button is pressed
            if (e.Control || e.Alt)
            {
                // Any key with Ctrl or Alt held returns here, so it never reaches
                // RD.Key_StateMachine or the Escape/F10/F11 navigation below.
                CheckKeyForRD(e);
                return;
            }

            RD.Key_StateMachine(e);

            if (e.KeyCode == Keys.Escape)
            {
                // Escape acts like the Back button, and F10 or F11 like Next.
                m_OperationList[(int)m_NowOpMode].DoBack();
                return;
            }
            if (e.KeyCode == Keys.F10 || e.KeyCode == Keys.F11)
            {
                m_OperationList[(int)m_NowOpMode].DoNext();
                return;
            }
        }

        private void CheckKeyForRD(KeyEventArgs e)
        {
            // Alt keys
            if (e.Alt)
            {
                // This test also holds when Ctrl is held, so Ctrl+Alt+F4 closes the application
                // too.
                switch (e.KeyCode)
                {
                    case Keys.F4:
                        // Close the application.
                        Dispose();
                        Application.Exit();

                        break;
                }
            }

            // Control-Alt keys
            if (e.Control && e.Alt)
            {

                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        // Close the application.
                        Dispose();
                        Application.Exit();

                        break;

                    //====================== EXPLORER ==================
                    case Keys.E:
                        Process.Start("explorer.exe", null);
                        break;

                    //====================== CNCMON ==================
                    case Keys.C:
                        Disk.File.CheckAndExecute(@"\DiskC\Shared\Dotnet\Cncmonce.exe");
                        break;

                    //====================== OCDOWN ==================
                    case Keys.D:
                        Disk.File.CheckAndExecute(@"\DiskC\OCDown.exe");
                        break;

                    //====================== CMD ==================
                    case Keys.K:
                        Process.Start("cmd.exe", null);
                        break;

                    //====================== Regedit ==================
                    case Keys.R:
                        #region regedit
                        // Searched in this order; only the first path that exists is started.
                        string[] szLocationPath = { @"\DiskC\TascalRegedit.exe", 
                                                    @"\DiskC\Regedit.exe", 
                                                    @"\Windows\Regedit.exe", 
                                                    @"\USBDisk\TascalRegedit.exe", 
                                                    @"\USBDisk\Regedit.exe"};

                        for (int i = 0; i < szLocationPath.Length; i++)
                        {
                            string szProgramFileName = szLocationPath[i];

                            if (!System.IO.File.Exists(szProgramFileName))
                                continue;

                            Process.Start(szProgramFileName, null);
                            break;
                        }
                        #endregion
                        break;

                    //====================== Display Cursor ==================
                    case Keys.M:
                        WinApi.ShowCursor(true);
                        break;

                    //do nothing                        
                    default:
                        break;
                }
            }

            if (e.Control)
            {
                // This block also runs for Ctrl+Alt, so Ctrl+Alt+1 and Ctrl+Alt+2 launch the init
                // tools as well.
                switch (e.KeyCode)
                {
                    case Keys.D1:
                        WinApi.ShowCursor(true);
                        Disk.File.CheckAndExecute(@"\USBDisk\CE_InitTool\CEHardwareInit.exe");
                        break;
                    case Keys.D2:
                        WinApi.ShowCursor(true);
                        Disk.File.CheckAndExecute(@"\USBDisk\CE_InitTool\CE_CNCSNInit.exe");
                        break;
                    default:
                        break;
                }
            }
        }

        public void StepBtnClickHandler(Object sender)
        {
            // Buttons are told apart by their Name; the cast throws if sender is not a Button, and
            // any other name does nothing.
            if (string.Equals("Back", ((Button)sender).Name))
            {
                m_OperationList[(int)m_NowOpMode].DoBack();
            }
            if (string.Equals("Next", ((Button)sender).Name))
            {
                m_OperationList[(int)m_NowOpMode].DoNext();
            }
        }
    }
}
