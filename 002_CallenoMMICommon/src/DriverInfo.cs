/*
 * Builds one process-wide list of serial-servo parameter schemas from the Configuration_*.xml
 * files in the Common folder of each standard resource root, and looks schemas up by vendor
 * number. A static DriverInfo instance is created during type initialization, and its constructor
 * fills the shared static list. So the first access to any static member triggers the file scan.
 * Each file yields one SerialParamSchemaList: its vendor id comes from the file name, and its
 * commands come from every visible Item under Profile/Parameter/Category. Callers read the results
 * through GetDriverInfo or GetDriverListByVendorID.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using Calleno.MMICommon.TunningClass;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
namespace Calleno.MMICommon
{
    public class DriverInfo
    {
        /// <summary>
        /// Must stay declared before m_DriverInfo. Static initializers run in textual order, and
        /// the constructor appends to this list, which would still be null if the two were swapped.
        /// </summary>
        private static readonly List<SerialParamSchemaList> m_DriverInfoList = new List<SerialParamSchemaList>();
        /// <summary>
        /// Held so that its constructor, and with it the file scan, runs during type
        /// initialization.
        /// </summary>
        private static readonly DriverInfo m_DriverInfo = new DriverInfo();

        /// <summary>
        /// Every construction rescans the configuration files and appends to the shared list, not
        /// only the static one, so each further instance adds the vendor entries again.
        /// </summary>
        public DriverInfo()
        {
            PreLoadConfiguration();
        }

        /// <summary>
        /// Returns the shared list itself rather than a copy, so changes a caller makes are seen by
        /// every other user.
        /// </summary>
        public static List<SerialParamSchemaList> GetDriverInfo()
        {
            return m_DriverInfoList;
        }

        /// <summary>
        /// Linear scan that returns the first schema whose VendorId string parses to nVendorID, or
        /// null when none matches. If the same file name exists under several roots, the entry from
        /// the earliest root wins.
        /// </summary>
        public static SerialParamSchemaList GetDriverListByVendorID(int nVendorID)
        {
            for (int i = 0; i < DriverInfo.m_DriverInfoList.Count; i++)
            {
                if (Utility.FastIntParse(DriverInfo.m_DriverInfoList[i].VendorId) == nVendorID)
                    return DriverInfo.m_DriverInfoList[i];
            }
            return null;
        }

        /// <summary>
        /// An exception while reading one file shows a message and drops that file's partial
        /// schema, then the scan moves on to the next file and root. Folders that do not exist are
        /// skipped silently.
        /// </summary>
        private void PreLoadConfiguration()
        {
            for (int j = 0; j < Paths.Res.Std.Roots.Count; j++)
            {
                DirectoryInfo di = new DirectoryInfo(Paths.Res.Std.Roots[j] + @"\Common");
                if (!di.Exists)
                    continue;
                foreach (FileInfo fi in di.GetFiles("Configuration_*.xml"))
                {
                    try
                    {
                        String szFilePath;
                        SerialParamSchemaList DriverParam = new SerialParamSchemaList();
                        // Takes the text between the first underscore and ".xml". For
                        // "Configuration_5.xml" the underscore is at 13 and ".xml" at 15, giving
                        // Substring(14, 1) = "5".
                        DriverParam.VendorId = fi.Name.Substring(fi.Name.IndexOf("_") + 1, fi.Name.IndexOf(".xml") - fi.Name.IndexOf("_") - 1);
                        // The file actually loaded is resolved by RePath from the relative name,
                        // not taken from the directory being enumerated.
                        szFilePath = Paths.Res.Std.RePath(@"Common\" + fi.Name);

                        XmlDocument InfoFile = new XmlDocument();
                        InfoFile.Load(szFilePath);

                        XmlNode RootNode = InfoFile.DocumentElement;
                        XmlAttributeCollection VendorInfo = RootNode.Attributes;
                        // A missing VendorName attribute makes Value throw, which discards the
                        // whole file through the catch below.
                        XmlAttribute VendorName = (XmlAttribute)VendorInfo.GetNamedItem("VendorName");
                        DriverParam.VendorName = VendorName.Value.ToUpper();
                        if (RootNode.SelectSingleNode("Profile") != null)
                            DriverParam.ProfileVersion = RootNode.SelectSingleNode("Profile").Attributes.GetNamedItem("Version").Value;

                        foreach (XmlNode cat in RootNode.SelectNodes("Profile/Parameter/Category"))
                        {
                            foreach (XmlNode Item in cat.SelectNodes("Item"))
                            {
                                // Items marked "None Visible" are left out of the schema entirely.
                                if (Item.Attributes.GetNamedItem("Permission") != null && Item.Attributes.GetNamedItem("Permission").Value == "None Visible")
                                    continue;

                                TunningCommand cmd = new TunningCommand();

                                // The category name and its translated description are copied into
                                // every command of that category, so each command carries its own
                                // category info.
                                if (cat.Attributes.GetNamedItem("Name") != null)
                                    cmd.szCategoryName = cat.Attributes.GetNamedItem("Name").Value;
                                if (cat.Attributes.GetNamedItem("Description") != null)
                                    cmd.szCategoryDesc = ResMap.Lookup(cat.Attributes.GetNamedItem("Description").Value);

                                if (Item.Attributes.GetNamedItem("Name") != null)
                                    cmd.szItemName = Item.Attributes.GetNamedItem("Name").Value;
                                if (Item.Attributes.GetNamedItem("Permission") != null)
                                    cmd.szPermission = Item.Attributes.GetNamedItem("Permission").Value;

                                if (Item.SelectSingleNode("ItemDescription") != null)
                                {
                                    // The raw key is kept alongside its ResMap translation.
                                    cmd.szXMLDescription = Item.SelectSingleNode("ItemDescription").InnerText;
                                    cmd.szDescription = ResMap.Lookup(cmd.szXMLDescription);
                                }

                                if (Item.SelectSingleNode("Index") != null)
                                    cmd.nIndex = Convert.ToInt32(Item.SelectSingleNode("Index").InnerText);

                                if (Item.SelectSingleNode("Subindex") != null)
                                    cmd.nSubIndex = Convert.ToInt32(Item.SelectSingleNode("Subindex").InnerText);

                                if (Item.SelectSingleNode("Type") != null)
                                    cmd.szType = Item.SelectSingleNode("Type").InnerText;

                                if (Item.SelectSingleNode("BitSize") != null)
                                    cmd.nBitSize = Convert.ToInt32(Item.SelectSingleNode("BitSize").InnerText);

                                if (Item.SelectSingleNode("Unit") != null)
                                    cmd.szUnit = Item.SelectSingleNode("Unit").InnerText;

                                if (Item.SelectSingleNode("Range") != null)
                                    cmd.szRange = Item.SelectSingleNode("Range").InnerText;

                                if (Item.SelectSingleNode("DisplayFormat") != null)
                                    cmd.szFormat = Item.SelectSingleNode("DisplayFormat").InnerText;

                                if (Item.SelectSingleNode("SubItems") != null)
                                {
                                    cmd.SubItems = new List<SubItem>();
                                    foreach (XmlNode SubNode in Item.SelectSingleNode("SubItems").SelectNodes("SubItem"))
                                    {
                                        SubItem Sub = new SubItem();
                                        if (SubNode.Attributes.GetNamedItem("Description") != null)
                                            Sub.szSubName = ResMap.Lookup(SubNode.Attributes.GetNamedItem("Description").Value);
                                        if (SubNode.Attributes.GetNamedItem("Permission") != null)
                                            Sub.szSubPermission = SubNode.Attributes.GetNamedItem("Permission").Value;
                                        if (SubNode.SelectSingleNode("Bits") != null)
                                        {
                                            if (SubNode.SelectSingleNode("Bits").Attributes.GetNamedItem("Start") != null)
                                                Sub.nBitStart = Convert.ToInt32(SubNode.SelectSingleNode("Bits").Attributes.GetNamedItem("Start").Value);
                                            if (SubNode.SelectSingleNode("Bits").Attributes.GetNamedItem("End") != null)
                                                Sub.nBitEnd = Convert.ToInt32(SubNode.SelectSingleNode("Bits").Attributes.GetNamedItem("End").Value);
                                            // The element text is read as the total bit count,
                                            // independently of the Start and End attributes.
                                            // Non-numeric text throws like the fields above.
                                            Sub.nTotalBits = Convert.ToInt32(SubNode.SelectSingleNode("Bits").InnerText);
                                        }
                                        if (SubNode.SelectSingleNode("Range") != null)
                                            Sub.szRange = SubNode.SelectSingleNode("Range").InnerText;
                                        if (SubNode.SelectSingleNode("DisplayFormat") != null)
                                            Sub.szFormat = SubNode.SelectSingleNode("DisplayFormat").InnerText;
                                        cmd.SubItems.Add(Sub);
                                    }
                                }
                                DriverParam.AddItem(cmd);
                            }
                        }
                        // Added only after every item has parsed, so a failing file leaves no
                        // partial entry.
                        m_DriverInfoList.Add(DriverParam);
                    }
                    catch (Exception)
                    {
                        ShowMessageBox.Show("Serial Parameter Error in PreLoad!");
                    }
                }
            }
        }
    }
}
