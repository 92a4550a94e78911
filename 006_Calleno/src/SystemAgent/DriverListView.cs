/*
 * A large-icon list of the fixed external drives (\USBDisk and \DiskA), each shown with an icon
 * for present or absent. On_Show rebuilds the items from the drive list and selects the first one.
 * On_Focus reselects the item saved in m_nSelectIndex. Activating an item records its path and
 * raises OnDriverSelected with its index, and szCurrentDriver exposes the last chosen path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace SystemAgent
{
    public class DriverListView : ListView
    {
        private List<String> m_ExternalDirs = new List<String>();
        public string szCurrentDriver
        {
            get { return this.m_szCurrentDriver; }
        }
        public delegate void OnDriverSelectedEventHandler(object sender, int nSelectItem);
        public event OnDriverSelectedEventHandler OnDriverSelected;
        private int m_nSelectIndex;
        private string m_szCurrentDriver;

        public DriverListView()
        {
            // SetupItemAndIcon must run here because On_Show reads both the drive list and the
            // image list it fills.
            InitializeComponent();
            SetupItemAndIcon();
        }

        public void On_Show()
        {
            this.Items.Clear();
            for (int idx = 0; idx < this.m_ExternalDirs.Count; idx++)
            {
                ListViewItem NewItem = new ListViewItem(this.m_ExternalDirs[idx]);
                if (Directory.Exists(this.m_ExternalDirs[idx]))
                {
                    // Each drive owns two images in a row: 2*idx when the directory exists,
                    // 2*idx+1 otherwise. E.g. \DiskA (idx 1) shows image 2 when present and 3 when
                    // missing.
                    NewItem.ImageIndex = idx * 2;
                }
                else
                {
                    NewItem.ImageIndex = idx * 2 + 1;
                }
                this.Items.Add(NewItem);
            }

            if (this.Items.Count > 0)
            {
                this.m_nSelectIndex = 0;
                this.m_szCurrentDriver = this.Items[this.m_nSelectIndex].Text;
                this.Items[this.m_nSelectIndex].Selected = true;
                this.Items[this.m_nSelectIndex].Focused = true;
            }
            else
            {
                // With no items the current driver falls back to the root path.
                this.m_szCurrentDriver = @"\";
            }

            this.Focus();

        }

        /// <summary>
        /// Needs m_nSelectIndex to index an existing item, as On_Show or a successful activation
        /// leaves it.
        /// </summary>
        public void On_Focus()
        {
            this.m_szCurrentDriver = this.Items[this.m_nSelectIndex].Text;
            this.Items[this.m_nSelectIndex].Selected = true;
            this.Items[this.m_nSelectIndex].Focused = true;
            this.Focus();
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ForeColor = System.Drawing.Color.Black;
            this.BackColor = System.Drawing.Color.White;
            this.View = System.Windows.Forms.View.LargeIcon;

            this.Columns.Add("Driver", 120, HorizontalAlignment.Center);
            this.ItemActivate += new EventHandler(DriverListView_ItemActivate);
            this.ResumeLayout(false);
        }

        private void SetupItemAndIcon()
        {

            m_ExternalDirs.Clear();
            m_ExternalDirs.Add(@"\USBDisk");
            m_ExternalDirs.Add(@"\DiskA");

            //Image & Icon
            LargeImageList = new ImageList();
            LargeImageList.ImageSize = new Size(50, 50);

            // The add order must stay in pairs that match m_ExternalDirs order, present icon
            // first, then missing icon.
            LargeImageList.Images.Add(Properties.Resources.USBDisk);
            LargeImageList.Images.Add(Properties.Resources.USBDisk_NO);
            LargeImageList.Images.Add(Properties.Resources.CF_Card);
            LargeImageList.Images.Add(Properties.Resources.CF_Card_NO);
        }

        private void DriverListView_ItemActivate(object sender, EventArgs e)
        {
            // Set to -1 first so that an activation with no selection leaves no stale index
            // behind.
            this.m_nSelectIndex = -1;
            ListView.SelectedIndexCollection _SelectCollection = this.SelectedIndices;
            if (_SelectCollection.Count <= 0)
                return;

            this.m_nSelectIndex = _SelectCollection[0];
            if (this.m_nSelectIndex >= 0)
            {
                this.m_szCurrentDriver = this.Items[this.m_nSelectIndex].Text;
                if (this.OnDriverSelected != null)
                    this.OnDriverSelected(this, this.m_nSelectIndex);
            }
        }
    }
}
