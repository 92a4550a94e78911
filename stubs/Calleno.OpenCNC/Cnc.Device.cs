// Stand-in: the kernel's device buffers: a window registers the devices it watches; the lists are kept
// in memory per window until unregistered (the stand-in posts no change messages).
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public enum EDevice_Type
    {
        PLC, R, SYS, ALM, CBIT, HOLDING, INPUT_REG, PLC_REGISTER, CNC_STATE_VARIABLE, CUSTOM_VARIABLE,
        CanDevice, DEV_REGISTRY, DEV_STATE, AUTO_TOOL, Macro, STACKPRM, SYSTEM_VAR
    }

    public partial class CncDeviceObject
    {
        public EDevice_Type Type;
        public int Address;
        public int Group;

        public CncDeviceObject(EDevice_Type eType, int nAddress)
            : this(eType, nAddress, 0)
        {
        }

        public CncDeviceObject(EDevice_Type eType, int nAddress, int nGroup)
        {
            Type = eType;
            Address = nAddress;
            Group = nGroup;
        }
    }

    public static partial class Cnc
    {
        private static readonly Dictionary<IntPtr, List<CncDeviceObject>> m_DeviceBuffers = new Dictionary<IntPtr, List<CncDeviceObject>>();

        public static void RegisterDeviceBuffer(IntPtr hWnd, List<CncDeviceObject> devices)
        {
            lock (m_DeviceBuffers) { m_DeviceBuffers[hWnd] = new List<CncDeviceObject>(devices); }
        }

        public static void UnRegisterDeviceBuffer(IntPtr hWnd)
        {
            lock (m_DeviceBuffers) { m_DeviceBuffers.Remove(hWnd); }
        }
    }

    public partial class CncDeviceObject
    {
        public CncDeviceObject(Device_Type eType, int nAddress)
            : this(eType == Device_Type.T_REG ? EDevice_Type.DEV_REGISTRY : EDevice_Type.DEV_STATE, nAddress)
        {
        }
    }
}
