/*
 * Device list for a file browser, built on OBDriverList, that shows drive C, drive A, the network
 * and removable drives in a list view. RefreshDeviceStatus rebuilds the view's items from
 * m_DeviceList and records in m_nPreDeviceState one bit per device found available. StartIndex
 * changes an incoming value before storing it.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
    public class OBCallenoDriverList : OBDriverList
    {
        public override int StartIndex
        {
            get
            {
                return m_nStartIndex;
            }
            set
            {
                // A value outside 0 to the item count resets to 0, and so does 2 when disk A is
                // hidden; otherwise the value is stored minus one, so 3 stores 2.
                if (value < 0 || value > m_DeviceListView.Items.Count) m_nStartIndex = 0;
                else if (!m_diskAVisible && value == 2) m_nStartIndex = 0;
                else m_nStartIndex = value - 1;
            }
        }

        public OBCallenoDriverList()
            : base(ImagePicture.NormalImageList)
        {
            InitialDeviceList();
        }

        public override void RefreshDeviceStatus()
        {
            // Starts with bit 2 set (4 is 1 << 2), then ORs in bit i for each device found
            // present.
            m_nPreDeviceState = 4;

            try
            {
                // ListView.Clear removes all items and columns before the list is rebuilt.
                m_DeviceListView.Clear();

                ListViewItem item;
                for (int i = 0; i < m_DeviceList.Count; i++)
                {
                    switch (i)
                    {
                        case (int)DiskDrv.DiskC:
                            item = new ListViewItem(m_DeviceList[i]);

                            if (Directory.Exists(m_DeviceList[i]))
                            {
                                // The image list holds one pair per device index: i*2 for present
                                // and i*2+1 for absent.
                                item.ImageIndex = i * 2;
                                m_nPreDeviceState = m_nPreDeviceState | (uint)(0x01 << i);
                            }
                            else
                            {
                                item.ImageIndex = i * 2 + 1;
                            }
                            m_DeviceListView.Items.Add(item);
                            break;
                        case (int)DiskDrv.DiskA:
                            // On ARM with disk A hidden, no item is added. Otherwise A is always
                            // shown with its present image, and its bit is never set.
                            if (DiskAVisible == false && Platform.isARM) break;
                            item = new ListViewItem(m_DeviceList[i]);
                            item.ImageIndex = i * 2;
                            m_DeviceListView.Items.Add(item);
                            break;
                        case (int)DiskDrv.Net:
                            item = new ListViewItem("\\Network");
                            // Network availability comes from WNet.ConnectToNetDir, and the label
                            // is "\Network" rather than the stored path.
                            if (WNet.ConnectToNetDir() == true)
                            {
                                item.ImageIndex = i * 2;
                                m_nPreDeviceState = m_nPreDeviceState | (uint)(0x01 << i);
                            }
                            else
                            {
                                item.ImageIndex = i * 2 + 1;
                            }
                            m_DeviceListView.Items.Add(item);
                            break;
                        case (int)DiskDrv.UsbA:
                        case (int)DiskDrv.UsbB:
                        case (int)DiskDrv.CFA:
                        case (int)DiskDrv.CFB:
                        case (int)DiskDrv.IC:
                        case (int)DiskDrv.CDROM0:
                        case (int)DiskDrv.CDROM1:
                        default:
                            // Only indexes 4 to 11 are handled here. A removable drive appears
                            // only while its directory exists, always with image 2, so an absent
                            // drive is left out instead of being shown as missing.
                            if (i < 4 || i > 11) break;
                            if (Directory.Exists(m_DeviceList[i]))
                            {
                                m_nPreDeviceState = m_nPreDeviceState | (uint)(0x01 << i);
                                item = new ListViewItem(m_DeviceList[i]);
                                item.ImageIndex = 2;
                                m_DeviceListView.Items.Add(item);
                            }
                            break;
                    }
                }//for
            }
            catch { }
        }
        /// <summary>
        /// Adds an item with image 4 that sets no state bit; the next RefreshDeviceStatus clears it
        /// along with everything else.
        /// </summary>
        public void AddInternalDiskItem()
        {
            ListViewItem item = new ListViewItem("Internal Disk");
            item.ImageIndex = 4;
            m_DeviceListView.Items.Add(item);
        }
    }
}
