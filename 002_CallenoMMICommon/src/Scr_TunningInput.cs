/*
 * A popup screen hosts one browser control, loads an XML layout into it, fills its input fields
 * from a list of InputDetail entries, and reads the entered text back as one integer. UpdateScreen
 * loads the layout and takes grid names from it, and SetInputDetail writes range, format, value,
 * caption, unit and permission into component properties and sizes the popup. In Multi mode the
 * component names are built from those grid names, which stay empty until UpdateScreen has run.
 * GetValue either parses a single field or packs several hex fields into one integer as
 * consecutive bit slices.
 */
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class Scr_TunningInput : ScreenBase
    {
        /// <summary>
        /// All components of the loaded layout are reached through string keys of the form
        /// "Component.Property" in ComponentProperty.
        /// </summary>
        OCBrowser m_ocbInput;
        public enum InputScreenType { Singal = 0, Multi }
        private InputScreenType m_ScreenType;

        /// <summary>
        /// Kept from the last SetInputDetail call; GetValue reads nBits by index, so it needs at
        /// least m_nTotalInput entries.
        /// </summary>
        private List<InputDetail> m_InfoList;
        /// <summary>
        /// Number of Multi fields that GetValue reads; it is only changed by a Multi call to
        /// SetInputDetail.
        /// </summary>
        private int m_nTotalInput = 1;
        /// <summary>
        /// Grid name taken from the first "Grid Name" match in the XML; Multi item labels live in
        /// this grid.
        /// </summary>
        private string m_szGridTableName1 = "";
        /// <summary>
        /// Grid name from the last match, which holds the Multi inputs and units; with only one
        /// grid in the XML both names are the same.
        /// </summary>
        private string m_szGridTableName2 = "";
        /// <summary>
        /// Component that SetChildFocus moves the focus to, set by SetInputDetail.
        /// </summary>
        private string m_szFocusInput = "";

        public Scr_TunningInput()
        {
            ScreenName = "Scr_TunningInput";
            ClientSize = ReLayout.Size(405, 340);

            CloseButtonVisible = false;
            SetPopupbase(true);

            LoadScreen();
        }

        public override void On_Init()
        {
            // The guard keeps a repeated On_Init from creating and adding a second browser.
            if (isLoaded)
            {
                return;
            }

            m_ocbInput = new OCBrowser();
            SuspendLayout();

            AddBrowserControlIntoScreen(m_ocbInput);

            m_ocbInput.HStretch = ReLayout.HStretch;
            m_ocbInput.VStretch = ReLayout.VStretch;
            m_ocbInput.Location = ReLayout.Point(0, 0);
            m_ocbInput.Size = ReLayout.Size(Width, Height);
            m_ocbInput.BorderStyle = BorderStyle.Fixed3D;
            m_ocbInput.ForeColor = Color.Blue;
            // Refresh stays off until On_Show turns it on, and On_Hide turns it off again.
            m_ocbInput.RefreshEnabled = false;
            m_ocbInput.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            m_ocbInput.OnFocusChanged += m_ocbInput_OnFocusChanged;

            ResumeLayout(false);
        }

        public override void On_Show()
        {
            m_ocbInput.RefreshEnabled = true;
            m_ocbInput.Focus();

            CustomApi.Fbr_FunctionKey.LinkTo("SerialTunningInput");
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbInput.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                setScreenHide(this);
            }
        }

        public override void SetChildFocus()
        {
            m_ocbInput.SetFocusTo(m_szFocusInput);
        }

        #region Interface

        /// <summary>
        /// Return the setting result of the target input component.
        /// </summary>
        /// <returns>It will return setting result if input correctly, otherwise it will be -99999999(Out of range).</returns>
        public int GetValue()
        {
            string szOutputValue = "";

            if (m_ScreenType == InputScreenType.Singal)
            {
                // Removing every "h" turns hex text such as "1Fh" into "1F" before parsing.
                szOutputValue = Convert.ToString(m_ocbInput.ComponentProperty["Inp_Value.Value"].Replace("h", ""));
                if (szOutputValue == "")
                {
                    return -99999999;
                }
                string szFormat = m_ocbInput.ComponentProperty["Inp_Value.InputFormat"].ToUpper();
                // The field is read as hex only when its upper-cased format contains both "LONG:"
                // and "H"; "1Fh" then returns 31, while without those markers "31" is parsed as
                // decimal. Convert.ToInt32 throws on text that is not a number in the chosen base.
                if (szFormat.IndexOf("LONG:") > -1 && szFormat.IndexOf("H") > -1)
                {
                    return Convert.ToInt32(szOutputValue, 16);
                }
                else
                {
                    return Convert.ToInt32(szOutputValue);
                }
            }
            else if (m_ScreenType == InputScreenType.Multi)
            {
                int nIndex = 0;
                int rtargetValue = 0;
                // Each field becomes a bit slice placed after the previous ones. With nBits 4 and
                // 4 and values "3h" and "Ah": the first adds 3 and moves nIndex to 4, the second
                // adds 10 << 4 = 160, giving 163.
                for (int i = 0; i < m_nTotalInput; i++)
                {
                    string szComponentName = string.Format("{0}.Inp_Value[{1}]", m_szGridTableName2, i + 1);
                    string szInputValue = m_ocbInput.ComponentProperty[szComponentName + ".Value"];
                    if (szInputValue.Length == 0)
                    {
                        return -99999999;
                    }
                    // Multi fields are always parsed as hex, whatever their InputFormat says.
                    int nValue = Convert.ToInt32(szInputValue.Replace("h", ""), 16);
                    int nBits = m_InfoList[i].nBits;
                    // The mask 2^nBits - 1 keeps only the low nBits of the value, so a value too
                    // wide for its slice cannot spill into the next one.
                    rtargetValue = rtargetValue + ((nValue & Convert.ToInt32(Math.Pow(2, nBits) - 1)) << nIndex);
                    nIndex = nIndex + nBits;
                }
                return rtargetValue;
            }
            // Reached only when the screen type is neither Singal nor Multi.
            return 0;
        }

        /// <summary>
        /// Setting target macro component of input component.
        /// </summary>
        /// <param name="infoList">Considering input screen is whethed singal or multi, so here all of the input detail are put into list.</param>
        /// <param name="szUnit">Unit need to show or put as "" if not shown.</param>
        /// <param name="screenType">The output screen type.</param>
        public void SetInputDetail(List<InputDetail> infoList, string szUnit, InputScreenType screenType)
        {
            // Stored so that GetValue later knows which fields to read and how to combine them.
            m_ScreenType = screenType;

            switch (m_ScreenType)
            {
                case InputScreenType.Singal:
                    m_ocbInput.ComponentProperty["Inp_Value.InputRange"] = infoList[0].szRange;
                    m_ocbInput.ComponentProperty["Inp_Value.InputFormat"] = infoList[0].szFormat;
                    m_ocbInput.ComponentProperty["Inp_Value.Value"] = infoList[0].szValue;
                    
                    // In Singal mode "--" also counts as no unit, while the Multi branch only
                    // checks for an empty string.
                    if (szUnit != "" && szUnit != "--")
                    {
                        m_ocbInput.ComponentProperty["Lab_Unit.Caption"] = szUnit;
                        m_ocbInput.ComponentProperty["Lab_Unit.Visible"] = "True";
                    }

                    // The permission text must match exactly, including case, to disable the
                    // input.
                    if (infoList[0].szPermission == "Read Only") 
                    { 
                        m_ocbInput.ComponentProperty["Inp_Value.Enabled"] = "False"; 
                    }

                    m_szFocusInput = "Inp_Value";
                    // Height is 70 per entry plus 50, so one entry gives 120.
                    Size = ReLayout.Size(Width, infoList.Count * 70 + 50);
                    break;
                case InputScreenType.Multi:
                    for (int i = 0; i < infoList.Count; i++)
                    {
                        string szComponentName_Lab = string.Format("{0}.Lab_Item[{1}]", m_szGridTableName1, i + 1);
                        string szComponentName_Inp = string.Format("{0}.Inp_Value[{1}]", m_szGridTableName2, i + 1);
                        string szComponentName_Unit = string.Format("{0}.Lab_Unit[{1}]", m_szGridTableName2, i + 1);

                        m_ocbInput.ComponentProperty[szComponentName_Inp + ".InputRange"] = infoList[i].szRange;
                        m_ocbInput.ComponentProperty[szComponentName_Inp + ".InputFormat"] = infoList[i].szFormat;
                        m_ocbInput.ComponentProperty[szComponentName_Inp + ".Value"] = infoList[i].szValue;

                        if (infoList[i].szCaption != "") 
                        {
                            m_ocbInput.ComponentProperty[szComponentName_Lab + ".Caption"] = infoList[i].szCaption;
                            m_ocbInput.ComponentProperty[szComponentName_Lab + ".Visible"] = "True";
                        }

                        if (szUnit != "") 
                        {
                            m_ocbInput.ComponentProperty[szComponentName_Unit + ".Caption"] = szUnit;
                            m_ocbInput.ComponentProperty[szComponentName_Unit + ".Visible"] = "True";
                        }

                        if (infoList[i].szPermission == "Read Only")
                        {
                            m_ocbInput.ComponentProperty[szComponentName_Inp + ".Enabled"] = "False";
                        }
                    }

                    // More than four rows switch to 30 per row: five rows give 200, while four
                    // rows give 330.
                    if (infoList.Count > 4)
                    {
                        Size = ReLayout.Size(Width, infoList.Count * 30 + 50);
                    }
                    else
                    {
                        Size = ReLayout.Size(Width, infoList.Count * 70 + 50);
                    }

                    m_nTotalInput = infoList.Count;
                    // Focus starts on the first input of the second grid.
                    m_szFocusInput = string.Format("{0}.Inp_Value[{1}]", m_szGridTableName2, 1);
                    break;
            }

            // Stored after the properties are written, so GetValue uses this list for its nBits
            // lookups.
            m_InfoList = infoList;
        }

        /// <summary>
        /// Use this to update browser.
        /// After calling SetInputDetail.
        /// </summary>
        public void UpdateScreen(string szScrXML, string szScrName)
        {
            // update content
            m_ocbInput.LoadXML(szScrXML);

            // The grid names are found by plain text search; 11 is the length of the text Grid
            // Name=" itself, and each name runs up to the next double quote.
            int nIndex1 = szScrXML.IndexOf("Grid Name=\"");
            int nIndex2 = szScrXML.LastIndexOf("Grid Name=\"");
            
            // A last match also means a first match exists, so both substrings start inside the
            // text.
            if (nIndex2 > -1)
            {
                m_szGridTableName1 = szScrXML.Substring(nIndex1 + 11, szScrXML.Substring(nIndex1 + 11).IndexOf("\""));
                m_szGridTableName2 = szScrXML.Substring(nIndex2 + 11, szScrXML.Substring(nIndex2 + 11).IndexOf("\""));
            }
        }

        #endregion

        #region Overwrite

        protected override void OnResize(EventArgs e)
        {
            // The null check covers resizes that happen before On_Init has created the browser,
            // such as setting ClientSize in the constructor.
            Rectangle rcClient = GetClientRect();

            if (m_ocbInput != null)
            {
                m_ocbInput.Location = new Point(rcClient.X, rcClient.Y);
                m_ocbInput.Size = new Size(rcClient.Width, rcClient.Height);
            }

            base.OnResize(e);
        }

        #endregion

        private void m_ocbInput_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // The hint shows the InputRange property of the component named by m_szFocusComponent.
            RaisePutHint(this, new HintEventArgs("Range : " + m_ocbInput.ComponentProperty[m_szFocusComponent + ".InputRange"]));
        }
    }
}
