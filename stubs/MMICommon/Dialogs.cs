// Stand-in for the host HMI's dialogs (Calleno.MMICommon): message box, input box, progress box and
// the file-send dialog, as ordinary WinForms forms. The message and input boxes are modal.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Frm_MMIMessageBox : Form
    {
        public enum InputButton { OK, OKCancel }

        public Frm_MMIMessageBox(string szMsg, string szCaption, InputButton eButton)
        {
            Text = szCaption;
            ClientSize = new Size(360, 130);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label() { Text = szMsg, Location = new Point(10, 10), Size = new Size(340, 70) });
            Button btnOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 90) };
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            if (eButton == InputButton.OKCancel)
            {
                Button btnCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 90) };
                Controls.Add(btnCancel);
                CancelButton = btnCancel;
            }
        }
    }

    public static class ShowMessageBox
    {
        public static void Show(string szMsg)
        {
            Show(szMsg, "");
        }

        public static void Show(string szMsg, string szCaption)
        {
            Show(szMsg, szCaption, Frm_MMIMessageBox.InputButton.OK);
        }

        public static DialogResult Show(string szMsg, string szCaption, Frm_MMIMessageBox.InputButton eButton)
        {
            using (Frm_MMIMessageBox box = new Frm_MMIMessageBox(szMsg, szCaption, eButton))
            {
                return box.ShowDialog();
            }
        }
    }

    public static class InputBox
    {
        /// <summary>the text entered in the last box answered OK</summary>
        public static string InputValue = "";

        public static DialogResult Show(string szPrompt, string szTitle, string szDefault)
        {
            using (Frm_MMIMessageBox box = new Frm_MMIMessageBox(szPrompt, szTitle, Frm_MMIMessageBox.InputButton.OKCancel))
            {
                TextBox txtInput = new TextBox() { Text = szDefault, Location = new Point(10, 60), Width = 340 };
                box.Controls.Add(txtInput);
                DialogResult result = box.ShowDialog();
                if (result == DialogResult.OK) { InputValue = txtInput.Text; }
                return result;
            }
        }
    }

    /// <summary>a box showing a step and its percent; it closes at 100</summary>
    public class Frm_ProgressBox : Form
    {
        private readonly Label m_LblMsg = new Label() { Location = new Point(10, 10), Size = new Size(380, 20), AutoEllipsis = true };
        private readonly ProgressBar m_PrgBar = new ProgressBar() { Location = new Point(10, 40), Size = new Size(380, 20) };

        public Frm_ProgressBox()
        {
            Text = "Progress";
            ClientSize = new Size(400, 70);
            Controls.Add(m_LblMsg);
            Controls.Add(m_PrgBar);
        }

        public void Update(string szMsg, int nPercent)
        {
            if (IsDisposed) { return; }
            if (nPercent >= 100) { Close(); return; }
            m_LblMsg.Text = szMsg;
            m_PrgBar.Value = Math.Max(0, nPercent);
            if (!Visible) { Show(); }
            Refresh();
        }
    }

    public struct TFileTransferParameter
    {
        public string szLocalFileName;
        public string szRemoteFileName;
    }

    public class Frm_TCPFileTransfer : Form
    {
        public enum TFinish { Success, Fail }

        public struct TStoppedPara
        {
            public string SuccessMessage;
            public string FailMessage;
            public OcApiTCP.TModifyMethods Method;
        }

        public struct TStoppedArgs
        {
            public TFinish FinishStatus;
            public TStoppedPara CallBackParameter;
        }

        public delegate void StoppedEventHandler(TStoppedArgs e);

        public event StoppedEventHandler Stopped;

        public TStoppedPara StoppedParameter;

        protected void RaiseStopped(TFinish eFinish)
        {
            TStoppedArgs args = new TStoppedArgs() { FinishStatus = eFinish, CallBackParameter = StoppedParameter };
            if (Stopped != null) { Stopped(args); }
        }
    }

    /// <summary>sends files to the CNC one by one (OcApiTCP.FileSend), then raises Stopped</summary>
    public class Frm_TCPFileSend : Frm_TCPFileTransfer
    {
        public void Start(List<TFileTransferParameter> lstFile)
        {
            TFinish eFinish = TFinish.Success;
            foreach (TFileTransferParameter file in lstFile)
            {
                OcApiTCP.TErrorCode eResult = OcApiTCP.TErrorCode.E_FAIL;
                using (ManualResetEvent done = new ManualResetEvent(false))
                {
                    OcApiTCP.FileSend send = new OcApiTCP.FileSend();
                    send.EventStopped += delegate (OcApiTCP.TErrorCode eCode) { eResult = eCode; done.Set(); };
                    send.Start(file.szLocalFileName, file.szRemoteFileName);
                    done.WaitOne();
                }
                if (eResult != OcApiTCP.TErrorCode.NoError) { eFinish = TFinish.Fail; break; }
            }
            RaiseStopped(eFinish);
        }
    }
}
