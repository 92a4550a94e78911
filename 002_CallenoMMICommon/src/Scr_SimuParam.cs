/*
 * Implements the simulation parameter screen: an OCBrowser page loaded from SimuParam.xml shows
 * the fields, and the screen copies values between those fields and Cnc.RegistryVar slots. On_Init
 * builds the browser once, On_Show and On_Hide switch its refresh and page-update registration on
 * and off, and OnResize keeps it filling the client area. The "DoSimuSetting" action switches to
 * this screen and fills the fields through LoadParamSet; the "DoOK" action writes them back
 * through SaveParamSet. Each of the three colors is held both as a 16-entry palette index and as
 * separate R, G, B fields, which the value-changed handler and the palette lookup in LoadParamSet
 * keep in step.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_SimuParam : ScreenBase
    {
        /// <summary>
        /// Created in On_Init, not in the constructor, so it is null until then. OnResize checks
        /// for null; every other member assumes On_Init has already run.
        /// </summary>
        OCBrowser m_ocbSimuParam;

        /// <summary>
        /// Sixteen-entry palette indexed by the value of the Inp_PathColor, Inp_CursorColor and
        /// Inp_RapidColor fields. Each row holds R, G, B as decimal strings, so they can be written
        /// straight into the browser fields and compared as text with the int.ToString output in
        /// LoadParamSet. That text comparison needs the strings to have no leading zeros. All rows
        /// are distinct, so at most one row matches any RGB triple.
        /// </summary>
        private string[,] szColorArray =		//顏色資料
        {
            { "0", "0", "0" }, 
            { "0", "0", "128" },
            { "0", "128", "0" },
            { "0", "128", "128" },
            { "128", "0", "0" },
            { "128", "0", "128" },
            { "128", "128", "0" },
            { "192", "192", "192" },
            { "128", "128", "128" },
            { "0", "0", "255" },
            { "0", "255", "0" },
            { "0", "255", "255" },
            { "255", "0", "0" },
            { "255", "0", "255" },
            { "255", "255", "0" },
            { "255", "255", "255" }
        };

        //建構子
        public Scr_SimuParam()
        {
            // Only sets the size and registers the named actions; the browser control is built
            // later in On_Init.
            CreateScreen();  //創建元素
        }

        public override void On_Init()
        {
            // Stops a second call from building a second browser and subscribing the handlers
            // twice.
            if (this.isLoaded)
                return;

            m_ocbSimuParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSimuParam);

            //設定各元件訊息
            m_ocbSimuParam.HStretch = ReLayout.HStretch;
            m_ocbSimuParam.VStretch = ReLayout.VStretch;
            // This placement is provisional; the OnResize(null) call below replaces it with the
            // client rectangle from GetClientRect.
            m_ocbSimuParam.Location = new System.Drawing.Point(0, 20);
            m_ocbSimuParam.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSimuParam.BorderStyle = BorderStyle.Fixed3D;
            m_ocbSimuParam.BackColor = Color.FromArgb(64, 128, 128);

            //加入事件
            m_ocbSimuParam.OnValueChanged +=
                new OCBrowser.BrowserEventHandler(OCB_SimuParam_OnValueChanged);
            m_ocbSimuParam.OnHintChanged +=
                new OCBrowser.HintChangedEventHandler(OCB_SimuParam_OnHintChanged);

            // Refresh stays off while the page loads and while the screen is hidden; On_Show turns
            // it on.
            m_ocbSimuParam.RefreshEnabled = false;
            m_ocbSimuParam.LoadPage(Paths.Res.RePath("\\Common\\AppData\\SimuParam.xml"), true);
            // Fits the browser to the client area now, because no resize event has happened since
            // the browser was created.
            this.OnResize(null);
        }


        public override void On_Show()
        {
            this.PutTitleString(ResMap.Lookup(@"MMI::Simu::ParamSet"));
            // Paired with UnRegisterPageUpdateInfo in On_Hide, so the page receives updates only
            // while the screen is shown.
            m_ocbSimuParam.RegisterPageUpdateInfo();
            m_ocbSimuParam.Visible = true;
            m_ocbSimuParam.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbSimuParam.UnRegisterPageUpdateInfo();
            m_ocbSimuParam.RefreshEnabled = false;
            // Clears the hint line so the browser's last hint does not remain after the screen is
            // left.
            this.RaisePutHint(this, new HintEventArgs(""));
        }

        public override void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case System.Windows.Forms.Keys.F9:
                    // F9 opens the help page for this screen; every other key falls through and is
                    // ignored here.
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpSimuParam.htm", ""));
                    break;
                default:
                    break;
            }
        }

        public override void SetChildFocus()
        {
            m_ocbSimuParam.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = base.GetClientRect();
            // The base class can raise a resize before On_Init has created the browser, for
            // example when CreateScreen sets ClientSize, so the browser may still be null.
            if (m_ocbSimuParam != null)
            {
                m_ocbSimuParam.Location = new System.Drawing.Point(rect.X, rect.Y);
                m_ocbSimuParam.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        #region 元件存取函
        //創建元素
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);

            this.ScreenName = "Scr_SimuParam";
            // The actions are bound by name: "DoSimuSetting" shows this screen with fresh registry
            // values, and "DoOK" saves the fields back to the registry.
            this.AddAction("DoSimuSetting", new DoActionHandler(this.SwitchSimuParamScr));
            this.AddAction("DoOK", new DoActionHandler(this.SaveParamSet));
        }
        #endregion


        #region 按鈕及事件處理函
        private void SwitchSimuParamScr(Object sender, EventArgs e)
        {
            // Switches to this screen, fills every field from the registry, then gives the browser
            // focus. LoadParamSet writes into m_ocbSimuParam, so On_Init must already have created
            // it.
            this.RaiseSwitchScreen();
            LoadParamSet();
            m_ocbSimuParam.Focus();
        }

        //提示訊息改變的事件處理函
        private void OCB_SimuParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line to the screen's hint area; the event
            // arguments are not used.
            this.RaisePutHint(this, new HintEventArgs(this.m_ocbSimuParam.HintLine));
        }

        //控件中的値發生改變的事件處理函
        private void OCB_SimuParam_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {

            // Each color is handled in two ways. Choosing a palette index overwrites the R, G, B
            // fields and the preview. Editing R, G or B directly rebuilds only the preview and
            // leaves the palette index as it was. The preview value is the text "R,G,B" written to
            // the Dis_*Color.BackColor property.
            string szValueR, szValueG, szValueB;
            //參數設定頁，路徑顏色
            if ((e.ComponentName == "Inp_PathColor") &&
                (m_ocbSimuParam.ComponentProperty["Inp_PathColor.Value"].Length > 0))
            {
                // An empty palette value is skipped by the Length check above. Example: index "9"
                // selects row { "0", "0", "255" }, so PathR, PathG and PathB become 0, 0 and 255,
                // and the preview becomes "0,0,255".
                int iCount = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathColor.Value"]);
                m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"] = szColorArray[iCount, 0];
                m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"] = szColorArray[iCount, 1];
                m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"] = szColorArray[iCount, 2];

                szValueR = m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"];
                szValueG = m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"];
                szValueB = m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"];
                m_ocbSimuParam.ComponentProperty["Dis_PathColor.BackColor"] = szValueR + "," + szValueG + "," + szValueB;
            }

            // A direct channel edit composes the preview from whatever text is currently in the
            // three fields.
            if (e.ComponentName == "Inp_PathR" || e.ComponentName == "Inp_PathG" || e.ComponentName == "Inp_PathB")
            {
                szValueR = m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"];
                szValueG = m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"];
                szValueB = m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"];
                m_ocbSimuParam.ComponentProperty["Dis_PathColor.BackColor"] = szValueR + "," + szValueG + "," + szValueB;
            }


            //參數設定頁，游標顏色
            if ((e.ComponentName == "Inp_CursorColor") &&
                (m_ocbSimuParam.ComponentProperty["Inp_CursorColor.Value"].Length > 0))
            {
                // Same palette-to-RGB steps as for the path color, using the cursor fields and the
                // Dis_CursorColor preview.
                int iCount = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorColor.Value"]);
                m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"] = szColorArray[iCount, 0];
                m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"] = szColorArray[iCount, 1];
                m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"] = szColorArray[iCount, 2];

                szValueR = m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"];
                szValueG = m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"];
                szValueB = m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"];
                m_ocbSimuParam.ComponentProperty["Dis_CursorColor.BackColor"] = szValueR + "," + szValueG + "," + szValueB;
            }

            if (e.ComponentName == "Inp_CursorR" || e.ComponentName == "Inp_CursorG" || e.ComponentName == "Inp_CursorB")
            {
                szValueR = m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"];
                szValueG = m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"];
                szValueB = m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"];
                m_ocbSimuParam.ComponentProperty["Dis_CursorColor.BackColor"] = szValueR + "," + szValueG + "," + szValueB;
            }

            //參數設定頁，快速指令顏色
            if ((e.ComponentName == "Inp_RapidColor") &&
                (m_ocbSimuParam.ComponentProperty["Inp_RapidColor.Value"].Length > 0))
            {
                // Same palette-to-RGB steps again, using the rapid fields and the Dis_RapidColor
                // preview.
                int iCount = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidColor.Value"]);
                m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"] = szColorArray[iCount, 0];
                m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"] = szColorArray[iCount, 1];
                m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"] = szColorArray[iCount, 2];

                szValueR = m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"];
                szValueG = m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"];
                szValueB = m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"];
                m_ocbSimuParam.ComponentProperty["Dis_RapidColor.BackColor"] = szValueR + "," + szValueG + "," + szValueB;
            }

            if (e.ComponentName == "Inp_RapidR" || e.ComponentName == "Inp_RapidG" || e.ComponentName == "Inp_RapidB")
            {
                szValueR = m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"];
                szValueG = m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"];
                szValueB = m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"];
                m_ocbSimuParam.ComponentProperty["Dis_RapidColor.BackColor"] = szValueR + "," + szValueG + "," + szValueB;
            }
        }

        /// <summary>
        /// Registry slots 4001, 4002 and 4008 hold each color packed as R*65536 + G*256 + B. The
        /// channels are peeled off from the low byte upward. Example: 8388863 % 256 gives B = 255;
        /// 8388863 / 256 = 32768, and 32768 % 256 gives G = 0; 32768 / 256 = 128, and 128 % 256
        /// gives R = 128.
        /// </summary>
        private void LoadParamSet()
        {
            int iValueColor;
            int iGetR, iGetG, iGetB;

            iValueColor = Cnc.RegistryVar[4001];		//路徑顏色 
            iGetB = iValueColor % 256; iValueColor = iValueColor / 256;
            m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"] = iGetB.ToString();
            iGetG = iValueColor % 256; iValueColor = iValueColor / 256;
            m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"] = iGetG.ToString();
            iGetR = iValueColor % 256; iValueColor = iValueColor / 256;
            m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"] = iGetR.ToString();
            m_ocbSimuParam.ComponentProperty["Dis_PathColor.BackColor"] = iGetR.ToString() + "," + iGetG.ToString() + "," + iGetB.ToString();
            // Looks up the palette row whose strings equal the decoded channels. The loop does not
            // break, but rows are distinct, so at most one row sets the index. If no row matches,
            // Inp_PathColor keeps its previous value.
            for (int i = 0; i < 16; i++)
            {
                if ((m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"] == this.szColorArray[i, 0]) &&
                    (m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"] == this.szColorArray[i, 1]) &&
                    (m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"] == this.szColorArray[i, 2]))
                {
                    m_ocbSimuParam.ComponentProperty["Inp_PathColor.Value"] = i.ToString();
                }
            }

            //游標顏色
            iValueColor = Cnc.RegistryVar[4002];
            iGetB = iValueColor % 256; iValueColor = iValueColor / 256;
            m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"] = iGetB.ToString();
            iGetG = iValueColor % 256; iValueColor = iValueColor / 256;
            m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"] = iGetG.ToString();
            iGetR = iValueColor % 256; iValueColor = iValueColor / 256;
            m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"] = iGetR.ToString();
            m_ocbSimuParam.ComponentProperty["Dis_CursorColor.BackColor"] = iGetR.ToString() + "," + iGetG.ToString() + "," + iGetB.ToString();
            // Same palette lookup for the cursor color; with no match, Inp_CursorColor is left
            // unchanged.
            for (int i = 0; i < 16; i++)
            {
                if ((m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"] == this.szColorArray[i, 0]) &&
                    (m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"] == this.szColorArray[i, 1]) &&
                    (m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"] == this.szColorArray[i, 2]))
                {
                    m_ocbSimuParam.ComponentProperty["Inp_CursorColor.Value"] = i.ToString();
                }
            }

            //快速指令顏色
            iValueColor = Cnc.RegistryVar[4008];
            // Slot 4008 is decoded with shifts and masks instead of division. For non-negative
            // values this gives the same channels as the modulo steps used for the other two
            // colors.
            iGetB = iValueColor & 0x000000FF;
            m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"] = iGetB.ToString();
            iGetG = (iValueColor >> 8) & 0x000000FF;
            m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"] = iGetG.ToString();
            iGetR = (iValueColor >> 16) & 0x000000FF;
            m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"] = iGetR.ToString();
            m_ocbSimuParam.ComponentProperty["Dis_RapidColor.BackColor"] = iGetR.ToString() + "," + iGetG.ToString() + "," + iGetB.ToString();
            // Same palette lookup for the rapid color; with no match, Inp_RapidColor is left
            // unchanged.
            for (int i = 0; i < 16; i++)
            {
                if ((m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"] == this.szColorArray[i, 0]) &&
                    (m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"] == this.szColorArray[i, 1]) &&
                    (m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"] == this.szColorArray[i, 2]))
                {
                    m_ocbSimuParam.ComponentProperty["Inp_RapidColor.Value"] = i.ToString();
                }
            }

            // The remaining numeric settings are copied as integer text, one registry slot per
            // field.
            m_ocbSimuParam.ComponentProperty["Inp_VertAngle.Value"] =
                Cnc.RegistryVar[4031].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_HoriAngle.Value"] =
                Cnc.RegistryVar[4032].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_XMin.Value"] =
                Cnc.RegistryVar[4033].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_YMin.Value"] =
                Cnc.RegistryVar[4034].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_ZMin.Value"] =
                Cnc.RegistryVar[4035].ToString();

            m_ocbSimuParam.ComponentProperty["Inp_XMax.Value"] =
                Cnc.RegistryVar[4036].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_YMax.Value"] =
                Cnc.RegistryVar[4037].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_ZMax.Value"] =
                Cnc.RegistryVar[4038].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_DrawMode.Value"] =
                Cnc.RegistryVar[4000].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_Quadrant.Value"] =
                Cnc.RegistryVar[4003].ToString();
            m_ocbSimuParam.ComponentProperty["Inp_SimuMode.Value"] =
                Cnc.RegistryVar[4030].ToString();
            // Slots 4004 and 4006 are read through GetString, not through the integer indexer used
            // for the other slots.
            m_ocbSimuParam.ComponentProperty["Inp_Start.Value"] =
                Cnc.RegistryVar.GetString(4004);
            m_ocbSimuParam.ComponentProperty["Inp_End.Value"] =
                Cnc.RegistryVar.GetString(4006);
        }

        /// <summary>
        /// Writes the fields back to the same slots that LoadParamSet reads. A color channel left
        /// empty counts as 0. Any other numeric field left empty leaves its registry slot
        /// unchanged.
        /// </summary>
        private void SaveParamSet(Object sender, EventArgs e)
        {
            int iValueColor, iValueColor2, iValueColor3;
            int iGetR = 0, iGetG = 0, iGetB = 0;


            // The channels are reset to 0 before each color, so an empty field never carries over
            // a value from the previous color.
            if (m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"].Length != 0)
            {
                iGetR = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathR.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"].Length != 0)
            {
                iGetG = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathG.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"].Length != 0)
            {
                iGetB = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_PathB.Value"]);
            }
            // Packs the channels in the layout LoadParamSet decodes. Example: R=128, G=0, B=255
            // gives ((128*256)+0)*256+255 = 8388863.
            iValueColor = (((iGetR * 256) + iGetG) * 256) + iGetB;
            Cnc.RegistryVar[4001] = iValueColor;

            iGetR = 0; iGetG = 0; iGetB = 0;
            if (m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"].Length != 0)
            {
                iGetR = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorR.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"].Length != 0)
            {
                iGetG = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorG.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"].Length != 0)
            {
                iGetB = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_CursorB.Value"]);
            }
            iValueColor2 = (((iGetR * 256) + iGetG) * 256) + iGetB;
            Cnc.RegistryVar[4002] = iValueColor2;

            iGetR = 0; iGetG = 0; iGetB = 0;
            if (m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"].Length != 0)
            {
                iGetR = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidR.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"].Length != 0)
            {
                iGetG = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidG.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"].Length != 0)
            {
                iGetB = Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_RapidB.Value"]);
            }
            // The shift-and-or form gives the same packed value as the arithmetic form above when
            // each channel is between 0 and 255.
            iValueColor3 = (iGetR << 16) | (iGetG << 8) | iGetB;
            Cnc.RegistryVar[4008] = iValueColor3;


            if (m_ocbSimuParam.ComponentProperty["Inp_VertAngle.Value"].Length != 0)
            {
                Cnc.RegistryVar[4031] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_VertAngle.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_HoriAngle.Value"].Length != 0)
            {
                Cnc.RegistryVar[4032] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_HoriAngle.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_XMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4033] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_XMin.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_YMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4034] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_YMin.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_ZMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4035] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_ZMin.Value"]);
            }

            if (m_ocbSimuParam.ComponentProperty["Inp_XMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4036] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_XMax.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_YMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4037] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_YMax.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_ZMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4038] =
                    (int)Convert.ToDouble(m_ocbSimuParam.ComponentProperty["Inp_ZMax.Value"]);
            }

            // The mode fields are parsed as integers with FastIntParse instead of going through a
            // double.
            if (m_ocbSimuParam.ComponentProperty["Inp_DrawMode.Value"].Length != 0)
            {
                Cnc.RegistryVar[4000] =
                    Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_DrawMode.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_Quadrant.Value"].Length != 0)
            {
                Cnc.RegistryVar[4003] =
                    Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_Quadrant.Value"]);
            }
            if (m_ocbSimuParam.ComponentProperty["Inp_SimuMode.Value"].Length != 0)
            {
                Cnc.RegistryVar[4030] =
                    Utility.FastIntParse(m_ocbSimuParam.ComponentProperty["Inp_SimuMode.Value"]);
            }
            // Only text of 1 to 7 characters is stored. Empty or longer text replaces the slot
            // with a single space, so the old value is always overwritten.
            if (m_ocbSimuParam.ComponentProperty["Inp_Start.Value"].Length > 0 &&
                m_ocbSimuParam.ComponentProperty["Inp_Start.Value"].Length < 8)
            {
                Cnc.RegistryVar.PutString(4004, m_ocbSimuParam.ComponentProperty["Inp_Start.Value"]);
            }
            else
            {
                Cnc.RegistryVar.PutString(4004, " ");
            }

            // The same length rule applies to the end value in slot 4006.
            if (m_ocbSimuParam.ComponentProperty["Inp_End.Value"].Length > 0 &&
                m_ocbSimuParam.ComponentProperty["Inp_End.Value"].Length < 8)
            {
                Cnc.RegistryVar.PutString(4006, m_ocbSimuParam.ComponentProperty["Inp_End.Value"]);
            }
            else
            {
                Cnc.RegistryVar.PutString(4006, " ");
            }
        }
        #endregion
    }
}
