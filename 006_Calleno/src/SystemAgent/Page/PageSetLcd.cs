/*
 * Lets the user choose one of three LCD resolutions with radio buttons and shows an explanation
 * for whichever button has focus. The button index doubles as the ELcdDpi value, so m_szLCDItem,
 * m_szLCDItemExplain and the enum order must stay aligned. InitializeComponent builds the buttons,
 * Layout moves focus, and the focus event rewrites the explanation label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon;
using PlatformEnum = Calleno.MMICommon.PlatformEnum;

namespace SystemAgent.Page
{
    /// <summary>
    /// PageSetLcd is a page to select the LCD resolution
    /// </summary>
    public class PageSetLcd : PageBase
    {
        List<RadioButton> m_LCDItemList = new List<RadioButton>();

        string[] m_szLCDItem = new string[]{
            "1024x768", 
            "800x600", 
            "800x480"
            };

        string[] m_szLCDItemExplain = new string[]{
            "設定LCD解析度為1024x768\n(Set LCD Resolution to 1024x768)",
            "設定LCD解析度為800x600\n(Set LCD Resolution to 800x600)",
            "設定LCD解析度為800x480\n(Set LCD Resolution to 800x480)",
        };

        private Label m_lblExplain;

        public PageSetLcd(EPageId pgIndex)
            : base(pgIndex)
        {
        }
        /// <summary>
        /// Returns the index of the first checked button cast to ELcdDpi. For example, it gives
        /// (ELcdDpi)1 when the 800x600 button is checked, or MAX_LCDCOUNT when none is checked.
        /// </summary>
        public ELcdDpi SelectLcdDpi
        {
            get {
                for (int i = 0; i < m_LCDItemList.Count; i++)
                {
                    if (m_LCDItemList[i].Checked) { return (ELcdDpi)i; }
                }
                return ELcdDpi.MAX_LCDCOUNT;
            }
        }

        public override void InitializeComponent()
        {
            base.InitializeComponent();
            m_lblExplain = new Label();
            m_lblExplain.Location = new System.Drawing.Point(40, 280);
            m_lblExplain.Size = new System.Drawing.Size(650, 100);
            m_lblExplain.Text = "說明(instruction):";
            m_lblExplain.Font = UIUtility._Font.Arial_12;
            this.Controls.Add(m_lblExplain);


            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "請選擇操作模式(Please select the opeartion mode):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);


            for (int i = 0; i < m_szLCDItem.Length; i++)
            {
                RadioButton rtb = new RadioButton();

                rtb.Text = m_szLCDItem[i];
                rtb.Size = new System.Drawing.Size(400, 23);
                rtb.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
                rtb.GotFocus += RadioBtn_GotFocus;

                m_LCDItemList.Add(rtb);
            }

            for (int i = 0; i < m_LCDItemList.Count; i++)
            {
                m_LCDItemList[i].Location = new System.Drawing.Point(40, 95 + i * 50);
                this.Controls.Add(m_LCDItemList[i]);
            }
        }

        /// <summary>
        /// When data is null the checked button gets focus first. SetLcdDefaultFocus runs
        /// afterwards in every case, so focus ends on the button for the current screen resolution
        /// whenever it is one of the three listed.
        /// </summary>
        public override void Layout(EOperation OpMode,object[] data)
        {
            if (data == null)
            {
                for (int i = 0; i < m_LCDItemList.Count;i++)
                {
                    if (m_LCDItemList[i].Checked)
                    {
                        m_LCDItemList[i].Focus();
                    }
                }
            }

            SetLcdDefaultFocus();
        }

        /// <summary>
        /// Finds the sender's position by reference comparison and shows the explanation at the
        /// same index.
        /// </summary>
        void RadioBtn_GotFocus(object sender, EventArgs e)
        {
            RadioButton btn = (RadioButton)sender;
            for (int i = 0; i < m_LCDItemList.Count; i++)
            {
                if (btn == m_LCDItemList[i])
                {
                    m_lblExplain.Text = "說明(instruction):\n" + "\n" + m_szLCDItemExplain[i];
                }
            }
        }

        void SetLcdDefaultFocus()
        {
            switch (Platform.ScrResolution)
            { 
                case PlatformEnum.ScrResolution.E1024x768:
                    m_LCDItemList[(int)ELcdDpi.E1024x768].Focus();
                    break;
                case PlatformEnum.ScrResolution.E800x600:
                    m_LCDItemList[(int)ELcdDpi.E800x600].Focus();
                    break;
                case PlatformEnum.ScrResolution.E800x480:
                    m_LCDItemList[(int)ELcdDpi.E800x480].Focus();
                    break;
            }
        }
    }
}
