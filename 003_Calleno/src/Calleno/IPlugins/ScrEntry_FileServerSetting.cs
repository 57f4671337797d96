/*
 * Plugin entry that builds the file-server settings screen when it is constructed and exposes that
 * screen as PluginScreen. Name, version and description are read from the assembly that holds this
 * code, and the description is set to the assembly's culture name.
 */
using System;
using Calleno.MMICommon;
using System.Windows.Forms;
using System.Reflection;
namespace Calleno.IPlugins
{
    public class ScrEntry_FileServerSetting : IPlugin
    {
        private Scr_FileServerSetting myModule;

        private ScreenBase pluginscreen;
        private string pluginname = Assembly.GetExecutingAssembly().GetName().Name;
        private string pluginversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private string plugindescription = Assembly.GetExecutingAssembly().GetName().CultureInfo.ToString();

        #region [Constructor]
        public ScrEntry_FileServerSetting()
        {
            myModule = new Scr_FileServerSetting();
            Initial();
        }
        #endregion

        #region [Interface Impletement]

        public ScreenBase PluginScreen
        {
            get { return this.pluginscreen; }
            set { this.pluginscreen = value; }
        }

        public string PluginName
        {
            get { return this.pluginname; }
            set { this.pluginname = value; }
        }

        public string PluginVersion
        {
            get { return this.pluginversion; }
            set { this.pluginversion = value; }
        }

        public string PluginDescription
        {
            get { return this.plugindescription; }
            set { this.plugindescription = value; }
        }

        /// <summary>
        /// Assigns the screen built in the constructor; calling it again points PluginScreen back
        /// at that module and replaces any value set through the property.
        /// </summary>
        public void Initial()
        {
            if (myModule != null)
            {
                this.pluginscreen = myModule;
            }
        }

        #endregion



        #region [Private Function] 

        #endregion
    }
}
