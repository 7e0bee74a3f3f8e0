/*
 * Serves the policies configuration page. The request callback renders the inherited default
 * template, and the overrides supply what that template needs. InitializeI18 builds the
 * key-to-text table of localized strings for the page's client code. PostProcessContentTemplate
 * fills the dialog template's positional placeholders before the base class's own processing.
 * Every string is looked up per call from the language ID passed in.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Pages.Configuration.Plugins;
using PellaLor.Enterprise.Administration.WebMethods.Plugins;
using PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies
{
	/// <summary>
	/// Handles all PellaLor Administration Policies admin config page.
	/// </summary>
	internal sealed class EnterprisePoliciesPageHandler : EnterprisePluginInfoEmitterPageHandler
	{
		internal EnterprisePoliciesPageHandler() : base("policies")
		{
		}

		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// There is no branching here: every request that reaches this callback renders the default
		/// template and reports OK.
		/// </summary>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
		{
			EmitDefaultTemplate(handlerContext);
			return HttpErrorCodeEnum.OK;
		}

		/// <summary>
		/// Returns a new collection on each call, so one language's table never leaks into
		/// another's.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();

			i18.Add("ConfigureFilter", CommonPhrases.GetText(languageID, 26));
			i18.Add("ConfigurePolicyAction", CommonPhrases.GetText(languageID, 468));
			i18.Add("ConfigurePolicy", CommonPhrases.GetText(languageID, 467));
			i18.Add("DefaultPolicy", CommonPhrases.GetText(languageID, CommonPhrases.DefaultPolicyTextLink));
			i18.Add("Policy", Resources.Text.EnterpriseMailboxesTextResources.GetText(languageID, 23));
			i18.Add("MutuallyExclusivePolicyActionsWarning", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 42));
			i18.Add("ConfigPolicyTitle", CommonPhrases.GetText(languageID, CommonPhrases.Configuration));
			// The three format arguments fill the phrase's {0}, {1} and {2}. The first inserts two
			// HTML line breaks and the other two are blanked, so the warning reaches the client
			// already formatted.
			i18.Add("DeletePolicyWarning", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", "", ""));
			i18.Add("DeleteCurrentPolicy", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 1));

			i18.Add("PleaseSelectAUsergroup", CommonPhrases.GetText(languageID, CommonPhrases.CREATE_NEW_DOMAIN_SELECT_USERGROUP_WARNING));
			// Formatting with the literal "{0}" puts a placeholder back into the localized text,
			// so the client can insert the number later. A phrase with one slot comes out
			// containing "{0}" again instead of a value.
			i18.Add("DisplayingTheFirstResult", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.TextIDDisplayingTheFirstResult), "{0}"));
			// The same idea with two slots: the count slot stays "{0}" for the client, while the
			// item slot receives the lowercased mailboxes word.
			i18.Add("FoundNumberMailboxes", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.TextIDFoundNumberItems), "{0}", CommonPhrases.GetText(languageID, CommonPhrases.TextIDMailboxes).ToLowerInvariant()));

			// Entries 0 and 1 of the same multi-entry text supply the two mode labels, and the
			// text is fetched once for each label.
			i18.Add("Simple", CommonPhrases.GetMultipleEntryText(languageID, 200)[0]);
			i18.Add("Advanced", CommonPhrases.GetMultipleEntryText(languageID, 200)[1]);
			i18.Add("AdvancedPolicyActionDescription", string.Format(Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 32), "<br/><br/>"));
			i18.Add("OnlyWhenFilterHasBlockedTheEmail", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 41));
			i18.Add("OnlyWhenFilterHasAcceptedTheEmail", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 40));
			i18.Add("ApplyToAllMailFilters", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 36));
			i18.Add("SpamScoreRange", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 29));
			i18.Add("NoPolicyActionRangesDefined", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 37));
			i18.Add("CreateRangeTitle", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 25));
			i18.Add("ConfigureRangeTitle", Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 38));

			// adding mailboxes datagrid controller text manager i18 data
			Mailboxes.Datagrid.MailboxesDatagridTextManager.AddCustomI18(i18, languageID);
			// The shared text managers append their own keys to this same collection.
			// NameValueCollection.Add joins values with a comma on a repeated key rather than
			// replacing them, so a key already added above would end up holding both texts.
			Statistics.Chart.ChartMailboxesDatagridTextManager.AddCustomI18(i18, languageID);
			Common.Web.Controls.MailDirectionPanel.MailDirectionPanelTextManager.AddCustomI18(i18, languageID);
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.AdministratorsOnly);
			return i18;
		}

		/// <summary>
		/// Fixed to PolicyPlugins; this page never reports another plugin detail type.
		/// </summary>
		protected override PluginDetailsData.PluginDetailsTypeEnum PluginDetailsTypes
		{
			get
			{
				return PluginDetailsData.PluginDetailsTypeEnum.PolicyPlugins;
			}
		}

		/// <summary>
		/// string.Format fills {0} to {10} of the template in the argument order below, so moving
		/// an argument moves its text into another slot. A template index above 10 throws
		/// FormatException, and literal braces in the template must be doubled.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{

			dialogTemplate = string.Format(dialogTemplate,
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 13),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 3),
				CommonPhrases.GetText(languageID, 467),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 1),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 17),
				Resources.Text.EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 0),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 4),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 5),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 6),
				GetUserFilterSettingsMenuEntry(languageID),
				Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 7)
				);

			return base.PostProcessContentTemplate(dialogTemplate, languageID);
		}

		/// <summary>
		/// Supplies the {9} slot. It returns tab markup holding the localized label when the
		/// whitelabel configuration supports user filter settings, and an empty string otherwise,
		/// so the slot renders nothing.
		/// </summary>
		private static string GetUserFilterSettingsMenuEntry(int languageID)
		{
			if (Common.WhitelabelConfiguration.SupportUserFilterSettings)
			{
				return string.Format("<div class='policy-maildirection-settings-tab-usersettings'><div class='policy-maildirection-settings-tab-type'>{0}</div></div>",
					Resources.Text.EnterprisePoliciesTextResources.GetText(languageID, 21));
			}

			return "";
		}
	}
}
