// Stand-in for the host's plugin API: the base class of a navigation plugin, with only the members
// that the plugin calls or overrides. The host program is not rebuilt.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace centrafuse.Plugins
{
    public class CFEvents
    {
        public event PowerModeChangedEventHandler powerModeChanged;
    }

    public abstract class CFNavPlugin : Form
    {
        /// <summary>The plugins folder beside the program, where skins and languages are.</summary>
        private static readonly string ProgramPlugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");

        public CFEvents CF_events = new CFEvents();
        /// <summary>Set by the host; may be null.</summary>
        public ICFMain MainForm;
        public ConfigReader pluginConfig;
        public LanguageReader pluginLang;
        /// <summary>Read by the host for the setup pages.</summary>
        public ICFInterfaceSetup ICFSetup;

        public abstract string CF_pluginDefaultConfig();
        public abstract void CF_pluginInit();
        public abstract void CF_localskinsetup();
        public abstract void CF_pluginPause();
        public abstract void CF_pluginResume();
        public abstract void CF_pluginCommand(string command, string param1, string param2);
        public abstract string CF_pluginData(string command, string param);
        public abstract string CF_navGetInfo(CFNavInfo infoType);
        public abstract CFNavLocation CF_navGetDestination();
        public abstract CFNavLocation CF_navGetLocation();
        public abstract bool CF_navIsVisible();
        public abstract void CF_navCancelRoute();
        public abstract void CF_navShowMenu();
        public abstract CFPOICategory[] CF_navGetPOICategories();
        public abstract CFNavLocation[] CF_navGetPOILocations(int poinumber, int subpoinumber);
        public abstract CFPOICategory[] CF_navGetPOISubCategories(int poinumber);
        public abstract bool CF_navIsPOICategoryVisible(int poinumber);
        public abstract void CF_navShowPOICategory(int poinumber, bool visible);
        public abstract void CF_navShowViewMenu();
        public abstract void CF_navZoomIn();
        public abstract void CF_navZoomOut();
        public abstract CFNavLocation[] CF_navGetHistory(int maxlocations);
        public abstract CFNavInfoBundle CF_navGetInfoBundle();
        public abstract void CF_navSetDestination(CFNavLocation navLocation);
        public abstract void CF_navSetDestination(CFNavLocation navLocation, bool openNav, bool fullScreen);
        public abstract event CFNavVoiceEventHandler CF_navVoiceEvent;

        public virtual void CF_pluginShow()
        {
            Show();
        }

        public virtual void CF_pluginClose()
        {
            Close();
        }

        /// <summary>
        /// Opens the plugin's config.xml under the host's data folder, written from
        /// CF_pluginDefaultConfig when it is missing, and the language file that it names. The
        /// second argument is not used here.
        /// </summary>
        protected void CF3_initPlugin(string name, bool flag)
        {
            var configPath = Path.Combine(CFTools.AppDataPath, "Plugins", name, "config.xml");
            if (!File.Exists(configPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configPath));
                File.WriteAllText(configPath, CF_pluginDefaultConfig());
            }
            pluginConfig = new ConfigReader(configPath);
            pluginLang = new LanguageReader(Path.Combine(ProgramPlugins, name, "Languages", pluginConfig.ReadField("/APPCONFIG/APPLANG") + ".xml"));
        }

        /// <summary>
        /// Puts a label, named by its id, on the form for each label of the skin's section.
        /// </summary>
        protected void CF3_initSection(string name)
        {
            var skin = new XmlDocument();
            skin.Load(Path.Combine(ProgramPlugins, name, "Skins", pluginConfig.ReadField("/APPCONFIG/SKIN"), "skin.xml"));
            foreach (XmlElement label in skin.SelectNodes("/SKIN/SECTION[@id='" + name + "']/LABEL"))
                Controls.Add(new Label { Name = label.GetAttribute("id"), Top = Controls.Count * 23, AutoSize = true });
        }

        /// <summary>
        /// Sets a label's text. May be called from any thread.
        /// </summary>
        protected void CF_updateText(string id, string text)
        {
            var label = Controls[id];
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(() => label.Text = text));
            else
                label.Text = text;
        }

        /// <summary>
        /// Reads /APPCONFIG/&lt;SETTING&gt; of the host's settings file, AppDataPath\System\config.xml.
        /// </summary>
        protected string CF_getConfigSetting(CF_ConfigSettings setting)
        {
            return HostSetting(setting.ToString());
        }

        protected bool CF_getConfigFlag(CF_ConfigFlags flag)
        {
            return bool.Parse(HostSetting(flag.ToString()));
        }

        private static string HostSetting(string name)
        {
            return new ConfigReader(Path.Combine(CFTools.AppDataPath, "System", "config.xml")).ReadField("/APPCONFIG/" + name.ToUpper());
        }
    }
}
