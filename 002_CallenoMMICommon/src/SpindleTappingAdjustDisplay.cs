/*
 * Runs a spindle tapping adjustment page. It picks a tapping code template from the machine
 * control type, offers the feed axes found in the current axis group, copies parameter edits into
 * the parameter zone, and builds the NC code from the page inputs. The constructor sets the page
 * path, and InitAdjustVariables then fixes the counts, chooses the template, fills the feed axis
 * list and binds schema parameters to the zone. Show and OCB_OnValueChanged rebuild the feed axis
 * list when the page is shown or the axis group changes. GenerateAdjustCode joins the program
 * inputs with plane, R-point and tapping-cycle fragments for the selected feed axis.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class SpindleTappingAdjustDisplay : SpindleAdjustDisplayBase
    {
        #region CONST
        /// <summary>
        /// These are page component names, and property paths are built by appending ".Value",
        /// ".ListItems" or ".Enabled" to them.
        /// </summary>
        private const string INPUT_FEED_AXIS_LIST = "Inp_Section3_11";
        private const string INPUT_R_POINT = "Inp_Section3_4";
        private const string INPUT_AXIS_GROUP = "Inp_Section3_9";
        private const string INPUT_VALID_SPINDLE_M_CODE = "Inp_Section3_8";
        #endregion
        #region member data
        /// <summary>
        /// This holds the selected feed axis ID. UpdateFeedAxisListItem resets it to the last axis
        /// it finds, and an edit to the feed list overwrites it.
        /// </summary>
        private int m_nCurFeedAxisID;
        private string m_szValidSpindeInputName;

        private string m_szFeedAxisListItems;
        /// <summary>
        /// The template stays empty when InitTappingTemplate matches no control type.
        /// </summary>
        private string m_szControlTypeTemplate = "";

        /// <summary>
        /// InitTappingTemplate sets at most one of these flags. With none set, GenerateTappingCode
        /// returns an empty string.
        /// </summary>
        private bool m_isMillType = false;
        private bool m_isLatheTypeA = false;
        private bool m_isLatheTypeB_C = false;
        #endregion
        #region constructor
        public SpindleTappingAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath(@"\Common\AppData\SpindleAdjust_Tapping.xml");
            InitAdjustVariables();
        }

        #endregion
        #region Override
        public override void OCB_OnValueChanged(string szComponentName)
        {
            string componentPropertyName = "";
            base.OCB_OnValueChanged(szComponentName);
            // A new axis group can hold different axes, so the list items are rebuilt, and the
            // selected ID moves to the last axis found.
            if (szComponentName.StartsWith(INPUT_AXIS_GROUP))
            {
                UpdateFeedAxisListItem();
                componentPropertyName = INPUT_FEED_AXIS_LIST + ".ListItems";
                m_ocbBrowser.ComponentProperty[componentPropertyName]
                    = m_szFeedAxisListItems;
            }
            else if (szComponentName.StartsWith(INPUT_FEED_AXIS_LIST))
            {
                componentPropertyName = INPUT_FEED_AXIS_LIST + ".Value";
                m_nCurFeedAxisID
                    = Utility.FastIntParse(m_ocbBrowser.ComponentProperty[componentPropertyName]);
            }
            else if (szComponentName.StartsWith("Inp_Section2_"))
            {
                // In a Section2 name the numeric suffix is a 1-based column, so with spindle 1,
                // "Inp_Section2_2" writes its parsed value into m_PDZone[0, 1].
                int axisIndex = m_nCurSpindleID - 1;
                int colIndex = Utility.FastIntParse(szComponentName.Substring("Inp_Section2_".Length)) - 1;
                m_PDZone[axisIndex, colIndex].Value =
                    Utility.FastIntParse(m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }

        public override bool Show()
        {
            String componentPropertyName;
            // The base display is shown first. After that the spindle M-code input's enabled
            // state, the list items, and then the selected value are written, where the value is
            // the ID that UpdateFeedAxisListItem left behind.
            base.Show();
            ProcessValidSpindle();
            UpdateFeedAxisListItem();
            componentPropertyName = INPUT_FEED_AXIS_LIST + ".ListItems";
            m_ocbBrowser.ComponentProperty[componentPropertyName]
                = m_szFeedAxisListItems;
            componentPropertyName = INPUT_FEED_AXIS_LIST + ".Value";
            m_ocbBrowser.ComponentProperty[componentPropertyName]
                = m_nCurFeedAxisID.ToString();
            // This returns true whatever base.Show returned.
            return true;
        }

        public override List<object> GetAdjustParamList()
        {
            // The only adjustment parameter passed on is the current axis group.
            List<Object> al_ParamVal = new List<object>()
            {
                m_nCurAxisGroup
            };
            return al_ParamVal;
        }

        public override bool GenerateAdjustCode()
        {
            List<string> ncCodeInputList = new List<string>();
            List<string> artificialInputList = new List<string>();
            // Obtain all input values
            for (int i = 1; i <= m_nProgInputNum; i++)
            {
                // Inputs are read in component order, so list index k holds Inp_Section3_(k+1);
                // for example, the R point sits at index 3.
                String componentPropertyName = "Inp_Section3_" + i + ".Value";
                ncCodeInputList.Add(m_ocbBrowser.ComponentProperty[componentPropertyName]);
            }

            // Convert the feed axis string
            string feedAxisName = Machine.Axis.GetName(m_nCurFeedAxisID);
            // Only the first letter is kept so that the generator switches match "X", "Y" or "Z";
            // a name such as "Z2" becomes "Z".
            if (feedAxisName.Length > 1)
            {
                feedAxisName = feedAxisName.Substring(0, 1);
            }
            // The three fragments are always added in this order: plane code, R-point line, then
            // tapping cycle.
            artificialInputList.Add(GeneratePlaneCode(feedAxisName));
            artificialInputList.Add(GenerateHomePointCode(feedAxisName));
            artificialInputList.Add(GenerateTappingCode(feedAxisName));

            m_szNcCode = RetrieveCodeFromInputLists(ncCodeInputList, artificialInputList, m_szControlTypeTemplate);

            return true;
        }
        #endregion
        #region method
        private void InitAdjustVariables()
        {
            m_CurAdjustType = AdjustEnum.EAdjustType.SpindleTapping;
            m_nAdjustResultNum = 1;
            m_nParamInputNum = 2;
            m_nProgInputNum = 11;
            m_szAxisGroupInputName = INPUT_AXIS_GROUP;
            m_szValidSpindeInputName = INPUT_VALID_SPINDLE_M_CODE;
            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_SYNCERR");
            InitTappingTemplate();
            UpdateFeedAxisListItem();
            // ConstructParamDescriptor sizes the zone from m_nParamInputNum, so that count must
            // already be set when it runs.
            ConstructParamDescriptor();
        }

        private void InitTappingTemplate()
        {
            switch (Machine.Param.ControlType)
            {
                case (int)MachineEnum.EControlType.Mill:
                    m_isMillType = true;
                    m_szControlTypeTemplate = "TappingAdjust_MILL";
                    break;
                // Lathe_TypeB and Lathe_Nd share one template and one flag.
                case (int)MachineEnum.EControlType.Lathe_TypeB:
                case (int)MachineEnum.EControlType.Lathe_Nd:
                    m_isLatheTypeB_C = true;
                    m_szControlTypeTemplate = "TappingAdjust_LATHE_Type_B_C";
                    break;
                case (int)MachineEnum.EControlType.Lathe_TypeA:
                    m_isLatheTypeA = true;
                    m_szControlTypeTemplate = "TappingAdjust_LATHE_Type_A";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Construct ParamDescriptor in Parameter Button Zone
        /// </summary>
        private void ConstructParamDescriptor()
        {
            // The zone is created with sizes 6 and m_nParamInputNum, which is 2 here.
            m_PDZone = new ParamDescriptorZone(ParamEnum.EParamType.SysParam, 6, m_nParamInputNum);
            // Get Parameter Info
            TParamSpec[] parameterSchema = Cnc.Param.GetSchema();

            // Load the info of index array for each intput
            ParamFilter pf = new ParamFilter(parameterSchema, Paths.Res.RePath("\\Common\\AdjustParam.Xml"), "Tapping Adjust", false);

            for (int i = 0; i < m_PDZone.RowSize; i++)
            {
                for (int j = 0; j < m_PDZone.ColSize; j++)
                {
                    // For row i and column j, the filter's IndexArray2D[i][j] selects a schema
                    // entry. That entry is loaded into the transposed cell m_PDZone[j, i], keyed
                    // by its parameter number as a string.
                    m_PDZone[j, i].LoadParamInfo(
                        parameterSchema[pf.IndexArray2D[i][j]].No.ToString(), parameterSchema[pf.IndexArray2D[i][j]]);
                }
            }
        }

        private void ProcessValidSpindle()
        {
            // The valid-spindle M-code input is enabled only when more than one spindle port is
            // listed.
            if (Machine.SerialServo.SpindlePortNoList.Count > 1)
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "True";
            }
            else
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "False";
            }
        }

        private List<string> GetAxisCheckList()
        {
            List<string> outputList = new List<string>();

            outputList.Add("X");
            // X and Z are always checked, and Y is added for a mill, or for a lathe whose
            // parameter 4019 equals 0; a lathe with 4019 = 1 checks only X and Z.
            bool is3rd = Machine.isMill || (Machine.isLathe && Cnc.Param[4019] == 0);
            if (is3rd)
            {
                outputList.Add("Y");
            }
            outputList.Add("Z");

            return outputList;
        }

        private void UpdateFeedAxisListItem()
        {
            List<string> checkList = GetAxisCheckList();
            List<string> labels = new List<string>();
            List<string> values = new List<string>();
            string axisName;
            int axisID;
            foreach (string name in checkList)
            {
                axisName = Machine.Axis.GetMinAxisName(name, m_nCurAxisGroup);
                // Letters with no axis in the current group return an empty name and are skipped.
                // As the loop runs in X, Y, Z order, the selection ends on Z whenever Z is found.
                if (axisName.Length > 0)
                {
                    axisID = Machine.Axis.GetID(axisName);
                    labels.Add(axisName);
                    values.Add(axisID.ToString());
                    m_nCurFeedAxisID = axisID;
                }
            }
            // Update List Items
            m_szFeedAxisListItems = ConstructListItemString(labels, values);
            // Update Enable State
            if (labels.Count > 0)
            {
                CustomApi.ChangeFenuBtnAttr("AdjustGenCode", "Enabled", "True");
            }
            else
            {
                CustomApi.ChangeFenuBtnAttr("AdjustGenCode", "Enabled", "False");
            }
        }

        private string GeneratePlaneCode(string szAxisName)
        {
            string planeCode = "";
            // The plane chosen is the one perpendicular to the feed axis, following standard
            // G-code: X selects G19 (YZ), Y selects G18 (ZX) and Z selects G17 (XY).
            switch (szAxisName)
            {
                case "X":
                    planeCode = "G19";
                    break;
                case "Y":
                    planeCode = "G18";
                    break;
                case "Z":
                    planeCode = "G17";
                    break;
                default:
                    break;
            }
            return planeCode;
        }

        private string GenerateHomePointCode(string szAxisName)
        {
            string strHomeCode = "";
            // Retrieve R Point Input
            string componentPropertyName = INPUT_R_POINT + ".Value";
            string strRPoint = m_ocbBrowser.ComponentProperty[componentPropertyName];

            // The feed axis takes the R-point text and the other two axes are zero; for example,
            // axis "Z" with R point "5." gives "X0. Y0. Z5.".
            switch (szAxisName)
            {
                case "X":
                    strHomeCode = string.Format("{0}{1} Y0. Z0.", szAxisName, strRPoint);
                    break;
                case "Y":
                    strHomeCode = string.Format("X0. {0}{1} Z0.", szAxisName, strRPoint);
                    break;
                case "Z":
                    strHomeCode = string.Format("X0. Y0. {0}{1}", szAxisName, strRPoint);
                    break;
                default:
                    break;
            }
            return strHomeCode;
        }

        private string GenerateTappingCode(string szAxisName)
        {
            bool isLatheType = m_isLatheTypeA || m_isLatheTypeB_C;
            string strTappingCode = "";
            // The mill cycle ends with the bare feed-axis letter and no value after it.
            if (m_isMillType)
            {
                switch (szAxisName)
                {
                    case "X":
                        strTappingCode = "G84 Y0. Z0. X";
                        break;
                    case "Y":
                        strTappingCode = "G84 X0. Z0. Y";
                        break;
                    case "Z":
                        strTappingCode = "G84 X0. Y0. Z";
                        break;
                    default:
                        break;
                }
            }
            else if (isLatheType)
            {
                // On a lathe, X and Y feeds use G88, while Z uses the same G84 text as a mill.
                switch (szAxisName)
                {
                    case "X":
                        strTappingCode = "G88 X";
                        break;
                    case "Y":
                        strTappingCode = "G88 Y";
                        break;
                    case "Z":
                        strTappingCode = "G84 X0. Y0. Z";
                        break;
                    default:
                        break;
                }
            }
            return strTappingCode;
        }
        #endregion
    }
}
