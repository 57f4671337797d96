/*
 * Binary layouts for the request and reply records exchanged over the TCP services, plus the
 * command and function IDs that select them. A received buffer is read in place by casting its
 * address to one of these structs, so field order and sizes are the wire format. Pointer fields
 * mark where a variable-length payload starts: the dipole service uses the address of the field
 * itself as the start of the input bytes and never follows the pointer.
 */
using System;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;


namespace OCAPIServer
{
    #region HeadStruct

    /// <summary>
    /// Explicit offsets let the four-byte header be read two ways, as separate fields or as one
    /// 32-bit word.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct CTCPFunctionCmdSend_Header
    {
        [FieldOffset(0)]
        public ushort uFuncID;
        [FieldOffset(2)]
        public byte uSerial;
        [FieldOffset(3)]
        public byte Reserved;
        /// <summary>
        /// IHeader overlaps bytes 0 to 3, so it covers uFuncID, uSerial and Reserved at once; on a
        /// little-endian machine, uFuncID 200 with uSerial 1 and Reserved 0 reads as IHeader
        /// 0x000100C8.
        /// </summary>
        [FieldOffset(0)]
        public UInt32 IHeader;
    };

    #endregion

    /// <summary>
    /// Twelve bytes in all: Length at 0 to 3, CmdID at 4 to 5 and Reserved at 8 to 11, with bytes 6
    /// and 7 belonging to no field.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct CTCPCMD_PacketStart
    {
        [FieldOffset(0)]
        public uint Length;
        [FieldOffset(4)]
        public ushort CmdID;
        [FieldOffset(8)]
        public uint Reserved;
    };

    public enum AlarmCmd : uint
    {
        TCPALARM_OnEventCall = 1,
    }

    public enum FileTransferCmd : uint
    {
        /// <summary>
        /// Members without a value count on from the one before: FileSending is 2, FileRecvStart 3
        /// and FileRecving 4, and DirExist through FileMove are 12 to 16 after FileExist 11.
        /// </summary>
        FileSendStart = 1, FileSending, FileRecvStart, FileRecving, GetAllFileList = 8, Install = 48,
        FileExist = 11, DirExist, FileNew, FileDelete, FileCopy, FileMove
    }

    public enum EFunctionID : uint
    {
        /// <summary>
        /// These values are compared against the function ID read from a request; the dipole
        /// service acts only on TCP_KrnlAPI, 200.
        /// </summary>
        TCP_NcShutdown = 87, TCP_NcRestartCNC = 163, TCP_NcRequestUpdate = 165, TCP_NcStartControlSystem = 174,
        TCP_ResMgr_RemoteLookup = 178, TCP_RemoteProgExecute = 180, TCP_KrnlAPI = 200
    }


    #region Request
    //==================== NcRequestUpdate =======================//
    public struct MMI_Request_NcRequestUpdate
    {
        public int uFuncID;
        public int nLength;
        public unsafe byte* pBufferIn;
    }

    //==================== NcRestartCNC =======================//
    public struct MMI_Request_NcRestartCNC
    {
        public int nDelayTimeMilliseconds;
        public int nTimeOutMilliseconds;
        public bool bForce;
    }

    //==================== NcShutdown =======================//
    public struct MMI_Request_NcShutdown
    {
        public int uFuncID;
        public int dwMilliseconds;
    }

    //================= OnEventCallParams ========================//
    public struct MMI_Request_OnEventCallParams
    {
        public int nFuncID;
        public int nEventID;
        public int nParam;
    }

    //==================== RemoteProgExecute =======================//
    public struct MMI_Request_RemoteProgExecute
    {
        public int uFuncID;
        public int nLength;
        /// <summary>
        /// A C# char is a two-byte UTF-16 unit, so any text reached through these char pointers is
        /// read as UTF-16.
        /// </summary>
        public unsafe char* lpszProgFullPath;
    }

    //===================== ResMgr_RemoteLookup ======================//
    public struct MMI_Request_ResMgr_RemoteLookup
    {
        public int uFuncID;
        public int nLength;
        public unsafe char* lpszKey;
    }
    #endregion

