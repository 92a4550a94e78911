using System;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon.TunningClass;

namespace Calleno.MMICommon.SerialParam
{
    /// <summary>
    /// Backs up M2 servo parameters in the layout RestoreM2Param reads: the 8-byte header and the
    /// record count, records from byte 12, then the version and the axis count as the last 8
    /// bytes.
    /// </summary>
    public class BackupM2Param : ISerialBackup
    {
        private int m_nNumOfParam = 0;

        public void WriteBackupHeader(int nNumOfAxis, ref BinaryWriter BinWriter)
        {
            BinWriter.Seek(0, SeekOrigin.End);
            BinWriter.Write(SerialParamBackupInfo.nM2Version);
            BinWriter.Write(nNumOfAxis);
            BinWriter.Seek(0, SeekOrigin.Begin);
            BinWriter.Write(SerialParamBackupInfo.BackupFileHeader);
            BinWriter.Write(m_nNumOfParam);
        }

        /// <summary>
        /// One record of 1+4+2+4+4+8 = 25 bytes: write permission, vendor, drive port, parameter
        /// index, size and value. The axis reaches its drive port through AxisCorrespond.
        /// </summary>
        public void WriteBackupFile(int nAxisID, string szParamNo, ref BinaryWriter BinWriter, ref TextWriter TxtWriter)
        {
            int nPortID = Machine.Param.AxisCorrespond[nAxisID];
            int nVendorID = Convert.ToInt32(Machine.SerialServo.VendorIdByPortList[nPortID]);
            SerialParamSchemaList Driver = DriverInfo.GetDriverListByVendorID(nVendorID);
            if (Driver == null)
                return;
            TunningCommand Command = Driver.FetchCommand(szParamNo);
            if (Command == null)
                return;
            int nValue = 0;
            Machine.SerialServo.ReadData(nPortID, Command.nIndex, Command.nSubIndex, ref nValue);

            BinWriter.Write((Byte)(Command.szPermission == "Read Only" ? 0 : 1));
            BinWriter.Write(nVendorID);
            BinWriter.Write((short)nPortID);
            BinWriter.Write(Command.nIndex);
            BinWriter.Write(Command.nSubIndex);
            BinWriter.Write((long)nValue);
            m_nNumOfParam++;

            TxtWriter.WriteLine(string.Format("{0,-15}   {1,-11}   {2}", szParamNo, nValue, Command.szDescription));
        }

        public string GetFileCRC(string szFilePath, ref string szMsg)
        {
            return new BackupM3Param().GetFileCRC(szFilePath, ref szMsg);
        }
    }
}
