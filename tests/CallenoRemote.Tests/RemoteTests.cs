using System;
using Calleno.OpenCNC;
using Calleno.Remote;
using Xunit;

namespace CallenoRemote.Tests
{
    /// <summary>each test uses the controller at an address of its own</summary>
    public class RemoteTests
    {
        /// <summary>connects to szIP and enables the axes given as (axis ID, name parameter) pairs</summary>
        internal static CallenoRemoteCNC Open(string szIP, params int[] axes)
        {
            // values are cached until ClearCache, as the later CncOption assertions show, so the
            // parameters written here are visible only after the cache is cleared below
            CallenoRemoteCNC cnc = new CallenoRemoteCNC(szIP);
            // axes must come in pairs; an odd count reads past the end of the array
            for (int i = 0; i < axes.Length; i += 2)
            {
                cnc.WRITE_param_single(21 + axes[i], 1);
                // Open(..., 2, 302) writes parameter 23 = 1 and parameter 323 = 302, and the axis
                // then reads back as Z2
                cnc.WRITE_param_single(321 + axes[i], axes[i + 1]);
            }
            cnc.ClearCache();
            return cnc;
        }

        [Fact]
        public void ConnectsOnlyWithAHost()
        {
            CallenoRemoteCNC cnc = new CallenoRemoteCNC("127.0.0.11");
            Assert.True(cnc.isConnected());
            Assert.Equal(0, cnc.ClearCache());
            cnc.Close();
            CallenoRemoteCNC none = new CallenoRemoteCNC("");
            Assert.False(none.isConnected());
            // without a host no call throws; each one returns SocketError
            Assert.Equal((short)CallenoRemoteCNC.ErrorCode.SocketError, none.ClearCache());
            int nResult, nState;
            string szCncData;
            Assert.Equal((short)CallenoRemoteCNC.ErrorCode.SocketError, none.RequestUTChannel("token", out nResult, out szCncData));
            Assert.Equal((short)CallenoRemoteCNC.ErrorCode.SocketError, none.Read_UTChannelState("1", out nState));
        }

        [Fact]
        public void ReadsIdentityAxesAndOptions()
        {
            // set before Open, since SeriesNo is taken from this variable
            Environment.SetEnvironmentVariable("CNC_SERIAL_NO", "SN-12");
            CallenoRemoteCNC cnc = Open("127.0.0.12", 0, 100, 2, 302);
            Assert.Equal("SN-12", cnc.SeriesNo);
            Assert.Equal("", cnc.CncOption);
            RemoteCnc.Device("127.0.0.12").Options.Add(3);
            // without this the cached empty option string would still be returned
            cnc.ClearCache();
            // each option is followed by one space
            Assert.Equal("3 ", cnc.CncOption);
            short nAxes, nMaxAxes;
            string szModel, szMachine, szVersion;
            string[] names;
            Assert.Equal(0, cnc.READ_information(out nAxes, out szModel, out nMaxAxes, out szMachine, out szVersion, out names));
            Assert.Equal(new[] { "X", "Z2" }, names);
            Assert.Equal(2, nAxes);
            Assert.Equal("", szVersion);
            RemoteCnc.Device("127.0.0.12").PlatformName = "board";
            RemoteCnc.Device("127.0.0.12").Versions.Add(new TVersionInfo { nFileMajorPart = 1, nFileMinorPart = 2, nFileBuildPart = 3 });
            // READ_information sees the new platform and version without a ClearCache
            cnc.READ_information(out nAxes, out szModel, out nMaxAxes, out szMachine, out szVersion, out names);
            // the version is built as major.minor.build, so 1, 2, 3 gives 1.2.3
            Assert.Equal(new[] { "1.2.3", "board" }, new[] { szVersion, cnc.MainBoardPlatformName });
        }

