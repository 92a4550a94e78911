/*
 * Collects identification data for every connected serial servo and spindle drive and can write it
 * to a text report. A static constructor creates two lists and fills them through Refresh. Refresh
 * asks Machine.SerialServo for its axes, reads eight device-info items per axis by function code,
 * maps each item to display text, and files the axis as servo or spindle by its type.
 * CreateConfigTxtFile writes the lists as they stood at the last Refresh to a fixed-name file in
 * the given folder.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using System.IO;

namespace Calleno.MMICommon
{
  public class SerialServoInfo
  {
    /// <summary>
    /// InfoItem always holds eight strings in the order of m_DevInfoFuncCode: drive model, drive
    /// software, drive serial, motor model, motor serial, encoder software, encoder resolution,
    /// encoder sensor type.
    /// </summary>
    public struct DeviceData
    {
      public int AxisID;
      public int AxisType;
      public SerialServoEnum.Vendor VendorID;
      public string Name;
      public string[] InfoItem;
    }
    /// <summary>
    /// The codes run consecutively from 17, so SVPackModel is 17 and ENCSensorType is 24.
    /// </summary>
    private enum DevInfoFuncCode
    {
      SVPackModel = 17,
      SVPackSoftVer,
      SVPackSN,
      SVMotorModel,
      SVMotorSN,
      ENCSoftVer,
      ENCResolution,
      ENCSensorType,
    }
    /// <summary>
    /// Each code's position in this array is its InfoItem index and also the order of its line in
    /// the report.
    /// </summary>
    static int[] m_DevInfoFuncCode = new int[] { (int)DevInfoFuncCode.SVPackModel, (int)DevInfoFuncCode.SVPackSoftVer, (int)DevInfoFuncCode.SVPackSN,
      (int)DevInfoFuncCode.SVMotorModel, (int)DevInfoFuncCode.SVMotorSN, (int)DevInfoFuncCode.ENCSoftVer, (int)DevInfoFuncCode.ENCResolution, (int)DevInfoFuncCode.ENCSensorType };

    /// <summary>
    /// Refresh keeps the same list instances and only clears and refills them, so a caller holding
    /// a reference sees the new contents.
    /// </summary>
    static public List<DeviceData> NormalAxisList
    {
      get
      {
        return m_NormalAxisList;
      }
    }
    static private List<DeviceData> m_NormalAxisList = null;

    static public List<DeviceData> SpindleList
    {
      get
      {
        return m_SpindleList;
      }
    }
    static private List<DeviceData> m_SpindleList = null;

    static private string m_szConfigTxtFile = "SerialServoInformation.txt";

    static SerialServoInfo()
    {
      m_NormalAxisList = new List<DeviceData>();
      m_SpindleList = new List<DeviceData>();
      Refresh();
    }

    /// <summary>
    /// Both lists are cleared before the rebuild, so axes no longer connected disappear. Axes whose
    /// type is neither servo nor spindle are dropped.
    /// </summary>
    static public void Refresh()
    {
      m_NormalAxisList.Clear();
      m_SpindleList.Clear();
      Machine.SerialServo.UpdateAllAxesList();
      for (int nAxisIndex = 0; nAxisIndex < Machine.SerialServo.NumOfConnectServo; ++nAxisIndex)
      {
        Machine.SerialServo.AxisInfo ServoAxisInfo = Machine.SerialServo.GetAxisInfo(nAxisIndex);
        DeviceData axisInfo = new DeviceData();
        axisInfo.AxisID = ServoAxisInfo.nAxisID;
        axisInfo.AxisType = ServoAxisInfo.nAxisType;
        axisInfo.VendorID = ServoAxisInfo.VendorID;
        axisInfo.Name = ServoAxisInfo.szName;
        axisInfo.InfoItem = new string[8];
        for (int index = 0; index < 8; ++index)
        {
          int nFuncCode = m_DevInfoFuncCode[index];
          string sDeviceInfo = Machine.SerialServo.GetDeviceInfo(ServoAxisInfo.nAxisID, nFuncCode);
          axisInfo.InfoItem[index] = GetDeviceInfoMapping(ServoAxisInfo.VendorID, nFuncCode, sDeviceInfo);
        }

        switch (ServoAxisInfo.nAxisType)
        {
        case (int)SerialServoEnum.SerialServoDevice.Servo:
          m_NormalAxisList.Add(axisInfo);
          break;
        case (int)SerialServoEnum.SerialServoDevice.Spindle:
          m_SpindleList.Add(axisInfo);
          break;
        default:
          break;
        }
      }
    }
    /// <summary>
    /// Removes any existing file first, because File.Open with CreateNew fails when the file
    /// already exists. The report is built in a memory stream and copied to the file only after
    /// both lists are written. Servo blocks come first, then spindle blocks, under a single
    /// heading. Any exception returns an empty string instead of the path.
    /// </summary>
    static public string CreateConfigTxtFile(string szDstFolder)
    {
      string szFilePath = szDstFolder + "\\" + m_szConfigTxtFile;
      Tools.Disk.File.CheckAndRemove(szFilePath);

      try
      {
        MemoryStream memoryStream = new MemoryStream();
        using (StreamWriter writer = new StreamWriter(memoryStream))
        {
          writer.WriteLine("串列资讯(SerialServo Info.)");
          for (int i = 0; i < m_NormalAxisList.Count; ++i)
          {
            writer.WriteLine("\t" + m_NormalAxisList[i].Name);
            writer.WriteLine("\t驱动器型号(Drive Model):\t\t" + m_NormalAxisList[i].InfoItem[0]);
            writer.WriteLine("\t驱动器韧体版本(Drive Software):\t\t" + m_NormalAxisList[i].InfoItem[1]);
            writer.WriteLine("\t驱动器序号(Drive S/N):\t\t\t" + m_NormalAxisList[i].InfoItem[2]);
            writer.WriteLine("\t马达型号(Motor Model):\t\t\t" + m_NormalAxisList[i].InfoItem[3]);
            writer.WriteLine("\t马达序号(Motor S/N):\t\t\t" + m_NormalAxisList[i].InfoItem[4]);
            writer.WriteLine("\t编码器韧体版本(Enc. Software):\t\t" + m_NormalAxisList[i].InfoItem[5]);
            writer.WriteLine("\t编码器分辨率(Enc. Resolution):\t\t" + m_NormalAxisList[i].InfoItem[6]);
            writer.WriteLine("\t编码器感测类型(Enc. Sensor Type):\t" + m_NormalAxisList[i].InfoItem[7]);
          }
          writer.Flush();
          for (int i = 0; i < m_SpindleList.Count; ++i)
          {
            writer.WriteLine("\t" + m_SpindleList[i].Name);
            writer.WriteLine("\t驱动器型号(Drive Model):\t\t" + m_SpindleList[i].InfoItem[0]);
            writer.WriteLine("\t驱动器韧体版本(Drive Software):\t\t" + m_SpindleList[i].InfoItem[1]);
            writer.WriteLine("\t驱动器序号(Drive S/N):\t\t\t" + m_SpindleList[i].InfoItem[2]);
            writer.WriteLine("\t马达型号(Motor Model):\t\t\t" + m_SpindleList[i].InfoItem[3]);
            writer.WriteLine("\t马达序号(Motor S/N):\t\t\t" + m_SpindleList[i].InfoItem[4]);
            writer.WriteLine("\t编码器韧体版本(Enc. Software):\t\t" + m_SpindleList[i].InfoItem[5]);
            writer.WriteLine("\t编码器分辨率(Enc. Resolution):\t\t" + m_SpindleList[i].InfoItem[6]);
            writer.WriteLine("\t编码器感测类型(Enc. Sensor Type):\t" + m_SpindleList[i].InfoItem[7]);
          }
          // Flush pushes the writer's buffered text into the memory stream before WriteTo copies
          // it to the file.
          writer.Flush();
          FileStream fileStream = File.Open(szFilePath, FileMode.CreateNew);
          memoryStream.WriteTo(fileStream);
          fileStream.Close();
          writer.Close();
          memoryStream.Close();
        }
      }
      catch { return ""; }
      return szFilePath;
    }
    /// <summary>
    /// An empty value or "0" becomes "N/A". For CALLENO drives, the drive model, motor model and
    /// encoder sensor type are looked up in ResMap with the raw value appended to the key; value 5
    /// for motor model looks up "...MotorModel5". That lookup result replaces the N/A, and an empty
    /// result falls back to "N/A". Other vendors and other codes return the raw value.
    /// </summary>
    static private string GetDeviceInfoMapping(SerialServoEnum.Vendor VendorID, int nFuncCode, string DeviceInfo)
    {
      string sReturn = DeviceInfo;
      if (DeviceInfo == "0" || DeviceInfo == "")
      {
        sReturn = "N/A";
      }

      if (VendorID == SerialServoEnum.Vendor.CALLENO)
      {
        switch (nFuncCode)
        {
        case (int)DevInfoFuncCode.SVPackModel:
          sReturn = ResMap.Lookup("MMI::CallenoServo::Caption::DriveModel" + DeviceInfo);
          break;
        case (int)DevInfoFuncCode.SVMotorModel:
          sReturn = ResMap.Lookup("MMI::CallenoServo::Caption::MotorModel" + DeviceInfo);
          break;
        case (int)DevInfoFuncCode.ENCSensorType:
          sReturn = ResMap.Lookup("Browser::SerialDeviceInfo::Caption::CallenoEncType" + DeviceInfo);
          break;
        }
        if (sReturn.Length == 0)
        {
          sReturn = "N/A";
        }
      }
      return sReturn;
    }
  }
}
