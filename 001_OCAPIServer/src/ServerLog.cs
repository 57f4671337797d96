using System;
using System.IO;
namespace OCAPIServer
{
	// public class decleration
    public class ServerLog
    {
        #region delegate part
        /// <summary>
        /// UI Server Log CallBack
        /// </summary>
        /// <param name="szTxt">display log : Char pointer array</param>
        public delegate void UILogCallBack(string szTxt);
        #endregion

        #region private member part
        /// <summary>
        /// After 1500 lines the next LogMsg rotates the files as LogFileInit does. At most three
        /// files of about 1500 lines each are kept.
        /// </summary>
        const int MAX_LOG_COUNT = 1500;

        const string m_szServerLogPath = "ServLOG.txt";
        const string m_szServerLogPathBak1 = "ServLOG_1.txt";
        const string m_szServerLogPathBak2 = "ServLOG_2.txt";
        const string m_szServerLogPathErr = "ServLOGErr.txt";
        
        private int m_nLineCount = 0;//count number of lines in log file   
        private static ServerLog m_LogObj = null;
        private readonly object m_LogFileLock = new object();//the log file and the window take one line at a time (the event accessors lock the object itself)
        #endregion

        private UILogCallBack m_UILogCallBack = null;
        public event UILogCallBack UILogEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_UILogCallBack += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_UILogCallBack -= value;
            }
        }

        private ServerLog()
        {
        }

        public static ServerLog API//singleton mode
        {
            get
            {
                if (m_LogObj == null)
                {
                    m_LogObj = new ServerLog();
                }
                return m_LogObj;
            }
        }

        //Log File Initial
        public void LogFileInit()
        {
            // ServLOG_1 is copied to ServLOG_2 before ServLOG is copied onto ServLOG_1. The other
            // order would lose the older backup.
            lock (m_LogFileLock)
            {
                // backup 
                if (File.Exists(m_szServerLogPathBak1))//ServLOG_1.txt
                {
                    File.Copy(m_szServerLogPathBak1, m_szServerLogPathBak2, true);
                }

                if (File.Exists(m_szServerLogPath))//ServLOG.txt
                {
                    File.Copy(m_szServerLogPath, m_szServerLogPathBak1, true);
                }
            
                // Initialize new patch
                FileStream wStream = File.Create(m_szServerLogPath);
                // File.Create truncates an existing log. The stream is only closed, which leaves
                // an empty file.
                wStream.Close();
                m_nLineCount = 0;
            }
        }

        public void WriteLog()
        {

        }

        /// <param name="szMessage">Char pointer Array</param>
        public void LogMsg(string szMessage)
        {
            lock (m_LogFileLock)
            {
                // a full file starts a new one, the old ones kept as LogFileInit keeps them
                if (m_nLineCount >= MAX_LOG_COUNT)
                {
                    // LogFileInit takes the same lock again, which Monitor allows on the same
                    // thread.
                    LogFileInit();
                }
                try
                {
                    File.AppendAllText(m_szServerLogPath, szMessage + "\r\n");
                    // The count grows only when the line was written.
                    ++m_nLineCount;
                }
                catch (IOException)
                {
                    // a log file that can't be written loses the line but must not stop the service that logs it
                }

                // one line at a time reaches the window: the services log from their own threads
                if (m_UILogCallBack != null)
                {
                    // The callback runs inside the lock. A handler that waits on another thread
                    // that logs would block both.
                    m_UILogCallBack(szMessage);
                }
            }
        }

    }
}
