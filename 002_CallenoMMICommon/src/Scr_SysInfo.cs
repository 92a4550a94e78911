#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using OCNC = Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

#endregion

namespace Calleno.MMICommon
{
    public class Scr_SysInfo : ScreenBase
    {
        #region data

        /// <summary>
        /// Picks which match predicate and search strategy LogFindNext uses; Date starts at 1 and
        /// the rest follow as 2 to 5.
        /// </summary>
        private enum LogFindMode : ushort
        {
            Date = 1,
            Time,
            TimeNextPrev,
            IBit,
            Alarm,
        }


        private const int m_nGridSystemDataMaxPage = 6;

        private const int m_nTimerCounterPage = 4;

        /// <summary>
        /// Browser that hosts the table page; every cell is reached through ComponentProperty keys
        /// built from column and row numbers.
        /// </summary>
        private OCBrowser m_ocbDiagTable;


        private byte[] m_BitsData = new byte[260];

        /// <summary>
        /// Created lazily by LogPage, rewound by DoDisplayLogData and dropped by ExitLogData; each
        /// ReadNext call continues where the previous one stopped.
        /// </summary>
        private OPLogReader m_OPLogReader = null;

        /// <summary>
        /// Pages read so far; entry n holds the records of page n, so a page is only available once
        /// every page before it has been read.
        /// </summary>
        private List<TOPLog[]> m_TOPLogList = null;

        /// <summary>
        /// Static so the method-group predicates passed to MMIArray can read it; LogFindNext
        /// overwrites it only when it is given a non-empty condition.
        /// </summary>
        private static TOPLog m_LogFinding;

        /// <summary>
        /// Date of the current date-and-time search; FindDateTimeStamp treats any other date record
        /// as the edge of that day.
        /// </summary>
        private static TOPLog m_LogFoundDate;

        /// <summary>
        /// Current search hit as a page index and an index inside that page's array; a data index
        /// of -1 means no hit yet, and the first search then starts at index 0.
        /// </summary>
        private int m_nLogFoundPageIndex = -1;
        private int m_nLogFoundDataIndex = -1;
        /// <summary>
        /// Records requested per ReadNext; LogPage lays out and numbers cells assuming 80, so
        /// changing this alone would misplace records.
        /// </summary>
        private uint m_nCountPerPage = 80;
        /// <summary>
        /// Page count as the ceiling of a record count over 80; for example, 161 records give 2
        /// full pages plus 1 partial page, so 3.
        /// </summary>
        private int m_nGridLogDataMaxPage;
        private int m_nLogDataPageIndex;
        /// <summary>
        /// Help page shown by F9; when empty, the default diagnostic page is used.
        /// </summary>
        private string m_szHelpName = "";

        #endregion

        #region CTOR&DTOR

        /// <summary>
        /// Only registers the action handlers; the controls are built later in On_Init.
        /// </summary>
        public Scr_SysInfo()
        {
            CreateScreen();
        }

        #endregion

        #region ScreenBase Interface Implementation

        /// <summary>
        /// The isLoaded guard makes the body run once, so a second call does not add another
        /// browser.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
                return;


            m_TOPLogList = new List<TOPLog[]>();
            // Replaces the static search targets, which every instance of this screen shares.
            m_LogFinding = new TOPLog();
            m_LogFoundDate = new TOPLog();


            m_ocbDiagTable = new OCBrowser();
            m_ocbDiagTable.HStretch = ReLayout.HStretch;
            m_ocbDiagTable.VStretch = ReLayout.VStretch;
            m_ocbDiagTable.Location = new Point(0, 0);
            m_ocbDiagTable.Size = new Size(Width, Height);
            m_ocbDiagTable.RefreshEnabled = false;
            m_ocbDiagTable.Text = "ocBrowser1";

            AddBrowserControlIntoScreen(m_ocbDiagTable);

            // Loads the table layout used for log pages; DoDisplayLogData reloads it and gives it
            // a new title.
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"\Common\AppData\TableLogData.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "I Bits";
        }

