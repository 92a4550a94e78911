/*
 * Restores serial servo parameters from a backup file. RestoreSerialParam finds a backup file in a
 * directory and passes it, with port 0, to RestoreSerialParamByFile. That method obtains a restore
 * handler for the file, checks that the file is legal and that its axis count matches, then
 * restores. Any failure returns false with szMessage set to a localized text.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.SerialParam;
using System.IO;
namespace Calleno.MMICommon
{
    public class SerialParamRestore
    {
        public static bool RestoreSerialParam(String szSourceDir, ref String szMessage)
        {
            // Matches the backup name followed by anything ending in "dat"; only the first file
            // returned is used.
            String[] szRestoreFile = Directory.GetFiles(szSourceDir, SerialParamBackupInfo.szBackupFileName + "*dat");
            if (szRestoreFile.Length == 0)
            {
                szMessage = ResMap.Lookup("MMI::SerialParamRestore::IllegalFile");
                return false;
            }
            return RestoreSerialParamByFile(szRestoreFile[0], 0, ref szMessage);
        }



        public static bool RestoreSerialParamByFile(String szRestoreFilePath, int nPortID, ref String szMessage)
        {
            ISerialRestore iSerialRestore = SerialParamBackupInfo.GetSerialRestoreAction(szRestoreFilePath);
            // The servo axes list is refreshed before the legality and axis-count checks below.
            Machine.SerialServo.UpdateAllAxesList();
            if (iSerialRestore == null || !iSerialRestore.isLegalFile())
            {
                szMessage = ResMap.Lookup("MMI::SerialParamRestore::IllegalFile");
                return false;
            }
            if (!iSerialRestore.CheckNumOfAxis())
            {
                szMessage = ResMap.Lookup("MMI::SerialParamRestore::DifferentAxisNo");
                return false;
            }
            iSerialRestore.RestoreParam(nPortID);
            return true;
        }
    }
}
