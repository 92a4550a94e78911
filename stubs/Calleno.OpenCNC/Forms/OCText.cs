// Stand-in: the kernel's NC-program text view/editor: its operating mode, and a file (or the part of it
// between two marks) loaded as lines that the callers read, search, show from LineNo and save. A text
// position is line * 256 + column, as the kernel gives it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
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

        private const int LINE_WIDTH = 256;

        public EOpMode OpMode = EOpMode.Read;
        public bool isEditable;
        private List<string> m_Lines = new List<string>();
        private string m_szFileName = "";
        private int m_nStartLine;
        private int m_nLineNo;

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

        /// <summary>The current line, from 0; the view shows the lines from it.</summary>
        public int LineNo
        {
            get { return m_nLineNo; }
            set { m_nLineNo = Math.Max(0, Math.Min(value, m_Lines.Count - 1)); Invalidate(); }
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
            int nFrom = 0;
            if (szFrom != "BOF")
            {
                nFrom = FindMark(lines, szFrom, 0);
                if (nFrom < 0)
                    throw new ArgumentException(szFrom + " is not in " + szFile);
            }
            int nTo = szTo == "EOF" ? -1 : FindMark(lines, szTo, nFrom + 1);
            if (nTo < 0)
                nTo = lines.Length;
            m_Lines = new List<string>(lines).GetRange(nFrom, nTo - nFrom);
            m_szFileName = szFile;
            m_nStartLine = nFrom;
            m_nLineNo = 0;
            Invalidate();
        }

        private static int FindMark(string[] lines, string szMark, int nStart)
        {
            for (int i = nStart; i < lines.Length; i++)
                if (lines[i].TrimStart().StartsWith(szMark))
                    return i;
            return -1;
        }

        public void SaveFile(string szFile)
        {
            File.WriteAllLines(szFile, m_Lines.ToArray(), Encoding.Default);
            m_szFileName = szFile;
        }

        /// <summary>The position of the first szText at or after nStart and before nEnd, or -1.</summary>
        public int Find(string szText, int nStart, int nEnd)
        {
            for (int nLine = Math.Max(0, nStart / LINE_WIDTH); nLine < m_Lines.Count; nLine++)
            {
                int nCol = nLine == nStart / LINE_WIDTH ? nStart % LINE_WIDTH : 0;
                int nAt = nCol < m_Lines[nLine].Length ? m_Lines[nLine].IndexOf(szText, nCol, StringComparison.Ordinal) : -1;
                if (nAt >= 0)
                {
                    long nPos = (long)nLine * LINE_WIDTH + nAt;
                    return nPos < nEnd ? (int)nPos : -1;
                }
            }
            return -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int nHeight = Font.Height;
            for (int i = m_nLineNo, y = 0; i < m_Lines.Count && y < Height; i++, y += nHeight)
                TextRenderer.DrawText(e.Graphics, m_Lines[i], Font, new Point(0, y), ForeColor);
        }
    }
}
