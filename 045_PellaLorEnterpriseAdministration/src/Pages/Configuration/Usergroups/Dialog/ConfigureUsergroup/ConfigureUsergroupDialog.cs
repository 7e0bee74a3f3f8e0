/*
 * Builds the localized parts of the modal dialog for creating or editing a user group: the title,
 * a footer with delete, save and cancel buttons, a set of named texts, and the content template.
 * PostProcessContentTemplate fills the template's numbered placeholders with texts and with two
 * generated HTML fragments. One fragment is a currency option list and the other a row of language
 * radio buttons, each built by a private static helper. Each part is computed from the language ID
 * alone, and no state is shared between the methods.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using System.Globalization;

using CommonPhrases = PellaLor.Common.Resources.Text.CommonPhrases;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Web.Controls;

using PellaLor.Common.Web;

using PellaLor.Enterprise.UserDirectory;

using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog.ConfigureUsergroup
{
	public sealed class ConfigureUsergroupDialog : EnterpriseDialogHandler
	{
		public ConfigureUsergroupDialog()
			: base("configureusergroup")
		{
		}

		/// <summary>
		/// Delete sits in a left-aligned block, and save and cancel sit in a right-aligned one.
		/// Only cancel carries data-dismiss='modal', so Bootstrap closes the dialog on it without
		/// any script, while delete and save are told apart only by their site-btn-* classes.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>"
				+ "<div class='pull-left text-left'>"
				+ "<button type='button' class='btn btn-default site-btn-delete'>" + CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRDelete) + "</button>"
				+ "</div>"
				+ "<div class='pull-right text-right'>"
				+ "<button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRSave) + "</button>"
				+ "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRCancel) + "</button>"
				+ "</div>"
			+ "</div>";
		}

		/// <summary>
		/// The same pair of requirements, an authenticated request and ST_UsergroupConfiguration,
		/// is declared by the delete dialog and the usergroups page as well, so one permission
		/// governs all three.
		/// </summary>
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

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURTitle);
		}

		/// <summary>
		/// Each entry pairs a fixed key with the text in the requested language. Whatever reads
		/// this collection looks the texts up by these keys, so a renamed key breaks that lookup.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();
			i18.Add("CreateNewUsergroup", EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURCreateNewUsergroup));
			i18.Add("ConfigureUsergroup", EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURConfigureUsergroup));
			i18.Add("PluginsAvailable", EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPluginsAvailable));
			i18.Add("PluginsAllowed", EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPluginsAllowed));

			// GetMultipleEntryText takes the group resource, then an entry within it, then the
			// language, which is a different argument order from GetText. The title and the
			// message are two entries of the same group.
			i18.Add("UpdateUserListTitle", EnterpriseConfigureUsergroupTextResources.GetMultipleEntryText(EnterpriseConfigureUsergroupTextResources.Resources.ECURProceedMoveMailboxUsergroup, EnterpriseConfigureUsergroupTextResources.Resources.ECURProceedMoveMailboxUsergroupTitle, languageID));
			i18.Add("UpdateUserListMsg", EnterpriseConfigureUsergroupTextResources.GetMultipleEntryText(EnterpriseConfigureUsergroupTextResources.Resources.ECURProceedMoveMailboxUsergroup, EnterpriseConfigureUsergroupTextResources.Resources.ECURProceedMoveMailboxUsergroupDescription, languageID));

			i18.Add("invalidemailaddress", EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURInvalidEmailAddress));

			// Appends the required-field validator's texts to this same collection, so the dialog
			// carries one merged set.
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.RequiredField);

			return i18;
		}
		/// <summary>
		/// string.Format matches arguments by position: {0} gets the very-weak password text and
		/// {28} the user group details heading, 29 arguments in all. Inserting or removing an
		/// argument shifts every later index, so the template and this list must change together. A
		/// placeholder above {28}, or an undoubled literal brace in the template, makes Format
		/// throw a FormatException.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The currency options land in {12} and the language radio buttons in {17}. Both are
			// raw HTML and are inserted without encoding.
			return string.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRPasswordStrengthVeryWeak),
				CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRChangePassword),
				CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRLanguage),
				CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRFullname),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURBasicSettings),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURSecurity),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURUsernameReadOnly),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPasswordHidden),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPasswordShow),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPasswordMustMatch),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPasswordNotMatch),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPasswordMustMatchHead),
				GetCurrencySymbols(),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURUsergroupSettings),
				CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRCompanyName),
				CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRSystemFromAddressName),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURDefaultLanguage),
				GetAvailableLanguageControls(),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPluginsRestriction),
				EnterpriseMailboxesTextResources.GetText(languageID, EnterpriseMailboxesTextResources.Resources.EMMENTUsergroup),
				EnterpriseMailboxesTextResources.GetText(languageID, EnterpriseMailboxesTextResources.Resources.EMMENTUserType),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURPolicyApplied),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURInheritFromUsergroup),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURSenderDomainRestriction),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURSenderTopdomain),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURApplyTopdomain),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURUsergroupName),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURUsernameAd),
				EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resources.ECURUsergroupDetails)
			);
		}

		/// <summary>
		/// Emits one radio button and flag icon for each entry of TextResource.AvailableLanguages,
		/// in that order. All buttons share the name usergroupDefaultLanguageID, so only one can be
		/// selected. Because {0} appears twice in the format, a language code n gives id
		/// usergroupDefaultLanguageID_n and value n.
		/// </summary>
		private static string GetAvailableLanguageControls()
		{
			StringBuilder languageTemplate = new StringBuilder();
			foreach (int languageCode in TextResource.AvailableLanguages)
			{
				// The flag's CSS class is site-icon-flag- followed by whatever GetFlagResource
				// returns for the code. No button is pre-checked here.
				languageTemplate.AppendFormat("<input type='radio' name='usergroupDefaultLanguageID' id='usergroupDefaultLanguageID_{0}' value='{0}'/><div class='site-icon-flag-{1} site-icon-flag'></div>",
					languageCode,
					TemplateHelper.GetFlagResource(languageCode)
				);
			}

			return languageTemplate.ToString();
		}

		/// <summary>
		/// Builds an option element for each distinct, non-empty currency symbol among the specific
		/// cultures known to the runtime. The options follow the order in which the cultures are
		/// enumerated.
		/// </summary>
		private static string GetCurrencySymbols()
		{
			StringBuilder symbols = new StringBuilder();
			// distinctSymbols records the symbols already emitted. List.Contains compares strings
			// by value, so two cultures sharing a symbol yield a single option, taken from the
			// first of them.
			List<string> distinctSymbols = new List<string>();
			
			foreach (CultureInfo cultureInfo in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
			{
				string currencySymbol = cultureInfo.NumberFormat.CurrencySymbol;

				if (!string.IsNullOrEmpty(currencySymbol) && !distinctSymbols.Contains(currencySymbol))
				{
					distinctSymbols.Add(currencySymbol);
					// The symbol serves as both value and label and is written as-is, with no HTML
					// encoding.
					symbols.Append("<option value='").Append(currencySymbol).Append("'>").Append(currencySymbol).Append("</option>");
				}
			}

			return symbols.ToString();
		}
	}
}
