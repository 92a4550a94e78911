/*
 * Collects static helpers for the CNC operator interface. They rewrite the boot script's screen
 * mode, build alarm text and help targets, and pick the external storage path from the ExtDisk_ID
 * parameter. They also map keyboard events onto PLC S bits and the operation log, and swap
 * function-key menus around modal dialogs. SelectMainProgram validates and mounts a main program,
 * and AssignMainProgram spreads it across axis groups. Most methods read shared machine state
 * (Machine.Param, Cnc.State, Cnc.PLC) rather than taking it as arguments, so their results depend
 * on those values at the moment of the call. The only mutable state of its own is the one-shot
 * bProtectOPLogPostKeydown flag.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds only static members, so every caller shares the key table, the key-log flag and the
    /// DoSelectedMainProgram subscribers.
    /// </summary>
    public class MMIApi
    {
        // 對於WinCE，需將是否為640*480加入Autoexec.bat中
        public static void ModifyCELoadResolution()
        {
            // The outer catch swallows anything the inner handler throws, such as a failing
            // ShowMessageBox, so this method never raises to its caller.
            try
            {
                StreamReader sReader = null;
                StreamWriter sWriter = null;
                string streamContent = "";
                int indexKeyWord = 0;
                try
                {
                    // If the script is missing, nothing is written and no message is shown.
                    if (File.Exists(@"\DiskC\Autoexec.bat"))
                    {
                        sReader = new StreamReader(@"\DiskC\Autoexec.bat", Encoding.ASCII);
                        if (sReader != null)
                        {
                            // Rewrites into a temporary file rather than in place, because the
                            // reader still holds the original open.
                            sWriter = new StreamWriter(@"\DiskC\Autoexec.tmp", false, Encoding.ASCII);
                            while (!sReader.EndOfStream)
                            {
                                streamContent = sReader.ReadLine();
                                // The match is case-insensitive and anywhere in the line, so every
                                // line containing the keyword is replaced, not only the first.
                                indexKeyWord = streamContent.ToLower().IndexOf("loadcepc");
                                if (indexKeyWord == -1)
                                {
                                    sWriter.WriteLine(streamContent);
                                }
                                else
                                {
                                    // Replaces the whole matched line with the configured mode;
                                    // for example, width 640 and height 480 give "@loadcepc
                                    // /l:640x480x16 nk.bin".
                                    sWriter.WriteLine(String.Format("@loadcepc /l:{0}x{1}x16 nk.bin", MMICommon.Machine.Param.ScrResolutionWidth, MMICommon.Machine.Param.ScrResolutionHeight));
                                }
                            }
                            // Both streams must be closed before the delete and copy below, or the
                            // files would still be held open.
                            sWriter.Close();
                            sReader.Close();
                            // Delete, copy and delete swap the temporary file in; a failure midway
                            // leaves whichever files exist at that point.
                            File.Delete(@"\DiskC\Autoexec.bat");
                            File.Copy(@"\DiskC\Autoexec.tmp", @"\DiskC\Autoexec.bat");
                            File.Delete(@"\DiskC\Autoexec.tmp");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Closes whichever streams were opened before the failure, so the files are
                    // not left held open.
                    if (sReader != null)
                        sReader.Close();
                    if (sWriter != null)
                        sWriter.Close();
                    ShowMessageBox.Show(("Error: PopupAlarm => ModifyCELoadResolution ") + ex.Message);
                }
            }
            catch
            {

            }
        }


        //=== 屏蔽解驗證碼創建函數 ===//
        public static string UseTimeSeedMaskMaker()
        {
            // Seeds of five characters or fewer are returned unmasked.
            if (Calleno.OpenCNC.Cnc.UseTime.PassSeed.Length > 5)
            {
                // The last character decides whether two or three characters get masked.
                String Mod_num = Calleno.OpenCNC.Cnc.UseTime.PassSeed.Substring(Calleno.OpenCNC.Cnc.UseTime.PassSeed.Length - 1, 1);
                if (Calleno.OpenCNC.Cnc.UseTime.PassSeed.Length > 9)
                {
                    if (Mod_num == "7" || Mod_num == "8")
                    {
                        // A seed longer than nine characters ending in 7 or 8 keeps its first
                        // character and hides the next two; for example, "1234567897" becomes
                        // "1**4567897".
                        return Calleno.OpenCNC.Cnc.UseTime.PassSeed.Substring(0, 1) + "**" + Calleno.OpenCNC.Cnc.UseTime.PassSeed.Substring(3, Calleno.OpenCNC.Cnc.UseTime.PassSeed.Length - 3);
                    }
                }
                // All other seeds of six or more characters hide characters 2 to 4; for example,
                // "1234567" (ending in 7 but only seven long) becomes "1***567".
                return Calleno.OpenCNC.Cnc.UseTime.PassSeed.Substring(0, 1) + "***" + Calleno.OpenCNC.Cnc.UseTime.PassSeed.Substring(4, Calleno.OpenCNC.Cnc.UseTime.PassSeed.Length - 4);
            }
            else
            {
                return Calleno.OpenCNC.Cnc.UseTime.PassSeed;
            }
        }

        //=== Alarm help system ===//
        public static String AlarmInfo(bool ShowTimeField, TAlarmInfo AlarmContent)
        {
            // Always includes the ID field; use AlarmInfo_Ex to leave it out.
            return AlarmInfo_Ex(ShowTimeField, true, AlarmContent);
        }

        /// <summary>
        /// Builds one display line from a class label, an ID text (HT), an optional time, a
        /// location prefix (Cor) and the hint text. It then appends the localized message found
        /// through ResMap.RemoteLookup. Classes with no case here leave the label empty and the ID
        /// in decimal.
        /// </summary>
        public static String AlarmInfo_Ex(bool ShowTimeField, bool ShowIdField, TAlarmInfo AlarmContent)
        {
            int TmpInt;
            string Result;
            string Type;
            string Cor;
            int ID;
            string HT;
            string Tmp;
            string buf = "";

            Type = "";
            Cor = "";
            ID = AlarmContent.AlarmID;
            HT = ID.ToString();
            // Tmp starts as the raw hint text; only the SRIPacket branch rewrites it.
            Tmp = AlarmContent.HintText;
            switch (AlarmContent.ClassID)
            {
                case EAlarmClassID.Compiler:
                    Type = "Compiler";
                    break;
                case EAlarmClassID.Coordinate:
                    Type = "Coordinate";
                    TmpInt = AlarmContent.ObjectID;
                    // ObjectID 1..20 names an axis by zero-based index, 21..40 an NC program and
                    // 41..50 a simulator; for example, ObjectID 23 gives the "The" text, 3 and the
                    // "NcProgram" text. Anything else leaves no prefix.
                    if (TmpInt < 21)
                    {
                        Cor = (Machine.Axis.GetName(TmpInt - 1, true)) + ResMap.Lookup("MMI::Alarm::Axis");
                    }
                    else if (TmpInt < 41)
                    {
                        TmpInt = TmpInt - 20;
                        Cor = ResMap.Lookup("MMI::Alarm::The") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::NcProgram");
                    }
                    else if (AlarmContent.ObjectID < 51)
                    {
                        TmpInt = TmpInt - 40;
                        Cor = ResMap.Lookup("MMI::Alarm::The") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::Simulator");
                    }
                    else
                        Cor = "";
                    break;
                case EAlarmClassID.Macro:
                    Type = "Macro";
                    break;
                case EAlarmClassID.Motion:
                    Type = "Motion";
                    TmpInt = AlarmContent.ObjectID;
                    if (TmpInt < 21)
                    {
                        Cor = (Machine.Axis.GetName(TmpInt - 1, true)) + ResMap.Lookup("MMI::Alarm::Axis");
                    }
                    else if (TmpInt < 41)
                    {
                        TmpInt = TmpInt - 20;
                        Cor = ResMap.Lookup("MMI::Alarm::The") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::NcProgram");
                    }
                    else if (AlarmContent.ObjectID < 51)
                    {
                        TmpInt = TmpInt - 40;
                        Cor = ResMap.Lookup("MMI::Alarm::The") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::Simulator");
                    }
                    else
                        Cor = "";
                    break;
                case EAlarmClassID.Operation:
                    Type = "Operation";
                    // Only Operation alarm 15 gets a prefix. ObjectID packs a start number in the
                    // hundreds and a count in the last two digits; for example, 1205 gives tmp1 12
                    // and tmp2 12+5=17, shown as "(O12~O17) ".
                    if (AlarmContent.AlarmID == 15)
                    {
                        int tmp1, tmp2;
                        tmp1 = AlarmContent.ObjectID / 100;
                        tmp2 = tmp1 + AlarmContent.ObjectID % 100;
                        Cor = "(O" + tmp1.ToString() + "~O" + tmp2.ToString() + ") ";
                    }
                    break;
                case EAlarmClassID.PLC:
                    Type = "MLC";
                    break;
                case EAlarmClassID.PLCHint:
                    Type = "MLCHint";
                    break;
                case EAlarmClassID.Spindle:
                    Type = "Spindle";
                    break;

                case EAlarmClassID.MacroMessage:
                    Type = "MSG";
                    break;
                case EAlarmClassID.Servo:
                    Type = "Servo";
                    // Servo IDs are shown and looked up as hex with an "h" suffix, so alarm 26
                    // becomes "1Ah".
                    HT = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    TmpInt = AlarmContent.ObjectID;
                    // Servo-style ranges: 1..100 names an axis, 101..200 a serial PLC axis
                    // numbered from 1, and 201..300 picks a ROT resource key by its number; for
                    // example, ObjectID 203 looks up "MMI::Alarm::ROT3".
                    if (TmpInt < 101)
                    {
                        Cor = (Machine.Axis.GetName(TmpInt - 1, true)) + ResMap.Lookup("MMI::Alarm::Axis");
                    }
                    else if (TmpInt < 201)
                    {
                        TmpInt = TmpInt - 100;
                        Cor = ResMap.Lookup("MMI::Alarm::SPLC") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                    }
                    else if (TmpInt < 301)
                    {//ROTID
                        TmpInt = TmpInt - 200;
                        Cor = ResMap.Lookup("MMI::Alarm::ROT" + TmpInt.ToString());
                    }
                    else
                        Cor = "";
                    break;

                case EAlarmClassID.SerialPLCAxis:
                    Type = "SERIALPLCAXIS";
                    TmpInt = AlarmContent.ObjectID;
                    // Uses ObjectID directly as the serial PLC axis number, with no range split.
                    Cor = ResMap.Lookup("MMI::Alarm::SPLC") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                    break;

                case EAlarmClassID.SRIPacket:
                    Type = "SRI";
                    // An ObjectID of 0 or less gives no port prefix.
                    if (AlarmContent.ObjectID > 0)
                    {
                        Cor = String.Format("{0}{1} ", ResMap.Lookup("MMI::Alarm::ComPortNo"), AlarmContent.ObjectID);
                        //Com port No
                    }
                    if (AlarmContent.HintText.Length > 0)
                    {
                        // The hint text acts as a format string, with the localized station and
                        // module labels filling {0} and {1}.
                        Tmp = string.Format(AlarmContent.HintText, ResMap.Lookup("MMI::Alarm::StationNo"), ResMap.Lookup("MMI::Alarm::ModuleID"));
                    }
                    break;
                case EAlarmClassID.BackGroundExecutorProcess:
                    Type = "BackgndExe";
                    if (AlarmContent.ObjectID > 0)
                    {

                        Cor = String.Format("{0}{1}{2} ", ResMap.Lookup("MMI::Alarm::BGND"), "No.", AlarmContent.ObjectID);
                        //BGND Obj No.
                    }
                    break;

                case EAlarmClassID.YaskawaAlarmMsg:
                    //===新增控制驱动器错误Alarm分类===//
                    Type = "Drv_YASKAWA";
                    // Uses the same hex ID and ObjectID ranges as the Servo case.
                    HT = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    TmpInt = AlarmContent.ObjectID;
                    {
                        if (TmpInt < 101)
                        {
                            Cor = (Machine.Axis.GetName(TmpInt - 1, true)) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (TmpInt < 201)
                        {
                            TmpInt = TmpInt - 100;
                            Cor = ResMap.Lookup("MMI::Alarm::SPLC") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (TmpInt < 301)
                        {//ROTID
                            TmpInt = TmpInt - 200;
                            Cor = ResMap.Lookup("MMI::Alarm::ROT" + TmpInt.ToString());
                        }
                        else
                            Cor = "";
                    }
                    break;

                case EAlarmClassID.CallenoAlarmMsg:
                    Type = "Drv_CALLENO";
                    // Uses the same hex ID and ObjectID ranges as the Servo case.
                    HT = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    TmpInt = AlarmContent.ObjectID;
                    {
                        if (TmpInt < 101)
                        {
                            Cor = (Machine.Axis.GetName(TmpInt - 1, true)) + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (TmpInt < 201)
                        {
                            TmpInt = TmpInt - 100;
                            Cor = ResMap.Lookup("MMI::Alarm::SPLC") + TmpInt.ToString() + ResMap.Lookup("MMI::Alarm::Axis");
                        }
                        else if (TmpInt < 301)
                        {//ROTID
                            TmpInt = TmpInt - 200;
                            Cor = ResMap.Lookup("MMI::Alarm::ROT" + TmpInt.ToString());
                        }
                        else
                            Cor = "";
                    }
                    break;
                case EAlarmClassID.RotAxis:
                    Type = "ROT";
                    TmpInt = AlarmContent.ObjectID;
                    // ObjectID is used directly as the ROT resource number, without the offset the
                    // servo cases subtract.
                    Cor = ResMap.Lookup("MMI::Alarm::ROT" + TmpInt.ToString());

                    break;
                case EAlarmClassID.StationAlarm:
                    Type = "Station";
                    // Station IDs are shown in hex, and ObjectID is the station number.
                    HT = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    TmpInt = AlarmContent.ObjectID; //Station ID
                    Cor = (ResMap.Lookup("MMI::Alarm::The")) + TmpInt.ToString() + (ResMap.Lookup("MMI::Alarm::Station"));
                    break;
            }

            if (ShowIdField)
            {
                // Captured before the padding loop below changes HT, so the shown ID keeps its
                // unpadded form.
                Result = Type + "   " + HT + "   ";
            }
            else
                Result = "";

            if (ShowTimeField)
            {
                Result = Result + AlarmContent.Time + "   ";
            }

            string HelpKey;

            //=== 增加上傳中英文Alarm String功能 ===//
            HelpKey = "AlarmMsg::" + Type + "::ID=";
            // Tries the ID with increasing leading zeros until a message is found or the ID
            // reaches five characters. For example, HT "7" tries "7", "07", "007", "0007" and
            // "00007", and "1Ah" tries three forms. An HT of six or more characters is never
            // looked up.
            for (int i = HT.Length; i <= 5; i++)
            {
                buf = HelpKey + HT;
                if (ResMap.RemoteLookup(buf) != null)
                {
                    // A hit calls RemoteLookup again for the text it appends.
                    return Result + Cor + Tmp + " " + ResMap.RemoteLookup(buf);
                }
                else
                {
                    HT = "0" + HT;
                }
            }
            // With no message found, the line ends with the hint text and a trailing space.
            return Result + Cor + Tmp + " ";
        }

        /// <summary>
        /// Maps an alarm to a help page and anchor. Classes without a case, such as RotAxis, keep
        /// the system alarm page with an empty anchor.
        /// </summary>
        public static ScreenBase.CncHelpEventArgs GetHelpData(TAlarmInfo AlarmContent)
        {
            ScreenBase.CncHelpEventArgs result = new ScreenBase.CncHelpEventArgs("HelpSystemAlarm.htm", "");
            switch (AlarmContent.ClassID)
            {
                case EAlarmClassID.Operation:
                    result.HelpFile = "HelpSystemAlarm.htm";
                    result.HelpSession = "AlarmOperation_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Compiler:
                    result.HelpFile = "HelpSystemAlarm.htm";
                    result.HelpSession = "AlarmComplier_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Coordinate:
                    result.HelpFile = "HelpSystemAlarm.htm";
                    result.HelpSession = "AlarmCoordinate_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Motion:
                    result.HelpFile = "HelpSystemAlarm.htm";
                    result.HelpSession = "AlarmMotion_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.Spindle:
                    result.HelpFile = "HelpSystemAlarm.htm";
                    result.HelpSession = "AlarmSpindle_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.PLC:
                    result.HelpFile = "HelpPLCAlarm.htm";
                    result.HelpSession = "AlarmPLC_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.PLCHint:
                    result.HelpFile = "HelpPLCAlarm.htm";
                    result.HelpSession = "AlarmPLCHint_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.Macro:
                    result.HelpFile = "HelpMacroAlarm.htm";
                    result.HelpSession = "AlarmMacro_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.MacroMessage:
                    result.HelpFile = "HelpMacroMessage.htm";
                    result.HelpSession = "MacroMessage_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.Servo:
                    result.HelpFile = "HelpServoAlarm.htm";
                    // Servo and the two drive classes use hex anchors, like the hex IDs in
                    // AlarmInfo_Ex but without the "h" suffix.
                    result.HelpSession = "ServoAlarm_" + String.Format("{0:X}", AlarmContent.AlarmID);
                    break;

                //===新增控制驱动器错误Alarm分类===//
                case EAlarmClassID.YaskawaAlarmMsg:
                    result.HelpFile = "HelpDrvYaskawaAlarm.htm";
                    result.HelpSession = "YaskawaAlarm_" + String.Format("{0:X}", AlarmContent.AlarmID);
                    break;
                case EAlarmClassID.CallenoAlarmMsg:
                    result.HelpFile = "HelpDrvCallenoAlarm.htm";
                    result.HelpSession = "CallenoAlarm_" + String.Format("{0:X}", AlarmContent.AlarmID);
                    break;

                case EAlarmClassID.SerialPLCAxis:
                    result.HelpFile = "HelpSerialPLCAlarm.htm";
                    result.HelpSession = "SerialPLCAlarm_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.SRIPacket:
                    result.HelpFile = "HelpSriAlarm.htm";
                    result.HelpSession = "SriMessage_" + AlarmContent.AlarmID.ToString();
                    break;
                case EAlarmClassID.BackGroundExecutorProcess:
                    result.HelpFile = "HelpBGndAlarm.htm";
                    result.HelpSession = "BGndMessage_" + AlarmContent.AlarmID.ToString();
                    break;

                case EAlarmClassID.StationAlarm:
                    result.HelpFile = "HelpStationAlarm.htm";
                    result.HelpSession = "StationAlarm_" + AlarmContent.AlarmID.ToString();
                    break;

                default:
                    break;
            }

            return result;
        }

        public static String ExternalDevice()
        {
            // Uses the platform flag to decide whether DiskA is reported as \USBDisk.
            return ExternalDevice(MMICommon.Platform.isARM);
        }


        /// <summary>
        /// Returns the path for the configured external device, or an empty string when it is not
        /// available or ExtDisk_ID has no case here (including 4).
        /// </summary>
        public static String ExternalDevice(bool bDiskAInvisible)
        {
            String tPath = "";

            switch (MMICommon.Machine.Param.ExtDisk_ID)
            {
                case 0: //USB Floppy
                    // When both floppy folders exist, the later check wins, so "\Floppy Drive" is
                    // returned.
                    if (Directory.Exists(@"\Floppy"))
                        tPath = @"\Floppy";

                    if (Directory.Exists(@"\Floppy Drive"))
                        tPath = @"\Floppy Drive";
                    break;
                case 1: //USB Disk
                    // Returns \USBDisk even when no such folder exists, unless "\Hard Disk"
                    // exists, which takes priority.
                    tPath = @"\USBDisk";
                    if (Directory.Exists(@"\USBDisk"))
                        tPath = @"\USBDisk";

                    if (Directory.Exists(@"\Hard Disk"))
                        tPath = @"\Hard Disk";
                    break;
                case 2: //DiskA
                    // DiskA is reported only when it exists; with bDiskAInvisible, it is reported
                    // under the \USBDisk name.
                    if (Directory.Exists(@"\DiskA"))
                        if (bDiskAInvisible)
                            tPath = @"\USBDisk";
                        else
                            tPath = @"\DiskA";
                    break;
                case 3: // WinCE NetWork Disk
                    // The network path is returned only after ConnectToNetDir succeeds.
                    if (WNet.ConnectToNetDir())
                        tPath = @"\NetWork\CNC";
                    break;
            }
            return tPath;
        }


        /// <summary>
        /// Uses the platform flag in the same way as ExternalDevice.
        /// </summary>
        public static String GetParamExternalDevice()
        {
            return GetParamExternalDevice(MMICommon.Platform.isARM);
        }


        /// <summary>
        /// Unlike ExternalDevice, this has no floppy case (ID 0 gives ""), skips the existence
        /// checks for DiskA and the network disk, and adds a second USB disk for ID 4.
        /// </summary>
        public static String GetParamExternalDevice(bool bDiskAInvisible)
        {
            String tPath = "";

            switch (MMICommon.Machine.Param.ExtDisk_ID)
            {
                case 1: //USB Disk
                    tPath = @"\USBDisk";
                    if (Directory.Exists(@"\USBDisk"))
                        tPath = @"\USBDisk";

                    if (Directory.Exists(@"\Hard Disk"))
                        tPath = @"\Hard Disk";
                    break;
                case 2: //User Disk
                    if (bDiskAInvisible)
                        tPath = @"\USBDisk";
                    else
                        tPath = @"\DiskA";

                    break;
                case 3: // WinCE NetWork Disk
                    tPath = @"\NetWork\CNC";
                    break;
                case 4: //USB Disk2
                    tPath = @"\USBDisk2";
                    // The same pattern as ID 1: \USBDisk2 is the fallback and "\Hard Disk2" wins
                    // when it exists.
                    if (Directory.Exists(@"\USBDisk2"))
                        tPath = @"\USBDisk2";

                    if (Directory.Exists(@"\Hard Disk2"))
                        tPath = @"\Hard Disk2";
                    break;
            }
            return tPath;
        }


        /// <summary>
        /// Gives a fixed English device name for ExtDisk_ID 0..4, and an empty string otherwise.
        /// </summary>
        private static String ExternalName()
        {
            String tName = "";
            switch (MMICommon.Machine.Param.ExtDisk_ID)
            {
                case 0: //Floppy
                    tName = "USB Floppy";
                    break;
                case 1: //USB Disk
                    tName = "USB Disk";
                    break;
                case 2: //User Disk
                    tName = "User Disk";
                    break;
                case 3: // WinCE NetWork Disk
                    tName = "Network Disk";
                    break;
                case 4: //USB Disk2
                    tName = "USB Disk2";
                    break;
            }
            return tName;
        }

        public static String ExternalDeviceNotExist()
        {
            // Joins the device name with the localized not-ready text, so an unknown ID yields
            // only that text.
            return ExternalName() + ResMap.Lookup("MMI::DiskNotReady");
        }

        // index: key value, value: S bit number (-1: not mapped)
        internal static int[] CncKeyToSBit = new int[] {
            -1, -1, -1, -1, -1, -1, -1, -1, 414, 415, -1, -1, 476, 428, -1, -1,
            454, 429, 456, -1, 458, -1, -1, -1, -1, -1, -1, 401, -1, -1, -1, -1,
            457, 473, 481, 479, 471, 475, 472, 477, 480, -1, -1, -1, -1, 482, 483, -1,
            411, 402, 403, 404, 405, 406, 407, 408, 409, 410, -1, -1, -1, -1, -1, -1, -1,
            430, 448, 446, 432, 418, 433, 434, 435, 423, 436, 437, 438, 450,
            449, 424, 425, 416, 419, 431, 420, 422, 447, 417, 445, 421, 444,
            -1, -1, -1, -1, -1,
            482, 479, 480, 481, 475, 476, 477, 471, 472, 473,
            455, 478, -1, 474, 483, -1,
            458, 460, 461, 462, 463, 464, 465, 466, 467, 486, 469, 470,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            469, 470,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            355, 356, 357, 358, 359, 360, 361, 362, 363, 364,
            365, 366, 367, 368, 369, 370, 371, 372, 373, 374,
            439, 413, 451, 412, 452, 453, 441,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, -1, -1, -1, -1, -1,
            426, 443, 427, 440,
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            489, 490, 491, 492, 493, 494, 495, 496, 497, 498, 499
        };

        /// <summary>
        /// A one-shot flag. When set, the next CaptureForm_KeyDown logs OemPeriod instead of the
        /// real key and then clears the flag.
        /// </summary>
        public static bool bProtectOPLogPostKeydown = false;

        /// <summary>
        /// Key-up handler that releases the mapped S bit unless the ALM keyboard type is
        /// configured.
        /// </summary>
        public static void CaptureForm_KeyUp(object sender, KeyEventArgs e)
        {

            if (MMICommon.Machine.Param.KeyboardType != (int)MMICommon.Machine.KeyboardTypeName.ALM_KEYBOARD)
            {
                KeyUpMapToSBits(e);
            }


        }

        /// <summary>
        /// Indexes CncKeyToSBit by KeyValue. Values outside the table or mapped to -1 change
        /// nothing; otherwise the mapped S bit is cleared to 0.
        /// </summary>
        private static void KeyUpMapToSBits(KeyEventArgs e)
        {
            if ((e.KeyValue < 0) || (e.KeyValue >= CncKeyToSBit.Length))
                return;

            int WhichBit = CncKeyToSBit[e.KeyValue];

            if (WhichBit == -1)
                return;

            Calleno.OpenCNC.Cnc.PLC.SBit[WhichBit] = (byte)0;
        }

        /// <summary>
        /// Order matters: the RD state machine sees the key first, then the S bit is set, and only
        /// then the logged key may be swapped.
        /// </summary>
        public static void CaptureForm_KeyDown(object sender, KeyEventArgs e)
        {
            Calleno.MMICommon.Tools.RD.Key_StateMachine(e);
            if (Machine.Param.KeyboardType != (int)MMICommon.Machine.KeyboardTypeName.ALM_KEYBOARD)
            {
                KeyDownMapToSBits(e);
            }

            // Work around for autopress post "OemPeriod"
            if (bProtectOPLogPostKeydown)
            {
                // Replaces only the local argument, so the S-bit mapping above and the caller's
                // event still use the real key.
                e = new KeyEventArgs(Keys.OemPeriod);
                bProtectOPLogPostKeydown = false;
            }

            // MMI Key Transmit using OPLogPost
            PostKeyDownLog(e);
        }


        /// <summary>
        /// Posts the key to the CNC operation log as an MMI key, after converting KeyData and
        /// narrowing it to ushort; returns the result of Cnc.OPLogPost.
        /// </summary>
        public static bool PostKeyDownLog(KeyEventArgs e)
        {
            return Cnc.OPLogPost(new Cnc.TOPLog((ushort)Calleno.OpenCNC.Cnc.KeyTypeDef.MMI_KEY, (ushort)OPLogKeysConverter.ConvertFrom(e.KeyData)));
        }

        /// <summary>
        /// The mirror of KeyUpMapToSBits: a mapped key sets its S bit to 255 while held.
        /// </summary>
        private static void KeyDownMapToSBits(KeyEventArgs e)
        {
            if ((e.KeyValue < 0) || (e.KeyValue >= CncKeyToSBit.Length))
                return;

            int WhichBit = CncKeyToSBit[e.KeyValue];

            if (WhichBit == -1)
                return;

            Calleno.OpenCNC.Cnc.PLC.SBit[WhichBit] = (byte)255;
        }

        /// <summary>
        /// None and OK share the "OK" menu; other button sets leave the current menu as it is.
        /// </summary>
        private static void ChangeFenuByMsgType(Frm_MMIMessageBox.InputButton buttons)
        {
            switch (buttons)
            {
                case Frm_MMIMessageBox.InputButton.None:
                case Frm_MMIMessageBox.InputButton.OK:
                    CustomApi.Fbr_FunctionKey.LinkTo("OK");
                    break;
                case Frm_MMIMessageBox.InputButton.OKCancel:
                    CustomApi.Fbr_FunctionKey.LinkTo("OkCancel");
                    break;
                case Frm_MMIMessageBox.InputButton.YesNo:
                    CustomApi.Fbr_FunctionKey.LinkTo("YesNo");
                    break;
            }
        }

        /// <summary>
        /// Saves the active function-key menu, switches to the menu for the dialog's buttons, shows
        /// the form modally, then restores the saved menu. When no function-key bar exists, it just
        /// shows the dialog.
        /// </summary>
        public static DialogResult ShowDialogAndChangeFenu(Form mmiForm, Frm_MMIMessageBox.InputButton inputbutton)
        {
            String ActiveFenu;
            if (CustomApi.Fbr_FunctionKey != null)
            {
                // Read before ChangeFenuByMsgType, so the menu restored afterwards is the one that
                // was active before the dialog.
                ActiveFenu = CustomApi.Fbr_FunctionKey.ActiveFenu;
                ChangeFenuByMsgType(inputbutton);
            }
            else
                ActiveFenu = "";

            DialogResult result = mmiForm.ShowDialog();

            if (CustomApi.Fbr_FunctionKey != null)
            {
                if (Calleno.MMICommon.Tools.Str.Equ(CustomApi.Fbr_FunctionKey.ActiveFenu, "MESSAGEBOX"))
                    //當是由MessageBox呼叫FbrFunctionKey，而mmiForm有被關閉時，Fenu會停留在MessageBox.fen
                    //因此系統訂定當下層的Fenu動作結束後，必需自動回上層的Fenu --> 利用發送出 "ExitMessageBox" 事件來執行
                    ScreenManager.ActiveScreen.RaiseBrowserAction(null, new ActionEventArgs("ExitMessageBox"));
                // Relinks the saved menu even after the ExitMessageBox action; if there was no bar
                // at the start, the saved name is the empty string.
                CustomApi.Fbr_FunctionKey.LinkTo(ActiveFenu);
            }

            return result;
        }

        #region 主程式選擇
        public delegate void DoSelectedMainProgramEventHandler(object sender, MainProgramEventArgs e);

        /// <summary>
        /// 通知TpPrsMGS修改掛在PRS的主程式
        /// </summary>
        public static event DoSelectedMainProgramEventHandler DoSelectedMainProgram;

        /// <summary>
        /// 主程式變更資訊類
        /// </summary>
        public class MainProgramEventArgs : System.EventArgs
        {
            /// <summary>
            /// The program file name passed to DoSelectedMainProgram subscribers.
            /// </summary>
            public string MainProgram;
            public MainProgramEventArgs(string mainprogram)
            {
                MainProgram = mainprogram;
            }
        }

        /// <summary>指定程式掛載作為主程式</summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static bool SelectMainProgram(string FileName)
        {
            // Kept so the previous program can be mounted again if the new assignment does not
            // take.
            string OldMainProgram = Calleno.OpenCNC.Cnc.State.CurrentExeProgram(1);

            // Choosing the program already mounted succeeds at once, with no checks, event or
            // register reset.
            if (FileName == Calleno.OpenCNC.Cnc.State.CurrentExeProgram(1)) { return true; }

            //先檢查新主程式是否合法
            Calleno.MMICommon.Tools.NcFile.EFileStatus fileStatus = Calleno.MMICommon.Tools.NcFile.CheckNCFileValid(FileName);
            // Any status other than NC_File fails silently, without a message.
            if (fileStatus != Calleno.MMICommon.Tools.NcFile.EFileStatus.NC_File)
            {
                return false;
            }

            if (!Calleno.MMICommon.Tools.NcFile.isFitAxesGpNumber(Paths.CncDir.NC + @"\" + FileName))
            {
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return false;
            }

            AssignMainProgram(FileName);

            // Confirms the mount by reading back the group 1 program; on a mismatch, the old
            // program is mounted again and an encoding error is shown.
            if (FileName != Calleno.OpenCNC.Cnc.State.CurrentExeProgram(1))
            {
                AssignMainProgram(OldMainProgram);
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::AssignMain::EncodingErr"));
                return false;
            }

            //通知TpPrsMGS修改掛在PRS的主程式
            if (DoSelectedMainProgram != null)
            {
                // Subscribers get a null sender and the new file name.
                DoSelectedMainProgram(null, new MainProgramEventArgs(FileName));
            }

            // Runs only after a successful change of program.
            Calleno.OpenCNC.Cnc.PLC.RRegister[1000] = 0;
            Calleno.OpenCNC.Cnc.RegistryVar[10020] = Calleno.OpenCNC.Cnc.State[9]; //清除CHK PRS掛到的主程式與第三軸群組程式重啟序號

            return true;
        }

        /// <summary>直接掛載指定主程式不做檔案類型是否正確判斷</summary>
        /// <param name="filename"></param>
        public static void AssignMainProgram(string filename)
        {
            Calleno.OpenCNC.Cnc.AssignMainProgram(1, filename, 0, 1);

            //查看是否啟用多軸群組，啟用多軸群組當需要指定此程式為主程式時需要偵測是否是多軸群組主程式
            if (Machine.isEnableAxesGroup != true) {return;}

            // Per-group start lines are set only for a file that exists in the NC folder.
            if (System.IO.File.Exists(Paths.CncDir.NC + @"\" + filename))
            {
                int ModeGpNumber = Calleno.OpenCNC.Cnc.OptionProtect.getModeGroupCoordNumber();//讀取選項獲取目前機型所設置的最大坐標軸群組數

                int StartlnCount = -1;
                for (int i = 1; i <= ModeGpNumber; i++)
                {
                    int lnCount = Calleno.MMICommon.Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\" + filename, "$" + i.ToString());
                    Calleno.OpenCNC.Cnc.AssignMainProgram(i, filename, 0, lnCount + 1);

                    // 主要放記錄第2軸群組啟動的位置 (因 PLC 只是用 Start 動作才有辦法做第2軸群組的啟動動作)
                    // 第3軸群組不需要PLC來啟動，所以不需要紀錄該行數
                    if (i == 2) { StartlnCount = lnCount; }
                }

                //存放MDI多軸群組啟動的位置 (因 PLC 只是用 Start 動作才有辦法做第2軸群組的啟動動作)
                if (Calleno.MMICommon.Tools.Str.Equ(filename, "MDIBlock"))
                {
                    // Mounting the MDI block updates the MDI value; any other file updates the
                    // automatic-program value.
                    Calleno.MMICommon.Machine.AxesGroup.MDIProg2StartLineNo = StartlnCount;
                }
                else
                {
                    Calleno.MMICommon.Machine.AxesGroup.AutoProg2StartLineNo = StartlnCount;
                }
            }
        }
        #endregion
    }
}
