/*
 * Shows a load-rate row for each of up to six axes, in a browser page loaded from
 * AxisLoadingRate.xml. A caller passes the axis IDs through UpdateAxisLoadingRateBoxRows, which
 * fills m_nAxisShowInfo and shows or hides each row's components. While the screen is shown, a 300
 * ms timer reads the load rate of every visible row's axis from Machine.Axis and writes it to that
 * row's meter and caption. On_Show starts the polling, On_Hide stops it, and On_Init builds the
 * browser and timer only once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
  public class Scr_AxisLoadingRate : ScreenBase
  {
    #region Member

    /// <summary>
    /// Number of load rows; it bounds every loop here and the first dimension of m_nAxisShowInfo.
    /// </summary>
    private const int m_nMAX_AXIS_NUMBER = 6;
    private OCBrowser m_ocbAxisLoadingRate;
    private Timer m_tmr_300ms;
    /// <summary>
    /// Per-row state: column 0 holds the axis ID and column 1 a visibility flag (1 shown, 0
    /// hidden). UpdateAxisLoadingRateBoxRows writes it and each timer tick reads it.
    /// </summary>
    private int[,] m_nAxisShowInfo = new int[m_nMAX_AXIS_NUMBER, 2];

    public Scr_AxisLoadingRate()
    {
      CreateScreen();
      LoadScreen();
    }

    public override void On_Init()
    {
      if (isLoaded) return;

      m_ocbAxisLoadingRate = new Calleno.MMICommon.OBControl.OB_Extension();
      m_tmr_300ms = new Timer();
      m_tmr_300ms.Interval = 300;
      m_tmr_300ms.Enabled = false;
      m_tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

      base.AddBrowserControlIntoScreen(m_ocbAxisLoadingRate);
      m_ocbAxisLoadingRate.BorderStyle = BorderStyle.None;
      m_ocbAxisLoadingRate.HStretch = ReLayout.HStretch;
      m_ocbAxisLoadingRate.VStretch = ReLayout.VStretch;

      m_ocbAxisLoadingRate.Location = new Point(0, 0);
      // This two-thirds width is provisional, because the OnResize(null) call at the end of
      // On_Init resizes the browser to the full client rectangle.
      m_ocbAxisLoadingRate.Size = new Size((Width * 2) / 3, Height);
      m_ocbAxisLoadingRate.BackColor = Color.FromArgb(208, 208, 208);
      m_ocbAxisLoadingRate.RefreshEnabled = false;

      m_ocbAxisLoadingRate.LoadPage(Paths.Res.RePath(@"\Common\AppData\AxisLoadingRate.xml"), true);

      OnResize(null);
    }

    public override void On_Show()
    {
      // Polling runs only while the screen is shown; On_Hide turns the timer off again.
      m_tmr_300ms.Enabled = true;
      this.Location = ReLayout.Point(212, 2);
      this.Size = ReLayout.Size(211, 154);
      m_ocbAxisLoadingRate.Location = new Point(0, 0);

      m_ocbAxisLoadingRate.BringToFront();
      m_ocbAxisLoadingRate.Focus();
      m_ocbAxisLoadingRate.RefreshEnabled = true;
    }

    public override void On_Hide(object sender, ActionEventArgs e)
    {
      m_tmr_300ms.Enabled = false;
      // Any child panel is hidden and released before the screen's own browser stops refreshing.
      if (ActivePanel != null)
      {
        DoHide(ActivePanel);
        ActivePanel = null;
      }
      m_ocbAxisLoadingRate.RefreshEnabled = false;
    }

    /// <summary>
    /// Set the focus to the wanted child panel.
    /// </summary>
    public override void SetChildFocus()
    {
      if (ActivePanel != null)
      {
        // Give it to active panel
        ActivePanel.SetChildFocus();
        return;
      }

      m_ocbAxisLoadingRate.Focus();
    }

    public int MaxLoadBoxRow
    {
      get { return m_nMAX_AXIS_NUMBER; }
    }

    /// <summary>
    /// nDisplayAxisID needs at least six entries, because RecordAxisID indexes it from 0 to 5. The
    /// three steps must run in this order, since each one reads what the step before it stored.
    /// </summary>
    public void UpdateAxisLoadingRateBoxRows(int[] nDisplayAxisID)
    {
      RecordAxisID(nDisplayAxisID);
      RecordLoadingRateBoxProperty();
      SetLoadingRateBoxComponentVisible();
    }

    protected override void OnResize(EventArgs e)
    {
      Rectangle _Rect = GetClientRect();
      if (m_ocbAxisLoadingRate != null)
      {
        m_ocbAxisLoadingRate.Location = new Point(_Rect.X, _Rect.Y);
        m_ocbAxisLoadingRate.Size = new Size(_Rect.Width, _Rect.Height);
      }
      base.OnResize(e);
    }

    #endregion

    #region private function

    private void RecordAxisID(int[] nDisplayAxisID)
    {
      for (int i = 0; i < m_nMAX_AXIS_NUMBER; i++)
      {
        m_nAxisShowInfo[i, 0] = nDisplayAxisID[i];
      }
    }

    private void RecordLoadingRateBoxProperty()
    {
      for (int nBoxId = 0; nBoxId < m_nMAX_AXIS_NUMBER; nBoxId++)
      {
        // An axis ID of 0 marks an empty row. For example, IDs {1,2,3,0,0,0} give flags
        // {1,1,1,0,0,0}, so rows 4 to 6 are hidden.
        if ( m_nAxisShowInfo[nBoxId,0] == 0 )
          m_nAxisShowInfo[nBoxId,1] = 0;
        else
          m_nAxisShowInfo[nBoxId,1] = 1;
      }
    }

    private void SetLoadingRateBoxComponentVisible()
    {
      string szVisible;
      for (int i = 0; i < m_nMAX_AXIS_NUMBER; i++)
      {
        if (m_nAxisShowInfo[i, 1] == 1){
          szVisible = "True";
        }
        else{
          szVisible = "False";
        }
        // Component names are 1-based: row index 0 sets Dis_Load1, Met_Load1 and Lab_Percent1.
        m_ocbAxisLoadingRate.ComponentProperty["Dis_Load" + (i + 1).ToString() + ".Visible"] = szVisible;
        m_ocbAxisLoadingRate.ComponentProperty["Met_Load" + (i + 1).ToString() + ".Visible"] = szVisible;
        m_ocbAxisLoadingRate.ComponentProperty["Lab_Percent" + (i + 1).ToString() + ".Visible"] = szVisible;
      }
    }

    private void tmr_300ms_Tick(object sender, EventArgs e)
    {
      UpdateAxisLoadValue();
    }

    private void CreateScreen()
    {
      this.ClientSize = ReLayout.Size(724, 410);
      ScreenName = "Scr_AxisLoad";
    }

    private void UpdateAxisLoadValue()
    {
      for (int i = 0; i < m_nMAX_AXIS_NUMBER; i++)
      {
        bool bIsVisible;
        if (m_nAxisShowInfo[i, 1] == 1){
          bIsVisible = true;
        }
        else{
          bIsVisible = false;
        }

        // Hidden rows are skipped, so axis ID 0 is never passed to LoadingRate.
        if (bIsVisible)
        {
          int nAxisID = m_nAxisShowInfo[i,0];
          int nAxisLoadingValue = Machine.Axis.LoadingRate(nAxisID);

          // The same integer goes to the meter's value and to the numeric caption, both as
          // strings.
          m_ocbAxisLoadingRate.ComponentProperty["Met_Load" + (i+1).ToString() + ".MeterValue"] = nAxisLoadingValue.ToString();
          m_ocbAxisLoadingRate.ComponentProperty["Dis_Load" + (i + 1).ToString() + ".Caption"] = nAxisLoadingValue.ToString();
        }
      }
    }

 
    #endregion
  }
}
