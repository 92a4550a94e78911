/*
 * Shows serial servo device information as a grid of up to three axes side by side, with eight
 * info lines each, for either the normal axes or the spindles. The two named actions pick the axis
 * type, reset to the first page, request a screen switch and fill the grid. PageUp and PageDown
 * shift the visible window by three axes and refill. FillDeviceInfo refreshes SerialServoInfo,
 * takes the matching list, shows or hides the previous and next markers, and writes or clears
 * every caption. m_nTopCol is the shared zero-based index of the first axis shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
//
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    /// <summary>Serial Servo</summary>
    public class Scr_SerialServoInfo : ScreenBase
    {
        #region MSC_Definition

        /// <summary>
        /// Info lines per axis; each axis's InfoItem list needs at least this many entries.
        /// </summary>
        private const int SIZE_Row = 8;
        /// <summary>
        /// Axes shown per page, and the step used by PageUp and PageDown.
        /// </summary>
        private const int SIZE_Col = 3;

        private string m_szMainBrowserXML = Paths.Res.RePath("\\Common\\AppData\\SerialServoInfo.xml");
        private OCBrowser m_ocbSerialServoInfo;

        /// <summary>
        /// Set by the last action; it selects which list FillDeviceInfo shows.
        /// </summary>
        private OpenCNC.SerialServoEnum.AxisType m_CurrAxisType;
        /// <summary>
        /// Number of axes in the current list, updated on each fill and used by PageDown.
        /// </summary>
        private int m_nTotalCol;
        private int m_nTopCol;
        #endregion

        #region MSC_Constructor

        public Scr_SerialServoInfo()
        {
            CreateScreen();
            return;
        }
        #endregion

        #region MSC_Overrides

        public override void On_Init()
        {
            if (isLoaded) { return; }
            m_ocbSerialServoInfo = new OCBrowser();

            // AutoFit uses the screen stretch factors, and any other stretch type uses the layout
            // factors.
            m_ocbSerialServoInfo.HStretch = (MMIConfig.ScreenStretchType == MMIConfig.EScreenStretchType.AutoFit) ? MMIConfig.ScreenHStretch : MMIConfig.LayoutHStretch;
            m_ocbSerialServoInfo.VStretch = (MMIConfig.ScreenStretchType == MMIConfig.EScreenStretchType.AutoFit) ? MMIConfig.ScreenVStretch : MMIConfig.LayoutVStretch;
            m_ocbSerialServoInfo.Location = new Point(0, 0);
            m_ocbSerialServoInfo.Size = new Size(this.Width, this.Height);

            m_ocbSerialServoInfo.BorderStyle = BorderStyle.Fixed3D;
            m_ocbSerialServoInfo.BackColor = System.Drawing.Color.White;
            // Refresh starts only when On_Show turns it on and stops again in On_Hide.
            m_ocbSerialServoInfo.RefreshEnabled = false;
            this.AddBrowserControlIntoScreen(m_ocbSerialServoInfo);
            this.Controls.Add(m_ocbSerialServoInfo);

            m_ocbSerialServoInfo.LoadPage(m_szMainBrowserXML, true);

            // Loads device data once here; FillDeviceInfo refreshes it again on each fill.
            SerialServoInfo.Refresh();

            return;
        }

        public override void On_Show()
        {
            m_ocbSerialServoInfo.RefreshEnabled = true;
            return;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbSerialServoInfo.RefreshEnabled = false;
            return;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageUp:
                    // Moves back one page and clamps at the first axis.
                    m_nTopCol -= SIZE_Col;
                    if (m_nTopCol < 0) { m_nTopCol = 0; }
                    FillDeviceInfo();
                    break;
                case Keys.PageDown:
                    // Advances only if the next page starts before the end, e.g. with 7 axes, top
                    // 3 moves to 6, and at top 6 it stays.
                    if (m_nTopCol + SIZE_Col < m_nTotalCol)
                    {
                        m_nTopCol += SIZE_Col;
                    }
                    FillDeviceInfo();
                    break;
            }
            return;
        }

        #endregion

        #region MSC_DefineScreen
        private void CreateScreen()
        {
            this.ScreenName = "Scr_SerialServoInfo";

            this.AddAction("DoShowNormalAxisInfo", new ScreenBase.DoActionHandler(DoShowNormalAxisInfo));
            this.AddAction("DoShowSpindleInfo", new ScreenBase.DoActionHandler(DoShowSpindleInfo));

            return;
        }

        #endregion

        #region MSC_FuntionDefinition
        private void FillDeviceInfo()
        {
            List<SerialServoInfo.DeviceData> _list = new List<SerialServoInfo.DeviceData>();

            SerialServoInfo.Refresh();

            // An axis type matching neither case leaves the list empty, so every column is
            // cleared.
            switch (m_CurrAxisType)
            {
                case OpenCNC.SerialServoEnum.AxisType.NORMAL_AXIS:
                    _list = SerialServoInfo.NormalAxisList;
                    break;
                case OpenCNC.SerialServoEnum.AxisType.SPINDLE:
                    _list = SerialServoInfo.SpindleList;
                    break;
            }
            m_nTotalCol = _list.Count;

            //Page Prev(<)/Next(>)
            if (m_nTopCol == 0)
            {
                // The previous marker is hidden on the first page and the next marker once the
                // last axis is on screen, e.g. with 5 axes at top 3 the previous marker shows and
                // the next is hidden.
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }
            if (m_nTopCol + SIZE_Col >= m_nTotalCol)
            {
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }

            for (int i = 1; i <= SIZE_Col; i++)
            {
                //每欄
                string _ComponentAxisName = string.Format("Lab_AxisName_{0}.Caption", i);
                // Column i shows axis m_nTopCol + i - 1 while that exists, e.g. with 5 axes at top
                // 3, columns 1 and 2 show axes 4 and 5 and column 3 is cleared.
                if (m_nTopCol + i <= m_nTotalCol)
                {
                    //顯示Axis Name
                    m_ocbSerialServoInfo.ComponentProperty[_ComponentAxisName] = _list[m_nTopCol + i - 1].Name;
                    
                    for (int j = 1; j <= SIZE_Row; j++)
                    {
                        //每列
                        string _ComponentAxisInfo = string.Format("ParamGrid.Lab_AxisInfo_{0}[{1}].Caption", i.ToString(), j.ToString());
                        // Line j takes InfoItem[j - 1].
                        m_ocbSerialServoInfo.ComponentProperty[_ComponentAxisInfo] = _list[m_nTopCol + i - 1].InfoItem[j - 1];
                    }

                }
                else
                {
                    //清空Axis Name
                    m_ocbSerialServoInfo.ComponentProperty[_ComponentAxisName] = "";
                    
                    for (int j = 1; j <= SIZE_Row; j++)
                    {
                        //每列
                        string _ComponentAxisInfo = string.Format("ParamGrid.Lab_AxisInfo_{0}[{1}].Caption", i.ToString(), j.ToString());
                        m_ocbSerialServoInfo.ComponentProperty[_ComponentAxisInfo] = "";
                    }
                }
            }
            return;
        }
        #endregion

        #region DoActions

        private void DoShowNormalAxisInfo(object sender, EventArgs e)
        {
            // Resets to the first page so an offset from the other list is not carried over.
            m_CurrAxisType = OpenCNC.SerialServoEnum.AxisType.NORMAL_AXIS;
            m_nTopCol = 0;
            // The switch is requested before the grid is filled.
            this.RaiseSwitchScreen();
            FillDeviceInfo();
            return;
        }

        private void DoShowSpindleInfo(object sender, EventArgs e)
        {
            m_CurrAxisType = OpenCNC.SerialServoEnum.AxisType.SPINDLE;
            m_nTopCol = 0;
            this.RaiseSwitchScreen();
            FillDeviceInfo();
            return; 
        }

        #endregion
    }
}
