/*
 * Builds OCSimuView simulator controls from OCSimu XML nodes, reusing controls from a static pool.
 * GetInfos walks each OCSimu child; GetInfo claims a free pool slot (or grows the pool), applies
 * layout, colours, mode, angles and margin from child values, and the result is registered in
 * ExtCompManager.extComps under its Name. Mode and angle values that fail numeric conversion are
 * kept in Info as storage descriptors instead of being applied. The slot index stored in Info lets
 * ReleaseSimuObject free that control for reuse; settings GetInfo skips, such as an invalid
 * location, carry over from the control's previous use.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using CNC = Calleno.OpenCNC.Cnc;

namespace Calleno.MMICommon
{
    public class SimuView
    {
        /// <summary>
        /// mode, verticalAngle and horzontalAngle are filled only when the matching XML value
        /// cannot be converted to a number.
        /// </summary>
        public class Info : ComApi.ComInfo
        {
            // 儲存關於 Simulator view 檔案來源之資訊
            public ComApi.Storage fileStorage;
            // 第一次讀取檔案時 將 Simulator view 要讀取的檔案之修改時間記錄於此屬性中
            // #205760
            public DateTime currentFileModifyTime;

            // 儲存關於 Simulator view Mode 之資訊
            public ComApi.Storage mode;

            // 儲存關於 Simulator view 垂直角度之資訊
            public ComApi.Storage verticalAngle;

            // 儲存關於 Simulator view 水平角度之資訊
            public ComApi.Storage horzontalAngle;

            // 儲存 Simulator margin 資訊
            public OCSimuView.TObjectMargin margin;

            /// <summary>
            /// Index into m_SimuPool of the control held in obj; pass it to ReleaseSimuObject to
            /// free the control.
            /// </summary>
            public int nSimuSlotIndex;
        }
        private class SimuViewResource
        {
            public OCSimuView pOCSimu;
            public Boolean bOccupied;
        }
        /// <summary>
        /// Entries are only ever appended, never removed, so a slot index stays valid for the life
        /// of the process.
        /// </summary>
        private static List<SimuViewResource> m_SimuPool = new List<SimuViewResource>();

        public static void GetInfos(XmlNode rootNode, List<Info> infos)
        {
            XmlNodeList simus = rootNode.SelectNodes("OCSimu");
            for (int i = 0, cnt = simus.Count; i < cnt; i++)
            {
                Info info = GetInfo(simus[i]);
                infos.Add(info);
                // Keyed by the Name read at the end of GetInfo.
                ExtCompManager.extComps.Add(info.name, info);
            }
        }

        /// <summary>
        /// An index at or past the pool size returns without change; releasing an already free slot
        /// just leaves it free.
        /// </summary>
        public static void ReleaseSimuObject(int nUseSlotIndex)
        {
            if (nUseSlotIndex >= m_SimuPool.Count)
            {
                //有錯誤
                return;
            }

            m_SimuPool[nUseSlotIndex].bOccupied = false;
        }

        /// <summary>
        /// First-fit search: with slot 0 occupied and slot 1 free, it returns slot 1's control and
        /// sets the index to 1. If all slots are taken, a new control is appended and the index
        /// becomes the old count, e.g. 2 for a pool of two.
        /// </summary>
        private static OCSimuView GetSimuObject(ref int nUseSlotIndex)
        {
            for (int i = 0; i < m_SimuPool.Count; i++)
            {
                if (false == m_SimuPool[i].bOccupied)
                {
                    nUseSlotIndex = i;
                    m_SimuPool[i].bOccupied = true;
                    return m_SimuPool[i].pOCSimu;
                }
            }
            // all OCSimuView were occupied .
            // create a ocsimu .
            SimuViewResource pSr = new SimuViewResource();
            pSr.pOCSimu = new OCSimuView();
            pSr.bOccupied = true;
            nUseSlotIndex = m_SimuPool.Count;
            m_SimuPool.Add(pSr);
            return pSr.pOCSimu;
        }

        private static Info GetInfo(XmlNode simuNode)
        {
            Info info = new Info();
            // The control is claimed first so info.obj exists before layout values are applied to
            // it.
            info.obj = GetSimuObject(ref info.nSimuSlotIndex);
            OCSimuView simuView = (OCSimuView)info.obj;

            string top = ComApi.GetNodeVal(simuNode, "Top");
            string left = ComApi.GetNodeVal(simuNode, "Left");
            // Location is applied only when both Top and Left are numeric, and size only when both
            // Width and Height are; otherwise the control keeps its current value.
            bool valid_loc = Utility.isNumber(top) && Utility.isNumber(left);
            string width = ComApi.GetNodeVal(simuNode, "Width");
            string height = ComApi.GetNodeVal(simuNode, "Height");
            bool valid_size = Utility.isNumber(width) && Utility.isNumber(height);
            if (valid_loc)
                info.obj.Location = ReLayout.Point(Utility.FastIntParse(left), Utility.FastIntParse(top));
            if (valid_size)
                info.obj.Size = ReLayout.Size(Utility.FastIntParse(width), Utility.FastIntParse(height));
            string quad = ComApi.GetNodeVal(simuNode, "Quadrant");
            string view_mode = ComApi.GetNodeVal(simuNode, "ViewMode");
            if (Utility.isNumber(quad)) simuView.Quadrant = (OCSimuView.EQuadrant)Convert.ToInt32(quad);
            if (Utility.isNumber(view_mode))
                simuView.ViewpointMode = (OCSimuView.EViewpointMode)Convert.ToInt32(view_mode);
            simuView.FrameColor = Format.StringToColor(ComApi.GetNodeVal(simuNode, "FramColor"));
            simuView.ForeColor = Format.StringToColor(ComApi.GetNodeVal(simuNode, "PathColor"));

            // Simulator mode
            try 
            { 
                // Text that is not an integer makes Convert throw; the catch stores it as a
                // storage descriptor in info.mode and leaves OpMode and AutoMargin unchanged.
                simuView.OpMode = (OCSimuView.EOpMode)Convert.ToInt32(ComApi.GetNodeVal(simuNode, "SimuMode"));
                // Machine mode單獨設定Margin模式為 Auto mode與Begin路徑模擬結果不同
                if (simuView.OpMode == OCSimuView.EOpMode.EOM_FiveAxesMachine)
                {
                    simuView.AutoMargin = false;
                }
                else
                {
                    simuView.AutoMargin = true;
                }
            }
            catch { info.mode = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "SimuMode")); }

            // Simulator angle
            try 
            {
                // Same fallback as SimuMode: a value that does not convert to double is kept in
                // info.verticalAngle and the view's angle is left as is.
                simuView.VerticalAngle = Convert.ToDouble(ComApi.GetNodeVal(simuNode, "VerticalAngle"));
            }
            catch { info.verticalAngle = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "VerticalAngle")); }
            try 
            {
                simuView.HorzontalAngle = Convert.ToDouble(ComApi.GetNodeVal(simuNode, "HorizontalAngle"));
            }
            catch { info.horzontalAngle = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "HorizontalAngle")); }

            // Simulator margin
            string xmin = ComApi.GetNodeVal(simuNode, "Xmin");
            string ymin = ComApi.GetNodeVal(simuNode, "Ymin");
            string zmin = ComApi.GetNodeVal(simuNode, "Zmin");
            string xmax = ComApi.GetNodeVal(simuNode, "Xmax");
            string ymax = ComApi.GetNodeVal(simuNode, "Ymax");
            string zmax = ComApi.GetNodeVal(simuNode, "Zmax");
            // Each bound is set only when its text is numeric; other bounds keep whatever
            // info.margin already holds.
            if (Utility.isNumber(xmin))
                info.margin.Xmin = Convert.ToDouble(xmin);
            if (Utility.isNumber(ymin))
                info.margin.Ymin = Convert.ToDouble(ymin);
            if (Utility.isNumber(zmin))
                info.margin.Zmin = Convert.ToDouble(zmin);
            if (Utility.isNumber(xmax))
                info.margin.Xmax = Convert.ToDouble(xmax);
            if (Utility.isNumber(ymax))
                info.margin.Ymax = Convert.ToDouble(ymax);
            if (Utility.isNumber(zmax))
                info.margin.Zmax = Convert.ToDouble(zmax);
            // The XML margin reaches the view only when automatic margin is off, i.e. in five-axis
            // machine mode or when a failed SimuMode left a pooled control with AutoMargin false.
            if (false == simuView.AutoMargin)
            {
                simuView.ObjectMargin = info.margin;
            }

            // FileSource and InvisibleDevice are always kept as storage descriptors and are not
            // applied to the view here.
            info.fileStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "FileSource"));
            info.invisiStorage = ComApi.AnalysisStorage(ComApi.GetNodeVal(simuNode, "InvisibleDevice"));
            info.name = ComApi.GetNodeVal(simuNode, "Name");

            return info;
        }
    }
}
