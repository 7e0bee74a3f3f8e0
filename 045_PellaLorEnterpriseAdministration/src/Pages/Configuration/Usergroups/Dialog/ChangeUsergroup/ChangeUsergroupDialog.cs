namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog.ChangeUsergroup
{
	using System;

	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common.UserDirectory;
	using PellaLor.Common.Web.Administration;
	using PellaLor.Common.Web.Administration.Client;
	using PellaLor.Enterprise.Administration.Controls;
	using PellaLor.Enterprise.Administration.Resources.Text;
	using PellaLor.Enterprise.Administration.Dialogs;

	/// <summary>
	/// Change usergroup dialog
	/// </summary>
	public sealed class ChangeUsergroupDialog : EnterpriseDialogHandler
	{
		/// <summary>
		/// Creates an instance of this class
		/// </summary>
		public ChangeUsergroupDialog() : base("changeusergroup")
		{
		}

		/// <summary>
		/// Requires authentication
		/// </summary>
		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the required security type
		/// </summary>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				// Only system administrators may open this dialog, although the changeusergroup
				// web method also accepts lower roles.
				return SecurityTypeEnum.SystemAdministrator;
			}
		}
						
		/// <summary>
		/// Initializes dialog title template first time it is being used
		/// </summary>
		/// <param name="languageID">Language ID</param>
		/// <returns>Title template</returns>
		protected override string InitializeTitleTemplate(Int32 languageID)
		{
			return EnterpriseModalDialogChangeUsergroupTextResources.GetText(languageID, 0);
		}

		/// <summary>
		/// Initializes dialog footer template first time it is being used
		/// </summary>
		/// <param name="languageID">Language ID</param>
		/// <returns>Footer template</returns>
		protected override string InitializeFooterTemplate(Int32 languageID)
		{
			// The site-btn-save and site-btn-cancel classes are presumably the hooks client script
			// uses to find the buttons.
			return
		"<div class='modal-footer'>" +
			"<button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrases.Save) + "</button>" +
			"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button>" +
		"</div>"
				;
		}

		/// <summary>
		/// Post process content template
		/// </summary>
		/// <param name="dialogTemplate">Template</param>
		/// <param name="languageID">LanguageID</param>
		/// <returns>Template</returns>
		protected override string PostProcessContentTemplate(string dialogTemplate, Int32 languageID)
		{
			// The template's {0} takes text 2 and {1} takes text 1, so the order matters; literal
			// braces in the template would have to be doubled.
			return String.Format(dialogTemplate,
				EnterpriseModalDialogChangeUsergroupTextResources.GetText(languageID, 2),
				EnterpriseModalDialogChangeUsergroupTextResources.GetText(languageID, 1)
				);
		}
	}
}
