// Stand-in for the data types and enums of the remote CNC API (namespace Calleno.OpenCNC), with the
// fields and values its callers use.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Calleno.OpenCNC
{
    public struct TVersionInfo
    {
        public int nFileMajorPart, nFileMinorPart, nFileBuildPart, nFilePrivatePart;
    }

    public struct RemoteTime
    {
        public int nYear, nMonth, nDay, nHour, nMinute, nSecond;
    }

    public enum EOptionStatus { OS_DISABLED = 0, OS_ENABLED = 1 }

    /// <summary>index of the state table; the coordinates and decimal points are by axis ID</summary>
    public enum EStateIndex
    {
        CURSEQ, CUR_MODE, CUR_STATE, RESOLUTION, INCHMM, MACHCOORD, ABSCOORD, RELCOORD, DISTCOORD,
        FEEDRATE_OVERRIDE, SPINDLE_OVERRIDE, CURMODE, EOP_TIME, LINE_NO, AXISDPT
    }

    public enum ECncMode { NULLMODE = 0, AUTO, EDIT, HOME, INCJOG, JOG, MDI, MPG }

    public enum ECncStatus { CST_STOP = 0, START, FEEDHOLD, READY, NOTREADY }

    public enum EAlarmClassID
    {
        PLCError = 0, Coordinate = 1, Motion = 2, Spindle = 3, Compiler = 4, Operation = 5, PLCHint = 6,
        Macro = 8, Msg = 9, Servo = 0xA, DrvYasakawa, DrvCalleno, AxisAlreadyUsed
    }

    public struct TAlarmInfo
    {
        public DateTime Time;
        public int AlarmID;
        public EAlarmClassID ClassID;
        public int ObjectID;
        public string HintText;
    }

    public struct TWorkpieceFrame
    {
        /// <summary>by axis ID</summary>
        public double[] Origin;
    }

    public enum ESystemVariable { VAR = 1 }

    public struct TParamSpec
    {
        public int No;
        public string Title;
        public int LBound, UBound;
    }

    public struct TPlcTimer
    {
        public int Elapse, Setting;
        public short State;
    }

    public struct TPlcCounter
    {
        public int Count, Setting;
        public short State;
    }

    public struct TLatheTool
    {
        /// <summary>by axis ID</summary>
        public double[] LengthWear, LengthGeometry;
        public double RadiusGeometry, RadiusWear;
        public short ToolNose;
    }

    public struct TMillTool
    {
        public double RadiusGeometry, RadiusWear, LengthGeometry, LengthWear;
    }

    /// <summary>which field of a tool a Put stores</summary>
    public enum ToolCompenstation
    {
        WEAR_AXIS, GEOM_AXIS, TOOL_RADIUS, TOOL_RADIUS_WEAR, TOOL_NOSE, RADIUS_GEOM, RADIUS_WEAR, LENGTH_GEOM, LENGTH_WEAR
    }

    /// <summary>the lathe tool table; the stand-in holds no tools yet</summary>
    public class TLatheToolTable
    {
        public int GetLength(IntPtr L) { return 0; }

        public TLatheTool GetLatheTool(IntPtr L, int nNo)
        {
            return new TLatheTool { LengthWear = new double[CncDevice.MAX_AXES], LengthGeometry = new double[CncDevice.MAX_AXES] };
        }

        public void PutLatheTool(IntPtr L, TLatheTool tool, int nNo, int nAxisID, ToolCompenstation eField) { }
    }

    /// <summary>the mill tool table; the stand-in holds no tools yet</summary>
    public class TMillToolTable
    {
        public int GetLength(IntPtr L) { return 0; }

        public TMillTool GetMillTool(IntPtr L, int nNo) { return new TMillTool(); }

        public void PutMillTool(IntPtr L, TMillTool tool, int nNo, ToolCompenstation eField) { }
    }

    /// <summary>one entry of the operation log</summary>
    public struct TOPLog
    {
        public DateTime Time;
        public string Text;
    }

    /// <summary>a file as a folder listing gives it</summary>
    public struct TMyFileInfo
    {
        public string cFileName;
        public uint nFileSizeHigh, nFileSizeLow, dwFileAttributes;
        public FILETIME ftLastWriteTime;
    }

    public struct TCallenoDev
    {
        public ushort nVersion, nHeaderSize, nDataOffset, nMaxDataNum, nMaxModNum, nModNum, nModMaxDataNum,
            nModDataNum, nMaxUnitNum, nUnitMaxDataNum, nUnitDataNum, nBootloaderVer;
    }

    public struct TDevModule
    {
        public ushort nSlotType, nType, nVer, nUnitNum;
        public string szMode, szSN;
    }

    public struct TModuleUnit
    {
        public ushort nType, nVer;
        public string lpszKey;
    }

    public struct TUnitBurnin
    {
        public int nModuleNo, nUnitNo;
        public short nUnitVer, nModuleVer;
        public string lpszFullFilename;
    }

    public static class SerialServoEnum
    {
        public enum AxisType { }
    }

    public struct TMakerConfigInfo
    {
        public string Model, MachSN, Date, DevSN, Phone;
    }
}
