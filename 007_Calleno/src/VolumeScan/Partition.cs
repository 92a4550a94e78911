/*
 * Wraps one step of the native partition enumeration on a store. Each instance receives one
 * partition's info through FindPartition and then exposes its volume and partition names. Store
 * calls FindPartition with a fresh instance each time, passing back the handle it got, until the
 * invalid handle value comes back.
 */
using System;
using Calleno.MMICommon;
using WinApiStruct = Calleno.MMICommon.WinApiStruct;
using System.Runtime.InteropServices;

namespace VolumeScan
{
    /// <summary>
    /// 磁區結構
    /// </summary>
    class Partition
    {
        private const int INVALID_HANDLE_VALUE = (-1);
        private WinApiStruct.TPartInfo m_pInfo;
        
        
        /// <summary>
        /// 尋找磁區
        /// </summary>
        /// <param name="hStore">Store handle</param>
        /// <param name="hLastFind">Last find handle</param>
        /// <returns></returns>
        public IntPtr FindPartition(IntPtr hStore, IntPtr hLastFind)
        {
            // The struct size is set before every native call, because the API reads it to know
            // the layout.
            m_pInfo.cbSize = Marshal.SizeOf(typeof(WinApiStruct.TPartInfo));

            if (hLastFind == (IntPtr)INVALID_HANDLE_VALUE)
            {
                hLastFind = WinApi.FindFirstPartition(hStore, ref m_pInfo);
            }
            else
            {
                bool bRes = WinApi.FindNextPartition(hLastFind, ref m_pInfo);
                if (bRes == false)
                {
                    // When enumeration is exhausted the find handle is closed here, and the
                    // invalid value tells the caller to stop.
                    WinApi.FindClosePartition(hLastFind);
                    hLastFind = (IntPtr)INVALID_HANDLE_VALUE;
                }
            }
            return hLastFind;
        }

        /// <summary>
        /// Get Volume Name
        /// </summary>
        /// <returns></returns>
        public string GetVolumeName()
        {
            return m_pInfo.szVolumeName;
        }

        /// <summary>
        /// Get Partition Name
        /// </summary>
        /// <returns></returns>
        public string GetPartitionName()
        {
            return m_pInfo.szPartitionName;
        }
        
    }
}
