// Stand-in for the CNC's TCP-mode API (Calleno.OpenCNC.OcApiTCP, Calleno.OpenCNC.BridgeAPI) as the
// plug-ins (003) call it. Setting: CNC_TCP_MODE (1: the HMI talks to the CNC in TCP mode).
// File transfer works on the CNC's disks (CNC_DIR, through CncFileCopy, shared with the remote-CNC
// stand-in); Install answers from what was sent to ServerTmp, and installs nothing.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace Calleno.OpenCNC
{
    public static class OcApiTCP
    {
        public enum TModifyMethods { Setup }

        public enum TModifyError { Success, Fail }

        /// <summary>E_OC_OK is the CNC's name of NoError</summary>
        public enum TErrorCode { NoError, E_FAIL, E_OC_OK = NoError }

        public delegate void FileTransferStoppedEventHandler(TErrorCode nErrorCode);

        private const string SZInstallerXml = "OpenInstallerConfigurationFile.xml";

        public static bool IsTCPMode()
        {
            return Environment.GetEnvironmentVariable("CNC_TCP_MODE") == "1";
        }

        /// <summary>Success when a package sent to the CNC's ServerTmp folder (Software.*) holds the
        /// installer XML, whose Install entry is named and whose every Directory source is in the package</summary>
        public static TModifyError Install(TModifyMethods eMethod)
        {
            string szServerTmp = CncFileCopy.LocalPath(@"\DiskC\ServerTmp");
            string[] szPackages = Directory.Exists(szServerTmp) ? Directory.GetFiles(szServerTmp, "Software.*") : new string[0];
            foreach (string szPackage in szPackages)
            {
                try
                {
                    using (ZipArchive zip = ZipFile.OpenRead(szPackage))
                    {
                        ZipArchiveEntry entry = zip.GetEntry(SZInstallerXml);
                        if (entry == null) { continue; }
                        XmlDocument xmlDoc = new XmlDocument();
                        using (Stream stream = entry.Open()) { xmlDoc.Load(stream); }
                        XmlElement install = (XmlElement)xmlDoc.SelectSingleNode("/OpenInstaller/Install[@name!='']");
                        if (install == null) { continue; }
                        bool bComplete = true;
                        foreach (XmlElement dir in install.SelectNodes("Directory"))
                        {
                            bComplete &= zip.Entries.Any(e => e.FullName.StartsWith(dir.GetAttribute("source") + "/"));
                        }
                        if (bComplete) { return TModifyError.Success; }
                    }
                }
                catch (InvalidDataException)
                {
                }
                catch (XmlException)
                {
                }
            }
            return TModifyError.Fail;
        }

        /// <summary>copies one file between the PC and the CNC, then raises EventStopped</summary>
        public abstract class FileTransfer
        {
            public event FileTransferStoppedEventHandler EventStopped;

            protected void Run(string szSrc, string szDst)
            {
                bool bDone = CncFileCopy.Copy(szSrc, szDst, (nDone, nTotal) => { });
                if (EventStopped != null) { EventStopped(bDone ? TErrorCode.NoError : TErrorCode.E_FAIL); }
            }
        }

        /// <summary>copies one file from the CNC to the PC, then raises EventStopped</summary>
        public class FileDownload : FileTransfer
        {
            public void Start(string szPcPath, string szCncPath)
            {
                Run(CncFileCopy.LocalPath(szCncPath), szPcPath);
            }
        }

        /// <summary>copies one file from the PC to the CNC, then raises EventStopped</summary>
        public class FileSend : FileTransfer
        {
            public void Start(string szPcPath, string szCncPath)
            {
                Run(szPcPath, CncFileCopy.LocalPath(szCncPath));
            }
        }
    }
}

namespace Calleno.OpenCNC.BridgeAPI
{
    public static class CBridgeAPI
    {
        /// <summary>every file under a CNC folder, subfolders included, as "full;full;...;" (each path the
        /// folder as given, then the file's path in it); false when the folder is not there</summary>
        public static bool TCPGetAllFileList(string szCncDir, ref string szFileList)
        {
            string szDir = CncFileCopy.LocalPath(szCncDir);
            if (!Directory.Exists(szDir)) { return false; }
            szFileList = "";
            foreach (string szFile in Directory.GetFiles(szDir, "*", SearchOption.AllDirectories))
            {
                szFileList += szCncDir.TrimEnd('\\') + "\\" + szFile.Substring(szDir.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\') + ";";
            }
            return true;
        }
    }
}
