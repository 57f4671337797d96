// Stand-in part shared by the OcApiTCP stand-ins: the CNC's disks are one folder, named by the setting
// CNC_DIR (the current folder when unset), under which a CNC path such as \DiskC\x or C:\ServerTmp\x
// resolves (a drive letter is dropped); a file is copied in blocks, its progress reported.
// It depends on nothing else of a stand-in, so that another project can link it.
using System;
using System.IO;

internal static class CncFileCopy
{
    /// <summary>the local path of a CNC path</summary>
    public static string LocalPath(string szCncPath)
    {
        string szPath = szCncPath.Length > 1 && szCncPath[1] == ':' ? szCncPath.Substring(2) : szCncPath;
        string szRoot = Path.GetFullPath(Environment.GetEnvironmentVariable("CNC_DIR") ?? ".");
        return Path.Combine(szRoot, szPath.TrimStart('\\', '/').Replace('\\', Path.DirectorySeparatorChar));
    }

    /// <summary>copies szSrc to szDst, making its folder, and reports (bytes done, bytes in all) after
    /// each block; false when a file can't be read or written</summary>
    public static bool Copy(string szSrc, string szDst, Action<int, int> fnProgress)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(szDst)));
            using (FileStream src = File.OpenRead(szSrc))
            using (FileStream dst = File.Create(szDst))
            {
                byte[] buffer = new byte[65536];
                int nTotal = (int)src.Length, nDone = 0, nRead;
                while ((nRead = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dst.Write(buffer, 0, nRead);
                    nDone += nRead;
                    fnProgress(nDone, nTotal);
                }
            }
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
