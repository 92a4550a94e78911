/*
 * Holds one storage device found by the native store enumeration, together with the partitions on
 * it. Scandisk creates a fresh Store for each step and passes back the previous find handle. Each
 * successful step opens the store by device name and fills m_PartList through
 * Partition.FindPartition. The opened store handle is then used to open partitions for scanning.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Calleno.MMICommon;
using WinApiStruct = Calleno.MMICommon.WinApiStruct;

namespace VolumeScan
{
    /// <summary>
    /// The Store structure
    /// </summary>
    class Store
    {
        private const int INVALID_HANDLE_VALUE = (-1);
        public List<Partition> m_PartList;
        private WinApiStruct.TStoreInfo m_sInfo;
        private IntPtr m_hStore;

        /// <summary>
        /// Constructor
        /// </summary>
        public Store()
        {
            m_PartList = new List<Partition>();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Store()
        {
            // The finalizer closes the handle from OpenStore. The store find handle is closed in
            // FindStore when enumeration ends.
            WinApi.CloseHandle(m_hStore);
        }

        /// <summary>
        /// find all stores then find all partitions on the store
        /// </summary>
        /// <param name="hLastFind">Store handle</param>
        /// <returns></returns>
        public IntPtr FindStore(IntPtr hLastFind)
        {
            m_sInfo.cbSize = Marshal.SizeOf(typeof(WinApiStruct.TStoreInfo));

            // The invalid value starts a new enumeration. Any other value continues it, and the
            // invalid value comes back once no store remains.
            if (hLastFind == (IntPtr)INVALID_HANDLE_VALUE)
            {
                hLastFind = WinApi.FindFirstStore(ref m_sInfo);
            }
            else
            {
                bool bRes = WinApi.FindNextStore(hLastFind, ref m_sInfo);
                if (bRes == false)
                {
                    WinApi.FindCloseStore(hLastFind);
                    hLastFind = (IntPtr)INVALID_HANDLE_VALUE;
                }
            }

            if (hLastFind != (IntPtr)INVALID_HANDLE_VALUE)
            {	// Find all partition, once store has been set
                FindAllPartition();
            }
            return hLastFind;
        }

        /// <summary>
        /// find all partitions on the store
        /// </summary>
        private void FindAllPartition()
        {
            // If the store cannot be opened, m_PartList stays empty and this store matches no
            // volume in a scan.
            m_hStore = WinApi.OpenStore(m_sInfo.szDeviceName);
            if (m_hStore == (IntPtr)INVALID_HANDLE_VALUE)
            {
                return;
            }

            IntPtr hLastFind = (IntPtr)INVALID_HANDLE_VALUE;
            do
            {
                // The Partition created on the final, exhausted step is discarded, so the list
                // holds only real partitions.
                Partition partition = new Partition();
                hLastFind = partition.FindPartition(m_hStore, hLastFind);
                if (hLastFind == (IntPtr)INVALID_HANDLE_VALUE)
                {
                    partition = null;
                    return;
                }
                m_PartList.Add(partition);
            }
            while (hLastFind != (IntPtr)INVALID_HANDLE_VALUE);
        }

        /// <summary>
        /// return store handle
        /// </summary>
        /// <returns></returns>
        public IntPtr GetHandle()
        {
            return m_hStore;
        }
    }
}
