/*
 * Builds the table of every backup item for a backup or restore run: each EBackupItem value, cast
 * to int, is the key of a new instance of that item's IBackupItem class.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Every backup item, keyed by its EBackupItem value.
    /// </summary>
    public class BackupItemList
    {
        /// <summary>
        /// Each call makes a new dictionary with new item objects, so two callers share no item
        /// state; the keys are the enum values, so a lookup by (int)EBackupItem.X finds the item of
        /// X, and Add would throw if two entries had the same value.
        /// </summary>
        public Dictionary<int, IBackupItem> GetBackupItemList()
        {
            Dictionary<int, IBackupItem> list = new Dictionary<int, IBackupItem>();
            list.Add((int)EBackupItem.Ladder, new Ladder());
            list.Add((int)EBackupItem.Parameter, new Parameter());
            list.Add((int)EBackupItem.ParameterExt, new ParameterExt());
            list.Add((int)EBackupItem.Macro, new Macro());
            list.Add((int)EBackupItem.Registry, new Registry());
            list.Add((int)EBackupItem.OCRes, new OCRes());
            list.Add((int)EBackupItem.HistoryAlarm, new HistoryAlarm());
            list.Add((int)EBackupItem.OPLog, new OPLog());
            list.Add((int)EBackupItem.DriverParameter, new DriverParameter());
            list.Add((int)EBackupItem.DataLog, new DataLog());
            list.Add((int)EBackupItem.AuthoData, new AuthoData());
            list.Add((int)EBackupItem.SPLCAData, new SPLCAData());
            list.Add((int)EBackupItem.ECamData, new ECamData());
            list.Add((int)EBackupItem.SRIParameter, new SRIParameter());
            list.Add((int)EBackupItem.SystemInfoTxt, new SystemInfoTxt());
            list.Add((int)EBackupItem.RotData, new RotData());
            list.Add((int)EBackupItem.SysData, new SysData());
            return list;
        }
    }
}
