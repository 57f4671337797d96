/*
 * Tests CallenoRemoteCNC against a simulated controller opened through RemoteTests.Open.
 * RemoteCnc.Device gives the test the simulated device at the same address, so it can arrange
 * state or inspect what the client changed. Most calls return an int code that the tests pin down:
 * 0 for success and the other values as asserted. File transfers also report through error-code
 * properties. Tests that touch the CNC's disks first point CNC_DIR at a folder of their own with
 * NewCncDir.
 */
using System;
using System.IO;
using System.Linq;
using Calleno.OpenCNC;
using Calleno.Remote;
using Xunit;

namespace CallenoRemote.Tests
{
    /// <summary>each test uses the controller at an address of its own; those on the CNC's disks run one at a
    /// time, each in a CNC_DIR of its own</summary>
    public class RemoteJobTests
    {
        /// <summary>points CNC_DIR at an empty folder of this test's own</summary>
        private static string NewCncDir(string szName)
        {
            // The folder sits under the test's base directory and is removed recursively first, so
            // a rerun starts empty.
            string szDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cnc", szName);
            if (Directory.Exists(szDir)) { Directory.Delete(szDir, true); }
            Environment.SetEnvironmentVariable("CNC_DIR", szDir);
            return Directory.CreateDirectory(szDir).FullName;
        }

        [Fact]
        public void WritesAndReadsWorkCoordinates()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.21", 0, 100, 2, 300);
            // A G54 of two values is written. A later single-value write is refused with -1 and
            // leaves G54 at 1.5, -2.
            Assert.Equal(0, cnc.WRITE_work_coord_single("G54", new[] { 1.5f, -2f }));
            Assert.Equal(0, cnc.WRITE_work_coord_all(new[] { "EXT", "G55" }, new[] { new[] { 3f, 4f }, new[] { 5f, 6f } }));
            Assert.Equal(-1, cnc.WRITE_work_coord_single("G54", new[] { 1f }));
            float[] coord;
            Assert.Equal(0, cnc.READ_work_coord_single("G54", out coord));
            Assert.Equal(new[] { 1.5f, -2f }, coord);
            string[] names;
            float[][] coords;
            // The scope 0..3 returns EXT, MPGShift, G54 and G55. MPGShift was never written, so it
            // reads as zeros.
            cnc.READ_work_coord_scope(0, 3, out names, out coords);
            Assert.Equal(new[] { "EXT", "MPGShift", "G54", "G55" }, names);
            Assert.Equal(new[] { 3f, 4f, 0f, 0f, 1.5f, -2f, 5f, 6f }, coords.SelectMany(c => c));
            short nCount;
            cnc.READ_work_coord_count(out nCount);
            Assert.Equal(102, nCount);
        }

        [Fact]
        public void WritesAndReadsToolOffsetsOfALatheAndAMill()
        {
            // The machine type is set on the device before opening, so the client sees a lathe.
            RemoteCnc.Device("127.0.0.22").Machine = "LATHE";
            CallenoRemoteCNC lathe = RemoteTests.Open("127.0.0.22", 0, 100, 2, 300);
            string[] titles;
            lathe.READ_offset_title(out titles);
            Assert.Equal(new[] { "WEAR X", "WEAR Z", "LENGTH X", "LENGTH Z", "R GEOM", "R WEAR", "TOOL NOSE" }, titles);
            double[] tool = { 1, 2, 3, 4, 5, 6, 3 }, read;
            // Tool 3 is read back as all[2], so tool numbers start at 1.
            Assert.Equal(0, lathe.WRITE_offset_single(3, tool));
            double[][] all;
            Assert.Equal(0, lathe.READ_offset_all(out all));
            Assert.Equal(tool, all[2]);
            all[0] = new double[] { 7, 8, 9, 10, 11, 12, 1 };
            Assert.Equal(0, lathe.WRITE_offset_all(all));
            Assert.Equal(0, lathe.READ_offset_single(1, out read));
            Assert.Equal(all[0], read);
            // Tool 101 and tool 0 are both refused with 4.
            Assert.Equal(4, lathe.READ_offset_single(101, out read));
            Assert.Equal(4, lathe.WRITE_offset_single(0, tool));

            RemoteCnc.Device("127.0.0.23").Machine = "MILL";
            // On a mill a tool offset holds four values.
            CallenoRemoteCNC mill = RemoteTests.Open("127.0.0.23", 0, 100, 2, 300);
            Assert.Equal(0, mill.WRITE_offset_single(5, new double[] { 1, 2, 3, 4 }));
            Assert.Equal(0, mill.READ_offset_single(5, out read));
            Assert.Equal(new double[] { 1, 2, 3, 4 }, read);
        }

