/*
 * Runs one maintenance command given by command-line arguments when a USB disk is present, and
 * appends the outcome to a log on that disk. USB_Start reads the action, parameter and extra
 * argument by position. DoAction dispatches to process start, information report, IP setting, or
 * the SA backup, restore and install routines. The text each returns is written with a timestamp
 * to Setting0.out. Only the IP setting action triggers a soft reboot, after the log has been
 * written.
 */
using System;
using OpenNETCF.Win32;

namespace SystemAgent
{
    class Settings
    {
        public static void USB_Start(string[] szArgs)
        {
            // Tests the relative path USBDISK and returns silently, without writing a log, when it
            // is absent.
            if (System.IO.Directory.Exists("USBDISK") == false)
                return;
            
            // get arg
            string szAction = "", szParameter = "",szExt="";
            // Arguments are positional: first the action, second the parameter, third the extra
            // value. Further arguments are ignored and missing ones stay empty, so no arguments
            // gives an empty action and the "UNKNOWN ACTION" message.
            for (int i = 0; i < szArgs.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        szAction = szArgs[i];
                        break;
                    case 1:
                        szParameter = szArgs[i];
                        break;
                    case 2:
                        szExt = szArgs[i];
                        break;
                    default:
                        break;
                }
            }
            // action
            string OutputLOGPath = "\\USBDISK\\Setting0.out";
            string szOutputMSG = "";
            bool bReboot = false;

            // DoAction returns whether a reboot is required; the log is written before the reboot
            // so the result is kept.
            bReboot = DoAction(szAction, szParameter, szExt, ref szOutputMSG);

            OutputLOG(OutputLOGPath, szOutputMSG);
            
            if(bReboot)
                Calleno.MMICommon.Platform.SoftReboot();
        }

        /// <summary>
        /// Action names are matched exactly and case-sensitively. Returns true only for SET_IP, so
        /// the reboot in USB_Start follows only a network change.
        /// </summary>
        static bool DoAction(string szAction, string szParameter,string szEXT, ref string szOutputMSG)
        {
            szOutputMSG = "";

            switch (szAction)
            {
                case "EXE":
                    szOutputMSG = StartProcess(szParameter,szEXT);
                    return false;
                
                case "GET_INFO":
                    szOutputMSG = GetInfo();
                    return false;

                case "SET_IP":
                    szOutputMSG = SetIPInfo(szParameter, szEXT);
                    return true;

                case "SB_BACKUP":
                    string SerialNo = Registry.LocalMachine.GetCNCKeyValue("SerialNo");
                    // The zip is named from the SerialNo registry value and today's date in
                    // yyyyMMdd form, joined by an underscore; szParameter is not used for this
                    // action.
                    string zipFileName = SerialNo + "_" + System.DateTime.Today.ToString("yyyyMMdd") + ".zip";

                    SA.DoBackupSysData("\\usbdisk", zipFileName, "", ESelectBackup.BACKUP_EXTERNAL, ref szOutputMSG);
                    return false;

                case "SB_RESTORE":
                    SA.DoRestoreSysData("\\usbdisk", szParameter, ESelectRestore.RESTORE_FILE, ref szOutputMSG);
                    return false;

                case "SW_INSTALL":
                    SA.InstallSoftware("\\usbdisk", szParameter, true, ref szOutputMSG);
                    return false;

                case "IMG_INSTALL":
                    SA.InstallImage("\\usbdisk", szParameter, ref szOutputMSG);
                    return false;

                default:
                    szOutputMSG = "UNKNOWN ACTION";
                    return false;
            }
        }

