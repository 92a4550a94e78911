/*
 * Builds and holds, in static lists, one schema list of serial servo drive parameters per vendor
 * entry. A caller first assigns InfoList and then calls SerialParamDump. For each entry,
 * SerialParamDump asks SerialServo for the axis's parameter specs and hex flag and passes them to
 * ConvertSerialParam. That turns each spec into a display-ready entry: a "Pn" name, a resource key
 * and looked-up description, a permission text, a range text and per-field sub-parameters. isReady
 * turns true after the dump, and the result is read through GetDriverInfo or by vendor. The result
 * list is only appended to, so a second dump adds a second set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
//
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dipole;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class DriverInfoM3
    {
        //定義能存取Driver Model的介面
        public DriverInfoM3()
        {
        }

        /// <summary>
        /// Returns the shared list itself, so changes made by a caller are seen by every later
        /// reader.
        /// </summary>
        public static List<SerialParamSchemaListM3> GetDriverInfo()
        {
            return m_DriverInfoList;
        }

        /// <summary>依VendorID取得SerialParamSchemaListM3</summary>
        /// <param name="VendorID">VendorID</param>
        public static SerialParamSchemaListM3 GetDriverInfoByVendorID(OpenCNC.SerialServoEnum.EVendorID VendorID)
        {
            // Linear search returning the first list whose vendor matches; null when none does,
            // which includes any call before SerialParamDump has run.
            for (int i = 0; i < m_DriverInfoList.Count; i++)
            {
                if (m_DriverInfoList[i].VendorID == VendorID)
                {
                    return m_DriverInfoList[i];
                }
            }
            return null;
        }
      

        /// <summary>
        /// Requires InfoList to be set first; with an empty InfoList nothing is added, but isReady
        /// still becomes true.
        /// </summary>
        public static void SerialParamDump()
        {
            //把Serial Param爬進List<SerialParamSchemaListM3> 型態為DriverInfoM3
            for (int i = 0; i < m_InfoList.Count; i++)
            {
                List<OpenCNC.SerialServoStruct.TSerialParamSpec> SerialParamSpec
                    = new List<OpenCNC.SerialServoStruct.TSerialParamSpec>();
                // Filled by AxisParamDump; zero means parameter numbers are shown and keyed in
                // decimal.
                int nHexFormat = 0;
                SerialServo.AxisParamDump(m_InfoList[i].nAxisID, m_InfoList[i].nParamCapacity, ref SerialParamSpec, ref nHexFormat);
                ConvertSerialParam(m_InfoList[i].VendorID, SerialParamSpec, nHexFormat);
            }
            m_bReady = true;
        }
        
        public static List<Machine.SerialServo.VendorInfo> InfoList
        {
            // Write-only; replaces the vendor list read by the next SerialParamDump.
            set { m_InfoList = value; }
        }
        public static bool isReady
        {
            get { return m_bReady; }
        }
        #region MSC_Functions

        /// <summary>轉換SerialParamSpec格式再裝入DirverInfo</summary>
        private static void ConvertSerialParam(
            OpenCNC.SerialServoEnum.EVendorID VendorID,
            List<OpenCNC.SerialServoStruct.TSerialParamSpec> SerialParamSpec,
            int nHexFormat)
        {
            string szXmlAida = "";
            SerialParamSchemaListM3 PSL = new SerialParamSchemaListM3();
            PSL.VendorID = VendorID;

            // Only zero is acted on; any other value leaves isHexFormat as the new list was
            // created.
            if (nHexFormat == 0)
            {
                PSL.isHexFormat = false;
            }

            // Resource key prefix, e.g. "MMI::DriverParameter::" followed by the vendor's enum
            // name and "::".
            szXmlAida = "MMI::DriverParameter::" + VendorID.ToString() + "::";

            foreach (OpenCNC.SerialServoStruct.TSerialParamSpec Param in SerialParamSpec)
            {
                OpenCNC.SerialServoStruct.TSerialParamSpec TempImpt = Param;
                bool isSigned = false;
                SerialServoM3.SerialParamSchema inputDescipt = new SerialServoM3.SerialParamSchema();

                inputDescipt.nParamNo = TempImpt.nNo;
                inputDescipt.szParamDisplay = getParamDisplayFormat(VendorID, TempImpt.nNo, PSL.isHexFormat);
                // The key ends in "Pn" plus the number in the same base as the display name, e.g.
                // number 26 gives "Pn01A" in hex and "Pn26" in decimal.
                inputDescipt.szXMLDescription = szXmlAida + m_szParamHead + ((PSL.isHexFormat) ? TempImpt.nNo.ToString("X3") : TempImpt.nNo.ToString());
                inputDescipt.szDescription = ResMap.Lookup(inputDescipt.szXMLDescription);
                inputDescipt.nSize = TempImpt.ParamSchema.nSize;
                inputDescipt.nCount = TempImpt.ParamSchema.nCount;
                inputDescipt.ParamDef = (OpenCNC.SerialServoEnum.EParamDef)TempImpt.ParamSchema.nCommon;
                inputDescipt.RangeFormat = (OpenCNC.SerialServoEnum.EDisplayFormat)TempImpt.ParamSchema.nHex;
                isSigned = (TempImpt.ParamSchema.nSigned > 0);
                // Permission values other than 0 and 1 leave szPermission unassigned.
                switch (TempImpt.ParamSchema.nPermission)
                {
                    case 0:
                        inputDescipt.szPermission = m_szReadOnly;
                        break;
                    case 1:
                        inputDescipt.szPermission = m_szWritable;
                        break;
                }
                //的範圍都在這個switch下撈出來

                switch (inputDescipt.RangeFormat)
                {
                    case OpenCNC.SerialServoEnum.EDisplayFormat.Hexdecimal:

                        // Four-byte parameters use eight hex digits and all other sizes four, e.g.
                        // size 2 with range 0 to 65535 gives "0000h~FFFFh".
                        string HexString = (inputDescipt.nSize == 4) ? "X8" : "X4";
                        // For unsigned entries the maximum is cast to UInt32 before formatting;
                        // the minimum is formatted as stored.
                        if (isSigned)
                            inputDescipt.szRange = string.Format("{0}h~{1}h", TempImpt.ParamSchema.nMin.ToString(HexString), TempImpt.ParamSchema.nMax.ToString(HexString));
                        else
                            inputDescipt.szRange = string.Format("{0}h~{1}h", TempImpt.ParamSchema.nMin.ToString(HexString), ((UInt32)TempImpt.ParamSchema.nMax).ToString(HexString));
                        break;
                    case OpenCNC.SerialServoEnum.EDisplayFormat.Decimal:

                        // Decimal ranges read "min~max", e.g. "-100~100"; unsigned ones print the
                        // maximum through a UInt32 cast. Display formats other than hex and
                        // decimal leave szRange unset.
                        if (isSigned) inputDescipt.szRange = string.Format("{0}~{1}", TempImpt.ParamSchema.nMin, TempImpt.ParamSchema.nMax);
                        else inputDescipt.szRange = string.Format("{0}~{1}", TempImpt.ParamSchema.nMin, (UInt32)TempImpt.ParamSchema.nMax);

                        break;
                }


                //詳細的falg 一個參數 可能有多個flag
                if (TempImpt.ParamSchema.nCount > 1)
                {
                    // Sub-parameters are built only when a parameter packs more than one field.
                    // Each field i gets the key szXMLDescription + "-" + i and is read from
                    // SubParam[i], so that array needs at least nCount entries.
                    inputDescipt.SubParams = new List<SerialServoM3.SubParam>();

                    for (int i = 0; i < TempImpt.ParamSchema.nCount; i++)
                    {
                        SerialServoM3.SubParam Subtemp = new SerialServoM3.SubParam();
                        Subtemp.nNo = i;
                        Subtemp.szDescription = ResMap.Lookup(inputDescipt.szXMLDescription + "-" + Subtemp.nNo);
                        Subtemp.Format = OpenCNC.SerialServoEnum.EDisplayFormat.Hexdecimal;
                        Subtemp.nBitStart = TempImpt.ParamSchema.SubParam[i].nStart;
                        Subtemp.nBitEnd = TempImpt.ParamSchema.SubParam[i].nEnd;
                        // Inclusive bit span, e.g. bits 4 to 7 give 4 bits.
                        Subtemp.nTotalBits = Subtemp.nBitEnd - Subtemp.nBitStart + 1;
                        // Unpadded hex, e.g. a field range of 0 to 15 gives "0h~Fh".
                        Subtemp.szRange = string.Format("{0:X}h~{1:X}h",
                                TempImpt.ParamSchema.SubParam[i].nMin, TempImpt.ParamSchema.SubParam[i].nMax);
                        inputDescipt.SubParams.Add(Subtemp);
                    }
                }

                PSL.AddItem(inputDescipt);
            }

            // One list per processed vendor entry, appended in InfoList order.
            m_DriverInfoList.Add(PSL);
        }
        #endregion

       
        /// <summary>get Param Name</summary>
        private static string getParamDisplayFormat(OpenCNC.SerialServoEnum.EVendorID nVendorID, int nParam, bool isHex)
        {
            string Result = "";
            // Three-digit uppercase hex when isHex, e.g. 26 gives "Pn01A"; otherwise plain
            // decimal, "Pn26".
            if (isHex)
            {
                Result = "Pn" + nParam.ToString("X3");

            }
            else
            {
                Result = "Pn" + nParam.ToString();
            }
            return Result;
        }


        static readonly List<SerialParamSchemaListM3> m_DriverInfoList = new List<SerialParamSchemaListM3>();
        static readonly DriverInfoM3 m_DriverInfo = new DriverInfoM3();
        static List<Machine.SerialServo.VendorInfo> m_InfoList = new List<Machine.SerialServo.VendorInfo>();
        /// <summary>
        /// Texts stored as szPermission for permission codes 0 and 1.
        /// </summary>
        static string m_szReadOnly = "Read Only";
        static string m_szWritable = "Writable";
        static string m_szParamHead = "Pn";
        /// <summary>
        /// Set by SerialParamDump and not cleared anywhere in this class.
        /// </summary>
        static bool m_bReady = false;

    }
}
