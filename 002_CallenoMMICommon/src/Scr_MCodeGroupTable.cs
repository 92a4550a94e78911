/*
 * Edits the machine's M-code group table through a browser page laid out as groups (rows) by
 * M-code slots (columns). The table is read from TMCodeGroupTableZone each time the screen is
 * shown, changed in memory as the operator types into cells, and written back only when the save
 * action runs. Focus changes record the row and column of the current cell, and the edit and clear
 * steps index the table with those values. Each group keeps nNum as its highest used column and
 * the table keeps nNum as its highest used group, and FillMCodeTable shows only entries inside
 * those counts.
 */
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Implement MCodeGroupTable Screen methods.
    /// </summary>
    public class Scr_MCodeGroupTable : ScreenBase
    {
        #region private Members
        OCBrowser m_ocbMCodeTable;
        TMCodeGroupTableZone    m_MCodeGroupTableZone;
        TMCodeGroupTable        m_MCodeGroupTable;
        int m_nMaxMCodeGroup;
        int m_nMaxMCodePerGroup;
        int m_nRowNo;    //Ex: 2 in MCodeGroup.Inp_MCodeNo_3[2]
        int m_nColNo;    //Ex: 3 in MCodeGroup.Inp_MCodeNo_3[2]
        #endregion
        public Scr_MCodeGroupTable()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        #region Public Methods
        
        /// <Summary>
        /// On_Init is called when it's first time the screen shows.
        /// </Summary>
        public override void On_Init()
        {
            // When the screen is already loaded, this returns without building a second browser or
            // subscribing the handlers again.
            if (isLoaded)
            {
                return;
            }
            m_ocbMCodeTable = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbMCodeTable);
            m_ocbMCodeTable.HStretch = ReLayout.HStretch;
            m_ocbMCodeTable.VStretch = ReLayout.VStretch;
            m_ocbMCodeTable.Location = new System.Drawing.Point(0, 0);
            m_ocbMCodeTable.Size = new System.Drawing.Size(Width, Height);
            m_ocbMCodeTable.BorderStyle = BorderStyle.None;

            //Add Event Handler
            m_ocbMCodeTable.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_MCodeTable_OnFocusChanged);
            m_ocbMCodeTable.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_MCodeTable_OnRequestEdit);

            m_MCodeGroupTableZone = new TMCodeGroupTableZone();
            m_MCodeGroupTable = new TMCodeGroupTable();
            // The group and slot counts come from the zone object and bound every loop that walks
            // the table or the grid cells.
            m_nMaxMCodeGroup = m_MCodeGroupTableZone.nGroupCount;
            m_nMaxMCodePerGroup = m_MCodeGroupTableZone.nMCodeCount;

            m_ocbMCodeTable.LoadPage(Paths.Res.RePath(@"\Common\AppData\MCodeGroupTable.xml"), true);
        }

        /// <Summary>
        /// On_Show is called when the screen is about to be showed.
        /// </Summary>
        public override void On_Show()
        {   
            m_ocbMCodeTable.RefreshEnabled = true;
            // The table is re-read from the machine on every show, so in-memory edits that were
            // not saved are replaced by the stored table.
            FillGroupNoTitle();
            FillMCodeTable();
            m_ocbMCodeTable.SetFocusFirst();
        }

        /// <Summary>
        /// On_Hide is called when the screen is about to be hide.
        /// </Summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbMCodeTable.RefreshEnabled = false;
        }

        /// <Summary>
        /// SetChildFoucus is used to set the child object focus.
        /// </Summary>
        public override void SetChildFocus()
        {
            m_ocbMCodeTable.Focus();
        }


        #endregion

        #region Private Methods
     
        private void CreateSreen()
        {
            base.ScreenName = "MCodeGroupTable";       //The key	
            this.Text = "MCodeGroupTable";             //The label	                
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowMCodeGroupTable", new DoActionHandler(DoShowMCodeGroupTable));
            AddAction("DoSaveMCodeGroupTable", new DoActionHandler(DoSaveMCodeGroupTable));
            AddAction("DoClearFocusGroupMCode", new DoActionHandler(DoClearFocusGroupMCode));
            AddAction("DoClearAllMCode", new DoActionHandler(DoClearAllMCode));
        }

        private void DoShowMCodeGroupTable(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoSaveMCodeGroupTable(object sender, EventArgs e)        // Click SaveBtn
        {
            // The whole in-memory table is sent in one call. The return value only selects which
            // message is shown, and the in-memory table is kept either way.
            bool retVal = m_MCodeGroupTableZone.SetMCodeGroupTable(m_MCodeGroupTable);
            if (retVal == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::SaveFail"), ResMap.Lookup("MMI::MCodeGroupTable::Hint"));
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::SaveSuccess"), ResMap.Lookup("MMI::MCodeGroupTable::Hint"));
            }
        }

        private void DoClearFocusGroupMCode(object sender, EventArgs e)
        {
            // Yes/No
            string strMCodeGroup = ResMap.Lookup("MMI::MCodeGroupTable::ClearGroupNo") + m_nRowNo.ToString() + ResMap.Lookup("MMI::MCodeGroupTable::MCode");
            // The question includes the focused 1-based group number. Answering No leaves both the
            // table and the page untouched.
            DialogResult res = ShowMessageBox.Show( strMCodeGroup, ResMap.Lookup("MMI::MCodeGroupTable::Hint"), Frm_MMIMessageBox.InputButton.YesNo);
            if (res == DialogResult.No)
            {
                return;
            }

            // Clear MCode Group
            m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nNum = 0;
            // Every slot of the focused group is zeroed in the table and its cell is blanked on
            // the page, using the 1-based row in the cell name.
            for (int i = 0; i < m_nMaxMCodePerGroup; i++)
            {
                m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nMCode[i] = 0;
                m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (i + 1).ToString() + "[" + m_nRowNo.ToString() + "].Value"] = "";
            }

            // Focus_1 In_MCodeNo_1
            m_ocbMCodeTable.SetFocusTo("MCodeGroup.Inp_MCodeNo_1[" + m_nRowNo.ToString() + "]");
            
            // Set whole nNum
            for (int i = m_nMaxMCodeGroup - 1; i >= 0; --i)
            {
                // Groups are scanned from the last one down, and the first group with entries
                // gives the table's nNum as its 1-based position. Example: with only groups 1 and
                // 3 holding entries after the clear, nNum becomes 3.
                if (m_MCodeGroupTable.Table.MCodeGroup[i].nNum > 0)
                {
                    m_MCodeGroupTable.nNum = i + 1;
                    break;
                }
            }
        }

        private void DoClearAllMCode(object sender, EventArgs e)
        {
            //Yes / No
            DialogResult res = ShowMessageBox.Show( ResMap.Lookup("MMI::MCodeGroupTable::ClearAllMCode"), ResMap.Lookup("MMI::MCodeGroupTable::Hint"), Frm_MMIMessageBox.InputButton.YesNo);
            if (res == DialogResult.No)
            {
                return;
            }            

            // Clear nNum, all MCode 
            m_MCodeGroupTable.nNum = 0;
            // Every group's count and slot is reset and every cell is blanked, so the page and the
            // table agree without re-reading from the machine.
            for (int i = 0; i < m_nMaxMCodeGroup; i++)
            {
                m_MCodeGroupTable.Table.MCodeGroup[i].nNum = 0;
                for (int j = 0; j < m_nMaxMCodePerGroup; j++)
                {
                    m_MCodeGroupTable.Table.MCodeGroup[i].nMCode[j] = 0;
                    m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = "";
                }
            }

            // Focus_1
            m_ocbMCodeTable.SetFocusTo("MCodeGroup.Inp_MCodeNo_1[1]");
        }

        private void OCB_MCodeTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string cname = e.ComponentName;
            // Cell names look like MCodeGroup.Inp_MCodeNo_3[12]. The single character before '['
            // is the column ("3"), and the text between '[' and the final character is the row
            // ("12"). The column is therefore read as one digit only.
            int s = cname.IndexOf("[");
            m_nColNo = Utility.FastIntParse(cname.Substring(s - 1, 1));
            m_nRowNo = Utility.FastIntParse(cname.Substring(s + 1, cname.Length - (s + 1) - 1));
        }

        private void OCB_MCodeTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {            
            //OCBrowser Check
            if (m_ocbMCodeTable == null)
            {
                return;
            }
            // The event is marked handled on every path past this point, including when the input
            // is rejected.
            e.bHandled = true;

            //Call Main, Using Input Line
            string strOldInputValue = m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"];
            // This reads the operator's entry from the main input line into InputLineValue, which
            // the checks below use.
            RaiseReadInputLine(this, this);
            
            //Error Check
            if(!Utility.isPositiveInt(InputLineValue))
            {
                m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"] = strOldInputValue;
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::ErrNumberOnly"), ResMap.Lookup("MMI::MCodeGroupTable::Warning"));
                return;
            }
            
            //Error Check
            int nValue = Convert.ToInt32(InputLineValue);
            // Accepted values run from 0 to 9999 inclusive. Anything else restores the old cell
            // text and shows a range warning.
            if (nValue < 0 || nValue > 9999)
            {
                m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"] = strOldInputValue;
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::ErrInvalidRange"), ResMap.Lookup("MMI::MCodeGroupTable::Warning"));
                return;
            }

            //Insert New Input Value Into Table
            InsertToTable(nValue);
            // The cell shows the text of the parsed number rather than the raw input.
            m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"] = nValue.ToString();
        }

        /// <summary>
        /// Writes the value at the focused row and column and raises the counts so that it is
        /// included. Example: entering 5 in column 3 of group 2 with blank cells sets that group's
        /// nNum to 3 and the table's nNum to at least 2. It also sets nMCode[2] to 5, and sets
        /// nMCode[1] and nMCode[0] to -1 because their cells are blank.
        /// </summary>
        private void InsertToTable(int nValue)
        {
            //Set nNum
            if (m_nColNo > m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nNum)
            {
                m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nNum = m_nColNo;
            }
            if (m_nRowNo > m_MCodeGroupTable.nNum)
            {
                m_MCodeGroupTable.nNum = m_nRowNo;
            }

            //Insert MCode to Table
            m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nMCode[m_nColNo - 1] = nValue;
            
            //Clear empty MCode
            for (int i = m_nColNo - 1; i > 0; i--)
            {
                // This walks the columns to the left of the edited one. Any column whose cell is
                // blank is stored as -1, which FillMCodeTable later shows as an empty cell.
                string Temp = m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + i.ToString() + "[" + m_nRowNo.ToString() + "].Value"];
                if (Temp.Length == 0)
                {
                    m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nMCode[i-1] = -1;
                }
            }
        }

        private void FillMCodeTable()
        {
            //Get nMCode from machine
            m_MCodeGroupTable = m_MCodeGroupTableZone.GetMCodeGroupTable();

            //Clear all MCode Grid
            for (int i = 0; i < m_nMaxMCodeGroup; i++)
            {
                // Every cell is blanked first, so cells beyond the new counts do not keep text
                // from an earlier show.
                for (int j = 0; j < m_nMaxMCodePerGroup; j++)
                {
                     m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = "";
                }                
            }

            //Show MCodeTable
            for (int i = 0; i < m_nMaxMCodeGroup; i++)
            {
                // Display stops at the table's group count and, within each group, at that group's
                // own count. Entries past those counts are not shown.
                if (i + 1 > m_MCodeGroupTable.nNum)
                {
                    break;
                }

                for (int j = 0; j < m_nMaxMCodePerGroup; j++)
                {
                    if (j + 1 > m_MCodeGroupTable.Table.MCodeGroup[i].nNum)
                    {
                        break;
                    }
                    int nTemp = m_MCodeGroupTable.Table.MCodeGroup[i].nMCode[j];
                    // Negative slots, such as the -1 placeholders written by InsertToTable,
                    // display as blank cells.
                    if (nTemp < 0)
                    {
                        m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = "";
                    }
                    else
                    {
                        m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = nTemp.ToString();
                    }
                }
            }
        }

        private void FillGroupNoTitle()
        {
            for (int i = 1; i <= m_nMaxMCodeGroup; i++)
            {
                // Group labels are numbered from 1 to match the row index used in the cell names.
                m_ocbMCodeTable.ComponentProperty["MCodeGroup.Lab_GroupNo[" + i.ToString() + "].Caption"] = i.ToString();
            }
        }

        #endregion
    }
}