        /// <summary>
        /// Appends to the file, creating it if needed; each entry is a timestamp line, then the
        /// message, then a newline.
        /// </summary>
        static void OutputLOG(string filename, string msg)
        {

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(filename, true))
            {
                file.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                file.Write(msg);
                file.Write("\n");
            }
        }
        /// <summary>
        /// Blocks until the started program exits; a start failure becomes an error message instead
        /// of an exception.
        /// </summary>
        static string StartProcess(string filePath, string parameters)
        {
            try
            {
                System.Diagnostics.Process MyProcess = System.Diagnostics.Process.Start(filePath, parameters);
                MyProcess.WaitForExit();
                return "Process " + filePath + " Success!";
            }
            catch (Exception e)
            {
                return "Error occured : " + e.Message;
            }
        }

        static string GetInfo()
        {
            return ReadWindowsReg() + "\n" + GetIPInfo();
        }

        static string ReadWindowsReg()
        {
            string SN = Registry.LocalMachine.GetCNCKeyValue("SerialNo");
            string Module = Registry.LocalMachine.GetCNCKeyValue("MachineModule");
            string Type = Registry.LocalMachine.GetCNCKeyValue("MachineType");
            string versionPMC = Registry.LocalMachine.GetCNCKeyValue("ProductVersion");
            string versionKernel = Registry.LocalMachine.GetCNCKeyValue("KernelVersion");
            return "\nSerialNo : " + SN + "\n" +
                    "MachineModule : " + Module + "\n" +
                    "MachineType : " + Type + "\n" +
                    "ProductVersion : " + versionPMC + "\n" +
                    "KernelVersion : " + versionKernel + "\n" +
                    "ImageVersion : " + Calleno.MMICommon.Platform.NKVer.Text;
        }
        
        /// <summary>
        /// Reports only the first entry of each address list. It uses the DHCP lists when
        /// EnableDHCP is 1 and the static lists otherwise.
        /// </summary>
        static string GetIPInfo()
        {
            Calleno.MMICommon.Tools.NetWork nt = new Calleno.MMICommon.Tools.NetWork();

            string msg = "";

            msg += "\nDHCP : " + nt.EnableDHCP.ToString();

            if (nt.EnableDHCP == 1)
            {
                msg += "\nDHCP IP : " + nt.DHCPIPAddress[0];
                msg += "\nDHCP Subnet Mask : " + nt.DHCPSubnetMask[0];
                msg += "\nDHCP DNS : " + nt.DHCPDNS[0];
                msg += "\nDHCP Default GateWay : " + nt.DHCPDefaultGateway[0];
                msg += "\nDHCP WINS : " + nt.DHCPWINS[0];
            }
            else
            {
                msg += "\nIP : " + nt.IPAddress[0];
                msg += "\nSubnet Mask : " + nt.SubnetMask[0];
                msg += "\nDNS : " + nt.DNS[0];
                msg += "\nDefault GateWay : " + nt.DefaultGateway[0];
                msg += "\nWINS : " + nt.WINS[0];
            }
            return msg;
        }

        static string SetIPInfo(string content, string szLAN)
        {
            string msg = "";
            // A null content returns an empty message, though DoAction still requests the reboot.
            if (content == null)
                return msg;

            Calleno.MMICommon.Tools.NetWork nt = new Calleno.MMICommon.Tools.NetWork(szLAN);

            string[] Lines = content.Split(',');

            msg += string.Format( "\n Set Network {0}",szLAN);
            for (int i = 0; i < Lines.Length; i++)
            {
                // Each item has its own try, so a value that fails to convert or set is skipped
                // without a message line and the remaining items are still applied.
                try
                {
                    switch (i)
                    {
                        case 0:
                            nt.EnableDHCP = Convert.ToInt32(Lines[0]);
                            msg += "\n Set Enable DHCP = " + nt.EnableDHCP.ToString();
                            break;
                        case 1:
                            nt.IPAddress = new string[] { Lines[1] };
                            msg += "\n Set IP = " + nt.IPAddress[0];
                            break;
                        case 2:
                            nt.SubnetMask = new string[] { Lines[2] };
                            msg += "\n Set Subnet Mask = " + nt.SubnetMask[0];
                            break;
                        case 3:
                            nt.DNS = new string[] { Lines[3] };
                            msg += "\n Set DNS = " + nt.DNS[0];
                            break;
                        case 4:
                            nt.DefaultGateway = new string[] { Lines[4] };
                            msg += "\n Set Default GateWay = " + nt.DefaultGateway[0];
                            break;
                        case 5:
                            nt.WINS = new string[] { Lines[5] };
                            msg += "\n Set WINS = " + nt.WINS[0];
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
            return msg;
        }
    }
}
