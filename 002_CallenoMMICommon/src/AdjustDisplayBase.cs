/*
 * Base for an adjustment screen that loads its page into a browser, builds NC code from a template
 * file using the entered values, runs that code on the CNC and highlights the line being executed.
 * A subclass sets the page name, the list box and the code. RetrieveCodeFromInputLists fills the
 * list box and starts the 100 ms timer, whose tick follows the executing block until ExitAdjust
 * stops it. When axis groups are enabled, the code is wrapped so that only the current group runs
 * it while the other group idles. FinishAdjustment raises OnFinishAdjustment and then hands any
 * result to the subclass.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace Calleno.MMICommon
{

    /// <summary>
    /// Base class of adjustment handler. (gset, acc, ref, ...)
    /// You can collect adjustment parameters into this list and Plan class will do everything for you.
    /// </summary>
    public abstract class AdjustDisplayBase
    {
        public delegate void FinishAdjustEventHandler(AdjustEnum.EAdjustState AD_STATE);
        /// <summary>
        /// Raised from FinishAdjustment before any result is shown; subscribers get only the state,
        /// not the result data.
        /// </summary>
        public event FinishAdjustEventHandler OnFinishAdjustment;

        /// <summary>
        /// Number of axis groups for which AddAxisGroupNcCode writes a "$n" section, numbered from
        /// 1 up to this value.
        /// </summary>
        private const int MAX_AXIS_GROUP= 2;
        protected Calleno.OpenCNC.Forms.OCBrowser m_ocbBrowser;
        protected string m_szPageName;
        protected AdjustEnum.EAdjustType m_CurAdjustType;
        protected int m_nParamInputNum;
        protected int m_nProgInputNum;
        protected string m_szNcCode;
        /// <summary>
        /// Null after Init; a subclass must assign it before calling RetrieveCodeFromInputLists,
        /// which clears and fills it, while the timer tick simply skips a null box.
        /// </summary>
        protected ListBox m_ListBox;
        protected int m_nAdjustResultNum;
        /// <summary>
        /// One-based group number, starting at 1; it selects which section of the wrapped code gets
        /// the real program and which group's line number the timer reads.
        /// </summary>
        protected int m_nCurAxisGroup;
        private Timer m_tmr_UpdateLineNo;

        /// <summary>
        /// True only for length zero; Init stores an empty string, so this stays true until a
        /// subclass stores generated code.
        /// </summary>
        public bool isNcCodeEmpty { get { return m_szNcCode.Length > 0 ? false : true; } }
        public bool isActiveAxisGroup { get { return Machine.Axis.isActiveAxisGroup(m_nCurAxisGroup); } }
        public AdjustEnum.EAdjustType CurrentAdjustType { get { return m_CurAdjustType; } }

        public AdjustDisplayBase(Calleno.OpenCNC.Forms.OCBrowser OCB) 
        {
            // Set before Init, which resets every other field but leaves these two alone.
            m_nCurAxisGroup = 1;
            m_ocbBrowser= OCB;
            Init();
        }


        #region abstract function

        /// <summary>
        /// Generate code is a special method for Adjustment, and we should not use virtual method
        /// because we hope that one XXXAdjustPlan only have one adjust code format
        /// </summary>
        /// <returns></returns>
        public abstract List<Object> GetAdjustParamList();
        public abstract bool GenerateAdjustCode();
        protected abstract void ShowAdjustResult(Calleno.MMICommon.AdjustEnum.ResultData result);

        #endregion

        public virtual void OCB_OnValueChanged(string szComponentName) { }
        public virtual string OCB_OnHintChanged()
        {
            return m_ocbBrowser.HintLine;
        }

        public virtual bool ExecuteAdjustment()
        {
            // Sends the whole stored program in one call and reports true without checking the
            // outcome.
            Calleno.OpenCNC.Cnc.ExecuteBlocks(m_szNcCode);
            return true;
        }
        public virtual void FinishAdjustment(AdjustEnum.EAdjustState state, AdjustEnum.ResultData result)
        {
            if (OnFinishAdjustment != null)
                OnFinishAdjustment(state);

            // An empty channel list means there is nothing to display, so the subclass's
            // ShowAdjustResult is not called.
            if (result.tChannelList.Count == 0) return;
            ShowAdjustResult(result);
        }
        public virtual bool Show()
        {
            m_ocbBrowser.LoadPage(m_szPageName, true);
            return true;
        }
        public virtual void ExitAdjust()
        {
            // Stops line tracking; the list box keeps the lines it was last filled with.
            m_tmr_UpdateLineNo.Enabled = false;
        }
        public virtual void ReloadDescription() { }


        /// <summary>
        /// Builds code from the template lines between &lt;szTagName&gt; and &lt;/szTagName&gt;,
        /// replacing [n] with szInputList1[n] and {n} with szInputList2[n]; each nonempty line goes
        /// both into the result, followed by CRLF, and into the list box, so box indexes match
        /// program lines.
        /// </summary>
        protected string RetrieveCodeFromInputLists(List<string> szInputList1, List<string> szInputList2, string szTagName)
        {
            string szCode = "";
            string szTagFront = "<" + szTagName + ">";
            string szTagBack = "</" + szTagName + ">";
            m_ListBox.Items.Clear();
            
            // read points from xml file
            using (System.IO.StreamReader sr = Utility.StreamReader(Paths.Res.RePath("\\Common\\Schema\\AdjustTemplate.xml"), "TEMPLATE_KEY_PLACEHOLDER"))
            {
                // If the template cannot be opened, the list box has already been cleared, but it
                // is not shown and the timer is not started.
                if (sr == null) return szCode;
                bool bIsFound = false;
                string str;
                string szLineCode;
                while ((str = sr.ReadLine()) != null)
                {
                    // Reading stops at the first closing tag, and lines before the opening tag are
                    // skipped.
                    if (str.StartsWith(szTagBack)) break;
                    if (str.StartsWith(szTagFront))
                    {
                        bIsFound = true;
                        continue;
                    }
                    if (bIsFound)
                    {
                        szLineCode = ParseLineCode(str, szInputList1, "[", "]");
                        // Square-bracket tokens are resolved before curly ones, so each input list
                        // is addressed only through its own bracket style.
                        szLineCode = ParseLineCode(szLineCode, szInputList2, "{", "}");

                        // Lines that trim to nothing, such as blank template lines or lines whose
                        // every token was dropped, are left out of both the code and the list.
                        if (szLineCode.Length > 0)
                        {
                            szCode += szLineCode + "\r\n";
                            m_ListBox.Items.Add(szLineCode);
                        }
                    }
                }
            }

            m_ListBox.Visible = true;
            m_ListBox.BringToFront();
            m_tmr_UpdateLineNo.Enabled = true;

            // The list box holds only the unwrapped lines; the $n headers and the idle code added
            // here are not listed.
            if (Machine.Param.isEnableAxesGroup() == true)
            {
                return AddAxisGroupNcCode(szCode);
            }
            else
            {
                return szCode;
            }
        }
        /// <summary>
        /// Returns null when either list is null or when the counts differ; for example, captions
        /// {"A","B"} with values {"1","2"} give
        /// &lt;ListItems&gt;&lt;Item&gt;&lt;ItemCaption&gt;A&lt;/ItemCaption&gt;&lt;ItemValue&gt;1&lt;/ItemValue&gt;&lt;/Item&gt;…&lt;/ListItems&gt;,
        /// with each text inserted as given.
        /// </summary>
        protected string ConstructListItemString(List<string> szCaptionList, List<string> szValueList)
        {
            if (szCaptionList == null || szValueList == null) return null;
            if (szCaptionList.Count != szValueList.Count) return null;

            string szItemList = "<ListItems>";

            for (int i = 0; i < szCaptionList.Count; i++)
            {
                szItemList += "<Item>";
                szItemList += string.Format("<ItemCaption>{0}</ItemCaption>", szCaptionList[i]);
                szItemList += string.Format("<ItemValue>{0}</ItemValue>", szValueList[i]);
                szItemList += "</Item>";
            }

            szItemList += "</ListItems>";

            return szItemList;
        }

        private void Init()
        {
            this.m_tmr_UpdateLineNo = new Timer();
            // 100 ms between updates of the highlighted line.
            this.m_tmr_UpdateLineNo.Interval = 100;
            this.m_tmr_UpdateLineNo.Enabled = false;
            this.m_tmr_UpdateLineNo.Tick += new EventHandler(this.m_tmr_UPdateListBox_Tick);

            this.m_ListBox = null;
            this.m_CurAdjustType = AdjustEnum.EAdjustType.NotSupport;
            this.m_szPageName = "";
            this.m_nParamInputNum = 0;
            this.m_nProgInputNum = 0;
            this.m_nAdjustResultNum = 0;
            this.m_szNcCode = "";
        }


        private void m_tmr_UPdateListBox_Tick(object sender, EventArgs e)
        {
            if (this.m_ListBox == null)       return;
            if (this.m_ListBox.Items.Count == 0)  return;
            // Line number of the block now executing in the current axis group, as reported by the
            // CNC state.
            int nExecuteLineNo = Calleno.OpenCNC.Cnc.State.CurrentExecuteBlockLineno(this.m_nCurAxisGroup);

            if (Machine.Param.isEnableAxesGroup() == true)
                this.m_ListBox.SelectedIndex = Math.Max(nExecuteLineNo - 2, 0);
                //實際從第三項才會執行(前兩行補償命令)。
            else
                this.m_ListBox.SelectedIndex = Math.Max(nExecuteLineNo - 1, 0);
                //實際從第二項才會執行(前一行補償命令)。
        }

        /// <summary>
        /// For group 2 with code "G01 X1\r\n", the result is "$1\r\nG04.1 P1\r\n$2\r\nG01 X1\r\n":
        /// the current group gets the program and every other group gets only the idle block.
        /// </summary>
        private string AddAxisGroupNcCode(string szNcCode)
        {
            string szTotalNcCode = "";
            string szTwinExecuteCode = "G04.1 P1\r\n"; //通道不執行時, 其代碼為該值。
            for (int nAxisGroup = 1; nAxisGroup <= MAX_AXIS_GROUP; nAxisGroup++)  
            {
                string szGroupName = string.Format("${0}\r\n", nAxisGroup);
                if (m_nCurAxisGroup == nAxisGroup)
                    szTotalNcCode += szGroupName + szNcCode;
                else
                    szTotalNcCode += szGroupName + szTwinExecuteCode;
            }

            return szTotalNcCode;
        }


        /// <summary>
        /// Loops until no start or end token remains, each time using the first occurrence of each;
        /// the number between them indexes szInputList, so every number in the template must be a
        /// valid index. A nonempty value replaces every copy of that token, while an empty one
        /// removes everything from the character before the start token through the end token. For
        /// example, "G01 X[0] Y[1]" with entries "10" and "" becomes "G01 X10".
        /// </summary>
        private string ParseLineCode(string szLineCode, List<string> szInputList, string szStartToken, string szEndToken)
        {
            string szRetLineCode = szLineCode;
            int posS = szRetLineCode.IndexOf(szStartToken);
            int posE = szRetLineCode.IndexOf(szEndToken);
            while (posS >= 0 && posE >= 0)
            {
                // The text between the two tokens is parsed as the list index.
                int nInputNum = Utility.FastIntParse(szRetLineCode.Substring(posS+1, posE - (posS+1)));
                string szcheck = string.Format("{0}{1}{2}", szStartToken, nInputNum, szEndToken);
                if (szInputList[nInputNum].Length > 0)
                    szRetLineCode = szRetLineCode.Replace(szcheck, szInputList[nInputNum]);
                else
                    szRetLineCode = szRetLineCode.Remove(posS - 1, posE - (posS - 1) + 1);
                posS = szRetLineCode.IndexOf(szStartToken);
                posE = szRetLineCode.IndexOf(szEndToken);
            }

            // Trimming drops the space left behind when a trailing word was removed.
            szRetLineCode = szRetLineCode.Trim();
            return szRetLineCode;
        }

    }
}
