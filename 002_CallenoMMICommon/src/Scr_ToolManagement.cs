/*
 * Edits and watches tool-management data kept in PLC R registers R2100 to R3099, with a block of
 * ten registers per tool for tools 1 to 96. The block for tool n starts at 2100 + n*10, with the
 * value 0 at offset 0, 1 at 1, info bits at 2, current life at 3, maximum life at 4, announce at 5
 * and status at 6. The constructor seeds the R registers and a local mirror from RegistryVar. A
 * 300 ms timer then copies changed registers back to RegistryVar, recomputes each tool's status
 * from its life values and, while the screen is shown, fills twelve browser rows for the current
 * page. Browser edits are parsed in SetRValue and written straight into the R registers, where the
 * next tick picks them up.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Microsoft.WindowsCE.Forms;
using Calleno.OpenCNC;
using System.Text.RegularExpressions;


namespace Calleno.MMICommon
{
	/// <summary>
	/// Tool status word (R2106 + 10 per tool); the editor takes 0 to 5, anything else is stored as Disable.
	/// </summary>
	public enum ToolMgrStatus
	{
		/// <summary>
		/// The timer's life check skips tools whose status is Disable, Damage or NoMNG, so these
		/// are kept until edited.
		/// </summary>
		Disable = 0,
		Enable = 1,
		AlmostOver = 2,
		Over = 3,
		Damage = 4,
		NoMNG = 5
	}

	public class Scr_ToolManagement : ScreenBase
	{
		OCBrowser m_ocbToolManagement;
		Timer m_tmr300ms;
		/// <summary>
		/// Set between On_Show and On_Hide, and gates the row refresh in the timer tick.
		/// </summary>
		bool m_bOnShow;
    /// <summary>
    /// Page index 0 to 7; each page holds twelve tools, so page p shows tools 12p+1 to 12p+12.
    /// </summary>
    int m_nPageNo;
    /// <summary>
    /// Holds R2100 to R3099 as read on the last timer tick, and is used to find which registers
    /// changed since then.
    /// </summary>
    int[] m_nToolMgrBuf = new int [1000];
    // ********************************************
    //				Constructor
    // ********************************************
    public Scr_ToolManagement()
    {
      ScreenName = "Scr_ToolManagement";
      // The seeding runs before any timer tick, so the first tick compares against values the
      // registers already hold.
      if (Machine.Param.isToolMgrEnable)
      {
        WriteLtoR();
      }
      InitFenuActionDic();
    }

    // ********************************************
    //				ScreenBase Inheritance
    // ********************************************
    public override void On_Init()
    {
      // On_Init builds the browser only once, and P3228Change depends on this when it calls
      // On_Init again.
      if (isLoaded)
        return;


      //-- create browser
      m_ocbToolManagement = new OCBrowser();

      //-- add browser control into screen
      AddBrowserControlIntoScreen(m_ocbToolManagement);

      //-- setup ReLayout
      m_ocbToolManagement.HStretch = Tools.ReLayout.HStretch;
      m_ocbToolManagement.VStretch = Tools.ReLayout.VStretch;

		  //-- init m_ocbToolManagement
		  m_ocbToolManagement.Location = new System.Drawing.Point(0, 0);
		  m_ocbToolManagement.Size = new System.Drawing.Size(Width, Height);
		  m_ocbToolManagement.BackColor = System.Drawing.Color.FromArgb(208,208,208);
		  // The browser stays hidden and its refresh stays off until On_Show.
		  m_ocbToolManagement.Visible = false;
		  m_ocbToolManagement.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbToolManagement_OnRequestEdit);
      m_ocbToolManagement.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbToolManagement_OnHintChanged);
      m_ocbToolManagement.LoadPage(Paths.Res.RePath("\\Common\\AppData\\ToolManagement.xml"), true);
		  m_ocbToolManagement.RefreshEnabled = false;

      //-- init timer 300ms
		  m_tmr300ms = new Timer();
		  m_tmr300ms.Interval = 300;
      m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
      // The timer runs only when tool management is enabled, and P3228Change switches it later.
      m_tmr300ms.Enabled = Machine.Param.isToolMgrEnable;
    }

    public override void On_Show()
    {
		  //-- display m_ocbToolManagement
      m_ocbToolManagement.Visible = true;
      m_ocbToolManagement.BringToFront();
      m_ocbToolManagement.Focus();
      m_ocbToolManagement.RefreshEnabled = true;
      m_bOnShow = true;
      // Each time the screen is shown, it opens on tools 1 to 12.
      m_nPageNo = 0;
    }

    public override void On_Hide(object sender, ActionEventArgs e)
    {
		  //-- clear hint line
      RaisePutHint(this, new HintEventArgs(""));
		  m_ocbToolManagement.RefreshEnabled = false;
      m_bOnShow = false;
    }

    public override void On_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
      case Keys.Next:
        ++m_nPageNo;
        // 96 tools at 12 per page gives the last page index 7, so PageDown from page 7 wraps to 0
        // and PageUp from 0 wraps to 7.
        if (m_nPageNo > ((96 / 12) - 1))
        {
          m_nPageNo = 0;
        }
        break;
      case Keys.Prior:
        --m_nPageNo;
        if (m_nPageNo < 0)
        {
          m_nPageNo = ((96 / 12) - 1);
        }
        break;
      default:
        break;
      }
    }

    public override void SetChildFocus()
    {
      m_ocbToolManagement.Focus();
    }

    protected override void OnResize(System.EventArgs e)
    {
      System.Drawing.Rectangle mainRec = GetClientRect();
      // A resize can arrive before On_Init has created the browser.
      if (m_ocbToolManagement != null)
      {
        m_ocbToolManagement.Location = new System.Drawing.Point(mainRec.X, mainRec.Y);
        m_ocbToolManagement.Size = new System.Drawing.Size(mainRec.Width, mainRec.Height);
      }      

      base.OnResize(e);
    }  

    private void WriteLtoR()
    {
      // Copies the whole 1000-register range from RegistryVar into the PLC and into the mirror, so
      // the registers and the buffer start out equal.
      for (int i = 0; i < 1000; ++i)
      {
        int nValueGet = Cnc.RegistryVar[2100 + i];
        Cnc.PLC.RRegister[2100 + i] = nValueGet;
        m_nToolMgrBuf[i] = nValueGet;
      }
    }
    // ********************************************
    //				Private Functions
    // ********************************************
		private void InitFenuActionDic()
		{
			AddAction("ShowMenuTooManager", new DoActionHandler(ShowMenuTooManager));
      AddAction("P3228Change", new DoActionHandler(P3228Change));
    }

		private void ShowMenuTooManager(object sender, EventArgs e)
		{
			//-- close this screen
			RaiseSwitchScreen();
		}

    private void P3228Change(object sender, EventArgs e)
    {
      if (Machine.Param.isToolMgrEnable)
      {
        WriteLtoR();
        // On_Init returns at once if isLoaded is already set, and isLoaded is set afterwards, so
        // the browser is created at most once across repeated calls.
        On_Init();
        isLoaded = true;
      }
      // The timer is null if On_Init has never run.
      if (m_tmr300ms != null)
        m_tmr300ms.Enabled = Machine.Param.isToolMgrEnable;
    }

    private void SetRValue(string szComponentName)
    {
      // Takes the row number between the brackets and adds 1. For example, "inp_Gp[3]" on page 2
      // gives nIndex 4 and nPhyIndex 28, so that tool's block starts at R2380.
      int nIndex = (Convert.ToInt32(szComponentName.Substring(szComponentName.IndexOf("[") + 1, szComponentName.IndexOf("]") - szComponentName.IndexOf("[") - 1)) + 1);
      int nPhyIndex = (12 * m_nPageNo + nIndex);
      if ((szComponentName.StartsWith("inp_Turr")) || (szComponentName.StartsWith("inp_Gp")))
      {
        int nGetValue = 0;
        try
        {
          nGetValue = Convert.ToInt32(InputLineValue);
        }
        catch
        {
          ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
          return;
        }

        // Accepts 0 to 96 for both the inp_Turr and inp_Gp fields. Non-numbers and values out of
        // range show a message and write nothing.
        if ((nGetValue > 96) || (nGetValue < 0))
        {
          ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
          return;
        }
        if (szComponentName.StartsWith("inp_Turr"))
        {
          Cnc.PLC.RRegister[2100 + (nPhyIndex * 10)] = nGetValue;
        }
        else
        {
          Cnc.PLC.RRegister[2100 + 1 + (nPhyIndex * 10)] = nGetValue;
        }
      }

      if (szComponentName.StartsWith("inp_infoLU"))
      {
        switch (InputLineValue.ToUpper())
        {
        case "L":
          // The four inp_info fields each own one bit of offset 2 (0x2 L/U, 0x4 B/N, 0x8 T/C, 0x10
          // R/-). The first letter sets the bit, the second clears it, and any other input leaves
          // the register unchanged.
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] | 0x00000002);
          break;
        case "U":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] & ~0x00000002);
          break;
        default:
          break;
        }
      }
      if (szComponentName.StartsWith("inp_infoBN"))
      {
        switch (InputLineValue.ToUpper())
        {
        case "B":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] | 0x00000004);
          break;
        case "N":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] & ~0x00000004);
          break;
        default:
          break;
        }
      }
      if (szComponentName.StartsWith("inp_infoTC"))
      {
        switch (InputLineValue.ToUpper())
        {
        case "T":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] | 0x00000008);
          break;
        case "C":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] & ~0x00000008);
          break;
        default:
          break;
        }
      }
      if (szComponentName.StartsWith("inp_infoR"))
      {
        switch (InputLineValue.ToUpper())
        {
        case "R":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] | 0x00000010);
          break;
        case "-":
          Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] = (Cnc.PLC.RRegister[2100 + 2 + (nPhyIndex * 10)] & ~0x00000010);
          break;
        default:
          break;
        }
      }

      if (szComponentName.StartsWith("inp_curLife"))
      {
        int nGetValue = TransperToSec(InputLineValue);
        // TransperToSec returns -1 for input it cannot read, so the life registers are written
        // only for values of zero or more.
        if (nGetValue >= 0)
        {
          Cnc.PLC.RRegister[2100 + 3 + (nPhyIndex * 10)] = nGetValue;
        }
      }
      if (szComponentName.StartsWith("inp_maxLife"))
      {
        int nGetValue = TransperToSec(InputLineValue);
        if (nGetValue >= 0)
        {
          Cnc.PLC.RRegister[2100 + 4 + (nPhyIndex * 10)] = nGetValue;
        }
      }
      if (szComponentName.StartsWith("inp_announce"))
      {
        int nGetValue = TransperToSec(InputLineValue);
        if (nGetValue >= 0)
        {
          Cnc.PLC.RRegister[2100 + 5 + (nPhyIndex * 10)] = nGetValue;
        }
      }

      if (szComponentName.StartsWith("inp_status"))
      {
        try
        {
          int nGetValue = Convert.ToInt32(InputLineValue);
          // An integer outside 0 to 5 is stored as 0 (Disable), and a non-numeric entry is
          // swallowed by the catch, leaving the register unchanged.
          if ((nGetValue >= 0) && (nGetValue <= 5))
          {
            Cnc.PLC.RRegister[2100 + 6 + (nPhyIndex * 10)] = Convert.ToInt32(InputLineValue);
          }
          else
          {
            Cnc.PLC.RRegister[2100 + 6 + (nPhyIndex * 10)] = 0;
          }
        }
        catch { }
      }
    }

    private int TransperToSec(string str)
    {
      // Each part of either pattern is one or two digits, so the results stay far below the Int32
      // limit.
      Regex MatchDHT = new Regex(@"^[0-9]{1,2}/[0-9]{1,2}/[0-9]{1,2}$");
      Regex MatchTime = new Regex(@"^[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
      Int32 nSec = -1;
      try
      {
        if (MatchDHT.IsMatch(str))
        {
          string[] items = str.Split('/');
          // In the slash form the first part counts seconds and the last counts hours: "30/15/2"
          // gives 30 + 15*60 + 2*3600 = 8130.
          nSec = Convert.ToInt32(items[0]) + Convert.ToInt32(items[1]) * 60 + Convert.ToInt32(items[2]) * 3600;
        }
        else if (MatchTime.IsMatch(str))
        {
          string[] items = str.Split(':');
          // In the colon form the first part counts hours: "2:15:30" gives 2*3600 + 15*60 + 30 =
          // 8130.
          nSec = Convert.ToInt32(items[0]) * 3600 + Convert.ToInt32(items[1]) * 60 + Convert.ToInt32(items[2]);
        }
        else if (Utility.isNumber(str))
        {
          nSec = Convert.ToInt32(str);
        }
      }
      catch { }
      // Stays -1 when no form matches or a conversion throws.
      return nSec;
    }


    // ********************************************
    //				Events
    // ********************************************
    private void m_tmr300ms_Tick(object sender, EventArgs e)
    {
      // The timer is stopped during the pass and restarted at the end, so the next interval counts
      // from when this pass finishes.
      m_tmr300ms.Enabled = false;

      int nBroken = 0;
      int[] nValueGetBuf = new int[1000];

      nValueGetBuf = Cnc.PLC.RRegister.Dump(2100, 1000);
      for (int i = 0; i < 1000; ++i)
      {
        // Only registers that differ from the last tick are written to RegistryVar. This covers
        // both PLC changes and edits made through SetRValue.
        if (nValueGetBuf[i] != m_nToolMgrBuf[i])
        {
          Cnc.RegistryVar[2100 + i] = nValueGetBuf[i];
        }
        m_nToolMgrBuf[i] = nValueGetBuf[i];
      }

      // Tools 1 to 96 are checked, so the block at buffer indices 0 to 9 is never checked. The
      // status written here goes only to the PLC, and the buffer keeps this tick's reading. The
      // new status therefore reaches the buffer, RegistryVar and the screen on the next tick.
      for (int k = 1; k <= 96; ++k)
      { 
        if ((m_nToolMgrBuf[6 + k * 10] != (int)ToolMgrStatus.Disable) && (m_nToolMgrBuf[6 + k * 10] != (int)ToolMgrStatus.Damage) && (m_nToolMgrBuf[6 + k * 10] != (int)ToolMgrStatus.NoMNG))
        {
          // For example, with max life 1000 and announce 100: current 1000 or more gives Over, 950
          // gives AlmostOver (above 1000 - 100), and 900 or less gives Enable.
          if (m_nToolMgrBuf[3 + k * 10] >= m_nToolMgrBuf[4 + k * 10])
          {
            Cnc.PLC.RRegister[2100 + 6 + k * 10] = (int)ToolMgrStatus.Over;
            nBroken = 1;
          }
          else if ((m_nToolMgrBuf[3 + k * 10] < m_nToolMgrBuf[4 + k * 10]) && (m_nToolMgrBuf[3 + k * 10] > (m_nToolMgrBuf[4 + k * 10] - m_nToolMgrBuf[5 + k * 10])))
          {
            Cnc.PLC.RRegister[2100 + 6 + k * 10] = (int)ToolMgrStatus.AlmostOver;
          }
          else
          {
            Cnc.PLC.RRegister[2100 + 6 + k * 10] = (int)ToolMgrStatus.Enable;      
          }
        }
      }
      // R3100 is 1 if at least one tool reached Over in this pass, and 0 otherwise.
      Cnc.PLC.RRegister[2100 + 1000] = nBroken;

		  if (m_bOnShow)
		  {
        for (int i = 0; i < 12; i++)
        {
          // Row i shows tool 12*m_nPageNo + i + 1, and the label shows it as two digits, such as
          // "05".
          int nPageNumber = (12 * m_nPageNo + i + 1);

          m_ocbToolManagement.ComponentProperty["lal_No[" + i.ToString() + "].Caption"] = nPageNumber.ToString("00");
          m_ocbToolManagement.ComponentProperty["inp_Turr[" + i.ToString() + "].Value"] = m_nToolMgrBuf[(nPageNumber * 10)].ToString();
          m_ocbToolManagement.ComponentProperty["inp_Gp[" + i.ToString() + "].Value"] = m_nToolMgrBuf[1 + (nPageNumber * 10)].ToString();

          if ((m_nToolMgrBuf[2 + (nPageNumber * 10)] & 0x00000002) != 0)
          {
            m_ocbToolManagement.ComponentProperty["inp_infoLU[" + i.ToString() + "].Value"] = "L";
          }
          else
          {
            m_ocbToolManagement.ComponentProperty["inp_infoLU[" + i.ToString() + "].Value"] = "U";
          }
          if ((m_nToolMgrBuf[2 + (nPageNumber * 10)] & 0x00000004) != 0)
          {
            m_ocbToolManagement.ComponentProperty["inp_infoBN[" + i.ToString() + "].Value"] = "B";
          }
          else
          {
            m_ocbToolManagement.ComponentProperty["inp_infoBN[" + i.ToString() + "].Value"] = "N";
          }
          if ((m_nToolMgrBuf[2 + (nPageNumber * 10)] & 0x00000008) != 0)
          {
            m_ocbToolManagement.ComponentProperty["inp_infoTC[" + i.ToString() + "].Value"] = "T";
          }
          else
          {
            m_ocbToolManagement.ComponentProperty["inp_infoTC[" + i.ToString() + "].Value"] = "C";
          }
          if ((m_nToolMgrBuf[2 + (nPageNumber * 10)] & 0x00000010) != 0)
          {
            m_ocbToolManagement.ComponentProperty["inp_infoR[" + i.ToString() + "].Value"] = "R";
          }
          else
          {
            m_ocbToolManagement.ComponentProperty["inp_infoR[" + i.ToString() + "].Value"] = "-";
          }

          string szUnit = "Long";
          // The same T/C bit that sets the inp_infoTC field also sets the input format of all
          // three life fields: "Time" when the bit is set, "Long" when it is clear.
          if ((m_nToolMgrBuf[2 + (nPageNumber * 10)] & 0x00000008) != 0)
          {
            szUnit = "Time";
          }

          m_ocbToolManagement.ComponentProperty["inp_curLife[" + i.ToString() + "].InputFormat"] = szUnit;
          m_ocbToolManagement.ComponentProperty["inp_maxLife[" + i.ToString() + "].InputFormat"] = szUnit;
          m_ocbToolManagement.ComponentProperty["inp_announce[" + i.ToString() + "].InputFormat"] = szUnit;

          m_ocbToolManagement.ComponentValue["inp_curLife[" + i.ToString() + "]"] = m_nToolMgrBuf[3 + (nPageNumber * 10)];
          m_ocbToolManagement.ComponentValue["inp_maxLife[" + i.ToString() + "]"] = m_nToolMgrBuf[4 + (nPageNumber * 10)];
          m_ocbToolManagement.ComponentValue["inp_announce[" + i.ToString() + "]"] = m_nToolMgrBuf[5 + (nPageNumber * 10)];
          switch (m_nToolMgrBuf[6 + (nPageNumber * 10)])
          {
          case (int)ToolMgrStatus.Disable:
            m_ocbToolManagement.ComponentValue["inp_status[" + i.ToString() + "]"] = ResMap.Lookup("ToolManagement::Disable");
            break;
          case (int)ToolMgrStatus.Enable:
            m_ocbToolManagement.ComponentValue["inp_status[" + i.ToString() + "]"] = ResMap.Lookup("ToolManagement::Enable");
            break;
          case (int)ToolMgrStatus.AlmostOver:
            m_ocbToolManagement.ComponentValue["inp_status[" + i.ToString() + "]"] = ResMap.Lookup("ToolManagement::AlmostOver");
            break;
          case (int)ToolMgrStatus.Over:
            m_ocbToolManagement.ComponentValue["inp_status[" + i.ToString() + "]"] = ResMap.Lookup("ToolManagement::Over");
            break;
          case (int)ToolMgrStatus.Damage:
            m_ocbToolManagement.ComponentValue["inp_status[" + i.ToString() + "]"] = ResMap.Lookup("ToolManagement::Damage");
            break;
          case (int)ToolMgrStatus.NoMNG:
          // Status values outside the enum are shown as NoMNG.
          default:
            m_ocbToolManagement.ComponentValue["inp_status[" + i.ToString() + "]"] = ResMap.Lookup("ToolManagement::NoMNG");
            break;
          }
        }
      }
      m_tmr300ms.Enabled = true;
    }

		private void m_ocbToolManagement_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
			// InputLineValue is checked only after RaiseReadInputLine has run.
			RaiseReadInputLine(this, this);

            if (InputLineValue.Length == 0)
            {
				// An empty input line marks the edit handled without writing any register.
				e.bHandled = true;
				return;
			}
            // When tool management is off, this handler does not set bHandled and no register is
            // written.
            if (Machine.Param.isToolMgrEnable)
            {
                e.bHandled = true;
                SetRValue(e.ComponentName);
            }
		}

		private void m_ocbToolManagement_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(m_ocbToolManagement.HintLine));
		}
	}
}
