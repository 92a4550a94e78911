/*
 * Holds one user's group, name and password with a string-to-bool map; the map starts empty and
 * Password stays empty until set.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.AuthoManagerClass
{
    public class UserData
    {
        public string Group = "";
        public string Name = "";
        public string Password = "";
        /// <summary>
        /// Created empty in the constructor, so it is never null for a constructed UserData.
        /// </summary>
        public Dictionary<string, bool> AuthoDictionary;
        public UserData(string group, string name)
        {
            Group = group;
            Name = name;
            AuthoDictionary = new Dictionary<string, bool>();           
        }

    }
}
