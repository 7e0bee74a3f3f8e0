namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The texts of LicenseTextResources under the names the hosted product keys page gives them.
	/// </summary>
	internal enum LicenseTextResourcesEnum
	{
		BtnAddProductKey = LicenseTextResources.TextIDAddNewProductKey,
		LblBuyProductKey = LicenseTextResources.TextIDBuyNewProductKey,
		LblBuyProductKeyDescription = LicenseTextResources.TextIDBuyNewProductKeyDescription,
		PlcPellaLorMailboxInfoTitle = LicenseTextResources.TextIDPellaLor,
		PlcVIRUSfighterMailboxInfoTitle = LicenseTextResources.TextIDVIRUSfighter,
		PlcMailboxInfoLicTot = LicenseTextResources.TextIDMailboxesAllowedWithActiveProductKeys,
		PlcMailboxInfoMailboxesTot = LicenseTextResources.TextIDActiveMailboxesFiltered,
		PlcMailboxInfoMailboxesUnusedTot = LicenseTextResources.TextIDUnusedAllowedMailboxesWithActiveProductKeys,
		PlcMailboxInfoMailboxesUnas = LicenseTextResources.TextIDMailboxesNotFiltered,
		LblStatusKeyInUse = LicenseTextResources.TextIDProductKeyInUse,
		LblStatusKeyReserved = LicenseTextResources.TextIDProductKeyReserved,
		LblStatusKeyExpired = LicenseTextResources.TextIDProductKeyExpired,
		LblStatusDescription = LicenseTextResources.TextIDStatusFlagDescription,
		PageTitle = LicenseTextResources.TextIDPageTitle,
		PageDescription = LicenseTextResources.TextIDPageDescription,
		LnkShowSolutionLicense = LicenseTextResources.TextIDSolutionLicenseTitle
	}
}
