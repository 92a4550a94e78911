// Stand-in: the kernel's device bus as issue 12's jobs need it: the stations of drive modules that the
// device manager (Cnc.CallenoDevice) lists, whose firmware it burns.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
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
