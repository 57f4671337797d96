// Stand-in for the host HMI's helpers (Calleno.MMICommon): strings, layout, disk work on real files,
// the CNC's folders (Paths), the HMI's configuration, external device and function-key bar.
// The CNC's folders resolve under CNC_DIR (see Calleno.OpenCNC.CncDisk); pages resolve under the
// program's folder, where the plug-ins ship them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Calleno.OpenCNC;
using ICSharpCode.SharpZipLib.Checksum;

namespace Calleno.MMICommon.Tools
{
    public static class Str
    {
        public static bool Equ(string szA, string szB)
        {
            return Equ(szA, szB, false);
        }

        public static bool Equ(string szA, string szB, bool bIgnoreCase)
        {
            return string.Equals(szA, szB, bIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }

    /// <summary>scales a layout made for 800 x 600; the stand-in's screen is that size</summary>
    public static class ReLayout
    {
        public static Size Size(int nWidth, int nHeight)
        {
            return new Size(nWidth, nHeight);
        }

        public static Point Point(int nX, int nY)
        {
            return new Point(nX, nY);
        }
    }

    public static class DiskEnum
    {
        public enum EDirectoryOP { eMove }
    }

    public static class Disk
    {
        /// <summary>adds the full path of every file under a folder, subfolders included</summary>
        public static void GetAllSubFiles(List<string> lstFile, string szDir)
        {
            if (Directory.Exists(szDir)) { lstFile.AddRange(Directory.GetFiles(szDir, "*", SearchOption.AllDirectories)); }
        }

        /// <summary>free bytes on the disk that holds a path</summary>
        public static long GetFreeSpace(string szPath)
        {
            string szFull = System.IO.Path.GetFullPath(szPath);
            DriveInfo found = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (szFull.StartsWith(drive.RootDirectory.FullName) && (found == null || drive.RootDirectory.FullName.Length > found.RootDirectory.FullName.Length))
                {
                    found = drive;
                }
            }
            return found == null ? 0 : found.AvailableFreeSpace;
        }

        public static class Dir
        {
            /// <summary>the flag is kept for the callers; the answer is the same either way</summary>
            public static bool Exist(string szPath, bool bCheck = true)
            {
                return Directory.Exists(szPath);
            }

            public static void CheckAndCreate(string szPath)
            {
                Directory.CreateDirectory(szPath);
            }

            /// <summary>moves a folder that exists over the destination</summary>
            public static void CheckAndMove(string szSrc, string szDst, DiskEnum.EDirectoryOP eOP = DiskEnum.EDirectoryOP.eMove)
            {
                if (!Directory.Exists(szSrc)) { return; }
                CheckAndRemove(szDst);
                Directory.Move(szSrc, szDst);
            }

            public static void CheckAndRemove(string szPath)
            {
                if (Directory.Exists(szPath)) { Directory.Delete(szPath, true); }
            }

            /// <summary>copies a folder with its subfolders</summary>
            public static void Copy(string szSrc, string szDst, bool bOverwrite)
            {
                Directory.CreateDirectory(szDst);
                foreach (string szFile in Directory.GetFiles(szSrc))
                {
                    System.IO.File.Copy(szFile, System.IO.Path.Combine(szDst, System.IO.Path.GetFileName(szFile)), bOverwrite);
                }
                foreach (string szSub in Directory.GetDirectories(szSrc))
                {
                    Copy(szSub, System.IO.Path.Combine(szDst, System.IO.Path.GetFileName(szSub)), bOverwrite);
                }
            }
        }

        public static class File
        {
            /// <summary>false when the source is missing, or the destination exists and bFailIfExist is set;
            /// the destination's folder is made when missing (the callers say nothing of bFlag, which changes nothing)</summary>
            public static bool CopyFile(string szSrc, string szDst, bool bFailIfExist, bool bFlag)
            {
                if (!System.IO.File.Exists(szSrc) || (bFailIfExist && System.IO.File.Exists(szDst))) { return false; }
                Directory.CreateDirectory(Path(szDst));
                System.IO.File.Copy(szSrc, szDst, true);
                return true;
            }

            /// <summary>moves a file that exists over the destination</summary>
            public static void CheckAndMove(string szSrc, string szDst)
            {
                if (!System.IO.File.Exists(szSrc)) { return; }
                CheckAndRemove(szDst);
                System.IO.File.Move(szSrc, szDst);
            }

            public static bool Exist(string szPath)
            {
                return System.IO.File.Exists(szPath);
            }

            public static void CheckAndRemove(string szPath)
            {
                if (System.IO.File.Exists(szPath)) { System.IO.File.Delete(szPath); }
            }

            public static long GetSize(string szPath)
            {
                return System.IO.File.Exists(szPath) ? new FileInfo(szPath).Length : 0;
            }

            /// <summary>the name without folder and extension</summary>
            public static string Name(string szPath)
            {
                return System.IO.Path.GetFileNameWithoutExtension(szPath);
            }

            /// <summary>the extension with its dot</summary>
            public static string Ext(string szPath)
            {
                return System.IO.Path.GetExtension(szPath);
            }

            public static string NameAndExt(string szPath)
            {
                return System.IO.Path.GetFileName(szPath);
            }

            /// <summary>the folder</summary>
            public static string Path(string szPath)
            {
                return System.IO.Path.GetDirectoryName(szPath);
            }

            /// <summary>the CRC-32 of a file as 8 hex digits (SharpZipLib's Crc32)</summary>
            public static bool GetCRC(string szPath, ref string szCRC)
            {
                if (!System.IO.File.Exists(szPath)) { return false; }
                Crc32 crc = new Crc32();
                crc.Update(System.IO.File.ReadAllBytes(szPath));
                szCRC = crc.Value.ToString("X8");
                return true;
            }
        }
    }
}

namespace Calleno.MMICommon.Tools.File
{
    /// <summary>the namespace of the host's file helpers; the plug-ins name it and take nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Calleno.MMICommon.Paths
{
    /// <summary>the host's resources: a page path resolves under the program's folder</summary>
    public static class Res
    {
        public static string RePath(string szPath)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, szPath.TrimStart('\\').Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
    }

    /// <summary>the CNC's folders, on its disks (CNC_DIR); a CNC always has them</summary>
    public static class CncDir
    {
        private static string Folder(string szCncPath)
        {
            return Directory.CreateDirectory(CncDisk.Resolve(szCncPath)).FullName;
        }

        public static string NC
        {
            get { return Folder(@"\DiskA\OpenCnc\Ncfiles"); }
        }

        public static string GNC
        {
            get { return Folder(@"\DiskA\OpenCnc\Gncfiles"); }
        }

        public static string Macro
        {
            get { return Folder(@"\DiskA\OpenCnc\Macro"); }
        }

        public static string SysData
        {
            get { return Folder(@"\DiskA\SysData"); }
        }
    }
}

namespace Calleno.MMICommon.MString
{
    /// <summary>the namespace of the host's string resources; the plug-ins name it and take nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Calleno.MMICommon.Common
{
    /// <summary>the namespace of the host's common parts; the plug-ins name it and take nothing from it</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Calleno.MMICommon
{
    public static class MMIConfig
    {
        /// <summary>how pages stretch to the screen; 0: as designed</summary>
        public static int ScreenStretchType
        {
            get { return 0; }
        }
    }

    /// <summary>the external device (USB disk): the folder USBDisk on the CNC's disks, when it is there</summary>
    public static class MMIApi
    {
        public static string ExternalDevice()
        {
            string szPath = CncDisk.Resolve(@"\USBDisk");
            return Directory.Exists(szPath) ? szPath : "";
        }

        public static string ExternalDeviceNotExist()
        {
            return ResMap.Lookup("MMI::ExternalDevice::NotExist");
        }
    }

    /// <summary>the controller series; the stand-in is a 6-series machine</summary>
    public static class Machine
    {
        public static bool is6Series
        {
            get { return true; }
        }
    }

    public static class Sys
    {
        /// <summary>the host's function-key bar: each button by name, enabled until disabled</summary>
        public static class Fenubar
        {
            public class FenuButton
            {
                public bool Enabled = true;

                public void Enable()
                {
                    Enabled = true;
                }

                public void Disable()
                {
                    Enabled = false;
                }
            }

            public class ButtonTable
            {
                private readonly Dictionary<string, FenuButton> m_Button = new Dictionary<string, FenuButton>();

                public FenuButton this[string szName]
                {
                    get
                    {
                        FenuButton btn;
                        if (!m_Button.TryGetValue(szName, out btn)) { btn = new FenuButton(); m_Button[szName] = btn; }
                        return btn;
                    }
                }
            }

            public static readonly ButtonTable Button = new ButtonTable();
        }
    }
}
