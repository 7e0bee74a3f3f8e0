using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.ExternalLicenses
{
	/// <summary>
	/// Fixed notice for the bundled jQuery script. The |BR| token is part of the returned text.
	/// </summary>
	public struct JQueryExternalLicense : IExternalLicense
	{
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Only internal")]
		public string LicenseText
		{
			get { return "This product uses jQuery|BR|jQuery is Copyright (c) 2008 John Resig and licensed under MIT"; }
		}
	}
}
