using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Calleno.MMICommon
{
    /// <summary>
    /// What the operation log shows for one event ID: the text of each data value, the code of
    /// each action name (upper case), and the format used for other values ({0} is the data).
    /// </summary>
    public class IDInfo
    {
        public Dictionary<ushort, string> DataTable = new Dictionary<ushort, string>();
        public Dictionary<string, ushort> NameTable = new Dictionary<string, ushort>();
        public string Default = null;
    }

    /// <summary>
    /// The operation-log table, read once from the resource file \Common\LogTable.xml:
    /// &lt;LogTable&gt;&lt;ID Value="0x1005" Default="Action {0}"&gt;&lt;Data Value="1" Name="CycleStart"&gt;Cycle start&lt;/Data&gt;&lt;/ID&gt;&lt;/LogTable&gt;.
    /// Without the file the table is empty and the log shows raw codes.
    /// </summary>
    public class LogTableReader
    {
        public Dictionary<ushort, IDInfo> LogTable = new Dictionary<ushort, IDInfo>();

        public LogTableReader()
        {
            string szFile = Paths.Res.RePath(@"\Common\LogTable.xml");
            if (!File.Exists(szFile))
                return;
            XmlDocument doc = new XmlDocument();
            using (StreamReader reader = new StreamReader(szFile))
                doc.Load(reader);
            foreach (XmlElement id in doc.DocumentElement.SelectNodes("ID"))
            {
                IDInfo info = new IDInfo();
                if (id.HasAttribute("Default"))
                    info.Default = id.GetAttribute("Default");
                foreach (XmlElement data in id.SelectNodes("Data"))
                {
                    ushort nValue = ParseNumber(data.GetAttribute("Value"));
                    info.DataTable[nValue] = data.InnerText;
                    if (data.HasAttribute("Name"))
                        info.NameTable[data.GetAttribute("Name").ToUpper()] = nValue;
                }
                LogTable[ParseNumber(id.GetAttribute("Value"))] = info;
            }
        }

        private static ushort ParseNumber(string szValue)
        {
            if (szValue.StartsWith("0x") || szValue.StartsWith("0X"))
                return Convert.ToUInt16(szValue.Substring(2), 16);
            return Convert.ToUInt16(szValue);
        }
    }
}
