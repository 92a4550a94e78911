// Stand-in: the kernel's NC-program text view/editor: its operating mode, and a file (or the part of it
// between two marks) loaded as lines that the callers read, search, edit, show from LineNo and save. A
// text position is line * 256 + column, as the kernel gives it; a selection runs from SelectionStart over
// SelectionLength positions, so 256 from a line's start takes the whole line with its end. A position past
// a line's end stands for the line's end. The caret is at the selection's end (at SelectionStart when nothing
// is selected; a selection is made from its start): LineNo and Col are its line and column. Keys: arrows,
// Home/End and PageUp/PageDown move the caret; when isEditable and the mode is EDIT or AlwaysEdit, typed
// characters, Back, Delete and Enter edit the text. OnSelChanged is raised whenever the caret or the
// selection changes. Text is the whole text (lines joined by "\r\n"). The caret line is drawn
// on BarColor, keywords in their colors; ModifyColor and ErrCodeColor are kept.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCText : Control
    {
        public enum EOpMode
        {
            Read = 0,
            Broswer = 1,
            OP_BROWSEMODE = 1,
            EDIT = 2,
            OP_EDITMODE = 2,
            AlwaysEdit = 3,
            SEL = 4,
            Follow = 5,
            Cursor_Locked = 6,
        }

        private class Keyword
        {
            public string Text;
            public bool IsPrefix;
            public Color Color;
        }

        private const int LINE_WIDTH = 256;
        private static readonly string[] LINE_BREAKS = new string[] { "\r\n", "\r", "\n" };

        public EOpMode OpMode = EOpMode.Read;
        public bool isEditable;
        public bool Modified;
        public Color BarColor = Color.LightBlue;
        public Color ModifyColor = Color.Blue;
        public Color ErrCodeColor = Color.Red;
        public event EventHandler OnSelChanged;
        private List<string> m_Lines = new List<string>();
        private readonly List<Keyword> m_Keywords = new List<Keyword>();
        private string m_szFileName = "";
        private string m_szFrom = "BOF";
        private string m_szTo = "EOF";
        private int m_nStartLine;
        private int m_nSelStart;
        private int m_nSelLength;
        private int m_nTopLine;
        private BorderStyle m_BorderStyle = BorderStyle.None;

        public OCText()
        {
            m_Lines.Add("");
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public string FileName
        {
            get { return m_szFileName; }
        }

        /// <summary>The file line (from 0) where the loaded part begins.</summary>
        public int StartLine
        {
            get { return m_nStartLine; }
        }

        public int LineCount
        {
            get { return m_Lines.Count; }
        }

        public IList<string> LineText
        {
            get { return m_Lines.AsReadOnly(); }
        }

        /// <summary>The caret's line, from 0; setting it puts the caret at that line's start.</summary>
        public int LineNo
        {
            get { return (m_nSelStart + m_nSelLength) / LINE_WIDTH; }
            set { SelectionStart = Math.Max(0, value) * LINE_WIDTH; }
        }

        /// <summary>The caret's column, from 0.</summary>
        public int Col
        {
            get { return (m_nSelStart + m_nSelLength) % LINE_WIDTH; }
        }

        /// <summary>Setting it moves the caret (to the nearest text position) and empties the selection.</summary>
        public int SelectionStart
        {
            get { return m_nSelStart; }
            set { Select(Clamp(value), 0); }
        }

        public int SelectionLength
        {
            get { return m_nSelLength; }
            set { Select(m_nSelStart, Math.Max(0, Clamp((long)m_nSelStart + value) - m_nSelStart)); }
        }

        /// <summary>The selected text; setting it replaces the selection ("\r" or "\n" breaks a line) and puts the caret after it.</summary>
        public string SelectionText
        {
            get
            {
                int nEnd = m_nSelStart + m_nSelLength;
                int nLine = m_nSelStart / LINE_WIDTH, nEndLine = nEnd / LINE_WIDTH;
                if (nLine == nEndLine)
                    return m_Lines[nLine].Substring(m_nSelStart % LINE_WIDTH, m_nSelLength);
                StringBuilder sb = new StringBuilder(m_Lines[nLine].Substring(m_nSelStart % LINE_WIDTH));
                for (int i = nLine + 1; i <= nEndLine; i++)
                    sb.Append("\r\n").Append(i == nEndLine ? m_Lines[i].Substring(0, nEnd % LINE_WIDTH) : m_Lines[i]);
                return sb.ToString();
            }
            set
            {
                int nEnd = m_nSelStart + m_nSelLength;
                int nLine = m_nSelStart / LINE_WIDTH, nEndLine = nEnd / LINE_WIDTH;
                string szHead = m_Lines[nLine].Substring(0, m_nSelStart % LINE_WIDTH);
                string szTail = m_Lines[nEndLine].Substring(nEnd % LINE_WIDTH);
                string[] parts = (value == null ? "" : value).Split(LINE_BREAKS, StringSplitOptions.None);
                m_Lines.RemoveRange(nLine, nEndLine - nLine + 1);
                parts[0] = szHead + parts[0];
                int nCaret = (nLine + parts.Length - 1) * LINE_WIDTH + parts[parts.Length - 1].Length;
                parts[parts.Length - 1] += szTail;
                m_Lines.InsertRange(nLine, parts);
                Modified = true;
                Select(nCaret, 0);
            }
        }

        /// <summary>The whole text; setting it replaces the text (a break at its end ends the last line, as in a file).</summary>
        public override string Text
        {
            get { return m_Lines == null ? "" : string.Join("\r\n", m_Lines.ToArray()); }
            set
            {
                if (m_Lines == null)
                    return;
                m_Lines = new List<string>((value == null ? "" : value).Split(LINE_BREAKS, StringSplitOptions.None));
                if (m_Lines.Count > 1 && m_Lines[m_Lines.Count - 1].Length == 0)
                    m_Lines.RemoveAt(m_Lines.Count - 1);
                Modified = true;
                Select(0, 0);
            }
        }

        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set { m_BorderStyle = value; Invalidate(); }
        }

        /// <summary>Colors the words that are szKeyword (or, with bIsPrefix, start with it).</summary>
        public void AddKeyword(string szKeyword, bool bIsPrefix, Color color)
        {
            Keyword k = new Keyword();
            k.Text = szKeyword;
            k.IsPrefix = bIsPrefix;
            k.Color = color;
            m_Keywords.Add(k);
            Invalidate();
        }

        public void LoadFile(string szFile)
        {
            LoadFile(szFile, "BOF", "EOF");
        }

        /// <summary>
        /// Loads the lines from the one that starts with szFrom up to, not with, the next one that starts
        /// with szTo; "BOF" and "EOF" are the file's ends. A missing file or start mark throws.
        /// </summary>
        public void LoadFile(string szFile, string szFrom, string szTo)
        {
            string[] lines = File.ReadAllLines(szFile, Encoding.Default);
            int nFrom, nTo;
            FindPart(lines, szFrom, szTo, out nFrom, out nTo);
            if (nFrom < 0)
                throw new ArgumentException(szFrom + " is not in " + szFile);
            m_Lines = new List<string>(lines).GetRange(nFrom, nTo - nFrom);
            if (m_Lines.Count == 0)
                m_Lines.Add("");
            m_szFileName = szFile;
            m_szFrom = szFrom;
            m_szTo = szTo;
            m_nStartLine = nFrom;
            m_nTopLine = 0;
            Modified = false;
            Select(0, 0);
        }

        /// <summary>Loads the same file and part again.</summary>
        public void ReloadFile()
        {
            LoadFile(m_szFileName, m_szFrom, m_szTo);
        }

        /// <summary>Empties the text.</summary>
        public void Clear()
        {
            if (m_Lines.Count > 1 || m_Lines[0].Length > 0)
                Modified = true;
            m_Lines = new List<string>();
            m_Lines.Add("");
            m_nTopLine = 0;
            Select(0, 0);
        }

        /// <summary>
        /// Writes the text. A part loaded between marks replaces the same part of szFile (the rest of the
        /// file stays); the whole text is written when the file or the part is not there.
        /// </summary>
        public void SaveFile(string szFile)
        {
            List<string> lines = new List<string>(m_Lines);
            if ((m_szFrom != "BOF" || m_szTo != "EOF") && File.Exists(szFile))
            {
                string[] old = File.ReadAllLines(szFile, Encoding.Default);
                int nFrom, nTo;
                FindPart(old, m_szFrom, m_szTo, out nFrom, out nTo);
                if (nFrom >= 0)
                {
                    lines.InsertRange(0, new List<string>(old).GetRange(0, nFrom));
                    lines.AddRange(new List<string>(old).GetRange(nTo, old.Length - nTo));
                }
            }
            File.WriteAllLines(szFile, lines.ToArray(), Encoding.Default);
            m_szFileName = szFile;
            Modified = false;
        }

        private static void FindPart(string[] lines, string szFrom, string szTo, out int nFrom, out int nTo)
        {
            nFrom = szFrom == "BOF" ? 0 : FindMark(lines, szFrom, 0);
            nTo = szTo == "EOF" || nFrom < 0 ? -1 : FindMark(lines, szTo, nFrom + 1);
            if (nTo < 0)
                nTo = lines.Length;
        }

        private static int FindMark(string[] lines, string szMark, int nStart)
        {
            for (int i = nStart; i < lines.Length; i++)
                if (lines[i].TrimStart().StartsWith(szMark))
                    return i;
            return -1;
        }

        /// <summary>The position of the first szText at or after nStart and before nEnd, or -1; a match is selected.</summary>
        public int Find(string szText, int nStart, int nEnd)
        {
            for (int nLine = Math.Max(0, nStart / LINE_WIDTH); nLine < m_Lines.Count; nLine++)
            {
                int nCol = nLine == nStart / LINE_WIDTH ? nStart % LINE_WIDTH : 0;
                int nAt = nCol < m_Lines[nLine].Length ? m_Lines[nLine].IndexOf(szText, nCol, StringComparison.Ordinal) : -1;
                if (nAt >= 0)
                {
                    long nPos = (long)nLine * LINE_WIDTH + nAt;
                    if (nPos >= nEnd)
                        return -1;
                    Select((int)nPos, szText.Length);
                    return (int)nPos;
                }
            }
            return -1;
        }

        /// <summary>The line (from 0) of the first block numbered N nNCode, or -1.</summary>
        public int FindNCode(int nNCode)
        {
            Regex regex = new Regex(@"^\s*/?\s*N(\d+)", RegexOptions.IgnoreCase);
            for (int i = 0; i < m_Lines.Count; i++)
            {
                Match m = regex.Match(m_Lines[i]);
                int n;
                if (m.Success && int.TryParse(m.Groups[1].Value, out n) && n == nNCode)
                    return i;
            }
            return -1;
        }

        /// <summary>The text position nearest to nPos.</summary>
        private int Clamp(long nPos)
        {
            long nLine = Math.Max(0, Math.Min(nPos / LINE_WIDTH, m_Lines.Count - 1));
            long nCol = nPos < 0 ? 0 : nPos / LINE_WIDTH > nLine ? m_Lines[(int)nLine].Length : Math.Min(nPos % LINE_WIDTH, m_Lines[(int)nLine].Length);
            return (int)(nLine * LINE_WIDTH + nCol);
        }

        private void Select(int nStart, int nLength)
        {
            m_nSelStart = nStart;
            m_nSelLength = nLength;
            int nRows = Math.Max(1, Height / Math.Max(1, Font.Height));
            int nLine = nStart / LINE_WIDTH;
            if (nLine < m_nTopLine)
                m_nTopLine = nLine;
            else if (nLine >= m_nTopLine + nRows)
                m_nTopLine = nLine - nRows + 1;
            Invalidate();
            if (OnSelChanged != null)
                OnSelChanged(this, EventArgs.Empty);
        }

        private bool CanEdit
        {
            get { return isEditable && (OpMode == EOpMode.EDIT || OpMode == EOpMode.AlwaysEdit); }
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
            int nLine = LineNo, nCol = Col;
            int nRows = Math.Max(1, Height / Math.Max(1, Font.Height));
            switch (e.KeyCode)
            {
                case Keys.Left:
                    SelectionStart = nCol > 0 ? nLine * LINE_WIDTH + nCol - 1 : nLine > 0 ? (nLine - 1) * LINE_WIDTH + m_Lines[nLine - 1].Length : 0;
                    break;
                case Keys.Right:
                    SelectionStart = nCol < m_Lines[nLine].Length ? nLine * LINE_WIDTH + nCol + 1 : (nLine + 1) * LINE_WIDTH;
                    break;
                case Keys.Up:
                    SelectionStart = Math.Max(0, nLine - 1) * LINE_WIDTH + nCol;
                    break;
                case Keys.Down:
                    SelectionStart = (nLine + 1) * LINE_WIDTH + nCol;
                    break;
                case Keys.PageUp:
                    SelectionStart = Math.Max(0, nLine - nRows) * LINE_WIDTH;
                    break;
                case Keys.PageDown:
                    SelectionStart = (nLine + nRows) * LINE_WIDTH;
                    break;
                case Keys.Home:
                    SelectionStart = nLine * LINE_WIDTH;
                    break;
                case Keys.End:
                    SelectionStart = nLine * LINE_WIDTH + LINE_WIDTH - 1;
                    break;
                case Keys.Delete:
                case Keys.Back:
                    if (!CanEdit)
                        return;
                    if (m_nSelLength == 0)
                    {
                        int nFrom = e.KeyCode == Keys.Back ? Clamp(nCol > 0 ? m_nSelStart - 1 : (long)(nLine - 1) * LINE_WIDTH + LINE_WIDTH - 1) : m_nSelStart;
                        int nTo = e.KeyCode == Keys.Back ? m_nSelStart : Clamp(nCol < m_Lines[nLine].Length ? m_nSelStart + 1 : (long)(nLine + 1) * LINE_WIDTH);
                        if (nFrom == nTo)
                            return;
                        m_nSelStart = nFrom;
                        m_nSelLength = nTo - nFrom;
                    }
                    SelectionText = "";
                    break;
                case Keys.Enter:
                    if (CanEdit)
                        SelectionText = "\r";
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (CanEdit && e.KeyChar >= ' ' && e.KeyChar != (char)127)
            {
                SelectionText = e.KeyChar.ToString();
                e.Handled = true;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int nHeight = Font.Height;
            for (int i = m_nTopLine, y = 0; i < m_Lines.Count && y < Height; i++, y += nHeight)
            {
                if (i == LineNo)
                    using (Brush bar = new SolidBrush(BarColor))
                        g.FillRectangle(bar, 0, y, Width, nHeight);
                int x = 0;
                foreach (string szWord in Regex.Split(m_Lines[i], @"(\s+)"))
                {
                    if (szWord.Length == 0)
                        continue;
                    TextRenderer.DrawText(g, szWord, Font, new Point(x, y), WordColor(szWord), TextFormatFlags.NoPadding);
                    x += TextRenderer.MeasureText(g, szWord, Font, Size.Empty, TextFormatFlags.NoPadding).Width;
                }
                if (i == LineNo && Focused)
                {
                    string szHead = m_Lines[i].Substring(0, Col);
                    int nX = TextRenderer.MeasureText(g, szHead, Font, Size.Empty, TextFormatFlags.NoPadding).Width;
                    using (Pen caret = new Pen(ForeColor))
                        g.DrawLine(caret, nX, y, nX, y + nHeight - 1);
                }
            }
            if (m_BorderStyle != BorderStyle.None)
                ControlPaint.DrawBorder3D(g, ClientRectangle, m_BorderStyle == BorderStyle.Fixed3D ? Border3DStyle.Sunken : Border3DStyle.Flat);
        }

        private Color WordColor(string szWord)
        {
            foreach (Keyword k in m_Keywords)
                if (k.IsPrefix ? szWord.StartsWith(k.Text, StringComparison.OrdinalIgnoreCase) : string.Compare(szWord, k.Text, StringComparison.OrdinalIgnoreCase) == 0)
                    return k.Color;
            return ForeColor;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
