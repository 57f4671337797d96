/*
 * Drives the working-list converter screen in-process: Converter shows it in a
 * PluginHost.Frm_Host, waits for its file list control, and runs named actions the way their
 * buttons do. Boxes answers the message and input boxes those actions open and records their text.
 * A test seeds a folder under USBDisk, opens it in the file list, selects entries and imports
 * them. It then checks GlobalVariable.PanelInfoList as "PlateID@Station" strings, the copies under
 * DiskA/OpenCnc/Ncfiles, or the saved XML. GlobalVariable is static state shared by all tests, so
 * the constructor resets part of it and tests that change other parameters restore them in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Calleno.IPlugins;
using Calleno.MMICommon;
using Xunit;

namespace Calleno.Tests
{
    /// <summary>answers each message and input box the code opens with OK (an input box with a text), keeping their messages</summary>
    public sealed class Boxes : IDisposable
    {
        /// <summary>
        /// Holds the first label's text of each box, in the order the boxes were answered.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// This is the Windows Forms timer, so it ticks only on the UI thread while that thread
        /// pumps messages, for example inside a modal box's own message loop; it polls every 20 ms.
        /// </summary>
        private readonly Timer m_Timer = new Timer() { Interval = 20 };

        public Boxes(string szInput = "")
        {
            m_Timer.Tick += delegate
            {
                // Boxes that already have a result are skipped, so a box that has been answered
                // but not yet closed is not recorded twice; ToList takes a snapshot because
                // answering a box can close it and change OpenForms.
                foreach (Frm_MMIMessageBox box in Application.OpenForms.OfType<Frm_MMIMessageBox>().Where(b => b.DialogResult == DialogResult.None).ToList())
                {
                    // The first Label is taken as the message; a box without a label would throw
                    // here.
                    Messages.Add(box.Controls.OfType<Label>().First().Text);
                    // The text box is filled before OK is set, so an input box returns szInput.
                    foreach (TextBox txt in box.Controls.OfType<TextBox>()) { txt.Text = szInput; }
                    box.DialogResult = DialogResult.OK;
                }
            };
            m_Timer.Start();
        }

        /// <summary>
        /// Once disposed, boxes are no longer answered.
        /// </summary>
        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }

    /// <summary>the converter, built behind its licence check and shown in the host, with the file list the host hands it</summary>
    public sealed class Converter : IDisposable
    {
        public readonly Scr_WorkinglistConverter Screen = new Scr_WorkinglistConverter();
        /// <summary>
        /// Assigned in the constructor's wait loop, not at construction of the field.
        /// </summary>
        public readonly Scr_CallenoFileSystem FileList;
        private readonly PluginHost.Frm_Host m_Host;

        public Converter()
        {
            // The converter screen is the only screen handed to the host.
            m_Host = new PluginHost.Frm_Host(new ScreenBase[] { Screen });
            m_Host.Show();
            Stopwatch sw = Stopwatch.StartNew();
            // Messages are pumped with DoEvents for up to 10 s so the host can build the screen's
            // child controls; if the file list never appears, FileList stays null and
            // Assert.NotNull fails the test.
            while ((FileList = Screen.Controls.OfType<Scr_CallenoFileSystem>().FirstOrDefault()) == null && sw.ElapsedMilliseconds < 10000) { Application.DoEvents(); }
            Assert.NotNull(FileList);
        }

        /// <summary>changes to the external device, then into a folder of it</summary>
        public void OpenExternal(string szDir)
        {
            // The action name is passed exactly as written, since it is the key that DoAction
            // looks up.
            Do("DoChangeImoportFileSystemFolder");
            FileList.SetDefaultPath(szDir);
        }

        /// <summary>selects these entries of the file list's folder</summary>
        public void Select(params string[] names)
        {
            // Items that are not named are deselected, so calling this with no names clears the
            // selection.
            foreach (ListViewItem item in FileList.Controls.OfType<ListView>().Single().Items) { item.Selected = names.Contains(item.Text); }
        }

        /// <summary>runs an action as its button does, answering its boxes</summary>
        public List<string> Do(string szAction, string szInput = "")
        {
            // The messages are returned after the timer is disposed; the list still holds every
            // box answered while the action ran.
            using (Boxes boxes = new Boxes(szInput))
            {
                // An action that reports false fails the test straight away.
                Assert.True(Screen.DoAction(szAction));
                return boxes.Messages;
            }
        }

        public void Dispose()
        {
            // Disposing the host also ends the screen it shows.
            m_Host.Dispose();
        }
    }

    public class ConverterTests
    {
        /// <summary>
        /// Imported jobs are expected under this folder, one subfolder per WorkIndex.
        /// </summary>
        public static readonly string NC = Path.Combine(TestCnc.Dir, "DiskA", "OpenCnc", "Ncfiles");

        public ConverterTests()
        {
            Environment.SetEnvironmentVariable("CNC_DIR", TestCnc.Dir);
            // Reset runs after CNC_DIR is set, since GlobalVariable must only be reached once it
            // is.
            Reset();
        }

        /// <summary>no file servers, one work station (a method of its own: GlobalVariable must first be met after CNC_DIR is set)</summary>
        public static void Reset()
        {
            GlobalVariable.FileServerList.Clear();
            GlobalVariable.bEnableM2MTransferFile = false;
            GlobalVariable.Params.bEnableDoubleWorkStationSort = false;
        }

        /// <summary>a folder of its own on the external device, holding these (empty) files</summary>
        public static string Usb(params string[] files)
        {
            // A new GUID folder on each call keeps the tests' USB files apart.
            string szDir = Path.Combine(TestCnc.Dir, "USBDisk", Guid.NewGuid().ToString("N"));
            foreach (string szFile in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(szDir, szFile)));
                // Each file's content is its own relative name.
                File.WriteAllText(Path.Combine(szDir, szFile), szFile);
            }
            return szDir;
        }

        public static string[] Plates()
        {
            return GlobalVariable.PanelInfoList.Select(s => s.PlateID + "@" + s.Station).ToArray();
        }

        [Fact]
        public void ImportPairsNcAndLabelsIntoANewListThenAppends()
        {
            // Two NC programs, a .jpg label whose name starts with NC1_, a .bmp label in lower
            // case for NC10, and a .txt file that is neither.
            string szUsb = Usb("Job/NC1.nc", "Job/NC10.nc", "Job/NC1_1.jpg", "Job/nc10_1.bmp", "Job/notes.txt");
            using (Converter conv = new Converter())
            {
                conv.OpenExternal(szUsb);
                conv.Select("Job");
                conv.Do("DoImportFilesAndGenerateXml");
                // Only the .nc files become plates, both on station 1.
                Assert.Equal(new[] { "NC1.nc@1", "NC10.nc@1" }, Plates().OrderBy(s => s));
                SheetInfo nc1 = GlobalVariable.PanelInfoList.Single(s => s.PlateID == "NC1.nc");
                // NC1_1.jpg is paired with NC1.nc and not with NC10.nc, and nc10_1.bmp is paired
                // with NC10.nc despite the case difference.
                Assert.Equal(new[] { "NC1_1.jpg" }, nc1.LabelNameList);
                Assert.Equal(new[] { "nc10_1.bmp" }, GlobalVariable.PanelInfoList.Single(s => s.PlateID == "NC10.nc").LabelNameList);
                // The import is expected to copy the program into its WorkIndex folder, copy the
                // label into AutoLabel, put a copy in NcTemp, and write a label cycle file under
                // Gncfiles.
                Assert.True(File.Exists(Path.Combine(NC, nc1.WorkIndex, "NC", "NC1.nc")));
                Assert.True(File.Exists(Path.Combine(NC, nc1.WorkIndex, "AutoLabel", "NC1_1.jpg")));
                Assert.True(File.Exists(Path.Combine(NC, "NcTemp", "NC1.nc")));
                Assert.True(File.Exists(Path.Combine(TestCnc.Dir, "DiskA", "OpenCnc", "Gncfiles", "Label_NC1.cyc")));

                conv.Select("Job");
                // The second import appends to the working list instead of replacing it, so the
                // two plates of each import give 4 PlateID fields.
                conv.Do("DoImportFilesAndAddItemToXml");
                XmlDocument doc = new XmlDocument();
                doc.Load(GlobalVariable.Params.szWorkinglistFilePath);
                Assert.Equal(4, doc.SelectNodes("CycleFile/Cycle/Field[@Name='PlateID']").Count);
            }
        }

        [Fact]
        public void AnEmptySelectionImportsNothingAfterAnImport()
        {
            string szUsb = Usb("Kept/K1.nc");
            using (Converter conv = new Converter())
            {
                conv.OpenExternal(szUsb);
                conv.Select("Kept");
                // The job folder keeps its name as WorkIndex, so K1.nc lands in Kept/NC.
                conv.Do("DoImportFiles");
                Assert.True(File.Exists(Path.Combine(NC, "Kept", "NC", "K1.nc")));
                // The list is cleared so that anything the next import adds can be seen.
                GlobalVariable.PanelInfoList.Clear();
                // No names means nothing is selected.
                conv.Select();
                conv.Do("DoImportFilesAndAddItemToXml");
                Assert.Empty(GlobalVariable.PanelInfoList);
            }
        }

        [Fact]
        public void GetAllImportsTheWholeFolderOnceThenTheSelectionAgain()
        {
            string szUsb = Usb("A1.nc", "A2.nc", "Sub/A3.nc");
            using (Converter conv = new Converter())
            {
                conv.OpenExternal(szUsb);
                Assert.Contains(conv.Do("DoWoodGetAllFileList"), m => m.Contains(": 2 ") && m.EndsWith(": 1"));
                // After "get all", the import takes the whole folder, including A3.nc from Sub,
                // with no selection made.
                conv.Do("DoImportFilesAndGenerateXml");
                Assert.Equal(new[] { "A1.nc@1", "A2.nc@1", "A3.nc@1" }, Plates().OrderBy(s => s));
                conv.Select("A2.nc");
                // A later import with a selection takes only that selection, and the generated
                // list replaces the earlier one.
                conv.Do("DoImportFilesAndGenerateXml");
                Assert.Equal(new[] { "A2.nc@1" }, Plates());
            }
        }

        [Fact]
        public void TwoStationSortPairsFacesAndKeepsTheOrderWithoutFaceNames()
        {
            string szUsb = Usb("P0B.nc", "P1B.nc", "P1F.nc", "P2B.nc", "P2F.nc");
            // The sort settings are made before the screen is built; the sort flag is cleared
            // again by Reset in the next test's constructor.
            GlobalVariable.Params.bEnableDoubleWorkStationSort = true;
            GlobalVariable.Params.ENCfileNameWay = EDoubleWorkStationFileName.WithSuffixName;
            try
            {
                using (Converter conv = new Converter())
                {
                    conv.OpenExternal(szUsb);
                    // The face suffixes are set after the folder is opened and before the import
                    // reads them.
                    GlobalVariable.Params.szFrontFaceFixName = "F";
                    GlobalVariable.Params.szBackFaceFixName = "B";
                    conv.Do("DoSelectAllFiles");
                    conv.Do("DoImportFilesAndGenerateXml");
                    // P1 and P2 have both faces, so their back faces come first and their front
                    // faces next, with stations alternating 1, 2; P0B has no front face and comes
                    // last, on station 1.
                    Assert.Equal(new[] { "P1B.nc@1", "P2B.nc@2", "P1F.nc@1", "P2F.nc@2", "P0B.nc@1" }, Plates());

                    GlobalVariable.Params.szFrontFaceFixName = "";
                    GlobalVariable.Params.szBackFaceFixName = "";
                    conv.Do("DoSelectAllFiles");
                    // With both face names empty a message is expected, and the files keep their
                    // listing order with stations alternating 1, 2, 1, 2, 1.
                    Assert.Contains(conv.Do("DoImportFilesAndGenerateXml"), m => m.Contains("Face String are all empty"));
                    Assert.Equal(new[] { "P0B.nc@1", "P1B.nc@2", "P1F.nc@1", "P2B.nc@2", "P2F.nc@1" }, Plates());
                }
            }
            finally
            {
                // Only the file-name mode is restored here; the face names were already set back
                // to empty above.
                GlobalVariable.Params.ENCfileNameWay = EDoubleWorkStationFileName.Normal;
            }
        }

        [Fact]
        public void XmlListsAreLoadedIntoTheList()
        {
            string szUsb = Usb("X1.nc", "Lists/list.xml");
            // The list gives X1.nc station 2, which the import is expected to take over instead of
            // the default 1.
            File.WriteAllText(Path.Combine(szUsb, "Lists", "list.xml"), "<CycleFile><Cycle><Field Name=\"PlateID\" Value=\"X1.nc\"/><Field Name=\"Station\" Value=\"2\"/></Cycle></CycleFile>");
            GlobalVariable.Params.EListFileType = ELoadFileType.LoadFromXml;
            try
            {
                using (Converter conv = new Converter())
                {
                    conv.OpenExternal(szUsb);
                    conv.Do("DoSelectAllFiles");
                    conv.Do("DoImportFilesAndGenerateXml");
                    Assert.Equal(new[] { "X1.nc@2" }, Plates());
                    // The XML list itself is also copied into the job's WorkIndex folder.
                    Assert.True(File.Exists(Path.Combine(NC, GlobalVariable.PanelInfoList[0].WorkIndex, "list.xml")));
                }
            }
            finally
            {
                // The list type is restored so later tests pair NC files and labels again.
                GlobalVariable.Params.EListFileType = ELoadFileType.LoadFromLabelAndNC;
            }
        }

        [Fact]
        public void RemoveDeletesTheSelectedFilesAndFolders()
        {
            string szUsb = Usb("R1.nc", "R2.nc", "Dir/R3.nc");
            using (Converter conv = new Converter())
            {
                conv.OpenExternal(szUsb);
                conv.Select("R1.nc", "Dir");
                conv.Do("DoRemoveSelectedFile");
                // The selected file and the whole Dir folder are removed from the device.
                Assert.Equal(new[] { "R2.nc" }, Directory.GetFileSystemEntries(szUsb).Select(Path.GetFileName));
                // The file list is expected to be refreshed, showing only the parent entry ".."
                // and the remaining file.
                Assert.Equal(new[] { "..", "R2.nc" }, conv.FileList.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void ExtensionNameIsSavedAndNamesTheNcFiles()
        {
            string szUsb = Usb("T1.tap", "T2.nc");
            try
            {
                using (Converter conv = new Converter())
                {
                    // The extension is typed into the input box that the action opens, through
                    // Boxes.
                    conv.Do("DoSettingExtensionName", ".tap");
                    XmlDocument doc = new XmlDocument();
                    doc.Load(GlobalVariable.ConverterVariblePath);
                    Assert.Equal(".tap", doc.SelectSingleNode("ConverterVairable/ExtensionName/@Value").Value);
                    conv.OpenExternal(szUsb);
                    conv.Do("DoSelectAllFiles");
                    conv.Do("DoImportFilesAndGenerateXml");
                    // With .tap as the extension, T1.tap is imported and T2.nc is not.
                    Assert.Equal(new[] { "T1.tap@1" }, Plates());
                }
            }
            finally
            {
                // Both the static default and the saved file are reset so later tests start from
                // ".nc".
                GlobalVariable.DefaultExtensionName = ".nc";
                File.Delete(GlobalVariable.ConverterVariblePath);
            }
        }

        [Fact]
        public void FileListRefreshDisablesSelectAllUntilItEnds()
        {
            using (Converter conv = new Converter())
            {
                bool bDuring = true;
                // bDuring starts true, so the test also fails if OnRefreshStart is never raised.
                conv.FileList.OnRefreshStart += () => bDuring = Sys.Fenubar.Button["NCFileList.WoodFileSelectAll"].Enabled;
                conv.FileList.RefreshList();
                Assert.False(bDuring);
                // Select-all is expected to be enabled again once the refresh has ended.
                Assert.True(Sys.Fenubar.Button["NCFileList.WoodFileSelectAll"].Enabled);
            }
        }
    }
}
