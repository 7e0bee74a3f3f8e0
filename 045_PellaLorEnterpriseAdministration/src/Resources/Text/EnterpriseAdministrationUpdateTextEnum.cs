namespace PellaLor.Enterprise.Administration.Resources.Text
{
	/// <summary>
	/// The texts of the update page and its dialogs, under the names the page, the dialogs and the update web
	/// methods give them: each is the text ID of <see cref="EnterpriseAdministrationUpdateTextResources"/> it reads.
	/// </summary>
	internal enum EnterpriseAdministrationUpdateTextEnum
	{
		/// <summary>The help text of the configure-update dialog: how updates can be scheduled or run by hand.</summary>
		EnterpriseDialogConfigureUpdateDialogHelp = EnterpriseAdministrationUpdateTextResources.TextIDWorkspaceDescription,

		/// <summary>The title of the configure-update dialog.</summary>
		EnterpriseDialogConfigureUpdateDialogTitle = EnterpriseAdministrationUpdateTextResources.TextIDConfigureProductUpdate,

		/// <summary>The check-for-update button (and the update dialog's title).</summary>
		EnterpriseDialogConfigureUpdateCheckForUpdateButton = EnterpriseAdministrationUpdateTextResources.TextIDCheckForUpdate,

		/// <summary>The caption of the update times that follow the initiation types in the configure-update dialog.</summary>
		EnterpriseDialogConfigureUpdateRetriceStatisticsText = EnterpriseAdministrationUpdateTextResources.TextIDUpdateSchedule,

		/// <summary>The install button of the update dialog.</summary>
		EnterpriseDialogUpdateEngineInstallButton = EnterpriseAdministrationUpdateTextResources.TextIDInstallUpdate,

		/// <summary>The answer of a check that found no update.</summary>
		EnterpriseDialogUpdateEngineCheckMessageUpdateNotFound = EnterpriseAdministrationUpdateTextResources.TextIDNoUpdateIsAvailable,

		/// <summary>The title shown while an update runs.</summary>
		EnterpriseDialogUpdateEngineUpdateInProgressTitle = EnterpriseAdministrationUpdateTextResources.TextIDUpdateInProgress,

		/// <summary>The text shown while an update runs (its link keeps {0} for the address of the page to reload).</summary>
		EnterpriseDialogUpdateEngineUpdateInProgressMessage = EnterpriseAdministrationUpdateTextResources.TextIDUpdateInProgressDescription,

		/// <summary>The update page's text for a module whose update was found.</summary>
		EnterprisePageUpdateEngineUpdateFound = EnterpriseAdministrationUpdateTextResources.TextIDUpdateFound,

		/// <summary>The update page's action that opens the configure-update dialog.</summary>
		EnterprisePageUpdateEngineConfigureAction = EnterpriseAdministrationUpdateTextResources.TextIDConfigureProductUpdate
	}
}
