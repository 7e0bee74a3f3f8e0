/*
 * Builds the POP3 connector's service configuration dialog. ModuleGuids ties it to the service
 * module, and the i18 override gathers the mailbox datagrid labels and general form-validation
 * texts. The title comes from the service title text, and PostProcessContentTemplate fills the
 * page template's numbered placeholders with localized labels.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.Datagrid;
using PellaLor.Common.PluginService.Pop3Connector.Resources;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web
{
	public sealed class Pop3ConnectorPluginServiceDialog<TREQUESTCONTEXT> :
		PluginServiceConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext 
	{
		#region Constructor


		public Pop3ConnectorPluginServiceDialog() : base("pop3connector")
		{

		}


		#endregion

		#region Overrides


		public override Guid[] ModuleGuids
		{
			get
			{
				// Same GUID as Pop3ConnectorService.ModuleGUID; the two must change together.
				return new Guid[] {new Guid("{55B64F00-6020-4180-8598-835922DF4F21}")};
			}
		}


		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();

			// Pop3 mailbox list datagrid text manager
			Pop3ConnectorMailboxesDatagridTextManager.AddCustomI18(i18, languageID);

			// Uses the Pop3General validation texts, whereas the mailbox dialog uses
			// Pop3DataContainer.
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.Pop3General);
			
			return i18;
		}


		protected override string InitializeTitleTemplate(int languageID)
		{
			return Pop3TextResource.GetText(languageID, Pop3TextConstants.PLUGINSERVICE_TITLE);
		}

		/// <summary>
		/// Placeholder order is fixed: {0} title, {1} add-header checkbox, {2} header name, {3} to
		/// {6} further texts, {7} the case-sensitivity note with a line break and the
		/// %pop3username% token inserted, {8} interval note, {9} to {19} the first eleven
		/// comma-separated parts of WARNING_INFO, {20} button, {21} list title, {22} accounts info
		/// and {23} add-new. WARNING_INFO must split into at least eleven parts, or the indexing
		/// throws.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			string [] tempArray = Functions.Split(Pop3TextResource.GetText(languageID, Pop3TextConstants.WARNING_INFO), ",");

			return string.Format(
				dialogTemplate,

				// Title
				Pop3TextResource.GetText(languageID, Pop3TextConstants.GENERAL_SETTINGS),

				// Checkbox
				Pop3TextResource.GetText(languageID, Pop3TextConstants.ADD_HEADER), 

				// Header name
				CommonPhrases.GetText(languageID, CommonPhrasesConstants.HEADER_NAME), 

				Pop3TextResource.GetText(languageID, 6), 
				Pop3TextResource.GetText(languageID, 34), 
				Pop3TextResource.GetText(languageID, 35), 
				Pop3TextResource.GetText(languageID, 37), 
				string.Format(Pop3TextResource.GetText(languageID, Pop3TextConstants.TEXT_CASE_SENSITIV), "<br/>", "%pop3username%"), 

				// Interval
				Pop3TextResource.GetText(languageID, Pop3TextConstants.POLL_INTERVAL_CHANGES), 

				// minutes
				tempArray[0], tempArray[1], tempArray[2], tempArray[3],
				tempArray[4], tempArray[5], tempArray[6], tempArray[7],
				tempArray[8], tempArray[9], tempArray[10],

				// Button text
				Pop3TextResource.GetText(languageID, Pop3TextConstants.RETREIVE_EMAILS),

				// Readonly mailbox list datagrid title
				Pop3TextResource.GetText(languageID, Pop3TextConstants.PLUGINSERVICE_TITLE),

				// Datagrid configure description,
				string.Format(Pop3TextResource.GetText(languageID, Pop3TextConstants.POP3ACCOUNTS_INFO), "<br/>"),

				// Datagrid new button
				CommonPhrases.GetText(languageID, CommonPhrasesConstants.ADD_NEW)
				);
		}

		#endregion
	}
}
