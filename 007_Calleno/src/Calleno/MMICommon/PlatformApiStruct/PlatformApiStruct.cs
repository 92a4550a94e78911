using System;
using Enum = Calleno.MMICommon.PlatformApiEnum;
using Int = System.Int32;
using Str = System.String;
using UInt = System.UInt32;

namespace Calleno.MMICommon.PlatformApiStruct
{
    #region Backlight

    /// <summary>
    /// 參數對應 PAPI_BackLightOnParams : 當背光開啟時，PAPI_HRESULT_SUCCESS設為1，失敗時皆為0
    /// </summary>
    public struct PAP_BackLightOnParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    /// <summary>
    /// 參數對應 PAPI_BackLightOffParams
    /// </summary>
    /// <remarks>參數對應 PAPI_BackLightOffParams : 當背光關閉時，PAPI_HRESULT_SUCCESS設為1，失敗時皆為0</remarks>
    public struct PAP_BackLightOffParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }
    #endregion

    /// <summary>
    /// 參數對應 PAPI_DeviceBaseAddrParams
    /// </summary>
    public struct PAP_DeviceBaseAddrParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 設定帶入之ID值
        /// </summary>
        public UInt nDeviceID;
        /// <summary>
        /// 取得裝置之Base Address (記憶體位置,不是MMI讀到的位置!)
        /// </summary>
        public unsafe UInt* lpDeviceBaseAddr;
    }

    /// <summary>
    /// 參數對應 PAPI_FPGADownloadParams
    /// </summary>
    public struct PAP_FPGADownloadParams
    {
        /// <summary>
        /// 一般狀況，設為0
        /// </summary>
        public Enum.PAPI_STATUS hr; //AP需初始為0
        /// <summary>
        /// 透過Reset strcut取得實體記憶體並指向該記憶體，並將FPGA UART Binary Code複製進該記憶體
        /// </summary>
        public IntPtr lpBuffer;
        /// <summary>
        /// FPGA code的實際長度
        /// </summary>
        public UInt nBufferLength;
    }

    #region FRAM

    /// <summary>
    /// 參數對應 PAPI_FramLockParams
    /// </summary>
    public struct PAP_FramLockParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    /// <summary>
    /// 參數對應 PAPI_FramLockParams
    /// </summary>
    public struct PAP_FramLockStatusParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// FRam Driver Lock Status Variable <br />
        /// 0: No Lock <br />
        /// 1: Locked
        /// </summary>
        public unsafe UInt* lpbLockStatus;
    }

    /// <summary>
    /// 參數對應 PAPI_FramReadByteArrayParams
    /// </summary>
    public struct PAP_FramReadByteArrayParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 記憶體大小
        /// </summary>
        public UInt nSize;
        /// <summary>
        /// 所讀之位元組陣列
        /// </summary>
        public unsafe Byte* lpBuffer;
    }

    /// <summary>
    /// 參數對應 PAPI_FramReadByteParams
    /// </summary>
    public struct PAP_FramReadByteParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 所讀之位元組
        /// </summary>
        public unsafe Byte* lpnVal;
    }

    /// <summary>
    /// 參數對應 PAPI_FramReadLongArrayParams
    /// </summary>
    public struct PAP_FramReadLongArrayParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 讀取大小
        /// </summary>
        public UInt nSize;
        /// <summary>
        /// 所讀之DoubleWord陣列
        /// </summary>
        public unsafe UInt* lpBuffer;
    }

    /// <summary>
    /// 參數對應 PAPI_FramReadLongParamss
    /// </summary>
    public struct PAP_FramReadLongParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 所讀之DoubleWord
        /// </summary>
        public unsafe UInt* lpnVal;
    }

    /// <summary>
    /// 參數對應 PAPI_FramSizeParams
    /// </summary>
    public struct PAP_FramSizeParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 指向FRAM大小的指標
        /// </summary>
        public unsafe UInt* lpnSize;
    }

    /// <summary>
    /// 參數對應 PAPI_FramUnlockParams
    /// </summary>
    public struct PAP_FramUnlockParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    /// <summary>
    /// 參數對應 PAPI_FramWriteByteArrayParams
    /// </summary>
    public struct PAP_FramWriteByteArrayParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 寫入大小
        /// </summary>
        public UInt nSize;
        /// <summary>
        /// 欲寫入的位元組陣列
        /// </summary>
        public unsafe Byte* lpBuffer;
    }

    /// <summary>
    /// 參數對應 PAPI_FramWriteByteParams
    /// </summary>
    public struct PAP_FramWriteByteParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 欲寫入的位元組
        /// </summary>
        public Byte nVal;
    }

    /// <summary>
    /// 參數對應 PAPI_FramWriteLongArrayParams
    /// </summary>
    public struct PAP_FramWriteLongArrayParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 寫入大小
        /// </summary>
        public UInt nSize;
        /// <summary>
        /// 欲寫入的DoubleWord陣列
        /// </summary>
        public unsafe UInt* lpBuffer;
    }

    /// <summary>
    /// 參數對應 PAPI_FramWriteByteParams
    /// </summary>
    public struct PAP_FramWriteLongParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 欲寫入的DOubleWord
        /// </summary>
        public UInt nVal;
    }

    #endregion

    /// <summary>
    /// 參數對應 PAPI_GetBLVerParams
    /// </summary>
    public struct PAP_GetBLVerParams
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為3
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 所讀到的Boot Loader版本號
        /// </summary>
        public unsafe UInt* lpnBLVersion;
    }

    /// <summary>
    /// 參數對應 PAP_GetBaseBoardIDParams
    /// </summary>
    public struct PAP_GetBaseBoardIDParams
    {
        /// <summary>
        /// 一般狀況，設為0
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 透過Reset strcut取得實體記憶體並指向該記憶體，用來接收BaseBoardID的記憶體 <br />
        /// 若失敗，不應有任何動作
        /// </summary>
        public IntPtr lpBuffer;

        /// <summary>
        /// 底板Board ID的長度
        /// </summary>
        public UInt nBufferLength;

        /// <summary>
        /// 實際讀到的長度
        /// </summary>
        public unsafe UInt* lpnLengthRead;
    }

    /// <summary>
    /// 參數對應 PAPI_GetCpuClockParams
    /// </summary>
    public struct PAP_GetCpuClockParams
    {
        /// <summary>
        /// 一般狀況，設為0;
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 所讀到的CPU時脈，單位為MHz
        /// </summary>
        public unsafe UInt* lpnCpuClock;
    }

    /// <summary>
    /// 參數對應 PAPI_GetCpuTempertureParams
    /// </summary>
    public struct PAP_GetCpuTempertureParams
    {
        /// <summary>
        /// 一般狀況，設為0;
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// Points at a caller-owned value that receives the reading. That memory must stay fixed in
        /// place until the call returns.
        /// </summary>
        public unsafe UInt* lpnCpuTemperture;
    }

    /// <summary>
    /// 參數對應 PAPI_GetExtentionBoardIDParams
    /// </summary>
    public struct PAP_GetExtentionBoardIDParams
    {
        /// <summary>
        /// 一般狀況，設為0
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 透過Reset strcut取得實體記憶體並指向該記憶體，用來接收Extention BoardID的記憶體 <br />
        /// 若失敗，不應有任何動作
        /// </summary>
        public IntPtr lpBuffer;
        /// <summary>
        /// Extention Board ID的長度
        /// </summary>
        public UInt nBufferLength;
        /// <summary>
        /// 實際讀到的長度
        /// </summary>
        public unsafe UInt* lpnLengthRead;
    }

    /// <summary>
    /// 參數對應 PAPI_GetHW_IDParams
    /// </summary>
    public struct PAP_GetHW_IDParams
    {
        /// <summary>
        /// 一般狀況，設為0
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// HW ID
        /// </summary>
        public unsafe UInt* lpnHW_ID;
    }

    #region IO

    /// <summary>
    /// Two 32-bit words carry 64 input bits in all. Only this direction reports a status in hr.
    /// </summary>
    public struct PAP_IOBitArrayParams_Out
    {
        /// <summary>
        /// 一般狀況，設為0
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 輸入Bit DWord位址0
        /// </summary>
        public UInt nIbitArray1;
        /// <summary>
        /// 輸入Bit DWord位址1
        /// </summary>
        public UInt nIbitArray2;
    }


    /// <summary>
    /// The outgoing bits also span two 32-bit words. This struct has no status field, so the result
    /// arrives in the _Out struct.
    /// </summary>
    public struct PAP_IOBitArrayParams_In
    {
        /// <summary>
        /// 輸出Bit DWord位址0
        /// </summary>
        public UInt nObitArray1;
        /// <summary>
        /// 輸出Bit DWord位址1
        /// </summary>
        public UInt nObitArray2;
    }

    #endregion

    #region LED

    /// <summary>
    /// 參數對應 PAPI_LEDSetStatusParams
    /// </summary>
    public struct PAP_LEDSetStatusParams
    {
        /// <summary>
        /// 一般狀況，設為0
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// LED位置代號
        /// </summary>
        public int nID;
        /// <summary>
        /// 亮燈模式
        /// </summary>
        public int nMode;
    }

    #endregion

    /// <summary>
    /// 參數對應 PAPI_PlatformApiVersionParams
    /// </summary>
    public struct PAP_PlatformApiVersionParams
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// Platform API版本號
        /// </summary>
        public unsafe UInt* lpnApiVersion; //不可為Null
    }

    /// <summary>
    /// 參數對應 PAPI_PlatformVersionParams
    /// </summary>
    public struct PAP_PlatformVersionParams
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// Platform 版本號 (15-8:主板號, 7-5:Minor Number,4-0:Major Number)
        /// </summary>
        public unsafe UInt* lpnVersion; //不可為Null
    }

    /// <summary>
    /// RawMem位址 : Btye;操作成功hrColor(FF0000)(65280),操作失敗,設為FF0000(65280)
    /// </summary>
    public struct PAP_RawMemReadByteParams_In
    {
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
    }

    /// <summary>
    /// RawMem位址 : Btye;操作成功hrColor(FF0000)(65280),操作失敗,設為FF0000(65280)
    /// </summary>
    public struct PAP_RawMemReadByteParams_Out
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 所讀之Byte
        /// </summary>
        public unsafe Byte* lpnVal;
    }

    /// <summary>
    /// 參數對應 PAPI_RawMemReadLongParams
    /// </summary>
    public struct PAP_RawMemReadLongParams
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 所讀之double word
        /// </summary>
        public unsafe UInt* lpnVal;
    }

    /// <summary>
    /// 記憶體位址 : Word ;操作成功hrColor(FF0000)(65280),操作失敗,設為FF0000(65280) 
    /// </summary>
    public struct PAP_RawMemReadWordParams_In
    {
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
    }

    /// <summary>
    /// 記憶體位址 : Word ;操作成功hrColor(FF0000)(65280),操作失敗,設為FF0000(65280) 
    /// </summary>
    public struct PAP_RawMemReadWordParams_Out
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;

        /// <summary>
        /// 所讀之Word
        /// </summary>
        public unsafe UInt16* lpnVal;
    }

    /// <summary>
    /// 參數對應 PAPI_RawMemWriteByteParams
    /// </summary>
    public struct PAP_RawMemWriteByteParams_In
    {
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 欲寫入的Byte
        /// </summary>
        public Byte nVal;
    }

    /// <summary>
    /// 參數對應 PAPI_RawMemWriteByteParams
    /// </summary>
    public struct PAP_RawMemWriteByteParams_Out
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    /// <summary>
    /// 參數對應 PAPI_RawMemWriteByteParams
    /// </summary>
    public struct PAP_RawMemWriteLongParams
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 欲寫入的DoubleWord陣列
        /// </summary>
        public UInt nVal;
    }

    /// <summary>
    /// nVal is 16 bits wide, so values above 0xFFFF do not fit, and only one word is written.
    /// </summary>
    public struct PAP_RawMemWriteWordParams_In
    {
        /// <summary>
        /// 記憶體位址
        /// </summary>
        public UInt nAddr;
        /// <summary>
        /// 欲寫入的DoubleWord陣列
        /// </summary>
        public UInt16 nVal;
    }

    /// <summary>
    /// This struct carries only the status of the write described by the _In struct.
    /// </summary>
    public struct PAP_RawMemWriteWordParams_Out
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    /// <summary>
    /// 參數對應 PAPI_RebootParams
    /// </summary>
    public struct PAP_RebootParams
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    /// <summary>
    /// 參數對應 PAPI_SetExtentionBoardIDParams
    /// </summary>
    public struct PAP_SetExtentionBoardIDParams
    {
        /// <summary>
        /// 裝置回傳狀態
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// 欲寫入的Extention Board ID
        /// </summary>
        public IntPtr lpBuffer;
        /// <summary>
        /// 欲寫入的Extention Board ID長度
        /// </summary>
        public UInt nIDLength;
        /// <summary>
        /// 實際寫入長度
        /// </summary>
        public unsafe UInt* lpnLengthWrite;
    }

    #region WMQ

    /// <summary>
    /// 參數對應 TWMQ_GetLcdResolutionParams_Out
    /// </summary>
    public struct TWMQ_GetLcdResolutionParams_Out
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為JK_NOSUPPORT
        /// </summary>
        public Enum.PAPI_STATUS hr;
        /// <summary>
        /// LCD解析度之寬
        /// </summary>
        public UInt nWidth;
        /// <summary>
        /// LCD解析度之高
        /// </summary>
        public UInt nHeight;
    }

    /// <summary>
    /// 參數對應 TWMQ_SetLcdResolutionParams_In
    /// </summary>
    public struct TWMQ_SetLcdResolutionParams_In
    {
        /// <summary>
        /// 看是LCD解析度之寬
        /// </summary>
        public UInt nWidth;
        /// <summary>
        /// 欲設定LCD解析度之高
        /// </summary>
        public UInt nHeight;
    }

    /// <summary>
    /// 參數對應 TWMQ_SetLcdResolutionParams_Out
    /// </summary>
    public struct TWMQ_SetLcdResolutionParams_Out
    {
        /// <summary>
        /// 成功時：設為0 <br />
        /// 失敗時：設為JK_NOSUPPORT
        /// </summary>
        public Enum.PAPI_STATUS hr;
    }

    #endregion
}
