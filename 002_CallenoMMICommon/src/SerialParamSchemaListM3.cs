/*
 * Keeps an ordered list of serial servo parameter schemas for one vendor, filled through AddItem.
 * The title methods format each selected schema's number as "Pn" plus at least three uppercase hex
 * digits. FetchCommand parses such a title back into a number and returns the matching schema.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.SerialServoM3;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon
{
    public class SerialParamSchemaListM3
    {
        private SerialServoEnum.EVendorID m_szVendorID;

        private bool m_bHexFormat = true;

        private List<SerialParamSchema> m_SerialParamList = new List<SerialParamSchema>();

        public SerialServoEnum.EVendorID VendorID
        {
            set { m_szVendorID = value; }
            get { return m_szVendorID; }
        }

        public bool isHexFormat
        {
            set { m_bHexFormat = value; }
            get { return m_bHexFormat; }
        }

        public List<string> GetAllParamTitleList()
        {
            List<string> szTitleList = new List<string>();
            string ParamNoString = "";

            foreach (SerialParamSchema schema in m_SerialParamList)
            {
                if (schema.ParamDef == SerialServoEnum.EParamDef.MOTION_CTRL ||
                   schema.ParamDef == SerialServoEnum.EParamDef.COMMON)
                {
                    // For example, nParamNo 26 gives "Pn01A". X3 sets only a minimum width, so
                    // numbers above 0xFFF get more digits.
                    ParamNoString = String.Format("Pn{0:X3}", schema.nParamNo);
                    szTitleList.Add( ParamNoString );
                }
            }
            return szTitleList;
        }

        public List<string> GetCommParamTitleList()
        {
            List<string> szTitleList = new List<string>();
            string ParamNoString = "";

            foreach (SerialParamSchema schema in m_SerialParamList)
            {
                // Returns only COMMON entries, which are a subset of what GetAllParamTitleList
                // returns.
                if (schema.ParamDef == SerialServoEnum.EParamDef.COMMON)
                {
                    ParamNoString = String.Format("Pn{0:X3}", schema.nParamNo);
                    szTitleList.Add(ParamNoString);
                }
            }
            return szTitleList;
        }

        public void AddItem(SerialParamSchema schema)
        {
            m_SerialParamList.Add(schema);
        }

        public SerialParamSchema FetchCommand(string szParamNo)
        {
            int nParamNo = 0;
            string szParamNoString = "";

            // Takes the text after the first "n", so "Pn01A" becomes "01A", which parses as 26. If
            // there is no "n", IndexOf returns -1 and the whole string is parsed.
            szParamNoString = szParamNo.Substring(szParamNo.IndexOf("n") + 1);
            try
            {
                nParamNo = Convert.ToInt32(szParamNoString, 16);
            }
            catch
            {
                // Bad hex text shows a message and returns null, so callers must handle null.
                ShowMessageBox.Show("FetchCommand Error.");
                return null;
            }

            // Linear scan where the first match wins among duplicate numbers. Returns null if
            // nothing matches.
            for (int i = 0; i < m_SerialParamList.Count; i++)
            {
                if (m_SerialParamList[i].nParamNo == nParamNo)
                    return m_SerialParamList[i];
            }

            return null;
        }
    }
}
