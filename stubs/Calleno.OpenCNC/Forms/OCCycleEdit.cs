// Stand-in: the kernel's cycle (record table) editor: a page like OCBrowser's (its events, args and
// ComponentProperty) over a list of cycle lines, each the XML of one cycle (<Cycle Name="..." Field="..."/>).
// The page's inputs that name a Field show that attribute of the current line; a value keyed into one
// (in EDIT mode) is stored in the line.
// Cycle file (LoadCycleFile/SaveCycleFile), plain XML: <CycleFile><Header>xml</Header><Line>cycle xml</Line>...</CycleFile>.
// Below the page the lines are shown as a table of cells, one row a line from TopLine, one column a field
// (a line's <Field Name="F" Value="v"/> elements, else its attributes but Name): the cell of visible row r
// and field F is the page's Label "L<r>_F", which the screen may colour. A new current line raises
// OnFocusChanged (for the focused component, "" when none).
// Keys: PageUp/PageDown move the current line (LineNo); the page's own keys work as in OCBrowser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public class OCCycleEdit : OCBrowser
    {
        public enum EOpMode
        {
            EDIT = 0,
            MONITOR = 1,
            BROWSER = 2,
            OPMODE_DBADMIN_EDIT = 3,
        }

        /// <summary>LineXml[i]: the XML of line i.</summary>
        public class LineCollection
        {
            private readonly OCCycleEdit m_Owner;

            internal LineCollection(OCCycleEdit owner)
            {
                m_Owner = owner;
            }

            public string this[int nIndex]
            {
                get { return m_Owner.m_Lines[nIndex]; }
                set
                {
                    m_Owner.KeepUndo();
                    m_Owner.m_Lines[nIndex] = value;
                    m_Owner.Invalidate();
                }
            }
        }

        private List<string> m_Lines = new List<string>();
        private List<string> m_UndoLines;
        private readonly LineCollection m_LineXml;
        private int m_nLineNo;
        private int m_nTopLine;
        private int m_nRows;
        private bool m_bModify;
        public string Header = "";
        public string CycleSchema = "";
        public EOpMode OpMode = EOpMode.EDIT;
        public bool UseExtendInputs;

        public OCCycleEdit()
        {
            m_LineXml = new LineCollection(this);
        }

        public LineCollection LineXml
        {
            get { return m_LineXml; }
        }

        public int Length
        {
            get { return m_Lines.Count; }
        }

        public int LineNo
        {
            get { return m_nLineNo; }
        }

        public int TopLine
        {
            get { return m_nTopLine; }
            set { m_nTopLine = Math.Max(0, Math.Min(value, Math.Max(m_Lines.Count - 1, 0))); Invalidate(); }
        }

        /// <summary>True once the lines have changed since the file was loaded or saved.</summary>
        public bool Modify
        {
            get { return m_bModify; }
        }

        private void KeepUndo()
        {
            m_UndoLines = new List<string>(m_Lines);
            m_bModify = true;
        }

        public void InsertCycle(int nIndex, string szCycleName)
        {
            KeepUndo();
            XmlDocument doc = new XmlDocument();
            XmlElement e = doc.CreateElement("Cycle");
            e.SetAttribute("Name", szCycleName);
            m_Lines.Insert(Math.Max(0, Math.Min(nIndex, m_Lines.Count)), e.OuterXml);
            Invalidate();
        }

        public void DeleteCycle(int nIndex)
        {
            if (nIndex < 0 || nIndex >= m_Lines.Count)
                return;
            KeepUndo();
            m_Lines.RemoveAt(nIndex);
            m_nLineNo = Math.Max(0, Math.Min(m_nLineNo, m_Lines.Count - 1));
            Invalidate();
        }

        public void Undo()
        {
            if (m_UndoLines == null)
                return;
            m_Lines = m_UndoLines;
            m_UndoLines = null;
            Invalidate();
        }

        public void NewCycleFile(string szFileName)
        {
            m_Lines.Clear();
            m_UndoLines = null;
            Header = "";
            m_nLineNo = 0;
            m_nTopLine = 0;
            SaveCycleFile(szFileName);
        }

        /// <summary>A missing or unreadable file leaves no lines.</summary>
        public void LoadCycleFile(string szFileName)
        {
            m_Lines.Clear();
            m_UndoLines = null;
            Header = "";
            m_nLineNo = 0;
            m_nTopLine = 0;
            m_bModify = false;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(szFileName);
            }
            catch (Exception)
            {
                ShowLine();
                return;
            }
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
            {
                if (n.Name == "Header")
                    Header = n.InnerXml;
                else if (n.Name == "Line")
                    m_Lines.Add(n.InnerText);
            }
            ShowLine();
        }

        public void SaveCycleFile(string szFileName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("CycleFile");
            doc.AppendChild(root);
            XmlElement h = doc.CreateElement("Header");
            h.InnerXml = Header;
            root.AppendChild(h);
            foreach (string s in m_Lines)
            {
                XmlElement l = doc.CreateElement("Line");
                l.InnerText = s;
                root.AppendChild(l);
            }
            doc.Save(szFileName);
            m_bModify = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown)
            {
                int n = m_nLineNo + (e.KeyCode == Keys.PageDown ? 1 : -1);
                if (n >= 0 && n < m_Lines.Count)
                {
                    m_nLineNo = n;
                    if (m_nLineNo < m_nTopLine)
                        m_nTopLine = m_nLineNo;
                    else if (m_nRows > 0 && m_nLineNo >= m_nTopLine + m_nRows)
                        m_nTopLine = m_nLineNo - m_nRows + 1;
                    ShowLine();
                }
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>Puts the current line's fields into the page's inputs that name them.</summary>
        private void ShowLine()
        {
            XmlElement line = CurrentLine();
            foreach (PageComponent c in Components)
                if (c.Get("Field").Length != 0)
                    ComponentProperty[c.Name + ".Value"] = line == null ? "" : line.GetAttribute(c.Get("Field"));
            SetFocusTo(FocusName);
        }

        private XmlElement CurrentLine()
        {
            if (m_nLineNo >= m_Lines.Count)
                return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(m_Lines[m_nLineNo]);
            return doc.DocumentElement;
        }

        /// <summary>A value keyed into an input that names a Field is stored in the current line.</summary>
        protected override void OnWindowEvent(uint nId, IntPtr Param)
        {
            base.OnWindowEvent(nId, Param);
            if (nId != OCBRNM_VALUECHANGED || OpMode != EOpMode.EDIT)
                return;
            string szName = Marshal.PtrToStringUni(Param);
            string szField = ComponentProperty[szName + ".Field"];
            XmlElement line = CurrentLine();
            if (szField.Length == 0 || line == null)
                return;
            line.SetAttribute(szField, ComponentProperty[szName + ".Value"]);
            LineXml[m_nLineNo] = line.OuterXml;
        }

        /// <summary>A line's fields: its Field elements' names and values, else its attributes but Name.</summary>
        private static List<KeyValuePair<string, string>> Fields(string szLineXml)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(szLineXml);
            }
            catch (XmlException)
            {
                return fields;
            }
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                if (n is XmlElement && n.Name == "Field")
                    fields.Add(new KeyValuePair<string, string>(((XmlElement)n).GetAttribute("Name"), ((XmlElement)n).GetAttribute("Value")));
            if (fields.Count == 0)
                foreach (XmlAttribute a in doc.DocumentElement.Attributes)
                    if (a.Name != "Name")
                        fields.Add(new KeyValuePair<string, string>(a.Name, a.Value));
            return fields;
        }

        /// <summary>The cells of the visible lines, below the page's own components.</summary>
        private void LayoutCells()
        {
            Regex cell = new Regex(@"^L(\d+)_");
            int nTop = 0;
            foreach (PageComponent c in Components)
                if (!cell.IsMatch(c.Name))
                    nTop = Math.Max(nTop, c.Number("Top") + c.Number("Height"));
            nTop += 8;
            const int ROW = 22;
            m_nRows = Math.Max(0, ((int)(Height / VStretch) - nTop) / ROW);
            foreach (PageComponent c in Components)
            {
                Match m = cell.Match(c.Name);
                if (m.Success && int.Parse(m.Groups[1].Value) >= Math.Min(m_nRows, m_Lines.Count - m_nTopLine))
                    c.Property["Visible"] = "False";
            }
            for (int r = 0; r < m_nRows && m_nTopLine + r < m_Lines.Count; r++)
            {
                List<KeyValuePair<string, string>> fields = Fields(m_Lines[m_nTopLine + r]);
                int nWidth = fields.Count == 0 ? 0 : ((int)(Width / HStretch) - 8) / fields.Count;
                for (int f = 0; f < fields.Count; f++)
                {
                    PageComponent c = GetComponent("L" + r + "_" + fields[f].Key);
                    c.Property["Caption"] = fields[f].Value;
                    c.Property["Left"] = (4 + f * nWidth).ToString();
                    c.Property["Top"] = (nTop + r * ROW).ToString();
                    c.Property["Width"] = nWidth.ToString();
                    c.Property["Height"] = ROW.ToString();
                    c.Property["BorderStyle"] = "1";
                    c.Property["Visible"] = "True";
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            LayoutCells();
            base.OnPaint(e);
        }
    }
}
