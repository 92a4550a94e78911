/*
 * Shows and edits the parameters of the serially linked PLC axes in a browser grid. The
 * constructor builds a ParamDescriptorZone from the parameter schema, keeping only the SPLCA
 * subject's entries, with one column per axis; On_Init creates the browser and an AxesParamDisplay
 * around it, and On_Show hands the zone to that display. Browser focus, hint and edit events are
 * passed through to the display, which takes the edited value.
 */
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Parameters of the serially linked PLC axes: one column per axis, the parameters of the
    /// "SPLCA" subject of SPLCA_Param.Xml as rows, edited through the input line and written to the
    /// axis at once (SerialPLCAxis.Param[axis, no]).
    /// </summary>
    public class Scr_SerialPLCAxisParam : ScreenBase
    {
        private OCBrowser m_ocbSPLCAParam;
        private AxesParamDisplay m_SPLCAParamDisplay;

        /// <summary>
        /// Field initialisers run before the constructor body, so m_ps and m_szParamXmlPath are
        /// ready when ConstructParamArray uses them.
        /// </summary>
        private TParamSpec[] m_ps = SerialPLCAxis.Param.GetSchema();
        private ParamDescriptorZone m_ParamInfo;
        private string m_szParamXmlPath = Paths.Res.RePath("\\Common\\SPLCA_Param.Xml");

        public Scr_SerialPLCAxisParam()
        {
            ScreenName = "Scr_SerialPLCAxisParam";
            Text = "Scr_SerialPLCAxisParam";
            // The zone is built once here, so the axis count is the one SerialPLCAxis reports at
            // construction.
            ConstructParamArray();
            InitFenuActionDic();
        }

        #region Screen
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_ocbSPLCAParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSPLCAParam);
            m_ocbSPLCAParam.HStretch = ReLayout.HStretch;
            m_ocbSPLCAParam.VStretch = ReLayout.VStretch;
            m_ocbSPLCAParam.Location = new System.Drawing.Point(0, 0);
            m_ocbSPLCAParam.Size = new System.Drawing.Size(Width, Height);
            m_ocbSPLCAParam.BorderStyle = BorderStyle.None;
            m_ocbSPLCAParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_SPLCA_OnFocusChanged);
            m_ocbSPLCAParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_SPLCA_OnHintChanged);
            m_ocbSPLCAParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_SPLCA_OnRequestEdit);
            m_ocbSPLCAParam.RefreshEnabled = true;

            // The display takes its layout from SerialPLCAxisParam.xml and draws into
            // m_ocbSPLCAParam.
            m_SPLCAParamDisplay = new AxesParamDisplay(Paths.Res.RePath("\\Common\\AppData\\SerialPLCAxisParam.xml"), m_ocbSPLCAParam);
        }

        public override void On_Show()
        {
            // The zone is handed over on every show, before the display is drawn.
            m_SPLCAParamDisplay.ParamInfo = m_ParamInfo;
            m_SPLCAParamDisplay.Show();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_SPLCAParamDisplay.Hide();
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_SPLCAParamDisplay != null)
                m_SPLCAParamDisplay.OnKeyDown(e);
        }

        public override void SetChildFocus()
        {
            if (m_SPLCAParamDisplay == null)
                return;
            m_SPLCAParamDisplay.Focus();
        }
        #endregion

        /// <summary>
        /// One column per axis (1..NumOfAxis), one row per parameter of the SPLCA subject.
        /// </summary>
        private void ConstructParamArray()
        {
            // IndexArray[j] is the schema index of row j; Paramsize is the row count.
            ParamFilter ParamGroup = new ParamFilter(m_ps, m_szParamXmlPath, "SPLCA", true);
            int nNumOfAxis = SerialPLCAxis.NumOfAxis;
            ParamDescriptorZone Zone = new ParamDescriptorZone(ParamEnum.EParamType.SPLCAParam, nNumOfAxis, ParamGroup.Paramsize);
            for (int i = 0; i < nNumOfAxis; i++)
            {
                for (int j = 0; j < ParamGroup.Paramsize; j++)
                {
                    TParamSpec Spec = m_ps[ParamGroup.IndexArray[j]];
                    // Parameters are loaded with the 1-based axis number, i + 1.
                    Zone[i, j].LoadParamInfo(Spec.No.ToString(), Spec, i + 1);
                }
                // For i = 2 the title is the "No" resource, "3", then the "Axis" resource.
                Zone.SetColumnTitle(i, ResMap.Lookup("Browser::SPLCAParam::AxisTitle::No") + (i + 1).ToString() + ResMap.Lookup("Browser::SPLCAParam::AxisTitle::Axis"));
            }
            m_ParamInfo = Zone;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowSPLCAParam", new DoActionHandler(DoShowSPLCAParam));
        }

        private void DoShowSPLCAParam(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void OCB_SPLCA_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_SPLCAParamDisplay == null)
                return;
            m_SPLCAParamDisplay.OnFocusChanged(e);
        }

        private void OCB_SPLCA_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_SPLCAParamDisplay == null)
                return;
            RaisePutHint(this, new HintEventArgs(m_SPLCAParamDisplay.OnHintChanged()));
        }

        /// <summary>
        /// The value comes from the input line; an empty line writes nothing.
        /// </summary>
        private void OCB_SPLCA_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Before On_Init the display is null; the event then returns with bHandled left unset.
            if (m_SPLCAParamDisplay == null)
                return;

            RaiseReadInputLine(this, this);
            if (InputLineValue.Length != 0)
            {
                // The text is put into the component first and read back from it for
                // SetCurrentParam, so the display gets the value as the component holds it.
                m_ocbSPLCAParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
                m_SPLCAParamDisplay.SetCurrentParam(m_ocbSPLCAParam.ComponentProperty[e.ComponentName + ".Value"]);
            }
            // Set also when the line was empty, so the browser is told the edit was dealt with.
            e.bHandled = true;
        }
    }
}
