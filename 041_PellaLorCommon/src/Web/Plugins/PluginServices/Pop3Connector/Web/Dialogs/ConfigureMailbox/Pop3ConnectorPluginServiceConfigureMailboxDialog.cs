/*
 * Builds the modal dialog for creating or editing one POP3 mailbox. The base dialog, keyed by its
 * name string, asks these overrides for a footer, localized strings, an empty title and the final
 * content. The content override fills the dialog template's numbered placeholders with localized
 * labels. Opening the dialog requires an authenticated user with ServiceManager security.
 */
#region Using

using System;
using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Dialogs;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.PluginService.Pop3Connector.Resources;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;

#endregion

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.Dialogs.ConfigureMailbox
{
	public sealed class Pop3ConnectorPluginServiceConfigureMailboxDialog<TREQUESTCONTEXT> :
		BaseDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext 
	{
		#region Constructor
	

		public Pop3ConnectorPluginServiceConfigureMailboxDialog() : base(
			"pop3connectorpluginserviceconfiguremailbox")
		{

		}

		#endregion

		#region Overrides

	
		/// <summary>
		/// Delete sits on the left, Save and Cancel on the right. Only Cancel carries
		/// data-dismiss='modal', so Bootstrap closes the dialog on Cancel alone.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			string footer = 
				"<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>" + 
					"<div class='pull-left text-left'>" + 
						"<button type='button' class='btn btn-default site-btn-delete'>" + CommonPhrases.GetText(languageID, CommonPhrasesConstants.BUTTON_DELETE) + "</button>" + 
					"</div>" + 

					"<div class='pull-right text-right'>" + 
						"<button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrasesConstants.BUTTON_SAVE) + "</button>" + 
						"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrasesConstants.BUTTON_CANCEL) + "</button>" + 
					"</div>" + 
				"</div>";

			return footer;
		}


		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();

			i18.Add("ConfigureMailbox", Pop3TextResource.GetText(languageID, Pop3TextConstants.CONFIGURE));
			i18.Add("CreateNewMailbox", Pop3TextResource.GetText(languageID, Pop3TextConstants.CREATE_NEW));
			i18.Add("DeliveryMailbox", Pop3TextResource.GetText(languageID, Pop3TextConstants.DELIVERY_MAILBOX));
			// The phrase's {0} gets two line breaks, and {1} and {2} get empty strings.
			i18.Add("DeleteAreYouSure", 
				string.Format(CommonPhrases.GetText(languageID, CommonPhrasesConstants.DELETE_ARE_YOU_SURE), "<br/><br/>", "", ""));
			i18.Add("Delete", CommonPhrases.GetText(languageID, CommonPhrasesConstants.BUTTON_DELETE));

			// FormValidationTextManager
			FormValidationTextManager.AddCustomI18(i18, languageID,  FormValidationFieldValidatorTypeEnum.Pop3DataContainer);
			
			return i18;
		}


		protected override string InitializeTitleTemplate(int languageID)
		{
			return string.Empty;
		}


		#endregion

		#region Properties


		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Authentication alone is not enough; the user must also have ServiceManager security.
		/// </summary>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				return SecurityTypeEnum.ServiceManager;
			}
		}

		#endregion

		#region Private methods


		/// <summary>
		/// Fills placeholders {0} to {16} of the template. {0} to {6} are the seven POP3 field
		/// labels, and {7} to {14} are the first eight parts of the POP3_USERID_INFO text split on
		/// commas. {15} is the delivery mailbox label and {16} the delete-on-retrieve label. A
		/// translation with fewer than eight parts throws IndexOutOfRangeException, and literal
		/// braces in the template must be doubled for string.Format.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			string [] tempArray = Functions.Split(Pop3TextResource.GetText(languageID, Pop3TextConstants.POP3_USERID_INFO), ",");

			return string.Format(
				dialogTemplate,
					// POP3 settings
					Pop3TextResource.GetText(languageID, Pop3TextConstants.REMOTE_SERVER), 
					Pop3TextResource.GetText(languageID, Pop3TextConstants.REMOTE_SERVER_PORT), 
					Pop3TextResource.GetText(languageID, 47),
					Pop3TextResource.GetText(languageID, Pop3TextConstants.USERNAME), 
					Pop3TextResource.GetText(languageID, Pop3TextConstants.PASSWORD),
					Pop3TextResource.GetText(languageID, 12),
					Pop3TextResource.GetText(languageID, Pop3TextConstants.RETRIEVAL_INTERVAL),

					// POP3 USERID INFO
					tempArray[0], tempArray[1], tempArray[2], tempArray[3], tempArray[4],
					tempArray[5], tempArray[6], tempArray[7],

					// Common strings
					Pop3TextResource.GetText(languageID, Pop3TextConstants.DELIVERY_MAILBOX),
					Pop3TextResource.GetText(languageID, Pop3TextConstants.DELETE_ON_RETRIEVE)
				);
		}


		#endregion

	}
}
