using System;
using System.Linq;
using System.Runtime.InteropServices;


namespace Calleno.MMICommon
{
    /// <summary>
    /// 
    /// The access authority is lowest for users to use these API.
    /// The lockStatus is used  to judge whether admin changes the value in FRAM. 
    ///  /// 
    /// Please use AP2_ApiMgr.PlatfmSvr.LockStatus 
    /// before calling the APIs execpt   
    /// "GetLcdResolution(), SetLcdResolution(), GetCpuTemperture(),  FramLockStatus(), LedSetStatus(). 
    /// 
    /// If the status is false, Input the passward before executing. 
    /// If the status is true , all of these APIs won't be executed. 
    /// Password : &lt;password&gt;
    /// 
    /// </summary>
    internal class PlatformAPI
    {
        /// <summary>
        /// The static constructor runs before any static member is first used. It creates the
        /// single PlatformAPIPowerLine instance, which opens the driver once for the whole process.
        /// </summary>
        static PlatformAPI()
        {
            m_PlatformAPIPowerLine = new PlatformAPIPowerLine();
        }
        #region Const
        private const int SOK = 0;
        private const uint E_FAIL = 0x80004005;
        private const int MemoryErr = 1;
        private const int ParamErr = 87;
        private const int ERR_READ_BOOTCFG = 0x10000101;
        private const int ERR_WRITE_BOOTCFG = 0x10000102;
        private const int ERR_BOOTCFG_SIGN_VER = 0x10000103;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint ERROR_SUCCESS = 0;

        #endregion Const

        internal static class PAP_CODE
        {
            /// <summary>
            /// The control code is packed in the Windows CTL_CODE layout: device type in bits 16
            /// and up, access in bits 14 to 15, function in bits 2 to 13, and transfer method in
            /// bits 0 to 1. Access and method are both zero here. For example, CODE(2576) = (2576
            /// &lt;&lt; 2) | (50 &lt;&lt; 16) = 0x2840 | 0x320000 = 0x322840.
            /// </summary>
            static int CODE(int Function) { return ((Function << 2) | (50 << 16) | (0 << 14)); }
            #region Const init

            /// <summary>
            /// The function numbers must stay in the 12-bit range 0 to 4095. A larger value shifted
            /// left by 2 would spill into the access and device-type bits and form a different
            /// control code.
            /// </summary>
            public static readonly int PlatformVersion = CODE(2576);
            public static readonly int PlatformApiVersion = CODE(2577);
            public static readonly int GetBaseBoardID = CODE(2578);
            public static readonly int GetExtentionBoardID = CODE(2579);
            public static readonly int SetExtentionBoardID = CODE(2580);
            public static readonly int GetHW_ID = CODE(2581);
            public static readonly int DeviceBaseAddr = CODE(2582);
            public static readonly int GetBootLoaderVer = CODE(2583);
            public static readonly int GetLcdResolution = CODE(2584);
            public static readonly int SetLcdResolution = CODE(2585);
            public static readonly int BackLightOn = CODE(2592);
            public static readonly int BackLightOff = CODE(2593);
            public static readonly int GetCpuTemperture = CODE(2594);
            public static readonly int FPGADownload = CODE(2595);
            public static readonly int FramReadByte = CODE(2596);
            public static readonly int FramWriteByte = CODE(2597);
            public static readonly int FramReadByteArray = CODE(2598);
            public static readonly int FramWriteByteArray = CODE(2599);
            public static readonly int FramReadLong = CODE(2600);
            public static readonly int FramWriteLong = CODE(2601);
            public static readonly int FramReadLongArray = CODE(2602);
            public static readonly int FramWriteLongArray = CODE(2603);
            public static readonly int FramLock = CODE(2604);
            public static readonly int FramUnlock = CODE(2605);
            public static readonly int FramSize = CODE(2606);
            public static readonly int FramLockStatus = CODE(2607);
            public static readonly int LEDSetStatus = CODE(2608);

            public static readonly int RawMemReadLong = CODE(2640);
            public static readonly int RawMemWriteLong = CODE(2641);
            public static readonly int Reboot = CODE(2642);
            public static readonly int ISRCallBack = CODE(2643);
            public static readonly int RawMemReadByte = CODE(2644);
            public static readonly int RawMemWriteByte = CODE(2645);
            public static readonly int RawMemReadWord = CODE(2646);
            public static readonly int RawMemWriteWord = CODE(2647);
            public static readonly int GetCpuClock = CODE(2648);

            public static readonly int IOBitArray = CODE(2672);
            #endregion Const init
        };

		#region Private Variables
        /// <summary>
        /// This holder ties driver setup to object lifetime. The constructor runs PlatformAPIInit,
        /// and the finalizer runs PlatformAPIUninit only if setup succeeded.
        /// </summary>
        private class PlatformAPIPowerLine
        {
            internal bool m_bPlatformAPIInit;

            public PlatformAPIPowerLine()
            {
                m_bPlatformAPIInit = PlatformAPI.PlatformAPIInit();
            }

            /// <summary>
            /// The finalizer runs on the finalizer thread at a time the runtime chooses, often at
            /// process shutdown. No code here may depend on when that happens.
            /// </summary>
            ~PlatformAPIPowerLine()
            {
                if (m_bPlatformAPIInit)
                {
                    PlatformAPI.PlatformAPIUninit();
                    // Clearing the flag keeps PlatformAPIUninit from running twice for this
                    // instance.
                    m_bPlatformAPIInit = false;
                }
            }
        }
        private static PlatformAPIPowerLine m_PlatformAPIPowerLine;
        /// <summary>
        /// This stays 0 until PlatformAPIInit succeeds. Every PAP_IOCTL call passes it as the
        /// device handle.
        /// </summary>
        private static int m_hDriver = 0;
        /// <summary>
        /// This is a usage counter changed only through Interlocked, despite being named like a
        /// flag. A value of 1 marks the first user.
        /// </summary>
        private static int m_bDllLock = 0;
        static bool m_bPlatformAPIReady = false;
        #endregion Private 

        #region Public function

        /// <summary>
        /// Returns false if the holder object does not exist; otherwise it reports whether the
        /// one-time driver open succeeded. No method reopens the driver after a failed first
        /// attempt.
        /// </summary>
        public static bool Init()
        {
            if (m_PlatformAPIPowerLine == null)
            { return false; }

            return m_PlatformAPIPowerLine.m_bPlatformAPIInit;
        }

        /// <summary>    
        /// Get the current version of Platform Device Driver
        /// </summary>
        /// <param name="nVersion">Platform version after PlatformAPI return</param>  
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS PlatformVersion(ref int nVersion)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_PlatformVersionParams _PAP_PlatformVersionParams = new PlatformApiStruct.PAP_PlatformVersionParams();
            // hr starts as S_FAIL, so a driver that completes the call without writing a status
            // still reports failure to the caller.
            _PAP_PlatformVersionParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nVersionOut = 0;
            // The driver writes the version through this pointer into a local on this stack frame.
            // The pointer is valid only until the method returns, and the result is copied out
            // before that.
            _PAP_PlatformVersionParams.lpnVersion = &nVersionOut;

