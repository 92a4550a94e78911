// Stand-in: the kernel's resource map. Locale is the language of the texts, kept in memory; the
// resource directories added are kept in order. The kernel's resource files are not read: texts come
// from plain "key=text" lines in Common\ResMap.txt of each directory (the directory added last searched
// first). Lookup gives its key back where no file holds the key,
// and RemoteLookup finds nothing (null).
using System.Collections.Generic;
using System.IO;

namespace Calleno.OpenCNC
{
    public static partial class ResMap
    {
        private static int m_nLocale;
        private static readonly List<string> m_ResDirs = new List<string>();
        private static Dictionary<string, string> m_Texts;

        public static int Locale
        {
            get { return m_nLocale; }
            set { m_nLocale = value; }
        }

        /// <summary>Adds a resource directory; the last one added is searched first.</summary>
        public static void AddRes(string szDir)
        {
            lock (m_ResDirs) { m_ResDirs.Insert(0, szDir); m_Texts = null; }
        }

        public static string Lookup(string szKey)
        {
            string szText;
            lock (m_ResDirs)
            {
                if (m_Texts == null)
                    m_Texts = ReadTexts();
                return m_Texts.TryGetValue(szKey, out szText) ? szText : szKey;
            }
        }

        private static Dictionary<string, string> ReadTexts()
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            List<string> dirs = new List<string>(m_ResDirs);
            if (dirs.Count == 0)
                dirs.Add(Root);
            foreach (string szDir in dirs)
            {
                string szFile = szDir + "\\Common\\ResMap.txt";
                if (!File.Exists(szFile))
                    continue;
                foreach (string szLine in File.ReadAllLines(szFile))
                {
                    int nEq = szLine.IndexOf('=');
                    if (nEq > 0 && !texts.ContainsKey(szLine.Substring(0, nEq)))
                        texts[szLine.Substring(0, nEq)] = szLine.Substring(nEq + 1);
                }
            }
            return texts;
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
