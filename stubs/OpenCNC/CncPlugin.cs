// Stand-in for the parts of the CNC's in-process API (namespace Calleno.OpenCNC) that the plug-ins
// (003) call: CNC status, main program, device buffers, and the CNC's disks. The device holds its
// state in memory; what is written is read back.
// Setting: CNC_DIR, the folder holding the CNC's disks (the current folder when unset).
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public partial class StateTable
    {
        /// <summary>the CNC's state; Idle until written</summary>
        public Cnc.ECncStatus CncStatus { get; set; }
    }

    public static partial class Cnc
    {
        public enum ECncStatus { Idle, Reset, EmergencyStop, READY, NOTREADY }

        public enum EScanMode { OriginalScanMode }

        private static readonly Dictionary<int, string> m_MainProgram = new Dictionary<int, string>();
        private static readonly Dictionary<IntPtr, List<CncDeviceObject>> m_DeviceBuffer = new Dictionary<IntPtr, List<CncDeviceObject>>();

        /// <summary>the NC subfolder of the programs that are assigned</summary>
        public static string NcSubDirProgName { get; set; }

        public static void AssignMainProgram(int nChannel, string szProgramPath, int nParam1, int nParam2)
        {
            lock (m_MainProgram) { m_MainProgram[nChannel] = szProgramPath; }
        }

        /// <summary>the main program assigned to a channel; empty when none</summary>
        public static string GetMainProgram(int nChannel)
        {
            lock (m_MainProgram) { string sz; return m_MainProgram.TryGetValue(nChannel, out sz) ? sz : ""; }
        }

        /// <summary>keeps the devices a window polls, by its handle</summary>
        public static void RegisterDeviceBuffer(IntPtr hWnd, List<CncDeviceObject> lstDevice)
        {
            lock (m_DeviceBuffer) { m_DeviceBuffer[hWnd] = lstDevice; }
        }

        public static void UnRegisterDeviceBuffer(IntPtr hWnd)
        {
            lock (m_DeviceBuffer) { m_DeviceBuffer.Remove(hWnd); }
        }

        /// <summary>writes a string to a device named as "R35030"; the stand-in holds R registers only</summary>
        public static void PutDeviceValueString(string szDevice, string szType, string szValue)
        {
            if (szDevice.StartsWith("R", StringComparison.OrdinalIgnoreCase))
            {
                PLC.RRegister.PutString(int.Parse(szDevice.Substring(1)), szValue);
            }
        }

        public static partial class OptionProtect
        {
            /// <summary>the machine type; the stand-in is no special machine</summary>
            public static string Machine
            {
                get { return ""; }
            }
        }
    }

    public enum EDevice_Type { CncDevice }

    public enum ECNC_Device { WorkingList, WorkRequest }

    public class CncDeviceObject
    {
        public EDevice_Type DeviceType;
        public int nDevice;

        public CncDeviceObject(EDevice_Type eType, int nDev)
        {
            DeviceType = eType;
            nDevice = nDev;
        }
    }

    /// <summary>the CNC's disks: one folder named by CNC_DIR, under which a CNC path such as \DiskA\x resolves</summary>
    public static class CncDisk
    {
        /// <summary>the local path of a CNC path; a drive letter such as C: is dropped (CncFileCopy, shared with the remote-CNC stand-in)</summary>
        public static string Resolve(string szCncPath)
        {
            return CncFileCopy.LocalPath(szCncPath);
        }
    }
}

namespace Calleno.OpenCNC.CommonNormalScreen
{
    /// <summary>the namespace of the host's normal screens; the plug-ins name it and take nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Calleno.OpenCNC.SPSCommon
{
    /// <summary>the namespace of the host's SPS parts; the plug-ins name it and take nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}
