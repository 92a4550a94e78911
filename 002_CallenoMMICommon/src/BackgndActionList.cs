/*
 * Loads background action lists from an XML file and, when polled, raises DoFenuAction once for
 * each action string of the list whose VALUE matches PLC R register 5998. Load_Backgnd_File passes
 * each ACTIONLIST element to add_action_list, which fills a static list shared by all instances.
 * check_action reads the register once and fires the actions of the first matching list only, in
 * file order. The constructor replaces that static list, so creating another instance discards
 * lists loaded earlier; loading must come after construction and before polling.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;
using System.IO;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.ActionListClass;
using CNC = Calleno.OpenCNC.Cnc;

namespace Calleno.MMICommon
{
    public class BackgndActionList
    {
        //R5998: 機床運行中自動執行Fenuc Programmable Soft Panel 自動執行對應之Function Key Macro ...

        private const int m_nR_ActionList = 5998; 

        public delegate void DoFenuActionHandler(object sender, ActionEventArgs e);
        private DoFenuActionHandler br;
        /// <summary>
        /// Add and remove are synchronized, so handlers subscribed from different threads are not
        /// lost when the multicast delegate br is rebuilt.
        /// </summary>
        public event DoFenuActionHandler DoFenuAction
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                br += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                br -= value;
            }
        }
        public BackgndActionList()
        {
            m_backgnd_action_list = new List<ActionList>();
        }
        /// <summary>
        /// A missing file is ignored without error. Read or parse failures are rethrown as a new
        /// Exception carrying the original's full text. Only direct children of the root element
        /// named ACTIONLIST are read.
        /// </summary>
        public void Load_Backgnd_File(string Filename)
        {
            if (File.Exists(Filename))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the loader does not fetch external DTDs or entities
                    // referenced by the file.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(Utility.StreamReader(Filename, "FILE_PASSWORD_PLACEHOLDER"));
                    XmlNode componentNode = xmlDoc.DocumentElement;
                    for (int i = 0; i < componentNode.ChildNodes.Count; i++)
                    {
                        XmlNode xmlNode = componentNode.ChildNodes[i];
                        if (Str.Equ(xmlNode.Name, "ACTIONLIST"))
                        {
                            add_action_list(xmlNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Load Backgnd ActionList Failure:" + ex.ToString());
                }
            }

        }
        public void check_action()
        {
            // The register is read once, so every list is compared with the same value. The
            // comparison is exact string equality: a value of 3 matches VALUE "3" but not "03" or
            // " 3".
            int value = Cnc.PLC.RRegister[m_nR_ActionList];

            for (int i = 0; i < m_backgnd_action_list.Count; i++)
            {
                ActionList my_action_list = m_backgnd_action_list[i];
                try {
                    if(value.ToString() == my_action_list.Value)
                    {
                        for (int j = 0; j < my_action_list.Actions.Count; j++)
                        {
                            String my_action = my_action_list.Actions[j];
                            // Any exception inside the loop, including one thrown by a handler, is
                            // rethrown wrapped with its text.
                            br(this, new ActionEventArgs(my_action));
                        }
                        // Stops after the first match, so a later list with the same VALUE never
                        // fires.
                        break;
                    }
                }
                catch(Exception ex)
                {
                    throw new Exception("Check Backgnd ActionList Failure:" + ex.ToString());
                }
                
            }    
            
        }
        /// <summary>
        /// Takes VALUE text (a later VALUE overrides an earlier one) and ACTION elements both
        /// directly and inside ACTIONS, keeping document order. A list with no value or no actions
        /// is dropped without error.
        /// </summary>
        private void add_action_list(XmlNode xmlNode)
        {
            string value = "";
            List<string> Actions = new List<string>();
            for (int j = 0; j < xmlNode.ChildNodes.Count; j++)
            {
                XmlNode ChildxmlNode = xmlNode.ChildNodes[j];
                
                if (Str.Equ(ChildxmlNode.Name, "VALUE"))
                {
                    value = ChildxmlNode.InnerText;
                    
                }else if (Str.Equ(ChildxmlNode.Name, "ACTION"))
                {
                    Actions.Add(ChildxmlNode.InnerText);
                }
                else if (Str.Equ(ChildxmlNode.Name, "ACTIONS"))
                {
                    for (int k = 0; k < ChildxmlNode.ChildNodes.Count; k++)
                    {
                        XmlNode ActionxmlNode = ChildxmlNode.ChildNodes[k];
                        if (Str.Equ(ActionxmlNode.Name, "ACTION"))
                        {
                            Actions.Add(ActionxmlNode.InnerText);
                        }
                    }
                }
            }
            if (value.Length == 0 || Actions.Count == 0)
                return;

            ActionList action_list = new ActionList(value,Actions);
            m_backgnd_action_list.Add(action_list);
            
        }
        /// <summary>
        /// Static, so every instance reads and appends to the same collection.
        /// </summary>
        private static List<ActionList> m_backgnd_action_list;
    }
}
