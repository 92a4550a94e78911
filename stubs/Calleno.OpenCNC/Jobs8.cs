// Stand-in: the kernel's members that CncMon's operation and monitoring screens use (issue 8): the load
// that each axis's drive reports, which a test gives through Cnc.Simulate.AxisLoad; the page control's
// inputs bound to a kernel variable (InputStorage "@n": global variable n), shown and written back.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        private static readonly Dictionary<int, int> m_AxisLoad = new Dictionary<int, int>();

        /// <summary>The load of an axis as its drive reports it (percent, signed); 0 until it reports one.</summary>
        public static int GetAxisLoad(int nAxisID)
        {
            lock (m_AxisLoad) { int n; m_AxisLoad.TryGetValue(nAxisID, out n); return n; }
        }

        public static partial class Simulate
        {
            public static void AxisLoad(int nAxisID, int nLoad)
            {
                lock (m_AxisLoad) { m_AxisLoad[nAxisID] = nLoad; }
            }
        }
    }
}

namespace Calleno.OpenCNC.Forms
{
    public partial class OCBrowser
    {
        /// <summary>
        /// The inputs bound to a kernel variable by InputStorage "@n" (global variable n) show its
        /// value: as an integer with InputFormat "Long", else with the decimals of "Double:nF" (3
        /// when none is given).
        /// </summary>
        private static void RefreshBound(List<PageComponent> components)
        {
            foreach (PageComponent c in components)
            {
                string szStorage = c.Get("InputStorage");
                if (szStorage.Length < 2 || szStorage[0] != '@')
                    continue;
                double d = Cnc.GlobalVar[int.Parse(szStorage.Substring(1))];
                string szFormat = c.Get("InputFormat");
                int nDot = szFormat.IndexOf(':');
                string szDecimals = nDot < 0 ? "3" : szFormat.Substring(nDot + 1).TrimEnd('F', 'f');
                c.Property["Value"] = szFormat == "Long" ? ((long)d).ToString() : d.ToString("F" + szDecimals, System.Globalization.CultureInfo.InvariantCulture);
                c.Value = null;
            }
        }

        /// <summary>A value stored in an input bound to a kernel variable is written to it (a number only).</summary>
        private static void StoreBound(PageComponent c)
        {
            string szStorage = c.Get("InputStorage");
            double d;
            if (szStorage.Length < 2 || szStorage[0] != '@'
                || !double.TryParse(c.Get("Value"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                return;
            Cnc.GlobalVar[int.Parse(szStorage.Substring(1))] = c.Get("InputFormat") == "Long" ? System.Math.Round(d) : d;
        }
    }
}
