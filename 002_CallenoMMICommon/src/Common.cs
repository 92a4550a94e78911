/*
 * Declares the library's shared types and contains no executable logic. The enums cover disk
 * operations, platform status codes, hardware and CPU identifiers, parameter kinds, calibration,
 * backup items and station state. The interfaces cover backup and serial-parameter backup and
 * restore, and the sequential structs are used for native calls. Every nested namespace sits under
 * Calleno.MMICommon, so Tools.DiskEnum resolves as Calleno.MMICommon.Tools.DiskEnum, while
 * ReadWriteResult at the end lives in System.MessagingCE. Most enums number their members from 0
 * in declaration order, so inserting or reordering a member changes the number of every later
 * member.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using static Calleno.MMICommon.Log;
using System.IO;
using System.Threading;
using SYMERIX.OpenInstaller.Utility;
using System.Xml.Serialization;
namespace Calleno.MMICommon
{
    #region Enum class
    #region File Structure Enum
    namespace Tools.DiskEnum
    {
        /// <summary>
        /// OverWrite and NonOverWrite are pinned to 0 and 1 in both EDirectoryOP and EFileOP, so a
        /// value cast from one enum to the other keeps its meaning.
        /// </summary>
        public enum EDirectoryOP
        {
            OverWrite = 0,
            NonOverWrite = 1,
        };
        public enum EFileOP
        {
            OverWrite = 0,
            NonOverWrite = 1,
        };
    }
    #endregion
    #region PlatformApiEnum
    namespace PlatformApiEnum
    {
        /// <summary>
        /// S_OK, S_FALSE and S_FAIL take the COM HRESULT values 0, 1 and 0x80004005. The unchecked
        /// cast is needed because 0x80004005 exceeds int.MaxValue and becomes -2147467259. A sign
        /// test (hr &lt; 0) catches S_FAIL and S_NOSUPPORT (-1) but not S_FALSE or the positive
        /// ERR_ codes.
        /// </summary>
        public enum PAPI_STATUS
        {
            S_NOSUPPORT = -1,
            S_OK = 0,
            S_FALSE = 0x00000001,
            S_FAIL = unchecked((int)0x80004005),
            ERR_READ_BOOTCFG = 0x10000101,
            ERR_WRITE_BOOTCFG = 0x10000102,
            ERR_BOOTCFG_SIGN_VER = 0x10000103,
        }
        /// <summary>
        /// Ok and NoError are aliases of Success, all 0, so they compare equal; ToString on 0 may
        /// print any of the three names. NotSupport is 1 and ReadWriteFail is 2.
        /// </summary>
        public enum PAPI_LcdResResult
        {
            Success,
            NotSupport,
            ReadWriteFail,
            Ok = Success,
            NoError = Success,
        }
        public enum PAPI_Device
        {
            FRAM,
            CNC2,
            M2,
            CPLD
        }
    }
    #endregion
    #region PlatformEnum
    namespace PlatformEnum
    {
        /// <summary>
        /// Members count up from _3A6Av1 = 0, so Unknow is 11. The leading underscores make names
        /// that begin with a digit legal identifiers. Adding a member before Unknow raises Unknow's
        /// number.
        /// </summary>
        public enum HW_ID
        {
            _3A6Av1 = 0,
            _3A6Av2,
            _3B6Bv1,
            _3B6Bv2,
            _30GM,
            _HHB,
            _21A,
            _11B,
            _22A,
            _EHMC_M3,
            _EHMC_M2,
            Unknow,
        }

        /// <summary>
        /// Win32 is pinned at 0 and the rest follow in order, which makes Unknow 8.
        /// </summary>
        public enum CPUType
        {
            Win32 = 0,
            AM35x,
            AM335x,
            AM3354,
            ATOM,
            LX,
            PCA6773,
            VX,
            Unknow
        }

        public enum PlatformType
        {
            X86,
            ARM,
        }
        public enum ScrResolution
        {
            E800x600,
            E1024x768,
            E800x480,
            Custom,
        }
    }
    #endregion

    #region SerialParamEnum
    namespace ParamEnum
    {
        public enum EParamType
        {
            /// <summary>
            /// 系統參數: ReadOnly, Writable
            /// </summary>
            SysParam,
            /// <summary>
            /// 軸參數: ReadOnly, Writable
            /// </summary>
            SerialParam,
            /// <summary>
            ///  桿規: ReadOnly, Writable
            /// </summary>
            SPLCAParam,
            /// <summary>
            /// 旋轉軸參數: ReadOnly, Writable
            /// </summary>
            RotParam,
            /// <summary>
            /// 322軸參數：Readonly, Writable
            /// </summary>
            SerialParamM3,
            /// <summary>
            /// 無法判定的參數狀態。此狀態不應產現。否則表示呼叫者沒有正確的控制參數類別。
            /// </summary>
            UnKnown
        }
        /// <summary>
        /// 架構上的提示敘述
        /// ReadOnly等於參數權限設定為readOnly
        /// NoneVisable等於參數權限設定為NoVisable
        /// </summary>
        public enum EParamProperty
        {
            ReadOnly,
            Writable,
            NoneVisible,
        }
    }
    namespace SerialParamEnum
    {
        /// <summary>
        /// Command words of the Calleno drive (index, sub-index 4), beside save 0x27EE, authority
        /// 0x27EF and reset 0x27F1: writing 1 to S_POSITIONING_CHANGE makes the drive take the
        /// spindle home offset (0x226C) just written; writing 1 to PARAM_SAVE stores the parameters
        /// in the drive.
        /// </summary>
        public enum CALLENO_DRV_PARAM
        {
            PARAM_SAVE = 0x27EE,
            S_POSITIONING_CHANGE = 0x27F0,
        }
    }

    #endregion

    #region AdjustEnum

    namespace AdjustEnum
    {
        /// <summary>
        /// 校正項目種類
        /// </summary>
        public enum EAdjustType
        {
            /// <summary>
            /// NotSupport is pinned at -1 so the real items start at 0: SpindlePositioning 0,
            /// SpindleAccDeceleration 1, SpindleTapping 2, BallBar 3. An unset EAdjustType is
            /// therefore SpindlePositioning, not NotSupport.
            /// </summary>
            NotSupport = -1,
            SpindlePositioning,
            SpindleAccDeceleration,
            SpindleTapping,
            BallBar,
        }
        /// <summary>
        /// 校正中斷狀態
        /// </summary>
        public enum EAdjustState
        {
            /// <summary>
            /// AD_SUCCESS is 0, so default(EAdjustState) reads as success.
            /// </summary>
            AD_SUCCESS,     //校正成功
            AD_ABORT,   //校正中斷
            AD_FAIL,    //校正失敗
        };
        /// <summary>
        /// BallBar校正時需輸入的參數
        /// </summary>
        public enum EBallBarInput
        {
            /// <summary>
            /// Numbering starts at 1, so 0, the default of an unset EBallBarInput, matches no
            /// member.
            /// </summary>
            PLANE = 1,
            DIRECTION = 2,
            WORKPIECE_FRAME = 3,
            RADIUS = 4,
            FEEDRATE = 5
        }
        /// <summary>
        /// 校正軸
        /// </summary>
        public enum EAdjustAxis
        {
            X,
            Y,
            Z
        }
        /// <summary>
        /// 校正平面
        /// </summary>
        public enum EAdjustPlane
        {
            /// <summary>
            /// Values run XY 0, ZX 1, YZ 2; the second plane is written Z first.
            /// </summary>
            XY,
            ZX,
            YZ
        }
    }
    #endregion

    #region FMD_StructEnum
    namespace Api.FMD_Enum
    {
        /// <summary>
        /// Holds the same numbers as the first four members of PAPI_STATUS but is a separate type,
        /// so moving a status between the two needs an explicit cast.
        /// </summary>
        public enum FMD_STATUS
        {
            S_NOSUPPORT = -1,
            S_OK = 0,
            S_FALSE = 0x00000001,
            S_FAIL = unchecked((int)0x80004005),
        }
    }

    namespace Api.FMD_Enum
    {
        /// <summary>
        /// This second Api.FMD_Enum block adds to the same namespace as the block above; DiskC is 0
        /// and DiskA is 1.
        /// </summary>
        public enum FMD_DISK
        {
            DiskC = 0,
            DiskA
        }

    }
    #endregion

    #region BackRestore
    #region ENUM
    namespace BackupRestore
    {
        /// <summary>
        /// COUNT is 3, the number of members before it, and stays correct only while it remains the
        /// last member.
        /// </summary>
        public enum E_AB_Action
        {
            AB_DiskC = 0,
            AB_DiskA,
            AB_DiskC_OCRes,
            COUNT
        }
        /// <summary>
        /// ABCOUNT is 7, matching the seven items above it, as long as it stays last.
        /// </summary>
        public enum EABBackupItem
        {
            ABLadder = 0,
            ABMacro,
            ABOCRes,
            ABParameter,
            ABParameterExt,
            ABRegistry,
            ABAuthoData,
            ABCOUNT,
        }

        /// <summary>
        /// COUNT is 17, the number of items before it, so it can size an array indexed by this enum
        /// only while it remains last.
        /// </summary>
        public enum EBackupItem
        {
            Ladder,
            Parameter,
            ParameterExt,
            Macro,
            Registry,
            OCRes,
            HistoryAlarm,
            OPLog,
            DriverParameter,
            DataLog,
            AuthoData,
            SPLCAData,
            ECamData,
            SRIParameter,
            SystemInfoTxt,
            RotData,
            SysData,
            COUNT
        };
    }
    #endregion //ENUM

    #region Api Class
    namespace BackupRestore
    {
        /// <summary>
        /// Internal, so only this assembly can implement or call it. Its two methods share their
        /// signatures with the public delegates below and with the first two members of
        /// IBackupItem.
        /// </summary>
        internal interface IBackupCopy
        {
            bool CopyCNCDataTo(string szDesDir);
            void CopyZipDataTo(string szZipDir, string szDesDir);
        }
        /// <summary>
        /// A method group such as the CopyCNCDataTo of any IBackupItem or IBackupCopy converts to
        /// this delegate, because the parameter and return types match exactly.
        /// </summary>
        public delegate bool CopyCNCDataMethod(string szDesDir);
        public delegate void CopyZipDataMethod(string szZipDir, string szDesDir);
        public interface IBackupItem
        {
            bool CopyCNCDataTo(string szDesDir);
            void CopyZipDataTo(string szZipDir, string szDesDir);
            string GetItemName();
            List<PathPair> GetPathList();
        }
        /// <summary>
        /// DoBackUpFile's only argument is a flag, so any destination or comment it uses can only
        /// come from the setters or other state of the implementing object.
        /// </summary>
        public interface IBackupAction
        {
            void SetDestPath(string szDestDirPath, string szFileName);
            void SetZipFileComment(string szFileComment);
            void DoBackUpFile(bool bCheckMachineStatus);
        }
        public interface IBackupItemMgr
        {
            /// <summary>
            /// szCopySizeInfo is passed by ref, so the caller must pass an initialized string and
            /// may find it replaced after the call.
            /// </summary>
            void CopyCNCDataTo(bool[] bEnumArray, string szDesDir, ref string szCopySizeInfo);
            void CopyZipDataTo(bool[] bEnumArray, string szSrcDir, string szDesPath);
            /// <summary>
            /// Sizes are ulong and never negative; comparing them with signed figures needs an
            /// explicit conversion.
            /// </summary>
            ulong GetBackupNeedSize(bool[] bEnumArray);
            ulong GetRestoreNeedSize(bool[] bEnumArray, string szZipFilePath);
            string GetZipFileComment(string szFullFilePath);
            bool[] GetZipDirBoolArray(string szFullFilePath);
            string[] GetRestoreItemDirList(bool[] bList);
            string GetItemName(int Index);
        }
    }
    #endregion //Api Class
    #endregion //BackRestore
    #endregion //Enum class

    #region SerialParam
    namespace SerialParam
    {
        #region Restore
        public interface ISerialRestore
        {
            bool isLegalFile();
            bool CheckNumOfAxis();
            void RestoreParam(int nPortID);
        }
        #endregion
        #region BackUp
        public interface ISerialBackup
        {
            /// <summary>
            /// The writers are reference types passed by ref, so an implementation can write
            /// through them and can also replace the caller's variable with another writer.
            /// </summary>
            void WriteBackupHeader(int nNumOfAxis, ref BinaryWriter BinWriter);
            void WriteBackupFile(int nAxisID, string szParamNo, ref BinaryWriter BinWriter, ref TextWriter TxtWriter);
            /// <summary>
            /// szMsg is by ref, which lets the implementation hand back a message alongside the
            /// returned CRC string.
            /// </summary>
            string GetFileCRC(string szFilePath, ref string szMsg);
        }
        #endregion
    }
    #endregion

    #region Tools.Disk
    namespace Tools.DiskEnum
    {
        /// <summary>
        /// The values are single bits, so they combine with |; All is 0x1 | 0x2 | 0x8 = 0xB.
        /// HasFlag(None) returns true for every value, so test None with == instead.
        /// </summary>
        [Flags]
        public enum CopyFileOptions : int
        {
            /// <summary>FILE_COPY_NONE.</summary>
            None = 0x0,

            /// <summary>COPY_FILE_FAIL_IF_EXISTS.</summary>
            FailIfDestinationExists = 0x1,

            // RESTARTABLE implies NO_BUFFERING !
            // this is a performance hindrance, therefore it is NOT recommended
            // to use restartable copy, it is mainly useful if your app is
            // a service or a console app that can be invoked from MSI

            /// <summary>COPY_FILE_RESTARTABLE..</summary>
            Restartable = 0x2,

            /// <summary>COPY_FILE_ALLOW_DECRYPTED_DESTINATION.</summary>
            AllowDecryptedDestination = 0x8,

            /// <summary>Try if all options apply..</summary>
            All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
        }
    }
    namespace WinApiStruct
    {
        /// <summary>
        /// Sequential layout with CharSet.Auto marshals each ByValTStr field as a fixed inline
        /// character buffer of 32, 32 and 64 characters, and strings too long for a buffer are cut
        /// to fit. The TFileTime fields are laid out in place, in the order shown.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TPartInfo
        {
            public int cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPartitionName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szFileSys;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szVolumeName;
            public long snNumSectors;
            public TFileTime ftCreated;
            public TFileTime ftLastModified;
            public uint dwAttributes;
            public Byte bPartType;
        }

        /// <summary>
        /// Holds a 64-bit value split into two 32-bit halves. Rebuild it as ((long)dwHighDateTime
        /// &lt;&lt; 32) | (uint)dwLowDateTime, because the low half is stored signed: a low word of
        /// 0xFFFFFFFF reads as -1 and would set every upper bit if widened without the uint cast.
        /// </summary>
        public struct FILETIME
        {
            public int dwLowDateTime;
            public int dwHighDateTime;
        }

        /// <summary>
        /// Marshaled like TPartInfo, with an 8-character buffer for szDeviceName and a 32-character
        /// buffer for szStoreName. Free space in bytes is snFreeSectors * dwBytesPerSector; for
        /// example, 1000 sectors of 512 bytes give 512000.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TStoreInfo
        {
            public int cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStoreName;
            public uint dwDeviceClass;
            public uint dwDeviceType;
            public TStorageDeviceInfo sdi;
            public uint dwDeviceFlags;
            public ulong snNumSectors;
            public uint dwBytesPerSector;
            public ulong snFreeSectors;
            public ulong snBiggestPartCreatable;
            public TFileTime ftCreated;
            public TFileTime ftLastModified;
            public uint dwAttributes;
            public uint dwPartitionCount;
            public uint dwMountCount;
        }

    }
    #endregion

    #region HWMnagement
    namespace CallenoRemoteInterface
    {
        public enum EStationSetting
        {
            Normal = 0,   // the state of node control is normal
            Warning,   // the state of node control has warning
            Disabled,  // the state of node control is not existed
        }
    }
    #endregion

    #region FlowChart_Calleno_SPD_CBIA_Enum
    namespace FlowChart_Calleno_SPD_Enum
    {
        /// <summary>
        /// These enums are internal and usable only inside this assembly. Each numbers its members
        /// from 0, so TuningSelect.FullyTuning is 2 and JogDirection.Stop, the default, is 0.
        /// </summary>
        internal enum AuxFunction
        {
            NoAction,
            Jog,
            EnableTuning
        }
        internal enum Gain
        {
            PosLoopGain,
            SpdLoopGain,
            SpdLoopTime,
            SpdFilterTime,
            TrqCmdFilterTime
        }
        internal enum TuningSelect
        {
            NoFunction,
            InertiaEstimate,
            FullyTuning
        }
        internal enum JogDirection
        {
            Stop,
            Forward,
            Reverse
        }
        internal enum ControlMode
        {
            VelControl,
            PosControl
        }
    }
    #endregion

    #region tmp struct defintion
    #region Api
    #region Api-FMD
    namespace Api
    {
        namespace FMD_Struct
        {
            /// <summary>
            /// Each _Out struct carries the call status in hr, and the Get variants add the counter
            /// as an unsigned 32-bit value.
            /// </summary>
            public struct FMD_ClrReadCounterParams_Out
            {
                public Api.FMD_Enum.FMD_STATUS hr;
            };
            public struct FMD_ClrWriteCounterParams_Out
            {
                public Api.FMD_Enum.FMD_STATUS hr;
            };
            public struct FMD_GetReadCounterParams_Out
            {
                public Api.FMD_Enum.FMD_STATUS hr;
                public UInt32 nReadCounter;
            };
            public struct FMD_GetWriteCounterParams_Out
            {
                public Api.FMD_Enum.FMD_STATUS hr;
                public UInt32 nWriteCounter;
            };
        }
    }
    #endregion
    #endregion
    #region PlatformAPI
    namespace PlatformApiStruct
    {
        #region unsupported API struct
        /// <summary>
        /// Input and output are split into separate structs: width and height go in, and hr plus a
        /// width and height come back.
        /// </summary>
        public struct TWMQ_SetLcdResolutionParams_In
        {
            public UInt32 nWidth;
            public UInt32 nHeight;
        }
        public struct TWMQ_SetLcdResolutionParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }

        public struct TWMQ_GetLcdResolutionParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nWidth;
            public UInt32 nHeight;
        }
        #endregion

        #region HWPlatform class

        /// <summary>
        /// Each struct in this group starts with hr, the status of the call.
        /// </summary>
        public struct PAP_BackLightOffParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }

        public struct PAP_BackLightOnParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }

        public struct PAP_FPGADownloadParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public IntPtr lpBuffer;
            public UInt32 nBufferLength;
        }

        /// <summary>
        /// unsafe is required because lpnLengthRead is a raw pointer. Its target must stay at a
        /// fixed address for as long as the struct is in use.
        /// </summary>
        public unsafe struct PAP_GetBaseBoardIDParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public IntPtr lpBuffer;
            public UInt32 nBufferLength;
            public UInt32* lpnLengthRead;
        }

        public unsafe struct PAP_GetExtentionBoardIDParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public IntPtr lpBuffer;
            public UInt32 nBufferLength;
            public UInt32* lpnLengthRead;
        }

        public unsafe struct PAP_SetExtentionBoardIDParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public IntPtr lpBuffer;
            public UInt32 nIDLength;
            public UInt32* lpnLengthWrite;
        }

        public unsafe struct PAP_LEDSetStatusParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public Int32 nID;
            public Int32 nMode;
        }

        /// <summary>
        /// lpnHW_ID points at caller-owned storage; the address of a local or of a field inside a
        /// fixed block stays valid while the struct is used.
        /// </summary>
        public unsafe struct PAP_GetHW_IDParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnHW_ID;
        }

        public unsafe struct PAP_PlatformApiVersionParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnApiVersion;
        }

        public unsafe struct PAP_PlatformVersionParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnVersion;
        }

        public unsafe struct PAP_GetCpuTempertureParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnCpuTemperture;
        }

        public unsafe struct PAP_GetCpuClockParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnCpuClock;
        }

        public unsafe struct PAP_RebootParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }
        #endregion //class HwPlatform

        #region Class Fram

        /// <summary>
        /// Lock and unlock carry only a status; the lock state is read through
        /// PAP_FramLockStatusParams, whose target is a UInt32 rather than a bool.
        /// </summary>
        public struct PAP_FramLockParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }

        public unsafe struct PAP_FramLockStatusParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpbLockStatus;
        }

        /// <summary>
        /// lpBuffer must point to memory the garbage collector will not move, such as a fixed array
        /// or stackalloc space, for as long as the struct is in use.
        /// </summary>
        public unsafe struct PAP_FramReadByteArrayParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32 nSize;
            public byte* lpBuffer;
        }

        public unsafe struct PAP_FramReadByteParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public byte* lpnVal;
        }

        /// <summary>
        /// The long variants use UInt32* buffers, so each element is 4 bytes wide.
        /// </summary>
        public unsafe struct PAP_FramReadLongArrayParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32 nSize;
            public UInt32* lpBuffer;
        }

        public unsafe struct PAP_FramReadLongParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32* lpnVal;
        }

        public unsafe struct PAP_FramSizeParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnSize;
        }

        public struct PAP_FramUnlockParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }

        public unsafe struct PAP_FramWriteByteArrayParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32 nSize;
            public byte* lpBuffer;
        }

        /// <summary>
        /// Single-value writes carry the value inline in nVal, while the matching reads need a
        /// pointer to receive it.
        /// </summary>
        public unsafe struct PAP_FramWriteByteParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public byte nVal;
        }

        public unsafe struct PAP_FramWriteLongArrayParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32 nSize;
            public UInt32* lpBuffer;
        }

        public unsafe struct PAP_FramWriteLongParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32 nVal;
        }
        #endregion

        #region HW_ID 250
        public unsafe struct PAP_GetBLVerParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32* lpnBLVersion;
        }

        /// <summary>
        /// Only the pointer field is marked unsafe, which the language allows, but any code that
        /// touches lpDeviceBaseAddr still needs an unsafe context.
        /// </summary>
        public struct PAP_DeviceBaseAddrParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nDeviceID;
            public unsafe UInt32* lpDeviceBaseAddr;
        }

        /// <summary>
        /// Outputs go in as two 32-bit words, 64 bits in all, and the _Out struct returns inputs
        /// the same way alongside hr.
        /// </summary>
        public struct PAP_IOBitArrayParams_In
        {
            public UInt32 nObitArray1;
            public UInt32 nObitArray2;
        }
        public struct PAP_IOBitArrayParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nIbitArray1;
            public UInt32 nIbitArray2;
        }
        #endregion

        /// <summary>
        /// Byte and word raw-memory access is split into _In and _Out structs, whereas the long
        /// read and write keep the address, value and hr in one struct.
        /// </summary>
        public struct PAP_RawMemReadByteParams_In
        {
            public UInt32 nAddr;
        }

        public struct PAP_RawMemReadByteParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public unsafe byte* lpnVal;
        }
        public struct PAP_RawMemReadLongParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public unsafe UInt32* lpnVal;
        }
        public struct PAP_RawMemReadWordParams_In
        {
            public UInt32 nAddr;
        }
        public struct PAP_RawMemReadWordParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public unsafe UInt16* lpnVal;
        }

        public struct PAP_RawMemWriteByteParams_In
        {
            public UInt32 nAddr;
            public byte nVal;
        }
        public struct PAP_RawMemWriteByteParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }

        public struct PAP_RawMemWriteLongParams
        {
            public PlatformApiEnum.PAPI_STATUS hr;
            public UInt32 nAddr;
            public UInt32 nVal;
        }
        public struct PAP_RawMemWriteWordParams_In
        {
            public UInt32 nAddr;
            public UInt16 nVal;
        }
        public struct PAP_RawMemWriteWordParams_Out
        {
            public PlatformApiEnum.PAPI_STATUS hr;
        }
    }
    #endregion //PlatformApiStruct
    #endregion //tmp struct defintion
}

#region MessagingApi
namespace System.MessagingCE
{
    /// <summary>
    /// Lives in System.MessagingCE, outside Calleno.MMICommon, so users import that namespace.
    /// Success aliases OK at 0, and the error members run from 1 to 5.
    /// </summary>
    public enum ReadWriteResult
    {
        OK = 0,
        Timeout,
        Disconnected,
        BufferFail,
        OutOfMemory,
        InvalidHandle,
        Success = OK,
    }
}
#endregion
