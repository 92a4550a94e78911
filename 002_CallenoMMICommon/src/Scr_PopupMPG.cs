/*
 * Shows a small popup that lists each supported axis with a value read from CNC system variables
 * every 300 ms. On_Init creates two labels per axis, name and value, stored at 2i and 2i+1 in one
 * list. Rows are placed by i modulo five, so pages share the same positions and visibility decides
 * which page shows. PageUp and PageDown cycle the page. On_Show starts the timer and On_Hide stops
 * it. OnResize fixes the popup size and centres it on the scaled 800x600 layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;


namespace Calleno.MMICommon
{
    public class Scr_PopupMPG : ScreenBase
    {
        #region Contants
        /// <summary>
        /// Rows per page; axis i is on page i / 5 and in row i % 5.
        /// </summary>
        private const int MAX_DSPAXES = 5;
        private const int STATE_PULSEK = 260;
        /// <summary>
        /// Base system variable; the value for axis ID n is at SV_MPG_AXIS - 1 + n.
        /// </summary>
        private const int SV_MPG_AXIS = 1881;

        #endregion  // Constants


        #region Member data
        /// <summary>
        /// Axis IDs in the same order as the label pairs: entry i maps to labels 2i (name) and 2i +
        /// 1 (value).
        /// </summary>
        List<int> m_AxesNumList;
        List<Label> m_ListLabel;
        Timer m_tmr_300ms;
        /// <summary>
        /// Zero-based page, kept between shows, so the popup reopens on the last page viewed.
        /// </summary>
        int m_nCurrentPage = 0;
        #endregion // Member Data

        #region Override Functions
        public Scr_PopupMPG()
        {
            CreateScreen();        
        }

        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_tmr_300ms = new Timer();
            m_ListLabel = new List<Label>();
            List<string> AxesNameList = Machine.Axis.SupportAxesName;
            m_AxesNumList = Machine.Axis.SupportAxesID;
            for (int i = 0; i < AxesNameList.Count; i++)
            {
                Label nNameLabel = new Label();
                // Row y is 40 + (i % 5) * 35, so axes 0 and 5 both sit at y 40 on different pages.
                nNameLabel.Location = ReLayout.Point(50, 40 + (i % MAX_DSPAXES) * 35);
                nNameLabel.Font = new Font(MMIConfig.DefAppFontType, 20 * (float)MMIConfig.ScreenStretch, FontStyle.Bold);
                nNameLabel.Size = ReLayout.Size(50, 30);
                nNameLabel.Text = AxesNameList[i];
                this.Controls.Add(nNameLabel);
                m_ListLabel.Add(nNameLabel);

                Label nShowValueLabel = new Label();
                nShowValueLabel.Location = ReLayout.Point(110, 40 + (i % MAX_DSPAXES) * 35);
                nShowValueLabel.Font = new Font(MMIConfig.DefAppFontType, 20 * (float)MMIConfig.ScreenStretch, FontStyle.Bold);
                nShowValueLabel.Size = ReLayout.Size(120, 30);
                nShowValueLabel.ForeColor = Color.White;
                nShowValueLabel.TextAlign = ContentAlignment.TopRight;
                this.Controls.Add(nShowValueLabel);
                m_ListLabel.Add(nShowValueLabel);
            }

            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);
            OnResize(null);
        }

        public override void On_Show()
        {
            m_tmr_300ms.Enabled = true;
            for (int i = 0; i < m_AxesNumList.Count; i++)
            {
                // With 7 axes, page 0 shows axes 0 to 4 and page 1 shows axes 5 and 6.
                if (i / MAX_DSPAXES == m_nCurrentPage)
                {
                    m_ListLabel[2 * i].Visible = true;
                    m_ListLabel[2 * i + 1].Visible = true;
                }
                else
                {
                    m_ListLabel[2 * i].Visible = false;
                    m_ListLabel[2 * i + 1].Visible = false;
                }
            }
            PutTitleString(ResMap.Lookup("MMI::MPGShift::MPGTitle"));
            // Links the function key bar to the "MPGMessage" set while the popup is shown.
            CustomApi.Fbr_FunctionKey.LinkTo("MPGMessage");
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }

            m_tmr_300ms.Enabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Ceiling division: 7 axes give 1 + 1 = 2 pages, and 10 axes give 2.
            int nMaxPages = (m_AxesNumList.Count / MAX_DSPAXES) + (m_AxesNumList.Count % MAX_DSPAXES > 0 ? 1 : 0);
            switch (e.KeyData)
            {
                case Keys.PageDown:  
                    m_nCurrentPage++;             
                    // Paging wraps: PageDown past the last page returns to 0, and PageUp below 0
                    // goes to the last page.
                    if (nMaxPages <= m_nCurrentPage)                                                
                        m_nCurrentPage = 0; 
                    break;
                case Keys.PageUp: 
                    m_nCurrentPage--;            
                    if (m_nCurrentPage < 0)                                     
                        m_nCurrentPage = nMaxPages - 1;
                    break;
            }          

            // Visibility is reapplied after every key, not only after paging keys.
            for (int i = 0; i < m_AxesNumList.Count; i++)
            {
                if (i / MAX_DSPAXES == m_nCurrentPage)
                { 
                    m_ListLabel[2 * i].Visible = true;
                    m_ListLabel[2 * i + 1].Visible = true;
                }
                else
                { 
                    m_ListLabel[2 * i].Visible = false;
                    m_ListLabel[2 * i + 1].Visible = false;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Layout waits until On_Init has created the labels; earlier resizes go straight to
            // the base class.
            if (m_ListLabel != null)
            {
// set color and size for title bar info for this page.
                TitleForeColor = Color.White;                   // set font color in title bar
                TitleBackColor = Color.FromArgb(0, 128, 128);   // set background color
                ClientSize = ReLayout.Size(300, 225);
                // Centres on the scaled 800x600 layout; with stretch 1 and Width 300, x = 400 -
                // 150 = 250.
                Location = ReLayout.Point((int)Math.Round(((double)800 * MMIConfig.LayoutHStretch) / 2 - Width / 2),
                                          (int)Math.Round(((double)600 * MMIConfig.LayoutVStretch) / 2 - Height / 2));
                BackColor = System.Drawing.Color.FromArgb(192, 192, 192);
                    
            }
            base.OnResize(e);
        }
        #endregion

        #region Private Functions
        private void CreateScreen()
        {


            // for popup Base = true = no title and page switch tabs, false = with title and tabs
            CloseButtonVisible = false;
            SetPopupbase(true);            

            ClientSize = ReLayout.Size(300, 225);

            ScreenName = "ScrPopupMPG";
        }

        /// <summary>
        /// Each tick rounds each axis value to that axis's digit count and pads it. For example, 3
        /// digits turn 1.5 into "1.500" and 2 into "2.000"; 0 digits turn 5 into "5.".
        /// </summary>
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < m_AxesNumList.Count; ++i)
                {
                    // Reads SupportAxesID again at the same index i used for m_AxesNumList and the
                    // labels.
                    int axisIndex = Machine.Axis.SupportAxesID[i];
                    byte byDigitNumber = Convert.ToByte(Cnc.State[STATE_PULSEK + axisIndex]);       //實際小數點幾位
                    string msg = Math.Round(Convert.ToDouble(Cnc.SystemVar[1,
                                                            SV_MPG_AXIS - 1 + axisIndex]),
                                                            byDigitNumber).ToString();

                    // The number of zeros to add is the digit count minus the digits already after
                    // the '.', or the full digit count when there is no '.'.
                    int nAppend0Number = byDigitNumber - (msg.IndexOf(".") > -1 ? (msg.Length - msg.IndexOf(".") - 1) : 0);
                    if (msg.IndexOf(".") == -1)
                    {
                        msg += ".";
                    }
                    for (int j = 0; j < nAppend0Number; j++)
                    {
                        msg += "0";
                    }

                    // Any exception ends this tick's loop; labels already updated keep their new
                    // text and the rest keep their old text.
                    m_ListLabel[2*i + 1].Text = msg;
                }
                
            }
            catch
            {
                //do nothing   
            }
        }
        #endregion   
    }

}
