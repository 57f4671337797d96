using System;
using System.Windows.Forms;
using System.Timers;
using static OCAPIServer.ServerLog;

namespace OCAPIServer
{
    public partial class Frm_Main : Form
    {
        public Frm_Main()
        {
            InitializeComponent();
            // The window's handles are made here, on its own thread, so that from the start the services'
            // threads hand their lines to that thread (InvokeRequired) rather than write them themselves.
            IntPtr hWnd = Handle, hLogTextBox = m_LogTextBox.Handle;

            API.UILogEvent += new UILogCallBack(Log);
        }

        public void TriggerHideTimer()
        {
            m_TmrHide.Enabled = true;

            // Removes the constructor's handler, since delegates compare equal by target and
            // method.
            API.UILogEvent -= new UILogCallBack(Log);
        }

        private void Log(string szTxt)
        {
            if (m_LogTextBox.InvokeRequired == true)
            {
                UILogCallBack d = new UILogCallBack(Log);
                Object[] args = new Object[1];
                args[0] = szTxt;
                // Invoke blocks the logging thread until the UI thread has appended the line.
                this.Invoke(d, args);
            }
            else
            {
                m_LogTextBox.Text += szTxt + "\r\n";
                // Caret at the end makes ScrollToCaret show the newest line.
                m_LogTextBox.SelectionStart = m_LogTextBox.Text.Length;
                m_LogTextBox.ScrollToCaret();
            }
        }

        private void tmr_Hide_Tick(object sender, EventArgs e)
        {
            m_TmrHide.Enabled = false;
            Hide();
        }

        private void m_BtnExit_Click(object sender, EventArgs e)
        {
            // The window is going: the services' last log lines (while the server closes) must not
            // be invoked onto it.
            API.UILogEvent -= new UILogCallBack(Log);
            Application.Exit();
        }
    }
}
