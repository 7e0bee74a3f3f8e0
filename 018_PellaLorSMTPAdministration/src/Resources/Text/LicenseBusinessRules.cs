using System;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The licence texts (LicenseTextResources) of the solution licence dialog's actions.
	/// </summary>
	internal enum LicenseBusinessRules
	{
		AddNew = LicenseTextResources.TextIDAddNewProductKey
	}
}
