/*
 * tests for the server's start-up, driving it three ways: Main run in-process on an STA thread,
 * the built OCAPIServer binary run as child processes with NO_UI, and Frm_Main, ServerLog and
 * TCPServer used directly. Each test checks log text or files, or which ports listen as read from
 * /proc/net/tcp. Parallel runs are off because the tests share fixed ports, the process's current
 * directory and static state such as Cnc.PLC.SBit. xUnit makes a new instance per test, so the
 * constructor gives each test a fresh log folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCAPIServer.Tests
{
    public class StartTests
    {
        /// <summary>
        /// the OCAPIServer binary is looked for next to the assembly that holds ServerLog
        /// </summary>
        private static readonly string m_szBinDir = Path.GetDirectoryName(typeof(ServerLog).Assembly.Location);

        public StartTests()
        {
            // each test logs into a folder of its own, the log made on this thread as MainEntry makes it
            Environment.CurrentDirectory = NewFolder();
            ServerLog.API.LogFileInit();
        }

        internal static string NewFolder()
        {
            // the N format gives 32 hex digits without dashes, so each folder name is new
            string szDir = Path.Combine(Path.GetTempPath(), "ocapi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(szDir);
            return szDir;
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            // 200 tries with 50 ms sleeps wait about 10 s before giving false; the condition is
            // checked before the first sleep, so one that is already true returns at once
            for (int i = 0; i < 200; i++)
            {
                if (condition()) { return true; }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>a socket in LISTEN state (0A) on the port, as Linux lists it; Mono's own list counts TIME_WAIT too</summary>
        internal static bool Listens(int nPort)
        {
            // the port is written as four uppercase hex digits, e.g. 6666 gives ":1A0A"; only the
            // IPv4 list is read
            return File.ReadAllText("/proc/net/tcp").Contains(string.Format(":{0:X4} 00000000:0000 0A", nPort));
        }

        private static Process Start(string szDir, string szArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(m_szBinDir, "OCAPIServer"), szArgs);
            info.WorkingDirectory = szDir;
            // without the shell, WorkingDirectory becomes the child's current directory, so its
            // log files land in szDir
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        [Fact]
        public void MainShowsTheStartLinesListensAndTheExitButtonEndsIt()
        {
            // both MainEntry and Main are non-public, so they are reached by reflection
            Type entry = typeof(ServerLog).Assembly.GetType("OCAPIServer.MainEntry");
            MethodInfo main = entry.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // the window is made on Main's thread, as in the program
            ManualResetEvent windowMade = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                // windowMade is set only after the static constructor has run, and the test thread
                // then reads m_FrmMain from it
                RuntimeHelpers.RunClassConstructor(entry.TypeHandle);
                windowMade.Set();
                main.Invoke(null, new object[] { new string[0] });
            });
            // WinForms needs its UI thread in single-threaded apartment state
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            windowMade.WaitOne();
            Form form = (Form)entry.GetField("m_FrmMain", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            Control log = form.Controls["m_LogTextBox"];
            // the text is read through form.Invoke so the control is only touched on the thread
            // that made it
            Func<string> logText = () => (string)form.Invoke(new Func<string>(() => log.Text));
            Button exit = (Button)form.Controls["m_BtnExit"];
            try
            {
                // only the last start line is waited for; the lines after it are checked without
                // waiting
                Assert.True(WaitFor(() => logText().Contains("Start broadcast listen task to port 8000") && Cnc.PLC.SBit[98] == 1));
                foreach (string szLine in new[] { "Northwind", "OpenCNC stand-in Version", "Server start", "port 6666", "port 6668", "port 6670", "port 6672" })
                {
                    Assert.Contains(szLine, logText());
                }
                Assert.True(WaitFor(() => new[] { 6666, 6668, 6670, 6672 }.All(Listens)));
                // 5566 stays closed here, unlike in the test that enables the ApiHttp option
                Assert.False(Listens(5566));
            }
            finally
            {
                // clicking exit in finally lets Main return even when an assert fails, so ui.Join
                // below does not hang
                form.Invoke(new Action(exit.PerformClick));
            }
            Assert.True(ui.Join(20000));
            Assert.Equal(0, Cnc.PLC.SBit[98]);
            Assert.True(WaitFor(() => !Listens(6666)));
        }

        [Fact]
        public void NoUiListensASecondStartExitsAndTheLogIsKeptAtTheNextStart()
        {
            string szDir = NewFolder();
            // the seeded files should shift one place at the next start: ServLOG.txt to
            // ServLOG_1.txt and ServLOG_1.txt to ServLOG_2.txt
            File.WriteAllText(Path.Combine(szDir, "ServLOG.txt"), "older\r\n");
            File.WriteAllText(Path.Combine(szDir, "ServLOG_1.txt"), "oldest\r\n");
            // a port left over from the previous test must close first, or the first instance
            // could not take it
            Assert.True(WaitFor(() => !Listens(6670)));
            Process first = Start(szDir, "NO_UI");
            try
            {
                Assert.True(WaitFor(() => Listens(6670)));
                string szSecondDir = NewFolder();
                // the second instance runs in its own folder, so a log file there would show it
                // got past the start
                Process second = Start(szSecondDir, "NO_UI");
                Assert.True(second.WaitForExit(10000));
                Assert.False(File.Exists(Path.Combine(szSecondDir, "ServLOG.txt")));
                Assert.True(Listens(6670));
            }
            finally
            {
                first.Kill();
                // waiting for the exit before the log file is read
                first.WaitForExit();
            }
            Assert.Contains("Start listening to port 6670", File.ReadAllText(Path.Combine(szDir, "ServLOG.txt")));
            Assert.Equal("older\r\n", File.ReadAllText(Path.Combine(szDir, "ServLOG_1.txt")));
            Assert.Equal("oldest\r\n", File.ReadAllText(Path.Combine(szDir, "ServLOG_2.txt")));
        }

        [Fact]
        public void HideTimerHidesTheWindowAndUnhooksTheLog()
        {
            Frm_Main form = new Frm_Main();
            form.Show();
            // Application.DoEvents in the wait pumps messages so the hide timer can fire on this
            // thread
            form.TriggerHideTimer();
            Assert.True(WaitFor(() => { Application.DoEvents(); return !form.Visible; }));
            ServerLog.API.LogMsg("after hide");
            Assert.DoesNotContain("after hide", form.Controls["m_LogTextBox"].Text);
            form.Dispose();
        }

        [Fact]
        public void LogRotatesAfterMaxLines()
        {
            // 1500 lines fill ServLOG.txt without rotating; the 1501st moves all 1500 to
            // ServLOG_1.txt and starts a new file holding just "next"
            for (int i = 0; i < 1500; i++) { ServerLog.API.LogMsg("line " + i); }
            Assert.False(File.Exists("ServLOG_1.txt"));
            ServerLog.API.LogMsg("next");
            Assert.Equal(1500, File.ReadAllLines("ServLOG_1.txt").Length);
            Assert.Equal(new[] { "next" }, File.ReadAllLines("ServLOG.txt"));
        }

        [Fact]
        public void ApiPortsOpenOnlyWithTheApiHttpOption()
        {
            // the option is switched off again before Start, yet ports 5566 to 5572 must listen,
            // so the test expects the option to be read when TCPServer is constructed
            Cnc.OptionProtect.SetFunctionEnabled((int)EOptionItemName.ApiHttp, true);
            TCPServer server = new TCPServer();
            Cnc.OptionProtect.SetFunctionEnabled((int)EOptionItemName.ApiHttp, false);
            server.Start();
            try
            {
                Assert.True(WaitFor(() => new[] { 5566, 5568, 5570, 5572, 6666, 6668, 6670, 6672 }.All(Listens)));
            }
            finally
            {
                server.Stop();
            }
            // Stop must also close the API ports
            Assert.True(WaitFor(() => !Listens(5566)));
        }
    }
}
