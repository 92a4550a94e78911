/*
 * Turns operator-log entries, each an ID word and a Data word, into display text, and posts new
 * action entries to the CNC. GetLogDisplay picks a decoder by ID: bits 8–11 select date, time or
 * alarm entries, two exact IDs select key and tool-compensation entries, and all others are looked
 * up in the shared log table read by logtablerdr. PostActionLog uses the same table to turn an
 * action name into a code, falling back to a CRC-16 of the name when the table lacks it. The two
 * alarm-class methods convert between the enum and its short display code.
 */
using System;
using System.Text;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Log
    {
        /// <summary>
        /// Shared by GetIDInfo for both decoding and posting; its LogTable maps an event ID to an
        /// IDInfo.
        /// </summary>
        private static LogTableReader logtablerdr = new LogTableReader();
        /// <summary>
        /// The only actions still logged on a machine whose TouchType is 0; PostActionLog drops
        /// every other action there. Matching is exact and case-sensitive.
        /// </summary>
        static string[] szScrAction = {"ShowMenuMachine", "ShowMenuMain", 
                                    "ShowMenuWorkPieceCord", "ShowMenuProgram",
                                    "BackMenuProgram", "ShowMenuRun",
                                    "ShowMenuAlarm", "ShowMenuParameter",
                                    "ShowMenuDiagnostic" };
        #region Public Interface
        /// <summary>
        /// The exact IDs 5 and 50 have bits 8–11 clear, so they never collide with the masked
        /// tests. The masks ignore the top nibble: 0x1C05 and 0x2C05 both count as alarm entries,
        /// and that nibble then becomes part of the alarm number.
        /// </summary>
        public static string GetLogDisplay(Calleno.OpenCNC.Cnc.TOPLog LogDataBuffer)
        {
            string szModeString = "";

            if (LogDataBuffer.ID == 5)
            {
                szModeString = OPLogKeysConverter.ConvertToString((OPLogKeys)LogDataBuffer.Data);
            }
            else if ((LogDataBuffer.ID & 0x0F00) == 0x0300)
            {
                szModeString = GetDateDisplay(LogDataBuffer);
            }
            else if ((LogDataBuffer.ID & 0x0F00) == 0x0400)
            {
                szModeString = GetTimeDisplay(LogDataBuffer);
            }
            else if ((LogDataBuffer.ID & 0x0F00) == 0x0C00)
            {
                szModeString = GetAlarmDisplay(LogDataBuffer);
            }
            else if (LogDataBuffer.ID == 50)
            {
                szModeString = GetToolCompeOnChangeDisplay(LogDataBuffer);
            }
            else
            {
                szModeString = GetEventDisplay(LogDataBuffer);
            }

            return szModeString;
        }

        public static void PostActionLog(string szAction)
        {
            if ((Machine.Param.TouchType == 0) && (Array.IndexOf(szScrAction, szAction) == -1))
            {
                return; // Abandon POST actionCmd log on hardKey machine
            }

            // Names are matched upper-cased against the NameTable of event 0x1005. A hit posts
            // 0x1005 with the table's code. A miss, or no table entry for 0x1005, posts 0x1004
            // with the CRC-16 of the upper-cased ASCII name, so "showmenumain" and "ShowMenuMain"
            // give the same code.
            IDInfo idInfo = GetIDInfo(0x1005);
            if (idInfo != null)
            {
                UInt16 data;
                if (idInfo.NameTable.TryGetValue(szAction.ToUpper(), out data))
                {
                    Cnc.OPLogPost((UInt16)0x1005, data);
                }
                else
                {
                    Cnc.OPLogPost((UInt16)0x1004, Crc16Utility.ComputeChecksum(System.Text.Encoding.ASCII.GetBytes(szAction.ToUpper())));
                }
            }
            else
            {
                Cnc.OPLogPost((UInt16)0x1004, Crc16Utility.ComputeChecksum(System.Text.Encoding.ASCII.GetBytes(szAction.ToUpper())));
            }
        }

        public static void PostUserOnChangeLog()
        {
            // Posts event 51 with R register 0x176D cast to 16 bits, so only its low 16 bits are
            // kept.
            Cnc.OPLogPost((UInt16)51, (UInt16)Cnc.PLC.RRegister[0x176D]);
        }

        /// <summary>
        /// Each listed class gets its code, and any other value gives an empty string. Most codes
        /// match the member name, but SPLCAlarm gives SPLCA, YASKAWA gives YAS and CALLENO gives
        /// SYN.
        /// </summary>
        public static string GetAlarmClassIDName(EAlarmClassID ClassID)
        {
            string szClassIDName = "";
            switch (ClassID)
            {
                case EAlarmClassID.COM:
                    szClassIDName = "COM";
                    break;
                case EAlarmClassID.COR:
                    szClassIDName = "COR";
                    break;
                case EAlarmClassID.MAR:
                    szClassIDName = "MAR";
                    break;
                case EAlarmClassID.MOT:
                    szClassIDName = "MOT";
                    break;
                case EAlarmClassID.OP:
                    szClassIDName = "OP";
                    break;
                case EAlarmClassID.PLC:
                    szClassIDName = "PLC";
                    break;
                case EAlarmClassID.PLCH:
                    szClassIDName = "PLCH";
                    break;
                case EAlarmClassID.SPD:
                    szClassIDName = "SPD";
                    break;
                case EAlarmClassID.MSG:
                    szClassIDName = "MSG";
                    break;
                case EAlarmClassID.SERVO:
                    szClassIDName = "SERVO";
                    break;
                case EAlarmClassID.SPLCAlarm:
                    szClassIDName = "SPLCA";
                    break;
                case EAlarmClassID.SRI:
                    szClassIDName = "SRI";
                    break;
                case EAlarmClassID.BGND:
                    szClassIDName = "BGND";
                    break;
                case EAlarmClassID.YASKAWA:
                    szClassIDName = "YAS";
                    break;
                case EAlarmClassID.CALLENO:
                    szClassIDName = "SYN";
                    break;
                case EAlarmClassID.ROT:
                    szClassIDName = "ROT";
                    break;
                case EAlarmClassID.STATION:
                    szClassIDName = "STATION";
                    break;
            }

            return szClassIDName;
        }

        /// <summary>
        /// Inverse of GetAlarmClassIDName. Matching is case-sensitive, and any string not listed,
        /// including an empty one, maps to ScriptControl.
        /// </summary>
        public static EAlarmClassID GetAlarmClassID(string szClassIDName)
        {
            EAlarmClassID ClassID;
            switch (szClassIDName)
            {
                case "COM":
                    ClassID = EAlarmClassID.COM;
                    break;
                case "COR":
                    ClassID = EAlarmClassID.COR;
                    break;
                case "MAR":
                    ClassID = EAlarmClassID.MAR;
                    break;
                case "MOT":
                    ClassID = EAlarmClassID.MOT;
                    break;
                case "OP":
                    ClassID = EAlarmClassID.OP;
                    break;
                case "PLC":
                    ClassID = EAlarmClassID.PLC;
                    break;
                case "PLCH":
                    ClassID = EAlarmClassID.PLCH;
                    break;
                case "SPD":
                    ClassID = EAlarmClassID.SPD;
                    break;
                case "MSG":
                    ClassID = EAlarmClassID.MSG;
                    break;
                case "SERVO":
                    ClassID = EAlarmClassID.SERVO;
                    break;
                case "SPLCA":
                    ClassID = EAlarmClassID.SPLCAlarm;
                    break;
                case "SRI":
                    ClassID = EAlarmClassID.SRI;
                    break;
                case "BGND":
                    ClassID = EAlarmClassID.BGND;
                    break;
                case "YAS":
                    ClassID = EAlarmClassID.YASKAWA;
                    break;
                case "SYN":
                    ClassID = EAlarmClassID.CALLENO;
                    break;
                case "ROT":
                    ClassID = EAlarmClassID.ROT;
                    break;
                case "STATION":
                    ClassID = EAlarmClassID.STATION;
                    break;
                default:
                    ClassID = EAlarmClassID.ScriptControl;
                    break;
            }
            return ClassID;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Returns null rather than throwing when the table has no entry for the ID.
        /// </summary>
        internal static IDInfo GetIDInfo(ushort nEventID)
        {
            IDInfo idInfo;
            if (logtablerdr.LogTable.TryGetValue(nEventID, out idInfo))
            {
                return idInfo;
            }
            return null;
        }

        /// <summary>
        /// Classes whose alarm numbers GetAlarmDisplay shows in hex with an h suffix.
        /// </summary>
        static bool isServoAlarm(string szClssID)
        {
            if (szClssID == "YAS" || szClssID == "SYN" || szClssID == "SERVO")
                return true;
            return false;
        }

        /// <summary>
        /// The day is the low byte of the ID; month and year are the high and low bytes of Data.
        /// Each is shown with two digits, as day/month/year.
        /// </summary>
        private static string GetDateDisplay(Calleno.OpenCNC.Cnc.TOPLog LogDataBuffer)
        {
            string szModeString = "";
            int nDay = LogDataBuffer.ID & 0xFF;
            int nMonth = (LogDataBuffer.Data >> 8) & 0xFF;
            int nYear = LogDataBuffer.Data & 0xFF;

            szModeString = nDay.ToString("00") + "/" + nMonth.ToString("00") + "/" + nYear.ToString("00");

            return szModeString;
        }
        /// <summary>
        /// The second is the low byte of the ID; the hour and minute are the high and low bytes of
        /// Data.
        /// </summary>
        private static string GetTimeDisplay(Calleno.OpenCNC.Cnc.TOPLog LogDataBuffer)
        {
            string szModeString = "";
            int nSecond = LogDataBuffer.ID & 0xFF;
            int nHour = (LogDataBuffer.Data >> 8) & 0xFF;
            int nMinute = LogDataBuffer.Data & 0xFF;

            // Example: ID 0x042D and Data 0x0E1E give 14:30:45.
            szModeString = nHour.ToString("00") + ":" + nMinute.ToString("00") + ":" + nSecond.ToString("00");

            return szModeString;
        }
        /// <summary>
        /// The class comes from the ID's low byte. The alarm number ORs ID bits 12–15, moved down
        /// to bits 8–11, with Data bits 0–9, and the sub-ID is Data bits 10–15. Example: ID 0x2C05
        /// with Data 0x0C0A gives head 0x200, tail 0x00A, number 0x20A and sub-ID 3. That shows as
        /// the class code plus "20Ah 3" for a servo class, or plus "522 3" otherwise.
        /// </summary>
        private static string GetAlarmDisplay(Calleno.OpenCNC.Cnc.TOPLog LogDataBuffer)
        {
            string szModeString = "";

            string szAlarmClassID = GetAlarmClassIDName((EAlarmClassID)(LogDataBuffer.ID & 0xFF));
            string szAlarmID = "";

            int nAlarmIDhead = (LogDataBuffer.ID & 0xF000) >> 4;
            int nAlarmIDtail = LogDataBuffer.Data & 0x3FF;
            int nAlarmID = nAlarmIDtail | nAlarmIDhead;

            if (isServoAlarm(szAlarmClassID))
                szAlarmID = nAlarmID.ToString("X") + "h";
            else
                szAlarmID = nAlarmID.ToString();

            string szAlarmSubID = (LogDataBuffer.Data >> 10).ToString();

            szModeString = szAlarmClassID + szAlarmID + " " + szAlarmSubID;

            return szModeString;
        }

        private static string GetToolCompeOnChangeDisplay(Calleno.OpenCNC.Cnc.TOPLog LogDataBuffer)
        {
            string szModeString = "";

            // The tool number is the high byte of Data and the compensation type is its low
            // nibble; only G43H and G44H also append the H number from bits 4–7. Example: Data
            // 0x0C21 gives tool 12 and type value 1, plus H number 2 if that type is G43H or G44H.
            int nToolID = LogDataBuffer.Data >> 8;
            string szToolID = nToolID.ToString();

            Calleno.OpenCNC.Cnc.ToolCompenstation eCompType = (Calleno.OpenCNC.Cnc.ToolCompenstation)(LogDataBuffer.Data & 0x0F);
            //G43H--/G44H--
            if (eCompType == Calleno.OpenCNC.Cnc.ToolCompenstation.G43H || eCompType == Calleno.OpenCNC.Cnc.ToolCompenstation.G44H)
            {
                int nHNumber = ((LogDataBuffer.Data & 0xF0) >> 4);
                string szHNumber = nHNumber.ToString();
                szModeString = szToolID + "." + eCompType.ToString() + szHNumber + "Modified";
            }
            else
            {
                szModeString = szToolID + "." + eCompType.ToString() + "Modified";
            }

            return szModeString;
        }

        /// <summary>
        /// Unknown IDs print as 0x followed by ID and Data in four hex digits each; ID 0x1004 with
        /// Data 0x00FF gives 0x100400FF. A known ID first tries its DataTable for the exact Data
        /// value, then its Default format with Data as argument {0}, then the same hex form.
        /// </summary>
        private static string GetEventDisplay(Calleno.OpenCNC.Cnc.TOPLog LogDataBuffer)
        {
            string szModeString = "";
            IDInfo indInfo;
            UInt16 u16Event = LogDataBuffer.ID;
            UInt16 u16Data = LogDataBuffer.Data;
            indInfo = GetIDInfo(u16Event);
            if (indInfo == null)
            {
                szModeString = string.Format("0x{0:X4}{1:X4}", u16Event, u16Data);
                return szModeString;
            }
            if (indInfo.DataTable.TryGetValue(u16Data, out szModeString))
            {
                return szModeString;
            }
            else
            {
                if (indInfo.Default != null)
                    szModeString = string.Format(indInfo.Default, u16Data);
                else
                    szModeString = string.Format("0x{0:X4}{1:X4}", u16Event, u16Data);
                return szModeString;
            }
        }
        #endregion

        /// <summary>
        /// Table-driven CRC-16 with reflected polynomial 0xA001, initial value 0 and no final XOR.
        /// That is the CRC-16/ARC variant, whose check value for ASCII "123456789" is 0xBB3D. An
        /// empty array gives 0.
        /// </summary>
        internal static class Crc16Utility
        {
            const ushort POLYNOMIAL = 0xA001;
            static ushort[] ntable = new ushort[256];
            public static ushort ComputeChecksum(byte[] bytes)
            {
                ushort crc = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Each byte is XORed with the low byte of the running CRC to pick a table
                    // entry. The CRC then shifts right 8 bits and is XORed with that entry.
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ ntable[index]);
                }
                return crc;
            }
            public static byte[] ComputeChecksumBytes(byte[] bytes)
            {
                ushort crc = Crc16Utility.ComputeChecksum(bytes);
                // BitConverter emits the two bytes in the platform's byte order.
                return BitConverter.GetBytes(crc);
            }
            /// <summary>
            /// Runs once before first use and fills each of the 256 entries with the CRC of that
            /// single byte value. It shifts bit by bit, XORing in the polynomial whenever the low
            /// bit is set.
            /// </summary>
            static Crc16Utility()
            {
                ushort tmp;
                ushort data;
                for (ushort i = 0; i < ntable.Length; ++i)
                {
                    tmp = 0;
                    data = i;
                    for (byte j = 0; j < 8; ++j)
                    {
                        if (((tmp ^ data) & 0x01) == 0x01)
                        {
                            tmp = (ushort)((tmp >> 1) ^ POLYNOMIAL);
                        }
                        else
                        {
                            tmp >>= 1;
                        }
                        data >>= 1;
                    }
                    ntable[i] = tmp;
                }
            }
        }
    }
}
