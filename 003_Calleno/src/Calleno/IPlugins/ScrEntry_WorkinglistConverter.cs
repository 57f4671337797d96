/*
 * Plugin entry for the working-list converter screen, which is built only when the machine check
 * in the constructor allows it. Name, version and description come from the assembly that holds
 * this code, and PluginScreen holds either the screen or null.
 */
using System;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using System.Windows.Forms;
using System.Reflection;
namespace Calleno.IPlugins
{
    public class ScrEntry_WorkinglistConverter : IPlugin
    {
        private Scr_WorkinglistConverter myModule;

        private ScreenBase pluginscreen;
        /// <summary>
        /// These initializers run before the constructor body, so they are set even when the
        /// constructor returns early.
        /// </summary>
        private string pluginname = Assembly.GetExecutingAssembly().GetName().Name;
        private string pluginversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private string plugindescription = Assembly.GetExecutingAssembly().GetName().CultureInfo.ToString();

        #region [Constructor]
        public ScrEntry_WorkinglistConverter()
        {
            // On a 6-series machine the screen is built only when isFunctionEnabled(34) returns 1;
            // otherwise myModule and PluginScreen stay null. On any other machine the screen is
            // always built.
            if (Machine.is6Series && Cnc.OptionProtect.isFunctionEnabled(34) != 1)
            {
                return;
            }

            myModule = new Scr_WorkinglistConverter();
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
