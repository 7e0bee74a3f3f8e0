/*
 * Builds the advanced settings page for administrators. Each request gets the default template,
 * and PostProcessContentTemplate fills its nine placeholders with HTML panels. Each panel helper
 * passes a fixed HTML body, still holding numbered placeholders, to an abstract hook. The hook
 * returns the panel's title, icon class and filled body, and FormatContent wraps them in shared
 * panel markup. Hooks named Try can return false, which turns their panel into an empty string;
 * the Get hooks always yield a panel. InitializeI18 separately gathers named localized strings,
 * including optional ones from Try hooks and any a subclass adds in InitializeProductSpecificI18.
 */
#region Using directives

using System;
using System.Collections.Specialized;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.UserDirectory;

#endregion

namespace PellaLor.Enterprise.Administration.Pages.Administration.Advanced
{
	public abstract class EnterpriseAdvancedPageHandler : EnterprisePageHandler
	{
		/// <summary>
		/// Supplies the three tab captions that InitializeI18 stores under AdvancedPageTabAdvanced,
		/// AdvancedPageInstallation and AdvancedPageSecurity; unlike the Try hooks, it has no way
		/// to leave them out.
		/// </summary>
		protected abstract void GetTabPhrases(int languageID, out string advanced, out string installation,
		                                      out string security);

		protected abstract string GetPageTitle(int languageID);

		/// <summary>
		/// Returning false keeps all three group-title keys out of the localized strings, rather
		/// than adding them with empty text.
		/// </summary>
		protected abstract bool TryGetSecurityDetailsTitles(int languageID, out string activeDirectoryGroupsTitle, out string solutionAdministratorGroupsTitle, out string usergroupAdministratorGroupsTitle);

		/// <summary>
		/// Returning false makes GetSecurityDetails yield an empty string, so the ninth slot of the
		/// page template renders nothing; the body handed in keeps {0} for the warning text.
		/// </summary>
		protected abstract bool TryGetSecurityDetails(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody);

		/// <summary>
		/// The body handed in has placeholders {0} to {4} for the five labels; the three antivirus
		/// rows sit inside a block that carries the hidden class.
		/// </summary>
		protected abstract bool TryGetVersionDetails(int languageID, string bodyTemplate, out string title,
		                                             out string iconCss, out string contentBody);

		/// <summary>
		/// The body handed in has placeholders {0} and {1} for the platform name and type labels.
		/// </summary>
		protected abstract bool TryGetInstallationPlatform(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody);

		/// <summary>
		/// Returning false drops the registration panel, so slot {5} of the page template renders
		/// nothing.
		/// </summary>
		protected abstract bool TryGetProductRegistration(int languageID, string bodyTemplate, out string title,
		                                                  out string iconCss, out string contentBody);

		/// <summary>
		/// Returning false leaves both UserDirectoryTypeChange keys out of the localized strings.
		/// </summary>
		protected abstract bool TryGetUserDirectoryTypeChangeWarning(int languageID, out string title,
		                                                             out string message);

		/// <summary>
		/// The body handed in already has its radio values set and keeps {0} to {2} for the
		/// description and the two captions.
		/// </summary>
		protected abstract bool TryGetUserDirectoryContent(int languageID, string bodyTemplate, out string title,
		                                                   out string iconCss, out string contentBody);

		/// <summary>
		/// Unlike the Try hooks, the four Get hooks cannot skip their panel: the matching private
		/// helper wraps whatever they return.
		/// </summary>
		protected abstract void GetServiceContent(int languageID, string bodyTemplate, out string title,
		                                          out string iconCss, out string contentBody);

		protected abstract void GetPerformanceContent(int languageID, string bodyTemplate, out string title,
		                                              out string iconCss, out string contentBody);

		protected abstract void GetLanguageContent(int languageID, string bodyTemplate, out string title,
		                                           out string iconCss, out string contentBody);

		protected abstract void GetCacheContent(int languageID, string bodyTemplate, out string title,
		                                        out string iconCss, out string contentBody);