        public override void On_Show()
        {
            PutMainTitle("STR::MMI::Diagnostic::Title");
        }


        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbDiagTable.RefreshEnabled = false;
        }

        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                // PageUp stops at page 0 instead of wrapping; while the page count is still
                // unknown (0) it forces page 0.
                case Keys.PageUp:
                    if (m_nLogDataPageIndex > 0)
                        m_nLogDataPageIndex--;

                    if (m_nGridLogDataMaxPage == 0)
                        m_nLogDataPageIndex = 0;

                    LogPage(m_nLogDataPageIndex);
                    break;
                // PageDown wraps to page 0 after the last estimated page; with 3 pages, index 2
                // goes to 0.
                case Keys.PageDown:
                    if (m_nLogDataPageIndex < m_nGridLogDataMaxPage - 1)
                        m_nLogDataPageIndex++;
                    else
                        m_nLogDataPageIndex = 0;

                    // LogPage returns false when the reader ran out before the requested page,
                    // which happens when the estimate exceeded the real data; page 0 is then shown
                    // instead.
                    if (!LogPage(m_nLogDataPageIndex))
                    {
                        m_nLogDataPageIndex = 0;
                        LogPage(m_nLogDataPageIndex);
                    }

                    break;
                case Keys.F9:
                {
                    if (m_szHelpName.Length == 0)
                        RaiseShowHelp(this, new CncHelpEventArgs("HelpDiagnostic.htm", ""));
                    else
                        RaiseShowHelp(this, new CncHelpEventArgs(m_szHelpName, ""));
                }
                    break;
            }
        }

        public override void SetChildFocus()
        {
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
        }

        #endregion

        #region GUI Construction

        private void CreateScreen()
        {
            InitFenuActionDic();
        }

        private void InitFenuActionDic()
        {
            AddAction("DoDisplayLogData", DoDisplayLogData);
            AddAction("ExitLogData", ExitLogData);
            AddAction("ExportLogData", ExportLogData);

            AddAction("FindOPLogDateTime", FindOPLogDateTime);
            AddAction("FindOPLogTimeNext", FindOPLogTimeNext);
            AddAction("FindOPLogTimePrev", FindOPLogTimePrev);
            AddAction("FindOPLogAlarmNext", FindOPLogAlarmNext);
            AddAction("FindOPLogAlarmPrev", FindOPLogAlarmPrev);
            AddAction("FindOPLogAlarm", FindOPLogAlarm);
            AddAction("FindOPLogIBit", FindOPLogIBit);
            AddAction("FindIBitNext", FindIBitNext);
            AddAction("FindIBitPrev", FindIBitPrev);
        }

        /// <summary>
        /// Matches a record with ID 0x10 or 0x11 whose Data equals the searched bit number; the
        /// target's own ID is not compared, so both IDs match alike.
        /// </summary>
        private static bool FindIBit(TOPLog log)
        {
            if (log.ID == 0x10 || log.ID == 0x11)
                if (log.Data == m_LogFinding.Data)
                    return true;
            return false;
        }

        /// <summary>
        /// Compares only the low 10 bits of Data with the alarm number, so the upper six bits are
        /// ignored; with target number 5 and equal IDs, Data 0x0405 and 0x0005 both match.
        /// </summary>
        private static bool FindAlarm(TOPLog log)
        {
            if (log.ID == m_LogFinding.ID && (log.Data & 0x3FF) == m_LogFinding.Data)
                return true;
            return false;
        }

        /// <summary>
        /// Exact match on both ID and Data, used to find the records of one date.
        /// </summary>
        private static bool FindDate(TOPLog log)
        {
            if (log.ID == m_LogFinding.ID && log.Data == m_LogFinding.Data)
                return true;
            return false;
        }

        /// <summary>
        /// True for any date record (ID high byte 0x03) other than the searched date, marking where
        /// another day's records begin.
        /// </summary>
        private static bool FindDateStamp(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0300)
            {
                if (log.ID != m_LogFinding.ID
                    || log.Data != m_LogFinding.Data)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for a time record (ID high byte 0x04) that is not earlier than the target; both
        /// values become minutes from Data's hour byte and minute byte, so 0x0A1E (10:30) gives 630
        /// and passes a 10:00 (600) target.
        /// </summary>
        private static bool FindTime(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0400)
            {
                var h1 = (log.Data >> 8) & 0xFF;
                var m1 = log.Data & 0xFF;
                var v1 = h1*60 + m1;

                h1 = (m_LogFinding.Data >> 8) & 0xFF;
                m1 = m_LogFinding.Data & 0xFF;
                var v2 = h1*60 + m1;

                if (v1 >= v2)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Like FindDateStamp but compares against m_LogFoundDate, so the time search can stop at
        /// the edge of the chosen day.
        /// </summary>
        private static bool FindDateTimeStamp(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0300)
            {
                if (log.ID != m_LogFoundDate.ID || log.Data != m_LogFoundDate.Data)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for any time record, used to step between time records whatever their value.
        /// </summary>
        private static bool FindTimeStamp(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0400)
                return true;
            return false;
        }

        /// <summary>
        /// Tests records one page at a time from the given page and index, taking each page from
        /// the cache or reading the next chunk, and moves to the next page (from index 0) or the
        /// previous one (from its last index) until it finds a hit. On a hit it returns the index
        /// in the page and writes the page into LogPageIndexRef. Otherwise it returns -1 and leaves
        /// the ref unchanged, except that Date mode may already have set it for its checkpoint.
        /// </summary>
        private int LogFindNext(ref int LogPageIndexRef, int LogDataIndex, LogFindMode mode, string Condition,
            bool SearchDown)
        {
            var LogPageIndex = LogPageIndexRef;

            // Date mode only: index of the latest record of the searched date seen so far, with
            // LogPageIndexRef set to its page.
            var CheckPoint = -1;

            TOPLog[] tmp;

            while (true)
            {
                if (m_TOPLogList.Count > LogPageIndex)
                    tmp = m_TOPLogList[LogPageIndex];
                else
                {
                    // Reads only one more chunk; if the wanted page is still further ahead, the
                    // continue below reads again.
                    tmp = m_OPLogReader.ReadNext(m_nCountPerPage);
                    if (tmp == null || tmp.Length == 0)
                    {
                        // End of data: the page count becomes exact, based on how many records
                        // were actually read.
                        m_nGridLogDataMaxPage = (m_OPLogReader.ReadCount%m_nCountPerPage == 0 ? 0 : 1) +
                                                (int) (m_OPLogReader.ReadCount/m_nCountPerPage);

                        // In Date mode the date ran to the end of the log, so the last checkpoint
                        // is the answer.
                        if (CheckPoint != -1 && mode == LogFindMode.Date)
                            return CheckPoint;
                        else
                            return -1;
                    }
                    else
                    {
                        m_TOPLogList.Add(tmp);
                    }

                    if (m_TOPLogList.Count > LogPageIndex)
                    {
                        tmp = m_TOPLogList[LogPageIndex];
                        // More data may follow, so the page count comes from the reader's
                        // estimate.
                        m_nGridLogDataMaxPage = (m_OPLogReader.EstimateTotalCount%m_nCountPerPage == 0 ? 0 : 1) +
                                                (int) (m_OPLogReader.EstimateTotalCount/m_nCountPerPage);
                    }
                    else
                        continue;
                }

                if (mode == LogFindMode.IBit)
                {
                    // An empty condition keeps the previous target, which is how the next/prev
                    // steps search again.
                    if (Condition.Length != 0)
                    {
                        ushort Bit;
                        // The condition is the user's text, such as I12; the letter is skipped,
                        // and a number outside the ushort range gives -1.
                        if (!ushort.TryParse(Condition.Substring(1), out Bit))
                            return -1;
                        // A fresh target is built from the bit number; FindIBit never reads its
                        // ID.
                        m_LogFinding = new TOPLog(0, Bit);
                    }

                    if (SearchDown)
                        LogDataIndex = MMIArray.FindIndex(tmp, LogDataIndex, FindIBit);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(tmp, LogDataIndex, FindIBit);
                }
                else if (mode == LogFindMode.Alarm)
                {
                    if (Condition.Length != 0)
                    {
                        // The condition has the form CLASS-NUMBER, as built by FindOPLogAlarm; the
                        // class ID from Log.GetAlarmClassID is OR-ed with 0x0C00 to form the
                        // target ID.
                        var COND = Condition.Split('-');
                        ushort AlarmNo;
                        if (!ushort.TryParse(COND[1], out AlarmNo))
                            return -1;
                        m_LogFinding.ID = (ushort) (0x0C00 | (ushort) Log.GetAlarmClassID(COND[0]));
                        m_LogFinding.Data = AlarmNo;
                    }

                    if (SearchDown)
                        LogDataIndex = MMIArray.FindIndex(tmp, LogDataIndex, FindAlarm);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(tmp, LogDataIndex, FindAlarm);
                }
                else if (mode == LogFindMode.Date)
                {
                    if (Condition.Length != 0)
                    {
                        // The condition is eight digits YYYYMMDD; only characters 2-3, the year
                        // within the century, are kept, and month and day are packed into the high
                        // and low bytes of Data, so month 3 day 15 gives 0x030F.
                        var Year = ushort.Parse(Condition.Substring(2, 2));
                        var Month = ushort.Parse(Condition.Substring(4, 2));
                        var Day = ushort.Parse(Condition.Substring(6, 2));

                        m_LogFinding.ID = (ushort) (0x0300 | Year);
                        m_LogFinding.Data = (ushort) (((Month << 8) & 0xFF00) | Day);
                    }

                    // On the first page searched, the backward search over the last tmp.Length -
                    // LogDataIndex entries finds the latest record of the date at or after
                    // LogDataIndex.
                    if (CheckPoint == -1)
                    {
                        LogDataIndex = MMIArray.FindLastIndex(tmp, tmp.Length - 1, tmp.Length - LogDataIndex,
                            FindDate);
                        if (LogDataIndex != -1)
                        {
                            CheckPoint = LogDataIndex;
                            LogPageIndexRef = LogPageIndex;

                            // If another date record follows the checkpoint, the date ended on
                            // this page and the checkpoint is final; otherwise later pages may
                            // hold more of the same date.
                            LogDataIndex = MMIArray.FindIndex(tmp, CheckPoint, FindDateStamp);
                            if (LogDataIndex != -1)
                                return CheckPoint;
                        }
                    }
                    else
                    {
                        // On later pages, a later record of the date moves the checkpoint forward;
                        // a page with no such record but with another date record ends the search
                        // at the checkpoint, which may lie on an earlier page.
                        LogDataIndex = MMIArray.FindLastIndex(tmp, tmp.Length - 1, FindDate);
                        if (LogDataIndex == -1)
                        {
                            LogDataIndex = MMIArray.FindIndex(tmp, FindDateStamp);
                            if (LogDataIndex != -1)
                                return CheckPoint;
                        }
                        else
                        {
                            CheckPoint = LogDataIndex;
                            LogPageIndexRef = LogPageIndex;

                            LogDataIndex = MMIArray.FindIndex(tmp, CheckPoint, FindDateStamp);
                            if (LogDataIndex != -1)
                                return CheckPoint;
                        }
                    }
                }
                else if (mode == LogFindMode.Time)
                {
                    if (Condition.Length != 0)
                    {
                        // The condition is DATE-TIME; characters 2-7 give the day to stay within,
                        // and Times[1] holds HHMM, packed like the date with the hour in the high
                        // byte.
                        var Times = Condition.Split('-');

                        var Year = ushort.Parse(Condition.Substring(2, 2));
                        var Month = ushort.Parse(Condition.Substring(4, 2));
                        var Day = ushort.Parse(Condition.Substring(6, 2));

                        m_LogFoundDate.ID = (ushort) (0x0300 | Year);
                        m_LogFoundDate.Data = (ushort) (((Month << 8) & 0xFF00) | Day);


                        var Hour = ushort.Parse(Times[1].Substring(0, 2));
                        var Minute = ushort.Parse(Times[1].Substring(2, 2));

                        m_LogFinding.ID = 0x0400;
                        m_LogFinding.Data = (ushort) (((Hour << 8) & 0xFF00) | Minute);
                    }

                    // Searches back from LogDataIndex for the nearest other date; if one is found,
                    // the time search covers only the records after it, which keeps the hit inside
                    // the chosen day on this page. FindLastIndex returns the highest matching
                    // index, the first one met going back.
                    var SearchDateIndex = MMIArray.FindLastIndex(tmp, LogDataIndex, FindDateTimeStamp);
                    if (SearchDateIndex != -1)
                        LogDataIndex = MMIArray.FindLastIndex(tmp, LogDataIndex, LogDataIndex - SearchDateIndex, FindTime);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(tmp, LogDataIndex, FindTime);
                }

                else if (mode == LogFindMode.TimeNextPrev)
                {
                    // Steps to the nearest time record in either direction, whatever its value.
                    if (SearchDown)
                        LogDataIndex = MMIArray.FindIndex(tmp, LogDataIndex, FindTimeStamp);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(tmp, LogDataIndex, FindTimeStamp);
                }
                else
                    return -1;

                // In Date mode LogDataIndex is always -1 here, because that branch returns its own
                // results.
                if (LogDataIndex != -1)
                {
                    LogPageIndexRef = LogPageIndex;
                    return LogDataIndex;
                }


                // With no hit on this page, a downward search reads on from the next page, and an
                // upward one resumes at the previous page and fails below page 0.
                if (SearchDown)
                {
                    LogPageIndex++;
                    LogDataIndex = 0;
                }
                else
                {
                    LogPageIndex--;
                    if (LogPageIndex < 0)
                        return -1;
                    // Pages before the current one are always cached, because reading is
                    // sequential.
                    LogDataIndex = m_TOPLogList[LogPageIndex].Length - 1;
                }
            }
        }


        /// <summary>
        /// Downward form, used by the first search of each kind.
        /// </summary>
        private int LogFindNext(ref int LogPageIndex, int LogDataIndex, LogFindMode mode, string Condition)
        {
            var SearchDown = true;
            return LogFindNext(ref LogPageIndex, LogDataIndex, mode, Condition, SearchDown);
        }


        /// <summary>
        /// Empty-condition form, used by the next/prev steps so the stored target is reused.
        /// </summary>
        private int LogFindNext(ref int LogPageIndex, int LogDataIndex, LogFindMode mode, bool SearchDown)
        {
            return LogFindNext(ref LogPageIndex, LogDataIndex, mode, "", SearchDown);
        }

        /// <summary>
        /// Gets the page from the cache, or reads forward until it exists and returns false if the
        /// reader gives null first. It then clears all 80 cells, highlights the current hit if it
        /// is on this page, fills the records column by column, and returns true.
        /// </summary>
        private bool LogPage(int PageIndex)
        {
            if (m_OPLogReader == null)
                m_OPLogReader = new OPLogReader();


            TOPLog[] LogData = null;

            var nLogCount = m_nCountPerPage;

            if (m_TOPLogList.Count > PageIndex)
                LogData = m_TOPLogList[PageIndex];
            else
            {
                while (m_TOPLogList.Count <= PageIndex)
                {
                    LogData = m_OPLogReader.ReadNext(nLogCount);
                    // The reader returned null: data ended before this page, so the page count
                    // becomes exact and nothing is drawn.
                    if (LogData == null)
                    {
                        m_nGridLogDataMaxPage = (m_OPLogReader.ReadCount%m_nCountPerPage == 0 ? 0 : 1) +
                                                (int) (m_OPLogReader.ReadCount/m_nCountPerPage);
                        return false;
                    }
                    else
                    {
                        m_TOPLogList.Add(LogData);
                    }
                }

                LogData = m_TOPLogList[PageIndex];
                m_nGridLogDataMaxPage = (m_OPLogReader.EstimateTotalCount%m_nCountPerPage == 0 ? 0 : 1) +
                                        (int) (m_OPLogReader.EstimateTotalCount/m_nCountPerPage);
            }

            var Col = 1;
            for (; Col <= 5; Col++)
            {
                var s_ColCol = Col.ToString();
                for (var Row = 1; Row <= 16; Row++)
                {
                    var s_ColRow = Row.ToString();
                    // Row labels show the 1-based position in the whole log; page 1, column 2, row
                    // 3 gives 80 + 16 + 3 = 99.
                    var LogIndex = PageIndex*80 + (Col - 1)*16 + Row;
                    m_ocbDiagTable.ComponentProperty["LogDataTable.lbl_GrdFlowCol" + s_ColCol + "[" + s_ColRow + "].Caption"]
                        = LogIndex.ToString();

                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].Caption"] = "";
                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].ForeColor"]
                        = "255,255,255";
                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].BackColor"]
                        = "0,0,0";
                }
            }


            if (m_nLogFoundDataIndex != -1 && m_nLogFoundPageIndex == PageIndex)
            {
                // The hit index maps column-major: index 21 becomes column 2, row 6.
                var Col_1 = (m_nLogFoundDataIndex/16) + 1;
                var Row_1 = (m_nLogFoundDataIndex%16) + 1;
                m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + Col_1.ToString() + "[" + Row_1.ToString() +
                                                 "].BackColor"]
                    = "0,255,0";
            }

            Col = 1;
            for (; Col <= 5; Col++)
            {
                var s_ColCol = Col.ToString();
                for (var Row = 1; Row <= 16; Row++)
                {
                    // On a short last page the remaining cells stay blank from the clearing pass.
                    if (((Col - 1)*16 + Row - 1) >= LogData.Length)
                        return true;

                    var s_ColRow = Row.ToString();
                    var LogIndex = PageIndex*80 + (Col - 1)*16 + Row;
                    var ThisLog = LogData[(Col - 1)*16 + Row - 1];
                    // Colour comes from the 0x0F00 bits of ID: 0x03 and 0x04 records are yellow,
                    // 0x0C records red, and all others keep the white set while clearing.
                    if ((ThisLog.ID & 0x0F00) == 0x0300)
                        m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].ForeColor"]
                            = "255,255,0";
                    else if ((ThisLog.ID & 0x0F00) == 0x0400)
                        m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].ForeColor"]
                            = "255,255,0";
                    else if ((ThisLog.ID & 0x0F00) == 0x0C00)
                        m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].ForeColor"]
                            = "255,0,0";

                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + s_ColCol + "[" + s_ColRow + "].Caption"] =
                        Log.GetLogDisplay(ThisLog);
                }
            }

            return true;
        }

        #endregion


        #region Fenu Handler

        /// <summary>
        /// Clears the hit, retitles the table, empties the cache and rewinds the reader so the
        /// pages match the log as it is now, then shows page 0.
        /// </summary>
        private void DoDisplayLogData(object sender, EventArgs e)
        {
            RaiseSwitchScreen();


            m_nLogFoundDataIndex = -1;
            m_nLogFoundPageIndex = -1;


            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"\Common\AppData\TableLogData.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "Log Data";
            m_nLogDataPageIndex = 0;

            //Refresh log

            m_TOPLogList.Clear();
            // The reader is null on the first run or after ExitLogData; LogPage then creates a new
            // one.
            if (m_OPLogReader != null)
                m_OPLogReader.Restart();


            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Drops the reader so the next LogPage makes a new one; the page cache is cleared only by
        /// DoDisplayLogData.
        /// </summary>
        private void ExitLogData(object sender, EventArgs e)
        {
            m_OPLogReader = null;
        }

        /// <summary>
        /// Copies the log files to a directory the user picks, but only when OPLog.0 exists in the
        /// user directory and OPLogFlush succeeds. Files are copied in the order OPLog.2, OPLog.1,
        /// OPLog.0; missing ones are skipped, and each file reports its own success or failure.
        /// </summary>
        private void ExportLogData(object sender, EventArgs e)
        {
            if (!System.IO.File.Exists(Paths.Dir.User + @"\OPLog.0"))
                return;

            var nResult = FileDialogBox.ShowOpen(ResMap.Lookup("MMI::OPLog::Export"),
                MMIApi.GetParamExternalDevice(), "*.*");

            if (nResult != DialogResult.OK)
                return;

            if (!OCNC.Cnc.OPLogFlush())
                return;

            for (var Index = 2;
                Index >= 0;
                Index--)
            {
                var FilePath = @"\OPLog." + Index;

                var bFileExist = false;

                if (System.IO.File.Exists(Paths.Dir.User + FilePath))
                {
                    // When the chosen directory equals this literal path, the code reports a
                    // same-path message and copies nothing for this file.
                    if (FileDialogBox.SelectedDirPath == @"\DiskA\OpenCNC\User")
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FileCopy::SameFilePath") + " :\n" +
                                            FileDialogBox.SelectedDirPath + FilePath);
                    }
                    else
                    {
                        if (System.IO.File.Exists(FileDialogBox.SelectedDirPath + FilePath))
                        {
                            var nResultSaveas = ShowMessageBox.Show(FileDialogBox.SelectedDirPath + FilePath + " " +
                                                                    ResMap.Lookup("MMI::OPLog::OverWrite"),
                                                                    ResMap.Lookup("MMI::OPLog::Export"),
                                                                    Frm_MMIMessageBox.InputButton.YesNo,
                                                                    Frm_MMIMessageBox.ButtonDefault.Button2);


                            // Overwriting is allowed only after the user answers Yes; No skips
                            // just this file.
                            if (nResultSaveas != DialogResult.Yes)
                                continue;
                            bFileExist = true;
                        }

                        // File.Copy throws if the target exists and overwrite is false, or on IO
                        // errors; both cases show the failure message.
                        try
                        {
                            System.IO.File.Copy(Paths.Dir.User + FilePath, FileDialogBox.SelectedDirPath + FilePath,
                                bFileExist);
                            ShowMessageBox.Show("OPLog." + Index + " " + ResMap.Lookup("MMI::OPLog::ExportSuccess"));
                        }
                        catch
                        {
                            ShowMessageBox.Show("OPLog." + Index + " " + ResMap.Lookup("MMI::OPLog::ExportFail"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes 8 digits (a date) or 12 digits (a date plus HHMM). A date-only search returns the
        /// latest record of that day; a 12-digit search then looks back from that point for the
        /// latest time record at or after the given time within the same day.
        /// </summary>
        private void FindOPLogDateTime(object sender, EventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::OPLog::FindDateTimeHint"), ResMap.Lookup("Fenu::SystemInfo::FindOPLogDateTime"))
                != DialogResult.OK) return;

            var Input_len = InputBox.InputValue.Length;
            switch (Input_len)
            {
                case 8:
                {
                    if (!Utility.isPositiveInt(InputBox.InputValue))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                        return;
                    }

                    // Without a previous hit the search starts at index 0 of the current page;
                    // otherwise it continues from the previous hit's index on that page.
                    if (m_nLogFoundDataIndex == -1)
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.Date,
                            InputBox.InputValue);
                    else
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex,
                            LogFindMode.Date,
                            InputBox.InputValue);

                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }

                    // The found page is whatever LogFindNext wrote into m_nLogDataPageIndex
                    // through the ref.
                    m_nLogFoundPageIndex = m_nLogDataPageIndex;
                    LogPage(m_nLogDataPageIndex);

                    RaiseChangeFenu(this, new HintEventArgs("SysLogFindDateTime"));
                }
                    break;
                case 12:
                {
                    var DATE = InputBox.InputValue.Substring(0, 8);
                    var TIME = InputBox.InputValue.Substring(8);

                    if (!Utility.isPositiveInt(DATE) || !Utility.isPositiveInt(TIME))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                        return;
                    }


                    if (m_nLogFoundDataIndex == -1)
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.Date, DATE);
                    else
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex,
                            LogFindMode.Date,
                            DATE);

                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }


                    // With SearchDown false, the search goes toward lower indices from the date
                    // checkpoint.
                    m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.Time,
                        DATE + "-" + TIME, false);

                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }

                    m_nLogFoundPageIndex = m_nLogDataPageIndex;
                    LogPage(m_nLogDataPageIndex);
                    RaiseChangeFenu(this, new HintEventArgs("SysLogFindDateTime"));
                }
                    break;
                default:
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                    return;
                }
            }
        }

        /// <summary>
        /// Steps to time records toward lower indices; from index 0 it continues at the end of the
        /// previous cached page, and on page 0 it reports nothing. It needs a prior hit, since
        /// m_nLogFoundPageIndex is used as given.
        /// </summary>
        private void FindOPLogTimeNext(object sender, EventArgs e)
        {
            // Saved because the decrement below moves the page index even when nothing is found.
            var orgLogPageIndex = m_nLogFoundPageIndex;

            int newFoundIndex;
            if (m_nLogFoundDataIndex > 0)
            {
                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex - 1,
                    LogFindMode.TimeNextPrev, false);
            }
            else
            {
                if (m_nLogFoundPageIndex - 1 < 0)
                    newFoundIndex = -1;
                else
                {
                    m_nLogFoundPageIndex -= 1;
                    newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_TOPLogList[m_nLogFoundPageIndex].Length - 1, LogFindMode.TimeNextPrev,
                        false);
                }
            }

            if (newFoundIndex == -1)
            {
                m_nLogFoundPageIndex = orgLogPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchNextNotFound"));
            }
            else
            {
                m_nLogFoundDataIndex = newFoundIndex;
                m_nLogDataPageIndex = m_nLogFoundPageIndex;

                LogPage(m_nLogDataPageIndex);
            }
        }

        /// <summary>
        /// Steps toward higher indices; past the last entry of a page it starts the next page at
        /// index 0, reading more records if that page is not cached yet.
        /// </summary>
        private void FindOPLogTimePrev(object sender, EventArgs e)
        {
            var orgLogPageIndex = m_nLogFoundPageIndex;

            int newFoundIndex;
            // Indexes the cache with the hit's page directly, so a hit must already exist.
            if (m_TOPLogList[m_nLogFoundPageIndex].Length > m_nLogFoundDataIndex + 1)
            {
                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex + 1,
                    LogFindMode.TimeNextPrev, true);
            }
            else
            {
                m_nLogFoundPageIndex += 1;

                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, 0, LogFindMode.TimeNextPrev, true);
            }

            if (newFoundIndex == -1)
            {
                m_nLogFoundPageIndex = orgLogPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchPrevNotFound"));
            }
            else
            {
                m_nLogFoundDataIndex = newFoundIndex;
                m_nLogDataPageIndex = m_nLogFoundPageIndex;

                LogPage(m_nLogDataPageIndex);
            }
        }

        /// <summary>
        /// Same stepping as FindOPLogTimeNext but matches the alarm set by the last FindOPLogAlarm,
        /// since an empty condition keeps m_LogFinding.
        /// </summary>
        private void FindOPLogAlarmNext(object sender, EventArgs e)
        {
            var orgLogPageIndex = m_nLogFoundPageIndex;

            int newFoundIndex;
            if (m_nLogFoundDataIndex > 0)
            {
                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex - 1, LogFindMode.Alarm,
                    false);
            }
            else
            {
                if (m_nLogFoundPageIndex - 1 < 0)
                    newFoundIndex = -1;
                else
                {
                    m_nLogFoundPageIndex -= 1;
                    newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_TOPLogList[m_nLogFoundPageIndex].Length - 1, LogFindMode.Alarm,
                        false);
                }
            }

            if (newFoundIndex == -1)
            {
                m_nLogFoundPageIndex = orgLogPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchNextNotFound"));
            }
            else
            {
                m_nLogFoundDataIndex = newFoundIndex;
                m_nLogDataPageIndex = m_nLogFoundPageIndex;

                LogPage(m_nLogDataPageIndex);
            }
        }

        /// <summary>
        /// Alarm step toward higher indices, mirroring FindOPLogTimePrev.
        /// </summary>
        private void FindOPLogAlarmPrev(object sender, EventArgs e)
        {
            var orgLogPageIndex = m_nLogFoundPageIndex;

            int newFoundIndex;
            if (m_TOPLogList[m_nLogFoundPageIndex].Length > m_nLogFoundDataIndex + 1)
            {
                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex + 1, LogFindMode.Alarm,
                    true);
            }
            else
            {
                m_nLogFoundPageIndex += 1;

                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, 0, LogFindMode.Alarm, true);
            }

            if (newFoundIndex == -1)
            {
                m_nLogFoundPageIndex = orgLogPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchPrevNotFound"));
            }
            else
            {
                m_nLogFoundDataIndex = newFoundIndex;
                m_nLogDataPageIndex = m_nLogFoundPageIndex;

                LogPage(m_nLogDataPageIndex);
            }
        }

        private void FindOPLogAlarm(object sender, EventArgs e)
        {
            // Prefixes are tried in order and the first match wins, so PLCH must stay before PLC,
            // or input such as PLCH3 would split as PLC plus H3.
            string[] Classes = {"COM", "COR", "MAR", "MOT", "OP", "PLCH", "PLC", "SPD", "MSG", "SERVO", "YAS", "SYN"
                                  , "SRI", "BGND", "SPLCA"};

            if (InputBox.Show(ResMap.Lookup("MMI::OPLog::FindAlarmHint"), ResMap.Lookup("Fenu::SystemInfo::FindOPLogAlarm"))
                != DialogResult.OK) return;

            var bNoAlarmClass = true;
            for (var ClassIndex = 0; ClassIndex < Classes.Length; ClassIndex++)
            {
                var s_Class = Classes[ClassIndex];
                // The prefix match ignores case through ToUpper, while the number is cut from the
                // original text after the prefix length; mot12 gives class MOT and number 12.
                if (InputBox.InputValue.ToUpper().StartsWith(s_Class))
                {
                    // Set before the number check so a bad number shows one message, not a second
                    // one below.
                    bNoAlarmClass = false;

                    var Match_Class = s_Class;
                    var Match_Alarm = InputBox.InputValue.Substring(s_Class.Length);

                    if (!Utility.isPositiveInt(Match_Alarm))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                        break;
                    }

                    if (m_nLogFoundDataIndex == -1)
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.Alarm,
                            Match_Class +
                            "-" + Match_Alarm);
                    else
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex,
                            LogFindMode.Alarm,
                            Match_Class + "-" + Match_Alarm);

                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        break;
                    }

                    m_nLogFoundPageIndex = m_nLogDataPageIndex;
                    LogPage(m_nLogDataPageIndex);

                    RaiseChangeFenu(this, new HintEventArgs("SysLogFindAlarm"));
                    break;
                }
            }

            if (bNoAlarmClass)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
            }
        }

        private void FindOPLogIBit(object sender, EventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::OPLog::FindIBitHint"), ResMap.Lookup("Fenu::SystemInfo::FindOPLogIBit"), "")
                != DialogResult.OK) return;

            if (InputBox.InputValue.Length <= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                return;
            }

            if (Str.NotEqu(InputBox.InputValue.Substring(0, 1), "I")
                || !Utility.isPositiveInt(InputBox.InputValue.Substring(1)))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                return;
            }


            if (m_nLogFoundDataIndex == -1)
                m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.IBit, InputBox.InputValue);
            else
                m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.IBit,
                    InputBox.InputValue);

            if (m_nLogFoundDataIndex == -1)
            {
                ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                return;
            }

            m_nLogFoundPageIndex = m_nLogDataPageIndex;
            LogPage(m_nLogDataPageIndex);

            RaiseChangeFenu(this, new HintEventArgs("SysLogFindIBit"));
        }

        private void FindIBitNext(object sender, EventArgs e)
        {
            var orgLogPageIndex = m_nLogFoundPageIndex;

            int newFoundIndex;
            if (m_nLogFoundDataIndex > 0)
            {
                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex - 1, LogFindMode.IBit,
                    false);
            }
            else
            {
                if (m_nLogFoundPageIndex - 1 < 0)
                    newFoundIndex = -1;
                else
                {
                    m_nLogFoundPageIndex -= 1;
                    newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_TOPLogList[m_nLogFoundPageIndex].Length - 1, LogFindMode.IBit,
                        false);
                }
            }


            if (newFoundIndex == -1)
            {
                m_nLogFoundPageIndex = orgLogPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchNextNotFound"));
            }
            else
            {
                m_nLogFoundDataIndex = newFoundIndex;
                m_nLogDataPageIndex = m_nLogFoundPageIndex;

                LogPage(m_nLogDataPageIndex);
            }
        }

        private void FindIBitPrev(object sender, EventArgs e)
        {
            var orgLogPageIndex = m_nLogFoundPageIndex;

            int newFoundIndex;
            if (m_TOPLogList[m_nLogFoundPageIndex].Length > m_nLogFoundDataIndex + 1)
            {
                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex + 1, LogFindMode.IBit,
                    true);
            }
            else
            {
                m_nLogFoundPageIndex += 1;

                newFoundIndex = LogFindNext(ref m_nLogFoundPageIndex, 0, LogFindMode.IBit, true);
            }

            if (newFoundIndex == -1)
            {
                m_nLogFoundPageIndex = orgLogPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchPrevNotFound"));
            }
            else
            {
                m_nLogFoundDataIndex = newFoundIndex;
                m_nLogDataPageIndex = m_nLogFoundPageIndex;

                LogPage(m_nLogDataPageIndex);
            }
        }

        #endregion
    }
}
