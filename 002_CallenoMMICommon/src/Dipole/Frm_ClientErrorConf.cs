/*
 * A Windows Forms dialog for choosing how the client connects to a kernel server while editing the
 * server IP and one port's local network settings. Each F1–F6 button, clicked or reached by its
 * function key, except the connection test, writes keys through Scr_ClientConf.ConfigFile, runs
 * NetworkSetOK to copy the edited port's values into m_NetValue, then closes with a DialogResult.
 * The form's Load handler picks which of two ports to show, storing it in
 * m_nLocalPortIndexForRemote. The TextChanged and DHCP handlers record edits into two-slot string
 * arrays at that index. Arrow keys move focus through a fixed grid, and every key a handler does
 * not consume falls through to ObjectKeyDown.
 */
namespace Calleno.MMICommon.Dipole {
    using Calleno.OpenCNC;
    using System;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    public class Frm_ClientErrorConf : Form {
        public static RegisterCloseMainForm CloseMainFormProc;
        private CheckBox m_cbUseDHCP;
        private Button m_btDockConnect;
        private Button m_btExit;
        private Button m_btKeepConnect;
        private Button m_btLocalKernel;
        private Button m_btRemoteKernel;
        private Button m_btTestNetwork;
        /// <summary>
        /// Optional callback invoked only by btKeepConnect_Click, with true; when null that button
        /// closes the dialog without notifying anyone.
        /// </summary>
        public RegisterGetRetryResult GetRetryResultProc;
        /// <summary>
        /// Either 0 or 1; set to 1 only in NetworkService_Load. It selects which slot of the
        /// per-port arrays the edit handlers write and which EnableDHCP/address group of m_NetValue
        /// is shown and later overwritten.
        /// </summary>
        private int m_nLocalPortIndexForRemote;
        private NetworkSetting m_NetValue = new NetworkSetting();
        /// <summary>
        /// Each array has one slot per port, filled by the TextChanged handlers and read back by
        /// NetworkSetOK; a slot whose box never raised TextChanged stays null and is copied as
        /// null.
        /// </summary>
        private string[] m_szDefGateway = new string[2];
        private string[] m_szIPAddress = new string[2];
        /// <summary>
        /// Holds "1" for DHCP and "0" for static, written only by EnableIPAddressSet; until the
        /// checkbox state changes it stays null, which NetworkSetOK treats like "0".
        /// </summary>
        private string[] m_szIsEnableDHCP = new string[2];
        private string[] m_szPriDNS = new string[2];
        private string[] m_szPriWINS = new string[2];
        private string[] m_szSubnetMask = new string[2];
        private Label m_lbKernelIP;
        private Label m_lbLocalDNS;
        private Label m_lbLocalGateway;
        private Label m_lbLocalIP;
        private Label m_lbLocalIPPara;
        private Label m_lbLocalNetmask;
        private Label m_lbLocalSetting;
        private Label m_lbLocalWINS;
        private Label m_lbPrompt;
        private Label m_lbRemoteSetting;
        private Label m_label1;
        private TextBox m_tbKernelIP;
        private TextBox m_tbLocalDNS;
        private TextBox m_tbLocalGateway;
        private TextBox m_tbLocalIP;
        private TextBox m_tbLocalNetmask;
        private TextBox m_tbLocalWINS;


        /// <summary>
        /// CreateScreen must follow InitializeComponent because it sets text on controls created
        /// there, replacing the English defaults with ResMap lookups prefixed by their function
        /// key.
        /// </summary>
        public Frm_ClientErrorConf() {
            this.InitializeComponent();
            this.CreateScreen();
        }

        /// <summary>
        /// Switches to transfer mode 2 and asks OcApiTCP for a controller on the LAN; a non-empty
        /// serial number counts as success, is stored, and closes the dialog with OK.
        /// </summary>
        private void btDockConnect_Click(object sender, EventArgs e) {
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "2");
            StringBuilder serialNo = new StringBuilder(0x20);
            // The form is hidden and disabled while the query runs and is restored only on the
            // failure branch, since success closes it.
            this.Enabled = false;
            this.Visible = false;
            // The buffer capacity (0x20, that is 32) is passed as the size limit; an empty result
            // after the call is the only failure test used.
            OcApiTCP.QueryRemoteCNCatLan(serialNo, serialNo.Capacity);
            if (serialNo.Length > 0) {
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("SerialNo", serialNo.ToString());
                this.NetworkSetOK();
                this.DialogResult = DialogResult.OK;
                this.Close();
            } else {
                this.Enabled = true;
                this.Visible = true;
                // TransferMode stays "2" in the configuration after this failure.
                this.m_lbPrompt.Text = ("Hint:" + ResMap.Lookup("TCP::Hint::DockFail"));
            }
        }

