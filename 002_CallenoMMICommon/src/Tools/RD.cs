/*
 * Reads a registry flag during static initialization and registers two hidden key sequences of
 * arrows and Escape: one starts explorer.exe and the other calls Platform.SoftReboot.
 * Key_StateMachine passes each key event to both sequence watchers in turn.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

namespace Calleno.MMICommon.Tools
{
    public class RD
    {
        #region private data members

        // 宣告working object  handler.
        private static List<CmdKeys> m_CmdList;

        /// <summary>
        /// True only when the RDMode value under HKLM\Comm\FTPD converts to 1; this class never
        /// sets it back to false.
        /// </summary>
        public static bool isRdMode
        {
            get { return m_isRdMode; }
        }
        private static bool m_isRdMode = false;

        /// <summary>
        /// Creating this instance during static initialization runs ReadRDMode and InitCmdKeys.
        /// m_isRdMode's initializer comes earlier in the file, so it runs first and does not
        /// overwrite the value read here. Each further new RD() rebuilds the shared static command
        /// list.
        /// </summary>
        private static RD m_RD = new RD();

        #endregion

        #region Private Methods
        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }

        private void ReadRDMode()
        {
            #region Read RD mode from registry

            OpenNETCF.Win32.RegistryKey Key = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Comm\\FTPD", true);

            // The key is opened writable and created when absent; a missing value or any value
            // other than 1 leaves RD mode off, while a value Convert.ToInt32 cannot convert
            // throws.
            if (Key == null)
            {
                Key = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("Comm\\FTPD");
            }

            object ob = Key.GetValue("RDMode");
            if ((ob != null) && (System.Convert.ToInt32(ob) == 1))
            {
                m_isRdMode = true;
            }

            #endregion
        }        

        private void Explorer()
        {
            Process.Start("explorer.exe", null);
        }

        private void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();

            //進 Windows CE 介面的指令
            CmdKeys cmdKeys;
            cmdKeys = new CmdKeys(Explorer,
                new Keys[]{
                    Keys.Up, Keys.Up, 
                    Keys.Down, Keys.Down,
                    Keys.Left, Keys.Right, 
                    Keys.Left, Keys.Right,
                    Keys.Escape, Keys.Escape, Keys.Escape,
                    Keys.Down} );
            m_CmdList.Add(cmdKeys);

            //軟體重開機的指令
            cmdKeys = new CmdKeys(Platform.SoftReboot,
                new Keys[]{ 
                    Keys.Up,  Keys.Left, 
                    Keys.Down,  Keys.Right, 
                    Keys.Up,  Keys.Left, 
                    Keys.Down,  Keys.Right,
                    Keys.Escape, Keys.Escape, Keys.Escape,
                    Keys.Escape} );
            m_CmdList.Add(cmdKeys);
        }

        public static void Key_StateMachine(System.Windows.Forms.KeyEventArgs e)
        {
            int i = 0;
            // Every registered command receives every key event, in the order the commands were
            // added; isRdMode is not consulted here.
            while (i < m_CmdList.Count)
            {
                CmdKeys cmdKeys = m_CmdList[i++];
                cmdKeys.StateMachine(e);
            }
        }
        #endregion
    }
}
