/*
 * Controls the on-screen input panel: picking its input method, showing and hiding it at a
 * position, and reading its size from a resource XML file. Initial selects the configured method
 * and, on OS version 7 or later, sets whether the panel may pop up by itself. Show and Hide do
 * nothing unless touch input is enabled.
 */
using System;
using System.Xml;
using System.IO;
//my namespace
using Calleno;
using Microsoft.WindowsCE.Forms; // Input Panel 做在 CE5 這邊當然是沒有的
using OpenNETCF.Win32; //for Registry Access


namespace Calleno.MMICommon
{
    public class SIPKeyBoard
    {
        private static string szSIPXML = "\\Common\\CALLENO_SIP.XML";

        public static void Initial()
        {    
            //一開機只是Change input method, 不去Show SIP
            SetStyle( MMIConfig.SIPStyle );

            // Windows CE7 OS要防止每次LB focus change都會跑出SIP
            
            if ((Machine.Param.isTouchEnable) || (Machine.Param.TouchType == 9))
                 {
                    SetCE7_SIP_Auto(true);
                 }
                 else
                 {
                     // 出貨測試機無觸動仍會跳出虛擬鍵盤造成問題
                     SetCE7_SIP_Auto(false);
                 }
            
        }

        /// <summary>
        /// Scans every element of the file and keeps the Width and Height of the last KeyMap
        /// element that has attributes; an empty attribute keeps the earlier value, and with no
        /// KeyMap the result is 0 by 0.
        /// </summary>
        public static System.Drawing.Size GetKeyBoardSize()
        {
            int nWidth = 0;
            int nHeight = 0;
            System.Drawing.Size sRet = new System.Drawing.Size( nWidth, nHeight );

            Paths.Res.RePath(szSIPXML);
            StreamReader sr = Calleno.MMICommon.Utility.StreamReader(Paths.Res.RePath(szSIPXML), "YOUR_RESOURCE_KEY");
            XmlTextReader xml = new XmlTextReader(sr);
            if (xml == null)
            {
                return sRet;
            }
            // Clearing the resolver stops the reader from fetching external resources such as
            // DTDs.
            xml.XmlResolver = null;
            try
            {
                while (xml.Read())
                {
                    XmlNodeType nType = xml.NodeType;
                    if (nType == XmlNodeType.Element && xml.Name == "KeyMap" 
                        && xml.HasAttributes)
                    {
                        //Get Width
                        string szAttriWidth = xml.GetAttribute("Width");
                        // A missing attribute returns null, so Length throws; the catch then
                        // closes the reader and the values read so far are returned, as also
                        // happens with a non-numeric value.
                        if (szAttriWidth.Length > 0)
                        {
                            nWidth = Convert.ToInt32(szAttriWidth);
                        }

                        //Get Height
                        string szAttriHeight = xml.GetAttribute("Height");
                        if (szAttriHeight.Length > 0)
                        {
                            nHeight = Convert.ToInt32(szAttriHeight);
                        }
                    }
                }
                xml.Close();
            }
            catch
            {
                if (xml != null)
                {
                    xml.Close();
                }
            }
            sRet.Width = nWidth;
            sRet.Height = nHeight;
            return sRet;
        }

        /// <summary>
        /// 安定後，Initial
        /// </summary>
        public static void Show(int nLeft, int nTop)
        {
            if ( (Machine.Param.isTouchEnable) )
            {
                //-----------Change Position
                Calleno.OpenCNC.CallenoSIP.SetIMPos(nLeft, nTop);
                // The position is set before showing, so the panel appears at the new place.
                Calleno.OpenCNC.CallenoSIP.ShowIM(true);
            }
        }

        public static void Hide()
        {
            if (Machine.Param.isTouchEnable)
            {
                Calleno.OpenCNC.CallenoSIP.ShowIM(false); //一顯一隱
            }
        }

        /// <summary>
        /// 輸入在SIP檔案中的指定名稱
        /// </summary>
        public static void SetStyle( string szSIPKeyBoardName )
        {
            InputPanel pSIP = new InputPanel();
            // When no method has the given name, the current method is left as it was.
            foreach (InputMethod im in pSIP.InputMethods)
            {
                if (im.Name == szSIPKeyBoardName)
                {
                    //CE7的SIP在手動觸發的時候會被跳走
                    pSIP.CurrentInputMethod = im;
                    break;
                }
            }
        }

        private static void SetCE7_SIP_Auto(bool bEnabled)
        {
           // Older OS versions get no registry change.
           if (Tools.WinOS.Ver >= 7)
           {
               RegistryKey pRK = Registry.CurrentUser.OpenSubKey(@"ControlPanel\SIP", true);
                pRK.SetValue("Disabled", (int)(bEnabled ? 0 : 1)); //0,auto trigger SIP, 1 means disable the SIP
           }
        }
    }
}