        /// <summary>
        /// Each button's KeyDown handler uses one pattern: Up jumps to the server IP box, Left and
        /// Right step along the button row with wrap-around (Test, Connect, Local, Dock, Keep,
        /// End), and other keys go to ObjectKeyDown; here Left is Local and Right is Keep.
        /// </summary>
        private void btDockConnect_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Left:
                    this.m_btLocalKernel.Focus();
                    e.Handled = true;
                    return;

                case Keys.Right:
                    this.m_btKeepConnect.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Saves the server IP and the local settings like the other choices but ends with
        /// DialogResult.Cancel, so callers can tell it apart from a connect choice.
        /// </summary>
        private void btExit_Click(object sender, EventArgs e) {
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", this.m_tbKernelIP.Text);
            this.NetworkSetOK();
            this.Close();
            this.DialogResult = DialogResult.Cancel;
        }

        private void btExit_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Left:
                    this.m_btKeepConnect.Focus();
                    e.Handled = true;
                    return;

                case Keys.Right:
                    this.m_btTestNetwork.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Unlike the other close paths, this writes no configuration key, not even the server IP;
        /// it only reports true through the callback.
        /// </summary>
        private void btKeepConnect_Click(object sender, EventArgs e) {
            if (this.GetRetryResultProc != null) {
                this.GetRetryResultProc(true);
            }
            this.NetworkSetOK();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btKeepConnect_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Left:
                    this.m_btDockConnect.Focus();
                    e.Handled = true;
                    return;

                case Keys.Right:
                    this.m_btExit.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Stores the server IP and sets LocalServerTemp to "1"; TransferMode is left unchanged.
        /// </summary>
        private void btLocalKernel_Click(object sender, EventArgs e) {
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", this.m_tbKernelIP.Text);
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("LocalServerTemp", "1");
            this.NetworkSetOK();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btLocalKernel_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Left:
                    this.m_btRemoteKernel.Focus();
                    e.Handled = true;
                    return;

                case Keys.Right:
                    this.m_btDockConnect.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Stores the server IP and sets TransferMode to "1", the mode that leaves the Keep button
        /// disabled on the next construction.
        /// </summary>
        private void btRemoteKernel_Click(object sender, EventArgs e) {
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", this.m_tbKernelIP.Text);
            Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "1");
            this.NetworkSetOK();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btRemoteKernel_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Left:
                    this.m_btTestNetwork.Focus();
                    e.Handled = true;
                    return;

                case Keys.Right:
                    this.m_btLocalKernel.Focus();
                    e.Handled = true;
                    return;


            }
            this.ObjectKeyDown(sender, e);
        }
        /// <summary>
        /// Only reports a result in a message box; the dialog stays open and nothing is saved.
        /// </summary>
        private void btTestNetwork_Click(object sender, EventArgs e) {
            TestConnect(this.m_tbKernelIP.Text, 3000);
        }

        private void btTestNetwork_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Left:
                    this.m_btExit.Focus();
                    e.Handled = true;
                    return;

                case Keys.Right:
                    this.m_btRemoteKernel.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Also fires when NetworkService_Load sets Checked to a new value, which is how the
        /// initial DHCP state reaches m_szIsEnableDHCP.
        /// </summary>
        private void cbUseDHCP_CheckStateChanged(object sender, EventArgs e) {
            this.EnableIPAddressSet(!this.m_cbUseDHCP.Checked);
        }

