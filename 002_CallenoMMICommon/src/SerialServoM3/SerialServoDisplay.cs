/*
 * Plain data holders describing serial servo parameters. `SerialParamSchema` describes one
 * parameter and may hold a list of `SubParam` entries, each with its own bit span, description,
 * range and display format. The constructors set strings to empty, numbers to zero and formats to
 * DEC.
 */
using System.Collections.Generic;


namespace Calleno.MMICommon.SerialServoM3
{
    public class SerialParamSchema
    {
        public int nParamNo;
        public int nSize;
        public int nCount;
        public string szPermission;
        public string szXMLDescription;
        public string szDescription;
        public string szRange; // can be different from sub param
        public string szParamDisplay; // raw data
        // IMR, RW
        public Calleno.OpenCNC.SerialServoEnum.EParamDef ParamDef;
        public Calleno.OpenCNC.SerialServoEnum.EDisplayFormat RangeFormat;
        
        /// <summary>
        /// Left null by the constructor, so code reading it must handle the no-sub-parameter case.
        /// </summary>
        public List<SubParam> SubParams;
        
        public SerialParamSchema()
        {
            nParamNo = 0;
            nSize = 0;
            nCount = 0;
            szPermission = "";
            szXMLDescription = "";
            szDescription = "";
            szRange = "";
            szParamDisplay = "";
            RangeFormat = Calleno.OpenCNC.SerialServoEnum.EDisplayFormat.DEC;
            SubParams = null;
        }

    }

    public class SubParam
    {
        /// <summary>
        /// Not set in the constructor and stays at the int default of 0 until assigned.
        /// </summary>
        public int nNo;
        public int nTotalBits;
        public int nBitStart;
        public int nBitEnd;
        public string szDescription;
        public string szRange;
        public Calleno.OpenCNC.SerialServoEnum.EDisplayFormat Format;
        
        public SubParam()
        {
            nTotalBits = 0;
            nBitStart = 0;
            nBitEnd = 0;
            szDescription = "";
            szRange = "";
            Format = Calleno.OpenCNC.SerialServoEnum.EDisplayFormat.DEC;
        }
    }
}
