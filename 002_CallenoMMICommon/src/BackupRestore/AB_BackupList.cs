/*
 * Builds, for one named disk, a table of automatic-backup items keyed by slot number, plus a
 * parallel seven-entry array of enabled flags. The constructor picks the builder from the disk
 * name. "DiskC" fills every slot 0–6 through the EABBackupItem enum, "DiskC_OCRes" fills only slot
 * 2 and "DiskA" only slot 5. Any other name leaves the table empty with all flags false. Callers
 * read both results through the two getters, which return the fields themselves rather than
 * copies.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_BackupList
    {
        #region 資料區域
        /// <summary>
        /// Indexed by slot number. A slot is true only where a builder set it, so slots no builder
        /// names stay false.
        /// </summary>
        private bool[] m_isEnabledList;
        private Dictionary<int, IBackupItem> m_AutoBackupList = new Dictionary<int, IBackupItem>();
        /// <summary>
        /// Scratch field shared by the builders: each one assigns the new item here and then adds
        /// it to the table.
        /// </summary>
        private IBackupItem m_AutoBackupItem;
        private string m_szDiskname;
        #endregion
        #region 函數區域
        public AB_BackupList(string szDiskname)
        {
            m_szDiskname = szDiskname;
            // Sized for the seven slots walked by the DiskC loop. The other builders write into
            // index 2 or 5 of this same array.
            m_isEnabledList = new bool[7];

            switch (m_szDiskname)
            {
                case("DiskC"):
                    CreateDiskcBackupList();
                    break;

                case("DiskC_OCRes"):
                    CreateDiskcOCResBackupList();
                    break;

                case("DiskA"):
                    CreateDiskaBackupList();
                    break;

                default:
                    break;
            }
        }
        public Dictionary<int, IBackupItem> GetAutoBackupList()
        {
            return m_AutoBackupList;
        }
        public bool[] GetAutoBackupEnabledList()
        {
            return m_isEnabledList;
        }
        private void CreateDiskcBackupList()
        {
            // Every index 0–6 gets a table entry because the Add sits outside the switch, but only
            // enum values with a case also get their flag set. Dictionary.Add throws on a repeated
            // key, so this builder may run only once per instance, and the constructor calls it
            // once.
            for (int i = 0; i < 7; ++i)
            {
                EABBackupItem key = (EABBackupItem)i;
                switch (key)
                {
                    case EABBackupItem.ABLadder:
                        m_AutoBackupItem = new AB_Ladder();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABParameter:
                        m_AutoBackupItem = new AB_Parameter();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABParameterExt:
                        m_AutoBackupItem = new AB_ParameterExt();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABMacro:
                        m_AutoBackupItem = new AB_Macro();
                        m_isEnabledList[i] = true;
                        break;
                    case EABBackupItem.ABAuthoData:
                        m_AutoBackupItem = new AB_AuthoData();
                        m_isEnabledList[i] = true;
                        break;
                    default:
                        break;
                }
                m_AutoBackupList.Add((int)key, m_AutoBackupItem);
            }
        }
        private void CreateDiskcOCResBackupList()
        {
            m_isEnabledList[2] = true;
            m_AutoBackupItem = new AB_OCRes();
            m_AutoBackupList.Add(2, m_AutoBackupItem);
        }
        private void CreateDiskaBackupList()
        {
            m_isEnabledList[5] = true;
            m_AutoBackupItem = new AB_Registry();
            m_AutoBackupList.Add(5, m_AutoBackupItem);
        }
        #endregion
    }
}
