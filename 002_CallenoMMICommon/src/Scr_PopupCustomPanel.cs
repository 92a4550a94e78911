/*
 * A popup screen that shows an XML page in one OB_Extension control filling its client area. The
 * constructor creates that control and sets a 400x400 client size.
 * OCB_CustomXml_Load_Page_With_Property parses a single underscore-separated action string into a
 * file name and optional size, position and title flag. It applies those values to the window,
 * toggles the title bar and loads the page. OnResize keeps the control matched to the client
 * rectangle whenever the size or title bar changes.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Paths = Calleno.MMICommon.Paths;

namespace Calleno.MMICommon
{
    public class Scr_PopupCustomPanel : ScreenBase
    {
        private OBControl.OB_Extension m_ocbCustomXml;

        public Scr_PopupCustomPanel()
        {
            CreateScreen();
        }

        public void OCB_CustomXml_Load_Page_With_Property(String szXmlName)
        {
            //show popup window 
            //load window file
            String szWinFile = "";
            int nWidth = 0;
            int nHeight = 0;
            int nLeft = 0;
            int nTop = 0;
            int nIsShowTitle = 0;
            getScreenParameter(szXmlName, ref szWinFile, ref nWidth, ref nHeight, ref nLeft, ref nTop, ref nIsShowTitle);

            this.Size = ReLayout.Size(nWidth, nHeight);
            this.Location = ReLayout.Point(nLeft, nTop);
            // nIsShowTitle 0 hides the title bar. Any other value, including the default 1, shows
            // it, titled with the file name minus its extension: "Tool_Setup.xml" gives
            // "Tool_Setup".
            if (nIsShowTitle == 0)
            {
                SetTitleBarVisible(false);
                // OnResize is raised by hand after the title bar toggles, so the page control is
                // refit to the changed client rectangle.
                OnResize(new EventArgs());
            }
            else
            {
                SetTitleBarVisible(true);
                OnResize(new EventArgs());
                PutTitleString(Disk.File.Name(szWinFile));
            }

            // The page is looked up under \Common\AppData\ through Paths.Res.RePath. An empty file
            // name from an unparsed string still reaches this call.
            m_ocbCustomXml.LoadPage_OB_Extension(Paths.Res.RePath(@"\Common\AppData\" + szWinFile), true);
        }

        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle clientRect = GetClientRect();

            // The null check covers any resize that runs while the field is still unset, before
            // CreateScreen assigns it.
            if (m_ocbCustomXml != null)
            {
                m_ocbCustomXml.Location = new System.Drawing.Point(clientRect.X, clientRect.Y);
                m_ocbCustomXml.Size = new System.Drawing.Size(clientRect.Width, clientRect.Height);
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            #region Ocb Control
            m_ocbCustomXml = new Calleno.MMICommon.OBControl.OB_Extension();
            m_ocbCustomXml.HStretch = ReLayout.HStretch;
            m_ocbCustomXml.VStretch = ReLayout.VStretch;
            this.m_ocbCustomXml.Location = new System.Drawing.Point(0, 0);
            // This size is provisional. Setting ClientSize below raises a resize, and OnResize
            // then fits the control to the client rectangle.
            this.m_ocbCustomXml.Size = new System.Drawing.Size(this.Width, this.Height);
            this.m_ocbCustomXml.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            #endregion

            ClientSize = ReLayout.Size(400, 400);
            AddBrowserControlIntoScreen(m_ocbCustomXml);
        }

        /// <summary>
        /// The string is split on '_' and read in one of three forms. If the last part contains
        /// ".XML", the whole string is the file name and the defaults stay. If it ends in "K=value"
        /// parts, those are read backward for W, H, X, Y and T up to the part holding ".XML".
        /// Otherwise the last two parts are width and height, and the rest is the file name. The
        /// defaults are 400x400 at (192,100), scaled by the ReLayout stretch factors, with the
        /// title shown.
        /// </summary>
        private void getScreenParameter(String szActionContent, ref String szFileName, ref int nWidth, ref int nHeight, ref int nLeft, ref int nTop, ref int nIsShowTitle)
        {
            nWidth = (int)(400 * ReLayout.HStretch);
            nHeight = (int)(400 * ReLayout.VStretch);
            nLeft = (int)(192 * ReLayout.HStretch);
            nTop = (int)(100 * ReLayout.VStretch);
            nIsShowTitle = 1;
            szFileName = "";

            String[] szTemp = szActionContent.Split(new char[] { '_' });
            int nLength = szTemp.Length;
            try
            {
                // The check is case-insensitive through ToUpper. Rejoining all parts with '_'
                // restores the original string exactly.
                if (szTemp[nLength - 1].ToUpper().IndexOf(@".XML") > -1)
                {
                    szFileName = szTemp[0];
                    for (int i = 1; i < nLength; i++)
                    {
                        szFileName += @"_" + szTemp[i];
                    }
                    return;
                }
                else if (szTemp[nLength - 1].ToUpper().IndexOf(@"=") > -1)
                {
                    // Parts are read from the end back to the part holding ".XML". All parts up to
                    // and including that one make up the file name.
                    for (int i = (nLength - 1); i >= 0; i--)
                    {
                        if (szTemp[i].ToUpper().IndexOf(@".XML") > -1)
                        {
                            szFileName = szTemp[0];
                            for (int j = 1; j <= i; j++)
                            {
                                szFileName += @"_" + szTemp[j];
                            }
                            return;
                        }
                        else if (szTemp[i][1] == '=')
                        {
                            switch (szTemp[i].ToUpper()[0])
                            {
                                // U and V parts are accepted and ignored; letters with no case are
                                // skipped in the same way.
                                case 'U':
                                    break;
                                case 'V':
                                    break;
                                case 'W':
                                    // Parsed W, H, X and Y values are used as given, without the
                                    // stretch scaling applied to the defaults and to the
                                    // trailing-number form.
                                    nWidth = Utility.FastIntParse(szTemp[i].Substring(2));
                                    break;
                                case 'H':
                                    nHeight = Utility.FastIntParse(szTemp[i].Substring(2));
                                    break;
                                case 'X':
                                    nLeft = Utility.FastIntParse(szTemp[i].Substring(2));
                                    break;
                                case 'Y':
                                    nTop = Utility.FastIntParse(szTemp[i].Substring(2));
                                    break;
                                case 'T':
                                    {
                                        nIsShowTitle = Utility.FastIntParse(szTemp[i].Substring(2));
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // A part that is neither a parameter nor the XML name ends parsing
                            // with an empty file name and keeps the values read so far.
                            return;
                        }
                    }
                }
                else
                {
                    // Trailing-number form: "Dlg.xml_300_200" gives width 300*HStretch, height
                    // 200*VStretch and file "Dlg.xml". With fewer than two parts the index goes
                    // negative and throws.
                    nWidth = (int)(Utility.IntParse(szTemp[nLength - 2]) * ReLayout.HStretch);
                    nHeight = (int)(Utility.IntParse(szTemp[nLength - 1]) * ReLayout.VStretch);
                    szFileName = szTemp[0];
                    for (int i = 1; i < (nLength - 2); i++)
                    {
                        szFileName += @"_" + szTemp[i];
                    }
                    return;
                }
            }
            catch
            {
                // Any exception, such as an out-of-range part index, resets size, position and
                // title to the defaults.
                nWidth = (int)(400 * ReLayout.HStretch);
                nHeight = (int)(400 * ReLayout.VStretch);
                nLeft = (int)(192 * ReLayout.HStretch);
                nTop = (int)(100 * ReLayout.VStretch);
                nIsShowTitle = 1;
            }
        }
    }
}
