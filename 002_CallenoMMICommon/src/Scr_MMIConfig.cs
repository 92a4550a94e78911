using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Microsoft.WindowsCE.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Pages hold 10 rows; rows in component names and m_nFocusRow are 1-based, while
    /// m_nFocusedItemIndex is a 0-based index into MMIConfig.m_NodeInfo.
    /// </summary>
    public class Scr_MMIConfig : ScreenBase
    {
        private Calleno.OpenCNC.Forms.OCBrowser m_ocbMMIConfig;
        private const int m_nROWS_InThisScreen=10;
        private string m_szFocusedComponent;
        private int m_nFocusRow = 1;
        private int m_nOldRow;
        private int m_nCurrentPage=1;
        private int m_nTotalPage;
        private int m_nFocusedItemIndex;


        public Scr_MMIConfig()
        {
            CreateScreen();
            
        }

        /// <summary>
        /// Setup is skipped once isLoaded is set, so the browser and its handlers are not added a
        /// second time.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
            {
                return;
            }
            m_ocbMMIConfig = new Calleno.OpenCNC.Forms.OCBrowser();
            AddBrowserControlIntoScreen(m_ocbMMIConfig);
            m_ocbMMIConfig.HStretch = ReLayout.HStretch;
            m_ocbMMIConfig.VStretch = ReLayout.VStretch;
            this.m_ocbMMIConfig.Location = new System.Drawing.Point(0, 0);
            this.m_ocbMMIConfig.Size = new System.Drawing.Size(Width, Height);
            this.m_ocbMMIConfig.BorderStyle = System.Windows.Forms.BorderStyle.None;

            this.m_ocbMMIConfig.RefreshEnabled = true;
            m_ocbMMIConfig.OnFocusChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.OCB_MMIConfig_OnFocusChanged);
            m_ocbMMIConfig.OnEditorClose += new Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventHandler(this.OCB_MMIConfig_OnEditorClose);
            // The page must be loaded before UpdatePage writes component properties.
            m_ocbMMIConfig.LoadPage(Paths.Res.RePath("\\Common\\AppData\\SetMMIConfig.xml"), true);

            UpdatePage();
        }

        /// <summary>
        /// Undoes On_Hide and redraws the current page from m_NodeInfo.
        /// </summary>
        public override void On_Show()
        {
            this.m_ocbMMIConfig.RegisterPageUpdateInfo();
            this.m_ocbMMIConfig.RefreshEnabled = true;
            UpdatePage();
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            this.m_ocbMMIConfig.UnRegisterPageUpdateInfo();
            this.m_ocbMMIConfig.RefreshEnabled = false;
        }

       
        /// <summary>
        /// The active panel sees the key first. Prior and Next wrap: Prior on page 1 goes to the
        /// last page, and Next on the last page goes to page 1. The focus row is kept, so the item
        /// index is recomputed before the redraw.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {

            if (this.ActivePanel != null)
            {
                this.ActivePanel.On_KeyDown(sender, e);
            }


            switch (e.KeyCode)
            {
                case Keys.Prior:
                    if (m_nCurrentPage == 1)
                    {
                        m_nCurrentPage = m_nTotalPage;
                    }
                    else
                    {
                        m_nCurrentPage--;
                    }
                    ChangeFocusedItemIndex();
                    UpdatePage();
                    break;

                case Keys.Next:
                    if (m_nCurrentPage == m_nTotalPage)
                    {
                        m_nCurrentPage = 1;
                    }
                    else
                    {
                        m_nCurrentPage++;
                    }
                    ChangeFocusedItemIndex();
                    UpdatePage();
                    break;
                default:break;
            }
        }

        public override void SetChildFocus()
        {
            m_ocbMMIConfig.Focus();
        }

        /// <summary>
        /// Actions are registered by string name, so renaming a handler method leaves the action
        /// name unchanged.
        /// </summary>
        private void CreateScreen()
        {
            this.ScreenName = "Scr_MMIConfig";
            AddAction("DoModifyValue", new DoActionHandler(this.DoModifyValue));
            AddAction("DoSetMakerDefault", new DoActionHandler(this.DoSetMakerDefault));
            AddAction("DoSetMakerDefaultAll", new DoActionHandler(this.DoSetMakerDefaultAll));
            AddAction("DoSetMMIConfig", new DoActionHandler(this.DoSetMMIConfig));
            AddAction("ExitSetMMIConfig", new DoActionHandler(this.ExitSetMMIConfig));

        }

        private void DoSetMMIConfig(object sender, EventArgs e)
        {
            RaiseSwitchScreen();      
        }

        private void ExitSetMMIConfig(object sender, EventArgs e)
        {
            this.setScreenHide(this);
        }

        private void DoModifyValue(object sender, EventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::Parameter::InputNewValue"), ResMap.Lookup("MMI::Parameter::MMITitle"), MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szValue.ToUpper()) == DialogResult.OK) 
            {
                ModifyNodeValue(InputBox.InputValue);
            }
        }

        /// <summary>
        /// Nothing happens unless the user confirms and the custom file exists. The entry's node is
        /// deleted before its value is read back from the files.
        /// </summary>
        private void DoSetMakerDefault(object sender, EventArgs e)
        {
            string szLocation = "";
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::SureToSetDefault"), ResMap.Lookup("MMI::Parameter::MMITitle"), Frm_MMIMessageBox.InputButton.OKCancel) != DialogResult.OK)
            {
                return;
            }
            if (File.Exists(MMIConfig.m_szCustomCfgFile)==false)
            {
                return;
            }
            szLocation = MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szPpath;
            MMIConfig.DeleteNode(MMIConfig.m_szCustomCfgFile, szLocation);

            MMIConfig.ModifyNodeInfo(szLocation, MMIConfig.GetSingleNodeInfoFromFiles(szLocation).szValue);
            UpdatePage();
        }

        /// <summary>
        /// Deletes the whole MMIConfig node from the custom file, then rebuilds every entry with
        /// Init.
        /// </summary>
        private void DoSetMakerDefaultAll(object sender, EventArgs e)
        {
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::SureToSetDefaultAll"), ResMap.Lookup("MMI::Parameter::MMITitle"), Frm_MMIMessageBox.InputButton.OKCancel) != DialogResult.OK)
            {
                return;
            }
            if (File.Exists(MMIConfig.m_szCustomCfgFile) == false)
            {
                return;
            }
            MMIConfig.DeleteNode(MMIConfig.m_szCustomCfgFile, "MMIConfig");
            MMIConfig.Init();
            UpdatePage();
        }

        /// <summary>
        /// A name such as "MMIGrid.Inp_Value[3]" gives row 3, taken from the text between the first
        /// "[" and the last "]". A name without brackets makes Substring throw, so the row falls
        /// back to 1.
        /// </summary>
        private void OCB_MMIConfig_OnFocusChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
        {
            int nStart; //檢索起始
            int nEnd;   //檢索結束
            m_szFocusedComponent = e.ComponentName;

            // The previous row is saved before parsing so ChangedFocusColor can restore its
            // colours.
            m_nOldRow = m_nFocusRow;
            
            try
            {
                nStart = m_szFocusedComponent.IndexOf("[") + 1;
                nEnd = m_szFocusedComponent.LastIndexOf("]");
                m_nFocusRow = System.Convert.ToInt32(m_szFocusedComponent.Substring(nStart, nEnd-nStart));
                
            }
            catch
            {
                m_nFocusRow = 1;
            }
            ChangeFocusedItemIndex();
            ChangedFocusColor();
            this.m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] = ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value") + " : " + (m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"]).ToString();
            ShowInputHint();
        }

        /// <summary>
        /// The edited text is trimmed, and an empty result keeps the stored value.
        /// </summary>
        private void OCB_MMIConfig_OnEditorClose(object sender, Calleno.OpenCNC.Forms.OCBrowser.EditorCloseEventArgs e)
        {
            string szNewValue = (m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"]).ToString().Trim();
            if (MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szValue == "" && szNewValue == ResMap.Lookup("Browser::SetMMIConfig::Caption::SystemDefault").Trim())
            {
                return;
            }
            ModifyNodeValue(szNewValue);
        }

        private void UpdatePage()
        {
            // Pages round up: 25 entries give 24/10 + 1 = 3; 0 entries give -1/10 + 1 = 1, because
            // integer division truncates toward zero.
            m_nTotalPage = (MMIConfig.m_NodeInfo.Count - 1) / m_nROWS_InThisScreen + 1;
            this.m_ocbMMIConfig.ComponentProperty["lbl_PageNo.Caption"] = m_nCurrentPage.ToString() + " / " + m_nTotalPage.ToString();
            for (int i = 0; i < m_nROWS_InThisScreen; i++)
            {
                int j = 0; //檢索
                // Row i+1 shows entry j-1; for example, page 3, row 1 shows index 20.
                j = (i + 1) + ((m_nCurrentPage - 1) * m_nROWS_InThisScreen);
                try
                {
                    //再看這一行有沒有東西
                    this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Visible"] = "true";
                    this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Inp_Value[" + (i + 1) + "].Visible"] = "true";
                    this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Caption"] = "STR::" + MMIConfig.m_NodeInfo[j - 1].szPpath;
                    // An empty stored value is shown as the system-default text rather than blank.
                    if (MMIConfig.m_NodeInfo[j - 1].szValue == "")
                    {
                        this.m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + (i + 1) + "]"] = ResMap.Lookup("Browser::SetMMIConfig::Caption::SystemDefault");
                    }
                    else
                    {
                        this.m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + (i + 1) + "]"] = MMIConfig.m_NodeInfo[j - 1].szValue.ToUpper();
                    }
                }
                catch
                {
                    //沒有的話就把他藏起來
                    this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Visible"] = "false";
                    this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Inp_Value[" + (i + 1) + "].Visible"] = "false";
                }
            }
            this.m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] = ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value") + " : " + (m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"]).ToString();
            ShowInputHint();
        }

        private void ModifyNodeValue(string szNewValue)
        {
            string[] szLocation;
             
            szLocation = MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szPpath.Split('/');
               
            
            // An empty input leaves the stored value, and the cell is rewritten from m_NodeInfo
            // either way.
            if (szNewValue.Length != 0)
            {
                MMIConfig.ModifyNodeInfo(MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szPpath, szNewValue);
            }
            this.m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"] = MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szValue.ToUpper();
            this.m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] = ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value") + " : " + (m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"]).ToString();
        }

        /// <summary>
        /// The old row gets 255,255,0 text on a 50,50,50 background, and the focused row gets the
        /// reverse.
        /// </summary>
        private void ChangedFocusColor()
        {
            this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nOldRow + "].ForeColor"] = "255,255,0";
            this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nOldRow + "].BackColor"] = "50,50,50";
            this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nFocusRow + "].ForeColor"] = "50,50,50";
            this.m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nFocusRow + "].BackColor"] = "255,255,0";
        }

        private void ShowInputHint()
        {
            // The hint key is the entry path plus "::Hint"; an empty lookup clears the hint label.
            string szHint = ResMap.Lookup(MMIConfig.m_NodeInfo[m_nFocusedItemIndex].szPpath + "::Hint");
            if (szHint.Length>0)
            {
                m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemHint.Caption"] = ResMap.Lookup("Browser::SetMMIConfig::Caption::InputHint")+ " " + szHint;       
            }
            else
            {
                m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemHint.Caption"] = "";
            }
        }

        /// <summary>
        /// The index is (page-1)*10 + row - 1; page 2, row 4 gives 13. On a short last page, a row
        /// past the end sends focus to the first row.
        /// </summary>
        private void ChangeFocusedItemIndex()
        {
            //算出現在的項目在Node中的位置
            m_nFocusedItemIndex = (m_nCurrentPage - 1) * m_nROWS_InThisScreen + m_nFocusRow - 1;
            if (m_nFocusedItemIndex >= MMIConfig.m_NodeInfo.Count)
            {
                m_ocbMMIConfig.SetFocusTo("MMIGrid.Inp_Value[1]");
            }
        }
    }

}
