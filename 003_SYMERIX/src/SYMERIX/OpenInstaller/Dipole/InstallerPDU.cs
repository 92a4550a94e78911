/*
 * Encodes and decodes the small binary messages exchanged with the installer over a socket. The
 * first byte is always the function code. A progress message carries one more byte, and a
 * file-name message carries a two-byte length followed by the encoded name. Parse builds an
 * instance from received bytes, the caller fills in the reply fields, and GetBytes lays them out
 * again. isRequestPackage decides whether GetBytes emits only the code byte or the payload as
 * well.
 */
using System;

using System.Net.Sockets;

using System.Text;

using SYMERIX.OpenInstaller;

namespace SYMERIX.OpenInstaller.Dipole
{
    public class InstallerPDU
    {
        public enum EFunctionCode
        {
            Porgress = 0x01,
            Finish = 0x02,
            HandlingFileName = 0x03,

            ErrorCode = 0x80,
        }
        public enum EPackType
        {
            Request = 0,
            Resopnse = 1,
            Error = 2,
        }

        private byte[] m_Data;
        private UInt16 m_nProgress;

        public EFunctionCode FunctionCode;
        public UInt16 Progress
        {
            set
            {
                // UInt16 can never be below zero, so only values above 100 are reset; for example,
                // 150 is stored as 0.
                if (value < 0 || value > 100)
                    m_nProgress = 0;
                else
                    m_nProgress = value;
            }
            get
            {
                return m_nProgress;
            }
        }

        /// <summary>
        /// isRequestPackage is true is when you are getting this information
        /// isRequestPackage is false it mean we are fill this into package.
        /// </summary>
        public bool isRequestPackage;

        // for FileName
        private string m_HandlingFileName = "";
        public string HandlingFileName
        {
            set
            {
                m_HandlingFileName = value;
            }
            get
            {
                return m_HandlingFileName;
            }
        }

        public InstallerPDU()
        {

        }


        public static InstallerPDU Parse(byte[] Buffer, int nLength)
        {
            InstallerPDU pdu = new InstallerPDU();
            // Buffer[0] is read without a length check, so Buffer must hold at least one byte. A
            // code outside the enum keeps its raw value and leaves every field at its default.
            pdu.FunctionCode = (EFunctionCode)Buffer[0];
            switch (pdu.FunctionCode)
            {
                case EFunctionCode.Porgress:
                    if (nLength > 1)
                        pdu.Progress = Buffer[1];
                    break;
                case EFunctionCode.HandlingFileName:
                    if (nLength > 2 && Buffer.Length > 2)
                    {
                        // The length is stored low byte first at offsets 1 and 2, so bytes 0x05,
                        // 0x00 give 5. The name is read from offset 3 only when it fits in both
                        // nLength and the array; otherwise HandlingFileName stays empty.
                        int nLen = Buffer[2] << 8;
                        nLen += Buffer[1];
                        if (nLen <= Math.Min(nLength, Buffer.Length) - 3)
                        {
                            char[] c = Encoding.Default.GetChars(Buffer, 3, nLen);
                            pdu.HandlingFileName = new string(c);
                        }
                    }
                    break;
            }

            return pdu;
        }

        public byte[] GetBytes()
        {
            switch (FunctionCode)
            {
                case EFunctionCode.Porgress:
                    if (isRequestPackage)
                        m_Data = new byte[1];
                    else
                    {
                        m_Data = new byte[2];
                        // The setter caps progress at 100, so the value fits in one byte.
                        m_Data[1] = (byte)m_nProgress;
                    }
                    break;
                case EFunctionCode.Finish:
                default:
                    m_Data = new byte[1];
                    break;
                case EFunctionCode.HandlingFileName:
                    if (isRequestPackage)
                        m_Data = new byte[1];
                    else
                    {
                        int nByteCount = Encoding.Default.GetByteCount(m_HandlingFileName);
                        // Three header bytes come before the encoded name, and the length field
                        // keeps only the low 16 bits of the byte count.
                        m_Data = new byte[3 + nByteCount];

                        m_Data[1] = (byte)(nByteCount & 0xff);
                        m_Data[2] = (byte)((nByteCount & 0xff00) >> 8);
                        
                        Encoding.Default.GetBytes(m_HandlingFileName, 0, m_HandlingFileName.Length, m_Data, 3);
                    }
                    break;
            }

            // The code byte is written last, after each branch has allocated an array of at least
            // one byte.
            m_Data[0] = (byte)FunctionCode;

            return m_Data;
        }
    }
}
