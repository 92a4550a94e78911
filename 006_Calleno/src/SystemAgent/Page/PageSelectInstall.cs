/*
 * Page for choosing between software installation and image installation, with the first option
 * checked at start. SelectInstall reads the choice back as an EOperation, or MAX_OPERATION_MODE
 * when neither is checked. Layout first checks that two required folders exist on \\DiskC. If
 * either is missing, it sets SA.bDiskCisEmpty, shows the warning and leaves only software
 * installation enabled; otherwise it just focuses the checked button.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SystemAgent.Page
{
    /// <summary>
    /// 選擇下一步要進行的程序
    /// </summary>

    public class PageSelectInstall : PageBase
    {
        #region Wanging Message
        private Label m_lblWarning;
        private Label m_lblWarningText;
        #endregion

        #region Memeber Variables

        private List<RadioButton> m_OpItemList = new List<RadioButton>();

        /// <summary>
        /// Like the list above, this array is set by a field initializer, so it is ready when the
        /// base constructor calls InitializeComponent.
        /// </summary>
        String[] m_szOpMode =
            {
                @"軟體安裝(Install Software)", @"映像檔安裝(Install Image)"
            };

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Constructor
        /// </summary>

        public PageSelectInstall(EPageId pgIndex)
            : base(pgIndex)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// 目前選取的OperationMode
        /// </summary>

        public EOperation SelectInstall
        {

            get
            {
                // Indexes 0 and 1 follow the order of m_szOpMode, so reordering that array changes
                // which operation each button returns.
                if (m_OpItemList[0].Checked == true)
                {
                    return EOperation.SOFTWARE_INSTALL;
                }
                else if (m_OpItemList[1].Checked == true)
                {
                    return EOperation.IMAGE_UPGRADE;
                }
                else
                {
                    return EOperation.MAX_OPERATION_MODE;
                }
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// InitializeComponent
        /// </summary>

        public override void InitializeComponent()
        {
            base.InitializeComponent();

            btnBack.Text = @"離開(Exit)";

            //畫面文字方塊
            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(650, 25);
            lblPageHint.Text = @"請選擇欲進行的程序(Please select the process to execute):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

            // Warning Message
            m_lblWarning = new Label();
            m_lblWarning.Location = new Point(30, 420);
            m_lblWarning.Size = new Size(140, 50);
            m_lblWarning.Text = @"警告(Warning):";
            m_lblWarning.Visible = false;
            m_lblWarning.Font = UIUtility._Font.Arial_12B;
            this.Controls.Add(m_lblWarning);

            m_lblWarningText = new Label();
            m_lblWarningText.Location = new Point(180, 420);
            m_lblWarningText.Size = new Size(570, 50);
            m_lblWarningText.Font = UIUtility._Font.Arial_12B;
            this.Controls.Add(m_lblWarningText);

            //單選方塊
            for (int i = 0; i < m_szOpMode.Length; i++)
            {
                RadioButton oNewOpItem = new RadioButton();
                oNewOpItem.Text = m_szOpMode[i];
                oNewOpItem.Size = new Size(420, 23);
                oNewOpItem.Font = new Font("Arial", 14, FontStyle.Regular); 
                if (i == 0)
                {
                    oNewOpItem.Location = new Point(45, 90);
                }
                else
                {
                    oNewOpItem.Location = new Point(45, 100 + i * 35);
                }
                m_OpItemList.Add(oNewOpItem);
                this.Controls.Add(m_OpItemList[i]);
            }
            m_OpItemList[0].Checked = true;
        }


        /// <summary>
        /// 進行WinCE檔案系統檢查，如果未通過則停止安裝並提示不可更版
        /// </summary>
        public override void Layout(EOperation OpMode, object[] data)
        {
            // Both \\DiskC\\Shared and \\DiskC\\OpenCNC must exist; if either one is missing, the
            // system data is treated as lost.
            if (System.IO.Directory.Exists("\\DiskC\\Shared") == false ||  // Check C:
                System.IO.Directory.Exists("\\DiskC\\OpenCNC") == false)
            {
                // Don't Allow Reinstall; Force Exit
                SA.bDiskCisEmpty = true;
                m_lblWarning.Visible = true;
                m_lblWarningText.Text = @"系統資料遺失，請執行原廠資料還原或軟體安裝" + "\n" +
                                        @"(Miss system datas, please restore system or install software.)";
                // Nothing in this class re-enables the image option, so once disabled it stays
                // disabled for later calls to Layout.
                m_OpItemList[1].Enabled = false;
                m_OpItemList[0].Focus();


                // Returns before the normal focus loop, since focus is already on the software
                // option.
                return;
            }

            for (int i = 0; i < m_OpItemList.Count; i++)
            {
                if (m_OpItemList[i].Checked == true)
                {
                    m_OpItemList[i].Focus();
                }
            }
        }

        #endregion

    }
}
