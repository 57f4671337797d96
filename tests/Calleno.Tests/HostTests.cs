/*
 * Provides the one temp folder every test in this assembly uses as the CNC's disks, and checks how
 * the plug-in host loads the entries and how the working-list screen sizes its rows. Test
 * parallelization is switched off for the assembly because all tests share CNC_DIR and the static
 * GlobalVariable state.
 */
using System;
using System.IO;
using System.Linq;
using Calleno.IPlugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calleno.Tests
{
    /// <summary>the CNC's disks of the tests: one fresh folder, named in CNC_DIR before the plug-ins first read it</summary>
    public static class TestCnc
    {
        /// <summary>
        /// Static and readonly, so the folder is created once, when TestCnc is first touched, and
        /// shared by every test class. The GUID keeps runs apart.
        /// </summary>
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Calleno.Tests." + Guid.NewGuid().ToString("N"))).FullName;
    }

    public class HostTests
    {
        public HostTests()
        {
            // Set before the plug-ins read CNC_DIR, so they use TestCnc.Dir.
            Environment.SetEnvironmentVariable("CNC_DIR", TestCnc.Dir);
        }

        [Fact]
        public void HostGetsEachEntrysScreenAndNoneFromTheGatedConverter()
        {
            // LoadPlugins is given the path of the assembly holding the screen entries.
            var plugins = PluginHost.Program.LoadPlugins(typeof(ScrEntry_GoToWorkingList).Assembly.Location);
            // Compared in order, so the order LoadPlugins returns matters. The converter entry
            // yields no screen, shown as nothing after its colon.
            Assert.Equal(new[] { "ScrEntry_FileServerSetting:Scr_FileServerSetting", "ScrEntry_GoToWorkingList:Scr_GoToWorkingList",
                                 "ScrEntry_WorkinglistConverter:", "ScrEntry_WorkinglistParamSetting:Scr_WorkinglistParamSetting" },
                         plugins.Select(p => p.GetType().Name + ":" + (p.PluginScreen == null ? "" : p.PluginScreen.GetType().Name)));
        }

        [Fact]
        public void WorkingListCountsTheRowsOfTheShippedPage()
        {
            // Both counts are zeroed first, so the values checked below can only come from the
            // screen's constructor counting the page: 6 panel rows and 5 label rows.
            GlobalVariable.Params.nPanelRowNum = 0;
            GlobalVariable.Params.nLabelRowNum = 0;
            new Scr_GoToWorkingList();
            Assert.Equal(6, GlobalVariable.Params.nPanelRowNum);
            Assert.Equal(5, GlobalVariable.Params.nLabelRowNum);
        }
    }
}
