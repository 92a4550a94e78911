/*
 * Shows system parameters as a 16 by 16 grid of bits on an OCBrowser page, one parameter per row
 * and one bit per column, and writes a parameter back when a bit cell is edited. FillData reads
 * each visible row's value from Cnc.Param and fills its number, title, hex value and bit cells.
 * FillPageNo and JumpToParamNo keep paging consistent through the base fields m_nTopRow and
 * m_nFocusRow. Focus changes record the focused component name, which UpdateBitCmt parses to show
 * that bit's comment. OnEditorClose validates a 0 or 1 entry, rebuilds the row's value from its 16
 * cells and stores it.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Machine;
using System.Windows.Forms;
namespace Calleno.MMICommon
{
    public class RBitParamDisplay : ParamDisplayBase
    {
        public RBitParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // Both are 16 because each parameter is shown as 16 bits. FillData's bit string and
            // OnEditorClose's loop assume 16 columns.
            m_nRowsPerPage = 16;
            m_nColsPerPage = 16;
        }
        public override void Show()
        {
            // Total rows come from the group's parameter count and are set before base.Show runs.
            m_nTotalRows = ParamGroup.Paramsize;
            base.Show();
            m_ocb.Focus();
        }

        #region FillData
        public override void FillData()
        {
            if (ParamGroup == null || ParamSpec == null)
                return;

            try
            {
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    bool isNoneParam = false;
                    string szRow = i.ToString();
                    string szParamNoSel = String.Format("ParamGrid.Lab_ParamNo[{0}]", szRow);
                    string szParamNameSel = String.Format("ParamGrid.Lab_ParamTitle[{0}]", szRow);
                    string szParamValSel = String.Format("ParamGrid.Lab_ParamVal[{0}]", szRow);
                    string szParamBitSel = "";

                    // m_nTopRow is the zero-based index of the page's first entry, so screen row i
                    // shows entry m_nTopRow + i - 1. Rows past the end are blanked in the else
                    // branch.
                    if ((m_nTopRow + i) <= m_nTotalRows)
                    {
                        int idx = ParamGroup.IndexArray[m_nTopRow + i - 1];

                        int nReadVal = Cnc.Param[ParamSpec[idx].No];
                        // Values outside 0 to 65535 do not fit 16 bits. The row still shows its
                        // number and title, but its hex caption and bit cells are blanked, greyed
                        // and disabled.
                        if (nReadVal < 0 || nReadVal > 65535)
                        {
                            isNoneParam = true;
                        }

                        m_ocb.ComponentProperty[szParamNoSel + ".Caption"] = ParamSpec[idx].No.ToString();
                        m_ocb.ComponentProperty[szParamNameSel + ".Caption"] = ParamGroup.GetParamTitle(ParamSpec[idx]);
                        m_ocb.ComponentProperty[szParamValSel + ".Caption"] = "0x" + nReadVal.ToString("X4");

                        // Column j shows character j - 1, so column 1 is bit 15 and column 16 is
                        // bit 0. For example, 5 becomes "0000000000000101", setting columns 14 and
                        // 16.
                        String szReadVal = Convert.ToString(nReadVal, 2).PadLeft(16, '0');
                        // Only longer strings, from out-of-range values such as 65536 (17 digits),
                        // are cut to their last 16 characters; those rows are blanked anyway.
                        if (szReadVal.Length > m_nColsPerPage)
                        {
                            szReadVal = szReadVal.Substring(szReadVal.Length - 16, 16);
                        }

                        for (int j = 1; j <= m_nColsPerPage; j++)
                        {
                            szParamBitSel = String.Format("ParamGrid.Inp_Param[{0}][{1}]", szRow, j.ToString());
                            if (isNoneParam == true)
                            {
                                m_ocb.ComponentProperty[szParamBitSel + ".Enabled"] = "False";
                                m_ocb.ComponentProperty[szParamBitSel + ".BackColor"] = "128,128,128";
                                m_ocb.ComponentProperty[szParamBitSel + ".Value"] = "";
                                m_ocb.ComponentProperty[szParamValSel + ".Caption"] = "";
                            }
                            else
                            {
                                m_ocb.ComponentProperty[szParamBitSel + ".Enabled"] = "True";
                                m_ocb.ComponentProperty[szParamBitSel + ".BackColor"] = "0,0,255";
                                m_ocb.ComponentProperty[szParamBitSel + ".Value"] = szReadVal[j - 1].ToString();
                            }
                        }
                    }
                    else
                    {
                        m_ocb.ComponentProperty[szParamNoSel + ".Caption"] = "";
                        m_ocb.ComponentProperty[szParamNameSel + ".Caption"] = "";
                        m_ocb.ComponentProperty[szParamValSel + ".Caption"] = "";
                        for (int j = 1; j <= m_nColsPerPage; j++)
                        {
                            szParamBitSel = String.Format("ParamGrid.Inp_Param[{0}][{1}]", szRow, j.ToString());
                            m_ocb.ComponentProperty[szParamBitSel + ".Value"] = "";
                            m_ocb.ComponentProperty[szParamBitSel + ".Enabled"] = "False";
                            m_ocb.ComponentProperty[szParamBitSel + ".BackColor"] = "0,0,255";
                        }
                    }
                }
                // Refreshes the focused bit's comment because the row contents may have changed.
                // An exception anywhere above shows a message and skips FillPageNo.
                UpdateBitCmt();
            }
            catch
            {
                ShowMessageBox.Show("Error: SysParam => FillParamData");
                return;
            }
            FillPageNo();
        }
        #endregion

        #region FillPageNo
        public override void FillPageNo()
        {
            // Ceiling division: 35 rows at 16 per page gives 2 full pages plus 1, so 3.
            int nTotalPages = m_nTotalRows / m_nRowsPerPage;
            if ((m_nTotalRows % m_nRowsPerPage) != 0) nTotalPages++;

            if (Str.Equ(m_ocb.ComponentProperty["lbl_TotalPageNumber.Visible"], "TRUE"))
                m_ocb.ComponentProperty["lbl_TotalPageNumber.Caption"] = nTotalPages.ToString();

            if (Str.Equ(m_ocb.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // The current page is one-based: top row 32 gives 32 / 16 + 1 = 3.
                m_ocb.ComponentValue["Inp_ParamPageNo"] = m_nTopRow / m_nRowsPerPage + 1;
                m_ocb.ComponentProperty["Inp_ParamPageNo.InputRange"] = "1~" + nTotalPages.ToString();
            }
        }
        #endregion

        #region JumpToParamNo
        public override void JumpToParamNo(int nParamNo)
        {
            int Row = -1;
            int Col = -1;
            // Row is treated as zero-based: Row 20 puts the page top at 16 and focuses screen row
            // 5. An unknown parameter number leaves the view unchanged.
            if (!ParamGroup.isParamExist(nParamNo, ref Row, ref Col)) return;
            m_nTopRow = (Row / m_nRowsPerPage) * m_nRowsPerPage;
            m_nFocusRow = (Row % m_nRowsPerPage) + 1;
            SetGridFocusTo(m_nFocusRow, 1);
            FillData();
        }
        #endregion

        #region OnFocusChanged
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
            // Components without a bracket, such as the page number box, clear the bit comment
            // instead of showing one.
            int nR = m_szFocusComponent.IndexOf("[");
            if (nR < 0)
            {
                m_ocb.ComponentProperty["lbl_BitCmt.Caption"] = "";
                return;
            }
            UpdateBitCmt();
        }
        #endregion

        #region OnRequestEdit
        public override bool OnRequestEdit()
        {
            // The page number box is always editable; other components defer to the base class.
            if (m_szFocusComponent == "Inp_ParamPageNo")
                return true;

            return base.OnRequestEdit();
        }
        #endregion

        #region OnEditorClose
        public override void OnEditorClose()
        {
            // Anything other than 0 or 1 puts the cell back to its value from before the edit.
            if (CheckInpFormatValid() == false)
            {
                m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szOldValueBackup;
                return;
            }
            m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szInputValue;

            // The text between the first brackets is the screen row, e.g. "3" from
            // "ParamGrid.Inp_Param[3][7]".
            string sRow = m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("[") + 1,
                                                       m_szFocusComponent.IndexOf("]") - m_szFocusComponent.IndexOf("[") - 1);

            int Result = 0;

            try
            {
                int iParam = Utility.IntParse(m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + sRow + "].Caption"]);

                // Rebuilds the value from all 16 cells of the row. Shift binds looser than
                // subtraction, so cell i adds value << (16 - i): cell 1 adds 0x8000 and cell 16
                // adds 1.
                for (int i = 1; i <= 16; i++)
                {
                    int value = Utility.IntParse(m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + sRow + "][" + i.ToString() + "].Value"]);
                    Result = Result + (value << 16 - i);
                }

                // The hex caption is refreshed from Cnc.Param after the write. Any parse or write
                // exception restores the edited cell's old value.
                Cnc.Param[iParam] = Result;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamVal[" + sRow + "].Caption"] = "0x" + Cnc.Param[iParam].ToString("X4");
            }
            catch
            {
                m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szOldValueBackup;
            }
        }
        #endregion

        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            // Only the row is used: nCol is ignored and focus goes to that row's Inp_Param
            // component.
            m_ocb.SetFocusTo(String.Format("ParamGrid.Inp_Param[{0}]", nRow.ToString()));
        }

        #region UpdateBitCmt
        void UpdateBitCmt()
        {
            if (m_szFocusComponent.Length > 0 && m_szFocusComponent.IndexOf("[") >= 0)
            {
                int sRow = Utility.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("[") + 1,
                                                       m_szFocusComponent.IndexOf("]") - m_szFocusComponent.IndexOf("[") - 1));
                // The column comes from the last bracket pair, so for a name with a single pair,
                // row and column both come from it.
                int sCol = Utility.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.LastIndexOf("[") + 1,
                                                       m_szFocusComponent.LastIndexOf("]") - m_szFocusComponent.LastIndexOf("[") - 1));
                // Made zero-based so that 15 - sCol gives the bit number: column 1 is bit 15,
                // column 16 is bit 0.
                sCol--;

                int sParam = Utility.FastIntParse(m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + sRow.ToString() + "].Caption"]);

                string Rcomment = "R";
                // Numbers 3401 to 3420 map by subtracting 3320 (3401 gives R81); all others
                // subtract 2620 (2700 gives R80). The result forms keys such as
                // "MLCRBitCmt::R81.15".
                if (sParam <= 3420 && sParam >= 3401)
                { Rcomment = Rcomment + (sParam - 3320).ToString(); }
                else
                { Rcomment = Rcomment + (sParam - 2620).ToString(); }

                m_ocb.ComponentProperty["lbl_BitCmt.Caption"] = ResMap.Lookup("MLCRBitCmt::" + Rcomment + "." + (15 - sCol));
            }
        }
        #endregion

        #region Private method

        /// <summary>
        /// Accepts only text that Convert.ToInt32 parses to exactly 0 or 1, and shows a warning box
        /// otherwise.
        /// </summary>
        private bool CheckInpFormatValid()
        {
            int nInputVal;
            try
            {
                nInputVal = Convert.ToInt32(m_szInputValue);
            }
            catch
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
                return false;
            }

            if ((nInputVal != 0) && (nInputVal != 1))
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
                return false;
            }

            return true;
        }

        #endregion
    }
}
