using System.Reflection;
using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    public class CmdKeys
    {
        public delegate void Handler();

        // Commad key combination array
        private Keys[] m_Keys;

        // Key state variable
        private int m_nKeyState;

        // Pointer to cmd
        private Handler m_Cmd;

        /// <summary>
        /// CmdKeys constructor
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="keys"></param>
        public CmdKeys(Handler cmd, Keys[] keys)
        {
            // Init key state machine
            // initial state is zero, which means no key is pressed
            m_nKeyState = 0;

            // Init pointer
            m_Cmd = cmd;
            m_Keys = keys;
        }

        /// <summary>
        /// Command key state machine, check if user pressed 
        /// the corresponding combination of keys.
        /// </summary>
        /// <param name="e"></param>
        public void StateMachine(KeyEventArgs e)
        {
            // The state is the index of the next expected key in the sequence.
            if (e.KeyCode == m_Keys[m_nKeyState])	// If user press the corresponding key
            {
                // compilcated state transition goes here, which is described in the following lines.
                // If state reaches the last one, at any time, pressed key = expected key, execute command
                if (m_nKeyState == m_Keys.Length - 1)
                {
                    // we cannot call this.MyFunction() to reference any private function
                    // that is due to the confliction between delegate and event, so we define a Handler
                    // class to handle it.
                    m_Cmd();
                    m_nKeyState = 0;	// reset state to 0
                }
                else
                {
                    m_nKeyState++;		// state continue
                }
            }
            // if user didn't press the corresponding key, reset the state to 0. that is, user must 
            // press key in specific order.
            else if (e.KeyCode == m_Keys[0])
            {
                // A wrong key that equals the first key of the sequence restarts the match at step
                // 1 instead of 0.
                m_nKeyState = 1;
            }
            else
            {
                m_nKeyState = 0;
            }
        }
    }
}