		protected EnterpriseAdvancedPageHandler()
			: base("advanced")
		{
		}

		/// <summary>
		/// Declares that the page needs the Administrator security type, and RequiresAuthentication
		/// declares that the user must be signed in.
		/// </summary>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get { return SecurityTypeEnum.Administrator; }
		}

		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		/// <summary>
		/// Builds the name-to-text table of localized strings: validator texts for e-mail fields,
		/// one entry per service status, the invalid e-mail text, then the optional and
		/// product-specific entries. NameValueCollection.Add on an existing key appends rather than
		/// replaces, so a key added twice reads back as both values joined by a comma.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.EmailValidator);
			// The seven keys from ContinuePending to StopPending are the member names of
			// System.ServiceProcess.ServiceControllerStatus; Unknown is an extra key with its own
			// phrase.
			i18.Add("ContinuePending", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusContinuePending));
			i18.Add("Paused", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusPaused));
			i18.Add("PausePending", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusPausePending));
			i18.Add("Running", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusRunning));
			i18.Add("StartPending", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStartPending));
			i18.Add("Stopped", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStopped));
			i18.Add("StopPending", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusStopPending));
			i18.Add("Unknown", CommonPhrases.GetText(languageID, CommonPhrases.CommonPhrasesEnum.ServiceControllerStatusUnknown));
			i18.Add("InvalidEmailAddress", Resources.Text.EnterpriseModalDialogEditRegistrationDetails.GetText(languageID, Resources.Text.EnterpriseModalDialogEditRegistrationDetailsEnum.InvalidEmailAddress)); 
			
			string userDirectoryTypeChangeTitle, userDirectoryTypeChangeMessage;
			// Both warning keys are added only when the hook returns true. On false neither key
			// exists, so looking one up in the collection returns null rather than empty text.
			if (TryGetUserDirectoryTypeChangeWarning(languageID, out userDirectoryTypeChangeTitle, out userDirectoryTypeChangeMessage))
			{
				i18.Add("UserDirectoryTypeChangeTitle", userDirectoryTypeChangeTitle);
				i18.Add("UserDirectoryTypeChangeMessage", userDirectoryTypeChangeMessage);
			}
			
			string activeDirectoryGroupsTitle, solutionAdministratorGroupsTitle, usergroupAdministratorGroupsTitle;
			if (TryGetSecurityDetailsTitles(languageID, out activeDirectoryGroupsTitle, out solutionAdministratorGroupsTitle, out usergroupAdministratorGroupsTitle))
			{
				i18.Add("ActiveDirectoryGroupsTitle", activeDirectoryGroupsTitle);
				i18.Add("SolutionAdministratorGroupsTitle", solutionAdministratorGroupsTitle);
				i18.Add("UsergroupAdministratorGroupsTitle", usergroupAdministratorGroupsTitle);
			}
			
			string advanced, installation, security;
			GetTabPhrases(languageID, out advanced, out installation, out security);
			i18.Add("AdvancedPageTabAdvanced", advanced);
			i18.Add("AdvancedPageInstallation", installation);
			i18.Add("AdvancedPageSecurity", security);
			
			// Runs last, so a subclass sees every shared key already present; adding one of those
			// keys again appends to it instead of replacing it.
			InitializeProductSpecificI18(i18, languageID);

			return i18;
		}

		/// <summary>
		/// Empty by default; override to add further keys to the table.
		/// </summary>
		protected virtual void InitializeProductSpecificI18(NameValueCollection i18, int languageID)
		{
		}

		/// <summary>
		/// Fills the page template by position: {0} user directory, {1} service, {2} performance,
		/// {3} language, {4} cache, {5} registration, {6} installation platform, {7} version
		/// details and {8} security. Panels whose Try hook returned false arrive as empty strings.
		/// Reordering these arguments moves panels within the template, and any literal brace in
		/// the template must be doubled because the template passes through String.Format.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return String.Format(dialogTemplate, GetUserDirectoryContent(languageID), GetServiceContent(languageID), 
				GetPerformanceContent(languageID), GetLanguageContent(languageID), GetCacheContent(languageID), 
				GetProductRegistration(languageID), GetInstallationPlatform(languageID), GetVersionDetails(languageID), GetSecurityDetails(languageID));
		}

		/// <summary>
		/// Every request, whatever it holds, is answered with the default template and an OK code.
		/// </summary>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
		{
			EmitDefaultTemplate(handlerContext);

			return HttpErrorCodeEnum.OK;
		}
		
		/// <summary>
		/// Wraps one panel in the shared outer markup: {0} becomes the title, {2} the body and {3}
		/// the column classes. With forceFullWidth the panel spans all twelve grid columns at every
		/// width. Otherwise it is full width on extra-small screens and half width from the small
		/// breakpoint up, so two ordinary panels sit side by side.
		/// </summary>
		private static string FormatContent(string title, string iconCss, string contentBody, bool forceFullWidth = false)
		{
			var horizontalSpan = forceFullWidth ? "col-xs-12" : "col-xs-12 col-sm-6";
			
			return
				String.Format("<div class='{3}'>" +
				              "<div class='site-panel-outer'>" +
				              "<div class='site-content-panel site-panel-inner'>" +
				              "<div class='row site-panel-header'>" +
				              "<div class='site-panel-title site-panel-title-no-icon'>{0}</div>" +
				              "</div>" +
				              "<div class='row site-panel-data-panel'>" +
				              "{2}" +
				              "</div>" +
				              "</div>" +
				              "</div>" +
				              "</div>", title, iconCss, contentBody, horizontalSpan);
		}
		
		/// <summary>
		/// The security panel is the only one drawn full width. Its body keeps {0} for the
		/// dismissible warning text and holds two empty containers, identified by id, for the two
		/// kinds of administrator group selection.
		/// </summary>
		private string GetSecurityDetails(int languageID)
		{
			string title, iconCss, contentBody;
			
			if (!TryGetSecurityDetails(languageID, 
			                           "<div class='advanced-page-security-description alert alert-warning alert-dismissible' role='alert'>" +
			                           "<button type='button' class='close' data-dismiss='alert' aria-label='Close'>" +
			                           "<span aria-hidden='true'>&times;</span>" +
			                           "</button>" +
			                           "{0}" +
			                           "</div>" +
			                           "<div class='col-xs-12' id='securitySolutionAdministratorGroupSelection'></div>" +
			                           "<div class='col-xs-12' id='securityUsergroupAdministratorGroupSelection'></div>",
			                           out title, out iconCss, out contentBody))
			{
				return String.Empty;
			}
			
			return FormatContent(title, iconCss, contentBody, true); 
		}
		
		/// <summary>
		/// Each label pairs with an empty div of matching id: the labels come from the hook, and
		/// the values are left blank in the markup.
		/// </summary>
		private string GetVersionDetails(int languageID)
		{
			string title, iconCss, contentBody;
			
			if (!TryGetVersionDetails(languageID,
			                          "<div class='form-group'>" +
			                          "<label for='versionProductEngineVersion' class='control-label'>{0}</label>" +
			                          "<div id='versionProductEngineVersion'></div>" +
			                          "</div>" +
			                          "<div class='form-group'>" +
			                          "<label for='versionProductCoreVersion' class='control-label'>{1}</label>" +
			                          "<div id='versionProductCoreVersion'></div>" +
			                          "</div>" +
			                          "<div class='advanced-page-antivirus-panel hidden'>" +
			                          "<div class='form-group'>" +
			                          "<label for='versionAvEngineVersion' class='control-label'>{2}</label>" +
			                          "<div id='versionAvEngineVersion'></div>" +
			                          "</div>" +
			                          "<div class='form-group'>" +
			                          "<label for='versionAvDefinitionVersion' class='control-label'>{3}</label>" +
			                          "<div id='versionAvDefinitionVersion'></div>" +
			                          "</div>" +
			                          "<div class='form-group'>" +
			                          "<label for='versionAvDefinitionDate' class='control-label'>{4}</label>" +
			                          "<div id='versionAvDefinitionDate'></div>" +
			                          "</div>" +
			                          "</div>",
			                          out title, out iconCss, out contentBody))
			{
				return String.Empty;
			}
			
			return FormatContent(title, iconCss, contentBody);
		}
		
		/// <summary>
		/// Two label-and-value pairs, for platformName and platformType; the value divs start
		/// empty.
		/// </summary>
		private string GetInstallationPlatform(int languageID)
		{
			string title, iconCss, contentBody;
			
			if (!TryGetInstallationPlatform(languageID,
			                                "<div class='form-group'>" +
			                                "<label for='platformName' class='control-label'>{0}</label>" +
			                                "<div id='platformName'></div>" +
			                                "</div>" +
			                                "<div class='form-group'>" +
			                                "<label for='platformType' class='control-label'>{1}</label>" +
			                                "<div id='platformType'></div>" +
			                                "</div>",
			                                out title, out iconCss, out contentBody))
			{
				return String.Empty;
			}
			
			return FormatContent(title, iconCss, contentBody);
		}
		
		/// <summary>
		/// Company, contact and e-mail are text inputs whose label and placeholder attribute share
		/// one index, so {0}, {1} and {2} each appear twice. The installation and user IDs are
		/// display-only divs, and {5} is the save button caption. The button has type button, so
		/// clicking it does not submit the form on its own.
		/// </summary>
		private string GetProductRegistration(int languageID)
		{
			string title, iconCss, contentBody;
			
			if (!TryGetProductRegistration(languageID,
			                               "<form id='registrationForm'>" +
			                               "<div class='form-group'>" +
			                               "<label for='registrationCompany' class='control-label'>{0}</label>" +
			                               "<input type='text' class='form-control' id='registrationCompany' placeholder='{0}'/>" +
			                               "</div>" +
			                               "<div class='form-group'>" +
			                               "<label for='registrationContact' class='control-label'>{1}</label>" +
			                               "<input type='text' class='form-control' id='registrationContact' placeholder='{1}'/>" +
			                               "</div>" +
			                               "<div class='form-group'>" +
			                               "<label for='registrationEmail' class='control-label'>{2}</label>" +
			                               "<input type='text' class='form-control' id='registrationEmail' placeholder='{2}'/>" +
			                               "</div>" +
			                               "<div class='form-group'>" +
			                               "<label for='registrationInstallationID' class='control-label'>{3}</label>" +
			                               "<div id='registrationInstallationID'></div>" +
			                               "</div>" +
			                               "<div class='form-group'>" +
			                               "<label for='registrationUserID' class='control-label'>{4}</label>" +
			                               "<div id='registrationUserID'></div>" + 
			                               "</div>" +
			                               "<div class='form-group'>" +
			                               "<button id='btnRegistrationSave' class='btn btn-default pull-right' type='button'>{5}</button>" +
			                               "</div>" +
			                               "</form>",
			                               out title, out iconCss, out contentBody))
			{
				return String.Empty;
			}
			
			return FormatContent(title, iconCss, contentBody);
		}

		/// <summary>
		/// String.Format runs here once. The enum values go into {0} and {1} as radio values, and
		/// each doubled brace collapses to a single one. For example, with enum values 1 and 2 the
		/// result reads value='1'/&gt; {1} and value='2'/&gt; {2}, which leaves {0}, {1} and {2}
		/// for the hook's text.
		/// </summary>
		private string GetUserDirectoryContent(int languageID)
		{
			var bodyFormat = String.Format("<div>{{0}}</div>" +
			                               "<div class='userdirectory-panel'>" +
			                               "<div class='radio'>" +
			                               "<label><input type='radio' name='rdbUserDirectoryType' value='{0}'/> {{1}}</label>" +
			                               "</div>" +
			                               "<div class='radio'>" +
			                               "<label><input type='radio' name='rdbUserDirectoryType' value='{1}'/> {{2}}</label>" +
			                               "</div>" +
			                               "</div>", (int) UserDirectoryTypeEnum.Ldap, 
			                               (int) UserDirectoryTypeEnum.ActiveDirectory);
			string title, iconCss, content;
			if (!TryGetUserDirectoryContent(languageID, bodyFormat, out title, out iconCss, out content))
			{
				return String.Empty;
			}
			
			return FormatContent(title, iconCss, content);
			
		}

		/// <summary>
		/// The service panel is rendered no matter what the hook returns. {0} labels the state
		/// span, which starts empty, {1} is the restart button caption and {2} the description.
		/// </summary>
		private string GetServiceContent(int languageID)
		{
			string title, iconCss, contentBody;
			GetServiceContent(languageID,
			                  "<div class='advanced-service-state-panel'>" +
			                  "{0}: <span class='advanced-service-state'></span>" +
			                  "<p>" +
			                  "<button id='btnRestartService' type='button' class='btn btn-default'>{1}</button>" +
			                  "</p>" +
			                  "</div>" +
			                  "<div class='advanced-service-description'>{2}</div>",
			                  out title, out iconCss, out contentBody);
			                     
			return FormatContent(title, iconCss, contentBody);
		}

		/// <summary>
		/// Two checkboxes, chkPublishPerformanceCounters and chkKeepAdministrationAlive, with
		/// captions {0} and {1}; neither is checked in the markup.
		/// </summary>
		private string GetPerformanceContent(int languageID)
		{
			string title, iconCss, contentBody;
			GetPerformanceContent(languageID,
			                      "<div class='performance-panel'>" +
			                      "<div class='checkbox'>" +
			                      "<label><input type='checkbox' id='chkPublishPerformanceCounters'/> {0}</label>" +
			                      "</div>" +
			                      "<div class='checkbox'>" +
			                      "<label><input type='checkbox' id='chkKeepAdministrationAlive'/> {1}</label>" +
			                      "</div>" +
			                      "</div>",
			                      out title, out iconCss, out contentBody);

			return FormatContent(title, iconCss, contentBody);
		}

		/// <summary>
		/// Built at run time because it holds one radio button per entry in
		/// TextResource.AvailableLanguages. The leading {0} is appended without formatting, so it
		/// survives as a placeholder for the hook, while AppendFormat fills each language's pieces
		/// at once. For example, language ID 2 gives id='defaultlanguage_2' value='2', then a flag
		/// div whose class ends in the text GetFlagResource returns for 2. With no languages, the
		/// icon panel is empty.
		/// </summary>
		private string GetLanguageContent(int languageID)
		{
			var bodyTemplate = new System.Text.StringBuilder();
			bodyTemplate.Append("<div>{0}</div>" +
			                    "<div class='advanced-language-icon-panel'>");
			foreach (int validLanguageID in Common.Resources.Text.TextResource.AvailableLanguages)
			{
				bodyTemplate.AppendFormat("<input type='radio' name='defaultlanguageID' id='defaultlanguage_{0}' value='{0}'/>" +
				                          "<div class='site-icon-flag site-icon-flag-{1}'></div>",
				                          validLanguageID, 
				                          Common.Web.TemplateHelper.GetFlagResource(validLanguageID));
			}
			bodyTemplate.Append("</div>");
			
			string title, iconCss, contentBody;
			GetLanguageContent(languageID, bodyTemplate.ToString(), out title, out iconCss, out contentBody);
			return FormatContent(title, iconCss, contentBody);
		}
		
		/// <summary>
		/// {0} is the cache text and {1} the caption of the clear-cache button.
		/// </summary>
		private string GetCacheContent(int languageID)
		{
			string title, iconCss, contentBody;
			GetCacheContent(languageID,
			                "<div>{0}</div>" +
			                "<div class='advanced-data-button-panel text-right'>" +
			                "<button id='btnClearCache' type='button' class='btn btn-default'>{1}</button>" +
			                "</div>",
			                out title, out iconCss, out contentBody);
			                
			return FormatContent(title, iconCss, contentBody);
		}
	}
}
