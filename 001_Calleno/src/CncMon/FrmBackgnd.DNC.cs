using System;
using System.IO;
using System.Text;
using Calleno.MMICommon;

namespace CncMon
{
    public partial class FrmBackgnd
    {
        /// <summary>
        /// Fills the next ring slot with the DNC file's text from m_nDNCFileReadPosition: at most
        /// DNC_BuffSize bytes, cut after the last line end so that a slot holds whole blocks (a line
        /// longer than a slot is cut where the slot ends). The position moves on by the bytes taken,
        /// so a breakpoint search or a reopen goes on from there. At the end of the file
        /// m_bDNCFileReadToEnd is set. A file that can't be read is tried again on the next passes;
        /// after DNC_ReadFailMax failures in a row the feed stops and the operator is told.
        /// </summary>
        private void DNC_ReadFileIntoMemoryBuff()
        {
            const int DNC_ReadFailMax = 3;

            if (m_bDNCFileReadToEnd || isDNCBuffFull())
            {
                return;
            }

            try
            {
                if (m_srDNCFileReader == null)
                {
                    m_srDNCFileReader = new StreamReader(DNCVar.DNC_FileName, Encoding.Default);
                }
                Stream stream = m_srDNCFileReader.BaseStream;
                stream.Seek(m_nDNCFileReadPosition, SeekOrigin.Begin);

                byte[] buff = new byte[DNC_BuffSize];
                int nRead = 0;
                int n;
                while (nRead < buff.Length && (n = stream.Read(buff, nRead, buff.Length - nRead)) > 0)
                {
                    nRead += n;
                }
                m_nDNCFileReadFailCount = 0;

                if (nRead == 0)
                {
                    m_bDNCFileReadToEnd = true;
                    m_srDNCFileReader.Close();
                    m_srDNCFileReader = null;
                    return;
                }

                int nTake = nRead;
                if (nRead == buff.Length)
                {
                    int nLineEnd = Array.LastIndexOf(buff, (byte)'\n', nRead - 1);
                    if (nLineEnd >= 0)
                    {
                        nTake = nLineEnd + 1;
                    }
                }

                m_szDNCBuffArray[m_nDNC_CurrentBuffCount] = Encoding.Default.GetString(buff, 0, nTake);
                m_nDNC_CurrentBuffCount = (m_nDNC_CurrentBuffCount + 1) % DNC_BuffNum;
                m_nDNCFileReadPosition += nTake;
            }
            catch (Exception)
            {
                if (m_srDNCFileReader != null)
                {
                    m_srDNCFileReader.Close();
                    m_srDNCFileReader = null;
                }
                m_nDNCFileReadFailCount++;
                if (m_nDNCFileReadFailCount >= DNC_ReadFailMax)
                {
                    m_isDncMode = false;
                    if (this.IsHandleCreated)
                    {
                        this.BeginInvoke(new EventHandler(ShowDNCFileReadFailMessage));
                    }
                }
            }
        }
    }
}
