using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.ExternalLicenses
{
	/// <summary>
	/// Fixed notice for the bundled bootstrap-wysiwyg script. The |BR| token is part of the
	/// returned text.
	/// </summary>
	public struct BootstrapWysiwygExternalLicense : IExternalLicense
	{
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Only internal")]
		public string LicenseText
		{
			get { return "This product uses bootstrap-wysiwyg|BR|bootstrap-wysiwyg is Copyright (c) 2013 Damjan Vujnovic, David de Florinier, Gojko Adzic and licensed under MIT"; }
		}
	}
}
