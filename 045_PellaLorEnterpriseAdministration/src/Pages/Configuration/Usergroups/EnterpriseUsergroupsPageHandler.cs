/*
 * Serves the user-group configuration page, which requires authentication and the
 * ST_UsergroupConfiguration security type. It gathers datagrid and user-type texts, emits the
 * available user types as a script variable, and renders the default template with two filled
 * placeholders. It derives from the plugin-info emitter handler and tells it to use policy plugin
 * details.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.UserDirectory;

using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Plugins;
using PellaLor.Enterprise.Administration.Pages;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups
{
	public sealed class EnterpriseUsergroupsPageHandler : EnterprisePluginInfoEmitterPageHandler
	{
		public EnterpriseUsergroupsPageHandler()
			: base("usergroups")
		{
		}

		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}

		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				return SecurityTypeEnum.ST_UsergroupConfiguration;
			}
		}

		/// <summary>
		/// Both text managers write into one collection. If both add the same key, the
		/// NameValueCollection keeps both values under that key instead of replacing the first.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection pageI18 = new NameValueCollection();

			Datagrid.UsergroupsDatagridTextManager.AddCustomI18(pageI18, languageID);
			Mailboxes.Datagrid.UserTypeTextManager.AddCustomI18(pageI18, languageID);

			return pageI18;
		}



		/// <summary>
		/// Tells the base handler which kind of plugin details this page uses: policy plugins.
		/// </summary>
		protected override PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON.PluginDetailsData.PluginDetailsTypeEnum PluginDetailsTypes
		{
			get
			{
				return WebMethods.Plugins.JSON.PluginDetailsData.PluginDetailsTypeEnum.PolicyPlugins;
			}
		}

		/// <summary>
		/// The base variables are emitted first, then availableUserTypes, a list of ints made by
		/// casting each UserTypeEnum. Any exception, including one from the base call, is
		/// swallowed. The page then still renders, but without whatever variables had not yet been
		/// emitted.
		/// </summary>
		protected override void InitializeCustomJavaScriptVariables(int languageID, EnterprisePageHandler.CustomJavaScriptEmitter emitter)
		{
			try
			{
				base.InitializeCustomJavaScriptVariables(languageID, emitter);
				PellaLor.Common.UserDirectory.UserTypeEnum[] userTypes = Controls.EnterpriseTypeProvider.AvailableUserTypes;
				emitter.EmitJavaScriptVariable<List<int>>("availableUserTypes", PellaLor.Common.Conversion.ConvertToList<UserTypeEnum, int>(userTypes, delegate(UserTypeEnum userType) { return (int)userType; }));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Every request gets the default template and an OK status, and nothing in the request is
		/// inspected here.
		/// </summary>
		protected override PellaLor.Common.Net.Http.HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
		{
			EmitDefaultTemplate(handlerContext);
			return PellaLor.Common.Net.Http.HttpErrorCodeEnum.OK;
		}

		/// <summary>
		/// Fills the page template: {0} gets the mailbox entry description and {1} the heading
		/// shown for an empty list.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return string.Format(dialogTemplate,
				EnterpriseMailboxesTextResources.GetText(languageID, EnterpriseMailboxesTextResources.Resources.EMMEntryDescription),
				EnterpriseMailboxesTextResources.GetText(languageID, EnterpriseMailboxesTextResources.Resources.EMMEntryEmptyHead));
		}
	}
}
