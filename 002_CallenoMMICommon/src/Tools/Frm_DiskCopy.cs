/*
 * Holds a shared copy dialog whose key events go to the common MMI handlers, and a small
 * key-sequence matcher that runs a command once a fixed series of keys has arrived in order.
 */
using System.Windows.Forms;
using OpenNETCF.Win32;
using ICSharpCode.SharpZipLib.Zip;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon;

namespace Calleno.MMICommon.Tools
{
    public class DiskUI
    {
        public static CopyBox m_FileCopyBox;

        static DiskUI()
        {
            m_FileCopyBox = new CopyBox();
            // KeyPreview lets the dialog see key events before its child controls do.
            m_FileCopyBox.KeyPreview = true;
            //MMICommon 的實作, 不好直接用 += operator, 要看作是 Override.
            m_FileCopyBox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_FileCopyBox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
        }
    }

    /// <summary>
    /// 用來描述一個可能由按鍵經過狀態機所達到的出發點, 
    /// 拉出這個類別來解決主程式與 UI 程式相互 invoke 過多的問題. 
    /// </summary>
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
        /// 解決從 Microsoft Source Code 過來的遺留問題: 
        /// Enter + LShift + RShift 會視為三個獨立按鍵
        /// 而無法啟動 FactoryMode.
        /// </summary>
        public void StateMachine(KeyEventArgs e)
        {
            // 有對到目前的機數, 往下一個機數走
            if (e.KeyCode == m_Keys[m_nKeyState])
            {
                // After the last key matches, the command runs and the state resets; for keys {A,
                // B, C} the input A, B, C fires once.
                if (m_nKeyState == m_Keys.Length - 1)
                {
                    m_Cmd(); // to pop up factory UI.
                    m_nKeyState = 0;
                }
                else
                {
                    m_nKeyState++;
                }
            }
            else
            {
                // On a mismatch, a key equal to the first one restarts the sequence at state 1, so
                // A, A, B, C still fires, and any other key resets to 0. The key array must hold
                // at least one key.
                if (e.KeyCode == m_Keys[0]) m_nKeyState = 1;
                else m_nKeyState = 0;
            }
        }
    }
}
