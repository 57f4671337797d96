using System;
using System.Net.Sockets;
using System.IO;
using Calleno.OpenCNC;

namespace OCAPIServer
{
  public class TCPFileTransferService : TCPService
  {
    private string m_szFilePath = "";

    public TCPFileTransferService(int nPortNum)
      : base(nPortNum)
    {
      m_ServiceName = "File(5572)";
    }

    /*************************************Private Methods***************************************/
    private bool SeparatePathString(string szTwoPath, ref string szSourcePath, ref string szDestPath)
    {
      int nIndex = szTwoPath.IndexOf(';');
      if (nIndex < 0) { return false; }
      szSourcePath = szTwoPath.Substring(0, nIndex);
      szDestPath = szTwoPath.Substring(nIndex + 1);
      return true;
    }
    private void GetAllFilePathInDir(string szDirPath, ref string szAllFilePath)
    {
      DirectoryInfo dirInfo = new DirectoryInfo(szDirPath);
      if (!dirInfo.Exists) { return; }
      DirectoryInfo[] dirInfoArray = dirInfo.GetDirectories();
      foreach (DirectoryInfo info in dirInfoArray) { GetAllFilePathInDir(info.FullName, ref szAllFilePath); }
      FileInfo[] fileInfoArray = dirInfo.GetFiles();
      foreach (FileInfo info in fileInfoArray) { szAllFilePath = szAllFilePath + info.FullName + ";"; }
    }
  }
}
