/*
 * Shows the help form modally at a given help path and returns its dialog result. The shared
 * key-capture handlers are attached, plus a local handler that can reset the CNC.
 */
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 顯示說明視窗
    /// </summary>
    public class HelpBox
    {
        /// <summary>
        /// 依說明路徑顯示說明視窗
        /// </summary>
        public static DialogResult Show(ScreenBase.CncHelpEventArgs HelpPath)
        {
            Frm_Help dlg = new Frm_Help();
            // KeyPreview lets the form's KeyDown handlers see keys before the focused control
            // does.
            dlg.KeyPreview = true;
            dlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown); 
            dlg.KeyDown += new System.Windows.Forms.KeyEventHandler(m_HelpBox_KeyDown);
            dlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            dlg.HelpNavigate(HelpPath);
            // The cursor is placed at (750, 70) scaled by the layout stretch factors; with
            // HStretch 1.5 the x position is 1125.
            WinApi.SetCursorPos((int)(750 * ReLayout.HStretch), (int)(70 * ReLayout.VStretch));
            DialogResult rdoForMsg = dlg.ShowDialog();
            dlg.Dispose();
            return rdoForMsg;
        }
        static void m_HelpBox_KeyDown(object sender, KeyEventArgs e)
        {
            GroupFunctionKeyAction(e);
        }

        private static void GroupFunctionKeyAction(KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            switch (key)
            {
                // Only a key code equal to the combined value Keys.NumPad9 | Keys.F17 triggers a
                // CNC reset; other keys fall through.
                case Keys.NumPad9|Keys.F17: Cnc.ResetCNC(); break;
            }
        }
    }
}