        [Fact]
        public void ReadsStatusAndWritesRelativePositionAcrossAnAxisGap()
        {
            // axis 1 is left out, so the enabled axes X, Z and C sit at positions 0, 1 and 2
            CallenoRemoteCNC cnc = Open("127.0.0.13", 0, 100, 2, 300, 3, 600);
            CncDevice device = RemoteCnc.Device("127.0.0.13");
            device.State[(int)EStateIndex.CUR_MODE, 0] = (int)ECncMode.AUTO;
            device.State[(int)EStateIndex.CUR_STATE, 0] = (int)ECncStatus.START;
            device.C[36] = 0xFF;
            // a name is looked up among the enabled axes; Y is not enabled and returns -1
            Assert.Equal(0, cnc.WRITE_relpos("Z", 12));
            Assert.Equal(-1, cnc.WRITE_relpos("Y", 1));
            string[] names, units;
            short nDecPoint;
            float[] mach, abs, rel, dist;
            cnc.READ_position(out names, out nDecPoint, out units, out mach, out abs, out rel, out dist);
            Assert.Equal(new[] { "X", "Z", "C" }, names);
            // Z's offset lands at position 1, not at its axis ID 2
            Assert.Equal(new float[] { 0, 12, 0 }, rel);
            string szMain, szCurrent, szMode, szStatus, szAlarm, szEmg;
            int nSeq;
            Assert.Equal(0, cnc.READ_status(out szMain, out szCurrent, out nSeq, out szMode, out szStatus, out szAlarm, out szEmg));
            Assert.Equal(new[] { "AUTO", "START", "****", "EMG" }, new[] { szMode, szStatus, szAlarm, szEmg });
            int nCount, nRequired, nTotal;
            // the counts sit in every second register, so 1000, 1002 and 1004 give 5, 20 and 30
            cnc.WRITE_plc_register(1000, 1004, new[] { 5, 0, 20, 0, 30 });
            cnc.READ_part_count(out nCount, out nRequired, out nTotal);
            Assert.Equal(new[] { 5, 20, 30 }, new[] { nCount, nRequired, nTotal });
        }

        [Fact]
        public void ReadsPendingAndHistoryAlarms()
        {
            CallenoRemoteCNC cnc = Open("127.0.0.14", 0, 100);
            DateTime time = new DateTime(2026, 1, 2, 3, 4, 5);
            RemoteCnc.Device("127.0.0.14").RaiseAlarm(new TAlarmInfo { Time = time, ClassID = EAlarmClassID.Servo, AlarmID = 26, ObjectID = 1, HintText = "hint" });
            RemoteCnc.Device("127.0.0.14").RaiseAlarm(new TAlarmInfo { Time = time, ClassID = EAlarmClassID.Operation, AlarmID = 15, ObjectID = 1205 });
            RemoteCnc.Device("127.0.0.14").Texts["MMI::Alarm::Axis"] = " axis ";
            RemoteCnc.Device("127.0.0.14").Texts["AlarmMsg::Servo::ID=1Ah"] = "overload";
            bool bAlarm;
            string[] messages;
            DateTime[] times;
            Assert.Equal(0, cnc.READ_alm_current(out bAlarm, out messages, out times));
            Assert.True(bAlarm);
            // the servo ID is shown in hex with an h (26 is 1Ah), while the operation ID stays
            // decimal
            Assert.Equal(new[] { "Servo  1Ah  X axis hint overload", "Operation  15  (O12~O17)  " }, messages);
            Assert.Equal(0, cnc.READ_alm_history(out messages, out times));
            Assert.Equal(new[] { time, time }, times);
        }

        [Fact]
        public void WritesAndReadsMacrosInTheirRanges()
        {
            CallenoRemoteCNC cnc = Open("127.0.0.16");
            Assert.Equal(0, cnc.WRITE_macro_all(new[] { 1, 100, 10000 }, new[] { 1.5, -2.0, 3.0 }));
            // 5000 and 2000 lie outside every macro range and are refused
            Assert.Equal(-1, cnc.WRITE_macro_single(5000, 1));
            double dValue;
            Assert.Equal(-1, cnc.READ_macro_single(2000, out dValue));
            Assert.Equal(0, cnc.READ_macro_single(100, out dValue));
            Assert.Equal(-2.0, dValue);
            int[] numbers;
            double[] values;
            // only the numbers that exist are returned, so 1999 to 10000 gives just those two
            cnc.READ_macro_scope(1999, 10000, out numbers, out values);
            Assert.Equal(new[] { 1999, 10000 }, numbers);
            Assert.Equal(new[] { 0.0, 3.0 }, values);
            cnc.READ_macro_all(out numbers, out values);
            Assert.Equal(26095, numbers.Length);
            // macros 1 to 1999 fill indices 0 to 1998, so macro 10000 is at index 1999
            Assert.Equal(new[] { 1.5, -2.0, 3.0 }, new[] { values[0], values[99], values[1999] });
            int[][] scopes;
            cnc.READ_macro_variable(out scopes);
            Assert.Equal(new[] { 60000, 79999 }, scopes[2]);
        }

