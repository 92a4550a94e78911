// Stand-in: the kernel's page control (OCBrowser): the grids of a page, the inputs bound to a kernel store,
// and the radio and check buttons of a page, as the parameter, drive and tuning screens use them.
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
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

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
