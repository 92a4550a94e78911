/*
 * Keeps the paging and focus state for a parameter grid shown on an OCBrowser page, and maps the
 * focused grid cell to a ParamDescriptor in ParamInfo. Show loads the XML page before FillData
 * writes into it. Key, focus and edit events from the browser arrive through OnKeyDown,
 * OnFocusChanged and OnRequestEdit. Rows are tracked as m_nTopRow, the 0-based first row on the
 * page, plus m_nFocusRow, 1-based within the page; columns use m_nTopCol and m_nFocusCol the same
 * way. The base FillData, JumpToParamNo and SetGridFocusTo only check state or do nothing, so
 * derived displays override them to fill the grid and move focus.
 */
using System;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 參數顯示與編輯的基礎類別
    /// </summary>
    public class ParamDisplayBase
    {
        #region Public Members

        /// <summary>
        /// 參數規格表 (權限、設定範圍等)
        /// </summary>
        public ParamFilter ParamGroup;

        /// <summary>
        /// 參數內容描述列表 (人機使用)
        /// </summary>
        public TParamSpec[] ParamSpec;

        /// <summary>
        /// 當前參數列表 (與協定交換)
        /// </summary>
        public ParamDescriptorZone ParamInfo;

        #endregion

        #region Protected Members

        /// <summary>
        /// 數據有效性
        /// </summary>
        protected bool m_bDataValid;

        /// <summary>
        /// 編輯器物件
        /// </summary>
        protected OCBrowser m_ocb;

        /// <summary>
        /// Xml檔名
        /// </summary>
        protected string m_szXmlFile;

        /// <summary>
        /// 焦點組件名稱
        /// </summary>
        protected string m_szFocusComponent;

        /// <summary>
        /// 修改前原始數據備份
        /// </summary>
        protected string m_szOldValueBackup;

        /// <summary>
        /// 輸入數據緩存
        /// </summary>
        protected string m_szInputValue;

        /// <summary>
        /// 目前頁面列數
        /// </summary>
        protected int m_nTopRow;

        /// <summary>
        /// 當前焦點行(相對於目前頁面，由1開始計數)
        /// </summary>
        protected int m_nFocusRow;

        /// <summary>
        /// 每頁顯示列數
        /// </summary>
        protected int m_nRowsPerPage;

        /// <summary>
        /// 參數總列數
        /// </summary>
        protected int m_nTotalRows;

        /// <summary>
        /// 目前頁面行數
        /// </summary>
        protected int m_nTopCol;

        /// <summary>
        /// 當前焦點列(相對於目前頁面，由1開始計數)
        /// </summary>
        protected int m_nFocusCol;

        /// <summary>
        /// 每頁顯示行數
        /// </summary>
        protected int m_nColsPerPage;

        /// <summary>
        /// 總行數
        /// </summary>
        protected int m_nTotalCols;

        /// <summary>
        /// 總頁數
        /// </summary>
        public int TotalPage
        {
            // Integer ceiling of rows over page size: 40 rows at 16 per page gives 39/16 + 1 = 3.
            // With 0 rows, C# division truncates -1/16 to 0, so the result is 1, not 0.
            get { return (m_nTotalRows - 1) / m_nRowsPerPage + 1; }
        }

        /// <summary>
        /// 當前頁碼 (由 1 開始計數)
        /// </summary>
        public int CurrentPage
        {
            // Valid only while m_nTopRow stays a multiple of m_nRowsPerPage, which PageUp and
            // PageDown keep: top row 16 at 16 per page gives page 2.
            get { return m_nTopRow / m_nRowsPerPage + 1; }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Sets defaults only; ParamGroup, ParamSpec and ParamInfo must be assigned before Show, or
        /// FillData marks the data invalid.
        /// </summary>
        public ParamDisplayBase(string szXmlFile, OCBrowser OCB)
        {
            ParamGroup = null;
            ParamSpec = null;

            m_szXmlFile = szXmlFile;
            m_ocb = OCB;

            // Starts valid; in this class only FillData clears it, and nothing here sets it back,
            // so the jump, key and paging methods then return early.
            m_bDataValid = true;
            m_szFocusComponent = "";
            m_szOldValueBackup = "";

            m_nTopRow = 0;
            m_nFocusRow = 1;
            // Derived constructors run after this and overwrite these defaults with their own
            // layout.
            m_nRowsPerPage = 16;
            m_nTotalRows = 0;
            m_nTopCol = 0;
            m_nFocusCol = 1;
            m_nColsPerPage = 1;
            m_nTotalCols = 0;
        }

        /// <summary>
        /// 顯示
        /// </summary>
        public virtual void Show()
        {
            // Without a browser there is nothing to load, so the call does nothing.
            if (m_ocb == null) return;

            // The page must be loaded before FillData, because FillData writes component
            // properties that only exist once the page is loaded.
            m_ocb.LoadPage(m_szXmlFile, true);
            FillData();

            m_ocb.Visible = true;
            m_ocb.RefreshEnabled = true;
            m_ocb.BringToFront();
        }

        /// <summary>
        /// 隱藏
        /// </summary>
        public virtual void Hide()
        {
            if (m_ocb == null) return;

            m_ocb.SendToBack();
            m_ocb.Visible = false;
            m_ocb.RefreshEnabled = false;
        }

        /// <summary>
        /// 將數據填入組件
        /// </summary>
        public virtual void FillData()
        {
            // (有效性判斷)
            if ((ParamInfo == null) || (ParamGroup == null) || (ParamSpec == null))
            {
                // The remaining fill is left to overrides, which can test m_bDataValid instead of
                // repeating the null checks.
                m_bDataValid = false;
                return;
            }
        }

        /// <summary>
        /// 將頁碼數據填入組件
        /// </summary>
        public virtual void FillPageNo()
        { }

        /// <summary>
        /// 設定當前編輯參數數值
        /// </summary>
        public virtual void SetCurrentParam(string szVal)
        {
            // Returns without change when no cell is focused or the focus name cannot be mapped.
            ParamDescriptor oPdr = GetCurrentParamDescriptor();
            if (oPdr == null) return;

            // A range text containing H or h marks the parameter as hexadecimal, and the same test
            // is used for reading in GetCurrentParam.
            bool bIsHex = (oPdr.Range.ToUpper().IndexOf("H") >= 0);
            if (bIsHex)
            {
                // Hex text such as "1A" becomes 26; text that is not valid in the chosen base
                // makes Convert throw FormatException.
                oPdr.Value = Convert.ToInt32(szVal, 16);
            }
            else
            {
                oPdr.Value = Convert.ToInt32(szVal);
            }
        }

        /// <summary>
        /// 讀取當前編輯參數數值
        /// </summary>
        public virtual string GetCurrentParam()
        {
            string sResult = "";

            ParamDescriptor oPdr = GetCurrentParamDescriptor();
            if (oPdr == null) return sResult;

            bool bIsHex = (oPdr.Range.ToUpper().IndexOf("H") >= 0);
            if (bIsHex)
            {
                int nDectial = oPdr.Value;
                // Pads to at least four hex digits, so 26 shows as "001A"; larger values show more
                // digits.
                sResult = nDectial.ToString("X4");
            }
            else
            {
                sResult = oPdr.Value.ToString();
            }

            return sResult;
        }

        /// <summary>
        /// 讀取當前編輯參數狀態
        /// </summary>
        public virtual int GetParamStatus()
        {
            int nStatus = 0;

            ParamDescriptor oPdr = GetCurrentParamDescriptor();
            // Returns 0 when no parameter is focused, so callers cannot tell that case from a real
            // status of 0.
            if (oPdr == null) return nStatus;

            nStatus = oPdr.Status;
            return nStatus;
        }

        /// <summary>
        /// 讓焦點停留在當前行
        /// </summary>
        public virtual void Focus()
        {
            if (m_ocb == null) return;
            // Reapplies the stored page-relative focus, for example after the grid has been
            // redrawn.
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
        }

        /// <summary>
        /// 跳到第一個參數
        /// </summary>
        public virtual void JumpToFirstParam()
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // 刷新
            m_nTopRow = 0;
            // The state is reset before SetGridFocusTo and FillData, because both read the top and
            // focus fields.
            m_nFocusRow = 1;
            m_nTopCol = 0;
            m_nFocusCol = 1;
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();
        }

        /// <summary>
        /// 跳到指定編號的參數
        /// </summary>
        public virtual void JumpToParamNo(int nParamNo)
        {
            // (檢查數據有效性)
            if (!m_bDataValid) return;

            // (確認參數存在)
            if (!ParamGroup.isParamExist(nParamNo)) return;
        }

        /// <summary>
        /// 讀取當前編輯參數描述器
        /// </summary>
        public virtual ParamDescriptor GetCurrentParamDescriptor()
        {
            // (檢查數據有效性)
            if (ParamInfo == null) return null;
            // The focus name comes from OnFocusChanged; before any focus event it is the empty
            // string from the constructor.
            if (m_szFocusComponent == null) return null;

            // 分析當前焦點
            int nPos = m_szFocusComponent.IndexOf("[");
            if (nPos < 0) return null;

            // Takes the text between the first '[' and the last character as the 1-based row, so a
            // name ending in "X2[5]" gives row 5.
            int nNowRow = Utility.FastIntParse(m_szFocusComponent.Substring(nPos + 1, m_szFocusComponent.Length - nPos - 2));
            // The column is the single digit just before '[' (2 in "X2[5]"). Both values are
            // page-relative, so with m_nTopRow 16 the descriptor used is ParamInfo[m_nTopCol + 1,
            // 20].
            int nNowCol = Utility.FastIntParse(m_szFocusComponent.Substring(nPos - 1, 1));

            // 取出當前參數描述器
            return ParamInfo[m_nTopCol + nNowCol - 1, m_nTopRow + nNowRow - 1];
        }

        /// <summary>
        /// 讀取表格按鍵
        /// </summary>
        public virtual void OnKeyDown(KeyEventArgs e)
        {
            if (!m_bDataValid) return;
            // Keys a derived class already consumed, such as arrow keys, are not also treated as
            // paging keys here.
            if (e.Handled) return;

            switch (e.KeyCode)
            {
                case Keys.Prior:
                    PageUp();
                    e.Handled = true;
                    break;

                case Keys.Next:
                    PageDown();
                    e.Handled = true;
                    break;
            }            
        }

        /// <summary>
        /// 焦點移動
        /// </summary>
        public virtual void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
        }

        /// <summary>
        /// 編輯要求
        /// </summary>
        public virtual bool OnRequestEdit()
        {
            // The backup is taken before the permission check, so it is overwritten even when the
            // edit is refused.
            m_szOldValueBackup = m_ocb.ComponentProperty[m_szFocusComponent + ".Value"];
            // (確認權限)
            return (AuthoManager.CheckActionValid("Edit" + ParamGroup.GroupName + "Param"));
        }

        /// <summary>
        /// 編輯中斷
        /// </summary>
        public virtual void OnEditorClose()
        {
            // (Do Nothing)
        }

        /// <summary>
        /// 讀取完整Hint敘述
        /// </summary>
        public virtual string OnHintChanged()
        {
            // Passes through whatever hint text the browser currently holds.
            return m_ocb.HintLine;
        }

        /// <summary>
        /// 讀入輸入行數值
        /// </summary>
        public virtual void ReadInputLine(string Value)
        {
            // Only stores the text; nothing here parses or applies it.
            m_szInputValue = Value;
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// 往上翻頁
        /// </summary>
        protected virtual void PageUp()
        {
            // Moves only when a full page exists above; the focus row is kept, which is always in
            // range on the earlier full page.
            if ((m_nTopRow - m_nRowsPerPage) >= 0)
            {
                m_nTopRow -= m_nRowsPerPage;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        /// <summary>
        /// 往下翻頁
        /// </summary>
        protected virtual void PageDown()
        {
            // Moves only if the next page starts before the last row: with 40 rows at 16 per page,
            // top 16 moves to 32, but top 32 stays.
            if ((m_nTopRow + m_nRowsPerPage) < m_nTotalRows)
            {
                m_nTopRow += m_nRowsPerPage;

                // (檢查Focus是否要挪位)
                if ((m_nTopRow / m_nRowsPerPage == m_nTotalRows / m_nRowsPerPage) && (m_nFocusRow > (m_nTotalRows % m_nRowsPerPage)))
                {
                    // Clamps focus onto the last partial page: with 40 rows, top 32 and focus row
                    // 12, focus becomes 40 % 16 = 8. When the total is a multiple of the page
                    // size, the top row never reaches that page index, so a zero remainder is
                    // never used here.
                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                }
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        /// <summary>
        /// 設定目前焦點行(相對於目前頁面)
        /// </summary>
        protected virtual void SetGridFocusTo(int nRow, int nCol)
        {
            // (預設為主編輯表格)
        }

        #endregion
    }
}