        [Fact]
        public void UploadsListsDownloadsAndDeletesNcFiles()
        {
            string szDir = NewCncDir("nc"), szSrc = Path.Combine(szDir, "O1234");
            // The bytes 0 and 255 check that the file makes the round trip as binary.
            File.WriteAllBytes(szSrc, new byte[] { 1, 2, 3, 0, 255 });
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.24");
            Assert.Equal(0, cnc.UPLOAD_nc_mem(szSrc));
            Assert.True(cnc.isFileUploadDone);
            // No error, and progress is counted in bytes: 5 of 5.
            Assert.Equal(new long[] { 0, 5, 5 }, new long[] { cnc.FileUploadErrorCode, cnc.FileUploadCurrentProgress, cnc.FileUploadTotalProgress });
            string[][] list;
            Assert.Equal(0, cnc.READ_nc_mem_list(out list));
            DateTime time = File.GetLastWriteTimeUtc(Path.Combine(szDir, "DiskA/OpenCnc/Ncfiles/O1234"));
            // A row is name, size, time and date of the uploaded file, then FILE.
            Assert.Equal(new[] { "O1234", "5", time.ToShortTimeString() + " " + time.ToShortDateString(), "FILE" }, list[0]);
            string szPc = Directory.CreateDirectory(Path.Combine(szDir, "pc")).FullName;
            Assert.Equal(0, cnc.DOWNLOAD_nc_mem("O1234", szPc));
            Assert.Equal(0, cnc.FileDownloadErrorCode);
            Assert.Equal(File.ReadAllBytes(szSrc), File.ReadAllBytes(Path.Combine(szPc, "O1234")));

            // Once the program is executing, deleting and uploading it give 17 until the device
            // state is set to CST_STOP.
            Assert.Equal(0, cnc.RemoteProgExecute(@"\DiskA\OpenCnc\Ncfiles\O1234"));
            Assert.Equal(17, cnc.DEL_nc_mem("O1234"));
            Assert.Equal(17, cnc.UPLOAD_nc_mem(szSrc));
            RemoteCnc.Device("127.0.0.24").State[(int)EStateIndex.CUR_STATE, 0] = (int)ECncStatus.CST_STOP;
            Assert.Equal(0, cnc.DEL_nc_mem("O1234"));
            cnc.READ_nc_mem_list(out list);
            Assert.Empty(list);
            // Deleting the now missing file gives -1, and executing it gives -7.
            Assert.Equal(-1, cnc.DEL_nc_mem("O1234"));
            Assert.Equal(-7, cnc.RemoteProgExecute(@"\DiskA\OpenCnc\Ncfiles\O1234"));
            // The download call still returns 0; the failure, -16, shows only in
            // FileDownloadErrorCode. An upload of a missing local file behaves the same.
            Assert.Equal(0, cnc.DOWNLOAD_nc_mem("O1234", szPc));
            Assert.Equal(-16, cnc.FileDownloadErrorCode);
            Assert.Equal(0, cnc.UPLOAD_nc_mem(szSrc + "x"));
            Assert.Equal(-16, cnc.FileUploadErrorCode);
        }

