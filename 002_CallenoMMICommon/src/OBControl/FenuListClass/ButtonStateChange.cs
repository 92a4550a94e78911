/*
 * Holds the Fenu name, button name and state text for one button state change, all starting empty.
 */
namespace Calleno.MMICommon.OBControl.FenuListClass
{
    class ButtonStateChange
    {
        public string strFenuName;
        public string strButtonName;
        public string strState;

        public ButtonStateChange()
        {
            strFenuName = "";
            strButtonName = "";
            strState = "";
        }
    }
}
