/*
 * Status codes and device selectors for the platform API; the parameter structs report their
 * outcome in an hr field of type PAPI_STATUS.
 */
namespace Calleno.MMICommon.PlatformApiEnum
{

    public enum PAPI_LcdResResult
    {
        Success,
        NotSupport,
        ReadWriteFail
    }

    public enum PAPI_Device
    {
        FRAM,
        CNC2,
        M2,
        CPLD
    }

    /// <summary>
    /// S_FAIL needs unchecked because 0x80004005 exceeds int.MaxValue, so it wraps to a negative
    /// int, the well-known HRESULT E_FAIL.
    /// </summary>
    public enum PAPI_STATUS
    {
        /// <summary>
        /// 讀取到的記憶體地址/內容無法支援該功能(0xFF)
        /// </summary>
        S_NOSUPPORT = -1,
        /// <summary>
        /// 讀寫成功(0x00)
        /// </summary>
        S_OK = 0,
        /// <summary>
        /// 讀取動作失敗
        /// </summary>
        S_FALSE = 1,
        /// <summary>
        /// 並未讀到符合需求的數值
        /// </summary>
        S_FAIL = unchecked((int)0x80004005)

    }

}
