/*
 * Plain data holder for one input field: caption, value, format, range, permission text and the
 * integers nBits and nStartBits. The constructor sets every string to empty and both integers to
 * zero, so no field starts null.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class InputDetail
    {
        /// <summary>
        ///  szValue have to be set immediately after szRange and szFormat assignment . szRange is a special case!
        /// </summary>
        public InputDetail()
        {
            nBits = 0;
            nStartBits = 0;
            szCaption = "";
            szFormat = "";
            szValue = "";
            szRange = "";
            szPermission = "";
        }

        public int nBits;
        public int nStartBits;
        public String szValue;
        /// <summary>
        ///  if szFormat == EXIST , szRange represents custom list
        /// </summary>
        public String szRange;
        public String szFormat;
        public String szCaption;
        public String szPermission;
    }
}
