/*
 * Watches key presses for two fixed key sequences, one that starts explorer.exe and one that calls
 * Platform.SoftReboot. Creating the static instance fills the shared static list of CmdKeys.
 * Key_StateMachine then hands each key event to every entry in that list in order, so the list
 * must exist before the first call.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Calleno.MMICommon;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// 提供連續按鍵動作給使用者方便重開機或進入資料總管之可能。
    /// </summary>
    public class RD
    {
        private static bool m_isRdMode = false;
        /// <summary>
        /// Initializing this static field runs the constructor, and the constructor is what builds
        /// m_CmdList. Constructing another RD replaces the list.
        /// </summary>
        private static RD m_RD = new RD();
        private static List<CmdKeys> m_CmdList;

        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }

        public static bool isRdMode
        {
            get { return m_isRdMode; }
        }

        public static void Key_StateMachine(KeyEventArgs e)
        {
            for (int i = 0; i < m_CmdList.Count; )
            {
                CmdKeys cmd = m_CmdList[i++];
                cmd.StateMachine(e);
            }
        }

        private void ReadRDMode()
        {
        }

        private void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();
            CmdKeys.Handler h = new CmdKeys.Handler(Explorer);
            CmdKeys cmd;
            cmd = new CmdKeys(h, Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.Escape, Keys.Escape, Keys.Escape, Keys.Down);
            m_CmdList.Add(cmd);

            h = new CmdKeys.Handler(Platform.SoftReboot);
            cmd = new CmdKeys(h, Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.Escape, Keys.Escape, Keys.Escape, Keys.Escape);
            m_CmdList.Add(cmd);
        }

        private void Explorer()
        {
            Process.Start("explorer.exe", null);
        }
    }
}
