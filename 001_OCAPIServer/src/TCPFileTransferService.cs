/*
 * Carries out file-system requests from a client. The function ID picks a request struct laid over
 * the pinned m_WorkBuffer, the operation runs, and the reply bytes and their length go back to the
 * caller. Uploads and downloads span several requests that share m_szFilePath: FileSendStart
 * creates or empties the file and each FileSending appends a chunk, while FileRecvStart reports
 * the size and FileRecving reads slices at offsets the client chooses. The other commands stand
 * alone, and DoFileService turns any exception into a false result and a log line.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Calleno.OpenCNC;

namespace OCAPIServer
{
  public class TCPFileTransferService : TCPService
  {
    /// <summary>
    /// Set by FileSendStart or FileRecvStart and used by the chunk commands that follow; a new
    /// start command replaces it.
    /// </summary>
    private string m_szFilePath = "";

    public TCPFileTransferService(int nPortNum)
      : base(nPortNum)
    {
      m_ServiceName = "File(5572)";
    }

    /************************************Protected Methods**************************************/
    protected override unsafe uint DispatchPacketByFunctionID(uint nFuncID, out byte[] output)
    {
      // Stays null for Install and for unknown IDs, so the reply length is 0.
      output = null;
      Krnl_Response_FileService response = new Krnl_Response_FileService();
      fixed (byte* pBuffer = m_WorkBuffer)
      {
        switch ((FileTransferCmd)nFuncID)
        {
          case FileTransferCmd.FileSendStart:
            {
              MMI_Request_FileSendStart* pRequest = (MMI_Request_FileSendStart*)pBuffer;
              Krnl_Response_FileSendStart sendStart = new Krnl_Response_FileSendStart();
              m_szFilePath = GetPathString((char*)&pRequest->szFilePath, pRequest->nFilePathLength);
              // File.Create makes the file or truncates an existing one to zero bytes, so the
              // chunks appended later start from an empty file; hr is 0 on success and -1 on any
              // exception.
              sendStart.hr = DoFileService(() => File.Create(m_szFilePath).Close()) ? 0 : -1;
              output = StructureToByteArray(sendStart, Marshal.SizeOf(sendStart));
            }
            break;
          case FileTransferCmd.FileSending:
            {
              MMI_Request_FileSending* pRequest = (MMI_Request_FileSending*)pBuffer;
              Krnl_Response_FileSending sending = new Krnl_Response_FileSending();
              // The chunk bytes sit in place of the pBufferIn field, so their position in
              // m_WorkBuffer is that field's byte distance from the buffer start; if the field
              // lies 8 bytes in, nFileLength bytes are written starting at m_WorkBuffer[8].
              int nOffset = (int)((byte*)&pRequest->pBufferIn - pBuffer);
              int nFileLength = pRequest->nFileLength;
              sending.hr = DoFileService(() =>
              {
                // Append creates the file if it is missing and writes at its end, so chunks must
                // arrive in file order.
                using (FileStream stream = new FileStream(m_szFilePath, FileMode.Append)) { stream.Write(m_WorkBuffer, nOffset, nFileLength); }
              }) ? 0 : -1;
              output = StructureToByteArray(sending, Marshal.SizeOf(sending));
            }
            break;
          case FileTransferCmd.FileRecvStart:
            {
              MMI_Request_FileRecvStart* pRequest = (MMI_Request_FileRecvStart*)pBuffer;
              Krnl_Response_FileRecvStart recvStart = new Krnl_Response_FileRecvStart();
              m_szFilePath = GetPathString((char*)&pRequest->szFilePath, pRequest->nFilePathLength);
              FileInfo fileInfo = new FileInfo(m_szFilePath);
              recvStart.hr = fileInfo.Exists ? 0 : -1;
              recvStart.nFileLength = fileInfo.Exists ? (int)fileInfo.Length : 0;
              output = StructureToByteArray(recvStart, Marshal.SizeOf(recvStart));
            }
            break;
          case FileTransferCmd.FileRecving:
            {
              // Krnl_Response_FileRecving: the bytes read from nFileOffset, fewer at the end of the file
              MMI_Request_FileRecving* pRequest = (MMI_Request_FileRecving*)pBuffer;
              // The buffer is sized by the client's request. If opening or reading throws, the
              // false result is ignored and nRead stays 0, so the reply is empty; for example, a
              // 100-byte file read at offset 90 for 32 bytes gives at most 10 bytes.
              byte[] recving = new byte[pRequest->nReqLength];
              int nFileOffset = pRequest->nFileOffset;
              int nRead = 0;
              DoFileService(() =>
              {
                using (FileStream stream = File.OpenRead(m_szFilePath))
                {
                  stream.Seek(nFileOffset, SeekOrigin.Begin);
                  nRead = stream.Read(recving, 0, recving.Length);
                }
              });
              Array.Resize(ref recving, nRead);
              output = recving;
            }
            break;
          case FileTransferCmd.GetAllFileList:
            {
              MMI_Request_GetAllFileList* pRequest = (MMI_Request_GetAllFileList*)pBuffer;
              string szAllFilePath = "";
              // A missing directory leaves the list empty, so the reply holds a count of 1 and a
              // lone '\0'.
              GetAllFilePathInDir(GetPathString((char*)&pRequest->szDirPath, pRequest->nDirPathLength), ref szAllFilePath);
              szAllFilePath += '\0';
              // Krnl_Response_GetAllFileList: nFileListLength (characters, '\0' included), then the list
              output = new byte[sizeof(int) + Encoding.Unicode.GetByteCount(szAllFilePath)];
              fixed (byte* pOutput = output)
              {
                ((Krnl_Response_GetAllFileList*)pOutput)->nFileListLength = szAllFilePath.Length;
              }
              Encoding.Unicode.GetBytes(szAllFilePath, 0, szAllFilePath.Length, output, sizeof(int));
            }
            break;
          case FileTransferCmd.FileExist:
            {
              MMI_Request_FileExist* pRequest = (MMI_Request_FileExist*)pBuffer;
              response.bFileServiceSuccess = File.Exists(GetPathString((char*)&pRequest->szFilePath, pRequest->nFilePathLength));
            }
            break;
          case FileTransferCmd.DirExist:
            {
              MMI_Request_DirExist* pRequest = (MMI_Request_DirExist*)pBuffer;
              response.bFileServiceSuccess = Directory.Exists(GetPathString((char*)&pRequest->szDirPath, pRequest->nDirPathLength));
            }
            break;
          case FileTransferCmd.FileNew:
            {
              MMI_Request_FileNew* pRequest = (MMI_Request_FileNew*)pBuffer;
              string szFilePath = GetPathString((char*)&pRequest->szFilePath, pRequest->nFilePathLength);
              // FileMode.CreateNew throws when the file already exists, so an existing file gives
              // false.
              response.bFileServiceSuccess = DoFileService(() => new FileStream(szFilePath, FileMode.CreateNew).Close());
            }
            break;
          case FileTransferCmd.FileDelete:
            {
              MMI_Request_FileDelete* pRequest = (MMI_Request_FileDelete*)pBuffer;
              string szFilePath = GetPathString((char*)&pRequest->szFilePath, pRequest->nFilePathLength);
              // Existence is checked first because File.Delete does not throw for a missing file;
              // without the check, a missing file would report success.
              response.bFileServiceSuccess = File.Exists(szFilePath) && DoFileService(() => File.Delete(szFilePath));
            }
            break;
          case FileTransferCmd.FileCopy:
          case FileTransferCmd.FileMove:
            {
              // MMI_Request_FileMove has the same fields
              MMI_Request_FileCopy* pRequest = (MMI_Request_FileCopy*)pBuffer;
              string szSourcePath = "", szDestPath = "";
              bool bIsCopy = (FileTransferCmd)nFuncID == FileTransferCmd.FileCopy;
              // When the string has no ';', SeparatePathString fails and the file operation is
              // skipped, giving false; Copy and Move do not overwrite, so an existing destination
              // also gives false.
              response.bFileServiceSuccess = SeparatePathString(GetPathString((char*)&pRequest->szTwoFilePath, pRequest->nTwoFilePathLength), ref szSourcePath, ref szDestPath)
                && DoFileService(() => { if (bIsCopy) { File.Copy(szSourcePath, szDestPath); } else { File.Move(szSourcePath, szDestPath); } });
            }
            break;
          case FileTransferCmd.Install:
            // MMI_Request_Install's nMethod is for test only and Install has no response struct: the reply is the bare header
            break;
          default:
            break;
        }
      }
      // FileExist to FileMove answer Krnl_Response_FileService
      if (nFuncID >= (uint)FileTransferCmd.FileExist && nFuncID <= (uint)FileTransferCmd.FileMove)
      {
        output = StructureToByteArray(response, Marshal.SizeOf(response));
      }
      return (output == null) ? 0 : (uint)output.Length;
    }

    /*************************************Private Methods***************************************/
    /// <summary>a path travels as nPathLength UTF-16 characters, '\0' included, in place of the char* field</summary>
    private unsafe string GetPathString(char* szPath, int nPathLength)
    {
      // Drops the trailing '\0': a length of 6 for "a.txt" plus '\0' yields "a.txt".
      return new string(szPath, 0, nPathLength - 1);
    }

    private bool DoFileService(Action fileService)
    {
      try
      {
        fileService();
        return true;
      }
      catch (Exception ex)
      {
        ServerLog.API.LogMsg(string.Format("> {0} - {1}", m_ServiceName, ex.Message));
        return false;
      }
    }

    private bool SeparatePathString(string szTwoPath, ref string szSourcePath, ref string szDestPath)
    {
      // Splits at the first ';' only, so "a;b;c" gives source "a" and destination "b;c".
      int nIndex = szTwoPath.IndexOf(';');
      if (nIndex < 0) { return false; }
      szSourcePath = szTwoPath.Substring(0, nIndex);
      szDestPath = szTwoPath.Substring(nIndex + 1);
      return true;
    }
    /// <summary>
    /// Walks subdirectories depth first before the directory's own files, appending each file's
    /// full path followed by ';', so a non-empty list ends in ';'.
    /// </summary>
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
