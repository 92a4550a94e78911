/*
 * Restores servo parameters from a backup file. Call isLegalFile, then CheckNumOfAxis, then
 * RestoreParam. isLegalFile checks that the file exists and that its CRC is good, opens a reader,
 * reads the header and compares its signature. The open reader is kept in fields and closed by
 * whichever step ends the sequence: a failed signature, a refused axis-count prompt, or the end of
 * RestoreParam. RestoreParam reads records at a fixed stride, writes each one to its matching
 * axis, and finishes with a save pass over certain vendor axes.
 */
using System;
using System.IO;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.SerialParam
{
    public class RestoreM3Param : ISerialRestore
    {
        private string m_szSourceFilePath;
        private FileStream m_InputStream;
        private BinaryReader m_BinReader;

        /// <summary>
        /// Header fields filled by GetHeaderValue: four Int32 values read after the 8 signature
        /// bytes.
        /// </summary>
        private int m_nTotalHeaderSize;
        private int m_nParamSize;
        private int m_nNumOfAxis;
        private int m_nTotalNumOfParam;
        private byte[] m_SerialBackupHeader = new byte[8];

        # region RestDataStructure
        /// <summary>
        /// One backup record as read: 1 + 4 + 4 + 4 + 8 = 21 bytes. Records are spaced by
        /// m_nParamSize from the header, not by this size.
        /// </summary>
        public struct M3_RestoreDataFormat
        {
            public byte Permission;
            public int nVendorID;
            public int nAxisID;
            public int nParamNo;
            public long nParamValue;
        }
        #endregion

        public RestoreM3Param(string szSourceFilePath)
        {
            m_szSourceFilePath = szSourceFilePath;
        }
        # region Function

        public bool isLegalFile()
        {
            if (!System.IO.File.Exists(m_szSourceFilePath))
                return false;

            string szErrMessage = "";
            if (!Calleno.MMICommon.Tools.Disk.File.CheckCRC(m_szSourceFilePath, ref szErrMessage))
                return false;

            GetHeaderValue();

            for (int nIndex = 0; nIndex < sizeof(Byte) * 8; nIndex++)
            {
                if (m_SerialBackupHeader[nIndex] != SerialParamBackupInfo.BackupFileHeader[nIndex])
                {
                    m_BinReader.Close();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An equal axis count passes with no prompt. A mismatch asks the user, and No closes the
        /// reader.
        /// </summary>
        public bool CheckNumOfAxis()
        {
            //m_nNumOfAxis from Backup File.
            if (m_nNumOfAxis == Machine.SerialServo.NumOfM3ConnectServo)
                return true;

            DialogResult Confirmation = ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::ConfirmRestoration"), "Hint", Frm_MMIMessageBox.InputButton.YesNo);

            if (Confirmation == DialogResult.Yes)
                return true;

            m_BinReader.Close();
            return false;
        }

        public void RestoreParam(int nPortID)
        {
            Frm_ProgressBox ProgressBox = new Frm_ProgressBox();
            M3_RestoreDataFormat RestoreData = new M3_RestoreDataFormat();
            // Record n starts at m_nTotalHeaderSize + n * m_nParamSize; with a header of 24 and a
            // size of 21, record 2 starts at 66. A count of 0 skips the loop, so nothing is
            // divided by zero.
            int nNextParamOffset = m_nTotalHeaderSize;
            bool isSucceedSkip = false;

            for (int nCounter = 0; nCounter < m_nTotalNumOfParam; nCounter++)
            {
                m_BinReader.BaseStream.Seek(nNextParamOffset, SeekOrigin.Begin);

                RestoreData.Permission = m_BinReader.ReadByte();
                RestoreData.nVendorID = m_BinReader.ReadInt32();
                RestoreData.nAxisID = m_BinReader.ReadInt32();
                RestoreData.nParamNo = m_BinReader.ReadInt32();
                RestoreData.nParamValue = m_BinReader.ReadInt64();

                isSucceedSkip = RestoreParamToServo(RestoreData);

                // Progress moves only for records that matched an axis; the 4th of 10 shows 4 *
                // 100 / 10 = 40 percent.
                if (isSucceedSkip)
                {
                    string szHint = ResMap.Lookup("MMI::SerialServo::RestoreInfo");
                    string szProgress = ResMap.Lookup("MMI::SerialServo::ProgressInfo");
                    string szMsg = String.Format("{0} {1}/{2} {3}", szHint, (nCounter + 1), m_nTotalNumOfParam, szProgress);
                    ProgressBox.Update(szMsg, ((nCounter + 1) * 100 / m_nTotalNumOfParam));
                }

                nNextParamOffset += m_nParamSize;
            }

            //Write Not Volatil Memory
            SaveSerialParamToServo();
            ProgressBox.Close();
            m_BinReader.Close();
        }

        private void GetHeaderValue()
        {
            m_InputStream = new FileStream(m_szSourceFilePath, FileMode.Open, FileAccess.Read);
            m_BinReader = new BinaryReader(m_InputStream);

            m_BinReader.Read(m_SerialBackupHeader, 0, sizeof(Byte) * 8);
            m_nTotalHeaderSize = m_BinReader.ReadInt32();
            m_nParamSize = m_BinReader.ReadInt32();
            m_nNumOfAxis = m_BinReader.ReadInt32();
            m_nTotalNumOfParam = m_BinReader.ReadInt32();
        }

        /// <summary>
        /// Checks axes 0 to 15, reading the vendor of axis n at index n + 1. The first axis whose
        /// vendor and ID both match claims the record. Permission 0 counts as a match but writes
        /// nothing, and no match returns false. Values outside the int range make Convert.ToInt32
        /// throw OverflowException.
        /// </summary>
        private bool RestoreParamToServo(M3_RestoreDataFormat RestoreData)
        {
            for (int nIdx = 0; nIdx < 16; nIdx++)
            {
                SerialServoEnum.EVendorID VendorID = Machine.SerialServo.VendorIDByAxisArray[nIdx + 1];

                if ((RestoreData.nVendorID == (int)VendorID) && (RestoreData.nAxisID == nIdx))
                {
                    //Permission: 0 do not overwrite servo, 1 overwrite servo
                    if (RestoreData.Permission == 0)
                        return true;

                    Machine.SerialServo.ParamPutValue(nIdx, RestoreData.nParamNo, Convert.ToInt32(RestoreData.nParamValue));
                    System.Threading.Thread.Sleep(20);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes 1 to parameter 3904 on every axis from 0 to 15 whose vendor ID is 32; other axes
        /// get no write.
        /// </summary>
        private void SaveSerialParamToServo()
        {
            for (int nIdx = 0; nIdx < 16; nIdx++)
            {
                SerialServoEnum.EVendorID VendorID = Machine.SerialServo.VendorIDByAxisArray[nIdx + 1];
                //SERIAL_VENDOR_SERVO_STAR    32
                if (VendorID == (SerialServoEnum.EVendorID)32)
                {
                    Machine.SerialServo.ParamPutValue(nIdx, 3904, 1);
                }
            }
        }
        #endregion
    }
}
