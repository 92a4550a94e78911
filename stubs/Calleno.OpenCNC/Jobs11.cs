// Stand-in: the parts of the kernel's page control (OCBrowser) and kernel that the parameter, drive and
// tuning screens use.
//
// Grid: a page element <Grid Name="G" Repeat="N"> (or with Name and Repeat as elements) is the
// component G, its attributes and elements its properties (G.Repeat); with a Left, Top and RowHeight
// (default 24) it holds the components of one row: row i (from 1) gets each of them as "G.Name[i]",
// moved down by (i-1)*RowHeight. A component of the row with its own Repeat="M" gives M columns
// "G.Name[i][j]", each moved right by its Width.
//   <Grid Name="ParamGrid" Repeat="16"><Top>40</Top>
//     <Label><Name>Lab_ParamNo</Name><Left>4</Left><Width>60</Width></Label>
//     <INPUT><Name>Inp_Param</Name><Left>300</Left><Width>120</Width></INPUT>
//   </Grid>
// InputStorage: an input bound to a kernel store shows the store's value while the page is registered
// (RegisterPageUpdateInfo) and writes a value stored in it back: "P<no>" is Cnc.Param[no].
// A RadioButton or CheckBox with an Action takes the focus and raises it on Enter, as Buttons do; a RadioButton
// whose Select becomes True clears Select on the other RadioButtons of its group (the name up to its
// last '.').
// Parameter schema: the kernel's definition of a parameter (range and title), as it loads its parameter
// definitions, is given by Define; the specs compare by number, as the screens search them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Calleno.OpenCNC
{
    public partial struct TParamSpec : IComparable
    {
        public int CompareTo(object obj)
        {
            return No.CompareTo(((TParamSpec)obj).No);
        }
    }

    public static partial class Cnc
    {
        public sealed partial class ParamTable
        {
            private readonly SortedDictionary<int, TParamSpec> m_Specs = new SortedDictionary<int, TParamSpec>();

            /// <summary>Defines parameter no: its range and title in the schema.</summary>
            public void Define(int no, int nLBound, int nUBound, string szTitle)
            {
                TParamSpec spec = new TParamSpec();
                spec.No = no;
                spec.LBound = nLBound;
                spec.UBound = nUBound;
                spec.Title = szTitle;
                lock (m_Values) { m_Specs[no] = spec; }
            }

            /// <summary>The table's numbers and those defined or written, in order; the caller holds the lock.</summary>
            private IEnumerable<int> SchemaNumbers()
            {
                SortedDictionary<int, bool> nos = new SortedDictionary<int, bool>();
                for (int no = 1; no <= m_nCount; no++) nos[no] = true;
                foreach (int no in m_Values.Keys) nos[no] = true;
                foreach (int no in m_Specs.Keys) nos[no] = true;
                return nos.Keys;
            }

            /// <summary>The spec of no; one never defined is unbounded and has no title.</summary>
            private TParamSpec Spec(int no)
            {
                TParamSpec spec;
                if (m_Specs.TryGetValue(no, out spec))
                    return spec;
                spec.No = no;
                spec.LBound = int.MinValue;
                spec.UBound = int.MaxValue;
                spec.Title = "";
                return spec;
            }
        }
    }
}

namespace Calleno.OpenCNC
{
    public static partial class Rot
    {
        private static int m_nRotAxes;

        internal static void Connect(int nAxes)
        {
            m_nRotAxes = nAxes;
        }
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>Connects nAxes rotary turret axes (0 disconnects them), as the kernel finds them on its network.</summary>
            public static void ConnectRotAxes(int nAxes)
            {
                Rot.Connect(nAxes);
            }

            /// <summary>The information a drive gives (model, software, serial number ...) for a function code.</summary>
            public static void DriveInfo(int nAxisID, int nFunctionCode, string szInfo)
            {
                lock (ServoNet.m_DeviceInfo) { ServoNet.m_DeviceInfo[nAxisID + ":" + nFunctionCode] = szInfo; }
            }

            /// <summary>The kernel catches an event's record: every listener that registered the event gets it.</summary>
            public static void Catch(EventTriggerStruct.DataRecord record)
            {
                lock (m_Listeners)
                {
                    foreach (int nID in m_Listeners.Keys)
                        foreach (CEvt evt in m_Listeners[nID].Events)
                            if (evt.nEvtID == record.tType.EventID)
                            {
                                Record(nID, record);
                                break;
                            }
                }
            }

            /// <summary>A debug variable of the kernel as it changes (e.g. an axis's command position).</summary>
            public static void DebugVariable(int nVar, int nValue)
            {
                DebugVar.Put(nVar, nValue);
            }
        }

        public static partial class ServoNet
        {
            internal static readonly Dictionary<string, string> m_DeviceInfo = new Dictionary<string, string>();

