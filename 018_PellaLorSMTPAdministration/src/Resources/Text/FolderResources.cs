using System;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The licence texts (LicenseTextResources) that the solution licence dialog shows as its title.
	/// </summary>
	internal enum FolderResources
	{
		LicenseDetailInformation = LicenseTextResources.TextIDSolutionLicenseTitle
	}
}
