/*
 * Drives the positioning adjustment page through a one-second timer that waits for the serial
 * servo link. Once the link is up, the timer builds two parallel lists of spindle IDs and port
 * numbers, plus the spindle selection items. Once servo data is ready under the
 * GUN2_FULL_CLOSED_LOOP protocol, the timer stops and loads the drive parameter descriptors into
 * m_PDZone, which sets m_bPDFinished. Until that flag is set, the Section2 fields show disabled
 * placeholders and edits to them are ignored; after it is set, edits are stored in m_PDZone at the
 * current spindle's row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Operator screen for positioning adjustment on the serial spindles whose drive vendor is
    /// Calleno. Other spindles are never listed. Four drive parameters per listed spindle are shown
    /// and edited through the Inp_Section2_ fields.
    /// </summary>
    public class SpindlePositioningAdjustDisplay : SpindleAdjustDisplayBase
    {
        /// <summary>
        /// Polls once per second from construction; only the GUN2_FULL_CLOSED_LOOP branch of its
        /// tick disables it.
        /// </summary>
        System.Windows.Forms.Timer m_tmrLoadSerialParameters;

        /// <summary>
        /// Parallel to m_nCallenoSpindlePortNoList: entry i of both lists describes the same
        /// spindle, and i is also that spindle's row in m_PDZone.
        /// </summary>
        List<int> m_nCallenoSpindleIDList;
        List<int> m_nCallenoSpindlePortNoList;
        /// <summary>
        /// Set after the first tick on which the link is connected, so the lists are built only
        /// once.
        /// </summary>
        bool m_bCallenoSpindleListCompleted;
        /// <summary>
        /// True only after ConstructParamDescriptor has filled m_PDZone; this flag gates every read
        /// and write of it here.
        /// </summary>
        bool m_bPDFinished;
        
        public int CallenoSpindleCount
        {
            get
            {
                // Returns zero before the lists are built.
                if (m_nCallenoSpindlePortNoList == null)
                    return 0;
                return m_nCallenoSpindlePortNoList.Count;
            }
        }

        public SpindlePositioningAdjustDisplay(Calleno.OpenCNC.Forms.OCBrowser OCB)
            : base(OCB)
        {
            this.m_szPageName =
                Paths.Res.RePath("\\Common\\AppData\\SpindleAdjust_Positioning.xml");
            // Starts the load timer, so spindle detection begins as soon as the object exists.
            InitAdjustVariables();
        }

        public override void OCB_OnValueChanged(string szComponentName)
        {
            base.OCB_OnValueChanged(szComponentName);
            // Edits that arrive before the descriptors exist go to the base class only.
            if (!m_bPDFinished)
                return;

            if (szComponentName.StartsWith("Inp_Section2_") == true)
            {
                // The current spindle ID is 1-based. Spindle 1 reads AxisSpindle[0] to get a
                // 1-based axis, and that axis minus one indexes AxisCorrespond to get the port
                // number.
                int nCorrectAxis =
                    Machine.Param.AxisSpindle[this.m_nCurSpindleID - 1];

                int nCallenoPortNo =
                    Machine.Param.AxisCorrespond[nCorrectAxis - 1];

                // The row index defaults to 0 when the port is not in the list; if a port appears
                // twice, the last match wins.
                int nCallenoListIndex = 0;

                for (int i = 0; i < m_nCallenoSpindlePortNoList.Count; i++)
                {
                    if (nCallenoPortNo == m_nCallenoSpindlePortNoList[i])
                        nCallenoListIndex = i;
                }

                int nIndex;
                // "Inp_Section2_" is 13 characters long, so "Inp_Section2_3" yields "3" and column
                // index 2.
                nIndex = Utility.FastIntParse(szComponentName.Substring(13)) - 1;                
                // The typed value is parsed as an integer and stored in the descriptor cell;
                // nothing is written to the drive here.
                m_PDZone[nCallenoListIndex, nIndex].Value = 
                    Utility.FastIntParse(
                    m_ocbBrowser.ComponentProperty[szComponentName+".Value"]);
            }
        }

        public override List<object> GetAdjustParamList()
        {
            List<object> paramList =
                new List<object>();

            // Only the current spindle ID is passed on.
            paramList.Add(m_nCurSpindleID);
            
            return paramList;
        }

        public override bool GenerateAdjustCode()
        {
            List<string> szaParamInput = new List<string>();
            List<string> szaAxisList = new List<string>();

            // Collects Inp_Section3_1 through Inp_Section3_6 in order (m_nProgInputNum is 6); the
            // axis list stays empty.
            for (int i=1 ; i<=m_nProgInputNum ; i++)
            {
                string szComponentName = string.Format(
                                "Inp_Section3_{0}.Value", i);

                szaParamInput.Add(m_ocbBrowser.ComponentProperty[szComponentName]);
            }
            m_szNcCode = RetrieveCodeFromInputLists(szaParamInput, szaAxisList,
                                                    "PositioningAdjust");
            // Always reports success and leaves the code text in m_szNcCode.
            return true;
        }

        public bool SetSpindlePosition()
        {
            // Uses the same spindle-to-port mapping as OCB_OnValueChanged.
            int nCorrectAxis =
                    Machine.Param.AxisSpindle[this.m_nCurSpindleID - 1];

            int nCallenoPortNo =
                    Machine.Param.AxisCorrespond[nCorrectAxis - 1];

            int nPos = 0;
            
            // Reads a value at drive address 0x2472 and writes it to address 0x226C, both with
            // size argument 4. If either call fails, the method returns false before anything else
            // is written.
            if (!Machine.SerialServo.ReadData(nCallenoPortNo, 0x2472, 4, ref nPos))
                return false;
            if (!Machine.SerialServo.WriteData(nCallenoPortNo, 0x226C, 4, nPos))
                return false;
            // Then writes 1 to S_POSITIONING_CHANGE; the result of this write does not affect the
            // return value.
            Machine.SerialServo.WriteData(nCallenoPortNo, (int)SerialParamEnum.CALLENO_DRV_PARAM.S_POSITIONING_CHANGE, 4, 0x0001);
            return true;
        }

        public override void ExitAdjust()
        {
            int nCorrectAxis =
                    Machine.Param.AxisSpindle[this.m_nCurSpindleID - 1];

            int nCallenoPortNo =
                    Machine.Param.AxisCorrespond[nCorrectAxis - 1];

            // Writes the same positioning change flag as SetSpindlePosition, before the base exit
            // logic runs.
            Machine.SerialServo.WriteData(nCallenoPortNo, (int)SerialParamEnum.CALLENO_DRV_PARAM.S_POSITIONING_CHANGE, 4, 0x0001);
            base.ExitAdjust();
        }

        #region Sub Functions

        protected override string ConstructSpindleListItems()
        {
            // Returns an empty string before ConstructCallenoSpindleInfo has run.
            if (m_nCallenoSpindleIDList == null ||
                m_nCallenoSpindlePortNoList == null)
            {
                return "";
            }

            List<string> szaListItems = new List<string>();
            List<string> szaListItemValues = new List<string>();

            for (int i = 0; i < m_nCallenoSpindleIDList.Count; i++)
            {
                // Each item is labelled "S", then the spindle ID, then the localized spindle word,
                // for example "S2" followed by that word. The bare ID "2" is the item's value.
                szaListItems.Add(string.Format("S{0}{1}",
                    m_nCallenoSpindleIDList[i],
                    Calleno.OpenCNC.ResMap.Lookup("MMI::SerialServo::Spindle")));
                szaListItemValues.Add(m_nCallenoSpindleIDList[i].ToString());
            }

            // With no Calleno spindle, this returns an empty string and leaves m_nCurSpindleID
            // unchanged.
            if (szaListItemValues.Count < 1)
                return "";

            // Selects the first listed spindle as current each time the items are rebuilt.
            m_nCurSpindleID = Utility.FastIntParse(szaListItemValues[0]);

            return ConstructListItemString(szaListItems, szaListItemValues);
        }

        protected override void ShowParamDescriptor()
        {
            // Before the descriptors exist, every Section2 field is disabled, set to String format
            // and shows "-".
            if (!m_bPDFinished)
            {
                for (int i = 0; i < this.m_nParamInputNum; i++)
                {
                    string szProgInputText = string.Format("Inp_Section2_{0}.Value", i + 1);
                    string szProgInputFormat = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                    string szProgInputEnable = string.Format("Inp_Section2_{0}.Enabled", i + 1);

                    m_ocbBrowser.ComponentProperty[szProgInputFormat] = "String";
                    m_ocbBrowser.ComponentProperty[szProgInputText] = "-";
                    m_ocbBrowser.ComponentProperty[szProgInputEnable] = "False";
                }
                return;
            }

            int nCorrectAxis =
                Machine.Param.AxisSpindle[this.m_nCurSpindleID - 1];

            int nCallenoPortNo =
                Machine.Param.AxisCorrespond[nCorrectAxis - 1];

            // Uses the same port lookup as OCB_OnValueChanged, with row 0 as the fallback.
            int nCallenoListIndex = 0;

            for (int i = 0; i < m_nCallenoSpindlePortNoList.Count; i++)
            {
                if (nCallenoPortNo == m_nCallenoSpindlePortNoList[i])
                    nCallenoListIndex = i;
            }

            for (int i = 0; i < this.m_nParamInputNum; i++)
            {
                string szProgInputText = string.Format("Inp_Section2_{0}.Value", i + 1);
                string szProgInputRange = string.Format("Inp_Section2_{0}.InputRange", i + 1);
                string szProgInputFormat = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                string szProgInputEnable = string.Format("Inp_Section2_{0}.Enabled", i + 1);

                // Each field is enabled as a Long input, with its range and value taken from the
                // current spindle's descriptor row.
                m_ocbBrowser.ComponentProperty[szProgInputEnable] = "True";
                m_ocbBrowser.ComponentProperty[szProgInputFormat] = "Long";
                m_ocbBrowser.ComponentProperty[szProgInputRange] = m_PDZone[nCallenoListIndex, i].Range;
                m_ocbBrowser.ComponentProperty[szProgInputText] = m_PDZone[nCallenoListIndex, i].Value.ToString();
            }
        }

        private void InitAdjustVariables()
        {
            m_CurAdjustType = AdjustEnum.EAdjustType.SpindlePositioning;
            
            // Sets four descriptor fields per spindle and six program inputs, and names
            // Inp_Section3_5 as the axis group input.
            this.m_nAdjustResultNum             = 1;
            this.m_nParamInputNum               = 4;
            this.m_nProgInputNum                = 6;
            this.m_szAxisGroupInputName         = "Inp_Section3_5";
            this.m_szXLabel                     = Calleno.OpenCNC.ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            this.m_szYLabel                     = Calleno.OpenCNC.ResMap.Lookup("MMI::AdjustApplication::Y_VELOCITY");
            m_bCallenoSpindleListCompleted       = false;
            m_bPDFinished                       = false;

            // The interval is 1000 ms, and the timer is enabled immediately.
            m_tmrLoadSerialParameters               = new Timer();
            m_tmrLoadSerialParameters.Interval      = 1000;
            m_tmrLoadSerialParameters.Tick          += new EventHandler(m_tmr_LoadSerialParameters_Tick);
            m_tmrLoadSerialParameters.Enabled       = true;
        }

        private void m_tmr_LoadSerialParameters_Tick(object sender, EventArgs e)
        {
            // Builds the spindle lists on the first tick on which the link is connected; the list
            // items depend on those lists, so they are built right after.
            if (Machine.SerialServo.isConnect && !m_bCallenoSpindleListCompleted)
            {
                ConstructCallenoSpindleInfo();
                m_bCallenoSpindleListCompleted = true;
                m_szSpindleListItems = ConstructSpindleListItems();
            }

            // Until servo data is ready, each tick ends here and the timer keeps running.
            if (!Machine.SerialServo.isServoDataReady)
                return;

            // Under any other protocol, the timer keeps running and the descriptors are never
            // built.
            if (Machine.SerialServo.Protocol
                == SerialServoEnum.EProtocol.GUN2_FULL_CLOSED_LOOP) 
            {
                // Stops the timer before building, so the descriptors are built only once.
                m_tmrLoadSerialParameters.Enabled = false;

                // With no Calleno spindle the timer still stops, m_bPDFinished stays false and the
                // placeholders remain.
                if (m_nCallenoSpindleIDList.Count == 0)
                    return;

                ConstructParamDescriptor();
            }
        }

        private void ConstructCallenoSpindleInfo()
        {
            // Both lists are recreated, so a repeated call replaces their contents rather than
            // appending to them.
            m_nCallenoSpindleIDList = new List<int>();
            m_nCallenoSpindlePortNoList = new List<int>();
            
            for (int i = 0; i < Machine.SerialServo.SpindlePortNoList.Count; i++)
            {
                int nPortNo = Machine.SerialServo.SpindlePortNoList[i];
                // The vendor is looked up by port number, while the spindle ID and port come from
                // position i of the servo lists.
                SerialServoEnum.Vendor vendor = Machine.SerialServo.VendorIdByPortList[nPortNo];
                if (vendor == SerialServoEnum.Vendor.Calleno)
                {
                    m_nCallenoSpindleIDList.Add(
                        Machine.SerialServo.SpindleIdList[i]);
                    m_nCallenoSpindlePortNoList.Add(
                        Machine.SerialServo.SpindlePortNoList[i]);
                }
            }
        }

        private void ConstructParamDescriptor()
        {
            // Creates one row per Calleno spindle and m_nParamInputNum (4) columns, typed as
            // serial parameters.
            m_PDZone = new ParamDescriptorZone(
                    ParamEnum.EParamType.SerialParam,
                    m_nCallenoSpindleIDList.Count, m_nParamInputNum);

            SerialParamSchemaList pdList = DriverInfo.GetDriverListByVendorID((int)Calleno.OpenCNC.SerialServoEnum.Vendor.Calleno);

            for (int i = 0; i < m_nCallenoSpindleIDList.Count; i++)
            {
                int nPortNo = m_nCallenoSpindlePortNoList[i];

                // Columns 0 to 3 hold drive parameters P6-10, P6-11, P6-12 and P6-21, loaded from
                // the Calleno driver schema for that spindle's port. Column i is shown in
                // Inp_Section2_{i+1}.
                m_PDZone[i, 0].LoadParamInfo("P6-10", pdList, nPortNo);
                m_PDZone[i, 1].LoadParamInfo("P6-11", pdList, nPortNo);
                m_PDZone[i, 2].LoadParamInfo("P6-12", pdList, nPortNo);
                m_PDZone[i, 3].LoadParamInfo("P6-21", pdList, nPortNo);
            }

            // Set last, so the flag becomes true only after every row is loaded.
            m_bPDFinished = true;
        }

        #endregion
    }
}
