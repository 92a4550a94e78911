/*
 * Picks serial-servo parameter backup settings for whichever protocol Machine.SerialServo.Protocol
 * reports at the moment each member is read. M2 and M3 each get their own file name, header end
 * index, backup and restore objects and parameter title lists. Any other protocol gets an empty
 * name, index 0, a null action or an empty list. The version and the eight-byte file header are
 * fixed, and GetTotalParamCount sums the title lists over the axis slots.
 */
using System;
using System.Collections.Generic;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon
{
    public class SerialParamBackupInfo
    {
        #region Event Handler

        #endregion

        #region Constructor

        #endregion

        #region Public Interface

        /// <summary>
        /// Returns the fixed VERSION whatever the protocol.
        /// </summary>
        public static int nM2Version
        {
            get
            {
                return VERSION;
            }
        }

        /// <summary>
        /// Returns the static array itself, so a caller that writes into it changes the header for
        /// every later reader.
        /// </summary>
        public static byte[] BackupFileHeader
        {
            get
            {
                return m_BackupFileHeader;
            }
        }

        public static string szBackupFileName
        {
            get
            {
                switch (Machine.SerialServo.Protocol)
                {
                    case SerialServoEnum.EProtocol.M2:
                        {
                            return SerialParamBackupInfo.FILENAME_M2;
                        }
                    case SerialServoEnum.EProtocol.M3:
                        {
                            return SerialParamBackupInfo.FILENAME_M3;
                        }
                    default:
                        {
                            return "";
                        }
                }
            }
        }

        public static int nHeaderEndIndex
        {
            get
            {
                switch (Machine.SerialServo.Protocol)
                {
                    case SerialServoEnum.EProtocol.M2:
                        {
                            return SerialParamBackupInfo.HEADER_END_INDEX_M2;
                        }
                    case SerialServoEnum.EProtocol.M3:
                        {
                            return SerialParamBackupInfo.HEADER_END_INDEX_M3;
                        }
                    default:
                        {
                            return 0;
                        }
                }
            }
        }

        /// <summary>
        /// A new object is made on each call. Null is returned for any protocol other than M2 or
        /// M3, so callers must check before use.
        /// </summary>
        public static SerialParam.ISerialBackup GetSerialBackupAction()
        {
            SerialParam.ISerialBackup rtn = null;
            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol.M2:
                    {
                        rtn = new SerialParam.BackupM2Param();
                        break;
                    }
                case SerialServoEnum.EProtocol.M3:
                    {
                        rtn = new SerialParam.BackupM3Param();
                        break;
                    }
            }
            return rtn;
        }

        /// <summary>
        /// The path is passed to the restore object's constructor; other protocols get null, as
        /// with backup.
        /// </summary>
        public static SerialParam.ISerialRestore GetSerialRestoreAction(string szRestoreFilePath)
        {
            SerialParam.ISerialRestore rtn = null;

            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol.M2:
                    {
                        rtn = new SerialParam.RestoreM2Param(szRestoreFilePath);
                        break;
                    }
                case SerialServoEnum.EProtocol.M3:
                    {
                        rtn = new SerialParam.RestoreM3Param(szRestoreFilePath);
                        break;
                    }
            }
            return rtn;
        }

        public static List<string> GetAllParamTitleList(int nAxisID)
        {
            List<string> rtn = new List<string>();

            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol.M2:
                    {
                        rtn = GetM2ParamTitleList(nAxisID);
                        break;
                    }
                case SerialServoEnum.EProtocol.M3:
                    {
                        rtn = GetM3ParamTitleList(nAxisID);
                        break;
                    }
            }
            return rtn;
        }

        /// <summary>
        /// Scans slots 0–15 and skips any whose vendor class name is empty. Example: three
        /// populated slots with 40, 40 and 25 titles give 105.
        /// </summary>
        public static int GetTotalParamCount()
        {
            int nTotalCount = 0;

            for (int nIDX = 0; nIDX < 16; ++nIDX)
            {
                if (Machine.SerialServo.GetVendorIdClassName(nIDX).Length == 0)
                    continue;

                int nTemp = SerialParamBackupInfo.GetAllParamTitleList(nIDX).Count;
                nTotalCount += nTemp;
            }

            return nTotalCount;
        }
        #endregion

        #region Public Event

        #endregion

        #region Private Method
        private static List<string> GetM2ParamTitleList(int nAxisID)
        {
            List<string> rtn = new List<string>();
            // The axis ID is first mapped through AxisCorrespond, and the vendor is then read from
            // the port list at that mapped index. An axis that is not ready gives an empty list.
            int nAxis = Machine.Param.AxisCorrespond[nAxisID];
            if (Machine.SerialServo.isReady(nAxis))
            {
                SerialServoEnum.Vendor eVendor = Machine.SerialServo.VendorIdByPortList[nAxis];
                SerialParamSchemaList dt = DriverInfo.GetDriverListByVendorID(Convert.ToInt32(eVendor));
                rtn = dt.GetAllParamTitleList();
            }
            return rtn;
        }

        private static List<string> GetM3ParamTitleList(int nAxisID)
        {
            List<string> rtn = new List<string>();
            // This array is read at nAxisID + 1, so axis 0 uses element 1. A vendor that
            // isVendorSupport rejects gives an empty list.
            SerialServoEnum.EVendorID eVendor = Machine.SerialServo.VendorIDByAxisArray[nAxisID + 1];
            if (Machine.SerialServo.isVendorSupport(eVendor))
            {
                SerialParamSchemaListM3 dt = DriverInfoM3.GetDriverInfoByVendorID(eVendor);
                rtn = dt.GetAllParamTitleList();
            }
            return rtn;
        }

        #endregion

        #region Private Member
        /// <summary>
        /// Backup file names that szBackupFileName returns for M2 and M3.
        /// </summary>
        private const string FILENAME_M2 = "TunningParam";
        private const string FILENAME_M3 = "M3_SerialParam";
        /// <summary>
        /// Servo Version
        /// </summary>
        private const int VERSION = 999;

        /// <summary>
        /// Shared by every protocol and exposed unchanged by BackupFileHeader.
        /// </summary>
        private static byte[] m_BackupFileHeader = new byte[8] { 0xff,
														0x1d, 
														0xdb, 
														0x07, 
														0x04, 
														0x1d, 
														0x00, 
														0x00
														};

        /// <summary>
        /// Returned by nHeaderEndIndex for M2 and M3 respectively.
        /// </summary>
        private const int HEADER_END_INDEX_M2 = 12;
        private const int HEADER_END_INDEX_M3 = 24;
        #endregion
    }
}
