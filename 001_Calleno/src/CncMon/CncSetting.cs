namespace CncMon
{
    /// <summary>
    /// CncMon's run-wide settings.
    /// </summary>
    public class CncSetting
    {
        /// <summary>Whether CncMon is being started by the device's start-up; Main clears it.</summary>
        public static bool StartUp = true;
    }
}
