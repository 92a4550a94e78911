/*
 * MMIState turns operator input into menu-change requests and runs the background screen updates
 * for the CNC front end. Keyboard hot keys (MMIHotKeyProcess) and rising edges on PLC C bits 90–96
 * (backgndtmr_CBitHotKeyDetect) are mapped to action names and screen hints. These are raised
 * through the DoFenuAction, DoChangeFenu and OnHotKeyProcess events, so handlers must be attached
 * before any key or timer tick arrives. The timer methods write date, time, work coordinate,
 * program title and alarm colour into an OCBrowser, watch the controller temperature through a bit
 * in R register 43, and detect the S34 edge that adds a work record. The use-time and
 * option-protection methods build countdown messages from the Cnc status values.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using FastKey = Calleno.MMICommon.Machine.KeyBoard.FastKey;
namespace Calleno.MMICommon
{
    #region MMIState

    public class MMIState
    {
        #region Fields and Event Definition

        /// <summary>
        /// Last sample of C bits 90–96, one byte per bit in the same order as the polls. It is
        /// compared with each new sample to find 0-to-nonzero edges, and replaced at the end of
        /// every pass that does not throw.
        /// </summary>
        private byte[] m_LastCBits = new byte[7];

        /// <summary>
        /// 鍵盤UI切換後，暫時鎖定無法切換，需等該Screen自已解開才可切，參考:
        /// Function_MainF3，與其他頁面，需共用時請注意，否則會無法切換
        /// </summary>
        private bool[] m_ScreenChangeState = new bool[7];

        /// <summary>
        /// DoFenuAction carries an action name, DoChangeFenu a screen hint, and OnHotKeyProcess is
        /// raised before a hot key's actions; all are raised with this instance as sender.
        /// </summary>
        public event DoFenuActionHandler DoFenuAction;
        public event DoChangeFenuEventHandler DoChangeFenu;
        public event hOnHotKeyProcess OnHotKeyProcess;
        public delegate void DoFenuActionHandler(object sender, ActionEventArgs e);
        public delegate void DoChangeFenuEventHandler(object sender, ScreenBase.HintEventArgs e);
        public delegate void hOnHotKeyProcess(object sender);
        #endregion

        /// <summary>
        /// Starting with every previous bit at 0 means any C bit already set at the first poll is
        /// treated as a new press.
        /// </summary>
        public MMIState()
        {
            for (int i = 0; i < 7; i++)
            {
                m_LastCBits[i] = 0;
            }
        }

        #region Hot Key
        /// <summary>
        /// Key codes are compared as a key ORed with Keys.F17. When isLockedScreen is true, every
        /// menu case first sends the ".." hint and only then requests its target screen.
        /// </summary>
        public void MMIHotKeyProcess(KeyEventArgs e, bool isLockedScreen)
        {
            FastKey TmpFastKeyObject = FastKey.GetFastKey();

            // Reset NC
            if (e.KeyCode == (Keys.NumPad9 | Keys.F17))
            {
                // The reset key is tested before the hot-key and enabled checks, so it resets the
                // CNC even when hot keys are disabled or not registered.
                Cnc.ResetCNC();
            }

            // Check the key is an MMI hot key
            if (!TmpFastKeyObject.isMMIHotKeys(e.KeyCode))
            {
                return;
            }

            // Check Hot Key Enable/Disable (return directly)
            if (!TmpFastKeyObject.isEnabled)
            {
                return;
            }

            // Raised once for every key that passes both filters, before the switch, including
            // keys that have no case.
            OnHotKeyProcess(this);

            switch (e.KeyCode)
            {
                // Machine Menu
                case (Keys.Multiply | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }

                    DoChangeFenu(this, new ScreenBase.HintEventArgs("Machine"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuMachine"));
                    break;

                // Program Menu
                case (Keys.Add | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }
                    // The 3A keyboard layout opens a combined program/file view instead of the
                    // program menu.
                    if (Machine.is3AKeyborad)
                    {
                        DoFenuAction(this, new ActionEventArgs("ShowProgramOrFile"));
                    }
                    else
                    {
                        DoFenuAction(this, new ActionEventArgs("ShowMenuProgram"));
                    }
                    break;

                // Run Menu
                case (Keys.Subtract | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }
                    DoFenuAction(this, new ActionEventArgs("ShowMenuRun"));
                    // The Run menu changes its soft-key set through CustomApi after the action,
                    // instead of sending a DoChangeFenu hint.
                    CustomApi.ChangeFenuDependOnType("Run", 0);
                    break;

                // Alarm Menu
                case (Keys.Divide | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }
                    DoChangeFenu(this, new ScreenBase.HintEventArgs("Alarm"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuAlarm"));
                    break;

                // Diagnostic Menu
                case (Keys.F2 | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }
                    DoChangeFenu(this, new ScreenBase.HintEventArgs("Diagnostic"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuDiagnostic"));
                    break;

                // Parameter Menu
                case (Keys.F3 | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }
                    DoChangeFenu(this, new ScreenBase.HintEventArgs("Parameter"));
                    DoFenuAction(this, new ActionEventArgs("ShowMenuParameter"));
                    break;

                // Offset Menu
                case (Keys.B | Keys.F17):
                    if (isLockedScreen)
                    {
                        DoChangeFenu(this, new ScreenBase.HintEventArgs(".."));
                    }
                    // Offset raises only the action, with no screen hint.
                    DoFenuAction(this, new ActionEventArgs("ShowMenuOffset"));
                    break;

                // If the filters accept these keys, they trigger only OnHotKeyProcess and change
                // no menu.
                case (Keys.Separator | Keys.F17):
                case (Keys.Decimal | Keys.F17):
                case (Keys.F1 | Keys.F17):
                case (Keys.F4 | Keys.F17):
                    break;
                    
            }

        }

        #endregion

        #region Use Time Option

        /// <summary>
        /// A raw status of 1000 or more is reduced by 1000, so 1004 and 4 both return 4.
        /// UseTimeCountDownString reads the raw value instead so it can still tell these cases
        /// apart.
        /// </summary>
        public Int32 GetUseTimeStatus()
        {
            Int32 Status = Cnc.UseTime.Status;
            if (Status >= 1000)
            {
                Status -= 1000;
            }
            return Status;
        }

        /// <summary>
        /// Same 1000 offset removal as GetUseTimeStatus, applied to the option-protection status.
        /// </summary>
        public Int32 GetOptionStatus()
        {
            Int32 Status = Cnc.OptionProtect.Status;
            if (Status >= 1000)
            {
                Status -= 1000;
            }
            return Status;
        }

        /// <summary>
        /// Compares the offset-free values, so a raw use-time status of 1004 or 1010 also asks for
        /// the hint.
        /// </summary>
        public bool NeedShowUseTimeHint()
        {
            if (GetUseTimeStatus() == 4 || GetUseTimeStatus() == 10 || GetOptionStatus() == 4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a two-line message: the remaining time, then a label, the check-number caption
        /// and the seed from MMIApi.UseTimeSeedMaskMaker.
        /// </summary>
        public string UseTimeCountDownString()
        {
            Int32 day;
            Int32 hour = Cnc.UseTime.TimeRemain;
            string Like_Or_Invaild;

            string RetStr = "";
            // The raw status is tested first, so 1010 shows the hardware-mismatch text rather than
            // the upgrade text.
            if (Cnc.UseTime.Status >= 1000)
            {
                Like_Or_Invaild = ResMap.Lookup("MMI::Password::HarewareNotMatch");
            }
            else if (Cnc.UseTime.Status == 10)
            {
                Like_Or_Invaild = ResMap.Lookup("MMI::Password::InvalidUpgrade");
            }
            else
            {
                Like_Or_Invaild = "V" + Ver.Kernel();
            }

            // More than 24 hours is shown in whole days with the remainder dropped, so 50 becomes
            // 2 days; exactly 24 stays as 24 hours.
            if (hour > 24)
            {
                day = hour / 24;
                RetStr = ResMap.Lookup("MMI::Password::Daywarning") + day + ResMap.Lookup("MMI::Password::Day") + "\n" + Like_Or_Invaild + ResMap.Lookup("MMI::Password::CheckNo") + MMIApi.UseTimeSeedMaskMaker();
            }
            else
            {
                RetStr = ResMap.Lookup("MMI::Password::24hrwarning") + hour + ResMap.Lookup("MMI::Password::Hour") + "\n" + Like_Or_Invaild + ResMap.Lookup("MMI::Password::CheckNo") + MMIApi.UseTimeSeedMaskMaker();
            }
            return RetStr;
        }

        /// <summary>
        /// Same day/hour rule as UseTimeCountDownString, with the CNC serial number, model and
        /// PassSeed as the second line.
        /// </summary>
        public string OptionCountDownString()
        {
            Int32 day;
            Int32 hour = Cnc.OptionProtect.TimeRemain;

            string RetStr = "";
            string OptionStr = ResMap.Lookup("MMI::SysInfo::CNCSerial") + Cnc.OptionProtect.SerialNo +
                                " " + ResMap.Lookup("MMI::SysInfo::CNCModel") + Machine.CncModel + " ";

            if (hour > 24)
            {
                day = hour / 24;
                RetStr = ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + day + ResMap.Lookup("MMI::Password::Day") + "\n" + OptionStr + ResMap.Lookup("MMI::Password::CheckNo") + Cnc.OptionProtect.PassSeed;
            }
            else
            {
                RetStr = ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + hour + ResMap.Lookup("MMI::Password::Hour") + "\n" + OptionStr + ResMap.Lookup("MMI::Password::CheckNo") + Cnc.OptionProtect.PassSeed;
            }
            return RetStr;
        }

        /// <summary>
        /// Counts hints shown while more than 24 hours remain; it is never reset, so the cap lasts
        /// for the life of this instance.
        /// </summary>
        Int32 m_nCountDownTimes = 0;

        /// <summary>
        /// Joins whichever of the two messages apply, use-time first, and shows them in one message
        /// box.
        /// </summary>
        public void UseTimeProcess()
        {
            String Str = "";
            if (NeedShowUseTimeHint())
            {
                Int32 hour = Cnc.UseTime.TimeRemain;
                Int32 OptionRemainHour = Cnc.OptionProtect.TimeRemain;

                if (GetUseTimeStatus() == 4 || GetUseTimeStatus() == 10)
                {
                    Str += UseTimeCountDownString() + "\n";
                }

                if (GetOptionStatus() == 4)
                {
                    Str += OptionCountDownString();
                }

                // If either remaining time is above 24 hours, the box is shown only while the
                // counter is 0 through 4, which gives five showings. At 24 hours or less on both,
                // it is shown on every call with no limit. The use-time hours are tested even when
                // only the option status matched.
                if (hour > 24 || OptionRemainHour > 24)
                {
                    if (m_nCountDownTimes <= 4)
                    {
                        ++m_nCountDownTimes;
                        ShowMessageBox.Show(Str, ResMap.Lookup("MMI::Password::Title"));
                    }
                }
                else
                {
                    ShowMessageBox.Show(Str, ResMap.Lookup("MMI::Password::Title"));
                }
            }
        }

        #endregion

        #region Backgnd Timer

        /// <summary>
        /// Toggled on each 300 ms tick while an alarm bit is set, which alternates the label
        /// between red and white.
        /// </summary>
        bool m_blnAlarmFlashFlag = false;
        
        /// <summary>
        /// Month and day are written without padding and the time fields are padded to two digits.
        /// The temperature is read from debug variable 0x27; a null result ends the tick and leaves
        /// the counters unchanged.
        /// </summary>
        public void backgndtmr_1000ms_Tick(OCBrowser OCB_Backgnd)
        {
            DateTime TimeNow = DateTime.Now;

            OCB_Backgnd.ComponentProperty["Lab_Date.Caption"] = TimeNow.Year + "/" + TimeNow.Month + "/" + TimeNow.Day;
            OCB_Backgnd.ComponentProperty["Lab_Time.Caption"] = TimeNow.Hour.ToString("00") + ":" + TimeNow.Minute.ToString("00") + ":" + TimeNow.Second.ToString("00");

            int[] Res = Cnc.DebugVar.Dump(0x27, 1);
            if (Res == null)
            {
                return;
            }

            long Temperature = Res[0];
            Int32 SRegisterStatus = Cnc.PLC.RRegister.Polling(43);
            // Counts consecutive readings at 80 or above; any lower reading starts the count
            // again.
            if (Temperature >= 80)
            {
                m_nTemperatureTooHightCount++;
            }
            else
            {
                m_nTemperatureTooHightCount = 0;
            }
            // Bit 0x100 of R43 is set only on the 361st consecutive reading at 80 or above, and
            // only if it is not already set.
            if (Temperature >= 80 && m_nTemperatureTooHightCount > 360 && (SRegisterStatus & 0x0000100) == 0)
            {
                SRegisterStatus = SRegisterStatus | 0x0000100;
                Cnc.PLC.RRegister[43] = SRegisterStatus;

            }
            // Clearing requires a crossing from 75 or above to below 75, which gives a 75–80 band.
            // If the bit is set while the previous reading was already below 75, it stays set
            // until the next crossing.
            if (m_nPreTemperature >= 75 && Temperature < 75 && (SRegisterStatus & 0x0000100) == 0x0000100) // 低於75度就可以清除
            {
                SRegisterStatus = (SRegisterStatus & ~0x0000100);
                Cnc.PLC.RRegister[43] = SRegisterStatus;
            }

            // Kept for the crossing test on the next tick. It starts at 0, so the first tick can
            // never clear the bit.
            m_nPreTemperature = (Int32)Temperature;

        }

        public void backgndtmr_300ms_Tick(OCBrowser OCB_Backgnd)
        {
            int CurrCoord;

            
            try
            {
                // If polling throws, the code falls back to 1, which displays G54.
                CurrCoord = Cnc.State.Polling(25);
            }
            catch
            {
                CurrCoord = 1;
            }

            // Values up to 6 get 53 added, so 3 shows G56 and 0 shows G53. Values 7–15 show
            // G59.1–G59.9, for example 9 shows G59.3. Anything from 16 up shows G54P followed by
            // the raw value.
            if (CurrCoord <= 6)
            {
                CurrCoord += 53;
                OCB_Backgnd.ComponentProperty["Lab_WorkPiece.Caption"] = "G" + CurrCoord.ToString();
            }
            else if (CurrCoord > 6 && CurrCoord < 16)
            {
                CurrCoord -= 6;
                OCB_Backgnd.ComponentProperty["Lab_WorkPiece.Caption"] = "G59." + CurrCoord.ToString();
            }
            else
            {
                OCB_Backgnd.ComponentProperty["Lab_WorkPiece.Caption"] = "G54P" + CurrCoord.ToString();
            }

            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    // With axes groups enabled, an R21 value of 2 shows path $2 with states 33/34
                    // as N and L; any other value shows $1 with states 31/32.
                    if (Cnc.PLC.RRegister.Polling(21) == 2) 
                    {
                        OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentExeProgram(1).ToUpper() + ",$2 N" + Cnc.State.Polling(33).ToString() + " L" + Cnc.State.Polling(34).ToString();
                    }
                    else 
                    {
                        OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentExeProgram(1).ToUpper() + ",$1 N" + Cnc.State.Polling(31).ToString() + " L" + Cnc.State.Polling(32).ToString();
                    }
                }
                else if (Cnc.State.CurrentExeProgram(1) == "NETDNC")
                {
                    // A running program named NETDNC shows the DNC file name without its directory
                    // instead of the program name.
                    OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = "DNC : " + Path.GetFileName(DNCVar.DNC_FileName) + " N"
                        + Cnc.State.Polling(11).ToString() + " L" + Cnc.State.Polling(10).ToString();
                }
                else
                {
                    OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentExeProgram(1).ToUpper() + " N"
                        + Cnc.State.Polling(11).ToString() + " L" + Cnc.State.Polling(10).ToString();
                }
            }
            catch
            {
                // Any exception while building the title blanks the label instead of leaving stale
                // text.
                OCB_Backgnd.ComponentProperty["Lab_ProgTitle.Caption"] = "";
            }

            // Either S41 or S31 makes the label flash; otherwise it is set to white and the flash
            // flag is left as it was.
            if (Cnc.PLC.SBit.Polling(41) != 0 || Cnc.PLC.SBit.Polling(31) != 0)
            {
                if (m_blnAlarmFlashFlag)
                {
                    OCB_Backgnd.ComponentProperty["Lab_Alarm.BackColor"] = "255,0,0";
                }
                else
                {
                    OCB_Backgnd.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
                }
                m_blnAlarmFlashFlag = !m_blnAlarmFlashFlag;
            }
            else
            {
                OCB_Backgnd.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
            }

            // Auto counter when M30
            byte s_OldS34 = m_s_NowS34;
            // Keeps this sample for the next tick so the work record and part-count message fire
            // once per 0-to-nonzero edge of S34, not on every tick while it stays set.
            m_s_NowS34 = Cnc.PLC.SBit.Polling(34);

            if (s_OldS34 == 0 && m_s_NowS34 != 0)
            {
                DoFenuAction(this, new ActionEventArgs("DoAddWorkRecord"));

                ShowMessageBox.Show(ResMap.Lookup("MMI::Run::PartCountReach"), ResMap.Lookup("MMI::Run::Title"));
            }

        }
        /// <summary>
        /// Polls C90–C96 into indexes 0–6. A new edge, or a request held back earlier, is acted on
        /// only when no lock screen exists. While the lock screen is up, the request is marked
        /// pending and is executed on the first call after the lock goes away, even though the bit
        /// has no new edge by then.
        /// </summary>
        public void backgndtmr_CBitHotKeyDetect(bool bLockScreenExist)
        {
            try
            {
                byte[] CurrC = new byte[7]{Cnc.PLC.CBit.Polling(90),
                                           Cnc.PLC.CBit.Polling(91),
                                           Cnc.PLC.CBit.Polling(92),
                                           Cnc.PLC.CBit.Polling(93),
                                           Cnc.PLC.CBit.Polling(94),
                                           Cnc.PLC.CBit.Polling(95),
                                           Cnc.PLC.CBit.Polling(96)
                                          };
                bool IsUIChange;
                for (Int32 i = 0; i < CurrC.Length; i++)
                {
                    IsUIChange = (m_LastCBits[i] == 0 && CurrC[i] > 0);
                    if (IsUIChange || m_ScreenChangeState[i])
                    {
                        if (bLockScreenExist)
                        {
                            m_ScreenChangeState[i] = true;
                            continue;
                        }

                        // Cleared before dispatch, so each held request runs only once.
                        m_ScreenChangeState[i] = false;

                        switch (i)
                        {
                            // PgUP ->Program Menu
                            case 0:
                                OnHotKeyProcess(this);
                                DoFenuAction(this, new ActionEventArgs("ShowMenuProgram"));
                                break;

                            // F3 ->Setting
                            case 1:
                                OnHotKeyProcess(this);
                                // MainF3 is opened through a custom XML action and then a hint.
                                // Per the pending-state note, that screen controls later
                                // switching.
                                DoFenuAction(this, new ActionEventArgs("CUSTOMXML_MainF3.Xml"));
                                DoChangeFenu(this, new ScreenBase.HintEventArgs("MainF3"));
                                break;

                            // PgDn->Run Menu
                            case 2:
                                OnHotKeyProcess(this);
                                DoFenuAction(this, new ActionEventArgs("ShowMenuRun"));
                                break;

                            // Run->Machine Manu
                            case 3:
                                OnHotKeyProcess(this);
                                DoFenuAction(this, new ActionEventArgs("ShowMenuMachine"));
                                DoChangeFenu(this, new ScreenBase.HintEventArgs("Machine"));
                                break;

                            // F1->Tool Wear / Tool Set Menu
                            case 4:
                                OnHotKeyProcess(this);
                                if (Machine.isMill)
                                {
                                    DoFenuAction(this, new ActionEventArgs("DoToolWearMill"));
                                }
                                else
                                {
                                    DoFenuAction(this, new ActionEventArgs("ShowMenuToolSet"));
                                }
                                break;

                            // F2
                            case 5:
                                // Index 5 raises no event at all, not even OnHotKeyProcess.
                                break;

                            // Offset -> Program
                            case 6:
                                // Opens the program menu first, then the file-management view,
                                // then switches the soft keys for that view.
                                OnHotKeyProcess(this);
                                DoFenuAction(this, new ActionEventArgs("ShowMenuProgram"));
                                DoFenuAction(this, new ActionEventArgs("ShowProgramFileMang"));
                                CustomApi.ChangeFenuDependOnType("ProgramFileMang", 0);
                                break;
                        }
                    }
                }
                // Stores the new array itself. If polling throws, the old sample stays, so an edge
                // missed on that pass can still be seen on a later pass.
                m_LastCBits = CurrC;
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: MMIState => backgndtmr_50ms_Tick " + ex.Message);
            }

        }
        /// <summary>
        /// Previous temperature reading, used only for the crossing test below 75.
        /// </summary>
        Int32 m_nPreTemperature = 0;
        /// <summary>
        /// Number of consecutive readings at 80 or above.
        /// </summary>
        Int32 m_nTemperatureTooHightCount = 0;

        /// <summary>
        /// Latest S34 sample, starting at 0, so an S34 already set on the first tick counts as an
        /// edge.
        /// </summary>
        byte m_s_NowS34;
        #endregion
    }
    #endregion
}
