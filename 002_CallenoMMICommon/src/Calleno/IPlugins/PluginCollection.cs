/*
 * Plain data holder whose public string fields describe one plugin entry.
 */
using System;

namespace Calleno.IPlugins
{
    public class PluginCollection
	{
        // Class Required Field(s)
        public string ID;
		public string Name;
		public string Type;
		public string File;
		public string Description;
        public string Directory;
	}
}
