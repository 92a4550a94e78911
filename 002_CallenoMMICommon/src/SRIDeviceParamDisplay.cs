/*
 * Shows two grids of module columns for one station on one communication port: the modules the
 * device reports as installed, and the modules the parameter settings hold. In the settings grid,
 * a label turns red when it differs from the installed module. FillData fetches both station
 * records through the SRI remote interface and redraws the page of columns that starts after
 * m_nTopCol. Left/Right and PageUp/PageDown move that page and the focused cell. OnFocusChanged
 * turns the focused input's name into a row, column and module number, which OnEditorClose uses to
 * write an edited start address back to the station.
 */
using System;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 比較裝置資訊與參數設定
    /// </summary>
    public class SRIDeviceParamDisplay : ParamDisplayBase
    {
        /// <summary>
        /// Grid names are used as prefixes in component names; only ParamGrid carries the editable
        /// address inputs and the mismatch colouring.
        /// </summary>
        const String GRID_DEVICE_INFO = "InstallGrid";
        const String GRID_SYS_PARAM = "ParamGrid";

        /// <summary>
        /// Label colours as R,G,B strings: black for a setting that matches the installed module,
        /// red for one that differs.
        /// </summary>
        const String COLOR_BLACK = "0,0,0";
        const String COLOR_RED = "255,0,0";

        // common value
        private int m_nComNo = 0;
        /// <summary>
        /// Both must be set above zero through ComNo and StationNo before FillData; otherwise
        /// RefreshModuleInfo hides every column and clears the title.
        /// </summary>
        private int m_nStationNo = 0;

        // Attribute value
        private int m_nModuleNo = 0;
        /// <summary>
        /// The larger of the installed and configured module counts from the last successful
        /// refresh. It bounds the Right key and PageDown, and is reset to 0 when no station is
        /// selected.
        /// </summary>
        private int m_nModuleCount = 0;
        /// <summary>
        /// Result of the last edit: true only when the value changed and the station accepted it.
        /// An unchanged value or a failed write leaves it false.
        /// </summary>
        private bool m_isParamModified = false;
        //------------------------------------------------------------------------------------------------------

        /// <summary>
        /// 設定通訊埠編號
        /// </summary>
        public int ComNo
        {
            set { this.m_nComNo = value; }
        }

        /// <summary>
        /// 設定通訊站號編號
        /// </summary>
        public int StationNo
        {
            set { this.m_nStationNo = value; }
        }

        //------------------------------------------------------------------------------------------------------

        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="xmlFile">頁面檔路徑</param>
        public SRIDeviceParamDisplay(String xmlFile, OCBrowser OCB)
            : base(xmlFile, OCB)
        {
            // The page's Grid Repeat attribute sets how many module columns one page shows; when
            // it is absent, the base class's value is kept.
            String szRepeat = CustomApi.GetXmlAttributeValue(xmlFile, "Grid", "Repeat");
            if (szRepeat.Length != 0)
            {
                this.m_nColsPerPage = Utility.IntParse(szRepeat);
            }

            // Navigation allows at most 16 module columns over two rows: row 1 is the read start
            // address and row 2 the write start address. Columns within a page are counted from 1.
            this.m_nTotalCols = 16;
            this.m_nRowsPerPage = 2;
            this.m_nTotalRows = 2;
            this.m_nFocusRow = 0;
            this.m_nFocusCol = 0;
        }
        //------------------------------------------------------------------------------------------------------

        public Boolean isParamModified
        {
            get { return this.m_isParamModified; }
        }

        //------------------------------------------------------------------------------------------------------
        public void SetFocusToFirst()
        {
            m_ocb.SetFocusFirst();
        }
        //------------------------------------------------------------------------------------------------------
        public override void FillData()
        {
            RefreshModuleInfo();
        }
        //------------------------------------------------------------------------------------------------------
        public override void Focus()
        {
            // With no component focused yet, focus goes to the page's first component instead of
            // through the base class.
            if (this.m_szFocusComponent == "")
            {
                this.m_ocb.SetFocusFirst();
                return;
            }

            base.Focus();
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// DataGrid控制
        /// </summary>
        /// <param name="e"></param>
        public override void OnKeyDown(KeyEventArgs e)
        {
            //DataGrid左,右鍵
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                // Left and Right are marked handled. When focus is not on a bracketed grid input
                // they do nothing more, and the return also skips base.OnKeyDown.
                e.Handled = true;

                if (this.m_szFocusComponent.IndexOf("[") < 0)
                {   // 輸入欄位外,不做任何動作
                    return;
                }

                switch (e.KeyCode)
                {
                    case Keys.Left:     //Left
                        // Moving left past column 1 either stays on column 1 on the first page, or
                        // steps back one page and lands on that page's last column. Example with 4
                        // columns per page: TopCol 4 and FocusCol 1 become TopCol 0 and FocusCol
                        // 4.
                        if (m_nFocusCol > 0)
                        {
                            m_nFocusCol--;
                            if (m_nFocusCol == 0)
                            {
                                if (m_nTopCol == 0)     //TopCol==0就不移動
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
                    case Keys.Right:    //Right
                        // Right stops at the last module, since TopCol+FocusCol must stay below
                        // both 16 and m_nModuleCount. Passing the page edge moves to the next
                        // page's first column unless that page would start at or beyond 16.
                        // Example with 4 per page, TopCol 0, FocusCol 4 and 10 modules: FocusCol
                        // becomes 5, so TopCol becomes 4 and FocusCol 1.
                        if (m_nTopCol + m_nFocusCol < m_nTotalCols && m_nTopCol + m_nFocusCol < m_nModuleCount)
                        {
                            m_nFocusCol++;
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
                }

                // Focus is applied again even when the page did not change, so the focused input
                // matches the updated column.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol); // in case not move to other PAGE
            }

            // Runs for every other key, and for Left and Right on an input after they are marked
            // handled.
            base.OnKeyDown(e);
        }
        //------------------------------------------------------------------------------------------------------
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            // Component names look like ParamGrid.Inp_ReadStartAddress[3]. A name without a
            // bracket is not a grid input and leaves row, column and module number unchanged.
            this.m_szFocusComponent = e.ComponentName;

            int nLBracket = m_szFocusComponent.IndexOf("[");
            int nRow = 0, nCol = 0;

            if (nLBracket < 0)
            {
                return;
            }

            // Any bracketed name that does not contain Inp_ReadStartAddress is taken as row 2, the
            // write address.
            if (this.m_szFocusComponent.IndexOf("Inp_ReadStartAddress") > 0)
            {
                nRow = 1;
            }
            else
            {
                nRow = 2;
            }

            // Takes the text between the bracket and the final character, which assumes the name
            // ends with ]. Example: ...Inp_WriteStartAddress[12] gives 12.
            nCol = Utility.FastIntParse(m_szFocusComponent.Substring((nLBracket + 1), m_szFocusComponent.Length - nLBracket - 2));

            // Row and column are accepted only while they stay within the totals: 2 rows, and 16
            // columns counted from m_nTopCol.
            if (this.m_nTopRow + nRow <= this.m_nTotalRows && this.m_nFocusRow != nRow)
            {
                this.m_nFocusRow = nRow;
            }
            if ((this.m_nTopCol + nCol) <= this.m_nTotalCols && this.m_nFocusCol != nCol)
            {
                this.m_nFocusCol = nCol;
            }

            // The module number is 1-based across pages. Example: TopCol 4 and column 2 give
            // module 6. OnEditorClose sends edits for this module.
            this.m_nModuleNo = m_nTopCol + m_nFocusCol;
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 開啟鍵盤輸入時處理(值驗證)
        /// </summary>
        /// <returns>True:開啟鍵盤輸入(順序:OnRequestEdit>顯示 Text Input>OnEditorClose)</returns>
        public override Boolean OnRequestEdit()
        {
            // Keeps the value shown before editing, so OnEditorClose can detect an unchanged value
            // and restore the field when the write fails.
            this.m_szOldValueBackup = this.m_ocb.ComponentProperty[(this.m_szFocusComponent + ".Value")];

            return true;
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 離開鍵盤輸入時處理(值驗證)
        /// </summary>
        public override void OnEditorClose()
        {
            // Only grid inputs, whose names hold a bracket after the grid prefix, are written to
            // the station.
            if (this.m_szFocusComponent.IndexOf("[") > 0)
            {
                // Reset first, so every path that does not reach a successful SRI call ends in the
                // restore-and-error branch below. The exception is an unchanged value, which
                // returns quietly.
                this.m_isParamModified = false;

                // Text that is not a positive integer is rejected without contacting the station.
                if (Utility.isPositiveInt(this.m_ocb.ComponentProperty[(this.m_szFocusComponent + ".Value")]))
                {
                    Int32 nValue = Utility.IntParseWithTrim(this.m_ocb.ComponentProperty[(this.m_szFocusComponent + ".Value")]);

                    // Same number as before: nothing is sent and no error is shown.
                    if (nValue == Utility.FastIntParse(this.m_szOldValueBackup))
                    {
                        return;
                    }

                    if (this.m_szFocusComponent.IndexOf("Inp_ReadStartAddress") >= 0)
                    {
                        // The SRI call's return value alone decides success; the module number
                        // comes from the last OnFocusChanged.
                        this.m_isParamModified = CallenoRemoteInterface.SRI.SetModuleReadRValue(this.m_nComNo, this.m_nStationNo, this.m_nModuleNo, nValue);
                    }
                    else if (this.m_szFocusComponent.IndexOf("Inp_WriteStartAddress") >= 0)
                    {
                        this.m_isParamModified = CallenoRemoteInterface.SRI.SetModuleWriteRValue(this.m_nComNo, this.m_nStationNo, this.m_nModuleNo, nValue);
                    }
                }

                // Covers both rejected input text and a write the station refused: the field gets
                // its pre-edit text back and an error box is shown.
                if (!this.m_isParamModified)
                {
                    // 參數設定失敗,還原輸入欄位內容
                    this.m_ocb.ComponentProperty[(this.m_szFocusComponent + ".Value")] = this.m_szOldValueBackup;
                    ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("SRIParameter::Device::SettingError"), "Error");
                }
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 設定資料格焦點位置
        /// </summary>
        /// <param name="row">列 1..n</param>
        /// <param name="col">行 1..n</param>
        protected override void SetGridFocusTo(Int32 row, Int32 col)
        {
            // Any row other than 1 focuses the write address input. col is the column within the
            // current page, not the module number.
            if (row == 1)
            {
                this.m_ocb.SetFocusTo("ParamGrid.Inp_ReadStartAddress["
                                        + col.ToString() + "]");
            }
            else
            {
                this.m_ocb.SetFocusTo("ParamGrid.Inp_WriteStartAddress["
                                        + col.ToString() + "]");
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 前頁
        /// </summary>
        protected override void PageUp()
        {
            // Goes back only if TopCol stays non-negative; focus lands on column 1 of the earlier
            // page.
            if (this.m_nTopCol - this.m_nColsPerPage >= 0)
            {
                m_nTopCol -= m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 後頁
        /// </summary>
        protected override void PageDown()
        {
            // Moves forward only while modules remain past the current page. Example with 4 per
            // page and 10 modules: TopCol can be 0, 4 or 8, and from 8 it stops because 12 is not
            // below 10. Unlike the Right key, this ignores the 16-column total.
            if (this.m_nTopCol + this.m_nColsPerPage < this.m_nModuleCount)
            {
                m_nTopCol += m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 更新模組列表資訊
        /// </summary>
        private void RefreshModuleInfo()
        {
            //全域變數值初始化
            CallenoRemoteInterfaceStruct.TStationInfo DeviceInfo = new CallenoRemoteInterfaceStruct.TStationInfo();
            // When no station is selected, these fresh records are passed to the grid updates with
            // visibility false, so only their counts reach the screen.
            CallenoRemoteInterfaceStruct.TStationInfo ParamSetting = new CallenoRemoteInterfaceStruct.TStationInfo();

            // 是否有站號顯示
            if (this.m_nComNo > 0 && this.m_nStationNo > 0)
            {
                // The title shows the station number after a localised label.
                this.m_ocb.ComponentProperty["Lbl_DeviceNoTitle.Caption"] = Calleno.OpenCNC.ResMap.Lookup("SRIParameter::Device::No") + " " + this.m_nStationNo.ToString();

                // 取得裝置異動資訊 && 取得裝置參數設定
                if (!CallenoRemoteInterface.SRI.GetStationInstallData(this.m_nComNo, this.m_nStationNo, ref DeviceInfo)
                    || !CallenoRemoteInterface.SRI.GetStationParamData(this.m_nComNo, this.m_nStationNo, ref ParamSetting))
                {
                    // If either query fails, the grids keep what they last showed and
                    // m_nModuleCount is unchanged. The parameter query is skipped once the install
                    // query fails.
                    return;
                }

                // 取得最大模組數量
                if (DeviceInfo.nModuleCount > ParamSetting.nModuleCount)
                {
                    // Paging uses the larger count so every module in either list can be reached.
                    this.m_nModuleCount = DeviceInfo.nModuleCount;
                }
                else
                {
                    this.m_nModuleCount = ParamSetting.nModuleCount;
                }

                // Both grids are redrawn for the same page, starting after m_nTopCol.
                RefreshInstallModules(DeviceInfo, true);
                RefreshSettingModules(DeviceInfo, ParamSetting, true);
            }
            else
            {
                this.m_ocb.ComponentProperty["Lbl_DeviceNoTitle.Caption"] = "";
                // With no station, every column of both grids is hidden.
                this.m_nModuleCount = 0;

                RefreshInstallModules(DeviceInfo, false);
                RefreshSettingModules(DeviceInfo, ParamSetting, false);
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 更新裝置異動資訊
        /// </summary>
        /// <param name="DeviceInfo">裝置異動資訊</param>
        /// <param name="bVisible">是否可見</param>
        private void RefreshInstallModules(CallenoRemoteInterfaceStruct.TStationInfo DeviceInfo, Boolean bVisible)
        {
            // The count label shows the installed total in brackets, e.g. (5).
            this.m_ocb.ComponentProperty["Lbl_InstallModuleCount.Caption"] = ("(" + DeviceInfo.nModuleCount.ToString() + ")");

            for (int i = 1; i <= m_nColsPerPage; ++i)
            {
                int CurModuleNo = m_nTopCol + i;
                CallenoRemoteInterfaceStruct.TModuleInfo ModuleInfo = new CallenoRemoteInterfaceStruct.TModuleInfo();

                // Columns past the last installed module are hidden. Example: TopCol 4, 4 per page
                // and 6 modules show columns 1 and 2 and hide 3 and 4.
                if (bVisible && CurModuleNo <= DeviceInfo.nModuleCount)
                {
                    // moduleInfoArray is 0-based, while module numbers start at 1.
                    ModuleInfo = DeviceInfo.moduleInfoArray[CurModuleNo - 1];

                    UpdateGridColumn(GRID_DEVICE_INFO, i, true, ModuleInfo);
                }
                else
                {
                    UpdateGridColumn(GRID_DEVICE_INFO, i, false, ModuleInfo);
                }
            }

            // With no modules both page arrows are hidden. Otherwise the previous arrow shows
            // after the first page, and the next arrow shows while modules lie beyond this page.
            if (DeviceInfo.nModuleCount == 0)
            {
                this.m_ocb.ComponentProperty["Lbl_I_PrePage.Visible"] = "False";
                this.m_ocb.ComponentProperty["Lbl_I_NextPage.Visible"] = "False";
            }
            else
            {
                // prepage button show control
                if (this.m_nTopCol > 0)
                {
                    this.m_ocb.ComponentProperty["Lbl_I_PrePage.Visible"] = "True";
                }
                else
                {
                    this.m_ocb.ComponentProperty["Lbl_I_PrePage.Visible"] = "False";
                }

                // nextpage button show control
                if (DeviceInfo.nModuleCount > (m_nTopCol + m_nColsPerPage))
                {
                    this.m_ocb.ComponentProperty["Lbl_I_NextPage.Visible"] = "True";
                }
                else
                {
                    this.m_ocb.ComponentProperty["Lbl_I_NextPage.Visible"] = "False";
                }
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 更新參數設定資訊
        /// </summary>
        /// <param name="ParamSetting">參數設定資訊</param>
        /// <param name="DeviceInfo">裝置異動資訊</param>
        /// <param name="bVisible">是否可見</param>
        private void RefreshSettingModules(CallenoRemoteInterfaceStruct.TStationInfo DeviceInfo, CallenoRemoteInterfaceStruct.TStationInfo ParamSetting, Boolean bVisible)
        {
            this.m_ocb.ComponentProperty["Lbl_SettingModuleCount.Caption"] = ("(" + ParamSetting.nModuleCount.ToString() + ")");

            for (int i = 1; i <= m_nColsPerPage; ++i)
            {
                int CurModuleNo = this.m_nTopCol + i;
                CallenoRemoteInterfaceStruct.TModuleInfo SettingModule = new CallenoRemoteInterfaceStruct.TModuleInfo();

                // Columns are shown for configured modules only; the installed list is used here
                // just for colouring.
                if (bVisible && CurModuleNo <= ParamSetting.nModuleCount)
                {
                    SettingModule = ParamSetting.moduleInfoArray[CurModuleNo - 1];

                    UpdateGridColumn(GRID_SYS_PARAM, i, true, SettingModule);

                    // 比較異動資訊與參數設定是否相同,顯示字體之顏色
                    CallenoRemoteInterfaceStruct.TModuleInfo InstallModule = DeviceInfo.moduleInfoArray[CurModuleNo - 1];
                    // Colours this column's type, ID and firmware labels by comparing them with
                    // the installed entry at the same array position.
                    CompareModuleInfo(i, InstallModule, SettingModule);
                }
                else
                {
                    UpdateGridColumn(GRID_SYS_PARAM, i, false, SettingModule);
                }
            }

            // Same arrow rules as the install grid, but driven by the configured module count.
            if (ParamSetting.nModuleCount == 0)
            {
                this.m_ocb.ComponentProperty["Lbl_P_PrePage.Visible"] = "False";
                this.m_ocb.ComponentProperty["Lbl_P_NextPage.Visible"] = "False";
            }
            else
            {
                // prepage button show control
                if (this.m_nTopCol > 0)
                {
                    this.m_ocb.ComponentProperty["Lbl_P_PrePage.Visible"] = "True";
                }
                else
                {
                    this.m_ocb.ComponentProperty["Lbl_P_PrePage.Visible"] = "False";
                }

                // nextpage button show control
                if (ParamSetting.nModuleCount > (this.m_nTopCol + this.m_nColsPerPage))
                {
                    this.m_ocb.ComponentProperty["Lbl_P_NextPage.Visible"] = "True";
                }
                else
                {
                    this.m_ocb.ComponentProperty["Lbl_P_NextPage.Visible"] = "False";
                }
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 更新各欄位(列表)
        /// </summary>
        /// <param name="szGridName">列表名稱</param>
        /// <param name="nIndex">欄位索引</param>
        /// <param name="bVisible">是否可見</param>
        /// <param name="ModuleInfo">裝置/模組資訊</param>
        private void UpdateGridColumn(String szGridName, int nIndex, Boolean bVisible, CallenoRemoteInterfaceStruct.TModuleInfo ModuleInfo)
        {
            // A hidden column keeps its old captions; only its visibility changes.
            String szVisible = bVisible ? "True" : "False";
            this.m_ocb.ComponentProperty[(szGridName + ".Lbl_ModuleNo[" + nIndex + "].Visible")] = szVisible;
            this.m_ocb.ComponentProperty[(szGridName + ".Lbl_ModuleType[" + nIndex + "].Visible")] = szVisible;
            this.m_ocb.ComponentProperty[(szGridName + ".Lbl_ModuleID[" + nIndex + "].Visible")] = szVisible;
            this.m_ocb.ComponentProperty[(szGridName + ".Lbl_FirmwareVer[" + nIndex + "].Visible")] = szVisible;

            if (bVisible)
            {
                // The module number label comes from the page position, not from ModuleInfo.
                int CurModuleNo = this.m_nTopCol + nIndex;
                this.m_ocb.ComponentProperty[(szGridName + ".Lbl_ModuleNo[" + nIndex + "].Caption")] = CurModuleNo.ToString();
                this.m_ocb.ComponentProperty[(szGridName + ".Lbl_ModuleType[" + nIndex + "].Caption")] = ModuleInfo.szDeviceType;
                this.m_ocb.ComponentProperty[(szGridName + ".Lbl_ModuleID[" + nIndex + "].Caption")] = ModuleInfo.nModuleID.ToString();
                this.m_ocb.ComponentProperty[(szGridName + ".Lbl_FirmwareVer[" + nIndex + "].Caption")] = ModuleInfo.szFirmwareVer;
            }

            // Only the parameter grid has address inputs, so only it gets them updated.
            if (szGridName == GRID_SYS_PARAM)
            {
                UpdateGridInput(nIndex, bVisible, ModuleInfo);
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 更新輸入欄位(列表)
        /// </summary>
        /// <param name="nIndex">欄位索引</param>
        /// <param name="bVisible">是否可見</param>
        /// <param name="ModuleInfo">裝置/模組資訊</param>
        private void UpdateGridInput(int nIndex, Boolean bVisible, CallenoRemoteInterfaceStruct.TModuleInfo ModuleInfo)
        {
            String szVisible = bVisible ? "True" : "False";
            this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Visible")] = szVisible;
            this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Visible")] = szVisible;

            if (bVisible)
            {
                // Read R Value
                if (ModuleInfo.nRValue_ReadSize > 0)
                {
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Inputable")] = "True";
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Value")] = ModuleInfo.nRValue_Read.ToString();
                }
                else
                {
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Inputable")] = "False";
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Value")] = "";
                }

                // Write R Value
                if (ModuleInfo.nRValue_WriteSize > 0)
                {
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Inputable")] = "True";
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Value")] = ModuleInfo.nRValue_Write.ToString();
                }
                else
                {
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Inputable")] = "False";
                    this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Value")] = "";
                }
            }
        }
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// 比較模組資訊(異動/參數設定)
        /// </summary>
        /// <param name="nIndex">欄位索引</param>
        /// <param name="DeviceModule">異動模組資訊</param>
        /// <param name="ParamModule">參數設定模組資訊</param>
        private void CompareModuleInfo(int nIndex, CallenoRemoteInterfaceStruct.TModuleInfo DeviceModule, CallenoRemoteInterfaceStruct.TModuleInfo ParamModule)
        {
            // 異動是否一致
            if (DeviceModule.szDeviceType == ParamModule.szDeviceType)
            {
                // Each label turns red when its field differs from the installed module; the
                // strings are compared by value.
                this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Lbl_ModuleType[" + nIndex + "].ForeColor")] = COLOR_BLACK;
            }
            else
            {
                this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Lbl_ModuleType[" + nIndex + "].ForeColor")] = COLOR_RED;
            }

            if (DeviceModule.nModuleID == ParamModule.nModuleID)
            {
                this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Lbl_ModuleID[" + nIndex + "].ForeColor")] = COLOR_BLACK;
            }
            else
            {
                this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Lbl_ModuleID[" + nIndex + "].ForeColor")] = COLOR_RED;
            }

            if (DeviceModule.szFirmwareVer == ParamModule.szFirmwareVer)
            {
                this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Lbl_FirmwareVer[" + nIndex + "].ForeColor")] = COLOR_BLACK;
            }
            else
            {
                this.m_ocb.ComponentProperty[(GRID_SYS_PARAM + ".Lbl_FirmwareVer[" + nIndex + "].ForeColor")] = COLOR_RED;
            }
        }
        //------------------------------------------------------------------------------------------------------
    }
}
