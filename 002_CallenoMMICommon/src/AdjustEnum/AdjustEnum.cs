/*
 * Two value types that carry plotted results: a Channel is a titled list of points, and a
 * ResultData groups channels with parameter strings. Both are structs holding lists, so a copy
 * shares the same list objects.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.Drawing;

namespace Calleno.MMICommon.AdjustEnum
{
    public struct Channel
    {
        public string szTitle;
        public List<Point> tPointList;
        public Channel(string title)
        {
            this.szTitle = title;
            tPointList = new List<Point>();
        }
    }

    public struct ResultData
    {
        public List<Channel> tChannelList;
        public List<string> szParamList;
        public ResultData(List<Channel> tNewList)
        {
            tChannelList = tNewList;
            szParamList = new List<string>();
        }
    }

}
