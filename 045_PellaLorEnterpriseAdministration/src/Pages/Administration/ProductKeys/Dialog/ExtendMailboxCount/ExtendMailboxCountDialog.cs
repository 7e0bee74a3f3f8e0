using System.Collections.Specialized;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.Dialog.ExtendMailboxCount
{
	/// <summary>
	/// Class representing the ExtendMailboxCount dialog.
	/// </summary>
	public sealed class ExtendMailboxCountDialog : EnterpriseDialogHandler
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendMailboxCountDialog"/> class.
		/// </summary>
		public ExtendMailboxCountDialog()
			: base("ExtendMailboxCount")
		{
		}

		/// <summary>
		/// Method called just before the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The i18 to consider.</returns>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();
			// The client fills the {0} placeholder with the current mailbox count.
			i18["currentvalue"] = LicenseTextResources.GetText(languageID, 26) + ": {0}";
			i18["description"] = LicenseTextResources.GetText(languageID, 25);
			return i18;
		}

		/// <summary>
		/// Method called just before the the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The footer template.</returns>
		protected override string InitializeFooterTemplate(int languageID)
		{
			// The client script finds both buttons by their ids. The cancel button has no
			// data-dismiss attribute, so closing the dialog is left to script.
			return "<div class='modal-footer'>" +
				"<button id='btnExtendMailboxCount' type='button' class='btn btn-default'>" + LicenseTextResources.GetText(languageID, 27) + "</button>" +
				"<button id='btnExtendMailboxCountCancel' type='button' class='btn btn-primary site-btn-cancel site-btn-margin-left'>" + LicenseTextResources.GetText(languageID, 28) + "</button>" +
				"</div>";
		}

		/// <summary>
		/// Method called just before the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <param name="dialogTemplate">The content template.</param>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The arguments fill placeholders {0} to {3} in the dialog template, in the same
			// layout as the add-key dialog.
			return string.Format(
				 dialogTemplate,
				 LicenseTextResources.GetText(languageID, 22),
				 WhitelabelConfiguration.PartnerShortName,
				 WhitelabelConfiguration.VIRUSfighterProductName,
				 LicenseTextResources.GetText(languageID, 26)
				 );
		}

		/// <summary>
		/// Method called just before the dialog is written back to the client.
		/// </summary>
		/// <param name="languageID">The language ID to consider.</param>
		/// <returns>The title.</returns>
		protected override string InitializeTitleTemplate(int languageID)
		{
			return LicenseTextResources.GetText(languageID, 24);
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
