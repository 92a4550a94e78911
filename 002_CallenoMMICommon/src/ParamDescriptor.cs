/*
 * Wraps one controller parameter so it can be shown and edited: a system, rotary, serial PLC axis,
 * serial servo or M3 serial servo parameter. The type is fixed at construction, and every switch
 * below branches on it. LoadParamInfo must run first. It casts the supplied info object
 * (TParamSpec, SerialParamSchemaList or SerialParamSchemaListM3) to match that type, then fills in
 * the description, range, permission and addressing fields. After loading, each read of Value
 * fetches from the matching controller source and caches the result, and each write sends the
 * value to that source.
 */
using System;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Descriptor for serial and system parameters.<br/>
    /// CNC Source usage: Parameters list in HMI browser, Auto tunning.
    /// </summary>
    public class ParamDescriptor
    {
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="ParamType">Parameter type.</param>
        public ParamDescriptor(ParamEnum.EParamType ParamType)
        {
            // Strings start empty and numbers at zero, so a descriptor that was never loaded, or
            // failed to load, still returns non-null text.
            m_szParamNo = "";
            m_szParamDescription = "";
            m_szParamXMLDescription = "";
            m_szParamRange = "";
            m_nParamValue = 0;

            // The type decides which info object LoadParamInfo must receive; a mismatched object
            // makes the cast in GetParamInfo throw.
            m_EParamType = ParamType;
            m_nPortID = 0;
            m_nSerialCacheIndex = 0;

            // Writable stays in effect unless a serial or M3 schema supplies a permission string.
            m_EParamProperty = ParamEnum.EParamProperty.Writable;

            m_nAxisID = 0;
            m_nParamNo = 0;
            // Two bytes is the default; only M3 serial parameters replace it with the size from
            // their schema.
            m_nParamSize = 2;
        }


        #region Property
        /// <summary>
        /// Parameter's value.<br />
        /// Get: get parameters cache data.<br />
        /// Set: write parameter to controller.
        /// </summary>
        public int Value
        {
            get
            {
                // Each read goes back to the controller or servo cache rather than returning the
                // value captured at load time.
                return GetParamValue();
            }
            set
            {
                // The setter does not pass on the boolean that SetParamValue returns.
                SetParamValue(value);
            }
        }

        /// <summary>
        /// Parameter's description.
        /// </summary>
        public string Description
        {
            get
            {
                return m_szParamDescription;
            }
        }

        /// <summary>
        /// Parameters range. ex. 0~100
        /// </summary>
        public string Range
        {
            get
            {
                return m_szParamRange;
            }
        }

        /// <summary>
        /// Parameter's number to display on screen.
        /// </summary>
        public string Title
        {
            get
            {
                return m_szParamNo;
            }
        }

        /// <summary>
        /// Gets the parameters property.
        /// </summary>
        public ParamEnum.EParamProperty Property
        {
            get
            {
                return m_EParamProperty;
            }
        }

        /// <summary>
        /// Gets the parameters status. ex. parameter will take effect after reboot.
        /// </summary>
        public int Status
        {
            get
            {
                // Only M3 serial parameters report a status; every other type yields 0.
                return GetParamStatus();
            }
        }

        /// <summary>
        /// Parameter's size in bytes. ex. 1,2,4 bytes.
        /// </summary>
        public int Size
        {
            get
            {
                return m_nParamSize;
            }
        }
        #endregion


        #region PublicMethod
        /// <summary>
        /// Loads parameter information.
        /// </summary>
        /// <param name="szPNo">Parameter number.</param>
        /// <param name="ParamInfo">Parameter information structure.</param>
        /// <returns>Returns true if load successfully, else returns false.</returns>
        public bool LoadParamInfo(string szPNo, object ParamInfo)
        {
            // Passes 0 as the unique ID, which system and rotary parameters ignore.
            return LoadParamInfo(szPNo, ParamInfo, 0);
        }

        /// <summary>
        /// Loads parameter information.
        /// </summary>
        /// <param name="szPNo">Parameter number.</param>
        /// <param name="ParamInfo">Parameter information structure.</param>
        /// <param name="nUniqueID">Axis number or port ID.</param>
        /// <returns>Returns true if load successfully, else returns false.</returns>
        public bool LoadParamInfo(string szPNo, object ParamInfo, int nUniqueID)
        {
            // The number is stored before loading because GetParamInfo parses it or uses it as the
            // schema key; it stays set even when loading fails.
            m_szParamNo = szPNo;
            try
            {
                // Any exception raised while casting or reading is turned into false; fields
                // assigned before the exception keep their new values.
                GetParamInfo(ParamInfo, nUniqueID);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Looks the description up again through ResMap using the stored key; for serial types
        /// this replaces the schema's own description text, and for other types nothing changes.
        /// </summary>
        public void ReloadDescription()
        {
            switch(m_EParamType)
            {
                case ParamEnum.EParamType.RotParam:
                case ParamEnum.EParamType.SerialParam:
                case ParamEnum.EParamType.SerialParamM3:
                case ParamEnum.EParamType.SPLCAParam:
                case ParamEnum.EParamType.SysParam:
                    m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                    break;
            }
        }
        #endregion


        #region PrivateData
        /// <summary>
        /// Holds the number as text; system, rotary and SPLCA types parse it into an index on every
        /// access, while serial types use it as the schema lookup key.
        /// </summary>
        private string m_szParamNo;
        private string m_szParamDescription;
        private string m_szParamXMLDescription;
        private string m_szParamRange;
        private int m_nParamValue;
        private int m_nParamSize;

        private ParamEnum.EParamType m_EParamType;
        private ParamEnum.EParamProperty m_EParamProperty;

        /// <summary>
        /// Kept after loading so that writes to serial parameters can fetch their command indices
        /// again.
        /// </summary>
        private object m_ParamInfoObject;

        private int m_nPortID;
        /// <summary>
        /// The cache slot is resolved once at load from the command index and subindex; reads use
        /// this slot, but writes address the command indices directly.
        /// </summary>
        private int m_nSerialCacheIndex;
        private int m_nAxisID;          //for serial servo TPF use

        /// <summary>
        /// The numeric number taken from the M3 schema, used together with the axis ID in place of
        /// the text number.
        /// </summary>
        private int m_nParamNo;          //for serial servo TPF use

        #endregion


        #region PrivateMethod
        /// <summary>
        /// Only the serial servo write reports success; the other branches return true without
        /// checking.
        /// </summary>
        private bool SetParamValue(int nVal)
        {
            bool nRet = true;
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.SysParam:
                    Cnc.Param[Utility.FastIntParse(m_szParamNo)] = nVal;
                    break;
                case ParamEnum.EParamType.SerialParam:
                    int nCmdIndex = ((SerialParamSchemaList)m_ParamInfoObject).FetchCommand(m_szParamNo).nIndex;
                    int nSubCmdIndex = ((SerialParamSchemaList)m_ParamInfoObject).FetchCommand(m_szParamNo).nSubIndex;
                    nRet = Machine.SerialServo.WriteData(m_nPortID, nCmdIndex, nSubCmdIndex, nVal);
                    break;
                case ParamEnum.EParamType.SPLCAParam:
                    // SPLCA parameters are addressed by the axis ID captured at load plus the
                    // parsed number.
                    SerialPLCAxis.Param[m_nAxisID, Utility.FastIntParse(m_szParamNo)] = nVal;
                    break;
                case ParamEnum.EParamType.RotParam:
                    Rot.Param[Utility.FastIntParse(m_szParamNo)] = nVal;
                    break;

                case ParamEnum.EParamType.SerialParamM3:
                    // M3 writes use the schema's numeric parameter number, not the parsed text
                    // number.
                    Machine.SerialServo.ParamPutValue(m_nAxisID, m_nParamNo, nVal);
                    break;
            }
            return (nRet);
        }

        private int GetParamStatus()
        {
            int nStatus = 0;
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.SerialParamM3:
                    nStatus = Machine.SerialServo.ParamGetStatus(m_nAxisID, m_nParamNo);
                    break;
                default:
                    break;
            }
            return (nStatus);
        }

        private int GetParamValue()
        {
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.SerialParam:
                    // The value is written straight into the cached field through the ref
                    // argument.
                    Machine.SerialServo.ReadData(m_nPortID, m_nSerialCacheIndex, ref m_nParamValue);
                    break;
                case ParamEnum.EParamType.SysParam:
                    m_nParamValue = Cnc.Param[Utility.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.SPLCAParam:
                    m_nParamValue = SerialPLCAxis.Param[m_nAxisID, Utility.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.RotParam:
                    m_nParamValue = Rot.Param[Utility.FastIntParse(m_szParamNo)];
                    break;

                case ParamEnum.EParamType.SerialParamM3:
                    Machine.SerialServo.ParamGetValue( m_nAxisID,m_nParamNo,ref m_nParamValue);
                    break;
            }
            // If the type matches no case, the last cached value is returned, which is 0 if
            // nothing was read yet.
            return (m_nParamValue);
        }

        private void GetParamInfo(object ParamInfoObject, int nUniqueID)
        {
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.SysParam:
                    m_ParamInfoObject = ParamInfoObject;

                    TParamSpec ParamInfo = (TParamSpec)ParamInfoObject;
                    // The resource key is the prefix plus the spec's number; for example, No 12
                    // gives "Browser::SysParam_Axes::Caption::12".
                    m_szParamXMLDescription = ("Browser::SysParam_Axes::Caption::" + ParamInfo.No);
                    m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                    // The range text joins the bounds with a tilde, so LBound 0 and UBound 100
                    // give "0~100".
                    m_szParamRange = ParamInfo.LBound.ToString() + "~" + ParamInfo.UBound.ToString();
                    // The initial value is indexed by the parsed m_szParamNo, not by the spec's No
                    // field.
                    m_nParamValue = Cnc.Param[Utility.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.SerialParam:
                    m_ParamInfoObject = ParamInfoObject;
                    // Here nUniqueID is the port ID; SPLCA and M3 treat it as an axis ID, and
                    // system and rotary parameters ignore it.
                    m_nPortID = nUniqueID;
                    SerialParamSchemaList ParamInfoSchema = (SerialParamSchemaList)ParamInfoObject;
                    // FetchCommand is called once per field with the same key, and then once more
                    // to get the whole command.
                    m_szParamXMLDescription = ParamInfoSchema.FetchCommand(m_szParamNo).szXMLDescription;
                    m_szParamDescription =ParamInfoSchema.FetchCommand(m_szParamNo).szDescription;
                    m_szParamRange = ParamInfoSchema.FetchCommand(m_szParamNo).szRange;
                    TunningClass.TunningCommand TC = ParamInfoSchema.FetchCommand(m_szParamNo);
                    m_EParamProperty = GetParamProperty(TC.szPermission);
                    // The index and subindex are mapped to a cache slot, which later reads depend
                    // on.
                    m_nSerialCacheIndex = Machine.SerialServo.GetCacheListIndex(m_nPortID, TC.nIndex, TC.nSubIndex);
                    Machine.SerialServo.ReadData(m_nPortID, m_nSerialCacheIndex, ref m_nParamValue);
                    break;
                case ParamEnum.EParamType.SPLCAParam:
                    m_ParamInfoObject = ParamInfoObject;
                    m_nAxisID = nUniqueID;
                    TParamSpec SPLCAParamInfo = (TParamSpec)ParamInfoObject;
                    m_szParamXMLDescription = ("Browser::SPLCAParam::Caption::" + SPLCAParamInfo.No);
                    m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                    m_szParamRange = SPLCAParamInfo.LBound.ToString() + "~" + SPLCAParamInfo.UBound.ToString();
                    // The value is read at load time using the axis ID that was just assigned, so
                    // the assignment must come first.
                    m_nParamValue = SerialPLCAxis.Param[m_nAxisID, Utility.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.RotParam:
                    m_ParamInfoObject = ParamInfoObject;

                    TParamSpec RotParamInfo = (TParamSpec)ParamInfoObject;
                    m_szParamXMLDescription = ("Browser::RotParam::Caption::" + RotParamInfo.No);
                    m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                    m_szParamRange = RotParamInfo.LBound.ToString() + "~" + RotParamInfo.UBound.ToString();
                    m_nParamValue = Rot.Param[Utility.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.SerialParamM3:
                    m_ParamInfoObject = ParamInfoObject;
                    m_nAxisID = nUniqueID;
                    SerialParamSchemaListM3 SerialParamInfo = (SerialParamSchemaListM3)ParamInfoObject;
                    SerialServoM3.SerialParamSchema CMDInfo = SerialParamInfo.FetchCommand(m_szParamNo);
                    m_szParamXMLDescription = CMDInfo.szXMLDescription;
                    m_szParamDescription = CMDInfo.szDescription;
                    m_szParamRange = CMDInfo.szRange;
                    m_EParamProperty = GetParamProperty(CMDInfo.szPermission);
                    m_nParamNo = CMDInfo.nParamNo;
                    // No value is read at load time for M3 parameters; m_nParamValue keeps its
                    // earlier content until Value is first read.
                    m_nParamSize = CMDInfo.nSize;
                    break;
            }
        }

        /// <summary>
        /// Maps the permission text exactly; any unmatched string, including null, falls through to
        /// Writable.
        /// </summary>
        private ParamEnum.EParamProperty GetParamProperty(string szProperty)
        {
            ParamEnum.EParamProperty ParamProperty = ParamEnum.EParamProperty.Writable;

            switch (szProperty)
            {
                case "None Visible":
                    ParamProperty = ParamEnum.EParamProperty.NoneVisible;
                    break;
                case "Read Only":
                    ParamProperty = ParamEnum.EParamProperty.ReadOnly;
                    break;
                case "Writable":
                    ParamProperty = ParamEnum.EParamProperty.Writable;
                    break;
            }
            return ParamProperty;
        }
        #endregion
    }
}
