/*
 * Wraps one TCP link to a remote CNC controller and turns its library calls into short status
 * codes, strings and arrays for a UI. It covers machine identity, run state, coordinates, alarms,
 * workpiece frames, macro variables, parameters, PLC memory, tool offsets, file transfers, field
 * devices, data sampling and event listeners. Connect creates the link handle in m_TCPClientLink,
 * and nearly every other member passes that handle to the static RemoteCnc and OcApiTCP helpers.
 * The axis layout is read once from CNC parameters and state and cached in private fields, and
 * ClearCache drops those caches. File uploads and downloads run asynchronously, and their event
 * handlers fill progress, error and done fields that the caller polls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.RemoteCnc;
using static Calleno.OpenCNC.OcApiTCP;
using Calleno.OpenCNC.Cnc;

using System.IO;

namespace Calleno.Remote
{
    /// <summary>
    /// One instance owns one link handle plus its cached machine data. Most getters go over the
    /// network on every access unless they cache a value. Members that read axis data rebuild the
    /// cached axis tables on first use, so the first read after Connect or ClearCache makes many
    /// parameter requests.
    /// </summary>
    internal class CallenoRemoteObj : IDisposable
    {
        /// <summary>
        /// The CNC's max USB disk number.
        /// </summary>
        private const int USB_Count = 9;
        /// <summary>
        /// TCP/IP timeout (useless when using CSharp).
        /// </summary>
        private const uint TIMEOUT = 1000;

        /// <summary>
        /// default CNC temp directory for WinCE
        /// </summary>
        private const string WINCE_SERVER_TMP_DIR = "\\DiskC\\ServerTmp\\";

        /// <summary>
        /// default CNC temp directory for win32
        /// </summary>
        private const string WIN32_SERVER_TMP_DIR = "C:\\ServerTmp\\Tmp\\";

        /// <summary>
        /// This class defines the error code that library would return.
        /// </summary>
        public enum ErrorCode : int
        {
            /// <summary>
            /// 功能不支持
            /// </summary>
            NotSupported = -18,
            /// <summary>
            /// 网络通信错误
            /// </summary>
            ProtocolError = -17,
            /// <summary>
            /// 网络JAM住
            /// </summary>
            SocketError = -16,
            /// <summary>
            /// File exist but invalid.
            /// </summary>
            DLLFileError = -15,
            /// <summary>
            /// No any file in USB device
            /// </summary>
            USBEmpty = -14,
            /// <summary>
            /// No any USB device
            /// </summary>
            NoUSB = -13,

            /// <summary>
            /// Values -3 to -5 and -9 to -12 have no member here, so a cast from those numbers
            /// prints as a plain integer.
            /// </summary>
            HandleNumberError = -8,

            /// <summary>
            /// Not match between CNC and library.
            /// CNC and library version are mismach.
            /// </summary>
            VersionMismach = -7,
            /// <summary>
            /// Library is abnormal state.
            /// </summary>
            AbnormalLibraryState = -6,
            /// <summary>
            /// Receive some request but don't response
            /// </summary>
            RestOrStopRequest = -2,
            /// <summary>
            /// CNC is busy now.
            /// </summary>
            CNCBusy = -1,


            /// <summary>
            /// Every short-returning method in this class uses 0 for success, whether it returns
            /// this member or a literal 0.
            /// </summary>
            NormalTermination = 0,
            ErrorFunctionNotExecuted = 1,
            ErrorDataBlockLength = 2,
            ErrorDataNumber = 3,
            ErrorDataAttribute = 4,
            ErrorData = 5,
            ErrorNoOption = 6,
            ErrorWriteProtection = 7,
            ErrorMemoryOverflow = 8,
            ErrorCNCParameter = 9,
            ErrorBufferEmptyOrFull = 10,
            ErrorPathNumber = 11,
            ErrorCNCMode = 12,
            ErrorCNCExecutionReject = 13,
            ErrorDataServer = 14,
            ErrorAlarm = 15,
            ErrorStop = 16,
            ErrorDataProtection = 17,
            // Error code of CallenoRemote
            /// <summary>
            /// Not found the specific dipole name.
            /// </summary>
            ErrorNotFoundMachineID = 18,
            /// <summary>
            /// No any File.
            /// </summary>
            ErrorNoOut = 19,
            /// <summary>
            /// Timeout
            /// </summary>
            ErrorTimeOut = 20
        }

        /// <summary>
        /// Represents the library variable type.
        /// </summary>
        private enum PLCDataType : int
        {
            /// <summary>
            /// GetPLCType returns these values cast to short. -1 means the address letter is not
            /// one of I, O, C, S, A or R.
            /// </summary>
            Unknown = -1,
            Byte = 0, // char
            Short = 1,
            Int = 2 // int
        }
        /// <summary>
        /// Enable Axes List
        /// </summary>
        private String[] m_SupportAxisName = null;

        /// <summary>
        /// 刀補長度, 這個值會判斷isLatheMachine情況, 這個情況不會改，所以一開始就判斷了
        /// </summary>
        private short m_nToolOffetLength = 0;

        #region Used for FileUpload
        /// <summary>
        /// Created on demand by FileUpload and set back to null by the Stopped handler. Each new
        /// upload after a finished one therefore builds a fresh FileSend and attaches both handlers
        /// again.
        /// </summary>
        private OcApiTCP.FileSend m_FileUpload;

        /// <summary>
        /// True while idle. FileUpload sets it to false just before starting, and the Stopped
        /// handler sets it to true after it has written the error code. FileUpload itself does not
        /// set it back when Start returns false.
        /// </summary>
        private bool m_FileUploadDone = true; // Dipole specialized

        /// <summary>
        /// Written by the EventUpdate handler from the library's total, cast to uint, and reset to
        /// 0 when each upload starts.
        /// </summary>
        private uint m_nUploadTotalProgress = 0;

        /// <summary>
        /// Bytes or steps done so far, as reported by EventUpdate. Reset to 0 when each upload
        /// starts.
        /// </summary>
        private uint m_nUploadCurrentProgress = 0;

        /// <summary>
        /// *UI will check the ErrorNo when FileUploadDone = true*
        /// </summary>
        private short m_FileUploadErrorCode = 0;

        /// <summary>
        /// *UI will sets this value before call APIs*
        /// </summary>
        private OcApiTCP.TModifyMethods m_FileuploadModifyMethods = 0;
        #endregion

        #region Used for FileDownload
        /// <summary>
        /// Lifecycle matches m_FileUpload: created by FileDownload and released to null in the
        /// download Stopped handler.
        /// </summary>
        private OcApiTCP.FileDownload m_FileDownload;

        /// <summary>
        /// False from the moment FileDownload calls Start until the Stopped handler has stored the
        /// error code.
        /// </summary>
        private bool m_FileDownloadDone = true; //Dipole specialized

        /// <summary>
        /// Holds NormalTermination or SocketError after a download stops. It is reset to
        /// NormalTermination when a download starts.
        /// </summary>
        private short m_FileDownloadErrorCode = 0;

        /// <summary>
        /// Updated from the download EventUpdate callback.
        /// </summary>
        private uint m_nDownloadCurrentProgress = 0;

        /// <summary>
        /// Total reported by the download EventUpdate callback, and 0 before the first update.
        /// </summary>
        private uint m_nDownloadTotalProgress = 0;
        #endregion

        #region Used for DipoleUSB

        /// <summary>
        /// Stays null until checkAllUSBExist runs. GetUSBDirFileInfo indexes it directly, so
        /// IsUSBExist has to be called before any USB listing.
        /// </summary>
        private Boolean[] isUSBExist = null; //Dipole specialized

        #endregion

        #region Make CNC object isn't disposed
        /// <summary>
        /// Recently catch continuous event
        /// </summary>
        private int m_nRetryNo = 0; //Dipole specialized

        /// <summary>
        /// Don't allow GC automatic recovery object
        /// </summary>
        private OcApiTCP.RetryingEventHandler m_TCPRetrying; //Dipole specialized
        #endregion


        #region FileUpload
        /// <summary>
        /// Determine whether file transfers is finishd
        /// </summary>
        public bool FileUploadDone
        {
            get
            {
                return this.m_FileUploadDone;
            }
        }

        /// <summary>
        /// Only meaningful once FileUploadDone is true. It is NormalTermination when both the
        /// transfer and the MultiTCPInstall step returned 0, and SocketError otherwise.
        /// </summary>
        public short FileUploadErrorCode
        {
            get
            {
                return this.m_FileUploadErrorCode;
            }
        }
        /// <summary>
        /// Public setters exist, but the upload event handler overwrites these values on each
        /// progress callback.
        /// </summary>
        public uint FileUploadTotalProgress { get => m_nUploadTotalProgress; set => m_nUploadTotalProgress = value; }
        public uint FileUploadCurrentProgress { get => m_nUploadCurrentProgress; set => m_nUploadCurrentProgress = value; }
        #endregion

        #region FileDownload

        /// <summary>
        /// Poll this after DownloadNCFile, DownloadLadderFile or DownloadWorkRecord. Each of them
        /// only starts the transfer.
        /// </summary>
        public bool FileDownloadDone
        {
            get
            {
                return this.m_FileDownloadDone;
            }
        }

        /// <summary>
        /// Unlike uploads, a download has no install step, so this reflects only the transfer
        /// result.
        /// </summary>
        public short FileDownloadErrorCode
        {
            get
            {
                return this.m_FileDownloadErrorCode;
            }
        }

        /// <summary>
        /// Both values are cast from the library's Int32 callback arguments, so a negative value
        /// reported there would wrap to a large uint.
        /// </summary>
        public uint FileDownloadTotalProgress { get => m_nDownloadTotalProgress; set => m_nDownloadTotalProgress = value; }
        public uint FileDownloadCurrentProgress { get => m_nDownloadCurrentProgress; set => m_nDownloadCurrentProgress = value; }
        #endregion

        #region 清除快取
        /// <summary>
        /// 為了要可以重連，所以需要流出這可能性
        /// </summary>
        /// <returns></returns>
        public short ClearCache()
        {
            try
            {
                // Every lazily cached value is dropped so that the next access reads it again from
                // the controller, for example after reconnecting to another machine.
                // m_szEncryptPassSeed is not cleared here and keeps its earlier value.
                this.m_nToolOffetLength = 0;
                this.m_CNCModel = null;
                this.m_MachineType = null;
                this.m_SerialNo = null;
                this.m_MainBoardPlatformName = null;
                this.m_szCncOption = null;
                this.m_SupportAxisName = null;
                this.m_EnableAxisMappingID = null;
                this.m_PrAxisCorrespond = null;
                this.m_PrAxisName = null;
                this.m_PrAxisType = null;
                this.m_PrAxisGroup = null;
                this.m_AxisDecPoint = null;
                this.m_AllAxisName = null;
                this.m_LatheToolAxisMappingID = null;
                // The list is emptied before the reference is dropped. The MacroScope getter
                // rebuilds the same three ranges on its next access.
                if (this.m_MacroScope != null)
                    this.m_MacroScope.Clear();
                this.m_MacroScope = null;
            }
            catch
            {
                // Any exception during clearing is reported as -1. The fields already cleared
                // before the exception stay cleared.
                return -1;
            }
            return 0;
        }
        #endregion

        #region General

        /// <summary>
        /// Get the machine model.
        /// </summary>
        public string CncModel
        {
            get
            {
                // A null result from OptionProtect.Model leaves the field null, so the next access
                // asks the controller again.
                if (m_CNCModel == null)
                {
                    m_CNCModel = OptionProtect.Model(m_TCPClientLink);
                }
                return m_CNCModel;
            }
        }
        
        /// <summary>
        /// 启用轴数目 Get the currently enabled axes.
        /// </summary>
        public short EnableAxes
        {
            get
            {
                // The count is the length of the cached enabled-axis ID list. The first use builds
                // that list from parameters 21 and 321 for every axis up to MaxAxes.
                return (short)(this.EnableAxisMappingID.Length);
            }
        }
        /// <summary>
        /// 总轴数目  Get max axes number
        /// </summary>
        public short MaxAxes
        {
            get
            {
                // Not cached: each access is a network call. EnableAxisMappingID evaluates it in
                // its loop condition, so that loop queries it once per iteration.
                return (short)(OptionProtect.getEnabledAxes(m_TCPClientLink));
            }
        }

        /// <summary>
        /// Get the machine model identify
        /// </summary>
        public String MachineType
        {
            get
            {
                if (m_MachineType == null)
                {
                    // The tool-offset members compare this value, upper-cased, against "LATHE" and
                    // "MILL". It stays cached until ClearCache.
                    m_MachineType = OptionProtect.Machine(m_TCPClientLink);
                }
                return m_MachineType;
            }
        }

        /// <summary>
        /// CNC version.
        /// </summary>
        public String CNCVer
        {
            get
            {
                // The first entry of the version list is taken as the CNC version.
                TVersionInfo[] versionInfoList = RemoteCnc.GetVersionInfo(this.m_TCPClientLink);
                if (versionInfoList == null)
                    return "";
                TVersionInfo cncVersion = versionInfoList[0];
                var result = cncVersion.nFileMajorPart + "." + cncVersion.nFileMinorPart + "." + cncVersion.nFileBuildPart;
                if (cncVersion.nFilePrivatePart > 0)
                    result += "." + cncVersion.nFilePrivatePart;
                return result;
            }
        }

        /// <summary>
        /// CNC's number.
        /// </summary>
        public String SeriesNo
        {
            get
            {
                if (m_SerialNo == null)
                {
                    // Cached after the first non-null read, like the model and machine type.
                    m_SerialNo = OptionProtect.SerialNo(m_TCPClientLink);
                }
                return m_SerialNo;
            }
        }

        /// <summary>
        /// 被啟用的軸Name
        /// </summary>
        public String[] SupportAxisName
        {
            get
            {
                // Built once from the enabled axis IDs in ascending order, so index i here lines
                // up with index i of every coordinate, unit and workpiece array. For example,
                // enabled IDs {0, 1, 3} with names X, Y, A give ["X", "Y", "A"].
                if(m_SupportAxisName == null)
                {
                    m_SupportAxisName = new String[this.EnableAxes];
                    for (int nAxisIndex = 0; nAxisIndex < this.EnableAxes; nAxisIndex++)
                    {
                        m_SupportAxisName[nAxisIndex] = this.AllAxisName[this.EnableAxisMappingID[nAxisIndex]];
                    }
                }
                return m_SupportAxisName;
            }
        }
        

        /// <summary>
        /// Get the remote main board name.
        /// </summary>
        public string MainBoardPlatformName
        {
            get
            {
                if (m_MainBoardPlatformName == null)
                {
                    // Please NOT excute in CNC mainthread. It will cause CNC respone slowly.
                    m_MainBoardPlatformName = Hardware.MainBoardPlatformName(m_TCPClientLink);
                }
                return m_MainBoardPlatformName;
            }
        }

        /// <summary>
        /// Check the OPTION flag in the server side whether it's on or not.
        /// </summary>
        public String CncOption
        {
            get
            {
                // Options are numbered from 1 to the reported count, and each enabled number is
                // added followed by a space. For example, five options with 2 and 4 enabled give
                // "2 4 ". Because the field becomes "" before the loop, a result with no enabled
                // options is cached and not asked for again.
                if (m_szCncOption == null)
                {
                    m_szCncOption = "";
                    int OptionNumber = OptionProtect.getNumOfOption(m_TCPClientLink);
                    for (int i = 1; i <= OptionNumber; i++)
                    {
                        if (OptionProtect.isOptionEnabled(m_TCPClientLink, i) == EOptionStatus.OS_ENABLED)
                        {
                            m_szCncOption += i.ToString() + " ";
                        }
                    }
                }
                return m_szCncOption;
            }
        }

        /// <summary>
        /// Raw status codes returned by UseTime.Status. GetStatusMeaning turns them into labels.
        /// </summary>
        private enum EUTStatusCode
        {
            DT_NoTimeLimit = 0,
            DT_ModifyTime = 2,
            DT_TimeOut = 3,
            DT_CountDown = 4,
            DT_InTimeLimit = 100
        }
        /// <summary>
        /// 使用時間狀態
        /// 如果發生錯誤回傳 -1
        /// </summary>
        public int TimeStatus
        {
            get
            {
                int iRtn;
                try
                {
                    // Any exception from the library becomes -1. That value matches no
                    // EUTStatusCode member, so GetStatusMeaning reports it as "error".
                    iRtn = UseTime.Status(m_TCPClientLink);
                }
                catch
                {
                    return -1;
                }
                return iRtn;
            }
        }

        /// <summary>
        /// 使用時間剩餘時間
        /// 如果發生錯誤回傳 -1
        /// </summary>
        public int TimeRemain
        {
            get
            {
                int iRtn;
                try
                {
                    // Same pattern as TimeStatus: any exception becomes -1, so -1 cannot be told
                    // apart from a real remaining value of -1.
                    iRtn = UseTime.TimeRemain(m_TCPClientLink);
                }
                catch
                {
                    return -1;
                }
                return iRtn;
            }
        }

        /// <summary>
        /// 使用時間設定
        /// 如果發生錯誤回傳 -1
        /// </summary>
        public int TimeSet
        {
            get
            {
                int iRtn;
                try
                {
                    // GetEndDate takes this value as its timeSet argument.
                    iRtn = UseTime.TimeSet(m_TCPClientLink);
                }
                catch
                {
                    return -1;
                }
                return iRtn;
            }
        }

        /// <summary>
        /// 使用時間開始時間
        /// 如果發生錯誤回傳 -1
        /// </summary>
        public int TimeStart
        {
            get
            {
                int iRtn;
                try
                {
                    // The packed value decoded by GetLongToDate and GetEndDate.
                    iRtn = UseTime.TimeStart(m_TCPClientLink);
                }
                catch
                {
                    return -1;
                }
                return iRtn;
            }
        }

        /// <summary>
        /// Cache for PassSeed. ClearCache leaves it alone, so it survives reconnection.
        /// </summary>
        private string m_szEncryptPassSeed = null;
        /// <summary>
        /// 時間密碼亂數
        /// </summary>
        public string PassSeed
        {
            get
            {
                // The field is set to "" before the library call. A seed of five characters or
                // fewer therefore leaves "" cached, and later reads return "" without asking the
                // controller again.
                if (m_szEncryptPassSeed == null)
                {
                    m_szEncryptPassSeed = "";
                    string szPass = UseTime.PassSeed(m_TCPClientLink);
                    if (szPass.Length <= 5)
                        return "";
                    // A fixed ASCII key and IV feed the shared TripleDES helper, so the same four
                    // seed characters always give the same output.
                    byte[] byteKEY = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");//加密key
                    byte[] byteIV = System.Text.Encoding.ASCII.GetBytes("IV_PLACE");//加密IV
                    MMICommon.TripleDES.TripleDESKey Key = new MMICommon.TripleDES.TripleDESKey();
                    Key.byteIV = byteIV;
                    Key.byteKEY = byteKEY;
                    // Only the first four characters of the seed are encrypted. The rest is
                    // ignored.
                    string szEncryptPassSeed = szPass.Substring(0, 4);
                    byte[] resultArray = MMICommon.TripleDES.EncryptStringToBytes(szEncryptPassSeed, Key);
                    // BitConverter writes upper-case hex pairs joined by dashes, and removing the
                    // dashes leaves plain hex. For example, bytes 0x1A, 0x2B become "1A2B".
                    m_szEncryptPassSeed = BitConverter.ToString(resultArray).Replace("-", "");
                }
                return m_szEncryptPassSeed;
            }
        }

        /// <summary>
        /// UseTime._Status() 的意義對照表
        /// </summary>
        /// <param name="timeStatus"></param>
        /// <returns></returns>
        public string GetStatusMeaning(int timeStatus)
        {
            // Maps raw status codes to labels. Codes 3 and 4 share the "DT_TimeOut" label, and any
            // code not listed, including the -1 that TimeStatus returns on failure, gives "error".
            switch (timeStatus)
            {
                case (int)EUTStatusCode.DT_NoTimeLimit:
                    return "DT_NoTimeLimit";
                case (int)EUTStatusCode.DT_ModifyTime:
                    return "DT_ModifyTime";
                case (int)EUTStatusCode.DT_TimeOut:
                case (int)EUTStatusCode.DT_CountDown:
                    return "DT_TimeOut";
                case (int)EUTStatusCode.DT_InTimeLimit:
                    return "DT_TimeOut";
                default:
                    return "error";
            }
        }

        public string GetLongToDate(int timeStart)
        {
            // timeStart packs four fields. Bits 24 to 31 hold the year offset from 1900. Bits 20
            // to 23 hold the month, zero-based, so 0 prints as 1. Bits 15 to 19 hold the day. Bits
            // 0 to 14 hold the field that GetEndDate passes on as nYd.
            int nY = (int)(timeStart & 0xFF000000) >> 24;
            // For example, month field 4 prints as month 5, and year field N prints as N + 1900.
            int nM = (timeStart & 0x00F00000) >> 20;
            int nD = (timeStart & 0x000F8000) >> 15;
            nY += 1900;
            nM += 1;
            string strDate;
            try
            {
                strDate = nY + "/" + nM + "/" + nD;
            }
            catch
            {
                strDate = "";
            }
            return strDate;
        }

        public string GetEndDate(int timeStart, int timeSet)
        {
            // Decodes the same fields as GetLongToDate but passes the year offset and the
            // zero-based month on unchanged. UseTimeEndDay adds 1900 and 1 itself after its
            // calendar walk.
            int nY = (int)(timeStart & 0xFF000000) >> 24;
            int nM = (timeStart & 0x00F00000) >> 20;
            int nD = (timeStart & 0x000F8000) >> 15;
            // The low 15 bits go to UseTimeEndDay as nYd, which it subtracts from the day total.
            int nYd = timeStart & 0x00007FFF;
            string strEndDay = UseTimeEndDay(nY, nM, nD, nYd, timeSet);
            return strEndDay;
        }

        //計算將要結束的日曆
        private string UseTimeEndDay(int nY, int nM, int nD, int nYd, int nDeadLineTime)
        {
            //每月日期
            int[] iMthDays = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            //總共剩餘天數
            int nTotalHours = nDeadLineTime / 24;
            //扣除一年產生的天數
            nTotalHours = nTotalHours - nYd - (nY * 366);

            // For example, nY 0, nM 0, nD 10, nYd 0 and 720 hours give 30 days, so nD becomes 40.
            // The loop takes 31 days for month index 0, leaving day 9 in month index 1, where it
            // stops.
            nD += nTotalHours;
            string strResult; //計算結果
            try
            {
                while (nD > 0)
                {
                    //大於12個月 即等同於多一年
                    if (nM >= 12)
                    {
                        if (nD > 1)
                        {
                            nY++;
                            nM -= 12;
                            nD--;
                        }
                        else
                        {
                            nM--;
                            nD = iMthDays[nM];
                        }
                    }

                    //小於該月份日做多一個月處理
                    if (nD <= iMthDays[nM])
                        break;
                    nD -= iMthDays[nM];
                    // nY is an offset from 1900, and 1900 is divisible by 4, so nY % 4 picks the
                    // same years as the full year % 4. February then costs one extra day, but only
                    // when more than one day is left.
                    if (nM == 1 && (nY % 4) == 0)
                    {//扣掉一天，因每閏年月多一天 
                        if (nD > 1)
                        {
                            nD -= 1;
                            nM += 1;
                        }
                    }
                    else
                        nM += 1;
                }

                //大於12個月 即等同於多一年
                if (nM >= 12)
                {
                    if (nD > 1)
                    {
                        nY++;
                        nM -= 12;
                        nD--;
                    }
                    else
                    {
                        nM--;
                        nD = iMthDays[nM];
                    }
                }
                nY += 1900;
                nM += 1;
                strResult = nY + "/" + nM + "/" + nD;
            }
            catch
            {
                strResult = "";
            }
            return strResult;
        }

        /// <summary>
        /// 如果發生錯誤回傳 Error code
        /// </summary>
        /// <param name="nResult"></param>
        /// <param name="szCncData"></param>
        /// <returns></returns>
        public short RequestUTChannel(string szToken, out int nResult, out string szCncData)
        {
            // The outputs are preset so they are defined even when the library throws. Any
            // exception maps to NotSupported. Otherwise the method returns 0 no matter what
            // nResult holds, and only the caller can interpret nResult.
            szCncData = "";
            nResult = 0;
            try
            {
                nResult = Calleno.OpenCNC.RemoteCnc.UseTime.RequestUTChannel(m_TCPClientLink, szToken, out szCncData);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.NotSupported;
            }
            return 0;
        }

        /// <summary>
        /// 如果發生錯誤回傳 Error code
        /// </summary>
        /// <param name="szDeviceID"></param>
        /// <param name="nState"></param>
        /// <returns></returns>
        public short GetUTChannelState(string szDeviceID, out int nState)
        {
            // Returns 0 whenever the call did not throw. The channel state itself arrives in
            // nState.
            nState = 0;
            try
            {
                nState = Calleno.OpenCNC.RemoteCnc.UseTime.GetUTChannelState(m_TCPClientLink, szDeviceID);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.NotSupported;
            }
            return 0;
        }

        /// <summary>
        /// 如果發生錯誤回傳 Error code
        /// </summary>
        /// <param name="szPassWord"></param>
        /// <param name="nResult"></param>
        /// <returns></returns>
        public short SetCncUseTime(string szPassWord, out int nResult)
        {
            // Success here only means the call completed. The library's own verdict on the
            // password comes back in nResult.
            nResult = 0;
            try
            {
                nResult = UseTime.SetCncUseTime(m_TCPClientLink, szPassWord);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.NotSupported;
            }
            return 0;
        }

        /// <summary>
        /// 獲取遠端時間
        /// </summary>
        /// <param name="remoteTime"></param>
        /// <returns></returns>
        public short GetRemoteSysTime(out DateTime remoteTime)
        {
            // Preset to the local clock, so on failure the caller still receives the host time
            // together with VersionMismach.
            remoteTime = DateTime.Now;
            try
            {
                RemoteTime cncTime = new RemoteTime();
                RemoteCnc.GetRemoteDate(m_TCPClientLink, ref cncTime);
                // The DateTime constructor throws on out-of-range fields, such as month 0, and
                // that lands in the catch as VersionMismach.
                remoteTime = new DateTime(cncTime.nYear, cncTime.nMonth, cncTime.nDay, cncTime.nHour, cncTime.nMinute, cncTime.nSecond);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            return 0;
        }

        /// <summary>
        /// 設定Cnc日期
        /// </summary>
        /// <param name="Year"></param>
        /// <param name="Month"></param>
        /// <param name="Day"></param>
        /// <returns></returns>
        public short SetRemoteDate(int Year, int Month, int Day)
        {
            // An exception and a false result both map to VersionMismach, so the caller cannot
            // tell them apart. Date and time are set by separate calls.
            bool bResult = false;
            try
            {
                bResult = RemoteCnc.SetRemoteDate(m_TCPClientLink, Year, Month, Day);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            if (!bResult)
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            return 0;
        }

        /// <summary>
        /// 設定Cnc時間
        /// </summary>
        /// <param name="Hour"></param>
        /// <param name="Minute"></param>
        /// <param name="Second"></param>
        /// <returns></returns>
        public short SetRemoteTime(int Hour, int Minute, int Second)
        {
            // Same result mapping as SetRemoteDate. Setting a full timestamp takes both calls.
            bool bResult = false;
            try
            {
                bResult = RemoteCnc.SetRemoteTime(m_TCPClientLink, Hour, Minute, Second);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            if (!bResult)
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            return 0;
        }

        /// <summary>
        /// 取得CNC裡 CNC_GET_DIRS "NcFiles"路徑的可用空間(單位byte)
        /// </summary>
        /// <param name="CncFreeSpace"></param>
        /// <returns></returns>
        public short GetCncFreeSpace(out long CncFreeSpace)
        {
            // The value is in bytes. NcFreeSpace returns the same figure divided by 1024.
            CncFreeSpace = 0;
            try
            {
                CncFreeSpace = RemoteCnc.GetCncFreeSpace(m_TCPClientLink);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.NotSupported;
            }
            return 0;
        }

        /// <summary>
        /// 取得CNC裡 DiskPath 路徑的可用空間(單位byte)
        /// </summary>
        /// <param name="DiskPath">Ex: "C:\\"、"DiskC"、"DiskD"、"DISKV"</param>
        /// <param name="DiskFreeSpace"></param>
        /// <returns></returns>
        public short GetDiskFreeSpace(string DiskPath, out long DiskFreeSpace)
        {
            // A result of exactly 0 bytes is reported as VersionMismach, the same as an exception,
            // so a completely full disk is indistinguishable from a failed call.
            DiskFreeSpace = 0;
            try
            {
                DiskFreeSpace = RemoteCnc.GetDiskFreeSpace(m_TCPClientLink, DiskPath);
            }
            catch
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            if (DiskFreeSpace == 0)
            {
                return (short)CallenoRemoteObj.ErrorCode.VersionMismach;
            }
            return 0;
        }

        /// <summary>
        /// Get the state of main program.                狀態中的執行中主程式名稱
        /// </summary>
        public String MainProg
        {
            get
            {
                try
                {

                    // On an exception the literal text "VersionMismach" is returned as if it were
                    // a program name.
                    return State.CurrentMainProgram(m_TCPClientLink);
                }
                catch
                {
                    return "VersionMismach";
                }
            }
        }

        /// <summary>
        /// Get the state of current running program.     狀態中的執行中程式名稱
        /// </summary>
        public String CurProg
        {
            get
            {
                try
                {

                    // UploadNCFile and DelCncFile compare this name with a file name. If the read
                    // fails, the returned "VersionMismach" text matches no real file, so their
                    // running-program check does not block.
                    return State.CurrentProgram(m_TCPClientLink);
                }
                catch
                {
                    return "VersionMismach";
                }
            }
        }

        /// <summary>
        /// Get the sequence number of current running program.   狀態中的執行中程式行號
        /// </summary>
        public Int32 CurSeq
        {
            get
            {
                // No exception handling: failures from State.GetValue reach the caller.
                return State.GetValue(m_TCPClientLink, (int)EStateIndex.CURSEQ);
            }
        }

        /// <summary>
        /// Get the state of current mode.                      狀態中的模式
        /// </summary>
        public String Mode
        {
            get
            {
                // The mode is cast from a raw state value. Any value not listed gives "".
                ECncMode CurMode = (ECncMode)State.GetValue(m_TCPClientLink, (int)EStateIndex.CUR_MODE);
                switch (CurMode)
                {
                    case ECncMode.AUTO:
                        return "AUTO";
                    case ECncMode.EDIT:
                        return "EDIT";
                    case ECncMode.HOME:
                        return "HOME";
                    case ECncMode.INCJOG:
                        return "INCJOG";
                    case ECncMode.JOG:
                        return "JOG";
                    case ECncMode.MDI:
                        return "MDI";
                    case ECncMode.MPG:
                        return "MPG";
                    case ECncMode.NULLMODE:
                        return "NULL";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Get the state of main program.                狀態中的執行狀態
        /// </summary>
        public String Status
        {
            get
            {
                // "START" is the label UploadNCFile and DelCncFile check before touching a file.
                // Unknown values give "****".
                ECncStatus Status = (ECncStatus)State.GetValue(m_TCPClientLink, (int)EStateIndex.CUR_STATE);
                switch (Status)
                {
                    case ECncStatus.CST_STOP:
                        return "STOP";
                    case ECncStatus.START:
                        return "START";
                    case ECncStatus.FEEDHOLD:
                        return "FEEDHOLD";
                    case ECncStatus.READY:
                        return "READY";
                    case ECncStatus.NOTREADY:
                        return "NOTREADY";
                    default:
                        return "****";
                }
            }
        }

        /// <summary>
        /// Get the state of axis decimal point.
        /// </summary>
        public Int16 DecPoint
        {
            get
            {
                // One decimal-point count for the whole machine, used by FeedrateActual and
                // SetRelativPosition. The coordinate getters use the per-axis AxisDecPoint
                // instead.
                return (Int16)State.GetValue(m_TCPClientLink, (int)EStateIndex.RESOLUTION);
            }
        }

        /// <summary>
        /// Get the state of all axes unit.
        /// </summary>
        public String[] Unit
        {
            get
            {
                // PrAxisType is indexed by axis ID. A type of zero or less counts as linear and
                // shows mm or inch from the INCHMM state (0 means mm). Any positive type is
                // reported as "ang". INCHMM is read once per call.
                String[] axesUnit = new String[EnableAxes];
                int Inchmm = State.GetValue(m_TCPClientLink, (int)EStateIndex.INCHMM);
                for (int axesIndex = 0; axesIndex < this.EnableAxes; axesIndex++)
                {
                    if (this.PrAxisType[this.EnableAxisMappingID[axesIndex]] <= 0)
                    {
                        axesUnit[axesIndex] = ((Inchmm == 0) ? "mm" : "inch");
                    }
                    else
                    {
                        axesUnit[axesIndex] = "ang";    //ang -> angle
                    }

                }
                return axesUnit;
            }
        }

        /// <summary>
        /// Get machine coordinate value
        /// </summary>
        public float[] MachineCoordinate
        {
            get
            {
                // The dump covers raw values for axis IDs 0 up to the highest enabled ID, and only
                // enabled IDs are picked out. Each raw integer is divided by 10 to the axis's
                // decimal-point count. For example, raw 123456 with 3 decimals gives 123.456.
                float[] MachCoord = new float[EnableAxes];
                int[] cncMachCoord = State.Dump(m_TCPClientLink, (int)EStateIndex.MACHCOORD, MaxUsedAxisID + 1);
                if (cncMachCoord == null)
                {
                    // If the dump fails, a zero-filled array of EnableAxes entries comes back, so
                    // callers cannot tell this from all axes being at zero.
                    return MachCoord;
                }
                for (int axesIndex = 0; axesIndex < EnableAxes; axesIndex++)
                {
                    MachCoord[axesIndex] = cncMachCoord[(int)EnableAxisMappingID[axesIndex]] / (float)Math.Pow(10, (double)(AxisDecPoint[(int)EnableAxisMappingID[axesIndex]]));
                }
                return MachCoord;
            }
        }

        /// <summary>
        /// Get absolute coordinate value
        /// </summary>
        public float[] AbsoluteCoordinate
        {
            get
            {
                float[] AbsCoord = new float[EnableAxes];
                // Same scaling and axis selection as MachineCoordinate, applied to the absolute
                // coordinate block.
                int[] cncAbsCoord = State.Dump(m_TCPClientLink, (int)EStateIndex.ABSCOORD, MaxUsedAxisID + 1);
                if (cncAbsCoord == null)
                {
                    return AbsCoord;
                }
                for (int axesIndex = 0; axesIndex < EnableAxes; axesIndex++)
                {
                    AbsCoord[axesIndex] = cncAbsCoord[(int)EnableAxisMappingID[axesIndex]] / (float)Math.Pow(10, (double)(AxisDecPoint[(int)EnableAxisMappingID[axesIndex]]));
                }
                return AbsCoord;
            }
        }

        /// <summary>
        /// Get relative coordinate value
        /// </summary>
        public float[] RelativeCoordinate
        {
            get
            {
                float[] RelCoord = new float[EnableAxes];
                // Same scaling and axis selection as MachineCoordinate, applied to the relative
                // coordinate block.
                int[] cncRelCoord = State.Dump(m_TCPClientLink, (int)EStateIndex.RELCOORD, MaxUsedAxisID + 1);
                if (cncRelCoord == null)
                {
                    return RelCoord;
                }
                for (int axesIndex = 0; axesIndex < EnableAxes; axesIndex++)
                {
                    RelCoord[axesIndex] = cncRelCoord[(int)EnableAxisMappingID[axesIndex]] / (float)Math.Pow(10, (double)(AxisDecPoint[(int)EnableAxisMappingID[axesIndex]]));
                }
                return RelCoord;
            }
        }

        /// <summary>
        /// Get the distance to go.                         殘距
        /// </summary>
        public float[] DistanceCoordinate
        {
            get
            {
                float[] DistCoord = new float[EnableAxes];
                // Same scheme as MachineCoordinate, applied to the remaining distance of the
                // current move.
                int[] cncDistCoord = State.Dump(m_TCPClientLink, (int)EStateIndex.DISTCOORD, MaxUsedAxisID + 1);
                if (cncDistCoord == null)
                {
                    return DistCoord;
                }
                for (int axesIndex = 0; axesIndex < EnableAxes; axesIndex++)
                {
                    DistCoord[axesIndex] = cncDistCoord[(int)EnableAxisMappingID[axesIndex]] / (float)Math.Pow(10, (double)(AxisDecPoint[(int)EnableAxisMappingID[axesIndex]]));
                }
                return DistCoord;
            }
        }

        /// <summary>
        /// Get the override of feedrate.
        /// </summary>
        public float FeedrateOverride
        {
            get
            {
                // The raw override value is returned as a float with no scaling.
                return (float)State.GetValue(m_TCPClientLink, (int)EStateIndex.FEEDRATE_OVERRIDE);
            }
        }

        /// <summary>
        /// Get the override of spindle.
        /// </summary>
        public float SpindleOverride
        {
            get
            {
                return (float)State.GetValue(m_TCPClientLink, (int)EStateIndex.SPINDLE_OVERRIDE);
            }
        }

        /// <summary>
        /// Get the actual value of feedrate. It should be set to PLC.                //把讀寫3000的數據轉成讀700
        /// </summary>
        public float FeedrateActual
        {
            get
            {
                // Register R700 holds the feedrate as an integer scaled by DecPoint. For example,
                // 150000 with DecPoint 3 gives 150.0.
                float feedrate = (float)PLC.RRegister.GetValue(m_TCPClientLink, 700);
                feedrate /= (float)Math.Pow(10, (Double)DecPoint);
                if (State.GetValue(m_TCPClientLink, (int)EStateIndex.CURMODE) == 70)
                {
                    return feedrate;
                }
                else
                {
                    return feedrate;
                }
            }
        }

        /// <summary>
        /// Get the actual value of spindle rpm. It should be set to PLC.
        /// </summary>
        public Int32 SpindleActual
        {
            get
            {
                // Register R771, returned unscaled.
                return PLC.RRegister.GetValue(m_TCPClientLink, 771);
            }
        }

        /// <summary>
        /// Call this function to set the relative position of specific axis. 
        /// If you want to set the relative position, you have to call this method first.
        /// </summary>
        /// <param name="AxisName">The specific axis name, such as "X" and "Y".</param>
        /// <param name="Position">The position that you want to set.</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetRelativPosition(string AxisName, double Position)
        {
            // The name must exactly match an entry of AllAxisName, case included. Its index there
            // is the axis ID sent to the controller.
            int AxisNo = GetIDFromAxisName(AxisName);
            if (AxisNo < 0)
            {
                return -1;
            }

            // The position is scaled by 10 to the machine DecPoint and truncated toward zero. For
            // example, 12.3456 with DecPoint 3 becomes 12345. The result of the put call is not
            // checked, so 0 is returned once the name is found.
            State.NcPutRelativePosition(m_TCPClientLink, AxisNo, (int)(Position * Math.Pow(10, (Double)(this.DecPoint))));

            return 0;
        }

        /// <summary>
        /// Power on time.
        /// </summary>
        public Int32 PowerOnTime
        {
            get
            {    // Seconds
                return PLC.RRegister.GetValue(m_TCPClientLink, 1012);
            }
        }

        /// <summary>
        /// Accumulated attting time.
        /// </summary>
        public Int32 AccumulateCuttingTime
        {
            get
            {    // Seconds
                return PLC.RRegister.GetValue(m_TCPClientLink, 1011);
            }
        }

        /// <summary>
        /// The cutting time one cycles.
        /// </summary>
        public Int32 CuttingTimePerCycle
        {
            get
            {    // Seconds
                return PLC.RRegister.GetValue(m_TCPClientLink, 1010);
            }
        }

        /// <summary>
        /// Work time.
        /// </summary>
        public Int32 WorkTime
        {
            get
            {    // Seconds
                // The end-of-program time state minus registry value 10020.
                return State.GetValue(m_TCPClientLink, (int)EStateIndex.EOP_TIME) - RegistryVar.GetValue(m_TCPClientLink, 10020);
            }
        }

        /// <summary>
        /// Part count.
        /// </summary>
        public Int32 PartCount
        {
            get
            {
                // Part counters live in PLC registers: R1000 is the current count, R1002 the
                // required count, and R1004 the total.
                return PLC.RRegister.GetValue(m_TCPClientLink, 1000);
            }
        }

        /// <summary>
        /// Require part count.
        /// </summary>
        public Int32 RequirePartCount
        {
            get
            {
                return PLC.RRegister.GetValue(m_TCPClientLink, 1002);
            }
        }

        /// <summary>
        /// Total part count.
        /// </summary>
        public Int32 TotalPartCount
        {
            get
            {
                return PLC.RRegister.GetValue(m_TCPClientLink, 1004);
            }
        }

        /// <summary>
        /// Call this function to check whether there are any pending alarm messages in the CNC.
        /// </summary>
        public Boolean IsAlarmExist
        {
            get
            {
                // Only the pending count is read. GetPendingAlarm fetches the texts.
                return (Alarm.PendingCount(m_TCPClientLink) > 0);
            }
        }

        /// <summary>
        /// Call this function to get all pending alarm messages in the CNC.
        /// 取得警報訊息列表
        /// </summary>
        public void GetPendingAlarm(out String[] Msg, out System.DateTime[] Time)
        {
            // Exceptions here are not caught, unlike GetHistoryAlarm. When the library returns
            // null, both outputs stay null.
            TAlarmInfo[] AlarmContents = Alarm.GetPending(m_TCPClientLink);

            Msg = null;
            Time = null;

            if (AlarmContents == null)
            {
                return;
            }

            // Msg and Time are parallel arrays: entry i of each describes the same alarm.
            Msg = new String[AlarmContents.Length];
            Time = new System.DateTime[AlarmContents.Length];

            for (int AlarmIndex = 0; AlarmIndex < AlarmContents.Length; AlarmIndex++)
            {
                Msg[AlarmIndex] = this.TranslateAlarmToString(AlarmContents[AlarmIndex]);
                Time[AlarmIndex] = AlarmContents[AlarmIndex].Time;
            }
        }

        /// <summary>
        /// Returns -1 both for a null history and for any exception. After an exception mid-loop,
        /// the outputs may already be allocated and partly filled.
        /// </summary>
        public short GetHistoryAlarm(out String[] Msg, out System.DateTime[] Time)
        {
            TAlarmInfo[] AlarmContents = null;

            Msg = null;
            Time = null;
            try
            {
                AlarmContents = Alarm.GetHistory(m_TCPClientLink);

                if (AlarmContents == null)
                {
                    return -1;
                }

                Msg = new String[AlarmContents.Length];
                Time = new System.DateTime[AlarmContents.Length];

                for (int AlarmIndex = 0; AlarmIndex < AlarmContents.Length; AlarmIndex++)
                {
                    Msg[AlarmIndex] = this.TranslateAlarmToString(AlarmContents[AlarmIndex]);
                    Time[AlarmIndex] = AlarmContents[AlarmIndex].Time;
                }
            }
            catch
            {
                return -1;
            }
            return 0;
        }
        #endregion

        #region Work Piece
        /// <summary>
        /// Get all work piece coordinate name.
        /// 得到工件坐標系名稱
        /// </summary>
        /// <returns>Return all work piece coordinate name in a arrary</returns>
        public String[] GetWorkPieceCoordName()
        {
            // Returns the enabled axis names, which are the column headings for workpiece data.
            // GetWorkPieceName returns the names of the coordinate systems themselves.
            return this.SupportAxisName;
        }

        /// <summary>
        /// 得到工件名稱數組
        /// Get work piece name dirs.
        /// </summary>
        /// <param name="StartNumber">The start number of the area you want to get.</param>
        /// <param name="EndNumber">The end number of the area you want to get.</param>
        /// <returns>Return all work piece name in a arrary</returns>
        public String[] GetWorkPieceName(Int32 StartNumber, Int32 EndNumber)
        {
            // IDs map to names as follows: 0 is "EXT", 1 is "MPGShift", and 2 to 7 become G54 to
            // G59 through "G5" + (2 + ID). IDs 8 to 101 become "G54P" + (ID - 1), so 8 gives
            // "G54P7" and 101 gives "G54P100". IDs above 101 leave a null entry.
            String[] coordNameList = new String[EndNumber - StartNumber + 1];
            for (int nCoordID = StartNumber; nCoordID <= EndNumber; nCoordID++)
            {
                if (nCoordID == 0)
                    coordNameList[nCoordID - StartNumber] = "EXT";
                else if (nCoordID == 1)
                    coordNameList[nCoordID - StartNumber] = "MPGShift";
                else if (nCoordID >= 2 && nCoordID <= 7)
                    coordNameList[nCoordID - StartNumber] = "G5" + (2 + nCoordID).ToString();
                else if(nCoordID <= 101 )
                    coordNameList[nCoordID - StartNumber] = "G54P" + (nCoordID - 1).ToString();
            }
            return coordNameList;
        }

        /// <summary>
        /// Get the work piece information
        /// 得到工件坐標數組
        /// Get work piece coordinate data.
        /// </summary>
        /// <param name="StartNumber">The start number of the area you want to get.</param>
        /// <param name="EndNumber">The end number of the area you want to get.</param>
        /// <returns>Return all work piece value in a arrary</returns> 
        public float[][] GetWorkPieceData(Int32 StartNumber, Int32 EndNumber)
        {
            // Each ID makes its own frame or variable request, so a wide range costs one round of
            // network calls per coordinate system.
            float[][] workpieceDataList = new float[EndNumber - StartNumber + 1][];

            for (int nCoordID = StartNumber; nCoordID <= EndNumber; nCoordID++)
            {
                workpieceDataList[nCoordID - StartNumber] = this.GetWorkPieceData(nCoordID);
            }
            return workpieceDataList;
        }

        /// <summary>
        /// Get work piece coordinate data.
        /// 得到工件坐標
        /// </summary>
        /// <param name="CoordID">The coord ID of the area you want to get.</param>
        /// <returns>Return all work piece value in a arrary</returns> 
        public float[] GetWorkPieceData(Int32 CoordID)
        {
            // ID 0 reads frame 0. ID 1 reads the MPG shift from system variables. IDs 2 to 101
            // read frame ID - 1, so G54 (ID 2) is frame 1. Any other ID returns zeros. Frame
            // origins are copied unscaled, unlike the coordinate getters.
            float[] workpieceData = new float[EnableAxes];

            if (CoordID == 0) //EXT
            {
                TWorkpieceFrame workpiece = WorkpieceFrame.GetWorkpieceFrame(m_TCPClientLink, 0);
                for (int nAxesIndex = 0; nAxesIndex < this.EnableAxes; nAxesIndex++)
                {
                    workpieceData[nAxesIndex] = (float)(workpiece.Origin[this.EnableAxisMappingID[nAxesIndex]]);
                }
            }
            else if (CoordID == 1)   // MPGShift
            {    // "VAR_1881"
                // The dump starts at variable 1881 and is indexed by axis ID, so axis ID k sits at
                // 1881 + k. SetWorkPiece writes to the same addresses.
                object[] mpgShifList = SystemVar.Dump(m_TCPClientLink, (int)ESystemVariable.VAR, 1881, MaxUsedAxisID + 1);
                for (int nAxesIndex = 0; nAxesIndex < this.EnableAxes; nAxesIndex++)
                {
                    // Only axes whose group parameter (701 + ID) is 1 report their shift. Every
                    // other axis reports 0.
                    if (this.PrAxisGroup[(int)EnableAxisMappingID[nAxesIndex]] == 1)
                       workpieceData[nAxesIndex] = (float)Convert.ToDouble(mpgShifList[EnableAxisMappingID[nAxesIndex]]);
                    else
                        workpieceData[nAxesIndex] = 0;
                }
            }
            else if(CoordID <=101)  //G54~G59.3 Total 102
            {
                TWorkpieceFrame workpiece = WorkpieceFrame.GetWorkpieceFrame(m_TCPClientLink, CoordID - 1);
                for (int nAxesIndex = 0; nAxesIndex < this.EnableAxes; nAxesIndex++)
                {
                    workpieceData[nAxesIndex] = (float)(workpiece.Origin[this.EnableAxisMappingID[nAxesIndex]]);
                }
            }
            return workpieceData;
        }

        /// <summary>
        /// Check if the coordName is in CoordName Arrary
        /// Return -1 if it is not in the Arrary. 
        /// </summary>
        /// <param name="CoordName"></param>
        /// <returns>Return the ID in the Arrary. If not in the Arrary, return -1 </returns>
        public Int32 GetWorkPieceIDFromName(String CoordName)
        {
            // Empty names give -1 without searching. A null name throws, because Length is read
            // first.
            if (CoordName.Length <= 0)
            {
                return -1;
            }

            // The full name list starts at ID 0, so the index of a match is the workpiece ID
            // itself.
            String[] coordNameGroup = this.GetWorkPieceName(0, this.GetWorkPieceCount - 1);
            for (int i = 0; i < coordNameGroup.Length; i++)
            {
                if (coordNameGroup[i] == CoordName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Get total work piece coordinate number.
        /// 得到工件坐標系數量
        /// </summary>
        /// <returns>Return work piece coordinate number</returns>
        public Int16 GetWorkPieceCount
        {
            get
            {
                // 102 IDs, 0 through 101, matching the name and data mappings.
                return 102;
            }
        }

        /// <summary>
        /// Set the work piece coordinate data arrary by CoordName arrary
        /// </summary>
        /// <param name="CoordName">The work piece coordinate name.</param>
        /// <param name="WorkCoord">The work piece coordinate value.</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetWorkPiece(String[] CoordName, float[][] WorkCoord)
        {
            // Each pair is set on its own, and the individual results are discarded, so this
            // returns 0 even when some names are unknown. WorkCoord needs at least as many rows as
            // CoordName.
            for (int i = 0; i < CoordName.Length; i++)
            {
                SetWorkPiece(CoordName[i], WorkCoord[i]);
            }
            return 0;
        }

        /// <summary>
        /// Set the axes values of specific work piece coordinate.
        /// 設定工件坐標
        /// </summary>
        /// <param name="CoordName">The work piece coordinate name. ("G5x")</param>
        /// <param name="WorkCoord">The work piece coordinate value.("G5x" same coord or EXT ,G54(0)~G54P99(99))</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetWorkPiece(String CoordName, float[] WorkCoord)
        {
            // An empty name, a null array or a value count that differs from EnableAxes all return
            // -1 before anything is written.
            if (CoordName.Length <= 0)
            {
                return -1;
            }

            if (WorkCoord == null)
            {
                return -1;
            }

            if (WorkCoord.Length != EnableAxes)
            {
                return -1;
            }

            int CoordID = GetWorkPieceIDFromName(CoordName);
            if (CoordID < 0)
            {
                return -1;
            }

            // The MPG shift is written to system variable 1881 plus the axis ID for every enabled
            // axis. The reading side filters by group, but this write does not.
            if (CoordID == 1)
            { //System : MPGShift
                for (int axesInde = 0; axesInde < this.EnableAxes; axesInde++)
                {
                    SystemVar.PutValue(m_TCPClientLink, (int)ESystemVariable.VAR, 1881 + EnableAxisMappingID[axesInde], (object)Convert.ToDouble(WorkCoord[axesInde]));
                }
            }
            else
            {
                // ID 0 stays frame 0, and ID n above 1 becomes frame n - 1, matching
                // GetWorkPieceData.
                if (CoordID > 0)
                    CoordID--;  //System: to the Workpeice need to -1
                // The frame is read first and written back whole, so origins of axes that are not
                // enabled keep their stored values.
                TWorkpieceFrame wpFrame = WorkpieceFrame.GetWorkpieceFrame(m_TCPClientLink, CoordID);
                for (int axesInde = 0; axesInde < this.EnableAxes; axesInde++)
                {
                    wpFrame.Origin[EnableAxisMappingID[axesInde]] = WorkCoord[axesInde];
                }
                WorkpieceFrame.PutWorkpieceFrame(m_TCPClientLink, CoordID, wpFrame);
            }
            return 0;
        }
        #endregion

        #region Macro Variables
        /// <summary>
        /// Get macro variable information.
        /// 取得指定範圍的大寫M值
        /// </summary>
        /// <param name="StartNumber">The start macro variable number.</param>
        /// <param name="EndNumber">The end macro variable number.</param>
        /// <returns>Returns a macro variable information arrary('MacroNumber' and 'MacroData')</returns>
        public short GetMacroInfo(Int32 StartNumber, Int32 EndNumber, out int[] MacroNumber, out double[] MacroData)
        {
            // Numbers outside MacroScope are skipped silently, so the output can be shorter than
            // the requested range. Each kept variable costs one network call, and 0 is always
            // returned.
            List<int> macroNumberList = new List<int>();
            List<double> macroDataList = new List<double>();
            for (int i = StartNumber; i <= EndNumber; i++)
            {
                if (this.isMacroNumberInRange(i))
                {
                    macroNumberList.Add(i);

                    double macroValue = 0;
                    this.GetMacroData(i, out macroValue);

                    macroDataList.Add(macroValue);
                }
            }

            MacroNumber = macroNumberList.ToArray();
            MacroData = macroDataList.ToArray();
            return 0;
        }


        /// <summary>
        /// Get all macro variable number.
        /// 所有在Scope範圍內的M值數字 N1~N10000 -> M1~M9999 , M10001~M11000 ->M10001~M11000 ...
        /// </summary>
        /// <returns>Returns a macro variable number arrary</returns>
        public Int32[] GetAllMacroNumber()
        {
            // Lists every number in the three scope ranges: 1999 + 4096 + 20000 = 26095 entries.
            List<Int32> macroNumberList = new List<Int32>();
            for (int i = 0; i < this.MacroScope.Count; i++)
            {
                for (int j = this.MacroScope[i].Min; j <= this.MacroScope[i].Max; j++)
                {
                    macroNumberList.Add(j);
                }
            }

            return macroNumberList.ToArray();
        }

        /// <summary>
        /// Get all macro variable value.
        /// </summary>
        /// <returns>Returns a macro variable value arrary</returns>
        public Double[] GetAllMacroData()
        {
            // One Dump per scope range, each of ScopeRange.Length values. The resulting order
            // matches GetAllMacroNumber entry for entry, as long as each dump returns the full
            // range.
            List<Double> macroValueList = new List<Double>();
            for (int i = 0; i < this.MacroScope.Count; i++)
            {
                Object[] macroData = GlobalVar.Dump(m_TCPClientLink, this.MacroScope[i].Min, this.MacroScope[i].Length);
                for (int j = 0; j < macroData.Length; j++)
                {
                    // A vacant variable shows up as text containing "VACANT" and is reported as
                    // 0.0, the same as a stored zero.
                    if (macroData[j].ToString().ToUpper().IndexOf("VACANT") >= 0)
                    {
                        macroValueList.Add(0.0);
                    }
                    else
                    {
                        macroValueList.Add(Convert.ToDouble(macroData[j]));
                    }
                }
            }

            return macroValueList.ToArray();
        }

        /// <summary>
        /// Get macro variable value, if the input macro number is not exit in library will return -1.
        /// </summary>
        /// <param name="MacroNumber">The macro variable number.</param>
        /// <param name="MacroData">The macro variable value.</param>
        /// <returns>Return 0 when the setting is done. Return -1 if the input variale value is wrong.</returns>
        public Int16 GetMacroData(Int32 MacroNumber, out double MacroData)
        {

            // Out-of-range numbers return -1 with MacroData left at 0. A vacant variable returns 0
            // with value 0, so vacancy is not visible to the caller.
            MacroData = 0;
            if (isMacroNumberInRange(MacroNumber))
            {
                Object macroValue = GlobalVar.GetValue(m_TCPClientLink, MacroNumber);
                if (macroValue.ToString().ToUpper().IndexOf("VACANT") >= 0)
                {
                    MacroData = 0;
                }
                else
                {
                    MacroData = Convert.ToDouble(macroValue);
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <returns>Return the value range pointer.</returns>
        public int[][] GetMacroScope
        {
            get
            {
                // Each row is an inclusive [Min, Max] pair, in the same ascending order as
                // MacroScope.
                int[][] macroScopeList = new int[this.MacroScope.Count][];
                for (int i = 0; i < this.MacroScope.Count; i++)
                {
                    macroScopeList[i] = new int[2];
                    macroScopeList[i][0] = this.MacroScope[i].Min;
                    macroScopeList[i][1] = this.MacroScope[i].Max;
                }
                return macroScopeList;
            }
        }

        /// <summary>
        /// Set the arrary of macro variable.
        /// 一次送多個值
        /// </summary>
        /// <param name="MacroNumber"></param>
        /// <param name="MacroData"></param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetMacroData(Int32[] MacroNumber, Double[] MacroData)
        {
            // Null or mismatched arrays give -1. Past that check, out-of-range numbers are skipped
            // silently and 0 is still returned.
            if (MacroNumber == null || MacroData == null)
            {
                return -1;
            }

            if (MacroNumber.Length != MacroData.Length)
            {
                return -1;
            }

            for (int i = 0; i < MacroNumber.Length; i++)
            {
                this.SetMacroData(MacroNumber[i], MacroData[i]);
            }
            return 0;
        }

        /// <summary>
        /// Set macro variable value.
        /// </summary>
        /// <param name="MacroNumber">The macro variable number.</param>
        /// <param name="MacroData">The macro variable value.</param>
        /// <returns>Return 0 when the setting is done. Return -1 if the input variale value is wrong.</returns>
        public Int16 SetMacroData(Int32 MacroNumber, Double MacroData)
        {

            // Numbers outside MacroScope return -1 without contacting the controller.
            if (isMacroNumberInRange(MacroNumber))
            {
                GlobalVar.PutValue(m_TCPClientLink, MacroNumber, (object)MacroData);
                return 0;
            }

            return -1;
        }
        #endregion

        #region Parameter
        /// <summary>
        /// Get the maximum number of parameter.
        /// </summary>
        /// <returns>Return the maximum number.</returns>
        public int GetParamMax()
        {
            // Fixed at 10000 by ParamMaxNumber, not read from the controller.
            return this.ParamMaxNumber;
        }

        /// <summary>
        /// Get parameter value range of Scope.
        /// </summary>
        /// <param name="ParamStart">The Scope start number.</param>
        /// <param name="ParamEnd">The Scope end number.</param>
        /// <returns>Return the value range of Scope.</returns>
        public Int32[] GetParamData(int ParamStart, int ParamEnd)
        {
            // Numbers outside 1 to 10000 are dropped silently. For example, the range 0 to 3
            // returns three values, for parameters 1 to 3.
            List<int> retList = new List<int>();
            for (int i = ParamStart; i <= ParamEnd; i++)
            {
                if (i > 0 && i <= this.ParamMaxNumber)
                {
                    retList.Add(Param.GetValue(m_TCPClientLink, i));
                }
            }

            return retList.ToArray();
        }

        /// <summary>
        /// Get parameter information.
        /// </summary>
        /// <param name="index">The parameter number.</param>
        /// <param name="value">The parameter value.</param>
        /// <param name="context">The parameter context.</param>
        /// <param name="bound">The parameter bound.</param>
        /// <param name="count">The parameter count.</param>
        public void GetParamSchema(out int[] index, out int[] value, out string[] context, out string[] bound, out int count)
        {
            // The schema gives number, title and bounds, and each current value needs a further
            // GetValue call. Bounds are formatted "lower~upper".
            TParamSpec[] ParamSpec = Param.GetSchema(m_TCPClientLink);

            count = ParamSpec.Length;

            index = new int[count];
			value = new int[count];
			context = new string[count];
			bound = new string[count];

            for (int i = 0; i < count; ++i)
            {
                index[i] = (int)ParamSpec[i].No;
                value[i] = Param.GetValue(m_TCPClientLink, index[i]);
                context[i] = ParamSpec[i].Title;
            	bound[i] = ParamSpec[i].LBound + "~" + ParamSpec[i].UBound;
            }
        }

        /// <summary>
        /// Set the parameter value.
        /// </summary>
        /// <param name="ParamID">The parameter number.</param>
        /// <param name="val">The parameter value.</param>
        public Int16 SetParam(int ParamID, int val)
        {
            // The library's result is passed through, cast to Int16.
            int nret = 0;
			nret = Param.PutValue(this.m_TCPClientLink, ParamID, val);
            return (Int16)nret;
        }
        #endregion

        #region PLC
        /// <summary>
        /// Get the variable type depends on the input variable address.
        /// </summary>
        /// <param name="Addr">The variable address, such as "R", "O" and so on.</param>
        /// <returns>Return the variable type.</returns>
        public short GetPLCType(string Addr)
        {
            // add ABit 2012/2/24
            switch (Addr.ToUpper())
            {
                // The match is case-insensitive because the address is upper-cased. A null address
                // throws.
                case "I": return (short)PLCDataType.Byte;
                case "O": return (short)PLCDataType.Byte;
                case "C": return (short)PLCDataType.Byte;
                case "S": return (short)PLCDataType.Byte;
                case "A": return (short)PLCDataType.Byte;
                case "R": return (short)PLCDataType.Int;
                default: return (short)PLCDataType.Unknown;
            }
        }

        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <param name="PlcStart">The Scope start number.</param>
        /// <param name="PlcEnd">The Scope end number.</param>
        /// <param name="PlcData">The Scope variable information pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCIBit(Int32 PlcStart, Int32 PlcEnd, out Byte[] PlcData)
        {

            // The range is inclusive, so PlcStart 10 and PlcEnd 17 read 8 entries. Reversed or
            // negative ranges, or an end beyond the reported length, return -1 with null data.
            int CurrenMaxLn = PLC.IBit.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.IBit.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);

            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <param name="PlcStart">The Scope start number.</param>
        /// <param name="PlcEnd">The Scope end number.</param>
        /// <param name="PlcData">The Scope variable information pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCOBit(Int32 PlcStart, Int32 PlcEnd, out Byte[] PlcData)
        {
            // Same inclusive range rules and count as GetPLCIBit, applied to O bits.
            int CurrenMaxLn = PLC.OBit.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.OBit.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);
            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <param name="PlcStart">The Scope start number.</param>
        /// <param name="PlcEnd">The Scope end number.</param>
        /// <param name="PlcData">The Scope variable information pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCCBit(Int32 PlcStart, Int32 PlcEnd, out Byte[] PlcData)
        {
            // Same inclusive range rules and count as GetPLCIBit, applied to C bits.
            int CurrenMaxLn = PLC.CBit.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.CBit.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);
            
            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <param name="PlcStart">The Scope start number.</param>
        /// <param name="PlcEnd">The Scope end number.</param>
        /// <param name="PlcData">The Scope variable information pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCSBit(Int32 PlcStart, Int32 PlcEnd, out Byte[] PlcData)
        {
            // Same inclusive range rules and count as GetPLCIBit, applied to S bits.
            int CurrenMaxLn = PLC.SBit.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.SBit.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);
            
            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }

        // add ABit 2012/2/24
        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <param name="PlcStart">The Scope start number.</param>
        /// <param name="PlcEnd">The Scope end number.</param>
        /// <param name="PlcData">The Scope variable information pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCABit(Int32 PlcStart, Int32 PlcEnd, out Byte[] PlcData)
        {
            // Same inclusive range rules and count as GetPLCIBit, applied to A bits.
            int CurrenMaxLn = PLC.ABit.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.ABit.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);

            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Get the variable value range of Scope.
        /// </summary>
        /// <param name="PlcStart">The Scope start number.</param>
        /// <param name="PlcEnd">The Scope end number.</param>
        /// <param name="PlcData">The Scope variable information pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCRegiter(Int32 PlcStart, Int32 PlcEnd, out Int32[] PlcData)
        {
            // Same inclusive range rules as the bit readers, but each R register comes back as an
            // Int32.
            int CurrenMaxLn = PLC.RRegister.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.RRegister.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);

            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Reads the R register at one address as text through RRegister.GetString. The address is
        /// checked against the same length limit as the range reader.
        /// </summary>
        public Int16 GetPLCRegiter(Int32 Raddress, out string PlcData)
        {
            int CurrenMaxLn = PLC.RRegister.Length(m_TCPClientLink);
            if (Raddress < 0 || Raddress > CurrenMaxLn)
            {
                PlcData = null;
                return -1;
            }

            PlcData = PLC.RRegister.GetString(m_TCPClientLink, Raddress);

            if (PlcData == null)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Get the timer of CNC.
        /// </summary>
        /// <param name="PlcStart">The timer start number.</param>
        /// <param name="PlcEnd">The timer end number.</param>
        /// <param name="Value">The timer present value pointer.</param>
        /// <param name="Setting">The timer setting value pointer.</param>
        /// <param name="State">The timer start/stop state pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCTimer(Int32 PlcStart, Int32 PlcEnd, out Int32[] Value, out Int32[] Setting, out Int16[] State)
        {
            // After the range check, each timer's Elapse, Setting and State go into three parallel
            // arrays with the same index.
            int CurrenMaxLn = PLC.Timer.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                Value = null;
                Setting = null;
                State = null;
                return -1;
            }

            TPlcTimer[] retTimer;
            retTimer = PLC.Timer.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);

            Value = new int[retTimer.Length];
            Setting = new int[retTimer.Length];
            State = new short[retTimer.Length];

            for (int i = 0; i < retTimer.Length; i++)
            {
                Value[i] = retTimer[i].Elapse;
                Setting[i] = retTimer[i].Setting;
                State[i] = retTimer[i].State;
            }

            return 0;
        }

        /// <summary>
        /// Get the counter information.
        /// </summary>
        /// <param name="PlcStart">The counter start number.</param>
        /// <param name="PlcEnd">The counter end number.</param>
        /// <param name="Value">The counter present value pointer.</param>
        /// <param name="Setting">The counter setting value pointer</param>
        /// <param name="State">The counter start/stop state pointer.</param>
        /// <returns>Return 0 when the acquisition is done.</returns>
        public Int16 GetPLCCounter(Int32 PlcStart, Int32 PlcEnd, out Int32[] Value, out Int32[] Setting, out Int16[] State)
        {
            // Same layout as GetPLCTimer, with Count taking the place of Elapse.
            int CurrenMaxLn = PLC.Counter.Length(m_TCPClientLink);
            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                Value = null;
                Setting = null;
                State = null;
                return -1;
            }

            TPlcCounter[] retCounter;
            retCounter = PLC.Counter.Dump(m_TCPClientLink, PlcStart, PlcEnd - PlcStart + 1);


            Value = new int[retCounter.Length];
            Setting = new int[retCounter.Length];
            State = new short[retCounter.Length];

            for (int i = 0; i < retCounter.Length; i++)
            {
                Value[i] = retCounter[i].Count;
                Setting[i] = retCounter[i].Setting;
                State[i] = retCounter[i].State;
            }

            return 0;
        }

        /// <summary>
        /// Set the input bit address value of arrary.
        /// </summary>
        /// <param name="PlcStart">The start number of the address.</param>
        /// <param name="PlcEnd">The end number of the address.</param>
        /// <param name="PlcData">The PLC variable arrary data pointer.</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetPLCIBit(Int32 PlcStart, Int32 PlcEnd, Byte[] PlcData)
        {
            // One PutValue call per address, using PlcData[i - PlcStart]. PlcData must hold at
            // least PlcEnd - PlcStart + 1 entries, and the put results are not checked.
            int CurrenMaxLn = PLC.IBit.Length(m_TCPClientLink);

            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                return -1;
            }

            for (int i = PlcStart; i <= PlcEnd; i++)
            {
                PLC.IBit.PutValue(m_TCPClientLink, i, PlcData[i - PlcStart]);
            }

            return 0;
        }

        /// <summary>
        /// Set the output bit address value of arrary.
        /// </summary>
        /// <param name="PlcStart">The start number of the address.</param>
        /// <param name="PlcEnd">The end number of the address.</param>
        /// <param name="PlcData">The PLC variable arrary data pointer.</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetPLCCBit(Int32 PlcStart, Int32 PlcEnd, Byte[] PlcData)
        {
            // Same per-address writes and data length rule as SetPLCIBit, applied to C bits.
            int CurrenMaxLn = PLC.CBit.Length(m_TCPClientLink);

            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                return -1;
            }

            for (int i = PlcStart; i <= PlcEnd; i++)
            {
                PLC.CBit.PutValue(m_TCPClientLink, i, PlcData[i - PlcStart]);
            }


            return 0;
        }

        /// <summary>
        /// Set the word memory type address value of arrary.                     <!-- YA => 內部記憶 -->
        /// </summary>
        /// <param name="PlcStart">The start number of the address.</param>
        /// <param name="PlcEnd">The end number of the address.</param>
        /// <param name="PlcData">The PLC variable arrary data pointer.</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetPLCSBit(Int32 PlcStart, Int32 PlcEnd, Byte[] PlcData)
        {
            // Same per-address writes and data length rule as SetPLCIBit, applied to S bits.
            int CurrenMaxLn = PLC.SBit.Length(m_TCPClientLink);

            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                return -1;
            }

            for (int i = PlcStart; i <= PlcEnd; i++)
            {
                PLC.SBit.PutValue(m_TCPClientLink, i, PlcData[i - PlcStart]);
            }

            return 0;
        }

        /// <summary>
        /// Set the word memory type address value of arrary.                 <!-- YA => 輸出入記憶 -->
        /// </summary>
        /// <param name="PlcStart">The start number of the address.</param>
        /// <param name="PlcEnd">The end number of the address.</param>
        /// <param name="PlcData">The PLC variable arrary data pointer.</param>
        /// <returns>Return 0 when the setting is done.</returns>
        public Int16 SetPLCRegister(Int32 PlcStart, Int32 PlcEnd, Int32[] PlcData)
        {
            // Same loop as the bit setters, but it writes Int32 values into R registers.
            int CurrenMaxLn = PLC.RRegister.Length(m_TCPClientLink);

            if (PlcEnd < PlcStart || PlcStart < 0 || PlcEnd < 0 || PlcEnd > CurrenMaxLn)
            {
                return -1;
            }

            for (int i = PlcStart; i <= PlcEnd; i++)
            {
                PLC.RRegister.PutValue(m_TCPClientLink, i, PlcData[i - PlcStart]);
            }

            return 0;
        }

        /// <summary>
        /// Get the current PLC version.
        /// </summary>
        /// <returns>Returns a string of the current PLC version. Such as "V1.00"</returns>
        public String GetPLCVersion()
        {
            int version = PLC.RRegister.GetValue(m_TCPClientLink, 1019);
            // The version is stored as major * 100 + minor. For example, 123 gives "V1.23", and
            // 105 gives "V1.05".
            return "V" + ((version / 100).ToString() + "." + (version % 100).ToString("00"));

        }

        public short DownloadLadderFile(string DestinationFilename)
        {
            // The ladder file is taken from the controller's System directory plus
            // "\\Ladder\\cnc.lad". The download runs asynchronously, so poll FileDownloadDone.
            string SourceFilename = RemoteCnc.LookupCncDirs(m_TCPClientLink, "System") + "\\Ladder\\cnc.lad";

            return FileDownload(SourceFilename, DestinationFilename);
        }

        #endregion

        #region Others
        public short GetDebugVar(int StartNumber, int EndNumber, out int[] DebugValue)
        {
            DebugValue = null;
            // The end index is checked against DebugVar.Length, and the range is inclusive, the
            // same as the PLC readers.
            int CurrenMaxLn = DebugVar.Length(m_TCPClientLink);

            if (StartNumber < 0 || EndNumber < 0 || StartNumber > EndNumber || EndNumber > CurrenMaxLn)
            {
                return -1;
            }

            DebugValue = DebugVar.Dump(m_TCPClientLink, StartNumber, EndNumber - StartNumber + 1);
            return 0;
        }

        /// <summary>
        /// The out parameter is named SystemVar, which hides the RemoteCnc.SystemVar type inside
        /// this method. That is why the dump call is written with its full RemoteCnc prefix.
        /// </summary>
        public short GetSystemVar(int id, int StartNumber, int EndNumber, out double[] SystemVar)
        {
            if (StartNumber < 0 || EndNumber < 0 || StartNumber > EndNumber)
            {
                SystemVar = null;
                return -1;
            }

            // The output is allocated before the dump. A null dump returns -1 but leaves a
            // zero-filled array in SystemVar.
            SystemVar = new double[EndNumber - StartNumber + 1];
            Object[] systemVariableStr = RemoteCnc.SystemVar.Dump(this.m_TCPClientLink, id, StartNumber, EndNumber - StartNumber + 1);
            if (systemVariableStr == null)
            {
                return -1;
            }

            for (int i = 0; i < systemVariableStr.Length; i++)
            {
                if (systemVariableStr[i].ToString().ToUpper().IndexOf("VACANT") >= 0)
                {
                    SystemVar[i] = 0.0;
                }
                else
                {
                    SystemVar[i] = Convert.ToDouble(systemVariableStr[i]);
                }
            }
            return 0;
        }
        #endregion

        #region Tool Offset
        private short ToolOffsetLength
        {
            get
            {
                // Zero means "not yet read", so a controller that reports length 0 is asked again
                // on every access. -1 is cached for machine types other than LATHE and MILL. The
                // value is cleared by ClearCache.
                if (m_nToolOffetLength == 0)
                {
                    switch (MachineType.ToUpper())
                    {
                        case "LATHE":
                            this.m_nToolOffetLength = (short)(RemoteCnc.ToolTable.Lathe.GetLength(this.m_TCPClientLink));
                            break;
                        case "MILL":
                            this.m_nToolOffetLength = (short)(RemoteCnc.ToolTable.Mill.GetLength(this.m_TCPClientLink));
                            break;
                        default:
                            this.m_nToolOffetLength = -1;
                            break;
                    }
                }

                return this.m_nToolOffetLength;
            }
        }

        /// <summary>
        /// 取得車床屬性 Title。
        /// </summary>
        /// <param name="OffsetTitle"></param>
        /// <returns></returns>
        public short GetToolOffsetTitle(out string[] OffsetTitle)
        {
            // Lathe titles follow the column order of GetToolOffsetData: one WEAR per lathe axis,
            // then one LENGTH per lathe axis, then the radius and nose columns. For example, lathe
            // axes X and Z give "WEAR X", "WEAR Z", "LENGTH X", "LENGTH Z", "R GEOM", "R WEAR",
            // "TOOL NOSE".
            switch (MachineType.ToUpper())
            {
                case "LATHE":
                    OffsetTitle = new string[LatheToolDataLength]; // 3 + LatheToolAxisMappingID.Length * 2 
                    int index = 0;
                    for (int j = 0; j < LatheToolAxisMappingID.Length; j++)
                    {
                        OffsetTitle[index++] = "WEAR " + this.AllAxisName[LatheToolAxisMappingID[j]];
                    }

                    for (int j = 0; j < LatheToolAxisMappingID.Length; j++)
                    {
                        OffsetTitle[index++] = "LENGTH " + this.AllAxisName[LatheToolAxisMappingID[j]];
                    }
                    OffsetTitle[index++] = "R GEOM";
                    OffsetTitle[index++] = "R WEAR";
                    OffsetTitle[index++] = "TOOL NOSE";
                    break;
                case "MILL":
                    // The four mill titles match columns 0 to 3 that GetToolOffsetData fills for a
                    // mill.
                    OffsetTitle = new string[4] { "RADIUS GEOM", "RADIUS WEAR", "LENGTH GEOM", "LENGTH WEAR" };
                    break;
                default:
                    OffsetTitle = null;
                    return (short)ErrorCode.NotSupported;
            }
            return 0;
        }

        public short GetToolOffsetCount(out short Count)
        {
            Count = ToolOffsetLength;
            // -1 is the value ToolOffsetLength caches for unsupported machine types.
            if (ToolOffsetLength == -1)
                return (short)ErrorCode.NotSupported;
            return 0;
        }

        public short GetToolOffsetAllData(out double[][] OffsetData)
        {
            OffsetData = null;
            switch (MachineType.ToUpper())
            {
                case "LATHE":
                    // Asks for tools 1 to ToolOffsetLength - 1 through GetToolOffsetData, which
                    // applies its own range checks.
                    return this.GetToolOffsetData(1, (short)(ToolOffsetLength - 1), out OffsetData);
                case "MILL":
                    return this.GetToolOffsetData(1, (short)(ToolOffsetLength - 1), out OffsetData);
                default:
                    return (short)ErrorCode.NotSupported;
            }
        }


        public short GetToolOffsetData(Int16 StartNumber, Int16 EndNumber, out double[][] OffsetData)
        {
            OffsetData = null;
            // Tool numbers are one-based: a start below 1 or a reversed range gives
            // ErrorDataAttribute before any machine-type check.
            if (StartNumber < 1 || EndNumber < 0 || EndNumber < StartNumber)
            {
                return (short)ErrorCode.ErrorDataAttribute;
            }

            switch (MachineType.ToUpper())
            {
                case "LATHE":
                    int nLatheToolLength = ToolOffsetLength; //ex:15
                    if (EndNumber > nLatheToolLength)
                    {
                        return (Int16)ErrorCode.ErrorDataAttribute;
                    }
                    object latheObj = null;
                    OffsetData = new double[EndNumber - StartNumber + 1][];
                    // For more than 30 rows, the ToolTable.Lathe reference is kept in a local and
                    // each call goes through a cast to TLatheToolTable. Either way, each tool is
                    // fetched with GetLatheTool.
                    if (OffsetData.Length > 30)
                        latheObj = (object)RemoteCnc.ToolTable.Lathe;
                    for (int i = StartNumber; i <= EndNumber; i++)
                    {
                        OffsetData[i - StartNumber] = new double[LatheToolDataLength];
                        TLatheTool latheToolData;
                        if (latheObj == null)
                            latheToolData = RemoteCnc.ToolTable.Lathe.GetLatheTool(this.m_TCPClientLink, i);
                        else
                            latheToolData = ((TLatheToolTable)latheObj).GetLatheTool(this.m_TCPClientLink, i);
                        // Columns are filled in title order: wear per lathe axis, geometry per
                        // lathe axis, radius geometry, radius wear and nose number. Lathe axes are
                        // picked through LatheToolAxisMappingID.
                        int arryIndex = 0;
                        for (int j = 0; j < this.LatheToolAxisMappingID.Length; j++)
                        {
                            OffsetData[i - StartNumber][arryIndex++] = latheToolData.LengthWear[LatheToolAxisMappingID[j]];
                        }
                        for (int j = 0; j < this.LatheToolAxisMappingID.Length; j++)
                        {
                            OffsetData[i - StartNumber][arryIndex++] = latheToolData.LengthGeometry[LatheToolAxisMappingID[j]];
                        }
                        OffsetData[i - StartNumber][arryIndex++] = latheToolData.RadiusGeometry;
                        OffsetData[i - StartNumber][arryIndex++] = latheToolData.RadiusWear;
                        OffsetData[i - StartNumber][arryIndex++] = (double)latheToolData.ToolNose;
                    }
                    return 0;
                case "MILL":

                    int nMillToolLength = ToolOffsetLength;
                    if (EndNumber > nMillToolLength)
                    {
                        return (Int16)ErrorCode.ErrorDataAttribute;
                    }
                    object millObj = null;
                    OffsetData = new double[EndNumber - StartNumber + 1][];
                    // The mill branch uses the same over-30 switch as the lathe branch, with the
                    // Mill table and TMillToolTable.
                    if (OffsetData.Length > 30)
                        millObj = (object)RemoteCnc.ToolTable.Mill;
                    for (int i = StartNumber; i <= EndNumber; i++)
                    {
                        OffsetData[i - StartNumber] = new double[MillToolDataLength];
                        TMillTool millToolData;
                        if (millObj == null)
                            millToolData = RemoteCnc.ToolTable.Mill.GetMillTool(this.m_TCPClientLink, i);
                        else
                            millToolData = ((TMillToolTable)millObj).GetMillTool(this.m_TCPClientLink, i);
                        OffsetData[i - StartNumber][0] = millToolData.RadiusGeometry;
                        OffsetData[i - StartNumber][1] = millToolData.RadiusWear;
                        OffsetData[i - StartNumber][2] = millToolData.LengthGeometry;
                        OffsetData[i - StartNumber][3] = millToolData.LengthWear;
                    }
                    return 0;
                default:
                    return (short)ErrorCode.NotSupported;
            }
        }

        public short SetToolOffsetData(Int16 StartNumber, Int16 EndNumber, double[][] OffsetData)
        {
            // Unlike the reader, this also rejects an end number below 1 and checks the upper
            // limit inside each machine branch.
            if (StartNumber < 1 || EndNumber < 1 || EndNumber < StartNumber)
            {
                return (Int16)ErrorCode.ErrorDataAttribute;
            }

            switch (MachineType.ToUpper())
            {
                case "LATHE":

                    if (EndNumber > ToolOffsetLength)
                    {
                        return (Int16)ErrorCode.ErrorDataAttribute;
                    }
                    for (int i = StartNumber; i <= EndNumber; i++)
                    {
                        // Rows with fewer values than LatheToolDataLength are skipped without any
                        // error, so part of a request may not be written.
                        if (OffsetData[i - StartNumber].Length < LatheToolDataLength)
                        {
                            //NOP
                        }
                        else
                        {
                            // Each tool is read first, so fields not written here keep their
                            // stored values. Every component is then sent with its own
                            // PutLatheTool call, naming the axis and the compensation kind.
                            TLatheTool latheToolData = RemoteCnc.ToolTable.Lathe.GetLatheTool(this.m_TCPClientLink, i);
                            int arryIndex = 0;
                            for (int j = 0; j < this.LatheToolAxisMappingID.Length; j++)
                            {
                                latheToolData.LengthWear[LatheToolAxisMappingID[j]] = OffsetData[i - StartNumber][arryIndex++];
                                RemoteCnc.ToolTable.Lathe.PutLatheTool(m_TCPClientLink, latheToolData, i, LatheToolAxisMappingID[j], ToolCompenstation.WEAR_AXIS);
                            }
                            for (int j = 0; j < LatheToolAxisMappingID.Length; j++)
                            {
                                latheToolData.LengthGeometry[LatheToolAxisMappingID[j]] = OffsetData[i - StartNumber][arryIndex++];
                                RemoteCnc.ToolTable.Lathe.PutLatheTool(m_TCPClientLink, latheToolData, i, LatheToolAxisMappingID[j], ToolCompenstation.GEOM_AXIS);
                            }
                            latheToolData.RadiusGeometry = OffsetData[i - StartNumber][arryIndex++];
                            // Radius and nose fields pass -1 as the axis because they are not tied
                            // to an axis.
                            RemoteCnc.ToolTable.Lathe.PutLatheTool(m_TCPClientLink, latheToolData, i, -1, ToolCompenstation.TOOL_RADIUS);
                            latheToolData.RadiusWear = OffsetData[i - StartNumber][arryIndex++];
                            RemoteCnc.ToolTable.Lathe.PutLatheTool(m_TCPClientLink, latheToolData, i, -1, ToolCompenstation.TOOL_RADIUS_WEAR);
                            // Convert.ToInt16 rounds to the nearest even integer on halves, so 2.5
                            // becomes 2 and 3.5 becomes 4. Values outside the short range throw
                            // OverflowException.
                            latheToolData.ToolNose = Convert.ToInt16(OffsetData[i - StartNumber][arryIndex++]);
                            RemoteCnc.ToolTable.Lathe.PutLatheTool(m_TCPClientLink, latheToolData, i, -1, ToolCompenstation.TOOL_NOSE);
                        }
                    }
                    return 0;

                case "MILL":

                    if (EndNumber > ToolOffsetLength)
                    {
                        return (Int16)ErrorCode.ErrorDataAttribute;
                    }

                    for (int i = StartNumber; i <= EndNumber; i++)
                    {
                        // Mill rows need all four values, otherwise they are skipped silently as
                        // in the lathe branch.
                        if (OffsetData[i - StartNumber].Length < MillToolDataLength)
                        {
                            //NOP
                        }
                        else
                        {
                            // Read-modify-write, with one PutMillTool call per column in the order
                            // radius geometry, radius wear, length geometry, length wear.
                            TMillTool millToolData = RemoteCnc.ToolTable.Mill.GetMillTool(this.m_TCPClientLink, i);

                            millToolData.RadiusGeometry = OffsetData[i - StartNumber][0];
                            RemoteCnc.ToolTable.Mill.PutMillTool(m_TCPClientLink, millToolData, i, ToolCompenstation.RADIUS_GEOM);
                            millToolData.RadiusWear = OffsetData[i - StartNumber][1];
                            RemoteCnc.ToolTable.Mill.PutMillTool(m_TCPClientLink, millToolData, i, ToolCompenstation.RADIUS_WEAR);
                            millToolData.LengthGeometry = OffsetData[i - StartNumber][2];
                            RemoteCnc.ToolTable.Mill.PutMillTool(m_TCPClientLink, millToolData, i, ToolCompenstation.LENGTH_GEOM);
                            millToolData.LengthWear = OffsetData[i - StartNumber][3];
                            RemoteCnc.ToolTable.Mill.PutMillTool(m_TCPClientLink, millToolData, i, ToolCompenstation.LENGTH_WEAR);
                        }
                    }
                    return 0;
                default:
                    return (short)ErrorCode.NotSupported;
            }
        }

        #endregion

        #region OP Log

        /// <summary>
        /// 讀取OPLog
        /// </summary>
        /// <param name="OPLog"></param>
        /// <param name="count">-1表示 All Get</param>
        /// <returns></returns>
        public short READ_nc_OPLog(out string[] OPLog, ref int count)
        {
            int iTotalCounts = 0;
            OPLog = null;
            // A positive count is clamped to the estimated total. Zero or a negative request asks
            // for all entries. On return, count holds the number actually requested.
            Calleno.OpenCNC.Cnc.OPLogReader logReader = new RemoteCnc.OPLogReader(this.m_TCPClientLink);
            if (count > 0)
            {
                count = Math.Min(logReader.EstimateTotalCount, count);
            }
            else
            {
                count = logReader.EstimateTotalCount;
            }
            if (count < 0)
                return -1;
            // An empty log is not an error: a single "No Log" line comes back with 0.
            if (count == 0)
            {
                OPLog = new string[1];
                OPLog[0] = "No Log";
                return 0;
            }

            // All entries are read in one ReadNext call, and each is formatted with
            // MMICommon.Log.GetLogDisplay. The loop expects at least count entries back.
            TOPLog[] logList = logReader.ReadNext((UInt32)count);
            if (logList == null)
            {
                return -1;
            }

            OPLog = new String[count];
            for (; iTotalCounts < count; iTotalCounts++)
            {
                OPLog[iTotalCounts] = MMICommon.Log.GetLogDisplay(logList[iTotalCounts]);
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// 指定主程式
        /// </summary>
        /// <param name="szProgName"></param>
        /// <param name="nCoordID"></param>
        /// <param name="nLineNumber"></param>
        /// <returns></returns>
        public short AssignMainProgram(string szProgName, int nCoordID, int nLineNumber)
        {
            try
            {
                // A fixed 0 is passed between the coordinate ID and the line number. Any exception
                // is reported as VersionMismach.
                State.AssignMainProgram(m_TCPClientLink, szProgName, nCoordID, 0, nLineNumber);
            }
            catch
            {
                return (short)ErrorCode.VersionMismach;
            }
            return 0;
        }

        public Int32 CurrentLineNo
        {
            get
            {
                // Read fresh from the controller state on every access.
                return State.GetValue(m_TCPClientLink, (int)EStateIndex.LINE_NO);
            }
        }

        public String CurrentBlock
        {
            get
            {
                // The text of the current block as returned by the controller. Nothing is cached.
                return RemoteCnc.GetCncCurBlock(m_TCPClientLink);
            }
        }

        #region FileHandle

        public Int64 NcFreeSpace
        {
            get
            {
                // Integer division turns bytes into whole KiB. For example, 5000 bytes gives 4.
                Int64 CncFreeSpace = RemoteCnc.GetCncFreeSpace(m_TCPClientLink) / 1024;
                return CncFreeSpace;
            }
        }

        /// <summary>
        /// Check some file list from specific directory.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public short GetCncDirFilesInfo(string dir, out String[][] FilesInfo)
        {
            FilesInfo = null;
            // dir is taken relative to the NcFiles directory. An empty dir lists NcFiles itself
            // plus a trailing separator.
            string fullpath = this.NcGetDirs("NcFiles") + "\\" + dir;
            TMyFileInfo[] fileinfo = RemoteCnc.GetCncDirFilesInfo(m_TCPClientLink, fullpath);
            if (fileinfo == null)
            {
                return -1;
            }

            FilesInfo = new String[fileinfo.Length][];
            for (int i = 0; i < fileinfo.Length; i++)
            {
                FilesInfo[i] = new String[4];
                FilesInfo[i][0] = fileinfo[i].cFileName;
                // The 64-bit size is rebuilt from two 32-bit halves. For example, high 1 and low
                // 16 give 4294967312.
                FilesInfo[i][1] = (((Int64)fileinfo[i].nFileSizeHigh << 32) + fileinfo[i].nFileSizeLow).ToString();

                Int64 tempfiletime = fileinfo[i].ftLastWriteTime.dwHighDateTime;
                tempfiletime = tempfiletime << 32;
                // The uint cast widens the low word with zero bits, so a low word at or above
                // 0x80000000 cannot set the upper 32 bits of the FILETIME.
                tempfiletime |= (uint)fileinfo[i].ftLastWriteTime.dwLowDateTime;
                // FromFileTimeUtc keeps UTC, and the string uses the current culture's short time
                // followed by short date.
                System.DateTime CNCDateTime = System.DateTime.FromFileTimeUtc(tempfiletime);
                FilesInfo[i][2] = CNCDateTime.ToShortTimeString() + " " + CNCDateTime.ToShortDateString();
                // dwFileAttributes; 屬性 FILE_ATTRIBUTE_DIRECTORY
                if ((fileinfo[i].dwFileAttributes & 0x00000010) != 0x00000000)
                {
                    FilesInfo[i][3] = "DIRECTORY";
                }
                else
                {
                    FilesInfo[i][3] = "FILE";
                }
            }

            return 0;
        }

        /// <summary>
        /// 上傳到 User & NcFiles 裡 請將路徑與\\省略 呼叫前請將已存在刪除
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public short UploadNCFile(string Source)
        {
            string fileName = Path.GetFileName(Source);
            // A file is refused while the CNC is in START and its current program has the same
            // name. The comparison is exact and case-sensitive on the bare file name.
            if (this.Status.Equals("START") && this.CurProg.Equals(fileName))
                return (short)ErrorCode.ErrorDataProtection;

            string DestinationFilename = "";
            bool isWinCE;
            ErrorCode errorCode_;
            // The staging directory depends on whether the controller's System directory lies on
            // DiskC. If that directory cannot be read, ErrorNoOut is returned before any transfer.
            errorCode_ = this.isServerWinCE(out isWinCE);
            if (errorCode_ != ErrorCode.NormalTermination)
                return (short)errorCode_;
            if (isWinCE)
            {
                DestinationFilename = WINCE_SERVER_TMP_DIR + "Tmp\\NcFiles\\" + Path.GetFileName(Source);
            }
            else
            {
                DestinationFilename = WIN32_SERVER_TMP_DIR + "NcFiles\\" + Path.GetFileName(Source);
            }
            // The return value only says whether the transfer started. Completion and the install
            // result come later through FileUploadDone and FileUploadErrorCode.
            return FileUpload(Source, DestinationFilename, TModifyMethods.NC_CODE);
        }


        /// <summary>
        /// Call this function to upload the file to CNC and copies this file in sequence to specific CNC directories. 
        /// You can call IsFileUploadDone() to see if the file upload is done.
        /// not good due to asynchronous.
        /// </summary>
        /// <param name="SourceFilename">Where the host you want to get the file from.</param>
        /// <param name="DestinationFilename">The file in the CNC you want to copy to, and the directory path should be described based on the CNC threads results.</param>
        /// <param name="ModifyMethods">This variable needs to conform to the CNC thread specification.</param>
        /// <returns></returns>
        private short FileUpload(String SourceFilename, String DestinationFilename, TModifyMethods ModifyMethods)
        {
            // Handlers are attached only when a new FileSend is created, so each event reaches
            // this object once per transfer.
            if (this.m_FileUpload == null)
            {
                this.m_FileUpload = new Calleno.OpenCNC.OcApiTCP.FileSend(this.m_TCPClientLink);
                this.m_FileUpload.EventStopped += new FileTransferStoppedEventHandler(NewDipole_FileSend_Stopped);
                this.m_FileUpload.EventUpdate += new FileTransferUpdateProgress(NewDipole_FileSend_EventUpdate);
            }

            this.FileUploadCurrentProgress = 0;
            this.FileUploadTotalProgress = 0;
            // Stored for the Stopped handler, which passes it to MultiTCPInstall once the file has
            // arrived.
            this.m_FileuploadModifyMethods = ModifyMethods;
            this.m_FileUploadErrorCode = (short)ErrorCode.NormalTermination;

            // Cleared before Start, so a Stopped event raised during Start is not overwritten
            // afterwards.
            this.m_FileUploadDone = false;
            Boolean result = this.m_FileUpload.Start(SourceFilename, DestinationFilename);

            if (result)
            {
                return (Int16)ErrorCode.NormalTermination;
            }
            else
            {
                return (Int16)ErrorCode.ErrorFunctionNotExecuted;
            }
        }

        /// <summary>
        /// Runs on the library's callback. It only copies the progress numbers for the UI to poll.
        /// </summary>
        private void NewDipole_FileSend_EventUpdate(Int32 nCurrent, Int32 nTotal)
        {
            this.FileUploadCurrentProgress = (uint)nCurrent;
            this.FileUploadTotalProgress = (uint)nTotal;
            return;
        }

        private void NewDipole_FileSend_Stopped(Calleno.OpenCNC.OcApiTCP.TErrorCode ErrorNO)
        {
            // Dropping the FileSend makes the next FileUpload create a fresh one.
            this.m_FileUpload = null;
            Int32 result = (Int32)ErrorNO;
            if (result == 0)
            {
                // A completed transfer is only staged. MultiTCPInstall moves it into place, and a
                // non-zero install result is reported as SocketError.
                var installResult = OcApiTCP.MultiTCPInstall(m_TCPClientLink, m_FileuploadModifyMethods);
                if (installResult == 0)
                    this.m_FileUploadErrorCode = (short)ErrorCode.NormalTermination;
                else
                    this.m_FileUploadErrorCode = (short)ErrorCode.SocketError;
            }
            else
            {
                this.m_FileUploadErrorCode = (short)ErrorCode.SocketError;
            }
            // Set last, so a caller that sees Done already sees the final error code.
            this.m_FileUploadDone = true;
        }


        /// <summary>
        /// Call this function to download the file from NC and pass the file to host. 
        /// You can call IsFileDownloadDone() to see if the file download is done.
        /// </summary>
        /// <param name="SourceFilename">Where in the CNC you want to get the file from, and the directory path should be described based on the CNC threads results.</param> ///C:\\USER\\Test\\123.txt
        /// <param name="DestinationFilename">You host receive the File.</param>///url
        /// <returns></returns>
        public short DownloadNCFile(String SourceFilename, String DestinationFilename)
        {
            string strCNCNcFilesPath = this.NcGetDirs("NcFiles");
            // The source is resolved against the NcFiles directory. Path.Combine returns the
            // second argument alone when it is a rooted path.
            string szCNCSouce = Path.Combine(strCNCNcFilesPath, SourceFilename);

            return FileDownload(szCNCSouce, DestinationFilename);
        }

        /// <summary>
        /// Call this function to download the file from NC and pass the file to host. 
        /// You can call IsFileDownloadDone() to see if the file download is done.
        /// not goods sue to asynchronous.
        /// </summary>
        /// <param name="SourceFilename">Where in the CNC you want to get the file from, and the directory path should be described based on the CNC threads results.</param> ///C:\\USER\\Test\\123.txt
        /// <param name="DestinationFilename">You host receive the File.</param>///url
        /// <returns></returns>
        private short FileDownload(String SourceFilename, String DestinationFilename)
        {
            if (this.m_FileDownload == null)
            {
                this.m_FileDownload = new Calleno.OpenCNC.OcApiTCP.FileDownload(this.m_TCPClientLink);
                this.m_FileDownload.EventStopped += new FileTransferStoppedEventHandler(NewDipole_FileDownload_Stopped);
                this.m_FileDownload.EventUpdate += new FileTransferUpdateProgress(NewDipole_FileDownload_EventUpdate);
            }

            this.FileDownloadCurrentProgress = 0;
            this.FileDownloadTotalProgress = 0;
            this.m_FileDownloadErrorCode = (short)ErrorCode.NormalTermination;

            this.m_FileDownloadDone = false;
            // The download object takes the host destination first and the CNC source second, the
            // reverse of FileSend.Start.
            Boolean result = this.m_FileDownload.Start(DestinationFilename, SourceFilename);

            if (result)
            {
                return (Int16)ErrorCode.NormalTermination;
            }
            else
            {
                return (Int16)ErrorCode.ErrorFunctionNotExecuted;
            }
        }

        private void NewDipole_FileDownload_Stopped(Calleno.OpenCNC.OcApiTCP.TErrorCode ErrorNO)
        {
            // Releasing the downloader makes the next FileDownload build a new one and attach its
            // handlers again.
            this.m_FileDownload = null;
            Int32 result = (Int32)ErrorNO;
            if (result == 0)
            {
                this.m_FileDownloadErrorCode = (short)ErrorCode.NormalTermination;
            }
            else
            {
                this.m_FileDownloadErrorCode = (short)ErrorCode.SocketError;
            }
            // Set after the error code, for the same polling reason as in the upload handler.
            this.m_FileDownloadDone = true;
        }

        private void NewDipole_FileDownload_EventUpdate(Int32 nCurrent, Int32 nTotal)
        {
            this.FileDownloadCurrentProgress = (uint)nCurrent;
            this.FileDownloadTotalProgress = (uint)nTotal;
            return;
        }


        /// <summary>
        /// 刪除CNC裡的檔案 檔案路徑由 CNC_GET_DIRS 
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public short DelCncFile(String FilePath)
        {
            // Same running-program check as UploadNCFile. FilePath goes to the controller
            // unchanged, and failure gives -1.
            string fileName = Path.GetFileName(FilePath);
            if (this.Status.Equals("START") && this.CurProg.Equals(fileName))
                return (short)ErrorCode.ErrorDataProtection;
            bool bResult = OcApiTCP.TCPFileDelete(m_TCPClientLink, FilePath);

            return bResult ? (short)ErrorCode.NormalTermination : (short)(-1);
        }
        /// <summary>
        /// 取得檔案列表
        /// 若 DirPath = "" 則獲得CNC_DIRS清單 [path結尾不是\\]
        /// 若 DirPath = "NcFiles"(CNC_GET_DIRS)則獲得文件所在路徑清單
        /// </summary>
        /// <param name="DirPath"></param>
        /// <param name="Files"></param>
        public short GetCncDirFiles(String DirPath, out String[][] Files)
        {
            Files = null;
            String szRet = RemoteCnc.GetCncDirFiles(m_TCPClientLink, DirPath);
            if (szRet == null)
                return -1;

            // The reply is split on '|', and the first field is dropped. For example,
            // "x|a.nc|b.nc" becomes [["a.nc"], ["b.nc"]]. Each row has one column.
            String[] Fields = szRet.Split('|');
            Files = new String[Fields.Length - 1][];
            for (int i = 1; i < Fields.Length; i++)
            {
                Files[i - 1] = new String[1];
                Files[i - 1][0] = Fields[i];
            }

            return (int)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Call this function to get the directory name in the CNC.
        /// </summary>
        /// <param name="key">The key description of the directory you want to get.</param>
        /// <returns></returns>
        public String NcGetDirs(string key)
        {
            // Returns the controller path stored under the given key, such as "NcFiles" or
            // "System". Several members build their paths from it.
            return RemoteCnc.LookupCncDirs(this.m_TCPClientLink, key);
        }
        #endregion

        #region USBDevice
        private String getUSBPath(int nUSBIndex)
        {
            // Index 0 maps to "\\USBDisk" with no number, index 1 to "\\USBDisk2", and index 8 to
            // "\\USBDisk9".
            int nUSBNo = nUSBIndex + 1;
            string szUSBPath = "\\USBDisk";
            if (nUSBIndex != 0)
                szUSBPath += nUSBNo.ToString();
            return szUSBPath;
        }

        private void checkAllUSBExist()
        {
            // The array is rebuilt on each call. A disk counts as present when its listing is any
            // non-empty string.
            this.isUSBExist = new Boolean[CallenoRemoteObj.USB_Count];
            for (int nUSBIndex = 0; nUSBIndex < CallenoRemoteObj.USB_Count; nUSBIndex++)
            {
                Boolean bResult = false;
                String strFileList = RemoteCnc.GetCncDirFiles(m_TCPClientLink, this.getUSBPath(nUSBIndex));

                if (!strFileList.Equals(""))
                    bResult = true;
                this.isUSBExist[nUSBIndex] = bResult;
            }

            return;
        }

        /// <summary>
        /// Check some file list from specific directory.
        /// 檢查USB裡哪些檔案
        /// </summary>
        private short GetUSBDirFileInfo(int nUSBIndex, out String[][] USBFilesInfo)
        {
            USBFilesInfo = null;

            // Relies on isUSBExist already filled by IsUSBExist. Before that, the array is null.
            if (this.isUSBExist[nUSBIndex] == false)
            {//you have to call IsUSBExist first.
                return (Int16)ErrorCode.NoUSB;
            }

            string usbComplete = this.getUSBPath(nUSBIndex);

            // A null listing is reported as USBEmpty. Rows use the same four columns as
            // GetCncDirFilesInfo: name, size, time, and DIRECTORY or FILE.
            TMyFileInfo[] fileinfo = RemoteCnc.GetCncDirFilesInfo(m_TCPClientLink, usbComplete);
            if (fileinfo == null)
            {
                return (Int16)ErrorCode.USBEmpty;
            }

            USBFilesInfo = new String[fileinfo.Length][];
            for (int i = 0; i < fileinfo.Length; i++)
            {
                USBFilesInfo[i] = new String[4];
                USBFilesInfo[i][0] = fileinfo[i].cFileName;
                USBFilesInfo[i][1] = (((Int64)fileinfo[i].nFileSizeHigh << 32) + fileinfo[i].nFileSizeLow).ToString();

                Int64 tempfiletime = fileinfo[i].ftLastWriteTime.dwHighDateTime;
                tempfiletime = tempfiletime << 32;
                tempfiletime |= (uint)fileinfo[i].ftLastWriteTime.dwLowDateTime;
                System.DateTime CNCDateTime = System.DateTime.FromFileTimeUtc(tempfiletime);
                USBFilesInfo[i][2] = CNCDateTime.ToShortTimeString() + " " + CNCDateTime.ToShortDateString();
                // dwFileAttributes; 屬性 FILE_ATTRIBUTE_DIRECTORY
                if ((fileinfo[i].dwFileAttributes & 0x00000010) != 0x00000000)
                {
                    USBFilesInfo[i][3] = "DIRECTORY";
                }
                else
                {
                    USBFilesInfo[i][3] = "FILE";
                }
            }
            return 0;
        }

        /// <summary>
        /// Call this function to check if the USB is existed or not.
        /// </summary>
        /// <returns>Return true if the USB is existed.</returns>
        public Boolean IsUSBExist()
        {
            Boolean bIsExistUSB = false;

            // Every call probes all nine paths again, then reports true at the first disk found.
            this.checkAllUSBExist();
            for (int nUSBIndex = 0; nUSBIndex < CallenoRemoteObj.USB_Count; nUSBIndex++)
            {
                if (this.isUSBExist[nUSBIndex])
                {
                    bIsExistUSB = true;
                    return bIsExistUSB;
                }
            }

            return bIsExistUSB;
        }
        #endregion

        #region Other

        /// <summary>
        /// Call this function to upload graphic files to CNC and copies this file in sequence to "(CNC_GET_DIR)/../logo". 
        /// You can call IsFileUploadDone() to see if the file upload is done.
        /// </summary>
        /// <param name="Source">Where the host you want to get the file from.</param>
        /// <returns></returns>
        public short UploadSoftware(String Source)
        {
            string DestinationFilename;
            bool isWinCE;
            ErrorCode errorCode_;
            errorCode_ = this.isServerWinCE(out isWinCE);
            if (errorCode_ != ErrorCode.NormalTermination)
                return (short)errorCode_;
            if (isWinCE)
            {
                // The file is staged with a "Software." prefix. For example, "pkg.bin" goes to
                // "\\DiskC\\ServerTmp\\Software.pkg.bin" on WinCE and to
                // "C:\\ServerTmp\\Tmp\\Software.pkg.bin" on Win32, and is installed with the
                // SOFTWARE method.
                DestinationFilename = WINCE_SERVER_TMP_DIR + "Software." + Path.GetFileName(Source);
            }
            else
            {
                DestinationFilename = WIN32_SERVER_TMP_DIR + "Software." + Path.GetFileName(Source);
            }
            return FileUpload(Source, DestinationFilename, TModifyMethods.SOFTWARE);
        }

        /// <summary>
        /// Call this function to upload the parameter file to CNC and copies this file in sequence to "(CNC_GET_DIRS/Parameter)". 
        /// You can call IsFileUploadDone() to see if the file upload is done.
        /// </summary>
        /// <param name="Source">Where the host you want to get the file from.</param>
        /// <returns></returns>
        public short UploadParamFile(string Source)
        {
            string DestinationFilename;
            bool isWinCE;
            ErrorCode errorCode_;
            errorCode_ = this.isServerWinCE(out isWinCE);
            if (errorCode_ != ErrorCode.NormalTermination)
                return (short)errorCode_;
            if (isWinCE)
            {
                // Staged under the Parameter subfolder and installed with the PARAMETER method
                // once the transfer stops.
                DestinationFilename = WINCE_SERVER_TMP_DIR + "Tmp\\Parameter\\" + Path.GetFileName(Source);
            }
            else
            {
                DestinationFilename = WIN32_SERVER_TMP_DIR + "Parameter\\" + Path.GetFileName(Source);
            }
            return FileUpload(Source, DestinationFilename, TModifyMethods.PARAMETER);
        }

        /// <summary>
        /// Call this function to upload the PLC file to CNC and copies this file in sequence to "(CNC_GET_DIRS/../Ladder)/" + Path.GetFileName(Source). 
        /// You can call IsFileUploadDone() to see if the file upload is done.
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public short UploadPlcFile(String Source)
        {
            string DestinationFilename;
            bool isWinCE;
            ErrorCode errorCode_;
            errorCode_ = this.isServerWinCE(out isWinCE);
            if (errorCode_ != ErrorCode.NormalTermination)
                return (short)errorCode_;
            if (isWinCE)
            {
                // Staged under the Ladder subfolder and installed with the PLC method.
                DestinationFilename = WINCE_SERVER_TMP_DIR + "Tmp\\Ladder\\" + Path.GetFileName(Source);
            }
            else
            {
                DestinationFilename = WIN32_SERVER_TMP_DIR + "Ladder\\" + Path.GetFileName(Source);
            }
            return FileUpload(Source, DestinationFilename, TModifyMethods.PLC);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="DestinationFilename"></param>
        /// <returns></returns>
        public short DownloadWorkRecord(String DestinationFilename)
        {
            // The source is the User folder beside NcFiles, reached through "\\..\\", and the file
            // is Records.str. The download runs asynchronously.
            string SourceFilename = RemoteCnc.LookupCncDirs(m_TCPClientLink, "NcFiles") + "\\..\\User\\Records.str";

            return FileDownload(SourceFilename, DestinationFilename);
        }

        /// <summary>
        /// Use this API to check whether the dipole is supported or not.
        /// </summary>
        /// <param name="IPAddr">The remote host IP address.</param>
        /// <param name="Timeout">The timeout, it only work at internal implement.</param>
        /// <returns></returns>
        public static Boolean IsDipoleSupported(String IPAddr, UInt32 Timeout)
        {
            UInt32 nVersion = 0;
            TErrorCode ErrorNO = TErrorCode.NormalTermination;

            // Static, so it needs no link. True when the kernel server version query returns 0.
            // The version number and error code it fills are discarded.
            if (OcApiTCP.GetRemoteKernelServerVersion(IPAddr, Timeout, ref nVersion, ref ErrorNO) == (int)ErrorCode.NormalTermination)
                return true;
            else
                return false;
        }

        public short IsDeviceInfoReady(ref bool bReady)
        {
            // The ready flag comes back through the ref argument. This wrapper and the syn-device,
            // boot and serial-parameter wrappers below return 0 whatever the library reports.
            // FileBurnIn is the exception when given a null array.
            bReady = RemoteCnc.isDeviceInfoReady(this.m_TCPClientLink);
            return 0;
        }

        public short GetCountOfSynDevice(ref int nCount)
        {
            RemoteCnc.GetCountOfSynDevice(this.m_TCPClientLink, ref nCount);
            return 0;
        }

        public short GetSynDeviceStationID(int nNo, ref int nStationID)
        {
            RemoteCnc.GetSynDeviceStationID(this.m_TCPClientLink, nNo, ref nStationID);
            return 0;
        }

        public short GetSynDeviceInfo(int nStationID, ref int nType, ref CallenoRemoteCNC.TCallenoDev TsyntecDevInfo)
        {
            // The library fills its own TCallenoDev, and the fields listed are copied one by one
            // into the CallenoRemoteCNC type the caller passed.
            TCallenoDev tsyntecDevInfo = new TCallenoDev();
            RemoteCnc.GetSynDeviceInfo(this.m_TCPClientLink, nStationID, ref nType, ref tsyntecDevInfo);
            TsyntecDevInfo.nVersion = tsyntecDevInfo.nVersion;
            TsyntecDevInfo.nHeaderSize = tsyntecDevInfo.nHeaderSize;
            TsyntecDevInfo.nDataOffset = tsyntecDevInfo.nDataOffset;
            TsyntecDevInfo.nMaxDataNum = tsyntecDevInfo.nMaxDataNum;
            TsyntecDevInfo.nMaxModNum = tsyntecDevInfo.nMaxModNum;
            TsyntecDevInfo.nModNum = tsyntecDevInfo.nModNum;
            TsyntecDevInfo.nModMaxDataNum = tsyntecDevInfo.nModMaxDataNum;
            TsyntecDevInfo.nModDataNum = tsyntecDevInfo.nModDataNum;
            TsyntecDevInfo.nMaxUnitNum = tsyntecDevInfo.nMaxUnitNum;
            TsyntecDevInfo.nUnitMaxDataNum = tsyntecDevInfo.nUnitMaxDataNum;
            TsyntecDevInfo.nUnitDataNum = tsyntecDevInfo.nUnitDataNum;
            TsyntecDevInfo.nBootloaderVer = tsyntecDevInfo.nBootloaderVer;
            return 0;
        }

        public short GetSynModuleInfo(int nStationID, int nModuleNo, ref CallenoRemoteCNC.TDevModule TCallenoModuleInfo)
        {
            // Same copy pattern for one module: slot type, type, version, unit count, mode and
            // serial text.
            TDevModule tsyntecModuleInfo = new TDevModule();
            RemoteCnc.GetSynModuleInfo(this.m_TCPClientLink, nStationID, nModuleNo, ref tsyntecModuleInfo);
            TCallenoModuleInfo.nSlotType = tsyntecModuleInfo.nSlotType;
            TCallenoModuleInfo.nType = tsyntecModuleInfo.nType;
            TCallenoModuleInfo.nVer = tsyntecModuleInfo.nVer;
            TCallenoModuleInfo.nUnitNum = tsyntecModuleInfo.nUnitNum;
            TCallenoModuleInfo.szMode = tsyntecModuleInfo.szMode;
            TCallenoModuleInfo.szSN = tsyntecModuleInfo.szSN;
            return 0;
        }

        public short GetSynUnitInfo(int nStationID, int nModuleNo, int nUnitNo, ref CallenoRemoteCNC.TModuleUnit TModuleUnitInfo)
        {
            TModuleUnit tModuleUnitInfo = new TModuleUnit();
            // Copies type, version and key of one unit into the caller's CallenoRemoteCNC
            // structure.
            RemoteCnc.GetSynUnitInfo(this.m_TCPClientLink, nStationID, nModuleNo, nUnitNo, ref tModuleUnitInfo);
            TModuleUnitInfo.nType = tModuleUnitInfo.nType;
            TModuleUnitInfo.nVer = tModuleUnitInfo.nVer;
            TModuleUnitInfo.lpszKey = tModuleUnitInfo.lpszKey;
            return 0;
        }

        public short OpenBootMode(int nStationID, ref bool bAlarmFlag, ref bool bResult)
        {
            // The outcome is only in bAlarmFlag and bResult. The method's return value does not
            // reflect it.
            RemoteCnc.OpenBootMode(this.m_TCPClientLink, nStationID, ref bAlarmFlag, ref bResult);
            return 0;
        }

        public short CloseBootMode(int nStationID, ref bool bAlarmFlag, ref bool bResult)
        {
            RemoteCnc.CloseBootMode(this.m_TCPClientLink, nStationID, ref bAlarmFlag, ref bResult);
            return 0;
        }

        public short FileBurnIn(int nStationID, CallenoRemoteCNC.TUnitBurnin[] units, ref bool bAlarm)
        {
            // A null array gives ErrorDataAttribute. Otherwise each unit is copied into a newly
            // created library TUnitBurnin before the call.
            if (units == null)
            {
                return (short)ErrorCode.ErrorDataAttribute;
            }
            int nLength = units.Length;
            TUnitBurnin[] burnInUnits = new TUnitBurnin[nLength];
            for (int i = 0; i < nLength; i++)
            {
                burnInUnits[i] = new TUnitBurnin();
            }

            for (int i = 0; i < units.Length; i++)
            {
                burnInUnits[i].nModuleNo = units[i].nModuleNo;
                burnInUnits[i].nUnitNo = units[i].nUnitNo;
                burnInUnits[i].nUnitVer = units[i].nUnitVer;
                burnInUnits[i].nModuleVer = units[i].nModuleVer;
                burnInUnits[i].lpszFullFilename = units[i].lpszFullFilename;
            }

            RemoteCnc.FileBurnIn(this.m_TCPClientLink, nStationID, burnInUnits, ref bAlarm);
            return 0;
        }

        public short BurnInMonitor(int nStationID, ref bool bAlarm, ref bool bFinished, ref int nProgress)
        {
            // The burn-in state comes back through the ref flags and nProgress, which the caller
            // can poll repeatedly.
            RemoteCnc.BurnInMonitor(this.m_TCPClientLink, nStationID, ref bAlarm, ref bFinished, ref nProgress);
            return 0;
        }

        public short PutSerialParamValue(int nAxisType, int nDeviceID, int nParamNo, int nValue, ref int nStatus)
        {
            // nAxisType is cast straight to SerialServoEnum.AxisType without a range check. The
            // outcome is in nStatus only.
            RemoteCnc.PutSerialParamValue(this.m_TCPClientLink, (SerialServoEnum.AxisType)nAxisType, nDeviceID, nParamNo, nValue, ref nStatus);
            return 0;
        }

        public short GetSerialParamValue(int nAxisType, int nDeviceID, int nParamNo, ref int nValue, ref int nStatus)
        {
            RemoteCnc.GetSerialParamValue(this.m_TCPClientLink, (SerialServoEnum.AxisType)nAxisType, nDeviceID, nParamNo, ref nValue, ref nStatus);
            return 0;
        }

        public short ReloadSerialParamValue(int nAxisType, int nDeviceID, int nParamNo, ref int nStatus)
        {
            RemoteCnc.ReloadSerialParamValue(this.m_TCPClientLink, (SerialServoEnum.AxisType)nAxisType, nDeviceID, nParamNo, ref nStatus);
            return 0;
        }

        public short GetSerialParamStatus(int nAxisType, int nDeviceID, int nParamNo, ref int nStatus)
        {
            RemoteCnc.GetSerialParamStatus(this.m_TCPClientLink, (SerialServoEnum.AxisType)nAxisType, nDeviceID, nParamNo, ref nStatus);
            return 0;
        }

        public short GetSampleTime(int nType, int nID, ref int nMinPeriod, ref int nActivePeriod)
        {
            // This wrapper and the sampling and DAQ wrappers after it turn the library's bool into
            // 0 for true and -1 for false.
            Boolean result = RemoteCnc.GetSampleTime(this.m_TCPClientLink, nType, nID, ref nMinPeriod, ref nActivePeriod);
            if (!result)
                return -1;
            return 0;
        }

        public short SetSampleDivider(int nType, int nID, int nDivider)
        {
            Boolean result = RemoteCnc.SetSampleDivider(this.m_TCPClientLink, nType, nID, nDivider);
            if (!result)
                return -1;
            return 0;
        }

        public short PutDAQChSetting(int nType, int nID, int nDAQch, bool bEnable, int nSelectType, int nMapIndex, int nDataType)
        {
            Boolean result = RemoteCnc.PutDAQChSetting(this.m_TCPClientLink, nType, nID, nDAQch, bEnable, nSelectType, nMapIndex, nDataType);
            if (!result)
                return -1;
            return 0;
        }

        public short GetDAQChSetting(int nType, int nID, int nDAQCh, ref bool bEnable, ref int nMapIndex, ref int nDataType)
        {
            Boolean result = RemoteCnc.GetDAQChSetting(this.m_TCPClientLink, nType, nID, nDAQCh, ref bEnable, ref nMapIndex, ref nDataType);
            if (!result)
                return -1;
            return 0;
        }

        public short EnableSampleData(int nType, int nID, bool bEnable)
        {
            Boolean result = RemoteCnc.EnableSampleData(this.m_TCPClientLink, nType, nID, bEnable);
            if (!result)
                return -1;
            return 0;
        }

        public short EnableDAQChannel(int nType, int nID, int nDAQCh, bool bEnable)
        {
            Boolean result = RemoteCnc.EnableDAQChannel(this.m_TCPClientLink, nType, nID, nDAQCh, bEnable);
            if (!result)
                return -1;
            return 0;
        }

        public short GetNumDAQChannel(int nType, int nID, ref int nNumDAQCh)
        {
            // The channel count comes back by ref. The return is always 0.
            RemoteCnc.GetNumDAQChannel(this.m_TCPClientLink, nType, nID, ref nNumDAQCh);
            return 0;
        }

        public short Listener_Register(int nUserID, CallenoRemoteCNC.CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            // Copies the six event fields from the public CEvt into the library's CEvt before
            // registering.
            Calleno.OpenCNC.Cnc.CEvt tempEvt = new Calleno.OpenCNC.Cnc.CEvt();
            tempEvt.nEvtID = evt.nEvtID;
            tempEvt.nEvtArg = evt.nEvtArg;
            tempEvt.nStartID = evt.nStartID;
            tempEvt.nStartArg = evt.nStartArg;
            tempEvt.nEndID = evt.nEndID;
            tempEvt.nEndArg = evt.nEndArg;
            Boolean result = RemoteCnc.Listener_Register(this.m_TCPClientLink, nUserID, tempEvt, nCatchID, nCatchArg);
            if (!result)
                return -1;
            return 0;
        }

        public short Listener_Unregister(int nUserID, CallenoRemoteCNC.CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            // Unregistering builds the same library CEvt, so the caller should pass the same
            // values used for registering.
            Calleno.OpenCNC.Cnc.CEvt tempEvt = new Calleno.OpenCNC.Cnc.CEvt();
            tempEvt.nEvtID = evt.nEvtID;
            tempEvt.nEvtArg = evt.nEvtArg;
            tempEvt.nStartID = evt.nStartID;
            tempEvt.nStartArg = evt.nStartArg;
            tempEvt.nEndID = evt.nEndID;
            tempEvt.nEndArg = evt.nEndArg;
            Boolean result = RemoteCnc.Listener_Unregister(this.m_TCPClientLink, nUserID, tempEvt, nCatchID, nCatchArg);
            if (!result)
                return -1;
            return 0;
        }

        public short Listener_Init(int nBufferSize, ref int nUserID)
        {
            // The library reports failure by leaving nUserID at -1. The ID it returns is the
            // handle the other Listener methods take.
            RemoteCnc.Listener_Init(this.m_TCPClientLink, nBufferSize, ref nUserID);
            if (nUserID == -1)
                return -1;
            return 0;
        }

        public short Listener_Deinit(int nUserID)
        {
            Boolean result = RemoteCnc.Listener_Deinit(this.m_TCPClientLink, nUserID);
            if (!result)
                return -1;
            return 0;
        }

        public short Listener_DumpRawData(int nUserID, int nMaxReadBytes, out byte[] bData)
        {
            // bData is whatever the library puts in its out argument, and false becomes -1.
            Boolean result = RemoteCnc.Listener_DumpRawData(this.m_TCPClientLink, nUserID, nMaxReadBytes, out bData);
            if (!result)
                return -1;
            return 0;
        }

        public short Listener_KeepAlive(int nUserID)
        {
            Boolean result = RemoteCnc.Listener_KeepAlive(this.m_TCPClientLink, nUserID);
            if (!result)
                return -1;
            return 0;
        }

        public bool PutMakerConfigInfo(string szModel, string szMachSN, string szDate, string szDevSN, string szPhone)
        {
            // Packs the five strings into a TMakerConfigInfo and returns the library's bool
            // directly.
            TMakerConfigInfo value = new TMakerConfigInfo();
            value.Model = szModel;
            value.MachSN = szMachSN;
            value.Date = szDate;
            value.DevSN = szDevSN;
            value.Phone = szPhone;
            return RemoteCnc.PutMakerConfigInfo(this.m_TCPClientLink, value);
        }

        public bool GetMakerConfigInfo(out string szModel, out string szMachSN, out string szDate, out string szDevSN, out string szPhone)
        {
            // Outputs start as empty strings and are filled only when the library call succeeds.
            TMakerConfigInfo value = new TMakerConfigInfo();
            Boolean result = false;
            szModel = "";
            szMachSN = "";
            szDate = "";
            szDevSN = "";
            szPhone = "";
            result = RemoteCnc.GetMakerConfigInfo(this.m_TCPClientLink, ref value);
            if (result)
            {
                szModel = value.Model;
                szMachSN = value.MachSN;
                szDate = value.Date;
                szDevSN = value.DevSN;
                szPhone = value.Phone;
            }
            return result;
        }

        public short RemoteProgExecute(string szProgFullPath)
        {
            // A null path gives -1 without a call. An exception or a false result both become
            // VersionMismach.
            if (szProgFullPath == null)
                return -1;

            Boolean result = false;
            try
            {
                result = RemoteCnc.RemoteProgExecute(this.m_TCPClientLink, szProgFullPath);
            }
            catch
            {
                return (short)ErrorCode.VersionMismach;
            }
            if (!result)
            {
                return (short)ErrorCode.VersionMismach;
            }
            return 0;
        }

        /// <summary>
        /// Don't allow GC to recovery this object.
        /// You must call Dispose method.
        /// 禁止 GC 回收類別，需要呼叫 Dispose Method
        /// </summary>
        /// <param name="uErrorNO"></param>
        /// <param name="lpFunctionName"></param>
        /// <param name="bCancel"></param>
        private void OcApiTCP_TCPRetrying(TErrorCode uErrorNO, String lpFunctionName, ref Boolean bCancel)
        {
            // The counter is kept per instance and grows across calls. When it reaches
            // RetriedTime, the retry is cancelled and the counter goes back to 0. With the value 1
            // that Connect sets, the first retry event cancels. Because TCPRetrying is static,
            // this handler runs for retries on any link in the process.
            m_nRetryNo++;

            if (OcApiTCP.RetriedTime <= (UInt32)m_nRetryNo)
            {
                bCancel = true;
                m_nRetryNo = 0;
            }

            return;
        }
       

        
        #endregion

        #region Connection

        /// <summary>
        /// 建立連線
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // The first call creates the link from the stored address, timeout and key. Later
            // calls reconnect the existing handle.
            if (m_TCPClientLink == IntPtr.Zero)
            {
                RemoteOcApi.MULTITCPAddLinkEx(m_IPAddress, out m_TCPClientLink, m_timeout, m_szInternalKey);
            }
            else
            {
                RemoteOcApi.MultiTCPConnect(m_TCPClientLink, m_IPAddress);
            }
            bool result = false;

            // If creating the link left the handle at zero, false is returned without checking the
            // connection.
            if (m_TCPClientLink != IntPtr.Zero)
            {
                result = IsConnected();
                if (result)
                {
                    // RetriedTime is static on OcApiTCP, so this setting applies to every
                    // CallenoRemoteObj in the process, not just this link.
                    OcApiTCP.RetriedTime = 1;
                    OcApiTCP.TCPSetRetryingCallback(m_TCPClientLink);
                }
            }
            return result;
        }

        /// <summary>
        /// 斷線
        /// </summary>
        public void DisConnect()
        {
            // The handle is kept, so a later Connect reconnects it. Cached machine data also
            // stays, so call ClearCache before talking to a different controller.
            if (m_TCPClientLink != IntPtr.Zero)
            {
                RemoteOcApi.MultiTCPDisconnect(m_TCPClientLink);
            }
        }

        /// <summary>
        /// 檢查是否有連線 Tick
        /// </summary>
        /// <param name="host">IP</param>
        /// <param name="timeout">Second</param>
        /// <returns></returns>
        public bool IsConnected(string host, int timeout)
        {
            uint remoteVersion = 0;
            TErrorCode errorCode = TErrorCode.NormalTermination;
            // Independent of this object's link: it only asks the given host for its kernel server
            // version and treats a 0 return as reachable.
            int iret = OcApiTCP.GetRemoteKernelServerVersion(host, (uint)timeout, ref remoteVersion, ref errorCode);
            if (iret == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 檢查是否有連線
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // Checks the stored link handle. Before the first Connect, the handle is IntPtr.Zero.
            return RemoteCnc.isConntected(m_TCPClientLink);
        }

        #endregion

        #region private member
        /// <summary>
        /// The last axis id of the enable axes.
        /// </summary>
        private Int16 MaxUsedAxisID
        {
            get
            {
                // The ID list is built in ascending order, so its last entry is the highest
                // enabled axis ID. With no enabled axes this gives 0, and arrays sized
                // MaxUsedAxisID + 1 still get one entry.
                if (this.EnableAxisMappingID.Length <= 0)
                {
                    //Note: please don't add the assert (m_nNumEnableAxes>0)!!
                    return 0;
                }

                return this.EnableAxisMappingID[this.EnableAxisMappingID.Length - 1];
            }
        }

        private Int16[] m_EnableAxisMappingID = null;
        /// <summary>
        /// Find and map axis ID.
        /// </summary>
        private Int16[] EnableAxisMappingID
        {
            get
            {
                // An axis ID counts as enabled when parameter 21 + ID is positive and parameter
                // 321 + ID lies between 1 and 9999. For example, correspond values [1, 1, 0, 1]
                // with names [100, 200, 300, 400] enable IDs 0, 1 and 3.
                if (m_EnableAxisMappingID == null)
                {
                    List<Int16> ListEnableAxisMappingID = new List<short>();
                    for (Int16 AxisId = 0; AxisId < MaxAxes; AxisId++)
                    {
                        if (this.PrAxisCorrespond[AxisId] > 0 && this.PrAxisName[AxisId] > 0 && this.PrAxisName[AxisId] < 10000)
                        {
                            ListEnableAxisMappingID.Add(AxisId);
                        }
                    }
                    m_EnableAxisMappingID = new short[ListEnableAxisMappingID.Count];
                    ListEnableAxisMappingID.CopyTo(m_EnableAxisMappingID);
                }
                return m_EnableAxisMappingID;
            }
        }

        private Int16[] m_PrAxisCorrespond = null;
        /// <summary>
        /// Get the correspondence of axis ID.
        /// </summary>
        private Int16[] PrAxisCorrespond
        {
            get
            {
                if (m_PrAxisCorrespond == null)
                {
                    // Parameters 21 onward, one per axis up to MaxAxes.
                    m_PrAxisCorrespond = this.GetPrAxis(21, this.MaxAxes);
                }
                return m_PrAxisCorrespond;
            }
        }

        private Int16[] m_PrAxisName = null;
        /// <summary>
        /// Get the name of axis ID.
        /// </summary>
        private Int16[] PrAxisName
        {
            get
            {
                if (m_PrAxisName == null)
                {
                    // Parameters 321 onward. AllAxisName and GetAxisNameFromID decode the value
                    // into a letter and a suffix.
                    m_PrAxisName = this.GetPrAxis(321, this.MaxAxes);
                }
                return m_PrAxisName;
            }
        }

        private Int16[] m_PrAxisType = null;
        /// <summary>
        /// Get the type of axis ID.
        /// </summary>
        private Int16[] PrAxisType
        {
            get
            {
                if (m_PrAxisType == null)
                {
                    // Parameters 221 onward, sized to the highest enabled ID + 1, so building it
                    // first builds EnableAxisMappingID.
                    m_PrAxisType = this.GetPrAxis(221, this.MaxUsedAxisID + 1);
                }
                return m_PrAxisType;
            }
        }

        private Int16[] m_PrAxisGroup = null;
        /// <summary>
        /// Get the group of axis ID.
        /// </summary>
        private Int16[] PrAxisGroup
        {
            get
            {
                if (m_PrAxisGroup == null)
                {
                    // Parameters 701 onward. A value of 1 marks an axis whose MPG shift
                    // GetWorkPieceData reports.
                    m_PrAxisGroup = this.GetPrAxis(701, this.MaxUsedAxisID + 1);
                }
                return m_PrAxisGroup;
            }
        }

        private Int16[] m_AxisDecPoint = null;
        /// <summary>
        /// Get the axis decimal point number.
        /// </summary>
        private Int16[] AxisDecPoint
        {
            get
            {
                if (m_AxisDecPoint == null)
                {
                    // If the dump fails, the zero-filled array is cached, so every axis divides by
                    // 10^0 = 1 until ClearCache runs.
                    m_AxisDecPoint = new short[MaxUsedAxisID + 1];
                    int[] cncAxisDecPoint = State.Dump(m_TCPClientLink, (int)EStateIndex.AXISDPT, MaxUsedAxisID + 1);
                    if(cncAxisDecPoint == null)
                    {
                        return m_AxisDecPoint;
                    }
                    for (int axesIndex = 0; axesIndex <= MaxUsedAxisID; axesIndex++)
                    {
                        m_AxisDecPoint[axesIndex] = (Int16)(cncAxisDecPoint[axesIndex]);
                    }
                }
                return m_AxisDecPoint;
            }
        }

        private Int16[] GetPrAxis(int nFirst, int nLengthToRead)
        {
            // One Param.GetValue call per entry, and each value is truncated to Int16.
            Int16[] PrAxis = new Int16[nLengthToRead];
            for (Int32 AxisIndex = 0; AxisIndex < nLengthToRead; AxisIndex++)
            {
                PrAxis[AxisIndex] = (Int16)(Param.GetValue(m_TCPClientLink, nFirst + AxisIndex));
            }
            return PrAxis;
        }

        private String[] m_AllAxisName = null;
        private string[] AllAxisName
        {
            get
            {
                if (m_AllAxisName == null)
                {
                    // Indexed by axis ID up to the highest enabled ID. Axes that are not enabled
                    // get "".
                    m_AllAxisName = new string[this.MaxUsedAxisID + 1];
                    string NameTable = "XYZABCUVW";
                    for (Int32 AxisIndex = 0; AxisIndex <= this.MaxUsedAxisID; AxisIndex++)
                    {
                        String AxisName = "";
                        if (this.PrAxisCorrespond[AxisIndex] > 0 && this.PrAxisName[AxisIndex] > 0 && this.PrAxisName[AxisIndex] < 10000)
                        {
                            Int32 NameDirector = 0;
                            Int32 NameIndex = 0;
                            // The hundreds digit picks a letter from "XYZABCUVW", with 1 for X
                            // through 9 for W. A non-zero remainder is appended. For example, 301
                            // becomes "Z1" and 200 becomes "Y".
                            NameDirector = this.PrAxisName[AxisIndex] / 100;
                            if (NameDirector != 0)
                            {
                                AxisName = NameTable.Substring(NameDirector - 1, 1);
                            }
                            NameIndex = this.PrAxisName[AxisIndex] % 100;
                            if (NameIndex != 0)
                            {
                                AxisName += NameIndex.ToString();
                            }
                        }
                        m_AllAxisName[AxisIndex] = AxisName;
                    }
                }
                return m_AllAxisName;
            }
        }

        /// <summary>
        /// Bounds are inclusive, so Length is Max - Min + 1. For example, (10000, 14095) gives
        /// 4096.
        /// </summary>
        private struct ScopeRange
        {
            public ScopeRange(int min, int max)
            {
                this.Min = min;
                this.Max = max;
            }

            public int Length
            {
                get
                {
                    return this.Max - this.Min + 1;
                }
            }

            public int Max;
            public int Min;
        }

        /// <summary>
        /// 因為大寫M值是斷續的，所以要這種方式來定義
        /// </summary>
        private List<ScopeRange> m_MacroScope = null;
        /// <summary>
        /// Get the value range of Scope.
        /// </summary>
        private List<ScopeRange> MacroScope
        {
            get
            {
                if (m_MacroScope == null)
                {
                    // The three ranges are added in ascending order. isMacroNumberInRange relies
                    // on that order to stop early.
                    m_MacroScope = new List<ScopeRange>();
                    m_MacroScope.Add(new ScopeRange(1, 1999));
                    m_MacroScope.Add(new ScopeRange(10000, 14095));
                    m_MacroScope.Add(new ScopeRange(60000, 79999));
                }
                return m_MacroScope;
            }
        }

        /// <summary>
        /// Find if there is any macro variables in the arrary.
        /// </summary>
        /// <param name="num">The macro variables number.</param>
        private Boolean isMacroNumberInRange(Int32 num)
        {
            // Stops at the first range whose Min is above num. For example, 5000 is not in 1 to
            // 1999, and the next range starts at 10000, so the answer is false without checking
            // the third range.
            for (int i = 0; i < this.MacroScope.Count; i++)
            {
                if (this.MacroScope[i].Min <= num && this.MacroScope[i].Max >= num)
                {
                    return true;
                }
                else if (this.MacroScope[i].Min > num)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds "Class  ID  " followed by optional object text, the hint text, and a message
        /// looked up on the controller under "AlarmMsg::Class::ID=...". The class label and ID text
        /// therefore set both the display and the lookup key.
        /// </summary>
        private String TranslateAlarmToString(TAlarmInfo AlarmContent)
        {
            String Line = "";
            String ClassStr = "";
            String ObjectStr = "";
            String AlarmIDStr = AlarmContent.AlarmID.ToString();

            switch (AlarmContent.ClassID)
            {
                case EAlarmClassID.Compiler: //(0x0004)
                    ClassStr = "Compiler";
                    break;
                case EAlarmClassID.Coordinate: //(0x0001)
                    ClassStr = "Coordinate";
                    int nCoordObjectID = AlarmContent.ObjectID;
                    // Object IDs below 21 name an axis, 21 to 40 an NC program numbered ID - 20,
                    // and 41 to 50 a simulator numbered ID - 40. Anything higher adds no object
                    // text. For example, 23 gives the looked-up "The" text, then "3", then the
                    // NcProgram text.
                    if (nCoordObjectID < 21)
                    {
                        ObjectStr = this.GetAxisNameFromID(nCoordObjectID) + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Axis");
                    }
                    else if (nCoordObjectID < 41)
                    {
                        nCoordObjectID = nCoordObjectID - 20;
                        ObjectStr = RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::The") + nCoordObjectID.ToString() + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::NcProgram");
                    }
                    else if (AlarmContent.ObjectID < 51)
                    {
                        nCoordObjectID = nCoordObjectID - 40;
                        ObjectStr = RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::The") + nCoordObjectID.ToString() + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Simulator");
                    }
                    else
                    {
                        ObjectStr = "";
                    }
                    break;
                case EAlarmClassID.Macro: //(0x0008)
                    ClassStr = "Macro";
                    break;
                case EAlarmClassID.Motion: //(0x0002) 
                    ClassStr = "Motion";
                    int nMotionObjectID = AlarmContent.ObjectID;
                    // Motion alarms decode object IDs exactly like Coordinate alarms.
                    if (nMotionObjectID < 21)
                    {
                        ObjectStr = this.GetAxisNameFromID(nMotionObjectID) + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Axis");
                    }
                    else if (nMotionObjectID < 41)
                    {
                        nMotionObjectID = nMotionObjectID - 20;
                        ObjectStr = RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::The") + nMotionObjectID.ToString() + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::NcProgram");
                    }
                    else if (AlarmContent.ObjectID < 51)
                    {
                        nMotionObjectID = nMotionObjectID - 40;
                        ObjectStr = RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::The") + nMotionObjectID.ToString() + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Simulator");
                    }
                    else
                    {
                        ObjectStr = "";
                    }
                    break;
                case EAlarmClassID.Operation: //(0x0005)
                    ClassStr = "Operation";
                    if ((Int32)(AlarmContent.AlarmID) == 15)
                    {
                        // The object ID packs a start number and a count: 1205 gives start 12 and
                        // end 12 + 5 = 17, shown as "(O12~O17) ".
                        Int32 nStart = AlarmContent.ObjectID / 100;
                        Int32 nEnd = nStart + (AlarmContent.ObjectID % 100);
                        ObjectStr = "(O" + nStart.ToString() + "~O" + nEnd.ToString() + ") ";
                    }
                    break;
                case EAlarmClassID.PLCError: //(0x0000)
                    ClassStr = "MLC";
                    break;
                case EAlarmClassID.PLCHint: //(0x0006)
                    ClassStr = "MLCHint";
                    break;
                case EAlarmClassID.Spindle: //(0x0003)
                    ClassStr = "Spindle";
                    break;
                case EAlarmClassID.Msg: //(0x0009)
                    ClassStr = "MSG";
                    break;
                case EAlarmClassID.Servo: //(0x000a)
                    ClassStr = "Servo";
                    // Servo and drive alarms show the ID in hex with an "h" suffix, so 26 becomes
                    // "1Ah". The lookup key uses that hex form as well.
                    AlarmIDStr = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    ObjectStr = this.GetAxisNameFromID((Int32)(AlarmContent.ObjectID)) + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Axis");
                    break;
                case EAlarmClassID.DrvYasakawa: // YASKAWA
                    ClassStr = "Drv_YASKAWA";
                    AlarmIDStr = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    ObjectStr = this.GetAxisNameFromID((Int32)(AlarmContent.ObjectID)) + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Axis");
                    break;
                case EAlarmClassID.DrvCalleno: // CALLENO
                    ClassStr = "Drv_CALLENO";
                    AlarmIDStr = String.Format("{0:X}", AlarmContent.AlarmID) + "h";
                    ObjectStr = this.GetAxisNameFromID((Int32)(AlarmContent.ObjectID)) + RemoteCnc.RemoteLookup(m_TCPClientLink, "MMI::Alarm::Axis");
                    break;

                case EAlarmClassID.AxisAlreadyUsed:
                    break;
                default:
                    break;
            }


            //Translated alarm information.
            String AlarmMsgKey = "AlarmMsg::" + ClassStr + "::" + "ID=" + AlarmIDStr;
            // The class label is rebuilt for display only after the lookup key has been formed
            // from it.
            ClassStr = ClassStr + "  " + AlarmIDStr + "  ";

            ObjectStr = ObjectStr + AlarmContent.HintText + " " + RemoteCnc.RemoteLookup(m_TCPClientLink, AlarmMsgKey);
            return ClassStr + ObjectStr;
        }

        private String GetAxisNameFromID(Int32 AxisID)
        {
            String AxisName = "";
            // AxisID is one-based: 1 means axis index 0. IDs outside 1 to MaxUsedAxisID + 1 give
            // "", and 0 is one of them.
            if (AxisID < 1 || AxisID > (this.MaxUsedAxisID + 1))
            {
                return AxisName;
            }

            Int32 NameDirector, NameIndex;
            Int32 AxisIndex = AxisID - 1;
            NameDirector = PrAxisName[AxisIndex];

            // Uses the same hundreds-digit letter scheme as AllAxisName but does not check whether
            // the axis is enabled. The numeric suffix is added only when a letter was found.
            if (NameDirector < 10000)
            {
                NameIndex = NameDirector / 100;
                if (NameIndex == 1)
                {
                    AxisName = ("X");
                }
                else if (NameIndex == 2)
                {
                    AxisName = ("Y");
                }
                else if (NameIndex == 3)
                {
                    AxisName = ("Z");
                }
                else if (NameIndex == 4)
                {
                    AxisName = ("A");
                }
                else if (NameIndex == 5)
                {
                    AxisName = ("B");
                }
                else if (NameIndex == 6)
                {
                    AxisName = ("C");
                }
                else if (NameIndex == 7)
                {
                    AxisName = ("U");
                }
                else if (NameIndex == 8)
                {
                    AxisName = ("V");
                }
                else if (NameIndex == 9)
                {
                    AxisName = ("W");
                }

                NameIndex = NameDirector % 100;
                if (AxisName.Length > 0 && NameIndex > 0)
                {
                    AxisName += (NameIndex.ToString());
                }
            }

            return AxisName;
        }

        private Int32 GetIDFromAxisName(String AxisName)
        {
            Int32 AxisId = -1;

            // The match is exact and case-sensitive. Axes that are not enabled hold "", so an
            // empty name matches the first of them.
            for (Int32 AxisIndex = 0; AxisIndex < AllAxisName.Length; AxisIndex++)
            {
                if (AllAxisName[AxisIndex] == AxisName)
                {
                    AxisId = AxisIndex;
                    break;
                }
            }

            // AllAxisName is indexed by axis ID, so the index found is the axis ID.
            return AxisId;
        }

        private Int32 ParamMaxNumber
        {
            get
            {
                // A fixed upper bound used to clip parameter reads in GetParamData and returned by
                // GetParamMax.
                return 10000;
            }
        }

        private Int16[] m_LatheToolAxisMappingID = null;
        private Int16[] LatheToolAxisMappingID
        {
            get
            {
                if (m_LatheToolAxisMappingID == null)
                {
                    List<Int16> ListLatheToolAxisMappingID = new List<Int16>();
                    for (Int16 index = 0; index < EnableAxisMappingID.Length; index++)
                    {
                        // Only enabled axes with an ID below 6 and an axis type of exactly 0 are
                        // used as lathe tool axes.
                        if (EnableAxisMappingID[index] < 6 && PrAxisType[EnableAxisMappingID[index]] == 0)
                        {
                            ListLatheToolAxisMappingID.Add(EnableAxisMappingID[index]);
                        }
                    }
                    m_LatheToolAxisMappingID = new short[ListLatheToolAxisMappingID.Count];
                    ListLatheToolAxisMappingID.CopyTo(m_LatheToolAxisMappingID);
                }
                return m_LatheToolAxisMappingID;
            }
        }
        private Int16 LatheToolDataLength
        {
            get
            {
                // Two columns per lathe axis (wear and geometry) plus radius geometry, radius wear
                // and nose. For example, 2 axes give 7 columns.
                return (Int16)(LatheToolAxisMappingID.Length * 2 + 3);
            }
        }

        private Int16 MillToolDataLength
        {
            get
            {
                // Matches the four mill columns: radius geometry, radius wear, length geometry,
                // length wear.
                return 4;
            }
        }

        private ErrorCode isServerWinCE(out bool result)
        {
            // A System directory that starts with "\\DISKC", in any case, counts as WinCE. A null
            // or empty directory gives ErrorNoOut and sets result to false.
            string cncSystemDirs = RemoteCnc.LookupCncDirs(m_TCPClientLink, "System");
            if (String.IsNullOrEmpty(cncSystemDirs))
            {
                result = false;
                return ErrorCode.ErrorNoOut;
            }

            var bOnDiskC = cncSystemDirs.ToUpper().StartsWith("\\DISKC");
            if (bOnDiskC)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return ErrorCode.NormalTermination;
        }
        #endregion private 

        #region 建構子/解構子
        /// <summary>
        /// Delegates with an empty internal key.
        /// </summary>
        public CallenoRemoteObj(String szIPAddress, UInt32 nTimeout) : this(szIPAddress, nTimeout, "")
        {
        }
        /// <summary>
        /// 遠端遙控物件
        /// </summary>
        /// <param name="szIPAddress">遠端連線IP</param>
        /// <param name="nTimeout">連線Timeout</param>
        public CallenoRemoteObj(String szIPAddress, UInt32 nTimeout, string szInternalKey)
        {
            // Stores only the connection settings, and nothing goes over the network until
            // Connect.
            m_IPAddress = szIPAddress;
            m_timeout = nTimeout;
            m_szInternalKey = szInternalKey;
            // The delegate is kept in a field so Dispose can remove the same instance from the
            // static event. While it stays subscribed, the static event keeps this object
            // reachable.
            m_TCPRetrying = new OcApiTCP.RetryingEventHandler(this.OcApiTCP_TCPRetrying);
            OcApiTCP.TCPRetrying += m_TCPRetrying;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CallenoRemoteObj()
        {
            // Only reached once the object is no longer reachable, which the static event
            // subscription prevents until Dispose has removed it.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool isDisposing)
        {
            // A second Dispose does nothing.
            if (m_isDisposed)
                return;
            // Removes the handler from the process-wide retry event.
            OcApiTCP.TCPRetrying -= m_TCPRetrying;
            this.m_TCPRetrying = null;
            // The handle is forgotten without a disconnect call, so a later Connect would create a
            // new link.
            this.m_TCPClientLink = IntPtr.Zero;
            this.m_isDisposed = true;
        }
        #endregion

        #region private member #2 (for C#)

        /// <summary>
        /// Communication link in internal usage.
        /// </summary>
        private IntPtr m_TCPClientLink = IntPtr.Zero;

        /// <summary>
        /// Address passed to MULTITCPAddLinkEx and MultiTCPConnect.
        /// </summary>
        private string m_IPAddress = null;

        /// <summary>
        /// Passed to MULTITCPAddLinkEx only when the link is first created.
        /// </summary>
        private string m_szInternalKey = "";

        /// <summary>
        /// The timeout.
        /// </summary>
        private UInt32 m_timeout = 0;

        /// <summary>
        /// To decide whether main object is disposed or not,
        /// If m_isDisposed = false, don't dispose Main Object manually.
        /// </summary>
        private Boolean m_isDisposed = false;

        /// <summary>
        /// Cached CNC information.
        /// </summary>
        private string m_CNCModel = null;

        /// <summary>
        /// Cached like m_CNCModel and cleared by ClearCache. The tool-offset members depend on it.
        /// </summary>
        private string m_MachineType = null;

        private string m_SerialNo = null;

        private string m_MainBoardPlatformName = null;

        /// <summary>
        /// Null means not yet read. An empty string is a cached result with no options enabled.
        /// </summary>
        private string m_szCncOption = null;

        #endregion
    }


}