            private static string DeviceInfo(int nAxisID, int nFunctionCode)
            {
                string szInfo;
                lock (m_DeviceInfo) { return m_DeviceInfo.TryGetValue(nAxisID + ":" + nFunctionCode, out szInfo) ? szInfo : ""; }
            }
        }

        public static partial class DebugVar
        {
            internal static void Put(int nVar, int nValue)
            {
                lock (m_Values) { m_Values[nVar] = nValue; }
            }
        }
    }
}

namespace Calleno.OpenCNC.Forms
{
    public partial class OCBrowser
    {
        private bool ExpandGrid(XmlNode grid)
        {
            if (string.Compare(grid.Name, "Grid", StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            XmlAttribute nameAttr = grid.Attributes["Name"];
            XmlNode nameNode = FindChild(grid, "Name");
            string szGrid = nameAttr != null ? nameAttr.Value : nameNode != null ? nameNode.InnerText.Trim() : "";
            PageComponent g = new PageComponent(szGrid, grid.Name);
            foreach (XmlAttribute a in grid.Attributes)
                g.Property[a.Name] = a.Value;
            foreach (XmlNode p in grid.ChildNodes)
                if (p.NodeType == XmlNodeType.Element && FindChild(p, "Name") == null)
                    g.Property[p.Name] = p.InnerText;
            AddComponent(g);
            int nRows = Attribute(grid, "Repeat", Number(grid, "Repeat", 1));
            int nLeft = Number(grid, "Left", 0);
            int nTop = Number(grid, "Top", 0);
            int nRowHeight = Number(grid, "RowHeight", 24);
            for (int i = 1; i <= nRows; i++)
                foreach (XmlNode n in grid.ChildNodes)
                {
                    XmlNode childName = n.NodeType == XmlNodeType.Element ? FindChild(n, "Name") : null;
                    if (childName == null)
                        continue;
                    int nCols = Attribute(n, "Repeat", 0);
                    for (int j = nCols == 0 ? 0 : 1; j <= nCols; j++)
                    {
                        string szName = szGrid + "." + childName.InnerText.Trim() + "[" + i + "]" + (nCols == 0 ? "" : "[" + j + "]");
                        PageComponent c = new PageComponent(szName, n.Name);
                        foreach (XmlNode p in n.ChildNodes)
                            if (p.NodeType == XmlNodeType.Element)
                                c.Property[p.Name] = p.InnerText;
                        c.Property["Name"] = szName;
                        int nWidth = Number(n, "Width", 200);
                        c.Property["Left"] = (nLeft + Number(n, "Left", 0) + (nCols == 0 ? 0 : (j - 1) * nWidth)).ToString();
                        c.Property["Top"] = (nTop + Number(n, "Top", 0) + (i - 1) * nRowHeight).ToString();
                        AddComponent(c);
                    }
                }
            return true;
        }

        internal void Selected(PageComponent c, string szProp)
        {
            if (!c.Is("RadioButton") || string.Compare(szProp, "Select", StringComparison.OrdinalIgnoreCase) != 0 || !c.Flag("Select", false))
                return;
            string szGroup = c.Name.Substring(0, Math.Max(c.Name.LastIndexOf('.'), 0));
            foreach (PageComponent o in m_Components)
                if (o != c && o.Is("RadioButton") && o.Name.Substring(0, Math.Max(o.Name.LastIndexOf('.'), 0)) == szGroup)
                    o.Property["Select"] = "False";
        }

        private static int Attribute(XmlNode n, string szName, int nDefault)
        {
            XmlAttribute a = n.Attributes != null ? n.Attributes[szName] : null;
            int nValue;
            return a != null && int.TryParse(a.Value, out nValue) ? nValue : nDefault;
        }

        private static int Number(XmlNode n, string szName, int nDefault)
        {
            XmlNode p = FindChild(n, szName);
            int nValue;
            return p != null && int.TryParse(p.InnerText.Trim(), out nValue) ? nValue : nDefault;
        }

        /// <summary>The parameter number of a component bound to Cnc.Param ("P120"), else -1.</summary>
        private static int ParamStorage(PageComponent c)
        {
            string s = c.Get("InputStorage");
            int no;
            if (s.Length > 1 && (s[0] == 'P' || s[0] == 'p') && int.TryParse(s.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out no))
                return no;
            return -1;
        }

        private void LoadStorage()
        {
            foreach (PageComponent c in m_Components)
            {
                int no = ParamStorage(c);
                if (no >= 0)
                {
                    c.Property["Value"] = Cnc.Param[no].ToString(CultureInfo.InvariantCulture);
                    c.Value = null;
                }
            }
            Invalidate();
        }

        private static void Store(PageComponent c)
        {
            int no = ParamStorage(c);
            int nValue;
            if (no >= 0 && int.TryParse(c.Get("Value"), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
                Cnc.Param[no] = nValue;
        }
    }
}
