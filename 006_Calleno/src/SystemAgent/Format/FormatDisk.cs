/*
 * Wraps a storage-store handle opened by name in the constructor and runs format, dismount and
 * partition calls on it through WinApi. Each call first compares the handle with
 * INVALID_HANDLE_VALUE (-1) and returns false without calling the API if the open failed.
 * CreatePartition sizes the new partition from m_pInfo.snNumSectors, which only FindPartition
 * fills. FindPartition must therefore run first; otherwise the struct's default value is passed.
 */
using System;
using System.Runtime.InteropServices;
using Calleno.MMICommon;
using Calleno.MMICommon.WinApiStruct;

namespace SystemAgent.Format
{
    public class FormatDisk
    {
        private const Int32 INVALID_HANDLE_VALUE = -1;
        private IntPtr m_hStore;
        private TPartInfo m_pInfo;

        public FormatDisk(string szDiskName)
        {
            m_hStore = WinApi.OpenStore(szDiskName);
        }

        /// <summary>
        /// The handle field keeps its value after closing, so call this last.
        /// </summary>
        public void CloseFormatDisk()
        {
            if (m_hStore != (IntPtr)INVALID_HANDLE_VALUE)
                WinApi.CloseHandle(m_hStore);
        }

        /// <summary>
        /// 格式化裝置
        /// </summary>
        /// <returns>格式化運作之成功或失敗</returns>
        public bool FormatDiskStorage()
        {
            if (m_hStore == (IntPtr)INVALID_HANDLE_VALUE)
                return false;

            return WinApi.FormatStore(m_hStore);
        }

        /// <summary>
        /// 找到分割裝置所在的位置
        /// </summary>
        /// <returns>尋找分割裝置位置之成功或失敗</returns>
        public bool FindPartition()
        {
            IntPtr FindHandle;
            bool blStatus = false;

            if (m_hStore == (IntPtr)INVALID_HANDLE_VALUE)
                return blStatus;


            // cbSize must hold the struct size before the call so the API knows how much of the
            // struct it may fill.
            m_pInfo.cbSize = Marshal.SizeOf(typeof(TPartInfo));
            FindHandle = WinApi.FindFirstPartition(m_hStore, ref m_pInfo);
            if (FindHandle != (IntPtr)INVALID_HANDLE_VALUE)
            {
                blStatus = true;
            }

            return blStatus;
        }

        public bool DismountDisk()
        {
            if (m_hStore == (IntPtr)INVALID_HANDLE_VALUE)
                return false;

            return WinApi.DismountStore(m_hStore);
        }

        /// <summary>
        /// 建立分割裝置
        /// </summary>
        /// <param name="szPartitionName">分割裝置的名稱</param>
        /// <returns>建立分割裝置之成功或失敗</returns>
        public bool CreatePartition(string szPartitionName)
        {
            if (m_hStore == (IntPtr)INVALID_HANDLE_VALUE)
                return false;

            return WinApi.CreatePartition(m_hStore, szPartitionName, m_pInfo.snNumSectors);
        }
    }
}
