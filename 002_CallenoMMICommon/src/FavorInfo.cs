/*
 * Builds the list of favourite function-key buttons offered to the user and applies the configured
 * favourites to the function-key bar. GetFavorItemList reads button names from an XML file once,
 * gets each caption through GetTitle and caches the result in a static list shared by all callers.
 * ChangeFavorBtn walks MMIConfig.FavorSetting, copies each configured button into its target slot
 * and fills in the copy's Link when it has none.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class FavorInfo
    {
        /// <summary>
        /// Filled by the first GetFavorItemList call that reads at least one titled entry. Callers
        /// receive this same instance, so any change they make to it stays in the cache.
        /// </summary>
        private static List<ItemInfo> m_szItemList = new List<ItemInfo>();

        private static readonly string m_szItemsFileName = Paths.Res.Std.RePath(@"Common\Favor\Favorite.xml");

        /// <summary>
        /// One configured favourite: ChangeFavorBtn copies the button named by szVal, written
        /// either as "name" or as "prefix.name", into szFenu at position nPos.
        /// </summary>
        public class BtnInfo
        {
            public string szVal;
            public string szFenu;
            public string szTitle;
            public int nPos;
        }

        public static List<ItemInfo> GetFavorItemList()
        {
            // When the file does not exist, the cache is returned as it is, possibly empty,
            // without reading anything.
            if (!File.Exists(m_szItemsFileName))
                return m_szItemList;

            // The file is read only while the cache is empty. If no entry gets a title, the list
            // stays empty and the file is read again on the next call.
            if (m_szItemList.Count == 0)
            {
                XmlDocument doc = new XmlDocument();
                // With a null resolver, DTDs and external entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(m_szItemsFileName);
                XmlNode root = doc.DocumentElement;
                // Selects the root's direct children named btnentry in any letter case. The inner
                // text of each one is a button name.
                XmlNodeList list = root.SelectNodes(
                    "*[translate(name(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = " +
                    "'btnentry' ] ");
                for (int i = 0; i < list.Count; ++i)
                {
                    ItemInfo item = new ItemInfo(list[i].InnerText, GetTitle(list[i].InnerText));
                    // Entries that GetTitle cannot resolve come back with an empty title and are
                    // left out.
                    if (!item.title.Equ(""))
                        m_szItemList.Add(item);
                }
            }

            return m_szItemList;
        }

        public static void ChangeFavorBtn()
        {
            List<BtnInfo> tmpbtn = MMIConfig.FavorSetting;
            for (int i = 0; i < tmpbtn.Count; ++i)
            {
                if (tmpbtn[i].szVal == "")
                    continue;
                
                string fenu = tmpbtn[i].szFenu;
                int pos = tmpbtn[i].nPos;
                string link = tmpbtn[i].szVal;
                string subLink = "";
                string tmp = "";
                // A dot after position 0 splits the value. For example, "Main.Run" gives subLink
                // "Main" and tmp "Run", while "Run" alone gives tmp "Run" and an empty subLink.
                if (link.IndexOf(".") > 0)
                {
                    subLink = tmpbtn[i].szVal.Split(new char[] {'.'})[0];
                    tmp = tmpbtn[i].szVal.Split(new char[] {'.'})[1];
                }
                else
                    tmp = tmpbtn[i].szVal;

                CustomApi.Fbr_FunctionKey.CopyBtn(link, fenu, pos); 
                // If the copied button "fenu.tmp" has no Link, AutoCenter gets one of three links
                // chosen from registry values 4022 and 4023. Any other button gets subLink.
                if (CustomApi.Fbr_FunctionKey.Button[fenu + "." + tmp].Link == null)
                {
                    if (tmp.Equ("AutoCenter"))
                    {
                        if (Cnc.RegistryVar[4022] == 0)
                        {
                            if (Cnc.RegistryVar[4023] == 0)
                                CustomApi.Fbr_FunctionKey.Button[fenu + "." + tmp].Link = "ManualCenter";
                            else
                                CustomApi.Fbr_FunctionKey.Button[fenu + "." + tmp].Link = "ThreePtsCenter";
                        }
                        else
                            CustomApi.Fbr_FunctionKey.Button[fenu + "." + tmp].Link = "AutoCenter";
                    }
                    else
                        CustomApi.Fbr_FunctionKey.Button[fenu + "." + tmp].Link = subLink;
                }
            }
        }

        internal static string GetTitle (string szValue)
        {
            // An empty name maps to the resource text for an empty favourite rather than to a
            // button caption.
            if (szValue == "")
                return ResMap.Lookup ("Browser::FavoriteItem::null");

            try
            {
                string title = CustomApi.Fbr_FunctionKey.Button[szValue].Caption;

                // A caption of the form "STR::key" is a resource key and is looked up without the
                // five-character prefix.
                if (title.StartsWith ("STR::", System.StringComparison.OrdinalIgnoreCase))
                    return ResMap.Lookup (title.Substring (5));
                else
                    return CustomApi.Fbr_FunctionKey.Button[szValue].Caption;
            }
            catch
            {
                // Any failure in the lookup, such as an unknown button name, gives an empty title.
                return "";
            }
        }

        public class ItemInfo
        {
            public ItemInfo(string szBtnName, string szTitle)
            {
                btnName = szBtnName;
                title = szTitle;
            }

            public string btnName;
            public string title;
        }
    }
}
