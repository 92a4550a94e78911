/*
 * Holds the screens of the interface and routes what they raise. Each added screen has its events
 * wired to this manager, which re-raises most of them through its own public events. Its action
 * keys join one dictionary, where the first handler registered for a key wins. Switching and going
 * back move screens through a stack that drives hide and show, and the active screen is kept in a
 * static field shared by all instances. One screen at a time can hold a lock, and a lock blocks
 * switches to screens of lower priority and sends all actions to the active screen.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.IPlugins;
using Calleno.MMICommon;
using Calleno.MMICommon.Event;


namespace Calleno.MMICommon
{
    public class ScreenManager
    {
        private const int MAX_SCREENNUMBER = 10;
        #region public
        public delegate void DoPutHintEventHandler(object sender, ScreenBase.HintEventArgs e);
        public delegate void DoBrowserActionEventHandler(object sender, ActionEventArgs e);
        public delegate void DoReadInputHandler(object sender, ScreenManager e);
        public delegate void DoChangeFenuEventHandler(object sender, ScreenBase.HintEventArgs e);
        public delegate void DoChangeFenuButtonEventHandler(object sender, ScreenBase.FenuEventArgs e);
        public delegate void DoShowHelpEventHandler(object sender, ScreenBase.CncHelpEventArgs e);
        public delegate void ActiveScreenChangedHandler(ScreenBase NewScreen);
        public delegate void DoSendKeyBoardValueToInputLine(string KeyBoardValue);
        public event DoPutHintEventHandler DoPutHint;
        public event DoBrowserActionEventHandler DoBrowserAction;
        public event DoReadInputHandler DoReadInput;
        public event DoChangeFenuEventHandler DoChangeFenu;
        public event DoChangeFenuButtonEventHandler DoChangeFenuButton;
        public event DoShowHelpEventHandler DoShowHelp;
        public event ActiveScreenChangedHandler ActiveScreenChanged;
        public event DoSendKeyBoardValueToInputLine SendKeyBoardValueToInputLine;
        /// <summary>
        /// ScreenSaver_MouseAndKeyHandle calls this whenever a registered screen raises its
        /// MouseHandlerProc.
        /// </summary>
        public CustomApi.MouseHandler MouseHandlerProc = null;

        #endregion
        #region private
        /// <summary>
        /// These static fields are shared by every ScreenManager instance and read through the
        /// static properties.
        /// </summary>
        private static ScreenBase m_ActiveScreen;
        private static Scr_CustomXml m_Scr_CustomXML;
        private static Scr_CustomXml m_Scr_PopupCustomXML;
        /// <summary>
        /// Only DoSwitchScreen pushes, and it first removes any earlier entry of the same screen,
        /// so each screen appears at most once. The top entry is the screen that DoBackPreScreen
        /// leaves.
        /// </summary>
        private Stack<ScreenBase> m_ActiveScreenStack = new Stack<ScreenBase>();
        private System.Windows.Forms.Panel m_Pan_BackBone;
        private ScreenBase m_HotKeyModule = null;
        /// <summary>
        /// A non-null value means the screen is locked and records which screen holds the lock.
        /// </summary>
        private ScreenBase m_LockScreen = null;
        private RelayAction m_RelAction;
        /// <summary>
        /// Maps action keys to handlers. It is filled by the constructor, first with the defaults
        /// and then the relay actions, and then by each AddScreen call. A later duplicate key is
        /// reported and ignored.
        /// </summary>
        Dictionary<string, ScreenBase.DoActionHandler> m_FenuDoAction =
           new System.Collections.Generic.Dictionary<string, ScreenBase.DoActionHandler>();
        Dictionary<string, ScreenBase> m_PluginScreen =
           new System.Collections.Generic.Dictionary<string, ScreenBase>();
        /// <summary>
        /// Set by SetInputLine and handed to a screen by RaiseReadInput.
        /// </summary>
        string m_szInputLineValue = "";
        #endregion
        #region property
        public static ScreenBase ActiveScreen
        {
            get { return m_ActiveScreen; }
        }
        public static Scr_CustomXml Screen_CustomXML
        {
            get { return m_Scr_CustomXML; }
        }
        public static Scr_CustomXml Screen_PopupCustomXML
        {
            get { return m_Scr_PopupCustomXML; }
        }
        public bool bScreenLocked
        {
            get
            {
                return !(m_LockScreen == null);
            }
        }
        #endregion

        #region public method

        /// <summary>
        /// The defaults go in before the relay actions, so a relay action with a default key is
        /// reported as a duplicate and the default stays.
        /// </summary>
        public ScreenManager(System.Windows.Forms.Panel LearnPanel)
        {
            m_Pan_BackBone = LearnPanel;
            InitDefaultFenuActionDic();
            InitialRelayActionDic();
        }

        /// <summary>
        /// A null screen is ignored. The screen takes the panel's location and size and starts
        /// hidden, and its action keys are merged into the shared dictionary.
        /// </summary>
        public void AddScreen(ScreenBase screen, System.Windows.Forms.Form parent)
        {
            if (screen == null)
            {
                return;
            }
            SetScreenCommon(screen);
            InitEvents(screen);
            screen.Location = m_Pan_BackBone.Location;
            screen.Size = m_Pan_BackBone.Size;
            screen.Parent = parent;
            InitFenuActionDic(screen);
            screen.InitByParent();

        }


        /// <summary>
        /// Every call adds one more subscription, so the alarm handlers run once for each time a
        /// screen passes through here.
        /// </summary>
        public void InitEvents(ScreenBase screen)
        {
            screen.SendAlarmMsg += new ScreenBase.MMIAlarmMessage(MMIAlarmMsg.AlarmMsgManage);
            screen.SendAlarmEvent += new ScreenBase.TriggerAlarmEvent(MMIEvent.TransferAlarm);
        }

        public void AddScrCustomXML(Scr_CustomXml screen,
                                   System.Windows.Forms.Form parent)
        {
            if (screen == null)
            {
                return;
            }
            this.AddScreen(screen, parent);
            m_Scr_CustomXML = screen;
        }

        public void AddScrPopupCustomXML(Scr_CustomXml screen,
                                       System.Windows.Forms.Form parent)
        {
            if (screen == null)
            {
                return;
            }
            // The location and size given here replace the panel bounds that AddScreen set.
            this.AddPopupScreen(screen, parent, new Point(0, 0), new Size(0, 0));
            m_Scr_PopupCustomXML = screen;
            screen.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(DoExitScreen);
            screen.DoExitScreenWithoutFenu += new ScreenBase.DoExitScreenEventHandler(DoExitScreenWithoutFenu);
        }

        public void AddPopupScreen(ScreenBase screen,
                                   System.Windows.Forms.Form parent,
                                   Point location, Size size)
        {
            if (screen == null)
            {
                return;
            }
            screen.SetPopupbase(true);
            this.AddScreen(screen, parent);
            // AddScreen has just set the panel's bounds, and these replace them, which gives the
            // popup its own placement.
            screen.Location = location;
            screen.Size = size;
            screen.DoExitScreen += new ScreenBase.DoExitScreenEventHandler(this.DoExitScreen);
            screen.DoExitScreenWithoutFenu += new ScreenBase.DoExitScreenEventHandler(this.DoExitScreenWithoutFenu);
        }

        /// <summary>
        /// Returns true when the action was handled and false when no handler is registered for
        /// szActionKey. A KeyNotFoundException thrown from inside a handler is caught the same way
        /// and also yields false.
        /// </summary>
        public bool ProcessAction(object sender, ActionEventArgs e, String szActionKey)
        {
            // While locked, every action goes to the active screen, which need not be the screen
            // holding the lock, and counts as handled whatever its key.
            if (bScreenLocked)
            {
                ActiveScreen.ProcessAction(this, e);
                return true;// Locked Screen will ignore the button!
            }
            try
            {
                m_FenuDoAction[szActionKey](sender, e);
                return true;

            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        public void SetInputLine(string szInputLineValue)
        {
            m_szInputLineValue = szInputLineValue;
        }
        /// <summary>
        /// With no subscriber the value is dropped.
        /// </summary>
        public void DoSendValueToInputLine(string szKeyBoardValue)
        {
            if (SendKeyBoardValueToInputLine != null)
            {
                SendKeyBoardValueToInputLine(szKeyBoardValue);
            }
        }

        /// <summary>
        /// Each plugin that has a screen is named after its collection key, preloaded when the
        /// configuration asks and it is not yet loaded, added like any screen and then loaded. Any
        /// exception, including a repeated name at the dictionary Add, ends the loop, so later
        /// plugins are not registered, and shows the message.
        /// </summary>
        public void PluginLoad(System.Windows.Forms.Form parent)
        {
            try
            {
                Plugin plugin = new Plugin();
                Dictionary<PluginCollection, IPlugin> plugins = plugin.GetAllPlugin();
                foreach (PluginCollection key in plugins.Keys)
                {
                    if (plugins[key].PluginScreen != null)
                    {
                        ScreenBase screen = plugins[key].PluginScreen;
                        screen.Name = key.Name;
                        // Check if it shuld pre load
                        if (MMIConfig.isPreLoad(screen.ScreenName) && (!screen.isLoaded))
                        {
                            screen.PreLoad();
                        }

                        if (screen.Name == "HotKeyModule")
                        {
                            m_HotKeyModule = screen;
                        }

                        AddScreen(screen, parent);
                        // SwitchPlugin and PluginExits look plugins up here by this name.
                        m_PluginScreen.Add(screen.Name, screen);

                        screen.LoadScreen();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, "Plugin_Load",
                                 Frm_MMIMessageBox.InputButton.OK,
                                 Frm_MMIMessageBox.ButtonDefault.Button1);
            }
        }

        /// <summary>
        /// Only the plugin named HotKeyModule receives these keys. Without it the call does
        /// nothing.
        /// </summary>
        public void PluginHotKeyDown(KeyEventArgs e)
        {
            if (m_HotKeyModule == null)
                return;

            m_HotKeyModule.On_KeyDown(this, e);
        }

        /// <summary>
        /// Returns true only when a screen is registered under the name. A missing name gives false
        /// through the caught exception.
        /// </summary>
        public bool PluginExits(string szScreenName)
        {
            try
            {
                ScreenBase screen = m_PluginScreen[szScreenName];
                return screen != null;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }
        /// <summary>
        /// Leaves only the bottom entry, so [A, B, C] becomes [A]. The active screen and what is
        /// visible stay unchanged.
        /// </summary>
        public void RestoreActiveScreenStack()
        {
            while (m_ActiveScreenStack.Count > 1)
            {
                m_ActiveScreenStack.Pop();
            }
        }

        #endregion

        #region private method

        private void InitDefaultFenuActionDic()
        {
            m_FenuDoAction.Add("ShowProgramOrFile",
                               new ScreenBase.DoActionHandler(ShowProgramOrFile));
            m_FenuDoAction.Add("DoBackPreScreen",
                               new ScreenBase.DoActionHandler(DoBackPreScreen));
            m_FenuDoAction.Add("CUSTOMPLUGIN",
                               new ScreenBase.DoActionHandler(SwitchPlugin));
            m_FenuDoAction.Add("COMP",
                               new ScreenBase.DoActionHandler(COMPAction));
        }

        /// <summary>
        /// Relay actions join after the defaults. A key that is already present is reported, and
        /// the existing handler stays.
        /// </summary>
        private void InitialRelayActionDic()
        {
            m_RelAction = new RelayAction();
            foreach (string Key in m_RelAction.ActionsDictionary.Keys)
            {
                if (!m_FenuDoAction.ContainsKey(Key))
                {
                    m_FenuDoAction.Add(Key, m_RelAction.ActionsDictionary[Key]);
                }
                else
                {
                    ShowMessageBox.Show("RelAction has duplicated key '" + Key + "' in dictionary");
                }
            }

        }


        /// <summary>
        /// The screen's keys are merged after all earlier ones, so a key that another screen or a
        /// default already owns is reported and skipped.
        /// </summary>
        private void InitFenuActionDic(ScreenBase screen)
        {
            foreach (string Key in screen.ActionsDictionary.Keys)
            {
                if (!m_FenuDoAction.ContainsKey(Key))
                {
                    m_FenuDoAction.Add(Key, screen.ActionsDictionary[Key]);
                }
                else
                {
                    ShowMessageBox.Show(screen.Name +  " has duplicated key '" + Key + "' in dictionary");

                }
            }
        }
        /// <summary>
        /// Wires every screen event to this manager. Hints, help, browser actions and menu changes
        /// bubble to the public events, and switching, going back and locking are handled here.
        /// </summary>
        private void SetScreenCommon(ScreenBase screen)
        {
            screen.DoBrowserAction += new ScreenBase.DoBrowserActionEventHandler(RaiseBrowserAction);
            screen.DoPutHint += new ScreenBase.DoPutHintEventHandler(RaisePutHint);
            screen.DoReadInput += new ScreenBase.DoReadInputHandler(RaiseReadInput);
            screen.DoShowHelp += new ScreenBase.DoShowHelpEventHandler(RaiseShowHelp);
            screen.DoChangeFenu += new ScreenBase.DoChangeFenuEventHandler(RaiseChangeFenu);
            screen.DoChangeFenuButton += new ScreenBase.DoChangeFenuButtonEventHandler(RaiseChangeFenuButton);
            screen.DoSwitchScreen += new ScreenBase.DoSwitchScreenHandler(DoSwitchScreen);
            screen.DoBackPreScreen += new ScreenBase.DoBackPreScreenHandler(DoBackPreScreen);
            screen.DoLockScreen += new ScreenBase.DoLockScreenHandler(DoLockScreen);
            screen.DoUnLockScreen += new ScreenBase.DoUnLockScreenHandler(DoUnLockScreen);
            screen.MouseHandlerProc += new CustomApi.MouseHandler(ScreenSaver_MouseAndKeyHandle);
            screen.SendValueToInputLine += new ScreenBase.DoSendValueToInputLine(DoSendValueToInputLine);
            screen.Visible = false;
        }
        // ScreenBase method
        private void DoSwitchScreen(object sender, bool isPreScreenRefresh)
        {
            // The sender is the screen to show. Nothing changes when it is already active, when a
            // lock holder of higher priority refuses it, or when the popup alarm would open over a
            // screen that forbids it.
            ScreenBase newActiveScreen = (ScreenBase)sender;
            if (newActiveScreen == m_ActiveScreen)
            {
                return;
            }
            bool isChangeScreen = isNewScreenGetLockControl(newActiveScreen);
            if (!isChangeScreen)
            {
                return;
            }
            if (newActiveScreen.ScreenName == "ScrPopupAlarm" && m_ActiveScreen != null && m_ActiveScreen.isForbidPopUpAlarm())
            {
                return;
            }
            // Any lock is released before the switch, including a lock held by the screen being
            // shown.
            UnLockPreScreen();
            if (m_ActiveScreen != null)
            {
                // When isPreScreenRefresh is true the previous screen is not hidden.
                if (!isPreScreenRefresh)
                    m_ActiveScreen.setScreenHide(m_ActiveScreen);
            }
            newActiveScreen.setScreenShow(newActiveScreen);
            m_ActiveScreen = newActiveScreen;

            // Pops until the screen is gone, removing it and every entry above it. From [A, B, C],
            // switching to B pops C and B and then pushes B, which gives [A, B]. Switching to D
            // gives [A, B, C, D].
            while (m_ActiveScreenStack.Contains(m_ActiveScreen))
            {
                m_ActiveScreenStack.Pop();
            }
            m_ActiveScreenStack.Push(m_ActiveScreen);
            RaiseActiveScreenChanged();
        }

        private void DoBackPreScreen(object sender, EventArgs e)
        {
            // The lock is released even when there is no screen to go back to.
            UnLockPreScreen();
            if (m_ActiveScreenStack.Count <= 1)
            {
                return;
            }
            // The top entry is hidden and the one below it becomes active. From [A, B, C] this
            // shows B and leaves [A, B].
            ScreenBase currentScreen = m_ActiveScreenStack.Pop();
            ScreenBase newActiveScreen = m_ActiveScreenStack.Peek();
            currentScreen.setScreenHide(currentScreen);
            newActiveScreen.setScreenShow(newActiveScreen);
            m_ActiveScreen = newActiveScreen;
            RaiseActiveScreenChanged();
        }

        /// <summary>
        /// The lock clears only when the sender could take it, which means it holds the lock or has
        /// equal or higher priority. Unlike UnLockPreScreen, this does not call UnLockScreen on the
        /// holder.
        /// </summary>
        private void DoUnLockScreen(object sender, ScreenBase e)
        {
            if (!bScreenLocked)
            {
                return;
            }
            ScreenBase screen = (ScreenBase)sender;
            if (isNewScreenGetLockControl(screen))
            {
                m_LockScreen = null;
            }
        }

        /// <summary>
        /// A sender that cannot take the lock is ignored. Otherwise the current holder is released
        /// through UnLockScreen, even when it is the sender, and the sender becomes the holder.
        /// </summary>
        private void DoLockScreen(object sender, ScreenBase e)
        {
            ScreenBase screen = (ScreenBase)sender;
            if (!isNewScreenGetLockControl(screen))
            {
                return;
            }
            UnLockPreScreen();
            m_LockScreen = screen;
        }

        private void DoExitScreen(object sender, System.EventArgs e)
        {
            string tName = sender.GetType().Name;

            // The match is on the exact runtime type name, so a subclass of Scr_CustomXml falls to
            // the default branch.
            switch (tName)
            {
                case "Scr_CustomXml":
                    // For Scr_CustomXml, the screen steps back only while the popup custom XML
                    // screen is on top of the stack, whichever instance sent the exit.
                    if (m_ActiveScreenStack.Peek() != m_Scr_PopupCustomXML)
                        return;

                    DoBackPreScreen(sender, e);
                    // The menu change request with ".." is raised only in this branch.
                    RaiseChangeFenu(sender, new ScreenBase.HintEventArgs(".."));
                    break;
                default:
                    DoBackPreScreen(sender, e);
                    break;
            }
        }

        private void DoExitScreenWithoutFenu(object sender, System.EventArgs e)
        {
            string tName = sender.GetType().Name;

            // Only Scr_CustomXml senders are handled, and they step back without a menu change.
            // Other types are ignored.
            switch (tName)
            {
                case "Scr_CustomXml":
                    if (m_ActiveScreenStack.Peek() != m_Scr_PopupCustomXML)
                        return;

                    DoBackPreScreen(sender, e);
                    break;
            }
        }
        // Bubble Method
        private void RaiseShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            if (DoShowHelp != null)
            {
                DoShowHelp(sender, e);
            }
        }

        private void RaiseReadInput(object sender, ScreenBase e)
        {
            if (DoReadInput != null)
            {
                // Subscribers get the manager so they can call SetInputLine before the stored
                // value is read. That is why the screen's ReadInputLine comes after them.
                DoReadInput(sender, this);
            }
            e.ReadInputLine(m_szInputLineValue);
        }

        private void RaiseBrowserAction(object sender, ActionEventArgs e)
        {
            if (DoBrowserAction != null)
            {
                DoBrowserAction(sender, e);
            }
        }

        private void RaisePutHint(object sender, ScreenBase.HintEventArgs e)
        {
            if (DoPutHint != null)
            {
                DoPutHint(sender, e);
            }
        }

        private void RaiseChangeFenuButton(object sender, ScreenBase.FenuEventArgs e)
        {
            if (DoChangeFenuButton != null)
            {
                DoChangeFenuButton(sender, e);
            }
        }

        private void RaiseChangeFenu(object sender, ScreenBase.HintEventArgs e)
        {
            if (DoChangeFenu != null)
            {
                DoChangeFenu(sender, e);
            }
        }

        private void RaiseActiveScreenChanged()
        {
            if (ActiveScreenChanged != null)
            {
                ActiveScreenChanged(m_ActiveScreen);
            }
        }

        private string ReadInputLine()
        {
            if (DoReadInput != null)
            {
                DoReadInput(this, this);
            }
            return m_szInputLineValue;
        }

        // Relative Action
        private void ShowProgramOrFile(object sender, EventArgs e)
        {
            // The choice is made by the active screen's runtime type name. The text editor case
            // also switches the menu with ChangeFenuDependOnType.
            if (ActiveScreen.GetType().Name == "Scr_TxtEditor")
            {
                RaiseBrowserAction(this,new Calleno.OpenCNC.Forms.ActionEventArgs("ShowProgramFileMang"));
                CustomApi.ChangeFenuDependOnType("ProgramFileMang", 0);
            }
            else
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuProgram"));

        }

        private void SwitchPlugin(object sender, ActionEventArgs e)
        {
            // The plugin name is e.Action without its first 13 characters. A shorter Action throws
            // ArgumentOutOfRangeException, which the catch below does not handle.
            String szPluginName = e.Action.Substring(13);
            ScreenBase newScreen = null;
            try
            {
                newScreen = m_PluginScreen[szPluginName];
                newScreen.RaiseSwitchScreen();
            }
            catch (KeyNotFoundException)
            {
                // This shows when no plugin screen is registered under the name.
                ShowMessageBox.Show("Please check the custom xml exist or your plugin.config path is correct!");
            }
        }

        private void ScreenSaver_MouseAndKeyHandle()
        {
            if(MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
        }
        private void COMPAction(object sender, ActionEventArgs e)
        {
            ExtCompManager.ProcessAction(sender, e);
        }
        #region Lock Function
        /// <summary>
        /// Returns true when nothing is locked, when the candidate already holds the lock, or when
        /// its priority is not below the holder's.
        /// </summary>
        private bool isNewScreenGetLockControl(ScreenBase newScreen)
        {
            if (m_LockScreen == null)
                return true;
            if (newScreen == m_LockScreen)
                return true;
            if (isNewScreenHaveHigherPriority(newScreen, m_LockScreen))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Compares the priority enum values. Equal priority counts as higher, so with both at the
        /// same value the new screen wins.
        /// </summary>
        private bool isNewScreenHaveHigherPriority(ScreenBase newScreen, ScreenBase oldScreen)
        {
            ScreenBase.ScreenPriority newScreenPriority = newScreen.LockScreenPriority;
            ScreenBase.ScreenPriority oldScreenPriority = oldScreen.LockScreenPriority;
            if (newScreenPriority < oldScreenPriority)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The holder is told through UnLockScreen before the field is cleared. Without a lock this
        /// does nothing.
        /// </summary>
        private void UnLockPreScreen()
        {
            if (bScreenLocked)
            {
                m_LockScreen.UnLockScreen();
                m_LockScreen = null;
            }
        }
        #endregion
        #endregion
    }

}
