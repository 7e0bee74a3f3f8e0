/*
 * Configuration dialog for the signature policy action. It passes the key "signature" to its base
 * dialog and reports one module GUID. It builds its title and fills its content template with
 * localized texts from SignaturePolicyActionTextResource, in the current language.
 */
using System;

using PellaLor.Common.Policy.PolicyAction.Signature;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Common.Web.Plugins.PolicyActions.Signature.Web
{
	public sealed class SignaturePolicyActionDialog<TREQUESTCONTEXT> : PolicyActionConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SignaturePolicyActionDialog{TREQUESTCONTEXT}"/> class
		/// </summary>
		public SignaturePolicyActionDialog()
			: base("signature")
		{ }
		#endregion //Constructors

		#region Properties
		/// <summary>
		/// Returns global unique identifiers
		/// </summary>
		/// <returns> Global unique identifiers |AEF1D070-E678-42A4-A241-14501B9FE2EA| </returns>
		public override Guid[] ModuleGuids
		{
			// Builds a new array on every read, so a caller changing the returned array cannot
			// affect later reads.
			get { return new Guid[] { new Guid("{AEF1D070-E678-42A4-A241-14501B9FE2EA}") }; }
		}
		#endregion //Properties

		#region Protected methods
		/// <summary>
		/// Returns the localized dialog title
		/// </summary>
		protected override string InitializeTitleTemplate(int languageID)
		{
			// The title is the module full name, with the partner short name already filled in.
			return SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Fills the dialog template with the localized texts
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Argument order fixes the template placeholders: {0} HTML title, {1} plain title, {2}
			// OK, {3} combined description, {4} apply label, {5} dialog title, {6} help text. The
			// template must use no index above {6}, and any literal braces must be doubled, or
			// string.Format throws FormatException.
			return
				string.Format(
					dialogTemplate,
					SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDHtmlSignature),
					SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDPlainSignature),
					CommonPhrases.GetText(languageID, CommonPhrases.TextIDOk),
					SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDSignatureDescription),
					SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDApplySignature),
					InitializeTitleTemplate(languageID),
					SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDHelpDescription));
		}
		#endregion //Protected methods
	}
}
