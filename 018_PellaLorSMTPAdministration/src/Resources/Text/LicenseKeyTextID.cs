using System;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The licence texts (LicenseTextResources) under the names the add-product-key dialog gives them.
	/// </summary>
	internal static class LicenseKeyTextID
	{
		internal const int ModalDialogAddProductKeyCaption = LicenseTextResources.TextIDProductKeyAddProductKey;
		internal const int ModalDialogAddProductKeyTextAdd = LicenseTextResources.TextIDAddNewProductKey;
		internal const int ModalDialogAddProductKeyPrefaceProductType = LicenseTextResources.TextIDTypeOfProductKey;
		internal const int ModalDialogAddProductKeyPreface = LicenseTextResources.TextIDEnterTheProductKeyInTheFieldsBelow;
		internal const int InformationHowToGetProductKey = LicenseTextResources.TextIDBuyNewProductKey;
		internal const int InformationHowToGetProductKeyInformation = LicenseTextResources.TextIDBuyNewProductKeyDescription;
		internal const int ModalDialogAddProductKeyMessageBoxTitle = LicenseTextResources.TextIDCouldNotAddProductKey;
	}
}
