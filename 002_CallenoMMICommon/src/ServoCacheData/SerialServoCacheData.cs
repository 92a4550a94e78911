/*
 * Caches the serial servo parameter values of one port. On construction it reads each parameter
 * listed for the port's vendor from the drive and stores command and value in two lists at the
 * same index. `Read` serves from the cache. `Write` sends to the drive but leaves the cache alone,
 * and `UpdateCache` refreshes a value by its index/subindex pair. A language-change handler
 * reloads the command descriptions.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC.SerialServoEnum;
using Calleno.MMICommon.TunningClass;

namespace Calleno.MMICommon.ServoCacheData
{
    public class SerialServoCacheData
    {
        private int m_nPortNo;
        /// <summary>
        /// Parallel lists: position i in the value list holds the value of the command at position
        /// i here.
        /// </summary>
        private List<TunningCommand> m_tCmdList    = new List<TunningCommand>();
        private List<int>            m_nValueList  = new List<int>();

        public SerialServoCacheData(int nPortNo)
        {
            m_nPortNo = nPortNo;
            Init();
        }

        #region Read Write functions

        public bool Read(int nCacheIndex, ref int nRetValue)
        {
            if(m_nValueList == null) return false;
            // An out-of-range index returns false and leaves `nRetValue` unchanged.
            if(nCacheIndex < 0 || nCacheIndex >= m_nValueList.Count) return false;

            nRetValue = m_nValueList[nCacheIndex];
            return true;
        }

        public bool Write(int nCacheIndex, int nValue)
        {
            if(m_tCmdList == null) return false;
            if(nCacheIndex < 0 || nCacheIndex >= m_tCmdList.Count) return false;

            int nIndex      = m_tCmdList[nCacheIndex].nIndex;
            int nSubIndex   = m_tCmdList[nCacheIndex].nSubIndex;

            // The cached value is not changed here; callers refresh it through `UpdateCache`.
            return Machine.SerialServo.WriteData(m_nPortNo, nIndex, nSubIndex, nValue);
        }

        public void UpdateCache(int nIndex, int nSubIndex, int nValue)
        {
            // A pair not in the cache is ignored.
            int nCacheId = GetIndex(nIndex, nSubIndex);
            if(nCacheId >= 0)
            {
                m_nValueList[nCacheId] = nValue;
            }
        }

        public int GetIndex(int nIndex, int nSubIndex)
        {
            int nCacheId = -1;
            // Linear scan returning the first match, so a later duplicate pair is never reached.
            for(int i=0; i<m_tCmdList.Count; i++)
            {
                if(m_tCmdList[i].nIndex == nIndex &&
                    m_tCmdList[i].nSubIndex == nSubIndex)
                {
                    nCacheId = i;
                    break;
                }
            }

            return nCacheId;
        }

        #endregion Read Write functions

        private void Init()
        {
            // The port must have an entry in the vendor list, or this indexer fails.
            Vendor nCurVendor = Machine.SerialServo.VendorIdByPortList[m_nPortNo];

            SerialParamSchemaList tSchemaList = DriverInfo.GetDriverListByVendorID((int)nCurVendor);

            List<string> tParamTitleList = tSchemaList.GetAllParamTitleList();

            foreach(string v in tParamTitleList)
            {
                TunningCommand tCmd = tSchemaList.FetchCommand(v);

                int nValue = 0;
                // `nValue` starts at 0 and is cached as whatever the read call leaves in it.
                Machine.SerialServo.ReadRawData(m_nPortNo, tCmd.nIndex, tCmd.nSubIndex, ref nValue);

                m_nValueList.Add(nValue);
                m_tCmdList.Add(tCmd);
            }

            // Each instance subscribes its own handler, so a language change reloads descriptions
            // in every cache created.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }

        private void Param_DoLanguageChange()
        {
            foreach(TunningCommand c in m_tCmdList)
            {
                c.ReloadDescription();
            }
        }

    }
}
