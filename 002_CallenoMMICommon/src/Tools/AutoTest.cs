/*
 * Checks once whether a marker file exists and exposes the result through the static
 * RefreshCountEnabled flag, which can become true but is never reset to false.
 */
using System.IO;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    public class AutoTest
    {
        private static bool m_bRefreshCountEnabled = false;
        public static bool RefreshCountEnabled
        {
            get { return AutoTest.m_bRefreshCountEnabled; }
        }
        
        private string RefreshCountEnableFilePath = @"\DiskC\PrdMMIRes\AutoTest\RefreshCountEnable";
        public AutoTest()
        { 
            InitFreqTestStatus();
        }

        private void InitFreqTestStatus()
        {
            if (File.Exists(RefreshCountEnableFilePath))
            {
                m_bRefreshCountEnabled = true;
            }
        }
        
        //for singleton
        static AutoTest m_AutoTest = new AutoTest();
    }
}
