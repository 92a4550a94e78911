/*
 * Builds, for one named parameter group, the list of indexes into a TParamSpec array that the UI
 * may show, and sorts parameter numbers into normal, disabled or input-limited. The XML
 * constructor reads Subject elements and keeps only the one whose name matches. For each of its
 * Section elements it adds every existing parameter number from lowbound to upbound by interval,
 * dropping those that OpParamType disables; a group with storeType 2D puts each Section into its
 * own row of IndexArray2D. OpParamType combines axis-count filtering, paired-parameter filtering
 * and option-protect checks, and GetParamTitle and GetParamRange use it; isParamExist searches the
 * kept index lists. Lookups by number use Array.BinarySearch on m_Ps, so that array must be
 * ordered by parameter number under TParamSpec's comparison.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 此類別的作用在於過濾所有的Params, 支援軸別Param做過濾。傳入一個是否是支援軸別的參數然後
    /// 回傳一個清單告知此Param開啓哪些Axes
    /// </summary>
    public class ParamFilter
    {
        /// <summary>
        /// This count matches the 54 entries of m_nAxesFilterTable, which OpAxesParamFilter scans.
        /// </summary>
        private const int AXES_ParamGroupNumber = 54;
        private const int MPG_MaxTwoIBitsFunc = 4;

        /// <summary>
        /// The array-only constructor and a missing XML file leave this true. Otherwise it records
        /// whether a Subject with the requested name was matched.
        /// </summary>
        public Boolean bParamGroupExist = true;
        /// <summary>
        /// Holds one list of m_Ps indexes per row of a 2D group; the size attribute of the Subject
        /// element creates the rows.
        /// </summary>
        public List<List<int>> IndexArray2D = new List<List<int>>();
        /// <summary>
        /// Holds the kept m_Ps indexes for a flat (non-2D) group.
        /// </summary>
        public List<int> IndexArray = new List<int>();

        private Boolean b2DArray = false;
        private int n2DSize = 0;
        public string GroupName;
        /// <summary>
        /// 軸別參數編號過濾表格, 表格內的編號的軸別參數需要做軸數過濾(若沒開啓此軸的參數編號將不顯示)
        /// </summary>
        private int[] m_nAxesFilterTable = { 
                                             21,41,61,81,101,121,
                                             161,181,201,221,241,261,281,301,321,
                                             341,361,381,421,441,461,481,501,521,541,
                                             561,581,601,621,641, 701,
                                             821,841,861,881,901,921,941,961,1221,
                                             1241,1301,1321,1341,1361,1381,1401,1421,
                                             1441,2401,2441,2801,2821,2841};
        //參數需每兩軸一組: 2024 2034 2044 2054 2067
        private int[] m_nTwoIBitsMpgFilterTable = {
                                                   2024,2034,2044,2054,2067
                                               };
        /// <summary>
        /// The enabled axis count is read once at construction and limits how many numbers of each
        /// axis block stay visible.
        /// </summary>
        private int m_nEnabledAxes = Cnc.OptionProtect.getEnabledAxes();
        /// <summary>
        /// The count of paired functions reported by the firmware is read once and limits the
        /// paired blocks in TwoIBitsMpgParamFilter.
        /// </summary>
        private int m_nIOENCSupportFuncNum = Cnc.Firmware.IOENCSupportFuncNum;

        private Calleno.OpenCNC.TParamSpec[] m_Ps;
        /// <summary>
        /// Gives the number of rows in the group: the 2D row count in 2D mode, otherwise the number
        /// of kept indexes.
        /// </summary>
        public int Paramsize
        {
            get
            {
                if (b2DArray)
                {
                    return n2DSize;
                }
                return IndexArray.Count;
            }
        }
        /// <summary>
        /// Keeps every parameter, from index 0 to Length-1 in order, with no filtering and
        /// GroupName left unset.
        /// </summary>
        public ParamFilter(Calleno.OpenCNC.TParamSpec[] inputPs)
        {
            try
            {
                m_Ps = inputPs;

                for (int index = 0; index < m_Ps.Length; index++)
                {
                    IndexArray.Add(index);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 讀取XML檔
        /// 解析XML, 得到TParamSpec[]陣列中的index, 代表這個Param允許被使用或存取
        /// </summary>
        public ParamFilter(Calleno.OpenCNC.TParamSpec[] inputPs, String szXmlFile, string szSubjectName, bool bSort)
        {
            // m_Ps is stored before the file check, so a missing file leaves IndexArray empty,
            // GroupName unset and bParamGroupExist true.
            m_Ps = inputPs;
            if (System.IO.File.Exists(szXmlFile) == false)
            {
                return;
            }

            System.Xml.XmlTextReader xmlTextReader =
                new XmlTextReader(Utility.StreamReader(szXmlFile, "XML_FILE_KEY_PLACEHOLDER"));
            // Clearing XmlResolver stops the reader from resolving external entities or DTDs that
            // the file refers to.
            xmlTextReader.XmlResolver = null;
            GroupName = szSubjectName;
            try
            {
                bool bReadyToFilter = false;
                int nArraySize = 0;
                int nParamLowbound = 0;
                int nParamUpbound = 0;
                int n2DIndex = 0;
                int nParamIndex = 0;
                while (xmlTextReader.Read())
                {
                    switch (xmlTextReader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // The attributes are read in document order. A matching name must come
                            // before storeType for 2D mode to switch on, and storeType must come
                            // before size for the row lists to be created.
                            if (xmlTextReader.Name == "Subject")
                            {
                                bReadyToFilter = false;
                                while (xmlTextReader.MoveToNextAttribute())
                                {
                                    if (xmlTextReader.Name == "name" && xmlTextReader.Value == szSubjectName)
                                    {
                                        bReadyToFilter = true;
                                    }

                                    // TIPS, 如果不加大括號, 那麼所有的判斷會連接起來, 變成一個IF
                                    if (bReadyToFilter)
                                    {
                                        if (xmlTextReader.Name == "storeType" && xmlTextReader.Value == "2D")
                                        {
                                            b2DArray = true;
                                        }
                                    }
                                    // TIPS, 如果不加大括號, 那麼所有的判斷會連接起來, 變成一個IF
                                    if (b2DArray)
                                    {
                                        if (xmlTextReader.Name == "size")
                                        {
                                            try
                                            {
                                                nArraySize = Convert.ToInt32(xmlTextReader.Value);
                                                for (int tempIndex = 0; tempIndex < nArraySize; tempIndex++)
                                                {
                                                    IndexArray2D.Add(new List<int>());
                                                }
                                                n2DSize = nArraySize;
                                            }
                                            catch
                                            {
                                                // A size that is not a number leaves the group in
                                                // flat mode.
                                                b2DArray = false;
                                            }
                                        }
                                    }
                                }
                                if (!bReadyToFilter)
                                {
                                    // A non-matching Subject is skipped together with its whole
                                    // subtree, so its Sections never reach the code below.
                                    xmlTextReader.Skip();
                                }
                            }
                            if (xmlTextReader.Name == "Section")
                            {
                                // Each Section steps from lowbound to upbound by interval, which
                                // defaults to 1. A bound missing from the attributes keeps its
                                // value from an earlier Section. Example: lowbound 21, upbound 25,
                                // interval 2 tries 21, 23 and 25.
                                int nParamIncremValue = 1;
                                while (xmlTextReader.MoveToNextAttribute())
                                {
                                    if (xmlTextReader.Name == "lowbound")
                                    {
                                        nParamLowbound = Utility.IntParse(xmlTextReader.Value);
                                    }
                                    if (xmlTextReader.Name == "upbound")
                                    {
                                        nParamUpbound = Utility.IntParse(xmlTextReader.Value);
                                    }
                                    if (xmlTextReader.Name == "interval")
                                    {
                                        nParamIncremValue = Utility.IntParse(xmlTextReader.Value);
                                    }
                                }

                                for (int TempIndex = nParamLowbound; TempIndex <= nParamUpbound; TempIndex += nParamIncremValue)
                                {
                                    TParamSpec paramSpecTemp = new TParamSpec();
                                    paramSpecTemp.No = TempIndex;
                                    // A probe TParamSpec with only No set is binary-searched in
                                    // m_Ps; a number that is absent or disabled by OpParamType is
                                    // left out.
                                    nParamIndex = Array.BinarySearch(m_Ps, 0, m_Ps.Length, paramSpecTemp);
                                    if (nParamIndex >= 0 && OpParamType(TempIndex) != EOpParamType.Disable)
                                    {     
                                        if (b2DArray)
                                        {
                                            IndexArray2D[n2DIndex].Add(nParamIndex);
                                        }
                                        else
                                        {
                                            IndexArray.Add(nParamIndex);
                                        }
                                    }
                                }
                                // Every Section advances the row index, so in a 2D group the n-th
                                // Section fills row n.
                                ++n2DIndex;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // At the end of the matching Subject, flat indexes are sorted when
                            // requested, and closing the reader ends the Read loop.
                            if (xmlTextReader.Name == "Subject")
                            {
                                if (bSort)
                                {
                                    IndexArray.Sort();
                                }

                                //we have found the param grop already
                                xmlTextReader.Close();
                            }
                            break;
                    }
                }
                // A matched Subject is the only one that reaches its end tag, so this records
                // whether the group was found.
                bParamGroupExist = bReadyToFilter;
            }
            catch
            {
                // On any exception while parsing, every m_Ps index is appended to IndexArray and
                // sorted if requested, so the group falls back to listing all parameters.
                try
                {
                    // create fall back plan
                    // if 代碼寫錯了,則會直接進入這裡
                    for (int index = 0; index < m_Ps.Length; index++)
                    {
                        IndexArray.Add(index);
                    }

                    // if 代碼寫錯了,則會直接進入這裡
                    if (bSort)
                    {
                        IndexArray.Sort();
                    }

                    if (xmlTextReader != null)
                    {
                        xmlTextReader.Close();
                    }
                }
                catch
                {
                    return;
                }
            }
            finally
            {
                if (xmlTextReader != null)
                {
                    xmlTextReader.Close();
                }

            }
        }
        //0.0.0.2 回傳Param Title
        public string GetParamTitle(Calleno.OpenCNC.TParamSpec ParamData)
        {
            // A normal parameter uses the ResMap text under Param<No>, or its own Title when that
            // text is empty. An input-limited parameter tries ParamLimit<No>, then Param<No>, then
            // Title. A disabled parameter gets an empty string.
            string szTitle = "";
            if ((int)OpParamType(ParamData.No) == (int)EOpParamType.Normal)
            {
                szTitle = ResMap.Lookup("Param" + ParamData.No.ToString());
                if (szTitle.Length > 0)
                {
                    return szTitle;
                }
                return ParamData.Title;
            }
            else if (OpParamType(ParamData.No) == EOpParamType.ParamInputLimit)
            {
                szTitle = ResMap.Lookup("ParamLimit" + ParamData.No.ToString());
                if (szTitle.Length > 0)
                {
                    return szTitle;
                }
                szTitle = ResMap.Lookup("Param" + ParamData.No.ToString());
                if (szTitle.Length > 0)
                {
                    return szTitle;
                }
                return ParamData.Title;
            }
            return "";
        }
        public string GetParamRange(Calleno.OpenCNC.TParamSpec ParamData)
        {
            // A normal parameter shows LBound~UBound, and an input-limited one takes its upper
            // bound from OpParamRangeChange; LBound 0 with a limit of 2 gives "0~2". A disabled
            // parameter shows "0 ~ 0".
            if ((int)OpParamType(ParamData.No) == (int)EOpParamType.Normal)
            {
                return ParamData.LBound.ToString() + "~" + ParamData.UBound.ToString();
            }
            else if (OpParamType(ParamData.No) == EOpParamType.ParamInputLimit)
            {
                return ParamData.LBound.ToString() + "~" + OpParamRangeChange(ParamData.No);
            }
            return "0 ~ 0";
        }

        public bool isParamExist(int nParamNo)
        {
            // Calls the full overload for callers that only need to know whether the number is
            // present.
            int nRow = -1;
            int nCol = -1;
            return isParamExist(nParamNo, ref nRow, ref nCol);
        }

        public bool isParamExist(int nParamNo, ref int nRow, ref int nCol)
        {
            // The method first finds the parameter's index in m_Ps and then its position in the
            // kept lists. In 2D mode the first row containing the index sets nRow, and the
            // position within that row sets nCol. In flat mode only nRow is set and nCol keeps its
            // passed value. The lists are binary-searched, so they must be in ascending order.
            int nFoundIndex = -1;
            int nParamIndex = 0;
            TParamSpec paramSpecTemp = new TParamSpec();
            paramSpecTemp.No = nParamNo;
            nParamIndex = Array.BinarySearch(m_Ps, 0, m_Ps.Length, paramSpecTemp);
            if (nParamIndex >= 0)
            {
                if (b2DArray)
                {
                    for (int nRowIndex = 0; nRowIndex < IndexArray2D.Count; nRowIndex++)
                    {
                        nFoundIndex = IndexArray2D[nRowIndex].BinarySearch(nParamIndex);
                        if (nFoundIndex >= 0)
                        {
                            nRow = nRowIndex;
                            nCol = nFoundIndex;
                            return true;
                        }
                    }
                }
                else
                {
                    nFoundIndex = IndexArray.BinarySearch(nParamIndex);
                    if (nFoundIndex >= 0)
                    {
                        nRow = nFoundIndex;
                        return true;
                    }
                }
            }
            return false;
        }

        //0.1.0.0 動態軸數過濾
        enum EOpAxesType
        {
            Normal = 0,
            Disable = 1
        }
        enum EOpParamType
        {
            Normal = 0,
            Disable = 1,
            ParamInputLimit = 2,
        }
        private EOpAxesType OpAxesParamFilter(long nNo)
        {
           // Each table entry starts a block of 16 numbers, or 32 for entries 121, 2401 and 2441.
           // Only the first m_nEnabledAxes numbers of a block stay visible, or twice that many in
           // the 32-number blocks. With 3 enabled axes, 21–23 are Normal and 24–36 are Disable.
           // Numbers outside every block are Normal.
           int i ;
           bool bCheckedParam = false;
            for (i = 0; i < AXES_ParamGroupNumber; i++)
            {
                //軸別功能特有參數
                if (m_nAxesFilterTable[i] == 2401 || m_nAxesFilterTable[i] == 2441 ||m_nAxesFilterTable[i] == 121)
                {
                    if (nNo >= m_nAxesFilterTable[i] && nNo < (m_nAxesFilterTable[i] + 32))
                    {
                        bCheckedParam = true;
                        break;
                    }
                }
                //一般軸別參數
                if (nNo >= m_nAxesFilterTable[i] && nNo < (m_nAxesFilterTable[i] + 16))
                {
                    bCheckedParam = true;
                    break;
                }
            }
            if (bCheckedParam)
            {
                //軸別功能特有參數
                if (m_nAxesFilterTable[i] == 2401 || m_nAxesFilterTable[i] == 2441 || m_nAxesFilterTable[i] == 121)
                {
                    if (nNo >= m_nAxesFilterTable[i] && nNo < (m_nAxesFilterTable[i] + m_nEnabledAxes * 2))
                    {
                        return (EOpAxesType.Normal);
                    }
                    else
                    {
                        return (EOpAxesType.Disable);
                    }
                }
                //一般軸別參數
                if (nNo >= m_nAxesFilterTable[i] && nNo < (m_nAxesFilterTable[i] + m_nEnabledAxes))
                {
                    return (EOpAxesType.Normal);
                }
                else
                {
                    return (EOpAxesType.Disable);
                }

            }
            //非軸別參數
            return (EOpAxesType.Normal);
        }
        /// <summary>
        /// 需要兩兩成對的參數過濾
        /// </summary>
        /// <param name="nNo"></param>
        /// <returns></returns>
        private EOpParamType TwoIBitsMpgParamFilter(long nNo)
        {
            // Entries 2024, 2034, 2044 and 2054 each start a four-number block, and only its first
            // m_nIOENCSupportFuncNum numbers stay Normal. The 2067 block spans eight numbers and
            // keeps twice that count. With a count of 1, 2024 is Normal and 2025–2027 are
            // disabled, while 2067–2068 are Normal and 2069–2074 are disabled.
            int i;
            int nCountOfTwoIBitsMpgFilter = m_nTwoIBitsMpgFilterTable.Length;
            for (i = 0; i < nCountOfTwoIBitsMpgFilter; i++)
            {

                if (m_nTwoIBitsMpgFilterTable[i] != 2067 && nNo >= m_nTwoIBitsMpgFilterTable[i] && nNo < (m_nTwoIBitsMpgFilterTable[i] + 4))
                {
                    if ((nNo >= (m_nTwoIBitsMpgFilterTable[i] + m_nIOENCSupportFuncNum)))
                    {
                        return EOpParamType.Disable;
                    }
                }
                if (nNo >= (2067) && nNo < (2067 + 8) && nNo >= (2067 +  m_nIOENCSupportFuncNum*2))
                {
                    return EOpParamType.Disable;
                }
            }
            return EOpParamType.Normal;
        }
        private EOpParamType OpParamType(long nNo)
        {
            //if no valid axes config info in XML
            if (GroupName == "SPLCA")
            {
                return EOpParamType.Normal;
            }

            //軸數過濾
            if (OpAxesParamFilter(nNo) == EOpAxesType.Disable)
            {
                return EOpParamType.Disable;
            }

            //兩兩成對的參數過濾
            //第二類手輪功能表格過濾
            if (TwoIBitsMpgParamFilter(nNo) == EOpParamType.Disable)
            {
                return EOpParamType.Disable;
            }
            //手輪
            if (nNo == 0x02DB)
            {
                return EOpParamType.ParamInputLimit;
            }
            //DI
            if (nNo >= 0x00C9 && nNo <= 0x00DB)
            {
                // When an option check fails, some ranges become ParamInputLimit and others
                // Disable. ParamInputLimit parameters are still listed, with the narrower upper
                // bound from OpParamRangeChange, while Disable parameters are dropped from the
                // lists.
                return (Cnc.OptionProtect.isFunctionEnabled(1) == 1) ? EOpParamType.Normal : EOpParamType.ParamInputLimit;
            }
            //Custom_DASDx_Output
            if (nNo == 0x0197)
            {
                return Cnc.OptionProtect.isFunctionEnabled(38) == 1 || Cnc.OptionProtect.isOptionEnabled(31) > 0 ? EOpParamType.Normal : EOpParamType.Disable;
            }
            if (nNo >= 1221 && nNo <= 1239)
            {
                return (Cnc.OptionProtect.isFunctionEnabled(6) == 1) ? EOpParamType.Normal : EOpParamType.ParamInputLimit;
            }
            if (nNo == 3219)
            {
                return EOpParamType.ParamInputLimit;
            }
            if (nNo >= 3051 && nNo <= 3053)
            {
                return (Cnc.OptionProtect.isFunctionEnabled(38) == 1 && Cnc.OptionProtect.isFunctionEnabled(41) == 1) ? EOpParamType.Normal : EOpParamType.Disable;
            }
            if (nNo == 3802)
            {
                return (Cnc.OptionProtect.isOptionEnabled(11) > 0 || Cnc.OptionProtect.isOptionEnabled(31) > 0) ? EOpParamType.Normal : EOpParamType.ParamInputLimit;
            }
            if (nNo == 3808)
            {
                return (Cnc.OptionProtect.isFunctionEnabled(39) == 1) ? EOpParamType.Normal : EOpParamType.Disable;
            }
            if (nNo == 3825 || nNo == 3865 || nNo == 3875 || nNo == 3885)
            {
                return (Cnc.OptionProtect.isFunctionEnabled(5) == 1) ? EOpParamType.Normal : EOpParamType.ParamInputLimit;
            }
            if (nNo == 4008)
            {
                return (Cnc.OptionProtect.isFunctionEnabled(8) == 1) ? EOpParamType.Normal : EOpParamType.Disable;
            }
            return EOpParamType.Normal;
        }

        private string OpParamRangeChange(long nNo)
        {
            // Gives the upper bound shown for input-limited parameters and covers the numbers that
            // OpParamType can classify as ParamInputLimit; every other number gets "0". The
            // handwheel parameter's bound is 2 when Machine.isAxesGroupNumLimit is set and 4
            // otherwise.
            string szResult = "0";
            if (nNo == 0x02DB)
            {
                szResult = Machine.isAxesGroupNumLimit ? "2" : "4";
            }
            if (nNo >= 0x00C9 && nNo <= 0x00DB)    //DI
            {
                szResult = "2";
            }
            if (nNo >= 1221 && nNo <= 1239)
            {
                szResult = "1";
            }
            if (nNo == 3219)
            {
                szResult = "4";
            }
            if (nNo == 3802)
            {
                szResult = "1";
            }
            if (nNo == 3825 || nNo == 3865 || nNo == 3875 || nNo == 3885)
            {
                szResult = "4";
            }
            return szResult;
        }
    }
}
