/*
 * Abstract base for plug-in administration controls, generic over the settings type they edit.
 * Width, Height and SecurityType are kept in ViewState so they survive postbacks, while language,
 * user group, time zone and the init flag are plain fields with defaults. Setting SecurityType
 * first makes sure the child controls exist and then tells the derived class whether
 * administration is allowed. At PreRender the derived class may initialize itself if
 * InitializePluginControl was set. Derived classes supply the module names, the validation, the
 * default settings and the status callback.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
	/// <summary>
	/// Base class for administration user control.
	/// </summary>
	public abstract class BasePluginAdministration<TSETTINGS> : System.Web.UI.Control, INamingContainer where TSETTINGS : ISettings
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Passes the default of TSETTINGS, which is null for a reference type, so the
        /// PluginSettings setter puts default settings in its place.
        /// </summary>
        protected BasePluginAdministration() : this(default(TSETTINGS)) { }

        protected BasePluginAdministration(TSETTINGS settings)
		{
			// This goes through the virtual setter, so an override of CreateDefaultSettings can
			// run here before the derived constructor's body has run. It must not depend on fields
			// that body sets.
			PluginSettings = settings;
        }
        #endregion

        #region PROPERTIES (public)

        #region (auto)properties
        public System.Web.UI.WebControls.Unit Width
        {
            get
            {
                // ViewState holds the width as the text of a Unit. When that text is present it is
                // parsed back and replaces the field; otherwise the field's 600-pixel default is
                // returned. Example: setting Unit.Pixel(300) stores "300px", and a later read
                // parses it back to 300 pixels.
                object widthObject = ViewState["WidthPixels"];
                if (widthObject != null)
                    _width = System.Web.UI.WebControls.Unit.Parse(System.Convert.ToString(widthObject));
                return _width;
            }
            set
            {
                _width = value;
                ViewState["WidthPixels"] = _width.ToString();
            }
        }

        public System.Web.UI.WebControls.Unit Height
        {
            get
            {
                // Same scheme as Width, with a 500-pixel default when ViewState holds nothing.
                object heightObject = ViewState["HeightPixels"];
                if (heightObject != null)
                    _height = System.Web.UI.WebControls.Unit.Parse(System.Convert.ToString(heightObject));
                return _height;
            }
            set
            {
                _height = value;
                ViewState["HeightPixels"] = _height.ToString();
            }
        }
		
		public virtual TSETTINGS PluginSettings
		{
			get { return _pluginSettings; }	
			set
			{
				// When Functions.IsNull reports the value as null, CreateDefaultSettings is
				// called, so the field is not left empty for a null argument.
				if (Functions.IsNull( value))
					_pluginSettings = CreateDefaultSettings();
				else
					_pluginSettings = value;	
			}
        }
        #endregion

        public abstract bool ValidateSettings();

        #region CONST (private)

        private const int DEFAULT_PIXEL_WIDTH = 600;
        private const int DEFAULT_PIXEL_HEIGHT = 500;
        #endregion

        public System.Guid UsergroupID
        {
            get { return _usergroupID; }
            set { _usergroupID = value; }
        }

        /// <summary>
        /// Time zone to use for the presentation of dates and time
        /// </summary>
        public TimeZoneEx TimeZone
        {
            get { return _timeZone; }
            set { _timeZone = value; }
        }

        public int LanguageID
        {
            get { return _langID; }
            set { _langID = value; }
        }

        #region description of ModuleFullName, ModuleShortName and ModuleDescription

        /// <summary>
        /// Returns administration control module full name
        /// </summary>
        public abstract string ModuleFullName { get; }

        /// <summary>
        /// Returns administration control module short name
        /// </summary>
        public abstract string ModuleShortName { get; }

        /// <summary>
        /// Returns administration control module description
        /// </summary>
        public abstract string ModuleDescription { get; }
        #endregion

        public bool AdministrationAllowed
        {
            get
            {
                // Only the two administrator security types allow administration. Unknown, which
                // is returned when ViewState holds no value, yields false, as does any other
                // value.
                switch (SecurityType)
                {
                    case SecurityTypeEnum.SolutionAdministration:
                    case SecurityTypeEnum.UsergroupAdministrator:
                        return true;
                }

                return false;
            }
        }

        public SecurityTypeEnum SecurityType
        {
            get
            {
                // The level is stored in ViewState so it survives postbacks. The setter is where
                // the new level is pushed to the derived control.
                object value = ViewState["SecurityType"];
                if (value == null)
                    return SecurityTypeEnum.Unknown;
                return (SecurityTypeEnum)value;
            }
            set
            {
                ViewState["SecurityType"] = value;
                // Each assignment evaluates AdministrationAllowed again and reports it through the
                // callback, even when the value has not changed.
                SetControlAdministrationStatus();
            }
        }

        public bool InitializePluginControl
        {
            get { return _initializeControl; }
            set { _initializeControl = value; }
        }

        #region interface methods

        protected void SetControlAdministrationStatus()
        {
            // Child controls are built first so the callback can work on them; a callback run
            // before CreateChildControls would find them missing.
            EnsureChildControls();
            SetControlAdministrationStatusCallback(AdministrationAllowed);
        }

        /// <summary>
        /// Return the default settings.
        /// </summary>
        protected abstract TSETTINGS CreateDefaultSettings();

        #endregion
        #endregion
        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected virtual void InitializeComponent()
		{
		}
		#endregion

        protected abstract void SetControlAdministrationStatusCallback(bool administrationAllowed);

        #region code running at Init and Prerender

        protected virtual void OnInitializePluginControl()
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // InitializePluginControl defaults to false, so OnInitializePluginControl runs only on
            // requests where the page set the flag, and it runs after the base PreRender handling.
            if (InitializePluginControl)
                OnInitializePluginControl();
        }
        #endregion

        #region members

        private bool _initializeControl = default(bool);
        private int _langID = 2057;
        private System.Guid _usergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
        private TSETTINGS _pluginSettings = default(TSETTINGS);
        private System.Web.UI.WebControls.Unit _width = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_PIXEL_WIDTH);
        private System.Web.UI.WebControls.Unit _height = System.Web.UI.WebControls.Unit.Pixel(DEFAULT_PIXEL_HEIGHT);
        private TimeZoneEx _timeZone = default(TimeZoneEx);
        #endregion

        /// <summary>
        /// Creates the administration control of the type name from the plug-in's file (the form the enterprise administration's older
        /// screens call: BasePluginAdministrationHelper.CreatePluginAdmin).
        /// </summary>
        public static bool CreatePluginAdmin(string filename, string adminTypeName, ISettings pluginSettings, out BasePluginAdministration<TSETTINGS> adminCtrl)
        {
            // Forwards to the helper so callers can reach it through the generic type. It returns
            // false when no control of this settings type could be created.
            return BasePluginAdministrationHelper.CreatePluginAdmin<TSETTINGS>(filename, adminTypeName, pluginSettings, out adminCtrl);
        }
    }
}
