/*
 * Drives a ball-bar circle test page: the operator picks a plane from the enabled X/Y/Z axis
 * pairs, a radius, a feed rate and a unit. These are turned into NC code through a template chosen
 * by control type. After the run, the measured circle is plotted and its resolution, roundness and
 * average radius are shown. Show fills the page; every later edit comes back through
 * OCB_OnValueChanged, which refreshes the plane-dependent parameter grid, switches units, or
 * stores a typed value in a parameter zone. The plane selector value Inp_AdjustVar1 is shared
 * state that GetCurrentAxisID reads on every call, so code generation, the grid and the graph
 * titles all follow the current plane. Serial servo parameters are loaded later by a one-second
 * timer and stay greyed out until that load succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Forms;
namespace Calleno.MMICommon
{
  public class BallBarAdjustDisplay : AdjustDisplayBase
  {
    /// <summary>
    /// Plane candidates come from axis IDs 0 to 2 only, each paired with the next one modulo this
    /// count.
    /// </summary>
    private const int MAX_SUPPORT_AXES_NUM = 3;
    /// <summary>
    /// Component names of the unit captions that UpdateInputUnitDisplay rewrites whenever the unit
    /// changes.
    /// </summary>
    private const string LAB_RADIUS_UNIT = "Lab_AdjustVar4_Unit.Caption";
    private const string LAB_FEED_RATE_UNIT = "Lab_AdjustVar5_1Unit.Caption";
    private const string LAB_RESOLUTION_UNIT = "Lab_DbgUnit1.Caption";
    private const string LAB_ROUNDNESS_UNIT = "Lab_DbgUnit2.Caption";
    private const string LAB_AVG_RADIUS_UNIT = "Lab_DbgUnit3.Caption";
    /// <summary>
    /// Dividing by 25.4 turns the mm input defaults into inches; dividing by 25400 turns the
    /// graph's micrometre results into inches.
    /// </summary>
    private const double INCH_TO_MM = 25.4;
    private const double INCH_TO_UM = 25400.0;
    
    #region ParamSupport

    /// <summary>
    /// Created and started only on serial-servo machines; the tick that finds servo data ready
    /// turns it off.
    /// </summary>
    private Timer m_tmrPreloadSerialParamer;
    /// <summary>
    /// Both zones are indexed [machine axis index, row]; the axis index comes from
    /// GetCurrentAxisID, not from the on-screen column.
    /// </summary>
    private ParamDescriptorZone m_SysPDZone = new ParamDescriptorZone(ParamEnum.EParamType.SysParam, 3, 4);
    private ParamDescriptorZone m_SerialPDZone = new ParamDescriptorZone(ParamEnum.EParamType.SerialParam, 3, 3);

    #endregion // ParamSupport

    /// <summary>
    /// Template name picked by control type; stays empty for a control type outside 0 to 3.
    /// </summary>
    private string m_szControlTypeTemplate = "";

    private OCBallBar m_BallBar;
    /// <summary>
    /// Paired by position for the plane selector: names such as XY, ZX, YZ and their ids 17, 18,
    /// 19.
    /// </summary>
    private List<string> m_szPlaneList = new List<string>();
    private List<string> m_szPlaneIdList = new List<string>();
    /// <summary>
    /// Set by InitControlPrecision; radius and feed are multiplied by the factor and formatted with
    /// the digit string before they go into NC code.
    /// </summary>
    private double m_PrecisionFactor = 1.0;
    private string m_szPrecisionDigit = "";
    private string m_szInputUnitListItem = "";
    /// <summary>
    /// Selected unit as its numeric list id, which is the unit NC code without its first character;
    /// it becomes the fourth compulsory string.
    /// </summary>
    private string m_szCncInputUnitNcCode = "";

    /// <summary>
    /// False until the timer has loaded serial descriptors for at least two axes; while it is
    /// false, the serial cells are disabled and their edits are ignored.
    /// </summary>
    private bool m_bSerialPDReady;

    // Axes DiameterType
    private bool m_isAxisX_DiameterType;
    /// <summary>
    /// Together with the X flag above, refreshed by UpdateDiameterType just before code generation;
    /// a diameter-type first axis gets twice the radius in the start point.
    /// </summary>
    private bool m_isAxisY_DiameterType;
    private bool m_isAxisZ_DiameterType;

    /// <summary>
    /// Unit chosen on the page; Show resets it to the system unit, and it decides both the input
    /// defaults and how results are converted.
    /// </summary>
    private Machine.UnitMode.Mode m_adjustSettingSystemUnitMode;


    public BallBarAdjustDisplay(OCBrowser OCB) : base(OCB)
    {
     m_szPageName = Paths.Res.RePath("\\Common\\AppData\\BallBarAdjust.xml");
     InitAdjustVariables();
    }

    /// <summary>
    /// Parameter cells are matched by prefix, so a change in any cell of either grid is routed to
    /// SetParamValueToPD.
    /// </summary>
    public override void OCB_OnValueChanged(string szComponentName)
    {
      if (szComponentName.StartsWith("Inp_AdjustVar1")) // Plane
      {
        ShowParamDescriptor();
      }
      else if (szComponentName.StartsWith("Inp_AdjustVar6")) // Unit
      {
        string szInputValue = m_ocbBrowser.ComponentProperty["Inp_AdjustVar6.Value"];
        // Both 20/70 and 21/71 are accepted for inch and metric; any other value keeps the
        // previous unit but still resets the inputs below.
        switch ( szInputValue )
        {
          case "20":
          case "70":
            m_adjustSettingSystemUnitMode = Machine.UnitMode.Mode.Inch;
            break;
          case "21":
          case "71":
            m_adjustSettingSystemUnitMode = Machine.UnitMode.Mode.Metric;
            break;
        }
        // Resets radius and feed to the defaults for the new unit, replacing what was typed.
        UpdateInputUnitDisplay();
      }
      else if (szComponentName.StartsWith("Inp_SysParamAxis") || szComponentName.StartsWith("Inp_SerialParamAxis"))
      {
        SetParamValueToPD(szComponentName, m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
      }
    }

    public override bool Show()
    {
      base.Show();

      // Check bad plane
      if (m_szPlaneIdList.Count == 0) return false;

      // Show Plane
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.ListItems"] = ConstructListItemString(m_szPlaneList, m_szPlaneIdList);
      // The first plane is selected before ShowParamDescriptor runs, because GetCurrentAxisID
      // reads this value to pick the axes.
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.Value"] = m_szPlaneIdList[0];

      // Show Unit
      SetUnitNcCode();

      // SetUnitNcCode above has just reset the selection to the system unit, so the list opens on
      // it.
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar6.ListItems"] = m_szInputUnitListItem;
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar6.Value"] = m_szCncInputUnitNcCode;

      // Must follow the unit reset so that captions, ranges and defaults match the selected unit.
      UpdateInputUnitDisplay();

      ShowParamDescriptor();
      
      m_ListBox.BringToFront();
      m_BallBar.BringToFront();
      return true;
    }

    public override void ExitAdjust()
    {
      // The previous results and the generated NC code are cleared before the base class exit
      // runs.
      ClearAdjustResult();
      m_ListBox.Visible = false;
      m_ListBox.SendToBack();
      m_ListBox.Items.Clear();
      m_BallBar.Visible = false;
      m_BallBar.SendToBack();
      m_szNcCode = "";
      base.ExitAdjust();
    }

    public override List<object> GetAdjustParamList()
    {
      List<object> nParamList = new List<object>();

      // Axis numbers handed on are 1-based: on plane 18, with Z at ID 2 and X at ID 0, the list is
      // [3, 1].
      int nXAxisNo = GetCurrentAxisID(0) + 1;
      int nYAxisNo = GetCurrentAxisID(1) + 1;

      nParamList.Add(nXAxisNo);
      nParamList.Add(nYAxisNo);

      // Side effect: the graph's axis titles follow the same two plane axes.
      m_BallBar.XLineTitle = Machine.Axis.GetName(GetCurrentAxisID(0));
      m_BallBar.YLineTitle = Machine.Axis.GetName(GetCurrentAxisID(1));

      return nParamList;
    }

    public override bool GenerateAdjustCode()
    {
      List<string> szInputStrings = new List<string>();
      List<string> szCompulsiveStrings = new List<string>();
      string szComponentId;

      // Reads Inp_AdjustVar1 to Inp_AdjustVar6 in order; the template receives them by position.
      for (int i = 1; i <= m_nProgInputNum; i++)
      {
        szComponentId = string.Format("Inp_AdjustVar{0}.Value", i);
        szInputStrings.Add(m_ocbBrowser.ComponentProperty[szComponentId]);
      }

      string szPlane = m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.Value"];
      // double.Parse throws FormatException on text that is not a number, and nothing here catches
      // it.
      double Radius  = double.Parse(m_ocbBrowser.ComponentProperty["Inp_AdjustVar4.Value"]);

      // Must run before GenerateHomePointCode, which reads the diameter flags.
      UpdateDiameterType();

      szCompulsiveStrings.Add(GenerateHomePointCode(szPlane,Radius)); // CompulsiveString[0] = "HomPoint X.. Y.. Z..";
      szCompulsiveStrings.Add(GenerateFeedRateCode());                // CompulsiveString[1] = "F.."               ;
      szCompulsiveStrings.Add(GenerateBallBarCode(szPlane,Radius));   // CompulsiveString[2] = "I.. or J.. or K.." ;
      szCompulsiveStrings.Add(m_szCncInputUnitNcCode);                // CompulsiveString[3] = "G20 or G21" ;

      m_szNcCode = RetrieveCodeFromInputLists(szInputStrings, szCompulsiveStrings, m_szControlTypeTemplate);

      // Always returns true; beyond the parse above, nothing here checks the inputs.
      return true;
    }

    public override bool ExecuteAdjustment()
    {
      // The old curve and result captions are wiped before the base class starts the run.
      ClearAdjustResult();
      return base.ExecuteAdjustment();
    }

    public void ZoomIn()
    {
      if (m_BallBar==null) return;
      m_BallBar.ZoomIn();
      // Zooming changes the graph's scale, so the three results are read from it again and
      // rewritten.
      UpdateResultDisplay();
    }

    public void ZoomOut()
    {
     if (m_BallBar==null) return;
     m_BallBar.ZoomOut();
     UpdateResultDisplay();
    }

    protected override void ShowAdjustResult(AdjustEnum.ResultData result)
    {
      // control display
      m_ListBox.SelectedIndex = -1;
      m_BallBar.Visible = true;
      m_BallBar.BringToFront();

      // add BallBar Curve
      OCCurve bb_curve = new OCCurve(Color.Red,result.tChannelList[0].szTitle, 1);
      // Only the first channel is plotted; RemoveHeadAndTail trims its points to the circular
      // part.
      bb_curve.DataPoints = RemoveHeadAndTail(result.tChannelList[0].tPointList); // don't draw F0 Blanks;
      m_BallBar.AddCurve(bb_curve);
      m_BallBar.Draw();

      // Fills the three result captions from the graph after Draw, in the selected unit.
      UpdateResultDisplay();
    }

    private void InitAdjustVariables()
    {
      m_nProgInputNum = 6;// 直徑、Feed、X、Y、座標平面、單位制;
      m_ListBox = new ListBox();
      m_ListBox.Size = ReLayout.Size(173, 238);
      m_ListBox.Location = ReLayout.Point(2, 265);
      m_ListBox.ForeColor = System.Drawing.Color.FromArgb(51, 204, 102);//色碼,支箭綠
      m_ListBox.BackColor = System.Drawing.Color.Black;//色碼,背景
      m_ListBox.Font = new Font(MMIConfig.ProgFontType, 14 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
      m_ocbBrowser.Controls.Add(m_ListBox);

      m_BallBar = new OCBallBar(298, 298);
      m_BallBar.Size = ReLayout.Size(298, 298);
      m_BallBar.Location = ReLayout.Point(500, 170);
      m_BallBar.GraphBackColor = Color.Black;
      m_BallBar.GridLineColor =  Color.White;
      m_BallBar.CircleColor = Color.White;
      m_ocbBrowser.Controls.Add(m_BallBar);

      // Three result captions, Lab_DbgResult1 to Lab_DbgResult3, are cleared by ClearAdjustResult.
      m_nAdjustResultNum = 3;
      m_bSerialPDReady = false;

      InitPlaneInfo();
      InitBallBarTemplate();
      InitControlPrecision();
      ConstructInputUnitListItem();
      // On serial-servo machines this only starts the preload timer; the serial descriptors are
      // filled in on a later tick.
      ConstructParamDescriptor();
    }

    private void InitPlaneInfo()
    {
      m_szPlaneList = GetPlaneList();
      // Ids are derived from the names, so a name other than XY, YZ or ZX gets no id.
      m_szPlaneIdList = GetPlaneIdList(m_szPlaneList);
    }

    private void InitBallBarTemplate()
    {
      switch (Machine.Param.ControlType)//Control Type(0=Mill,1=Lathe B,2=Lathe Type A,3=Lathe Type C)
            {
                case 0: // mill
                    m_szControlTypeTemplate = "BallBarAdjust_MILL";
                    break;
                case 1: // lathe machine B,C
                    m_szControlTypeTemplate = "BallBarAdjust_LATHE_Type_B_C";
                    break;
                case 2: // lathe machine A
                    m_szControlTypeTemplate = "BallBarAdjust_LATHE_Type_A";
                    break;
                // Type 3 reuses the type B/C template.
                case 3:
                    m_szControlTypeTemplate = "BallBarAdjust_LATHE_Type_B_C";
                    break;
            }
    }

    private void InitControlPrecision()
    {
      // Any other value, including 0, keeps factor 1.0 and an empty format string, which gives
      // general number formatting.
      switch (Machine.Param.CtrlPrecision)//0=0.01mm系列1=0.001mm系列2=0.0001mm系列3=0.00001mm系列
      {
        case 1: // 0.001mm series
          // Example: a feed of 1000 becomes 10000.00 in the code.
          m_PrecisionFactor = 10.0;//scale factor
          m_szPrecisionDigit = "F2";
          break;
        case 2: // 0.0001mm series
          m_PrecisionFactor = 1.0;//scale factor
          m_szPrecisionDigit = "F3";
          break;
        case 3: // 0.00001mm series
          // Example: a feed of 1000 becomes 100.0000 in the code.
          m_PrecisionFactor = 0.1;//scale factor
          m_szPrecisionDigit = "F4";
          break;
      }
    }

    private void SetUnitNcCode()
    {
      m_adjustSettingSystemUnitMode = Machine.UnitMode.SystemUnitMode;
      // Substring(1) drops the first character of the unit NC code, so the value matches the
      // numeric ids used by the unit list and by OCB_OnValueChanged.
      m_szCncInputUnitNcCode = Machine.UnitMode.GetNcCode( m_adjustSettingSystemUnitMode ).Substring(1);
    }

    private void ClearAdjustResult()
    {
      m_BallBar.Clear();
      // Clears the graph and the captions Lab_DbgResult1 to Lab_DbgResult3.
      for (int i = 0; i < m_nAdjustResultNum; i++)
      {
        string szComponentName = string.Format("Lab_DbgResult{0}.Caption", i + 1);
        m_ocbBrowser.ComponentProperty[szComponentName] = "";
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    // Param Support

    private void m_tmrPreloadSerialParamer_Tick(object sender, EventArgs e)
    {
      // 檢查伺服數據量測完畢
      if ( Machine.SerialServo.isServoDataReady &&
          (Machine.SerialServo.Protocol==SerialServoEnum.EProtocol.Sync) )
      {
        // Switched off on the first tick that finds the data ready, so the load is tried only
        // once; ticks before that do nothing.
        m_tmrPreloadSerialParamer.Enabled = false;

        SerialParamSchemaList schemaList; // PDZone argument 

        int loadSchemaCount=0;
        // szCol is the zone's axis index; AxisCorrespond maps it to a serial port, and that port's
        // vendor picks the parameter schema.
        for (int szCol=0; szCol<m_SerialPDZone.ColSize; szCol++)
        {
          int portID = Machine.Param.AxisCorrespond[szCol];                     // Convert Idx szCol to Port portID
          SerialServoEnum.Vendor drvId = Machine.SerialServo.VendorIdByPortList[portID];   // Q: Which Driver/Scale we got?

          switch (drvId)
          {
            case SerialServoEnum.Vendor.TOYO:
              schemaList = DriverInfo.GetDriverListByVendorID(1000); // schemaList = Schema(TOYO);
              break;
            case SerialServoEnum.Vendor.FAGOR:
              schemaList = DriverInfo.GetDriverListByVendorID(1100); // schemaList = Schema(FAGOR);
              break;
            case SerialServoEnum.Vendor.DELTA:
              schemaList = DriverInfo.GetDriverListByVendorID(1200); // schemaList = Schema(DELTA);
              break;
            default:
              // Axes with any other vendor are skipped and keep unloaded descriptors.
              continue;
          }

          loadSchemaCount ++;
          m_SerialPDZone[szCol, 0].LoadParamInfo("Pn1-00", schemaList, portID); // ParamDescriptor(Zone) Loader
          m_SerialPDZone[szCol, 1].LoadParamInfo("Pn1-01", schemaList, portID); // ParamDescriptor(Zone) Loader
          m_SerialPDZone[szCol, 2].LoadParamInfo("Pn1-02", schemaList, portID); // ParamDescriptor(Zone) Loader
        }

        // With fewer than two axes loaded, the flag stays false; the timer is already off, so the
        // serial cells stay disabled.
        if ( loadSchemaCount < 2 ) return;
        m_bSerialPDReady = true;

        // Repaints the grid so the serial cells switch from "-" to live values.
        ShowParamDescriptor();
      }
    }

    /// <summary>
    /// Get Plane List
    /// </summary>
    /// <returns>圓弧平面</returns>
    private List<string> GetPlaneList()
    {
      List<string> szPlaneList = new List<string>();
      // Unanchored, so any axis name containing X, Y or Z matches.
      Regex axisPattern = new Regex("(X|Y|Z)");

      // Tries the ID pairs (0,1), (1,2) and (2,0); a pair is kept only when both axes are enabled
      // and both names match.
      for (int i=0; i<MAX_SUPPORT_AXES_NUM; i++)
            {
                int axis1ID = i;
                int axis2ID = (i + 1) % MAX_SUPPORT_AXES_NUM;
                string axis1Name = Machine.Axis.GetName(axis1ID, true);
                string axis2Name = Machine.Axis.GetName(axis2ID, true);
                if (Machine.Axis.isEnable(axis1ID)
                    && Machine.Axis.isEnable(axis2ID)
                    && axisPattern.IsMatch(axis1Name)
                    && axisPattern.IsMatch(axis2Name))
                {
                    string szPlane = string.Format("{0}{1}",axis1Name,axis2Name);
                    // Normalises the order: names Z then X and names X then Z both give ZX.
                    switch (szPlane)
                    {
                        case "XY":
                        case "YX":
                            szPlane = "XY";
                            break;
                        case "YZ":
                        case "ZY":
                            szPlane = "YZ";
                            break;
                        case "XZ":
                        case "ZX":
                            szPlane = "ZX";
                            break;
                    }
                    // A pair of names not covered by the switch is added unchanged.
                    szPlaneList.Add(szPlane);
                }
            }

      return szPlaneList;
    }

    /// <summary>
    /// GetPlaneIdList
    /// </summary>
    /// <param name="szPlaneList"> WorkPlane NcCode List </param>
    /// <returns> WorkPlaneId(17,18,19) </returns>
    private List<string> GetPlaneIdList(List<string> szPlaneList)
    {
      // Null in gives null out; an empty list gives an empty id list, and then Show returns false.
      if ( szPlaneList == null ) return null;

      List<string> nPlaneIdList = new List<string>();

      for (int i=0; i<szPlaneList.Count; i++ )
      {
        switch (szPlaneList[i])
        {
          // 17, 18 and 19 are the plane-select G-code numbers for XY, ZX and YZ.
          case "XY": nPlaneIdList.Add("17");break;
          case "ZX": nPlaneIdList.Add("18");break;
          case "YZ": nPlaneIdList.Add("19");break;
        }
      }

      return nPlaneIdList;
    }

    // Start of ParamSupport

    private void ConstructParamDescriptor()
    {
      ConstructSysParamDescriptor();
      // The system zone is always built; serial descriptors are only set up on serial-servo
      // machines.
      if ( Machine.isSerialServo )
        ConstructSerialParamDescriptor();
    }

    private void ConstructInputUnitListItem()
    {
      List<string> szOptionNc = new List<string>();
      List<string> szOptionID = new List<string>();

      string szMetric = ResMap.Lookup("Browser::Tapping::Caption::Lab_AdjustVar6_1::Metric");
      string szInch   = ResMap.Lookup("Browser::Tapping::Caption::Lab_AdjustVar6_2::Inch");

      // Display names and ids are paired by position: Metric first, Inch second.
      szOptionNc.Add(szMetric);
      szOptionNc.Add(szInch);

      // Ids are the unit NC codes without their first character, the same form SetUnitNcCode
      // produces.
      szOptionID.Add(Machine.UnitMode.GetNcCode(Machine.UnitMode.Mode.Metric).Substring(1));
      szOptionID.Add(Machine.UnitMode.GetNcCode(Machine.UnitMode.Mode.Inch).Substring(1));

      m_szInputUnitListItem = ConstructListItemString(szOptionNc,szOptionID);
    }

    private void ConstructSysParamDescriptor()
    {
      TParamSpec[] fullParamSchema = Cnc.Param.GetSchema();
      // Picks the parameters listed for BallBar Adjust in AdjustParam.Xml; IndexArray2D[row][col]
      // gives an index into the full schema.
      ParamFilter  schemeFilter = new ParamFilter(fullParamSchema, Paths.Res.RePath("\\Common\\AdjustParam.Xml"), "BallBar Adjust", false);// false: Not TunnableParams

      for (int szRow=0; szRow<m_SysPDZone.RowSize; szRow++)
      {
        for (int szCol=0; szCol<m_SysPDZone.ColSize; szCol++)
        {
          // A row shorter than the zone (fewer axes enabled, or the row not in the file) ends there.
          if (szRow >= schemeFilter.IndexArray2D.Count || szCol >= schemeFilter.IndexArray2D[szRow].Count)
            break;
          // ParamDescriptor(Zone) Loader
          m_SysPDZone[szCol, szRow].LoadParamInfo(fullParamSchema[schemeFilter.IndexArray2D[szRow][szCol]].No.ToString(),fullParamSchema[schemeFilter.IndexArray2D[szRow][szCol]]);
        }
      }
    }

    private void ConstructSerialParamDescriptor()
    {
      // Polls once per second until the tick handler stops it.
      m_tmrPreloadSerialParamer = new Timer();
      m_tmrPreloadSerialParamer.Interval = 1000;
      m_tmrPreloadSerialParamer.Tick += new EventHandler(this.m_tmrPreloadSerialParamer_Tick);
      m_tmrPreloadSerialParamer.Enabled = true;
    }

    private void ShowParamDescriptor()
    {
      if (Machine.isSerialServo)
      {
        EnVisibleSerialParamTitle();
      }

      // Two on-screen columns, one per plane axis; column 0 is the plane's first axis.
      for (int szCol=0; szCol<2; szCol++)
      {
        // The zone is read by machine axis index, so values stay with their axis when the plane
        // changes: X's values move from screen column 1 on plane 17 to column 2 on plane 18.
        int AxisMapIdx = GetCurrentAxisID(szCol);

        string szComponentName;
        szComponentName = string.Format("Lab_SysParamAxis{0}.Caption", szCol+1);
        m_ocbBrowser.ComponentProperty[szComponentName] = Machine.Axis.GetName(AxisMapIdx, true);
        ////////////////////////////////////////////////////////////////

        for (int szRow=0; szRow<m_SysPDZone.RowSize; szRow++)
        {
          string szCompProphInputRange = string.Format("Inp_SysParamAxis{0}_{1}.InputRange", szCol+1, szRow+1);
          string szCompProphInputValue = string.Format("Inp_SysParamAxis{0}_{1}.Value", szCol+1, szRow+1);
          // Range and value come from the descriptor for that axis and row.
          m_ocbBrowser.ComponentProperty[szCompProphInputRange] = m_SysPDZone[AxisMapIdx,szRow].Range;
          m_ocbBrowser.ComponentProperty[szCompProphInputValue] = m_SysPDZone[AxisMapIdx,szRow].Value.ToString();
        } // for (int szRow=0; szRow<SysPDZone.RowSize; szRow++)

        // Fast serial param
        if ( Machine.isSerialServo )
        {
          szComponentName = string.Format("Lab_SerialParamAxis{0}.Visible", szCol+1);
          m_ocbBrowser.ComponentProperty[szComponentName] = "True";
          szComponentName = string.Format("Lab_SerialParamAxis{0}.Caption", szCol+1);
          m_ocbBrowser.ComponentProperty[szComponentName] = Machine.Axis.GetName(AxisMapIdx, true);

          for (int szRow=0; szRow<m_SerialPDZone.RowSize; szRow++)
          {
            string szCompProphVisible    = string.Format("Inp_SerialParamAxis{0}_{1}.Visible", szCol+1, szRow+1);
            string szCompProphInputRange = string.Format("Inp_SerialParamAxis{0}_{1}.InputRange", szCol+1, szRow+1);
            string szCompProphInputValue = string.Format("Inp_SerialParamAxis{0}_{1}.Value", szCol+1, szRow+1);
            string szCompProphFormat     = string.Format("Inp_SerialParamAxis{0}_{1}.InputFormat", szCol+1, szRow+1);
            string szCompProphEnabled    = string.Format("Inp_SerialParamAxis{0}_{1}.Enabled", szCol+1, szRow+1);

            m_ocbBrowser.ComponentProperty[szCompProphVisible] = "True";
            // Until the timer has loaded the descriptors, each cell is a disabled string field
            // showing "-".
            if ( ! m_bSerialPDReady )
            {
              m_ocbBrowser.ComponentProperty[szCompProphInputRange] = "";
              m_ocbBrowser.ComponentProperty[szCompProphFormat] = "String";
              m_ocbBrowser.ComponentProperty[szCompProphInputValue] = "-";
              m_ocbBrowser.ComponentProperty[szCompProphEnabled] = "False";
              continue;
            }


            // Once the descriptors are loaded, each cell takes whole numbers within its
            // descriptor's range.
            m_ocbBrowser.ComponentProperty[szCompProphFormat] = "Long";
            m_ocbBrowser.ComponentProperty[szCompProphInputRange] = m_SerialPDZone[AxisMapIdx,szRow].Range;
            m_ocbBrowser.ComponentProperty[szCompProphInputValue] = m_SerialPDZone[AxisMapIdx,szRow].Value.ToString();
            m_ocbBrowser.ComponentProperty[szCompProphEnabled] = "True";
          } // for (int szRow=0; szRow<m_SerialPDZone.RowSize; szRow++)
        } // if ( Machine.isSerialServo )
      } // for (int szCol=0; szCol<2; szCol++)
    }

    /// <summary>
    /// Looked up by axis name each time code is generated, so the current setting is always used.
    /// </summary>
    private void UpdateDiameterType()
    {
      m_isAxisX_DiameterType = Machine.Axis.isDiameterType("X");
      m_isAxisY_DiameterType = Machine.Axis.isDiameterType("Y");
      m_isAxisZ_DiameterType = Machine.Axis.isDiameterType("Z");
    }

    private void UpdateResultDisplay()
    {
      if (m_BallBar==null) return;

      double resolution = m_BallBar.Resolution;
      double roundness  = m_BallBar.RoundNess;
      double avg_radius = m_BallBar.AverageRadius;

      // Graph values are treated as micrometres. Metric shows resolution and roundness in um and
      // the average radius in mm; inch converts all three, so a roundness of 12.7 um shows as
      // 0.000500.
      if (m_adjustSettingSystemUnitMode == Machine.UnitMode.Mode.Metric)
      {
        avg_radius = avg_radius/1000;      // Convert um → mm
      }
      else // Machine.UnitMode.Mode.Inch
      {
        resolution = resolution/INCH_TO_UM; // Convert um → inch
        roundness = roundness/INCH_TO_UM;   // Convert um → inch
        avg_radius = avg_radius/INCH_TO_UM; // Convert um → inch
      }

      m_ocbBrowser.ComponentProperty["Lab_DbgResult1.Caption"] = resolution.ToString("F6");
      m_ocbBrowser.ComponentProperty["Lab_DbgResult2.Caption"] = roundness.ToString("F6");
      m_ocbBrowser.ComponentProperty["Lab_DbgResult3.Caption"] = avg_radius.ToString("F6");
    }

    private void UpdateInputUnitDisplay()
    {
      double defaultRadius = 100;
      double defaultFeedRate = 1000;
      double defaultFeedRateMin = 1;
      double defaultFeedRateMax = 9999;

      // Example in inch with F3 precision: the radius default 100/25.4 shows as 3.937, and the
      // range becomes 0.039~393.661.
      if (m_adjustSettingSystemUnitMode == Machine.UnitMode.Mode.Metric)
      {
        m_ocbBrowser.ComponentProperty[LAB_RADIUS_UNIT]     = "mm";
        m_ocbBrowser.ComponentProperty[LAB_FEED_RATE_UNIT]  = "mm";
        m_ocbBrowser.ComponentProperty[LAB_RESOLUTION_UNIT] = "um";
        m_ocbBrowser.ComponentProperty[LAB_ROUNDNESS_UNIT]  = "um";
        m_ocbBrowser.ComponentProperty[LAB_AVG_RADIUS_UNIT] = "mm";
      }
      else // Machine.UnitMode.Mode.Inch
      {
        m_ocbBrowser.ComponentProperty[LAB_RADIUS_UNIT]     = "inch";
        m_ocbBrowser.ComponentProperty[LAB_FEED_RATE_UNIT]  = "inch";
        m_ocbBrowser.ComponentProperty[LAB_RESOLUTION_UNIT] = "inch";
        m_ocbBrowser.ComponentProperty[LAB_ROUNDNESS_UNIT]  = "inch";
        m_ocbBrowser.ComponentProperty[LAB_AVG_RADIUS_UNIT] = "inch";

        defaultRadius/=INCH_TO_MM;
        defaultFeedRate/=INCH_TO_MM;
        defaultFeedRateMin/=INCH_TO_MM;
        defaultFeedRateMax/=INCH_TO_MM;
      }

      // Update Input Constraint
      string szInputRange = string.Format("{0:F3}~{1:F3}",defaultFeedRateMin,defaultFeedRateMax);
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar4.InputRange"] = szInputRange; // Radius
      // Overwrites whatever the operator typed; this runs from Show and on every unit change.
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar4.Value"]      = defaultRadius.ToString( m_szPrecisionDigit);
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar5.InputRange"] = szInputRange; // Feed
      m_ocbBrowser.ComponentProperty["Inp_AdjustVar5.Value"]      = defaultFeedRate.ToString( m_szPrecisionDigit);
    }

    private void EnVisibleSerialParamTitle()
    {
      m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParamTitle.Visible"] = "True";
      m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParam1.Visible"] = "True";
      m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParam2.Visible"] = "True";
      m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParam3.Visible"] = "True";
    }

    private void SetParamValueToPD(string szComponentName, string szInputValue)
    {
      // Handle On-Tab-Leave Event
      if (szComponentName.StartsWith("Inp_SysParamAxis"))  // Handle Fast Param Input on Value Changed
      {
        // Fixed offsets into names like Inp_SysParamAxis2_3: index 16 holds the column digit and
        // index 18 the row digit, giving col 1, row 2. Only single digits are read.
        int szCol = Utility.FastIntParse(szComponentName.Substring(16,1)) - 1; // axis X=0、Y=1，其他軸可以被抓，但API只會執行X、Y
        int szRow = Utility.FastIntParse(szComponentName.Substring(18,1)) - 1; // 測試輪廓的9個參數
        // Turns the screen column into the machine axis index, the same index ShowParamDescriptor
        // uses to read the zone.
        int AxisMapIdx = GetCurrentAxisID(szCol); // 測試輪廓的[X,Y]軸

        m_SysPDZone[AxisMapIdx, szRow].Value = Utility.FastIntParse(szInputValue);
      }
      else if ( m_bSerialPDReady )
      {
        // Serial edits are ignored until the descriptors are loaded.
        if(szComponentName.StartsWith("Inp_SerialParamAxis")) // Handle Serial Param Input on Value Changed
        {
          // "Inp_SerialParamAxis" is 19 characters long, so the column digit is at index 19 and
          // the row digit at index 21.
          int szCol = Utility.FastIntParse(szComponentName.Substring(19,1)) - 1;
          int szRow = Utility.FastIntParse(szComponentName.Substring(21,1)) - 1;
          int AxisMapIdx = GetCurrentAxisID(szCol);

          m_SerialPDZone[AxisMapIdx, szRow].Value = Utility.FastIntParse(szInputValue);
        }
      } // if ( m_bSerialPDReady )
    }

    private int GetCurrentAxisID(int nColNo)
    {
      // The plane is read from the selector on every call, not cached.
      string szWorkingPlane = m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.Value"];
      int returnAxisID = 0;
      // Plane 17 gives X then Y, 18 gives Z then X, and 19 gives Y then Z; any other value yields
      // ID 0 for both columns.
      switch (szWorkingPlane)
      {
        case "17":
          returnAxisID = ( nColNo == 0 ) ? Machine.Axis.GetID("X") : Machine.Axis.GetID("Y");
          break;
        case "18":
          returnAxisID = ( nColNo == 0 ) ? Machine.Axis.GetID("Z") : Machine.Axis.GetID("X");
          break;
        case "19":
          returnAxisID = ( nColNo == 0 ) ? Machine.Axis.GetID("Y") : Machine.Axis.GetID("Z");
          break;
      }
      return returnAxisID;
    }

    // End of ParamSupport

    private string GenerateFeedRateCode()
    {
      // Example: a feed of 1000 with factor 10 and F2 gives 10000.00.
      double feedRate = double.Parse(m_ocbBrowser.ComponentProperty["Inp_AdjustVar5.Value"]);
      feedRate *= m_PrecisionFactor;
      return feedRate.ToString(m_szPrecisionDigit);
    }

    private string GenerateHomePointCode(string szPlane, double Radius)
    {
      string szCompulsiveString = ""; // "HomPoint X.. Y..";
      Radius *= m_PrecisionFactor;
      // The start point lies on the plane's first axis at the radius, doubled when that axis is
      // diameter-type: plane 17, radius 50, factor 1, F3, with X diameter-type, gives "X100.000
      // Y0. Z0.".
      switch ( szPlane )
      {
        case "17": Radius = m_isAxisX_DiameterType? (2*Radius):Radius; szCompulsiveString =  string.Format("X{0} Y0. Z0.", Radius.ToString(m_szPrecisionDigit));break;
        case "18": Radius = m_isAxisZ_DiameterType? (2*Radius):Radius; szCompulsiveString =  string.Format("X0. Y0. Z{0}", Radius.ToString(m_szPrecisionDigit));break;
        case "19": Radius = m_isAxisY_DiameterType? (2*Radius):Radius; szCompulsiveString =  string.Format("X0. Y{0} Z0.", Radius.ToString(m_szPrecisionDigit));break;
      }
      return szCompulsiveString;
    }

    private string GenerateBallBarCode(string szPlane, double Radius)
    {
      string str_Radius ="";
      string szCompulsiveString = ""; // "I.. or J.. or K.."

      // The radius is scaled here but never doubled.
      Radius *= m_PrecisionFactor;
      str_Radius = Radius.ToString(m_szPrecisionDigit);

      // The arc-centre offset is minus the radius along the first axis, so seen from the start
      // point the centre lies at that axis's zero.
      switch ( szPlane )
      {
        case "17": szCompulsiveString = "I-" + str_Radius;break;//"X Y加工輪廓",半徑I
        case "18": szCompulsiveString = "K-" + str_Radius;break;//"Z X加工輪廓",半徑K
        case "19": szCompulsiveString = "J-" + str_Radius;break;//"Y Z加工輪廓",半徑J
      }
      return szCompulsiveString;
    }

    /// <summary>
    /// Keeps the circular part of the trace by counting sign changes of X or Y between neighbouring
    /// points.
    /// </summary>
    List<Point> RemoveHeadAndTail(List<Point> DataPoint)
    {
      List<Point> RemmoveHT = new List<Point>();

      int change_count = 0;
      int x=0, x_old=0;
      int y=0, y_old=0;
      // Counter: 0 until a point has both X and Y non-zero, 1 from that point on, then one more
      // for each sign change.
      int start_remove=0;

      // 圓前後有半圓為Y軸與X軸的直線,需去除
      for (int i=1;i<DataPoint.Count;i++)
      {
        x = DataPoint[i].X; y = DataPoint[i].Y;
        x_old = DataPoint[i-1].X; y_old = DataPoint[i-1].Y;

        // find first change point
        if ( (x!=0 && y!=0) && start_remove==0)
          start_remove++;

        // start remove
        if (start_remove!=0)
        {
          if ( StateChange(x,y,x_old,y_old) )
            start_remove++;

          // Points are kept while the counter is 2 to 6, that is, from the first sign change after
          // leaving the axes up to, but not including, the sixth; the change that makes it 7 ends
          // the scan.
          if (start_remove>=2)
          {
            if (start_remove>6)
              break;

            RemmoveHT.Add(new Point(x,y));
          }
        }
      }
      // Empty when there are fewer than two points or no point has both coordinates non-zero.
      return RemmoveHT;
    }

    /// <summary>
    /// x1, y1 is the current point and x2, y2 the previous one. Leaving zero counts as a change but
    /// reaching zero does not: previous 0 and current 3 gives true, while previous 3 and current 0
    /// gives false.
    /// </summary>
    bool StateChange(int x1, int y1, int x2, int y2)
    {
      // x >0,=0,<0			x changed

      if ((x1>0 && x2<=0) || (x1<0 && x2>=0))
        return true;

      if ((y1>0 && y2<=0) || (y1<0 && y2>=0))
        return true;

      return false;
    }
  }
}
