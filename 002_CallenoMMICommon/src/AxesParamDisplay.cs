/*
 * Presents axis-specific parameters as a paged grid in the browser form. Parameters are the rows
 * and axes are the columns, with three axis columns per page. Show takes the row count from
 * ParamInfo, or marks the data invalid, and then leaves display to the base class. FillData
 * redraws the axis headers and every row slot of the current page by writing component properties
 * through m_ocb. Focus is kept as a page origin (m_nTopRow, m_nTopCol) plus a 1-based slot within
 * the page (m_nFocusRow, m_nFocusCol); arrow keys, OnFocusChanged and JumpToParamNo all update
 * this pair, and the grid is refilled whenever the column page changes. A global 1-based row or
 * column is the origin plus the slot, and ParamInfo is indexed zero-based as [column, row].
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// A column's position in m_szSupportAxesName decides its page and slot in JumpToParamNo, and
    /// the list also supplies a header when ParamInfo has no title for that column.
    /// </summary>
    public class AxesParamDisplay : ParamDisplayBase
    {
        //0.0.0.0  支援軸別參數顯示基本型態
        List<string> m_szSupportAxesName = Machine.Axis.SupportAxesName;
        /// <summary>
        /// Rows per page come from the Repeat attribute of the Grid element in the XML layout; if
        /// that attribute is empty, the base class value stays. Columns per page are fixed at
        /// three, and the total column count starts as the visible axis count until FillData
        /// replaces it with ParamInfo.ColSize.
        /// </summary>
        public AxesParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            string szAttrValue;
            szAttrValue = CustomApi.GetXmlAttributeValue(szXmlFile, "Grid", "Repeat");
            if (szAttrValue.Length != 0)
            {
                m_nRowsPerPage = Utility.IntParse(szAttrValue);
            }
            m_nColsPerPage = 3;
            m_nTotalCols = Machine.Axis.CountOfVisible;
        }

        public override void Show()
        {
            
            // A missing ParamInfo leaves m_bDataValid false, so FillData shows the load-failure
            // message and key handling and jumps do nothing.
            if (ParamInfo == null)
            {
                m_bDataValid = false;
            }
            else
            {
                m_nTotalRows = ParamInfo.RowSize;
            }
                    
            base.Show();
        }
       
        public override void FillData()
        {
            if (m_bDataValid == false)
            {
                ShowMessageBox.Show(ParamGroup.GroupName + " " + ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }

            // The column count is refreshed before the headers are drawn, because UpdateAxisLabel
            // uses it to choose the next-page label and to blank the unused header slots.
            m_nTotalCols = ParamInfo.ColSize;
            UpdateAxisLabel();

            try
            {
                // Every row slot of the page is written, including slots past the last parameter,
                // so text left from a previous page is cleared.
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    UpdateTitleOfRow(i);
                    UpdateColComponentOfRow(i);
                }
            }
            catch
            {
                // Any exception while filling the rows is reported with a fixed message, and the
                // grid is left partly filled.
                ShowMessageBox.Show("Error: SysParam => FillParamData");
            }
        }
       
        public override void JumpToParamNo(int nParamNo)
        {
            if (m_bDataValid == false)
            {
                return;
            }
            int nRow = -1;
            int nCol = -1;
            // isParamExist reports the zero-based row and column of the parameter within the
            // group; a number that is not in the group is ignored without a message.
            if (ParamGroup.isParamExist(nParamNo, ref nRow, ref nCol) == false)
            {
                return;
            }
            else
            {
                if (!Machine.Axis.isEnable(nCol) || !Machine.Axis.isVisible(nCol))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AxisNotOpen"));
                    return;
                }
                // Example with 8 rows per page: nRow 19 gives top row 16 and focus row 4 (19 % 8 +
                // 1), because focus rows are 1-based.
                m_nTopRow = nRow / m_nRowsPerPage * m_nRowsPerPage;
                m_nFocusRow = nRow % m_nRowsPerPage + 1;
                // The column page is found by matching the axis name against the supported-axis
                // list rather than by using nCol directly. For example, a name at list index 4
                // gives top column 3 and focus column 2. If no name matches, the column page stays
                // as it was.
                for (int i = 0; i < m_szSupportAxesName.Count; i++)
                {
                    if (Machine.Axis.GetName(nCol) == m_szSupportAxesName[i])
                    {
                        m_nTopCol = i / m_nColsPerPage * m_nColsPerPage;
                        m_nFocusCol = i % m_nColsPerPage + 1;
                        break;
                    }
                }
                // Focus is set first; FillData then redraws the page that the new origin points
                // to.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
   
                // Switches the function-key menu to ErrorCompensation unless that menu is already
                // active.
                if (CustomApi.Fbr_FunctionKey.ActiveFenu.Equals("ErrorCompensation") == false)
                {
                    CustomApi.Fbr_FunctionKey.LinkTo("ErrorCompensation");
                }
            }
        }

        /// <summary>
        /// The arrow keys move the 1-based focus within the page and are marked handled; every key,
        /// arrow or not, is still passed to the base class.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            if (m_bDataValid == false)
            {
                return;
            }
            if ((e.KeyCode == Keys.Up) || (e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Left) || (e.KeyCode == Keys.Right))
            {
                e.Handled = true;
                switch (e.KeyCode)
                {
                    // Moving up from row 1 wraps to the bottom slot. On a partial last page it
                    // wraps to the last real row instead: with 20 rows, 8 per page and top row 16,
                    // the focus goes to 20 % 8 = 4.
                    case Keys.Up:
                        if (m_nFocusRow > 0)
                        {
                            --m_nFocusRow;
                            if (m_nFocusRow == 0)
                            {
                                m_nFocusRow = m_nRowsPerPage;
                                if (m_nTopRow + m_nFocusRow > m_nTotalRows)
                                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                            }
                        }
                        break;
                    // Moving past the last slot or the last parameter wraps to row 1 of the same
                    // page; the vertical keys never change m_nTopRow.
                    case Keys.Down:
                        ++m_nFocusRow;
                        if (m_nFocusRow > m_nRowsPerPage || m_nTopRow + m_nFocusRow > m_nTotalRows)
                        {
                            m_nFocusRow = 1;
                        }
                        break;
                    // Moving left from slot 1 goes to the last slot of the previous column page
                    // and refills the grid; on the first page it stays at slot 1.
                    case Keys.Left:
                        if (m_nFocusCol > 0)
                        {
                            --m_nFocusCol;
                            if (m_nFocusCol == 0)
                            {
                                if (m_nTopCol == 0)
                                {
                                    m_nFocusCol = 1;
                                }
                                else
                                {
                                    m_nTopCol -= m_nColsPerPage;
                                    m_nFocusCol = m_nColsPerPage;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    FillData();
                                }
                            }
                        }
                        break;
                    // The focus moves right only while a real column lies to its right. Passing
                    // slot three opens the next column page at slot 1: with 5 columns, slot 3 on
                    // top 0 goes to top 3, slot 1.
                    case Keys.Right:
                        if (m_nTopCol + m_nFocusCol < m_nTotalCols)
                        {
                            ++m_nFocusCol;
                            if (m_nFocusCol > m_nColsPerPage)
                            {
                                if (m_nTopCol + m_nColsPerPage >= m_nTotalCols)
                                {
                                    m_nFocusCol = m_nColsPerPage;
                                }
                                else
                                {
                                    m_nTopCol += m_nColsPerPage;
                                    m_nFocusCol = 1;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    FillData();
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Focus is applied again after every arrow key so the grid always matches the
                // updated indices.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }
            base.OnKeyDown(e);
        }

        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            // The component name is formatted as Inp_XXXParam_3[8]
            // "Inp_XXXParam": the input box for axes
            // "3": the 3rd axis input box from left
            // "8": the 8th row of the grid from top
            m_szFocusComponent = e.ComponentName;
            int nLeftBracketPos = m_szFocusComponent.IndexOf("[");
            if (nLeftBracketPos < 0)
            {
                // Invalid focus component name
                return;
            }

            // The row is the text between '[' and the final character, and the column is the
            // single character just before '['. For example, Inp_AxisParam_2[5] gives row 5 and
            // column 2.
            int nRowFocusLocal = Utility.FastIntParse(m_szFocusComponent.Substring(nLeftBracketPos + 1, m_szFocusComponent.Length - nLeftBracketPos - 2));
            int nColFocusLocal = Utility.FastIntParse(m_szFocusComponent.Substring(nLeftBracketPos - 1, 1));
            // The stored focus changes only when the clicked cell lies within the real rows or
            // columns, so clicking a blank cell past the data keeps the previous focus.
            if (m_nTopRow + nRowFocusLocal <= m_nTotalRows && m_nFocusRow != nRowFocusLocal)
                m_nFocusRow = nRowFocusLocal;
            if (m_nTopCol + nColFocusLocal <= m_nTotalCols && m_nFocusCol != nColFocusLocal)
                m_nFocusCol = nColFocusLocal;
        }

        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            // Builds the same Inp_AxisParam_{col}[{row}] name that UpdateColComponentOfRow writes
            // to, using page-local 1-based indices.
            m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_AxisParam_{0}[{1}]", nCol.ToString(), nRow.ToString()));
        }

        void UpdateAxisLabel()
        {
            // The previous and next axis-page labels are shown only when columns exist before or
            // after the current three-column page.
            if (m_nTopCol == 0)
            {
                m_ocb.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                m_ocb.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }
            if (m_nTopCol + m_nColsPerPage >= m_nTotalCols)
            {
                m_ocb.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                m_ocb.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }

            for (int i = 1; i <= m_nColsPerPage; i++)
            {
                string szComponentName = string.Format("Lab_AxisHead_{0}.Caption", i);
                int colIndex = m_nTopCol + i;
                if (colIndex <= m_nTotalCols)
                {
                    // Each header uses the column title, or the supported-axis name at the same
                    // index when the title is null; slots past the last column are blanked.
                    string temp = ParamInfo.GetColumnTitle(colIndex - 1);
                    if (temp == null)
                    {
                        temp = m_szSupportAxesName[colIndex - 1];
                    }
                    m_ocb.ComponentProperty[szComponentName] = temp;
                }
                else
                {
                    m_ocb.ComponentProperty[szComponentName] = "";
                }
            }
        }

        /// <summary>
        /// Fills one page row's labels from column 0 of ParamInfo. Title goes to the
        /// parameter-number label and Description goes to the title label; rows beyond the total
        /// get empty strings.
        /// </summary>
        void UpdateTitleOfRow(int nRowIndex)
        {
            int nRowFocusGlobal = m_nTopRow + nRowIndex;
            string szComponentBaseTitle = string.Format("ParamGrid.Lab_ParamTitle[{0}]", nRowIndex);
            string szComponentBaseParamNo = string.Format("ParamGrid.Lab_ParamNo[{0}]", nRowIndex);
            string szTitle = "";
            string szParamNo = "";

            //如果此ROW超過最大值, 此時初始化Row上面的所有欄位
            if (nRowFocusGlobal <= m_nTotalRows)
            {
                if (ParamInfo[0, nRowFocusGlobal - 1].Title.Length > 0)
                    szParamNo = ParamInfo[0, nRowFocusGlobal - 1].Title;
                if (ParamInfo[0, nRowFocusGlobal - 1].Description.Length > 0)
                    szTitle = ParamInfo[0, nRowFocusGlobal - 1].Description;
            }

            m_ocb.ComponentProperty[szComponentBaseParamNo + ".Caption"] = szParamNo;
            m_ocb.ComponentProperty[szComponentBaseTitle + ".Caption"] = szTitle;
        }

        void UpdateColComponentOfRow(int nRowIndex)
        {
            int nRowFocusGlobal = m_nTopRow + nRowIndex;
            for (int i = 1; i <= m_nColsPerPage; ++i)
            {
                int nColFocusGlobal = m_nTopCol + i;
                string szComponentBase = string.Format("ParamGrid.Inp_AxisParam_{0}[{1}]", i, nRowIndex);
                // These defaults describe a disabled blank cell, which is what cells past the last
                // row or column keep.
                string szInputRange = "";
                string szValue = "";
                string szInputFormat = "Long";
                String szEnabledStatus = "False";
                String szInputStatus = "True";
                string szFontColor = "255,255,255";

                //如果此行超過最大值, 此時初始化此ROW上面的所有欄位
                if (nRowFocusGlobal <= m_nTotalRows && nColFocusGlobal <= m_nTotalCols)
                {
                    szEnabledStatus = "True";
                    // A cell with an empty Range is shown as read-only "---" text instead of a
                    // number.
                    if (ParamInfo[nColFocusGlobal - 1, nRowFocusGlobal - 1].Range.Length > 0)
                    {

                        bool bIsHex;
                        szInputRange = ParamInfo[nColFocusGlobal - 1, nRowFocusGlobal - 1].Range;
                        // the number from ncf here is actually int
                        int n4ByteNCFData = ParamInfo[nColFocusGlobal - 1, nRowFocusGlobal - 1].Value;
                        szValue = n4ByteNCFData.ToString();
                        // An H anywhere in the range, in either case, switches the cell to hex. It
                        // shows 4 digits normally and 8 when the parameter size is 4, so a value
                        // of 255 appears as 00FF or 000000FF.
                        bIsHex = (szInputRange.ToUpper().IndexOf("H") >= 0);
                        if (bIsHex)
                        {
                            string szInputFormatTemp, szHexStringFormat;
                            szInputFormatTemp = "Long:4H";
                            szHexStringFormat = "X4";
                            if (ParamInfo[nColFocusGlobal - 1, nRowFocusGlobal - 1].Size == 4)
                            {
                                szInputFormatTemp = "Long:8H";
                                szHexStringFormat = "X8";
                            }
                            szInputFormat = szInputFormatTemp;
                            szValue = ParamInfo[nColFocusGlobal - 1, nRowFocusGlobal - 1].Value.ToString(szHexStringFormat);
                        }

                        // A Property of 0 makes the cell non-inputable and draws it yellow instead
                        // of white.
                        if ((int)ParamInfo[nColFocusGlobal - 1, nRowFocusGlobal - 1].Property == 0)
                        {
                            szInputStatus = "False";
                            szFontColor = "255,255,0";
                        }


                    }
                    else
                    {
                        szInputStatus = "False";
                        szInputFormat = "String";
                        //若該列已經沒有東西則將文字初始化
                        szValue = "---";

                    }

                }
                // All six properties are written for every cell, so a reused cell never keeps
                // settings from a previous page.
                m_ocb.ComponentProperty[szComponentBase + ".InputRange"] = szInputRange;
                m_ocb.ComponentProperty[szComponentBase + ".InputFormat"] = szInputFormat;
                m_ocb.ComponentProperty[szComponentBase + ".Value"] = szValue;
                m_ocb.ComponentProperty[szComponentBase + ".Enabled"] = szEnabledStatus;
                m_ocb.ComponentProperty[szComponentBase + ".Inputable"] = szInputStatus;
                m_ocb.ComponentProperty[szComponentBase + ".ForeColor"] = szFontColor;
            }
        }


    }
}
