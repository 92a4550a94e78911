/*
 * Writes a backup of M3 serial servo parameters as a binary file plus a readable text listing.
 * WriteBackupHeader writes the header at the start of the stream, WriteBackupFile adds one
 * fixed-size binary record and one text line per parameter, and GetFileCRC renames the finished
 * file so its name carries its CRC.
 */
using System;
using System.IO;

using Calleno.MMICommon.SerialServoM3;
using Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.SerialParam
{
    /// <summary>
    /// 備份 M3 伺服參數：寫入備份檔頭，並逐筆寫入參數的二進位資料與文字說明
    /// </summary>
    public class BackupM3Param : ISerialBackup
    {
        /// <summary>
        ///      每筆參數資料：
        ///      byte           +  int       +  int     +  int      +  long
        ///      read-only or not  vendorID     axisID     paramNo     value
        /// </summary>
        private const int     SERIAL_PARAM_SIZE = 21;

        /// <summary>
        /// Seeks to offset 0 first, so the header always goes at the start of the stream, wherever
        /// the writer was.
        /// </summary>
        public void WriteBackupHeader(int nNumOfAxis, ref BinaryWriter BinWriter)
        {
            BinWriter.Seek(0, SeekOrigin.Begin);

            BinWriter.Write(SerialParamBackupInfo.BackupFileHeader);
            BinWriter.Write(SerialParamBackupInfo.nHeaderEndIndex);

            BinWriter.Write(SERIAL_PARAM_SIZE);
            BinWriter.Write(nNumOfAxis);
            BinWriter.Write(SerialParamBackupInfo.GetTotalParamCount());
        }

        public void WriteBackupFile(int nAxisID, string szParamNo, ref BinaryWriter BinWriter, ref TextWriter TxtWriter)
        {
            // The vendor is read at index nAxisID + 1, while the value read and the record use
            // nAxisID itself.
            EVendorID eVendorID =
                Machine.SerialServo.VendorIDByAxisArray[nAxisID + 1];
            SerialParamSchemaListM3 Driver = 
                DriverInfoM3.GetDriverInfoByVendorID(eVendorID);
            // An unknown vendor or parameter number returns without writing anything to either
            // writer.
            if (Driver == null)
                return;

            SerialParamSchema Command = Driver.FetchCommand(szParamNo);
            if (Command == null)
                return;

            int nValue = 0;
            Machine.SerialServo.ParamGetValue(nAxisID, Command.nParamNo,
                ref nValue);

            // Only the exact text "Read Only" gives 0; any other permission gives 1.
            if (Command.szPermission == "Read Only")
                BinWriter.Write((Byte)0);
            else
                BinWriter.Write((Byte)1);

            // 1 + 4 + 4 + 4 + 8 bytes make the 21-byte record given by SERIAL_PARAM_SIZE; the int
            // value is widened to long to fill the last 8 bytes.
            BinWriter.Write((int)eVendorID);
            BinWriter.Write(nAxisID);
            BinWriter.Write(Command.nParamNo);
            BinWriter.Write((long)nValue);
            

            // Pads the display name to 15 characters and the value to 11, both left-aligned, and
            // then the description follows after three spaces.
            String szParamLong = string.Format("{0,-15}   {1,-11}",
                Command.szParamDisplay, nValue);
            String szDescriptLong = string.Format("   {0}", 
                Command.szDescription);

            TxtWriter.WriteLine(szParamLong + szDescriptLong);

        }

        /// <summary>
        /// 計算檔案CRC，並將其名稱改成 "檔名_CRC碼.dat"
        /// </summary>
        /// <param name="szFilePath">檔案名稱</param>
        /// <returns>更改名稱後的檔案</returns>
        public string GetFileCRC(string szFilePath, ref string szMsg)
        {
            // On failure szMsg is set and the original path is returned unchanged; on success
            // szMsg is left alone and the returned path, such as "a.bin_C.dat" for CRC text C,
            // must be used afterwards.
            string CRC = "";
            bool isCheckSumSuccess = Disk.File.GetCRC(szFilePath, ref CRC);

            // 檢查檔案是否正常
            if (!isCheckSumSuccess)
            {
                szMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return szFilePath;
            }

            string isNewCRCFile = szFilePath + "_" + CRC + ".dat";
            Disk.File.CheckAndMove(szFilePath, isNewCRCFile);
            return isNewCRCFile;  
        }
    }
}
