/*
 * Reports whether an ImageWatchDog value exists under the fixed LocalMachine software key,
 * treating every non-ARM platform as true without looking.
 */
using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    public class ImageSetting
    {
        public static bool WatchDogInitial()
        {
            if (!Platform.isARM) return true;
            if (!ImageWatchDogExist())
            {
                return false;
            }
            return true;
        }

        private static bool ImageWatchDogExist()
        {
            RegistryKey rgKey = Registry.LocalMachine.OpenSubKey("Software\\Calleno", true);

            if (rgKey == null || rgKey.GetValue("ImageWatchDog") == null)
            {
                return false;
            }
            return true;
        }
    }
}
