/*
 * Supplies the localized title, footer, description text and content strings for the modal dialog
 * that confirms deleting a user group. PostProcessContentTemplate fills two placeholders with the
 * texts about moving the group's mailboxes. Like the configure dialog, it requires authentication
 * and ST_UsergroupConfiguration.
 */
using System.Collections.Specialized;
using System.Web;

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;

using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog.DeleteUsergroup
{
	public sealed class DeleteUsergroupDialog : EnterpriseDialogHandler
	{
		public DeleteUsergroupDialog()
			: base("deleteusergroup")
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

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterpriseModalDialogDeleteUsergroupTextResources.GetText(languageID, EnterpriseModalDialogDeleteUsergroupTextResources.Resources.EMDDUTitle);
		}

		/// <summary>
		/// The confirm button reuses the EMDDUTitle text, so changing the title also changes the
		/// button label. Here the delete button is styled btn-primary, whereas the configure dialog
		/// styles its delete button btn-default.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return "<div class='modal-footer'>"
					 + "<button type='button' class='btn btn-primary site-btn-delete'>" + EnterpriseModalDialogDeleteUsergroupTextResources.GetText(languageID, EnterpriseModalDialogDeleteUsergroupTextResources.Resources.EMDDUTitle) + "</button>"
					 + "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left'>" + CommonPhrases.GetText(languageID, CommonPhrases.Resources.CPRCancel) + "</button>"
+ "</div>";
		}

		/// <summary>
		/// Holds a single entry, under the key description.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection i18 = new NameValueCollection();
			i18.Add("description", EnterpriseModalDialogDeleteUsergroupTextResources.GetText(languageID, EnterpriseModalDialogDeleteUsergroupTextResources.Resources.EMDDUDescription));
			return i18;
		}

		/// <summary>
		/// {0} receives the move-mailbox-to label and {1} the default-choice text. The template may
		/// use no placeholder index above {1}, or Format throws a FormatException.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return string.Format(dialogTemplate,
				EnterpriseModalDialogDeleteUsergroupTextResources.GetText(languageID, EnterpriseModalDialogDeleteUsergroupTextResources.Resources.EMDDUMoveMailboxTo),
				EnterpriseModalDialogDeleteUsergroupTextResources.GetText(languageID, EnterpriseModalDialogDeleteUsergroupTextResources.Resources.EMDDUMoveMailboxDefault)
			);
		}
	}
}
