/*
 * Exposes the working-list parameter screen to a plugin host through the IPlugin contract. The
 * constructor builds one Scr_WorkinglistParamSetting and Initial hands it out as PluginScreen.
 * Name, version and description come from the assembly that holds this class, and every property
 * can still be overwritten by the host.
 */
namespace Calleno.IPlugins
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    using Calleno.OpenCNC.CommonNormalScreen;
    using Calleno.OpenCNC.SPSCommon;

    public class ScrEntry_WorkinglistParamSetting : IPlugin
    {
        private Scr_WorkinglistParamSetting myModule;

        /// <summary>
        /// Plugin Parameters
        /// </summary>
        private MMICommon.ScreenBase pluginscreen;
        /// <summary>
        /// Read once per instance from the executing assembly, so the name and version follow the
        /// built assembly, not this class.
        /// </summary>
        private string pluginname = Assembly.GetExecutingAssembly().GetName().Name;
        private string pluginversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The description is filled with the assembly's culture name, which is an empty string for
        /// a culture-neutral assembly.
        /// </summary>
        private string plugindescription =
            Assembly.GetExecutingAssembly().GetName().CultureInfo.ToString();

        #region IPlugin Interface Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public ScrEntry_WorkinglistParamSetting()
        {
            // The module must exist before Initial runs, because Initial only publishes a non-null
            // module as the screen.
            this.myModule = new Scr_WorkinglistParamSetting();
            Initial();
        }

        public Calleno.MMICommon.ScreenBase PluginScreen
        {
            get
            {
                return this.pluginscreen;
            }

            set
            {
                this.pluginscreen = value;
            }
        }

        public string PluginName
        {
            get
            {
                return this.pluginname;
            }

            set
            {
                this.pluginname = value;
            }
        }

        public string PluginVersion
        {
            get
            {
                return this.pluginversion;
            }

            set
            {
                this.pluginversion = value;
            }
        }

        public string PluginDescription
        {
            get
            {
                return this.plugindescription;
            }

            set
            {
                this.plugindescription = value;
            }
        }

        /// <summary>
        /// Initial
        /// </summary>
        public void Initial()
        {
            if (myModule != null)
            {
                // The module is handed to the host as its screen.
                pluginscreen = this.myModule;
            }
        }

        #endregion
    }
}
