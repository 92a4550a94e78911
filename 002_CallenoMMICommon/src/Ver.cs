/*
 * Supplies version strings: a fixed client version, and the kernel version, which is read from the
 * CNC on the first request and cached afterwards.
 */
using Calleno.MMICommon.CNCVersionClass;
namespace Calleno.MMICommon
{    
    public class Ver
    {
        static CNCVersion m_Client = new CNCVersion(1011602420);
        static public string Client()
        {
            return m_Client.ToString();
        }

        static CNCVersion m_Kernel = null;

        static public string Kernel()
        {
            // Only the first call reads the CNC; later calls reuse m_Kernel.
            if(m_Kernel == null)
                GetVersionInfo();
            return m_Kernel.ToString();
        }

        static void GetVersionInfo()
        {
            // Only the first entry of the CNC version table is used.
            OpenCNC.TVersionInfo VerInfo1 = OpenCNC.Cnc.Version[0];

            if(VerInfo1.nFilePrivatePart > 0)
            {
                m_Kernel = new CNCVersion(new System.Version(
                    (int)VerInfo1.nFileMajorPart,
                    (int)VerInfo1.nFileMinorPart,
                    (int)VerInfo1.nFileBuildPart,
                    (int)VerInfo1.nFilePrivatePart
                ));
            }
            else
            {
                m_Kernel = new CNCVersion(new System.Version(
                    (int)VerInfo1.nFileMajorPart,
                    (int)VerInfo1.nFileMinorPart,
                    (int)VerInfo1.nFileBuildPart
                ));
            }
            
        }
    }
}
