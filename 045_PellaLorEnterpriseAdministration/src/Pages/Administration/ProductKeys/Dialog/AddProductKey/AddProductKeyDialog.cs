using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Resources.Text;
using PellaLor.Common;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.Dialog.AddProductKey
{
	/// <summary>
	/// Class representing the ProductKey dialog.
	/// </summary>
	public sealed class AddProductKeyDialog : EnterpriseDialogHandler
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AddProductKeyDialog"/> class.
		/// </summary>
		public AddProductKeyDialog()
			: base("addproductkey")
		{
		}

		/// <summary>
		/// Method called just before the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <param name="dialogTemplate">The content template.</param>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The arguments fill placeholders {0} to {3} in the dialog template in this order. A
			// template placeholder with no matching argument makes string.Format throw
			// FormatException.
			return string.Format(
				 dialogTemplate,
				 LicenseTextResources.GetText(languageID, 22),
				 WhitelabelConfiguration.PartnerShortName,
				 WhitelabelConfiguration.VIRUSfighterProductName,
				 LicenseTextResources.GetText(languageID, int.MinValue)
				 );
		}

		/// <summary>
		/// Method called just before the the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The footer template.</returns>
		protected override string InitializeFooterTemplate(int languageID)
		{
			// The client script finds the confirm button by the id btnAddProductKey.
			return "<div class='modal-footer'>" +
                        "<button id='btnAddProductKey' type='button' class='btn btn-primary'>" + LicenseTextResources.GetText(languageID, 1) + "</button>" +
                        "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button>" +
                    "</div>";
		}

		/// <summary>
		/// Method called just before the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The i18 to consider.</returns>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();
			// The text under "invalidproductkey" is shown by the client. The required-field
			// validator texts are added next to the same collection.
			i18["invalidproductkey"] = LicenseTextResources.GetText(languageID, 21);

			FormValidationTextManager.AddCustomI18(
				i18, languageID, FormValidationFieldValidatorTypeEnum.RequiredField);

			return i18;
		}

		/// <summary>
		/// Method called just before the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The title.</returns>
		protected override string InitializeTitleTemplate(int languageID)
		{
			return LicenseTextResources.GetText(languageID, 1);
		}

		/// <summary>
		/// Gets the required user security rights for this page handler.
		/// </summary>
		/// <value>The security type.</value>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				return SecurityTypeEnum.AdministratorIDBasedManageSettings_MC;
			}
		}

		/// <summary>
		/// Returns true if the handler requires authentication.
		/// </summary>
		/// <value>The requires authentication.</value>
		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}
	}
}
