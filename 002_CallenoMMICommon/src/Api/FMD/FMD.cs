/*
 * Wraps a block-device driver opened with WinApi.CreateFile and exposes four driver requests that
 * clear or read a read counter and a write counter. Init must succeed first; until then every
 * counter method returns S_FAIL without touching the driver. Each counter method passes a managed
 * output struct by pointer through DeviceIoControl and returns the status the driver wrote into
 * it. m_bDllLock counts Init and Uninit calls on this instance, so the handle is opened on the
 * first Init and closed when the count returns to zero. The finalizer calls Uninit once if Init
 * had succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Calleno.MMICommon.Api.FMD
{
    public class FMD
    {
        const int SOK = 0;
        const uint E_FAIL = 0x80004005;

        /// <summary>
        /// Standard Win32 access and creation values for CreateFile; OPEN_EXISTING makes the open
        /// fail unless the device already exists.
        /// </summary>
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint OPEN_EXISTING = 3;
        const uint ERROR_SUCCESS = 0;

        /// <summary>
        /// Driver handle from CreateFile, held as an int and used by every DeviceIoControl call; it
        /// is meaningful only while m_bFmdReady is true.
        /// </summary>
        int m_hDriver;
        /// <summary>
        /// Per-instance count of Init calls minus Uninit calls, always changed with Interlocked
        /// operations.
        /// </summary>
        int m_bDllLock;
        bool m_bFmdReady;
        FMD_Enum.FMD_DISK m_DiskName;

        public FMD(FMD_Enum.FMD_DISK DiskName)
        {
            m_bFmdReady = false;
            m_DiskName = DiskName;
        }

        ~FMD()
        {
            // m_bFmdReady keeps the finalizer from closing a handle that was never opened.
            if (m_bFmdReady)
            {
                this.Uninit();
                m_bFmdReady = false;
            }
        }

        public bool Init()
        {
            // Only the call that raises the count from 0 to 1 opens the driver; later calls just
            // report whether that open succeeded, so a second Init after a successful one returns
            // true without a new handle.
            int nRetVal = Interlocked.Increment(ref m_bDllLock);
            if (nRetVal != 1)
            {
                return m_bFmdReady;
            }

            if (!m_bFmdReady)
            {
                string DriverName = "";

                // DiskC and DiskA are the only supported disks; any other value returns false and
                // opens no handle.
                switch (m_DiskName)
                {
                    case FMD_Enum.FMD_DISK.DiskC:
                        DriverName = "DSK1:";
                        break;
                    case FMD_Enum.FMD_DISK.DiskA:
                        DriverName = "DSK2:";
                        break;
                    default:
                        return false;               
                }

                m_hDriver = WinApi.CreateFile( DriverName,
                                    GENERIC_READ | GENERIC_WRITE, 
                                    0,
                                    0,
                                    OPEN_EXISTING,
                                    0,
                                    0);

                // Success is judged by the thread's last Win32 error, not by the returned handle,
                // so any nonzero code after CreateFile counts as failure; the count is then
                // lowered again so a later Init retries the open.
                int dwRetCode = Marshal.GetLastWin32Error();
                if (dwRetCode != ERROR_SUCCESS)
                {
                    Interlocked.Decrement(ref m_bDllLock);
                    return false;
                }
                m_bFmdReady = true;
            }
            return true;
        }
        
        public unsafe FMD_Enum.FMD_STATUS ClearReadCounter()
        {
            if (!m_bFmdReady)
            {
                return FMD_Enum.FMD_STATUS.S_FAIL;
            }

            FMD_Struct.FMD_ClrReadCounterParams_Out pFmdOut = new FMD_Struct.FMD_ClrReadCounterParams_Out();

            // Because hr is set first, a driver that succeeds without writing the status field
            // makes the caller receive S_NOSUPPORT.
            pFmdOut.hr = FMD_Enum.FMD_STATUS.S_NOSUPPORT;

            Boolean bRetVal = FMD_IOCTL(
                                 FMD_Code.FMD_CODE.ClrReadCounter,
                                 null, 0,
                                 (int*)&pFmdOut, Marshal.SizeOf(pFmdOut) );

            // A failed DeviceIoControl is reported as S_NOSUPPORT rather than S_FAIL, so callers
            // can tell a failed request from an uninitialised object.
            if (!bRetVal)
            {
                return FMD_Enum.FMD_STATUS.S_NOSUPPORT;
            }
            return pFmdOut.hr;
        }

        public unsafe FMD_Enum.FMD_STATUS ClearWriteCounter()
        {
            if (!m_bFmdReady)
            {
                return FMD_Enum.FMD_STATUS.S_FAIL;
            }

            FMD_Struct.FMD_ClrWriteCounterParams_Out pFmdOut = new FMD_Struct.FMD_ClrWriteCounterParams_Out();

            pFmdOut.hr = FMD_Enum.FMD_STATUS.S_NOSUPPORT;

            Boolean bRetVal = FMD_IOCTL(
                                 FMD_Code.FMD_CODE.ClrWriteCounter, 
                                 null, 0, 
                                 (int*)&pFmdOut, Marshal.SizeOf(pFmdOut) ); 

            if (!bRetVal)
            {
                return FMD_Enum.FMD_STATUS.S_NOSUPPORT;
            }
            return pFmdOut.hr;
        }

        public unsafe FMD_Enum.FMD_STATUS GetReadCounter(ref uint nVal)
        {
            if (!m_bFmdReady)
            {
                return FMD_Enum.FMD_STATUS.S_FAIL;
            }

            FMD_Struct.FMD_GetReadCounterParams_Out pFmdOut = new FMD_Struct.FMD_GetReadCounterParams_Out();

            pFmdOut.hr = FMD_Enum.FMD_STATUS.S_NOSUPPORT;

            Boolean bRetVal = FMD_IOCTL(
                                    FMD_Code.FMD_CODE.GetReadCounter,
                                    null, 0,
                                    (int*)&pFmdOut, Marshal.SizeOf(pFmdOut) );

            if (!bRetVal)
            {
                return FMD_Enum.FMD_STATUS.S_NOSUPPORT;
            }
            // nVal is written only when the request itself succeeded; on both failure paths the
            // caller's value stays unchanged.
            nVal = pFmdOut.nReadCounter;

            return pFmdOut.hr;
        }

        public unsafe FMD_Enum.FMD_STATUS GetWriteCounter(ref uint nVal)
        {
            if (!m_bFmdReady)
            {
                return FMD_Enum.FMD_STATUS.S_FAIL;
            }
            
            FMD_Struct.FMD_GetWriteCounterParams_Out pFmdOut = new FMD_Struct.FMD_GetWriteCounterParams_Out();

            pFmdOut.hr = FMD_Enum.FMD_STATUS.S_NOSUPPORT;

            Boolean bRetVal = FMD_IOCTL(
                                    FMD_Code.FMD_CODE.GetWriteCounter, 
                                    null, 0,
                                    (int*)&pFmdOut, Marshal.SizeOf(pFmdOut) );

            if (!bRetVal)
            {
                return FMD_Enum.FMD_STATUS.S_NOSUPPORT;
            }
            nVal = pFmdOut.nWriteCounter;

            return pFmdOut.hr;
        }
        
        /// <summary>
        /// Sends one buffer as both the input and the output of the request.
        /// </summary>
        unsafe Boolean FMD_IOCTL(int dwIoControlCode,
                                int* pBuffer,
                                int nBufferSize )
        {
            return WinApi.DeviceIoControl(
                                    m_hDriver, 
                                    dwIoControlCode, 
                                    pBuffer, nBufferSize,
                                    pBuffer, nBufferSize,
                                    0,0);
        }

        /// <summary>
        /// Passes the input and output buffers separately; the counter methods use this form with
        /// no input and the output struct as the out buffer.
        /// </summary>
        unsafe Boolean FMD_IOCTL( int dwIoControlCode,
                                int* pBufferIn, int nBufferInSize,
                                int* pBufferOut, int nBufferOutSize )
        {
            return WinApi.DeviceIoControl(
                                    m_hDriver, 
                                    dwIoControlCode, 
                                    pBufferIn, nBufferInSize,
                                    pBufferOut, nBufferOutSize,
                                    0,0);
        }

        /// <summary>
        /// Closes the handle only when the count drops back to zero, so each successful Init needs
        /// one matching Uninit; being private, Uninit is called only from the finalizer.
        /// </summary>
        void Uninit()
        {
            int nRetVal = Interlocked.Decrement(ref m_bDllLock);

            if (nRetVal == 0)
            {
                WinApi.CloseHandle(m_hDriver);
            }
        }
    }
}