    #region Response

    //================= NcRequestUpdate ========================//
    public struct Krnl_Response_NcRequestUpdate
    {
        public int hr;
        public int nLength;
        public unsafe byte* pBufferOut;
    }

    //================= NcRestartCNC ========================//
    public struct Krnl_Response_NcRestartCNC
    {
        public bool hr;
    }

    //================= NcShutdown ========================//
    public struct Krnl_Response_NcShutdown
    {
        public int hr;
    }

    //================= RemoteProgExecute ========================//
    public struct Krnl_Response_RemoteProgExecute 
    {   
        public int hr;
    }

    //=================== ResMgr_RemoteLookup ========================//
    public struct Krnl_Response_ResMgr_RemoteLookup
    {
        public int hr;
        public unsafe char* szBuffer;
    }
    #endregion

    #region FileService

    /// For UI To decide File Service is Success
    public struct Krnl_Response_FileService
    {
        public bool bFileServiceSuccess;
    }

    public struct Krnl_Response_FileSendStart
    {
        public int hr;
    }

    public struct MMI_Request_FileSendStart
    {
        public int uFuncID;
        public int nFilePathLength;//include '\0'
        public unsafe char* szFilePath;
    }

    public struct MMI_Request_FileSending
    {
        public int uFuncID;
        public int nFileLength;
        public unsafe byte* pBufferIn;
    }

    public struct Krnl_Response_FileSending
    {
        public int hr;
    }

    public struct MMI_Request_FileRecvStart
    {
        public int uFuncID;
        public int nFilePathLength;//include '\0'
        public unsafe char* szFilePath;
    }

    public struct Krnl_Response_FileRecvStart
    {
        public int hr;
        public int nFileLength;
    }

    public struct MMI_Request_FileRecving
    {
        public int uFuncID;
        public int nFileOffset;
        public int nReqLength;
    }

    public struct Krnl_Response_FileRecving
    {
        public unsafe char* pBufferOut;
    }

    public struct MMI_Request_Install
    {
        public int uFuncID;
        public int nMethod;//For Test
    }

    public struct MMI_Request_GetAllFileList
    {
        public int uFuncID;
        public int nDirPathLength;
        public unsafe char* szDirPath;
    }

    public struct Krnl_Response_GetAllFileList
    {
        public int nFileListLength;
        public unsafe char* pBufferOut;
    }

    public struct MMI_Request_FileExist
    {
        public int uFuncID;
        public int nFilePathLength;
        public unsafe char* szFilePath;
    }

    public struct MMI_Request_DirExist
    {
        public int uFuncID;
        public int nDirPathLength;
        public unsafe char* szDirPath;
    }

    public struct MMI_Request_FileNew
    {
        public int uFuncID;
        public int nFilePathLength;
        public unsafe char* szFilePath;
    }

    public struct MMI_Request_FileDelete
    {
        public int uFuncID;
        public int nFilePathLength;
        public unsafe char* szFilePath;
    }

    public struct MMI_Request_FileCopy
    {
        public int uFuncID;
        public int nTwoFilePathLength;
        public unsafe char* szTwoFilePath;
    }

    public struct MMI_Request_FileMove
    {
        public int uFuncID;
        public int nTwoFilePathLength;
        public unsafe char* szTwoFilePath;
    }
    #endregion
    /// <summary>
    /// With four ints first, pBufferIn begins 16 bytes in; the dipole service passes the address of
    /// that field to KrnlAPI, so the dwSizeIn input bytes must follow the four ints directly in the
    /// received buffer.
    /// </summary>
    public struct MMI_Request_KrnlAPI
    {
        public int uFuncID;
        public int dwCode;
        public int dwSizeIn;
        public int dwSizeOut;
        public unsafe byte* pBufferIn;
    }
    public struct Krnl_Response_KrnlAPI
    {
        /// <summary>
        /// The dipole service builds this reply as a four-byte hr followed directly by dwSizeOut
        /// output bytes, writing at offset 4 rather than through the pointer field.
        /// </summary>
        public int hr;
        public unsafe byte* pBufferOut;
    }


}
