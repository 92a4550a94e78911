using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    using System.Windows.Forms;

    /// <summary>
    /// Static wrapper around one shared Frm_MMIMultiInput, so only one multi-field dialog can be
    /// open at a time, and every Show call reuses the same form and its values.
    /// </summary>
    public class MultiInputBox
    {
        public static CustomApi.MouseHandler MouseHandlerProc;
        public static CustomApi.KeyHandler KeyHandlerProc;
        static private Frm_MMIMultiInput m_InputBox;

        static public DialogResult Show(string szTitle, string szHintText, int nInputNum, List<string> szPromptList)
        {
            szTitle = szTitle + "          ";
            // The keyboard is placed at the form's current left edge and bottom, read before
            // SetLayout moves the form.
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            List<string> szDefValList = new List<string>();
            // One empty default per field, so the defaults list always has nInputNum entries.
            for (int i = 0; i < nInputNum; i++)
                szDefValList.Add("");
            DialogResult dr = DialogResult.Cancel;

            // Centred horizontally and 50 pixels above vertical centre; for an 800x600 screen and
            // a 400x300 form, x = 200 and y = 150 - 50 = 100.
            m_InputBox.SetLayout(szTitle, szHintText, nInputNum, szPromptList, szDefValList, (Screen.PrimaryScreen.Bounds.Width - m_InputBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2 - 50);
            // Clearing the sign bit keeps the tick non-negative after TickCount wraps negative;
            // for example, -5 & int.MaxValue = 2147483643.
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & int.MaxValue;
            dr = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel);
            // The keyboard is hidden whatever the dialog returned.
            SIPKeyBoard.Hide();
            return dr;
        }

        /// <summary>
        /// Same as the first overload, but the caller supplies the field defaults.
        /// </summary>
        static public DialogResult Show(string szTitle, string szHintText, int nInputNum, List<string> szPromptList, List<string> szDefValList)
        {
            szTitle = szTitle + "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult dr = DialogResult.Cancel;

            m_InputBox.SetLayout(szTitle, szHintText, nInputNum, szPromptList, szDefValList, (Screen.PrimaryScreen.Bounds.Width - m_InputBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2 - 50);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & int.MaxValue;
            dr = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel);
            SIPKeyBoard.Hide();
            return dr;
        }

        /// <summary>
        /// nX replaces horizontal centring; vertical placement stays 50 pixels above centre.
        /// </summary>
        static public DialogResult Show(string szTitle, string szHintText, int nInputNum, List<string> szPromptList, List<string> szDefValList, int nX)
        {
            szTitle = szTitle + "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult dr = DialogResult.Cancel;

            m_InputBox.SetLayout(szTitle, szHintText, nInputNum, szPromptList, szDefValList, nX, (Screen.PrimaryScreen.Bounds.Height - m_InputBox.Height) / 2 - 50);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & int.MaxValue;
            dr = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel);
            SIPKeyBoard.Hide();
            return dr;
        }

        static public DialogResult Show(string szTitle, string szHintText, int nInputNum, List<string> szPromptList, List<string> szDefValList, int nX, int nY)
        {
            szTitle = szTitle + "          ";
            SIPKeyBoard.Show(m_InputBox.Left, m_InputBox.Top + m_InputBox.Height);
            DialogResult dr = DialogResult.Cancel;

            m_InputBox.SetLayout(szTitle, szHintText, nInputNum, szPromptList, szDefValList, nX, nY);
            m_InputBox.ActionArriveTimeTick = Environment.TickCount & int.MaxValue;
            dr = MMIApi.ShowDialogAndChangeFenu(m_InputBox, Frm_MMIMessageBox.InputButton.OKCancel);
            SIPKeyBoard.Hide();
            return dr;
        }

        /// <summary>
        /// The values come from the shared form, so read them after Show returns and before the
        /// next Show overwrites them.
        /// </summary>
        static public List<string> InputValueList
        {
            get
            {
                return m_InputBox.InputValueList;
            }
        }


        /// <summary>
        /// Runs once per process; KeyPreview lets the form see key events before the focused field
        /// does.
        /// </summary>
        static MultiInputBox()
        {
            m_InputBox = new Frm_MMIMultiInput();
            m_InputBox.KeyPreview = true;
            m_InputBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
            m_InputBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
            m_InputBox.MouseMove += new MouseEventHandler(InputBox_MouseMove);
        }

        static private void InputBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseHandlerProc!=null)
            {
                MouseHandlerProc();
            }
        }

        /// <summary>
        /// Key events go to MMIApi first, then to the optional hook.
        /// </summary>
        static private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            MMIApi.CaptureForm_KeyDown(sender, e);
            if (KeyHandlerProc!=null)
            {
                KeyHandlerProc();
            }
        }

        static private void InputBox_KeyUp(object sender, KeyEventArgs e)
        {
            MMIApi.CaptureForm_KeyUp(sender, e);
        }
    }

    /// <summary>
    /// Mutable value type: assignment copies all three components.
    /// </summary>
    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3D(double Xcomp, double Ycomp, double Zcomp)
        {
            this.X = Xcomp;
            this.Y = Ycomp;
            this.Z = Zcomp;
        }

        /// <summary>
        /// A zero-length vector gives NaN in every component (0/0); (3,0,4) gives (0.6,0,0.8).
        /// </summary>
        public Vector3D Normalize()
        {
            Vector3D result;
            result.X = X / this.Length;
            result.Y = Y / this.Length;
            result.Z = Z / this.Length;
            return result;
        }

        /// <summary>
        /// For (3,4,0) the length is 5; components beyond about 1e154 square to infinity.
        /// </summary>
        public double Length
        {
            get
            {
                return Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2) + Math.Pow(Z, 2));
            }
            
        }

        /// <summary>
        /// For (1,2,3) and (4,5,6) the result is 4 + 10 + 18 = 32.
        /// </summary>
        public double dot(Vector3D vec1)
        {
            double ans = (X * vec1.X) + (Y * vec1.Y) + (Z * vec1.Z);
            return ans;
        }

        /// <summary>
        /// Vector * vector is the cross product, not component-wise, and A*B = -(B*A);
        /// (1,0,0)*(0,1,0) = (0,0,1).
        /// </summary>
        public static Vector3D operator *(Vector3D A, Vector3D B)
        {
            Vector3D C;
            C.X = A.Y*B.Z-A.Z*B.Y;
            C.Y = A.Z * B.X - A.X * B.Z;
            C.Z = A.X * B.Y - A.Y * B.X;
            return C;
        }

        /// <summary>
        /// Each result component is one row of M dotted with Vec, treating Vec as a column.
        /// </summary>
        public static Vector3D operator *(Matrix3D M, Vector3D Vec)
        {
            Vector3D result;
            result.X=M.M11*Vec.X+M.M12*Vec.Y+M.M13*Vec.Z;
            result.Y = M.M21 * Vec.X + M.M22 * Vec.Y + M.M23 * Vec.Z;
            result.Z = M.M31 * Vec.X + M.M32 * Vec.Y + M.M33 * Vec.Z;
            return result;
        }

     
    }
}
