/*
 * Parses storage addresses such as "R100.7" into a type letter, index and bit, reads child values
 * from XML configuration nodes by a case-insensitive path, and moves strings or integers between a
 * parsed Storage and the CNC's R registers or registry variables. AnalysisStorage produces the
 * Storage that the Put and Get methods then dispatch on by its type letter. Any type other than
 * "R" or "L" makes writes do nothing and makes reads report hr -1.
 */
using System;
using System.Xml;
using Calleno.OpenCNC;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class ComApi
    {
        /// <summary>
        /// Common fields shared by the configured controls: the Name value, the created control and
        /// its parsed InvisibleDevice address.
        /// </summary>
        public class ComInfo
        {
            public string name;
            public Control obj;
            public ComApi.Storage invisiStorage;
        }
        public struct Storage
        {
            public string type;
            public int index;
            public int bit;
        }
        public struct StorageString
        {
            /// <summary>
            /// Set to 1 when the type was R or L and a read was made, and to -1 for any other type,
            /// so callers can tell an unconfigured storage from a real empty value.
            /// </summary>
            public int hr;
            public string szVal;
        }
        public struct StorageVal
        {
            public int hr;
            public int nVal;
        }
        /// <summary>
        /// Takes the first character as the type and the rest as "index" or "index.bit", so
        /// "R100.7" gives R, 100, 7 and "L20" gives L, 20, 0. Empty input, a type other than
        /// upper-case R or L, or a number that Convert.ToInt32 rejects all return the default with
        /// an empty type, so callers test type instead of catching errors.
        /// </summary>
        public static Storage AnalysisStorage(string szString)
        {
            Storage storage;
            storage.type = "";
            storage.index = 0;
            storage.bit = 0;

            if (szString.Length == 0)
            {
                return storage;
            }
            string szType = szString.Substring(0, 1);
            string szNum = szString.Substring(1);
            int index;
            int bitIndex = 0;
            if (szType != "R" && szType != "L")
            {
                return storage;
            }
            int dotposition = szNum.IndexOf(".");
            // A dot at position 0, as in "R.5", fails the > 0 test, so the whole remainder goes to
            // Convert.ToInt32, which fails and yields the empty-type default.
            if (szNum.IndexOf(".") > 0)
            {
                try
                {
                    index = Convert.ToInt32(szNum.Substring(0, dotposition));
                    bitIndex = Convert.ToInt32(szNum.Substring(dotposition + 1));
                }
                catch
                {
                    return storage;
                }
            }
            else
            {
                try
                {
                    index = Convert.ToInt32(szNum);
                }
                catch
                {
                    return storage;
                }
            }
            // The fields are assigned only after every parse has succeeded, so a half-parsed
            // address is never returned.
            storage.type = szType;
            storage.index = index;
            storage.bit = bitIndex;
            return storage;
        }
        /// <summary>
        /// Walks childPath one '/'-separated segment at a time and matches each element child by
        /// its lower-cased name through XPath translate, so "NameCol/Length" also finds
        /// &lt;namecol&gt;&lt;LENGTH&gt;. It returns the first match's InnerText at the last
        /// segment, or "" as soon as a segment has no match.
        /// </summary>
        public static string GetNodeVal(XmlNode node, string childPath)
        {
            string[] names = childPath.ToLower().Split('/');
            XmlNode node0;
            for (int i = 0; i < names.Length; i++)
            {
                node0 = node.SelectSingleNode(
                    "*[translate(name(),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = '" + names[i] + "' ] ");
                if (node0 == null) return "";
                if (i == names.Length - 1)
                    return node0.InnerText;
                node = node0;
            }
            return "";
        }
        /// <summary>
        /// Does nothing when the type is neither R nor L, so an empty or unparsed Storage is
        /// ignored without error.
        /// </summary>
        public static void PutStringToStorage(Storage storage, string val)
        {
            if (storage.type == "R")
            {
                Cnc.PLC.RRegister.PutString(storage.index, val);
            }
            else if (storage.type == "L")
            {
                Cnc.RegistryVar.PutString(storage.index, val);
            }
        }
        public static StorageString GetStringFromStorage(Storage storage)
        {
            StorageString retVal;
            retVal.hr = 0; retVal.szVal = "";
            switch (storage.type)
            {
                case "R":
                    retVal.szVal = Cnc.PLC.RRegister.GetString(storage.index);
                    retVal.hr = 1;
                    break;
                case "L":
                    retVal.szVal = Cnc.RegistryVar.GetString(storage.index);
                    retVal.hr = 1;
                    break;
                default:
                    retVal.hr = -1;
                    break;

            }
            return retVal;
        }
        /// <summary>
        /// Uses the same dispatch as GetStringFromStorage but reads the integer through the
        /// register or variable indexer at storage.index.
        /// </summary>
        public static StorageVal GetValFromStorage(Storage storage)
        {
            StorageVal retVal;
            retVal.hr = 0; retVal.nVal = 0;
            switch (storage.type)
            {
                case "R":
                    retVal.nVal = Cnc.PLC.RRegister[storage.index];
                    retVal.hr = 1;
                    break;
                case "L":
                    retVal.nVal = Cnc.RegistryVar[storage.index];
                    retVal.hr = 1;
                    break;
                default:
                    retVal.hr = -1;
                    break;

            }
            return retVal;
        }
    }
}
