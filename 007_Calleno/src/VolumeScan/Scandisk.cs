using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Calleno.MMICommon;
using WinApiStruct = Calleno.MMICommon.WinApiStruct;

namespace VolumeScan
{
    class Scandisk
    {
        private const int INVALID_HANDLE_VALUE = (-1);
        /// <summary>
        /// Constant is 1
        /// </summary>
        private const uint FATUTIL_SCAN_VERIFY_FIX = 0x01;

        public delegate void ScanProgressDelegate(int dwPercent);
        public delegate int ScanMessageDelegate(string szMessage, string szCaption, bool fYesNo);

        public static event ScanProgressDelegate ScanProgressEvent
        {
            // The accessors are synchronized because the callbacks are static and shared by all
            // callers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_ProgressCallback += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_ProgressCallback -= value; }
        }

        public static event ScanMessageDelegate ScanMessageEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_MessageCallback += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_MessageCallback -= value; }
        }

        private static List<Store> m_StoreList = new List<Store>();
        private static WinApiStruct.TScanResults m_ScanResults;

        // callback variable
        private static ScanProgressDelegate m_ProgressCallback = null;
        private static ScanMessageDelegate m_MessageCallback = null;

        /// <summary>
        /// Stores are enumerated only once, so media added later are not seen by this scan.
        /// </summary>
        private static bool m_bInited = false;

        /// <summary>
        /// Return status about error
        /// </summary>
        public static bool ErrorFound
        {
            get
            {
                if (m_ScanResults.dwTotalErrors != 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 掃描的狀態
        /// </summary>
        public static WinApiStruct.TScanResults ScanResults
        {
            get
            {
                return m_ScanResults;
            }
        }

        /// <summary>
        /// call this function first, find all stores and all
        /// partitons on the stores.
        /// </summary>
        private static void Init()
        {
            IntPtr hLastFind = (IntPtr)INVALID_HANDLE_VALUE;
            do
            {
                Store store = new Store();
                hLastFind = store.FindStore(hLastFind);

                if (hLastFind == (IntPtr)INVALID_HANDLE_VALUE)
                {
                    store = null;
                    return;
                }
                // Stores are added only while the search handle stays valid.
                m_StoreList.Add(store);
            }
            while (hLastFind != (IntPtr)INVALID_HANDLE_VALUE);
        }

        /// <summary>
        /// Calls Init() on first use, finds handle according to drive letter,
        /// then scans handle entirely.
        /// </summary>
        /// <param name="strVolName"></param>
        /// <returns></returns>
        public static bool Scan(string strVolName)
        {
            if (!m_bInited)
            {
                m_bInited = true;
                Init();
            }

            IntPtr hStore = IntPtr.Zero;
            string szString = "";

            //we must find the corresponding store handle and the
            //partition name with the drive letter in question
            for (int i = 0; i < m_StoreList.Count; i++)
            {
                Store store = m_StoreList[i];

                for (int j = 0; j < store.m_PartList.Count; j++)
                {
                    Partition partition = store.m_PartList[j];

                    // There is no break, so if two partitions share the volume name the last match
                    // wins.
                    if (strVolName == partition.GetVolumeName())
                    {
                        hStore = store.GetHandle();
                        szString = partition.GetPartitionName();
                    }
                }
            }

            // A volume that is not found on any store makes the scan fail at once.
            if (hStore == IntPtr.Zero)
            {
                return false;
            }

            //scan the volume using corresponding information
            IntPtr hPart = WinApi.OpenPartition(hStore, szString);

            WinApiStruct.TScanParams sParam;
            sParam = new WinApiStruct.TScanParams();

            sParam.cbSize = Marshal.SizeOf(typeof(WinApiStruct.TScanParams));

            // This flag asks the scan to verify and also fix errors.
            sParam.so.dwFlags = FATUTIL_SCAN_VERIFY_FIX;	            // flags determine what we will do
            sParam.so.dwFatToUse = FATUTIL_SCAN_VERIFY_FIX;	            // If FAT errors are found, use fat 1 unless it is corrupt

            // Null callbacks make this call throw, so handlers must be subscribed before Scan; the
            // delegates are kept in static fields so they stay alive while the native code calls
            // them.
            sParam.pfnProgress = Marshal.GetFunctionPointerForDelegate(m_ProgressCallback);// progress callback delegate pointer for PInvoke
            sParam.pfnMessage = Marshal.GetFunctionPointerForDelegate(m_MessageCallback); // message callback delegate pointer for PInvoke


            try
            {
                // The partition is dismounted so that no file activity changes it while it is
                // being scanned and repaired.
                WinApi.DismountPartition(hPart);    // we must dismount the volume before scanning from OS kernel
                WinApi.ScanVolumeEx(hPart, ref sParam);	// start scan
                m_ScanResults = sParam.sr;                    // save scan result

                // Mounting again happens here on success; if ScanVolumeEx throws, the catch
                // remounts the partition.
                WinApi.MountPartition(hPart);       // make sure we remount the volume
            }
            catch
            {
                WinApi.MountPartition(hPart);       // make sure we remount the volume
                return false;
            }

            return true;
        }
    }
}
