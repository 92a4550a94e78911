using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen hosting the canned-cycle menu; a picked item is passed on through DoCycleSelected as
    /// its action string.
    /// </summary>
    public class Scr_CycleMenu : ScreenBase
    {
        public Scr_CycleMenu()
        {
            CreateScreen();
            LoadScreen();
        }
        private Calleno.MMICommon.OBControl.FenuList m_CycleMenu;


        /// <summary>
        /// 切換視窗時, 初始化
        /// </summary>
        public override void On_Init()
        {
            // The menu is built only while isLoaded is not set; later screen switches keep the
            // existing control.
            if (isLoaded) return;

            m_CycleMenu = new Calleno.MMICommon.OBControl.FenuList();

            // An empty outline setting means 1; a value that IntParse rejects by throwing falls
            // back to 0.
            if (Init.m_CanCycle.m_outline.Length != 0)
            {
                try
                {
                    m_CycleMenu.nOutline = Utility.IntParse(Init.m_CanCycle.m_outline);
                }
                catch
                {
                    m_CycleMenu.nOutline = 0;
                }
            }
            else
            {
                m_CycleMenu.nOutline = 1;
            }
            // componet position
            m_CycleMenu.Location = new System.Drawing.Point(0, 0);
            m_CycleMenu.Size = new Size(Width, Height);

            // Control event
            m_CycleMenu.DoItemSelected += new OBControl.FenuList.DoItemSelectedEventHandler(m_CycleMenu_DoItemSelected);

            // layout
            m_CycleMenu.BorderStyle = BorderStyle.Fixed3D;
            m_CycleMenu.szRootName = "CanCycleMain";
            m_CycleMenu.ForeColor = Color.Blue;
            m_CycleMenu.BackColor = Color.White;
            m_CycleMenu.Font = new Font(MMIConfig.DefAppFontType, 16 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            // Every resource folder that has a CanCycleEntry.xml feeds the same menu, walking the
            // list from its last entry to its first.
            for (int i = Paths.Res.ListRes.Count - 1; i >= 0; i--)
            {
                string szPath = Paths.Res.ListRes[i] + "\\Common\\CanCycle\\CanCycleEntry.xml";

                if (File.Exists(szPath))
                {
                    m_CycleMenu.LoadCycleMenu(szPath);
                }
            }

            this.Controls.Add(m_CycleMenu);

            // Reapplies the client rectangle at once, replacing the full Width and Height size set
            // above.
            this.OnResize(null);
        }

        /// <summary>
        /// 切換視窗時，視窗開啟時執行Function
        /// </summary>
        public override void On_Show()
        {
            // 程式標題
            PutTitleString(ResMap.Lookup("MMI::CannedCycle::MenuTitle"));

            // Needs On_Init to have run first, since m_CycleMenu is created there.
            m_CycleMenu.SetMenuButtonFocus();
        }

        public override void On_KeyDown(Object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// 按 Enter 後將焦點 focus 至 Child Menu Button
        /// </summary>
        public override void SetChildFocus()
        {
            m_CycleMenu.SetChildFocus();
        }

        public override void ProcessAction(Object sender, ActionEventArgs e)
        {

        }

        /// <summary>
        /// 設定最上層選單
        /// </summary>
        /// <param name="FenuName"></param>
        public void SetRootFenu(string FenuName)
        {
            m_CycleMenu.szRootName = FenuName;
        }

        public int FenuStep 
        {
            get 
            {
                return m_CycleMenu.nFenuStepCount;
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            Rectangle rect = GetClientRect();

            // OnResize can run before On_Init has created the menu, so a null menu is skipped.
            if (m_CycleMenu != null)
            {
                m_CycleMenu.Location = new System.Drawing.Point(rect.X, rect.Y);
                m_CycleMenu.Size = new Size(rect.Width, rect.Height);
            }

            base.OnResize(e);
        }

        //==================================================================
        // Private Member
        //
        // 私有成員區

        /// <summary>
        /// 初始畫面設定
        /// </summary>
        private void CreateScreen()
        {
            ScreenName = "Scr_CycleMenu";
            CloseButtonVisible = false;
        }

        /// <summary>
        /// 按下選單中的選項時，會觸發的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_CycleMenu_DoItemSelected(object sender, MMICommon.OBControl.FenuListClass.SelectFenuArgs e)
        {
            // With no subscriber the selection is dropped.
            if (DoCycleSelected != null)
            {
                DoCycleSelected(this, e.szFenuAction);
            }
        }

        public delegate void DoCycleSelectEventHandler(object sender, string ActionValue);
        public event DoCycleSelectEventHandler DoCycleSelected;
    }
}
