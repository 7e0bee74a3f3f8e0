namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources
{
	using System.Resources;

	// @@ START NO FXCOP @@
	#pragma warning disable 1591

	internal static class ResourcePathDefinitions
	{
		// Prefix for each resource definition.
		// @@PREFIX@@

		// @@Generated code start@@

		// Individual resource paths.
		// @@MoveToFolder.Images.Web.lock_open_16x16@@
		internal const string MoveToFolder_Images_Web_LockOpen_16x16 = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.lock_open_16x16.png";
		// @@MoveToFolder.Images.Web.document_view_16x16@@
		internal const string MoveToFolder_Images_Web_Document_View_16x16 = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.document_view_16x16.png";
		// @@MoveToFolder.Images.Web.garbage_16x16@@
		internal const string MoveToFolder_Images_Web_Garbage_16x16 = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.garbage_16x16.png";
		// @@MoveToFolder.Images.Web.SecurityInformation.gif@@
		internal const string MoveToFolder_Images_Web_SecurityInformation = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.SecurityInformation.gif";
		// @@MoveToFolder.Images.Web.CheckboxUnchecked.gif@@
		internal const string MoveToFolder_Images_Web_CheckboxUnchecked = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.CheckboxUnchecked.gif";
		// @@MoveToFolder.Images.Web.CheckboxChecked.gif@@
		internal const string MoveToFolder_Images_Web_CheckboxChecked = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.CheckboxChecked.gif";
		// @@MoveToFolder.Images.Web.hasAttachments.gif@@
		internal const string MoveToFolder_Images_Web_HasAttachment = "PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Resources.Images.Web.hasAttachments.gif";
		// @@Generated code end@@
	} // ResourcePathDefinitions
} // namespace PellaLor

// @@ END NO FXCOP @@
#pragma warning restore 1591
