/*
 * Shows a checklist of serial servo axes and spindles on a browser page and, on request, writes
 * default drive parameters to the ticked ones. On_Init loads the page and fills up to 16 axis and
 * 6 spindle checkboxes from Machine.SerialServo, storing the counts that later bound the restore
 * loops. A focus event keeps the name of the focused component so DoSelectCurFocusItem can toggle
 * it. DoRestoreParam runs only while the CNC reports Ready. It restores axes and then spindles,
 * choosing per drive vendor between a default parameter file, register writes or nothing, and
 * shows one message for both.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Microsoft.WindowsCE.Forms;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using Calleno.MMICommon.OBControl;
    using Calleno.MMICommon.Tools;

    public class Scr_SerialParam : ScreenBase
    {


        #region Variables

        private OCBrowser m_ocbSerialParam = null;
        /// <summary>
        /// Number of serial axes found by InitAxisMenu; RestoreAxesParam checks exactly this many
        /// checkboxes, starting at Cbx_AxisItem1.
        /// </summary>
        private int m_nAxisItemCount = 0;
        /// <summary>
        /// Number of serial spindles found by InitSpindleMenu; it bounds the loop in
        /// RestoreSpindleParam.
        /// </summary>
        private int m_nSpindleItemCount = 0;
        /// <summary>
        /// Name of the last focused browser component, kept by OCB_SerialParam_OnFocusChanged; it
        /// stays empty until the first focus change.
        /// </summary>
        private string m_szCurrentFocusName = "";
        /// <summary>
        /// Restore param files
        /// </summary>
        private string m_szDefaultParamScrFile = "\\Common\\AppData\\RestoreSerialDefault.xml";
        /// <summary>
        /// Default parameter files: M2Sigma5 is sent to Panasonic drives and M2Sigma7 to Yaskawa
        /// drives during a restore.
        /// </summary>
        private string m_strDefaultParam_M2Sigma5 = "\\DiskC\\OpenCNC\\Data\\Servo\\M2Sigma5_default.dat";
        private string m_strDefaultParam_M2Sigma7 = "\\DiskC\\OpenCNC\\Data\\Servo\\M2Sigma7_default.dat";


        #endregion

        public Scr_SerialParam()
        {
            ScreenName = "Scr_SerialParam";
            InitFenuActionDic();
        }

        ///<summary>
        /// Translate to INIT.
        ///</summary>
        ///<remarks>
        /// Include .controls and set veriables of screen Translate TO INIT.
        ///</remarks>
        public override void On_Init()
        {
            // prevents double executing
            if (isLoaded)
            {
                return;
            }
            // The page is hosted in an OB_Extension stored in the OCBrowser-typed field.
            m_ocbSerialParam = new OB_Extension();
            AddBrowserControlIntoScreen(m_ocbSerialParam);

            m_ocbSerialParam.HStretch = ReLayout.HStretch;
            m_ocbSerialParam.VStretch = ReLayout.VStretch;

            m_ocbSerialParam.Location = new System.Drawing.Point(0, 0);
            m_ocbSerialParam.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSerialParam.BorderStyle = System.Windows.Forms.BorderStyle.None;

            m_ocbSerialParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_SerialParam_OnFocusChanged);
            ClientSize = ReLayout.Size(800, 470);

            // The menus are filled only after the page loads, because they write to its checkbox
            // components.
            m_ocbSerialParam.LoadPage(Paths.Res.RePath(m_szDefaultParamScrFile), true);
            InitAxisMenu();
            InitSpindleMenu();
        }

        ///<summary>
        /// Translate to Show setting.
        ///</summary> 
        public override void On_Show()
        {
            // On_Show focuses the browser directly, while SetChildFocus below only forwards focus
            // to an active panel.
            m_ocbSerialParam.Focus();
        }

        public override void SetChildFocus()
        {
            // With no active panel, nothing is focused here.
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle r = this.GetClientRect();

            // The null check covers resizes that arrive before On_Init creates the browser. After
            // that, the browser is kept filling the client rectangle.
            if (m_ocbSerialParam != null)
            {
                m_ocbSerialParam.Location = new System.Drawing.Point(r.X, r.Y);
                m_ocbSerialParam.Size = new System.Drawing.Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }

        #region Private Function
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowSerialDefault", new DoActionHandler(this.DoShowSerialDefault));
            this.AddAction("ExitSerialDefault", new DoActionHandler(this.ExitSerialDefault));
            this.AddAction("DoSelectCurFocusItem", new DoActionHandler(this.DoSelectCurFocusItem));
            this.AddAction("DoRestoreParam", new DoActionHandler(this.DoRestoreParam));
        }

        private void DoShowSerialDefault(object sender, EventArgs e)
        {
            // Switches to this screen; ExitSerialDefault goes back to the previous one.
            RaiseSwitchScreen();
        }

        private void ExitSerialDefault(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        void OCB_SerialParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szCurrentFocusName = e.ComponentName;
        }

        private void InitAxisMenu()
        {
            string szAxis_NameProp = "";
            string szAxis_VisibleProp = "";

            List<int> AxesIdList = Machine.SerialServo.AxesIdList;
            // list all serial servo
            m_nAxisItemCount = AxesIdList.Count;

            // All 16 slots are hidden first, then the first m_nAxisItemCount get an axis name and
            // become visible. Ids in AxesIdList start at 1, so id 3 is named through index 2. Axes
            // beyond the 16th get no checkbox.
            for (int i = 0; i < 16; i++)
            {
                szAxis_NameProp = String.Format("AxesItem.Cbx_AxisItem{0}.Caption", i + 1);
                szAxis_VisibleProp = String.Format("AxesItem.Cbx_AxisItem{0}.Visible", i + 1);
                m_ocbSerialParam.ComponentProperty[szAxis_VisibleProp] = "False";

                if (i < m_nAxisItemCount)
                {
                    m_ocbSerialParam.ComponentProperty[szAxis_NameProp] = Machine.Axis.GetName(AxesIdList[i] - 1, true);
                    m_ocbSerialParam.ComponentProperty[szAxis_VisibleProp] = "True";
                }
            }

            // With no serial axes, the Select All box is hidden as well.
            if (m_nAxisItemCount == 0)
            {
                m_ocbSerialParam.ComponentProperty["AxesItem.Cbx_SelectAllAxes.Visible"] = "False";
            }
        }

        private void InitSpindleMenu()
        {
            string szSpindle_NameProp = "";
            string szSpindle_VisibleProp = "";

            List<int> SpindleIdList = Machine.SerialServo.SpindleIdList;
            m_nSpindleItemCount = SpindleIdList.Count;

            // Same scheme with 6 slots; the caption is "S" plus the spindle id, so id 2 reads
            // "S2".
            for (int i = 0; i < 6; i++)
            {
                szSpindle_NameProp = String.Format("SpindleItem.Cbx_SpindleItem{0}.Caption", i + 1);
                szSpindle_VisibleProp = String.Format("SpindleItem.Cbx_SpindleItem{0}.Visible", i + 1);
                m_ocbSerialParam.ComponentProperty[szSpindle_VisibleProp] = "False";

                if (i < m_nSpindleItemCount)
                {
                    m_ocbSerialParam.ComponentProperty[szSpindle_VisibleProp] = "True";
                    m_ocbSerialParam.ComponentProperty[szSpindle_NameProp] = String.Format("S{0}", SpindleIdList[i]);
                }
            }

            if (m_nSpindleItemCount == 0)
            {
                m_ocbSerialParam.ComponentProperty["SpindleItem.Cbx_SelectAllSpindle.Visible"] = "False";
            }
        }

        private void DoSelectCurFocusItem(object sender, EventArgs e)
        {
            // Only the exact string "False" becomes "True"; any other value becomes "False".
            // Before any focus change the name is empty and the key is just ".Select".
            string property = String.Format("{0}.Select", m_szCurrentFocusName);
            if (m_ocbSerialParam.ComponentProperty[property] == "False")
            {
                m_ocbSerialParam.ComponentProperty[property] = "True";
            }
            else
            {
                m_ocbSerialParam.ComponentProperty[property] = "False";
            }
        }

        private void DoRestoreParam(object sender, EventArgs e)
        {
            string szMessage = ResMap.Lookup("Browser::RestoreSerialDefault::RestoreSerialSuccess");

            // Nothing is written to any drive unless the CNC status is Ready.
            if (Calleno.OpenCNC.Cnc.State.CncStatus != Calleno.OpenCNC.Cnc.ECncStatus.Ready)
            {
                //收檔尚未完成
                ShowMessageBox.Show(ResMap.Lookup("Browser::RestoreSerialDefault::TransferNotReady"));
                return;
            }

            // Both restores run even if the axes fail, and a failure in either one switches the
            // single final message to the failure text.
            if (!RestoreAxesParam())
            {
                szMessage = ResMap.Lookup("Browser::RestoreSerialDefault::RestoreSerialFail");
            }
            if (!RestoreSpindleParam())
            {
                szMessage = ResMap.Lookup("Browser::RestoreSerialDefault::RestoreSerialFail");
            }

            ShowMessageBox.Show(szMessage);
        }

        private bool RestoreAxesParam()
        {
            bool bReturn = true;

            // Box i shows AxesIdList[i] on the page, but its port comes from AxesPortNoList[i], so
            // the two lists must share one order. The vendor is then looked up by that port
            // number.
            List<int> AxesPortNoList = Machine.SerialServo.AxesPortNoList;
            string szPropery = "";
            for (int i = 0; i < m_nAxisItemCount; i++)
            {
                szPropery = String.Format("AxesItem.Cbx_AxisItem{0}.Select", i + 1);
                // Any Select value other than "False" counts as ticked.
                if (m_ocbSerialParam.ComponentProperty[szPropery] == "False")
                    continue;

                int deviceNumber = AxesPortNoList[i];
                string strReturn = "";
                OpenCNC.SerialServoEnum.Vendor enVendorID = Machine.SerialServo.VendorIdByPortList[AxesPortNoList[i]];

                // Fanuc and Calleno axes get no file here. They leave bReturn true and count as
                // restored.
                switch (enVendorID)
                {
                    case OpenCNC.SerialServoEnum.Vendor.Panasonic:
                        {
                            bReturn = SerialParamRestore.RestoreSerialParamByFile(m_strDefaultParam_M2Sigma5, deviceNumber, ref strReturn);
                            break;
                        }
                    case OpenCNC.SerialServoEnum.Vendor.Yaskawa:
                        {
                            bReturn = SerialParamRestore.RestoreSerialParamByFile(m_strDefaultParam_M2Sigma7, deviceNumber, ref strReturn);
                            break;
                        }
                    case OpenCNC.SerialServoEnum.Vendor.Fanuc:
                        {
                            break;
                        }
                    case OpenCNC.SerialServoEnum.Vendor.Calleno:
                        {
                            break;
                        }
                }
                // The first failed write ends the loop, leaving later ticked axes untouched. A
                // vendor outside the four cases leaves bReturn as it was.
                if (bReturn == false)
                    break;
            }

            return bReturn;
        }
        private bool RestoreSpindleParam()
        {
            bool bReturn = true;

            List<int> SpindleIdList = Machine.SerialServo.SpindleIdList;
            string szPropery = "";
            for (int i = 0; i < m_nSpindleItemCount; i++)
            {
                szPropery = String.Format("SpindleItem.Cbx_SpindleItem{0}.Select", i + 1);
                if (m_ocbSerialParam.ComponentProperty[szPropery] == "False")
                    continue;

                // A spindle's port comes from the AxisSpindle parameter indexed by spindle id
                // minus 1, so spindle id 1 uses AxisSpindle[0]. The vendor is then looked up by
                // that port.
                int deviceNumber = Machine.Param.AxisSpindle[SpindleIdList[i] - 1];
                string strReturn = "";
                OpenCNC.SerialServoEnum.Vendor enVendorID = Machine.SerialServo.VendorIdByPortList[deviceNumber];

                switch (enVendorID)
                {
                    case OpenCNC.SerialServoEnum.Vendor.Panasonic:
                        {
                            bReturn = SerialParamRestore.RestoreSerialParamByFile(m_strDefaultParam_M2Sigma5, deviceNumber, ref strReturn);
                            break;
                        }
                    case OpenCNC.SerialServoEnum.Vendor.Yaskawa:
                        {
                            bReturn = SerialParamRestore.RestoreSerialParamByFile(m_strDefaultParam_M2Sigma7, deviceNumber, ref strReturn);
                            break;
                        }
                    case OpenCNC.SerialServoEnum.Vendor.Fanuc:
                        {
                            break;
                        }
                    // Calleno spindles get register writes instead of a file.
                    case OpenCNC.SerialServoEnum.Vendor.Calleno:
                        {
                            bReturn = RestoreCallenoSpindle(deviceNumber);
                            break;
                        }
                }
                // As with axes, the first failure ends the loop, and the remaining ticked spindles
                // are not restored.
                if (bReturn == false)
                    break;
            }

            return bReturn;
        }

        /// <summary>
        /// Writes fixed values to the drive through the commands P3-32, Fn-31, Fn-33 and Fn-30, in
        /// that order, taking each command's index and subindex from the Calleno driver schema.
        /// Returns false if the schema is missing or any of the first three writes fails, and the
        /// remaining writes are then not sent.
        /// </summary>
        private bool RestoreCallenoSpindle(int nPortId)
        {
            // The schema is found by comparing each entry's VendorId string with the Calleno enum
            // value written as a decimal number. Only the first match is used.
            string strVendorId = ((int)OpenCNC.SerialServoEnum.Vendor.Calleno).ToString();
            SerialParamSchemaList SerialList = null;
            List<SerialParamSchemaList> DriverInfoList = DriverInfo.GetDriverInfo();
            for (int i = 0; i < DriverInfoList.Count; i++)
            {
                if (DriverInfoList[i].VendorId == strVendorId)
                {
                    SerialList = DriverInfoList[i];
                    break;
                }
            }
            if (SerialList == null)
                return false;

            int nP80GearR = 1;
            int nDriverCurrent = 520;
            int password = 1234;
            int nDriverEEPROM = 1;
            int nDriverEEPROM_Read = 0;
            Calleno.MMICommon.TunningClass.TunningCommand tunningcommand = SerialList.FetchCommand("P3-32");
            if (!Machine.SerialServo.WriteData(nPortId, tunningcommand.nIndex, tunningcommand.nSubIndex, nP80GearR))
                return false;
            tunningcommand = SerialList.FetchCommand("Fn-31");
            if (!Machine.SerialServo.WriteData(nPortId, tunningcommand.nIndex, tunningcommand.nSubIndex, nDriverCurrent))
                return false;
            Machine.SerialServo.ReadData(nPortId, tunningcommand.nIndex, tunningcommand.nSubIndex, ref nDriverEEPROM_Read);
            tunningcommand = SerialList.FetchCommand("Fn-33");
            if (!Machine.SerialServo.WriteData(nPortId, tunningcommand.nIndex, tunningcommand.nSubIndex, password))
                return false;
            tunningcommand = SerialList.FetchCommand("Fn-30");
            Machine.SerialServo.WriteData(nPortId, tunningcommand.nIndex, tunningcommand.nSubIndex, nDriverEEPROM);

            return true;
        }
        #endregion
    }
}
