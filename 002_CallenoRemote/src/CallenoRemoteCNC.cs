using System;
using System.IO;
using System.Collections.Generic;


namespace Calleno.Remote
{
    /// <summary>
    /// The Calleno Remote CNC Interface
    /// </summary>
    public class CallenoRemoteCNC : IDisposable
    {
        /// <summary>
        /// Version of CallenoLIB
        /// </summary>
        public const string VER = "1.0.12.0";

        /// <summary>
        /// max port number for map NC and Driver H function 
        /// </summary>
        private const int PORT_MAX = 10500;
        /// <summary>
        /// min port number for map NC and Driver H function 
        /// </summary>
        private const int PORT_MIN = 10000;
        /// <summary>
        /// time out for read operation, value = 10
        /// </summary>
        private const int TIMEOUT_READ = 10;
        /// <summary>
        /// time out for write operation, value = 100
        /// </summary>
        private const int TIMEOUT_WRITE = 100;

        /// <summary>
        /// Remote Access Object.
        /// </summary>
        private CallenoRemoteObj m_RemoteObj = null;

        /// <summary>
        /// Is the object disposed?
        /// </summary>
        private bool m_isDisposed;



        /// <summary>
        /// Instantiate a remote CNC object for access.
        /// </summary>
        /// <param name="szHostIP">The Host IP address.</param>
        public CallenoRemoteCNC(string szHostIP)
            : this(szHostIP, 1000, "")
        { }

        /// <summary>
        /// Instantiate a remote CNC object for access.
        /// </summary>
        /// <param name="szHostIP">The Host IP address.</param>
        /// <param name="nTimeout">Remote side timeout in millisecond.</param>
        public CallenoRemoteCNC(string szHostIP, int nTimeout)
            : this(szHostIP, nTimeout, "")
        { }