        /// <summary>
        /// Down skips the local address boxes and goes straight to the server IP; Space toggles the
        /// checkbox through its default handling, as m_label1 prompts.
        /// </summary>
        private void cbUseDHCP_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Down:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;

            }
            this.ObjectKeyDown(sender, e);
        }

        private void CreateScreen() {
            this.m_btTestNetwork.Text = "F1 " + ResMap.Lookup("Fenu::ConnSet::TestConn");
            this.m_btRemoteKernel.Text = "F2 " + ResMap.Lookup("Fenu::ConnSet::NetConn");
            this.m_btLocalKernel.Text = "F3 " + ResMap.Lookup("Fenu::ConnSet::LocalKernel");
            this.m_btDockConnect.Text = "F4 " + ResMap.Lookup("Fenu::ConnSet::DockConnect");
            this.m_btKeepConnect.Text = "F5 " + ResMap.Lookup("Fenu::ConnSet::KeepConnect");
            this.m_btExit.Text = "F6 " + ResMap.Lookup("Fenu::Main::End");
            this.m_lbKernelIP.Text = ResMap.Lookup("Browser::RemoteConnSet::Caption::Lab_ServerIPTitle::ServerIP");
            this.m_lbRemoteSetting.Text = ResMap.Lookup("Browser::RemoteConnSet::Caption::Lab_RemoteParamSettingTitle::RemoteConnSet");
            // The label names are crossed: m_lbLocalWINS sits beside m_tbLocalDNS and gets the DNS
            // text, and m_lbLocalDNS sits beside m_tbLocalWINS and gets the WINS text, so the
            // screen pairs match.
            this.m_lbLocalWINS.Text = ResMap.Lookup("NetSet::PrimaryDNS");
            this.m_lbLocalDNS.Text = ResMap.Lookup("NetSet::PrimaryWINS");
            this.m_lbLocalGateway.Text = ResMap.Lookup("NetSet::DefGateway");
            this.m_lbLocalNetmask.Text = ResMap.Lookup("NetSet::SubnetMask");
            this.m_lbLocalIPPara.Text = ResMap.Lookup("NetSet::IPAddressSetting");
            this.m_lbLocalIP.Text = ResMap.Lookup("NetSet::IPAddress");
            this.m_lbLocalSetting.Text = ResMap.Lookup("MMI::NetSet::FormTitle");
        }

        /// <summary>
        /// True enables the five address boxes for static entry; false, used when DHCP is checked,
        /// disables them and marks the current port's slot "1".
        /// </summary>
        private void EnableIPAddressSet(bool isEnable) {
            this.m_tbLocalIP.Enabled = isEnable;
            this.m_tbLocalNetmask.Enabled = isEnable;
            this.m_tbLocalGateway.Enabled = isEnable;
            this.m_tbLocalDNS.Enabled = isEnable;
            this.m_tbLocalWINS.Enabled = isEnable;
            this.m_szIsEnableDHCP[this.m_nLocalPortIndexForRemote] = isEnable ? "0" : "1";
        }

        /// <summary>
        /// Besides layout, this reads TransferMode once: the Keep button is enabled only if it was
        /// "2" at construction, so later changes while open, such as a failed dock attempt, do not
        /// enable it.
        /// </summary>
        private void InitializeComponent() {
            this.m_btTestNetwork = new Button();
            this.m_btRemoteKernel = new Button();
            this.m_btLocalKernel = new Button();
            this.m_btDockConnect = new Button();
            this.m_btKeepConnect = new Button();
            this.m_btExit = new Button();
            this.m_tbKernelIP = new TextBox();
            this.m_lbKernelIP = new Label();
            this.m_lbRemoteSetting = new Label();
            this.m_tbLocalWINS = new TextBox();
            this.m_tbLocalDNS = new TextBox();
            this.m_lbLocalWINS = new Label();
            this.m_lbLocalDNS = new Label();
            this.m_tbLocalGateway = new TextBox();
            this.m_tbLocalNetmask = new TextBox();
            this.m_tbLocalIP = new TextBox();
            this.m_lbLocalGateway = new Label();
            this.m_lbLocalNetmask = new Label();
            this.m_lbLocalIPPara = new Label();
            this.m_lbLocalIP = new Label();
            this.m_lbLocalSetting = new Label();
            this.m_label1 = new Label();
            this.m_cbUseDHCP = new CheckBox();
            this.m_lbPrompt = new Label();
            base.SuspendLayout();
            this.m_btTestNetwork.Location = new Point(10, 350);
            this.m_btTestNetwork.Name = "m_btTestNetwork";
            this.m_btTestNetwork.Size = new Size(125, 30);
            this.m_btTestNetwork.TabIndex = 8;
            this.m_btTestNetwork.Text = "Test Connection";
            this.m_btTestNetwork.Click += new EventHandler(this.btTestNetwork_Click);
            this.m_btTestNetwork.KeyDown += new KeyEventHandler(this.btTestNetwork_KeyDown);
            this.m_btRemoteKernel.Location = new Point(140, 350);
            this.m_btRemoteKernel.Name = "m_btRemoteKernel";
            this.m_btRemoteKernel.Size = new Size(125, 30);
            this.m_btRemoteKernel.TabIndex = 9;
            this.m_btRemoteKernel.Text = "Connect";
            this.m_btRemoteKernel.Click += new EventHandler(this.btRemoteKernel_Click);
            this.m_btRemoteKernel.KeyDown += new KeyEventHandler(this.btRemoteKernel_KeyDown);
            this.m_btLocalKernel.Location = new Point(270, 350);
            this.m_btLocalKernel.Name = "m_btLocalKernel";
            this.m_btLocalKernel.Size = new Size(125, 30);
            this.m_btLocalKernel.TabIndex = 10;
            this.m_btLocalKernel.Text = "Local Kernel";
            this.m_btLocalKernel.Click += new EventHandler(this.btLocalKernel_Click);
            this.m_btLocalKernel.KeyDown += new KeyEventHandler(this.btLocalKernel_KeyDown);
            this.m_btDockConnect.Location = new Point(400, 350);
            this.m_btDockConnect.Name = "m_btDockConnect";

            this.m_btDockConnect.Size = new Size(125, 30);
            this.m_btDockConnect.TabIndex = 11;
            this.m_btDockConnect.Text = "Dock Connect";
            this.m_btDockConnect.Click += new EventHandler(this.btDockConnect_Click);
            this.m_btDockConnect.KeyDown += new KeyEventHandler(this.btDockConnect_KeyDown);
            this.m_btKeepConnect.Location = new Point(530, 350);
            this.m_btKeepConnect.Name = "m_btKeepConnect";
            this.m_btKeepConnect.Size = new Size(125, 30);
            this.m_btKeepConnect.TabIndex = 12;
            this.m_btKeepConnect.Text = "Auto Connect";
            this.m_btKeepConnect.Click += new EventHandler(this.btKeepConnect_Click);
            this.m_btKeepConnect.KeyDown += new KeyEventHandler(this.btKeepConnect_KeyDown);
            if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") != "2") {
                this.m_btKeepConnect.Enabled = false;
            }
            this.m_btExit.Location = new Point(660, 350);
            this.m_btExit.Name = "m_btExit";
            this.m_btExit.Size = new Size(50, 30);
            this.m_btExit.TabIndex = 13;
            this.m_btExit.Text = "End";
            this.m_btExit.Click += new EventHandler(this.btExit_Click);
            this.m_btExit.KeyDown += new KeyEventHandler(this.btExit_KeyDown);
            this.m_tbKernelIP.Location = new Point(0xa3, 0xf2);
            this.m_tbKernelIP.Name = "m_tbKernelIP";
            this.m_tbKernelIP.Size = new Size(100, 0x17);
            this.m_tbKernelIP.TabIndex = 7;
            this.m_tbKernelIP.KeyDown += new KeyEventHandler(this.tbKernelIP_KeyDown);
            this.m_lbKernelIP.Location = new Point(20, 0xf5);
            this.m_lbKernelIP.Name = "m_lbKernelIP";
            this.m_lbKernelIP.Size = new Size(0x89, 20);
            this.m_lbKernelIP.Text = "Server IP";
            this.m_lbRemoteSetting.Location = new Point(0xc3, 0xd4);
            this.m_lbRemoteSetting.Name = "m_lbRemoteSetting";
            this.m_lbRemoteSetting.Size = new Size(0xba, 0x10);
            this.m_lbRemoteSetting.Text = "Remote kernel setting";
            this.m_tbLocalWINS.Location = new Point(0x197, 0x58);
            this.m_tbLocalWINS.Name = "tbLocalWINS";
            this.m_tbLocalWINS.Size = new Size(100, 0x17);
            this.m_tbLocalWINS.TabIndex = 6;
            this.m_tbLocalWINS.TextChanged += new EventHandler(this.tbLocalWINS_TextChanged);
            this.m_tbLocalWINS.KeyDown += new KeyEventHandler(this.tbLocalWINS_KeyDown);
            this.m_tbLocalDNS.Location = new Point(0x197, 0x74);
            this.m_tbLocalDNS.Name = "tbLocalDNS";
            this.m_tbLocalDNS.Size = new Size(100, 0x17);
            this.m_tbLocalDNS.TabIndex = 5;
            this.m_tbLocalDNS.TextChanged += new EventHandler(this.tbLocalDNS_TextChanged);
            this.m_tbLocalDNS.KeyDown += new KeyEventHandler(this.tbLocalDNS_KeyDown);
            this.m_lbLocalWINS.Location = new Point(0x12d, 0x77);
            this.m_lbLocalWINS.Name = "lbLocalWINS";
            this.m_lbLocalWINS.Size = new Size(100, 20);
            this.m_lbLocalWINS.Text = "Primary DNS";
            this.m_lbLocalDNS.Location = new Point(0x12d, 0x5b);
            this.m_lbLocalDNS.Name = "lbLocalDNS";
            this.m_lbLocalDNS.Size = new Size(100, 20);
            this.m_lbLocalDNS.Text = "Primary WINS";
            this.m_tbLocalGateway.Location = new Point(0xa3, 0x90);
            this.m_tbLocalGateway.Name = "tbLocalGateway";
            this.m_tbLocalGateway.Size = new Size(100, 0x17);
            this.m_tbLocalGateway.TabIndex = 4;
            this.m_tbLocalGateway.TextChanged += new EventHandler(this.tbLocalGateway_TextChanged);
            this.m_tbLocalGateway.KeyDown += new KeyEventHandler(this.tbLocalGateway_KeyDown);
            this.m_tbLocalNetmask.Location = new Point(0xa3, 0x74);
            this.m_tbLocalNetmask.Name = "m_tbLocalNetmask";
            this.m_tbLocalNetmask.Size = new Size(100, 0x17);
            this.m_tbLocalNetmask.TabIndex = 3;
            this.m_tbLocalNetmask.TextChanged += new EventHandler(this.tbLocalNetmask_TextChanged);
            this.m_tbLocalNetmask.KeyDown += new KeyEventHandler(this.tbLocalNetmask_KeyDown);
            this.m_tbLocalIP.Location = new Point(0xa3, 0x58);
            this.m_tbLocalIP.Name = "m_tbLocalIP";
            this.m_tbLocalIP.Size = new Size(100, 0x17);
            this.m_tbLocalIP.TabIndex = 2;
            this.m_tbLocalIP.TextChanged += new EventHandler(this.tbLocalIP_TextChanged);
            this.m_tbLocalIP.KeyDown += new KeyEventHandler(this.tbLocalIP_KeyDown);
            this.m_lbLocalGateway.Location = new Point(20, 0x93);
            this.m_lbLocalGateway.Name = "m_lbLocalGateway";
            this.m_lbLocalGateway.Size = new Size(0x89, 20);
            this.m_lbLocalGateway.Text = "Default Gateway";
            this.m_lbLocalNetmask.Location = new Point(20, 0x77);
            this.m_lbLocalNetmask.Name = "m_lbLocalNetmask";
            this.m_lbLocalNetmask.Size = new Size(0x89, 20);
            this.m_lbLocalNetmask.Text = "Subnet Mask";
            this.m_lbLocalIPPara.Location = new Point(20, 0x41);
            this.m_lbLocalIPPara.Name = "m_lbLocalIPPara";
            this.m_lbLocalIPPara.Size = new Size(0x89, 20);
            this.m_lbLocalIPPara.Text = "IP Address Setting";
            this.m_lbLocalIP.Location = new Point(20, 0x5b);
            this.m_lbLocalIP.Name = "m_lbLocalIP";
            this.m_lbLocalIP.Size = new Size(0x89, 20);
            this.m_lbLocalIP.Text = "IP Address";
            this.m_lbLocalSetting.Location = new Point(0xc3, 0x1b);
            this.m_lbLocalSetting.Name = "lbLocalSetting";
            this.m_lbLocalSetting.Size = new Size(0xba, 0x15);
            this.m_lbLocalSetting.Text = "Local network settings";
            this.m_label1.Location = new Point(0x10b, 0x41);
            this.m_label1.Name = "m_label1";
            this.m_label1.Size = new Size(0x9b, 20);
            this.m_label1.Text = "(Press SPACE to select)";
            this.m_cbUseDHCP.Location = new Point(0xa1, 0x41);
            this.m_cbUseDHCP.Name = "m_cbUseDHCP";
            this.m_cbUseDHCP.Size = new Size(100, 20);
            this.m_cbUseDHCP.TabIndex = 0x13;
            this.m_cbUseDHCP.Text = "Use DHCP";
            this.m_cbUseDHCP.CheckStateChanged += new EventHandler(this.cbUseDHCP_CheckStateChanged);
            this.m_cbUseDHCP.KeyDown += new KeyEventHandler(this.cbUseDHCP_KeyDown);
            this.m_lbPrompt.Location = new Point(20, 0x10e);
            this.m_lbPrompt.Name = "m_lbPrompt";
            this.m_lbPrompt.Size = new Size(480, 0x4b);
            this.m_lbPrompt.Text = "";
            base.AutoScaleMode = AutoScaleMode.Inherit;
            base.ClientSize = new Size(720, 0x180);
            base.ControlBox = false;
            base.Controls.Add(this.m_cbUseDHCP);
            base.Controls.Add(this.m_label1);
            base.Controls.Add(this.m_lbRemoteSetting);
            base.Controls.Add(this.m_tbKernelIP);
            base.Controls.Add(this.m_lbKernelIP);
            base.Controls.Add(this.m_btExit);
            base.Controls.Add(this.m_btLocalKernel);
            base.Controls.Add(this.m_btRemoteKernel);
            base.Controls.Add(this.m_btTestNetwork);
            base.Controls.Add(this.m_lbLocalSetting);
            base.Controls.Add(this.m_tbLocalWINS);
            base.Controls.Add(this.m_tbLocalDNS);
            base.Controls.Add(this.m_lbLocalWINS);
            base.Controls.Add(this.m_lbLocalDNS);
            base.Controls.Add(this.m_tbLocalGateway);
            base.Controls.Add(this.m_tbLocalNetmask);
            base.Controls.Add(this.m_tbLocalIP);
            base.Controls.Add(this.m_lbLocalGateway);
            base.Controls.Add(this.m_lbLocalNetmask);
            base.Controls.Add(this.m_lbLocalIPPara);
            base.Controls.Add(this.m_lbLocalIP);
            base.Controls.Add(this.m_lbPrompt);
            base.Controls.Add(this.m_btDockConnect);
            base.Controls.Add(this.m_btKeepConnect);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            this.Name = "ClientErrorConf";
            this.Text = "Connection Setting";
            base.TopMost = true;
            base.Load += new EventHandler(this.NetworkService_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Runs before the dialog is shown and fills the boxes; each assignment that changes text
        /// triggers the matching TextChanged handler, seeding the per-port arrays.
        /// </summary>
        private void NetworkService_Load(object sender, EventArgs e) {
            this.m_tbKernelIP.Text = Scr_ClientConf.ConfigFile.GetConfigNodeValue("ServerIP");
            // Port 0 is shown when its first IP address is non-empty or the platform is not ATOM;
            // only on ATOM with an empty port-0 address, such as null or "", does the port 1
            // branch run.
            if (((this.m_NetValue.IPAddress1[0] != null) && (this.m_NetValue.IPAddress1[0].Length != 0)) || !Platform.isATOM) {
                this.m_cbUseDHCP.Checked = this.m_NetValue.EnableDHCP1 == 1;
                this.m_tbLocalIP.Text = this.m_NetValue.IPAddress1[0];
                this.m_tbLocalNetmask.Text = this.m_NetValue.SubnetMask1[0];
                this.m_tbLocalGateway.Text = this.m_NetValue.DefaultGateway1[0];
                this.m_tbLocalDNS.Text = this.m_NetValue.DNS1[0];
                this.m_tbLocalWINS.Text = this.m_NetValue.WINS1[0];
            } else {
                // Setting the index before the text and checkbox assignments makes their change
                // handlers write into slot 1; moving it below them would fill slot 0 instead.
                this.m_nLocalPortIndexForRemote = 1;
                this.m_cbUseDHCP.Checked = this.m_NetValue.EnableDHCP2 == 1;
                this.m_tbLocalIP.Text = this.m_NetValue.IPAddress2[0];
                this.m_tbLocalNetmask.Text = this.m_NetValue.SubnetMask2[0];
                this.m_tbLocalGateway.Text = this.m_NetValue.DefaultGateway2[0];
                this.m_tbLocalDNS.Text = this.m_NetValue.DNS2[0];
                this.m_tbLocalWINS.Text = this.m_NetValue.WINS2[0];
            }
        }

        /// <summary>
        /// Copies the per-port slots into m_NetValue. Only the slot selected by
        /// m_nLocalPortIndexForRemote is processed. For a DHCP slot, only the DHCP flag changes and its addresses are kept.
        /// For a static slot, the flag is cleared and each address array is replaced by a new
        /// two-element array holding the edited string at index 0 and null at index 1.
        /// </summary>
        private void NetworkSetOK() {
            // Number of ports NetworkSetOK may touch: 1 normally, 2 on ATOM. Since index 1 is only
            // chosen on ATOM, the selected port is always inside this range.
            int num = 1;
            if (Platform.isATOM) {
                num = 2;
            }
            // Fresh arrays are built on every call, so the arrays handed to m_NetValue are never
            // shared with those from an earlier call.
            string[][] szIPAddress = new string[2][];
            string[][] szSubnetMask = new string[2][];
            string[][] szDefGateway = new string[2][];
            string[][] szPriDNS = new string[2][];
            string[][] szPriWINS = new string[2][];
            for (int i = 0; i < 2; i++) {
                szIPAddress[i] = new string[2];
                szSubnetMask[i] = new string[2];
                szDefGateway[i] = new string[2];
                szPriDNS[i] = new string[2];
                szPriWINS[i] = new string[2];
            }
            for (int j = 0; j < num; j++) {
                // For example, on ATOM with index 1, num is 2, j = 0 is skipped and only j = 1 is
                // written; off ATOM, num is 1 and only port 0 can be written.
                if (j != this.m_nLocalPortIndexForRemote) continue;
                // A null flag fails this test, so a port whose DHCP state never changed is saved
                // as static with whatever address strings were recorded.
                if (this.m_szIsEnableDHCP[j] == "1") {
                    if (j == 0) {
                        this.m_NetValue.EnableDHCP1 = 1;
                    } else {
                        this.m_NetValue.EnableDHCP2 = 1;
                    }
                } else {
                    szIPAddress[j][0] = this.m_szIPAddress[j];
                    szSubnetMask[j][0] = this.m_szSubnetMask[j];
                    szDefGateway[j][0] = this.m_szDefGateway[j];
                    szPriDNS[j][0] = this.m_szPriDNS[j];
                    szPriWINS[j][0] = this.m_szPriWINS[j];
                    if (j == 0) {
                        this.m_NetValue.EnableDHCP1 = 0;
                        this.m_NetValue.IPAddress1 = szIPAddress[0];
                        this.m_NetValue.SubnetMask1 = szSubnetMask[0];
                        this.m_NetValue.DefaultGateway1 = szDefGateway[0];
                        this.m_NetValue.DNS1 = szPriDNS[0];
                        this.m_NetValue.WINS1 = szPriWINS[0];
                    } else {
                        this.m_NetValue.EnableDHCP2 = 0;
                        this.m_NetValue.IPAddress2 = szIPAddress[1];
                        this.m_NetValue.SubnetMask2 = szSubnetMask[1];
                        this.m_NetValue.DefaultGateway2 = szDefGateway[1];
                        this.m_NetValue.DNS2 = szPriDNS[1];
                        this.m_NetValue.WINS2 = szPriWINS[1];
                    }
                }
            }
        }

        /// <summary>
        /// Shared fallback for every KeyDown handler: F1 to F6 run the same handlers as the buttons
        /// with those prefixes, and any other key is left unhandled.
        /// </summary>
        private void ObjectKeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.F1:
                    this.btTestNetwork_Click(sender, e);
                    break;

                case Keys.F2:
                    this.btRemoteKernel_Click(sender, e);
                    break;

                case Keys.F3:
                    this.btLocalKernel_Click(sender, e);
                    break;

                case Keys.F4:
                    this.btDockConnect_Click(sender, e);
                    break;

                case Keys.F5:
                    this.btKeepConnect_Click(sender, e);
                    break;

                case Keys.F6:
                    this.btExit_Click(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Lets a caller put text into the prompt label, the same area btDockConnect_Click uses for
        /// its failure hint.
        /// </summary>
        public void setPromptMsg(string szPromptMsg) {
            this.m_lbPrompt.Text = szPromptMsg;
        }

        /// <summary>
        /// Static, so it can be used without the dialog; it blocks until the version query returns
        /// and always ends by showing a message box.
        /// </summary>
        public static void TestConnect(string szIP, uint nTimeOut) {
            uint pCmd = 0;
            Calleno.OpenCNC.OcApiTCP.TErrorCode pErrorCode = 0;
            // A return value of 0 means success; any other value is reported as a failure using
            // pErrorCode.
            if (Calleno.OpenCNC.OcApiTCP.GetRemoteKernelServerVersion(szIP, nTimeOut, ref pCmd, ref pErrorCode) == 0) {
                ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::TestConnect::Success"), ResMap.Lookup("Fenu::ConnSet::TestConn"));
            } else {
                // The error code is appended in hexadecimal after the localized failure text,
                // right-aligned in a field at least four characters wide.
                string info = string.Format("{0} 0x{1,04:X}", ResMap.Lookup("Browser::RemoteConnSet::TestConnect::False"), pErrorCode);
                string str2 = Error.ErrorCodeMessage(pErrorCode);
                // Help text is looked up and appended, after a blank line, only when a message for
                // the code exists; a code with no message shows only the hex value.
                if (str2 != null) {
                    info = info + " (" + str2 + ")";
                    string str3 = Error.ErrorCodeHelp(pErrorCode);
                    if (str3 != null) {
                        info = info + "\n\n" + str3;
                    }
                }
                ShowMessageBox.Show(info, ResMap.Lookup("Fenu::ConnSet::TestConn"));
            }
        }

        /// <summary>
        /// Up depends on DHCP because the address boxes are disabled when it is checked, so focus
        /// goes back to the checkbox instead of the gateway box.
        /// </summary>
        private void tbKernelIP_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    if (this.m_cbUseDHCP.Checked) {
                        this.m_cbUseDHCP.Focus();
                    } else {
                        this.m_tbLocalGateway.Focus();
                    }
                    e.Handled = true;
                    return;

                case Keys.Down:
                // Return acts like Down here and in the other address boxes, so Enter advances to
                // the next field.
                case Keys.Return:
                    this.m_btRemoteKernel.Focus();
                    e.Handled = true;
                    return;

            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Down goes to the gateway box on the next row and Up to the netmask box on the same row,
        /// to its left.
        /// </summary>
        private void tbLocalDNS_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbLocalNetmask.Focus();
                    e.Handled = true;
                    return;

                case Keys.Down:
                case Keys.Return:
                    this.m_tbLocalGateway.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        /// <summary>
        /// Each TextChanged handler writes into the slot of the current port index, so the edits
        /// belong to whichever port NetworkService_Load chose.
        /// </summary>
        private void tbLocalDNS_TextChanged(object sender, EventArgs e) {
            this.m_szPriDNS[this.m_nLocalPortIndexForRemote] = this.m_tbLocalDNS.Text;
        }

        private void tbLocalGateway_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbLocalNetmask.Focus();
                    e.Handled = true;
                    return;

                case Keys.Down:
                case Keys.Return:
                    this.m_tbKernelIP.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        private void tbLocalGateway_TextChanged(object sender, EventArgs e) {
            this.m_szDefGateway[this.m_nLocalPortIndexForRemote] = this.m_tbLocalGateway.Text;
        }

        /// <summary>
        /// Down walks the boxes row by row, left then right: IP, WINS, netmask, DNS, gateway, then
        /// the server IP box.
        /// </summary>
        private void tbLocalIP_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_cbUseDHCP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Down:
                case Keys.Return:
                    this.m_tbLocalWINS.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        private void tbLocalIP_TextChanged(object sender, EventArgs e) {
            this.m_szIPAddress[this.m_nLocalPortIndexForRemote] = this.m_tbLocalIP.Text;
        }

        private void tbLocalNetmask_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbLocalWINS.Focus();
                    e.Handled = true;
                    return;

                case Keys.Down:
                case Keys.Return:
                    this.m_tbLocalDNS.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        private void tbLocalNetmask_TextChanged(object sender, EventArgs e) {
            this.m_szSubnetMask[this.m_nLocalPortIndexForRemote] = this.m_tbLocalNetmask.Text;
        }

        private void tbLocalWINS_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    this.m_tbLocalIP.Focus();
                    e.Handled = true;
                    return;

                case Keys.Down:
                case Keys.Return:
                    this.m_tbLocalNetmask.Focus();
                    e.Handled = true;
                    return;
            }
            this.ObjectKeyDown(sender, e);
        }

        private void tbLocalWINS_TextChanged(object sender, EventArgs e) {
            this.m_szPriWINS[this.m_nLocalPortIndexForRemote] = this.m_tbLocalWINS.Text;
        }

        public delegate void RegisterCloseMainForm();

        /// <summary>
        /// Signature of GetRetryResultProc; btKeepConnect_Click passes true.
        /// </summary>
        public delegate void RegisterGetRetryResult(bool bRet);


    }
}