        [Fact]
        public void InstallsPlcParameterAndSoftwareFilesAndReadsDisks()
        {
            string szDir = NewCncDir("install"), szLadder = Path.Combine(szDir, "cnc.lad");
            File.WriteAllText(szLadder, "ladder");
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.25");
            // The same local file is sent as ladder, parameter and software. The last two land in
            // Parameter and logo under DiskA\OpenCnc.
            Assert.Equal(0, cnc.UPLOAD_plc_file(szLadder));
            Assert.Equal(0, cnc.UPLOAD_param_file(szLadder));
            Assert.Equal(0, cnc.UPLOAD_software(szLadder));
            Assert.Equal(0, cnc.FileUploadErrorCode);
            Assert.True(File.Exists(Path.Combine(szDir, "DiskA/OpenCnc/Parameter/cnc.lad")) && File.Exists(Path.Combine(szDir, "DiskA/OpenCnc/logo/cnc.lad")));
            // The local copy is deleted so the content read next can only come from the download.
            File.Delete(szLadder);
            Assert.Equal(0, cnc.DOWNLOAD_plc_ladder(szLadder));
            Assert.Equal("ladder", File.ReadAllText(szLadder));
            Directory.CreateDirectory(Path.Combine(szDir, "DiskA/OpenCnc/User"));
            // The work record download fetches DiskA/OpenCnc/User/Records.str.
            File.WriteAllText(Path.Combine(szDir, "DiskA/OpenCnc/User/Records.str"), "records");
            Assert.Equal(0, cnc.DOWNLOAD_work_record(szLadder));
            Assert.Equal("records", File.ReadAllText(szLadder));

            long nFree, nDiskC;
            Assert.Equal(0, cnc.READ_CncFreeSpace(out nFree));
            Assert.True(nFree > 0);
            // DiskC free space gives -7 and no USB disk is seen until the DiskC and USBDisk3
            // folders exist in the CNC folder.
            Assert.Equal(-7, cnc.READ_diskCFreeSpace(out nDiskC));
            Assert.False(cnc.isUSBExist());
            Directory.CreateDirectory(Path.Combine(szDir, "DiskC"));
            Directory.CreateDirectory(Path.Combine(szDir, "USBDisk3"));
            Assert.Equal(0, cnc.READ_diskCFreeSpace(out nDiskC));
            Assert.True(nDiskC > 0 && cnc.isUSBExist());
        }

