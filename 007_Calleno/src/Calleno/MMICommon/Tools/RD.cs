/*
 * Registers hidden key sequences. A static instance created during type initialization builds two
 * CmdKeys sequences: one starts explorer.exe and the other calls Platform.SoftReboot.
 * Key_StateMachine passes every key event to both sequences, so the owner must forward key events
 * in order for either to fire.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Calleno.MMICommon.Tools
{
    public class RD
    {
        private static List<CmdKeys> m_CmdList;
        private static bool m_isRdMode = false;
        /// <summary>
        /// Creating this instance in a static initializer runs the constructor, so m_CmdList is
        /// filled before Key_StateMachine reads it.
        /// </summary>
        private static RD m_RD = new RD();

        public RD()
        {
            ReadRDMode();
            InitCmdKeys();
        }

        public static bool isRdMode
        {
            get { return m_isRdMode; }
        }

        /// <summary>
        /// Every sequence sees every key independently, so one key can advance both sequences at
        /// once.
        /// </summary>
        public static void Key_StateMachine(KeyEventArgs e)
        {
            int i = 0;
            while (i < m_CmdList.Count)
            {
                CmdKeys comKey = m_CmdList[i++];
                comKey.StateMachine(e);
            }
        }
        #region Private Methods

        private void ReadRDMode()
        {
        }

        private void InitCmdKeys()
        {
            m_CmdList = new List<CmdKeys>();

            CmdKeys.Handler Exp = new CmdKeys.Handler(Explorer);
            // Twelve keys must arrive in order. A wrong key resets progress, unless it is the
            // first key of the sequence.
            CmdKeys explorer = new CmdKeys(Exp, new Keys[] { Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right, Keys.Escape, Keys.Escape, Keys.Escape, Keys.Down });
            m_CmdList.Add(explorer);

            CmdKeys.Handler RB = new CmdKeys.Handler(Platform.SoftReboot);
            CmdKeys reBoot = new CmdKeys(RB, new Keys[] { Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.Up, Keys.Left, Keys.Down, Keys.Right, Keys.Escape, Keys.Escape, Keys.Escape, Keys.Escape });
            m_CmdList.Add(reBoot);
        }

        private void Explorer()
        {
            Process.Start("explorer.exe", null);
        }

        #endregion Private Methods
    }
}
