/*
 * Tests the backup component's batch copies between the controller and the PC, and its folder
 * download, against a controller disk that lives under TestCnc.Dir. Controller paths such as
 * \DiskA\... are turned into local files through CncDisk.Resolve, both to seed what the controller
 * holds and to check what was sent to it. Each instance gets its own PC folder and controller
 * folder, so tests do not see each other's files. NewBackup writes a two-batch config, loads it,
 * and points the backup's PC-side paths into the instance's folder, so nothing is written beside
 * the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.OpenCNC;
using CustomBackup;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Calleno.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this unique folder is created fresh for
        /// every test.
        /// </summary>
        private readonly string m_szPc = Directory.CreateDirectory(Path.Combine(TestCnc.Dir, "PC" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Only a controller-style path is built here; nothing is created until a test writes under
        /// it through Put(CncDisk.Resolve(...)).
        /// </summary>
        private readonly string m_szCnc = @"\DiskA\Backup" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// These variables are process-wide and are set again for every test, so clearing
        /// CNC_TCP_MODE in one test does not carry over to the next.
        /// </summary>
        public BackupTests()
        {
            Environment.SetEnvironmentVariable("CNC_DIR", TestCnc.Dir);
            Environment.SetEnvironmentVariable("CNC_TCP_MODE", "1");
        }

        /// <summary>
        /// The parent folder is made first so that nested paths such as Work\sub\b.nc can be
        /// written; the path is returned so the call can be passed on.
        /// </summary>
        private static string Put(string szPath, string szText)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(szPath));
            File.WriteAllText(szPath, szText);
            return szPath;
        }

        /// <summary>the README's call: a config of two batches written by CreateConfig and read by CrossBackup,
        /// whose PC tree (three folders above the program's) is moved to this test's folder</summary>
        private CrossBackup NewBackup()
        {
            CrossBackupConfig config = new CrossBackupConfig();
            // In each BackupLocation the first path is the PC side and the second the controller
            // side: the test below expects \DiskA\NC\O1.nc to land at m_szPc/DiskA/NC/O1.nc and
            // "one.txt" to be read from m_szPc.
            config.Cnc2Pc.Add(new Batch("Programs", new List<BackupLocation> { new BackupLocation(@"\DiskA\NC\O1.nc", m_szCnc + @"\O1.nc") },
                                        new List<BackupLocation> { new BackupLocation(@"\DiskA\NC\Work", m_szCnc + @"\Work") }));
            config.Pc2Cnc.Add(new Batch("Settings", new List<BackupLocation> { new BackupLocation("one.txt", @"\DiskC\Sub\one.txt") },
                                        new List<BackupLocation> { new BackupLocation("Settings", @"\DiskA\SysData\Settings") }));
            config.CreateConfig(Path.Combine(m_szPc, "CrossBackup.xml"));
            CrossBackup backup = new CrossBackup(Path.Combine(m_szPc, "CrossBackup.xml"));
            string szRoot = Path.GetFullPath(Application.StartupPath + "\\..\\..\\..\\");
            // This runs after the constructor, so the string fields it filled in are rewritten;
            // null fields stay null through ?., and a field that does not contain szRoot is left
            // as it was.
            foreach (FieldInfo field in typeof(CrossBackup).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)))
            {
                field.SetValue(backup, ((string)field.GetValue(backup))?.Replace(szRoot, m_szPc + "/"));
            }
            return backup;
        }

        [Fact]
        public void CncToPcBringsTheBatchsFileAndNestedFolderIntoThePcTree()
        {
            Put(CncDisk.Resolve(m_szCnc + @"\O1.nc"), "O1");
            Put(CncDisk.Resolve(m_szCnc + @"\Work\sub\b.nc"), "B");
            Directory.CreateDirectory(Path.Combine(m_szPc, "DiskA/NC/Work/sub"));
            CrossBackup backup = NewBackup();

            // The batch is named "Programs" in the config but asked for as "programs", so the
            // lookup is expected to ignore case.
            Assert.True(backup.CopyFromCnc2Pc("programs"));
            // The copy takes two calls, and the files are only checked after the second one.
            Assert.True(backup.ContinueCopyFromCnc2Pc());
            Assert.Equal("O1", File.ReadAllText(Path.Combine(m_szPc, "DiskA/NC/O1.nc")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(m_szPc, "DiskA/NC/Work/sub/b.nc")));
            // The temporary folder on the PC side is expected to be gone once the copy has
            // finished.
            Assert.False(Directory.Exists(Path.Combine(m_szPc, "DiskC/Cnc2PcTmp")));
        }

        [Fact]
        public void PcToCncSendsAPackageNamedByItsCrcWithEntriesUnderTheDisksAndInstallsIt()
        {
            Put(Path.Combine(m_szPc, "one.txt"), "1");
            Put(Path.Combine(m_szPc, "Settings/Sub/p.xml"), "<p/>");

            Assert.True(NewBackup().CopyFromPc2Cnc("Settings"));
            // Single fails the test unless exactly one package was left in the controller's
            // ServerTmp folder.
            string szPackage = Directory.GetFiles(CncDisk.Resolve(@"\DiskC\ServerTmp")).Single();
            string szCRC = "";
            Calleno.MMICommon.Tools.Disk.File.GetCRC(szPackage, ref szCRC);
            Assert.Equal("Software.package_" + szCRC + ".zip", Path.GetFileName(szPackage));
            using (ZipFile zip = new ZipFile(szPackage))
            {
                // Entries are sorted ordinally before comparing: the folder's Sub/p.xml is rebased
                // under DiskA/SysData/Settings, one.txt lands under DiskC/Sub, and an installer
                // configuration file is added beside them.
                Assert.Equal(new[] { "DiskA/SysData/Settings/Sub/p.xml", "DiskC/Sub/one.txt", "OpenInstallerConfigurationFile.xml" },
                             zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(s => s, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void AnUnknownBatchOrAnotherModeThanTcpGivesFalse()
        {
            CrossBackup backup = NewBackup();
            // "Settings" exists only as a PC-to-controller batch, and "Programs" only the other
            // way round, so each lookup is expected to fail.
            Assert.False(backup.CopyFromCnc2Pc("Settings"));
            Assert.False(backup.CopyFromPc2Cnc("Programs"));
            // the batch's PC file and folder are not there
            using (Boxes boxes = new Boxes())
            {
                Assert.False(backup.CopyFromPc2Cnc("Settings"));
                Assert.Contains(boxes.Messages, m => m.Contains("Failed From Pc: one.txt"));
            }
            // With TCP mode cleared, the same call is expected to give false.
            Environment.SetEnvironmentVariable("CNC_TCP_MODE", null);
            Assert.False(backup.CopyFromPc2Cnc("Settings"));
        }

        [Fact]
        public void DirDownloadCopiesANestedCncFolder()
        {
            Put(CncDisk.Resolve(m_szCnc + @"\a.nc"), "A");
            Put(CncDisk.Resolve(m_szCnc + @"\sub\deep\c.nc"), "C");

            // The download is expected to recreate the controller folder's nested layout under the
            // local folder.
            Assert.True(new PcNcDirDownload().Start(m_szPc + "/Dl", m_szCnc));
            Assert.Equal("A", File.ReadAllText(Path.Combine(m_szPc, "Dl/a.nc")));
            Assert.Equal("C", File.ReadAllText(Path.Combine(m_szPc, "Dl/sub/deep/c.nc")));
        }

        [Fact]
        public void DirDownloadFailsWhenAnyFileFailsAndOnAnEmptyFolder()
        {
            Put(CncDisk.Resolve(m_szCnc + @"\a.nc"), "A");
            Put(CncDisk.Resolve(m_szCnc + @"\sub\b.nc"), "B");
            // A folder takes the place where a.nc would be written, so copying that one file has
            // to fail.
            Directory.CreateDirectory(Path.Combine(m_szPc, "Dl", "a.nc"));

            Assert.False(new PcNcDirDownload().Start(m_szPc + "/Dl", m_szCnc));
            // One file failing does not stop the others: sub/b.nc is still expected to arrive,
            // even though Start returns false.
            Assert.Equal("B", File.ReadAllText(Path.Combine(m_szPc, "Dl/sub/b.nc")));
            Directory.CreateDirectory(CncDisk.Resolve(m_szCnc + @"\Empty"));
            // A controller folder that exists but holds nothing is expected to give false as well.
            Assert.False(new PcNcDirDownload().Start(m_szPc + "/Empty", m_szCnc + @"\Empty"));
        }

        [Fact]
        public void DirDownloadSkipsAFileThatWouldLandOutsideTheLocalFolder()
        {
            Put(CncDisk.Resolve(m_szCnc + @"\a.nc"), "A");

            // the CNC folder given with its separator, the local one without: a.nc would land beside Dl as "Dla.nc"
            Assert.False(new PcNcDirDownload().Start(m_szPc + "/Dl", m_szCnc + "\\"));
            // GetFiles looks only at the top level of m_szPc, which is where a stray "Dla.nc"
            // would have been written.
            Assert.Empty(Directory.GetFiles(m_szPc));
        }
    }
}
