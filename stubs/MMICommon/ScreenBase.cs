// Stand-in for the host HMI's plug-in contract (Calleno.IPlugins.IPlugin) and screen bases
// (Calleno.MMICommon.ScreenBase, ScreenBase_Ex), made of ordinary WinForms controls. A screen keeps
// its action table (AddAction) and shows one button per action, which runs the action's handler.
// The host calls Show_Screen/Hide_Screen when it shows or leaves the screen. The host's file list
// is handed to a screen that raises "GetCallenoFileSystem", and shown on "DoShowCallenoFileSystem".
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;

namespace Calleno.IPlugins
{
    /// <summary>what the host loads: each plug-in hands it a screen</summary>
    public interface IPlugin
    {
        Calleno.MMICommon.ScreenBase PluginScreen { get; set; }
        string PluginName { get; set; }
        string PluginVersion { get; set; }
        string PluginDescription { get; set; }
        void Initial();
    }
}

namespace Calleno.MMICommon
{
    public delegate void DoActionHandler(object sender, EventArgs e);

    public class ScreenBase : UserControl
    {
        private readonly Dictionary<string, DoActionHandler> m_ActionTable = new Dictionary<string, DoActionHandler>();
        private readonly FlowLayoutPanel m_Pnl_Action = new FlowLayoutPanel();
        private Scr_CallenoFileSystem m_ScrFileSys;

        public ScreenBase()
        {
            Size = new System.Drawing.Size(800, 530);
            m_Pnl_Action.Dock = DockStyle.Bottom;
            m_Pnl_Action.AutoSize = true;
            Controls.Add(m_Pnl_Action);
        }

        /// <summary>the host shows this screen</summary>
        public void Show_Screen()
        {
            On_Show();
        }

        /// <summary>the host leaves this screen</summary>
        public virtual void Hide_Screen()
        {
        }

        /// <summary>runs an action's handler, as its button does; false when there is no such action</summary>
        public bool DoAction(string szAction)
        {
            DoActionHandler handler;
            if (!m_ActionTable.TryGetValue(szAction, out handler)) { return false; }
            handler(this, EventArgs.Empty);
            return true;
        }

        public void AddAction(string szAction, DoActionHandler handler)
        {
            m_ActionTable[szAction] = handler;
            Button btn = new Button() { Text = szAction, AutoSize = true, TabStop = false };
            btn.Click += delegate { DoAction(szAction); };
            m_Pnl_Action.Controls.Add(btn);
        }

        /// <summary>an action the screen asks of the host</summary>
        public void RaiseBrowserAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "GetCallenoFileSystem":
                    if (m_ScrFileSys == null) { m_ScrFileSys = new Scr_CallenoFileSystem(); }
                    ProcessAction(m_ScrFileSys, new ActionEventArgs("CallenoFileSystem"));
                    break;
                case "DoShowCallenoFileSystem":
                    Controls.Add(m_ScrFileSys);
                    m_ScrFileSys.BringToFront();
                    break;
            }
        }

        protected virtual void On_Show()
        {
        }

        protected virtual void SetChildFocus()
        {
        }

        protected virtual void ProcessAction(object sender, ActionEventArgs e)
        {
        }

        protected void AddBrowserControlIntoScreen(OCBrowser browser)
        {
            Controls.Add(browser);
            browser.BringToFront();
        }
    }

    /// <summary>a screen that also hears keys, is told when it is left, and polls CNC devices</summary>
    public class ScreenBase_Ex : ScreenBase
    {
        public override void Hide_Screen()
        {
            On_Hide(this, new ActionEventArgs("Hide"));
        }

        protected virtual void On_Hide(object sender, ActionEventArgs e)
        {
        }

        protected virtual void On_KeyDown(object sender, KeyEventArgs e)
        {
        }

        protected virtual void RegisterPollingDevice()
        {
        }

        protected virtual void UnRegisterPollingDevice()
        {
        }

        /// <summary>loads a page whose keys come to On_KeyDown</summary>
        protected void LoadPage_ExtComp(OCBrowser browser, string szPagePath, bool bReload)
        {
            browser.KeyDown -= On_KeyDown;
            browser.KeyDown += On_KeyDown;
            browser.LoadPage(szPagePath, bReload);
        }
    }
}
