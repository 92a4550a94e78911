/*
 * Creates a PluginService and calls its LoadAllPlugin in the constructor; GetAllPlugin returns the
 * service's current plugin dictionary and keeps the latest one in a field.
 */
using System.Collections.Generic;
using Calleno.IPlugins;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class Plugin
    {
        public Plugin()
        {
            m_Ps = new PluginService();
            m_Ps.LoadAllPlugin(); 
        }

        public Dictionary<PluginCollection, IPlugin> GetAllPlugin()
        {
            m_Plugins = m_Ps.GetAllPlugin();
            return m_Plugins;
        }

        PluginService m_Ps;
        Dictionary<PluginCollection, IPlugin> m_Plugins;
    }
}
