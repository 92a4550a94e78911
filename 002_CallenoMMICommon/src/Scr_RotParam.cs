/*
 * Shows rotary-axis parameters in an OCBrowser grid. The constructor reads Rot_Param.Xml and
 * builds a ParamDescriptorZone of axes by parameters from the Rot.Param schema. On_Init creates
 * the browser and an AxesParamDisplay using the RotParam.xml layout, and On_Show gives that zone
 * to the display. Focus and hint events from the browser go to the display. Edits are taken from
 * the input line, not from an editor inside the browser.
 */
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace Calleno.MMICommon
{
    public class Scr_RotParam : ScreenBase
    {
        private const int COLS_PerPage = 3;

        private OCBrowser m_ocbRotParam;
        private AxesParamDisplay m_RotParamDisplay;

        #region Array Property

        /// <summary>
        /// Full rotary parameter schema; the filter's index table picks entries from it by
        /// position.
        /// </summary>
        private TParamSpec[] m_ps = Rot.Param.GetSchema();
        /// <summary>
        /// Stays null if no "Rot" subject is found; On_Show passes it to the display whatever it
        /// holds.
        /// </summary>
        private ParamDescriptorZone m_ParamInfo;//需要以Zone传入
        private string m_szParamXmlPath = Paths.Res.RePath("\\Common\\Rot_Param.Xml");
        private ParamFilter m_ParamGroup;
        #endregion

        #region Constructor

        public Scr_RotParam()
        {
            CreateScreen();
            ConstructParamArray();
            InitFenuActionDic();
        }

        #endregion

        #region Screen

        /// <summary>
        /// Runs its setup only once, guarded by isLoaded. The browser takes the screen's Width and
        /// Height at this moment, and this class does not resize it later.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_ocbRotParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbRotParam);
            m_ocbRotParam.HStretch = ReLayout.HStretch;
            m_ocbRotParam.VStretch = ReLayout.VStretch;
            m_ocbRotParam.Location = new System.Drawing.Point(0, 0);
            m_ocbRotParam.Size = new System.Drawing.Size(Width, Height);

            m_ocbRotParam.BorderStyle = BorderStyle.None;
            m_ocbRotParam.OnFocusChanged +=
                new OCBrowser.BrowserEventHandler(OCB_Rot_OnFocusChanged);
            m_ocbRotParam.OnHintChanged +=
                new OCBrowser.HintChangedEventHandler(OCB_Rot_OnHintChanged);
            m_ocbRotParam.OnRequestEdit +=
                new OCBrowser.RequestEditEventHandler(OCB_Rot_OnRequestEdit);
            m_ocbRotParam.RefreshEnabled = true;

            m_RotParamDisplay = 
                new AxesParamDisplay(Paths.Res.RePath("\\Common\\AppData\\RotParam.xml"), m_ocbRotParam);
        }

        public override void On_Show()
        {
            m_RotParamDisplay.ParamInfo = m_ParamInfo;
            m_RotParamDisplay.Show();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_RotParamDisplay.Hide();
        }

        public override void SetChildFocus()
        {
            if (m_RotParamDisplay == null)
                return;

            m_RotParamDisplay.Focus();
        }
        #endregion

        #region Create paralist

        private void CreateScreen()
        {
            ScreenName = "Scr_RotParam";
            this.Text = "Scr_RotParam";
        }

        /// <summary>
        /// Scans the XML for Subject elements whose first attribute value is "Rot". A later match
        /// replaces the filter and zone built for an earlier one.
        /// </summary>
        private void ConstructParamArray()
        {
            XmlTextReader reder = new XmlTextReader(Utility.StreamReader(m_szParamXmlPath, "YOUR_RESOURCE_KEY"));
            while (reder.Read())
            {
                if ((reder.NodeType == XmlNodeType.Element) &&
                    reder.Name == "Subject")
                {
                    reder.MoveToNextAttribute();
                    if (reder.Value == "Rot")
                    {
                        m_ParamGroup = new ParamFilter(m_ps, m_szParamXmlPath, reder.Value, false);

                        //宣告paramArray[axis,param]然後放到ParamDescriptorZone中,然後Zone中一個param要用zone(i,j)的方式來選取
                        ParamDescriptorZone temp = new ParamDescriptorZone(ParamEnum.EParamType.RotParam,
                                                                            Rot.NumOfRotAxis,
                                                                            m_ParamGroup.Paramsize);
                        for (int i = 0; i < Rot.NumOfRotAxis; i++)
                        {
                            for (int j = 0; j < m_ParamGroup.Paramsize; j++)
                            {
                                // The index table is read as [parameter][axis], while the zone is
                                // [axis, parameter]. For example, zone cell (1, 0) takes
                                // m_ps[IndexArray2D[0][1]].
                                string no = m_ps[m_ParamGroup.IndexArray2D[j][i]].No.ToString();
                                object Observer = m_ps[m_ParamGroup.IndexArray2D[j][i]];
                                temp[i, j].LoadParamInfo(no, Observer);
                            }
                            // Title keys count from 1, so axis index 0 looks up
                            // "Browser::RotParam::AxisTitle::1".
                            temp.SetColumnTitle(i, ResMap.Lookup("Browser::RotParam::AxisTitle::" + (i + 1).ToString()));
                        }
                        m_ParamInfo = temp;
                    }
                }
            }
        }

        #endregion

        #region Position
        #endregion

        #region Fenu Action
        private void InitFenuActionDic()
        {
            AddAction("DoShowRotParam", new DoActionHandler(DoShowRotParam));
        }

        #region Do processing func

        private void DoShowRotParam(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }

        #endregion
        #endregion        

        private void OCB_Rot_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_RotParamDisplay == null)
                return;

            m_RotParamDisplay.OnFocusChanged(e);
        }

        /// <summary>
        /// The hint text comes from the display, not from the event arguments.
        /// </summary>
        private void OCB_Rot_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_RotParamDisplay == null)
                return;

            RaisePutHint(this, new HintEventArgs(m_RotParamDisplay.OnHintChanged()));
        }

        /// <summary>
        /// Reads the value from the input line. Empty input ends the request without a change.
        /// Otherwise the value goes into the field and then to SetCurrentParam. Every path after
        /// the null check marks the request handled.
        /// </summary>
        private void OCB_Rot_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_RotParamDisplay == null)
                return;

            RaiseReadInputLine(this, this);

            if (InputLineValue.Length == 0)
            {
                e.bHandled = true;
                return;
            }

            m_ocbRotParam.ComponentProperty[e.ComponentName + ".Value"] = InputLineValue;
            m_RotParamDisplay.SetCurrentParam(m_ocbRotParam.ComponentProperty[e.ComponentName + ".Value"]);

            e.bHandled = true;
        }
    }
}
