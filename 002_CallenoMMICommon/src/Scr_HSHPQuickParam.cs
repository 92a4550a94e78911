/*
 * Edits the quick high-speed high-precision values for two levels, Lv1 and Lv9, in a browser page
 * loaded from HSHPQuickParam.xml. On_Init loads the page and sets each input's allowed range: the
 * ranges for 401, 404 and 408 come from the parameter schema, and TOL is fixed at 1~100. On_Show
 * and RestoreQuickHSHPDefault copy the QuickLV1 and QuickLV9 records into the grids. Browser
 * events drive editing: the focus handler stores the focused field, the request-edit handler
 * checks permission and saves the old text, and the editor-close handler validates the input and
 * writes one field back into the matching record. CheckInputValueVaild keeps each Lv1 value
 * ordered against its Lv9 partner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
  /// <summary>
  /// Screen for the quick high speed high precision parameters.
  /// </summary>
  public class Scr_HSHPQuickParam : ScreenBase
  {
    private OCBrowser m_ocbHSHPQuickParam;
    /// <summary>
    /// Name of the input that last took focus, such as "SpeedParamGrid.Inp_ParamLv1[2]". The edit
    /// handlers build ".Value" property names from it.
    /// </summary>
    private String m_szFocusField = null;

    /// <summary>
    /// Constructor
    /// </summary>
    public Scr_HSHPQuickParam()
    {
      CreateScreen();
      // Registers the screen actions by name; their handlers are defined further down.
      InitFenuActionDic();
    }

    /// <summary>
    /// Text of the focused field before editing began. Empty or rejected input is put back to this
    /// value.
    /// </summary>
    private String m_szOldString = "";
    /// <summary>
    /// True only while On_Show writes values into the page, so that browser error messages raised
    /// during those writes show no message box.
    /// </summary>
    private bool m_isOnShow;

    /// <summary>
    /// 製作參數
    /// </summary>
    public override void On_Init()
    {
      //Avoid repeat loading
      if (isLoaded) return;

      //量產參數視窗
      m_ocbHSHPQuickParam = new Calleno.OpenCNC.Forms.OCBrowser();
      base.AddBrowserControlIntoScreen (m_ocbHSHPQuickParam);

      m_ocbHSHPQuickParam.HStretch = ReLayout.HStretch;
      m_ocbHSHPQuickParam.VStretch = ReLayout.VStretch;
      m_ocbHSHPQuickParam.Location = ReLayout.Point(0, 0);
      m_ocbHSHPQuickParam.Size = new Size(Width, Height);
      m_ocbHSHPQuickParam.BorderStyle = BorderStyle.None;

      // Editing depends on these handlers running in order: focus change stores the field, request
      // edit saves its old text, and editor close commits or reverts it.
      m_ocbHSHPQuickParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_HSHP_QuickParameter_OnFocusChanged);
      m_ocbHSHPQuickParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_HSHP_QuickParameter_OnHintChanged);
      m_ocbHSHPQuickParam.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_HSHP_QuickParameter_OnEditorClose);
      m_ocbHSHPQuickParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_HSHP_QuickParameter_OnRequestEdit);
      m_ocbHSHPQuickParam.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_HSHP_QuickParameter_OnErrorMessage);
      m_ocbHSHPQuickParam.RefreshEnabled = false;

      /*Load Speed and Smooth parameters Minimum and Maximum for Quick Input*/
      String szP401Range = "";
      String szP404Range = "";
      String szPTOLRange = "";
      String szP408Range = "";

      // The TOL range is fixed here and is not read from the schema.
      szPTOLRange = "1~100";
      TParamSpec[] t_Param_Spec = Cnc.Param.GetSchema();
      for (int i = 0; i < t_Param_Spec.Length; i++)
      {
        if (t_Param_Spec[i].No == 401) szP401Range = t_Param_Spec[i].LBound.ToString() + "~" + t_Param_Spec[i].UBound.ToString();
        if (t_Param_Spec[i].No == 404) szP404Range = t_Param_Spec[i].LBound.ToString() + "~" + t_Param_Spec[i].UBound.ToString();        
        if (t_Param_Spec[i].No == 408) szP408Range = t_Param_Spec[i].LBound.ToString() + "~" + t_Param_Spec[i].UBound.ToString();

        // Scanning ends at the first spec numbered 408 or more. A range not found by then stays an
        // empty string.
        if (t_Param_Spec[i].No >= 408) break;
      }
      m_ocbHSHPQuickParam.LoadPage(Paths.Res.RePath("\\Common\\AppData\\HSHPQuickParam.xml"), true);

      // An Lv1 input and its Lv9 partner share one range per parameter; this covers columns 1 to 3
      // of the speed grid and column 1 of the smooth grid.
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[1].InputRange"] = szP401Range;
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[2].InputRange"] = szP404Range;
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[3].InputRange"] = szP408Range;
      m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Inp_ParamLv1[1].InputRange"] = szPTOLRange;

      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[1].InputRange"] = szP401Range;
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].InputRange"] = szP404Range;
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[3].InputRange"] = szP408Range;
      m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Inp_ParamLv9[1].InputRange"] = szPTOLRange;
    }

    /// <summary>
    /// Shows the current quick parameter values.
    /// </summary>
    public override void On_Show()
    {
       // While this flag is set, error events raised by the writes below are handled without a
       // message box.
       m_isOnShow = true;
      //update Quick speed value
      TPrecisionRecord _TPrecisionRecord = Cnc.PrecisionRecord[0];
      //parameters number
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamNo[1].Caption"] = "401";
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Param401");
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamNo[2].Caption"] = "404";
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[2].Caption"] = ResMap.Lookup("Param404");
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamNo[3].Caption"] = "408";
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[3].Caption"] = ResMap.Lookup("Param408");
      m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Lab_ParamNo[1].Caption"] = "TOL";
      m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::TOLDescription");

      // Each record field goes to a fixed slot: CuttingTA to [1], PostTA to [2], ArcRefFeedrate to
      // [3], and CuttingTOL to the smooth grid's [1].
      _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV1;
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[1].Value"] = _TPrecisionRecord.CuttingTA.ToString();
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[2].Value"] = _TPrecisionRecord.PostTA.ToString();
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[3].Value"] = _TPrecisionRecord.ArcRefFeedrate.ToString();
      m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Inp_ParamLv1[1].Value"] = _TPrecisionRecord.CuttingTOL.ToString();

      _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV9;
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[1].Value"] = _TPrecisionRecord.CuttingTA.ToString();
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].Value"] = _TPrecisionRecord.PostTA.ToString();
      m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[3].Value"] = _TPrecisionRecord.ArcRefFeedrate.ToString();
      m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Inp_ParamLv9[1].Value"] = _TPrecisionRecord.CuttingTOL.ToString();

      m_ocbHSHPQuickParam.Focus();

      // Update registration and refresh are switched on after the page is filled and switched off
      // again in On_Hide.
      m_ocbHSHPQuickParam.RegisterPageUpdateInfo();
      m_ocbHSHPQuickParam.RefreshEnabled = true;

       m_isOnShow = false;
    }

    public override void On_Hide(object sender, ActionEventArgs e)
    {
      m_ocbHSHPQuickParam.UnRegisterPageUpdateInfo();
      m_ocbHSHPQuickParam.RefreshEnabled = false;
    }

    /// <summary>
    /// Set the focus to the wanted child panel.
    /// </summary>
    public override void SetChildFocus()
    {
      m_ocbHSHPQuickParam.Focus();
    }

    #region Layout
    
    /// <summary>
    /// Handles the relayout action.
    /// </summary>
    /// <param name="e">The event argument.</param>
    protected override void OnResize(EventArgs e)
    {
      Rectangle _Rect = GetClientRect();
      if (m_ocbHSHPQuickParam != null)
      {
        m_ocbHSHPQuickParam.Location = new Point(_Rect.X, _Rect.Y);
        m_ocbHSHPQuickParam.Size = new Size(_Rect.Width, _Rect.Height);
      }
      base.OnResize(e);
    }

    #endregion

    private void InitFenuActionDic()
    {
      AddAction("RestoreQuickHSHPDefault", new DoActionHandler(RestoreQuickHSHPDefault));
      AddAction("DoLoadQuickHSHPData", new DoActionHandler(DoLoadQuickHSHPData));
    }

    private void RestoreQuickHSHPDefault(object sender, EventArgs e)
    {
      try
      {
        // A restore is refused while the machine is busy; focus goes back to the browser and
        // nothing changes.
        if (Machine.Status.isBusy)
        {
          ShowMessageBox.Show(ResMap.Lookup("MMI::Run::CannotInput"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
          m_ocbHSHPQuickParam.Focus();
          return;
        }

        // The controller restores its defaults first, and the labels and values below are then
        // re-read from QuickLV1 and QuickLV9 so the page matches.
        Cnc.RestoreQuickParamDefault();

        //update value after restore
        TPrecisionRecord _TPrecisionRecord = Cnc.PrecisionRecord[0];
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamNo[1].Caption"] = "401";
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Param401");
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamNo[2].Caption"] = "404";
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[2].Caption"] = ResMap.Lookup("Param404");
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamNo[3].Caption"] = "408";
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Lab_ParamTitle[3].Caption"] = ResMap.Lookup("Param408");
        m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Lab_ParamNo[1].Caption"] = "TOL";
        m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::TOLDescription");

        _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV1;
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[1].Value"] = _TPrecisionRecord.CuttingTA.ToString();
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[2].Value"] = _TPrecisionRecord.PostTA.ToString();
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv1[3].Value"] = _TPrecisionRecord.ArcRefFeedrate.ToString();
        m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Inp_ParamLv1[1].Value"] = _TPrecisionRecord.CuttingTOL.ToString();

        _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV9;
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[1].Value"] = _TPrecisionRecord.CuttingTA.ToString();
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[2].Value"] = _TPrecisionRecord.PostTA.ToString();
        m_ocbHSHPQuickParam.ComponentProperty["SpeedParamGrid.Inp_ParamLv9[3].Value"] = _TPrecisionRecord.ArcRefFeedrate.ToString();
        m_ocbHSHPQuickParam.ComponentProperty["SmoothParamGrid.Inp_ParamLv9[1].Value"] = _TPrecisionRecord.CuttingTOL.ToString();
      }
      catch
      {
        // Any exception during the restore or the re-read ends here with a generic message, and
        // the page may be only partly updated.
        ShowMessageBox.Show("Error: ScrParam => RestoreQuickHSHPDefault");
      }
    }

    private void DoLoadQuickHSHPData(object sender, EventArgs e)
    {
      // Loading quick data is left to another screen through a switch request.
      RaiseSwitchScreen();
    }

    private void OCB_HSHP_QuickParameter_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
    {
      // Marking the event handled keeps the browser from reporting the error by itself.
      e.bHandled = true;

      if (!m_isOnShow)
      {
        ShowMessageBox.Show(ResMap.Lookup(e.ErrorMessageID), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
      }
      m_ocbHSHPQuickParam.Focus();
    }

    private void CreateScreen()
    {
      this.ClientSize = ReLayout.Size(724, 410);
      ScreenName = "Scr_HSHPQuickParameter";
    }

    private void OCB_HSHP_QuickParameter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
    {
      // The browser's current hint line is passed up to the host as this screen's hint.
      RaisePutHint(this, new HintEventArgs(m_ocbHSHPQuickParam.HintLine));
    }

    private void OCB_HSHP_QuickParameter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
    {
      m_szFocusField = e.ComponentName;
    }

    private void OCB_HSHP_QuickParameter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
    {
      // Without the EditHSHPParam permission the edit is cancelled, and the input line is handed
      // to this screen instead.
      if (!AuthoManager.CheckActionValid("EditHSHPParam"))
      {
        RaiseReadInputLine(this, this);
        e.bHandled = true;
        return;
      }
      // Saved before editing so the editor-close handler can revert to it.
      m_szOldString = m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"];
    }
    
    private void OCB_HSHP_QuickParameter_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
    {
      try
      {
        String szInput = m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"].Trim();
        // Blank input (after trimming) is treated as a cancel and puts back the saved text.
        if (szInput.Length == 0)
        {
          m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
          return;
        }
        TPrecisionRecord _TPrecisionRecord; //QuickSpeed input
        // The ordering check runs once, before the switch, against the partner field's current
        // page value.
        bool isInputValueVaild = CheckInputValueVaild(szInput);
        // Each case maps one input name to one record and field, reusing the slot order from
        // On_Show. A focus name that matches no case writes nothing.
        switch (m_szFocusField)
        {
          case "SpeedParamGrid.Inp_ParamLv1[1]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::401Lv1.lt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV1;
            // Read, change one field, then assign the whole record back so its other fields keep
            // their values. If parsing throws, the catch below skips the write and restores the
            // old text.
            _TPrecisionRecord.CuttingTA = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV1 = _TPrecisionRecord; 
            break;
          case "SpeedParamGrid.Inp_ParamLv1[2]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::404Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV1;
            // Same read-change-assign pattern as the first case, with PostTA for the 404 slot.
            _TPrecisionRecord.PostTA = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV1 = _TPrecisionRecord; 
            break;
          case "SpeedParamGrid.Inp_ParamLv1[3]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::408Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV1;
            _TPrecisionRecord.ArcRefFeedrate = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV1 = _TPrecisionRecord; 
            break;
          case "SmoothParamGrid.Inp_ParamLv1[1]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TOL.Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV1;
            _TPrecisionRecord.CuttingTOL = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV1 = _TPrecisionRecord; 
            break;
          // The Lv9 cases mirror the Lv1 cases above but read and write QuickLV9.
          case "SpeedParamGrid.Inp_ParamLv9[1]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::401Lv1.lt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV9;
            _TPrecisionRecord.CuttingTA = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV9 = _TPrecisionRecord; 
            break;
          case "SpeedParamGrid.Inp_ParamLv9[2]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::404Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV9;
            _TPrecisionRecord.PostTA = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV9 = _TPrecisionRecord; 
            break;
          case "SpeedParamGrid.Inp_ParamLv9[3]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::408Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV9;
            _TPrecisionRecord.ArcRefFeedrate = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV9 = _TPrecisionRecord; 
            break;
          case "SmoothParamGrid.Inp_ParamLv9[1]":
            if (!isInputValueVaild)
            {
              //return the original value
              m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
              //show alert message
              ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TOL.Lv1.gt.lv9"), ResMap.Lookup("OCBrowser::HSHPParamInpTitle"));
              break;
            }
            //QuickSpeed input
            _TPrecisionRecord = Cnc.PrecisionRecord.QuickLV9;
            _TPrecisionRecord.CuttingTOL = Utility.IntParse(szInput);
            Cnc.PrecisionRecord.QuickLV9 = _TPrecisionRecord; 
            break;
          default:
            break;
        }
      }
      catch
      {
        // An exception from parsing or from writing the record puts the saved text back.
        m_ocbHSHPQuickParam.ComponentProperty[m_szFocusField + ".Value"] = m_szOldString;
      }
      m_ocbHSHPQuickParam.Focus();
    }

    /// <summary>
    /// Returns true when the input keeps the required order against the partner level's value. For
    /// 404, 408 and TOL this is Lv1 &lt;= Lv9; for 401 it is Lv1 &gt;= Lv9. It also returns true
    /// when the partner field is empty or both values are equal, and false when the input cannot be
    /// parsed or the focused field is neither Lv1 nor Lv9.
    /// </summary>
    private bool CheckInputValueVaild(String szInputValue)
    {
      //Each Lv1 value is checked against the matching Lv9 value:
      //Lv1 <= Lv9, except the first speed param(401) where Lv1 >= Lv9

      //step 1, get MAX linkage caption
      String szMaxLinkageControlName = "";
      //[0] : is the input value is the Min value?
      bool[] isInputValueMinimum = new bool[1]{true};
      if (m_szFocusField.IndexOf("Lv1") >= 0)
      {
        // The partner is the same slot on the other level, for example Inp_ParamLv1[2] pairs with
        // Inp_ParamLv9[2].
        szMaxLinkageControlName = m_szFocusField.Replace("Lv1", "Lv9");
      }
      else if (m_szFocusField.IndexOf("Lv9") >= 0)
      {
        szMaxLinkageControlName = m_szFocusField.Replace("Lv9", "Lv1");
        isInputValueMinimum[0] = false;
      }
      else
      {
        //Error, not the keep of input box
        return false;
      }
      //Reverse the "isInputValueMinimum" flag for the first speed param(401)
      if (m_szFocusField == "SpeedParamGrid.Inp_ParamLv1[1]" ||
        m_szFocusField == "SpeedParamGrid.Inp_ParamLv9[1]")
      {
        // For the 401 slot the direction is reversed, so its Lv1 value must be the larger one.
        isInputValueMinimum[0] = !isInputValueMinimum[0];
      }

      //step 2, get vaild value, and compare the size
      //limite 1 for "isInputValueMinimum[0]"
      //if this value is true, the input value must be less or equal Vaild Value
      //if this value is false, the input value must be greater or equal Vaild Value
      String MaxLinkageControlName = m_ocbHSHPQuickParam.ComponentProperty[szMaxLinkageControlName + ".Value"];

      //case 1: no limit
      if (MaxLinkageControlName == "") return true;

      // Until the input is parsed, nInputValue is preset to the partner value, so a parse failure
      // cannot leave it unset.
      int nVaildcValue = Utility.FastIntParse(MaxLinkageControlName);
      //Avoid exception when input Illegal character
      //If input Illegal character, o temporary value
      int nInputValue = nVaildcValue;
      // Unparseable input fails this check.
      try
      {
        nInputValue = Utility.IntParse(szInputValue);
      }
      catch
      {
        return false;
      }
      // Equal values always pass, whatever the direction flag says.
      if (nInputValue == nVaildcValue)
      {
        return true;
      }
      //Note: This is a EXOR logic
      if ((nInputValue <= nVaildcValue) ^ (isInputValueMinimum[0]))
      {
        //Condition 1: true and nInputValue > nVaildcValue, then error
        //Condition 2: false and nInputValue < nVaildcValue, then error
        return false;
      }
      // Example for Lv1[2] with partner Lv9[2] = 50 and the flag true: an input of 60 gives
      // (60<=50)=false, and false XOR true is true, so the check fails; an input of 40 gives true
      // XOR true = false and passes. For Lv1[1] the flag is false, so 60 passes.
      return true;
    }

  }
}