        [Fact]
        public void AssignsTheMainProgramAndReadsTheOperationLog()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.26");
            string[] log;
            int nCount = 0;
            // With no entries the log is the one line "No Log".
            Assert.Equal(0, cnc.READ_nc_OPLog(out log, ref nCount));
            Assert.Equal(new[] { "No Log" }, log);
            RemoteCnc.Device("127.0.0.26").OPLog.Add(new TOPLog { Time = new DateTime(2026, 1, 2, 3, 4, 5), Text = "Mode AUTO" });
            RemoteCnc.Device("127.0.0.26").OPLog.Add(new TOPLog { Time = new DateTime(2026, 1, 2, 3, 4, 6), Text = "Cycle start" });
            // A count of 1 returns only the oldest entry, as its time and text.
            nCount = 1;
            Assert.Equal(0, cnc.READ_nc_OPLog(out log, ref nCount));
            Assert.Equal(new[] { "2026/01/02 03:04:05 Mode AUTO" }, log);
            // A count of -1 returns the number of entries, 2, in nCount.
            nCount = -1;
            cnc.READ_nc_OPLog(out log, ref nCount);
            Assert.Equal(2, nCount);
            // The main program written is what READ_status reports.
            Assert.Equal(0, cnc.WRITE_nc_main("O100"));
            string szMain, szCurrent, szMode, szStatus, szAlarm, szEmg;
            int nSeq;
            cnc.READ_status(out szMain, out szCurrent, out nSeq, out szMode, out szStatus, out szAlarm, out szEmg);
            Assert.Equal("O100", szMain);
        }

        [Fact]
        public void SetsAndReadsTheDateAndTime()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.27");
            Assert.Equal(0, cnc.WRITE_remoteDate(2031, 2, 3));
            Assert.Equal(0, cnc.WRITE_remoteTime(4, 5, 6));
            // February 30 and hour 24 are refused with -7.
            Assert.Equal(-7, cnc.WRITE_remoteDate(2031, 2, 30));
            Assert.Equal(-7, cnc.WRITE_remoteTime(24, 0, 0));
            DateTime time;
            Assert.Equal(0, cnc.READ_remoteTime(out time));
            // The clock keeps running after being set, so the time read back is allowed up to 10 s
            // past the set moment.
            Assert.InRange(time, new DateTime(2031, 2, 3, 4, 5, 6), new DateTime(2031, 2, 3, 4, 5, 16));
        }

        [Fact]
        public void UseTimeIsRefused()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.28");
            string szStatus, szStart, szExpire, szData;
            int nRemain, nResult;
            // The use-time read gives -7, PassSeed is empty and each channel call gives -18.
            Assert.Equal(-7, cnc.READ_useTime(out szStatus, out szStart, out szExpire, out nRemain));
            Assert.Equal("", cnc.PassSeed);
            Assert.Equal(-18, cnc.RequestUTChannel("token", out nResult, out szData));
            Assert.Equal(-18, cnc.Read_UTChannelState("1", out nResult));
            Assert.Equal(-18, cnc.SetCncUseTime("password", out nResult));
        }

        [Fact]
        public void ReadsDevicesBurnsInUnitsAndSetsServoParameters()
        {
            string szDir = NewCncDir("devices");
            // The firmware file is named below as \fw.bin.
            File.WriteAllText(Path.Combine(szDir, "fw.bin"), "firmware");
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.29");
            // One device at station 3, type 2, with one module holding one unit.
            RemoteCnc.Device("127.0.0.29").SynDevices.Add(new SynDevice
            {
                StationID = 3, Type = 2, Info = new TCallenoDev { nModNum = 1 }, Modules = new[] { new TDevModule { szSN = "M1" } },
                Units = new[] { new[] { new TModuleUnit { lpszKey = "U1" } } }
            });
            bool bReady = false, bAlarm = false, bResult = false, bFinished = false;
            int nCount = 0, nStationID = 0, nType = 0, nProgress = 0, nValue = 0, nStatus = -1;
            cnc.READ_IsDeviceInfoReady(ref bReady);
            cnc.READ_GetCountOfSynDevice(ref nCount);
            cnc.READ_GetSynDeviceStationID(0, ref nStationID);
            CallenoRemoteCNC.TCallenoDev info = default(CallenoRemoteCNC.TCallenoDev);
            cnc.READ_GetSynDeviceInfo(3, ref nType, ref info);
            Assert.True(bReady);
            Assert.Equal(new[] { 1, 3, 2, 1 }, new[] { nCount, nStationID, nType, info.nModNum });
            CallenoRemoteCNC.TUnitBurnin[] units = { new CallenoRemoteCNC.TUnitBurnin { nUnitVer = 5, nModuleVer = 6, lpszFullFilename = @"\fw.bin" } };
            // Burn-in before boot mode is opened raises the alarm.
            cnc.WRITE_FileBurnIn(3, units, ref bAlarm);
            Assert.True(bAlarm);
            cnc.CTRL_OpenBootMode(3, ref bAlarm, ref bResult);
            // After boot mode is open the burn-in finishes without alarm. The unit and module then
            // report versions 5 and 6 from the burn-in entry.
            cnc.WRITE_FileBurnIn(3, units, ref bAlarm);
            cnc.READ_BurnInMonitor(3, ref bAlarm, ref bFinished, ref nProgress);
            Assert.True(bResult && bFinished && !bAlarm);
            CallenoRemoteCNC.TDevModule module = default(CallenoRemoteCNC.TDevModule);
            CallenoRemoteCNC.TModuleUnit unit = default(CallenoRemoteCNC.TModuleUnit);
            cnc.READ_GetSynModuleInfo(3, 0, ref module);
            cnc.READ_GetSynUnitInfo(3, 0, 0, ref unit);
            Assert.Equal(new object[] { "M1", 6, "U1", 5 }, new object[] { module.szSN, (int)module.nVer, unit.lpszKey, (int)unit.nVer });
            cnc.CTRL_CloseBootMode(3, ref bAlarm, ref bResult);
            Assert.True(bResult);

            // A serial parameter written as 42 reads back as 42 with status 0.
            cnc.WRITE_PutSerialParamValue(1, 2, 100, 42, ref nStatus);
            cnc.READ_GetSerialParamValue(1, 2, 100, ref nValue, ref nStatus);
            Assert.Equal(new[] { 42, 0 }, new[] { nValue, nStatus });
        }

        [Fact]
        public void SetsAndReadsSampling()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.30");
            bool bEnable = false;
            int nMin = 0, nActive = 0, nMapIndex = 0, nDataType = 0, nChannels = 0;
            // Divider 4 is taken and divider 0 refused with -1. Reading back gives a minimum of 1
            // and the active divider 4.
            Assert.Equal(0, cnc.WRITE_SetSampleDivider(1, 0, 4));
            Assert.Equal(-1, cnc.WRITE_SetSampleDivider(1, 0, 0));
            Assert.Equal(0, cnc.READ_GetSampleTime(1, 0, ref nMin, ref nActive));
            Assert.Equal(0, cnc.WRITE_PutDAQChSetting(1, 0, 2, true, 1, 33, 4));
            // Channel 8 is refused, and the channel count reads 8, so channels run 0 to 7.
            Assert.Equal(-1, cnc.WRITE_PutDAQChSetting(1, 0, 8, true, 1, 33, 4));
            Assert.Equal(0, cnc.READ_GetDAQChSetting(1, 0, 2, ref bEnable, ref nMapIndex, ref nDataType));
            Assert.Equal(0, cnc.CTRL_EnableSampleData(1, 0, true));
            cnc.READ_GetNumDAQChannel(1, 0, ref nChannels);
            Assert.True(bEnable);
            Assert.Equal(new[] { 1, 4, 33, 4, 8 }, new[] { nMin, nActive, nMapIndex, nDataType, nChannels });
        }

        [Fact]
        public void ListensForCncEvents()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.31");
            int nUserID = -1;
            Assert.Equal(0, cnc.CTRL_Listener_Init(64, ref nUserID));
            CallenoRemoteCNC.CEvt evt = new CallenoRemoteCNC.CEvt { nEvtID = 5, nEvtArg = 1 };
            // Registers event 5 with argument 1 and the values 0x01020304 and 7.
            Assert.Equal(0, cnc.CTRL_Listener_Register(nUserID, evt, 0x01020304, 7));
            // Only the registered event 5 adds data; event 6 adds nothing.
            RemoteCnc.Device("127.0.0.31").RaiseEvent(5, 1);
            RemoteCnc.Device("127.0.0.31").RaiseEvent(6, 1);
            byte[] data;
            Assert.Equal(0, cnc.READ_Listener_DumpRawData(nUserID, 100, out data));
            // The dump is the four bytes of 0x01020304 in little-endian order, followed by 7 and
            // 0.
            Assert.Equal(new byte[] { 4, 3, 2, 1, 7, 0 }, data);
            Assert.Equal(0, cnc.CTRL_Listener_Unregister(nUserID, evt, 0x01020304, 7));
            // A second unregister of the same event gives -1, and event 5 then adds nothing.
            Assert.Equal(-1, cnc.CTRL_Listener_Unregister(nUserID, evt, 0x01020304, 7));
            RemoteCnc.Device("127.0.0.31").RaiseEvent(5, 1);
            cnc.READ_Listener_DumpRawData(nUserID, 100, out data);
            Assert.Empty(data);
            Assert.Equal(0, cnc.CTRL_Listener_KeepAlive(nUserID));
            Assert.Equal(0, cnc.CTRL_Listener_Deinit(nUserID));
            // After Deinit the user ID is gone, so KeepAlive gives -1.
            Assert.Equal(-1, cnc.CTRL_Listener_KeepAlive(nUserID));
        }

        [Fact]
        public void WritesAndReadsTheMakerConfiguration()
        {
            CallenoRemoteCNC cnc = RemoteTests.Open("127.0.0.32");
            string szModel, szMachSN, szDate, szDevSN, szPhone;
            // Each of the five maker fields reads back as written.
            Assert.Equal(0, cnc.WRITE_MakerConfigInfo("M-1", "SN-2", "2026/01/02", "D-3", "555"));
            Assert.Equal(0, cnc.READ_MakerConfigInfo(out szModel, out szMachSN, out szDate, out szDevSN, out szPhone));
            Assert.Equal(new[] { "M-1", "SN-2", "2026/01/02", "D-3", "555" }, new[] { szModel, szMachSN, szDate, szDevSN, szPhone });
        }
    }
}
