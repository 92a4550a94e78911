/*
 * Lets the user choose which favorite item is bound to the F6, F7 or F8 key of the main function
 * bar. The F-key actions record the key number and raise the screen switch. On_Init builds the
 * browser page once and fills its item slots. On_Show shows the item currently bound to that key
 * and turns on page refreshing, which On_Hide turns off again. Selecting an item writes its name
 * into the configuration under that key's node.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_MyFavorite : ScreenBase
    {
        /// <summary>
        /// Number of item slots the page offers, with slot 0 included.
        /// </summary>
        private const int MAX_NUMBER = 28;

        public Scr_MyFavorite()
        {
            CreateScreen();
        }

        public override void On_Init()
        {
            // Returns at once when isLoaded is already true, so the browser is not created and
            // added a second time.
            if (isLoaded == true)
            {
                return;
            }

            m_ocbFavorSet = new OCBrowser();
            m_ocbFavorSet.HStretch = ReLayout.HStretch;
            m_ocbFavorSet.VStretch = ReLayout.VStretch;

            m_ocbFavorSet.Size = ReLayout.Size(800, 470);
            m_ocbFavorSet.Location = new Point(0, 0);
            m_ocbFavorSet.RefreshEnabled = false;
            m_ocbFavorSet.Visible = true;

            Controls.Add(m_ocbFavorSet);

            m_ocbFavorSet.LoadPage(Paths.Res.RePath("\\Common\\AppData\\FavorSet.xml"), true);

            this.FillItemsName();
        }

        public override void On_Show()
        {
            // Only entries for the main bar at the current key's position match. If several match,
            // the last one wins, and if none match, the label keeps its previous text.
            List<FavorInfo.BtnInfo> info = MMIConfig.FavorSetting;

            for(int i =0;i<info.Count;i++)
            {
                if (info[i].szFenu == "main" && info[i].nPos == m_nBtnIndex)
                {
                    m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = info[i].szTitle;
                }
            }
            m_ocbFavorSet.RegisterPageUpdateInfo();
            m_ocbFavorSet.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbFavorSet.UnRegisterPageUpdateInfo();
            m_ocbFavorSet.RefreshEnabled = false;
        }

        public override void SetChildFocus()
        {
            m_ocbFavorSet.Focus();
        }

        #region Ocb Operation
        private void CreateScreen()
        {
            ScreenName = "Scr_MyFavorite";

            AddAction("mainF6FavorSet", MainF6FavorSet);
            AddAction("mainF7FavorSet", MainF7FavorSet);
            AddAction("mainF8FavorSet", MainF8FavorSet);
            AddAction("SelFavorItem", SelectFavorItem);
        }

        private void FillItemsName()
        {
            List<FavorInfo.ItemInfo> itemlist = FavorInfo.GetFavorItemList();

            // Slot 0 is always the empty choice named nullSet, which SelectFavorItem treats as
            // clearing the binding.
            m_ocbFavorSet.ComponentProperty["inp_item[0].Value"] = ResMap.Lookup("Browser::FavoriteItem::null");
            m_ocbFavorSet.ComponentProperty["inp_item[0].Name"] = "nullSet";

            // Slots 1 up to itemNumber - 1 take the list entry with the same index, and the rest
            // are hidden. With 10 items, slots 1–9 are filled and 10–27 hidden; with 40, slots
            // 1–27 are filled; with none, Math.Max keeps slot 0 and hides 1–27.
            int itemNumber = Math.Min(itemlist.Count, Scr_MyFavorite.MAX_NUMBER);

            for(int i =1;i<itemNumber;i++)
            {
                m_ocbFavorSet.ComponentProperty["inp_item[" + i.ToString() + "].Name"] = itemlist[i].btnName;
                // The value is set through the name just assigned to this slot.
                m_ocbFavorSet.ComponentProperty[itemlist[i].btnName+".Value"] = itemlist[i].title;
            }

            for (int i = Math.Max(1, itemNumber); i < Scr_MyFavorite.MAX_NUMBER; i++)
            {
                m_ocbFavorSet.ComponentProperty["inp_item[" + i.ToString() + "].visible"] = "false";
            }
        }

        private void SelectFavorItem(object sender, EventArgs e)
        {
            // The focused component's name is both the key for the displayed title and the value
            // stored in the configuration.
            string szSelItem = m_ocbFavorSet.ComponentProperty[(m_ocbFavorSet.FocusName + ".Value")];
            m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = (szSelItem);
       
            if(m_ocbFavorSet.FocusName == "nullSet")
            {
                // Stores an empty value so this key has no favorite; for example, with index 7 the
                // node Favorite/main-7 is cleared.
                MMIConfig.ModifyNodeInfo("Favorite/main-" + this.m_nBtnIndex.ToString(), "");
                return;
            }

            MMIConfig.ModifyNodeInfo("Favorite/main-" + this.m_nBtnIndex.ToString(), m_ocbFavorSet.FocusName);
        }

        /// <summary>
        /// Key number 6, 7 or 8, set by the F-key actions; it is 0 until one of them runs.
        /// </summary>
        private int m_nBtnIndex;

        private void MainF6FavorSet(object sender, EventArgs e)
        {
            // The index is set before the switch is raised, and the page's key label is updated
            // after it.
            m_nBtnIndex = 6;
            RaiseSwitchScreen();
            m_ocbFavorSet.ComponentProperty[("lbl_btnIndex.Caption")] = (this.m_nBtnIndex.ToString());
        }

        private void MainF7FavorSet(object sender, EventArgs e)
        {
            m_nBtnIndex = 7;
            RaiseSwitchScreen();
            m_ocbFavorSet.ComponentProperty[("lbl_btnIndex.Caption")] = (this.m_nBtnIndex.ToString());
        }

        private void MainF8FavorSet(object sender, EventArgs e)
        {
            m_nBtnIndex = 8;
            RaiseSwitchScreen();
            m_ocbFavorSet.ComponentProperty[("lbl_btnIndex.Caption")] = (this.m_nBtnIndex.ToString());
        }

        private OCBrowser m_ocbFavorSet;
        #endregion
    }
}
