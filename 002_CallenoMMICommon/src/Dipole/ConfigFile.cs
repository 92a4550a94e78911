/*
 * Reads and writes single values in the Dipole settings XML file at a fixed DiskC path. When no
 * file exists, both accessors first create a default one: a DipoleInfo root with empty
 * KernelServer and TimeOut elements. If the file still cannot be found, they give up quietly. Any
 * exception while loading, querying or saving is caught and reported through a message box, so
 * callers never see it.
 */
using System.Xml;
using Calleno.MMICommon;

namespace Calleno.MMICommon.Dipole
{
    public class ConfigFile
    {
        private static string m_szConfigFilePath = "";

        static ConfigFile()
        {
            m_szConfigFilePath = "\\DiskC\\Shared\\DOTNET\\DipoleSettings.xml";
        }

        public static void SetConfigNodeValue(string szTarget, string szValue)
        {
            //if Config file not exist,than new a file and reinitial it.
            try
            {
                if (false == System.IO.File.Exists(m_szConfigFilePath))
                {
                    InitialConfigNodeValue(m_szConfigFilePath);
                }

                // File creation can fail without an exception reaching here, because
                // InitialConfigNodeValue catches its own errors, so existence is checked again.
                if (false == System.IO.File.Exists(m_szConfigFilePath))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(m_szConfigFilePath);
                XmlElement root = doc.DocumentElement;
                // The XPath is absolute, so a file whose root is not DipoleInfo yields null here
                // and the next call throws into the catch below.
                XmlElement MyElement = (XmlElement)root.SelectSingleNode("/DipoleInfo");

                // GetElementsByTagName searches all descendants, so a nested match counts too.
                // Only the first match is updated; with no match, a new element is appended as the
                // last child.
                if (MyElement.GetElementsByTagName(szTarget).Count != 0)
                {
                    MyElement.GetElementsByTagName(szTarget).Item(0).InnerText = szValue;
                }
                else
                {
                    XmlElement Itemnew = doc.CreateElement(szTarget);
                    Itemnew.InnerText = szValue;
                    MyElement.InsertAfter(Itemnew, MyElement.LastChild);
                }
                doc.Save(m_szConfigFilePath);
            }
            catch
            {
                Calleno.MMICommon.ShowMessageBox.Show("Error: Scr_NetConn => SetConfigNodeValue " + m_szConfigFilePath);
            }
        }

        /// <summary>
        /// Returns the text of the first element named szTarget under DipoleInfo. It returns an
        /// empty string when the file or the element is missing or the read fails.
        /// </summary>
        public static string GetConfigNodeValue(string szTarget)
        {
            string szValue = "";
            try
            {
                if (false == System.IO.File.Exists(m_szConfigFilePath))
                {
                    InitialConfigNodeValue(m_szConfigFilePath);
                }
                if (false == System.IO.File.Exists(m_szConfigFilePath))
                {
                    return szValue;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(m_szConfigFilePath);
                XmlElement root = doc.DocumentElement;
                XmlElement MyElement = (XmlElement)root.SelectSingleNode("/DipoleInfo");

                if (MyElement.GetElementsByTagName(szTarget).Count != 0)
                {
                    szValue = MyElement.GetElementsByTagName(szTarget).Item(0).InnerText;
                }
            }
            catch
            {
                Calleno.MMICommon.ShowMessageBox.Show("Error: Scr_NetConn => GetConfigNodeValue " + m_szConfigFilePath);
            }
            return szValue;
        }

        private static void InitialConfigNodeValue(string szPath)
        {
            // A null encoding makes the writer use UTF-8. No XML declaration is written, and the
            // CRLF and tab strings only lay the file out readably.
            XmlTextWriter w = new XmlTextWriter(szPath, null);
            try
            {
                w.WriteStartElement("DipoleInfo");
                w.WriteString("\r\n");
                w.WriteString("\t");

                w.WriteStartElement("KernelServer");
                w.WriteEndElement();

                w.WriteString("\r\n");
                w.WriteString("\t");

                w.WriteStartElement("TimeOut");
                w.WriteEndElement();

                w.WriteString("\r\n");
                w.WriteEndElement();
                w.WriteString("\r\n");
                w.Close();
            }
            catch
            {
                if (w != null)
                {
                    w.Close();
                }
            }
        }
    }
}
