using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Reflection;
using System.ServiceProcess;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using static PellaLor.SMTP.Data.Schemas.InstallationDetails;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Custom repeater class to display the SMTP server plugin details and 
	/// allow toggling control of plugin services and configuration of plugins.
	/// </summary>
	public sealed class RepeaterPluginServices: Repeater, ISMTPTextSection
	{
		/// <summary>XML text section in which to obtain string resources.</summary>
		private const string TEXT_SECTION = "SMTPRepeaterPluginServices";

		/// <summary><see cref="TextResource.GetText(int,string,int,string)"/></summary>
		private static readonly string[] TEXT = {"Configure service", "Service state", "Start service", "Stop service"
		};

		#region Public Events
		/// <summary>
		/// On start/stop service button click.
		/// </summary>
		public event EventHandler PluginToggleServiceStateClick;
		/// <summary>
		/// On plugin configure button click.
		/// </summary>
		public event EventHandler PluginConfigureClick;
		#endregion Public Events

		#region Private Members
		/// <summary>Private member to store the 4 digit locale ID of the language to display in.</summary>
		private int _languageID;
		/// <summary>Private member to store whether we're in administrative mode or information mode.</summary>
		private bool _administrationState;
		#endregion Private Members

		#region Constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public RepeaterPluginServices()
		{
			// If no LanguageID was passed then default to English (United Kingdom).
			_languageID = 0x809;
			// Verify whether to show the administration details or information.
			_administrationState = true;
		}
		#endregion Constructor

		#region Public Properties
		/// <summary>
		/// Property to get or set the view architecture administrative 
		/// mode status.
		/// </summary>
		public bool AdministrationState
		{
			set{_administrationState = value;}
			get{return _administrationState;}
		}

		/// <summary>
		/// Property to get or set the LanguageID to display in.
		/// </summary>
		public int LanguageID
		{
			get{return _languageID;}
			set{_languageID = value;}
		}
		#endregion Public Properties

		#region Controls Handling

		/// <summary>
		/// Creates the templates before initialising the control.
		/// This method overrides the OnInit method.
		/// </summary>
		/// <param name="e">Event Arguments</param>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent(); 
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			CreateTemplates();
		}

		/// <summary>
		/// Create the templates required to display the 
		/// service plugins.
		/// </summary>
		private void CreateTemplates()
		{
			// The template is assigned in OnInit, before the base initialisation, so that it
			// exists whenever items are created. This includes items rebuilt on postback. If the
			// buttons are not recreated, their Click events are never raised.
			ItemTemplate = new CTemplateChoosePluginService(this, new EventHandler(OnToggleServiceStateClick), new EventHandler(OnPluginConfigureClick));
		}

		/// <summary>
		/// Event handler for toggle clicks.
		/// </summary>
		/// <param name="sender">ExImageButton</param>
		/// <param name="e">Ignored</param>
		private void OnToggleServiceStateClick(object sender, EventArgs e)
		{
			// With no subscribers the event field is null, so the click is dropped instead of
			// being raised.
			if (PluginToggleServiceStateClick != null)
			{
				PluginToggleServiceStateClick(sender, e);
			}
		}

		/// <summary>
		/// Event handler for configure clicks.
		/// </summary>
		/// <param name="sender">ExImageButton</param>
		/// <param name="e">Ignored</param>
		private void OnPluginConfigureClick(object sender, EventArgs e)
		{
			// With no subscribers the configure click is dropped in the same way.
			if (PluginConfigureClick != null)
			{
				PluginConfigureClick(sender, e);
			}
		}

		/// <summary>
		/// overridden render to wrap the output in a half-width table
		/// </summary>
		/// <param name="writer">HtmlTextWriter</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// The repeater output is wrapped in a single-cell table so that all plugin entries
			// share one column that is half the page wide.
			writer.Write("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:50%;border-width:0px;\"><tr><td>");
			base.Render(writer);
			writer.Write("</td></tr></table>");
		}
		#endregion Controls Handling

		#region Interactive Template
		/// <summary>
		/// This template displays a toggle button for toggling of the 
		/// plugin service and a configure button.
		/// </summary>
		private class CTemplateChoosePluginService: ITemplate
		{
			/// <summary>
			/// Private member to store a handle to the container this template
			/// CTemplateChoosePluginService will be instantiated in.
			/// </summary>
			private RepeaterPluginServices _parent;

			/// <summary>
			/// Event handler to handle start status etc.
			/// </summary>
			private EventHandler _evtToggleServiceStateHandler;
			/// <summary>
			/// Event handler to handle configure plugin.
			/// </summary>
			private EventHandler _evtConfigureHandler;

			/// <summary>
			/// This holds the admin control for the item currently being bound. It is null when
			/// none could be loaded.
			/// </summary>
			private CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> _adminCtrl;

			#region Constructor
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="parent">Repeater</param>
			/// <param name="evtToggleServiceStateHandler">On service toggle</param>
			/// <param name="evtConfigureHandler">On plugin configure</param>
			public CTemplateChoosePluginService(RepeaterPluginServices parent,
				EventHandler evtToggleServiceStateHandler,
				EventHandler evtConfigureHandler)
			{
				_parent = parent;
				_evtToggleServiceStateHandler = evtToggleServiceStateHandler;
				_evtConfigureHandler = evtConfigureHandler;
			}
			#endregion Constructor

			#region Control Creation
			/// <summary>
			/// Creates the plugin service item controls in the container.
			/// </summary>
			/// <param name="container">Repeater item</param>
			public void InstantiateIn(Control container)
			{
				_adminCtrl = null;
				ExImageButton btnConfigurePluginService = new ExImageButton();
				btnConfigurePluginService.DataBinding += new EventHandler(btnConfigurePluginService_DataBinding);
				btnConfigurePluginService.Click += _evtConfigureHandler;

				ExImageButton btnToggleServiceState = new ExImageButton();
				btnToggleServiceState.DataBinding += new EventHandler(btnToggleServiceState_DataBinding);
				btnToggleServiceState.Click += _evtToggleServiceStateHandler;

				Literal lblPluginServiceName = new Literal();
				lblPluginServiceName.DataBinding += new EventHandler(lblPluginServiceName_DataBinding);

				Literal lblPluginServiceDescription = new Literal();
				lblPluginServiceDescription.DataBinding += new EventHandler(lblPluginServiceDescription_DataBinding);

				Literal lblPluginServiceVersion = new Literal();
				lblPluginServiceVersion.DataBinding += new EventHandler(lblPluginServiceVersion_DataBinding);

				Literal lblPluginServiceState = new Literal();
				lblPluginServiceState.DataBinding += new EventHandler(lblPluginServiceState_DataBinding);

				Literal lblPluginServiceCopyright = new Literal();
				lblPluginServiceCopyright.DataBinding += new EventHandler(lblPluginServiceCopyright_DataBinding);
				
				container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border:thin dotted;width:100%;margin-bottom:5px;\"><tr><td colspan=\"2\">"));
				container.Controls.Add(lblPluginServiceName);
				container.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
				container.Controls.Add(lblPluginServiceDescription);
				container.Controls.Add(new LiteralControl("</td></tr>"));
				container.Controls.Add(new LiteralControl("<tr><td colspan=\"2\">"));
				container.Controls.Add(lblPluginServiceVersion);
				container.Controls.Add(new LiteralControl("</td></tr>"));
				container.Controls.Add(lblPluginServiceCopyright);
				container.Controls.Add(new LiteralControl("<tr><td colspan=\"2\"><br/></td></tr><tr><td style=\"vertical-align:top;white-space:nowrap;\">"));
				container.Controls.Add(lblPluginServiceState);
				container.Controls.Add(new LiteralControl("</td><td style=\"width:90%;\">"));
				container.Controls.Add(btnToggleServiceState);
				container.Controls.Add(new LiteralControl("</td></tr><tr><td>&nbsp;</td><td><br/>"));
				container.Controls.Add(btnConfigurePluginService);
				container.Controls.Add(new LiteralControl("<br/><br/></td></tr></table>"));
			}
			#endregion Control Creation

			/// <summary>
			/// This lazily creates the admin control for the current item. If loading fails the
			/// field stays null, and each later call for the same item tries again.
			/// </summary>
			private void EnsurePluginAdministrationControl(Guid moduleGUID)
			{
				if (_adminCtrl == null)
				{
					// The first data-binding handler of an item that needs plugin details creates
					// the admin control, and the others reuse it. No settings are passed because
					// only descriptive properties are read.
					GetPluginServiceAdministration(moduleGUID, null, out _adminCtrl);
				}
			}

			#region Data binding
			private void lblPluginServiceCopyright_DataBinding(object sender, EventArgs e)
			{
				Literal lblPluginServiceCopyright=sender as Literal;
				RepeaterItem riContainer=lblPluginServiceCopyright.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;

				EnsurePluginAdministrationControl(row.PluginModuleGUID);

				lblPluginServiceCopyright.Text=string.Empty;
				if(_adminCtrl != null 
					&& _adminCtrl.Copyright != null)
				{
					lblPluginServiceCopyright.Text = "<tr><td colspan=\"2\">" + _adminCtrl.Copyright + "</td></tr>";
				}
			}

			private void lblPluginServiceState_DataBinding(object sender, EventArgs e)
			{
				Literal lblPluginServiceState=sender as Literal;
				RepeaterItem riContainer=lblPluginServiceState.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;
				// This chooses the common phrase that matches the running state shown after the
				// "Service state" label.
				int commonPhrase=(row.IsStarted)? 18:19;

				lblPluginServiceState.Text=string.Format(
					"{0}: <i>{1}</i>",
					TextResource.GetText(_parent.LanguageID, TEXT_SECTION, 1, TEXT[1]),
					CommonPhrases.GetText(_parent.LanguageID, commonPhrase));
			}

			private void btnToggleServiceState_DataBinding(object sender, EventArgs e)
			{
				ExImageButton btnToggleServiceState=sender as ExImageButton;
				RepeaterItem riContainer=btnToggleServiceState.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;
				// This is an index into TEXT. A started service offers "Stop service" (3), and a
				// stopped one offers "Start service" (2).
				int textIndex=(row.IsStarted)? 3:2;

				btnToggleServiceState.Text=TextResource.GetText(_parent.LanguageID, TEXT_SECTION, textIndex, TEXT[textIndex]);
				// The argument has the form "<guid>:START" or "<guid>:STOP", naming the action the
				// click should perform. For example, a started plugin gives "…-…:STOP". The colon
				// can be used as a separator because a GUID string contains none.
				btnToggleServiceState.CommandArgument=row.PluginModuleGUID + ":" + ((row.IsStarted)? "STOP":"START");
				// user must be an administrator to start or stop a plugin service, the same
				// goes if the plugin service is a sysem plugin service
				btnToggleServiceState.Enabled=
					SMTPSecurityManager.GetUserSecurityType() == SecurityTypeEnum.Administrator
					&& !row.IsSystemPlugin;
			}

			private void lblPluginServiceVersion_DataBinding(object sender, EventArgs e)
			{
				Literal lblPluginServiceVersion=sender as Literal;
				RepeaterItem riContainer=lblPluginServiceVersion.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;

				lblPluginServiceVersion.Text=
					string.Format(
						"{0}: {1}",
						CommonPhrases.GetText(_parent.LanguageID, 22),
						row.PluginVersion);
			}

			private void lblPluginServiceName_DataBinding(object sender, EventArgs e)
			{
				Literal lblPluginServiceName=sender as Literal;
				RepeaterItem riContainer=lblPluginServiceName.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;

				EnsurePluginAdministrationControl(row.PluginModuleGUID);

				lblPluginServiceName.Text=
					"<b>" 
					+ ((_adminCtrl != null)? _adminCtrl.ModuleFullName : row.PluginName) 
					+ "</b>";

				// Certification is read by column name, so the data source must provide an
				// isCertified column.
				if (Convert.ToBoolean(row["isCertified"]))
				{
					lblPluginServiceName.Text+="<img src=\"images/pluginCertified.png\" style=\"border-width:0px;\" hspace=\"10\" align=\"absmiddle\"/>";
				}
			}

			private void btnConfigurePluginService_DataBinding(object sender, EventArgs e)
			{
				ExImageButton btnConfigurePluginService=sender as ExImageButton;
				RepeaterItem riContainer=btnConfigurePluginService.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;

				btnConfigurePluginService.Text=TextResource.GetText(_parent.LanguageID, TEXT_SECTION, 0, TEXT[0]);
				// The configure argument is the plain GUID, with no action suffix.
				btnConfigurePluginService.CommandArgument=row.PluginModuleGUID.ToString();
			}

			private void lblPluginServiceDescription_DataBinding(object sender, EventArgs e)
			{
				Literal lblPluginServiceDescription=sender as Literal;
				RepeaterItem riContainer=lblPluginServiceDescription.NamingContainer as RepeaterItem;
				PluginServiceRow row=riContainer.DataItem as PluginServiceRow;

				EnsurePluginAdministrationControl(row.PluginModuleGUID);

				// This uses the same fallback to the row value as the name.
				lblPluginServiceDescription.Text=(_adminCtrl != null)? _adminCtrl.ModuleDescription : row.PluginDescription;

			}
			#endregion Data binding

			/// <summary>
			/// Retrieves the plugin details from the cached installation details.
			/// </summary>
			/// <param name="pluginServiceModuleGUID">Plugin</param>
			/// <returns>Plugins with the matching GUID or <c>null</c>.</returns>
			private DataRow GetPluginServiceDetails(Guid pluginServiceModuleGUID)
			{
				// The installation details come from the cache manager. When it returns null, no
				// plugin is found.
				InstallationDetailsEx instDetails=CacheManager.GetInstallationDetails(true);
				if (instDetails != null)
				{
					DataRow[] plugins=instDetails.PluginService
						.Select("Convert(PluginModuleGUID,'System.String')='" + pluginServiceModuleGUID.ToString() + "'");
					if (plugins.Length > 0)
					{
						return plugins[0];
					}
				}
				return null;
			}

			/// <summary>
			/// Creates the plugin administration control.
			/// </summary>
			/// <param name="pluginServiceModuleGUID">Plugin</param>
			/// <param name="pluginServiceSettings">Plugin settings</param>
			/// <param name="adminCtrl">Plugin administration</param>
			/// <returns>
			/// <c>true</c> if a plugin was found and loaded, otherwise <c>false</c>.
			/// </returns>
			private bool GetPluginServiceAdministration(Guid pluginServiceModuleGUID, ISettings pluginServiceSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
			{
				bool success=false;
				adminCtrl=null;

				DataRow plugin=GetPluginServiceDetails(pluginServiceModuleGUID);
				
				if (plugin != null)
				{
					try
					{
						// get the installation path of the plugin assembly
						string assemblyFilename=Convert.ToString(plugin["PluginFilename"]);

						// Retrieve the administration type name as it was registered.
						// NOTE: The full name consists of <TypeName>, <AssemblyName>, Version=<Version>, Culture=<Culture>, PublicKeyToken=null
						string adminTypeName=plugin["PluginAdminTypeName"].ToString().Split(',')[0];
						BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> tempAdminCtrl;
						success=BasePluginAdministrationHelper.CreatePluginAdmin(assemblyFilename, adminTypeName, pluginServiceSettings, out tempAdminCtrl);
						// A loaded admin control that is not a CustomPluginAdministration is not
						// used, so the caller falls back to the row values.
						if (success && tempAdminCtrl is CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>)
						{
							adminCtrl=tempAdminCtrl as CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings>;
							adminCtrl.ModuleGUID=pluginServiceModuleGUID;
							// The control is linked to the current administration factory so that
							// it can talk to the server.
							adminCtrl.ServerInteraction.RemotingHandle=SMTPAdministrationFactory.Current;
							adminCtrl.LanguageID=_parent.LanguageID;
							
							// It's critical that a unique ID 
							// is set for each plugin admin control 
							adminCtrl.ID=pluginServiceModuleGUID.ToString();
						}
					}
					catch { }
				}
				// The result is true whenever an admin control was assigned, independent of the
				// success flag.
				return (adminCtrl != null);
			}
		}
		#endregion Interactive Template
	}
}
