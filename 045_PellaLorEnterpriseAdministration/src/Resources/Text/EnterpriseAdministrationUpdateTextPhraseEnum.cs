namespace PellaLor.Enterprise.Administration.Resources.Text
{
	/// <summary>
	/// The texts of the enterprise administration's legacy product update dialog (ModalDialogConfigureProductUpdate) under the names it gives them: each
	/// is the text ID of <see cref="EnterpriseAdministrationUpdateTextResources"/> it reads (the captions of the product, of
	/// its initiation types and of the update times that follow them).
	/// </summary>
	internal enum EnterpriseAdministrationUpdateTextPhraseEnum
	{
		CONFIGURE_PRODUCT_UPDATE = EnterpriseAdministrationUpdateTextResources.TextIDConfigureProductUpdate,
		CHECK_FOR_UPDATE = EnterpriseAdministrationUpdateTextResources.TextIDCheckForUpdate,
		UPDATE_PRODUCT_COLON = EnterpriseAdministrationUpdateTextResources.TextIDProductUpdate,
		UPDATE_SCHEDULE_COLON = EnterpriseAdministrationUpdateTextResources.TextIDUpdateType,
		PERFORM_UPDATE_AT_COLON = EnterpriseAdministrationUpdateTextResources.TextIDUpdateSchedule
	}
}
