using System;
using System.IO;
using System.Reflection;
using System.Web.UI;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// The older, non-generic base of a plug-in's administration control (the SMTP edition's site, 018): the control
    /// is created by its file and type name, as the installation details name them, and holds the plug-in's settings.
    /// </summary>
    public abstract class BasePluginAdministration : Control, INamingContainer
    {
        private const int DEFAULT_PIXEL_WIDTH = 600;
        private const int DEFAULT_PIXEL_HEIGHT = 500;

        private ISettings _pluginSettings;
        private Guid _usergroupID;
        private int _langID;
        private SecurityTypeEnum _securityType;
        private bool _initializePluginControl;

        public System.Web.UI.WebControls.Unit Width
        {
            get
            {
                object widthObject = ViewState["WidthPixels"];
                return widthObject != null ? System.Web.UI.WebControls.Unit.Parse(Convert.ToString(widthObject)) : System.Web.UI.WebControls.Unit.Pixel(DEFAULT_PIXEL_WIDTH);
            }
            set { ViewState["WidthPixels"] = value.ToString(); }
        }

        public System.Web.UI.WebControls.Unit Height
        {
            get
            {
                object heightObject = ViewState["HeightPixels"];
                return heightObject != null ? System.Web.UI.WebControls.Unit.Parse(Convert.ToString(heightObject)) : System.Web.UI.WebControls.Unit.Pixel(DEFAULT_PIXEL_HEIGHT);
            }
            set { ViewState["HeightPixels"] = value.ToString(); }
        }

        /// <summary>
        /// The plug-in's settings; null gives the control's defaults.
        /// </summary>
        public virtual ISettings PluginSettings
        {
            get { return _pluginSettings; }
            set { _pluginSettings = value ?? CreateDefaultSettings(); }
        }

        public Guid UsergroupID
        {
            get { return _usergroupID; }
            set { _usergroupID = value; }
        }

        public int LanguageID
        {
            get { return _langID; }
            set { _langID = value; }
        }

        public SecurityTypeEnum SecurityType
        {
            get { return _securityType; }
            set { _securityType = value; }
        }

        /// <summary>
        /// Set when the control is shown anew, so that it loads its settings into its fields.
        /// </summary>
        public bool InitializePluginControl
        {
            get { return _initializePluginControl; }
            set { _initializePluginControl = value; }
        }

        public abstract string ModuleFullName { get; }

        public abstract string ModuleDescription { get; }

        /// <summary>
        /// The short name of the module, as the SMTP edition's notification manager names a filter in its mails (032):
        /// the full name, unless the control names a shorter one.
        /// </summary>
        public virtual string ModuleShortName
        {
            get { return ModuleFullName; }
        }

        /// <summary>
        /// Takes the settings from the control's fields; false when they are not valid.
        /// </summary>
        public abstract bool ValidateSettings();

        protected abstract ISettings CreateDefaultSettings();

        /// <summary>
        /// Creates the administration control of a plug-in from its assembly (a file of the plug-in paths) and its type
        /// name, with the given settings. False when the file or the type is not found or is no administration control.
        /// </summary>
        public static bool CreatePluginAdmin(string filename, string typeName, ISettings settings, out BasePluginAdministration pluginAdmin)
        {
            pluginAdmin = null;
            if (String.IsNullOrEmpty(filename) || String.IsNullOrEmpty(typeName))
            {
                return false;
            }
            string path = Path.IsPathRooted(filename) ? filename : null;
            foreach (string folder in Configuration.PluginPaths)
            {
                if (path == null && File.Exists(Path.Combine(folder, filename)))
                {
                    path = Path.Combine(folder, filename);
                }
            }
            if (path == null || !File.Exists(path))
            {
                return false;
            }
            Type type = Assembly.LoadFrom(path).GetType(typeName, false);
            if (type == null || !typeof(BasePluginAdministration).IsAssignableFrom(type) || type.IsAbstract)
            {
                return false;
            }
            pluginAdmin = (BasePluginAdministration)Activator.CreateInstance(type);
            pluginAdmin.PluginSettings = settings;
            return true;
        }
    }
}
