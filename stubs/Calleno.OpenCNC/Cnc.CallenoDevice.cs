// Stand-in: the kernel's device manager (stations of drive modules and their firmware units). The
// stations attached are those in Stations (none until one is added): the list is ready, a
// station that is not there has no module and its boot mode and burn-in fail at once; a burn-in in
// boot mode gives the modules the version of the units burnt and finishes at once.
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

        public static partial class CallenoDevice
        {
            public static bool isReady
            {
                get { return true; }
            }

            /// <summary>The number of stations attached.</summary>
            public static int Count
            {
                get { return Stations.Count; }
            }

            /// <summary>The ID of the station at index nIndex; 0 where there is none.</summary>
            public static int GetID(int nIndex)
            {
                return nIndex >= 0 && nIndex < Stations.Count ? Stations[nIndex].ID : 0;
            }

            public static int GetType(int nStationID)
            {
                TDevStation station = Find(nStationID);
                return station == null ? 0 : station.Type;
            }

            public static TDevInfo GetInfo(int nStationID)
            {
                TDevStation station = Find(nStationID);
                TDevInfo info = new TDevInfo();
                info.nModNum = station == null ? 0 : station.Modules.Count;
                return info;
            }

            public static TDevModule GetModuleInfo(int nStationID, int nModule)
            {
                TDevStation station = Find(nStationID);
                if (station != null && nModule >= 0 && nModule < station.Modules.Count)
                    return station.Modules[nModule];
                TDevModule module = new TDevModule();
                module.szSN = "";
                return module;
            }

            public static TModuleUnit GetUnitInfo(int nStationID, int nModule, int nUnit)
            {
                TDevStation station = Find(nStationID);
                if (station != null && nModule >= 0 && nModule < station.Units.Count && nUnit >= 0 && nUnit < station.Units[nModule].Count)
                    return station.Units[nModule][nUnit];
                TModuleUnit unit = new TModuleUnit();
                unit.lpszKey = "";
                return unit;
            }

            /// <summary>Puts the station into boot mode: finished at once, failed where there is no station.</summary>
            public static bool OpenBootMode(int nStationID, ref bool isFailed)
            {
                TDevStation station = Find(nStationID);
                isFailed = station == null;
                if (station != null) station.BootMode = true;
                return true;
            }

            public static bool CloseBootMode(int nStationID, ref bool isFailed)
            {
                TDevStation station = Find(nStationID);
                isFailed = station == null;
                if (station != null) station.BootMode = false;
                return true;
            }

            /// <summary>Burns the units' files into a station in boot mode; false when it is not, or a file is missing.</summary>
            public static bool ModuleBurnin(int nStationID, List<TUnitBurnin> units)
            {
                TDevStation station = Find(nStationID);
                if (station == null || !station.BootMode)
                    return false;
                foreach (TUnitBurnin unit in units)
                    if (unit.nModuleNo < 0 || unit.nModuleNo >= station.Modules.Count || !System.IO.File.Exists(LocalPath(unit.lpszFullFilename)))
                        return false;
                foreach (TUnitBurnin unit in units)
                {
                    TDevModule module = station.Modules[unit.nModuleNo];
                    module.nVer = unit.nModuleVer;
                    station.Modules[unit.nModuleNo] = module;
                    station.Burnt.Add(System.IO.Path.GetFileName(LocalPath(unit.lpszFullFilename)));
                }
                return true;
            }

            /// <summary>The percentage burnt: a burn-in finishes at once; failed where there is no station.</summary>
            public static int GetBurninProgress(int nStationID, ref bool isFailed, ref bool isFinished)
            {
                isFailed = Find(nStationID) == null;
                isFinished = true;
                return isFailed ? 0 : 100;
            }
        }
    }

    public static partial class Cnc
    {
        /// <summary>A station of drive modules: each module with its firmware units, the files burnt into it.</summary>
        public class TDevStation
        {
            public int ID;
            public int Type;
            public readonly List<TDevModule> Modules = new List<TDevModule>();
            public readonly List<List<TModuleUnit>> Units = new List<List<TModuleUnit>>();
            public readonly List<string> Burnt = new List<string>();
            public bool BootMode;
        }

        public static partial class CallenoDevice
        {
            /// <summary>The stations attached, in the order of the bus.</summary>
            public static readonly List<TDevStation> Stations = new List<TDevStation>();

            private static TDevStation Find(int nStationID)
            {
                foreach (TDevStation station in Stations)
                    if (station.ID == nStationID)
                        return station;
                return null;
            }
        }
    }
}
