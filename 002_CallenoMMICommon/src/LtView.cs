/*
 * Builds file-list controls from configuration XML. GetInfos takes every FileList child of the
 * root and passes each to GetInfo, which creates an OBFileList and fills in its geometry, colors,
 * directory, filter and column widths from child nodes. Each resulting Info is added both to the
 * caller's list and to ExtCompManager.extComps under its Name. Storage addresses for invisibility
 * and selection are parsed into Storage values, while the selected-actions text is kept unparsed.
 */
using System.Collections.Generic;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using System.Drawing;
using System;

namespace Calleno.MMICommon
{
    public class LtView
    {
        public class Info : ComApi.ComInfo
        {
            /// <summary>
            /// Parsed from SelectedStorage. An empty type means the node was missing or its address
            /// did not parse.
            /// </summary>
            public ComApi.Storage selStorage;
            public string szSelActions; 
        }
        public static void GetInfos(XmlNode rootNode, List<LtView.Info> infos)
        {
            XmlNodeList ltviewNodes = rootNode.SelectNodes("FileList");
            
            for (int i = 0, j = ltviewNodes.Count; i < j; i++)
            {
                Info ltInfo = GetInfo(ltviewNodes[i]);
                infos.Add(ltInfo);
                // Registered under the Name node's text, which is "" when that node is missing.
                ExtCompManager.extComps.Add(ltInfo.name, ltInfo);
            }
            
        }
        private static Info GetInfo(XmlNode ltviewNode)
        {
            Info info = new Info ();
            info.obj = new OBFileList ();
            OBFileList ltv = (OBFileList)info.obj;
            string szTop, szLeft, szWidth, szHeight;
            szTop = ComApi.GetNodeVal(ltviewNode, "Top");
            szLeft = ComApi.GetNodeVal(ltviewNode, "Left");
            szWidth = ComApi.GetNodeVal(ltviewNode, "Width");
            szHeight = ComApi.GetNodeVal(ltviewNode, "Height");            
            // Location is set only when both Top and Left are numeric, and size only when both
            // Width and Height are. Otherwise the control keeps its defaults. Numeric values pass
            // through ReLayout before being applied.
            bool bInitLoc = Utility.isNumber(szTop) && Utility.isNumber(szLeft);
            bool bInitSize = Utility.isNumber (szWidth) && Utility.isNumber (szHeight);
            if (bInitLoc)
                info.obj.Location = ReLayout.Point(Utility.FastIntParse(szLeft), Utility.FastIntParse(szTop));
            if (bInitSize)
                info.obj.Size = ReLayout.Size (Utility.FastIntParse (szWidth), Utility.FastIntParse (szHeight));
            string szInput;
            szInput = ComApi.GetNodeVal(ltviewNode, "ForeColor");
            // A missing color node makes GetNodeVal return "", which selects black text here and a
            // white background below.
            if (szInput == "")
            {
                ltv.ForeColor = Color.Black;
            }
            else ltv.ForeColor = Format.StringToColor(szInput);
            szInput = ComApi.GetNodeVal(ltviewNode, "BackColor");
            if (szInput == "")
                ltv.BackColor = Color.White;
            else ltv.BackColor = Format.StringToColor(szInput);

            // An address other than an R or L one comes back with an empty type, which the storage
            // read and write helpers treat as not configured.
            info.invisiStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(ltviewNode, "InvisibleDevice")); 
            info.selStorage = ComApi.AnalysisStorage (ComApi.GetNodeVal (ltviewNode , "SelectedStorage"));
            info.szSelActions = ComApi.GetNodeVal(ltviewNode, "SelectedActions");
            
            ltv.DirPath = ComApi.GetNodeVal (ltviewNode , "Directory");

            info.name = ComApi.GetNodeVal (ltviewNode , "Name");


            ltv.Filter = ComApi.GetNodeVal(ltviewNode, "Filter");
            string szTemp;
            // Column widths sit one level deeper, so <NameCol><Length>80</Length></NameCol> gives
            // NameLength 80. TimeCol feeds DateLength. Missing or non-numeric values leave the
            // OBFileList default.
            szTemp = ComApi.GetNodeVal(ltviewNode, "NameCol/Length");
            string szTemp2 = ComApi.GetNodeVal(ltviewNode, "SizeCol/Length");
            string szTemp3 = ComApi.GetNodeVal(ltviewNode, "TimeCol/Length");
            string szTemp4 = ComApi.GetNodeVal(ltviewNode, "CommentCol/Length");
            if (Utility.isNumber(szTemp))ltv.NameLength = Convert.ToInt32(szTemp);
            if (Utility.isNumber(szTemp2))ltv.SizeLength = Convert.ToInt32(szTemp2);
            if (Utility.isNumber(szTemp3))ltv.DateLength = Convert.ToInt32(szTemp3);
            if (Utility.isNumber(szTemp4))ltv.CommentLength = Convert.ToInt32(szTemp4);   

            return info;
        }
    }
}