        private string m_Host = "";
        /// <summary>
        /// These initial values are always replaced, because every constructor chains to the
        /// three-argument one. With the host-only constructor the timeout becomes 1000 ms, not
        /// 5000.
        /// </summary>
        private int m_TimeOut = 5 * 1000;
        private string m_szInternalKey = "";
        /// <summary>
        /// Instantiate a remote CNC object for access.
        /// </summary>
        /// <param name="szHostIP">The Host IP address.</param>
        /// <param name="nTimeout">Remote side timeout in millisecond.</param>
        /// <param name="szInternalKey">Internal Key for connecttion, default is empty</param>
        public CallenoRemoteCNC(string szHostIP, int nTimeout, string szInternalKey)
        {
            // Nothing is validated here. An empty host or a negative timeout only shows up later,
            // in Connect: calls that check the connection then return SocketError, and the
            // connection-gated getters return false, "" or 0.
            m_Host = szHostIP;
            m_TimeOut = nTimeout;
            m_szInternalKey = szInternalKey;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~CallenoRemoteCNC()
        {
            Dispose(false);
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            // The object is disconnected and released first. Suppressing finalization afterwards
            // means the finalizer never runs this cleanup a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        /// <param name="isDisposing">Dispose from Dispose Method</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Check to see if Dispose has already been called.
            // If this is the second calll, just return. 
            if (m_isDisposed) return;

            // deinit runs before the flag is set. A second Dispose then returns at the check
            // above, and a repeated deinit does nothing because it has already set m_RemoteObj to
            // null.
            this.deinit();
            m_isDisposed = true;
        }

        private void deinit()
        {
            // A DisConnect failure is swallowed so that the finally block still disposes the
            // object and clears the field.
            try
            {
                if (m_RemoteObj != null)
                {
                    m_RemoteObj.DisConnect();
                }
            }
            catch { }
            finally
            {
                // Clearing the field is what makes the next IsConnected build a new connection, as
                // long as a host is set, instead of reaching the disposed object.
                if (m_RemoteObj != null)
                {
                    m_RemoteObj.Dispose();
                    m_RemoteObj = null;
                }

            }
        }

        #region PRIVATE METHODS

        /// <summary>
        /// Check and connect to the remote control.
        /// </summary>
        private bool IsConnected
        {
            get
            {
                // The lock object is static, so connection checks from every instance, whatever
                // its host, run one at a time. Each public call takes and releases the lock once
                // per check. READ_gcode, for example, checks three times: once itself and once in
                // each READ_system_variable call.
                lock (m_LockSection)
                {
                    // Same value as ErrorCode.NormalTermination (0), which both Connect and
                    // APIInit return on success.
                    const int DEF_RETCODE_NORMAL = 0;

                    // Only a missing object with a non-empty host leads to a fresh Connect. Every
                    // other case goes through APIInit, which calls Connect on the existing object
                    // again. That includes an object kept after a failed Connect. With an empty
                    // host and no object, APIInit throws on the null reference and its catch turns
                    // that into SocketError, so the result is false.
                    bool bResult = true;
                    // Handle not exist and remote destination exist.
                    if (m_RemoteObj == null && m_Host != "")
                    {
                        // Connect Remote CNC
                        if (Connect() != DEF_RETCODE_NORMAL)
                        {
                            bResult = false;
                        }
                    }
                    else
                    {
                        // Check connect status.
                        if (APIInit() != DEF_RETCODE_NORMAL)
                        {
                            // Connection lost.
                            bResult = false;
                        }
                    }

                    return (bResult);
                }
            }
        }

        /// <summary>
        /// Connect to the remote CNC.
        /// </summary>
        /// <returns>See return codes in constants</returns>
        private short Connect()
        {
            // An empty host or a negative timeout is rejected before any object is built. A
            // timeout of zero passes. This check is also what keeps the uint cast below from
            // wrapping a negative value.
            if (m_Host == "" || m_TimeOut < 0)
            {
                return (short)ErrorCode.SocketError;
            }
            try
            {
                // If the constructor throws, the assignment never happens and m_RemoteObj stays as
                // it was, null on the path from IsConnected. The next check then tries a full
                // Connect again.
                m_RemoteObj = new CallenoRemoteObj(m_Host, (uint)m_TimeOut, m_szInternalKey);
            }
            catch
            {
                return (short)ErrorCode.SocketError;
            }

            if (m_RemoteObj == null)
            {
                return (short)ErrorCode.SocketError;
            }
            // Building the object is not enough; the handshake in APIInit decides the return code.
            // If it fails, the object is kept, and later checks retry through APIInit only,
            // without building a new one.
            return this.APIInit();
        }

        /// <summary>
        /// Check API initialized or not
        /// </summary>
        /// <returns>See return codes in constants</returns>
        private short APIInit()
        {
            // APIInit runs on every public call once an object exists. Any exception, including
            // one from a null m_RemoteObj, maps to SocketError. A false result maps to SocketError
            // as well, so callers cannot tell the two apart.
            bool bResult = false;
            try
            {
                bResult = m_RemoteObj.Connect();
            }
            catch
            {
                return (short)ErrorCode.SocketError;
            }

            if (bResult == true)
            {
                return (short)ErrorCode.NormalTermination;
            }
            else
            {
                return (short)ErrorCode.SocketError;
            }
        }
        #endregion

        #region BASIC

        /// <summary>
        /// Get remote host IP
        /// </summary>
        public string Host
        {
            get { return (m_Host); }
        }

        /// <summary>
        /// Get CNC Series Number
        /// </summary>
        public string SeriesNo
        {
            // Every getter in this form returns "" when the CNC cannot be reached, which looks the
            // same as an empty value sent by the CNC.
            get { return (this.IsConnected ? m_RemoteObj.SeriesNo : ""); }
        }

        /// <summary>
        /// Close Control Object
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Verify remote control is connected or not.
        /// </summary>
        /// <returns>Connected/False</returns>
        public bool isConnected()
        {
            // This public check can open a connection as a side effect, because the private
            // IsConnected connects when no object exists yet. It returns true only when both the
            // handshake and m_RemoteObj.IsConnected report success.
            if (!this.IsConnected) return (false);
            if (m_Host == "" || m_TimeOut < 0) return (false);


            return m_RemoteObj.IsConnected();

        }

        /// <summary>
        /// 取得主機板型號資訊.
        /// </summary>
        public string MainBoardPlatformName
        {
            get { return (this.IsConnected ? m_RemoteObj.MainBoardPlatformName : ""); }
        }

        /// <summary>
        /// 取得 CNC 功能.
        /// </summary>
        public string CncOption
        {
            get { return (this.IsConnected ? m_RemoteObj.CncOption : ""); }
        }

        /// <summary>
        /// Get Password Seed
        /// </summary>
        public string PassSeed
        {
            get { return (this.IsConnected ? m_RemoteObj.PassSeed : ""); }
        }

        /// <summary>
        /// Request a remote serious control channle.
        /// </summary>
        /// <param name="szToken">Plain Token for Token verify.</param>
        /// <param name="nResult">Request Status</param>
        /// <param name="szCncData">CNC Summery</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short RequestUTChannel(string szToken, out int nResult, out string szCncData)
        {
            // Out parameters must be assigned before the conditional, because the remote call only
            // runs when connected. On SocketError, nResult is 0 and szCncData is "".
            szCncData = "";
            nResult = 0;
            return (this.IsConnected ? m_RemoteObj.RequestUTChannel(szToken, out nResult, out szCncData) : ((short)ErrorCode.SocketError));
        }

        /// <summary>
        /// Reads the current control channel state.
        /// </summary>
        /// <param name="nDeviceID">the ID for requested device. The higher wold replace the preivous deviceID.</param>
        /// <param name="nState">The Control Channel state.</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short Read_UTChannelState(string nDeviceID, out int nState)
        {
            nState = 0;
            return (this.IsConnected ? m_RemoteObj.GetUTChannelState(nDeviceID, out nState) : ((short)ErrorCode.SocketError));
        }

        /// <summary>
        /// Write CNC Using time. TESTING CALLENO INTERNAL
        /// </summary>
        /// <param name="szPassWord"></param>
        /// <param name="nResult"></param>
        /// <returns></returns>
        public short SetCncUseTime(string szPassWord, out int nResult)
        {
            nResult = 0;
            return (this.IsConnected ? m_RemoteObj.SetCncUseTime(szPassWord, out nResult) : ((short)ErrorCode.NormalTermination));
        }




        #endregion

        #region File Upload

        /// <summary>
        /// Verify CNC Diskon Key Dipole.
        /// </summary>
        /// <returns>True if DiskOnKey Dipole is exist or not.</returns>
        public bool isUSBExist()
        {
            return (this.IsConnected ? m_RemoteObj.IsUSBExist() : false);
        }

        /// <summary>
        /// READ CNC Free Space
        /// </summary>
        /// <param name="CncFreeSpace">Free Space (In Bytes)</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_CncFreeSpace(out Int64 CncFreeSpace)
        {
            CncFreeSpace = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            short nRet = m_RemoteObj.GetCncFreeSpace(out CncFreeSpace);
            return (nRet);
        }

        /// <summary>
        /// Clear Device Cache
        /// </summary>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short ClearCache()
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            short nRet = m_RemoteObj.ClearCache();

            return (nRet);
        }
        /// <summary>
        /// 上傳軌跡檔(Software).
        /// </summary>
        /// <param name="Source">Absulote file path in source PC  </param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short UPLOAD_software(string Source)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            return (m_RemoteObj.UploadSoftware(Source));
        }
        /// <summary>
        /// 上傳PLC檔.
        /// </summary>
        /// <param name="Source">Absulote file path in source PC  </param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short UPLOAD_plc_file(string Source)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            return (m_RemoteObj.UploadPlcFile(Source));
        }
        /// <summary>
        /// 上傳參數檔.
        /// </summary>
        /// <param name="Source">Absulote file path in source PC  </param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short UPLOAD_param_file(string Source)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            return (m_RemoteObj.UploadParamFile(Source));
        }
        /// <summary>
        /// 上傳 NC 檔.
        /// </summary>
        /// <param name="Source">Absulote file path in source PC  </param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short UPLOAD_nc_mem(string Source)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            return (m_RemoteObj.UploadNCFile(Source));
        }

        /// <summary>
        /// Does the file upload process done. READ_file_upload_done
        /// </summary>
        public bool isFileUploadDone
        {
            get { return (this.IsConnected ? m_RemoteObj.FileUploadDone : false); }
        }

        /// <summary>
        /// Get File Upload Process Error Code READ_file_upload_error_code
        /// </summary>
        public short FileUploadErrorCode
        {
            // When the connection check fails this reports SocketError. The upload can report that
            // same value itself, so check isConnected when the difference matters.
            get { return (this.IsConnected ? m_RemoteObj.FileUploadErrorCode : (short)ErrorCode.SocketError); }
        }
        /// <summary>
        /// Get File Upload process total progress unit. READ_file_upload_total_progress
        /// </summary>
        public uint FileUploadTotalProgress
        {
            // 0 here also means "not connected", which cannot be told apart from a real zero
            // progress value.
            get { return (this.IsConnected ? m_RemoteObj.FileUploadTotalProgress : 0); }
        }
        /// <summary>
        /// Get File Upload process current progress stage READ_file_upload_current_progress
        /// </summary>
        public uint FileUploadCurrentProgress
        {
            get { return (this.IsConnected ? m_RemoteObj.FileUploadCurrentProgress : 0); }
        }
        #endregion

        #region File Download

        /// <summary>
        /// Download NC Source file.
        /// </summary>
        /// <param name="Source">File Name</param>
        /// <param name="Destination">目的位址(Local path)</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short DOWNLOAD_nc_mem(string Source, string Destination)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            // The local file is Destination joined with the remote Source name. For example,
            // Destination "D:\nc" and Source "prog.nc" give "D:\nc\prog.nc". If Source is a rooted
            // path, Path.Combine returns Source unchanged and Destination is ignored.
            short nRet = m_RemoteObj.DownloadNCFile(Source, Path.Combine(Destination, Source));
            return (nRet);
        }

        /// <summary>
        /// 是否已經完成下載檔案
        /// </summary>
        public bool isFileDownloadDone
        {
            get { return (this.IsConnected ? m_RemoteObj.FileDownloadDone : false); }
        }

        /// <summary>
        /// Get Error Id of File Download process.
        /// </summary>
        public short FileDownloadErrorCode
        {
            get { return (this.IsConnected ? m_RemoteObj.FileDownloadErrorCode : (short)ErrorCode.SocketError); }
        }

        /// <summary>
        /// Get total progress Id of downloading.
        /// </summary>
        public uint FileDownloadTotalProgress
        {
            get { return (this.IsConnected ? m_RemoteObj.FileDownloadTotalProgress : 0); }
        }
        /// <summary>
        /// Get current progress Id of downloading.
        /// </summary>
        public uint FileDownloadCurrentProgress
        {
            get { return (this.IsConnected ? m_RemoteObj.FileDownloadCurrentProgress : 0); }
        }
        #endregion

        #region Work Authority

        /// <summary>
        /// Get CNC DiskC available space.
        /// </summary>
        /// <param name="DiskC_FreeSpace">DiskC free space, unit Bit</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_diskCFreeSpace(out Int64 DiskC_FreeSpace)
        {
            DiskC_FreeSpace = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            // The drive argument is the literal path \DiskC, a single backslash once the escape is
            // applied.
            short nRet = m_RemoteObj.GetDiskFreeSpace("\\DiskC", out DiskC_FreeSpace);

            return (nRet);
        }

        /// <summary>
        /// 讀取使用時間
        /// </summary>
        /// <param name="Status">Status of Time Limetation Function.</param>
        /// <param name="TimeStart">Time Limetation Starting Date.</param>
        /// <param name="TimeExpire">Time Limetation Of Day.</param>
        /// <param name="TimeRemain">Time Limetation Remaining.</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_useTime(out string Status, out string TimeStart, out string TimeExpire, out int TimeRemain)
        {
            Status = "";
            TimeStart = "";
            TimeExpire = "";
            TimeRemain = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            // Every step from the status read through the date conversions sits in one try block.
            // Any exception becomes VersionMismach, and outputs assigned before the throw, such as
            // Status, keep their values.
            try
            {
                int nState = m_RemoteObj.TimeStatus;
                Status = m_RemoteObj.GetStatusMeaning(nState);
                // The status text is trimmed before comparing, so "error" with surrounding spaces
                // also counts. The comparison is case-sensitive.
                if (Status.Trim().Equals("error"))
                {
                    return ((short)ErrorCode.VersionMismach);
                }

                int m_TimeRemain = m_RemoteObj.TimeRemain;
                int TimeLimmit = m_RemoteObj.TimeSet;
                int TimeSatrt = m_RemoteObj.TimeStart;

                // A limit of 0, -1 or 0x0fffffff is reported as TimeExpire "0" and is never passed
                // to GetEndDate. Any other value is turned into an end date from the start value.
                if (TimeLimmit == 0 || TimeLimmit == -1 || TimeLimmit == 0x0fffffff)
                {
                    TimeExpire = "0";
                }
                else
                {
                    TimeExpire = m_RemoteObj.GetEndDate(TimeSatrt, TimeLimmit);
                }

                // The start value is converted in every case, including when TimeExpire is "0".
                TimeStart = m_RemoteObj.GetLongToDate(TimeSatrt);
                TimeRemain = m_TimeRemain;
            }
            catch
            {
                return ((short)ErrorCode.VersionMismach);
            }

            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get the Date&amp;Time of remote host machine.
        /// </summary>
        /// <param name="remoteTime">Remote Date/Time</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_remoteTime(out DateTime remoteTime)
        {
            // The out value is preset to this machine's clock. When the connection check fails,
            // the caller gets local time together with SocketError, so check the return code
            // before using the value.
            remoteTime = DateTime.Now;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetRemoteSysTime(out remoteTime);
            return (nRet);
        }

        /// <summary>
        /// Write Sys Year month day to remote machine
        /// </summary>
        /// <param name="Year">YYYY(1960~2019)  including</param>
        /// <param name="Month">MM(1~12)</param>
        /// <param name="Day">DD(1~30)</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_remoteDate(int Year, int Month, int Day)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetRemoteDate(Year, Month, Day);

            return (nRet);
        }

        /// <summary>
        /// Write Sys hour minute second to remote machine
        /// </summary>
        /// <param name="Hour">24-hour system(0~23)</param>
        /// <param name="Minute">(0~60)</param>
        /// <param name="Second">(0~60)</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_remoteTime(int Hour, int Minute, int Second)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            short nRet = m_RemoteObj.SetRemoteTime(Hour, Minute, Second);

            return (nRet);
        }


        #endregion

        #region Device Status

        /// <summary>
        /// 讀取系統型號資訊
        /// </summary>
        /// <param name="Axes">The total axes of control channel.</param>
        /// <param name="CncType">Term of CncType.</param>
        /// <param name="MaxAxes">Max possible axes supported by cnc.</param>
        /// <param name="Series">Machine Type of device</param>
        /// <param name="Nc_Ver">CNC Version.</param>
        /// <param name="AxisName">Supported AxisName</param>
        /// <returns></returns>
        public short READ_information(out short Axes, out string CncType,
                                        out short MaxAxes, out string Series,
                                        out string Nc_Ver, out string[] AxisName)
        {
            // Reference outputs start as null, not empty, so callers must check the return code
            // before dereferencing them.
            Axes = 0;
            CncType = null;
            MaxAxes = 0;
            Series = null;
            Nc_Ver = null;
            AxisName = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            // An exception from any of these reads maps to SocketError. Outputs already assigned
            // before the throw keep their values.
            try
            {
                Axes = m_RemoteObj.EnableAxes;
                CncType = m_RemoteObj.CncModel;
                MaxAxes = m_RemoteObj.MaxAxes;
                Series = m_RemoteObj.MachineType;
                Nc_Ver = m_RemoteObj.CNCVer;
                AxisName = m_RemoteObj.SupportAxisName;

            }
            catch
            {
                return (short)ErrorCode.SocketError;
            }
            return (short)ErrorCode.NormalTermination;
        }
        /// <summary>
        /// 讀取狀態資訊(GET_STATUS)
        /// </summary>
        /// <param name="MainProg">Main Program Name.</param>
        /// <param name="CurProg">Current Executing Program Name.</param>
        /// <param name="CurSeq">Current Executing Sequence Line.</param>
        /// <param name="Mode">Device Mode</param>
        /// <param name="Status">Device Status</param>
        /// <param name="Alarm">If Alarm Exist</param>
        /// <param name="EMG">If EMB Exist</param>
        /// <returns></returns>
        public short READ_status(out string MainProg, out string CurProg, out int CurSeq,
                                    out string Mode, out string Status, out string Alarm, out string EMG)
        {
            MainProg = null;
            CurProg = null;
            CurSeq = 0;
            Mode = null;
            // Status, Alarm and EMG start as "****". Alarm only ever changes to "ALARM" and EMG
            // only to "EMG", so "****" also appears on success to mean "not set".
            Status = "****";
            Alarm = "****";
            EMG = "****";

            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            // The program, sequence, mode and status fields are filled before the PLC read below.
            // A failing PLC read therefore still leaves them set while returning its own error
            // code.
            MainProg = m_RemoteObj.MainProg;
            CurProg = m_RemoteObj.CurProg;
            CurSeq = m_RemoteObj.CurSeq;
            Mode = m_RemoteObj.Mode;
            Status = m_RemoteObj.Status;

            if (m_RemoteObj.IsAlarmExist)
            {
                Alarm = "ALARM";
            }

            byte[] PlcDataB = null;
            // Reads one C-bit byte: start and end are the same address. The call goes through the
            // public wrapper, which runs its own connection check.
            short nRet = READ_plc_cbit(36, 36, out PlcDataB);
            if (nRet != 0) return (nRet);
            // A null buffer that comes back with a zero return code is reported as CNCBusy.
            if (PlcDataB == null) return (short)ErrorCode.CNCBusy;

            // Only a byte equal to 0xff sets EMG. Any other value, including other nonzero values,
            // leaves "****".
            if (PlcDataB[0] == 0xff)
            {
                EMG = "EMG";
            }

            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// 讀取顯示座標系的各軸位置資訊
        /// </summary>
        /// <param name="AxisName">Supported Axis(ABCXYZ)</param>
        /// <param name="DecPoint">小數點位數</param>
        /// <param name="Unit">Unit Of position: inch/mm.</param>
        /// <param name="Mach">機械座標</param>
        /// <param name="Abs">絕對座標</param>
        /// <param name="Rel">相對座標</param>
        /// <param name="Dist">餘移動量</param>
        /// <returns> short: /The return code of the function</returns>

        public short READ_position(out string[] AxisName, out short DecPoint, out string[] Unit,
                                    out float[] Mach, out float[] Abs, out float[] Rel, out float[] Dist)
        {
            AxisName = null;
            DecPoint = 0;
            Unit = null;
            Mach = null;
            Abs = null;
            Rel = null;
            Dist = null;

            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            AxisName = m_RemoteObj.SupportAxisName;
            DecPoint = m_RemoteObj.DecPoint;
            Unit = m_RemoteObj.Unit;
            Mach = m_RemoteObj.MachineCoordinate;
            Abs = m_RemoteObj.AbsoluteCoordinate;
            Rel = m_RemoteObj.RelativeCoordinate;
            Dist = m_RemoteObj.DistanceCoordinate;
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// 設定各軸相對座標
        /// </summary>
        /// <param name="AxisName">Axis Name</param>
        /// <param name="PosValue">Position Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_relpos(string AxisName, double PosValue)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            short nRet = m_RemoteObj.SetRelativPosition(AxisName, PosValue);

            return (nRet);
        }

        /// <summary>
        /// 讀取G碼顯示
        /// </summary>
        /// <param name="GData">Supported G code </param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        /// <remarks>NC Datas are not readable when set in edit mode in CNC side.</remarks>
        public short READ_gcode(out string[] GData)
        {

            // The list collects results from two reads. An error in either read returns before
            // GData is assigned, so GData stays null.
            List<string> GGroup = new List<string>();

            GData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            double[] SystemVariable = null;
            // G00~G03
            short nRet = READ_system_variable(1, 1000, 1028, out SystemVariable);
            if (nRet != 0) return (nRet);
            if (SystemVariable != null)
            {
                // Only every second value of the 1000 to 1028 range is used. That range holds 29
                // values, so indexes 0, 2, ..., 28 give 15 entries.
                for (int i = 0; i < SystemVariable.Length; i += 2)
                {
                    // Each value is truncated to int and padded to two digits. For example, 1.0
                    // gives "G01" and 17.0 gives "G17".
                    GGroup.Add(("G" + ((int)SystemVariable[i]).ToString("00")));
                }
            }

            //G54...G59
            nRet = READ_system_variable(1, 1040, 1040, out SystemVariable);
            // A failure here discards the codes already collected from the first read, because
            // GData is only filled at the end.
            if (nRet != 0) return (nRet);
            if (SystemVariable != null)
            {
                // A value up to 6 gives G followed by 54 plus the value, so 0 gives "G54" and 3
                // gives "G57". A larger value such as 7 gives "G54P7".
                if (SystemVariable[0] <= 6)
                {
                    GGroup.Add("G" + (54 + (int)SystemVariable[0]).ToString());
                }
                else
                {
                    GGroup.Add("G54P" + ((int)SystemVariable[0]).ToString());
                }
            }

            // GData is a new array copied from the list. With nothing collected it stays null, not
            // an empty array.
            if (GGroup.Count > 0)
            {
                GData = new string[GGroup.Count];
                GGroup.CopyTo(GData);
            }
            return (short)ErrorCode.NormalTermination;
        }


        /// <summary>
        /// Get S T M F H D code.
        /// </summary>
        /// <param name="HCode">HCode</param>
        /// <param name="DCode">DCode</param>
        /// <param name="TCode">TCode</param>
        /// <param name="MCode">MCode</param>
        /// <param name="FCode">FCode</param>
        /// <param name="SCode">SCode</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_othercode(out int HCode, out int DCode, out int TCode,
                                        out int MCode, out int FCode, out int SCode)
        {
            HCode = 0;
            DCode = 0;
            TCode = 0;
            MCode = 0;
            FCode = 0;
            SCode = 0;

            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            // One array is reused for every read. The codes are read in the order D, H, S, T, M,
            // F, and the first failing read returns at once. Codes read before it keep their
            // values; later ones stay 0.
            double[] SystemVariable = null;
            short nRet = 0;

            // D Code
            if ((nRet = READ_system_variable(1, 1030, 1030, out SystemVariable)) != 0)
            {
                return (nRet);
            }
            if (SystemVariable != null)
            {
                DCode = (int)SystemVariable[0];
            }

            // H Code
            if ((nRet = READ_system_variable(1, 1032, 1032, out SystemVariable)) != 0)
            {
                return (nRet);
            }
            if (SystemVariable != null)
            {
                HCode = (int)SystemVariable[0];
            }

            // S Code
            if ((nRet = READ_system_variable(1, 1034, 1034, out SystemVariable)) != 0)
            {
                return (nRet);
            }
            if (SystemVariable != null)
            {
                SCode = (int)SystemVariable[0];
            }

            // T Code
            if ((nRet = READ_system_variable(1, 1036, 1036, out SystemVariable)) != 0)
            {
                return (nRet);
            }
            if (SystemVariable != null)
            {
                TCode = (int)SystemVariable[0];
            }

            // M Code
            if ((nRet = READ_system_variable(1, 1038, 1038, out SystemVariable)) != 0)
            {
                return (nRet);
            }
            if (SystemVariable != null)
            {
                MCode = (int)SystemVariable[0];
            }
            // F Code
            if ((nRet = READ_system_variable(1, 1046, 1046, out SystemVariable)) != 0)
            {
                return (nRet);
            }
            if (SystemVariable != null)
            {
                FCode = (int)SystemVariable[0];
            }

            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get Spindle Status
        /// </summary>
        /// <param name="OvFeed">Over-ridden Feed-rate</param>
        /// <param name="OvSpindle">Over-ridden Spindle Speed</param>
        /// <param name="ActFeed">Actual Feed-rate</param>
        /// <param name="ActSpindle">Actual Spindle Speed</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_spindle(out float OvFeed, out float OvSpindle, out float ActFeed, out int ActSpindle)
        {
            OvFeed = 0f;
            OvSpindle = 0f;
            ActFeed = 0f;
            ActSpindle = 0;

            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            OvFeed = m_RemoteObj.FeedrateOverride;
            OvSpindle = m_RemoteObj.SpindleOverride;
            ActFeed = m_RemoteObj.FeedrateActual;
            ActSpindle = m_RemoteObj.SpindleActual;
            return (short)ErrorCode.NormalTermination;
        }


        /// <summary>
        /// Get Timer Type
        /// </summary>
        /// <param name="PowerOnTime">Power-On Time</param>
        /// <param name="AccumulateCuttingTime">Accumulated Cutting Time</param>
        /// <param name="CuttingTimePerCycle">Per Cycle Cutting Time</param>
        /// <param name="WorkTime">Worked Time</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_time(out int PowerOnTime, out int AccumulateCuttingTime,
                                out int CuttingTimePerCycle, out int WorkTime)
        {
            PowerOnTime = 0;
            AccumulateCuttingTime = 0;
            CuttingTimePerCycle = 0;
            WorkTime = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            PowerOnTime = m_RemoteObj.PowerOnTime;
            AccumulateCuttingTime = m_RemoteObj.AccumulateCuttingTime;
            CuttingTimePerCycle = m_RemoteObj.CuttingTimePerCycle;
            WorkTime = m_RemoteObj.WorkTime;
            return (short)ErrorCode.NormalTermination;
        }
        /// <summary>
        /// Get Part Count
        /// </summary>
        /// <param name="part_count">Current Part Count</param>
        /// <param name="require_part_count">Required Part Count</param>
        /// <param name="total_part_count">Total Part Count</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_part_count(out int part_count, out int require_part_count, out int total_part_count)
        {
            part_count = 0;
            require_part_count = 0;
            total_part_count = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            part_count = m_RemoteObj.PartCount;
            require_part_count = m_RemoteObj.RequirePartCount;
            total_part_count = m_RemoteObj.TotalPartCount;
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Download Cutting Information to local computer.
        /// </summary>
        /// <param name="Destination">File save path</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short DOWNLOAD_work_record(string Destination)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.DownloadWorkRecord(Destination);
            return (nRet);
        }

        /// <summary>
        /// 讀取目前警報
        /// </summary>
        /// <param name="IsAlarm">IsAlarm Exist?</param>
        /// <param name="AlmMsg">Current Alarm messages.</param>
        /// <param name="AlmTime">Current Alarm date-time.</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_alm_current(out bool IsAlarm, out string[] AlmMsg, out DateTime[] AlmTime)
        {
            IsAlarm = false;
            AlmMsg = null;
            AlmTime = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            // The alarm flag and the pending list are read in two separate calls.
            IsAlarm = m_RemoteObj.IsAlarmExist;
            m_RemoteObj.GetPendingAlarm(out AlmMsg, out AlmTime);
            return (short)ErrorCode.NormalTermination;
        }
        /// <summary>
        /// Read Historical Alarm
        /// </summary>
        /// <param name="AlmMsg">History Alarm messages.</param>
        /// <param name="AlmTime">Histroy Alarm date-time.</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_alm_history(out string[] AlmMsg, out DateTime[] AlmTime)
        {
            AlmMsg = null;
            AlmTime = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetHistoryAlarm(out AlmMsg, out AlmTime);
            return (nRet);
        }

        #endregion

        #region Work coordinate

        /// <summary>
        /// Get supported work-coordinate axis.
        /// </summary>
        /// <param name="WorkCoordTitle">Supported Work-Coordinate Axis</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_work_coord_axis(out string[] WorkCoordTitle)
        {
            WorkCoordTitle = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            WorkCoordTitle = m_RemoteObj.SupportAxisName;
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Read all Work-Coordinate Data
        /// </summary>
        /// <param name="CoordName">Supported Work-Coordinate Name</param>
        /// <param name="WorkCoord">Supported Work-Coordinate Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_work_coord_all(out string[] CoordName, out float[][] WorkCoord)
        {
            CoordName = null;
            WorkCoord = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            // Reads the range from 0 to the count minus one, inclusive; with 6 work pieces that is
            // 0 through 5. The count property is read separately for the names and for the data.
            CoordName = m_RemoteObj.GetWorkPieceName(0, m_RemoteObj.GetWorkPieceCount - 1);
            WorkCoord = m_RemoteObj.GetWorkPieceData(0, m_RemoteObj.GetWorkPieceCount - 1);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get part of specific work-coordinate
        /// </summary>
        /// <param name="StartNumber">Search Start Number</param>
        /// <param name="EndNumber">Search End Number</param>
        /// <param name="CoordName">Supported Work-Coordinate Name</param>
        /// <param name="WorkCoord">Supported Work-Coordinate Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_work_coord_scope(int StartNumber, int EndNumber, out string[] CoordName, out float[][] WorkCoord)
        {
            CoordName = null;
            WorkCoord = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            CoordName = m_RemoteObj.GetWorkPieceName(StartNumber, EndNumber);
            WorkCoord = m_RemoteObj.GetWorkPieceData(StartNumber, EndNumber);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get Specific Work-Coordinate Data
        /// </summary>
        /// <param name="CoordName">Supported Work-Coordinate Name</param>
        /// <param name="WorkCoord">Supported Work-Coordinate Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_work_coord_single(string CoordName, out float[] WorkCoord)
        {
            WorkCoord = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            int nId = m_RemoteObj.GetWorkPieceIDFromName(CoordName);
            // A negative ID from the name lookup is reported as SocketError, even though the
            // connection check passed.
            if (nId >= 0)
            {
                WorkCoord = m_RemoteObj.GetWorkPieceData(nId);
                return (short)ErrorCode.NormalTermination;
            }
            return (short)ErrorCode.SocketError;
        }


        /// <summary>
        /// Set Work-Coordinate Data
        /// </summary>
        /// <param name="CoordName">Work-Coordinate Name</param>
        /// <param name="WorkCoord">Work-Coordinate Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_work_coord_all(string[] CoordName, float[][] WorkCoord)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetWorkPiece(CoordName, WorkCoord);
            return (nRet);
        }

        /// <summary>
        /// Set Specific Work-Coordinate Data
        /// </summary>
        /// <param name="CoordName">Whole Work-Coordinate Name</param>
        /// <param name="WorkCoord">Whole Work-Coordinate Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_work_coord_single(string CoordName, float[] WorkCoord)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetWorkPiece(CoordName, WorkCoord);
            return (nRet);
        }

        /// <summary>
        /// Get Work-Coordinate Count
        /// </summary>
        /// <param name="Count">Current Count</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_work_coord_count(out short Count)
        {
            Count = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            Count = m_RemoteObj.GetWorkPieceCount;
            return (short)ErrorCode.NormalTermination;
        }
        #endregion

        #region Macro variable

        /// <summary>
        /// Get whole valid macro value.
        /// </summary>
        /// <param name="MacroNumber">Valid Macro Number</param>
        /// <param name="MacroData">Macros Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_macro_all(out int[] MacroNumber, out double[] MacroData)
        {
            MacroNumber =null;
            MacroData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            // Numbers and data come from two separate remote calls, and each output is whatever
            // its own call returns.
            MacroNumber = m_RemoteObj.GetAllMacroNumber();
            MacroData = m_RemoteObj.GetAllMacroData();
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get specific validate macro value.
        /// </summary>
        /// <param name="StartNumber">Start of Macro Variable</param>
        /// <param name="EndNumber">End of Macro Variable</param>
        /// <param name="MacroNumber">Valid Macro Address</param>
        /// <param name="MacroData">Macros Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_macro_scope(int StartNumber, int EndNumber, out int[] MacroNumber, out double[] MacroData)
        {
            MacroNumber = null;
            MacroData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetMacroInfo(StartNumber, EndNumber, out MacroNumber, out MacroData);

            return (nRet);
        }

        /// <summary>
        /// Get Specific Macro variable.
        /// </summary>
        /// <param name="MacroNumber">Macros Address</param>
        /// <param name="MacroData">Macros Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_macro_single(int MacroNumber, out double MacroData)
        {
            MacroData = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetMacroData(MacroNumber, out MacroData);
            return (nRet);
        }


        /// <summary>
        /// Get all Valid Macro Variable Scopes.
        /// </summary>
        /// <param name="Variable">Valid Macros Scopes</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_macro_variable(out int[][] Variable)
        {
            Variable = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            Variable = m_RemoteObj.GetMacroScope;
            return (short)ErrorCode.NormalTermination;
        }


        /// <summary>
        /// Set Macro Variable Data.
        /// </summary>
        /// <param name="MacroNumber">Macros Address</param>
        /// <param name="MacroData">Macros Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_macro_all(int[] MacroNumber, double[] MacroData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetMacroData(MacroNumber, MacroData);
            return (nRet);
        }

        /// <summary>
        /// Set Macro Variable Data.
        /// </summary>
        /// <param name="MacroNumber">Macros Address</param>
        /// <param name="MacroData">Macros Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_macro_single(int MacroNumber, double MacroData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetMacroData(MacroNumber, MacroData);
            return (nRet);
        }

        #endregion


        #region Parameter Value

        /// <summary>
        /// Get Param Amount Number
        /// </summary>
        /// <param name="MaxNumber">Amount Number</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_param_max(out int MaxNumber)
        {
            MaxNumber = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            MaxNumber = m_RemoteObj.GetParamMax();
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get Param Data
        /// </summary>
        /// <param name="ParamStart">Number of the First Param</param>
        /// <param name="ParamEnd">Number of the Last Param</param>
        /// <param name="ParamData">Param Data Got</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_param_data(int ParamStart, int ParamEnd, out int[] ParamData)
        {
            ParamData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            ParamData = m_RemoteObj.GetParamData(ParamStart, ParamEnd);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get CNC Parameter Schema
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="value">Now Value</param>
        /// <param name="context">Parameter information</param>
        /// <param name="bound">Paramter limit stopwatch</param>
        /// <param name="count">Amount</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_param_schema(out int[] index, out int[] value, out string[] context, out string[] bound, out int count)
        {
            index = null;
            value = null;
            context = null;
            bound = null;
            count = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            m_RemoteObj.GetParamSchema(out index, out value, out context, out bound, out count);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Set Param Data
        /// </summary>
        /// <param name="ParamID">ID of last parameter</param>
        /// <param name="val">Value to be set</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_param_single(int ParamID, int val)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetParam(ParamID, val);
            return (nRet);
        }


        #endregion

        #region PLC Register

        /// <summary>
        /// Get PLC Input
        /// </summary>
        /// <param name="PlcStart">PLC Input Start Address</param>
        /// <param name="PlcEnd">PLC Input End Address</param>
        /// <param name="PlcData">PLC Input Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_ibit(int PlcStart, int PlcEnd, out byte[] PlcData)
        {
            // Each PLC reader presets its output to null, so a SocketError leaves null rather than
            // an array from an earlier call.
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCIBit(PlcStart, PlcEnd, out PlcData);

            return (nRet);
        }

        /// <summary>
        /// Get PLC Output
        /// </summary>
        /// <param name="PlcStart">PLC Output Start Address</param>
        /// <param name="PlcEnd">PLC Output End Address</param>
        /// <param name="PlcData">PLC Output Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_obit(int PlcStart, int PlcEnd, out byte[] PlcData)
        {
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCOBit(PlcStart, PlcEnd, out PlcData);

            return (nRet);
        }
        /// <summary>
        /// Get PLC Constant
        /// </summary>
        /// <param name="PlcStart">PLC Constant Start Address</param>
        /// <param name="PlcEnd">PLC Constant End Address</param>
        /// <param name="PlcData">PLC Constant Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_cbit(int PlcStart, int PlcEnd, out byte[] PlcData)
        {
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCCBit(PlcStart, PlcEnd, out PlcData);

            return (nRet);
        }

        /// <summary>
        /// Get PLC Constant
        /// </summary>
        /// <param name="PlcStart">PLC Constant Start Address</param>
        /// <param name="PlcEnd">PLC Constant End Address</param>
        /// <param name="PlcData">PLC Constant Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_sbit(int PlcStart, int PlcEnd, out byte[] PlcData)
        {
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCSBit(PlcStart, PlcEnd, out PlcData);

            return (nRet);
        }
        /// <summary>
        /// Get PLC Constant
        /// </summary>
        /// <param name="PlcStart">PLC Constant Start Address</param>
        /// <param name="PlcEnd">PLC Constant End Address</param>
        /// <param name="PlcData">PLC Constant Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_abit(int PlcStart, int PlcEnd, out byte[] PlcData)
        {
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCABit(PlcStart, PlcEnd, out PlcData);

            return (nRet);
        }

        /// <summary>
        /// Get PLC Register
        /// </summary>
        /// <param name="PlcStart">PLC Register Start Address</param>
        /// <param name="PlcEnd">PLC Register End Address</param>
        /// <param name="PlcData">PLC Register Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_register(int PlcStart, int PlcEnd, out int[] PlcData)
        {
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCRegiter(PlcStart, PlcEnd, out PlcData);

            return (nRet);
        }



        /// <summary>
        /// Get PLC Register
        /// </summary>
        /// <param name="Raddress">PLC Register Address</param>
        /// <param name="PlcData">PLC Register Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_register(int Raddress, out string PlcData)
        {
            PlcData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCRegiter(Raddress, out PlcData);

            return (nRet);
        }

        /// <summary>
        /// Get PLC Timer
        /// </summary>
        /// <param name="PlcStart">PLC Timer Start Address</param>
        /// <param name="PlcEnd">PLC Timer End Address</param>
        /// <param name="PlcTimerValue">PLC Timer Value</param>
        /// <param name="PlcTimerSetting">PLC Timer Setting</param>
        /// <param name="PlcTimerState">PLC Timer State</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_timer(int PlcStart, int PlcEnd, out int[] PlcTimerValue,
                                    out int[] PlcTimerSetting, out short[] PlcTimerState)
        {
            PlcTimerValue = null;
            PlcTimerSetting = null;
            PlcTimerState = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCTimer(PlcStart, PlcEnd, out PlcTimerValue,
                                                         out PlcTimerSetting, out PlcTimerState);

            return (nRet);
        }

        /// <summary>
        /// Get PLC Counter
        /// </summary>
        /// <param name="PlcStart">PLC Counter Start Address</param>
        /// <param name="PlcEnd">PLC Counter End Address</param>
        /// <param name="PlcCounterValue">PLC Counter Value</param>
        /// <param name="PlcCounterSetting">PLC Counter Setting</param>
        /// <param name="PlcCounterState">PLC Counter State</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_counter(int PlcStart, int PlcEnd, out int[] PlcCounterValue,
                                        out int[] PlcCounterSetting, out short[] PlcCounterState)
        {
            PlcCounterValue = null;
            PlcCounterSetting = null;
            PlcCounterState = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetPLCCounter(PlcStart, PlcEnd, out PlcCounterValue,
                                                    out PlcCounterSetting, out PlcCounterState);

            return (nRet);
        }

        /// <summary>
        /// Set PLC input
        /// </summary>
        /// <param name="PlcStart">PLC Input Start Address</param>
        /// <param name="PlcEnd">PLC Input End Address</param>
        /// <param name="PlcData">PLC Input Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_plc_ibit(int PlcStart, int PlcEnd, byte[] PlcData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetPLCIBit(PlcStart, PlcEnd, PlcData);

            return (nRet);
        }
        /// <summary>
        /// Set PLC constant
        /// </summary>
        /// <param name="PlcStart">PLC Constant Start Address</param>
        /// <param name="PlcEnd">PLC Constant End Address</param>
        /// <param name="PlcData">PLC Constant Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_plc_cbit(int PlcStart, int PlcEnd, byte[] PlcData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetPLCCBit(PlcStart, PlcEnd, PlcData);

            return (nRet);
        }

        /// <summary>
        /// Set PLC constant
        /// </summary>
        /// <param name="PlcStart">PLC Constant Start Address</param>
        /// <param name="PlcEnd">PLC Constant End Address</param>
        /// <param name="PlcData">PLC Constant Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_plc_sbit(int PlcStart, int PlcEnd, byte[] PlcData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetPLCSBit(PlcStart, PlcEnd, PlcData);

            return (nRet);
        }


        /// <summary>
        /// Set PLC register
        /// </summary>
        /// <param name="PlcStart">PLC Register Start Address</param>
        /// <param name="PlcEnd">PLC Register End Address</param>
        /// <param name="PlcData">PLC Register Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_plc_register(int PlcStart, int PlcEnd, int[] PlcData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.SetPLCRegister(PlcStart, PlcEnd, PlcData);

            return (nRet);
        }

        /// <summary>
        /// Get Type of PLC Register
        /// </summary>
        /// <param name="Addr">Register Address</param>
        /// <param name="PlcType">PLC Register Type</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_type(string Addr, out short PlcType)
        {
            PlcType = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nType = m_RemoteObj.GetPLCType(Addr);

            // A negative type is passed back as the return code and PlcType stays 0. A zero or
            // positive type means success.
            if (nType < 0)
            {
                return (nType);
            }

            PlcType = nType;
            return (short)ErrorCode.NormalTermination;
        }
        /// <summary>
        /// Get Type of PLC Register
        /// </summary>
        /// <param name="Addr">Register Address</param>
        /// <param name="PlcType">PLC Register Type</param>
        /// <param name="PlcStart">PLC Register Start Address</param>
        /// <param name="PlcEnd">PLC Register End Address</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_type2(string Addr, out short PlcType, out int PlcStart, out int PlcEnd)
        {
            PlcType = 0;
            PlcStart = 0;
            PlcEnd = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nType = m_RemoteObj.GetPLCType(Addr);

            if (nType < 0)
            {
                return (nType);
            }
            PlcType = nType;

            switch (Addr.ToUpper())
            {
                case "I": // PLC INPUT
                case "O": // PLC OUTPUT
                    PlcEnd = 0xFF;
                    break;
                case "C":  // CNC CONSTANT
                case "S":  // PLC CONSTANT
                case "A":
                    PlcEnd = 0x1FF;
                    break;
                case "R":  // PLC REGISTER
                    PlcEnd = 0xFFFF;
                    break;
                // A letter that GetPLCType accepted but this switch does not list returns
                // NormalTermination with PlcEnd left at 0.
                default:   // ERROR
                    break;
            }

            return (short)ErrorCode.NormalTermination;
        }
        /// <summary>
        /// Get PLC   [PLC_GET]
        /// </summary>
        /// <param name="Addr">I/O/R etc..</param>
        /// <param name="PlcStart">PLC Register Start Address</param>
        /// <param name="PlcEnd">PLC Register End Address</param>
        /// <param name="PlcType">PLC Register Type</param>
        /// <param name="PlcDataB">PLC Register Data Type as Byte</param>
        /// <param name="PlcDataS">PLC Register Data Type as Short</param>
        /// <param name="PlcDataI">PLC Register Data Type as Int32</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_addr(string Addr, int PlcStart, int PlcEnd, out short PlcType,
                                            out byte[] PlcDataB, out short[] PlcDataS, out int[] PlcDataI)
        {
            PlcType = 0;
            PlcDataB = null;
            PlcDataS = null;
            PlcDataI = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nType = m_RemoteObj.GetPLCType(Addr);

            if (nType < 0)
            {
                return (nType);
            }

            PlcType = nType;

            short nRet;
            // This switch is case-sensitive, so only upper-case letters reach a reader. Any other
            // letter returns ErrorData after GetPLCType has already run. Bit areas fill PlcDataB,
            // and "R" fills PlcDataI.
            switch (Addr)
            {
                case "I": // PLC INPUT
                    nRet = READ_plc_ibit(PlcStart, PlcEnd, out PlcDataB);
                    break;
                case "O": // PLC OUTPUT
                    nRet = READ_plc_obit(PlcStart, PlcEnd, out PlcDataB);
                    break;
                case "C":  // CNC CONSTANT
                    nRet = READ_plc_cbit(PlcStart, PlcEnd, out PlcDataB);
                    break;
                case "S":  // PLC CONSTANT
                    nRet = READ_plc_sbit(PlcStart, PlcEnd, out PlcDataB);
                    break;
                case "A":
                    nRet = READ_plc_abit(PlcStart, PlcEnd, out PlcDataB);
                    break;
                case "R":  // PLC REGISTER
                    nRet = READ_plc_register(PlcStart, PlcEnd, out PlcDataI);
                    break;
                default:   // ERROR
                    return (short)ErrorCode.ErrorData;
            }
            return (nRet);
        }

        /// <summary>
        /// Set PLC   [PLC_PUT]
        /// </summary>
        /// <param name="Addr">I/O/R etc..</param>
        /// <param name="PlcStart">PLC Register Start Address</param>
        /// <param name="PlcEnd">PLC Register End Address</param>
        /// <param name="PlcType">PLC Register Type</param>
        /// <param name="PlcDataB">PLC Register Data Type as Byte</param>
        /// <param name="PlcDataS">PLC Register Data Type as Short</param>
        /// <param name="PlcDataI">PLC Register Data Type as Int32</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_plc_addr(string Addr, int PlcStart, int PlcEnd, short PlcType,
                                            byte[] PlcDataB, short[] PlcDataS, int[] PlcDataI)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nType = m_RemoteObj.GetPLCType(Addr);

            // The caller's PlcType must equal the type the CNC reports for Addr. A negative type
            // is returned as it is, and a mismatch returns ErrorDataAttribute before anything is
            // written.
            if (nType < 0 || nType != PlcType)
            {
                return ((nType < 0) ? nType : (short)ErrorCode.ErrorDataAttribute);
            }

            // Only I, C, S and R can be written; O, A and lower-case letters return ErrorData.
            // nType is reused here to hold the result of the write.
            switch (Addr)
            {
                case "I": // PLC INPUT
                    nType = WRITE_plc_ibit(PlcStart, PlcEnd, PlcDataB);
                    break;
                case "C":  // CNC CONSTANT
                    nType = WRITE_plc_cbit(PlcStart, PlcEnd, PlcDataB);
                    break;
                case "S":  // PLC CONSTANT
                    nType = WRITE_plc_sbit(PlcStart, PlcEnd, PlcDataB);
                    break;
                case "R":  // PLC REGISTER
                    nType = WRITE_plc_register(PlcStart, PlcEnd, PlcDataI);
                    break;
                default:   // ERROR
                    return (short)ErrorCode.ErrorData;
            }
            return (nType);
        }

        /// <summary>
        /// Get PLC Version
        /// </summary>
        /// <param name="Version">PLC Version</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_plc_ver(out string Version)
        {
            Version = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            Version = m_RemoteObj.GetPLCVersion();
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Download PLC File
        /// </summary>
        /// <param name="Destination">File Save Path</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short DOWNLOAD_plc_ladder(string Destination)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.DownloadLadderFile(Destination);
            return (nRet);
        }
        #endregion

        #region System variable
        /// <summary>
        /// Read Debug Variable
        /// </summary>
        /// <param name="DebugStart">Debug Variable Start Address</param>
        /// <param name="DebugEnd">Debug Variable End Address</param>
        /// <param name="DebugVariable">Debug Varibale Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_debug_variable(int DebugStart, int DebugEnd, out int[] DebugVariable)
        {
            DebugVariable = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetDebugVar(DebugStart, DebugEnd, out DebugVariable);

            return (nRet);
        }
        /// <summary>
        /// Read System Variable
        /// </summary>
        /// <param name="SystemID">ID of System Variable</param>
        /// <param name="SystemStart">System Variable Start Number</param>
        /// <param name="SystemEnd">System Variable End Number</param>
        /// <param name="SystemVariable">System Variable Value</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_system_variable(int SystemID, int SystemStart, int SystemEnd, out double[] SystemVariable)
        {
            SystemVariable = null;
            if (!this.IsConnected) return ((short)ErrorCode.SocketError);
            short nRet = m_RemoteObj.GetSystemVar(SystemID, SystemStart, SystemEnd, out SystemVariable);

            return (nRet);
        }

        #endregion

        #region offset

        /// <summary>
        /// Get Tools Offset
        /// </summary>
        /// <param name="OffsetTitle">Offset Title</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_offset_title(out string[] OffsetTitle)
        {
            OffsetTitle = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetToolOffsetTitle(out OffsetTitle);
            return (nRet);
        }

        /// <summary>
        /// Get Tools Offset count
        /// </summary>
        /// <param name="Count">Offset Count</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_offset_count(out short Count)
        {
            Count = 0;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetToolOffsetCount(out Count);
            return (nRet);
        }

        /// <summary>
        /// Get Tools's All Offset data
        /// </summary>
        /// <param name="OffsetData">Offset Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_offset_all(out double[][] OffsetData)
        {
            OffsetData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetToolOffsetAllData(out OffsetData);
            return (nRet);
        }

        /// <summary>
        /// Get Tool's special area of offset data.
        /// </summary>
        /// <param name="StartNumber">Offset Start Number</param>
        /// <param name="EndNumber">Offset End Number</param>
        /// <param name="OffsetData">Offset Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_offset_scope(short StartNumber, short EndNumber, out double[][] OffsetData)
        {
            OffsetData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            short nRet = m_RemoteObj.GetToolOffsetData(StartNumber, EndNumber, out OffsetData);
            return (nRet);
        }

        /// <summary>
        /// Get Tool's Single offset data
        /// </summary>
        /// <param name="ofNumber">Specific Tool's Id</param>
        /// <param name="OffsetData">Offset Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_offset_single(short ofNumber, out double[] OffsetData)
        {
            OffsetData = null;
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            double[][] SingleOffsetData = null;
            short nRet = m_RemoteObj.GetToolOffsetData(ofNumber, ofNumber, out SingleOffsetData);
            if (nRet == 0 && SingleOffsetData != null)
            {
                // The first row is copied into a new array, so the caller gets its own buffer
                // rather than the inner array of SingleOffsetData.
                OffsetData = new double[SingleOffsetData[0].Length];
                SingleOffsetData[0].CopyTo(OffsetData, 0);
            }
            return (nRet);
        }


        /// <summary>
        /// Set Tool's Offset.
        /// </summary>
        /// <param name="OffsetData">New Offset Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_offset_all(double[][] OffsetData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;
            // Writes offsets 1 through OffsetData.Length, so row 0 of the array goes to offset 1.
            // The length is cast to short, and in the default unchecked context a length of 32768
            // becomes -32768. A null array throws NullReferenceException before any remote call.
            short nRet = m_RemoteObj.SetToolOffsetData(1, (short)OffsetData.Length, OffsetData);

            return (nRet);
        }

        /// <summary>
        /// Set Single Tool's Offset.
        /// </summary>
        /// <param name="ofNumber">Single Tool's Id</param>
        /// <param name="OffsetData">New Offset Data</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_offset_single(short ofNumber, double[] OffsetData)
        {
            if (!this.IsConnected) return (short)ErrorCode.SocketError;

            // The single row is copied into a one-row jagged array, so that the range call can be
            // used with ofNumber as both start and end.
            double[][] Offset = new double[1][];
            Offset[0] = new double[OffsetData.Length];
            OffsetData.CopyTo(Offset[0], 0);

            short nRet = m_RemoteObj.SetToolOffsetData(ofNumber, ofNumber, Offset);

            return (nRet);
        }

        #endregion

        #region Compatible for CNCSdkLite&CNCSdkExNoSock

        /// <summary>
        /// Get Operation Log
        /// </summary>
        /// <param name="OPLog">Operation Log Details</param>
        /// <param name="count">Total Count</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_nc_OPLog(out string[] OPLog, ref int count)
        {
            OPLog = null;
            if (!this.IsConnected)
            {
                // count is a ref parameter, so the caller's value is handed to the remote call. It
                // is reset to 0 only here, when the connection check fails.
                count = 0;
                return (short)ErrorCode.SocketError;
            }

            short nRet = m_RemoteObj.READ_nc_OPLog(out OPLog, ref count);
            return (nRet);
        }

        /// <summary>
        /// Set NC Main Program Name.
        /// </summary>
        /// <param name="szProgName">Main Program Name</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_nc_main(string szProgName)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            // The short form always uses coordinate ID 1 and line number 0.
            WRITE_nc_main(szProgName, 1, 0);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Assigns szProgName as the main program for coordinate nCoordID, starting at nLineNumber.
        /// Returns NormalTermination whenever the connection check passes.
        /// </summary>
        public short WRITE_nc_main(string szProgName, int nCoordID, int nLineNumber)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            m_RemoteObj.AssignMainProgram(szProgName, nCoordID, nLineNumber);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get NC Current Pointer
        /// </summary>
        /// <param name="BlkPointer">NC Current Pointer</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_nc_pointer(out int BlkPointer)
        {
            BlkPointer = 0;
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            BlkPointer = m_RemoteObj.CurrentLineNo;
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get current operational NC code block
        /// </summary>
        /// <param name="Block">Current NC Code</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_nc_current_block(out string Block)
        {
            Block = "";
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            // When connected this always reports NotSupported, and Block stays "".
            return (short)ErrorCode.NotSupported;
        }

        /// <summary>
        /// Get NC Mem free space
        /// </summary>
        /// <param name="FreeSpace">HD Storage Space</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_nc_freespace(out Int64 FreeSpace)
        {
            FreeSpace = 0;
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            FreeSpace = m_RemoteObj.NcFreeSpace;
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Get NC file list.
        /// </summary>
        /// <param name="NcList">NC Mem file list</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_nc_mem_list(out string[][] NcList)
        {
            NcList = null;
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            short nRet = m_RemoteObj.GetCncDirFilesInfo("", out NcList);

            return (nRet);
        }

        /// <summary>
        /// Delete NC Files
        /// </summary>
        /// <param name="Filename">File Name</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short DEL_nc_mem(string Filename)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            // The remote directory is looked up under the key "NcFiles" on every call. A null
            // result is reported as CNCBusy and nothing is deleted.
            string szWorkPath = m_RemoteObj.NcGetDirs("NcFiles");
            if (szWorkPath == null) return (short)ErrorCode.CNCBusy;

            short nRet;
            // Path.GetFileName drops any directory part of Filename, so "sub\prog.nc" deletes
            // prog.nc inside the NcFiles directory.
            nRet = m_RemoteObj.DelCncFile(Path.Combine(szWorkPath, Path.GetFileName(Filename)));

            return (nRet);
        }
        #endregion

        #region Config Info

        /// <summary>
        /// Write the setting of Maker Cfg Info 
        /// </summary>
        /// <param name="szModel">Device Model</param>
        /// <param name="szMachSN">Machine Serial Number</param>
        /// <param name="szDate">Manufacturing Date</param>
        /// <param name="szDevSN">Device Serial Number</param>
        /// <param name="szPhone">Customer Service Mobile</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short WRITE_MakerConfigInfo(string szModel, string szMachSN, string szDate, string szDevSN, string szPhone)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            m_RemoteObj.PutMakerConfigInfo(szModel, szMachSN, szDate, szDevSN, szPhone);
            return (short)ErrorCode.NormalTermination;
        }

        /// <summary>
        /// Read the setting of Maker Cfg Info 
        /// </summary>
        /// <param name="szModel">Device Model</param>
        /// <param name="szMachSN">Machine Serial Number</param>
        /// <param name="szDate">Manufacturing Date</param>
        /// <param name="szDevSN">Device Serial Number</param>
        /// <param name="szPhone">Customer Service Mobile</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short READ_MakerConfigInfo(out string szModel, out string szMachSN,
                                                out string szDate, out string szDevSN, out string szPhone)
        {
            szModel = "";
            szMachSN = "";
            szDate = "";
            szDevSN = "";
            szPhone = "";

            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            m_RemoteObj.GetMakerConfigInfo(out szModel, out szMachSN, out szDate, out szDevSN, out szPhone);
            return (short)ErrorCode.NormalTermination;
        }

        #endregion

        #region Direct Program Execute
        /// <summary>
        /// Execute up-loaded NC code.
        /// </summary>
        /// <param name="szProgFullPath">file path on local disk</param>
        /// <returns>Return Code(=0:Success, ..)</returns>
        public short RemoteProgExecute(string szProgFullPath)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError ;   //Not connected
            }
            return m_RemoteObj.RemoteProgExecute(szProgFullPath);
        }
        #endregion

        #region Communicaton Interface(CI)

        /// <summary>
        /// Verify Is Dipole(Hardware key) supported In device
        /// </summary>
        /// <param name="IPAddr">Valid IP address.</param>
        /// <param name="timeout">Timeout for Socket.Connect, in miliseconds.</param>
        /// <returns></returns>
        public static bool isDipoleSupported(string IPAddr, uint timeout)
        {
            // Static, so it uses no instance state: no lock, no stored host, and the caller
            // supplies the timeout.
            return CallenoRemoteObj.IsDipoleSupported(IPAddr, timeout);
        }

        /// <summary>
        /// READ_IsDeviceInfoReady, Use to detect if synecdevcreator finished
        /// </summary>
        /// <param name="bReady"></param>
        /// <returns></returns>
        public short READ_IsDeviceInfoReady(ref bool bReady)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.IsDeviceInfoReady(ref bReady);
        }

        /// <summary>
        /// READ_GetCountOfSynDevice
        /// </summary>
        /// <param name="nCount"></param>
        /// <returns></returns>
        public short READ_GetCountOfSynDevice(ref int nCount)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetCountOfSynDevice(ref nCount);
        }

        /// <summary>
        /// READ_GetSynDeviceStationID
        /// </summary>
        /// <param name="nNo"></param>
        /// <param name="nStationID"></param>
        /// <returns></returns>
        public short READ_GetSynDeviceStationID(int nNo, ref int nStationID)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetSynDeviceStationID(nNo, ref nStationID);

        }

        /// <summary>
        /// READ_GetSynDeviceInfo
        /// </summary>
        /// <param name="nStationID"></param>
        /// <param name="nType"></param>
        /// <param name="TsyntecDevInfo"></param>
        /// <returns></returns>
        public short READ_GetSynDeviceInfo(int nStationID, ref int nType, ref TCallenoDev TsyntecDevInfo)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetSynDeviceInfo(nStationID, ref nType, ref TsyntecDevInfo);
        }

        /// <summary>
        /// Like the other wrappers below, this returns SocketError when the connection check fails
        /// and otherwise passes the remote return code through unchanged. ref arguments keep the
        /// caller's values on the SocketError path.
        /// </summary>
        public short READ_GetSynModuleInfo(int nStationID, int nModuleNo, ref TDevModule TCallenoModuleInfo)
        {

            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetSynModuleInfo(nStationID, nModuleNo, ref TCallenoModuleInfo);
        }

        public short READ_GetSynUnitInfo(int nStationID, int nModuleNo, int nUnitNo, ref TModuleUnit TModuleUnitInfo)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetSynUnitInfo(nStationID, nModuleNo, nUnitNo, ref TModuleUnitInfo);
        }

        /// <summary>
        /// bAlarmFlag and bResult are left as the caller passed them when the connection check
        /// fails, so read them only after a zero return code.
        /// </summary>
        public short CTRL_OpenBootMode(int nStationID, ref bool bAlarmFlag, ref bool bResult)
        {

            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            return m_RemoteObj.OpenBootMode(nStationID, ref bAlarmFlag, ref bResult);
        }

        public short CTRL_CloseBootMode(int nStationID, ref bool bAlarmFlag, ref bool bResult)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.CloseBootMode(nStationID, ref bAlarmFlag, ref bResult);
        }

        /// <summary>
        /// The units array is handed to the remote call as it is; nothing here checks it for null
        /// or length.
        /// </summary>
        public short WRITE_FileBurnIn(int nStationID, TUnitBurnin[] units, ref bool bAlarm)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            return m_RemoteObj.FileBurnIn(nStationID, units, ref bAlarm);
        }

        public short READ_BurnInMonitor(int nStationID, ref bool bAlarm, ref bool bFinished, ref int nProgress)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.BurnInMonitor(nStationID, ref bAlarm, ref bFinished, ref nProgress);
        }

        /// <summary>
        /// nStatus keeps the caller's value on SocketError; it is only set by the remote call.
        /// </summary>
        public short WRITE_PutSerialParamValue(int nAxisType, int nDeviceID, int nParamNo, int nValue, ref int nStatus)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.PutSerialParamValue(nAxisType, nDeviceID, nParamNo, nValue, ref nStatus);

        }

        public short READ_GetSerialParamValue(int nAxisType, int nDeviceID, int nParamNo, ref int nValue, ref int nStatus)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            return m_RemoteObj.GetSerialParamValue(nAxisType, nDeviceID, nParamNo, ref nValue, ref nStatus);
        }


        public short CTRL_ReloadSerialParamValue(int nAxisType, int nDeviceID, int nParamNo, ref int nStatus)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }

            return m_RemoteObj.ReloadSerialParamValue(nAxisType, nDeviceID, nParamNo, ref nStatus);
        }

        public short READ_GetSerialParamStatus(int nAxisType, int nDeviceID, int nParamNo, ref int nStatus)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetSerialParamStatus(nAxisType, nDeviceID, nParamNo, ref nStatus);
        }

        /// <summary>
        /// Both period outputs are ref parameters, so on SocketError they hold whatever the caller
        /// passed in.
        /// </summary>
        public short READ_GetSampleTime(int nType, int nID, ref int nMinPeriod, ref int nActivePeriod)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetSampleTime(nType, nID, ref nMinPeriod, ref nActivePeriod);
        }

        public short WRITE_SetSampleDivider(int nType, int nID, int nDivider)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.SetSampleDivider(nType, nID, nDivider);
        }

        public short WRITE_PutDAQChSetting(int nType, int nID, int nDAQch, bool bEnable, int nSelectType, int nMapIndex, int nDataType)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.PutDAQChSetting(nType, nID, nDAQch, bEnable, nSelectType, nMapIndex, nDataType);
        }

        public short READ_GetDAQChSetting(int nType, int nID, int nDAQCh, ref bool bEnable, ref int nMapIndex, ref int nDataType)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetDAQChSetting(nType, nID, nDAQCh, ref bEnable, ref nMapIndex, ref nDataType);
        }

        public short CTRL_EnableSampleData(int nType, int nID, bool bEnable)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.EnableSampleData(nType, nID, bEnable);
        }

        public short READ_GetNumDAQChannel(int nType, int nID, ref int nNumDAQCh)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.GetNumDAQChannel(nType, nID, ref nNumDAQCh);
        }




        /// <summary>
        /// 註冊事件訊號
        /// </summary>
        /// <param name="nUserID">信號監聽器ID</param>
        /// <param name="evt">訊號來源裝置ID</param>
        /// <param name="nCatchID">訊號裝置ID</param>
        /// <param name="nCatchArg">訊號來成型態檢查 - 供非繼電器類型使用-預設應該為零</param>
        /// <returns></returns>
        public short CTRL_Listener_Register(int nUserID, CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.Listener_Register(nUserID, evt, nCatchID, nCatchArg);
        }

        /// <summary>
        /// 取消註冊事件訊號
        /// </summary>
        /// <param name="nUserID"></param>
        /// <param name="evt"></param>
        /// <param name="nCatchID"></param>
        /// <param name="nCatchArg"></param>
        /// <returns></returns>
        public short CTRL_Listener_Unregister(int nUserID, CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.Listener_Unregister(nUserID, evt, nCatchID, nCatchArg);
        }

        /// <summary>
        /// 初始化信號監聽器
        /// </summary>
        /// <param name="nBufferSize">預留記憶體空間</param>
        /// <param name="nUserID">信號監聽器ID</param>
        /// <returns></returns>
        public short CTRL_Listener_Init(int nBufferSize, ref int nUserID)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.Listener_Init(nBufferSize, ref nUserID);
        }

        /// <summary>
        /// 解除信號監聽器件去註冊信號
        /// </summary>
        /// <param name="nUserID"></param>
        /// <returns></returns>
        public short CTRL_Listener_Deinit(int nUserID)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.Listener_Deinit(nUserID);

        }

        /// <summary>
        /// 讀取遠端資料緩衝區
        /// </summary>
        /// <returns></returns>
        public short READ_Listener_DumpRawData(int nUserID, int nMaxReadBytes, out byte[] bData)
        {
            if (!this.IsConnected)
            {
                // bData is an out parameter and must be assigned on this early return. On the
                // connected path the remote call assigns it.
                bData = null;
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.Listener_DumpRawData(nUserID, nMaxReadBytes, out bData);
        }

        /// <summary>
        /// 【即時資料】最大週期會題示 10秒內需做一次呼叫，否則將自動註銷
        /// </summary>
        /// <param name="nUserID"></param>
        /// <returns></returns>
        public short CTRL_Listener_KeepAlive(int nUserID)
        {
            if (!this.IsConnected)
            {
                return (short)ErrorCode.SocketError;
            }
            return m_RemoteObj.Listener_KeepAlive(nUserID);
        }

        #endregion
        /// <summary>
        /// One lock is shared by all instances because it is static; see IsConnected.
        /// </summary>
        private static object m_LockSection = new object();

        /// <summary>
        /// 錯誤碼  
        /// <remarks>[WARNING]Calleno(WIN32) 控制端缺少 Calleno.RemoteCNC.win32.dll</remarks>
        /// </summary>
        public enum ErrorCode : int
        {
            /// <summary>
            /// Methods return these values as short, so every member must fit in a short. The
            /// negative members are the ones this class returns for connection, library and busy
            /// states.
            /// </summary>
            NotSupported                = -18,       //        使用此功能無效
            ProtocolError               = -17,       //        資料交換異常
            SocketError                 = -16,       //        連線異常
            DLLFileError                = -15,       // [WARNING]Calleno(WIN32) On Control Site CNC missing file Calleno.RemoteCNC.win32.dll
            USBEmpty                    = -14,       //        This Drive is Not Exist
            NoUSB                       = -13,       //        This Drive is Not Exist
            HandleNumberError           = -8,       //        Handle Number Error       
            VersionMismach              = -7,       /* not support the function by CNC-version  */
            AbnormalLibraryState        = -6,       //[WARNING]Calleno(WIN32) On Control Site CNC missing file Calleno.RemoteCNC.win32.dll
            RestOrStopRequest           = -2,       /* be requestted reset or stopping  */
            CNCBusy                     = -1,       /* CNC will not be able to complete preprocessing because it is currently executing other processing.  */
            /// <summary>
            /// The only success value; every wrapper in this class checks for 0 or returns this
            /// member.
            /// </summary>
            NormalTermination           = 0,        /* normal termination              */
            ErrorFunctionNotExecuted    = 1,        /* function not executed            */
            ErrorDataBlockLength        = 2,       /* data block length error           */
            ErrorDataNumber             = 3,       /* data number error                 */
            ErrorDataAttribute          = 4,       /* data attribute error              */
            ErrorData                   = 5,       /* data error                        */
            ErrorNoOption               = 6,       /* no option                         */
            ErrorWriteProtection        = 7,       /* write protection                  */
            ErrorMemoryOverflow         = 8,       /* memory overflow                   */
            ErrorCNCParameter           = 9,       /* CNC parameter error               */
            ErrorBufferEmptyOrFull      = 10,       /* buffer empty or full             */
            ErrorPathNumber             = 11,       /* path number error                 */
            ErrorCNCMode                = 12,       /* CNC mode error                   */
            ErrorCNCExecutionReject     = 13,       /* CNC execution reject               */
            ErrorDataServer             = 14,       /* data server error                 */
            ErrorAlarm                  = 15,       /* alarm error                 */
            ErrorStop                   = 16,       /* "STOP" or "MSTB" state   */
            ErrorDataProtection         = 17,       /* CNC data protect    */
            ErrorNotFoundMachineID       = 18,       // 沒找到機台ID
            ErrorNoOut                  = 19,
        };

        /// <summary>
        /// A class, so each element of the array passed to WRITE_FileBurnIn is a reference to the
        /// caller's object.
        /// </summary>
        public class TUnitBurnin
        {
            public int nModuleNo;
            public int nUnitNo;
            public short nUnitVer;
            public short nModuleVer;
            public string lpszFullFilename;
        }

        /// <summary>
        /// A struct, so it is passed by ref for the remote call to fill the caller's variable.
        /// </summary>
        public struct TDevModule
        {
            public ushort nSlotType;
            public ushort nType;
            public ushort nVer;
            public ushort nUnitNum;
            public string szMode;
            public string szSN;
        }

        /// <summary>
        /// A struct passed by ref to READ_GetSynUnitInfo for the remote call to fill.
        /// </summary>
        public struct TModuleUnit
        {
            public ushort nType;
            public ushort nVer;
            public string lpszKey;
        }

        /// <summary>
        /// A struct of ushort fields passed by ref to READ_GetSynDeviceInfo for the remote call to
        /// fill.
        /// </summary>
        public struct TCallenoDev
        {
            public ushort nVersion;
            public ushort nHeaderSize;
            public ushort nDataOffset;
            public ushort nMaxDataNum;
            public ushort nMaxModNum;
            public ushort nModNum;
            public ushort nModMaxDataNum;
            public ushort nModDataNum;
            public ushort nMaxUnitNum;
            public ushort nUnitMaxDataNum;
            public ushort nUnitDataNum;
            public ushort nBootloaderVer;
        }

        /// <summary>
        /// A class, so register and unregister both receive the caller's instance rather than a
        /// copy.
        /// </summary>
        public class CEvt
        {
            public ushort nEvtID;
            public ushort nEvtArg;
            public ushort nStartID;
            public ushort nStartArg;
            public ushort nEndID;
            public ushort nEndArg;
        }
    }

}
