/*
 * Shows a parameter group as a paged grid in a browser page. Each visible row i (1-based) has a
 * number label, a title label and an input, addressed by component names such as
 * "ParamGrid.Inp_Param[i]". m_nTopRow is the zero-based position of the first row shown. FillData
 * maps each row through ParamGroup.IndexArray into ParamSpec, and FillPageNo then derives the page
 * count and current page. Jumping to a parameter number or editing the page-number field moves
 * m_nTopRow and refills. Focus changes track the current row and recolor its number and title
 * labels.
 */
using System;
// Calleno
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class NormalParamDisplay : ParamDisplayBase
    {
        public NormalParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // The grid's "Repeat" attribute, when present, sets the rows per page; when it is
            // absent the base class value stays.
            string _szRepeat;
            _szRepeat = CustomApi.GetXmlAttributeValue(szXmlFile, "Grid", "Repeat");
            if (_szRepeat.Length != 0)
            {
                m_nRowsPerPage = Utility.IntParse(_szRepeat);
            }
            m_szNoForeColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamNo", "ForeColor");
            m_szNoBackColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamNo", "BackColor");
            m_szTitleForeColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamTitle", "ForeColor");
            m_szTitleBackColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamTitle", "BackColor");
            // Colors are "R,G,B" strings; each one missing from the XML falls back to a fixed
            // default.
            if (m_szNoForeColor.Length == 0)
            {
                m_szNoForeColor = "128,0,0";
            }
            if (m_szNoBackColor.Length == 0)
            {
                m_szNoBackColor = "255,255,0";
            }
            if (m_szTitleForeColor.Length == 0)
            {
                m_szTitleForeColor = "128,128,128";
            }
            if (m_szTitleBackColor.Length == 0)
            {
                m_szTitleBackColor = "255,255,0";
            }
        }
        /// <summary>
        /// Row whose labels were last recolored; it starts at 1, so the first focus change restores
        /// row 1.
        /// </summary>
        private int m_nPreFocusRow = 1;
        private string m_szNoForeColor = "";
        private string m_szNoBackColor = "";
        private string m_szTitleForeColor = "";
        private string m_szTitleBackColor = "";

        #region MSC_Public
        public override void Show()
        {
            // Recomputed on each show, so the row count follows the group currently set.
            m_nTotalRows = ParamGroup.Paramsize;

            // With an empty group every row gets its normal colors back, so no highlight is left
            // over.
            if (m_nTotalRows == 0)
            {
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    ChangeRowColor(i, 0);
                }
            }

            base.Show();
        }
        public override void FillData()
        {
            // Nothing is drawn until both the group and the specs are set.
            if (ParamGroup == null || ParamSpec == null) { return; }

            // Page updates are suspended while the rows are rewritten, and registered again on
            // both the success and the error path.
            m_ocb.UnRegisterPageUpdateInfo();

            try
            {
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    string _Index = i.ToString();
                    // Example: 25 parameters, 10 rows per page, top row 20: rows 1 to 5 show
                    // IndexArray[20] to [24], and rows 6 to 10 are blanked and disabled.
                    if (m_nTopRow + i <= m_nTotalRows)
                    {
                        int _nRow = ParamGroup.IndexArray[m_nTopRow + i - 1];
                        string _szTitle = ParamGroup.GetParamTitle(ParamSpec[_nRow]);
                        // Falls back to the spec's own title when the group supplies none.
                        if (_szTitle.Length == 0)
                        {
                            _szTitle = ParamSpec[_nRow].Title;
                        }
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + _Index + "].Caption"] = ParamSpec[_nRow].No.ToString();
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + _Index + "].Caption"] = _szTitle;
                        // The input binds to storage "P" plus the parameter number, e.g. "P120".
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + _Index + "].InputStorage"] = "P" + ParamSpec[_nRow].No.ToString();
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + _Index + "].InputRange"] = ParamGroup.GetParamRange(ParamSpec[_nRow]);
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + _Index + "].Enabled"] = "True";
                    }
                    else
                    {
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + _Index + "].Caption"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + _Index + "].Caption"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + _Index + "].InputStorage"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + _Index + "].InputRange"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + _Index + "].Enabled"] = "False";
                    }
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: SysParam => FillParamData");
                this.m_ocb.RegisterPageUpdateInfo();
                FillPageNo();
                return;
            }
            this.m_ocb.RegisterPageUpdateInfo();
            FillPageNo();
            return;
        }
        public override void FillPageNo()
        {
            // Ceiling division: 25 rows at 10 per page gives 2, plus 1 for the remainder, so 3
            // pages.
            int _nTotalPageNumber = m_nTotalRows / m_nRowsPerPage;    // 總頁數
            if (m_nTotalRows % m_nRowsPerPage != 0)
            {
                _nTotalPageNumber++;
            }
            // 是否有總頁數欄位
            if (Str.Equ(m_ocb.ComponentProperty["lbl_TotalPageNumber.Visible"], "TRUE"))
            {
                // Written only when the page shows the total-page label; the page-number field
                // below is checked the same way.
                m_ocb.ComponentProperty["lbl_TotalPageNumber.Caption"] = _nTotalPageNumber.ToString();
            }
            // 是否有當前頁數欄位
            if (Str.Equ(m_ocb.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // Current page from the top row, e.g. top row 20 at 10 per page gives page 3.
                m_ocb.ComponentValue["Inp_ParamPageNo"] = (m_nTopRow / m_nRowsPerPage) + 1;
                m_ocb.ComponentProperty["Inp_ParamPageNo.InputRange"] = "1~" + _nTotalPageNumber.ToString();
            }
            return;
        }
        public override void JumpToParamNo(int nParamNo)
        {
            int _nRow = -1;
            int _nIndex = -1;
            // A number not in the group leaves the view unchanged.
            if (!ParamGroup.isParamExist(nParamNo, ref _nRow, ref _nIndex)) { return; }
            // Aligns the top row to the start of the page that holds the parameter, e.g. position
            // 23 at 10 per page gives top row 20 and focus row 4.
            this.m_nTopRow = (_nRow / this.m_nRowsPerPage) * this.m_nRowsPerPage;
            this.m_nFocusRow = (_nRow % this.m_nRowsPerPage) + 1;
            this.SetGridFocusTo(this.m_nFocusRow, 1);
            this.FillData();
            return;
        }
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
            // Components outside the grid have no "[" in their name; for them the last row's
            // colors are restored and the focus row is kept.
            int _i = m_szFocusComponent.IndexOf("[");
            if (_i < 0) 
            {
                ChangeRowColor(m_nPreFocusRow, 0);
                return; 
            }
            // Reads the text between "[" and the last character, so "ParamGrid.Inp_Param[4]" gives
            // row 4; this relies on the name ending in "]".
            int _nEditRow = Utility.FastIntParse(m_szFocusComponent.Substring(_i + 1, m_szFocusComponent.Length - _i - 2));
            // Restores the previous row before highlighting the new one, then records the new row
            // for the next change.
            ChangeRowColor(m_nPreFocusRow, _nEditRow);
            m_nFocusRow = _nEditRow;
            m_nPreFocusRow = _nEditRow;
        }

        /// <summary>
        /// Returns true for the page-number field without going through the base class check.
        /// </summary>
        public override bool OnRequestEdit()
        {
            // Special case
            if (this.m_szFocusComponent == "Inp_ParamPageNo")
            {
                return true;
            }
            // Base
            return base.OnRequestEdit();
        }
        public override void OnEditorClose()
        {
            // Parameter Page Number

            if (Str.Equ(m_ocb.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // Same page count as FillPageNo.
                int _nTotalPageNumber = m_nTotalRows / m_nRowsPerPage;    // 總頁數
                if (m_nTotalRows % m_nRowsPerPage != 0)
                {
                    _nTotalPageNumber++;
                }
                string _szPageNo = m_ocb.ComponentProperty["Inp_ParamPageNo.Value"];
                try
                {
                    int _nCurPageNo = Utility.IntParse(_szPageNo);
                    // Clamps into range, e.g. with 3 pages an input of 7 gives 3 and an input of 0
                    // or below gives 1; with no rows the count is 0, so the result is 1.
                    if (_nCurPageNo > _nTotalPageNumber)
                    {
                        _nCurPageNo = _nTotalPageNumber;
                    }
                    if (_nCurPageNo <= 0)
                    {
                        _nCurPageNo = 1;
                    }
                    // Refills only when the page actually changes.
                    if (this.m_nTopRow != (_nCurPageNo - 1) * this.m_nRowsPerPage)
                    {
                        this.m_nTopRow = (_nCurPageNo - 1) * this.m_nRowsPerPage;
                        FillData();
                    }
                }
                catch
                {
                    // When the text does not parse, the field is reset to the current page.
                    m_ocb.ComponentValue["Inp_ParamPageNo"] = (int)(m_nTopRow / m_nRowsPerPage) + 1;
                }
            }
            return;
        }
        #endregion
        #region MSC_Protected

        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            // Only the row selects the input; the column argument plays no part.
            this.m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_Param[{0}]", nRow.ToString()));
        }

        #endregion
        /// <summary>
        /// A row number of 0 skips that half, so (row, 0) only restores and (0, row) only
        /// highlights.
        /// </summary>
        private void ChangeRowColor(int nOldRow, int nNewRow)
        {
            string _szRow = "";
            if (nOldRow != 0)
            {
                _szRow = nOldRow.ToString();
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + _szRow + "].ForeColor"] = m_szNoForeColor;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + _szRow + "].BackColor"] = m_szNoBackColor;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + _szRow + "].ForeColor"] = m_szTitleForeColor;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + _szRow + "].BackColor"] = m_szTitleBackColor;
            }

            // The highlight uses fixed colors, which equal the defaults taken when the XML sets no
            // normal colors.
            if (nNewRow != 0)
            {
                _szRow = nNewRow.ToString();
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + _szRow + "].ForeColor"] = "128,0,0";
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + _szRow + "].BackColor"] = "255,255,0";
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + _szRow + "].ForeColor"] = "128,128,128";
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + _szRow + "].BackColor"] = "255,255,0";
            }
        }

    }
}
