/*
 * Provides the contact modal dialog, open without sign-in. Its sales and support variants differ
 * only in dialog name, title text and the receiver address shown. The base class formats the
 * shared content template with localized labels and the receiver address. It also adds send and
 * cancel buttons to the footer and supplies client-side texts for email validation.
 */
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.Menu;
using PellaLor.Common.Web.Controls.FormValidation;
using System.Collections.Specialized;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Help.Contact.Dialog
{
	public abstract class ContactDialog : EnterpriseDialogHandler
	{
		protected ContactDialog(string name)
			: base(name, "contact")
		{
		}

		/// <summary>
		/// The cancel button closes the modal through data-dismiss; the send button is marked by
		/// the site-btn-send class.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return "<div class='modal-footer'>" +
                          "<button type='button' class='btn btn-primary site-btn-send'>" + EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_Send) + "</button>" +
                          "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Resource_Cancel) + "</button>" +
                    "</div>";
		}

		/// <summary>
		/// Client-side texts are the invalid email message under "invalidemailaddress" plus the
		/// full set of form validation texts for the language.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();

            i18["invalidemailaddress"] = EnterpriseConfigureUsergroupTextResources.GetText(languageID, EnterpriseConfigureUsergroupTextResources.Resource_Description_Invalid);
            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.FullValidation);

			return i18;
		}

		/// <summary>
		/// Placeholders are filled by position: {0} dialog name, {1} issue type label, {2} sender
		/// label, {3} receiver label, {4} receiver address, {5} subject label, {6} body label and
		/// {7} send copy label. A template placeholder above {7} makes string.Format throw.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return string.Format(dialogTemplate,
				Name,
				EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_IssueType),
				EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_YourMail),
				EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_ReceiverMail),
				ContactEmail,
				EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_Subject),
				EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_Body),
				EnterpriseModalDialogContactPellaLorTextResources.GetText(languageID, EnterpriseModalDialogContactPellaLorTextResources.Resource_SendCopy)
				);
		}

		/// <summary>
		/// The receiver address shown at {4}; each variant returns its own configured address.
		/// </summary>
		protected abstract string ContactEmail { get; }

        public override bool RequiresAuthentication
        {
            get
            {
                return false;
            }
        }
	}

	/// <summary>
	/// Registered as "contactsales"; shows the sales title and the sales address.
	/// </summary>
	public sealed class ContactSalesDialog : ContactDialog
	{
		public ContactSalesDialog()
			: base("contactsales")
		{
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_Sales);
		}

		protected override string ContactEmail { get { return WhitelabelConfiguration.ProductSalesEmail; } }
	}

	/// <summary>
	/// Registered as "contactsupport"; shows the support title and the support address.
	/// </summary>
	public sealed class ContactSupportDialog : ContactDialog
	{
		public ContactSupportDialog()
			: base("contactsupport")
		{
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterpriseHelpSupportTextResources.GetText(languageID, EnterpriseHelpSupportTextResources.Resource_Support);
		}

		protected override string ContactEmail { get { return WhitelabelConfiguration.ProductSupportEmail; } }
	}
}
