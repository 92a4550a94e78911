/*
 * Restores serial-servo parameters from a binary backup file. isLegalFile opens the file and reads
 * its header, so it must run before CheckNumOfAxis and RestoreParam, which use the open reader and
 * the values read. Each failing check closes the reader, and RestoreParam closes it when done.
 * RestoreParam writes each record to the connected axis with the same vendor and port.
 * SaveSerialParamToServo then writes 1 to the "Fn-30" command of the axes of one vendor.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using static Calleno.MMICommon.Machine;
using SerialServo = Calleno.MMICommon.Machine.SerialServo;
namespace Calleno.MMICommon.SerialParam
{
    public class RestoreM2Param : ISerialRestore
    {
        /// <summary>
        /// Offset from the end of the file: the last 8 bytes hold the version and the axis count as
        /// two Int32 values.
        /// </summary>
        private const int INDEX_VERSION = -8;
        /// <summary>
        /// Records start after the 8-byte header and the 4-byte record count.
        /// </summary>
        private const int INDEX_START_OF_PARAM = 12;

        /// <summary>
        /// Each record is read in field order as 1 + 4 + 2 + 4 + 4 + 8 = 23 bytes, little-endian as
        /// BinaryReader reads them.
        /// </summary>
        public struct M2_RestoreDataFormat
        {
            public byte Permission;                 //Write Permission
            public int nVendorID;
            public short nPortID;
            public int nParamNo;
            public int nParamSize;
            public long nParamValue;
        }

        string m_szSourceFilePath;
        byte[] m_SerialBackupHeader = new byte[8];

        FileStream m_InputStream;
        BinaryReader m_BinReader;

        int m_nTotalNumOfParam = 0;
        int m_nVersion = 0;
        int m_nNumOfAxis = 0;


        public RestoreM2Param(String szSourceFilePath)
        {
            m_szSourceFilePath = szSourceFilePath;
        }

        public bool isLegalFile()
        {
            // A missing file returns false without opening a reader.
            if (!File.Exists(m_szSourceFilePath)) return false;

            GetHeaderValue();

            for (int i = 0; i < 8; i++)
            {
                if (m_SerialBackupHeader[i] != SerialParamBackupInfo.BackupFileHeader[i])
                {
                    m_BinReader.Close();
                    return false;
                }
            }

            return true;
        }
        public bool CheckNumOfAxis()
        {
            // Files whose version differs from the M2 version skip the axis-count check.
            if (m_nVersion != SerialParamBackupInfo.nM2Version) return true;

            if (m_nNumOfAxis != SerialServo.NumOfConnectServo)
            {
                // A differing axis count asks the user. Answering No closes the reader, so
                // RestoreParam must not run afterwards.
                DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::ConfirmRestoration"), "Hint", Frm_MMIMessageBox.InputButton.YesNo);
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                m_BinReader.Close();
                return false;
            }
            return true;

        }
        public void RestoreParam(int nPortID)
        {
            Frm_ProgressBox frmProgress = new Frm_ProgressBox();
            M2_RestoreDataFormat RestoreData = new M2_RestoreDataFormat();
            bool isSuccess = false;
            // Relies on the reader opened by isLegalFile. It seeks back because GetHeaderValue
            // left the position at the end of the file.
            m_BinReader.BaseStream.Seek(INDEX_START_OF_PARAM, SeekOrigin.Begin);

            for (int i = 0; i < m_nTotalNumOfParam; i++)
            {
                RestoreData.Permission = m_BinReader.ReadByte();

                RestoreData.nVendorID = m_BinReader.ReadInt32();
                RestoreData.nPortID = m_BinReader.ReadInt16();
                RestoreData.nParamNo = m_BinReader.ReadInt32();
                RestoreData.nParamSize = m_BinReader.ReadInt32();
                RestoreData.nParamValue = m_BinReader.ReadInt64();

                // A positive nPortID sends every record to that port instead of the stored one.
                if (nPortID > 0)
                    RestoreData.nPortID = (short)nPortID;

                isSuccess = RestoreParamToServo(RestoreData);

                if (isSuccess)
                {
                    string strRestore = ResMap.Lookup("MMI::SerialServo::RestoreInfo");
                    string strProgressInfo = ResMap.Lookup("MMI::SerialServo::ProgressInfo");
                    string szMsg = String.Format("{0} {1}/{2} {3}", strRestore, i + 1, m_nTotalNumOfParam, strProgressInfo);
                    // Progress is only updated for records matched to a connected axis; for
                    // example, record 5 of 10 shows (5 × 100) / 10 = 50 percent.
                    frmProgress.Update(szMsg, (((i + 1) * 100) / m_nTotalNumOfParam));
                }
            }
            SaveSerialParamToServo();
            frmProgress.Close();
            m_BinReader.Close();
        }


        void GetHeaderValue()
        {
            m_InputStream = new FileStream(m_szSourceFilePath, FileMode.Open, FileAccess.Read);
            m_BinReader = new BinaryReader(m_InputStream);
            // Reads the header bytes, then the record count at offset 8; the version and axis
            // count are read from the end.
            m_BinReader.Read(m_SerialBackupHeader, 0, 8);

            m_nTotalNumOfParam = m_BinReader.ReadInt32();
            m_BinReader.BaseStream.Seek(INDEX_VERSION, SeekOrigin.End);
            m_nVersion = m_BinReader.ReadInt32();
            m_nNumOfAxis = m_BinReader.ReadInt32();
        }

        bool RestoreParamToServo(M2_RestoreDataFormat RestoreData)
        {
            for (int i = 0; i < SerialServo.NumOfConnectServo; i++)
            {
                SerialServo.AxisInfo AxisInfo = SerialServo.GetAxisInfo(i);
                int nVendor = Convert.ToInt32(AxisInfo.VendorID);

                if (RestoreData.nVendorID == nVendor && RestoreData.nPortID == AxisInfo.nPortID)
                {
                    // Records with Permission 0 count as restored but are not written.
                    if (RestoreData.Permission == 0) return true;

                    // The record's parameter number and size go in the index and subindex
                    // positions. The 64-bit value is narrowed to int, and a 20 ms pause follows
                    // each write.
                    SerialServo.WriteData(RestoreData.nPortID, RestoreData.nParamNo, RestoreData.nParamSize, (int)RestoreData.nParamValue);
                    System.Threading.Thread.Sleep(20);
                    return true;
                }
            }
            // No connected axis has this vendor and port, so the record is skipped and progress
            // does not advance.
            return false;
        }

        void SaveSerialParamToServo()
        {
            for (int nAxis = 0; nAxis < SerialServo.NumOfConnectServo; nAxis++)
            {
                SerialServo.AxisInfo AxisInfo = SerialServo.GetAxisInfo(nAxis);
                // Only axes of the vendor compared here get 1 written to their schema's "Fn-30"
                // command; other axes are left as restored.
                if (AxisInfo.VendorID == SerialServoEnum.Vendor.YASKAWA)
                {
                    SerialParamSchemaList SchemaList = DriverInfo.GetDriverListByVendorID((int)AxisInfo.VendorID);
                    TunningClass.TunningCommand Cmd = SchemaList.FetchCommand("Fn-30");
                    SerialServo.WriteData(AxisInfo.nPortID, Cmd.nIndex, Cmd.nSubIndex, 1);
                }
            }
        }
    }
}
