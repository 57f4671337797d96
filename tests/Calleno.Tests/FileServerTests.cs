/*
 * Tests the file-server (M2M) settings and transfer. Each test writes FileServerConfig.xml into
 * the shared test CNC folder and constructs Scr_FileServerSetting, which loads that file into the
 * server list in GlobalVariable. Imports through Converter then read that in-memory list even
 * after the file is deleted. The transfer test starts a real FTP server on a free loopback port
 * and checks which files arrive under its root. The screen tests drive OCBrowser inputs and save
 * actions, then read the results back from the globals and from fresh parameter objects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Calleno.IPlugins;
using Calleno.OpenCNC.Forms;
using Xunit;

namespace Calleno.Tests
{
    public class FileServerTests
    {
        /// <summary>
        /// Lives inside the per-run CNC folder. Each test that writes it deletes it again, so a
        /// later test never loads servers it did not configure.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(TestCnc.Dir, "DiskA", "SysData", "Common", "FileServerConfig.xml");

        public FileServerTests()
        {
            // CNC_DIR has to be set before any plug-in code reads the CNC folders. The converter's
            // shared state is then reset so files from an earlier test do not show up here.
            Environment.SetEnvironmentVariable("CNC_DIR", TestCnc.Dir);
            ConverterTests.Reset();
        }

        /// <summary>FileServerConfig.xml with M2M on and these servers (name, address, folder), each taking .nc files to \DiskA\OpenCnc\Ncfiles</summary>
        private static void WriteConfig(params string[][] servers)
        {
            // The temp CNC folder starts empty, so SysData\Common has to be created before the
            // file can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // In each server array, index 0 is the name, 1 the address and 2 the folder. These
            // values are pasted into attribute text without escaping, so they must be plain XML
            // attribute text. The FileNameRule .nc means only .nc files in that folder go to the
            // server.
            File.WriteAllText(ConfigPath, "<FileServerConfig><M2MTransfer Enable=\"true\"/>" + string.Concat(servers.Select(s =>
                "<FileServer Name=\"" + s[0] + "\"><MachineIP Value=\"" + s[1] + "\"/><FolderName Value=\"" + s[2] + "\"/>" +
                "<FileNameRule Value=\".nc\"/><DstPath Value=\"\\DiskA\\OpenCnc\\Ncfiles\"/></FileServer>")) + "</FileServerConfig>");
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick an unused port. The listener is stopped at once so the FTP
            // server (or nothing, in the refusal test) can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        private static OCBrowser Browser(Control screen)
        {
            // Single throws unless the screen holds exactly one OCBrowser.
            return screen.Controls.OfType<OCBrowser>().Single();
        }

        /// <summary>chooses a value in a list input as the user does</summary>
        private static void Choose(OCBrowser browser, string szName, int nIndex)
        {
            // Focus moves to the input before its index changes, in the order a user's choice
            // produces.
            browser.SetFocusTo(szName);
            ((ComboBox)browser.Controls[szName]).SelectedIndex = nIndex;
        }

        /// <summary>
        /// The USB image has two selected folders. A/M2/P.nc and B/M2/Q.nc match the M2 server's
        /// folder and the .nc rule. B/M2/Q.txt fails the rule, and B/L.nc lies outside M2, so only
        /// L.nc stays in the local working list.
        /// </summary>
        [Fact]
        public void ImportWithM2MSendsEachFolderToItsServerAndRemoveDeletesThem()
        {
            // A GUID-named root keeps each run's uploads apart.
            string szFtp = Directory.CreateDirectory(Path.Combine(TestCnc.Dir, "Ftp" + Guid.NewGuid().ToString("N"))).FullName;
            string szUsb = ConverterTests.Usb("A/M2/P.nc", "B/M2/Q.nc", "B/M2/Q.txt", "B/L.nc");
            int nPort = FreePort();
            // The folder "M2" here matches the M2 subfolders on the USB image.
            WriteConfig(new[] { "M2", "127.0.0.1:" + nPort, "M2" });
            // Constructing the screen is what loads this config into the server list used by the
            // import.
            new Scr_FileServerSetting();
            // pyftpdlib is started with -w so uploads are allowed, rooted at szFtp. Its stderr is
            // redirected and drained by the next two lines so the server's log output cannot fill
            // the pipe and stall it.
            Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + nPort + " -w -d " + szFtp) { UseShellExecute = false, RedirectStandardError = true });
            ftp.ErrorDataReceived += delegate { };
            ftp.BeginErrorReadLine();
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 50 ms for up to 10 s until the server accepts a connection. If it
                // never does, the loop just ends and the assertions below fail.
                while (sw.ElapsedMilliseconds < 10000 && !TryConnect(nPort)) { System.Threading.Thread.Sleep(50); }
                // The config's DstPath \DiskA\OpenCnc\Ncfiles ends up as this folder under the FTP
                // root.
                string szServerNc = Path.Combine(szFtp, "DiskA", "OpenCnc", "Ncfiles");
                using (Converter conv = new Converter())
                {
                    conv.OpenExternal(szUsb);
                    conv.Select("A", "B");
                    conv.Do("DoImportFilesAndGenerateXml");
                    // Only P.nc and Q.nc arrive. Q.txt is missing because of the .nc FileNameRule.
                    Assert.Equal(new[] { "P.nc", "Q.nc" }, Directory.GetFiles(szServerNc).Select(Path.GetFileName).OrderBy(s => s));
                    // "L.nc@1" is the one plate left in the local list; the M2 files are not in
                    // it.
                    Assert.Equal(new[] { "L.nc@1" }, ConverterTests.Plates());

                    // Removing the other servers' files empties the server's destination folder
                    // again.
                    conv.Do("DoRemoveOtherServerFiles");
                    Assert.Empty(Directory.GetFiles(szServerNc));
                }
            }
            finally
            {
                // The server is killed and waited for before the config is removed, so no process
                // keeps the port or root busy for the next test.
                ftp.Kill();
                ftp.WaitForExit();
                File.Delete(ConfigPath);
            }
        }

        private static bool TryConnect(int nPort)
        {
            // The client connection is closed at once; only whether it was accepted matters.
            try { using (new TcpClient("127.0.0.1", nPort)) { return true; } }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// The port comes from FreePort but nothing listens on it, so the connection is refused.
        /// </summary>
        [Fact]
        public void AServerThatRefusesTheConnectionStopsTheImport()
        {
            string szUsb = ConverterTests.Usb("Job/M2/P.nc", "Job/L.nc");
            WriteConfig(new[] { "Down", "127.0.0.1:" + FreePort(), "M2" });
            new Scr_FileServerSetting();
            // The config is deleted straight after the screen has loaded it; the import still uses
            // the in-memory server list.
            File.Delete(ConfigPath);
            using (Converter conv = new Converter())
            {
                conv.OpenExternal(szUsb);
                conv.Select("Job");
                // The message is matched on the configured server name "Down".
                Assert.Contains(conv.Do("DoImportFiles"), m => m.Contains("Down connect failed"));
                // The Job folder is not copied into the NC folder when a server fails.
                Assert.False(Directory.Exists(Path.Combine(ConverterTests.NC, "Job")));
                // nor is a working list built over the files that were not copied
                conv.Select("Job");
                // Generating the list is refused as well, and L.nc, though it needs no server, is
                // not added as a plate.
                Assert.DoesNotContain(conv.Do("DoImportFilesAndGenerateXml"), m => m.Contains("Success"));
                Assert.DoesNotContain("L.nc@1", ConverterTests.Plates());
            }
        }

        [Fact]
        public void FileServerScreenShowsTheConfiguredRowsAndSavesThem()
        {
            // Two servers are configured, so of the screen's five rows only the first two start
            // visible.
            WriteConfig(new[] { "One", "10.0.0.1", "F1" }, new[] { "Two", "10.0.0.2", "F2" });
            try
            {
                Scr_FileServerSetting screen = new Scr_FileServerSetting();
                screen.Show_Screen();
                OCBrowser browser = Browser(screen);
                Assert.Equal(new[] { "true", "true", "false", "false", "false" }, Enumerable.Range(1, 5).Select(i => browser.ComponentProperty["Inp_ServerIP_" + i + ".Visible"]));
                Assert.Equal("10.0.0.2", browser.ComponentProperty["Inp_ServerIP_2.Value"]);
                // Index 2 of the amount list shows three rows, one more than the index.
                Choose(browser, "ListInput_TotalServerAmount", 2);
                Assert.Equal("true", browser.ComponentProperty["Inp_ServerIP_3.Visible"]);
                browser.ComponentProperty["Inp_ServerName_3.Value"] = "Three";
                // Index 0 of the state list switches M2M transfer off, as the assertion after the
                // save shows.
                Choose(browser, "ListInput_FileServerState", 0);
                using (new Boxes()) { screen.DoAction("DoSaveFileServerSettingInfo"); }

                // the saved servers and switch are the ones in use, and the screen shows them
                Assert.Equal(new[] { "One", "Two", "Three" }, GlobalVariable.FileServerList.Select(s => s.ServerName));
                Assert.False(GlobalVariable.bEnableM2MTransferFile);
                // Clearing the list and building a new screen reloads from the saved file. Seeing
                // three names again shows the save wrote to disk, not just to memory.
                GlobalVariable.FileServerList.Clear();
                new Scr_FileServerSetting();
                Assert.Equal(new[] { "One", "Two", "Three" }, GlobalVariable.FileServerList.Select(s => s.ServerName));
            }
            finally
            {
                File.Delete(ConfigPath);
                // Restores the M2M switch so later tests do not start with the value this test
                // saved.
                GlobalVariable.bEnableM2MTransferFile = false;
            }
        }

        [Fact]
        public void ParameterScreenEditsRewriteTheParameterFile()
        {
            Scr_WorkinglistParamSetting screen = new Scr_WorkinglistParamSetting();
            screen.Show_Screen();
            OCBrowser browser = Browser(screen);
            // The row number currently in the parameter file, so the finally block can put it
            // back.
            int nPanelRowNum = new WorkinglistParameters().nPanelRowNum;
            try
            {
                // Index 1 turns the double-station sort on, and index 1 of PrefixOrSuffix gives
                // WithPrefixName. Both show up in the global and in a fresh WorkinglistParameters
                // read from the file.
                Choose(browser, "ListInput_OpenDoubleStationSort", 1);
                Choose(browser, "ListInput_PrefixOrSuffix", 1);
                Assert.True(GlobalVariable.Params.bEnableDoubleWorkStationSort);
                WorkinglistParameters read = new WorkinglistParameters();
                Assert.True(read.bEnableDoubleWorkStationSort);
                Assert.Equal(EDoubleWorkStationFileName.WithPrefixName, read.ENCfileNameWay);
                // a row number cleared or not a number keeps the one saved
                browser.EditComponent("Input_PanelListRowNum", "12");
                browser.EditComponent("Input_PanelListRowNum", "");
                browser.EditComponent("Input_PanelListRowNum", "x");
                Assert.Equal(12, new WorkinglistParameters().nPanelRowNum);
            }
            finally
            {
                // Restores the saved row number and resets the two lists to indexes 0 and 2, so
                // later tests read the same parameter file.
                browser.EditComponent("Input_PanelListRowNum", nPanelRowNum.ToString());
                Choose(browser, "ListInput_OpenDoubleStationSort", 0);
                Choose(browser, "ListInput_PrefixOrSuffix", 2);
            }
        }
    }
}
