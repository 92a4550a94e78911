using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;

using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.OBControl
{
    /// <summary>
    /// Reads one coord-box XML description, lists the enabled, visible axes that pass the group
    /// filter, and turns them into Panel, Label and Display layout markup paged by PAGESIZE.
    /// </summary>
    class CoordBoxNode
    {
        //組態
        private const int NUMBER_Supported_Axis_Group = 4;//根據坐標項個數調整
        /// <summary>
        /// Caps the rows of szAxisInfo; CbitArray and SbitArray hold one entry more because they
        /// are indexed by the 1-based axis number.
        /// </summary>
        private const int NUMBER_Supported_Axis = 16;//根據最大軸數調整
        private const int NUMBER_Show_Data_Store = 6;
        private const int NUMBER_CoordBox_Max_Tag = 27;//根據xml中的tag的數量調整
        public int Current_Page;
        public int Start_Show_Index;
        public int End_Show_Index;
        public int Pre_Page;
        public int TotalShowAxis;
        public string TitleComponentName;
        private bool m_bUpdateAxisValueOnTimer = false;
        public bool bUpdateAxisValueOnTimer { get { return m_bUpdateAxisValueOnTimer; } }
        private int m_nTotalPage;
        private int m_nTitleTop;
        private int m_nTitleLeft;
        private int m_nTitleWidth;
        private int m_nTitleHeight;
        private int m_nTitleBotton;
        private int m_nLabRegion;
        private int m_nLabLeft;
        private int m_nLabWidth;
        private int m_nLabHeight;
        private int m_nLabMaxLength;
        private int m_nDispLeft;
        private int m_nDispWidth;
        private int m_nDispHeight;
        private int m_nTop;
        private int m_nPanelBotton;
        private int m_nGapWidth;
        private int m_nGapHeigh;

        //存放xml中CoordBoxInfo的tag的text的值
        private int m_nCoordBoxInfo_1;
        private int m_nCoordBoxInfo_2;
        private int m_nCoordBoxInfo_3;
        private int m_nCoordBoxInfo_4;
        private int m_nCoordBoxInfo_6;
        private int m_nCoordBoxInfo_10;
        private int m_nCoordBoxInfo_14;
        private int m_nCoordBoxInfo_18;
        private int m_nCoordBoxInfo_23;
        private int m_nCoordBoxInfo_25;
        public int PageSize { get { return m_nCoordBoxInfo_10; } }
        public string Name { get { return szCoordBoxInfo[0]; } }
        public string Type { get { return szCoordBoxInfo[11]; } }
        public bool bVisible
        {
            get
            {
                // Hidden only when VISIBLE matches "FALSE" by Tools.Str.Equ; a missing VISIBLE
                // defaults to "TRUE".
                return (Tools.Str.Equ(szCoordBoxInfo[24], "FALSE")) ? false : true;
            }
        }

        //架構陣列
        //First dim means Axis numbers. Second dim has 6 "Store"
        public string[,] szAxisInfo = new string[NUMBER_Supported_Axis, NUMBER_Show_Data_Store];
        /// <summary>
        /// Indexed by the 1-based axis number from szAxisInfo column 0, so entry 0 is never reached
        /// by an axis row.
        /// </summary>
        public static int[] CbitArray = { 0, 16, 17, 18, 215, 216, 19, 217, 218, 219, 220, 221, 222, 223, 224, 225, 226 };
        public static int[] SbitArray = { 0, 16, 17, 18, 140, 141, 19, 142, 143, 144, 145, 146, 147, 148, 149, 150, 151 };
        /// <summary>
        /// Slot i holds the text of tag m_szNodeName[i]; NAME and ALIGNMENT get no default in
        /// CheckCoordBoxInfo and may stay null.
        /// </summary>
        private string[] szCoordBoxInfo = new string[NUMBER_CoordBox_Max_Tag];

        //用來尋找xml中的node
        private string[] m_szNodeName = new string[NUMBER_CoordBox_Max_Tag] { "NAME", "LEFT", "TOP", "HEIGHT", "WIDTH", "BORDERSTYLE", "FONTSIZE", "FORECOLOR", "BACKCOLOR", "TITLE", "PAGESIZE", "COORDTYPE", "LFORECOLOR", "LBACKCOLOR", "LFONTSIZE", "LBORDERSTYLE", "VFORECOLOR", "VBACKCOLOR", "VFONTSIZE", "VBORDERSTYLE", "AXISNOTHOMECOLOR", "AXISSELECTEDCOLOR", "ALIGNMENT", "INTERVAL", "VISIBLE", "AXISGROUPSOURCE", "INVISIBLEDEVICE" };

        private string m_szNo = "";
        private string m_szTitle = "";
        private string m_szXMLDataIn = "";
        private string m_szXMLDataOut = "";


        public CoordBoxNode(string szDataIn, int nNum)
        {
            m_szXMLDataIn = szDataIn;
            m_szNo = nNum.ToString();
            Current_Page = 1;
            Pre_Page = 0;

            XmlDocument doc = new XmlDocument();

            // LoadXml throws XmlException on malformed input, so a bad description fails
            // construction.
            doc.LoadXml(szDataIn);
            XmlNodeReader reader = new XmlNodeReader(doc);

            int nFind = 0;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // The uppercased element name picks the slot; an unknown element gives -1,
                        // so its text is dropped. If a tag repeats, its last text wins.
                        nFind = Array.IndexOf(m_szNodeName, reader.Name.ToUpper(), 0, NUMBER_CoordBox_Max_Tag);
                        break;
                    case XmlNodeType.Text:
                        if (nFind < NUMBER_CoordBox_Max_Tag && nFind >= 0)
                        {
                            szCoordBoxInfo[nFind] = reader.Value;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }

            // Order matters: defaults must exist before parsing, the group mask before the axis
            // filter, axis rows before names, and the title before sizes, since the title decides
            // where rows start.
            CheckCoordBoxInfo();
            CheckAxisGroupSourceVal();
            CheckAxisName();
            DetermineComponentName();
            SetTitleString();

            // Example: 7 axes with PAGESIZE 3 give 3 pages; no axes give 0, clamped to 1. PAGESIZE
            // must be positive, as zero makes the quotient non-finite and Convert.ToInt32 throws.
            m_nTotalPage = Convert.ToInt32(Math.Ceiling(TotalShowAxis / Convert.ToDouble(szCoordBoxInfo[10])));//分頁
            if (m_nTotalPage < 1) m_nTotalPage = 1;
            // Start is inclusive and End exclusive, both 0-based rows of szAxisInfo; End is
            // clamped to the axis count below.
            Start_Show_Index = (Current_Page - 1) * m_nCoordBoxInfo_10;
            End_Show_Index = Current_Page * m_nCoordBoxInfo_10;

            if (End_Show_Index > TotalShowAxis)
            {
                End_Show_Index = TotalShowAxis;
            }

            CalculateComponentSize();
        }

        /// <summary>
        /// check梯形清單最大值，若大於0，用比對的顯示想要顯示的物件，若等於0，預設就全部顯示
        /// 即梯形清單值=1就顯示AxisGroupSource =1的物件
        /// </summary>
        /// <param name="nAxisGroupBelongsTo"></param>
        /// <param name="nAxisGroupSource"></param>
        /// <returns></returns>
        private bool isShowAxisGroup(int nAxisGroupBelongsTo, int nAxisGroupSource)
        {
            // True when the axis shares at least one group bit with the mask, e.g. group 2 with
            // mask 3 is shown, with mask 1 hidden.
            if ((nAxisGroupBelongsTo & nAxisGroupSource) <= 0)
                return false;
            return true;
        }

        #region XML DataOut

        public string GetXmlData()
        {
            m_szXMLDataOut = "";
            // Passes LEFT, TOP, WIDTH, HEIGHT in AddPanel's parameter order.
            m_szXMLDataOut += AddPanel("CoordBoxpanel", m_nCoordBoxInfo_1, m_nCoordBoxInfo_2, m_nCoordBoxInfo_4, m_nCoordBoxInfo_3, szCoordBoxInfo[5], szCoordBoxInfo[8], szCoordBoxInfo[26]) + "\r\n";
            if (m_szTitle.Length != 0)
            {
                // TitleComponentName is assigned only here, so it stays null until this runs with
                // a non-empty title.
                TitleComponentName = "CoordTitle" + this.m_szNo.ToString();
                m_szXMLDataOut += AddLabel(TitleComponentName, m_szTitle, m_nTitleLeft, m_nTitleTop, m_nTitleWidth, m_nTitleHeight, "0", szCoordBoxInfo[22], szCoordBoxInfo[6], szCoordBoxInfo[7], szCoordBoxInfo[8], true, szCoordBoxInfo[26]) + "\r\n";
            }

            int nTmp = 0;
            for (int i = 0; i < TotalShowAxis; i++)
            {
                if (m_nCoordBoxInfo_25 <= 0 || isShowAxisGroup(Convert.ToInt32(szAxisInfo[i, 5]), m_nCoordBoxInfo_25))
                {

                    bool bVisible = false;
                    // Only the first PAGESIZE rows start visible; the rest reuse the same slots
                    // hidden, e.g. with PAGESIZE 3 row nTmp 4 lands in slot 1.
                    if (nTmp < m_nCoordBoxInfo_10) bVisible = true;
                    // Row top is title bottom + gap + slot × (label height + gap + INTERVAL); e.g.
                    // bottom 30, gap 36, height 18 and INTERVAL 0 put slot 1 at 30+36+54 = 120.
                    if (nTmp < m_nCoordBoxInfo_10)
                        m_nTop = m_nTitleBotton + m_nGapHeigh + (nTmp) * (m_nLabHeight + m_nGapHeigh + m_nCoordBoxInfo_23);
                    else
                        m_nTop = m_nTitleBotton + m_nGapHeigh + ((nTmp - m_nCoordBoxInfo_10) % m_nCoordBoxInfo_10) * (m_nLabHeight + m_nGapHeigh + m_nCoordBoxInfo_23);
                    m_szXMLDataOut += AddLabel(szAxisInfo[i, 2], szAxisInfo[i, 1], m_nLabLeft, m_nTop, m_nLabWidth, m_nLabHeight, szCoordBoxInfo[15], "0", szCoordBoxInfo[14], szCoordBoxInfo[12], szCoordBoxInfo[13], bVisible, szCoordBoxInfo[26]) + "\r\n";
                    // COORDTYPE above 10 uses the caption-less Def_ component named in
                    // DetermineComponentName instead of a Display.
                    if (Utility.FastIntParse(szCoordBoxInfo[11]) > 10)
                    {
                        m_szXMLDataOut += AddLabel(szAxisInfo[i, 3], "", m_nDispLeft, m_nTop, m_nDispWidth, m_nDispHeight, szCoordBoxInfo[19], "1", szCoordBoxInfo[18], szCoordBoxInfo[21], szCoordBoxInfo[17], bVisible, szCoordBoxInfo[26]) + "\r\n";
                    }
                    else if (!Machine.Axis.isSpindleAxis(Utility.FastIntParse(szAxisInfo[i, 0])))
                    {

                        // Fore colour follows PLC state with CBit checked first: CBit 255 gives
                        // AXISSELECTEDCOLOR, SBit 255 gives VFORECOLOR (slot 16), otherwise
                        // AXISNOTHOMECOLOR.
                        if (PLC.CBit[CbitArray[Utility.FastIntParse(szAxisInfo[i, 0])]] == 255)
                        {
                            m_szXMLDataOut += AddDisplay(szAxisInfo[i, 3], szAxisInfo[i, 4], "Coordinate", m_nDispLeft, m_nTop, m_nDispWidth, m_nDispHeight, szCoordBoxInfo[19], "1", szCoordBoxInfo[18], szCoordBoxInfo[21], szCoordBoxInfo[17], bVisible, szCoordBoxInfo[26]) + "\r\n";
                        }
                        else if (PLC.SBit[SbitArray[Utility.FastIntParse(szAxisInfo[i, 0])]] == 255)
                        {
                            m_szXMLDataOut += AddDisplay(szAxisInfo[i, 3], szAxisInfo[i, 4], "Coordinate", m_nDispLeft, m_nTop, m_nDispWidth, m_nDispHeight, szCoordBoxInfo[19], "1", szCoordBoxInfo[18], szCoordBoxInfo[NUMBER_Supported_Axis], szCoordBoxInfo[17], bVisible, szCoordBoxInfo[26]) + "\r\n";
                        }
                        else
                        {
                            m_szXMLDataOut += AddDisplay(szAxisInfo[i, 3], szAxisInfo[i, 4], "Coordinate", m_nDispLeft, m_nTop, m_nDispWidth, m_nDispHeight, szCoordBoxInfo[19], "1", szCoordBoxInfo[18], szCoordBoxInfo[20], szCoordBoxInfo[17], bVisible, szCoordBoxInfo[26]) + "\r\n";
                        }
                    }
                    else
                    {
                        // Spindle axes get a plain Label showing zero with SpindleDispUnit
                        // decimals, e.g. 3 gives "0.000".
                        string format = "0.";
                        for (int zerocount = 0; zerocount < State.SpindleDispUnit[Utility.FastIntParse(szAxisInfo[i, 0])]; zerocount++)
                        {
                            format += "0";
                        }

                        // Only ever set to true in this class, never reset.
                        m_bUpdateAxisValueOnTimer = true;

                        m_szXMLDataOut += AddLabel(szAxisInfo[i, 3], ((double)0).ToString(format), m_nDispLeft, m_nTop, m_nDispWidth, m_nDispHeight, szCoordBoxInfo[19], "1", szCoordBoxInfo[18], szCoordBoxInfo[NUMBER_Supported_Axis], szCoordBoxInfo[17], bVisible, szCoordBoxInfo[26]) + "\r\n";
                    }
                    // Counts only rows that passed the group filter, so the slots have no gaps.
                    nTmp++;
                }
            }
            return m_szXMLDataOut;

        }


        #endregion

        #region Coord Function

        public string CurrentDisplayAxis()
        {
            string szTemp = "";

            for (int i = Start_Show_Index; i < End_Show_Index; i++)
            {
                // Five fields per axis, each ended by ';': axis number, display name, VFORECOLOR,
                // AXISNOTHOMECOLOR, AXISSELECTEDCOLOR.
                szTemp += szAxisInfo[i, 0] + ";" + szAxisInfo[i, 3] + ";" + szCoordBoxInfo[NUMBER_Supported_Axis] + ";" + szCoordBoxInfo[20] + ";" + szCoordBoxInfo[21] + ";";
            }
            return szTemp;
        }

        /// <summary>
        /// Replaces COORDTYPE and renames sources and title without recomputing sizes. Returns
        /// "titleName:title:" then "displayName:source:" for every axis, not just the current page.
        /// </summary>
        public string CoordTypeChange(string szType)
        {
            // Coordinate Change
            szCoordBoxInfo[11] = szType;

            DetermineComponentName();

            SetTitleString();

            string szDataOut = TitleComponentName + ":" + m_szTitle + ":";

            for (int i = 0; i < TotalShowAxis; i++)
            {
                szDataOut += szAxisInfo[i, 3] + ":" + szAxisInfo[i, 4] + ":";
            }

            return szDataOut;
        }

        /// <summary>
        /// 取得目前頁面顯示的軸序號與元件名稱。
        /// </summary>
        /// <returns>[軸序號][元件名稱]</returns>
        public string[,] GetCurrentPageDisplayInfo()
        {
            // Row 0 holds axis numbers, row 1 display names; the width is the current page's axis
            // count.
            string[,] szTemp = new string[2, End_Show_Index - Start_Show_Index];
            for (int i = Start_Show_Index; i < End_Show_Index; i++)
            {
                szTemp[0, i - Start_Show_Index] = szAxisInfo[i, 0];
                szTemp[1, i - Start_Show_Index] = szAxisInfo[i, 3];
            }

            return szTemp;
        }

        //上一頁
        public int PageUp()
        {
            // Going back from page 1 wraps to the last page.
            Pre_Page = Current_Page;
            Current_Page--;
            if (Current_Page < 1)
            {
                Current_Page = m_nTotalPage;
            }

            Start_Show_Index = (Current_Page - 1) * m_nCoordBoxInfo_10;
            // e.g. 7 axes, PAGESIZE 3: page 3 covers rows 6 up to 7.
            End_Show_Index = Math.Min(Current_Page * m_nCoordBoxInfo_10, TotalShowAxis);

            return Current_Page;
        }

        //下一頁
        public int PageDown()
        {
            Pre_Page = Current_Page;
            Current_Page++;
            if (Current_Page > m_nTotalPage)
            {
                // One past the last page wraps to page 1; with a single page 2 % 1 is 0, hence the
                // fix-up.
                Current_Page = Current_Page % m_nTotalPage;
                if (Current_Page == 0)
                {
                    Current_Page = m_nTotalPage;
                }
            }

            Start_Show_Index = (Current_Page - 1) * m_nCoordBoxInfo_10;
            End_Show_Index = Math.Min(Current_Page * m_nCoordBoxInfo_10, TotalShowAxis);

            return Current_Page;
        }
        #endregion


        #region Private Method

        private void CheckCoordBoxInfo()
        {

            // Missing tags get defaults. Defaults chain, so sources are filled before their
            // dependents: LFORECOLOR and VFORECOLOR copy FORECOLOR, and AXISNOTHOMECOLOR and
            // AXISSELECTEDCOLOR copy VFORECOLOR.
            if (szCoordBoxInfo[1] == null) szCoordBoxInfo[1] = "0";
            if (szCoordBoxInfo[2] == null) szCoordBoxInfo[2] = "0";
            if (szCoordBoxInfo[3] == null) szCoordBoxInfo[3] = "100";
            if (szCoordBoxInfo[4] == null) szCoordBoxInfo[4] = "100";
            if (szCoordBoxInfo[5] == null) szCoordBoxInfo[5] = "0";
            if (szCoordBoxInfo[6] == null) szCoordBoxInfo[6] = "12";
            if (szCoordBoxInfo[7] == null) szCoordBoxInfo[7] = "0,0,0";
            if (szCoordBoxInfo[8] == null) szCoordBoxInfo[8] = "255,255,255";
            // A TITLE other than "0" or "1", including a missing one, becomes "1".
            if (szCoordBoxInfo[9] != "0" && szCoordBoxInfo[9] != "1") szCoordBoxInfo[9] = "1";
            if (szCoordBoxInfo[10] == null) szCoordBoxInfo[10] = "3";
            if (szCoordBoxInfo[11] == null) szCoordBoxInfo[11] = "0";
            if (szCoordBoxInfo[12] == null) szCoordBoxInfo[12] = szCoordBoxInfo[7];
            if (szCoordBoxInfo[13] == null) szCoordBoxInfo[13] = szCoordBoxInfo[8];
            if (szCoordBoxInfo[14] == null) szCoordBoxInfo[14] = szCoordBoxInfo[6];
            if (szCoordBoxInfo[15] == null) szCoordBoxInfo[15] = "0";
            if (szCoordBoxInfo[16] == null) szCoordBoxInfo[16] = szCoordBoxInfo[7];
            if (szCoordBoxInfo[17] == null) szCoordBoxInfo[17] = szCoordBoxInfo[8];
            if (szCoordBoxInfo[18] == null) szCoordBoxInfo[18] = szCoordBoxInfo[6];
            if (szCoordBoxInfo[19] == null) szCoordBoxInfo[19] = "1";
            if (szCoordBoxInfo[20] == null) szCoordBoxInfo[20] = szCoordBoxInfo[16];
            if (szCoordBoxInfo[21] == null) szCoordBoxInfo[21] = szCoordBoxInfo[16];
            if (szCoordBoxInfo[23] == null) szCoordBoxInfo[23] = "0";
            if (szCoordBoxInfo[24] == null) szCoordBoxInfo[24] = "TRUE";
            if (szCoordBoxInfo[25] == null) szCoordBoxInfo[25] = "0";
            if (szCoordBoxInfo[26] == null) szCoordBoxInfo[26] = "";

            // Only these slots are used as numbers; the rest pass through as text.
            m_nCoordBoxInfo_1 = Utility.FastIntParse(szCoordBoxInfo[1]);
            m_nCoordBoxInfo_2 = Utility.FastIntParse(szCoordBoxInfo[2]);
            m_nCoordBoxInfo_3 = Utility.FastIntParse(szCoordBoxInfo[3]);
            m_nCoordBoxInfo_4 = Utility.FastIntParse(szCoordBoxInfo[4]);
            m_nCoordBoxInfo_6 = Utility.FastIntParse(szCoordBoxInfo[6]);
            m_nCoordBoxInfo_10 = Utility.FastIntParse(szCoordBoxInfo[10]);
            m_nCoordBoxInfo_14 = Utility.FastIntParse(szCoordBoxInfo[14]);
            m_nCoordBoxInfo_18 = Utility.FastIntParse(szCoordBoxInfo[18]);
            m_nCoordBoxInfo_23 = Utility.FastIntParse(szCoordBoxInfo[23]);
        }

        private bool CheckAxisGroupSourceVal()
        {
            string szTmp = szCoordBoxInfo[25].Trim();
            int nMask = 1;
            System.Text.RegularExpressions.Regex regexp = new System.Text.RegularExpressions.Regex("^[0-9]*$");

            // Doubling 1 four times and subtracting 1 gives mask 15, keeping four group bits, e.g.
            // "21" becomes 5.
            for (int i = 0; i < NUMBER_Supported_Axis_Group; i++)
            {
                nMask += nMask;
            }
            nMask -= 1;

            if (regexp.IsMatch(szTmp))
            {
                m_nCoordBoxInfo_25 = Convert.ToInt32(szTmp) & nMask;
                return true;
            }
            else
            {
                // Non-digit text gives 0, which turns group filtering off.
                m_nCoordBoxInfo_25 = 0;
                return false;
            }
        }

        /// <summary>
        /// Fills szAxisInfo columns 0 (1-based axis number), 1 (letter plus suffix) and 5 (group
        /// bits); DetermineComponentName adds 2 (label name), 3 (display name) and 4 (display
        /// source).
        /// </summary>
        private void CheckAxisName()
        {
            TotalShowAxis = 0;
            string[] szTmpAxis = { "", "X", "Y", "Z", "A", "B", "C", "U", "V", "W" };
            int nAxisNumber;
            int nAxisTurningNume;
            int nAxisGroupBelongsTo;
            for (int i = 0; i < NUMBER_Supported_Axis; i++)
            {
                if (Machine.Axis.isEnable(i) && Machine.Axis.isVisible(i))
                {
                    // AxisName packs a letter index times 100 plus a suffix, e.g. 201 gives "Y1"
                    // and 300 gives "Z"; the letter index must be 0 to 9.
                    nAxisNumber = Machine.Param.AxisName[i] / 100;
                    nAxisTurningNume = Machine.Param.AxisName[i] % 100;
                    nAxisGroupBelongsTo = Machine.Param.AxesGroupOfAxis[i];
                    if (m_nCoordBoxInfo_25 <= 0 || isShowAxisGroup(nAxisGroupBelongsTo, m_nCoordBoxInfo_25))
                    {
                        szAxisInfo[TotalShowAxis, 0] = (i + 1).ToString();

                        if (nAxisTurningNume != 0)
                        {
                            szAxisInfo[TotalShowAxis, 1] = szTmpAxis[nAxisNumber] + nAxisTurningNume.ToString();
                        }
                        else
                        {
                            szAxisInfo[TotalShowAxis, 1] = szTmpAxis[nAxisNumber];
                        }
                        szAxisInfo[TotalShowAxis, NUMBER_Show_Data_Store - 1] = nAxisGroupBelongsTo.ToString();
                        TotalShowAxis++;
                    }
                }
            }

            if (Machine.isLathe)
            {
                //將斜面以外的X軸 和斜面以外的Z軸強制將它挪到第一第二，不然位置狀態秀會和真正的軸位置不一樣
                for (int i = 0; i < TotalShowAxis; i++)
                {
                    // Only an exact "X" or "Z" label matches; suffixed names such as "X1" stay
                    // where they are.
                    if (szAxisInfo[i, 1] == "X" && i == 0)  break;
                    else if (szAxisInfo[i, 1] == "X" && i != 0)
                    {
                        for (int j = 0; j < NUMBER_Show_Data_Store - 1; j++)
                        {
                            string tmp = szAxisInfo[0, j];
                            szAxisInfo[0, j] = szAxisInfo[i, j];
                            szAxisInfo[i, j] = tmp;
                        }
                        break;
                    }
                }

                // The Z search starts at row 1 so the X just placed in row 0 is not moved again.
                for (int i = 1; i < TotalShowAxis; i++)
                {
                    if (szAxisInfo[i, 1] == "Z" && i == 1) return;
                    else if (szAxisInfo[i, 1] == "Z" && i != 1)
                    {
                        for (int j = 0; j < NUMBER_Show_Data_Store - 1; j++)
                        {
                            string tmp = szAxisInfo[1, j];
                            szAxisInfo[1, j] = szAxisInfo[i, j];
                            szAxisInfo[i, j] = tmp;
                        }
                        return;
                    }
                }
            }
        }

        private void DetermineComponentName()
        {
            for (int i = 0; i < TotalShowAxis; i++)
            {
                // The display source is K plus axis number plus an offset per COORDTYPE (0:100,
                // 1:140, 2:180, 3:220), e.g. axis 2 with type 1 gives "K142". Other types leave
                // column 4 as it was.
                switch (szCoordBoxInfo[11])//根據Coord Type決定Display的名稱
                {
                    case "0":
                        szAxisInfo[i, 4] = "K" + (Utility.FastIntParse(szAxisInfo[i, 0]) + 100).ToString();
                        break;
                    case "1":
                        szAxisInfo[i, 4] = "K" + (Utility.FastIntParse(szAxisInfo[i, 0]) + 140).ToString();
                        break;
                    case "2":
                        szAxisInfo[i, 4] = "K" + (Utility.FastIntParse(szAxisInfo[i, 0]) + 180).ToString();
                        break;
                    case "3":
                        szAxisInfo[i, 4] = "K" + (Utility.FastIntParse(szAxisInfo[i, 0]) + 220).ToString();
                        break;
                }
                // m_szNo keeps names distinct between boxes, e.g. "Lab_2Axis_Cord0".
                szAxisInfo[i, 2] = "Lab_" + szAxisInfo[i, 0] + "Axis_Cord" + this.m_szNo;
                szAxisInfo[i, 3] = "Dsp_" + szAxisInfo[i, 0] + "Axis_Cord" + this.m_szNo;
                if (Utility.FastIntParse(szCoordBoxInfo[11]) > 10)
                {
                    szAxisInfo[i, 3] = "Def_" + szAxisInfo[i, 0] + "Axis_Cord" + this.m_szNo;
                }
            }
        }

        private void SetTitleString()
        {
            // 0: Machine Coord(機械座標) 1:Relative Coord(相對座標)
            if (szCoordBoxInfo[9] == "1")
            {
                // With TITLE "1" but a COORDTYPE outside 0 to 3, the previous title text is kept.
                if (szCoordBoxInfo[11] == "0")
                {
                    m_szTitle = ResMap.Lookup("MMI::Machine::MachCoord");
                }
                if (szCoordBoxInfo[11] == "1")
                {
                    m_szTitle = ResMap.Lookup("MMI::Machine::RelCoord"); 
                }
                if (szCoordBoxInfo[11] == "2")
                {
                    m_szTitle = ResMap.Lookup("MMI::Machine::AbsCoord");
                }
                if (szCoordBoxInfo[11] == "3")
                {
                    m_szTitle = ResMap.Lookup("MMI::Machine::DistanceToGo");
                }
            }
            else
            {
                m_szTitle = "";
            }
        }

        private void CalculateComponentSize()
        {
            // Without a title the axis rows start at the box TOP.
            if (m_szTitle.Length != 0)
            {
                m_nTitleLeft = m_nCoordBoxInfo_1 + 3;
                m_nTitleTop = m_nCoordBoxInfo_2 + 3;
                m_nTitleWidth = m_nCoordBoxInfo_4 - 6;
                if (m_nTitleWidth < 0)
                    m_nTitleWidth = 1;
                m_nTitleHeight = m_nCoordBoxInfo_6 + 20;
                m_nTitleBotton = m_nTitleTop + m_nTitleHeight;
            }
            else
                m_nTitleBotton = m_nCoordBoxInfo_2;

            m_nLabLeft = m_nCoordBoxInfo_1 + 3;
            m_nLabMaxLength = 0;
            for (int i = 0; i < TotalShowAxis; i++)
            {
                if (szAxisInfo[i, 1].Length > m_nLabMaxLength)
                {
                    m_nLabMaxLength = szAxisInfo[i, 1].Length;
                }
            }

            // Example with LFONTSIZE 16 and longest label "X1": gap 2, label width 16×2+10 = 42,
            // label height 18.
            m_nGapWidth = m_nCoordBoxInfo_14 / 8;
            m_nLabWidth = m_nCoordBoxInfo_14 * m_nLabMaxLength + m_nGapWidth * 5;
            m_nLabHeight = m_nCoordBoxInfo_14 + m_nGapWidth;

            m_nDispLeft = m_nLabLeft + m_nLabWidth;
            m_nDispWidth = m_nCoordBoxInfo_4 - m_nLabWidth - 3;
            if (m_nDispWidth < 0)
                m_nDispWidth = 1;
            // Example: VFONTSIZE 16 gives display height 18.
            m_nDispHeight = m_nCoordBoxInfo_18 + m_nCoordBoxInfo_18 / 8;


            m_nPanelBotton = m_nCoordBoxInfo_2 + m_nCoordBoxInfo_3;
            m_nLabRegion = m_nPanelBotton - m_nTitleBotton;

            // Spare height is split into PAGESIZE+1 gaps, e.g. HEIGHT 200, no title and three
            // 18-pixel rows give (200−54)/4 = 36; kept at least 1 when rows overflow. INTERVAL is
            // added per row in GetXmlData but not reserved here.
            m_nGapHeigh = (m_nLabRegion - m_nLabHeight * m_nCoordBoxInfo_10) / (m_nCoordBoxInfo_10 + 1);
            if (m_nGapHeigh < 1) m_nGapHeigh = 1;
        }

        #region AddComponent
        private string AddLabel(string szName, string szCaption, int nLeft, int nTop, int nWidth, int nHeight, string szBorderStyle, string szAlignment, string szFontSize, string szForeColor, string szBackColor, bool bVisible, string szInvisibleDevice)
        {
            string output = "<Label>\r\n";
            output += "<Name>" + szName + "</Name>\r\n";
            output += "<Caption>" + szCaption + "</Caption>\r\n";
            output += GetCommonString(nLeft, nTop, nWidth, nHeight, szBorderStyle, szAlignment, szFontSize, szForeColor, szBackColor, szInvisibleDevice);
            output += "<visible>" + bVisible.ToString() + "</visible>\r\n";
            output += "</Label>\r\n";

            return output;
        }


        private string AddDefineCoord(string szName, string szDisplaySource, string szDisplayFormat, int nLeft, int nTop, int nWidth, int nHeight, string szBorderStyle, string szAlignment, string szFontSize, string szForeColor, string szBackColor, string szInvisibleDevice)
        {
            string output = "<Label>\r\n";
            output += "<Name>" + szName + "</Name>\r\n";
            output += "<Caption></Caption>\r\n";
            output += GetCommonString(nLeft, nTop, nWidth, nHeight, szBorderStyle, szAlignment, szFontSize, szForeColor, szBackColor, szInvisibleDevice);
            output += "</Label>\r\n";

            return output;
        }

        private string AddDisplay(string szName, string szDisplaySource, string szDisplayFormat, int nLeft, int nTop, int nWidth, int nHeight, string szBorderStyle, string szAlignment, string szFontSize, string szForeColor, string szBackColor, bool bVisible, string szInvisibleDevice)
        {
            string output = "<Display>\r\n";
            output += "<Name>" + szName + "</Name>\r\n";
            output += GetCommonString(nLeft, nTop, nWidth, nHeight, szBorderStyle, szAlignment, szFontSize, szForeColor, szBackColor, szInvisibleDevice);
            output += "<DisplaySource>" + szDisplaySource + "</DisplaySource>\r\n";
            output += "<DisplayFormat>" + szDisplayFormat + "</DisplayFormat>\r\n";
            output += "<visible>" + bVisible.ToString() + "</visible>\r\n";
            output += "</Display>\r\n";

            return output;
        }

        private string AddPanel(string szName, int nLeft, int nTop, int nWidth, int nHeight, string szBorderStyle, string szBackColor, string szInvisibleDevice)
        {
            string output = "<Panel>\r\n";
            output += "<Name>" + szName + "</Name>\r\n";
            // Panels use fixed alignment, font size and fore colour; only border and back colour
            // come from the description.
            output += GetCommonString(nLeft, nTop, nWidth, nHeight, szBorderStyle, "1", "12", "0,0,0", szBackColor, szInvisibleDevice);

            output += "</Panel>\r\n";

            return output;
        }

        private string GetCommonString(int nLeft, int nTop, int nWidth, int nHeight, string szBorderStyle, string szAlignment, string szFontSize, string szForeColor, string szBackColor, string szInvisibleDevice)
        {
            string output = "<Left>" + nLeft.ToString() + "</Left>\r\n";
            output += "<Top>" + nTop.ToString() + "</Top>\r\n";
            output += "<Width>" + nWidth.ToString() + "</Width>\r\n";
            output += "<Height>" + nHeight.ToString() + "</Height>\r\n";
            output += "<BorderStyle>" + szBorderStyle + "</BorderStyle>\r\n";
            output += "<Alignment>" + szAlignment + "</Alignment>\r\n";
            output += "<FontSize>" + szFontSize + "</FontSize>\r\n";
            output += "<ForeColor>" + szForeColor + "</ForeColor>\r\n";
            output += "<BackColor>" + szBackColor + "</BackColor>\r\n";
            // InvisibleDevice is written only when set; its default is empty.
            if (szInvisibleDevice != "") output += "<InvisibleDevice>" + szInvisibleDevice + "</InvisibleDevice>\r\n";
            return output;
        }

        #endregion

        #endregion
    }
}
