/*
 * Shows the storage devices a user can browse as large icons and reports which one is picked. The
 * fixed path table is copied into m_DeviceList at construction; RefreshDeviceStatus then lists
 * only the paths that exist and records them in a bitmask, and the detect timer re-checks the
 * removable paths against that bitmask and refreshes on a change. Selection and activation come
 * from the inner ListView and are passed on as events carrying the item's text, which is the
 * device path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    /// <summary>
    /// List of devices (disks, network, removable media) shown as icons. m_DeviceList holds a
    /// path per DiskDrv index; m_nPreDeviceState one bit per index for the devices found present.
    /// Enter or a double click on an item raises OnDriverSelected with its text, a move of the
    /// cursor OnCursorChange. With DetectRuntimeEnabled the removable devices (UsbA and after)
    /// are watched each second and the list is refreshed when one comes or goes.
    /// </summary>
    public class OBDriverList : UserControl
    {
        /// <summary>
        /// The values are indexes into m_szDevicePaths and m_DeviceList and bit numbers in
        /// m_nPreDeviceState, so their order must match the path table.
        /// </summary>
        public enum DiskDrv { DiskC, DiskA, DiskC2, Net, UsbA, UsbB, CFA, CFB, IC, CDROM0, CDROM1, Floppy }

        public class SelectEventArgs : EventArgs
        {
            public string SelectDevice;

            public SelectEventArgs(string szDevice)
            {
                SelectDevice = szDevice;
            }
        }

        public delegate void OnDriverSelectedEventHandler(object sender, SelectEventArgs e);
        public delegate void OnCursorChangeEventHandler(object sender, SelectEventArgs e);
        public event OnDriverSelectedEventHandler OnDriverSelected;
        public event OnCursorChangeEventHandler OnCursorChange;

        /// <summary>
        /// Static, so one handler serves every instance; each mouse move over any of these lists
        /// calls it.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc;

        protected List<string> m_DeviceList = new List<string>();
        protected ListView m_DeviceListView = new ListView();
        /// <summary>
        /// Bit i set means m_DeviceList[i] was present at the last RefreshDeviceStatus.
        /// </summary>
        protected uint m_nPreDeviceState = 0;
        protected int m_nStartIndex = 0;
        protected bool m_diskAVisible = false;

        private static readonly string[] m_szDevicePaths = {
            "\\DiskC", "\\DiskA", "\\DiskC2", "\\Network", "\\USBDisk", "\\USBDisk2",
            "\\Storage Card", "\\Storage Card2", "\\IC Card", "\\CDROM", "\\CDROM2", "\\Floppy" };
        private Timer m_tmrDetect = new Timer();

        public OBDriverList(ImageList images)
        {
            m_DeviceListView.View = View.LargeIcon;
            m_DeviceListView.LargeImageList = images;
            m_DeviceListView.MultiSelect = false;
            m_DeviceListView.HideSelection = false;
            m_DeviceListView.Dock = DockStyle.Fill;
            m_DeviceListView.KeyDown += new KeyEventHandler(DeviceListView_KeyDown);
            m_DeviceListView.ItemActivate += new EventHandler(DeviceListView_ItemActivate);
            m_DeviceListView.SelectedIndexChanged += new EventHandler(DeviceListView_SelectedIndexChanged);
            m_DeviceListView.MouseMove += new MouseEventHandler(DeviceListView_MouseMove);
            Controls.Add(m_DeviceListView);
            // The timer is created stopped; only DetectRuntimeEnabled starts it.
            m_tmrDetect.Interval = 1000;
            m_tmrDetect.Tick += new EventHandler(Detect_Tick);
            // Only fills the path list; the view stays empty until RefreshDeviceStatus runs.
            InitialDeviceList();
        }

        public bool DiskAVisible
        {
            get { return m_diskAVisible; }
            set { m_diskAVisible = value; }
        }

        /// <summary>
        /// The list item SetFocus selects.
        /// </summary>
        public virtual int StartIndex
        {
            get { return m_nStartIndex; }
            // Out-of-range values fall back to 0 against the current item count: with 3 items
            // listed, 5 becomes 0, and any value set before the first refresh becomes 0.
            set { m_nStartIndex = (value < 0 || value >= m_DeviceListView.Items.Count) ? 0 : value; }
        }

        public bool DetectRuntimeEnabled
        {
            get { return m_tmrDetect.Enabled; }
            set { m_tmrDetect.Enabled = value; }
        }

        public Size ImageSize
        {
            get { return m_DeviceListView.LargeImageList.ImageSize; }
            set { m_DeviceListView.LargeImageList.ImageSize = value; }
        }

        public int TotalDeviceCount
        {
            get { return m_DeviceList.Count; }
        }

        /// <summary>
        /// Lists the present devices; the network entry is always listed.
        /// </summary>
        public virtual void RefreshDeviceStatus()
        {
            // The view is rebuilt from scratch, so items added with AddDeviceToListView are
            // dropped.
            m_nPreDeviceState = 0;
            m_DeviceListView.Items.Clear();
            for (int i = 0; i < m_DeviceList.Count; i++)
            {
                bool bPresent = (i == (int)DiskDrv.Net) || Directory.Exists(m_DeviceList[i]);
                if (!bPresent)
                    continue;
                m_nPreDeviceState |= (uint)(0x01 << i);
                // Device i uses image i * 2 when the image list is long enough, else image 2: UsbA
                // (4) gets image 8 with 10 images but image 2 with 6.
                AddDeviceToListView(m_DeviceList[i], (i * 2 < m_DeviceListView.LargeImageList.Images.Count) ? i * 2 : 2);
            }
        }

        public void SetFocus()
        {
            m_DeviceListView.Focus();
            if (m_nStartIndex >= 0 && m_nStartIndex < m_DeviceListView.Items.Count)
                SelectItem(m_nStartIndex);
        }

        public void SetFocusTo(string szDevice)
        {
            m_DeviceListView.Focus();
            // Every item with that text is selected in turn; with MultiSelect off the last match
            // ends up selected.
            for (int i = 0; i < m_DeviceListView.Items.Count; i++)
            {
                if (m_DeviceListView.Items[i].Text == szDevice)
                    SelectItem(i);
            }
        }

        public void Clear()
        {
            // Empties the path list too, so a later refresh lists nothing until paths are added
            // with AddDeviceToList.
            m_DeviceList.Clear();
            m_DeviceListView.Items.Clear();
        }

        public void AddDeviceToList(string szDevice)
        {
            m_DeviceList.Add(szDevice);
        }

        public void AddDeviceToListView(string szDevice, int nImageIndex)
        {
            ListViewItem item = new ListViewItem(szDevice);
            item.ImageIndex = nImageIndex;
            m_DeviceListView.Items.Add(item);
        }

        protected void InitialDeviceList()
        {
            m_DeviceList.Clear();
            m_DeviceList.AddRange(m_szDevicePaths);
        }

        private void SelectItem(int nIndex)
        {
            m_DeviceListView.Items[nIndex].Selected = true;
            m_DeviceListView.Items[nIndex].Focused = true;
            m_DeviceListView.EnsureVisible(nIndex);
        }

        private string SelectedText()
        {
            // Null when nothing is selected; the event handlers then raise nothing.
            if (m_DeviceListView.SelectedItems.Count == 0)
                return null;
            return m_DeviceListView.SelectedItems[0].Text;
        }

        private void DeviceListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Return is routed to the activation handler, so Enter and a double click raise the
            // same event.
            if (e.KeyCode == Keys.Return)
                DeviceListView_ItemActivate(sender, e);
        }

        private void DeviceListView_ItemActivate(object sender, EventArgs e)
        {
            string szDevice = SelectedText();
            if (szDevice != null && OnDriverSelected != null)
                OnDriverSelected(this, new SelectEventArgs(szDevice));
        }

        private void DeviceListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            string szDevice = SelectedText();
            if (szDevice != null && OnCursorChange != null)
                OnCursorChange(this, new SelectEventArgs(szDevice));
        }

        private void DeviceListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseHandlerProc != null)
                MouseHandlerProc();
        }

        /// <summary>
        /// Compares the presence of the removable devices with the last refresh.
        /// </summary>
        private void Detect_Tick(object sender, EventArgs e)
        {
            uint nState = 0;
            uint nMask = 0;
            // Only UsbA and later entries are checked, and at most 32 so the shift stays within
            // the uint mask.
            for (int i = (int)DiskDrv.UsbA; i < m_DeviceList.Count && i < 32; i++)
            {
                nMask |= (uint)(0x01 << i);
                if (Directory.Exists(m_DeviceList[i]))
                    nState |= (uint)(0x01 << i);
            }
            // Only the removable bits are compared: a stick in UsbB sets bit 5 in nState while the
            // stored state lacks it, so the list is rebuilt; devices before UsbA are re-checked
            // only by a full refresh.
            if (nState != (m_nPreDeviceState & nMask))
                RefreshDeviceStatus();
        }
    }
}
