/*
 * Keeps a registry of plugins described in Plugin.config files found under each resource root,
 * keyed by a descriptor holding name, type, file, description and directory. The constructor
 * gathers the config paths and reads every Plugin element into the registry with a null instance.
 * LoadPlugin or LoadAllPlugin later loads the assembly and creates the instance, which GetPlugin
 * then returns. AddPlugin and RemovePlugin edit and save the config files themselves without
 * changing the in-memory registry. Errors in these methods are caught and shown in a message box
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;

namespace Calleno.IPlugins
{
    public class PluginService : IPluginService 
    {
        #region atrribute
        /// <summary>
        /// Maps each descriptor to its created instance, or to null until it is loaded; because
        /// keys are descriptor objects, lookups by name scan the keys and compare Name, and
        /// GetPluginSections keeps those names unique.
        /// </summary>
        Dictionary<PluginCollection, IPlugin> m_Plugins = new Dictionary<PluginCollection, IPlugin>();
        /// <summary>
        /// A single document reused by every method; each method loads a config file into it before
        /// reading or editing, so nothing carries over between calls.
        /// </summary>
        XmlDocument m_Doc = new XmlDocument();
        /// <summary>
        /// Full paths of the config files that exist, in resource-root order; this order decides
        /// which file wins when a name is declared twice.
        /// </summary>
        List<string> m_szListPluginconfigpath = new List<string>(); 
        #endregion

        public PluginService()
        {
            // With no resolver set, external references such as DTDs in the config files are not
            // fetched during Load.
            m_Doc.XmlResolver = null;

            // When plugins are disabled, the path list stays empty, so the registry is empty and
            // AddPlugin, RemovePlugin and the loaders have nothing to work on.
            if (Calleno.MMICommon.Machine.isEnablePlugIn == false)
            {
                return;
            }

            for (int i = 0; i < MMICommon.Paths.Res.ListRes.Count; i++)
            {
                // Roots without the file are skipped silently.
                if (File.Exists(Calleno.MMICommon.Paths.Res.ListRes[i] + "\\Common\\Plugin\\Config\\Plugin.config"))
                {
                    m_szListPluginconfigpath.Add(Calleno.MMICommon.Paths.Res.ListRes[i] + "\\Common\\Plugin\\Config\\Plugin.config");
                }
            }
            // Must run after the path list is filled, since it reads only those files.
            this.GetPluginSections();        
        }

        #region public method
        /// <summary>
        /// Add new plugin 
        /// </summary>
        /// <param name="szPluginname">plugin name</param>
        /// <param name="szPluginType">type name</param>
        /// <param name="szPluginfile">plugin's file path </param>
        /// <param name="szPlugindescription">plugin's description</param>
        public void AddPlugin(string szPluginname, string szPluginType, string szPluginfile, string szPlugindescription)
        {
            // Appends a Plugin element with the four attributes to every Plugins child of the root
            // in every config file, with no check for an existing name, so a name can end up in
            // several files; the registry is not updated, so the plugin appears only to a
            // PluginService created afterwards.
            try
            {
                for (int i = 0; i < m_szListPluginconfigpath.Count; i++)
                {
                    m_Doc.Load(m_szListPluginconfigpath[i]);
                    XmlNode Node_Root = m_Doc.DocumentElement;
                    XmlNodeList NodeList_Root = Node_Root.ChildNodes;
                    for (int j = 0; j < NodeList_Root.Count; j++)
                    {
                        XmlNode Node = NodeList_Root[j];
                        if (Node.Name == "Plugins")
                        {
                            XmlElement element_Plugin = m_Doc.CreateElement("Plugin");

                            XmlAttribute atb_Plugin_name = m_Doc.CreateAttribute("Name");
                            atb_Plugin_name.Value = szPluginname;
                            element_Plugin.SetAttributeNode(atb_Plugin_name);

                            XmlAttribute atb_Plugin_type = m_Doc.CreateAttribute("Type");
                            atb_Plugin_type.Value = szPluginType;
                            element_Plugin.SetAttributeNode(atb_Plugin_type);

                            XmlAttribute atb_Plugin_file = m_Doc.CreateAttribute("File");
                            atb_Plugin_file.Value = szPluginfile;
                            element_Plugin.SetAttributeNode(atb_Plugin_file);

                            XmlAttribute atb_Plugin_description = m_Doc.CreateAttribute("Description");
                            atb_Plugin_description.Value = szPlugindescription;
                            element_Plugin.SetAttributeNode(atb_Plugin_description);
                            Node.AppendChild(element_Plugin);
                        }
                    }
                    // Each file is saved right after it is edited; an exception in one file skips
                    // the remaining files, but files already saved stay changed.
                    m_Doc.Save(m_szListPluginconfigpath[i]);
                }

            }
            catch (Exception ex)
            {
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// remove plugin according to its name 
        /// </summary>
        /// <param name="szPluginname">plugin name</param>
        public void RemovePlugin(string szPluginname)
        {
            try
            {
                // Walks the files from last to first, removes every Plugin element whose Name
                // matches in each file, and saves each file; the registry is left untouched.
                for (int i = m_szListPluginconfigpath.Count - 1; i >= 0; i--)
                {
                    m_Doc.Load(m_szListPluginconfigpath[i]);
                    XmlNode Node_Root = m_Doc.DocumentElement;
                    XmlNodeList NodeList_Root = Node_Root.ChildNodes;
                    for (int j = 0; j < NodeList_Root.Count; j++)
                    {
                        XmlNode Node = NodeList_Root[j];
                        if (Node.Name == "Plugins")
                        {
                            XmlNodeList NodeList_Plugin = Node.ChildNodes;
                            if (NodeList_Plugin.Count > 0)
                            {
                                // Walks backward so that removing a child does not shift the
                                // children still to be visited.
                                for (int k = NodeList_Plugin.Count - 1; k >= 0; k--)
                                {
                                    // Children that are not elements, such as comments, fail the
                                    // cast and are skipped.
                                    XmlElement element_Plugin = NodeList_Plugin[k] as XmlElement;
                                    if (element_Plugin != null && element_Plugin.GetAttribute("Name") == szPluginname)
                                    {
                                        Node.RemoveChild(element_Plugin);
                                    }
                                }
                            }
                        }
                    }
                    m_Doc.Save(m_szListPluginconfigpath[i]);
                }
            }
            catch (Exception ex)
            {
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Get plugin class according to its name 
        /// </summary>
        /// <param name="szPluginname">plugin name</param>
        /// <returns>plugin's class</returns>
        public IPlugin GetPlugin(string szPluginname)
        {
            // Returns null both for unknown names and for known plugins not yet loaded; since
            // GetPluginSections keeps names unique, at most one key matches.
            IPlugin ip = null;
            try
            {
                foreach (PluginCollection pluginname in m_Plugins.Keys)
                {
                    if (pluginname.Name == szPluginname)
                    {
                        ip = m_Plugins[pluginname];
                    }
                }
            }
            catch (Exception ex)
            {
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }
            return ip;
        }

        /// <summary>
        /// Get all plugin name
        /// </summary>
        /// <returns></returns>
        public Dictionary<PluginCollection, IPlugin> GetAllPlugin()
        {
            // Returns the live dictionary, not a copy, so changes a caller makes affect this
            // service.
            return m_Plugins;
        }

        /// <summary>
        /// Load all Plugins
        /// </summary>
        public void LoadAllPlugin()
        {
            try
            {
                // Iterates over a copy because assigning m_Plugins[key] while enumerating
                // m_Plugins' own keys can invalidate the enumerator; every plugin is reloaded,
                // replacing any existing instance, and the first failure stops the rest.
                Dictionary<PluginCollection, IPlugin> nTemp = new Dictionary<PluginCollection, IPlugin>(m_Plugins);
                foreach (PluginCollection pluginname in nTemp.Keys)
                {
                    // Directory ends with a backslash, so plain concatenation with File gives the
                    // full path.
                    Assembly DLL_File = Assembly.LoadFrom(pluginname.Directory + pluginname.File);
                    // An unknown type name makes GetType return null, so CreateInstance throws,
                    // and a type that does not implement IPlugin fails the cast; both cases land
                    // in the catch below.
                    Type FormType = DLL_File.GetType(pluginname.Type); // Get the form type from the dll - using its name
                    IPlugin ip = (IPlugin)Activator.CreateInstance(FormType);	//Create new object as specified in the class and save it to our reference IPlugin ip
                    m_Plugins[pluginname] = ip;
                }
            }
            catch (Exception ex)
            {
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Load plugin by its name
        /// </summary>
        /// <param name="szPluginname">plugin's name</param>
        /// <returns>is loaded</returns>
        public bool LoadPlugin(string szPluginname)
        {
            // Stays false when no name matches or when loading throws; loading an already loaded
            // plugin replaces its instance.
            bool isLoaded = false;
            try
            {
                foreach (PluginCollection pluginname in m_Plugins.Keys)
                {
                    if (pluginname.Name == szPluginname)
                    {
                        Assembly DLL_File = Assembly.LoadFrom(pluginname.Directory + pluginname.File);
                        Type FormType = DLL_File.GetType(pluginname.Type); // Get the form type from the dll - using its name
                        IPlugin ip = (IPlugin)Activator.CreateInstance(FormType);	//Create new object as specified in the class and save it to our reference IPlugin ip
                        m_Plugins[pluginname] = ip;
                        isLoaded = true;
                        // Leaving right after the assignment means the modified dictionary is not
                        // enumerated any further.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                isLoaded = false;
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }
            return isLoaded;
        }

        /// <summary>
        /// Unload plugin by its name 
        /// </summary>
        /// <param name="szPluginname">plugin's name</param>
        /// <returns>is unloaded</returns>
        public bool UnLoadPlugin(string szPluginname)
        {
            bool isUnloaded = false;
            try
            {
                IPlugin ip = this.GetPlugin(szPluginname);
                isUnloaded = true;
            }
            catch (Exception ex)
            {
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }
            return isUnloaded;
        }

        /// <summary>
        /// Check if plugin names exited
        /// </summary>
        /// <param name="szPluginname">plugin's name</param>
        /// <returns></returns>
        public bool Contains(string szPluginname)
        {
            // Matching is exact and case-sensitive and includes plugins that are not yet loaded.
            List<string> namelist = new List<string>();
            foreach (PluginCollection pluginname in m_Plugins.Keys)
            {
                namelist.Add(pluginname.Name);
            }
            return namelist.Contains(szPluginname);
        }

        /// <summary>
        /// Get array of plugin's name
        /// </summary>
        /// <returns>array of plugin's name</returns>
        public string[] GetAllPluginNames()
        {
            // Returns one name per registry key, loaded or not, in the dictionary's enumeration
            // order.
            List<string> nametlist = new List<string>();
            foreach (PluginCollection pluginname in m_Plugins.Keys)
            {
                nametlist.Add(pluginname.Name);
            }
            return nametlist.ToArray();
        } 
 
        #endregion

        #region private mehtod
        /// <summary>
        /// Get plugin section from Plugin For Support XML File
        /// </summary>
        private void GetPluginSections()
        {
            try
            {
                if (m_szListPluginconfigpath.Count <= 0)
                {
                    return;
                }
                for (int i = 0; i < m_szListPluginconfigpath.Count; i++)
                {
                    // Files are read in path order, and each one replaces the previous content of
                    // the shared document.
                    m_Doc.Load(m_szListPluginconfigpath[i]);

                    XmlNode Node_Root = m_Doc.DocumentElement;
                    XmlNodeList NodeList_Root = Node_Root.ChildNodes;

                    for (int j = 0; j < NodeList_Root.Count; j++)
                    {
                        XmlNode Node = NodeList_Root[j];
                        if (Node.Name == "Plugins")
                        {
                            XmlNodeList NodeList_nPlugin = Node.ChildNodes;
                            if (NodeList_nPlugin.Count > 0)
                            {
                                for (int x = 0; x < NodeList_nPlugin.Count; x++)
                                {
                                    XmlElement element = NodeList_nPlugin[x] as XmlElement;
                                    if (element == null)
                                        continue;

                                    PluginCollection pc = new PluginCollection();

                                    pc.Name = element.GetAttribute("Name");
                                    pc.Type = element.GetAttribute("Type");
                                    pc.File = element.GetAttribute("File");
                                    pc.Description = element.GetAttribute("Description");

                                    // Sets where the assembly is looked up: a config path
                                    // containing \Common\Plugin (compared case-insensitively) uses
                                    // the sibling Dll folder, so
                                    // R\Common\Plugin\Config\Plugin.config gives
                                    // R\Common\Plugin\Dll\, while any other path uses the relative
                                    // Plugin\; Replace rewrites every "Config" substring of the
                                    // directory.
                                    if (m_szListPluginconfigpath[i].ToUpper().IndexOf("\\Common\\Plugin".ToUpper()) < 0)
                                    {
                                        pc.Directory = "Plugin\\";
                                    }
                                    else
                                    {
                                        pc.Directory = Path.GetDirectoryName(m_szListPluginconfigpath[i]).Replace("Config", "Dll\\");
                                    }
                                    // The first file to declare a name wins and later duplicates
                                    // are dropped, which keeps names unique for all the lookups by
                                    // name.
                                    bool issetted = false;
                                    foreach (PluginCollection tempKey in m_Plugins.Keys)
                                    {
                                        if (tempKey.Name == pc.Name)
                                        {
                                            issetted = true;
                                            break;
                                        }
                                    }
                                    if (issetted == false)
                                        m_Plugins.Add(pc, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in one file stops reading of the remaining files, keeping the entries
                // already added.
                Calleno.MMICommon.ShowMessageBox.Show(ex.Message);
            }

        }
        #endregion
    }
}
