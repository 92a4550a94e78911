/*
 * Shows the CNC controller's pending or history alarms in a five-column list, opens help for the
 * selected alarm on F9, and saves the current kind of alarm to a text file. Menu actions
 * registered in the constructor choose the view by setting m_nAlarmScreen and the default save
 * file name, then call RefreshAlarm, which rebuilds the list from Cnc.Alarm in reverse array
 * order. F9 and the save action read m_nAlarmScreen to fetch the same kind of alarms again. The
 * help lookup maps the selected row back to an array index by undoing that reversal. While the
 * screen is visible and on the pending view, the controller's alarm-changed event refreshes the
 * list without taking focus.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class Scr_Alarm : ScreenBase
    {
        /// <summary>
        /// Built in On_Init; after a refresh, row 0 holds the last element of the alarm array that
        /// RefreshAlarm fetched.
        /// </summary>
        private ListView m_Lst_AlarmList;

        /// <summary>
        /// Default file name offered by the save dialog; null until a view action has run, then
        /// "Actalm.txt" for pending or "Histalm.txt" for history.
        /// </summary>
        private string m_szAlarmSaveFileName = null;
        /// <summary>
        /// Which alarms are shown: 1 for pending, 2 for history. F9 help, the save title and
        /// source, and the automatic refresh all branch on it.
        /// </summary>
        private int m_nAlarmScreen = 1;

        /// <summary>
        /// Buttons for the overwrite prompt in DoSaveAlarm; only a Yes answer lets an existing file
        /// be replaced.
        /// </summary>
        private Frm_MMIMessageBox.InputButton m_buttons = Frm_MMIMessageBox.InputButton.YesNo;

        /// <summary>
        /// Sets the screen name and registers the menu actions; the list itself is created later in
        /// On_Init.
        /// </summary>
        public Scr_Alarm()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        #region Override Windows Functions
        /// <summary>
        /// Returns at once when isLoaded is set, so the list and the CncAlarmChanged subscription
        /// are not created twice.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded) { return; }

            this.m_Lst_AlarmList = new System.Windows.Forms.ListView();

            // 
            // m_Lst_AlarmList
            // 
            m_Lst_AlarmList.Location  = new System.Drawing.Point(0, 0);
            m_Lst_AlarmList.Size      = new System.Drawing.Size(this.Width, this.Height + 20);
            // Font size scales with ScreenStretch, e.g. 12 pt at a stretch of 1.0 and 18 pt at
            // 1.5.
            m_Lst_AlarmList.Font      = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_Lst_AlarmList.FullRowSelect = true;
            m_Lst_AlarmList.View = System.Windows.Forms.View.Details;
            m_Lst_AlarmList.Text = "Lst_AlarmList";
            m_Lst_AlarmList.BackColor = MMIConfig.ScrAlarmBackColor;
            m_Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmForeColor;
            m_Lst_AlarmList.Parent = this;
            m_Lst_AlarmList.SelectedIndexChanged += new EventHandler(Lst_AlarmList_SelectedIndexChanged);
            // The column order must match the order in which AddAlarmListItem fills a row: row
            // number, class name, alarm ID, time, content.
            m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::ID"), 50, HorizontalAlignment.Left);
            m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmClass"), 80, HorizontalAlignment.Left);
            m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmID"), 50, HorizontalAlignment.Center);
            m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmTime"), 180, HorizontalAlignment.Left);
            m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmContent"), 440,HorizontalAlignment.Left);

            // Subscribed after the list exists, because Cnc_OnAlarmChanged can call RefreshAlarm,
            // which writes to the list.
            CncEvent.CncAlarmChanged += Cnc_OnAlarmChanged;
        }
        public override void On_Show()
        {
            try
            {
                PutMainTitle("STR::MMI::Alarm::Title");
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only F9 is handled. When the list has rows it opens help for the selected alarm;
        /// otherwise it opens a general alarm page. HelpData starts as the system-alarm page and is
        /// still used when no alarm can be matched.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            CncHelpEventArgs HelpData = new CncHelpEventArgs("HelpSystemAlarm.htm", "");

            if (e.KeyData == Keys.F9)
            {
                if (m_nAlarmScreen == 1)
                {
                    if (m_Lst_AlarmList.Items.Count > 0)
                    {
                        // Fetched fresh from the controller rather than read from the list, so it
                        // can differ from the rows if alarms changed since the last refresh.
                        TAlarmInfo[] alarms = Cnc.Alarm.GetPending();

                        // With no row selected, the first row is selected so help refers to the
                        // top row.
                        if (ListViewIndexValue() < 0 && m_Lst_AlarmList.Items.Count > 0)
                        {
                             m_Lst_AlarmList.Items[0].Selected = true;
                        }

                        if (alarms != null)
                        {
                            // If the list has more rows than the current array, the default help
                            // page from HelpData is used.
                            if (ListViewIndexValue() < alarms.Length)
                            {
                                // Undoes RefreshAlarm's reversed order: with 3 alarms, row 0 maps
                                // to alarms[2] and row 2 to alarms[0].
                                TAlarmInfo CurAlarm = alarms[alarms.Length - ListViewIndexValue()-1];
                                HelpData = MMIApi.GetHelpData(CurAlarm);
                            }
                        }

                        RaiseShowHelp(this, new CncHelpEventArgs(HelpData.HelpFile, HelpData.HelpSession));
                    }
                    else
                        RaiseShowHelp(this, new CncHelpEventArgs("HelpAlarm.htm", ""));
                }
                // Same steps as the pending branch, but against the history array.
                if (m_nAlarmScreen == 2)
                {
                    if (m_Lst_AlarmList.Items.Count > 0)
                    {
                        TAlarmInfo[] alarms = Cnc.Alarm.GetHistory();

                        if (ListViewIndexValue() < 0 && m_Lst_AlarmList.Items.Count > 0)
                        {
                             m_Lst_AlarmList.Items[0].Selected = true;
                        }

                        if (alarms != null)
                        {
                            if (ListViewIndexValue() < alarms.Length)
                            {
                                TAlarmInfo CurAlarm = alarms[alarms.Length - ListViewIndexValue()-1];
                                HelpData = MMIApi.GetHelpData(CurAlarm);
                            }
                        }
                            
                        RaiseShowHelp(this, new CncHelpEventArgs(HelpData.HelpFile,HelpData.HelpSession));
                    }
                    else
                        RaiseShowHelp(this, new CncHelpEventArgs("HelpAlarm.htm", ""));
                }
            }

            
        }

        public override void SetChildFocus()
        {
            m_Lst_AlarmList.Focus();
        }
        #endregion

        #region Action dictionary's functions
        /// <summary>
        /// Handler for both "ShowMenuAlarm" and "DoShowPendingAlarm". It switches to the pending
        /// view, uses the pending foreground colour, and reloads the list with focus.
        /// </summary>
        private void ShowMenuAlarm(object sender, EventArgs e)
        {
            RaiseSwitchScreen();

            m_nAlarmScreen = 1;
            m_Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmPendForeColor; RefreshAlarm(0, true);
            m_szAlarmSaveFileName = "Actalm.txt";            
        }

        /// <summary>
        /// Switches to the history view. This list is rebuilt only here, because Cnc_OnAlarmChanged
        /// ignores the history view.
        /// </summary>
        private void DoShowHistoryAlarm(object sender, EventArgs e)
        {
            RaiseSwitchScreen();

            m_nAlarmScreen = 2;
            m_Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmForeColor; RefreshAlarm(1, true);
            m_szAlarmSaveFileName = "Histalm.txt";
        }

        /// <summary>
        /// Writes the alarms of the current view to a file picked in the save dialog, which opens
        /// in the folder from MMIApi.GetParamExternalDevice. Alarms are fetched again and written
        /// in array order, one MMIApi.AlarmInfo line each, which is the reverse of the on-screen
        /// order. Any exception ends in one generic error message.
        /// </summary>
        private void DoSaveAlarm(object sender, EventArgs e)
        {
            string szPath;
            string szTitle = "";
            szPath = MMIApi.GetParamExternalDevice();
            
            if (m_nAlarmScreen == 1)
            {
                szTitle = ResMap.Lookup("MMI::Alarm::PendingSave");
            }
            if (m_nAlarmScreen == 2)
            {
                szTitle = ResMap.Lookup("MMI::Alarm::HistorySave");
            }

            try
            {
                string st;
                DialogResult dgRes;
                dgRes = FileDialogBox.ShowSave(szTitle, szPath, "*.*", this.m_szAlarmSaveFileName);

                if (dgRes == DialogResult.OK)
                {
                    TAlarmInfo[] arrAlarms = null;

                    if (m_nAlarmScreen == 1)
                    {
                        arrAlarms = Cnc.Alarm.GetPending();
                    }
                    if (m_nAlarmScreen == 2)
                    {
                        arrAlarms = Cnc.Alarm.GetHistory();
                    }

                    // Asks before overwriting; if the answer is not Yes, focus returns to the list
                    // and nothing is written.
                    if (File.Exists(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName))
                    {
                        st = FileDialogBox.SelectedFileName + ResMap.Lookup("MMI::Program::OverWrite");
                        if (ShowMessageBox.Show(st, szTitle, this.m_buttons) != DialogResult.Yes)
                        {
                            m_Lst_AlarmList.Focus();
                            return;
                        }
                    }

                    // An empty file name gets a correct-name message instead of a file.
                    if (FileDialogBox.SelectedFileName.Length != 0)
                    {
                        using (StreamWriter outfile = new StreamWriter(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName))
                        {
                            // A null array still creates an empty file, and the success message is
                            // shown.
                            if (arrAlarms != null)
                            {

                                for (int n = 0; n < arrAlarms.Length; n++)
                                {
                                    outfile.WriteLine(MMIApi.AlarmInfo(true, arrAlarms[n]));
                                }
                            }

                            outfile.Close();
                        }
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyOk") + FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName, szTitle);

                    }
                    else
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"), szTitle);
                    }

                }
                m_Lst_AlarmList.Focus();
            }
            catch
            {
                ShowMessageBox.Show("Error: ScrAlarm => DoSaveAlarm");
            }
            
        }

        /// <summary>
        /// Returns the selected row index, or -1 when nothing is selected; if several rows are
        /// selected, the last index in the collection wins.
        /// </summary>
        int ListViewIndexValue()
        {
            System.Windows.Forms.ListView.SelectedIndexCollection indexes;

            indexes = this.m_Lst_AlarmList.SelectedIndices;
            int n = -1;
            for (int i = 0; i < indexes.Count; i++) // should only be one..
            {
                n = indexes[i];
            }
            return n;
        }
        /// <summary>
        /// Maps action names to handlers; "ShowMenuAlarm" and "DoShowPendingAlarm" both open the
        /// pending view.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowMenuAlarm", ShowMenuAlarm);
            AddAction("DoShowPendingAlarm", ShowMenuAlarm);
            AddAction("DoShowHistoryAlarm", DoShowHistoryAlarm);
            AddAction("DoSaveAlarm", DoSaveAlarm);
        }
        #endregion

        #region User comman functions

        private void CreateScreen()
        {
            //
            // Scr_Alarm
            //
            ScreenName = "ScrAlarm";
        }

        /// <summary>
        /// Forwards list selection changes to MouseHandlerProc when one is set.
        /// </summary>
        private void Lst_AlarmList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if( MouseHandlerProc != null )
                MouseHandlerProc();
        }

        /// <summary>
        /// Runs on the controller's alarm-changed event. It rebuilds the pending list only when the
        /// screen is visible and not on the history view, and passes false so focus is not taken
        /// from the current control.
        /// </summary>
        private void Cnc_OnAlarmChanged(object sender, EventArgs e)
        {
            if (this.Visible == false)
                return;

            if (this.m_nAlarmScreen == 2)
                 return;
            
            RefreshAlarm(0, false);
        }

        /// <summary>
        /// Builds one row: szID becomes the item text in the first column, and the other four
        /// strings follow as sub-items in column order.
        /// </summary>
        private void AddAlarmListItem(ListView lvw_List, string szID, string szClassID, string szAlarmID, string szAlarmTime, string szAlarmContent)
        {
            ListViewItem lvwItem = new ListViewItem(szID);

            ListViewItem.ListViewSubItem lvwSubItem_ClassID = new ListViewItem.ListViewSubItem();
            lvwSubItem_ClassID.Text = szClassID;

            ListViewItem.ListViewSubItem lvwSubItem_AlarmID = new ListViewItem.ListViewSubItem();
            lvwSubItem_AlarmID.Text = szAlarmID;

            ListViewItem.ListViewSubItem lvwSubItem_AlarmTime = new ListViewItem.ListViewSubItem();
            lvwSubItem_AlarmTime.Text = szAlarmTime;

            ListViewItem.ListViewSubItem lvwSubItem_AlarmContent = new ListViewItem.ListViewSubItem();
            lvwSubItem_AlarmContent.Text = szAlarmContent;

            lvwItem.SubItems.Add(lvwSubItem_ClassID);
            lvwItem.SubItems.Add(lvwSubItem_AlarmID);
            lvwItem.SubItems.Add(lvwSubItem_AlarmTime);
            lvwItem.SubItems.Add(lvwSubItem_AlarmContent);

            lvw_List.Items.Add(lvwItem);
        }

        /// <summary>
        /// Rebuilds the list from pending alarms when nAlarmType is 0 and from history for any
        /// other value; a null array just empties the list. Rows are added from the last array
        /// element to the first, numbered from 1, and the first row is then selected. bSetFocus
        /// decides whether the list takes keyboard focus. Errors are shown with the exception text.
        /// </summary>
        private void RefreshAlarm(int nAlarmType, bool bSetFocus)
        {
            try
            {               
                int nID;
                TAlarmInfo[] aTAlarmInfo;
               
                if (nAlarmType == 0)
                {
                    aTAlarmInfo = Cnc.Alarm.GetPending();
                }
                else
                {
                    aTAlarmInfo = Cnc.Alarm.GetHistory();
                }

                if (aTAlarmInfo == null)
                {
                    m_Lst_AlarmList.Items.Clear();
                    return;
                }               

                m_Lst_AlarmList.Items.Clear();
                // BeginUpdate and EndUpdate hold back repainting while the rows are added.
                m_Lst_AlarmList.BeginUpdate();

                {
                    string szClassID, szAlarmContent, szAlarmID;

                    // Reverse walk: for the array [a, b, c], the rows become 1:c, 2:b, 3:a.
                    for (int nIndex = (int)(aTAlarmInfo.Length - 1); nIndex >= 0; nIndex--)
                    {
                        // The row number comes from the current row count, so it runs 1, 2, 3
                        // regardless of the array index.
                        nID = m_Lst_AlarmList.Items.Count + 1;

                        szClassID = GetClassIDName(aTAlarmInfo[nIndex].ClassID);
                        
                        szAlarmContent = MMIApi.AlarmInfo_Ex(false, false, aTAlarmInfo[nIndex]);
                        // Servo and drive classes show the ID in hexadecimal with an "h" suffix,
                        // so 255 becomes "FFh"; other classes show "255".
                        szAlarmID = (isAlarmIDDisplayByHexadecimal(aTAlarmInfo[nIndex].ClassID)) ? string.Format("{0:X}", aTAlarmInfo[nIndex].AlarmID) + "h" : aTAlarmInfo[nIndex].AlarmID.ToString();

                        // Time is shown as year/month/day and 24-hour time to the second.
                        this.AddAlarmListItem(m_Lst_AlarmList, nID.ToString(), szClassID, szAlarmID, aTAlarmInfo[nIndex].Time.ToString("yyyy/MM/dd HH:mm:ss"), szAlarmContent);
                    }
                }

                m_Lst_AlarmList.EndUpdate();
                if (bSetFocus)
                {
                    m_Lst_AlarmList.Focus();
                }

                if (m_Lst_AlarmList.Items.Count > 0)
                {
                    // Selecting row 0 raises SelectedIndexChanged, so MouseHandlerProc can run
                    // after each refresh that leaves rows.
                    m_Lst_AlarmList.Items[0].Selected = true;
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: ScrAlarm => RefreshAlarm"+ex.Message);
                return;
            }
        }

        /// <summary>
        /// Maps an alarm class to the short name shown in the class column. Several names differ
        /// from the enum member: Axis shows "Compiler", File shows "Macro", PLCFAULT shows "MLC"
        /// and PLCHINT shows "MLCHint". INVAILD, ODR and any unlisted class give an empty string.
        /// </summary>
        private string GetClassIDName(EAlarmClassID ClassID)
        {
            string szName = "";

            EAlarmClassID temp = ClassID;
            switch (temp)
            {
                case EAlarmClassID.Axis:
                    szName = "Compiler";//"Axis"
                    break;
                case EAlarmClassID.Coordinate:
                    szName = "Coordinate";
                    break;                
                case EAlarmClassID.File:
                    szName = "Macro";//"File"
                    break;
                case EAlarmClassID.Movement:
                    szName = "Motion";
                    break;
                case EAlarmClassID.Operation:
                    szName = "Operation";
                    break;
                case EAlarmClassID.PLCFAULT:
                    szName = "MLC";//"PLC Fault"
                    break;
                case EAlarmClassID.PLCHINT:
                    szName = "MLCHint";//"PLC Hint"
                    break;               
                case EAlarmClassID.Spindle:
                    szName = "Spindle";
                    break;
                case EAlarmClassID.UserMessage:
                    szName = "Message";
                    break;
                case EAlarmClassID.Servo:
                    szName = "Servo";
                    break;
                case EAlarmClassID.LCA:
                    szName = "SPLCA";
                    break;
                case EAlarmClassID.SRI:
                    szName = "SRI";
                    break;
                case EAlarmClassID.BackgroundExe:
                    szName = "BackgndExe";
                    break;
                case EAlarmClassID.Drv_Yaskawa:
                    szName = "Drv_Yaskawa";
                    break;
                case EAlarmClassID.Drv_CALLENO:
                    szName = "Drv_CALLENO";
                    break;
                case EAlarmClassID.ROT:
                    szName = "ROT";
                    break;
                case EAlarmClassID.Station:
                    szName = "Station";
                    break;
                case EAlarmClassID.INVAILD:
                case EAlarmClassID.ODR:
                default:
                    break;
            }

            return szName;
        }
        /// <summary>
        /// True only for Servo, Drv_Yaskawa and Drv_CALLENO, whose IDs RefreshAlarm prints in
        /// hexadecimal.
        /// </summary>
        private bool isAlarmIDDisplayByHexadecimal(EAlarmClassID ClassID)
        {
            switch (ClassID)
            {
                case EAlarmClassID.Servo:
                case EAlarmClassID.Drv_Yaskawa:
                case EAlarmClassID.Drv_CALLENO:
                    return true;
                default:
                    break;
            }
            return false;
        }
        #endregion
    }
}
