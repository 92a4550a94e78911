/*
 * Decides whether a key value is accepted while editing a program: Avance and Reculer are always
 * rejected; 46–111, 124–255, 32, 8, 13 and 16 are accepted; anything else is rejected.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    //========================================
    public class KeyBoard
    {
        public static bool CheckKeyEditProg(int nKeyvalue)
        {            
            // This test comes first, so these two keys are rejected even if their values fall in
            // an accepted range.
            if (nKeyvalue == (int)Key.Avance || nKeyvalue == (int)Key.Reculer)
                return false;
            if ((nKeyvalue >= 46 && nKeyvalue <= 111) || 
                (nKeyvalue >= 124 && nKeyvalue <= 255))
                return true;
            if (nKeyvalue == 32 || nKeyvalue == 8 || 
                nKeyvalue == 13 || nKeyvalue == 16)
            {
                return true;                
            }
            return false;
        }
    }//end class KeyBoard
}
