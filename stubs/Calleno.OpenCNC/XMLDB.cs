// Stand-in: the kernel's cycle-data store behind the cycle editor. It holds named cycles, each an XML
// block <Cycle Name="X">...</Cycle> (or the empty <Cycle Name="X"/>), in memory, and saves them to or
// loads them from <DatabaseLocation>\<name>.cyc, where they stand under one root element.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Calleno.OpenCNC
{
    public static class XMLDB
    {
        private const string EXTENSION = ".cyc";
        private static readonly Dictionary<string, string> m_Cycles = new Dictionary<string, string>();
        private static readonly List<string> m_Order = new List<string>();

        public static string DatabaseLocation = "";
        public static string SchemaLocation = "";

        /// <summary>Sets the cycle szName to its empty form.</summary>
        public static void newCycleData(string szName)
        {
            Put(szName, "<Cycle Name=\"" + szName + "\"/>");
        }

        /// <summary>The cycle's XML block; its empty form if the store does not hold it.</summary>
        public static string getCycleData(string szName)
        {
            string szXml;
            lock (m_Cycles)
            {
                if (m_Cycles.TryGetValue(szName, out szXml))
                    return szXml;
            }
            return "<Cycle Name=\"" + szName + "\"/>";
        }

        /// <summary>Stores each Cycle block of szXml under its name.</summary>
        public static void putCycleData(string szXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Cycles>" + szXml + "</Cycles>");
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("Cycle"))
            {
                XmlAttribute name = node.Attributes["Name"];
                if (name != null)
                    Put(name.Value, node.OuterXml);
            }
        }

        /// <summary>Writes every cycle held to the file szFile under the root element szRoot.</summary>
        public static void saveCycleData(string szFile, string szRoot)
        {
            using (StreamWriter writer = new StreamWriter(DatabaseLocation + "\\" + szFile + EXTENSION))
            {
                writer.WriteLine("<" + szRoot + ">");
                lock (m_Cycles)
                {
                    foreach (string szName in m_Order)
                        writer.WriteLine(m_Cycles[szName]);
                }
                writer.WriteLine("</" + szRoot + ">");
            }
        }

        /// <summary>Replaces what is held with the cycles of the file szFile; a missing file changes nothing.</summary>
        public static void loadCycleData(string szFile)
        {
            string szPath = DatabaseLocation + "\\" + szFile + EXTENSION;
            if (!File.Exists(szPath))
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(szPath);
            lock (m_Cycles)
            {
                m_Cycles.Clear();
                m_Order.Clear();
            }
            putCycleData(doc.DocumentElement.InnerXml);
        }

        private static void Put(string szName, string szXml)
        {
            lock (m_Cycles)
            {
                if (!m_Cycles.ContainsKey(szName))
                    m_Order.Add(szName);
                m_Cycles[szName] = szXml;
            }
        }
    }
}
