/*
 * Loads the servo-driver configuration XML for each vendor and turns its tuning sections into
 * `TunningCommand` lookups. `ServoCmdInfo.AttachConfiguration` scans the `Common` folder of every
 * standard resource root for `Configuration_<id>.xml` files and registers one `DrvConfig` per
 * numeric ID, keeping the first one found. `DrvConfig` builds its function and parameter tables
 * only when first asked for them, resolving each entry against the `Parameter/Category/Item`
 * definitions in the same document. The static getters index by vendor ID, so a vendor not
 * registered by `AttachConfiguration` throws `KeyNotFoundException`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.OpenCNC.SerialServoEnum;
using Calleno.MMICommon;
using Calleno.MMICommon.TunningClass;

namespace Calleno.MMICommon
{
    //用於快取單個驅動配置XML的類
    public class DrvConfig
    {
        public int VenderID;
        public XmlDocument Config = null;

        /// <summary>
        /// Stays null until first requested, then holds the parsed table for later calls.
        /// </summary>
        private Dictionary<string, TunningCommand> m_ATFuncTable = null;//方程式的Command List
        private Dictionary<string, TunningCommand> m_ATParaTable = null;//參數表的Command List


        //初始化參數
        public DrvConfig(int id, XmlDocument file)
        {
            VenderID = id;
            Config = file;
        }


        //獲取方程式表的Command list
        public Dictionary<string, TunningCommand> GetFunTable()
        {
            if (m_ATFuncTable == null)
            {
                // Parsing happens once. A failed parse is not retried, and the table keeps
                // whatever entries were added before the error.
                ParseNode("Configuration/Profile/Tuning/FunctionItems", ref m_ATFuncTable);
            }
            return m_ATFuncTable;
        }

        //獲取參數表的Command list
        public Dictionary<string, TunningCommand> GetParaTable()
        {
            if (m_ATParaTable == null)
            {
                ParseNode("Configuration/Profile/Tuning/TunedParameters", ref m_ATParaTable);
            }
            return m_ATParaTable;
        }

        //解析節點
        private void ParseNode(string szFuncPath,
                               ref Dictionary<string, TunningCommand> array)
        {
            try
            {
                // Assigned through `ref` before parsing starts, so the caller's field is non-null
                // even when parsing fails.
                array = new Dictionary<string, TunningCommand>();
                string szCategory = string.Empty;
                string szItem = string.Empty;
                XmlNode xmlSeg = null;

                //select function segment.
                XmlNode NodeText = Config.SelectSingleNode(szFuncPath);
                // If the section is missing, `NodeText` is null and the resulting exception lands
                // in the catch below.
                foreach (XmlNode node in NodeText.ChildNodes)
                {
                    // The category lookup is repeated only when `Category` changes from one child
                    // to the next, so children grouped by category need one lookup per group.
                    if (szCategory != node.Attributes["Category"].Value)
                    {
                        szCategory = node.Attributes["Category"].Value;
                        xmlSeg = Config.SelectSingleNode("Configuration/Profile/Parameter/Category[@Name='" + szCategory + "']");
                    }
                    szItem = node.Attributes["Item"].Value;
                    // Entries whose item is absent from the category are skipped silently.
                    XmlNode item = xmlSeg.SelectSingleNode("Item[@Name='" + szItem + "']");
                    if (item != null)
                    {
                        TunningCommand command = new TunningCommand();
                        command.szCategoryName = szCategory;
                        command.szItemName = szItem;
                        command.szPermission = item.Attributes["Permission"].Value;
                        command.szXMLDescription = item.SelectSingleNode("ItemDescription").InnerText;
                        // `szXMLDescription` keeps the raw XML text, while `szDescription` holds
                        // its `ResMap` translation.
                        command.szDescription = ResMap.Lookup(item.SelectSingleNode("ItemDescription").InnerText);
                        command.nIndex = Convert.ToInt32(item.SelectSingleNode("Index").InnerText);
                        command.nSubIndex = Convert.ToInt32(item.SelectSingleNode("Subindex").InnerText);
                        command.szType = item.SelectSingleNode("Type").InnerText;
                        command.nBitSize = Convert.ToInt32(item.SelectSingleNode("BitSize").InnerText);
                        command.szUnit = item.SelectSingleNode("Unit").InnerText;
                        command.szRange = item.SelectSingleNode("Range").InnerText;
                        // `Dictionary.Add` throws on a duplicate key or a missing `Name`
                        // attribute. In that case the entry is stored as `Category-Item`; for
                        // example, a repeated name in category `Speed`, item `Kp` becomes
                        // `Speed-Kp`. If that key also exists, the exception reaches the outer
                        // catch and ends the parse.
                        try
                        {
                            array.Add(node.Attributes["Name"].Value, command);
                        }
                        catch
                        {
                            array.Add(string.Format("{0}-{1}", szCategory, szItem), command);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any error stops the rest of this section and is reported only as a message box
                // naming the path.
                ShowMessageBox.Show("Serial Parameter Error in PreLoad!\r\n" +
                                                "Path:" + szFuncPath);
            }
        }
    }
    public class ServoCmdInfo
    {
        // Key: VendorID
        // Value: Configuation
        static Dictionary<int, DrvConfig> m_ConfigXML = new Dictionary<int, DrvConfig>();

        // 取得Function list
        public static List<TunningCommand> GetFuncTable(Vendor VendorID)
        {
            // The enum value is the dictionary key, so an unregistered vendor throws.
            int id = (int)VendorID;

            // Returns a new list, so changes to it do not touch the cached table.
            List<TunningCommand> result =
                new List<TunningCommand>(m_ConfigXML[id].GetFunTable().Values);

            return result;
        }
        // 取得Parameter List
        public static List<TunningCommand> GetParaTable(Vendor VendorID)
        {

            int id = (int)VendorID;

            List<TunningCommand> result
                = new List<TunningCommand>(m_ConfigXML[id].GetParaTable().Values);

            return result;
        }
        // 取得Function Command
        public static TunningCommand FindFuncCmd(Vendor VendorID, String szItemName)
        {
            int id = (int)VendorID;
            Dictionary<string, TunningCommand> result = m_ConfigXML[id].GetFunTable();

            // An unknown item name returns null instead of throwing, though the vendor must still
            // be registered.
            if (! result.ContainsKey(szItemName)) return null;
            return result[szItemName];
        }
        // 將數據解析為XML
        public static void AttachConfiguration()
        {
            // Roots are scanned in order, and since `AddConfigXML` ignores existing IDs, the first
            // file for a vendor wins.
            for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
            {
                DirectoryInfo folderInfo = new DirectoryInfo(Paths.Res.Std.Roots[i] + @"\Common");
                foreach (FileInfo configFile in folderInfo.GetFiles(@"Configuration_*.xml"))
                {
                    try
                    {
                        SerialParamSchemaList schemaList = new SerialParamSchemaList();
                        // The ID is the text between the first `_` and `.xml`; for example,
                        // `Configuration_12.xml` gives `12`. Non-numeric text makes
                        // `Convert.ToInt32` throw, which shows a message and moves on to the next
                        // file.
                        schemaList.VendorId = configFile.Name.Substring(configFile.Name.IndexOf("_") + 1, 
                                                                        configFile.Name.IndexOf(".xml") - configFile.Name.IndexOf("_") - 1);
                        string szFileFullPath = string.Format(@"{0}\{1}", Paths.Res.Std.Roots[i]+@"\Common", configFile.Name);
                        XmlDocument document = new XmlDocument();
                        document.Load(szFileFullPath);
                        AddConfigXML(Convert.ToInt32(schemaList.VendorId), document);
                    }
                    catch (Exception)
                    {
                        ShowMessageBox.Show("Serial Parameter Error in Attaching Configration!");
                    }
                }//end foreach file in folder
            }
        }
        static void AddConfigXML(int id, XmlDocument config)
        {
            // A later configuration with an ID already present is dropped without notice.
            if (!m_ConfigXML.ContainsKey(id))
            {
                m_ConfigXML.Add(id, new DrvConfig(id, config));
            }
        }
    }
}
