/*
 * Runs named UI actions that are declared in XML config files. Each `DoAction` call first rebuilds
 * the full action list through `PreLoad`. It then scans for the first entry whose ID matches
 * through `Tools.Str.Equ` and runs it; an unknown ID does nothing. `PreLoad` reads
 * `DllAction.config` from every resource root in `Paths.Res.ListRes` order and then
 * `Project.beproj`. It turns the XML inside each `DllActionDecl` back into text, one string per
 * `DllAction` element, and keeps only the first action seen for each ID.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Calleno.MMICommon.OBControl;
using System.Collections.Generic;
using System.IO;

namespace Calleno.MMICommon
{
    public class DllAction
    {
        // All actions
        private static List<DllActionUtil> DllActionList = null;

        // DoAction in OB
        public static void DoAction(string DllActionID, ScreenBase screen, OB_Extension scr_browser, string focusname, string inputstring, string oldinputstring)
        {
            // The list is rebuilt from disk on every call, so config edits take effect at once, at
            // the cost of rereading every file.
            PreLoad();
            for (int i = 0, j = DllActionList.Count; i < j; i++)
            {
                DllActionUtil temp = DllActionList[i];
                // Only the first match runs, and the `break` ends the scan.
                if (Tools.Str.Equ(temp.DllActionID, DllActionID))
                {
                    temp.DoAction(screen, scr_browser, focusname, inputstring, oldinputstring);
                    break;
                }
            }
        }

        // DoAction in BtnM
        public static void DoAction(string DllActionID, ScreenBase screen)
        {
            PreLoad();
            for (int i = 0, j = DllActionList.Count; i < j; i++)
            {
                DllActionUtil temp = DllActionList[i];
                if (Tools.Str.Equ(temp.DllActionID, DllActionID))
                {
                    temp.DoAction(screen);
                    break;
                }
            }
        }

        #region the method about initialize DllActionUtil
        private static void PreLoad()
        {
            // Replaces the static list wholesale, discarding whatever an earlier call built.
            DllActionList = new List<DllActionUtil>();
            // `ActionUtill` collects the rebuilt markup of the current `DllAction`, and `isRead`
            // is true only between the `DllActionDecl` start and end tags.
            string ActionUtill = "";
            string XMLstring;
            bool isRead = false;
            List<string> ConfigFLs = new List<string>();
            for (int i = 0; i < Paths.Res.ListRes.Count; i++)
            {
                string tmppath = Paths.Res.ListRes[i];
                string p = tmppath + "\\Common\\DllAction\\Config\\DllAction.config";
                if (File.Exists(p))
                    ConfigFLs.Add(p);
            }
            string path = Paths.Res.Maker.RePath("Common\\AppData\\Project.beproj");
            if (File.Exists(path))
                ConfigFLs.Add(path);
            // File order sets precedence: an earlier resource root wins over a later one and over
            // `Project.beproj`, because duplicate IDs found later are dropped.
            for (int i = 0; i < ConfigFLs.Count; i++)
            {
                // The `using` disposes each file's reader when its read loop ends.
                using (XmlTextReader tr = new XmlTextReader(ConfigFLs[i]))
                while (tr.Read())
                {
                    switch (tr.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The `DllActionDecl` tag itself is not copied into the collected
                            // markup.
                            if (tr.Name == "DllActionDecl")
                            {
                                isRead = true;
                            }
                            else if (isRead)
                            {
                                // Rebuilds the start tag from the reader, attribute by attribute;
                                // for example, element `Item` with attribute `a` = `1` becomes
                                // `<Item a="1">`.
                                XMLstring = tr.Name;
                                for (int k = 0, n = tr.AttributeCount; k < n; k++)
                                {
                                    tr.MoveToNextAttribute();
                                    XMLstring += " " + tr.Name + "=\"" + tr.Value + "\"";
                                }
                                XMLstring = "<" + XMLstring + ">";
                                ActionUtill += XMLstring;
                            }
                            break;
                        case XmlNodeType.Text:
                            if (isRead)
                            {
                                // `tr.Value` gives the text unescaped, so entities such as `&amp;`
                                // are appended as plain characters.
                                ActionUtill += tr.Value;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (tr.Name == "DllActionDecl")
                            {
                                isRead = false;
                            }
                            else if (isRead)
                            {
                                // Every closing tag inside the declaration is appended with a
                                // CRLF, including tags nested within a `DllAction`.
                                ActionUtill += ("</" + tr.Name + ">\r\n");
                                bool isAdd = false;
                                if (tr.Name == "DllAction")
                                {
                                    // This instance is built only to read its ID for the duplicate
                                    // check, and a second instance from the same text is the one
                                    // stored.
                                    DllActionUtil temp = new DllActionUtil(ActionUtill, ConfigFLs[i]);
                                    // remove duplicated node
                                    for (int k = 0, j = DllActionList.Count; k < j; k++)
                                    {
                                        if (temp.DllActionID == DllActionList[k].DllActionID)
                                        {
                                            // `isAdd` set to true means a duplicate ID was found,
                                            // so the new action is skipped.
                                            isAdd = true;
                                            break;
                                        }
                                    }
                                    if (!isAdd)
                                    {
                                        DllActionList.Add(new DllActionUtil(ActionUtill, ConfigFLs[i]));
                                    }
                                    // The buffer is reset only when a `DllAction` closes, so any
                                    // markup between actions goes into the next one's string.
                                    ActionUtill = "";
                                }
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
