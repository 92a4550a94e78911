// Stand-in: the kernel's device manager (stations of drive modules and their firmware units). No
// station is attached: the list is ready and empty, a station asked for has no module, boot mode
// and burn-in of a station that is not there fail at once.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public struct TDevInfo
        {
            public int nModNum;
        }

        public struct TDevModule
        {
            public ushort nType;
            public int nVer;
            public string szSN;
            public ushort nSlotType;
            public int nUnitNum;
        }

        public struct TModuleUnit
        {
            public string lpszKey;
        }

        /// <summary>A firmware unit to burn into module nModuleNo of a station.</summary>
        public class TUnitBurnin
        {
            public int nModuleNo;
            public int nUnitNo;
            public short nModuleVer;
            public short nUnitVer;
            public string lpszFullFilename;
        }

        public static class CallenoDevice
        {
            public static bool isReady
            {
                get { return true; }
            }

            /// <summary>The number of stations attached.</summary>
            public static int Count
            {
                get { return 0; }
            }

            /// <summary>The ID of the station at index nIndex; 0 where there is none.</summary>
            public static int GetID(int nIndex)
            {
                return 0;
            }

            public static int GetType(int nStationID)
            {
                return 0;
            }

            public static TDevInfo GetInfo(int nStationID)
            {
                return new TDevInfo();
            }

            public static TDevModule GetModuleInfo(int nStationID, int nModule)
            {
                TDevModule module = new TDevModule();
                module.szSN = "";
                return module;
            }

            public static TModuleUnit GetUnitInfo(int nStationID, int nModule, int nUnit)
            {
                TModuleUnit unit = new TModuleUnit();
                unit.lpszKey = "";
                return unit;
            }

            /// <summary>Puts the station into boot mode: finished at once, failed as there is no station.</summary>
            public static bool OpenBootMode(int nStationID, ref bool isFailed)
            {
                isFailed = true;
                return true;
            }

            public static bool CloseBootMode(int nStationID, ref bool isFailed)
            {
                isFailed = true;
                return true;
            }

            public static bool ModuleBurnin(int nStationID, List<TUnitBurnin> units)
            {
                return false;
            }

            /// <summary>The percentage burnt; no burn-in runs, so finished and failed at 0.</summary>
            public static int GetBurninProgress(int nStationID, ref bool isFailed, ref bool isFinished)
            {
                isFailed = true;
                isFinished = true;
                return 0;
            }
        }
    }
}
