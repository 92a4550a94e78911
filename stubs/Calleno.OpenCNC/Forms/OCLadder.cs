// Stand-in: the kernel's ladder (PLC program) editor. It shows a ladder as rows of cells, moves its focus
// cell with the keys (OnFocusChanged), and edits, checks, searches and stores the ladder for the callers.
//
// Cell definitions (PutLadderXml), plain XML; a cell key is "C<group>N<code>", as in LadderConfig:
//   <Ladder>
//     <Cell Group="0" Key="C0N01" Type="LD" Hint="Normal open contact" Template="NormalOpenContact">
//       <Arg Type="Device" Title="CncLadder::Arg::Device" />
//     </Cell>
//   </Ladder>
// Template names the LADDER_TEMPLATE that PutTemplateCell puts. After the definitions the kernel's own
// ladder, <System>\Ladder\cnc.lad, is shown.
//
// Ladder file (Reload reads it, StoreLadderFile writes it), text, one ladder row a line:
//   ;text                        a comment row
//   @I005 Start button           the long comment of device I005 (not a row)
//   C0N01:I005|-||+C1N05:O010    a row of cells split by '|': "" empty, "-" horizontal line, KEY:arg,arg
//                                an element; a leading '+' adds a vertical line from the cell down
// Rows are counted from 0, columns from 0 to COLUMNS - 1. The focus cell's name is its one argument (a
// device such as "I005"), or its Type when it has none or several.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public enum LADDER_TEMPLATE
    {
        NormalOpenContact = 0,
        NormalCloseContact = 1,
        NormalOpenCoil = 2,
        PositiveEdgeTrigCoil = 3,
    }

    /// <summary>The ladder cell keys: "C" group "N" code, both hexadecimal.</summary>
    public static class LadderConfig
    {
        public const string szC0N00 = "C0N00";
        public const string szC0N01 = "C0N01";
        public const string szC0N02 = "C0N02";
        public const string szC0N03 = "C0N03";
        public const string szC0N08 = "C0N08";
        public const string szC0N09 = "C0N09";
        public const string szC0N0A = "C0N0A";
        public const string szC0N0B = "C0N0B";
        public const string szC0N0C = "C0N0C";
        public const string szC0N0D = "C0N0D";
        public const string szC0N0E = "C0N0E";
        public const string szC0N0F = "C0N0F";
        public const string szC0N10 = "C0N10";
        public const string szC0N11 = "C0N11";
        public const string szC0N12 = "C0N12";
        public const string szC0N13 = "C0N13";
        public const string szC0N14 = "C0N14";
        public const string szC0N15 = "C0N15";
        public const string szC0N16 = "C0N16";
        public const string szC0N17 = "C0N17";
        public const string szC1N05 = "C1N05";
        public const string szC1N07 = "C1N07";
        public const string szC1N0E = "C1N0E";
        public const string szC1N10 = "C1N10";
        public const string szC1N12 = "C1N12";
        public const string szC1N14 = "C1N14";
        public const string szC2N01 = "C2N01";
        public const string szC2N07 = "C2N07";
        public const string szC2N13 = "C2N13";
        public const string szC2N15 = "C2N15";
        public const string szC2N21 = "C2N21";
        public const string szC2N27 = "C2N27";
        public const string szC2N33 = "C2N33";
        public const string szC2N39 = "C2N39";
        public const string szC2N45 = "C2N45";
        public const string szC2N4B = "C2N4B";
        public const string szC2N57 = "C2N57";
        public const string szC2N5D = "C2N5D";
        public const string szC3N03 = "C3N03";
        public const string szC3N09 = "C3N09";
        public const string szC3N15 = "C3N15";
        public const string szC3N5E = "C3N5E";
        public const string szC3N62 = "C3N62";
        public const string szC3N66 = "C3N66";
        public const string szC3N6A = "C3N6A";
        public const string szC3N6C = "C3N6C";
        public const string szC3N6E = "C3N6E";
        public const string szC4N02 = "C4N02";
        public const string szC4N04 = "C4N04";
        public const string szC4N06 = "C4N06";
        public const string szC4N0A = "C4N0A";
        public const string szC4N0C = "C4N0C";
        public const string szC4N0E = "C4N0E";
        public const string szC4N15 = "C4N15";
        public const string szC4N5E = "C4N5E";
        public const string szC4N62 = "C4N62";
        public const string szC4N66 = "C4N66";
        public const string szC4N6A = "C4N6A";
        public const string szC4N6C = "C4N6C";
        public const string szC4N6E = "C4N6E";
        public const string szC4N70 = "C4N70";
        public const string szC4N72 = "C4N72";
        public const string szC5N06 = "C5N06";
        public const string szC5N0C = "C5N0C";
        public const string szC5N12 = "C5N12";
        public const string szC5N81 = "C5N81";
        public const string szC5N87 = "C5N87";
        public const string szC5N93 = "C5N93";
        public const string szC5N99 = "C5N99";
        public const string szC5NA5 = "C5NA5";
        public const string szC5NAB = "C5NAB";
        public const string szC6NC2 = "C6NC2";
        public const string szC6NC3 = "C6NC3";
        public const string szC6NC4 = "C6NC4";
        public const string szC6NC5 = "C6NC5";
        public const string szC6NE2 = "C6NE2";
        public const string szC6NE3 = "C6NE3";
        public const string szC6NE4 = "C6NE4";
        public const string szC6NE7 = "C6NE7";
        public const string szC7NC6 = "C7NC6";
        public const string szC7NC7 = "C7NC7";
        public const string szC7NC8 = "C7NC8";
        public const string szC7NC9 = "C7NC9";
        public const string szC7NE0 = "C7NE0";
        public const string szC7NE1 = "C7NE1";
        public const string szC7NE5 = "C7NE5";
        public const string szC7NE6 = "C7NE6";
        public const string szC7NE9 = "C7NE9";
        public const string szC7NEA = "C7NEA";
        public const string szC8NCA = "C8NCA";
        public const string szC8NCB = "C8NCB";
        public const string szC8NCF = "C8NCF";
        public const string szC8ND0 = "C8ND0";
        public const string szC8ND5 = "C8ND5";
        public const string szC8NFD = "C8NFD";
        public const string szC9NB0 = "C9NB0";
        public const string szC9NB8 = "C9NB8";
        public const string szC9NB9 = "C9NB9";
        public const string szC9NBB = "C9NBB";
        public const string szC9NBC = "C9NBC";
        public const string szC9NBD = "C9NBD";
        public const string szC9NBE = "C9NBE";
        public const string szC9ND7 = "C9ND7";
        public const string szCANDD8 = "CANDD8";
        public const string szCANDD9 = "CANDD9";
        public const string szCANDDA = "CANDDA";
        public const string szCANDDB = "CANDDB";
        public const string szCANDDC = "CANDDC";
        public const string szCANDDE = "CANDDE";
        public const string szCANDDF = "CANDDF";
        public const string szCANDEB = "CANDEB";
        public const string szCANDEC = "CANDEC";
        public const string szCENDF0 = "CENDF0";
        public const string szCENDF1 = "CENDF1";
    }

    public class OCLadder : Control
    {
        public class OnFocusChangedEventArgs : EventArgs
        {
            public string FocusCellName;

            public OnFocusChangedEventArgs(string szFocusCellName)
            {
                FocusCellName = szFocusCellName;
            }
        }

        public delegate void OnFocusChangedEventHandler(object sender, OnFocusChangedEventArgs e);

        public event OnFocusChangedEventHandler OnFocusChanged;

        private class CellDef
        {
            public string Group = "";
            public string Key = "";
            public string Type = "";
            public string Hint = "";
            public string Template = "";
            public readonly List<string> ArgTypes = new List<string>();
            public readonly List<string> ArgTitles = new List<string>();
        }

        private class Cell
        {
            public string Key = "";
            public List<string> Args = new List<string>();
            public bool HLine;
            public bool VLine;

            public Cell Clone()
            {
                Cell c = (Cell)MemberwiseClone();
                c.Args = new List<string>(Args);
                return c;
            }
        }

        private class Row
        {
            public string Comment;
            public readonly Cell[] Cells = new Cell[COLUMNS];

            public Row()
            {
                for (int i = 0; i < COLUMNS; i++)
                    Cells[i] = new Cell();
            }
        }

        public const int COLUMNS = 10;
        private const int CELL_WIDTH = 72;
        private const int CELL_HEIGHT = 40;

        private readonly Dictionary<string, CellDef> m_Defs = new Dictionary<string, CellDef>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_LongComments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private List<Row> m_Rows = new List<Row>();
        private Cell m_TempCell;
        private string m_szFind = "";
        private int m_nCol;
        private int m_nRow;
        private int m_nTopRow;
        private float m_fHStretch = 1;
        private float m_fVStretch = 1;
        private bool m_bRefreshEnabled = true;
        private Color m_SelectColor = Color.Yellow;
        private BorderStyle m_BorderStyle = BorderStyle.None;

        public OCLadder()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>The kernel's own refresh of the devices' states; the ladder is drawn whatever it says.</summary>
        public bool RefreshEnabled
        {
            get { return m_bRefreshEnabled; }
            set { m_bRefreshEnabled = value; Invalidate(); }
        }

        /// <summary>The background of the focus cell.</summary>
        public Color SelectColor
        {
            get { return m_SelectColor; }
            set { m_SelectColor = value; Invalidate(); }
        }

        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set { m_BorderStyle = value; Invalidate(); }
        }

        /// <summary>Scales the cells.</summary>
        public void SetCellSize(float fHStretch, float fVStretch)
        {
            m_fHStretch = fHStretch;
            m_fVStretch = fVStretch;
            Invalidate();
        }

        #region Files
        /// <summary>Reads the cell definitions (none when the file is missing), then shows the kernel's ladder.</summary>
        public void PutLadderXml(string szFile)
        {
            m_Defs.Clear();
            if (File.Exists(Cnc.LocalPath(szFile)))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Cnc.LocalPath(szFile));
                foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("Cell"))
                {
                    CellDef def = new CellDef();
                    def.Group = e.GetAttribute("Group");
                    def.Key = e.GetAttribute("Key");
                    def.Type = e.GetAttribute("Type");
                    def.Hint = e.GetAttribute("Hint");
                    def.Template = e.GetAttribute("Template");
                    foreach (XmlElement arg in e.GetElementsByTagName("Arg"))
                    {
                        def.ArgTypes.Add(arg.GetAttribute("Type"));
                        def.ArgTitles.Add(arg.GetAttribute("Title"));
                    }
                    m_Defs[def.Key] = def;
                }
            }
            Reload(Cnc.LookupCncDirs("System") + "\\Ladder\\cnc.lad");
        }

        /// <summary>Shows the ladder of szFile (an empty ladder when it is missing); the focus goes to the first cell.</summary>
        public void Reload(string szFile)
        {
            m_Rows = new List<Row>();
            m_LongComments.Clear();
            if (File.Exists(Cnc.LocalPath(szFile)))
                foreach (string szLine in File.ReadAllLines(Cnc.LocalPath(szFile), Encoding.Default))
                    ParseLine(szLine);
            if (m_Rows.Count == 0)
                m_Rows.Add(new Row());
            m_nTopRow = 0;
            MoveFocus(0, 0);
        }

        private void ParseLine(string szLine)
        {
            Row row = new Row();
            if (szLine.StartsWith("@"))
            {
                int nSpace = szLine.IndexOf(' ');
                if (nSpace > 1)
                    m_LongComments[szLine.Substring(1, nSpace - 1)] = szLine.Substring(nSpace + 1);
                return;
            }
            if (szLine.StartsWith(";"))
                row.Comment = szLine.Substring(1);
            else
            {
                string[] cells = szLine.Split('|');
                for (int i = 0; i < cells.Length && i < COLUMNS; i++)
                {
                    string s = cells[i].Trim();
                    Cell c = row.Cells[i];
                    c.VLine = s.StartsWith("+");
                    if (c.VLine)
                        s = s.Substring(1);
                    c.HLine = s == "-";
                    if (s.Length == 0 || c.HLine)
                        continue;
                    int nColon = s.IndexOf(':');
                    c.Key = nColon < 0 ? s : s.Substring(0, nColon);
                    if (nColon >= 0)
                        c.Args = new List<string>(s.Substring(nColon + 1).Split(','));
                }
            }
            m_Rows.Add(row);
        }

        /// <summary>Writes the ladder to szFile; false when it cannot be written.</summary>
        public bool StoreLadderFile(string szFile)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> comment in m_LongComments)
                lines.Add("@" + comment.Key + " " + comment.Value);
            foreach (Row row in m_Rows)
            {
                if (row.Comment != null)
                {
                    lines.Add(";" + row.Comment);
                    continue;
                }
                string[] cells = new string[COLUMNS];
                for (int i = 0; i < COLUMNS; i++)
                {
                    Cell c = row.Cells[i];
                    cells[i] = (c.VLine ? "+" : "") + (c.HLine ? "-" : c.Key) + (c.Key.Length > 0 && c.Args.Count > 0 ? ":" + string.Join(",", c.Args.ToArray()) : "");
                }
                lines.Add(string.Join("|", cells).TrimEnd('|'));
            }
            try
            {
                File.WriteAllLines(Cnc.LocalPath(szFile), lines.ToArray(), Encoding.Default);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The first row (from 1) with an element of no definition, a wrong number of arguments or an empty one; 0 when there is none.</summary>
        public int GetSyntaxErrorLine()
        {
            for (int nRow = 0; nRow < m_Rows.Count; nRow++)
                for (int nCol = 0; m_Rows[nRow].Comment == null && nCol < COLUMNS; nCol++)
                {
                    Cell c = m_Rows[nRow].Cells[nCol];
                    if (c.Key.Length == 0)
                        continue;
                    CellDef def = Def(c);
                    if (def == null || c.Args.Count != def.ArgTypes.Count || c.Args.Contains(""))
                        return nRow + 1;
                }
            return 0;
        }
        #endregion

        #region Cells
        private Cell CellAt(int nCol, int nRow)
        {
            if (nRow < 0 || nRow >= m_Rows.Count || nCol < 0 || nCol >= COLUMNS || m_Rows[nRow].Comment != null)
                return null;
            return m_Rows[nRow].Cells[nCol];
        }

        private CellDef Def(Cell c)
        {
            CellDef def;
            return c != null && m_Defs.TryGetValue(c.Key, out def) ? def : null;
        }

        public int GetCurrentCol()
        {
            return m_nCol;
        }

        public int GetCurrentRow()
        {
            return m_nRow;
        }

        public int GetTotalRows()
        {
            return m_Rows.Count;
        }

        /// <summary>True when the position holds an element (not a line, an empty cell or a comment).</summary>
        public bool IsCell(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            return c != null && c.Key.Length > 0;
        }

        public bool IsCommentLine(int nRow)
        {
            return nRow >= 0 && nRow < m_Rows.Count && m_Rows[nRow].Comment != null;
        }

        public string GetCellKey(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            return c == null ? "" : c.Key;
        }

        /// <summary>The element's group number; "-1" for no element or one of no definition.</summary>
        public string GetCellGroup(int nCol, int nRow)
        {
            CellDef def = Def(CellAt(nCol, nRow));
            return def == null ? "-1" : def.Group;
        }

        public string GetCellType(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            CellDef def = Def(c);
            return def != null ? def.Type : c == null ? "" : c.Key;
        }

        public string GetCellHint(int nCol, int nRow)
        {
            CellDef def = Def(CellAt(nCol, nRow));
            return def == null ? "" : def.Hint;
        }

        public int GetArgsNum(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            CellDef def = Def(c);
            return def != null ? def.ArgTypes.Count : c == null ? 0 : c.Args.Count;
        }

        public List<string> GetArgsTypesList(int nCol, int nRow)
        {
            return ArgsList(nCol, nRow, true);
        }

        public List<string> GetArgsTitlesList(int nCol, int nRow)
        {
            return ArgsList(nCol, nRow, false);
        }

        private List<string> ArgsList(int nCol, int nRow, bool bTypes)
        {
            CellDef def = Def(CellAt(nCol, nRow));
            List<string> list = new List<string>();
            for (int i = 0; i < GetArgsNum(nCol, nRow); i++)
                list.Add(def == null ? "" : bTypes ? def.ArgTypes[i] : def.ArgTitles[i]);
            return list;
        }

        /// <summary>The element's argument values, one for each argument ("" when not set).</summary>
        public List<string> GetArgsValsList(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            List<string> list = new List<string>();
            for (int i = 0; i < GetArgsNum(nCol, nRow); i++)
                list.Add(i < c.Args.Count ? c.Args[i] : "");
            return list;
        }

        /// <summary>Sets the arguments from "a,b"; false when there is no element or the count differs from its definition.</summary>
        public bool SetCellArgs(int nCol, int nRow, string szArgs)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null || c.Key.Length == 0)
                return false;
            List<string> args = new List<string>(szArgs.Split(','));
            if (args.Count != GetArgsNum(nCol, nRow))
                return false;
            c.Args = args;
            RaiseFocusChanged();
            return true;
        }

        /// <summary>The long comment of a device, "" when it has none.</summary>
        public string GetCurrentCellLongComment(string szName)
        {
            string szComment;
            return m_LongComments.TryGetValue(szName, out szComment) ? szComment : "";
        }

        /// <summary>Puts the element that the definitions give for eTemplate, with empty arguments, on an empty cell or a line.</summary>
        public bool PutTemplateCell(int nCol, int nRow, LADDER_TEMPLATE eTemplate)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null || c.Key.Length > 0)
                return false;
            foreach (CellDef def in m_Defs.Values)
                if (def.Template == eTemplate.ToString())
                {
                    c.Key = def.Key;
                    c.HLine = false;
                    c.Args = new List<string>();
                    for (int i = 0; i < def.ArgTypes.Count; i++)
                        c.Args.Add("");
                    Changed();
                    return true;
                }
            return false;
        }

        public void DeleteCellContent(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null)
                return;
            c.Key = "";
            c.Args = new List<string>();
            c.HLine = false;
            Changed();
        }

        public void CopyCellToTemp(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            if (c != null)
                m_TempCell = c.Clone();
        }

        /// <summary>Puts the copied cell's content; false when nothing was copied or the position is no cell.</summary>
        public bool PasteCellFromTemp(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null || m_TempCell == null)
                return false;
            bool bVLine = c.VLine;
            m_Rows[nRow].Cells[nCol] = m_TempCell.Clone();
            m_Rows[nRow].Cells[nCol].VLine = bVLine;
            Changed();
            return true;
        }

        public void InsertEmptyRow(int nRow)
        {
            m_Rows.Insert(Math.Max(0, Math.Min(nRow, m_Rows.Count)), new Row());
            Changed();
        }

        /// <summary>Draws a horizontal line through an empty cell.</summary>
        public void InsertHorizontalLine(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null || c.Key.Length > 0)
                return;
            c.HLine = true;
            Changed();
        }

        /// <summary>Links the cell to the one below; false on a comment row or the last row.</summary>
        public bool InsertVerticallLine(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null || nRow + 1 >= m_Rows.Count)
                return false;
            c.VLine = true;
            Changed();
            return true;
        }

        public void DeleteVerticallLine(int nCol, int nRow)
        {
            Cell c = CellAt(nCol, nRow);
            if (c == null)
                return;
            c.VLine = false;
            Changed();
        }

        private void Changed()
        {
            Invalidate();
            RaiseFocusChanged();
        }
        #endregion

        #region Focus and search
        /// <summary>Moves the focus to the cell and shows its row.</summary>
        public void ScrollTo(int nCol, int nRow)
        {
            MoveFocus(nCol, nRow);
        }

        private void MoveFocus(int nCol, int nRow)
        {
            m_nCol = Math.Max(0, Math.Min(nCol, COLUMNS - 1));
            m_nRow = Math.Max(0, Math.Min(nRow, m_Rows.Count - 1));
            if (m_nRow < m_nTopRow)
                m_nTopRow = m_nRow;
            else if (m_nRow >= m_nTopRow + VisibleRows)
                m_nTopRow = m_nRow - VisibleRows + 1;
            Invalidate();
            RaiseFocusChanged();
        }

        private void RaiseFocusChanged()
        {
            if (OnFocusChanged == null)
                return;
            Cell c = CellAt(m_nCol, m_nRow);
            string szName = "";
            if (c != null && c.Key.Length > 0)
                szName = c.Args.Count == 1 ? c.Args[0] : GetCellType(m_nCol, m_nRow);
            OnFocusChanged(this, new OnFocusChangedEventArgs(szName));
        }

        /// <summary>Moves the focus to the next cell that has szAddress as an argument; 1 when found, else 0.</summary>
        public int Find(string szAddress)
        {
            m_szFind = szAddress.Trim();
            return Search(1);
        }

        public int FindNext()
        {
            return Search(1);
        }

        public int FindPrev()
        {
            return Search(-1);
        }

        /// <summary>Searches from the focus cell (not it) in nStep direction, round the ladder.</summary>
        private int Search(int nStep)
        {
            int nCount = m_Rows.Count * COLUMNS;
            int nAt = m_nRow * COLUMNS + m_nCol;
            for (int i = 1; m_szFind.Length > 0 && i <= nCount; i++)
            {
                int n = ((nAt + nStep * i) % nCount + nCount) % nCount;
                Cell c = CellAt(n % COLUMNS, n / COLUMNS);
                if (c != null && c.Key.Length > 0 && c.Args.Exists(delegate(string a) { return string.Compare(a.Trim(), m_szFind, StringComparison.OrdinalIgnoreCase) == 0; }))
                {
                    MoveFocus(n % COLUMNS, n / COLUMNS);
                    return 1;
                }
            }
            return 0;
        }

        private int CellWidth
        {
            get { return Math.Max(1, (int)(CELL_WIDTH * m_fHStretch)); }
        }

        private int CellHeight
        {
            get { return Math.Max(1, (int)(CELL_HEIGHT * m_fVStretch)); }
        }

        private int VisibleRows
        {
            get { return Math.Max(1, Height / CellHeight); }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left: MoveFocus(m_nCol - 1, m_nRow); break;
                case Keys.Right: MoveFocus(m_nCol + 1, m_nRow); break;
                case Keys.Up: MoveFocus(m_nCol, m_nRow - 1); break;
                case Keys.Down: MoveFocus(m_nCol, m_nRow + 1); break;
                case Keys.PageUp: MoveFocus(m_nCol, m_nRow - VisibleRows); break;
                case Keys.PageDown: MoveFocus(m_nCol, m_nRow + VisibleRows); break;
                case Keys.Home: MoveFocus(0, m_nRow); break;
                case Keys.End: MoveFocus(COLUMNS - 1, m_nRow); break;
                default: return;
            }
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            MoveFocus(e.X / CellWidth, m_nTopRow + e.Y / CellHeight);
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int w = CellWidth, h = CellHeight;
            using (Pen pen = new Pen(ForeColor))
            using (Brush select = new SolidBrush(m_SelectColor))
                for (int nRow = m_nTopRow, y = 0; nRow < m_Rows.Count && y < Height; nRow++, y += h)
                {
                    Row row = m_Rows[nRow];
                    if (nRow == m_nRow)
                        g.FillRectangle(select, m_nCol * w, y, w, h);
                    g.DrawLine(pen, 0, y, 0, y + h);
                    if (row.Comment != null)
                    {
                        TextRenderer.DrawText(g, row.Comment, Font, new Point(4, y + 2), ForeColor);
                        continue;
                    }
                    for (int nCol = 0; nCol < COLUMNS; nCol++)
                    {
                        Cell c = row.Cells[nCol];
                        int x = nCol * w;
                        if (c.HLine)
                            g.DrawLine(pen, x, y + h / 2, x + w, y + h / 2);
                        if (c.VLine)
                            g.DrawLine(pen, x + w - 1, y + h / 2, x + w - 1, y + h + h / 2);
                        if (c.Key.Length == 0)
                            continue;
                        g.DrawRectangle(pen, x + 4, y + 4, w - 8, h - 8);
                        string szArgs = string.Join(",", c.Args.ToArray());
                        TextRenderer.DrawText(g, GetCellType(nCol, nRow) + "\n" + szArgs, Font, new Rectangle(x + 4, y + 4, w - 8, h - 8), ForeColor,
                            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    }
                }
            if (m_BorderStyle != BorderStyle.None)
                ControlPaint.DrawBorder3D(g, ClientRectangle, m_BorderStyle == BorderStyle.Fixed3D ? Border3DStyle.Sunken : Border3DStyle.Flat);
        }
    }
}
