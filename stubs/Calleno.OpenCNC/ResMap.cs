// Stand-in: the kernel's resource map. Locale is the language of the texts, kept in memory; the
// resource directories added are kept in order. No resource holds a text here (the kernel's resource
// files are not read), so Lookup gives its key back and RemoteLookup finds nothing (null).
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class ResMap
    {
        private static int m_nLocale;
        private static readonly List<string> m_ResDirs = new List<string>();

        public static int Locale
        {
            get { return m_nLocale; }
            set { m_nLocale = value; }
        }

        /// <summary>Adds a resource directory; the last one added is searched first.</summary>
        public static void AddRes(string szDir)
        {
            lock (m_ResDirs) { m_ResDirs.Insert(0, szDir); }
        }

        public static string Lookup(string szKey)
        {
            return szKey;
        }

        /// <summary>The text of a key in the remote kernel's resources; null where none holds it.</summary>
        public static string RemoteLookup(string szKey)
        {
            return null;
        }

        /// <summary>The Common folder of the resource directory searched first.</summary>
        public static string CommonDirectory
        {
            get { return Root + "\\Common"; }
        }

        /// <summary>The folder of the locale's language (0 CHT, 1 CHS, others ENG) in that directory.</summary>
        public static string LocaleDirectory
        {
            get { return Root + "\\" + (m_nLocale == 0 ? "CHT" : m_nLocale == 1 ? "CHS" : "ENG"); }
        }

        private static string Root
        {
            get { lock (m_ResDirs) { return m_ResDirs.Count > 0 ? m_ResDirs[0] : "\\DiskC\\OCRes"; } }
        }
    }
}
