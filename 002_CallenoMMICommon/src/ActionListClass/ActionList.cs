/*
 * Holds a string value together with its own copy of a list of action strings, and exposes both
 * through read-only properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Calleno.MMICommon.ActionListClass
{
    public class ActionList
    {
        private string m_szValue;
        private List<string> m_szActionList;

        public string Value
        {
            get { return m_szValue; }
        }

        public List<string> Actions
        {
            get { return m_szActionList; }
        }
        public ActionList(string szAction, List<string> al)
        {
            m_szValue = szAction;
            m_szActionList = new List<string>();
            // The caller's list is copied, so later changes to al do not show up in Actions; a
            // null al throws at al.ToArray().
            m_szActionList.AddRange(al.ToArray());
        }
    }
}
