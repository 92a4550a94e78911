/*
 * Reboots the system through the platform layer. If that call reports no support or failure, it
 * falls back to a soft-reset power state request.
 */
namespace Calleno.MMICommon
{
    /// <summary>
    /// 平台TOOL
    /// </summary>
    public class Platform
    {
        private const int POWER_STATE_RESET = 0x00800000; // soft reset
        /// <summary>
        /// SoftReboot control system
        /// </summary>
        public static void SoftReboot()
        {
            PlatformApiEnum.PAPI_STATUS status = PlatformAPI.Reboot();
            if (status == PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT || status == PlatformApiEnum.PAPI_STATUS.S_FAIL)
            {
                // Only these two statuses trigger the fallback. Any other status, success
                // included, returns without a second attempt.
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
            }

        }
    }
}
