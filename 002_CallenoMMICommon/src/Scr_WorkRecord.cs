/*
 * Keeps a persistent work log of CNC program runs and shows it as a read-only table, stored as one
 * XML line per record in Records.str under the user directory. When a main program is selected or
 * the add action runs, AddWorkRecord adds a finished-run line at the top if R register 1000 is
 * above zero. It then resets the work-time baseline and stores the new program's start data in the
 * control header. The field list from the schema file (m_SchemaList) sets the column order for
 * building lines, decoding them for text export and highlighting the focused row. The table always
 * ends with one table-end line, and records beyond LIMITRecords are trimmed from the bottom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that owns one OCCycleEdit table. Newest records sit at index 0 and the table-end
    /// marker line is expected last.
    /// </summary>
    public class Scr_WorkRecord : ScreenBase
    {
        #region Constants
        /// <summary>
        /// Record cap used by isWorkRecordsOverLimit and CutWorkRecords, which keep line indices 0
        /// through 500 (501 lines in total).
        /// </summary>
        const int LIMITRecords = 500;
        #endregion

        #region Classes

        /// <summary>
        /// One schema field: its column name, the storage code (L or R plus an index) read for
        /// custom columns, and its display format text.
        /// </summary>
        class SchemaInfo
        {

            public string FieldName = "";
            public string Storage = "";
            public string Format = "";

            public SchemaInfo(string _fieldname, string _storage, string _format)
            {
                FieldName = _fieldname;
                Storage = _storage;
                Format = _format;
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// Table control holding every record line; the record file is loaded into it and saved
        /// from it.
        /// </summary>
        OCCycleEdit m_ocyWorkRecord;
        Timer m_tmr_500ms;
        /// <summary>
        /// Program name and comment of the run in progress; they are written into the header and
        /// into the next finished-run line.
        /// </summary>
        string m_szCurFileName;
        string m_szCurFileComment;
        /// <summary>
        /// Start date and time of the run in progress, as short date and time strings.
        /// </summary>
        string m_szStartDate;
        string m_szStartTime;
        /// <summary>
        /// Visible row index (relative to TopLine) last highlighted by OnFocusChanged, or -1 before
        /// the first focus change.
        /// </summary>
        int m_nPreLineNo = -1;
        /// <summary>
        /// Row colours read once from the L0_LineHeader component and used to restore a row when
        /// the highlight leaves it.
        /// </summary>
        string m_szOCY_BackColor;
        string m_szOCY_ForeColor;

        /// <summary>
        /// Fields parsed from the schema file, in schema order; every line build, export and
        /// highlight loops over this list.
        /// </summary>
        List<SchemaInfo> m_SchemaList;

        #endregion

        /// <summary>
        /// Strings start as empty so the Length checks in OnFocusChanged and the header handling
        /// never see null. CreateScreen also subscribes to main program selection, so AddWorkRecord
        /// can run before the screen is ever shown.
        /// </summary>
        public Scr_WorkRecord()
        {
            m_szStartDate = "";
            m_szStartTime = "";
            m_szCurFileName = "";
            m_szCurFileComment = "";
            m_szOCY_BackColor = "";
            m_szOCY_ForeColor = "";
            CreateScreen();
        }

        public override void On_Init()
        {
            // The isLoaded guard makes repeated calls harmless; AddWorkRecord calls On_Init on
            // every add so that the control exists even if the screen was never opened.
            if (isLoaded)
                return;

            this.m_ocyWorkRecord = new Calleno.OpenCNC.Forms.OCCycleEdit();
            this.m_tmr_500ms = new System.Windows.Forms.Timer();

            // m_ocyWorkRecord
            AddBrowserControlIntoScreen(m_ocyWorkRecord);
            m_ocyWorkRecord.HStretch = Calleno.MMICommon.Tools.ReLayout.HStretch;
            m_ocyWorkRecord.VStretch = Calleno.MMICommon.Tools.ReLayout.VStretch;
            m_ocyWorkRecord.Header = "";
            m_ocyWorkRecord.Location = Tools.ReLayout.Point(0, 0);
            m_ocyWorkRecord.Size = new Size(this.Width, this.Height);
            m_ocyWorkRecord.RefreshEnabled = false;
            m_ocyWorkRecord.Text = "m_ocyWorkRecord";
            m_ocyWorkRecord.OnFocusChanged += new Calleno.OpenCNC.Forms.OCCycleEdit.BrowserEventHandler(this.OCY_WorkRecord_OnFocusChanged);
            m_ocyWorkRecord.OnRequestEdit += new Calleno.OpenCNC.Forms.OCCycleEdit.RequestEditEventHandler(this.OCY_WorkRecord_OnRequestEdit);
			m_ocyWorkRecord.OpMode = Calleno.OpenCNC.Forms.OCCycleEdit.EOpMode.OPMODE_DBADMIN_EDIT;

            // m_tmr_500ms
            this.m_tmr_500ms.Interval = Scr_WorkRecord.LIMITRecords;
            this.m_tmr_500ms.Enabled = false;
            this.m_tmr_500ms.Tick += new System.EventHandler(this.tmr_500ms_Tick);

            // The schema path must be set before InitSchemaInfo reads it from CycleSchema, and
            // m_SchemaList must be filled before FormatLineXml is first used below.
            m_ocyWorkRecord.CycleSchema = Paths.Res.RePath(@"\Common\Schema\Schema_WorkRecord.xml");
            m_ocyWorkRecord.LoadPage(Paths.Res.RePath(@"\Common\AppData\XML_WorkRecord.xml"), true);
            InitSchemaInfo(m_ocyWorkRecord.CycleSchema);

            // Loading the stored file also restores the header written by AddWorkRecord. The cap
            // check then trims a file that grew past the limit.
            m_ocyWorkRecord.LoadCycleFile(Paths.Dir.User + @"\Records.str");
            if (isWorkRecordsOverLimit())
                CutWorkRecords();

            // The header has the form date;time;program;comment, as AddWorkRecord writes it. Parts
            // 0, 1 and 3 restore the start date, time and comment, so a non-empty header must
            // split into at least four parts.
            string szHeader = m_ocyWorkRecord.Header;
            if (szHeader.Length > 0)
            {
                string[] arrHeader = szHeader.Split(";".ToCharArray());
                m_szStartDate = arrHeader[0].Trim();
                m_szStartTime = arrHeader[1].Trim();
                // The program name comes from the CNC's current main executing program, not from
                // the third header part.
                m_szCurFileName = Cnc.State.CurrentExeProgram(Device_Type.T_MAIN);
                m_szCurFileComment = arrHeader[3].Trim();
                m_ocyWorkRecord.ComponentProperty["Lab_CurProgram.Caption"] = m_szCurFileName;
                m_ocyWorkRecord.ComponentProperty["Lab_CurComment.Caption"] = m_szCurFileComment;
                m_ocyWorkRecord.ComponentProperty["Lab_StartDateTime.Caption"] = m_szStartDate + " " + m_szStartTime;
            }

            // An empty or missing record file gets a single table-end line, so On_Show can always
            // write to index Length - 1.
            if (m_ocyWorkRecord.Length == 0)
            {
                m_ocyWorkRecord.InsertCycle(0, "CycleEdit");
                m_ocyWorkRecord.LineXml[0] = FormatLineXml(ResMap.Lookup("MMI::WorkRecord::TableEnd"), "", "", "", "", "", false);

                m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");
            }

            // Fits the table to the client rectangle now that the control exists.
            OnResize(null);
        }

        public override void On_Show()
        {
            RegisterPollingDevice();
            PutTitleString(ResMap.Lookup("MMI::WorkRecord::Title"));

            // The last line is rewritten as the table-end marker on every show. After a trim this
            // overwrites whatever line ended up last.
            m_ocyWorkRecord.LineXml[m_ocyWorkRecord.Length - 1] = FormatLineXml(ResMap.Lookup("MMI::WorkRecord::TableEnd"), "", "", "", "", "", false);

            m_ocyWorkRecord.Focus();
            // Refreshing and the 500 ms work-time timer run only while the screen is visible;
            // On_Hide turns both off.
            m_ocyWorkRecord.RefreshEnabled = true;
            m_tmr_500ms.Enabled = true;
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            m_ocyWorkRecord.RefreshEnabled = false;
            m_tmr_500ms.Enabled = false;
        }

        public override void On_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == Keys.F9)
                RaiseShowHelp(this, new CncHelpEventArgs("HelpWorkRecord.htm", ""));
        }
        public override void SetChildFocus()
        {
            m_ocyWorkRecord.Focus();
        }

        public override void RegisterPollingDevice()
        {
            // Polling registration applies only in TCP mode. The two registered values, the
            // power-on timer and USER_REG3, are exactly what GetWorkTime reads by polling.
            if (!OcApiTCP.IsTCPMode())
                return;
            List<CncDeviceObject> DeviceList = new List<CncDeviceObject>();
            DeviceList.Add(new CncDeviceObject(Device_Type.T_TIME, (int)CncTimerType.PowerOnTime));
            DeviceList.Add(new CncDeviceObject(Device_Type.T_REG, (int)CncRegistryVarIndex.USER_REG3));
            Cnc.RegisterDeviceBuffer(m_ocyWorkRecord.Handle, DeviceList);
            this.m_ocyWorkRecord.RegisterPageUpdateInfo();
        }

        public override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;
            Cnc.UnRegisterDeviceBuffer(m_ocyWorkRecord.Handle);
        }

        /// <summary>
        /// FileName "" keeps the current program name. A null FileComment keeps the current
        /// comment, but an empty one replaces it, so DoAddWorkRecord ("", "") keeps the name and
        /// clears the comment.
        /// </summary>
        public void AddWorkRecord(string FileName, string FileComment)
        {
            On_Init();

            // When R1000 is above zero, the run being replaced is logged as a new top line with
            // its elapsed time and part count. USER_REG3 is then set to the current timer value,
            // so GetWorkTime restarts from about zero for the next program.
            if (Cnc.PLC.RRegister[1000] > 0)  // Cycle Start
            {
                // Insert Cycle
                m_ocyWorkRecord.InsertCycle(0, "CycleEdit");
                m_ocyWorkRecord.Update();
                // Built from the fields of the previous run, before they are overwritten below;
                // isCustomize true also fills schema columns read from L or R storage.
                string szXmlLine = FormatLineXml(m_szCurFileName, m_szStartDate, m_szStartTime, GetWorkTime(), m_ocyWorkRecord.ComponentProperty["Dis_PartCount.Value"], m_szCurFileComment, true);
                if (szXmlLine.Length > 0)
                    m_ocyWorkRecord.LineXml[0] = szXmlLine;

                //Reset Polling Time For New Program
                Cnc.RegistryVar[(int)CncRegistryVarIndex.USER_REG3] = Cnc.State[Device_Type.T_TIME];
            }

            // The new run's start is the moment of the add, taken from the local clock.
            m_szStartDate = DateTime.Now.Date.ToShortDateString();
            m_szStartTime = DateTime.Now.ToShortTimeString();

            m_szCurFileName = FileName.Length > 0 ? FileName : m_szCurFileName;
            m_szCurFileComment = FileComment != null ? FileComment : m_szCurFileComment;
            m_ocyWorkRecord.ComponentProperty["Lab_CurProgram.Caption"] = m_szCurFileName;
            m_ocyWorkRecord.ComponentProperty["Lab_CurComment.Caption"] = m_szCurFileComment;
            m_ocyWorkRecord.ComponentProperty["Lab_StartDateTime.Caption"] = m_szStartDate + " " + m_szStartTime;

            m_ocyWorkRecord.Header = "";
            // The header keeps the current run across restarts; On_Init splits it on ';' to
            // restore these values.
            m_ocyWorkRecord.Header = m_szStartDate + ";" + m_szStartTime + ";" + m_szCurFileName + ";" + m_szCurFileComment;

            // The new top line can push the count over the limit, so a trim happens before saving.
            if (isWorkRecordsOverLimit())
                CutWorkRecords();

            m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();

            // OnResize can fire from the ClientSize assignment in CreateScreen, before On_Init has
            // created the control.
            if (m_ocyWorkRecord != null)
            {
                m_ocyWorkRecord.Location = new Point(rect.X, rect.Y);
                m_ocyWorkRecord.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Fires every 500 ms, because the interval is set from LIMITRecords, and refreshes the
        /// running work-time label.
        /// </summary>
        private void tmr_500ms_Tick(object sender, EventArgs e)
        {
            m_ocyWorkRecord.ComponentProperty["Lab_WorkTime.Caption"] = GetWorkTime();
        }

        private string GetWorkTime()
        {
            // Elapsed value equals the polled timer minus the baseline stored in USER_REG3. The
            // code treats it as seconds; for 3725: 3725 % 60 = 5, 3725 / 60 = 62, 62 % 60 = 2, 62
            // / 60 = 1, giving "1:02:05". Hours are not wrapped or padded.
            int lCurTime = Cnc.State.Polling(Device_Type.T_TIME) - Cnc.RegistryVar.Polling((int)CncRegistryVarIndex.USER_REG3);

            int lSecond = 0;
            int lMinute = 0;
            int lHour = 0;

            lSecond = lCurTime % 60;
            lMinute = ((lCurTime / 60) % 60);
            lHour = ((lCurTime / 60) / 60);

            return lHour.ToString() + ":" + lMinute.ToString("00") + ":" + lSecond.ToString("00");
        }

        void CreateScreen()
        {
            this.ClientSize = Tools.ReLayout.Size(560, 320);
            ScreenName = "Scr_WorkRecord";
            this.CloseButtonVisible = false;

            // Selecting a main program anywhere raises this event, which adds a record even while
            // this screen is hidden.
            MMIApi.DoSelectedMainProgram += new Calleno.MMICommon.MMIApi.DoSelectedMainProgramEventHandler(this.MMIApi_DoSelectedMainProgram);

            AddAction("DoShowWorkRecord", new DoActionHandler(this.DoShowWorkRecord));
            AddAction("DoExitWorkRecord", new DoActionHandler(this.DoExitWorkRecord));
            AddAction("DoAddWorkRecord", new DoActionHandler(this.DoAddWorkRecord));
            AddAction("DoClearWorkRecord", new DoActionHandler(this.DoClearWorkRecord));
            AddAction("DoSaveWorkRecord", new DoActionHandler(this.DoSaveWorkRecord));
        }

        private void DoShowWorkRecord(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoExitWorkRecord(object sender, System.EventArgs e)
        {
            RaiseBackPreScreen();
        }

        private void DoAddWorkRecord(object sender, System.EventArgs e)
        {
            // Keeps the current program name and clears the comment (see AddWorkRecord).
            AddWorkRecord("", "");
        }

        private void DoClearWorkRecord(object sender, System.EventArgs e)
        {
            string szTitle = ResMap.Lookup("MMI::WorkRecord::Title");
            string szMSG = ResMap.Lookup("MMI::ClearWorkRecord");
            Frm_MMIMessageBox.InputButton Button_Yes_No = Frm_MMIMessageBox.InputButton.YesNo;

            // Only an explicit Yes clears the log.
            if (ShowMessageBox.Show(szMSG, szTitle, Button_Yes_No) != DialogResult.Yes)
                return;

            ClearWorkRecord();
            // Reloads the file just rewritten by ClearWorkRecord, which holds only the table-end
            // line.
            m_ocyWorkRecord.LoadCycleFile(Paths.Dir.User + @"\Records.str");
        }

        private void DoSaveWorkRecord(object sender, System.EventArgs e)
        {
            string ExternalDevPath = MMIApi.GetParamExternalDevice();
            string szTitle = ResMap.Lookup("MMI::WorkRecord::Title");
            string szMSG = "";
            DialogResult SaveResult;
            Frm_MMIMessageBox.InputButton Button_Yes_No = Frm_MMIMessageBox.InputButton.YesNo;

            // Only an OK result is handled; any other result skips straight to refocusing the
            // table.
            SaveResult = FileDialogBox.ShowSave(szTitle, ExternalDevPath, "*.*", "WorkRec.txt");
            switch (SaveResult)
            {
                case DialogResult.OK:
                    // An existing file needs a Yes to overwrite; declining returns without
                    // refocusing the table.
                    if ((System.IO.File.Exists(FileDialogBox.SelectedDirPath + @"\" + FileDialogBox.SelectedFileName)))
                    {
                        szMSG = FileDialogBox.SelectedFileName + ResMap.Lookup("MMI::Program::OverWrite");
                        if (ShowMessageBox.Show(szMSG, szTitle, Button_Yes_No) != DialogResult.Yes)
                        {
                            return;
                        }
                        ExportWorkRecord(FileDialogBox.SelectedDirPath + @"\" + FileDialogBox.SelectedFileName);
                    }
                    else if ((FileDialogBox.SelectedFileName.Length != 0) && (System.IO.Directory.Exists(FileDialogBox.SelectedDirPath)))
                    {
                        // A new file needs a non-empty name and an existing directory; otherwise
                        // the name-error message is shown.
                        ExportWorkRecord(FileDialogBox.SelectedDirPath + @"\" + FileDialogBox.SelectedFileName);
                    }
                    else
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"), szTitle);
                    }
                    break;
            }

            m_ocyWorkRecord.Focus();
        }

        private void MMIApi_DoSelectedMainProgram(object sender, Calleno.MMICommon.MMIApi.MainProgramEventArgs e)
        {
            // The comment is the first line of the selected NC file under the NC directory.
            AddWorkRecord(e.MainProgram, ReadFirstLineComment(Paths.CncDir.NC + @"\" + e.MainProgram));
        }

        string ReadFirstLineComment(string szFilePath)
        {
            string FirstLineComment;
            StreamReader objReader = null;

            try
            {
                FirstLineComment = "";

                objReader = new System.IO.StreamReader(szFilePath);
                if (objReader != null)
                {
                    // ReadLine returns null for an empty file, and AddWorkRecord then keeps the
                    // previous comment. Any exception, such as a missing file, yields "", which
                    // clears the comment.
                    FirstLineComment = objReader.ReadLine();
                    objReader.Close();
                }

                return FirstLineComment;
            }
            catch
            {
                if (objReader != null)
                    objReader.Close();
                return "";
            }
        }

        /// <summary>
        /// Highlights the focused row: it restores the previously highlighted visible row to the
        /// cached colours, then paints every field of the new row yellow on blue. Components are
        /// named L{row}_{field}, so LineNo 12 with TopLine 10 gives row 2 and properties such as
        /// "L2_Col_ProgName.BackColor".
        /// </summary>
        private void OCY_WorkRecord_OnFocusChanged(object sender, Calleno.OpenCNC.Forms.OCCycleEdit.BrowserEventArgs e)
        {
            // m_szOCY_BackColor m_szOCY_ForeColor 取得共同的背景及顏色
            if (m_szOCY_BackColor.Length == 0)
                m_szOCY_BackColor = m_ocyWorkRecord.ComponentProperty["L0_LineHeader.BackColor"];
            if (m_szOCY_ForeColor.Length == 0)
                m_szOCY_ForeColor = m_ocyWorkRecord.ComponentProperty["L0_LineHeader.ForeColor"];

            // The row is relative to the top visible line, so after scrolling the restore targets
            // a screen position, not a record.
            int CurLineNo = m_ocyWorkRecord.LineNo - m_ocyWorkRecord.TopLine;

            if (m_nPreLineNo != -1)
            {
                string sPreLineNo = m_nPreLineNo.ToString();
                for (int i = 0; i < m_SchemaList.Count; i++)
                {
                    m_ocyWorkRecord.ComponentProperty["L" + sPreLineNo + "_" + m_SchemaList[i].FieldName + ".BackColor"] = m_szOCY_BackColor;
                    m_ocyWorkRecord.ComponentProperty["L" + sPreLineNo + "_" + m_SchemaList[i].FieldName + ".ForeColor"] = m_szOCY_ForeColor;
                }
            }

            string sCurLineNo = CurLineNo.ToString();
            for (int i = 0; i < m_SchemaList.Count; i++)
            {
                m_ocyWorkRecord.ComponentProperty["L" + sCurLineNo + "_" + m_SchemaList[i].FieldName + ".BackColor"] = "255,255,0";
                m_ocyWorkRecord.ComponentProperty["L" + sCurLineNo + "_" + m_SchemaList[i].FieldName + ".ForeColor"] = "0,0,255";
            }

            m_nPreLineNo = CurLineNo;
        }

        private void OCY_WorkRecord_OnRequestEdit(object sender, Calleno.OpenCNC.Forms.OCCycleEdit.RequestEditEventArgs e)
        {
            // Every edit request is reported as handled here, and no record data is changed.
            e.bHandled = true;
        }

        private void ClearWorkRecord()
        {
            // The count is taken once because each DeleteCycle(0) shortens the table; afterwards a
            // single table-end line is inserted and saved.
            int DelCycleNum = m_ocyWorkRecord.Length;
            for (int i = 0; i < DelCycleNum; i++)
                m_ocyWorkRecord.DeleteCycle(0);
            m_ocyWorkRecord.InsertCycle(0, "CycleEdit");
            m_ocyWorkRecord.LineXml[0] = FormatLineXml(ResMap.Lookup("MMI::WorkRecord::TableEnd"), "", "", "", "", "", false);

            m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");
        }

        private bool isWorkRecordsOverLimit()
        {
            // The last line is the table-end marker and is not counted, so this is true only when
            // Length is 502 or more.
            int szSize = m_ocyWorkRecord.Length - 1;
            if (szSize > Scr_WorkRecord.LIMITRecords)
                return true;
            return false;
        }

        private void CutWorkRecords()
        {
            // Deletes from the bottom so the indices still to visit stay valid; Length 503 deletes
            // indices 502 and 501 and leaves 501 lines (0 through 500).
            for (int i = (m_ocyWorkRecord.Length - 1); i > Scr_WorkRecord.LIMITRecords; i--)
                m_ocyWorkRecord.DeleteCycle(i);

            m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");
        }

        private void ExportWorkRecord(string szExportFilePath)
        {
            string szXmlInfo;
            string Record;
            StreamWriter objExportWorkRecords = null;

            try
            {
                // false overwrites any existing file.
                objExportWorkRecords = new System.IO.StreamWriter(szExportFilePath, false);

                // Header row: a number column, then one localized title per schema field, looked
                // up by field name, separated by tabs.
                Record = ResMap.Lookup("MMI::WorkRecord::No") + "\t";
                for (int i = 0; i < m_SchemaList.Count; i++)
                {
                    Record += ResMap.Lookup("MMI::WorkRecord::" + m_SchemaList[i].FieldName) + "\t";
                }
                objExportWorkRecords.WriteLine(Record);

                // Each line is written with its table index and decoded fields, so the table-end
                // line is exported as the last row.
                for (int i = 0; i < m_ocyWorkRecord.Length; i++)
                {
                    szXmlInfo = m_ocyWorkRecord.LineXml[i];
                    Record = i.ToString() + "\t" + TranslateWorkData(szXmlInfo);
                    objExportWorkRecords.WriteLine(Record);
                }

                objExportWorkRecords.Close();
                ShowMessageBox.Show(ResMap.Lookup("MMI::WorkRecord::ExportTo") + @"\" + szExportFilePath, ResMap.Lookup("MMI::WorkRecord::Title"));
            }
            catch (Exception ex)
            {
                if (objExportWorkRecords != null)
                    objExportWorkRecords.Close();

                ShowMessageBox.Show("Error: Output WorkRecord Err : " + ex.Message);
            }
        }

        /// <summary>
        /// Escapes &amp;, &lt;, &gt;, ' and " character by character, because the comment is placed
        /// inside a double-quoted XML attribute in FormatLineXml.
        /// </summary>
        private string TranslateComment(string szComment)
        {
            int i;
            string szCh;
            string szSSRet = "";

            for (i = 0; i < szComment.Length; i++)
            {
                szCh = szComment.Substring(i, 1);
                switch (szCh)
                {
                    case "&":
                        szSSRet += "&amp;";
                        break;
                    case "<":
                        szSSRet += "&lt;";
                        break;
                    case ">":
                        szSSRet += "&gt;";
                        break;
                    case @"'":
                        szSSRet += "&apos;";
                        break;
                    case "\"":
                        szSSRet += "&quot;";
                        break;
                    default:
                        szSSRet += szCh;
                        break;
                }
            }

            return szSSRet;
        }

        private string FormatLineXml(string szProgName, string szStartDate, string szStartTime, string szTotalTime, string szPartCount, string szComment, bool isCustomize)
        {
            // Builds one line as a CycleEdit element with one Field per schema entry, in schema
            // order. Known column names take the given arguments, and only the comment is escaped.
            // Unknown columns are empty unless isCustomize is true.
            string szLineXml = "<Cycle Name=\"CycleEdit\">";

            for (int i = 0; i < m_SchemaList.Count; i++)
            {
                string szFieldName = m_SchemaList[i].FieldName;
                string szEntryValue = "";

                switch (szFieldName)
                {
                    case "Col_ProgName":
                        szEntryValue = szProgName;
                        break;
                    case "Col_StartDate":
                        szEntryValue = szStartDate;
                        break;
                    case "Col_StartTime":
                        szEntryValue = szStartTime;
                        break;
                    case "Col_TotalTime":
                        szEntryValue = szTotalTime;
                        break;
                    case "Col_PartCount":
                        szEntryValue = szPartCount;
                        break;
                    case "Col_Comment":
                        szEntryValue = TranslateComment(szComment);
                        break;
                    default:
                        if (isCustomize)//當統計欄位為自訂時，無法直接擷取storage中的欄位資料，故此單獨分開
                        {  
                            string szIndex;
                            string szTemp;

                            // Storage is a letter plus an index, L for a registry variable and R
                            // for a PLC R register. Any other letter leaves the value empty.
                            string szStorage = m_SchemaList[i].Storage;

                            try
                            { 
                                // An empty storage string or a non-numeric index throws here; the
                                // empty catch below leaves that field's value as "".
                                switch (szStorage[0])
                                {
                                    case 'L':
                                        {//Local Register
                                            int lPstIndex = Convert.ToInt32(szStorage.Substring(1));
                                            szTemp = m_SchemaList[i].Format.ToLower();
                                            if ((szTemp.IndexOf( "long") > -1) || (szTemp.IndexOf( "double") > -1))
                                            {
                                                if (szTemp.IndexOf("f") > -1)
                                                {
                                                    // For a numeric format with an f, the digits between
                                                    // ':' and the first 'f' give a decimal shift. For
                                                    // "Double:3f" (lowercased to "double:3f"):
                                                    // IndexOf("f") = 8, IndexOf(":") = 6, PstSize = 1,
                                                    // "3" gives 10^3, and a raw value of 12345 becomes
                                                    // 12.345.
                                                    int PstSize = szTemp.IndexOf("f") - szTemp.IndexOf(":") - 1;
                                                    szIndex = szTemp.Substring(szTemp.IndexOf(":") + 1, PstSize);
                                                    double IntIndex = Math.Pow(10, System.Convert.ToDouble(szIndex));
                                                    szEntryValue = System.Convert.ToString((Cnc.RegistryVar[lPstIndex] / IntIndex));
                                                }
                                                else
                                                {
                                                    szEntryValue = System.Convert.ToString(Cnc.RegistryVar[lPstIndex]);
                                                }
                                            }
                                            else//string
                                            {
                                                szEntryValue = Cnc.RegistryVar.GetString(lPstIndex);
                                            }
                                        }
                                        break;
                                    case 'R':
                                        {//CNC Register
                                            int lPstIndex = Convert.ToInt32(szStorage.Substring(1));
                                            szTemp = m_SchemaList[i].Format.ToLower();
                                            if ((szTemp.IndexOf("long") > -1) || (szTemp.IndexOf("double") > -1))
                                            {
                                                if (szTemp.IndexOf("f") > -1)
                                                {
                                                    int PstSize = szTemp.IndexOf("f") - szTemp.IndexOf(":") - 1;
                                                    szIndex = szTemp.Substring(szTemp.IndexOf(":") + 1, PstSize);
                                                    double IntIndex = Math.Pow(10, System.Convert.ToDouble(szIndex));
                                                    szEntryValue = System.Convert.ToString((Cnc.PLC.RRegister[lPstIndex] / IntIndex));
                                                }
                                                else
                                                {
                                                    szEntryValue = System.Convert.ToString(Cnc.PLC.RRegister[lPstIndex]);
                                                }
                                            }
                                            else//string
                                            {
                                                szEntryValue = Cnc.PLC.RRegister.GetString(lPstIndex);
                                            }
                                        }
                                        break;
                                }
                            }
                            catch
                            { }
                        }
                        break;
                }

                // Values other than the comment are inserted unescaped.
                szLineXml += "<Field Name=\"" + szFieldName + "\" Value=\"" + szEntryValue + "\"/>";

            }
            szLineXml += "</Cycle>";

            return szLineXml;
        }

        private string TranslateWorkData(string szWorkData)
        {
            // Decodes one line back into tab-separated field values in schema order. It returns at
            // the first Cycle end tag, and returns "" when parsing fails or no Cycle end is
            // reached.
            System.IO.StringReader objXmlString = new System.IO.StringReader(szWorkData);

            string szContent = "";
            string szAttributeName = "";
            int isCycleCorrect = 0;
            List<string> SchemaNameList = new List<string>();

            // Fields absent from the line export as a single space, which keeps the columns
            // aligned.
            for (int i = 0; i < m_SchemaList.Count; i++)
            {
                SchemaNameList.Add(" ");
            }

            System.Xml.XmlTextReader objXmlReader = new System.Xml.XmlTextReader(objXmlString);
            szAttributeName = "";
            if (objXmlReader == null)
                return "";
            objXmlReader.XmlResolver = null;

            try
            {
                while (objXmlReader.Read())
                {
                    switch (objXmlReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element://如果該節點是一個元素節點，讀取屬性。
                            // A Cycle element whose Name attribute is not CycleEdit is skipped
                            // with its contents.
                            if (objXmlReader.Name == "Cycle")//lookuo decive call name attry
                            {
                                isCycleCorrect = 0;
                                while (objXmlReader.MoveToNextAttribute())
                                {
                                    if (objXmlReader.Name == "Name" && objXmlReader.Value == "CycleEdit")
                                    {
                                        isCycleCorrect = 1;
                                    }
                                }
                                if (isCycleCorrect == 0)//if it is not wb schema call pass it
                                    objXmlReader.Skip();
                            }
                            if (objXmlReader.Name == "Field")
                            {
                                // Assumes Name is the first attribute and Value the second, the
                                // order FormatLineXml writes them in.
                                objXmlReader.MoveToNextAttribute();
                                if (objXmlReader.Name == "Name")
                                {
                                    szAttributeName = objXmlReader.Value;
                                }
                                objXmlReader.MoveToNextAttribute();
                                if (objXmlReader.Name == "Value")
                                {
                                    for (int m = 0; m < m_SchemaList.Count; m++)
                                    {
                                        if (szAttributeName == m_SchemaList[m].FieldName)
                                        {
                                            SchemaNameList[m] = objXmlReader.Value;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement://如果該節點為one Linede元素節點，結束或輸出。
                            // Closing the reader before returning releases it on the normal path.
                            if (objXmlReader.Name == "Cycle")
                            {
                                objXmlReader.Close();

                                szContent = "";
                                for (int i = 0; i < SchemaNameList.Count; i++)
                                    szContent += SchemaNameList[i] + "\t";
                                return szContent;
                            }
                            break;
                    }
                }
            }
            catch
            {
            }

            szContent = "";
            return szContent;
        }

        /// <summary>
        /// Reads the field definitions of the CycleEdit cycle from the schema file into a new
        /// m_SchemaList. A missing file or a parse exception leaves the list empty or partly
        /// filled, and every line then has fewer columns.
        /// </summary>
        private void InitSchemaInfo(string szSchemaFile)
        {
            string szAttiName = "";
            string szAttiStorage = "";
            String szAttiFormat = "Long";

            bool isSchemaCorrect = false;

            m_SchemaList = new List<SchemaInfo>();

            if (!System.IO.File.Exists(szSchemaFile))
                return;

            System.Xml.XmlTextReader objXmlReader = new System.Xml.XmlTextReader(Utility.StreamReader(szSchemaFile, "YOUR_SCHEMA_KEY"));
            if (objXmlReader == null)
                return;
            objXmlReader.XmlResolver = null;

            try
            {
                while (objXmlReader.Read())
                {
                    switch (objXmlReader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element://取得Schema內的Field資訊
                            // Field data is collected only after a cycle element named CycleEdit
                            // has been seen.
                            if (objXmlReader.Name.ToLower() == "cycle")
                            {
                                while (objXmlReader.MoveToNextAttribute())
                                {
                                    if (objXmlReader.Name.ToLower() == "name" && objXmlReader.Value == "CycleEdit")
                                    {
                                        isSchemaCorrect = true;
                                    }
                                }
                            }
                            else if (isSchemaCorrect == true)
                            {
                                // Each child element's text node becomes the current field's name,
                                // storage or format; format and inputformat feed the same value.
                                switch (objXmlReader.Name.ToLower())
                                {
                                    case "name":
                                        {
                                            objXmlReader.Read();
                                            if (objXmlReader.NodeType == System.Xml.XmlNodeType.Text)
                                            {
                                                szAttiName = objXmlReader.Value;
                                            }
                                        }
                                        break;
                                    case "storage":
                                        {
                                            objXmlReader.Read();
                                            if (objXmlReader.NodeType == System.Xml.XmlNodeType.Text)
                                            {
                                                szAttiStorage = objXmlReader.Value;
                                            }
                                        }
                                        break;
                                    case "format":
                                    case "inputformat":
                                        {
                                            objXmlReader.Read();
                                            if (objXmlReader.NodeType == System.Xml.XmlNodeType.Text)
                                            {
                                                szAttiFormat = objXmlReader.Value;
                                            }
                                        }
                                        break;
                                }
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement://整合所有欄位資料加入清單(m_SchemaList)中，方便之後的取用
                            if (objXmlReader.Name.ToLower() == "cycle")
                                objXmlReader.Close();
                            else if (objXmlReader.Name.ToLower() == "field")
                            {
                                // A field is added at its end tag only if it had a name.
                                if (szAttiName != "")
                                {
                                    m_SchemaList.Add(new SchemaInfo(szAttiName, szAttiStorage, szAttiFormat));
                                }

                                // Name and storage are reset per field, but the format is not. A
                                // field without its own format inherits the previous field's
                                // format, or "Long" for the first.
                                szAttiName = "";
                                szAttiStorage = "";
                            }
                            break;
                        case System.Xml.XmlNodeType.Attribute:
                            break;
                        case System.Xml.XmlNodeType.Text:
                            break;
                    }
                }
            }
            catch
            { }
        }
    }
}
