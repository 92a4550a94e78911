/*
 * Main menu page: one radio button per m_szOpMode entry, with the first button hidden and disabled
 * and the second checked at start. NextPageID casts the index of the checked button directly to an
 * EPageId, so the menu order must match that enum's numbering. Layout moves focus to the checked
 * button.
 */
#region Using directives

using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
#endregion

namespace SystemAgent.Page
{
    /// <summary>
    /// 選擇下一步要進行的程序
    /// </summary>

    public class PageMain : PageBase
    {
        #region Wanging Message
        private Label m_lblWarning;
        private Label m_lblWarningText;
        #endregion

        #region Memeber Variables

        /// <summary>
        /// Field initializers run before the base constructor, so this list and m_szOpMode already
        /// exist when PageBase's constructor calls the InitializeComponent override.
        /// </summary>
        private List<RadioButton> m_OpItemList = new List<RadioButton>();

        string[] m_szOpMode =
            {
                @"Main",
                @"系統資訊(System Information)", @"備份(Backup System Data)", @"還原(Restore System Data)",
                @"軟體安裝(Install Software)", @"系統功能(System Functions)"
            };

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Constructor
        /// </summary>

        public PageMain(EPageId pgIndex)
            : base(pgIndex)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// 目前選取的OperationMode
        /// </summary>

        public EPageId NextPageID
        {

            get
            {
                // Starts at 1 because index 0 is the hidden placeholder; when no button is checked
                // the result is EPageId.NULL.
                for (int i = 1; i < m_OpItemList.Count; i++)
                {
                    if (m_OpItemList[i].Checked == true)
                    {
                        return (EPageId)i;
                    }
                }

                return EPageId.NULL;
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
                oNewOpItem.Size = new Size(400, 23);
                oNewOpItem.Font = new Font("Arial", 14, FontStyle.Regular);
                if (i == 0)
                {
                    oNewOpItem.Enabled = false;
                    oNewOpItem.Visible = false;
                }
                else if (i == 1)
                {
                    oNewOpItem.Location = new Point(45, 90);
                }
                else
                {
                    oNewOpItem.Location = new Point(45, 100 + (i - 1) * 35);
                    if (i == 8 && Calleno.MMICommon.Platform.isSupportSetLcdResolution() == false )
                    {
                        oNewOpItem.Enabled = false;
                    }
                }
                m_OpItemList.Add(oNewOpItem);
                this.Controls.Add(m_OpItemList[i]);
            }
            m_OpItemList[1].Checked = true;
        }


        /// <summary>
        /// Radio buttons in the same container uncheck one another, so this normally focuses the
        /// single selected choice.
        /// </summary>
        public override void Layout( EOperation OpMode, object[] data)
        {
            for ( int i = 0; i < m_OpItemList.Count; i++ )
            {
                if ( m_OpItemList[i].Checked == true )
                {
                    m_OpItemList[i].Focus();
                }
            }
        }

        #endregion

    }
}
