/*
 * Wraps a Scr_GoToWorkingList screen as a plugin. The constructor builds the screen, and Initial()
 * publishes it through PluginScreen. The name, version and description start from the executing
 * assembly's identity.
 */
using System;
using System.Reflection;

namespace Calleno.IPlugins
{
	public class ScrEntry_GoToWorkingList :  Calleno.IPlugins.IPlugin
	{
		private Scr_GoToWorkingList myModule			= null;
		private Calleno.MMICommon.ScreenBase pluginscreen = null;
		private string pluginname		= Assembly.GetExecutingAssembly().GetName().Name;
		private string pluginversion	= Assembly.GetExecutingAssembly().GetName().Version.ToString();
		/// <summary>
		/// This holds the assembly's culture text, not written prose; callers can replace it
		/// through the setter.
		/// </summary>
		private string plugindescription= Assembly.GetExecutingAssembly().GetName().CultureInfo.ToString();

		public ScrEntry_GoToWorkingList() 
		{
			myModule = new Scr_GoToWorkingList();
			Initial();
		}

		#region IPlugin_Constructor

		public Calleno.MMICommon.ScreenBase PluginScreen
		{
			get{return pluginscreen;}
			set{pluginscreen = value;}
		}
		
		public string PluginName
		{
			get{return pluginname;}
			set{pluginname = value;}
		}

		public string PluginVersion
		{
			get{return pluginversion;}
			set{pluginversion = value;}
		}

		public string PluginDescription
		{
			get{return plugindescription;}
			set{plugindescription = value;}
		}

		/// <summary>
		/// Points PluginScreen back at the module whenever the module exists, so calling it again
		/// overwrites any screen assigned through the setter.
		/// </summary>
		public void Initial()
		{
			if (myModule != null)
			{
				pluginscreen = myModule;
			}
		}
		#endregion
	}
}
