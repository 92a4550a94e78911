/*
 * Maps action names to handlers that forward each action to one of two custom XML screens. The
 * constructor fills the map once, and callers look up and invoke handlers by name through
 * ActionsDictionary. Most handlers check ScreenManager.ActiveScreen when the action fires, so the
 * target screen is picked at call time, not at registration.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class RelayAction
    {
        /// <summary>
        /// Keys are action names matched exactly, so callers must use the same spelling and case.
        /// Dictionary.Add throws on a duplicate key, so each name can be registered only once.
        /// </summary>
        Dictionary<string, ScreenBase.DoActionHandler> m_RelayDoAction = new Dictionary<string, ScreenBase.DoActionHandler>();
        public RelayAction()
        {
            // The map is filled before the instance is returned, so every lookup sees all ten
            // entries.
            InitFenuActionDic();
        }

        /// <summary>
        /// Returns the live field rather than a copy, so entries a caller adds or removes are seen
        /// by everyone holding this instance.
        /// </summary>
        public Dictionary<string, ScreenBase.DoActionHandler> ActionsDictionary
        {
            get { return this.m_RelayDoAction; }
        }

        #region Range Action
        private void InitFenuActionDic()
        {
            m_RelayDoAction.Add("CUSTOMFILE", new ScreenBase.DoActionHandler(CUSTOMFILE));
            m_RelayDoAction.Add("LOADCYCFILE", new ScreenBase.DoActionHandler(LOADCYCFILE));
            m_RelayDoAction.Add("SAVECYCFILE", new ScreenBase.DoActionHandler(SAVECYCFILE));
            m_RelayDoAction.Add("CUSTOMXML", new ScreenBase.DoActionHandler(CUSTOMXML));
            m_RelayDoAction.Add("CUSTOMTABLE", new ScreenBase.DoActionHandler(CUSTOMTABLE));
            m_RelayDoAction.Add("CUSTOMATTR", new ScreenBase.DoActionHandler(CUSTOMATTR));
            m_RelayDoAction.Add("CUSTOMDEFAULT", new ScreenBase.DoActionHandler(CUSTOMDEFAULT));
            m_RelayDoAction.Add("POPUPXML", new ScreenBase.DoActionHandler(POPUPXML));
            m_RelayDoAction.Add("POPUPPAN", new ScreenBase.DoActionHandler(POPUPPAN));
            m_RelayDoAction.Add("DOCLOSEPOPUP", new ScreenBase.DoActionHandler(DOCLOSEPOPUP));
        }

        private void CUSTOMFILE(object sender, ActionEventArgs e)
        {
            // When the popup screen is active the call goes to it. Any other active screen,
            // including none, sends the action to Screen_CustomXML.
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.CUSTOMFILE(sender, e);
            else
                ScreenManager.Screen_CustomXML.CUSTOMFILE(sender, e);
        }

        private void LOADCYCFILE(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.LOADCYCFILE(sender, e);
            else
                ScreenManager.Screen_CustomXML.LOADCYCFILE(sender, e);
        }

        private void SAVECYCFILE(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.SAVECYCFILE(sender, e);
            else
                ScreenManager.Screen_CustomXML.SAVECYCFILE(sender, e);
        }

        /// <summary>
        /// This action has no active-screen check. It always goes to Screen_CustomXML, even while
        /// the popup is showing.
        /// </summary>
        private void CUSTOMXML(object sender, ActionEventArgs e)
        {
            ScreenManager.Screen_CustomXML.CUSTOMXML(sender, e);
        }

        private void CUSTOMTABLE(object sender, ActionEventArgs e)
        {
            // Like CUSTOMXML, this always targets Screen_CustomXML.
            ScreenManager.Screen_CustomXML.CUSTOMTABLE(sender, e);
        }

        private void CUSTOMATTR(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.CUSTOMATTR(sender, e);
            else
                ScreenManager.Screen_CustomXML.CUSTOMATTR(sender, e);
        }

        private void CUSTOMDEFAULT(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.CUSTOMDEFAULT(sender, e);
            else
                ScreenManager.Screen_CustomXML.CUSTOMDEFAULT(sender, e);
        }

        private void POPUPXML(object sender, ActionEventArgs e)
        {
            // This always targets the popup screen, whichever screen is active, since it is the
            // action that opens or loads the popup.
            ScreenManager.Screen_PopupCustomXML.POPUPXML(sender, e);
        }

        private void POPUPPAN(object sender, ActionEventArgs e)
        {
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.POPUPPAN(sender, e);
            else
                ScreenManager.Screen_CustomXML.POPUPPAN(sender, e);
        }

        private void DOCLOSEPOPUP(object sender, ActionEventArgs e)
        {
            // When the popup is not active, the close request is still forwarded, and it goes to
            // Screen_CustomXML instead.
            if (ScreenManager.ActiveScreen == ScreenManager.Screen_PopupCustomXML)
                ScreenManager.Screen_PopupCustomXML.DOCLOSEPOPUP(sender, e);
            else
                ScreenManager.Screen_CustomXML.DOCLOSEPOPUP(sender, e);
        }
        #endregion
    }
}