            bool bRet = PAP_IOCTL(PAP_CODE.PlatformVersion,
                                (int*)&_PAP_PlatformVersionParams,
                                Marshal.SizeOf(_PAP_PlatformVersionParams));

            if (!bRet)
            {
                // A failed DeviceIoControl is reported as S_NOSUPPORT. In that case nVersion is
                // left unchanged.
                return _PAP_PlatformVersionParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The driver returns an unsigned value. Casting it to int makes values of 0x80000000
            // and above negative.
            nVersion = (int)(*_PAP_PlatformVersionParams.lpnVersion);
            return _PAP_PlatformVersionParams.hr;
        }
        /// <summary>    
        /// Get the current version of Platform Api Dll
        /// </summary>
        /// <param name="nApiVersion">Platform Api version after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS PlatformApiVersion(ref int nApiVersion)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_PlatformApiVersionParams _PAP_PlatformApiVersionParams = new PlatformApiStruct.PAP_PlatformApiVersionParams();
            _PAP_PlatformApiVersionParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nApiVersionOut = 0;
            _PAP_PlatformApiVersionParams.lpnApiVersion = &nApiVersionOut;

            bool bRet = PAP_IOCTL(PAP_CODE.PlatformApiVersion,
                                (int*)&_PAP_PlatformApiVersionParams,
                                Marshal.SizeOf(_PAP_PlatformApiVersionParams));

            if (!bRet)
            {
                return _PAP_PlatformApiVersionParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            nApiVersion = (int)(*_PAP_PlatformApiVersionParams.lpnApiVersion);

            return _PAP_PlatformApiVersionParams.hr;
        }
        /// <summary>    
        /// Get the current Base Board ID, this ID is endorsed on Main Board
        /// </summary>
        /// <param name="szBuffer">Base Board ID after PlatformAPI return</param>
        /// <param name="nBufferLength">Buffer size to be copyed</param>
        /// <param name="nLengthRead">Real copyed buffer size after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS GetBaseBoardID(ref string szBuffer,
            int nBufferLength,
            ref int nLengthRead)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_GetBaseBoardIDParams _PAP_GetBaseBoardIDParams = new PlatformApiStruct.PAP_GetBaseBoardIDParams();
            _PAP_GetBaseBoardIDParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            // Two bytes are reserved per character because PtrToStringUni reads UTF-16. For
            // example, nBufferLength = 16 gives 32 bytes. The driver is told the character count,
            // not the byte count.
            _PAP_GetBaseBoardIDParams.lpBuffer = Marshal.AllocHGlobal(nBufferLength*2);
            _PAP_GetBaseBoardIDParams.nBufferLength = (uint)nBufferLength;

            uint nLengthReadOut = 0;
            _PAP_GetBaseBoardIDParams.lpnLengthRead = &nLengthReadOut;

            bool bRet = PAP_IOCTL(PAP_CODE.GetBaseBoardID, 
                                (int*)&_PAP_GetBaseBoardIDParams,
                                Marshal.SizeOf(_PAP_GetBaseBoardIDParams));

            // The unmanaged buffer is freed on both the failure path and the success path, so it
            // never outlives this call.
            if (!bRet)
            {
                Marshal.FreeHGlobal(_PAP_GetBaseBoardIDParams.lpBuffer);
                return _PAP_GetBaseBoardIDParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The string is read up to the first null character, not up to nLengthRead. It must be
            // copied out before FreeHGlobal releases the memory.
            szBuffer = Marshal.PtrToStringUni(_PAP_GetBaseBoardIDParams.lpBuffer);
            Marshal.FreeHGlobal(_PAP_GetBaseBoardIDParams.lpBuffer);

            // nLengthRead comes from the driver and may differ from the length of szBuffer.
            nLengthRead = (int)(*_PAP_GetBaseBoardIDParams.lpnLengthRead);

            return _PAP_GetBaseBoardIDParams.hr;
        }
        /// <summary>    
        /// Get the current Extention Board ID, this ID is endorsed on PIO (Extention) Board
        /// </summary>
        /// <param name="szBuffer">Extention Board ID after PlatformAPI return</param>
        /// <param name="nBufferLength">Buffer size to be copyed</param>
        /// <param name="nLengthRead">Real copyed buffer size after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG, If hardware access fail. 
        /// ERR_BOOTCFG_SIGN_VER, The version signature is incorrect
        /// S_FAIL = 0x00000010, Fail Call.
        /// </returns>
        /// 
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS GetExtentionBoardID(ref string szBuffer,
            int nBufferLength,
            ref int nLengthRead)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_GetExtentionBoardIDParams _PAP_GetExtentionBoardIDParams = new PlatformApiStruct.PAP_GetExtentionBoardIDParams();
            _PAP_GetExtentionBoardIDParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            // As with the base board ID, two bytes are reserved per UTF-16 character, and the
            // driver receives the character count.
            _PAP_GetExtentionBoardIDParams.lpBuffer = Marshal.AllocHGlobal(nBufferLength*2);
            _PAP_GetExtentionBoardIDParams.nBufferLength = (uint)nBufferLength;

            uint nLengthReadOut = 0;
            _PAP_GetExtentionBoardIDParams.lpnLengthRead = &nLengthReadOut;

            bool bRet = PAP_IOCTL(PAP_CODE.GetExtentionBoardID,
                                (int*)&_PAP_GetExtentionBoardIDParams,
              Marshal.SizeOf(_PAP_GetExtentionBoardIDParams));

            if (!bRet)
            {
                Marshal.FreeHGlobal(_PAP_GetExtentionBoardIDParams.lpBuffer);
                return _PAP_GetExtentionBoardIDParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The string ends at the first null character and must be copied before the buffer is
            // freed on the next line.
            szBuffer = Marshal.PtrToStringUni(_PAP_GetExtentionBoardIDParams.lpBuffer);
            Marshal.FreeHGlobal(_PAP_GetExtentionBoardIDParams.lpBuffer);
            nLengthRead = (int)(*_PAP_GetExtentionBoardIDParams.lpnLengthRead);

            return _PAP_GetExtentionBoardIDParams.hr;
        }
        /// <summary>    
        /// Set the current Extention Board ID, this ID is endorsed on PIO (Extention) Board
        /// </summary>
        /// <param name="szBuffer">Extention Board ID which you want to write</param>
        /// <param name="nBufferLength">The real ID's length which you want to write</param>
        /// <param name="nLengthWrite">Real written ID's length after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_WRITE_BOOTCFG, If hardware access fail. 
        /// ERR_BOOTCFG_SIGN_VER, The version signature is incorrect
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS SetExtentionBoardID(string szBuffer,
            int nBufferLength,
            ref int nLengthWrite)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_SetExtentionBoardIDParams _PAP_SetExtentionBoardIDParams = new PlatformApiStruct.PAP_SetExtentionBoardIDParams();
            _PAP_SetExtentionBoardIDParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            // StringToBSTR allocates unmanaged memory that must be released with FreeBSTR. The
            // driver receives a pointer to the UTF-16 characters.
            _PAP_SetExtentionBoardIDParams.lpBuffer = Marshal.StringToBSTR(szBuffer);
            // The length is sent separately from the string, so the driver may write fewer
            // characters than szBuffer contains.
            _PAP_SetExtentionBoardIDParams.nIDLength = (uint)nBufferLength;

