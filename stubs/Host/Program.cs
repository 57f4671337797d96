// Stand-in for the controller's HMI program as the host of the plug-ins (003): it loads a plug-in
// assembly, creates each plug-in (a class implementing IPlugin, such as ScrEntry_*), and shows each
// screen it is handed in a tab of one window, with the screen's action buttons. It calls
// Show_Screen when a tab is shown and Hide_Screen when it is left.
// Start: xvfb-run -a mono PluginHost.exe [plug-in.dll ...] (by default Calleno.dll beside it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.IPlugins;
using Calleno.MMICommon;

namespace PluginHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            List<ScreenBase> lstScreen = new List<ScreenBase>();
            foreach (string szDll in args.Length > 0 ? args : new string[] { "Calleno.dll" })
            {
                foreach (IPlugin plugin in LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, szDll)))
                {
                    if (plugin.PluginScreen != null) { lstScreen.Add(plugin.PluginScreen); }
                }
            }
            Application.Run(new Frm_Host(lstScreen));
        }

        /// <summary>creates each plug-in of an assembly, in the order of their names</summary>
        public static List<IPlugin> LoadPlugins(string szAssemblyPath)
        {
            return Assembly.LoadFrom(szAssemblyPath).GetTypes()
                .Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.Name)
                .Select(t => (IPlugin)Activator.CreateInstance(t)).ToList();
        }
    }

    public class Frm_Host : Form
    {
        private readonly TabControl m_Tab = new TabControl();
        private ScreenBase m_CurrentScreen;

        public Frm_Host(IList<ScreenBase> lstScreen)
        {
            Text = "Plug-in host";
            ClientSize = new Size(820, 580);
            m_Tab.Dock = DockStyle.Fill;
            foreach (ScreenBase screen in lstScreen)
            {
                TabPage page = new TabPage(screen.GetType().Name);
                screen.Dock = DockStyle.Fill;
                page.Controls.Add(screen);
                m_Tab.TabPages.Add(page);
            }
            m_Tab.SelectedIndexChanged += delegate { ShowSelectedScreen(); };
            Controls.Add(m_Tab);
            Shown += delegate { ShowSelectedScreen(); };
        }

        private void ShowSelectedScreen()
        {
            if (m_CurrentScreen != null) { m_CurrentScreen.Hide_Screen(); }
            m_CurrentScreen = m_Tab.SelectedTab == null ? null : (ScreenBase)m_Tab.SelectedTab.Controls[0];
            if (m_CurrentScreen != null) { m_CurrentScreen.Show_Screen(); }
        }
    }
}
