/*
 * Shared base for spindle adjust pages. It binds the spindle selector Inp_Section3_1, the
 * parameter inputs Inp_Section2_N and an optional axis-group input to browser components. It also
 * adds a list box and a result graph to the browser. Parameter inputs show row m_nCurSpindleID - 1
 * of m_PDZone, which a derived class must build before Show runs, since this class sets it to
 * null. ExecuteAdjustment and ExitAdjust clear earlier curves and result labels, and
 * ShowAdjustResult draws new ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.AdjustEnum;

namespace Calleno.MMICommon
{
    public abstract class SpindleAdjustDisplayBase : AdjustDisplayBase
    {
        /// <summary>
        /// One-based spindle id; starts at 1 and is replaced by the first listed spindle when any
        /// exist.
        /// </summary>
        protected int m_nCurSpindleID;
        protected string m_szSpindleListItems;
        protected ParamDescriptorZone m_PDZone;
        protected string m_szAxisGroupInputName;
        protected OCGraph m_ocgGraph;
        protected string m_szXLabel;
        protected string m_szYLabel;
		/// <summary>
		/// ShowAdjustResult picks each curve's color by channel index, so channel 0 is red and
		/// channel 1 blue.
		/// </summary>
		protected System.Drawing.Color[] m_LineColor = new Color[] { Color.Red, Color.Blue };

		public SpindleAdjustDisplayBase(OCBrowser OCB)
            : base(OCB)
        {
            InitAdjustVariables();
        }

        public int CurSpindleID
        {
            get { return m_nCurSpindleID; }
        }

        /// <summary>
        /// Fills the selector and parameter inputs, then brings the list box and graph in front of
        /// the page's components.
        /// </summary>
        public override bool Show()
        {
            base.Show();
            m_ocbBrowser.ComponentProperty["Inp_Section3_1.ListItems"] = m_szSpindleListItems;
            m_ocbBrowser.ComponentProperty["Inp_Section3_1.Value"] = m_nCurSpindleID.ToString();
            ShowParamDescriptor();
            ProcessAxisGroup();
            m_ListBox.BringToFront();
            m_ocgGraph.BringToFront();
            return true;
        }

        /// <summary>
        /// Choosing another spindle reloads the parameter inputs from that spindle's row of
        /// m_PDZone.
        /// </summary>
        public override void OCB_OnValueChanged(string szComponentName)
        {
            if (szComponentName.StartsWith("Inp_Section3_1"))
            {
                string szTemp = m_ocbBrowser.ComponentProperty["Inp_Section3_1.Value"];
                m_nCurSpindleID = Utility.FastIntParse(szTemp);
                ShowParamDescriptor();
            }
            else if (szComponentName.StartsWith(m_szAxisGroupInputName))
            {
                string szPoint = m_szAxisGroupInputName + ".Value";
                string szDefValue = m_ocbBrowser.ComponentProperty[szPoint];
                m_nCurAxisGroup = Utility.FastIntParse(szDefValue);
            }
        }

        /// <summary>
        /// Clears the old graph and result captions before the base adjustment runs.
        /// </summary>
        public override bool ExecuteAdjustment()
        {
            ClearAdjustResult();
            return base.ExecuteAdjustment();
        }

        public override abstract List<object> GetAdjustParamList();
        public override abstract bool GenerateAdjustCode();
        /// <summary>
        /// Drops curves, captions, list contents and the generated NC code, and hides both added
        /// controls before the base exit.
        /// </summary>
        public override void ExitAdjust()
        {
            ClearAdjustResult();
            m_ListBox.Visible = false;
            m_ListBox.SendToBack();
            m_ListBox.Items.Clear();
            m_ocgGraph.Visible = false;
            m_ocgGraph.SendToBack();
            m_szNcCode = "";
            base.ExitAdjust();
        }

        /// <summary>
        /// Adds one curve per channel, with width 1 and the channel title. Each returned parameter
        /// string is shown on a label numbered from 1; three strings fill Lab_Debug_1 to
        /// Lab_Debug_3 and make them visible.
        /// </summary>
        protected override void ShowAdjustResult(ResultData result)
        {
            m_ocgGraph.Visible = true;
            m_ocgGraph.BringToFront();
            for (int i = 0; i < result.tChannelList.Count; i++)
            {
                OCCurve tNewCurve = new OCCurve(m_LineColor[i], result.tChannelList[i].szTitle, 1f);
                tNewCurve.DataPoints = result.tChannelList[i].tPointList;
                m_ocgGraph.AddCurve(tNewCurve);
            }
            m_ocgGraph.XLabel = m_szXLabel;
            m_ocgGraph.YLabel = m_szYLabel;
            m_ocgGraph.Draw();
            for (int i = 0; i < result.szParamList.Count; i++)
            {
                m_ocbBrowser.ComponentProperty[string.Format("Lab_Debug_{0}.Caption", i + 1)] = result.szParamList[i];
                m_ocbBrowser.ComponentProperty[string.Format("Lab_Debug_{0}.Visible", i + 1)] = "True";
            }
        }

        /// <summary>
        /// Builds one entry per spindle: id 1 gets tag "S1" followed by the localized spindle word,
        /// with value "1". With no spindles it returns "" and leaves m_nCurSpindleID unchanged.
        /// Because this is virtual and called from the constructor, an override runs before the
        /// derived constructor body.
        /// </summary>
        protected virtual string ConstructSpindleListItems()
        {
            List<int> nSpindleIdList = Machine.SerialServo.SpindleIdList;
            List<int> nSpindlePortList = Machine.SerialServo.SpindlePortNoList;
            List<string> szTagList = new List<string>();
            List<string> szValueList = new List<string>();
            for (int i = 0; i < nSpindleIdList.Count; i++)
            {
                szTagList.Add(string.Format("S{0}{1}", nSpindleIdList[i], ResMap.Lookup("MMI::SerialServo::Spindle")));
                szValueList.Add(nSpindleIdList[i].ToString());
            }

            if (szValueList.Count < 1)
                return "";

            m_nCurSpindleID = Utility.FastIntParse(szValueList[0]);
            return ConstructListItemString(szTagList, szValueList);
        }

        /// <summary>
        /// Enables each parameter input as a Long field and loads its range and value from the
        /// current spindle's row; spindle 2, input 1 reads m_PDZone[1, 0].
        /// </summary>
        protected virtual void ShowParamDescriptor()
        {
            for (int i = 0; i < m_nParamInputNum; i++)
            {
                string szCompName = string.Format("Inp_Section2_{0}.Value", i + 1);
                string szCompRange = string.Format("Inp_Section2_{0}.InputRange", i + 1);
                string szCompFormat = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                string szCompShow = string.Format("Inp_Section2_{0}.Enabled", i + 1);
                m_ocbBrowser.ComponentProperty[szCompShow] = "True";
                m_ocbBrowser.ComponentProperty[szCompFormat] = "Long";
                m_ocbBrowser.ComponentProperty[szCompRange] = m_PDZone[m_nCurSpindleID - 1, i].Range;
                m_ocbBrowser.ComponentProperty[szCompName] = m_PDZone[m_nCurSpindleID - 1, i].Value.ToString();
            }
        }

        /// <summary>
        /// Enables the axis-group input only when axis groups are turned on, and then takes its
        /// current value as the active group.
        /// </summary>
        protected virtual void ProcessAxisGroup()
        {
            string enableStr = m_szAxisGroupInputName + ".Enabled";
            string pointStr = m_szAxisGroupInputName + ".Value";
            if (Machine.Param.isEnableAxesGroup())
            {
                m_ocbBrowser.ComponentProperty[enableStr] = "True";
                string szDefValue = m_ocbBrowser.ComponentProperty[pointStr];
                m_nCurAxisGroup = Utility.FastIntParse(szDefValue);
            }
            else
            {
                m_ocbBrowser.ComponentProperty[enableStr] = "False";
            }
        }

        /// <summary>
        /// m_nCurSpindleID is set to 1 before the list is built so that the list can replace it
        /// with the first spindle id. Sizes and positions go through Tools.ReLayout: a 260×250 list
        /// box at (540, 0) and a 540×220 graph at (0, 250).
        /// </summary>
        private void InitAdjustVariables()
        {
            m_nCurSpindleID = 1;
            m_szAxisGroupInputName = "";
            m_szXLabel = "X";
            m_szYLabel = "Y";
            m_szSpindleListItems = ConstructSpindleListItems();
            m_PDZone = null;
            m_ListBox = new ListBox();
            m_ListBox.Size = Tools.ReLayout.Size(260, 250);
            m_ListBox.Location = Tools.ReLayout.Point(540, 0);
            m_ListBox.ForeColor = System.Drawing.Color.FromArgb(51,204,102);
            m_ListBox.BackColor = System.Drawing.Color.Black;
            m_ListBox.Font = new System.Drawing.Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_ocbBrowser.Controls.Add(m_ListBox);
			m_ocgGraph = new OCGraph(540, 220);
			m_ocgGraph.Size = Tools.ReLayout.Size(540, 220);
            m_ocgGraph.Location = Tools.ReLayout.Point(0, 250);
			m_ocgGraph.GraphBackColor = Color.Black;
            m_ocgGraph.GridLineColor = Color.White;
            m_ocbBrowser.Controls.Add(m_ocgGraph);
        }

        /// <summary>
        /// Empties the captions of the first m_nAdjustResultNum debug labels; their visibility is
        /// left as it was.
        /// </summary>
        private void ClearAdjustResult()
        {
            m_ocgGraph.Clear();
            for (int i = 0; i < m_nAdjustResultNum; i++)
            {
                string szControName = string.Format("Lab_Debug_{0}.Caption", i + 1);
                m_ocbBrowser.ComponentProperty[szControName] = "";
            }
        }
    }
}