            uint nLengthWriteOut = 0;
            _PAP_SetExtentionBoardIDParams.lpnLengthWrite = &nLengthWriteOut;

            bool bRet = PAP_IOCTL(PAP_CODE.SetExtentionBoardID,
                                (int*)&_PAP_SetExtentionBoardIDParams,
              Marshal.SizeOf(_PAP_SetExtentionBoardIDParams));

            // The BSTR is freed before bRet is checked, so it is released whether the call
            // succeeded or not.
            Marshal.FreeBSTR(_PAP_SetExtentionBoardIDParams.lpBuffer);

            if (!bRet)
            {
                return _PAP_SetExtentionBoardIDParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // nLengthWrite is updated only when the call completed.
            nLengthWrite = (int)(*_PAP_SetExtentionBoardIDParams.lpnLengthWrite);

            return _PAP_SetExtentionBoardIDParams.hr;
        }
        /// <summary>    
        /// Get the current Hardware Version, this Version is endorsed on Main Board
        /// </summary>
        /// <param name="nHW_ID">Real hardware version symbol after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG, If hardware access fail. 
        /// ERR_BOOTCFG_SIGN_VER, The version signature is incorrect
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS GetHW_ID(ref uint nHW_ID)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_GetHW_IDParams _PAP_GetHW_IDParams = new PlatformApiStruct.PAP_GetHW_IDParams();
            _PAP_GetHW_IDParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nHW_IDOut = 0;
            _PAP_GetHW_IDParams.lpnHW_ID = &nHW_IDOut;

            bool bRet = PAP_IOCTL(PAP_CODE.GetHW_ID,
                                (int*)&_PAP_GetHW_IDParams,
              Marshal.SizeOf(_PAP_GetHW_IDParams));

            if (!bRet)
            {
                return _PAP_GetHW_IDParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // nHW_ID stays unchanged when the call fails.
            nHW_ID = *_PAP_GetHW_IDParams.lpnHW_ID;

            return _PAP_GetHW_IDParams.hr;
        }
        /// <summary>    
        /// Device Base Address Inquire, this function help developing new hardware
        /// </summary>
        /// <param name="nDeviceID">Device type</param>
        /// <param name="nDeviceBaseAddr">Base address from which you want to accesss the hardware after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_DEVNOTPLUG = 0x00000009, Not Plugged (Same as S_NOSUPPORT). 
        /// Other Please see PAPI_STATUS.
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS DeviceBaseAddr(PlatformApiEnum.PAPI_Device nDeviceID, ref uint nDeviceBaseAddr)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_DeviceBaseAddrParams _PAP_DeviceBaseAddrParams = new PlatformApiStruct.PAP_DeviceBaseAddrParams();
            _PAP_DeviceBaseAddrParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // The enum value is sent as an unsigned integer. The driver decides which devices it
            // recognises.
            _PAP_DeviceBaseAddrParams.nDeviceID = (uint)nDeviceID;

            uint nDeviceBaseAddrOut = 0;
            _PAP_DeviceBaseAddrParams.lpDeviceBaseAddr = &nDeviceBaseAddrOut;

            bool bRet = PAP_IOCTL(PAP_CODE.DeviceBaseAddr,
                                (int*)&_PAP_DeviceBaseAddrParams,
              Marshal.SizeOf(_PAP_DeviceBaseAddrParams));

            if (!bRet)
            {
                return _PAP_DeviceBaseAddrParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The address is written back only when the driver call succeeds.
            nDeviceBaseAddr = *_PAP_DeviceBaseAddrParams.lpDeviceBaseAddr;

            return _PAP_DeviceBaseAddrParams.hr;
        }
        /// <summary>    
        /// Get the current version of Bootloader
        /// </summary>
        /// <param name="nVersion">Bootloader version after PlatformAPI return</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS GetBLVersion(ref int nVersion)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_GetBLVerParams _PAP_GetBLVerParams = new PlatformApiStruct.PAP_GetBLVerParams();
            _PAP_GetBLVerParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nBLVersionOut = 0;
            _PAP_GetBLVerParams.lpnBLVersion = &nBLVersionOut;

            bool bRet =  PAP_IOCTL(PAP_CODE.GetBootLoaderVer,
                                (int*)&_PAP_GetBLVerParams,
                                Marshal.SizeOf(_PAP_GetBLVerParams));

            if (!bRet)
            {
                return _PAP_GetBLVerParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The unsigned bootloader version is cast to int, so values with the top bit set turn
            // negative.
            nVersion = (int)(*_PAP_GetBLVerParams.lpnBLVersion);

            return _PAP_GetBLVerParams.hr;
        }
        /// <summary>    
        /// Get the current CPU clock
        /// </summary>
        /// <param name="nCpuClock">Cpu clock after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = Success.
        /// </returns>
        /// 
        public static unsafe PlatformApiEnum.PAPI_STATUS GetCpuClock(ref uint nCpuClock)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_GetCpuClockParams _PAP_GetCpuClockParams = new PlatformApiStruct.PAP_GetCpuClockParams();
            _PAP_GetCpuClockParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nCpuClockOut = 0;
            _PAP_GetCpuClockParams.lpnCpuClock = &nCpuClockOut;

