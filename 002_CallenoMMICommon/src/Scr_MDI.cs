/*
 * Lets the operator edit the MDIBlock file in the NC directory. On_Show loads the file, or creates
 * it if it is missing. When axes groups are enabled, the file is split at its "$2" marker:
 * m_octMDI holds the part from the start of the file up to "$2", and m_octMDI2 holds the part from
 * "$2" to the end. PLC register R21 picks the layout: 1 shows only the first pane, 2 shows only
 * the second, and any other value shows both side by side. A 300 ms timer re-polls R21 and R13,
 * re-lays out the screen when R21 changes, and raises an exit when R13 is not 3. On_Hide saves
 * modified panes unless the machine is busy, then records where "$2" starts in
 * Machine.AxesGroup.MDIProg2StartLineNo.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon {
  public class Scr_MDI : ScreenBase {
    /// <summary>
    /// Last R21 value acted on. On_Show overwrites the -1 before the timer starts, and each tick
    /// relays out only when the polled value differs from this one. DoClearMDI also reads it to
    /// decide which section to reset.
    /// </summary>
    private int m_nPreR21 = -1;
    /// <summary>
    /// True while the first ($1) pane is the editing target, false for the second. SetChildFocus,
    /// DoClearMDI and ChangeMDIProgram all read it.
    /// </summary>
    private bool m_bSelFirst = true;

    #region 控制項宣告
    OCLabel m_oclProgTitle;    
    OCLabel m_oclProgTitle2;   
    OCText m_octMDI;
    OCText m_octMDI2;
    /// <summary>
    /// Interval is set to 300 ms in On_Init. The timer is enabled only between On_Show and On_Hide.
    /// </summary>
    System.Windows.Forms.Timer m_tmr_100ms;

    #endregion

    /// <summary>
    /// Only sizes the screen and registers actions here. The controls themselves are built later,
    /// in On_Init.
    /// </summary>
    public Scr_MDI() {
      CreateScreen();
    }

    #region 界面事件處理程式

    public override void On_Init() {
      // The isLoaded guard keeps the controls and the timer's Tick handler from being created and
      // attached a second time.
      if (isLoaded)
        return;

      m_oclProgTitle = new OCLabel();
      m_oclProgTitle2 = new OCLabel();
      m_octMDI = new OCText();
      m_octMDI2 = new OCText();
      m_tmr_100ms = new Timer();

      #region set MMIOCTEXT
      m_tmr_100ms.Enabled = false;
      m_tmr_100ms.Interval = 300;
      m_tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);

      m_oclProgTitle.Location = new Point(0, 0);
      m_oclProgTitle.Size = new Size(this.Width, 25);
      m_oclProgTitle.BorderStyle = BorderStyle.Fixed3D;
      // Placeholder title. OCT_MDI_OnSelChanged and the Show*Panel methods replace it with real
      // line and column values.
      m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock          Line：           Column： ";
      m_oclProgTitle.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

      m_oclProgTitle2.Location = new Point(0, 0);
      m_oclProgTitle2.Size = new Size(this.Width, 25);
      m_oclProgTitle2.BorderStyle = BorderStyle.Fixed3D;
      m_oclProgTitle2.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock $2   Line：    Column： ";
      m_oclProgTitle2.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

      // The first pane starts in EDIT mode and the second in SEL mode. Both panes share one
      // selection handler, so a caret move in either pane refreshes both titles.
      m_octMDI.OpMode = OCText.EOpMode.EDIT;
      m_octMDI.Location = new Point(0, 25);
      m_octMDI.Size = new Size(this.Width, this.Height - 25);
      m_octMDI.BorderStyle = BorderStyle.Fixed3D;
      m_octMDI.BackColor = MMIConfig.ScrMDIBackColor;
      m_octMDI.ForeColor = MMIConfig.ScrMDIForeColor;
      m_octMDI.Text = "";
      m_octMDI.OnSelChanged += new EventHandler(OCT_MDI_OnSelChanged);
      m_octMDI.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

      m_octMDI2.OpMode = OCText.EOpMode.SEL;
      m_octMDI2.Location = new Point(0, 25);
      m_octMDI2.Size = new Size(this.Width, this.Height - 25);
      m_octMDI2.BorderStyle = BorderStyle.Fixed3D;
      m_octMDI2.BackColor = MMIConfig.ScrMDIBackColor;
      m_octMDI2.ForeColor = MMIConfig.ScrMDIForeColor;
      m_octMDI2.Text = "";
      m_octMDI2.OnSelChanged += new EventHandler(OCT_MDI_OnSelChanged);
      m_octMDI2.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);


      #endregion

      // Both title/editor pairs occupy the same rectangle at this point. ShowSinglePanel or
      // ShowMultiPanel later decides which ones are visible and where they sit.
      this.Controls.Add(m_oclProgTitle);
      this.Controls.Add(m_oclProgTitle2);
      this.Controls.Add(m_octMDI);
      this.Controls.Add(m_octMDI2);

      // Called with null so the controls are placed against the current client rectangle; the null
      // argument is passed on to base.OnResize.
      OnResize(null);

    }//function : On_Init

    public override void On_Show() {

      m_tmr_100ms.Enabled = true;
      this.PutTitleString("MDI Input");

      // Read directly through the indexer here, while the timer uses Polling(21). Storing the
      // value now means the first tick does not redo this layout.
      m_nPreR21 = Cnc.PLC.RRegister[21];
      try {
        if (File.Exists(Paths.CncDir.NC + @"\MDIBlock")) {
          // Group mode: record the start line of "$2" first, then load each pane with its own
          // bounded section of the same file.
          if (Machine.isEnableAxesGroup) {
            // 功能路徑群組
            Machine.AxesGroup.MDIProg2StartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
            m_octMDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
            m_octMDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");
            if (m_nPreR21 == 1) {
              ShowSinglePanel(m_octMDI, m_oclProgTitle);
              CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
              m_octMDI.OpMode = OCText.EOpMode.SEL;
              m_octMDI.LineNo = 1;
              m_octMDI.OpMode = OCText.EOpMode.EDIT;
              m_octMDI.Focus();
              m_bSelFirst = true;
            } else {
              if (m_nPreR21 == 2) {
                ShowSinglePanel(m_octMDI2, m_oclProgTitle2);
                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                m_octMDI2.OpMode = OCText.EOpMode.SEL;
                m_octMDI2.LineNo = 1;
                m_octMDI2.OpMode = OCText.EOpMode.EDIT;
                m_octMDI2.Focus();
                m_bSelFirst = false;
              } else {
                // Any R21 value other than 1 or 2 gives the side-by-side layout. Only this layout
                // shows the SelectMDI key, which toggles panes through ChangeMDIProgram.
                ShowMultiPanel();
                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = true;
                m_octMDI.OpMode = OCText.EOpMode.SEL;
                m_octMDI.LineNo = 1;
                m_octMDI.OpMode = OCText.EOpMode.EDIT;
                m_octMDI2.OpMode = OCText.EOpMode.SEL;
                m_octMDI2.LineNo = 1;
                m_octMDI2.OpMode = OCText.EOpMode.EDIT;
                m_octMDI.Focus();
                m_bSelFirst = true;
              }
            }
          } else {
            m_octMDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock");
            m_octMDI.Focus();
          }
        } else {
          // Missing file: a file with one empty line is written first. In group mode,
          // CreateMDIFile then overwrites it with the "$n" markers; without groups, the one-line
          // file is what gets loaded.
          StreamWriter srMDIBlock;

          srMDIBlock = new StreamWriter(Paths.CncDir.NC + @"\MDIBlock", false);
          srMDIBlock.WriteLine("");
          srMDIBlock.Close();

          //產生MDI Block
          if (Machine.isEnableAxesGroup) {
            // 功能路徑群組
            CreateMDIFile(true, true);
            // Computed after CreateMDIFile has written the markers, so the "$2" line it searches
            // for exists.
            Machine.AxesGroup.MDIProg2StartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
            m_octMDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
            m_octMDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");
            if (m_nPreR21 == 1) {
              ShowSinglePanel(m_octMDI, m_oclProgTitle);
              CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
              m_octMDI.Focus();
              m_octMDI.Clear();
            } else {
              if (m_nPreR21 == 2) {
                ShowSinglePanel(m_octMDI2, m_oclProgTitle2);
                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                m_octMDI2.Focus();
                m_octMDI2.Clear();
              } else {
                ShowMultiPanel();
                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = true;
                m_octMDI.Focus();
                m_octMDI.Clear();
              }
            }
          } else {
            m_octMDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock");
            m_octMDI.Focus();
            m_octMDI.Clear();
          }
        }
      } catch (Exception e) {
        // Any error from file checks, writing or loading is shown to the operator, and focus falls
        // back to the first pane.
        ShowMessageBox.Show(e.Message, "MDI Input");
        m_octMDI.Focus();
      }
    }//function: On_Show

    public override void On_Hide(object sender, ActionEventArgs e) {

      m_tmr_100ms.Enabled = false;

      try {
        // While busy, modified text is neither saved nor does the start line get recomputed; the
        // method returns before both.
        if (Machine.Status.isBusy && (m_octMDI.Modified || m_octMDI2.Modified)) {
          ShowMessageBox.Show("MDIBlock " + ResMap.Lookup("MMI::Program::SaveFileInhibit"));
          return;
        }

        if (Machine.isEnableAxesGroup) {
          // 功能路徑群組
          if (m_octMDI.Modified || m_octMDI2.Modified) {
            // Both panes save to the same path. When controller main program 1 is MDIBlock, it is
            // assigned again by name after the save.
            m_octMDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
            m_octMDI2.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
            if (Cnc.State.SysMainProgram(1) == "MDIBlock") {
              MMIApi.AssignMainProgram(Cnc.State.SysMainProgram(1));
            }
          }

          // Recomputed even when nothing was saved, so it follows whatever "$2" position the file
          // on disk currently has.
          Machine.AxesGroup.MDIProg2StartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
        } else {
          if (m_octMDI.Modified) {
            m_octMDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
          }
        }
      } catch (Exception err) {
        ShowMessageBox.Show(err.Message, "MDI Input");
      }

      m_tmr_100ms.Enabled = false;
    }//function : On_Hide

    public override void On_KeyDown(object sender, KeyEventArgs e) {

      // An open ActivePanel takes every key, and the edit checks below are skipped.
      if (ActivePanel != null) {
        ActivePanel.On_KeyDown(this, e);
        return;
      }

      // Only edit keys are checked. C89 equal to 255 is tested before the busy state. Either
      // refusal leaves both panes read-only until a later edit key finds both conditions
      // clear.
      if (KeyBoard.CheckKeyEditProg(e.KeyValue)) {
        if (Cnc.PLC.CBit[89] == 255) {
          m_octMDI.isEditable = false;
          m_octMDI2.isEditable = false;
          ShowMessageBox.Show(ResMap.Lookup("MMI::Program::C89EditProhibit"));
          return;
        }
        if (Machine.Status.isBusy) {
          m_octMDI.isEditable = false;
          m_octMDI2.isEditable = false;
          ShowMessageBox.Show(ResMap.Lookup("MMI::Program::EditProhibit"));
          return;
        } else {
          m_octMDI.isEditable = true;
          m_octMDI2.isEditable = true;
        }
      }
    }

    public override void SetChildFocus() {
      if (Machine.isEnableAxesGroup) {
        // Only a pane in EDIT mode receives focus. In group mode m_bSelFirst chooses the pane; if
        // that pane is in SEL mode, nothing is focused.
        if (m_bSelFirst) {
          if (m_octMDI != null && m_octMDI.OpMode == OCText.EOpMode.EDIT)
            m_octMDI.Focus();
        } else {
          if (m_octMDI2 != null && m_octMDI2.OpMode == OCText.EOpMode.EDIT)
            m_octMDI2.Focus();
        }
      } else {
        if (m_octMDI != null && m_octMDI.OpMode == OCText.EOpMode.EDIT)
          m_octMDI.Focus();
      }
    }
    #endregion

    #region private Method
    protected override void OnResize(EventArgs e) {
      // Fields are null until On_Init, and CreateScreen sets ClientSize from the constructor,
      // which is why each control is null-checked.
      Rectangle Rect = GetClientRect();

      if (m_oclProgTitle != null) {
        m_oclProgTitle.Location = new Point(Rect.X, Rect.Y);
        // Title height scales with ScreenStretch, truncated to int: with a stretch of 1.5, 25
        // becomes 37 and the editor starts 37 pixels down.
        m_oclProgTitle.Size = new Size(Rect.Width, (int)(25 * MMIConfig.ScreenStretch));
      }

      if (m_octMDI != null) {
        m_octMDI.Location = new Point(Rect.X, Rect.Y + (int)(25 * MMIConfig.ScreenStretch));
        m_octMDI.Size = new Size(Rect.Width, Rect.Height - (int)(25 * MMIConfig.ScreenStretch));
      }

      if (m_oclProgTitle2 != null) {
        m_oclProgTitle2.Location = new Point(Rect.X, Rect.Y);
        m_oclProgTitle2.Size = new Size(Rect.Width, (int)(25 * MMIConfig.ScreenStretch));
      }

      if (m_octMDI2 != null) {
        m_octMDI2.Location = new Point(Rect.X, Rect.Y + (int)(25 * MMIConfig.ScreenStretch));
        m_octMDI2.Size = new Size(Rect.Width, Rect.Height - (int)(25 * MMIConfig.ScreenStretch));
      }

      base.OnResize(e);
    }

    #endregion


    #region private methods

    private void CreateScreen() {

      // Tools.ReLayout scales the 405x300 design size; ShowSinglePanel and ShowMultiPanel later
      // resize the screen again.
      this.ClientSize = Tools.ReLayout.Size(405, 300);
      ScreenName = "Scr_MDI";
      CloseButtonVisible = false;

      AddAction("DoMDI", DoMDI);
      AddAction("DoExitMDI", DoExitMDI);
      // DoMDIOk and DoExitMDI both return to the previous screen.
      AddAction("DoMDIOk", DoExitMDI);
      AddAction("DoClearMDI", DoClearMDI);
      AddAction("ChangeMDIProgram", ChangeMDIProgram);
    }//function : CreateScreen

    private void DoMDI(object sender, EventArgs e) {
      RaiseSwitchScreen();
    }

    private void DoExitMDI(object sender, EventArgs e) {
      RaiseBackPreScreen();
    }

    private void CreateMDIFile(bool bPart1, bool bPart2) {
      StreamWriter srMDIBlock;

      // The StreamWriter(path) constructor truncates, so any text in MDIBlock is replaced.
      srMDIBlock = new StreamWriter(Paths.CncDir.NC + @"\MDIBlock");

      //data check
      if (!Machine.isEnableAxesGroup) {
        // Without axes groups, the new file holds a single empty line.
        srMDIBlock.WriteLine("");
      } else {
        if (bPart1) {
          srMDIBlock.WriteLine("$1");
        }

        if (bPart2) {
          // Writes "$2" up to "$N", where N is the mode group coordinate count: N = 3 writes "$2"
          // and "$3". When N is below 2, the loop writes nothing.
          for (int i = 2; i <= Cnc.OptionProtect.getModeGroupCoordNumber(); i++) {
            srMDIBlock.WriteLine("$" + i.ToString());
          }
        }
      }
      srMDIBlock.Close();
    }//function : CreateMDIFile

    private void DoClearMDI(object sender, EventArgs e) {
      
      if (!Machine.isEnableAxesGroup) {
        m_octMDI.Clear();
      } else {
        
        if (m_nPreR21 == 1) {
          m_octMDI.Text = "$1\n";
          m_octMDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
          m_octMDI.ReloadFile();
          m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "BOF", "$2");
          m_octMDI.OpMode = OCText.EOpMode.SEL;
          m_octMDI.LineNo = 1;
          m_octMDI.OpMode = OCText.EOpMode.EDIT;
        } else if (m_nPreR21 == 2) {
          m_octMDI2.Text = "$2\n";
          m_octMDI2.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
          m_octMDI2.ReloadFile();
          m_octMDI2.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "$2", "EOF");
          m_octMDI2.OpMode = OCText.EOpMode.SEL;
          m_octMDI2.LineNo = 1;
          m_octMDI2.OpMode = OCText.EOpMode.EDIT;
        } else {
          // Two-pane layout resets both sections before saving and reloading both ranges.
          m_octMDI.Text = "$1\n";
          m_octMDI2.Text = "$2\n";
          m_octMDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
          m_octMDI2.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
          m_octMDI.ReloadFile();
          m_octMDI2.ReloadFile();
          m_octMDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
          m_octMDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");
          if (m_bSelFirst) {
            m_octMDI.LineNo = 1;
            m_octMDI.OpMode = OCText.EOpMode.EDIT;
            m_octMDI2.OpMode = OCText.EOpMode.SEL;
          } else {
            m_octMDI2.LineNo = 1;
            m_octMDI2.OpMode = OCText.EOpMode.EDIT;
            m_octMDI.OpMode = OCText.EOpMode.SEL;
          }
        }
        // Clearing can move the "$2" line, so its start line is taken from the saved file again.
        Machine.AxesGroup.MDIProg2StartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
      }
    }

    private void ChangeMDIProgram(object sender, EventArgs e) {
      
      // Flips m_bSelFirst and swaps the EDIT/SEL modes, so exactly one pane is editable. Focus
      // moves before the mode change.
      if (m_bSelFirst) {
        m_bSelFirst = !m_bSelFirst;
        m_octMDI2.Focus();
        m_octMDI2.OpMode = OCText.EOpMode.EDIT;
        m_octMDI.OpMode = OCText.EOpMode.SEL;
      } else {
        m_bSelFirst = !m_bSelFirst;
        m_octMDI.Focus();
        m_octMDI.OpMode = OCText.EOpMode.EDIT;
        m_octMDI2.OpMode = OCText.EOpMode.SEL;
      }
    }//function : ChangeMDIProgram

    private void OCT_MDI_OnSelChanged(object sender, EventArgs e) {
      int row;
      if (Machine.isEnableAxesGroup) {
        // LineNo is shown one higher than stored, so LineNo 0 displays as "Line： 1". In group mode
        // both titles are rebuilt whichever pane raised the event.
        row = m_octMDI.LineNo + 1;
        m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$1   Line： " + row.ToString() + "   Column： " + m_octMDI.Col.ToString();
        row = m_octMDI2.LineNo + 1;
        m_oclProgTitle2.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$2   Line： " + row.ToString() + "   Column： " + m_octMDI2.Col.ToString();
      } else {
        row = m_octMDI.LineNo + 1;
        m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock          Line： " + row.ToString() + "          Column： " + m_octMDI.Col.ToString();
      }
    }

    private void tmr_100ms_Tick(object sender, EventArgs e) {
      // The title is re-put on every tick, and R13 is checked on every tick. An exit is raised
      // when R13 is not 3, but the rest of the tick still runs.
      this.PutTitleString("MDI Input");
      int nR21;
      nR21 = Cnc.PLC.RRegister.Polling(21);
      if (Cnc.PLC.RRegister.Polling(13) != 3) {
        RaiseExitScreenEvent(this);
      }
      try {
        // R21 changes are acted on only in group mode. m_nPreR21 is updated before the file check,
        // so if MDIBlock is missing the change is used up without a relayout. Unlike On_Show, the
        // caret line is left as it was.
        if (nR21 != m_nPreR21 && Machine.isEnableAxesGroup) {
          m_nPreR21 = nR21;
          if (File.Exists(Paths.CncDir.NC + @"\MDIBlock")) {
            if (m_nPreR21 == 1) {
              ShowSinglePanel(m_octMDI, m_oclProgTitle);
              CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
              m_octMDI.Focus();
              m_bSelFirst = true;
            } else {
              if (m_nPreR21 == 2) {
                ShowSinglePanel(m_octMDI2, m_oclProgTitle2);
                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                m_octMDI2.Focus();
                m_bSelFirst = false;
              } else {
                ShowMultiPanel();
                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = true;
                m_octMDI.Focus();
                m_bSelFirst = true;

              }
            }
          }
        }
      } catch (Exception err) {
        ShowMessageBox.Show(err.Message, "MDI Input");

      }

    }//function:tmr_100ms_Tick

    private void ShowSinglePanel(OCText EditPtr, OCLabel TitlePtr) {
      // Single layout: the screen is moved to (195,100) and sized 410x320 through ReLayout
      // scaling.
      this.Location = Tools.ReLayout.Point(195, 100);
      this.Size = Tools.ReLayout.Size(410, 320);

      EditPtr.BringToFront();
      EditPtr.OpMode = OCText.EOpMode.EDIT;
      int row = EditPtr.LineNo + 1;

      // The pair not shown is hidden and sent behind, so only the chosen title and editor remain
      // visible.
      if (EditPtr == m_octMDI2) {
        m_oclProgTitle2.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$2          Line： " + row.ToString() + "          Column： " + m_octMDI2.Col.ToString();
        m_oclProgTitle.Visible = false;
        m_oclProgTitle.SendToBack();
        m_octMDI.Visible = false;
        m_octMDI.SendToBack();
      } else {
        m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$1          Line： " + row.ToString() + "          Column： " + m_octMDI.Col.ToString();
        m_oclProgTitle2.Visible = false;
        m_oclProgTitle2.SendToBack();
        m_octMDI2.Visible = false;
        m_octMDI2.SendToBack();
      }

      Rectangle Rect = GetClientRect();

      // The title goes to a ReLayout-scaled (0,25) and the editor to (0,50), each as wide as the
      // client area.
      if (TitlePtr != null) {
        TitlePtr.Location = Tools.ReLayout.Point(0, 25);
        TitlePtr.Size = new Size(Rect.Width, (int)(25 * MMIConfig.ScreenStretch));
        TitlePtr.Visible = true;
      }

      if (EditPtr != null) {
        EditPtr.Location = Tools.ReLayout.Point(0, 50);
        EditPtr.Size = new Size(Rect.Width, Rect.Height - (int)(25 * MMIConfig.ScreenStretch));
        EditPtr.Visible = true;
      }
    }

    private void ShowMultiPanel() {
      // Side-by-side layout uses a wider 650x320 screen. Each pair gets half the client width, so
      // a client width of 640 puts the second pair at x = 320 with width 320.
      this.Location = Tools.ReLayout.Point(120, 80);
      this.Size = Tools.ReLayout.Size(650, 320);
      m_octMDI.BringToFront();
      m_octMDI2.BringToFront();
      // The first pane is always made the EDIT pane here; callers set m_bSelFirst to true to
      // match.
      m_octMDI.OpMode = OCText.EOpMode.EDIT;
      m_octMDI2.OpMode = OCText.EOpMode.SEL;

      Rectangle Rect = GetClientRect();
      int row;
      row = m_octMDI.LineNo + 1;
      m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$1   Line： " + row.ToString() + "   Column： " + m_octMDI.Col.ToString();
      row = m_octMDI2.LineNo + 1;
      m_oclProgTitle2.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$2   Line： " + row.ToString() + "   Column： " + m_octMDI2.Col.ToString();

      if (m_oclProgTitle != null) {
        m_oclProgTitle.Location = new Point(0, (int)(25 * MMIConfig.ScreenStretch));
        m_oclProgTitle.Size = new Size(Rect.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
        m_oclProgTitle.Visible = true;
      }

      if (m_octMDI != null) {
        m_octMDI.Location = new Point(0, (int)(50 * MMIConfig.ScreenStretch));
        m_octMDI.Size = new Size(Rect.Width / 2, Rect.Height - (int)(25 * MMIConfig.ScreenStretch));
        m_octMDI.Visible = true;
      }

      if (m_oclProgTitle2 != null) {
        m_oclProgTitle2.Location = new Point(Rect.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
        m_oclProgTitle2.Size = new Size(Rect.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
        m_oclProgTitle2.Visible = true;
      }

      if (m_octMDI2 != null) {
        m_octMDI2.Location = new Point(Rect.Width / 2, (int)(50 * MMIConfig.ScreenStretch));
        m_octMDI2.Size = new Size(Rect.Width / 2, Rect.Height - (int)(25 * MMIConfig.ScreenStretch));
        m_octMDI2.Visible = true;
      }
    }
    #endregion
  }
}
