/*
 * Polls on each timer tick for a request file, RemoteActionData.xml in the NC folder, and turns
 * its AssignWorkinglistFolder text into two events. A tick reads the folder path, raises
 * OnRemoteAssignWorkinglist with it, raises OnRefreshWorkinglist, then deletes the file. A missing
 * file ends the tick without any action. Faults are reported by writing an ERemoteActionCodition
 * value to the PLC flag register through GlobalVariable.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using Calleno.OpenCNC;
using Thread = System.Threading.Thread;

namespace Calleno.IPlugins
{
    public class RemoteActionManager
    {
        public Timer m_CheckRemoteActionTimer;

        /// <summary>
        /// A Windows Forms timer starts disabled, so ticks arrive every 1000 ms only after it is
        /// enabled, and they run on the UI thread.
        /// </summary>
        public RemoteActionManager()
        {
            m_CheckRemoteActionTimer = new Timer();
            m_CheckRemoteActionTimer.Interval = 1000;
            m_CheckRemoteActionTimer.Tick += new EventHandler(m_CheckRemoteActionTimer_Tick);
        }

        /// <summary>
        /// The order matters: assign, then refresh, then delete. On a read error the flag is set
        /// and the file is deleted, so later ticks do not wait on it again.
        /// </summary>
        void m_CheckRemoteActionTimer_Tick(object sender, EventArgs e)
        {
            string szWorkinglistFolderPath = GetWorkinglistFolderFromFile();
            if (string.IsNullOrEmpty(szWorkinglistFolderPath) )
            {
                return;
            }
            FireRemoteAssignWorkinglist(szWorkinglistFolderPath);
            FireRefreshWorkinglist();
            DeleteRemoteDataFile();
        }

        /// <summary>
        /// File.Delete does not throw when the file is already gone, so only a real delete failure
        /// sets DeleteFileError; the file then stays, and a later tick reads it again.
        /// </summary>
        private void DeleteRemoteDataFile()
        {
            try
            {
                File.Delete(GlobalVariable.SZRemoteActionDataPath);
            }
            catch
            {
                GlobalVariable.SetValueToRemoteActionFlag(ERemoteActionCodition.DeleteFileError);
                return;
            }
        }

        private string GetWorkinglistFolderFromFile()
        {
            string workinglistFolderPath = "";
            if (!File.Exists(GlobalVariable.SZRemoteActionDataPath))
            {
                return "";
            }

            // The one-second pause runs on the thread that raised the tick, after the file is
            // known to exist and before it is opened.
            Thread.Sleep(1000);

            XmlDocument remotedataFile = new XmlDocument();
            // With no resolver, external references inside the file are not fetched.
            remotedataFile.XmlResolver = null;
            try
            {
                remotedataFile.Load(GlobalVariable.SZRemoteActionDataPath);
            }
            catch
            {
                GlobalVariable.SetValueToRemoteActionFlag(ERemoteActionCodition.RemoteDataFileFormatError);
                DeleteRemoteDataFile();
                return "";
            }

            XmlNode node = remotedataFile.SelectSingleNode("RemoteActionData/AssignWorkinglistFolder");
            // The expected layout is a RemoteActionData root with an AssignWorkinglistFolder child
            // that holds the folder path as text; a missing node or empty text counts as a format
            // error.
            if (node == null || string.IsNullOrEmpty(node.InnerText) )
            {
                GlobalVariable.SetValueToRemoteActionFlag(ERemoteActionCodition.RemoteDataFileFormatError);
                DeleteRemoteDataFile();
                return "";
            }
            workinglistFolderPath = node.InnerText;
            
            return workinglistFolderPath;


        }

        #region [RemoteAction Event]

        public delegate void RemoteActionHandler(string szWorkinglistFolder);
        public delegate void RemoteActionScreenHandler();

        public event RemoteActionHandler OnRemoteAssignWorkinglist;
        public event RemoteActionScreenHandler OnRefreshWorkinglist;
        
        /// <summary>
        /// Handlers run synchronously, so the tick deletes the file only after every handler
        /// returns; an exception from a handler stops the tick before the delete.
        /// </summary>
        private void FireRemoteAssignWorkinglist(string szFileName)
        {
            if (OnRemoteAssignWorkinglist == null)
            {
                return;
            }
            OnRemoteAssignWorkinglist(szFileName);
        }

        private void FireRefreshWorkinglist()
        {
            if (OnRefreshWorkinglist == null)
            {
                return;
            }
            OnRefreshWorkinglist();
        }

        #endregion
    }
}