            bool bRet = PAP_IOCTL(PAP_CODE.GetCpuClock,
                                (int*)&_PAP_GetCpuClockParams,
                Marshal.SizeOf(_PAP_GetCpuClockParams));
            if (!bRet)
            {
                return _PAP_GetCpuClockParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The local is read directly. This is the same storage that lpnCpuClock points to.
            nCpuClock = nCpuClockOut;

            return _PAP_GetCpuClockParams.hr;
        }
        /// <summary>    
        /// Get resolution supproted by the current LCD
        /// </summary>
        /// <param name="nWidth">Width after PlatformAPI return</param>
        /// <param name="nHeight">Height after PlatformAPI return</param>
        public static unsafe PlatformApiEnum.PAPI_LcdResResult GetLcdResolution(ref uint nWidth, ref uint nHeight)
        {
            // Unlike most methods here, a driver that is not ready maps to NotSupport rather than
            // S_FAIL, because this method returns the LCD result enum.
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            }
            PlatformApiStruct.TWMQ_GetLcdResolutionParams_Out TWMQ_GetLcdResolutionParams_Out = new PlatformApiStruct.TWMQ_GetLcdResolutionParams_Out();
            TWMQ_GetLcdResolutionParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            // No input buffer is sent. The driver fills only the output struct, which carries hr
            // together with the width and height.
            bool bRet = PAP_IOCTL(PAP_CODE.GetLcdResolution,
                                null, 0,
                                (int*)&TWMQ_GetLcdResolutionParams_Out,
        Marshal.SizeOf(TWMQ_GetLcdResolutionParams_Out));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            }


            // nWidth and nHeight are assigned only on S_OK; for every other status they keep the
            // caller's values.
            switch (TWMQ_GetLcdResolutionParams_Out.hr)
            {
                case PlatformApiEnum.PAPI_STATUS.S_OK:
                    nWidth = TWMQ_GetLcdResolutionParams_Out.nWidth;
                    nHeight = TWMQ_GetLcdResolutionParams_Out.nHeight;
                    return PlatformApiEnum.PAPI_LcdResResult.Success;
                case PlatformApiEnum.PAPI_STATUS.ERR_READ_BOOTCFG:
                case PlatformApiEnum.PAPI_STATUS.ERR_WRITE_BOOTCFG:
                    return PlatformApiEnum.PAPI_LcdResResult.ReadWriteFail;
                // A signature or version error is reported to the caller as NotSupport, not as a
                // read or write failure.
                case PlatformApiEnum.PAPI_STATUS.ERR_BOOTCFG_SIGN_VER:
                    return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            }

            // Any status not listed above also maps to NotSupport.
            return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
        }
        /// <summary>    
        /// Set the resolution which you want to use 
        /// </summary>
        /// <param name="nWidth">Width to be used</param>
        /// <param name="nHeight">Height to be used</param>
        /// <returns>
        /// S_OK  = Success.
        /// ERR_READ_BOOTCFG,ERR_WRITE_BOOTCFG Fail
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_LcdResResult SetLcdResolution(uint nWidth, uint nHeight)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            }

            PlatformApiStruct.TWMQ_SetLcdResolutionParams_In TWMQ_SetLcdResolutionParams_In = new PlatformApiStruct.TWMQ_SetLcdResolutionParams_In();
            PlatformApiStruct.TWMQ_SetLcdResolutionParams_Out TWMQ_SetLcdResolutionParams_Out = new PlatformApiStruct.TWMQ_SetLcdResolutionParams_Out();
            TWMQ_SetLcdResolutionParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            TWMQ_SetLcdResolutionParams_In.nWidth = nWidth;
            TWMQ_SetLcdResolutionParams_In.nHeight = nHeight;

            // The request and reply use separate structs. The reply carries only hr.
            bool bRet = PAP_IOCTL(PAP_CODE.SetLcdResolution, (int*)&TWMQ_SetLcdResolutionParams_In, Marshal.SizeOf(TWMQ_SetLcdResolutionParams_In),
                    (int*)&TWMQ_SetLcdResolutionParams_Out, Marshal.SizeOf(TWMQ_SetLcdResolutionParams_Out));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            }

            // The driver's status codes are mapped to the LCD result in the same way as in
            // GetLcdResolution.
            switch (TWMQ_SetLcdResolutionParams_Out.hr)
            {
                case PlatformApiEnum.PAPI_STATUS.S_OK:
                    return PlatformApiEnum.PAPI_LcdResResult.Success;
                case PlatformApiEnum.PAPI_STATUS.ERR_READ_BOOTCFG:
                case PlatformApiEnum.PAPI_STATUS.ERR_WRITE_BOOTCFG:
                    return PlatformApiEnum.PAPI_LcdResResult.ReadWriteFail;
                case PlatformApiEnum.PAPI_STATUS.ERR_BOOTCFG_SIGN_VER:
                    return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            }

            return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
        }
        /// <summary>    
        /// Open LCD back light
        /// </summary>
        /// <returns>
        /// S_OK  = Success.
        /// S_FAIL 
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS BackLightOn()
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_BackLightOnParams _PAP_BackLightOnParams = new PlatformApiStruct.PAP_BackLightOnParams();
            _PAP_BackLightOnParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            bool bRet = PAP_IOCTL(PAP_CODE.BackLightOn,
                                (int*)&_PAP_BackLightOnParams,
                  Marshal.SizeOf(_PAP_BackLightOnParams));

            // A failed driver call returns S_NOSUPPORT directly. The struct's hr is not changed on
            // this path.
            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_BackLightOnParams.hr;
        }
        /// <summary>    
        /// Close LCD back light
        /// </summary>
        /// <returns>S_OK,Fail or No Support</returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS BackLightOff()
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_BackLightOffParams _PAP_BackLightOffParams = new PlatformApiStruct.PAP_BackLightOffParams();
            _PAP_BackLightOffParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            bool bRet = PAP_IOCTL(PAP_CODE.BackLightOff,
                                (int*)&_PAP_BackLightOffParams,
                                Marshal.SizeOf(_PAP_BackLightOffParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_BackLightOffParams.hr;
        }
        /// <summary>    
        /// Get the current CPU temperature
        /// </summary>
        /// <param name="nCpuTemperture">Cpu temperature after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_FAIL
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS GetCpuTemperture(ref int nCpuTemperture)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_GetCpuTempertureParams _PAP_GetCpuTempertureParams = new PlatformApiStruct.PAP_GetCpuTempertureParams();
            _PAP_GetCpuTempertureParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nCpuTempertureOut = 0;
            _PAP_GetCpuTempertureParams.lpnCpuTemperture = &nCpuTempertureOut;

            bool bRet = PAP_IOCTL(PAP_CODE.GetCpuTemperture,
                                (int*)&_PAP_GetCpuTempertureParams,
                                Marshal.SizeOf(_PAP_GetCpuTempertureParams));

            if (!bRet)
            {
                return _PAP_GetCpuTempertureParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The temperature is cast from unsigned to int, so raw values of 0x80000000 and above
            // become negative.
            nCpuTemperture = (int)(*_PAP_GetCpuTempertureParams.lpnCpuTemperture);

            return _PAP_GetCpuTempertureParams.hr;
        }
        /// <summary>    
        /// Download FPGA; this function only excute in Hardware Test
        /// </summary>
        /// <param name="szBuffer">FPGA Data</param>
        /// <param name="nBufferLength">FPGA Data's length</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_TIMEOUT = 0x00000006, Timeout. 
        /// S_DMAERR = 0x0000000b, DMA Error.
        /// S_FPGABUS = 0x0000000d, FPGA Bus Error.
        /// S_FAIL = 0x00000010, Fail Call.
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FPGADownload(string szBuffer, int nBufferLength)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FPGADownloadParams _PAP_FPGADownloadParams = new PlatformApiStruct.PAP_FPGADownloadParams();
            _PAP_FPGADownloadParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            // The FPGA data is marshalled as a UTF-16 BSTR. nBufferLength is sent as given and is
            // not derived from the string.
            _PAP_FPGADownloadParams.lpBuffer = Marshal.StringToBSTR(szBuffer);
            _PAP_FPGADownloadParams.nBufferLength = (uint)nBufferLength;

            bool bRet = PAP_IOCTL(PAP_CODE.FPGADownload,
                                (int*)&_PAP_FPGADownloadParams,
                                Marshal.SizeOf(_PAP_FPGADownloadParams));

            // The BSTR is released on every path after the call.
            Marshal.FreeBSTR(_PAP_FPGADownloadParams.lpBuffer);

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_FPGADownloadParams.hr;
        }
        /// <summary>    
        /// Read a Byte coordinated with FPGA from FRAM(Ferromagnestic Random Access Memory) 
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy from</param>
        /// <param name="nVal">Data after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramReadByte(int nAddr, 
			ref byte nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramReadByteParams _PAP_FramReadByteParams = new PlatformApiStruct.PAP_FramReadByteParams();
            _PAP_FramReadByteParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // The signed address is reinterpreted as unsigned. For example, -1 becomes 0xFFFFFFFF,
            // and the driver decides whether that address is valid.
            _PAP_FramReadByteParams.nAddr = (uint)nAddr;

            byte nValOut = 0;
            // The byte is read into a stack local through this pointer. nVal is updated only when
            // the call completes.
            _PAP_FramReadByteParams.lpnVal = &nValOut;

            bool bRet = PAP_IOCTL(PAP_CODE.FramReadByte,
                                (int*)&_PAP_FramReadByteParams,
              Marshal.SizeOf(_PAP_FramReadByteParams));

            if (!bRet)
            {
                return _PAP_FramReadByteParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            nVal = *_PAP_FramReadByteParams.lpnVal;

            return _PAP_FramReadByteParams.hr;
        }
        /// <summary>    
        /// Write a Byte cooridinated with FPGA to FRAM(Ferromagnestic Random Access Memory)
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy to</param>
        /// <param name="nVal">Data to be copyed</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramWriteByte(int nAddr, 
			byte nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteByteParams _PAP_FramWriteByteParams = new PlatformApiStruct.PAP_FramWriteByteParams();
            _PAP_FramWriteByteParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // A negative address is reinterpreted as a large unsigned address, as in the read
            // methods.
            _PAP_FramWriteByteParams.nAddr = (uint)nAddr;
            _PAP_FramWriteByteParams.nVal = nVal;

            bool bRet = PAP_IOCTL(PAP_CODE.FramWriteByte,
                                (int*)&_PAP_FramWriteByteParams,
                                Marshal.SizeOf(_PAP_FramWriteByteParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_FramWriteByteParams.hr;
        }
        /// <summary>    
        /// Read some Bytes cooridinated with FPGA from FRAM(Ferromagnestic Random Access Memory) 
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy from</param>
        /// <param name="nSize">All Bytes'length which will be used to copy</param>
        /// <param name="Buffer">Data after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramReadByteArray(int nAddr,
									int nSize, 
									ref byte[] Buffer)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramReadByteArrayParams _PAP_FramReadByteArrayParams = new PlatformApiStruct.PAP_FramReadByteArrayParams();
            _PAP_FramReadByteArrayParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_FramReadByteArrayParams.nAddr = (uint)nAddr;
            // nSize is passed as given and is not compared with Buffer.Length. The caller must
            // make sure the array holds at least nSize bytes.
            _PAP_FramReadByteArrayParams.nSize = (uint)nSize;

            // Taking &Buffer[0] throws NullReferenceException for a null array and
            // IndexOutOfRangeException for an empty one. The array is pinned only inside this
            // block, so the driver call must stay within it.
            fixed (byte* pBuffer = &Buffer[0])
            {
                _PAP_FramReadByteArrayParams.lpBuffer = pBuffer;

                 bool bRet = PAP_IOCTL(PAP_CODE.FramReadByteArray,
                                     (int*)&_PAP_FramReadByteArrayParams,
                  Marshal.SizeOf(_PAP_FramReadByteArrayParams));

                 if (!bRet)
                 {
                     return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
                 }

                return _PAP_FramReadByteArrayParams.hr;
            }
        }
        /// <summary>    
        /// Write some Bytes cooridinated with FPGA to FRAM(Ferromagnestic Random Access Memory)
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy to</param>
        /// <param name="nSize">All Btyes'length which will be used to copy</param>
        /// <param name="Buffer">Data to be copyed</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramWriteByteArray(int nAddr,
			int nSize,
			ref byte[] Buffer)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteByteArrayParams _PAP_FramWriteByteArrayParams = new PlatformApiStruct.PAP_FramWriteByteArrayParams();
            _PAP_FramWriteByteArrayParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_FramWriteByteArrayParams.nAddr = (uint)nAddr;
            // As in the read method, nSize is not checked against Buffer.Length. The caller must
            // ensure the array covers that many bytes.
            _PAP_FramWriteByteArrayParams.nSize = (uint)nSize;

            // The array is pinned for the duration of the driver call only. A null or empty Buffer
            // throws before the call is made.
            fixed (byte* pBuffer = &Buffer[0])
            {
                _PAP_FramWriteByteArrayParams.lpBuffer = pBuffer;

                bool bRet = PAP_IOCTL(PAP_CODE.FramWriteByteArray,
                                    (int*)&_PAP_FramWriteByteArrayParams,
                  Marshal.SizeOf(_PAP_FramWriteByteArrayParams));

                if (!bRet)
                {
                    return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
                }

                return _PAP_FramWriteByteArrayParams.hr;
            }
        }
        /// <summary>    
        /// Read a Long cooridinated with FPGA from FRAM(Ferromagnestic Random Access Memory) 
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy from</param>
        /// <param name="nVal">Data after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramReadLong(int nAddr, 
			ref int nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramReadLongParams _PAP_FramReadLongParams = new PlatformApiStruct.PAP_FramReadLongParams();
            _PAP_FramReadLongParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_FramReadLongParams.nAddr = (uint)nAddr;

            uint nValOut = 0;
            _PAP_FramReadLongParams.lpnVal = &nValOut;

            bool bRet = PAP_IOCTL(PAP_CODE.FramReadLong, (int*)&_PAP_FramReadLongParams, Marshal.SizeOf(_PAP_FramReadLongParams));

            if (!bRet)
            {
                return _PAP_FramReadLongParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // The unsigned value read from memory is cast to int, which keeps the bit pattern.
            nVal = (int)(*_PAP_FramReadLongParams.lpnVal);

            return _PAP_FramReadLongParams.hr;
        }
        /// <summary>    
        /// Write a Long cooridinated with FPGA to FRAM(Ferromagnestic Random Access Memory)
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy to</param>
        /// <param name="nVal">Data to be copyed</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramWriteLong(int nAddr,
			int nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteLongParams _PAP_FramWriteLongParams = new PlatformApiStruct.PAP_FramWriteLongParams();
            _PAP_FramWriteLongParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_FramWriteLongParams.nAddr = (uint)nAddr;
            // Only the bit pattern is carried over, so -1 is stored as 0xFFFFFFFF.
            _PAP_FramWriteLongParams.nVal = (uint)nVal;

            bool bRet = PAP_IOCTL(PAP_CODE.FramWriteLong,
                                (int*)&_PAP_FramWriteLongParams,
                Marshal.SizeOf(_PAP_FramWriteLongParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_FramWriteLongParams.hr;
        }
        /// <summary>    
        /// Read some Longs cooridinated with FPGA from FRAM(Ferromagnestic Random Access Memory) 
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy from</param>
        /// <param name="nSize">All Longs'length which will be used to copy</param>
        /// <param name="Buffer">Data after PlatformAPI return</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramReadLongArray(int nAddr,
									int nSize,
									ref int[] Buffer)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramReadLongArrayParams _PAP_FramReadLongArrayParams = new PlatformApiStruct.PAP_FramReadLongArrayParams();
            _PAP_FramReadLongArrayParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_FramReadLongArrayParams.nAddr = (uint)nAddr;
            // nSize counts 32-bit values, not bytes, according to the parameter description.
            // Buffer must hold at least that many ints.
            _PAP_FramReadLongArrayParams.nSize = (uint)nSize;

            fixed (int* pBuffer = &Buffer[0])
            {
                // The pinned int array is handed over as uint*. The two types share the same
                // 4-byte layout, so the driver writes directly into Buffer.
                _PAP_FramReadLongArrayParams.lpBuffer = (uint*)pBuffer;

                 bool bRet = PAP_IOCTL(PAP_CODE.FramReadLongArray,
                                     (int*)&_PAP_FramReadLongArrayParams,
                  Marshal.SizeOf(_PAP_FramReadLongArrayParams));

                 if (!bRet)
                 {
                     return _PAP_FramReadLongArrayParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
                 }

                return _PAP_FramReadLongArrayParams.hr;
            }
        }
        /// <summary>    
        /// Write some Longs cooridinated with FPGA to FRAM(Ferromagnestic Random Access Memory)
        /// </summary>
        /// <param name="nAddr">The address which PlatformAPI will copy to</param>
        /// <param name="nSize">All Longs'length which will be used to copy</param>
        /// <param name="Buffer">Data to be copyed</param>
        /// <returns>
        /// S_OK  = 0x00000000, Success.
        /// S_NOSUPPORT = 0x00000005, No Support. 
        /// ERR_READ_BOOTCFG， ERR_WRITE_BOOTCFG,ERR_BOOTCFG_SIGN_VER
        /// otherwise No Support
        /// </returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramWriteLongArray(int nAddr,
			int nSize,
			ref int[] Buffer)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramWriteLongArrayParams _PAP_FramWriteLongArrayParams = new PlatformApiStruct.PAP_FramWriteLongArrayParams();
            _PAP_FramWriteLongArrayParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_FramWriteLongArrayParams.nAddr = (uint)nAddr;
            // nSize counts 32-bit values. The array is pinned and passed as uint* in the same way
            // as in FramReadLongArray.
            _PAP_FramWriteLongArrayParams.nSize = (uint)nSize;

            fixed (int* pBuffer = &Buffer[0])
            {
                _PAP_FramWriteLongArrayParams.lpBuffer = (uint*)pBuffer;

                bool bRet = PAP_IOCTL(PAP_CODE.FramWriteLongArray,
                                    (int*)&_PAP_FramWriteLongArrayParams,
                  Marshal.SizeOf(_PAP_FramWriteLongArrayParams));

                if (!bRet)
                {
                    return _PAP_FramWriteLongArrayParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
                }

                return _PAP_FramWriteLongArrayParams.hr;
            }
        }
        /// <summary>
        /// This sends the lock request without parameters. The result depends only on hr written by
        /// the driver.
        /// </summary>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramLock()
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramLockParams _PAP_FramLockParams = new PlatformApiStruct.PAP_FramLockParams();
            _PAP_FramLockParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            bool bRet = PAP_IOCTL(PAP_CODE.FramLock,
                                (int*)&_PAP_FramLockParams,
        Marshal.SizeOf(_PAP_FramLockParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_FramLockParams.hr;
        }
        public static unsafe PlatformApiEnum.PAPI_STATUS FramUnlock()
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramUnlockParams _PAP_FramUnlockParams = new PlatformApiStruct.PAP_FramUnlockParams();
            _PAP_FramUnlockParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

             bool bRet = PAP_IOCTL(PAP_CODE.FramUnlock,
                                 (int*)&_PAP_FramUnlockParams,
        Marshal.SizeOf(_PAP_FramUnlockParams));

             if (!bRet)
             {
                 return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
             }

            return _PAP_FramUnlockParams.hr;
        }
        /// <summary>
        /// The size is reported as an unsigned value and cast to int on return.
        /// </summary>
        public static unsafe PlatformApiEnum.PAPI_STATUS FramSize(ref int nSize)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramSizeParams _PAP_FramSizeParams = new PlatformApiStruct.PAP_FramSizeParams();
            _PAP_FramSizeParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint nSizeOut = 0;
            _PAP_FramSizeParams.lpnSize = &nSizeOut;

            bool bRet = PAP_IOCTL(PAP_CODE.FramSize,
                                (int*)&_PAP_FramSizeParams,
              Marshal.SizeOf(_PAP_FramSizeParams));

            if (!bRet)
            {
                return _PAP_FramSizeParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            nSize = (int)(*_PAP_FramSizeParams.lpnSize);

            return _PAP_FramSizeParams.hr;

        }
        public static unsafe PlatformApiEnum.PAPI_STATUS FramLockStatus(ref bool bLockStatus)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_FramLockStatusParams _PAP_FramLockStatusParams = new PlatformApiStruct.PAP_FramLockStatusParams();
            _PAP_FramLockStatusParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint bLockStatusOut = 0;
            _PAP_FramLockStatusParams.lpbLockStatus = &bLockStatusOut;

            bool bRet = PAP_IOCTL(PAP_CODE.FramLockStatus,
                                (int*)&_PAP_FramLockStatusParams,
              Marshal.SizeOf(_PAP_FramLockStatusParams));

            if (!bRet)
            {
                return _PAP_FramLockStatusParams.hr = PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // Any nonzero value from the driver counts as locked.
            bLockStatus = (*_PAP_FramLockStatusParams.lpbLockStatus == 0) ? false : true;

            return _PAP_FramLockStatusParams.hr;
        }
        /// <summary>    
        /// Set the status of an LED on the Main Board
        /// </summary>
        /// <returns>S_OK,Fail or No Support</returns>
        public static unsafe PlatformApiEnum.PAPI_STATUS LEDSetStatus(int nNo, int nMode)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_LEDSetStatusParams _PAP_LEDSetStatusParams = new PlatformApiStruct.PAP_LEDSetStatusParams();
            _PAP_LEDSetStatusParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // The LED number and mode are passed through unchanged. The driver decides which
            // values are valid.
            _PAP_LEDSetStatusParams.nID = nNo;
            _PAP_LEDSetStatusParams.nMode = nMode;

            bool bRet = PAP_IOCTL(PAP_CODE.LEDSetStatus, (int*)&_PAP_LEDSetStatusParams, Marshal.SizeOf(_PAP_LEDSetStatusParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_LEDSetStatusParams.hr;
        }
        /// <summary>    
        /// Raw Memory Read Byte in Win32 Kernel Mode
        /// </summary>
        /// <param name="nAddr">Data in the address which PlatformAPI will read from</param>
        /// <param name="nVal">Data after PlatformAPI return</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS RawMemReadByte(uint nAddr, 
			ref byte nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RawMemReadByteParams_In _PAP_RawMemReadByteParams_In = new PlatformApiStruct.PAP_RawMemReadByteParams_In();
            PlatformApiStruct.PAP_RawMemReadByteParams_Out _PAP_RawMemReadByteParams_Out = new PlatformApiStruct.PAP_RawMemReadByteParams_Out();
            _PAP_RawMemReadByteParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // The address goes in the input struct. The output struct holds hr and a pointer to
            // the stack local that receives the byte.
            _PAP_RawMemReadByteParams_In.nAddr = nAddr;

            byte nValOut = 0;
            _PAP_RawMemReadByteParams_Out.lpnVal = &nValOut;

            bool bRet = PAP_IOCTL(PAP_CODE.RawMemReadByte,
                                (int*)&_PAP_RawMemReadByteParams_In,
                                Marshal.SizeOf(_PAP_RawMemReadByteParams_In),
                                (int*)&_PAP_RawMemReadByteParams_Out,
                                Marshal.SizeOf(_PAP_RawMemReadByteParams_Out));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            // nVal is updated only when DeviceIoControl succeeded.
            nVal = *_PAP_RawMemReadByteParams_Out.lpnVal;

            return _PAP_RawMemReadByteParams_Out.hr;
        }
        /// <summary>    
        /// Raw Memory Write Byte in Win32 Kernel Mode
        /// </summary>
        /// <param name="nAddr">Data in the address which PlatformAPI will write to</param>
        /// <param name="nVal">Data to be written</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS RawMemWriteByte(uint nAddr,
			byte nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RawMemWriteByteParams_In _PAP_RawMemWriteByteParams_In = new PlatformApiStruct.PAP_RawMemWriteByteParams_In();
            PlatformApiStruct.PAP_RawMemWriteByteParams_Out _PAP_RawMemWriteByteParams_Out = new PlatformApiStruct.PAP_RawMemWriteByteParams_Out();
            _PAP_RawMemWriteByteParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_RawMemWriteByteParams_In.nAddr = nAddr;
            // The write request is sent in the input struct, and only hr comes back in the output
            // struct.
            _PAP_RawMemWriteByteParams_In.nVal = nVal;

            bool bRet = PAP_IOCTL(PAP_CODE.RawMemWriteByte,
                                (int*)&_PAP_RawMemWriteByteParams_In,
                                Marshal.SizeOf(_PAP_RawMemWriteByteParams_In),
                                (int*)&_PAP_RawMemWriteByteParams_Out,
                                Marshal.SizeOf(_PAP_RawMemWriteByteParams_Out));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_RawMemWriteByteParams_Out.hr;
        }
        /// <summary>    
        /// Raw Memory Read Word in Win32 Kernel Mode
        /// </summary>
        /// <param name="nAddr">Data in the address which PlatformAPI will read from</param>
        /// <param name="nVal">Data after PlatformAPI return</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS RawMemReadWord(uint nAddr, 
			ref ushort nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RawMemReadWordParams_In _PAP_RawMemReadWordParams_In = new PlatformApiStruct.PAP_RawMemReadWordParams_In();
            PlatformApiStruct.PAP_RawMemReadWordParams_Out _PAP_RawMemReadWordParams_Out = new PlatformApiStruct.PAP_RawMemReadWordParams_Out();
            _PAP_RawMemReadWordParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_RawMemReadWordParams_In.nAddr = nAddr;

            // A 16-bit local receives the word. The pointer to it is valid only for the duration
            // of this call.
            ushort nValOut = 0;
            _PAP_RawMemReadWordParams_Out.lpnVal = &nValOut;

            bool bRet = PAP_IOCTL(PAP_CODE.RawMemReadWord,
                                (int*)&_PAP_RawMemReadWordParams_In,
                                Marshal.SizeOf(_PAP_RawMemReadWordParams_In),
                                (int*)&_PAP_RawMemReadWordParams_Out,
                                Marshal.SizeOf(_PAP_RawMemReadWordParams_Out));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            nVal = *_PAP_RawMemReadWordParams_Out.lpnVal;

            return _PAP_RawMemReadWordParams_Out.hr;
        }
        /// <summary>    
        /// Raw Memory Write Word in Win32 Kernel Mode
        /// </summary>
        /// <param name="nAddr">Data in the address which PlatformAPI will write to</param>
        /// <param name="nVal">Data to be written</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS RawMemWriteWord(uint nAddr,
			ushort nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RawMemWriteWordParams_In _PAP_RawMemWriteWordParams_In = new PlatformApiStruct.PAP_RawMemWriteWordParams_In();
            PlatformApiStruct.PAP_RawMemWriteWordParams_Out _PAP_RawMemWriteWordParams_Out = new PlatformApiStruct.PAP_RawMemWriteWordParams_Out();
            _PAP_RawMemWriteWordParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // The address and the 16-bit value are sent together in the input struct.
            _PAP_RawMemWriteWordParams_In.nAddr = nAddr;
            _PAP_RawMemWriteWordParams_In.nVal = nVal;

            bool bRet = PAP_IOCTL(PAP_CODE.RawMemWriteWord,
                                (int*)&_PAP_RawMemWriteWordParams_In,
                                Marshal.SizeOf(_PAP_RawMemWriteWordParams_In),
                                (int*)&_PAP_RawMemWriteWordParams_Out,
                                Marshal.SizeOf(_PAP_RawMemWriteWordParams_Out));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_RawMemWriteWordParams_Out.hr;
        }
        /// <summary>    
        /// Raw Memory Read Long in Win32 Kernel Mode
        /// </summary>
        /// <param name="nAddr">Data in the address which PlatformAPI will read from</param>
        /// <param name="nVal">Data after PlatformAPI return</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS RawMemReadLong(uint nAddr,
			ref uint nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RawMemReadLongParams _PAP_RawMemReadLongParams = new PlatformApiStruct.PAP_RawMemReadLongParams();
            _PAP_RawMemReadLongParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            // Unlike the byte and word variants, the long read uses a single struct for both
            // request and reply.
            _PAP_RawMemReadLongParams.nAddr = nAddr;

            uint nValOut = 0;
            _PAP_RawMemReadLongParams.lpnVal = &nValOut;

            bool bRet = PAP_IOCTL(PAP_CODE.RawMemReadLong,
                                (int*)&_PAP_RawMemReadLongParams,
              Marshal.SizeOf(_PAP_RawMemReadLongParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            nVal = *_PAP_RawMemReadLongParams.lpnVal;

            return _PAP_RawMemReadLongParams.hr;
        }
        /// <summary>    
        /// Raw Memory Write Long in Win32 Kernel Mode
        /// </summary>
        /// <param name="nAddr">Data in the address which PlatformAPI will write to</param>
        /// <param name="nVal">Data to be written</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS RawMemWriteLong(uint nAddr, 
			uint nVal)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RawMemWriteLongParams _PAP_RawMemWriteLongParams = new PlatformApiStruct.PAP_RawMemWriteLongParams();
            _PAP_RawMemWriteLongParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;
            _PAP_RawMemWriteLongParams.nAddr = nAddr;
            // The address and value travel in one struct, which the driver also uses to return hr.
            _PAP_RawMemWriteLongParams.nVal = nVal;

            bool bRet = PAP_IOCTL(PAP_CODE.RawMemWriteLong, (int*)&_PAP_RawMemWriteLongParams, Marshal.SizeOf(_PAP_RawMemWriteLongParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_RawMemWriteLongParams.hr;
        }
        /// <summary>    
        /// Software Ready for Reboot to replace Bootloader
        /// </summary>
        public static unsafe PlatformApiEnum.PAPI_STATUS Reboot()
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_RebootParams _PAP_RebootParams = new PlatformApiStruct.PAP_RebootParams();
            _PAP_RebootParams.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            // A successful return carries only the hr the driver wrote into the struct.
            bool bRet = PAP_IOCTL(PAP_CODE.Reboot,
                                (int*)&_PAP_RebootParams,
        Marshal.SizeOf(_PAP_RebootParams));

            if (!bRet)
            {
                return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
            }

            return _PAP_RebootParams.hr;
        }
        /// <summary>  
        /// Control I/O in Windows Win32 Kernel Mode
        /// </summary>
        /// <param name="Ibit">Input bits after PlatformAPI return</param>
        /// <param name="Obit">Output bits to be written</param>
        public static unsafe PlatformApiEnum.PAPI_STATUS IOBitArray(ref byte[] Ibit, byte[] Obit)
        {
            if (!m_bPlatformAPIReady)
            {
                return PlatformApiEnum.PAPI_STATUS.S_FAIL;
            }

            PlatformApiStruct.PAP_IOBitArrayParams_In _PAP_IOBitArrayParams_In = new PlatformApiStruct.PAP_IOBitArrayParams_In();
            PlatformApiStruct.PAP_IOBitArrayParams_Out _PAP_IOBitArrayParams_Out = new PlatformApiStruct.PAP_IOBitArrayParams_Out();

            // The device exchanges exactly 36 I/O bits. Bits 0 to 31 are packed into the first
            // 32-bit word and bits 32 to 35 into the low four bits of the second word. Obit and
            // Ibit must therefore each hold at least 36 entries, or the loops below throw
            // IndexOutOfRangeException.
            int nIndex = 36;
            int nShifting = 32;

            _PAP_IOBitArrayParams_Out.hr = PlatformApiEnum.PAPI_STATUS.S_FAIL;

            uint uiFlag = 0;

            // Any nonzero byte in Obit counts as a set bit. For example, Obit[0] = 1 and Obit[5] =
            // 0x80 give nObitArray1 = 0x00000021.
            for (int i = 0; i < nShifting; i++)
            {
                if (Obit[i] > 0) uiFlag |= 0x01U << i;
            }

            _PAP_IOBitArrayParams_In.nObitArray1 = uiFlag;
            uiFlag = 0;

            // The remaining four bits are shifted down by 32 so they land at positions 0 to 3. For
            // example, Obit[33] = 1 and Obit[35] = 1 give nObitArray2 = 0x0000000A.
            for (int i = nShifting; i < nIndex; i++)
            {
                if (Obit[i] > 0) uiFlag |= 0x01U << (i - nShifting);
            }
            _PAP_IOBitArrayParams_In.nObitArray2 = uiFlag;

            bool bRet = PAP_IOCTL(PAP_CODE.IOBitArray, (int*)&_PAP_IOBitArrayParams_In, Marshal.SizeOf(_PAP_IOBitArrayParams_In), (int*)&_PAP_IOBitArrayParams_Out, Marshal.SizeOf(_PAP_IOBitArrayParams_Out));


            // Ibit is filled from the output struct whatever bRet says. When the driver writes
            // nothing, the struct keeps the zero values it was created with, so every entry
            // becomes 0x00.
            uint nBitMask;

            for (int i = 0; i < nShifting; i++)
            {
                nBitMask = _PAP_IOBitArrayParams_Out.nIbitArray1 & (uint)(0x01 << i);
                // Each input bit expands to a whole byte: 0xFF when set and 0x00 when clear, never
                // 1. For example, nIbitArray1 = 0x00000004 sets only Ibit[2] to 0xFF.
                Ibit[i] = (byte)((nBitMask > 0) ? 0xFF : 0x00);
            }
            for (int i = nShifting; i < nIndex; i++)
            {
                // This mirrors the packing above. Bit 0 of nIbitArray2 goes to Ibit[32], and bit 3
                // goes to Ibit[35].
                nBitMask = _PAP_IOBitArrayParams_Out.nIbitArray2 & (uint)(0x01 << (i - nShifting));
                Ibit[i] = (byte)((nBitMask > 0) ? 0xFF : 0x00);
            }

            return _PAP_IOBitArrayParams_Out.hr;
        }
        #endregion Public function

        #region Private function
        //AP2+ Platform Error Code
        private static bool FAILED(int hr)
        {
            switch (hr)
            {
                case SOK:
                    return false;
                case MemoryErr:
                    return true;
                case ParamErr:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The same struct serves as both input and output buffer. The driver reads the request
        /// from it and writes hr and any results back into it, so one size covers both directions.
        /// </summary>
        private static unsafe bool PAP_IOCTL(int dwIoControlCode, int* pBuffer, int nBufferSize)
        {
            return WinApi.DeviceIoControl(m_hDriver, dwIoControlCode, pBuffer, nBufferSize, pBuffer, nBufferSize, 0, 0);
        }

        /// <summary>
        /// Use this overload when request and reply have different layouts. Each buffer must be at
        /// least as large as the size passed with it.
        /// </summary>
        private static unsafe bool PAP_IOCTL(int dwIoControlCode, int* pBufferIn, int nBufferInSize, int* pBufferOut, int nBufferOutSize)
        {
            return WinApi.DeviceIoControl(m_hDriver, dwIoControlCode, pBufferIn, nBufferInSize, pBufferOut, nBufferOutSize, 0, 0);
        }

        /// <summary>
        /// Only the first caller, the one that moves the counter from 0 to 1, opens the driver.
        /// Later callers just report whether the handle is already open.
        /// </summary>
        private static bool PlatformAPIInit()
        {
            // The counter is increased atomically, so two threads entering at the same time cannot
            // both see a count of 1.
            int count = System.Threading.Interlocked.Increment(ref m_bDllLock);
            if (count == 1)
            {
                if (!m_bPlatformAPIReady)
                {
                    // The driver is opened for both read and write access with share mode 0 and
                    // OPEN_EXISTING. The open fails rather than creating anything if "PAP1:" does
                    // not exist.
                    m_hDriver = WinApi.CreateFile("PAP1:",
                            GENERIC_READ | GENERIC_WRITE,
                            0,
                            0,
                            OPEN_EXISTING,
                            0,
                            0);

                    // The outcome is judged only by the last Win32 error code. The returned handle
                    // value is not checked.
                    int error = Marshal.GetLastWin32Error();

                    if ((uint)error != ERROR_SUCCESS)
                    {
                        // On failure the counter is rolled back to its previous value. This lets a
                        // later call become the first caller again and retry the open.
                        System.Threading.Interlocked.Decrement(ref m_bDllLock);
                        return false;
                    }

                    // This flag gates every public method below. While it is false, each of them
                    // returns its failure or NotSupport value without touching the driver.
                    m_bPlatformAPIReady = true;
                }
            }
            // A caller that is not the first one receives the ready flag as it is. That flag can
            // still be false if the first open failed.
            return m_bPlatformAPIReady;
        }

        /// <summary>
        /// Only the usage counter is decreased here. m_hDriver and m_bPlatformAPIReady keep their
        /// values.
        /// </summary>
        private static void PlatformAPIUninit()
        {
            int count = System.Threading.Interlocked.Decrement(ref m_bDllLock);
        }

		#endregion
    }


}
