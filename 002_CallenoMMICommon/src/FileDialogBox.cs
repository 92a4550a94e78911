using System.Windows.Forms;
using Calleno.MMICommon.Dialog;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Static front end of the file dialogs: each Show method opens its dialog modally in the
    /// middle of the screen and returns its result; the dialogs leave the choice in
    /// SelectedDirPath and SelectedFileName (and the chosen package in SelectPkg). The hooks and
    /// RaiseEvent are handed to the dialog; RaiseEvent is cleared after each dialog, since
    /// callers add their handler before each call.
    /// </summary>
    public static class FileDialogBox
    {
        public static string SelectedDirPath = "";
        public static string SelectedFileName = "";
        public static string FileComment = "";
        public static Install_Backup.Package SelectPkg = null;
        public static CustomApi.KeyHandler KeyHandlerProc;
        public static CustomApi.MouseHandler MouseHandlerProc;
        public static ScreenBase.DoBrowserActionEventHandler RaiseEvent;

        public static DialogResult ShowOpen(string szTitle, string szPath, string szFilter)
        {
            return ShowOpen(szTitle, szPath, szFilter, false, "", false);
        }

        public static DialogResult ShowOpen(string szTitle, string szPath, string szFilter,
                                            bool bMultiSelected, string szDefaultName, bool bFilterEditable)
        {
            Frm_FileDialog dlg = new Frm_FileDialog();
            dlg.SetLayoutproperty(bFilterEditable, false);
            return Show(dlg, szTitle, szPath, szFilter, szDefaultName, bMultiSelected);
        }

        public static DialogResult ShowSave(string szTitle, string szPath, string szFilter, string szDefaultName)
        {
            return Show(new Frm_SaveFileDialog(), szTitle, szPath, szFilter, szDefaultName, false);
        }

        public static DialogResult ShowInstall(string szTitle, string szPath)
        {
            return ShowInstall(szTitle, szPath, "*.zip");
        }

        public static DialogResult ShowInstall(string szTitle, string szPath, string szFilter)
        {
            SelectPkg = null;
            return Show(new Frm_InstallFileDialog(), szTitle, szPath, szFilter, "", false);
        }

        public static DialogResult ShowBackup(string szTitle, string szPath, string szFilter, string szDefaultName)
        {
            return Show(new Frm_BackupFileDialog(), szTitle, szPath, szFilter, szDefaultName, false);
        }

        public static DialogResult ShowDirectory(string szTitle, string szPath, string szFilter, string szDefaultName)
        {
            return Show(new Frm_DirectoryDialog(), szTitle, szPath, szFilter, szDefaultName, false);
        }

        private static DialogResult Show(Frm_FileDialog dlg, string szTitle, string szPath, string szFilter,
                                         string szDefaultName, bool bMultiSelected)
        {
            dlg.KeyHandlerProc = KeyHandlerProc;
            dlg.MouseHandlerProc = MouseHandlerProc;
            dlg.RaiseEvent = RaiseEvent;
            dlg.SetLayout(szTitle, szPath, szFilter, szDefaultName, bMultiSelected,
                          (Screen.PrimaryScreen.Bounds.Width - dlg.Width) / 2,
                          (Screen.PrimaryScreen.Bounds.Height - dlg.Height) / 2);
            DialogResult result = dlg.ShowDialog();
            RaiseEvent = null;
            dlg.Dispose();
            return result;
        }
    }
}
