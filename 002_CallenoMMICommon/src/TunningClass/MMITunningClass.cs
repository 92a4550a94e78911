/*
 * Plain data holders for tuning parameters. TunningCommand describes one parameter by index,
 * sub-index and bit size, with text for category, item, permission, format, type, range and unit,
 * plus optional bit-field SubItems. SubItem gives a bit range, a name, a permission, a format and
 * an option list. SelectRecord pairs a displayed item number and description with category and
 * item numbers and the TunningCommand behind them. The constructors set numbers to 0 and lists or
 * references to null, so callers must create SubItems, Options and tCommand before using them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon.TunningClass
{
    public class TunningCommand
    {
        public int nIndex;
        public int nSubIndex;
        public int nBitSize;

        public string szCategoryName;
        public string szCategoryDesc;
        public string szItemName;
        public string szPermission;
        public string szXMLDescription;
        public string szDescription;
        public string szFormat;
        public string szType;
        public string szRange;
        public string szUnit;

        /// <summary>
        /// SubItems is null until a caller creates it, so code reading it must allow for null.
        /// </summary>
        public List<SubItem> SubItems;

        public TunningCommand()
        {
            nIndex = 0;
            nSubIndex = 0;
            nBitSize = 0;
            szCategoryName = "";
            szItemName = "";
            szPermission = "";
            szDescription = "";
            szFormat = "";
            szType = "";
            szRange = "";
            szUnit = "";
            SubItems = null;
        }

        /// <summary>
        /// szXMLDescription is treated as a resource key, and calling this again re-reads
        /// szDescription through ResMap.Lookup.
        /// </summary>
        public void ReloadDescription()
        {
            szDescription = ResMap.Lookup( szXMLDescription );
        }
    }

    public class SubItem
    {
        public int nTotalBits;
        public int nBitStart;
        public int nBitEnd;
        public string szSubName;
        public string szSubPermission;
        public string szRange;
        public string szFormat;
        public List<string> Options;

        public SubItem()
        {
            nTotalBits = 0;
            nBitStart = 0;
            nBitEnd = 0;
            szSubName = "";
            szSubPermission = "";
            szRange = "";
            szFormat = "";
            Options = null;
        }
    }

    public class SelectRecord
    {
        public String szNoItem;
        public String szItemDesc;
        public Int32 nCategoryNum;
        public Int32 nItemNum;
        public TunningCommand tCommand;

        public SelectRecord()
        {
            szNoItem = "";
            szItemDesc = "";
            nCategoryNum = 0;
            nItemNum = 0;
            tCommand = null;
        }
    }

}
