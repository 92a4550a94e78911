/*
 * Shows a read-only system information page. InitializeComponent builds caption labels at x=60,
 * each paired with a value label at x=350, and Layout fills the value labels from SystemInfo every
 * time the page is laid out.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
    public class PageInfo : PageBase
    {
        /// <summary>
        /// Caption labels with fixed bilingual text.
        /// </summary>
        System.Windows.Forms.Label lblSerialNo;
        System.Windows.Forms.Label lblMachineModule;
        System.Windows.Forms.Label lblMachineType;
        System.Windows.Forms.Label lblPrdVersion;
        System.Windows.Forms.Label lblKnlVersion;
        System.Windows.Forms.Label lblImageVersion;
        System.Windows.Forms.Label lblCpuBoard;

        /// <summary>
        /// Value labels, which stay empty until Layout copies the SystemInfo strings into them.
        /// </summary>
        System.Windows.Forms.Label lblSerialNoText;
        System.Windows.Forms.Label lblMachineModuleText;
        System.Windows.Forms.Label lblMachineTypeText;
        System.Windows.Forms.Label lblPrdVersionText;
        System.Windows.Forms.Label lblKnlVersionText;
        System.Windows.Forms.Label lblImageVersionText;
        System.Windows.Forms.Label lblCpuBoardText;

        public PageInfo(EPageId pgIndex)
            : base(pgIndex)
        {

        }

        /// <summary>
        /// Rows sit 40 pixels apart, with a 60-pixel step before the version rows: 85, 125, 165,
        /// then 225, 265, 305 and 345.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            lblPageHint = new System.Windows.Forms.Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "系統資訊(System Information):";
            lblPageHint.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

            lblSerialNo = new System.Windows.Forms.Label();
            lblSerialNo.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblSerialNo.Location = new System.Drawing.Point(60, 85);
            lblSerialNo.Size = new System.Drawing.Size(250, 25);
            lblSerialNo.Text = "控制器序號(Serial No.):";
            this.Controls.Add(lblSerialNo);

            lblSerialNoText = new System.Windows.Forms.Label();
            lblSerialNoText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblSerialNoText.Location = new System.Drawing.Point(350, 85);
            lblSerialNoText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblSerialNoText);

            lblMachineModule = new System.Windows.Forms.Label();
            lblMachineModule.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblMachineModule.Location = new System.Drawing.Point(60, 125);
            lblMachineModule.Size = new System.Drawing.Size(250, 25);
            lblMachineModule.Text = "機型代碼(Machine Module):";
            this.Controls.Add(lblMachineModule);

            lblMachineModuleText = new System.Windows.Forms.Label();
            lblMachineModuleText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblMachineModuleText.Location = new System.Drawing.Point(350, 125);
            lblMachineModuleText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblMachineModuleText);

            lblMachineType = new System.Windows.Forms.Label();
            lblMachineType.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblMachineType.Location = new System.Drawing.Point(60, 165);
            lblMachineType.Size = new System.Drawing.Size(250, 25);
            lblMachineType.Text = "機床屬性(Machine Type):";
            this.Controls.Add(lblMachineType);

            lblMachineTypeText = new System.Windows.Forms.Label();
            lblMachineTypeText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblMachineTypeText.Location = new System.Drawing.Point(350, 165);
            lblMachineTypeText.Size = new System.Drawing.Size(150, 25);
            this.Controls.Add(lblMachineTypeText);

            lblPrdVersion = new System.Windows.Forms.Label();
            lblPrdVersion.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblPrdVersion.Location = new System.Drawing.Point(60, 225);
            lblPrdVersion.Size = new System.Drawing.Size(250, 25);
            lblPrdVersion.Text = "產品版本(Product Version):";
            this.Controls.Add(lblPrdVersion);

            lblPrdVersionText = new System.Windows.Forms.Label();
            lblPrdVersionText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblPrdVersionText.Location = new System.Drawing.Point(350, 225);
            lblPrdVersionText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblPrdVersionText);

            lblKnlVersion = new System.Windows.Forms.Label();
            lblKnlVersion.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblKnlVersion.Location = new System.Drawing.Point(60, 265);
            lblKnlVersion.Size = new System.Drawing.Size(250, 25);
            lblKnlVersion.Text = "核心版本(Kernel Version):";
            this.Controls.Add(lblKnlVersion);

            lblKnlVersionText = new System.Windows.Forms.Label();
            lblKnlVersionText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblKnlVersionText.Location = new System.Drawing.Point(350, 265);
            lblKnlVersionText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblKnlVersionText);

            lblImageVersion = new System.Windows.Forms.Label();
            lblImageVersion.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblImageVersion.Location = new System.Drawing.Point(60, 305);
            lblImageVersion.Size = new System.Drawing.Size(250, 25);
            lblImageVersion.Text = "映像檔版本(Image Version):";
            this.Controls.Add(lblImageVersion);

            lblImageVersionText = new System.Windows.Forms.Label();
            lblImageVersionText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblImageVersionText.Location = new System.Drawing.Point(350, 305);
            lblImageVersionText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblImageVersionText);

            lblCpuBoard = new System.Windows.Forms.Label();
            lblCpuBoard.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblCpuBoard.Location = new System.Drawing.Point(60, 345);
            lblCpuBoard.Size = new System.Drawing.Size(250, 25);
            lblCpuBoard.Text = "主機板(CPU Board):";
            this.Controls.Add(lblCpuBoard);

            lblCpuBoardText = new System.Windows.Forms.Label();
            lblCpuBoardText.Font = Calleno.OpenCNC.UIUtility._Font.Arial_14;
            lblCpuBoardText.Location = new System.Drawing.Point(350, 345);
            lblCpuBoardText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblCpuBoardText);
        }

        /// <summary>
        /// Ignores OpMode and data; it must run after InitializeComponent, which creates these
        /// labels.
        /// </summary>
        public override void Layout(EOperation OpMode, object[] data)
        {
            lblSerialNoText.Text = SystemInfo.SerialNo;

            lblMachineModuleText.Text = SystemInfo.MachineModel;

            lblMachineTypeText.Text = SystemInfo.MachineType;

            lblPrdVersionText.Text = SystemInfo.PrdVersion;

            lblKnlVersionText.Text = SystemInfo.CncVersion;

            lblImageVersionText.Text = SystemInfo.ImageVersion;

            // Machine CPU Board hardware ID
            lblCpuBoardText.Text = SystemInfo.CpuBoard;
        }
    }
}
