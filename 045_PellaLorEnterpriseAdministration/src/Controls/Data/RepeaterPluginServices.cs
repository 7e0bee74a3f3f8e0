namespace PellaLor.Enterprise.Administration.Controls.Data
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common.Web.Controls;
	using PellaLor.Common.Plugin.v1;
	using PellaLor.Common.Plugin.v1.Client.Web.Controls;
	using PellaLor.Enterprise.Administration.Controls;
	using PellaLor.Enterprise.Administration.Controls.Data;
	using PellaLor.Enterprise.Data;
	using PluginServiceInformation = PellaLor.Enterprise.Data.InstallationDetails.PluginServiceInformation;

	/// <summary>Repeater listing the installed plugin services</summary>
	public sealed class RepeaterPluginServices : Repeater, PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
	{
		#region Declarations

		/// <summary>
		/// Section key passed to TextResource.GetText; the TEXT entries are the fallback texts for
		/// the same numeric ids within this section.
		/// </summary>
		private const string TEXT_SECTION = "EnterpriseRepeaterPluginServices";

		/// <summary>
		/// Index order matters: 0 is the configure label, 1 the state label, 2 start and 3 stop;
		/// the toggle button picks 2 or 3 directly from IsStarted.
		/// </summary>
		private static readonly string[] TEXT = {
													"Configure service", 
													"Service state",
													"Start service",
													"Stop service",
												};
		#endregion Declarations

		#region Events

		/// <summary>
		/// Event to notify parent control of a button press
		/// </summary>
		public event System.EventHandler PluginToggleServiceStateClick;

		/// <summary>
		/// Event to notify parent control of a button press
		/// </summary>
		public event System.EventHandler PluginConfigureClick;

		#endregion Events

		#region Properties

		/// <summary>
		/// Default language passed to TextResource, CommonPhrases and each loaded admin control
		/// unless a parent sets LanguageID.
		/// </summary>
		private int _languageID = 2057;

		/// <summary>Kind of obsolete implementation in view of the fact that the it is not always wanted to access this properties on the page level</summary>
		private bool _administrationState = true;

		#endregion Properties

		#region Constructors

		/// <summary>Default constructor</summary>
		public RepeaterPluginServices() : base()
		{
		}

		#endregion Constructors

		#region Control code

		#region Administration state

		/// <summary>Current administration state</summary>
		public bool AdministrationState
		{
			get
			{
				return _administrationState;
			}
			set
			{
				_administrationState = value;
			}
		}

		#endregion Administration state

		#region Language code

		/// <summary>Identification of the currently required language</summary>
		public int LanguageID
		{
			get
			{
				return _languageID;
			}
			set
			{
				_languageID = value;
			}
		}

		#endregion Language code
	
		#region Web Form Designer generated code

		/// <summary>Adds the component to the base container</summary>
		/// <param name="e">Context information specific for the event</param>
		override protected void OnInit(System.EventArgs e)
		{
			// The item template must be assigned before the base initialization runs so it is in
			// place whenever the repeater creates its items.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>Initialization of the component itself</summary>
		private void InitializeComponent()
		{    
			//
			// Deeper initialization
			//
			CreateTemplates();
		}

		#endregion Web Form Designer generated code

		#region Templates

		/// <summary>Creation of the item template</summary>
		private void CreateTemplates()
		{
			// A single template instance serves every item; it keeps this repeater to read
			// LanguageID and the two forwarding handlers to attach to each item's buttons.
			ItemTemplate = new CTemplateChoosePluginService(this, new System.EventHandler(OnToggleServiceStateClick), new System.EventHandler(OnPluginConfigureClick));
		}

		/// <summary>Forward the toggle service state click to the parent control</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnToggleServiceStateClick(object sender, System.EventArgs e)
		{
			// With no subscriber the click is ignored instead of invoking a null delegate.
			if (null != PluginToggleServiceStateClick)
			{
				// The sender is the clicked ExImageButton, so a subscriber can read its
				// CommandArgument to find the plugin and action.
				PluginToggleServiceStateClick(sender, e);
			}
		}

		/// <summary>Forward the configure click to the parent control</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPluginConfigureClick(object sender, System.EventArgs e)
		{
			if (null != PluginConfigureClick)
			{
				PluginConfigureClick(sender, e);
			}
		}

		/// <summary>Definition of complete template</summary>
		private class CTemplateChoosePluginService : ITemplate
		{
			/// <summary>
			/// Used only to read LanguageID at binding time, so a language change made after
			/// construction still applies.
			/// </summary>
			private readonly RepeaterPluginServices _parent = null;

			private readonly System.EventHandler _evtToggleServiceStateHandler = null;

			private readonly System.EventHandler _evtConfigureHandler = null;

			/// <summary>
			/// Admin control for the item currently being built, shared by its data-binding
			/// handlers; cleared in InstantiateIn because the template instance is reused for every
			/// item.
			/// </summary>
			private CustomPluginAdministration _adminCtrl = null;

			/// <summary>Initializing constructor</summary>
			/// <param name="parent"></param>
			/// <param name="evtToggleServiceStateHandler"></param>
			public CTemplateChoosePluginService(RepeaterPluginServices parent, System.EventHandler evtToggleServiceStateHandler, System.EventHandler evtConfigureHandler) : base()
			{
				// Remember for long time usage
				_parent = parent;
				_evtToggleServiceStateHandler = evtToggleServiceStateHandler;
				_evtConfigureHandler = evtConfigureHandler;
			}

			/// <summary>Called by .NET runtime</summary>
			/// <param name="container"></param>
			public void InstantiateIn(System.Web.UI.Control container)
			{			
				// Initialize dynamic created data
				_adminCtrl = null;

				// Create all required specific controls
				ExImageButton btnConfigurePluginService = new ExImageButton();
				// DataBinding fills each control from the item's data later, while Click is wired
				// now so postbacks reach the forwarding handlers.
				btnConfigurePluginService.DataBinding += new System.EventHandler(this.btnConfigurePluginService_DataBinding);
				btnConfigurePluginService.Click += _evtConfigureHandler;

				ExImageButton btnToggleServiceState = new ExImageButton();
				btnToggleServiceState.DataBinding += new System.EventHandler(this.btnToggleServiceState_DataBinding);
				btnToggleServiceState.Click += _evtToggleServiceStateHandler;

				Literal lblPluginServiceName = new Literal();
				lblPluginServiceName.DataBinding += new System.EventHandler(this.lblPluginServiceName_DataBinding);

				Literal lblPluginServiceDescription = new Literal();
				lblPluginServiceDescription.DataBinding += new System.EventHandler(this.lblPluginServiceDescription_DataBinding);

				Literal lblPluginServiceVersion = new Literal();
				lblPluginServiceVersion.DataBinding += new System.EventHandler(this.lblPluginServiceVersion_DataBinding);

				Literal lblPluginServiceState = new Literal();
				lblPluginServiceState.DataBinding += new System.EventHandler(this.lblPluginServiceState_DataBinding);

				Literal lblPluginServiceCopyright = new Literal();
				lblPluginServiceCopyright.DataBinding += new System.EventHandler(this.lblPluginServiceCopyright_DataBinding);
				
				// Write all literal information
				container.Controls.Add(new LiteralControl(
					"<table cellpadding=\"0\" cellspacing=\"4\" style=\"border:thin dotted;width:100%;margin-bottom:5px;\">" +
					"<tr><td colspan=\"2\">"));
 
				// Controls are interleaved with raw HTML fragments to form the table; the same
				// order fixes the order of the DataBinding handlers, so the name handler triggers
				// the admin load first.
				container.Controls.Add(lblPluginServiceName);
				container.Controls.Add(new LiteralControl(
					"</td></tr>" + 

					"<tr><td colspan=\"2\">"));

				container.Controls.Add(lblPluginServiceDescription);
				container.Controls.Add(new LiteralControl(
					"</td></tr>"));

				container.Controls.Add(new LiteralControl(
					"<tr><td colspan=\"2\">"));

				container.Controls.Add(lblPluginServiceVersion);
				container.Controls.Add(new LiteralControl(
					"</td></tr>"));
 
				container.Controls.Add(lblPluginServiceCopyright);
				container.Controls.Add(new LiteralControl(
					"<tr><td colspan=\"2\"><br/></td></tr>" +

					"<tr><td style=\"vertical-align:top;white-space:nowrap;\">"));

				// State text goes in the narrow left cell and the toggle button in the wide right
				// cell of the same row.
				container.Controls.Add(lblPluginServiceState);
				container.Controls.Add(new LiteralControl(
					"</td><td style=\"width:90%;\">"));

				container.Controls.Add(btnToggleServiceState);
				container.Controls.Add(new LiteralControl(
					"</td></tr>" +

					"<tr><td>&nbsp;</td><td><br/>"));

				container.Controls.Add(btnConfigurePluginService);
				container.Controls.Add(new LiteralControl(
					"<br/><br/></td></tr>" +

					"</table>"));
			}


			#region Repeater events

			/// <summary>Initialize copyright information</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void lblPluginServiceCopyright_DataBinding(object sender, System.EventArgs e)
			{
				// The NamingContainer of a template control is its RepeaterItem, whose DataItem is
				// the bound PluginServiceInformation while data binding is in progress.
				Literal target = sender as Literal;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;

				// Obtain administration information via remoting
				EnsurePluginAdministrationControl(servInfo.PluginGuid);

				target.Text = string.Empty;
				if (null != _adminCtrl)
				{
					if (null != _adminCtrl.Copyright)
					{
						target.Text = "<tr><td colspan=\"2\">" + _adminCtrl.Copyright + "</td></tr>";
					}
				}
			}
			

			/// <summary>Initialize service state information</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void lblPluginServiceState_DataBinding(object sender, System.EventArgs e)
			{
				Literal target = sender as Literal;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;
				// Phrase 18 is used for a started service and 19 otherwise.
				int statePhraseID = (servInfo.IsStarted ? 18 : 19);

				// Produces for example "Service state: <i>…</i>", with the label falling back to
				// TEXT[1] and the state phrase in italics.
				target.Text = string.Format("{0}: <i>{1}</i>", 
					TextResource.GetText(_parent.LanguageID, RepeaterPluginServices.TEXT_SECTION, 1, RepeaterPluginServices.TEXT[1]),
					CommonPhrases.GetText(_parent.LanguageID, statePhraseID));
			}

			/// <summary>Initialize button according to the current state</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void btnToggleServiceState_DataBinding(object sender, System.EventArgs e)
			{
				ExImageButton target = sender as ExImageButton;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;
				// Example: a started service gives clickType 3, so the button shows the stop text
				// (fallback "Stop service") and gets CommandArgument "<guid>:STOP"; the button is
				// enabled only for Operator users and only for non-system plugins.
				int clickType = (servInfo.IsStarted ? 3 : 2);

				target.Text = TextResource.GetText(_parent.LanguageID, RepeaterPluginServices.TEXT_SECTION, clickType, RepeaterPluginServices.TEXT[clickType]);
				// A subscriber of PluginToggleServiceStateClick can split this value at the colon
				// to get the plugin Guid and the requested action.
				target.CommandArgument = servInfo.PluginGuid.ToString() + ":" + (servInfo.IsStarted ? "STOP" : "START");

				// Check whether allowed for user
				target.Enabled = ((EnterpriseSecurityManager.GetUserSecurityType() == PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum.Operator) && !servInfo.IsSystemPlugin);
			}

			/// <summary>Initialize service version</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void lblPluginServiceVersion_DataBinding(object sender, System.EventArgs e)
			{
				Literal target = sender as Literal;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;

				// Common phrase 22 serves as the label, followed by the stored version value.
				target.Text = string.Format("{0}: {1}", 
					CommonPhrases.GetText(_parent.LanguageID, 22),
					servInfo.Version);
			}

			/// <summary>Initialize service name</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void lblPluginServiceName_DataBinding(object sender, System.EventArgs e)
			{
				Literal target = sender as Literal;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;

				// Obtain administration information via remoting
				EnsurePluginAdministrationControl(servInfo.PluginGuid);

				// Falls back to the stored service name when no admin control was obtained for
				// this plugin.
				target.Text = "<b>" + ((null != _adminCtrl) ? _adminCtrl.ModuleFullName : servInfo.Name) + "</b>";
				// Certified plugins get an extra icon after the bold name.
				if (servInfo.IsCertified)
				{
					target.Text += "<img src=\"img/pluginCertified.png\" style=\"border-width:0px;\" hspace=\"10\" align=\"absmiddle\"/>";
				}
			}
		
			/// <summary>Initialize configure button</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void btnConfigurePluginService_DataBinding(object sender, System.EventArgs e)
			{
				ExImageButton target = sender as ExImageButton;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;

				target.Text = TextResource.GetText(_parent.LanguageID, RepeaterPluginServices.TEXT_SECTION, 0, RepeaterPluginServices.TEXT[0]);
				// Unlike the toggle button, only the plugin Guid is passed, since this button has
				// a single action.
				target.CommandArgument = servInfo.PluginGuid.ToString();
			}

			/// <summary>Initialize service description</summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void lblPluginServiceDescription_DataBinding(object sender, System.EventArgs e)
			{
				Literal target = sender as Literal;
				RepeaterItem container = target.NamingContainer as RepeaterItem;

				PluginServiceInformation servInfo = container.DataItem as PluginServiceInformation;

				// Obtain administration information via remoting
				EnsurePluginAdministrationControl(servInfo.PluginGuid);

				// Same fallback as the name: stored description when no admin control is
				// available.
				target.Text = (null != _adminCtrl ? _adminCtrl.ModuleDescription : servInfo.Description);
			}

			#endregion Repeater events

			#region Local helper methods

			/// <summary>Check that plugin administration has been initialized</summary>
			private void EnsurePluginAdministrationControl(Guid moduleGUID)
			{
				// Loads at most once per item while successful; after a failed load the field
				// stays null, so each later handler tries again.
				if (null == _adminCtrl)
				{
					// No settings are supplied, so the admin object is created only for display
					// data.
					GetPluginServiceAdministration(moduleGUID, null, out _adminCtrl);
				}
			}

			/// <summary>Determine locally stored details about the plugin information</summary>
			/// <param name="pluginServiceModuleGUID"></param>
			/// <returns></returns>
			private static PluginServiceInformation GetPluginServiceDetails(Guid pluginServiceModuleGUID)
			{
				// Looks up the plugin in the cached installation details; the result is null when
				// no details are returned.
				InstallationDetails servInfoList = EnterpriseCacheManager.GetInstallationDetails(true);
				return ((null != servInfoList) ? servInfoList.GetPluginService(pluginServiceModuleGUID): null);
			}

			/// <summary>Determine locally</summary>
			/// <param name="pluginServiceModuleGUID"></param>
			/// <param name="adminCtrl"></param>
			/// <returns></returns>
			private bool GetPluginServiceAdministration(Guid pluginServiceModuleGUID, ISettings pluginServiceSettings, out CustomPluginAdministration adminCtrl)
			{
				// The success flag only tracks creation; the returned value is based on adminCtrl
				// instead.
				bool success = false;
				// The out parameter is set before any work so every exit path leaves it assigned.
				adminCtrl = null;

				// Obtain the name of the DLL containing the administration
				PluginServiceInformation servInfo = GetPluginServiceDetails(pluginServiceModuleGUID);
				if (null != servInfo)
				{
					// Exceptions are caught and dropped; if one occurs before adminCtrl is
					// assigned, the method returns false and the display uses stored details.
					try
					{
						string pluginFilename = servInfo.Filename;
						// Only the full name of this type is passed on; creation loads it from the
						// plugin's file.
						Type pluginAdminType = servInfo.AdminTypeName;
					
						BasePluginAdministration baseAdmin = null;
						// Creates the admin object from the plugin's file and its admin type name;
						// on failure baseAdmin is not used.
						success = BasePluginAdministration.CreatePluginAdmin(pluginFilename, pluginAdminType.FullName, pluginServiceSettings, out baseAdmin);
						if (success)
						{
							// Admin objects of any other BasePluginAdministration type are
							// discarded, leaving the result false even though creation succeeded.
							if (baseAdmin is CustomPluginAdministration)
							{
								// Store reference to object and initialize specific information
								adminCtrl = baseAdmin as CustomPluginAdministration;
								adminCtrl.ModuleGUID = pluginServiceModuleGUID;

								// Prepare support for server interaction
								IEnterpriseAdminInteraction adminInteractionHandler = PellaLor.Common.Web.Administration.Client.ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
								// Gives the admin object the current client interaction handler so
								// it can talk to the server.
								adminCtrl.ServerInteraction.RemotingHandle = adminInteractionHandler;

								adminCtrl.LanguageID = _parent.LanguageID;
								// Using the Guid string as ID keeps each plugin's admin control
								// uniquely identified.
								adminCtrl.ID = pluginServiceModuleGUID.ToString();
							}
						}
					}
					catch
					{
					}
				}
				// True only when a usable CustomPluginAdministration was produced.
				return  (null != adminCtrl);
			}

			#endregion Local helper methods
		}

		#endregion Templates

		#region Overridden methods
		/// <summary>Override collection class</summary>
		/// <param name="writer">Used for rendering</param>
		override protected void Render(HtmlTextWriter writer)
		{
			// Wraps the repeater's items in a borderless table limited to half the available
			// width.
			writer.Write(
				"<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:50%;border-width:0px;\">" +
				"<tr><td>");

			base.Render(writer);

			writer.Write(
				"</td></tr>" +
				"</table>");
		}

		#endregion Overridden methods

		#endregion Control code
	}
}
