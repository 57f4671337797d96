// Stand-in for the remote CNC reached through the controller's remote API (Calleno.OpenCNC.RemoteCnc):
// each controller is a plain device held in memory by its IP address (CncDevice). What is written is
// read back; every value starts at 0, empty or vacant, nothing is canned. Options are off
// (isOptionEnabled answers not enabled) and the use-time calls refuse. RemoteCnc.Device(ip) hands
// tests and tries the controller at ip, to set what its operator or machine would (mode, alarms, ...).
// Setting: CNC_SERIAL_NO (the serial number of each controller).
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    /// <summary>the value of a variable that holds nothing</summary>
    public sealed class Vacant
    {
        public static readonly Vacant Value = new Vacant();

        public override string ToString()
        {
            return "VACANT";
        }
    }

    /// <summary>values by (group, number), each at the table's start value until written</summary>
    public class CncTable<T>
    {
        private readonly Dictionary<long, T> m_Value = new Dictionary<long, T>();
        private readonly T m_Start;

        public CncTable(T start)
        {
            m_Start = start;
        }

        public T this[int nGroup, int nNo]
        {
            get { lock (m_Value) { T value; return m_Value.TryGetValue(((long)nGroup << 32) | (uint)nNo, out value) ? value : m_Start; } }
            set { lock (m_Value) { m_Value[((long)nGroup << 32) | (uint)nNo] = value; } }
        }

        public T this[int nNo]
        {
            get { return this[0, nNo]; }
            set { this[0, nNo] = value; }
        }

        public T[] Dump(int nGroup, int nStart, int nCount)
        {
            T[] values = new T[nCount];
            for (int i = 0; i < nCount; i++)
            {
                values[i] = this[nGroup, nStart + i];
            }
            return values;
        }
    }

    /// <summary>one remote controller</summary>
    public class CncDevice
    {
        public const int MAX_AXES = 16;
        public const int OPTION_COUNT = 64;

        public readonly CncTable<int> Param = new CncTable<int>(0);
        /// <summary>by (EStateIndex, axis ID); a plain value is at axis 0</summary>
        public readonly CncTable<int> State = new CncTable<int>(0);
        public readonly CncTable<int> RegistryVar = new CncTable<int>(0);
        public readonly CncTable<int> DebugVar = new CncTable<int>(0);
        public readonly CncTable<int> R = new CncTable<int>(0);
        public readonly CncTable<byte> I = new CncTable<byte>(0), O = new CncTable<byte>(0), C = new CncTable<byte>(0),
            S = new CncTable<byte>(0), A = new CncTable<byte>(0);
        public readonly CncTable<TPlcTimer> Timer = new CncTable<TPlcTimer>(new TPlcTimer());
        public readonly CncTable<TPlcCounter> Counter = new CncTable<TPlcCounter>(new TPlcCounter());
        public readonly CncTable<object> GlobalVar = new CncTable<object>(Vacant.Value);
        /// <summary>by (ESystemVariable, number)</summary>
        public readonly CncTable<object> SystemVar = new CncTable<object>(Vacant.Value);
        /// <summary>the workpiece frames' origins by (frame, axis ID)</summary>
        public readonly CncTable<double> Origin = new CncTable<double>(0);
        /// <summary>the pending alarms and all that were raised; lock the device to use them</summary>
        public readonly List<TAlarmInfo> Pending = new List<TAlarmInfo>(), History = new List<TAlarmInfo>();
        public readonly List<TOPLog> OPLog = new List<TOPLog>();
        /// <summary>the options that are on: none; only a test's own call adds one</summary>
        public readonly HashSet<int> Options = new HashSet<int>();
        public string Model = "", Machine = "", SerialNo = Environment.GetEnvironmentVariable("CNC_SERIAL_NO") ?? "";
        public string MainProgram = "", CurrentProgram = "";

        public void RaiseAlarm(TAlarmInfo alarm)
        {
            lock (this)
            {
                Pending.Add(alarm);
                History.Add(alarm);
            }
        }
    }

    /// <summary>one memory of the controllers (I bits, R registers, ...), reached through a link</summary>
    public class CncMemory<T>
    {
        private readonly Func<CncDevice, CncTable<T>> m_fnTable;
        private readonly int m_nLength;

        public CncMemory(Func<CncDevice, CncTable<T>> fnTable, int nLength)
        {
            m_fnTable = fnTable;
            m_nLength = nLength;
        }

        /// <summary>the count of numbers, from 0</summary>
        public int Length(IntPtr L)
        {
            return m_nLength;
        }

        public T GetValue(IntPtr L, int nNo)
        {
            return m_fnTable(RemoteCnc.Device(L))[nNo];
        }

        public int PutValue(IntPtr L, int nNo, T value)
        {
            m_fnTable(RemoteCnc.Device(L))[nNo] = value;
            return 0;
        }

        public T[] Dump(IntPtr L, int nStart, int nCount)
        {
            return m_fnTable(RemoteCnc.Device(L)).Dump(0, nStart, nCount);
        }
    }

    /// <summary>the R registers; a string is kept 4 characters a register, NUL ended</summary>
    public class CncRegisters : CncMemory<int>
    {
        public CncRegisters() : base(d => d.R, 0x10000)
        {
        }

        public string GetString(IntPtr L, int nNo)
        {
            string szText = "";
            for (int nRegister = nNo; ; nRegister++)
            {
                foreach (byte b in BitConverter.GetBytes(GetValue(L, nRegister)))
                {
                    if (b == 0) { return szText; }
                    szText += (char)b;
                }
            }
        }
    }

    public static class RemoteCnc
    {
        private static readonly Dictionary<string, CncDevice> m_Devices = new Dictionary<string, CncDevice>();

        /// <summary>the controller at szIP (made on first use), for its links and for tests and tries</summary>
        public static CncDevice Device(string szIP)
        {
            lock (m_Devices)
            {
                CncDevice device;
                if (!m_Devices.TryGetValue(szIP, out device)) { device = m_Devices[szIP] = new CncDevice(); }
                return device;
            }
        }

        /// <summary>the controller a link is connected to; a call on a link that is not connected fails</summary>
        internal static CncDevice Device(IntPtr L)
        {
            string szIP = RemoteOcApi.ConnectedIP(L);
            if (szIP == null) { throw new InvalidOperationException("the link is not connected"); }
            return Device(szIP);
        }

        public static bool isConntected(IntPtr L)
        {
            return RemoteOcApi.ConnectedIP(L) != null;
        }

        public static class OptionProtect
        {
            public static string Model(IntPtr L) { return Device(L).Model; }

            public static string Machine(IntPtr L) { return Device(L).Machine; }

            public static string SerialNo(IntPtr L) { return Device(L).SerialNo; }

            /// <summary>the count of axis IDs the controller has</summary>
            public static int getEnabledAxes(IntPtr L) { return CncDevice.MAX_AXES; }

            public static int getNumOfOption(IntPtr L) { return CncDevice.OPTION_COUNT; }

            public static EOptionStatus isOptionEnabled(IntPtr L, int nOption)
            {
                CncDevice device = Device(L);
                lock (device) { return device.Options.Contains(nOption) ? EOptionStatus.OS_ENABLED : EOptionStatus.OS_DISABLED; }
            }
        }

        public static class Hardware
        {
            public static string MainBoardPlatformName(IntPtr L) { return "RemoteCnc stand-in"; }
        }

        /// <summary>the use-time licence: the stand-in never grants time nor takes a password</summary>
        public static class UseTime
        {
            public static int Status(IntPtr L) { throw Refused(); }

            public static int TimeRemain(IntPtr L) { throw Refused(); }

            public static int TimeSet(IntPtr L) { throw Refused(); }

            public static int TimeStart(IntPtr L) { throw Refused(); }

            public static string PassSeed(IntPtr L) { return ""; }

            public static int RequestUTChannel(IntPtr L, string szToken, out string szCncData) { throw Refused(); }

            public static int GetUTChannelState(IntPtr L, string szDeviceID) { throw Refused(); }

            public static int SetCncUseTime(IntPtr L, string szPassWord) { throw Refused(); }

            private static Exception Refused()
            {
                return new NotSupportedException("use time is not enabled on this controller");
            }
        }

        public static class State
        {
            public static int GetValue(IntPtr L, int nIndex) { return Device(L).State[nIndex, 0]; }

            /// <summary>nCount values of an index by axis ID, from 0</summary>
            public static int[] Dump(IntPtr L, int nIndex, int nCount) { return Device(L).State.Dump(nIndex, 0, nCount); }

            public static string CurrentMainProgram(IntPtr L) { return Device(L).MainProgram; }

            public static string CurrentProgram(IntPtr L) { return Device(L).CurrentProgram; }

            public static void NcPutRelativePosition(IntPtr L, int nAxisID, int nValue)
            {
                Device(L).State[(int)EStateIndex.RELCOORD, nAxisID] = nValue;
            }

            public static void AssignMainProgram(IntPtr L, string szProgName, int nCoordID, int nReserved, int nLineNumber)
            {
                Device(L).MainProgram = szProgName;
            }
        }

        public static class PLC
        {
            public static readonly CncMemory<byte> IBit = new CncMemory<byte>(d => d.I, 0x100), OBit = new CncMemory<byte>(d => d.O, 0x100),
                CBit = new CncMemory<byte>(d => d.C, 0x200), SBit = new CncMemory<byte>(d => d.S, 0x200), ABit = new CncMemory<byte>(d => d.A, 0x200);
            public static readonly CncRegisters RRegister = new CncRegisters();
            public static readonly CncMemory<TPlcTimer> Timer = new CncMemory<TPlcTimer>(d => d.Timer, 0x100);
            public static readonly CncMemory<TPlcCounter> Counter = new CncMemory<TPlcCounter>(d => d.Counter, 0x100);
        }

        public static readonly CncMemory<int> RegistryVar = new CncMemory<int>(d => d.RegistryVar, 0x10000);
        public static readonly CncMemory<int> DebugVar = new CncMemory<int>(d => d.DebugVar, 0x100);
        public static readonly CncMemory<object> GlobalVar = new CncMemory<object>(d => d.GlobalVar, 80000);

        public static class Param
        {
            public static int GetValue(IntPtr L, int nNo) { return Device(L).Param[nNo]; }

            /// <summary>0: the value is set</summary>
            public static int PutValue(IntPtr L, int nNo, int nValue)
            {
                Device(L).Param[nNo] = nValue;
                return 0;
            }

            /// <summary>the parameters' titles and bounds: the stand-in holds none</summary>
            public static TParamSpec[] GetSchema(IntPtr L)
            {
                Device(L);
                return new TParamSpec[0];
            }
        }

        public static class SystemVar
        {
            public static object[] Dump(IntPtr L, int nID, int nStart, int nCount) { return Device(L).SystemVar.Dump(nID, nStart, nCount); }

            public static void PutValue(IntPtr L, int nID, int nNo, object value) { Device(L).SystemVar[nID, nNo] = value; }
        }

        public static class Alarm
        {
            public static int PendingCount(IntPtr L) { return GetPending(L).Length; }

            public static TAlarmInfo[] GetPending(IntPtr L)
            {
                CncDevice device = Device(L);
                lock (device) { return device.Pending.ToArray(); }
            }

            public static TAlarmInfo[] GetHistory(IntPtr L)
            {
                CncDevice device = Device(L);
                lock (device) { return device.History.ToArray(); }
            }
        }

        public static class WorkpieceFrame
        {
            public static TWorkpieceFrame GetWorkpieceFrame(IntPtr L, int nFrame)
            {
                return new TWorkpieceFrame { Origin = Device(L).Origin.Dump(nFrame, 0, CncDevice.MAX_AXES) };
            }

            public static void PutWorkpieceFrame(IntPtr L, int nFrame, TWorkpieceFrame frame)
            {
                CncDevice device = Device(L);
                for (int nAxisID = 0; nAxisID < frame.Origin.Length; nAxisID++)
                {
                    device.Origin[nFrame, nAxisID] = frame.Origin[nAxisID];
                }
            }
        }

        public static class ToolTable
        {
            public static readonly TLatheToolTable Lathe = new TLatheToolTable();
            public static readonly TMillToolTable Mill = new TMillToolTable();
        }

        /// <summary>reads the controller's operation log as it is when opened</summary>
        public class OPLogReader : Cnc.OPLogReader
        {
            public OPLogReader(IntPtr L) : base(ReadLog(Device(L)))
            {
            }

            private static TOPLog[] ReadLog(CncDevice device)
            {
                lock (device) { return device.OPLog.ToArray(); }
            }
        }

        /// <summary>the version of each module; module 0 is this stand-in</summary>
        public static TVersionInfo[] GetVersionInfo(IntPtr L)
        {
            Version version = typeof(RemoteCnc).Assembly.GetName().Version;
            return new TVersionInfo[] { new TVersionInfo { nFileMajorPart = version.Major, nFileMinorPart = version.Minor, nFileBuildPart = version.Build, nFilePrivatePart = version.Revision } };
        }

        /// <summary>the text of a key in the controller's language tables: the stand-in holds none</summary>
        public static string RemoteLookup(IntPtr L, string szKey)
        {
            return "";
        }

        // The members below are not done yet: each gives a plain answer (nothing, false, 0, empty).

        public static void GetRemoteDate(IntPtr L, ref RemoteTime time)
        {
            DateTime now = DateTime.Now;
            time = new RemoteTime { nYear = now.Year, nMonth = now.Month, nDay = now.Day, nHour = now.Hour, nMinute = now.Minute, nSecond = now.Second };
        }

        public static bool SetRemoteDate(IntPtr L, int nYear, int nMonth, int nDay) { return false; }

        public static bool SetRemoteTime(IntPtr L, int nHour, int nMinute, int nSecond) { return false; }

        public static long GetCncFreeSpace(IntPtr L) { return 0; }

        public static long GetDiskFreeSpace(IntPtr L, string szDisk) { return 0; }

        public static string LookupCncDirs(IntPtr L, string szKey) { return ""; }

        public static string GetCncCurBlock(IntPtr L) { return ""; }

        public static TMyFileInfo[] GetCncDirFilesInfo(IntPtr L, string szCncDir) { return new TMyFileInfo[0]; }

        /// <summary>"first|name|name...", or "" when the folder is absent</summary>
        public static string GetCncDirFiles(IntPtr L, string szCncDir) { return ""; }

        public static bool RemoteProgExecute(IntPtr L, string szProgFullPath) { return false; }

        public static bool isDeviceInfoReady(IntPtr L) { return false; }

        public static void GetCountOfSynDevice(IntPtr L, ref int nCount) { nCount = 0; }

        public static void GetSynDeviceStationID(IntPtr L, int nNo, ref int nStationID) { }

        public static void GetSynDeviceInfo(IntPtr L, int nStationID, ref int nType, ref TCallenoDev info) { }

        public static void GetSynModuleInfo(IntPtr L, int nStationID, int nModuleNo, ref TDevModule info) { }

        public static void GetSynUnitInfo(IntPtr L, int nStationID, int nModuleNo, int nUnitNo, ref TModuleUnit info) { }

        public static void OpenBootMode(IntPtr L, int nStationID, ref bool bAlarmFlag, ref bool bResult) { bResult = false; }

        public static void CloseBootMode(IntPtr L, int nStationID, ref bool bAlarmFlag, ref bool bResult) { bResult = false; }

        public static void FileBurnIn(IntPtr L, int nStationID, TUnitBurnin[] units, ref bool bAlarm) { }

        public static void BurnInMonitor(IntPtr L, int nStationID, ref bool bAlarm, ref bool bFinished, ref int nProgress) { }

        public static void PutSerialParamValue(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, int nValue, ref int nStatus) { }

        public static void GetSerialParamValue(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, ref int nValue, ref int nStatus) { }

        public static void ReloadSerialParamValue(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, ref int nStatus) { }

        public static void GetSerialParamStatus(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, ref int nStatus) { }

        public static bool GetSampleTime(IntPtr L, int nType, int nID, ref int nMinPeriod, ref int nActivePeriod) { return false; }

        public static bool SetSampleDivider(IntPtr L, int nType, int nID, int nDivider) { return false; }

        public static bool PutDAQChSetting(IntPtr L, int nType, int nID, int nDAQCh, bool bEnable, int nSelectType, int nMapIndex, int nDataType) { return false; }

        public static bool GetDAQChSetting(IntPtr L, int nType, int nID, int nDAQCh, ref bool bEnable, ref int nMapIndex, ref int nDataType) { return false; }

        public static bool EnableSampleData(IntPtr L, int nType, int nID, bool bEnable) { return false; }

        public static bool EnableDAQChannel(IntPtr L, int nType, int nID, int nDAQCh, bool bEnable) { return false; }

        public static void GetNumDAQChannel(IntPtr L, int nType, int nID, ref int nNumDAQCh) { }

        public static void Listener_Init(IntPtr L, int nBufferSize, ref int nUserID) { nUserID = -1; }

        public static bool Listener_Register(IntPtr L, int nUserID, Cnc.CEvt evt, uint nCatchID, ushort nCatchArg) { return false; }

        public static bool Listener_Unregister(IntPtr L, int nUserID, Cnc.CEvt evt, uint nCatchID, ushort nCatchArg) { return false; }

        public static bool Listener_Deinit(IntPtr L, int nUserID) { return false; }

        public static bool Listener_DumpRawData(IntPtr L, int nUserID, int nMaxReadBytes, out byte[] bData)
        {
            bData = null;
            return false;
        }

        public static bool Listener_KeepAlive(IntPtr L, int nUserID) { return false; }

        public static bool PutMakerConfigInfo(IntPtr L, TMakerConfigInfo info) { return false; }

        public static bool GetMakerConfigInfo(IntPtr L, ref TMakerConfigInfo info) { return false; }
    }
}
