/*
 * Builds and drives a web administration page for a toolbar plugin service, where an administrator
 * edits one usergroup's toolbar settings: a logo image, a logo URL, how clients update and how
 * often they synchronize. CreateChildControls builds a two-tab layout of HTML literals and
 * controls. OnInitializePluginControl first resets them to defaults, then loads the usergroup's
 * settings through PluginMethodInvocation, keeping the logo bytes in view state. The upload dialog
 * replaces those bytes, and Save rebuilds a ToolbarServiceUsergroupSettings from the controls and
 * sends it back. On every pre-render the logo is put into the ASP.NET cache under a fresh key, and
 * the image URL points to a handler that reads it back by that key.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Web
{
	using System;
	using System.Web;
	using System.Web.Caching;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Plugin.v1;
	using PellaLor.Common.Plugin.v1.Client.Web.Controls;
	using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common.Web.Controls;
	using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Web.ModalDialog;
	// the handler that streams the logo the control put in the cache, under the name the control gives it
	using ToolbarServiceClientHandler = ToolbarServiceAdministrationLogoStreamer;



	/// <summary>
	/// The controls are recreated on every request, so the only state carried between postbacks is
	/// the controls' own view state and post data, plus the logo bytes kept in ViewState by the
	/// Logo property.
	/// </summary>
	public sealed class ToolbarServiceAdministration : PluginServiceAdministration
	{
		#region "Constants"

		/// <summary>
		/// Tab indices follow the order of the AddTab calls in CreateChildControls, where settings
		/// are added first and help second; SetVisibleTab compares the tab control's SelectedIndex
		/// against these values.
		/// </summary>
		private const int TabID_Configuration = 0;
		private const int TabID_Help = 1;

		private const int DEFAULT_LOGOURL_TEXTBOX_WIDTH_IN_PIXELS = 200;

		#endregion // Constants


		#region "Members"

		/// <summary>
		/// The placeholder ImageUrl set in CreateChildControls is always replaced during pre-render
		/// by SetLogoImage, which points the image at the cached logo.
		/// </summary>
		private Image _imgLogo;
		private ExImageButton _btnUpload;

		/// <summary>
		/// Both message boxes are created invisible and then disabled, yet their text is still
		/// loaded from the settings, cleared on revert and written back on save.
		/// </summary>
		private ExTextBox _txtMessage;
		private ExTextBox _txtMessageUrl;
		private ExTextBox _txtLogoUrl;
		private ExImageButton _btnConfigurationSaveChanges;
		private ExImageButton _btnConfigurationRevertToDefault;

		private TabCtrl _tabCtrl;

		/// <summary>
		/// Both are plain Control containers, which render only their children, so the row literals
		/// inside them become rows of the outer table; SetVisibleTab shows exactly one of them.
		/// </summary>
		private Control _plcConfiguration;
		private Control _plcHelp;

		/// <summary>
		/// The upload dialog stays hidden until the upload button is clicked, and its close event
		/// is the only path by which an uploaded logo reaches the Logo property.
		/// </summary>
		private ModalDialogUploadLogo _dlgUploadLogo;

		/// <summary>
		/// Its text is a complete table row (see SetErrorMessage), so it sits directly inside the
		/// outer table and renders nothing until an error is set.
		/// </summary>
		private LiteralControl _litErrorMessage;

		/// <summary>
		/// Each checkbox controls whether the dropdown beneath it can be used, and both postback
		/// when clicked. Each dropdown's SelectedIndex is cast to and from an enum, so the position
		/// of an item is its enum value.
		/// </summary>
		private CheckBox _chkClientInitiatedToolbarUpdateAllowed;
		private DropDownList _ddlClientUpdateTypes;
		private CheckBox _chkClientSynchronizationTypeChangeAllowed;
		private DropDownList _ddlClientSynchronizationTypes;

		#endregion // Members


		#region "Constructor/Destructor"

		public ToolbarServiceAdministration()
		{
		}


		public ToolbarServiceAdministration( ISettings pluginSettings ) : base( pluginSettings )
		{
		}

		#endregion // Constructor/Destructor


		#region "Methods"

		/// <summary>
		/// Supplies a fresh ToolbarServiceSettings object as this plugin's default settings for the
		/// base class.
		/// </summary>
		protected override ISettings CreateDefaultSettings()
		{
			return new ToolbarServiceSettings();
		}


		public override string Copyright
		{
			get
			{
				return "(c) PellaLor ApS, 2010-" + DateTime.Now.Year;
			}
		}


		/// <summary>
		/// The global usergroup overrides the permission passed in, so the save, revert and upload
		/// buttons stay disabled there even when administration is otherwise allowed; the
		/// checkboxes and dropdowns are not touched here.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback( bool administrationAllowed )
		{
			// Check if we are in GLOBAL mode
			if( this.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID )
			{
				administrationAllowed = false;
			}

			this._btnConfigurationSaveChanges.Enabled = administrationAllowed;
			this._btnConfigurationRevertToDefault.Enabled = administrationAllowed;
			this._btnUpload.Enabled = administrationAllowed;
		}


		public override string ModuleDescription
		{
			get
			{
				return ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ModuleDescriptionGlobal );
			}
		}


		public override string ModuleFullName
		{
			get
			{
				return ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ModuleNameGlobal );
			}
		}


		/// <summary>
		/// No separate short name exists, so the localized full name is returned for both.
		/// </summary>
		public override string ModuleShortName
		{
			get
			{
				return this.ModuleFullName;
			}
		}


		/// <summary>
		/// The raw logo bytes travel in view state so that an upload or a revert survives the
		/// postbacks until Save is clicked. Null means there is no custom logo, and SetLogoImage
		/// then shows the default logo instead.
		/// </summary>
		private byte[] Logo
		{
			get
			{
				return this.ViewState[ "logo" ] as byte[];
			}

			set
			{
				this.ViewState[ "logo" ] = value;
			}
		}


		public override bool ValidateSettings()
		{
			throw new System.Exception( "The method or operation is not implemented." );
		}

		#endregion // Methods


		#region "Event Handlers"

		/// <summary>
		/// Builds the entire control tree again on each request. The IDs must stay stable, because
		/// ASP.NET uses them to match posted values and events to these controls. The order of
		/// Controls.Add fixes the HTML: the outer table opens, then come the error row, the tab
		/// row, a separator row, and the two placeholders.
		/// </summary>
		protected override void CreateChildControls()
		{
			// The base controls are created first, so this control's own children come after them.
			base.CreateChildControls();

			this._litErrorMessage = new LiteralControl();
			this._litErrorMessage.ID = "_litErrorMessage";

			this._btnConfigurationRevertToDefault = new ExImageButton();
			this._btnConfigurationRevertToDefault.ID = "_btnConfigurationRevertToDefault";
			this._btnConfigurationRevertToDefault.Text = CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.RevertToDefaultButton );
			this._btnConfigurationRevertToDefault.Click += new EventHandler( this._btnRevertToDefault_Click );

			this._btnConfigurationSaveChanges = new ExImageButton();
			this._btnConfigurationSaveChanges.ID = "_btnConfigurationSaveChanges";
			this._btnConfigurationSaveChanges.Text = CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.SaveChangesButton );
			this._btnConfigurationSaveChanges.Click += new EventHandler( this._btnSaveChanges_Click );

			this._imgLogo = new Image();
			this._imgLogo.ID = "_imgLogo";
			this._imgLogo.BorderWidth = Unit.Pixel( 0 );
			this._imgLogo.ImageUrl = "/images/tdot.gif";

			this._btnUpload = new ExImageButton();
			this._btnUpload.ID = "_btnUpload";
			this._btnUpload.Text = CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.UploadButton );
			this._btnUpload.Click += new EventHandler( this._btnUpload_Click );

			this._dlgUploadLogo = new ModalDialogUploadLogo();
			this._dlgUploadLogo.ID = "_dlgUploadLogo";
			this._dlgUploadLogo.OnModalDialogClose += new ModalDialogResultEventHandler( this._dlgUploadLogo_OnModalDialogClose );

			this._txtLogoUrl = new ExTextBox();
			this._txtLogoUrl.ID = "_txtLogoUrl";
			this._txtLogoUrl.Width = Unit.Pixel( DEFAULT_LOGOURL_TEXTBOX_WIDTH_IN_PIXELS );

			this._txtMessage = new ExTextBox();
			this._txtMessage.ID = "_txtMessage";
			this._txtMessage.Visible = false;

			this._txtMessageUrl = new ExTextBox();
			this._txtMessageUrl.ID = "_txtMessageUrl";
			this._txtMessageUrl.Visible = false;

			this._chkClientInitiatedToolbarUpdateAllowed = new CheckBox();
			this._chkClientInitiatedToolbarUpdateAllowed.ID = "_chkClientInitiatedToolbarUpdateAllowed";
			this._chkClientInitiatedToolbarUpdateAllowed.AutoPostBack = true;
			this._chkClientInitiatedToolbarUpdateAllowed.CheckedChanged += new EventHandler( this._chkClientInitiatedToolbarUpdateAllowed_CheckedChanged );
			// Items must be added in enum order: OnInitializePluginControl selects item
			// (int)ToolbarClientUpdateTypeEnum.DialogWithProgressIndicator, and save casts the
			// SelectedIndex back to the enum.
			this._ddlClientUpdateTypes = new DropDownList();
			this._ddlClientUpdateTypes.ID = "_ddlClientUpdateTypes";
			this._ddlClientUpdateTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientUpdateTypeDialogWithProgres ) );
			this._ddlClientUpdateTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientUpdateTypeApplicationIcon ) );
			this._ddlClientUpdateTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientUpdateTypeDoNothing ) );

			this._chkClientSynchronizationTypeChangeAllowed = new CheckBox();
			this._chkClientSynchronizationTypeChangeAllowed.ID = "_chkClientSynchronizationTypeChangeAllowed";
			this._chkClientSynchronizationTypeChangeAllowed.AutoPostBack = true;
			this._chkClientSynchronizationTypeChangeAllowed.CheckedChanged += new EventHandler( this._chkClientSynchronizationTypeChangeAllowed_CheckedChanged );
			this._ddlClientSynchronizationTypes = new DropDownList();
			this._ddlClientSynchronizationTypes.ID = "_ddlClientSynchronizationTypes";
			// The same index-equals-enum-value rule applies to
			// ToolbarClientSynchronizationTypeEnum; the default selection is the index of its
			// Daily value.
			this._ddlClientSynchronizationTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationTypeImmediately ) );
			this._ddlClientSynchronizationTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationTypeEvery10Minute ) );
			this._ddlClientSynchronizationTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationTypeEvery30Minute ) );
			this._ddlClientSynchronizationTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationTypeEvery12Hour ) );
			this._ddlClientSynchronizationTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationTypeEvery24Hour ) );
			this._ddlClientSynchronizationTypes.Items.Add( ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationTypeUpdateOnServerIPChange ) );

			// A bare Control emits no markup of its own, so each literal added below supplies its
			// own tr/td tags.
			this._plcConfiguration = new Control();
			this._plcConfiguration.ID = "_plcConfiguration";

			this._plcHelp = new Control();
			this._plcHelp.ID = "_plcHelp";
			// The help text is rebuilt on every request, but the placeholder's visibility must persist.
			this._plcHelp.EnableViewState = true;

			// The first AddTab call yields index 0 (TabID_Configuration) and the second yields
			// index 1 (TabID_Help).
			this._tabCtrl = new TabCtrl();
			this._tabCtrl.ID = "_tabCtrl";
			this._tabCtrl.AddTab( CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.ModuleSettings ) );
			this._tabCtrl.AddTab( CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.ModuleHelp ) );
			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler( this._tabCtrl_Click );

			// The error literal goes right after the table opens, and it produces no output until
			// SetErrorMessage gives it a row.
			Controls.Add( new LiteralControl( "<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">" ) );
			Controls.Add( this._litErrorMessage );
			Controls.Add( new LiteralControl( "<tr><td>" ) );
			Controls.Add( this._tabCtrl );
			Controls.Add( new LiteralControl( "</td></tr><tr><td style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img src=\"/images/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>" ) );
			Controls.Add( this._plcConfiguration );
			Controls.Add( this._plcHelp );
			Controls.Add( new LiteralControl( "</table>" ) );

			// Configuration: Table
			this._plcConfiguration.Controls.Add( new LiteralControl( "<tr><td><table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">" ) );
			this._plcConfiguration.Controls.Add( new LiteralControl( "<tr><td colspan=\"2\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ModuleMessageText ) + "<br/><br/></td></tr>" ) );

			// Configuration: Row - Logo
			this._plcConfiguration.Controls.Add( new LiteralControl( "<tr><td style=\"vertical-align:top;white-space:nowrap;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.GlobalSettingsLabelLogo ) + ":</td><td style=\"vertical-align:top;white-space:nowrap;\">" ) );
			// The logo image, the hidden upload dialog and the upload button share one table cell.
			this._plcConfiguration.Controls.Add( this._imgLogo );
			this._plcConfiguration.Controls.Add( new LiteralControl( "&nbsp;" ) );
			this._plcConfiguration.Controls.Add( this._dlgUploadLogo );
			this._plcConfiguration.Controls.Add( this._btnUpload );

			// Configuration: Row - AddInLogoUrl
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr><tr><td style=\"vertical-align:top;white-space:nowrap;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.GlobalSettingsLabelLogoUrl ) + "</td><td style=\"vertical-align:top;\">" ) );
			this._plcConfiguration.Controls.Add( this._txtLogoUrl );

			// Configuration: Row - Buttons
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr><tr><td>&nbsp;</td><td style=\"white-space:nowrap;\">" ) );
			this._plcConfiguration.Controls.Add( this._btnConfigurationSaveChanges );
			this._plcConfiguration.Controls.Add( new LiteralControl( "&nbsp;" ) );
			this._plcConfiguration.Controls.Add( this._btnConfigurationRevertToDefault );

			// Configuration: Row - ClientInitiatedToolbarUpdateAllowed
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr><tr><td style=\"vertical-align:top;white-space:nowrap;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientInitiatedToolbarUpdate ) + ":</td><td style=\"vertical-align:top;\">" ) );
			this._plcConfiguration.Controls.Add( this._chkClientInitiatedToolbarUpdateAllowed );

			// Configuration: Row - ClientUpdateTypes
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr><tr><td style=\"vertical-align:top;white-space:nowrap;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientUpdateType ) + ":</td><td style=\"vertical-align:top;\">" ) );
			this._plcConfiguration.Controls.Add( this._ddlClientUpdateTypes );

			// Configuration: Row - ClientSynchronizationAllowed
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr><tr><td style=\"vertical-align:top;white-space:nowrap;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationAllowed ) + ":</td><td style=\"vertical-align:top;\">" ) );
			this._plcConfiguration.Controls.Add( this._chkClientSynchronizationTypeChangeAllowed );

			// Configuration: Row - ClientSynchronizationType
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr><tr><td style=\"vertical-align:top;white-space:nowrap;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ClientSynchronizationType ) + ":</td><td style=\"vertical-align:top;\">" ) );
			this._plcConfiguration.Controls.Add( this._ddlClientSynchronizationTypes );

			// Configuration: /Table
			this._plcConfiguration.Controls.Add( new LiteralControl( "</td></tr></table></td></tr>" ) );

			// Help
			this._plcHelp.Controls.Add( new LiteralControl( "<tr><td style=\"vertical-align:top;\">" + ToolbarServiceTextResource.GetText( this.LanguageID, ToolbarServiceRuntimeTextResourceConstants.ModuleHelpMessage ) + "</td></tr>" ) );
		} // CreateChildControls


		/// <summary>
		/// Clears the text fields and drops the logo, so the next pre-render shows the default
		/// logo. The checkboxes and dropdowns keep their values, and nothing is persisted until
		/// Save is clicked.
		/// </summary>
		private void _btnRevertToDefault_Click( object sender, EventArgs e )
		{
			this._txtLogoUrl.Text = string.Empty;
			this._txtMessage.Text = string.Empty;
			this._txtMessageUrl.Text = string.Empty;

			this.Logo = null;
		} // _btnRevertToDefault_Click


		/// <summary>
		/// Starts from defaults, which are exactly what the global usergroup sees, with the editing
		/// buttons disabled. It then overwrites them from the usergroup's stored settings when the
		/// group is not global and those settings could be fetched. Either way, the configuration
		/// tab is shown last.
		/// </summary>
		protected override void OnInitializePluginControl()
		{
			// For now we are not using this:
			this._txtMessage.Enabled = false;
			this._txtMessageUrl.Enabled = false;

			// The upload dialog is kept hidden until _btnUpload_Click shows it.
			this._dlgUploadLogo.Visible = false;

			// Handle the Global account scenario - here we simply need to initialize the form to a default set of values.
			this._txtLogoUrl.Text = string.Empty;
			this._txtMessage.Text = string.Empty;
			this._txtMessageUrl.Text = string.Empty;

			// Special case:
			this._btnConfigurationSaveChanges.Enabled = false;
			// These stay disabled unless the stored settings load below;
			// SetControlAdministrationStatusCallback is the other method that sets them.
			this._btnConfigurationRevertToDefault.Enabled = false;
			// With both checkboxes checked, the handlers would disable both dropdowns. The
			// handlers are only run on the success path below, however.
			this._chkClientInitiatedToolbarUpdateAllowed.Checked = true;
			this._btnUpload.Enabled = false;
			this._chkClientSynchronizationTypeChangeAllowed.Checked = true;

			// The enum values are used directly as item indices, which depends on the order in
			// which the items were added in CreateChildControls.
			this._ddlClientUpdateTypes.SelectedIndex = ( int )ToolbarClientUpdateTypeEnum.DialogWithProgressIndicator;
			this._ddlClientSynchronizationTypes.SelectedIndex = ( int )ToolbarClientSynchronizationTypeEnum.Daily;

			// Check if we are in GLOBAL mode:
			if( this.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID )
			{
				// Fetch the configuration of this usergroup.
				ToolbarServiceUsergroupSettings ugSettings = this.PluginMethodInvocation( PluginServiceMethods.GetUsergroupSettings, true, this.UsergroupID ) as ToolbarServiceUsergroupSettings;

				// Check if we got the settings
				if( ugSettings != null )
				{
					// Initialize the form as a result of the current configuration of the user group.
					this._chkClientInitiatedToolbarUpdateAllowed.Checked = ugSettings.ClientInitiatedToolbarUpdateAllowed;
					// Each control takes the usergroup's stored value, replacing the defaults set
					// above.
					this._txtLogoUrl.Text = ugSettings.LogoUrl;
					this._txtMessage.Text = ugSettings.Message;
					this._txtMessageUrl.Text = ugSettings.MessageUrl;
					this._chkClientInitiatedToolbarUpdateAllowed.Checked = ugSettings.ClientInitiatedToolbarUpdateAllowed;
					// For example, a stored update type whose enum value is 2 selects the third
					// item that was added to the dropdown.
					this._ddlClientUpdateTypes.SelectedIndex = ( int )ugSettings.ClientUpdateType;
					this._chkClientSynchronizationTypeChangeAllowed.Checked = ugSettings.ClientSynchronizeTypeChangeAllowed;
					this._ddlClientSynchronizationTypes.SelectedIndex = ( int )ugSettings.ClientSynchronizationType;

					// Set the logo. Do this via the view state, so that it gets persisted.
					this.Logo = ugSettings.HasLogo ? ugSettings.LogoBitmap : null;

					// Initialize status for client initiated toolbar update
					this._btnConfigurationSaveChanges.Enabled = this.AdministrationAllowed;
					this._btnConfigurationRevertToDefault.Enabled = this.AdministrationAllowed;
					this._btnUpload.Enabled = this.AdministrationAllowed;
					this._chkClientInitiatedToolbarUpdateAllowed.Enabled = this.AdministrationAllowed;
					// Setting Checked in code raises no CheckedChanged event, so the handlers are
					// called directly to apply the dropdown enabled state that matches the loaded
					// checkbox values.
					this._chkClientInitiatedToolbarUpdateAllowed_CheckedChanged( this._chkClientInitiatedToolbarUpdateAllowed, EventArgs.Empty );
					this._chkClientSynchronizationTypeChangeAllowed.Enabled = this.AdministrationAllowed;
					this._chkClientSynchronizationTypeChangeAllowed_CheckedChanged( this._chkClientSynchronizationTypeChangeAllowed, EventArgs.Empty );
				}
				else
				{
					// The usergroup settings could not be fetched as
					// ToolbarServiceUsergroupSettings, so the defaults and the disabled buttons
					// remain.
					SetErrorMessage( CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.TechnicalProblemOccurred ) );
				}
			}
			else
			{
				// The global usergroup has no settings of its own to edit, so the form keeps its
				// defaults and shows this notice.
				SetErrorMessage( CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.ActionNotAllowedInThisContext ) );
			}

			// Show the correct tab.
			this.SetVisibleTab( TabID_Configuration );
		} // OnInitializePluginControl


		/// <summary>
		/// The dropdown is enabled only when administration is allowed and the checkbox is cleared.
		/// For example, with AdministrationAllowed true and Checked true it is disabled. The tab
		/// visibility is then applied again for the current selection.
		/// </summary>
		private void _chkClientInitiatedToolbarUpdateAllowed_CheckedChanged( object sender, EventArgs e )
		{
			this._ddlClientUpdateTypes.Enabled = this.AdministrationAllowed && !this._chkClientInitiatedToolbarUpdateAllowed.Checked;

			// Refresh display:
			this.SetVisibleTab( this._tabCtrl.SelectedIndex );
		} // _chkClientInitiatedToolbarUpdateAllowed_CheckedChanged


		/// <summary>
		/// Follows the same rule as the update-type handler, applied here to the synchronization
		/// dropdown.
		/// </summary>
		private void _chkClientSynchronizationTypeChangeAllowed_CheckedChanged( object sender, EventArgs e )
		{
			this._ddlClientSynchronizationTypes.Enabled = this.AdministrationAllowed && !this._chkClientSynchronizationTypeChangeAllowed.Checked;

			// Refresh display:
			this.SetVisibleTab( this._tabCtrl.SelectedIndex );
		} // _chkClientSynchronizationTypeChangeAllowed_CheckedChanged


		/// <summary>
		/// Picks the bytes to show: the default JPEG when there is no logo, otherwise the stored
		/// logo converted by FormatLogoAsJPEG. It then publishes them through the application
		/// cache, so the image handler can stream them in a separate request.
		/// </summary>
		private void SetLogoImage()
		{
			byte[] logoData = this.Logo;

			if( logoData == null )
			{
				logoData = ToolbarServiceUsergroupSettings.GetDefaultLogoJPEG();
			}
			else
			{
				logoData = ToolbarServiceUsergroupSettings.FormatLogoAsJPEG( logoData );
			}

			// A new GUID is used on each render, so each render creates its own cache entry, and
			// the key in the URL changes every time.
			string cacheGUID = Guid.NewGuid().ToString( "D" );

			HttpContext currentContext = System.Web.HttpContext.Current;

			// The entry uses a 30-second sliding expiration with no absolute expiration. The
			// browser's image request must therefore arrive within 30 seconds of the last access,
			// or the entry is gone.
			currentContext.Cache.Add( cacheGUID, logoData, null, Cache.NoAbsoluteExpiration, new TimeSpan( 0, 0, 30 ), CacheItemPriority.Normal, null );

			// The handler URL gets the cache key appended as the cid parameter, which is the name
			// under which the streamer reads the cached bytes back.
			this._imgLogo.ImageUrl = DynamicHttpHandlerFactory.BuildHandlerUrl( typeof( ToolbarServiceClientHandler ) ) + "&cid=" + cacheGUID;
		} // SetLogoImage


		/// <summary>
		/// Passes the context this page holds on to the dialog, then asks it to initialize itself
		/// and makes it visible.
		/// </summary>
		private void _btnUpload_Click( object sender, EventArgs e )
		{
			this._dlgUploadLogo.UsergroupID = this.UsergroupID;
			this._dlgUploadLogo.LanguageID = this.LanguageID;
			this._dlgUploadLogo.SecurityType = this.SecurityType;

			this._dlgUploadLogo.InitializeDialog = true;
			this._dlgUploadLogo.Visible = true;
		} // _btnUpload_Click


		/// <summary>
		/// Only a successful result changes the logo. The uploaded bytes pass through
		/// EnsureDimensionsAndFormat before they go into view state; any other result leaves the
		/// current logo as it is.
		/// </summary>
		private void _dlgUploadLogo_OnModalDialogClose( object sender, ModalDialogResultEventArgs e )
		{
			if( e.Result == ModalDialogUploadLogo.DIALOGRESULT_SUCCESS )
			{
				// Fetch the logo image that was uploaded.
				byte[] uploadedLogoData = this._dlgUploadLogo.FileContent;

				// Process the data as required.
				this.Logo = ToolbarServiceUsergroupSettings.EnsureDimensionsAndFormat( uploadedLogoData );
			}
		} // _dlgUploadLogo_OnModalDialogClose


		/// <summary>
		/// Rejects the global usergroup. For any other group it builds a complete settings object
		/// from the current control state, sends it, closes this control and adds a confirmation
		/// box.
		/// </summary>
		private void _btnSaveChanges_Click( object sender, EventArgs e )
		{
			// Check if we are in global mode
			if( this.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID )
			{
				SetErrorMessage( CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.ActionNotAllowedInThisContext ) );
			}
			else
			{
				// Validation of input has already taken place at this point, so simply process the data and close the dialog.
				ToolbarServiceUsergroupSettings teamsSettings = new ToolbarServiceUsergroupSettings( this.UsergroupID );
				// An empty box is stored as null rather than as an empty string; the two message
				// fields below follow the same rule.
				teamsSettings.LogoUrl = ( this._txtLogoUrl.IsEmpty ) ? null : this._txtLogoUrl.Text;
				teamsSettings.Message = ( this._txtMessage.IsEmpty ) ? null : this._txtMessage.Text;
				teamsSettings.MessageUrl = ( this._txtMessageUrl.IsEmpty ) ? null : this._txtMessageUrl.Text;
				// The logo comes from view state, so it is null after a revert or when no logo was
				// ever loaded.
				teamsSettings.LogoBitmap = this.Logo;
				teamsSettings.ClientInitiatedToolbarUpdateAllowed = this._chkClientInitiatedToolbarUpdateAllowed.Checked;
				// The cast relies on the same item-order rule as in CreateChildControls.
				teamsSettings.ClientUpdateType = ( ToolbarClientUpdateTypeEnum )this._ddlClientUpdateTypes.SelectedIndex;
				teamsSettings.ClientSynchronizeTypeChangeAllowed = this._chkClientSynchronizationTypeChangeAllowed.Checked;
				teamsSettings.ClientSynchronizationType = ( ToolbarClientSynchronizationTypeEnum )this._ddlClientSynchronizationTypes.SelectedIndex;

				// The return value of the call is not examined.
				this.PluginMethodInvocation( PluginServiceMethods.SetUsergroupSetting, false, teamsSettings );

				// The confirmation box is added below, after Close.
				this.Close();

				//Show confirmation dialog.
				ModalDialogMessageBox dlgResult = new ModalDialogMessageBox();
				// The title and the body use the same phrase.
				dlgResult.Title = CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.ModuleSettingsSaved );
				dlgResult.Message = CommonPhrases.GetText( this.LanguageID, CommonPhraseConstants.ModuleSettingsSaved );
				dlgResult.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OKOnly;

				this.Controls.Add( dlgResult );
			}
		} // _btnSaveChanges_Click


		/// <summary>
		/// Refreshes the placeholders to match the tab that is now selected.
		/// </summary>
		private void _tabCtrl_Click( object sender, TabCtrl.TabCtrlEventArgs e )
		{
			this.SetVisibleTab( this._tabCtrl.SelectedIndex );
		} // _tabCtrl_Click


		/// <summary>
		/// Only the placeholder that matches tabID is made visible; an index matching neither
		/// constant hides both.
		/// </summary>
		private void SetVisibleTab( int tabID )
		{
			this._plcConfiguration.Visible = ( tabID == TabID_Configuration );
			this._plcHelp.Visible = ( tabID == TabID_Help );
		} // SetVisibleTab


		/// <summary>
		/// Replaces any earlier message with a centered red table row, which renders in the slot
		/// reserved just after the outer table opens.
		/// </summary>
		private void SetErrorMessage( string message )
		{
			this._litErrorMessage.Text = "<tr><td style=\"color:red;text-align:center;\">" + message + "</td></tr>";
		} // SetErrorMessage


		/// <summary>
		/// This runs after the postback events, so the rendered logo already reflects any upload or
		/// revert made in this request.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			this.SetLogoImage();
		} // OnPreRender

		#endregion // Event Handlers
	} // ToolbarServiceAdministration
} // namespace PellaLor.Exchange
