/*
 * Shows an installer's progress and starts it. The constructor subscribes to the installer's
 * package, progress and file events; a one-shot 100 ms timer, enabled in InitializeComponent,
 * calls StartInstall once the form's message loop is running, and each event handler updates its
 * control and repaints it at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SYMERIX.OpenInstaller.Packing;

namespace SYMERIX.OpenInstaller
{
    /// <summary>
    /// The installer's window: the package's name and version, the file being unpacked and the
    /// progress. It starts the installation once it is shown; StartInstall ends the program.
    /// </summary>
    class FrmProgress : Form
    {
        private OpenInstaller _installer;
        private Label lblPackage;
        private Label lblFile;
        private ProgressBar pgbInstall;
        private Timer tmrStart;

        public FrmProgress(OpenInstaller installer)
        {
            InitializeComponent();

            _installer = installer;
            _installer.LoadPackageCompleted += new OpenInstaller.LoadPackageCompletedEventHandler(Installer_LoadPackageCompleted);
            _installer.ProgressChanged += new OpenInstaller.ProgressChangedEventHandler(Installer_ProgressChanged);
            _installer.HandlingFileChanged += new OpenInstaller.HandlingFileChangedEventHandler(Installer_HandlingFileChanged);
        }

        private void InitializeComponent()
        {
            this.lblPackage = new Label();
            this.lblFile = new Label();
            this.pgbInstall = new ProgressBar();
            this.tmrStart = new Timer();

            this.lblPackage.Location = new Point(12, 12);
            this.lblPackage.Size = new Size(376, 20);
            this.lblPackage.Text = "Loading package...";

            this.lblFile.Location = new Point(12, 40);
            this.lblFile.Size = new Size(376, 20);
            this.lblFile.Text = "";

            this.pgbInstall.Location = new Point(12, 70);
            this.pgbInstall.Size = new Size(376, 24);
            this.pgbInstall.Minimum = 0;
            this.pgbInstall.Maximum = 100;

            this.tmrStart.Interval = 100;
            this.tmrStart.Tick += new EventHandler(tmrStart_Tick);
            this.tmrStart.Enabled = true;

            this.ClientSize = new Size(400, 106);
            this.Controls.Add(this.lblPackage);
            this.Controls.Add(this.lblFile);
            this.Controls.Add(this.pgbInstall);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "OpenInstaller";
        }

        private void tmrStart_Tick(object sender, EventArgs e)
        {
            // Stopped before StartInstall so the tick cannot fire again and start a second
            // install.
            tmrStart.Enabled = false;
            _installer.StartInstall();
        }

        private void Installer_LoadPackageCompleted(object sender, LoadPackageCompletedEventArgs e)
        {
            lblPackage.Text = e.Name + " " + e.Version;
            // Update repaints the label at once rather than waiting for the next paint message.
            lblPackage.Update();
        }

        private void Installer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar runs 0 to 100; a Progress outside that range makes ProgressBar throw.
            pgbInstall.Value = e.Progress;
            pgbInstall.Update();
        }

        private void Installer_HandlingFileChanged(object sender, FileEventArgs e)
        {
            lblFile.Text = e.FileName;
            lblFile.Update();
        }
    }
}
