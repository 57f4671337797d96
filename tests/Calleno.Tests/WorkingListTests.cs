/*
 * Tests the working-list screen and its manager against list files in the test CNC folder.
 * SaveList writes a list through WorkinglistManager, and LoadList reads it back into
 * GlobalVariable.PanelInfoList, which the screen also shows. Panel requests from the machine go
 * through PLC R registers as a handshake the screen's timer answers, and WaitFor pumps the message
 * loop so those timers fire. Other tests cover the work record log, the rebuild of the work
 * folders and remote-action files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Calleno.IPlugins;
using Calleno.MMICommon;
using Calleno.MMICommon.Paths;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using WorkRecord;
using Xunit;

namespace Calleno.Tests
{
    public class WorkingListTests
    {
        public WorkingListTests()
        {
            Environment.SetEnvironmentVariable("CNC_DIR", TestCnc.Dir);
            // Each test starts with the CNC idle, an empty panel list and reset converter state.
            Reset();
        }

        /// <summary>kept out of the constructor: Mono may read GlobalVariable's folders when a method naming it is compiled</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Reset()
        {
            Cnc.State.CncStatus = Cnc.ECncStatus.Idle;
            GlobalVariable.PanelInfoList.Clear();
            ConverterTests.Reset();
        }

        /// <summary>the working list file holds panels P1..Pn of work folder W0, P1 with labels L1..L7</summary>
        private static void SaveList(int nPanels)
        {
            // The labels L1.jpg..L7.jpg are saved as Label_P1.cyc of work folder W0.
            new WorkinglistManager().SaveLabelXml(Enumerable.Range(1, 7).Select(i => "L" + i + ".jpg").ToList(), "Label_P1.cyc", "W0");
            // Each sheet starts at station 1, repeat 1 and state "0", as the later assertions read
            // them back.
            new WorkinglistManager().SavePanelXml(Enumerable.Range(1, nPanels).Select(i => new SheetInfo("P" + i + ".nc", "Label_P" + i + ".cyc", "", "", "", 1, 1, "0", "W0")).ToList());
        }

        private static List<SheetInfo> LoadList()
        {
            // Cleared first so the returned list holds only what the file has. This is the same
            // list object the screen shows.
            GlobalVariable.PanelInfoList.Clear();
            new WorkinglistManager().LoadPanelInfo(GlobalVariable.Params.szWorkinglistFilePath);
            return GlobalVariable.PanelInfoList;
        }

        private static OCBrowser ShowScreen(out Scr_GoToWorkingList scr)
        {
            scr = new Scr_GoToWorkingList();
            scr.Show_Screen();
            // Returns the single browser the screen builds when shown.
            return scr.Controls.OfType<OCBrowser>().Single();
        }

        private static void WaitFor(Func<bool> cond)
        {
            Stopwatch sw = Stopwatch.StartNew();
            bool bDone;
            // Application.DoEvents lets WinForms timers on this thread run between checks. After
            // 15 s the last result of cond is asserted, so a timeout fails the test.
            while (!(bDone = cond()) && sw.ElapsedMilliseconds < 15000) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.True(bDone);
        }

        [Fact]
        public void ScreenPagesEditsMovesAssignsResetsAndClearsTheSavedList()
        {
            // Seven panels at six rows a page make two pages; page two holds only P7, so its
            // second row is empty.
            SaveList(7);
            LoadList();
            Scr_GoToWorkingList scr;
            OCBrowser br = ShowScreen(out scr);
            Assert.Equal("2", br.ComponentProperty["Lab_nTotalPanelPage.Caption"]);
            scr.DoAction("DoPanelListPageDown");
            Assert.Equal(new[] { "P7.nc", "" }, new[] { br.ComponentProperty["Lab_PlateID_1.value"], br.ComponentProperty["Lab_PlateID_2.value"] });
            scr.DoAction("DoPanelListPageUp");
            // With label row 2 focused, showing the label name writes L2.jpg into the picture-name
            // R register.
            br.SetFocusTo("Btn_nLabelRow_2");
            scr.DoAction("DoShowLabelName");
            Assert.Equal("L2.jpg", Cnc.PLC.RRegister.GetString(GlobalVariable.R_LabelPicName));

            // Edits stations of rows 2 and 3, the state of row 4 and the repeat count of row 1,
            // then moves a row. The file read back shows P1 second, carrying station 2, repeat 3
            // and state 1.
            br.EditComponent("Inp_Station_2", "2");
            br.EditComponent("Inp_Station_3", "3");
            br.EditComponent("ListInput_PanelState_4", "4");
            br.EditComponent("Inp_Times_1", "3");
            scr.DoAction("DoRowMoveDown");
            // With the current-panel register at 2 and state 0, assigning makes P1.nc in the CNC
            // work path the main program.
            Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel] = 2;
            Cnc.PLC.RRegister[GlobalVariable.R_PanelState] = 0;
            scr.DoAction("DoAssignMainProgramOfPanel");
            Assert.Equal(GlobalVariable.CNCWorkPath + @"\P1.nc", Cnc.GetMainProgram(1));
            Assert.Equal(new[] { "P2.nc:1:1:0", "P1.nc:2:3:1", "P3.nc:1:1:0", "P4.nc:1:0:4" },
                         LoadList().Take(4).Select(s => s.PlateID + ":" + s.Station + ":" + s.nPanelRepeatTimes + ":" + s.PanelState));

            using (new Boxes())
            {
                // Reset sets every panel back to state 0 and repeat 1 in the file.
                scr.DoAction("DoResetAllPanel");
            }
            Assert.All(LoadList(), s => Assert.Equal("0:1", s.PanelState + ":" + s.nPanelRepeatTimes));
            using (new Boxes())
            {
                // Clearing empties the list file and sets the total shown on the screen to 0.
                scr.DoAction("DoClearItems");
            }
            Assert.Empty(LoadList());
            Assert.Equal("0", br.ComponentProperty["Lab_TotalPanel.Caption"]);
        }

        [Fact]
        public void PagesCountNoEmptyPageOnExactMultiples()
        {
            SaveList(6);
            LoadList();
            WorkinglistManager manager = new WorkinglistManager();
            // With six panels, CalculateTotalPageNumber(6) gives 1 and (5) gives 2: 6/6 fills one
            // page exactly, 6/5 needs a second. Labels work the same way, 5 labels at 5 a page
            // give 1 and 6 give 2.
            Assert.Equal(new[] { 1, 2, 1, 2 }, new[] { manager.CalculateTotalPageNumber(6), manager.CalculateTotalPageNumber(5),
                manager.CalculcateTotalLabelNumber(new List<string>(new string[5]), 5), manager.CalculcateTotalLabelNumber(new List<string>(new string[6]), 5) });
        }

        [Fact]
        public void ScanAddsTheSheetOfTheNewestWorkFolderAndAMissAddsNothing()
        {
            // Two work folders each hold SCAN7.nc, with the folder name as the file's content.
            GlobalVariable.DefaultExtensionName = ".nc";
            Directory.CreateDirectory(GlobalVariable.CNCWorkPath);
            foreach (string szIdx in new[] { "ScanOld", "ScanNew" })
            {
                Directory.CreateDirectory(Path.Combine(CncDir.NC, szIdx, "NC"));
                File.WriteAllText(Path.Combine(CncDir.NC, szIdx, "NC", "SCAN7.nc"), szIdx);
            }
            // ScanOld's write time is put far in the past so ScanNew is the newest folder.
            Directory.SetLastWriteTime(Path.Combine(CncDir.NC, "ScanOld"), new DateTime(2000, 1, 1));
            Scr_GoToWorkingList scr;
            OCBrowser br = ShowScreen(out scr);
            using (new Boxes())
            {
                // Scanning SCAN7 adds the sheet from ScanNew and copies that folder's file into
                // the CNC work path, as its "ScanNew" content shows.
                br.EditComponent("Inp_ScanInput", "SCAN7");
                Assert.Equal("SCAN7.nc:ScanNew", string.Join(",", LoadList().Select(s => s.PlateID + ":" + s.WorkIndex)));
                Assert.Equal("ScanNew", File.ReadAllText(GlobalVariable.CNCWorkPath + @"\SCAN7.nc"));
                // A name found in no folder leaves the list at its one entry.
                br.EditComponent("Inp_ScanInput", "NOSUCH");
                Assert.Single(LoadList());
            }
        }

        [Fact]
        public void MacroRequestsAreServedAndAcknowledged()
        {
            SaveList(2);
            List<SheetInfo> list = LoadList();
            Scr_GoToWorkingList scr;
            ShowScreen(out scr);
            // Changed only in memory; the screen serves requests from this shared list.
            list[1].Station = 2;
            Cnc.PLC.RRegister[GlobalVariable.R_CurrentProcessPanel] = 2;
            // Request 1 for panel 2 loads its state 0, station 2 and repeat 1 into the registers.
            // The screen then sets the handshake back to 0.
            Cnc.PLC.RRegister[GlobalVariable.R_MacroHandShake] = 1;
            WaitFor(() => Cnc.PLC.RRegister[GlobalVariable.R_MacroHandShake] == 0);
            Assert.Equal(new[] { 0, 2, 1 }, new[] { GlobalVariable.R_PanelState, GlobalVariable.R_PanelStation, GlobalVariable.R_PanelRepeatTimes }.Select(r => Cnc.PLC.RRegister[r]));

            // Request 2 writes state 3 and repeat 5 from the registers back into the saved file.
            // It also sets a label print path ending in W0, AutoLabel and one more character.
            Cnc.PLC.RRegister[GlobalVariable.R_PanelState] = 3;
            Cnc.PLC.RRegister[GlobalVariable.R_PanelRepeatTimes] = 5;
            Cnc.PLC.RRegister[GlobalVariable.R_MacroHandShake] = 2;
            WaitFor(() => Cnc.PLC.RRegister[GlobalVariable.R_MacroHandShake] == 0);
            SheetInfo saved = LoadList()[1];
            Assert.Equal("3:5", saved.PanelState + ":" + saved.nPanelRepeatTimes);
            Assert.Matches(@"W0.AutoLabel.$", Cnc.PLC.RRegister.GetString(GlobalVariable.R_LabelPrintPath));

            // Request 3 puts the full work path of panel 2's P2.nc into the simulation register.
            Cnc.PLC.RRegister[GlobalVariable.R_MacroHandShake] = 3;
            WaitFor(() => Cnc.PLC.RRegister[GlobalVariable.R_MacroHandShake] == 0);
            Assert.Equal(GlobalVariable.CNCWorkPath + @"\P2.nc", Cnc.PLC.RRegister.GetString(GlobalVariable.R_OCSimuRegister));
        }

        [Fact]
        public void WorkRecordIsWrittenByItsStartedTimerWithHeaderAndRotatesPast5MB()
        {
            // The log folder is found from the current directory, so the test changes it and
            // restores it in finally.
            string szCwd = Environment.CurrentDirectory;
            // a tick that fails (no GNC folder beside this one) does not stop the later ones
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(TestCnc.Dir, "Elsewhere", "Bin")).FullName;
            try
            {
                string szLog1 = Path.Combine(CncDir.GNC, "WorkLog1.dat");
                // The timer is a private static field, reached by reflection so the test can call
                // its tick handler itself.
                Timer tmr = (Timer)typeof(WoodWorkRecord).GetField("m_timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // From a Bin folder with no GNC beside it, the tick throws an IOException.
                Assert.ThrowsAny<IOException>(() => WoodWorkRecord.m_timer_Tick(tmr, EventArgs.Empty));
                Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(TestCnc.Dir, "DiskA", "OpenCnc", "Bin")).FullName;
                // A state change starts the timer.
                WoodWorkRecord.WorkFileStateChange("", "REC1.nc", WoodWorkRecord.RecordState.Cutting);
                Assert.True(tmr.Enabled);
                // The first record goes to WorkLog1.dat, which starts with the ASCII text
                // DataRecord and ends with the file name.
                WoodWorkRecord.m_timer_Tick(tmr, EventArgs.Empty);
                byte[] log = File.ReadAllBytes(szLog1);
                Assert.Equal("DataRecord", System.Text.Encoding.ASCII.GetString(log, 0, 10));
                Assert.EndsWith("REC1.nc", System.Text.Encoding.ASCII.GetString(log));

                // One byte over 5 MiB (5 × 1024 × 1024 = 5242880).
                using (FileStream fs = File.OpenWrite(szLog1)) { fs.SetLength(5242881); }
                WoodWorkRecord.WorkFileStateChange("", "REC2.nc", WoodWorkRecord.RecordState.DoneProcessed);
                // The next tick moves the whole oversized file to WorkLog2.dat and starts a new
                // WorkLog1.dat holding only the new record, 50 bytes.
                WoodWorkRecord.m_timer_Tick(tmr, EventArgs.Empty);
                Assert.Equal(5242881, new FileInfo(Path.Combine(CncDir.GNC, "WorkLog2.dat")).Length);
                Assert.Equal(13 + 18 + 12 + 7, new FileInfo(szLog1).Length);
            }
            finally
            {
                Environment.CurrentDirectory = szCwd;
            }
        }

        [Fact]
        public void RebuildingTheWorkFoldersKeepsTheListAndTheCycleFoldersOfGnc()
        {
            SaveList(1);
            Directory.CreateDirectory(GlobalVariable.CNCWorkPath);
            // Fills the CNC work path with 500 programs before the rebuild.
            for (int i = 0; i < 500; i++)
            {
                File.WriteAllText(Path.Combine(GlobalVariable.CNCWorkPath, "O" + i + ".nc"), "");
            }
            Directory.CreateDirectory(Path.Combine(CncDir.GNC, "CYCLE2"));
            File.WriteAllText(Path.Combine(CncDir.GNC, "CYCLE2", "keep.cyc"), "C");
            File.WriteAllText(Path.Combine(CncDir.GNC, "junk.txt"), "");
            // Constructing the converter rebuilds the work folders. CYCLE2 and its file survive,
            // as does the list file, but the loose junk.txt in GNC is removed.
            new Scr_WorkinglistConverter();
            Assert.Equal("C", File.ReadAllText(Path.Combine(CncDir.GNC, "CYCLE2", "keep.cyc")));
            Assert.True(File.Exists(GlobalVariable.Params.szWorkinglistFilePath));
            Assert.False(File.Exists(Path.Combine(CncDir.GNC, "junk.txt")));
        }

        /// <summary>the converter, constructed behind its licence check, loads the list and starts the remote-action timer on this thread</summary>
        private static void StartRemoteActions(out OCBrowser br)
        {
            // The dealer's timer is switched off before the converter is built and starts it
            // again.
            GlobalVariable.RemoteActionDealer.m_CheckRemoteActionTimer.Enabled = false;
            new Scr_WorkinglistConverter();
            Scr_GoToWorkingList scr;
            br = ShowScreen(out scr);
        }

        private static void DropRemoteAction(string szContent, int nResult)
        {
            // The flag is set before the file is written. WaitFor then ends only when the dealer
            // has written the expected result into it.
            Cnc.PLC.RRegister[GlobalVariable.R_CheckRemoteActionFlag] = 9;
            File.WriteAllText(GlobalVariable.SZRemoteActionDataPath, szContent);
            WaitFor(() => Cnc.PLC.RRegister[GlobalVariable.R_CheckRemoteActionFlag] == nResult);
        }

        [Fact]
        public void RemoteActionMakesTheNamedFolderTheWorkingList()
        {
            // A work folder Remote1 whose NC subfolder holds two programs.
            Directory.CreateDirectory(Path.Combine(CncDir.NC, "Remote1", "NC"));
            File.WriteAllText(Path.Combine(CncDir.NC, "Remote1", "NC", "RA1.nc"), "");
            File.WriteAllText(Path.Combine(CncDir.NC, "Remote1", "NC", "RA2.nc"), "");
            OCBrowser br;
            StartRemoteActions(out br);
            // Result 0 means the folder was taken. The data file is removed once it has been
            // handled.
            DropRemoteAction("<RemoteActionData><AssignWorkinglistFolder>Remote1</AssignWorkinglistFolder></RemoteActionData>", 0);
            WaitFor(() => !File.Exists(GlobalVariable.SZRemoteActionDataPath));
            List<SheetInfo> list = LoadList();
            Assert.Equal(new[] { "RA1.nc", "RA2.nc" }, list.Select(s => s.PlateID).OrderBy(s => s));
            // Each sheet's program exists both in its work folder's NC subfolder and in NcTemp.
            Assert.True(list.All(s => File.Exists(Path.Combine(CncDir.NC, s.WorkIndex, "NC", s.PlateID)) && File.Exists(Path.Combine(CncDir.NC, "NcTemp", s.PlateID))));
            Assert.Equal("2", br.ComponentProperty["Lab_TotalPanel.Caption"]);
        }

        [Fact]
        public void RemoteActionReportsAMissingFolderAndABadFile()
        {
            OCBrowser br;
            StartRemoteActions(out br);
            // A folder name that does not exist under the NC folder gives WorkingFolderNotFound.
            DropRemoteAction("<RemoteActionData><AssignWorkinglistFolder>NoSuchFolder</AssignWorkinglistFolder></RemoteActionData>", (int)ERemoteActionCodition.WorkingFolderNotFound);
            WaitFor(() => !File.Exists(GlobalVariable.SZRemoteActionDataPath));
            // a bad file is reported and taken away, so the ticks do not wait on it again
            DropRemoteAction("<RemoteActionData/>", (int)ERemoteActionCodition.RemoteDataFileFormatError);
            WaitFor(() => !File.Exists(GlobalVariable.SZRemoteActionDataPath));
        }
    }
}