        [Fact]
        public void WritesAndReadsParameters()
        {
            CallenoRemoteCNC cnc = Open("127.0.0.17");
            Assert.Equal(0, cnc.WRITE_param_single(10000, 42));
            int[] values;
            // the range stops at the maximum of 10000, so only 9999 and 10000 come back
            cnc.READ_param_data(9999, 10001, out values);
            Assert.Equal(new[] { 0, 42 }, values);
            int nMax, nCount;
            cnc.READ_param_max(out nMax);
            Assert.Equal(10000, nMax);
            int[] index;
            string[] context, bound;
            RemoteCnc.Device("127.0.0.17").ParamSchema.AddRange(new[] { new TParamSpec { No = 10000, Title = "speed", LBound = 0, UBound = 100 },
                new TParamSpec { No = 21, Title = "axis", LBound = -1, UBound = 1 } });
            Assert.Equal(0, cnc.READ_param_schema(out index, out values, out context, out bound, out nCount));
            Assert.Equal(2, nCount);
            Assert.Equal(new[] { 10000, 21 }, index);
            Assert.Equal(new[] { 42, 0 }, values);
            Assert.Equal(new[] { "speed", "axis" }, context);
            // each bound is written as LBound~UBound
            Assert.Equal(new[] { "0~100", "-1~1" }, bound);
        }

        [Fact]
        public void WritesAndReadsPlc()
        {
            CallenoRemoteCNC cnc = Open("127.0.0.18");
            short nType;
            byte[] bits;
            short[] shorts;
            int[] registers;
            string szText;
            // each register holds four characters, low byte first, and the text ends at the first
            // zero byte
            cnc.WRITE_plc_register(10, 11, new[] { 0x44434241, 0x45 });
            cnc.READ_plc_register(10, out szText);
            Assert.Equal("ABCDE", szText);
            cnc.WRITE_plc_sbit(5, 6, new byte[] { 1, 2 });
            cnc.READ_plc_sbit(5, 6, out bits);
            Assert.Equal(new byte[] { 1, 2 }, bits);
            Assert.Equal(0, cnc.WRITE_plc_addr("I", 7, 7, 0, new byte[] { 1 }, null, null));
            Assert.Equal(0, cnc.READ_plc_addr("I", 7, 7, out nType, out bits, out shorts, out registers));
            Assert.Equal(new byte[] { 1 }, bits);
            // a type that is not the register's writes nothing, also where the register's type is 0 (byte)
            Assert.Equal(4, cnc.WRITE_plc_addr("R", 1, 1, 0, new byte[] { 1 }, null, null));
            Assert.Equal(4, cnc.WRITE_plc_addr("I", 7, 7, 2, new byte[] { 0 }, null, new[] { 0 }));
            // the version is the register value over 100 with two decimals, so 105 reads V1.05
            cnc.WRITE_plc_register(1019, 1019, new[] { 105 });
            cnc.READ_plc_ver(out szText);
            Assert.Equal("V1.05", szText);
        }

        [Fact]
        public void RefusesBadPlcAddressesAndRanges()
        {
            CallenoRemoteCNC cnc = Open("127.0.0.18");
            short nType;
            int nStart, nEnd;
            byte[] bits;
            short[] shorts;
            int[] registers;
            // Q is not a known address letter
            Assert.Equal(-1, cnc.READ_plc_addr("Q", 0, 1, out nType, out bits, out shorts, out registers));
            // a start above the end is refused in every range read and write
            Assert.Equal(-1, cnc.READ_plc_register(5, 4, out registers));
            Assert.Equal(-1, cnc.READ_plc_ibit(0, 0x101, out bits));
            Assert.Equal(-1, cnc.WRITE_plc_cbit(3, 2, new byte[2]));
            // the letter is accepted in lower case
            Assert.Equal(0, cnc.READ_plc_type2("r", out nType, out nStart, out nEnd));
            Assert.Equal(new[] { 2, 0, 0xFFFF }, new[] { nType, nStart, nEnd });
        }

        [Fact]
        public void ReadsDebugAndSystemVariables()
        {
            CallenoRemoteCNC cnc = Open("127.0.0.19");
            CncDevice device = RemoteCnc.Device("127.0.0.19");
            device.SystemVar[1, 1002] = 1.0;
            device.SystemVar[1, 1040] = 1.0;
            device.DebugVar[2] = 7;
            double[] variables;
            Assert.Equal(0, cnc.READ_system_variable(1, 1000, 1002, out variables));
            // start and end are both included; 1040 lies outside 1000 to 1002 and is not returned
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, variables);
            Assert.Equal(-1, cnc.READ_system_variable(1, 5, 4, out variables));
            string[] gcodes;
            cnc.READ_gcode(out gcodes);
            Assert.Equal(new[] { "G00", "G01", "G55" }, new[] { gcodes[0], gcodes[1], gcodes[15] });
            int[] values;
            Assert.Equal(0, cnc.READ_debug_variable(0, 2, out values));
            Assert.Equal(new[] { 0, 0, 7 }, values);
            // 0x101 is past the debug range and is refused
            Assert.Equal(-1, cnc.READ_debug_variable(0, 0x101, out values));
        }
    }
}
