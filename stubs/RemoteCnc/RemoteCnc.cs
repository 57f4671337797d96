// Stand-in for the remote CNC reached through the controller's remote API (Calleno.OpenCNC.RemoteCnc):
// each controller is a plain device held in memory by its IP address (CncDevice). What is written is
// read back; every value starts at 0, empty or vacant, nothing is canned. Options are off
// (isOptionEnabled answers not enabled) and the use-time calls refuse. RemoteCnc.Device(ip) hands
// tests and tries the controller at ip, to set what its operator or machine would (mode, machine
// type, alarms, the operation log, the devices on its bus, CNC events, the parameter schema, the language
// texts, the platform name and module versions, ...). Its disks are the folder
// CNC_DIR (CncFileCopy): the NC files are in \DiskA\OpenCnc\Ncfiles, the system folder is \DiskA\OpenCnc.
// Setting: CNC_SERIAL_NO (the serial number of each controller).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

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
        /// <summary>the count of tool numbers, from 0</summary>
        public const int TOOL_COUNT = 100;
        /// <summary>the channels of each sampler, and the samplers' shortest period (ms)</summary>
        public const int DAQ_CHANNELS = 8, SAMPLE_PERIOD = 1;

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
        /// <summary>the tool tables by (ToolCompenstation, tool number * MAX_AXES + axis ID); a value of no axis is at axis 0</summary>
        public readonly CncTable<double> Tool = new CncTable<double>(0);
        /// <summary>the serial drives' parameters by (axis type * 0x10000 + device ID, parameter)</summary>
        public readonly CncTable<int> SerialParam = new CncTable<int>(0);
        /// <summary>the controller's clock, as its offset from this machine's</summary>
        public TimeSpan ClockOffset;
        /// <summary>the devices on the controller's bus, as its machine has them; lock the device to use them</summary>
        public readonly List<SynDevice> SynDevices = new List<SynDevice>();
        /// <summary>the samplers by (type, ID) and the event listeners by user ID; lock the device to use them</summary>
        public readonly Dictionary<long, DaqSampler> Samplers = new Dictionary<long, DaqSampler>();
        public readonly Dictionary<int, CncListener> Listeners = new Dictionary<int, CncListener>();
        public TMakerConfigInfo MakerConfig = new TMakerConfigInfo { Model = "", MachSN = "", Date = "", DevSN = "", Phone = "" };
        /// <summary>the parameters' numbers, titles and bounds, and the texts of the language tables by key; lock the device to use them</summary>
        public readonly List<TParamSpec> ParamSchema = new List<TParamSpec>();
        public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();
        /// <summary>the main board's platform name, and the version of each module (module 0 is the CNC's)</summary>
        public string PlatformName = "";
        public readonly List<TVersionInfo> Versions = new List<TVersionInfo>();

        public void RaiseAlarm(TAlarmInfo alarm)
        {
            lock (this)
            {
                Pending.Add(alarm);
                History.Add(alarm);
            }
        }

        /// <summary>raises a CNC event: each listener registered for it takes the registration's catch ID
        /// (4 bytes) and argument (2 bytes), while its buffer holds them</summary>
        public void RaiseEvent(ushort nEvtID, ushort nEvtArg)
        {
            lock (this)
            {
                foreach (CncListener listener in Listeners.Values)
                {
                    foreach (CncListener.TRegistration reg in listener.Registered.Where(r => r.nEvtID == nEvtID && r.nEvtArg == nEvtArg))
                    {
                        if (listener.Data.Count + 6 > listener.BufferSize) { break; }
                        listener.Data.AddRange(BitConverter.GetBytes(reg.nCatchID).Concat(BitConverter.GetBytes(reg.nCatchArg)));
                    }
                }
            }
        }
    }

    /// <summary>a device on the controller's bus: its modules, and their units by [module][unit]</summary>
    public class SynDevice
    {
        public int StationID, Type;
        public TCallenoDev Info;
        public TDevModule[] Modules = new TDevModule[0];
        public TModuleUnit[][] Units = new TModuleUnit[0][];
        public bool BootMode, BurnInAlarm;
    }

    /// <summary>a sampler of the controller and its channels' settings</summary>
    public class DaqSampler
    {
        public struct TChannel
        {
            public bool bEnable;
            public int nSelectType, nMapIndex, nDataType;
        }

        public int Divider = 1;
        public bool Enabled;
        public readonly TChannel[] Channels = new TChannel[CncDevice.DAQ_CHANNELS];
    }

    /// <summary>an event listener: what it is registered for, and the bytes of caught events not read yet</summary>
    public class CncListener
    {
        public struct TRegistration
        {
            public ushort nEvtID, nEvtArg, nStartID, nStartArg, nEndID, nEndArg, nCatchArg;
            public uint nCatchID;
        }

        public int BufferSize;
        public readonly List<TRegistration> Registered = new List<TRegistration>();
        public readonly List<byte> Data = new List<byte>();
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
            public static string MainBoardPlatformName(IntPtr L) { return Device(L).PlatformName; }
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

            /// <summary>the parameters' titles and bounds</summary>
            public static TParamSpec[] GetSchema(IntPtr L)
            {
                CncDevice device = Device(L);
                lock (device) { return device.ParamSchema.ToArray(); }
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

        /// <summary>the version of each module, or null when the controller holds none</summary>
        public static TVersionInfo[] GetVersionInfo(IntPtr L)
        {
            CncDevice device = Device(L);
            lock (device) { return device.Versions.Count == 0 ? null : device.Versions.ToArray(); }
        }

        /// <summary>the text of a key in the controller's language tables; "" for a key they do not hold</summary>
        public static string RemoteLookup(IntPtr L, string szKey)
        {
            CncDevice device = Device(L);
            string szText;
            lock (device) { return device.Texts.TryGetValue(szKey, out szText) ? szText : ""; }
        }

        public static void GetRemoteDate(IntPtr L, ref RemoteTime time)
        {
            DateTime now = DateTime.Now + Device(L).ClockOffset;
            time = new RemoteTime { nYear = now.Year, nMonth = now.Month, nDay = now.Day, nHour = now.Hour, nMinute = now.Minute, nSecond = now.Second };
        }

        public static bool SetRemoteDate(IntPtr L, int nYear, int nMonth, int nDay)
        {
            return SetClock(L, now => new DateTime(nYear, nMonth, nDay) + now.TimeOfDay);
        }

        public static bool SetRemoteTime(IntPtr L, int nHour, int nMinute, int nSecond)
        {
            return SetClock(L, now => new DateTime(now.Year, now.Month, now.Day, nHour, nMinute, nSecond));
        }

        /// <summary>sets the controller's clock to fnSet(its time); false when that is no date and time</summary>
        private static bool SetClock(IntPtr L, Func<DateTime, DateTime> fnSet)
        {
            CncDevice device = Device(L);
            DateTime now = DateTime.Now;
            try
            {
                device.ClockOffset = fnSet(now + device.ClockOffset) - now;
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public static long GetCncFreeSpace(IntPtr L) { return GetDiskFreeSpace(L, LookupCncDirs(L, "NcFiles")); }

        /// <summary>the free bytes of the disk that holds a CNC folder; 0 when the folder is absent</summary>
        public static long GetDiskFreeSpace(IntPtr L, string szDisk)
        {
            Device(L);
            string szPath = CncFileCopy.LocalPath(szDisk);
            return Directory.Exists(szPath) ? new DriveInfo(szPath).AvailableFreeSpace : 0;
        }

        /// <summary>the CNC folder of a key ("NcFiles", "System"), made when absent; "" for another key</summary>
        public static string LookupCncDirs(IntPtr L, string szKey)
        {
            Device(L);
            string szDir = szKey == "NcFiles" ? @"\DiskA\OpenCnc\Ncfiles" : szKey == "System" ? @"\DiskA\OpenCnc" : "";
            if (szDir != "") { Directory.CreateDirectory(CncFileCopy.LocalPath(szDir)); }
            return szDir;
        }

        /// <summary>the block being run: the stand-in runs no blocks</summary>
        public static string GetCncCurBlock(IntPtr L) { return ""; }

        /// <summary>the files and folders in a CNC folder, or null when it is absent</summary>
        public static TMyFileInfo[] GetCncDirFilesInfo(IntPtr L, string szCncDir)
        {
            Device(L);
            DirectoryInfo dir = new DirectoryInfo(CncFileCopy.LocalPath(szCncDir));
            if (!dir.Exists) { return null; }
            return Array.ConvertAll(dir.GetFileSystemInfos(), info =>
            {
                long nSize = info is FileInfo ? ((FileInfo)info).Length : 0, nTime = info.LastWriteTimeUtc.ToFileTimeUtc();
                return new TMyFileInfo
                {
                    cFileName = info.Name, nFileSizeHigh = (uint)(nSize >> 32), nFileSizeLow = (uint)nSize, dwFileAttributes = (uint)info.Attributes,
                    ftLastWriteTime = new FILETIME { dwHighDateTime = (int)(nTime >> 32), dwLowDateTime = (int)nTime }
                };
            });
        }

        /// <summary>"folder|name|name..." of the files and folders in a CNC folder, or "" when it is absent</summary>
        public static string GetCncDirFiles(IntPtr L, string szCncDir)
        {
            Device(L);
            string szPath = CncFileCopy.LocalPath(szCncDir);
            return Directory.Exists(szPath) ? string.Join("|", new[] { szCncDir }.Concat(Directory.GetFileSystemEntries(szPath).Select(Path.GetFileName))) : "";
        }

        /// <summary>runs an NC file of the CNC: it becomes the main and the current program and the CNC
        /// starts (and runs until a test or try sets its state); false when there is no such file</summary>
        public static bool RemoteProgExecute(IntPtr L, string szProgFullPath)
        {
            CncDevice device = Device(L);
            string szPath = CncFileCopy.LocalPath(szProgFullPath);
            if (!File.Exists(szPath)) { return false; }
            device.MainProgram = szProgFullPath;
            device.CurrentProgram = Path.GetFileName(szPath);
            device.State[(int)EStateIndex.CUR_STATE, 0] = (int)ECncStatus.START;
            return true;
        }

        /// <summary>the device on the bus at a station, or null</summary>
        private static SynDevice Station(IntPtr L, int nStationID)
        {
            CncDevice device = Device(L);
            lock (device) { return device.SynDevices.Find(d => d.StationID == nStationID); }
        }

        /// <summary>the devices on the bus are known from the start</summary>
        public static bool isDeviceInfoReady(IntPtr L)
        {
            Device(L);
            return true;
        }

        public static void GetCountOfSynDevice(IntPtr L, ref int nCount)
        {
            CncDevice device = Device(L);
            lock (device) { nCount = device.SynDevices.Count; }
        }

        public static void GetSynDeviceStationID(IntPtr L, int nNo, ref int nStationID)
        {
            CncDevice device = Device(L);
            lock (device) { nStationID = device.SynDevices.ElementAtOrDefault(nNo)?.StationID ?? nStationID; }
        }

        public static void GetSynDeviceInfo(IntPtr L, int nStationID, ref int nType, ref TCallenoDev info)
        {
            SynDevice device = Station(L, nStationID);
            if (device == null) { return; }
            nType = device.Type;
            info = device.Info;
        }

        public static void GetSynModuleInfo(IntPtr L, int nStationID, int nModuleNo, ref TDevModule info)
        {
            SynDevice device = Station(L, nStationID);
            if (device != null && nModuleNo >= 0 && nModuleNo < device.Modules.Length) { info = device.Modules[nModuleNo]; }
        }

        public static void GetSynUnitInfo(IntPtr L, int nStationID, int nModuleNo, int nUnitNo, ref TModuleUnit info)
        {
            SynDevice device = Station(L, nStationID);
            if (device != null && nModuleNo >= 0 && nModuleNo < device.Units.Length && nUnitNo >= 0 && nUnitNo < device.Units[nModuleNo].Length)
            {
                info = device.Units[nModuleNo][nUnitNo];
            }
        }

        public static void OpenBootMode(IntPtr L, int nStationID, ref bool bAlarmFlag, ref bool bResult) { bResult = SetBootMode(L, nStationID, true, out bAlarmFlag); }

        public static void CloseBootMode(IntPtr L, int nStationID, ref bool bAlarmFlag, ref bool bResult) { bResult = SetBootMode(L, nStationID, false, out bAlarmFlag); }

        private static bool SetBootMode(IntPtr L, int nStationID, bool bBootMode, out bool bAlarm)
        {
            SynDevice device = Station(L, nStationID);
            bAlarm = false;
            if (device != null) { device.BootMode = bBootMode; }
            return device != null;
        }

        /// <summary>writes CNC files into units of a device in boot mode, which then have the given versions;
        /// an alarm, writing none, when the device is not in boot mode or a unit or file is absent</summary>
        public static void FileBurnIn(IntPtr L, int nStationID, TUnitBurnin[] units, ref bool bAlarm)
        {
            SynDevice device = Station(L, nStationID);
            bAlarm = device == null || !device.BootMode || !units.All(u => u.nModuleNo >= 0 && u.nModuleNo < device.Units.Length && u.nUnitNo >= 0
                && u.nUnitNo < device.Units[u.nModuleNo].Length && File.Exists(CncFileCopy.LocalPath(u.lpszFullFilename)));
            if (device == null) { return; }
            device.BurnInAlarm = bAlarm;
            foreach (TUnitBurnin unit in bAlarm ? new TUnitBurnin[0] : units)
            {
                device.Modules[unit.nModuleNo].nVer = (ushort)unit.nModuleVer;
                device.Units[unit.nModuleNo][unit.nUnitNo].nVer = (ushort)unit.nUnitVer;
            }
        }

        /// <summary>a burn-in in memory is finished as soon as it is started</summary>
        public static void BurnInMonitor(IntPtr L, int nStationID, ref bool bAlarm, ref bool bFinished, ref int nProgress)
        {
            SynDevice device = Station(L, nStationID);
            bAlarm = device == null || device.BurnInAlarm;
            bFinished = true;
            nProgress = 100;
        }

        /// <summary>nStatus 0: done</summary>
        public static void PutSerialParamValue(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, int nValue, ref int nStatus)
        {
            Device(L).SerialParam[(int)eAxisType * 0x10000 + nDeviceID, nParamNo] = nValue;
            nStatus = 0;
        }

        public static void GetSerialParamValue(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, ref int nValue, ref int nStatus)
        {
            nValue = Device(L).SerialParam[(int)eAxisType * 0x10000 + nDeviceID, nParamNo];
            nStatus = 0;
        }

        /// <summary>the drive in memory holds what was put, so there is nothing to reload</summary>
        public static void ReloadSerialParamValue(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, ref int nStatus) { GetSerialParamStatus(L, eAxisType, nDeviceID, nParamNo, ref nStatus); }

        public static void GetSerialParamStatus(IntPtr L, SerialServoEnum.AxisType eAxisType, int nDeviceID, int nParamNo, ref int nStatus)
        {
            Device(L);
            nStatus = 0;
        }

        /// <summary>the sampler of a type and ID (made on first use)</summary>
        private static DaqSampler Sampler(IntPtr L, int nType, int nID)
        {
            CncDevice device = Device(L);
            lock (device)
            {
                DaqSampler sampler;
                long nKey = ((long)nType << 32) | (uint)nID;
                if (!device.Samplers.TryGetValue(nKey, out sampler)) { sampler = device.Samplers[nKey] = new DaqSampler(); }
                return sampler;
            }
        }

        /// <summary>the shortest period, and the period of every divider-th sample</summary>
        public static bool GetSampleTime(IntPtr L, int nType, int nID, ref int nMinPeriod, ref int nActivePeriod)
        {
            nMinPeriod = CncDevice.SAMPLE_PERIOD;
            nActivePeriod = CncDevice.SAMPLE_PERIOD * Sampler(L, nType, nID).Divider;
            return true;
        }

        public static bool SetSampleDivider(IntPtr L, int nType, int nID, int nDivider)
        {
            if (nDivider < 1) { return false; }
            Sampler(L, nType, nID).Divider = nDivider;
            return true;
        }

        public static bool PutDAQChSetting(IntPtr L, int nType, int nID, int nDAQCh, bool bEnable, int nSelectType, int nMapIndex, int nDataType)
        {
            if (nDAQCh < 0 || nDAQCh >= CncDevice.DAQ_CHANNELS) { return false; }
            Sampler(L, nType, nID).Channels[nDAQCh] = new DaqSampler.TChannel { bEnable = bEnable, nSelectType = nSelectType, nMapIndex = nMapIndex, nDataType = nDataType };
            return true;
        }

        public static bool GetDAQChSetting(IntPtr L, int nType, int nID, int nDAQCh, ref bool bEnable, ref int nMapIndex, ref int nDataType)
        {
            if (nDAQCh < 0 || nDAQCh >= CncDevice.DAQ_CHANNELS) { return false; }
            DaqSampler.TChannel channel = Sampler(L, nType, nID).Channels[nDAQCh];
            bEnable = channel.bEnable;
            nMapIndex = channel.nMapIndex;
            nDataType = channel.nDataType;
            return true;
        }

        public static bool EnableSampleData(IntPtr L, int nType, int nID, bool bEnable)
        {
            Sampler(L, nType, nID).Enabled = bEnable;
            return true;
        }

        public static bool EnableDAQChannel(IntPtr L, int nType, int nID, int nDAQCh, bool bEnable)
        {
            if (nDAQCh < 0 || nDAQCh >= CncDevice.DAQ_CHANNELS) { return false; }
            Sampler(L, nType, nID).Channels[nDAQCh].bEnable = bEnable;
            return true;
        }

        public static void GetNumDAQChannel(IntPtr L, int nType, int nID, ref int nNumDAQCh)
        {
            Sampler(L, nType, nID);
            nNumDAQCh = CncDevice.DAQ_CHANNELS;
        }

        /// <summary>runs fnDo on a listener of the controller; false when there is none of that user ID</summary>
        private static bool OnListener(IntPtr L, int nUserID, Action<CncDevice, CncListener> fnDo)
        {
            CncDevice device = Device(L);
            lock (device)
            {
                CncListener listener;
                if (!device.Listeners.TryGetValue(nUserID, out listener)) { return false; }
                fnDo(device, listener);
                return true;
            }
        }

        /// <summary>a new listener that keeps up to nBufferSize bytes of caught events; user IDs from 1</summary>
        public static void Listener_Init(IntPtr L, int nBufferSize, ref int nUserID)
        {
            CncDevice device = Device(L);
            lock (device)
            {
                nUserID = device.Listeners.Keys.DefaultIfEmpty().Max() + 1;
                device.Listeners[nUserID] = new CncListener { BufferSize = nBufferSize };
            }
        }

        public static bool Listener_Register(IntPtr L, int nUserID, Cnc.CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            return OnListener(L, nUserID, (d, listener) => listener.Registered.Add(Registration(evt, nCatchID, nCatchArg)));
        }

        public static bool Listener_Unregister(IntPtr L, int nUserID, Cnc.CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            bool bFound = false;
            return OnListener(L, nUserID, (d, listener) => bFound = listener.Registered.Remove(Registration(evt, nCatchID, nCatchArg))) && bFound;
        }

        private static CncListener.TRegistration Registration(Cnc.CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            return new CncListener.TRegistration
            {
                nEvtID = evt.nEvtID, nEvtArg = evt.nEvtArg, nStartID = evt.nStartID, nStartArg = evt.nStartArg, nEndID = evt.nEndID, nEndArg = evt.nEndArg,
                nCatchID = nCatchID, nCatchArg = nCatchArg
            };
        }

        public static bool Listener_Deinit(IntPtr L, int nUserID) { return OnListener(L, nUserID, (device, listener) => device.Listeners.Remove(nUserID)); }

        /// <summary>takes up to nMaxReadBytes of the bytes caught since the last call</summary>
        public static bool Listener_DumpRawData(IntPtr L, int nUserID, int nMaxReadBytes, out byte[] bData)
        {
            byte[] data = null;
            bool bDone = OnListener(L, nUserID, (device, listener) =>
            {
                data = listener.Data.Take(nMaxReadBytes).ToArray();
                listener.Data.RemoveRange(0, data.Length);
            });
            bData = data;
            return bDone;
        }

        /// <summary>a listener in memory is never dropped, so keeping it alive only asks that it is there</summary>
        public static bool Listener_KeepAlive(IntPtr L, int nUserID) { return OnListener(L, nUserID, (device, listener) => { }); }

        public static bool PutMakerConfigInfo(IntPtr L, TMakerConfigInfo info)
        {
            Device(L).MakerConfig = info;
            return true;
        }

        public static bool GetMakerConfigInfo(IntPtr L, ref TMakerConfigInfo info)
        {
            info = Device(L).MakerConfig;
            return true;
        }
    }
}
