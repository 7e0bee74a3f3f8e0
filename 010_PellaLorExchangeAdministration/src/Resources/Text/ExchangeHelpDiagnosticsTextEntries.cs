namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// The names the older diagnostics page (pageHelpDiagnostics) gives the texts of
	/// <see cref="ExchangeHelpDiagnosticsTextResources"/>.
	/// </summary>
	internal enum ExchangeHelpDiagnosticsTextEntries
	{
		TestSpamMailHeader = ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpam,
		TextTestSpamMailReceiverChooseExistingUserButton = ExchangeHelpDiagnosticsTextResources.TextIDChooseExistingUser,
		TextTestSpamMailReceiverSendTestSpamButton = ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpamEmail,
		TextTestSpamMailReceiverDescription = ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpamDescription,
		ErrorTextTestSpamMailMessageNoReceiver = ExchangeHelpDiagnosticsTextResources.TextIDPleaseChooseAValidMailbox,
		ErrorTextTestSpamMailMessageUserNotMailbox = ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpamNotFilterEnabled,
		TextTestSpamMailDialogSendResult = ExchangeHelpDiagnosticsTextResources.TextIDTestSPAMEmailSentToEmailAddress,
		ExchangeInformationInstalledHeader = ExchangeHelpDiagnosticsTextResources.TextIDExchangeDiagnostics,
		TabSpecificInstalledVersionInformationHeader = ExchangeHelpDiagnosticsTextResources.TextIDVersionInformation,
		RecommendedActions = ExchangeHelpDiagnosticsTextResources.TextIDRecommendedActions,
		UpdateSeriesTab = ExchangeHelpDiagnosticsTextResources.TextIDStepNumberOfNumber,
		ExchangeReleaseHistoryHeader = ExchangeHelpDiagnosticsTextResources.TextIDReleaseHistory,
		RecommendedActions_UpToDate = ExchangeHelpDiagnosticsTextResources.TextIDNoActionsRequired,
		UpdateSeriesTab_Update = ExchangeHelpDiagnosticsTextResources.TextIDDownloadAndInstallTheFollowingUpdate,
		Updates_Required = ExchangeHelpDiagnosticsTextResources.TextIDRequiresManualDownloadAndInstallation,
		Updates_Optional = ExchangeHelpDiagnosticsTextResources.TextIDCanBeUpdatedUsingMicrosoftUpdate,
		RecommendedActions_Updates = ExchangeHelpDiagnosticsTextResources.TextIDRecommendedActionsDescription
	}
}
