/*
 * Drives a pitch-error table in which each supported axis has two grid rows, positive and negative
 * points, and three axes share a page. Each axis scrolls its own ten-point window over 100 points.
 * The base paging is reused with six rows per page. m_nFocusAxisIndex, the 0-based position of the
 * focused axis in the supported-axis list, is recomputed from m_nTopRow and m_nFocusRow after
 * every move, and SetGridFocusTo reads it, so it must be updated before focus is set. FillData
 * calls UpdateAxisData for the three page slots; UpdateAxisData binds each input cell to a
 * parameter through ParamGroup.IndexArray2D and ParamSpec and labels it with GetDistanceFromHome.
 * JumpToParamNo and GoToAxisHome turn a parameter number back into page, row and column.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class PitchErrParamDisplay:ParamDisplayBase
    {
        #region Private Members

        /// <summary>
        /// 0-based index into m_szSupportAxesName, not a machine axis ID; Machine.Axis.GetID
        /// converts the name when an ID is needed.
        /// </summary>
        private int m_nFocusAxisIndex;
        private int m_nRowsPerAxis;
        private int m_nAxesPerPage;
        /// <summary>
        /// Field initializers run before the base constructor, so the list is already set when this
        /// class's constructor reads its Count.
        /// </summary>
        private System.Collections.Generic.List<string> m_szSupportAxesName = Machine.Axis.SupportAxesName;
        /// <summary>
        /// First point shown for each axis, indexed like m_nFocusAxisIndex and kept at a multiple
        /// of m_nColsPerPage by the scrolling code.
        /// </summary>
        private int[] m_nAxisTopCol;
        private int[] m_nAxisTotalCols;

        #endregion

        #region Public Functions

        public PitchErrParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // 設定與軸數有關的參數
            m_nFocusAxisIndex = 0;
            m_nRowsPerAxis = 2;
            m_nAxesPerPage = 3;
            // Six grid rows per page, so m_nTopRow advances by 6 and page p starts at axis 3(p-1).
            m_nRowsPerPage = m_nRowsPerAxis * m_nAxesPerPage;
            m_nColsPerPage = 10;
            // Five supported axes give 10 rows, so TotalPage is 9/6 + 1 = 2, and the second page
            // shows two axes and one empty slot.
            m_nTotalRows = m_szSupportAxesName.Count * m_nRowsPerAxis;
            m_nAxisTopCol = new int[m_szSupportAxesName.Count];
            m_nAxisTotalCols = new int[m_szSupportAxesName.Count];
            for (int i = 0; i < m_szSupportAxesName.Count; i++)
            {
                m_nAxisTopCol[i] = 0;
                // Every axis starts with the same 100-point range, which bounds the right-arrow
                // and next-window moves.
                m_nAxisTotalCols[i] = 100;
            }
        }

        /// <summary>
        /// 顯示
        /// </summary>
        public override void Show()
        {
            // (檢查數據有效性)
            if (ParamGroup.IndexArray2D.Count == 0)
            {
                // Marking the data invalid before base.Show makes the FillData override called
                // from there show the load-failure message instead of filling the grid.
                m_bDataValid = false;
            }

            base.Show();
        }

        /// <summary>
        /// 將數據填入組件
        /// </summary>
        public override void FillData()
        {
            // (檢查數據有效性)
            if (!m_bDataValid)
            {
                // No grid content is written, so the page loaded by Show stays as it was.
                ShowMessageBox.Show(ParamGroup.GroupName + " " + ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }

            // 準備刷新資料
            int nFirstAxisOnPage = m_nTopRow / m_nRowsPerPage * m_nAxesPerPage;
            // The first axis on the page is m_nTopRow / 6 * 3, so top row 6 gives 3 and updates
            // axes 4 to 6 (1-based). The updates sit between UnRegisterPageUpdateInfo and
            // RegisterPageUpdateInfo, and both calls must stay paired.
            m_ocb.UnRegisterPageUpdateInfo();
            for (int nAxisIndex = 1; nAxisIndex <= m_nAxesPerPage; nAxisIndex++)
            {
                // Axis numbers past the end of the list are still passed in, and UpdateAxisData
                // hides their slot.
                UpdateAxisData(nFirstAxisOnPage + nAxisIndex);
            }
            m_ocb.RegisterPageUpdateInfo();
        }

        /// <summary>
        /// 跳到第一個參數
        /// </summary>
        public override void JumpToFirstParam()
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // 刷新
            m_nFocusAxisIndex = 0;
            // Every axis window goes back to point 1, not just the focused one, before the base
            // resets rows and refills.
            for (int i = 0; i < m_szSupportAxesName.Count; i++) m_nAxisTopCol[i] = 0;
            base.JumpToFirstParam();
        }

        /// <summary>
        /// 跳到指定編號的參數
        /// </summary>
        public override void JumpToParamNo(int nParamNo)
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // (確認參數存在)

            int nDataIndex = -1;
            int nColIndex = -1;
            // On success nDataIndex selects a point list in IndexArray2D and nColIndex is the
            // 0-based point in that list.
            if (!ParamGroup.isParamExist(nParamNo,ref nDataIndex,ref nColIndex)) 
            {
                return;
            }

            

            // IndexArray2D holds two lists per axis ID (2·ID positive, 2·ID+1 negative), so
            // halving gives the machine axis ID.
            int nAxisIndex = nDataIndex / m_nRowsPerAxis;

            if (!Machine.Axis.isEnable(nAxisIndex) || ! Machine.Axis.isVisible(nAxisIndex))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AxisNotOpen"));
                return;
            }

            // 找出位置
            for (int i = 0; i < m_szSupportAxesName.Count;i++ )
            {
                if (Machine.Axis.GetName(nAxisIndex) == m_szSupportAxesName[i])
                {
                    // The axis's list position i picks the page, so i = 4 puts the top row at
                    // (4/3)·6 = 6.
                    m_nTopRow = ((i / m_nAxesPerPage) * m_nRowsPerPage);
                    // An even data index, meaning the positive list, lands on an odd row and an
                    // odd index on an even row. For i = 4 with an odd index, the focus row is 2 +
                    // 1 + 1 = 4.
                    m_nFocusRow = ((i % m_nAxesPerPage) * m_nRowsPerAxis) + (nDataIndex % 2) + 1;
                    // Continuing the example, (6 + 4 + 1)/2 - 1 = 4, the same position i. If no
                    // name matches, rows and the focus axis keep their old values.
                    m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                    break;
                }
            }
            // The window is rounded down to a multiple of 10 and the remainder becomes the 1-based
            // focus column: point index 37 gives window 30 and column 8.
            m_nAxisTopCol[m_nFocusAxisIndex] = ((nColIndex / m_nColsPerPage) * m_nColsPerPage);
            m_nFocusCol = (nColIndex % m_nColsPerPage) + 1;
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();

            // 切到PitchErr Page
            if (!CustomApi.Fbr_FunctionKey.ActiveFenu.Equals("PitchTable"))
            {
                // Switches the function-key page only when it is not already showing.
                CustomApi.Fbr_FunctionKey.LinkTo("PitchTable");
            }
        }

        /// <summary>
        /// 讀取表格按鍵
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // 方向鍵動作
            if ((e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Right))
            {
                // Marking arrow keys handled makes base.OnKeyDown return at once for them, while
                // page keys still reach its paging.
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        // m_nFocusRow is 1-based and so always positive; the step up wraps within
                        // the current page and never changes page.
                        if (m_nFocusRow > 0)
                        {
                            m_nFocusRow--;
                            if (m_nFocusRow == 0)
                            {
                                m_nFocusRow = m_nRowsPerPage;
                                if ((m_nTopRow + m_nFocusRow) > m_nTotalRows)
                                {
                                    // Wrapping to the bottom stops at the last real row: 4 axes
                                    // give 8 rows, so on the page at top 6 the focus goes to 8 % 6
                                    // = 2.
                                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                                }
                            }
                            m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                        }
                        break;

                    case Keys.Down:
                        m_nFocusRow++;
                        // Wraps to row 1 past the page end or past the last row: with 8 rows and
                        // top 6, moving down from row 2 gives 9 > 8 and returns to row 1.
                        if ((m_nFocusRow > m_nRowsPerPage) || ((m_nTopRow + m_nFocusRow) > m_nTotalRows))
                        {
                            m_nFocusRow = 1;
                        }
                        m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                        break;

                    case Keys.Left:
                        if (m_nFocusCol > 0)
                        {
                            m_nFocusCol--;
                            if (m_nFocusCol == 0)
                            {
                                // At the first window the focus stays on column 1; otherwise only
                                // the focused axis's window shifts back 10 and just that axis is
                                // redrawn.
                                if (m_nAxisTopCol[m_nFocusAxisIndex] == 0)
                                {
                                    m_nFocusCol = 1;
                                }
                                else
                                {
                                    m_nAxisTopCol[m_nFocusAxisIndex] -= m_nColsPerPage;
                                    m_nFocusCol = m_nColsPerPage;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    UpdateAxisData(m_nFocusAxisIndex + 1);
                                }
                            }
                        }
                        break;

                    case Keys.Right:
                        // Only steps right while a point exists after the focused one: top 90 with
                        // column 10 reaches 100 and stops.
                        if ((m_nAxisTopCol[m_nFocusAxisIndex] + m_nFocusCol) < m_nAxisTotalCols[m_nFocusAxisIndex])
                        {
                            m_nFocusCol++;
                            if (m_nFocusCol > m_nColsPerPage)
                            {
                                // Top 80 with column 10 steps to column 11, and since 80 + 10 <
                                // 100 the window moves to 90 with focus on column 1.
                                if ((m_nAxisTopCol[m_nFocusAxisIndex] + m_nColsPerPage) >= m_nAxisTotalCols[m_nFocusAxisIndex])
                                {
                                    m_nFocusCol = m_nColsPerPage;
                                }
                                else
                                {
                                    m_nAxisTopCol[m_nFocusAxisIndex] += m_nColsPerPage;
                                    m_nFocusCol = 1;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    UpdateAxisData(m_nFocusAxisIndex + 1);
                                }
                            }
                        }
                        break;
                }
                // Reapplies focus after every arrow key, including moves that only changed the
                // stored row or column.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }

            // ====
            base.OnKeyDown(e);
        }

        /// <summary>
        /// 焦點移動
        /// </summary>
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
            // Names without '[' leave the focus state unchanged apart from the stored name.
            int nPos = m_szFocusComponent.IndexOf("[");
            if (nPos < 0) return;
            string szIndex = m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("[")).Replace(" ", "");

            // The slot number is the single character after "Axis", so only slots 1 to 9 can be
            // read.
            int nAxisIndex = Utility.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("Axis") + 4, 1));
            int nNowCol = Utility.FastIntParse(szIndex.Substring(1, szIndex.IndexOf("]") - 1));
            // The column is the first bracket pair and the row the last, after spaces are removed:
            // "[7][2]" gives column 7 and row 2.
            int nNowRow = Utility.FastIntParse(szIndex.Substring(szIndex.LastIndexOf("[") + 1, szIndex.LastIndexOf("]") - szIndex.LastIndexOf("[") - 1));
            // Converts the per-axis row to a page row: slot 3, row 2 becomes 2 + 4 = 6.
            nNowRow += ((nAxisIndex - 1) * m_nRowsPerAxis);

            // Rows past the last axis are ignored, and the focus axis is recomputed only when the
            // row really changes.
            if (((m_nTopRow + nNowRow) <= m_nTotalRows) && (m_nFocusRow != nNowRow))
            {
                m_nFocusRow = nNowRow;
                m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
            }
            // The column is checked against the focused axis's point range, so it is tested after
            // that axis may have been updated above.
            if (((m_nAxisTopCol[m_nFocusAxisIndex] + nNowCol) <= m_nAxisTotalCols[m_nFocusAxisIndex])
                && (m_nFocusCol != nNowCol))
            {
                m_nFocusCol = nNowCol;
            }
        }

        /// <summary>
        /// 跳到指定軸的原點位置
        /// </summary>
        public void GoToAxisHome()
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // 轉換座標號
            int nAxisID = Machine.Axis.GetID(m_szSupportAxesName[m_nFocusAxisIndex]);
            // The same parameter that GetDistanceFromHome treats as the home point picks the
            // number: axis ID 1 with a stored value of 50 jumps to 8000 + 200 + 50 = 8250.
            JumpToParamNo((8000
                + (nAxisID * 200))
                + Cnc.Param[1341 + nAxisID]);
        }

        /// <summary>
        /// 往前補償10點
        /// </summary>
        public void ShowPrev10Point()
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // Moves one ten-point window back only when not already at the first window, and
            // redraws only the focused axis.
            if (m_nAxisTopCol[m_nFocusAxisIndex] > 0)
            {
                m_nAxisTopCol[m_nFocusAxisIndex] -= m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                UpdateAxisData(m_nFocusAxisIndex + 1);
            }
        }

        /// <summary>
        /// 往後補償10點
        /// </summary>
        public void ShowNext10Point()
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // Moves forward only if the next window still starts inside the range: 90 + 10 < 100
            // fails, so top 90 stays.
            if ((m_nAxisTopCol[m_nFocusAxisIndex] + m_nColsPerPage) < m_nAxisTotalCols[m_nFocusAxisIndex])
            {
                m_nAxisTopCol[m_nFocusAxisIndex] += m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                UpdateAxisData(m_nFocusAxisIndex + 1);
            }
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// 往上翻頁
        /// </summary>
        protected override void PageUp()
        {
            if ((m_nTopRow - m_nRowsPerPage) >= 0)
            {
                m_nTopRow -= m_nRowsPerPage;
                // Paging always puts focus on the first row and first column, unlike the base,
                // which keeps the focus row.
                m_nFocusRow = 1;
                m_nFocusCol = 1;
                m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        /// <summary>
        /// 往下翻頁
        /// </summary>
        protected override void PageDown()
        {
            if ((m_nTopRow + m_nRowsPerPage) < m_nTotalRows)
            {
                m_nTopRow += m_nRowsPerPage;
                m_nFocusRow = 1;
                m_nFocusCol = 1;
                // Top row 6 gives (6 + 1 + 1)/2 - 1 = 3, the first axis on the second page.
                m_nFocusAxisIndex = ((m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis) - 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }
        /// <summary>
        /// 設定目前焦點行(相對於目前頁面)
        /// </summary>
        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            string szAxisIndex, szCol, szRow;
            // The slot comes from m_nFocusAxisIndex, not nRow, so callers must update that field
            // first: axis 4 maps to slot 2.
            int nAxisIndex = (m_nFocusAxisIndex % m_nAxesPerPage) + 1;

            szAxisIndex = nAxisIndex.ToString();
            szCol = nCol.ToString();
            // Odd page rows map to grid row 1 (positive) and even ones to row 2 (negative): nRow 4
            // gives 2 - 0 = 2.
            szRow = (m_nRowsPerAxis - (nRow % m_nRowsPerAxis)).ToString();
            m_ocb.SetFocusTo(String.Format("InpParamGrid_Axis{0}.Inp[{1}][{2}]", szAxisIndex, szCol, szRow));
        }

        /// <summary>
        /// 刷新軸顯示
        /// </summary>
        /// <param name="nAxisIndex">軸ID(由1開始算起)</param>
        private void UpdateAxisData(int nAxisIndex)
        {
            #region Variable Declarations

            int nAxisID;
            List<int> nPositiveArray, nNegativeArray;
            string szAxisIndex, szCol, szLabel, szLabelPrev, szLabelNext, szLabelHead, szLabPos, szLabNeg;
            string szLabelNo, szLabelDis, szStorage;
            int nStart, nEnd;

            #endregion

            #region Variable Initialization

            // 表格設定
            int nAxisPage = ((nAxisIndex - 1) % m_nAxesPerPage) + 1;
            // nAxisIndex is 1-based across the whole list; axis 5 maps to page slot ((5-1) % 3) +
            // 1 = 2.
            szAxisIndex = nAxisPage.ToString();
            szCol = "";

            szLabel = string.Format("Lab_Axis{0}", szAxisIndex);
            szLabelPrev = string.Format("Lab_ParamPrev_Axis{0}", szAxisIndex);
            szLabelNext = string.Format("Lab_ParamNext_Axis{0}", szAxisIndex);
            szLabelHead = string.Format("LabDisGrid_Axis{0}.Lab[0][1]", szAxisIndex);
            szLabPos = string.Format("InpParamGrid_Axis{0}.Lab[0][1]", szAxisIndex);
            szLabNeg = string.Format("InpParamGrid_Axis{0}.Lab[0][2]", szAxisIndex);
            szLabelNo = "";
            szLabelDis = "";
            szStorage = "";
            #endregion

            #region 刷新全頁

            if (nAxisIndex <= m_szSupportAxesName.Count)
            {
                // The list position is turned into a machine axis ID, because IndexArray2D is
                // ordered by ID, not by list position.
                nAxisID = Machine.Axis.GetID(m_szSupportAxesName[nAxisIndex - 1]);

                // 軸名正負表格標題
                nPositiveArray = ParamGroup.IndexArray2D[nAxisID * 2];
                nNegativeArray = ParamGroup.IndexArray2D[(nAxisID * 2) + 1];
                m_ocb.ComponentProperty[szLabel + ".Caption"] = m_szSupportAxesName[nAxisIndex - 1];
                m_ocb.ComponentProperty[szLabelHead + ".Visible"] = "True";
                m_ocb.ComponentProperty[szLabPos + ".Caption"] = ResMap.Lookup("Browser::SysParam_PitchError::Caption::Positive");
                m_ocb.ComponentProperty[szLabPos + ".Visible"] = "True";
                m_ocb.ComponentProperty[szLabNeg + ".Caption"] = ResMap.Lookup("Browser::SysParam_PitchError::Caption::Negative");
                m_ocb.ComponentProperty[szLabNeg + ".Visible"] = "True";

                // 正負號表格
                nStart = m_nAxisTopCol[nAxisIndex - 1];
                nEnd = m_nAxisTotalCols[nAxisIndex - 1];
                // The previous marker shows only when earlier points exist, and the next marker
                // only when points remain past this window.
                if (nStart == 0)
                {
                    m_ocb.ComponentProperty[szLabelPrev + ".Visible"] = "False";
                }
                else
                {
                    m_ocb.ComponentProperty[szLabelPrev + ".Visible"] = "True";
                }
                if (nStart + m_nColsPerPage >= nEnd)
                {
                    m_ocb.ComponentProperty[szLabelNext + ".Visible"] = "False";
                }
                else
                {
                    m_ocb.ComponentProperty[szLabelNext + ".Visible"] = "True";
                }

                // 逐行刷新參數表格
                for (int i = 1; i <= m_nColsPerPage; i++)
                {
                    // Columns past the axis's last point get blanked cells instead of bound
                    // inputs.
                    if ((nStart + i) <= nEnd)
                    {
                        // 序號
                        szCol = i.ToString();
                        szLabelNo = String.Format("LabNoGrid_Axis{0}.Lab[{1}][1]", szAxisIndex, szCol);
                        // Point numbers are 1-based: window 20, column 3 shows point 23, and the
                        // lists are read at index 22.
                        m_ocb.ComponentProperty[szLabelNo + ".Caption"] = (nStart + i).ToString();
                        m_ocb.ComponentProperty[szLabelNo + ".Visible"] = "True";

                        // 位置
                        szLabelDis = String.Format("LabDisGrid_Axis{0}.Lab[{1}][1]", szAxisIndex, szCol);
                        m_ocb.ComponentProperty[szLabelDis + ".Caption"] = GetDistanceFromHome(nAxisID, nStart + i).ToString();
                        m_ocb.ComponentProperty[szLabelDis + ".Visible"] = "True";

                        // 正
                        szStorage = String.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", szAxisIndex, szCol);
                        // The cell is bound to a parameter by storage text "P" followed by the
                        // spec number looked up through the axis's positive list.
                        m_ocb.ComponentProperty[szStorage + ".InputStorage"] = "P"
                            + ParamSpec[nPositiveArray[nStart + i - 1]].No.ToString();
                        m_ocb.ComponentProperty[szStorage + ".InputRange"] = ParamGroup.GetParamRange(
                            ParamSpec[nPositiveArray[nStart + i - 1]]);
                        m_ocb.ComponentProperty[szStorage + ".Enabled"] = "True";
                        m_ocb.ComponentProperty[szStorage + ".Visible"] = "True";

                        // 負
                        szStorage = String.Format("InpParamGrid_Axis{0}.Inp[{1}][2]", szAxisIndex, szCol);
                        m_ocb.ComponentProperty[szStorage + ".InputStorage"] = "P"
                            + ParamSpec[nNegativeArray[nStart + i - 1]].No.ToString();
                        m_ocb.ComponentProperty[szStorage + ".InputRange"] = ParamGroup.GetParamRange(
                            ParamSpec[nPositiveArray[nStart + i - 1]]);
                        m_ocb.ComponentProperty[szStorage + ".Enabled"] = "True";
                        m_ocb.ComponentProperty[szStorage + ".Visible"] = "True";
                    }
                    else
                    {
                        // 序號
                        szCol = i.ToString();
                        szLabelNo = String.Format("LabNoGrid_Axis{0}.Lab[{1}][1]", szAxisIndex, szCol);
                        // Blank cells stay visible with empty captions and no storage, so the grid
                        // keeps its shape.
                        m_ocb.ComponentProperty[szLabelNo + ".Caption"] = "";
                        m_ocb.ComponentProperty[szLabelNo + ".Visible"] = "True";

                        // 位置
                        szLabelDis = String.Format("LabDisGrid_Axis{0}.Lab[{1}][1]", szAxisIndex, szCol);
                        m_ocb.ComponentProperty[szLabelDis + ".Caption"] = "";
                        m_ocb.ComponentProperty[szLabelDis + ".Visible"] = "True";

                        // 正
                        szStorage = String.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", szAxisIndex, szCol);
                        m_ocb.ComponentProperty[szStorage + ".InputStorage"] = "";
                        m_ocb.ComponentProperty[szStorage + ".Visible"] = "False"; // 避免表格藍線干擾
                        m_ocb.ComponentProperty[szStorage + ".Visible"] = "True"; // 避免表格藍線干擾

                        // 負
                        szStorage = String.Format("InpParamGrid_Axis{0}.Inp[{1}][2]", szAxisIndex, szCol);
                        m_ocb.ComponentProperty[szStorage + ".InputStorage"] = "";
                        m_ocb.ComponentProperty[szStorage + ".Visible"] = "False"; // 避免表格藍線干擾
                        m_ocb.ComponentProperty[szStorage + ".Visible"] = "True"; // 避免表格藍線干擾
                    }
                }
            }
            else // 沒有軸
            {
                // An empty slot hides every label and input and clears the input storage, so
                // leftover bindings from a previous page cannot be edited.
                m_ocb.ComponentProperty[szLabel + ".Caption"] = "";
                m_ocb.ComponentProperty[szLabelPrev + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLabelNext + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLabelHead + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLabPos + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLabNeg + ".Visible"] = "False";
                for (int i = 1; i <= m_nColsPerPage; i++)
                {
                    szCol = i.ToString();
                    // 序號
                    szLabelNo = String.Format("LabNoGrid_Axis{0}.Lab[{1}][1]", szAxisIndex, szCol);
                    m_ocb.ComponentProperty[szLabelNo + ".Visible"] = "False";

                    // 位置
                    szLabelDis = String.Format("LabDisGrid_Axis{0}.Lab[{1}][1]", szAxisIndex, szCol);
                    m_ocb.ComponentProperty[szLabelDis + ".Visible"] = "False";

                    // 正
                    szStorage = String.Format("InpParamGrid_Axis{0}.Inp[{1}][1]", szAxisIndex, szCol);
                    m_ocb.ComponentProperty[szStorage + ".InputStorage"] = "";
                    m_ocb.ComponentProperty[szStorage + ".Visible"] = "False";

                    // 負
                    szStorage = String.Format("InpParamGrid_Axis{0}.Inp[{1}][2]", szAxisIndex, szCol);
                    m_ocb.ComponentProperty[szStorage + ".InputStorage"] = "";
                    m_ocb.ComponentProperty[szStorage + ".Visible"] = "False";
                }
            }
            #endregion

        }

        /// <summary>
        /// 計算補償點與原點的距離
        /// </summary>
        private string GetDistanceFromHome(int nAxisID, int nParamNo)
        {
            string s = "";
            // The home point is an index in the same 1-based numbering as nParamNo.
            int nHomePos = Cnc.Param[1341 + nAxisID];
            // The signed point offset from home is multiplied by the per-point interval read from
            // another parameter.
            double dDis = (nParamNo - nHomePos) * Cnc.Param[1321 + nAxisID];
            // The precision setting picks the divisor (1 → 100, 2 → 1000, 3 → 10000); any other
            // value leaves the raw product.
            switch (Machine.Param.CtrlPrecision)
            {
                case 1:
                    dDis /= 100.0;
                    break;
                case 2:

                    dDis /= 1000.0;
                    break;
                case 3:
                    dDis /= 10000.0;
                    break;
            }
            // Outside SI units the distance is divided by 25.4, the millimetre-to-inch factor.
            if (!Machine.State.isSI_Unit) dDis /= 25.4;
            // Keeps at most one decimal: point 23, home 20, interval 5000 and precision 2 give
            // 15000 / 1000 = 15, shown as "+15".
            s = String.Format("{0:0.#}", dDis);
            // Only positive values get a plus sign; zero shows as "0" and negatives already carry
            // "-".
            if (dDis > 0) s = "+" + s;
            return s;
        }

        #endregion
 	
    }
}
