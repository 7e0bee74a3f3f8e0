/*
 * Hosts a plugin page control inside the enterprise administration page. CreateChildControls gets
 * the control from PluginPageControlHttpHandler and hands it the language, usergroup, security
 * type and the administration remoting handle. On a first request, the load handler redirects to
 * the site root when no control was created; otherwise it flags the control for initialization and
 * passes the user ID to it. Before rendering, the page redirects to SecureLogin.aspx with a return
 * URL when there is no control or it requires authentication.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// Generic page container to display PluginPageControl plugins.
	/// </summary>
	public class PluginPageContainer : EnterpriseBasePage, IEnterpriseTextSection
	{
		#region Private Member
		/// <summary>
		/// Stays null when the handler yields no plugin control; the later steps check this.
		/// </summary>
		private PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginPageControl _pluginPageCtrl = null;
		#endregion

		#region Page Controls
		protected ContentContainer SFContainer;
		protected Content MasterContent;
		/// <summary>
		/// Placeholder that receives the plugin control.
		/// </summary>
		protected System.Web.UI.Control _plcPluginPageControl;
		#endregion

		#region Private Constants
		private const int HELPID = 0;
		#endregion

		#region Public Properties
		public override Guid PageGUID
		{
			get { return _pageGUID; }
		}
		#endregion

		#region Public Methods
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			 // The TEXT entries serve as fallback texts for the two IDs in TEXT_SECTION.
			 pageTitle = TextResource.GetText(languageID, TEXT_SECTION, (int)TextIDPageTitle, TEXT[(int)TextIDPageTitle]);
			 pageDescription = TextResource.GetText(languageID, TEXT_SECTION, (int)TextIDPageDescription, TEXT[(int)TextIDPageDescription]);
		}
		#endregion

		#region Protected Methods
		protected override PellaLor.Common.Web.PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.SystemAdministratorGroupMemberOrSolutionAdministrator;
			}
		}


		protected override int HelpID
		{
			get { return HELPID; }
		}

		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// This page skips the base page's blocked-installation check.
			this.CheckForBlockedInstallation = false;

			// Makes sure CreateChildControls has run, so _pluginPageCtrl is set before it is
			// tested.
			EnsureChildControls();
			if (!this.Page.IsPostBack)
			{
				if (null == _pluginPageCtrl)
				{
					this.Page.Response.Buffer = true;
					this.Page.Response.Redirect("/", true);
					return;
				}

				// The ID is passed on only when the current user is not the solution
				// administrator; for that account CurrentUserID is not set here.
				_pluginPageCtrl.InitializePluginControl = true;
				Guid currentUserID = EnterpriseSecurityManager.GetUserUniqueID();
				if (currentUserID != EnterpriseSecurityManager.SOLUTION_ADMINISTRATOR_GUID)
				{
					_pluginPageCtrl.CurrentUserID = currentUserID;
				}
			}
		}

		protected override void CreateChildControls()
		{
			// Fire parent event to update texts and other stuff
			base.CreateChildControls();

			_pluginPageCtrl = PluginPageControlHttpHandler.CreatePluginPageControl();
			if (null != _pluginPageCtrl)
			{
				// Set basically required variables
				_pluginPageCtrl.LanguageID = LanguageID;
				_pluginPageCtrl.UsergroupID = UsergroupID;
				// Kept in sync later by SetPageAdministrationState.
				_pluginPageCtrl.SecurityType = SecurityType;

				// Marry remoting implementation with plugin interface
				_pluginPageCtrl.ServerInteraction.RemotingHandle = (IPluginRemoting)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
				
				// Add control to placeholder
				_plcPluginPageControl.Controls.Add(_pluginPageCtrl);
			}
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			// Fire parent event to adjust other stuff
			base.SetPageAdministrationState(adminAllowed);

			if (null != _pluginPageCtrl)
			{
				// Copies the security type, which the base call may have adjusted, to the plugin.
				_pluginPageCtrl.SecurityType = SecurityType;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Invalid plugin page control; logout user
			if ((null == _pluginPageCtrl) || (_pluginPageCtrl.RequiresAuthentication))
			{
				// The current URL is URL-encoded into ReturnUrl so that login can return here.
				this.Page.Response.Buffer = true;
				this.Page.Response.Redirect("SecureLogin.aspx?ReturnUrl=" +
					Functions.UrlEncode(this.Page.Request.Url.ToString()), true);	
			}

			 base.OnPreRender(e);
		}
		#endregion

		#region Private Static Members
		/// <summary>
		/// Fixed GUID returned by PageGUID.
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{E97161D7-C9A1-43bd-9D0A-C33E729C24B6}");
		private static readonly string[] TEXT = { "Plugin", "Generic page which serves as a container for arbitrary plugins" };
		#endregion

		#region Private Member
		private const string TEXT_SECTION = "EnterprisePluginPageContainer";
		private const int TextIDPageTitle = 0;
		private const int TextIDPageDescription = 1;
		#endregion
	}
}
