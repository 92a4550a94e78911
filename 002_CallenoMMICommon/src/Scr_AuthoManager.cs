/*
 * Screen for viewing and changing per-action authority values, either for one fixed account ("U"
 * or "DEFAULT") or for a pageable list of end users whose name and password can also be edited.
 * The action handlers registered in the constructor set the show mode, the edited account and the
 * paging state, fill the grids, and then raise a screen switch. On_Show reads that mode to arrange
 * the two browsers and choose the one that takes focus. RefreshNameData and RefreshAuthoData both
 * derive the slice of names or actions they display from the shared page index and rows-per-page
 * fields. Name, password and item value edits go through AuthoManager, and the displayed value
 * changes only after that call reports success.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Two OCBrowser panels share this screen: the user name list and the authority grid. The
    /// focus-change handlers keep the selected rows and the edited account in the fields below.
    /// </summary>
    public class Scr_AuthoManager : ScreenBase
    {
        /// <summary>
        /// Null matches neither case in On_Show. SingleUser shows only the authority grid, and
        /// MutliUser shows the name list beside it.
        /// </summary>
        enum EShowType { Null, SingleUser, MutliUser };
        #region Variable Declaration

        /// <summary>
        /// Set by the Show* actions before RaiseSwitchScreen, so On_Show sees the new mode; the
        /// exit paths reset it to Null.
        /// </summary>
        private EShowType m_ShowType;

        /// <summary>
        /// Colour strings read from AuthoSetting.xml in On_Init. ChangeRowColor uses the No and
        /// Title pairs to restore unselected rows, and DoExitAuthoritySetting uses the NamePwd fore
        /// colour to restore the name and password fields.
        /// </summary>
        private string m_szNamePwdForeColor = "";
        private string m_szNamePwdBackColor = "";
        private string m_szTitleForeColor = "";
        private string m_szTitleBackColor = "";
        private string m_szNoForeColor = "";
        private string m_szNoBackColor = "";

        /// <summary>
        /// Browser that SetChildFocus sends focus to; while it is null, SetChildFocus does nothing.
        /// </summary>
        private OCBrowser m_ocbActive;
        private OCBrowser m_ocbNameList;
        private OCBrowser m_ocbAuthoSetting;
        /// <summary>
        /// Computed once in On_Init through ReLayout. The grid sits further right in multi-user
        /// mode, leaving room for the name list.
        /// </summary>
        private Point m_PointForSingleUser;
        private Point m_PointForMultiUser;

        /// <summary>
        /// Page indexes start at 1. Grid indexes are 1-based rows within the current page, and
        /// m_nAuthoGridIndex 0 means no authority row is selected, for example while the name or
        /// password field has focus. The Repeat fields hold the rows per page, read from each
        /// page's XML.
        /// </summary>
        private int m_nAuthoTotalPages;
        private int m_nAuthoPageIndex;
        private int m_nAuthoGridIndex;
        private int m_nAuthoGridRepeat;
        private int m_nNamePageIndex;
        private int m_nNameGridIndex;
        private int m_nNameGridRepeat;

        /// <summary>
        /// Ordered keys of all authority items, fetched once from AuthoManager on the first
        /// ShowAuthorityManager. Each authority page is a slice of it.
        /// </summary>
        private List<string> m_szActionList;

        /// <summary>
        /// Account whose values are shown and edited: "U", "DEFAULT", or the name picked in the
        /// list.
        /// </summary>
        private string m_szEditUserName = "";
        /// <summary>
        /// Local copy of the end user names in display order. The add, copy, delete and rename
        /// paths update it alongside AuthoManager, so paging never refetches it.
        /// </summary>
        private List<string> m_szEndUserNameList = new List<string>();

        #endregion

        #region Constructor

        public Scr_AuthoManager()
        {
            // Only the actions are registered here; the browsers are created later in On_Init,
            // which ShowAuthorityManager calls if it has not run yet.
            CreateScreen();
        }

        #endregion

        #region override

        /// <summary>
        /// When the screen is displayed first time (Similar to on_Load)
        /// </summary>
        public override void On_Init()
        {
            // Makes On_Init run once, although it can be reached both as an override and from
            // ShowAuthorityManager.
            if (isLoaded == true)
                return;

            double nHStrecth = ReLayout.HStretch;
            double nVStrecth = ReLayout.VStretch;

            // Design size 800x470, scaled by ReLayout like every other position and size here.
            ClientSize = ReLayout.Size(800, 470);
            BackColor = Color.FromArgb(192, 192, 192);

            ScreenName = "Scr_AuthoManager";

            #region m_ocbNameList - Setup user name list
            m_ocbNameList = new OCBrowser();
            m_ocbNameList.HStretch = nHStrecth;
            m_ocbNameList.VStretch = nVStrecth;
            m_ocbNameList.Location = ReLayout.Point(2, 2);
            m_ocbNameList.Size = ReLayout.Size(118, 468);
            // Stays false until On_Show enables refresh for the browsers used by the current mode.
            m_ocbNameList.RefreshEnabled = false;
            m_ocbNameList.KeyDown += new KeyEventHandler(OCB_NameList_KeyDown);
            m_ocbNameList.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_OnRequestEdit);
            AddBrowserControlIntoScreen(m_ocbNameList);
            m_ocbNameList.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_NameList_OnFocusChanged);
            #endregion

            #region m_ocbAuthoSetting - Setup authority setting
            m_ocbAuthoSetting = new OCBrowser();
            m_ocbAuthoSetting.HStretch = nHStrecth;
            m_ocbAuthoSetting.VStretch = nVStrecth;
            m_ocbAuthoSetting.Size = ReLayout.Size(680, 470);
            m_ocbAuthoSetting.BackColor = Color.FromArgb(192, 192, 192);
            m_ocbAuthoSetting.RefreshEnabled = false;
            m_ocbAuthoSetting.KeyDown += new KeyEventHandler(OCB_AuthoSetting_KeyDown);
            m_ocbAuthoSetting.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_OnRequestEdit);
            m_ocbAuthoSetting.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_AuthoSetting_OnEditorClose);
            AddBrowserControlIntoScreen(m_ocbAuthoSetting);
            m_ocbAuthoSetting.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AuthoSetting_OnFocusChanged);
            #endregion

            isLoaded = true;

            m_PointForSingleUser = ReLayout.Point(60, 3);
            m_PointForMultiUser = ReLayout.Point(120, 3);

            // The Repeat values below are read from the loaded pages, so both LoadPage calls must
            // come first.
            m_ocbNameList.LoadPage(Paths.Res.RePath
                                                  (
                                                      "\\Common\\AppData\\AuthoNameList.xml"
                                                  ), true);
            m_ocbAuthoSetting.LoadPage(Paths.Res.RePath
                                                  (
                                                      "\\Common\\AppData\\AuthoSetting.xml"
                                                  ), true);

            // Rows per page for each grid; all the page and row arithmetic in this class is based
            // on these two values.
            m_nNameGridRepeat = Utility.FastIntParse(
                                    m_ocbNameList.ComponentProperty["NameGrid.Repeat"]);
            m_nAuthoGridRepeat = Utility.FastIntParse(
                                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Repeat"]);

            // The unselected colours are read from the same XML that styles the grid, so
            // ChangeRowColor restores exactly the configured look.
            m_szNoForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath
                                       ("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemNo", "ForeColor");
            m_szNoBackColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath
                                       ("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemNo", "BackColor");
            m_szTitleForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath
                                       ("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemTitle", "ForeColor");
            m_szTitleBackColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath
                                       ("\\Common\\AppData\\AuthoSetting.xml"), "Lab_ItemTitle", "BackColor");
            m_szNamePwdForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath
                                       ("\\Common\\AppData\\AuthoSetting.xml"), "Inp_UserName", "ForeColor");
            m_szNamePwdBackColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath
                                       ("\\Common\\AppData\\AuthoSetting.xml"), "Inp_UserName", "BackColor");
        }

        public override void On_Show()
        {
            #region Setting

            // For Null, neither case runs: the browsers keep their previous layout, and only
            // SetChildFocus is called.
            switch (m_ShowType)
            {
                case EShowType.SingleUser:

                    // The title depends on the account: "DEFAULT" gets the default-rights caption,
                    // and any other single account gets the end-user caption.
                    if (m_szEditUserName == "DEFAULT")
                    {
                        m_ocbAuthoSetting.ComponentProperty["Lab_Title.Caption"]
                            = ResMap.Lookup("Autho::Lab_TitleOfDefault");
                    }
                    else
                    {
                        m_ocbAuthoSetting.ComponentProperty["Lab_Title.Caption"]
                            = ResMap.Lookup("Autho::Lab_TitleOfEndUser");
                    }

                    // Single-user mode shows only the title; the name and password fields are both
                    // hidden and disabled.
                    m_ocbAuthoSetting.ComponentProperty["Lab_Title.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Lab_Name.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Lab_Password.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Visible"] = "False";

                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Enabled"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Enabled"] = "False";

                    m_ocbAuthoSetting.Location = m_PointForSingleUser;
                    m_ocbAuthoSetting.BringToFront();
                    m_ocbAuthoSetting.RefreshEnabled = true;

                    // The name list is not used in this mode, so it is hidden with refresh off and
                    // the authority grid takes focus.
                    m_ocbNameList.SendToBack();
                    m_ocbNameList.Visible = false;
                    m_ocbNameList.RefreshEnabled = false;

                    m_ocbActive = m_ocbAuthoSetting;

                    break;

                case EShowType.MutliUser:

                    // Multi-user mode swaps the title for the name and password fields, which are
                    // made visible and editable.
                    m_ocbAuthoSetting.ComponentProperty["Lab_Title.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Lab_Name.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Lab_Password.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Visible"] = "True";

                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Enabled"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Enabled"] = "True";

                    m_ocbAuthoSetting.Location = m_PointForMultiUser;
                    m_ocbAuthoSetting.BringToFront();
                    m_ocbAuthoSetting.RefreshEnabled = true;

                    // The name list is brought to front after the grid, and it is the browser that
                    // starts with focus.
                    m_ocbNameList.BringToFront();
                    m_ocbNameList.Visible = true;
                    m_ocbNameList.RefreshEnabled = true;

                    m_ocbActive = m_ocbNameList;

                    break;
            }

            #endregion

            // Called last, because it depends on the m_ocbActive chosen in the switch above.
            SetChildFocus();
        }

        /// <summary>
        /// Only the browsers' order and refresh are changed here; the mode, edited account and
        /// paging fields are kept as they are.
        /// </summary>
        public override void On_Hide(Object sender, ActionEventArgs e)
        {
            m_ocbAuthoSetting.SendToBack();
            m_ocbNameList.SendToBack();
            m_ocbNameList.RefreshEnabled = false;
            m_ocbAuthoSetting.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            if (m_ocbActive != null)
            {
                // For the name list, focus returns to the row of the current selection rather than
                // to the first field, so the selected user stays in place.
                if (m_ocbActive == m_ocbNameList)
                {
                    m_ocbActive.SetFocusTo("NameGrid.Inp_Name[" + m_nNameGridIndex.ToString() + "]");
                }
                else
                {
                    m_ocbActive.SetFocusFirst();
                }
            }
        }

        /// <summary>
        /// Input typed while the name list has focus is discarded. Otherwise it is kept in
        /// InputLineValue, which SetUserName and SetUserPassword read when the editor closes.
        /// </summary>
        public override void ReadInputLine(string InputValue)
        {
            if (m_ocbNameList.Focused == true)
            {
                InputLineValue = "";
            }
            else
            {
                InputLineValue = InputValue;
            }
        }

        #endregion

        #region create screen

        /// <summary>
        /// Each string is the action name that triggers the paired handler.
        /// </summary>
        private void CreateScreen()
        {
            AddAction("ShowAuthorityManager", new DoActionHandler(ShowAuthorityManager));

            AddAction("DoExitAuthorityManager", new DoActionHandler(DoExitAuthorityManager));

            AddAction("ShowEndUserRights", new DoActionHandler(ShowEndUserRights));

            AddAction("ShowMultiUserRights", new DoActionHandler(ShowMultiUserRights));

            AddAction("ShowDefaultRights", new DoActionHandler(ShowDefaultRights));

            AddAction("DoExitAuthoritySetting", new DoActionHandler(DoExitAuthoritySetting));

            AddAction("DoAddUser", new DoActionHandler(DoAddUser));

            AddAction("DoCopyUser", new DoActionHandler(DoCopyUser));

            AddAction("DoEditUser", new DoActionHandler(DoEditUser));

            AddAction("DoFindUser", new DoActionHandler(DoFindUser));

            AddAction("DoDeleteUser", new DoActionHandler(DoDeleteUser));

            AddAction("DoClose", new DoActionHandler(DoClose));

            AddAction("DoOpen", new DoActionHandler(DoOpen));

            AddAction("DoDisplayOnly", new DoActionHandler(DoDisplayOnly));
        }

        #endregion

        #region functions

        /// <summary>
        /// Puts the configured colours back on nOldRow, then gives nNewRow fixed grey text on
        /// yellow. Row 0 means no row, so (0, n) only highlights row n and (n, 0) only clears row
        /// n.
        /// </summary>
        private void ChangeRowColor(int nOldRow, int nNewRow)
        {
            if (nOldRow != 0)
            {
                string szRow = nOldRow.ToString();

                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + szRow + "].ForeColor"]
                    = m_szNoForeColor;
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + szRow + "].BackColor"]
                    = m_szNoBackColor;
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szRow + "].ForeColor"]
                    = m_szTitleForeColor;
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szRow + "].BackColor"]
                    = m_szTitleBackColor;
            }

            if (nNewRow != 0)
            {
                string szRow = nNewRow.ToString();

                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + szRow + "].ForeColor"]
                    = "128,128,128";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + szRow + "].BackColor"]
                    = "255,255,0";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szRow + "].ForeColor"]
                    = "128,128,128";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szRow + "].BackColor"]
                    = "255,255,0";
            }
        }

        /// <summary>
        /// Stable split into two groups: names containing "SAMPLE" anywhere (case-sensitive) come
        /// first, then all others, each group in input order. Example:
        /// ["A","SAMPLE1","B","XSAMPLE"] becomes ["SAMPLE1","XSAMPLE","A","B"].
        /// </summary>
        private List<string> RealignNameList(string[] szNameArray)
        {
            List<string> szReadyList = new List<string>();
            List<string> szSampleList = new List<string>();
            List<string> szCommonList = new List<string>();

            for (int i = 0; i < szNameArray.Length; i++)
            {
                if (szNameArray[i].IndexOf("SAMPLE") >= 0)
                {
                    szSampleList.Add(szNameArray[i]);
                }
                else
                {
                    szCommonList.Add(szNameArray[i]);
                }
            }

            szReadyList.AddRange(szSampleList);
            szReadyList.AddRange(szCommonList);

            return szReadyList;
        }

        /// <summary>
        /// Fills the name grid with the page selected by m_nNamePageIndex. Filled rows are enabled
        /// and refuse empty values ("ignor"); rows past the end are cleared, disabled and accept
        /// empty. nFocusIndex is the 1-based row to focus. Example: with 10 rows, page 2 and 13
        /// names, rows 1–3 show list entries 10–12 and rows 4–10 are empty.
        /// </summary>
        private void RefreshNameData(List<string> szNameList, int nFocusIndex)
        {

            int nStartIndex = (m_nNamePageIndex - 1) * m_nNameGridRepeat;

            #region refresh grid
            for (int i = 0; i < m_nNameGridRepeat; i++)
            {
                string szRow = (i + 1).ToString();
                if (nStartIndex + i < szNameList.Count)
                {
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szRow + "].EmptyVal"] = "ignor";
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szRow + "].Value"] = szNameList[nStartIndex + i];
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szRow + "].Enabled"] = "true";
                }
                else
                {
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szRow + "].EmptyVal"] = "accept";
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szRow + "].Value"] = "";
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szRow + "].Enabled"] = "false";
                }
            }
            #endregion

            // The user is loaded here only when the focus row is unchanged. Otherwise this method
            // leaves m_nNameGridIndex and m_szEditUserName alone; OCB_NameList_OnFocusChanged
            // updates them from the focused row.
            if (nFocusIndex == m_nNameGridIndex)
            {
                m_szEditUserName = m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + nFocusIndex.ToString() + "].Value"];
                RefreshAuthoData(m_szEditUserName);
            }

            m_ocbNameList.SetFocusTo("NameGrid.Inp_Name[" + nFocusIndex.ToString() + "]");
        }

        /// <summary>
        /// Loads one account's values into the authority grid for page m_nAuthoPageIndex. An empty
        /// name returns at once, leaving the grid as it was. Only in multi-user mode are the name
        /// and password fields filled.
        /// </summary>
        private void RefreshAuthoData(string szName)
        {

            if (szName.Length <= 0)
                return;

            if (m_ShowType == EShowType.MutliUser)
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Value"]
                                                      = szName;
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Value"]
                                                      = AuthoManager.GetUserPassword(szName);
            }

            #region setting "lbl_TotalPages" and "lbl_PageIndex" Label

            
            // Ceiling division. Example: 23 actions with 10 rows gives 22/10+1 = 3 pages. An empty
            // list gives -1/10+1 = 1, because integer division truncates toward zero.
            m_nAuthoTotalPages = (m_szActionList.Count - 1) / m_nAuthoGridRepeat + 1;
            m_ocbAuthoSetting.ComponentProperty["lbl_TotalPages.Caption"]
                                                 = m_nAuthoTotalPages.ToString();
            m_ocbAuthoSetting.ComponentProperty["lbl_PageIndex.Caption"]
                                                 = m_nAuthoPageIndex.ToString();
            #endregion

            // First list position of the page. Example: page 3 with 10 rows starts at 20, so the
            // last page of 23 actions holds positions 20–22.
            int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;

            #region Get Grid Value from AuthoManager

            List<string> szActionList = new List<string>();
            List<int> nValueList = new List<int>(); ;

            for (int i = 0; i < m_nAuthoGridRepeat; i++)
            {
                if (nStartIndex + i < m_szActionList.Count)
                {
                    szActionList.Add(m_szActionList[nStartIndex + i]);
                }
            }

            // The returned values line up by position with szActionList. A null result shows an
            // error and returns, leaving the grid rows unchanged, although the page labels above
            // are already updated.
            nValueList = AuthoManager.GetItemValue(szName, szActionList);

            if (nValueList == null)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("Autho::Error"),
                    ResMap.Lookup("Autho::Error"));
                return;
            }

            #endregion

            #region refresh grid

                        
            for (int i = 0; i < m_nAuthoGridRepeat; i++)
            {
                string szRow = (i + 1).ToString();
                // Numbering continues across pages: page 2 row 1 with 10 rows shows 11.
                string szNo = (nStartIndex + i + 1).ToString();

                if (i < szActionList.Count)
                {
                    int nValue = nValueList[i];
                    string szValue = "";

                    // 0 shows Close. 1 shows Open for AlwaybOpen items and DisplayOnly for all
                    // other items. Any other value shows Open. This matches DoOpen, which writes 1
                    // or 2 depending on the item type, and DoDisplayOnly, which writes 1.
                    if (nValue == 0)
                    {
                        szValue = ResMap.Lookup("AuthoValueClose");
                    }
                    else if (nValue == 1)
                    {
                        if (AuthoManager.GetItemSetType(szActionList[i]) ==
                            AuthoManager.EItemSetType.AlwaybOpen)
                        {
                            szValue = ResMap.Lookup("AuthoValueOpen");
                        }
                        else
                        {
                            szValue = ResMap.Lookup("AuthoValueDisplayOnly");
                        }
                    }
                    else
                    {
                        szValue = ResMap.Lookup("AuthoValueOpen");
                    }

                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + szRow + "].Caption"]
                        = szNo;
                    // The title is the resource found by prefixing the action key with "Autho::".
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szRow + "].Caption"]
                        = ResMap.Lookup("Autho::" + szActionList[i]);
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szRow + "].EmptyVal"]
                        = "ignor";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szRow + "].Value"]
                        = szValue;
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szRow + "].Enabled"]
                        = "True";
                }
                else
                {
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + szRow + "].Caption"]
                        = "";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szRow + "].Caption"]
                        = "";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szRow + "].EmptyVal"]
                        = "accept";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szRow + "].Value"]
                        = "";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szRow + "].Enabled"]
                        = "False";
                }
            }
            #endregion
        }

        /// <summary>
        /// Clears the focused name row and the whole setting panel. DoDeleteUser calls it when the
        /// only name on page 1 is removed. The name and password fields accept empty only while
        /// they are being cleared, then go back to "ignor".
        /// </summary>
        private void RefreshWithEmpty()
        {
            string szFocusIndex = m_nNameGridIndex.ToString();

            #region Refresh NameGrid
            m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szFocusIndex + "].EmptyVal"] = "accept";
            m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szFocusIndex + "].Value"] = "";
            m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + szFocusIndex + "].Enabled"] = "false";
            #endregion

            #region Refresh Setting
            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Value"] = "";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";

            m_ocbAuthoSetting.ComponentProperty["lbl_TotalPages.Caption"] = "";
            m_ocbAuthoSetting.ComponentProperty["lbl_PageIndex.Caption"] = "";

            for (int i = 0; i < m_nAuthoGridRepeat; i++)
            {
                szFocusIndex = (i + 1).ToString();

                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + szFocusIndex + "].Caption"] = "";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szFocusIndex + "].EmptyVal"] = "accept";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szFocusIndex + "].Value"] = "";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + szFocusIndex + "].Enabled"] = "false";
            }
            #endregion
        }

        /// <summary>
        /// Enables the Close, Open and DisplayOnly buttons and sets the hint for the current
        /// selection; for user "CALLENO" it returns without changing either. Row 0 (name or
        /// password focused) disables all three buttons and shows a hint that depends on which
        /// field has focus.
        /// </summary>
        private void RefreshFenuAndHint()
        {
            if (AuthoManager.CurrentUser == "CALLENO")
                return;

            if (m_nAuthoGridIndex == 0)
            {
                RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Close", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Open", "false"));
                RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "DisplayOnly", "false"));
                if ( m_szFocusComponent == "Inp_UserName")
                {
                    RaisePutHint( this, new HintEventArgs(ResMap.Lookup("Autho::NameExpressionHint")));
                }
                else
                {
                    RaisePutHint(this, new HintEventArgs(ResMap.Lookup("Autho::ExpressionHint")));
                }
            }
            else
            {
                int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
                // Absolute position of the selected row. Example: page 2, row 3 with 10 rows gives
                // 10 + 3 - 1 = 12. A row past the end of the list fails the range check, so
                // nothing is changed.
                int nActionIndex = nStartIndex + m_nAuthoGridIndex - 1;

                if (nActionIndex >= 0 && nActionIndex < m_szActionList.Count)
                {
                    string szAction = m_szActionList[nActionIndex];

                    // AlwaybOpen items enable only Close and Open; all other items also enable
                    // DisplayOnly.
                    if (AuthoManager.GetItemSetType(szAction) ==
                        AuthoManager.EItemSetType.AlwaybOpen)
                    {
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Close", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Open", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "DisplayOnly", "false"));
                        RaisePutHint(this, new HintEventArgs(""));
                    }
                    else
                    {
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Close", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "Open", "true"));
                        RaiseChangeFenuButton(this, new FenuEventArgs("SetValue", "DisplayOnly", "true"));
                        RaisePutHint(this, new HintEventArgs(""));
                    }
                }
            }
        }

        /// <summary>
        /// Renames the edited account. The old name is the field's current value, and the new name
        /// is the last accepted input line. On failure, AuthoManager's message is shown and nothing
        /// local changes. On success, the field, the focused name row, m_szEditUserName and the
        /// first matching list entry all take the new name, without re-sorting the list.
        /// </summary>
        private void SetUserName()
        {
            string szErrorMessage = "";
            string szOldValue = m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"];
            string szInputValue = (string)InputLineValue;

            if (!AuthoManager.SetUserName(szOldValue, szInputValue, ref szErrorMessage))
            {
                ShowMessageBox.Show(
                    szErrorMessage,
                    ResMap.Lookup("Autho::Error"));
            }
            else
            {
                m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"]
                    = szInputValue;
                m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + m_nNameGridIndex + "].Value"]
                    = szInputValue;
                m_szEditUserName = szInputValue;

                for (int i = 0; i < m_szEndUserNameList.Count; i++)
                {
                    if (m_szEndUserNameList[i] == szOldValue)
                    {
                        m_szEndUserNameList[i] = szInputValue;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses m_szEditUserName, so it changes the password of whichever account the grid
        /// currently shows; the field is updated only after AuthoManager accepts the change.
        /// </summary>
        private void SetUserPassword()
        {
            string szErrorMessage = "";

            if (!AuthoManager.SetUserPassword(m_szEditUserName, InputLineValue, ref szErrorMessage))
            {
                ShowMessageBox.Show(
                    szErrorMessage,
                    ResMap.Lookup("Autho::Error"));
            }
            else
            {
                m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"]
                    = InputLineValue;
            }
        }

        /// <summary>
        /// Both name and password are limited to 8 characters. The name is checked first, so one
        /// call reports at most one error. Returning false keeps DoExitAuthoritySetting on the
        /// setting panel.
        /// </summary>
        private bool CheckSettingValue()
        {
            if (m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Value"].Length > 8)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("Autho::NameLengthIllegal"),
                    ResMap.Lookup("Autho::TitleError"));
                RaiseChangeFenu
                (this, new HintEventArgs("SetValue"));

                return false;
            }

            if (m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Value"].Length > 8)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("Autho::PasswordLengthIllegal"),
                    ResMap.Lookup("Autho::TitleError"));
                RaiseChangeFenu
                (this, new HintEventArgs("SetValue"));

                return false;
            }

            return true;
        }
        #endregion
         
        #region event

        /// <summary>
        /// Entry action. It loads the action list once and makes sure On_Init has run, then picks a
        /// Fenu set from the current user: "CALLENO", "M" or "U". Any other user gets no Fenu
        /// change.
        /// </summary>
        void ShowAuthorityManager(Object sender, EventArgs e)
        {
            if (m_szActionList == null)
            {
                m_szActionList = AuthoManager.GetActionList();
            }

            if (isLoaded == false)
            {
                On_Init();
            }

            string szFenuName = "";

            switch (AuthoManager.CurrentUser)
            {
                case "CALLENO":
                    szFenuName = "AuthorityManagerForCalleno";
                    break;

                case "M":
                    szFenuName = "AuthorityManagerForMaker";
                    break;

                case "U":
                    szFenuName = "AuthorityManagerForAdmin";
                    break;

                default:
                    break;
            }

            if (szFenuName.Length > 0)
            {
                RaiseChangeFenu(this, new HintEventArgs(szFenuName));
            }
        }

        /// <summary>
        /// Clears the mode and the active browser, so On_Show's switch and SetChildFocus do nothing
        /// until another Show action runs.
        /// </summary>
        void DoExitAuthorityManager(Object sender, EventArgs e)
        {
            m_ShowType = EShowType.Null;
            m_ocbActive = null;
        }

        /// <summary>
        /// Shows the fixed "U" account on page 1 with row 1 highlighted. The mode is set before
        /// RefreshAuthoData, so the name and password fields are not filled. RaiseSwitchScreen
        /// comes last so On_Show sees the prepared state.
        /// </summary>
        void ShowEndUserRights(Object sender, EventArgs e)
        {
            m_ShowType = EShowType.SingleUser;

            m_szEditUserName = "U";
            m_nAuthoPageIndex = 1;
            m_nAuthoGridIndex = 1;

            RefreshAuthoData(m_szEditUserName);
            ChangeRowColor(0, m_nAuthoGridIndex);
            RefreshFenuAndHint();
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Fetches the names again and puts SAMPLE names first. Because m_nNameGridIndex was just
        /// set to 1, RefreshNameData(…, 1) takes its unchanged-row branch and loads the first name
        /// directly.
        /// </summary>
        void ShowMultiUserRights(Object sender, EventArgs e)
        {
            m_ShowType = EShowType.MutliUser;

            m_nNamePageIndex = 1;
            m_nNameGridIndex = 1;

            m_nAuthoPageIndex = 1;
            m_nAuthoGridIndex = 1;

            m_szEndUserNameList = RealignNameList(AuthoManager.GetEndUserNameList().ToArray());
            RefreshNameData(m_szEndUserNameList, 1);

            RaiseSwitchScreen();
        }

        /// <summary>
        /// Same as ShowEndUserRights but for "DEFAULT"; On_Show picks the default title because of
        /// this name.
        /// </summary>
        void ShowDefaultRights(Object sender, EventArgs e)
        {
            m_ShowType = EShowType.SingleUser;

            m_szEditUserName = "DEFAULT";
            m_nAuthoPageIndex = 1;
            m_nAuthoGridIndex = 1;

            RefreshAuthoData(m_szEditUserName);
            ChangeRowColor(0, m_nAuthoGridIndex);
            RefreshFenuAndHint();
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Works as a two-level back. In multi-user mode with the grid active, it first validates
        /// the name and password lengths (staying put if a check fails), restores the field and row
        /// colours, and returns focus to the selected name. Otherwise it clears the row highlight,
        /// goes back to the previous screen and resets the mode.
        /// </summary>
        void DoExitAuthoritySetting(Object sender, EventArgs e)
        {
            if (m_ShowType == EShowType.MutliUser && m_ocbActive == m_ocbAuthoSetting)
            {
                if (CheckSettingValue() == false)
                    return;

                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"]
                    = m_szNamePwdForeColor;
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"]
                    = m_szNamePwdForeColor;

                ChangeRowColor(m_nAuthoGridIndex, 0);
                RaisePutHint(this, new HintEventArgs(""));

                m_ocbActive = m_ocbNameList;
                m_ocbActive.SetFocusTo("NameGrid.Inp_Name[" + m_nNameGridIndex.ToString() + "]");
            }
            else
            {
                ChangeRowColor(m_nAuthoGridIndex, 0);
                m_nAuthoGridIndex = 0;
                RaiseBackPreScreen();

                m_ShowType = EShowType.Null;
                m_ocbActive = null;
            }
        }

        /// <summary>
        /// Tries "NEW", then "NEW1", "NEW2"… until AddUser accepts a name, and appends it to the
        /// end of the local list. Page and row then point at the last entry. Example with 10 rows:
        /// 20 names gives page 2, row 10; 21 names gives page 3, row 1.
        /// </summary>
        void DoAddUser(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            string szNewName = "NEW";
            int nCount = 0;
            while (!AuthoManager.AddUser(szNewName))
            {
                nCount++;
                szNewName = "NEW" + nCount.ToString();
            }

            m_szEndUserNameList.Add(szNewName);
            m_nNamePageIndex = (m_szEndUserNameList.Count - 1) / m_nNameGridRepeat + 1;
            nCount = m_szEndUserNameList.Count % m_nNameGridRepeat;
            if (nCount == 0)
            {
                RefreshNameData(m_szEndUserNameList, m_nNameGridRepeat);
            }
            else
            {
                RefreshNameData(m_szEndUserNameList, nCount);
            }

            // Focus moves to the setting panel so the new account can be renamed and configured at
            // once.
            m_ocbActive = m_ocbAuthoSetting;
            m_ocbActive.SetFocusFirst();

            AB.DiskC_CreateFlag();
        }

        /// <summary>
        /// Copies the focused name to "&lt;name&gt;COPY", then "&lt;name&gt;COPY1"…, taking the
        /// first name CopyUser accepts.
        /// </summary>
        void DoCopyUser(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            string szFocusName = m_ocbNameList.ComponentProperty[m_szFocusComponent + ".Value"];
            string szNewName = szFocusName + "COPY";
            int nCount = 0;

            while (!AuthoManager.CopyUser(szFocusName, szNewName))
            {
                nCount++;
                szNewName = szFocusName + "COPY" + nCount.ToString();
            }

            nCount = 0;
            // The loop keeps the last index that matches, and the copy is inserted just after it.
            for (int i = 0; i < m_szEndUserNameList.Count; i++)
            {
                if (m_szEndUserNameList[i] == szFocusName)
                {
                    nCount = i;
                }
            }
            m_szEndUserNameList.Insert(nCount + 1, szNewName);

            // On the page's last row the copy falls onto the next page's first row; on any other
            // row it is the next row down.
            if (m_nNameGridIndex == m_nNameGridRepeat)
            {
                m_nNamePageIndex++;
                RefreshNameData(m_szEndUserNameList, 1);
            }
            else
            {
                RefreshNameData(m_szEndUserNameList, m_nNameGridIndex + 1);
            }

            m_ocbActive = m_ocbAuthoSetting;
            m_ocbActive.SetFocusFirst();

            AB.DiskC_CreateFlag();
        }

        /// <summary>
        /// Only moves focus into the setting panel for the selected account.
        /// </summary>
        void DoEditUser(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            m_ocbActive = m_ocbAuthoSetting;
            m_ocbActive.SetFocusFirst();

            AB.DiskC_CreateFlag();
        }
        
        /// <summary>
        /// Looks for the first exact (case-sensitive) match in the local list. Cancelling the input
        /// box does nothing.
        /// </summary>
        void DoFindUser(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            bool bFound = false;
            DialogResult dr = InputBox.Show(
                ResMap.Lookup("Autho::PromptFindUser"),
                ResMap.Lookup("Autho::TitleFindUser"));
            if (dr == DialogResult.OK)
            {
                for (int i = 0; i < m_szEndUserNameList.Count; i++)
                {
                    if (InputBox.InputValue == m_szEndUserNameList[i])
                    {
                        bFound = true;
                        // Example with 10 rows: position 9 gives page 1, row 10 (the remainder 0
                        // means the last row); position 10 gives page 2, row 1.
                        m_nNamePageIndex = i / m_nNameGridRepeat + 1;
                        int nCount = (i + 1) % m_nNameGridRepeat;
                        if (nCount == 0)
                        {
                            RefreshNameData(m_szEndUserNameList, m_nNameGridRepeat);
                        }
                        else
                        {
                            RefreshNameData(m_szEndUserNameList, nCount);
                        }
                        break;
                    }
                }

                if (!bFound)
                {
                    ShowMessageBox.Show(ResMap.Lookup("Autho::NameIsNotFound"), ResMap.Lookup("Autho::Error"));
                }
            }
        }

        /// <summary>
        /// Deletes the focused name after confirmation. If AuthoManager refuses, a message is shown
        /// and the local list is left unchanged.
        /// </summary>
        void DoDeleteUser(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            string szFocusValue = m_ocbNameList.ComponentProperty[
                "NameGrid.Inp_Name[" + m_nNameGridIndex + "].value"];
            DialogResult sdr = ShowMessageBox.Show(
                ResMap.Lookup("Autho::PromptDeleteUser"),
                ResMap.Lookup("Autho::TitleDeleteUser"));
            if (sdr == DialogResult.OK)
            {

                if (!AuthoManager.DeleteUser(szFocusValue))
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("Autho::DeleteUserFail"),
                        ResMap.Lookup("Autho::TitleError"));
                    return;
                }

                m_szEndUserNameList.Remove(szFocusValue);

                // If the position of the deleted row is now past the end of the list, the last
                // name was removed, so the selection moves up one row. At row 1 it moves to the
                // last row of the previous page, or clears the grids when already on page 1.
                // Example with 10 rows: deleting page 2 row 1 of 11 names leaves 10 < 11, so the
                // grid shows page 1, row 10.
                if (m_szEndUserNameList.Count <
                    (m_nNameGridIndex + (m_nNamePageIndex - 1) * m_nNameGridRepeat))
                {
                    if (m_nNameGridIndex == 1)
                    {
                        if (m_nNamePageIndex > 1)
                        {
                            m_nNamePageIndex--;
                            RefreshNameData(m_szEndUserNameList, m_nNameGridRepeat);
                        }
                        else
                        {
                            RefreshWithEmpty();
                        }
                    }
                    else
                    {
                        RefreshNameData(m_szEndUserNameList, m_nNameGridIndex - 1);
                    }
                }
                else
                {
                    // Otherwise the same row now shows the following name.
                    RefreshNameData(m_szEndUserNameList, m_nNameGridIndex);
                }
            }

            AB.DiskC_CreateFlag();
        }
        
        /// <summary>
        /// Sets the selected item to 0 (Close) for the edited account; nothing is written while the
        /// name or password field has focus.
        /// </summary>
        void DoClose(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            if (m_szFocusComponent == "Inp_UserName" ||
                m_szFocusComponent == "Inp_UserPassword")
            {
            }
            else
            {
                int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
                // Action position is the page start plus the 1-based row minus one, the same as in
                // RefreshFenuAndHint.
                string szAction = m_szActionList[nStartIndex + m_nAuthoGridIndex - 1];

                string szErrorMessage = "";

                if (!AuthoManager.SetItemValue(m_szEditUserName, szAction, 0, ref szErrorMessage))
                {
                    ShowMessageBox.Show(
                        szErrorMessage,
                        ResMap.Lookup("Autho::Error"));
                    return;
                }

                m_ocbAuthoSetting.ComponentProperty[
                    m_szFocusComponent + ".Value"
                    ] =
                    ResMap.Lookup("AuthoValueClose");
            }

            AB.DiskC_CreateFlag();
        }

        /// <summary>
        /// Writes 1 for AlwaybOpen items and 2 for all other items; RefreshAuthoData displays both
        /// as Open.
        /// </summary>
        void DoOpen(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            if (m_szFocusComponent == "Inp_UserName" ||
                m_szFocusComponent == "Inp_UserPassword")
            {
            }
            else
            {
                int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
                string szAction = m_szActionList[nStartIndex + m_nAuthoGridIndex - 1];

                if (AuthoManager.GetItemSetType(szAction) ==
                    AuthoManager.EItemSetType.AlwaybOpen)
                {
                    string szErrorMessage = "";

                    if (!AuthoManager.SetItemValue(m_szEditUserName, szAction, 1, ref szErrorMessage))
                    {
                        ShowMessageBox.Show(
                            szErrorMessage,
                            ResMap.Lookup("Autho::Error"));
                        return;
                    }

                    m_ocbAuthoSetting.ComponentProperty[
                        m_szFocusComponent + ".Value"
                        ] =
                        ResMap.Lookup("AuthoValueOpen");
                }
                else
                {
                    string szErrorMessage = "";

                    if (!AuthoManager.SetItemValue(m_szEditUserName, szAction, 2, ref szErrorMessage))
                    {
                        ShowMessageBox.Show(
                            szErrorMessage,
                            ResMap.Lookup("Autho::Error"));
                        return;
                    }

                    m_ocbAuthoSetting.ComponentProperty[
                        m_szFocusComponent + ".Value"
                        ] =
                        ResMap.Lookup("AuthoValueOpen");
                }
            }

            AB.DiskC_CreateFlag();
        }

        /// <summary>
        /// Writes 1, which RefreshAuthoData shows as DisplayOnly for items that are not AlwaybOpen;
        /// RefreshFenuAndHint disables this button for AlwaybOpen items.
        /// </summary>
        void DoDisplayOnly(Object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            if (m_szFocusComponent == "Inp_UserName" ||
                m_szFocusComponent == "Inp_UserPassword")
            {
            }
            else
            {
                int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
                string szAction = m_szActionList[nStartIndex + m_nAuthoGridIndex - 1];

                string szErrorMessage = "";

                if (!AuthoManager.SetItemValue(m_szEditUserName, szAction, 1, ref szErrorMessage))
                {
                    ShowMessageBox.Show(
                        szErrorMessage,
                        ResMap.Lookup("Autho::Error"));
                    return;
                }

                m_ocbAuthoSetting.ComponentProperty[
                    m_szFocusComponent + ".Value"
                    ] =
                    ResMap.Lookup("AuthoValueDisplayOnly");
            }
        }

        /// <summary>
        /// Shared by both browsers. Without EditAuthority it returns without acting. The name and
        /// password fields request the input line. Every other field marks the request handled, so
        /// grid values change only through DoClose, DoOpen and DoDisplayOnly.
        /// </summary>
        private void OCB_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (!AuthoManager.CheckActionValid(
                "EditAuthority"))
                return;

            if (m_szFocusComponent == "Inp_UserName" ||
                m_szFocusComponent == "Inp_UserPassword")
            {
                RaiseReadInputLine(this, this);
            }
            else
            {
                e.bHandled = true;
            }
        }

        /// <summary>
        /// PageUp stops at page 1 and PageDown stops at m_nAuthoTotalPages. After reloading, if row
        /// 1 is already selected only the buttons are refreshed, because that row now holds a
        /// different action. Otherwise focus is sent to row 1, and OCB_AuthoSetting_OnFocusChanged
        /// updates the highlight and buttons on a focus move.
        /// </summary>
        private void OCB_AuthoSetting_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp)
            {
                if (m_nAuthoPageIndex == 1)
                    return;

                m_nAuthoPageIndex--;
                RefreshAuthoData(m_szEditUserName);
                if (m_nAuthoGridIndex == 1)
                {
                    RefreshFenuAndHint();
                }
                else
                {
                    m_ocbAuthoSetting.SetFocusTo("AuthoGrid.Inp_ItemValue[1]");
                }
            }

            if (e.KeyCode == Keys.PageDown)
            {
                if (m_nAuthoPageIndex == m_nAuthoTotalPages)
                    return;

                m_nAuthoPageIndex++;
                RefreshAuthoData(m_szEditUserName);
                if (m_nAuthoGridIndex == 1)
                {
                    RefreshFenuAndHint();
                }
                else
                {
                    m_ocbAuthoSetting.SetFocusTo("AuthoGrid.Inp_ItemValue[1]");
                }
            }
        }

        /// <summary>
        /// Whichever of the name or password fields has focus turns grey and the other green;
        /// focusing either one also clears the row highlight and sets the row to 0.
        /// </summary>
        private void OCB_AuthoSetting_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_szFocusComponent == "Inp_UserName")
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "128,128,128";
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "0,255,0";

                ChangeRowColor(m_nAuthoGridIndex, 0);
                m_nAuthoGridIndex = 0;

                RefreshFenuAndHint();
            }
            else if (m_szFocusComponent == "Inp_UserPassword")
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "0,255,0";
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "128,128,128";

                ChangeRowColor(m_nAuthoGridIndex, 0);
                m_nAuthoGridIndex = 0;

                RefreshFenuAndHint();
            }
            else
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "0,255,0";
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "0,255,0";

                // Takes the row number between "[" and the final character. Example:
                // "AuthoGrid.Inp_ItemValue[7]" has "[" at index 23 and length 26, so Substring(24,
                // 1) gives "7".
                int nStart = m_szFocusComponent.IndexOf("[");
                int nIndex = Utility.FastIntParse(
                    m_szFocusComponent.Substring(
                        nStart + 1,
                        m_szFocusComponent.Length - nStart - 2
                        )
                    );

                // Refocusing the same row keeps the current highlight and buttons.
                if (nIndex == m_nAuthoGridIndex)
                    return;

                ChangeRowColor(m_nAuthoGridIndex, nIndex);
                m_nAuthoGridIndex = nIndex;

                RefreshFenuAndHint();
            }
        }

        /// <summary>
        /// Only the name and password fields commit their edit when the editor closes; closing any
        /// other field's editor does nothing.
        /// </summary>
        private void OCB_AuthoSetting_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            switch (m_szFocusComponent)
            {
                default:
                    break;

                case "Inp_UserName":
                    SetUserName();
                    break;

                case "Inp_UserPassword":
                    SetUserPassword();
                    break;
            }
        }

        /// <summary>
        /// Name paging always lands on row 1 of the new page. PageDown stops once the current page
        /// reaches the end of the list. Example with 10 rows: 20 names on page 2 gives 2*10 &gt;=
        /// 20, so it stays.
        /// </summary>
        private void OCB_NameList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp)
            {
                if (m_nNamePageIndex == 1)
                    return;

                m_nNamePageIndex--;
                RefreshNameData(m_szEndUserNameList, 1);
            }

            if (e.KeyCode == Keys.PageDown)
            {
                if (m_nNamePageIndex * m_nNameGridRepeat >= m_szEndUserNameList.Count)
                    return;

                m_nNamePageIndex++;
                RefreshNameData(m_szEndUserNameList, 1);
            }
        }

        /// <summary>
        /// Reacts only in multi-user mode, and skips the reload when the focused name is already
        /// the edited account. That check also stops a second load after RefreshNameData has
        /// already loaded the same row.
        /// </summary>
        private void OCB_NameList_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ShowType == EShowType.MutliUser)
            {
                if (m_szEditUserName
                    == m_ocbNameList.ComponentProperty[m_szFocusComponent + ".Value"])
                    return;

                // Same bracket parsing as the authority grid: "NameGrid.Inp_Name[3]" gives row 3.
                int nStart = m_szFocusComponent.IndexOf("[");
                int nIndex = Utility.FastIntParse(
                    m_szFocusComponent.Substring(
                        nStart + 1,
                        m_szFocusComponent.Length - nStart - 2
                        )
                    );

                
                // Border style "1" goes back on the previously selected row and "0" goes on the
                // new one, so the selection marker moves with focus.
                m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + m_nNameGridIndex.ToString() + "].BorderStyle"] =
                    "1";
                m_nNameGridIndex = nIndex;
                m_ocbNameList.ComponentProperty[m_szFocusComponent + ".BorderStyle"] =
                    "0";
                // The new account is shown from its first authority page; m_nAuthoGridIndex keeps
                // its previous value.
                m_nAuthoPageIndex = 1;


                m_szEditUserName
                    = m_ocbNameList.ComponentProperty[m_szFocusComponent + ".Value"];

                RefreshAuthoData(m_szEditUserName);
            }
        }

        #endregion
    }
}
