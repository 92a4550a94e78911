/*
 * Builds text-box components from an XML layout: each OCText child of a node becomes an Info
 * holding a configured OCText control plus its storage bindings. Every Info is both appended to
 * the caller's list and registered in ExtCompManager.extComps under its Name.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	public class TextWnd
	{
        public static void GetInfos(XmlNode rootNode, List<Info> infos)
        {
            XmlNodeList temp = rootNode.SelectNodes("OCText");  
            for (int i = 0,k=temp.Count ; i < k ; i++)
            {
                Info info = GetInfo(temp[i]);
                infos.Add(info);
                // Name is read at the end of GetInfo, so the key here is the node's Name value.
                ExtCompManager.extComps.Add(info.name, info);
            }
        }
        private static Info GetInfo(XmlNode textNode)
        {
            Info info = new Info();
            info.obj = new OCText();
            OCText text = (OCText)info.obj;
            text.ForeColor = Color.Black;
            text.BackColor = Color.White;
            string t = ComApi.GetNodeVal(textNode, "Top");
            string l = ComApi.GetNodeVal(textNode, "Left");
            string w = ComApi.GetNodeVal(textNode, "Width");
            string h = ComApi.GetNodeVal(textNode, "Height");
            string axesGpString = ComApi.GetNodeVal(textNode, "AxesGp");
            // Location and size are applied only when both values of the pair parse as numbers;
            // otherwise the control keeps its default position and size.
            bool isTopLeftNumber = Utility.isNumber(t) && Utility.isNumber(l);
            bool isWidthHeightNumber = Utility.isNumber(w) && Utility.isNumber(h);
            if (isTopLeftNumber)
            {
                info.obj.Location = ReLayout.Point(Utility.FastIntParse(l), Utility.FastIntParse(t));
            }
            if (isWidthHeightNumber)
            {
                info.obj.Size = ReLayout.Size(
                    Utility.FastIntParse(w),
                    Utility.FastIntParse(h));
            }
            if (Utility.isNumber(axesGpString))
            {
                info.nAxesGp = Convert.ToInt32(axesGpString);
            }
            string foreColor = ComApi.GetNodeVal(textNode, "ForeColor");
            if (foreColor != "")
            {
                text.ForeColor = Format.StringToColor(foreColor);
            }
            string backColor = ComApi.GetNodeVal(textNode, "BackColor");
            if (backColor != "")
            {
                text.BackColor = Format.StringToColor(backColor);
            }
            try
            {
                // A numeric Mode is cast to the control's operating mode. Any other value makes
                // Convert throw, and the text is then parsed as a storage reference into info.mode
                // instead, so only one of the two is set.
                text.OpMode = (OCText.EOpMode)Convert.ToInt32(ComApi.GetNodeVal(textNode, "Mode"));
            }
            catch
            {
                info.mode = ComApi.AnalysisStorage(ComApi.GetNodeVal(textNode, "Mode"));
            }
            info.fileStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(textNode, "FileSource"));
            info.invisiStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(textNode, "InvisibleDevice"));
            info.name = ComApi.GetNodeVal(textNode, "Name");
            text.isEditable = true;
            return info;
        }

        public class Info : ComApi.ComInfo
        {
            /// <summary>
            /// Parsed from the FileSource node; currentFileModifyTime is not set while the Info is
            /// built.
            /// </summary>
            public ComApi.Storage fileStorage;
            public ComApi.Storage mode;
            public DateTime currentFileModifyTime;
            /// <summary>
            /// Stays 0 unless AxesGp parses as a number.
            /// </summary>
            public int nAxesGp;
        }
	}
}
