/*
 * Runs a callback once a fixed sequence of keys has been pressed in order, fed one key event at a
 * time.
 */
using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    public class CmdKeys
    {
        public delegate void Handler();
        private Keys[] m_Keys;
        private int m_nKeyState;
        private Handler m_Cmd;

        public CmdKeys(Handler cmd, Keys[] keys)
        {
            m_nKeyState = 0;
            m_Cmd = cmd;
            m_Keys = keys;
        }

        /// <summary>
        /// E.g. with keys {A,B,C}, pressing A,B,C runs the command and resets. Pressing A,A keeps
        /// the state at 1, because a wrong key that equals the first key restarts the sequence
        /// instead of dropping it.
        /// </summary>
        public void StateMachine(KeyEventArgs e)
        {
            if (e.KeyCode == m_Keys[m_nKeyState])
            {
                if (m_nKeyState == (m_Keys.Length - 1))
                {
                    m_Cmd();
                    m_nKeyState = 0;
                    return;
                }
                ++m_nKeyState;
                return;
            }
            if (e.KeyCode == m_Keys[0])
            {
                m_nKeyState = 1;
                return;
            }
            m_nKeyState = 0;
        }
    }
}
