using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.ExternalLicenses
{
	/// <summary>
	/// Fixed notice for the bundled respond.js script. The |BR| token is part of the returned text.
	/// </summary>
	public struct RespondJSExternalLicense : IExternalLicense
	{
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Only internal")]
		public string LicenseText
		{
			get { return "This product uses respond.js|BR|respond.js is Copyright (c) 2012 Scott Jehl and licensed under MIT"; }
		}
	}
}
