// Stand-in for the CNC's in-process API (namespace Calleno.OpenCNC): a plain device that holds
// its state in memory. What is written is read back; every value starts at 0 or empty.
// Settings: CNC_SERIAL_NO (the serial number), CNC_CONFIG_FILE (the XML config file).
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Calleno.OpenCNC
{
    /// <summary>the value of a variable that holds nothing</summary>
    public class Vacant
    {
    }

    /// <summary>integer devices by number; a string is kept 4 characters per device, NUL ended</summary>
    public class IntTable
    {
        private readonly Dictionary<int, int> m_Value = new Dictionary<int, int>();

        public int this[int nNo]
        {
            get { lock (m_Value) { int n; return m_Value.TryGetValue(nNo, out n) ? n : 0; } }
            set { lock (m_Value) { m_Value[nNo] = value; } }
        }

        public string GetString(int nNo)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = nNo; ; i++)
            {
                byte[] bytes = BitConverter.GetBytes(this[i]);
                foreach (byte b in bytes)
                {
                    if (b == 0) { return sb.ToString(); }
                    sb.Append((char)b);
                }
            }
        }

        public void PutString(int nNo, string szValue)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(szValue);
            for (int i = 0; i <= bytes.Length / 4; i++)
            {
                byte[] word = new byte[4];
                Array.Copy(bytes, i * 4, word, 0, Math.Min(4, bytes.Length - i * 4));
                this[nNo + i] = BitConverter.ToInt32(word, 0);
            }
        }
    }

    /// <summary>bit devices (I, O, C, S, A) by number</summary>
    public class BitTable
    {
        private readonly Dictionary<int, byte> m_Value = new Dictionary<int, byte>();

        public byte this[int nNo]
        {
            get { lock (m_Value) { byte b; return m_Value.TryGetValue(nNo, out b) ? b : (byte)0; } }
            set { lock (m_Value) { m_Value[nNo] = value; } }
        }
    }

    /// <summary>variables by number holding numbers or strings; Vacant until written</summary>
    public class VarTable
    {
        private readonly Dictionary<int, object> m_Value = new Dictionary<int, object>();

        public object this[int nNo]
        {
            get { lock (m_Value) { object o; return m_Value.TryGetValue(nNo, out o) ? o : new Vacant(); } }
            set { lock (m_Value) { m_Value[nNo] = value; } }
        }

        public string GetString(int nNo)
        {
            object o = this[nNo];
            return o is Vacant ? "" : o.ToString();
        }
    }

    /// <summary>variables by (group, number); Vacant until written</summary>
    public class VarTable2
    {
        private readonly Dictionary<long, object> m_Value = new Dictionary<long, object>();

        public object this[int nGroup, int nNo]
        {
            get { lock (m_Value) { object o; return m_Value.TryGetValue(((long)nGroup << 32) | (uint)nNo, out o) ? o : new Vacant(); } }
            set { lock (m_Value) { m_Value[((long)nGroup << 32) | (uint)nNo] = value; } }
        }
    }

    /// <summary>items by number, each created on first use</summary>
    public class ItemTable<T> where T : new()
    {
        private readonly Dictionary<int, T> m_Item = new Dictionary<int, T>();

        public T this[int nNo]
        {
            get
            {
                lock (m_Item)
                {
                    T item;
                    if (!m_Item.TryGetValue(nNo, out item)) { item = new T(); m_Item[nNo] = item; }
                    return item;
                }
            }
        }
    }

    public class TPlcTimer
    {
        public int State, Type, Setting, Elapse;
    }

    public class TPlcCounter
    {
        public int State, Type, Setting, Count;
    }

    /// <summary>the state table by index</summary>
    public partial class StateTable : IntTable
    {
    }

    public struct TVersionInfo
    {
        public string strModuleName;
        public int nFileMajorPart, nFileMinorPart, nFileBuildPart, nFilePrivatePart;
    }

    /// <summary>the version of each module; module 0 is the kernel stand-in itself</summary>
    public class VersionTable
    {
        public TVersionInfo this[int nModule]
        {
            get
            {
                Version ver = typeof(Cnc).Assembly.GetName().Version;
                TVersionInfo info = new TVersionInfo();
                info.strModuleName = "OpenCNC stand-in";
                info.nFileMajorPart = ver.Major;
                info.nFileMinorPart = ver.Minor;
                info.nFileBuildPart = ver.Build;
                info.nFilePrivatePart = ver.Revision;
                return info;
            }
        }
    }

    public static partial class Cnc
    {
        public enum DeviceType
        {
            DEV_R, DEV_REG, DEV_SYS, DEV_SYSOCS, DEV_AXIS, DEV_GLOBAL, DEV_DI, DEV_DO, DEV_C, DEV_S, DEV_A, DEV_STATE, DEV_PARAM,
            DEV_TIMERSTATE, DEV_TIMERTYPE, DEV_TIMERSET, DEV_TIMERCUR, DEV_COUNTERSTATE, DEV_COUNTERTYPE, DEV_COUNTERSET, DEV_COUNTERCUR
        }

        public static readonly VersionTable Version = new VersionTable();
        public static readonly IntTable Param = new IntTable();
        public static readonly StateTable State = new StateTable();
        public static readonly IntTable RegistryVar = new IntTable();
        public static readonly VarTable GlobalVar = new VarTable();
        public static readonly VarTable2 SystemVar = new VarTable2();
        public static readonly VarTable2 CoordStateVar = new VarTable2();
        public static readonly VarTable2 AxisVar = new VarTable2();

        [System.Runtime.InteropServices.DllImport("libocapi.so")]
        private static extern int OCAPIRaiseEvent(int nEventID, int nParam);

        /// <summary>for tests and tries: the kernel stand-in raises a CNC event to its listeners</summary>
        public static int RaiseEvent(int nEventID, int nParam)
        {
            return OCAPIRaiseEvent(nEventID, nParam);
        }

        public static class PLC
        {
            public static readonly BitTable IBit = new BitTable();
            public static readonly BitTable OBit = new BitTable();
            public static readonly BitTable CBit = new BitTable();
            public static readonly BitTable SBit = new BitTable();
            public static readonly BitTable ABit = new BitTable();
            public static readonly IntTable RRegister = new IntTable();
            public static readonly ItemTable<TPlcTimer> Timer = new ItemTable<TPlcTimer>();
            public static readonly ItemTable<TPlcCounter> Counter = new ItemTable<TPlcCounter>();
        }

        public static partial class OptionProtect
        {
            private static readonly HashSet<int> m_EnabledFunction = new HashSet<int>();

            public static string SerialNo
            {
                get { return Environment.GetEnvironmentVariable("CNC_SERIAL_NO") ?? ""; }
            }

            /// <summary>(int)EOption.Active when the option is bought, else (int)EOption.Inactive</summary>
            public static int isFunctionEnabled(int nItem)
            {
                lock (m_EnabledFunction) { return (int)(m_EnabledFunction.Contains(nItem) ? EOption.Active : EOption.Inactive); }
            }

            /// <summary>for tests only: no start or setting switches an option on</summary>
            public static void SetFunctionEnabled(int nItem, bool bEnabled)
            {
                lock (m_EnabledFunction) { if (bEnabled) { m_EnabledFunction.Add(nItem); } else { m_EnabledFunction.Remove(nItem); } }
            }
        }
    }

    /// <summary>the XML file named by CNC_CONFIG_FILE; a node is looked up by its name</summary>
    public static class ConfigFile
    {
        public static string GetConfigNodeValue(string szNodeName)
        {
            string szPath = Environment.GetEnvironmentVariable("CNC_CONFIG_FILE");
            if (string.IsNullOrEmpty(szPath) || !System.IO.File.Exists(szPath)) { return null; }
            XmlDocument doc = new XmlDocument();
            doc.Load(szPath);
            XmlNodeList nodes = doc.GetElementsByTagName(szNodeName);
            return nodes.Count == 0 ? null : nodes[0].InnerText.Trim();
        }
    }

    public delegate void RawCncEventHandler(IntPtr lpParam, int nEventID, int nParam);

    public enum EBit { OFF = 0, ON = 1 }

    public enum ESbit { Bit98_OCAPIServerIsAlive = 98, Bit99_ApiHttpConnect = 99 }

    public enum EOption { Inactive = 0, Active = 1 }

    public enum EOptionItemName { ApiHttp = 1 }

    public enum EMachineParamNum { P3209_LanguageCode = 3209 }

    /// <summary>command ID of a packet that the CNC pushes to a client</summary>
    public enum TRANSFER_FORMAT { SERIAL_NUMBER = 1 }

    /// <summary>Reserved field of a pushed packet: the data is complete</summary>
    public enum TCPPacketFlag : uint { TCP_DATA_COMPLETE = 1 }

    public enum EOcVariantType { String = 0, Int = 1, Double = 2 }

    public class BridgeAPIStruct
    {
        public enum VALUE_TYPE { VAL_TYPE_STRING = 0, VAL_TYPE_INT = 1, VAL_TYPE_DOUBLE = 2 }

        public struct TDevice
        {
            public int nNo, nDevType, nFormat, nGroupID, nCoordID;
        }

        public struct TOcVariant
        {
            public int nLongVal;
            public double DoubleVal;
            public EOcVariantType nValType;
        }

        public struct TDeviceInfo
        {
            public TDevice tDevice;
            public TOcVariant ocVal;
        }
    }
}

namespace Calleno.OpenCNC.API
{
    /// <summary>the namespace of the kernel's API; OCAPIServer names it and takes nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}
