/*
 * Spindle acceleration/deceleration adjust page built on SpindleAdjustDisplayBase. The constructor
 * selects this page's layout and sets the input counts. It then fills a parameter grid from the
 * system-parameter schema, filtered by the "AccDec Adjust" section. Edits to the Section2 inputs
 * are written back into that grid for the current spindle. GenerateAdjustCode gathers the five
 * program inputs into NC code and records the target feed rate that GetAdjustParamList reports.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.AdjustEnum;
using Calleno.MMICommon.ParamEnum;

namespace Calleno.MMICommon
{
    public class SpindleAccDecAdjustDisplay : SpindleAdjustDisplayBase
    {
        /// <summary>
        /// Set only in GenerateAdjustCode, so GetAdjustParamList reports 0 until code has been
        /// generated.
        /// </summary>
        private int m_nTargetFeedRate = 0;

        /// <summary>
        /// The base constructor runs first and resets m_PDZone and the axis-group name; this body
        /// then sets them for this page.
        /// </summary>
        public SpindleAccDecAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath(@"\Common\AppData\SpindleAdjust_AccDeceleration.xml");
            InitAdjustVariables();
            ConstructParamDescriptor();
        }

        /// <summary>
        /// The base call handles the spindle selector and axis group first. The 13-character prefix
        /// "Inp_Section2_" is cut off to get the one-based input number. For example,
        /// "Inp_Section2_3" with spindle 2 stores into m_PDZone[1, 2], the same cell
        /// ShowParamDescriptor reads.
        /// </summary>
        public override void OCB_OnValueChanged(string szComponentName)
        {
            base.OCB_OnValueChanged(szComponentName);
            if (szComponentName.StartsWith("Inp_Section2_"))
            {
                int nIndex = m_nCurSpindleID - 1;
                int nIndex2 = Utility.FastIntParse(szComponentName.Substring(13)) - 1;
                m_PDZone[nIndex, nIndex2].Value = Utility.FastIntParse(m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }

        public override List<object> GetAdjustParamList()
        {
            List<object> szParamList = new List<object>();
            szParamList.Add(m_nCurSpindleID);
            szParamList.Add(m_nTargetFeedRate);         // m_nTargetFeedRate
            return szParamList;
        }
        /// <summary>
        /// Inp_Section3_2 supplies the target feed rate. Inp_Section3_1 through Inp_Section3_5 are
        /// collected in order as outputs, while the input list stays empty. The method always
        /// returns true.
        /// </summary>
        public override bool GenerateAdjustCode()
        {
            m_nTargetFeedRate = Utility.FastIntParse(m_ocbBrowser.ComponentProperty["Inp_Section3_2.Value"]);
            List<string> szOutPutList = new List<string>();
            List<string> szInputList = new List<string>();
            for (int i = 1; i <= m_nProgInputNum; i++)
            {
                string szCompName = string.Format("Inp_Section3_{0}.Value", i);
                szOutPutList.Add(m_ocbBrowser.ComponentProperty[szCompName]);
            }
            m_szNcCode = RetrieveCodeFromInputLists(szOutPutList, szInputList, "AccDecelerationAdjust");
            return true;

        }
        /// <summary>
        /// Sets 3 result labels, 4 parameter inputs and 5 program inputs; the fifth program input
        /// doubles as the axis-group selector.
        /// </summary>
        private void InitAdjustVariables()
        {
            m_CurAdjustType = EAdjustType.SpindleAccDeceleration;
            m_nAdjustResultNum = 3;
            m_nParamInputNum = 4;
            m_nProgInputNum = 5;
            m_szAxisGroupInputName = "Inp_Section3_5";
            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_VELOCITY");
            m_nTargetFeedRate = 0;
        }
        /// <summary>
        /// Each cell is loaded with the schema entry that the filter's IndexArray2D selects for its
        /// position, keyed by that entry's parameter number as a string.
        /// </summary>
        private void ConstructParamDescriptor()
        {
            m_PDZone = new ParamDescriptorZone(EParamType.SysParam, 6, m_nParamInputNum);
            TParamSpec[] tTempParamSpecAry = Cnc.Param.GetSchema();
            ParamFilter tFilterParamSpec =
                    new ParamFilter(tTempParamSpecAry, Paths.Res.RePath(@"\Common\AdjustParam.Xml"), "AccDec Adjust", false);
            for (int i = 0; i < m_PDZone.RowSize; i++)
            {
                for (int j = 0; j < m_PDZone.ColSize; j++)
                {
                    m_PDZone[j, i].LoadParamInfo(
                        tTempParamSpecAry[tFilterParamSpec.IndexArray2D[i][j]].No.ToString(),
                        tTempParamSpecAry[tFilterParamSpec.IndexArray2D[i][j]]);
                }
            }
        }
    }
}
