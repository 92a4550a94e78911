/*
 * Declares what each plugin exposes to the MMI: a screen plus name, version and description
 * strings. A separate service contract lets the MMI list, add, remove, load and unload plugins by
 * name.
 */
using Calleno.MMICommon;

namespace Calleno.IPlugins
{
    /// <summary>
    /// plugin的介面，每個plugin在實作的時候都必須要實作該介面
    /// 該介面定義了plugin的name，畫面屬性等，MMI本身會使用到的基本屬性
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// plugin的具體實作
        /// </summary>
        ScreenBase PluginScreen { get; set; }

        /// <summary>
        /// plugin的版本
        /// </summary>
        string PluginVersion { get; set; }

        /// <summary>
        /// plugin的描述
        /// </summary>
        string PluginDescription { get; set; }

        /// <summary>
        /// plugin的name
        /// </summary>
        string PluginName { get; set; }
    }

    /// <summary>
    /// 名字為Service，因為會需要做一些諸如Add plugin,remove plugin,load plugin之類的操作
    /// 這些操作，具體到plugin本身是木有意義的，但是在MMI端會有用處
    /// </summary>
    public interface IPluginService
    {
        string[] GetAllPluginNames();
        bool Contains(string szPluginName);
        bool UnLoadPlugin(string szPluginName);
        IPlugin GetPlugin(string szPluginName);
        void RemovePlugin(string szPluginName);
        /// <summary>
        /// A plugin is registered by its type and assembly names given as strings, not by an
        /// instance.
        /// </summary>
        void AddPlugin(string szPluginName, string szPluginType, string szAssembly, string szDescription);
        bool LoadPlugin(string szPluginName);
        void LoadAllPlugin();
    }
}
