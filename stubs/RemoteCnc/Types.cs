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

    /// <summary>the lathe tool table of the controller a link reaches (CncDevice.Tool)</summary>
    public class TLatheToolTable
    {
        public int GetLength(IntPtr L) { return CncDevice.TOOL_COUNT; }

        public TLatheTool GetLatheTool(IntPtr L, int nNo)
        {
            CncTable<double> table = RemoteCnc.Device(L).Tool;
            int nAt = nNo * CncDevice.MAX_AXES;
            return new TLatheTool
            {
                LengthWear = table.Dump((int)ToolCompenstation.WEAR_AXIS, nAt, CncDevice.MAX_AXES),
                LengthGeometry = table.Dump((int)ToolCompenstation.GEOM_AXIS, nAt, CncDevice.MAX_AXES),
                RadiusGeometry = table[(int)ToolCompenstation.TOOL_RADIUS, nAt],
                RadiusWear = table[(int)ToolCompenstation.TOOL_RADIUS_WEAR, nAt],
                ToolNose = (short)table[(int)ToolCompenstation.TOOL_NOSE, nAt]
            };
        }

        /// <summary>stores the field eField of tool (of axis nAxisID for a wear or geometry length) as tool nNo's</summary>
        public void PutLatheTool(IntPtr L, TLatheTool tool, int nNo, int nAxisID, ToolCompenstation eField)
        {
            double dValue;
            switch (eField)
            {
                case ToolCompenstation.WEAR_AXIS: dValue = tool.LengthWear[nAxisID]; break;
                case ToolCompenstation.GEOM_AXIS: dValue = tool.LengthGeometry[nAxisID]; break;
                case ToolCompenstation.TOOL_RADIUS: dValue = tool.RadiusGeometry; break;
                case ToolCompenstation.TOOL_RADIUS_WEAR: dValue = tool.RadiusWear; break;
                default: dValue = tool.ToolNose; break;
            }
            RemoteCnc.Device(L).Tool[(int)eField, nNo * CncDevice.MAX_AXES + Math.Max(nAxisID, 0)] = dValue;
        }
    }

    /// <summary>the mill tool table of the controller a link reaches (CncDevice.Tool)</summary>
    public class TMillToolTable
    {
        public int GetLength(IntPtr L) { return CncDevice.TOOL_COUNT; }

        public TMillTool GetMillTool(IntPtr L, int nNo)
        {
            CncTable<double> table = RemoteCnc.Device(L).Tool;
            return new TMillTool
            {
                RadiusGeometry = table[(int)ToolCompenstation.RADIUS_GEOM, nNo], RadiusWear = table[(int)ToolCompenstation.RADIUS_WEAR, nNo],
                LengthGeometry = table[(int)ToolCompenstation.LENGTH_GEOM, nNo], LengthWear = table[(int)ToolCompenstation.LENGTH_WEAR, nNo]
            };
        }

        /// <summary>stores the field eField of tool as tool nNo's</summary>
        public void PutMillTool(IntPtr L, TMillTool tool, int nNo, ToolCompenstation eField)
        {
            RemoteCnc.Device(L).Tool[(int)eField, nNo] = eField == ToolCompenstation.RADIUS_GEOM ? tool.RadiusGeometry
                : eField == ToolCompenstation.RADIUS_WEAR ? tool.RadiusWear : eField == ToolCompenstation.LENGTH_GEOM ? tool.LengthGeometry : tool.LengthWear;
        }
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
