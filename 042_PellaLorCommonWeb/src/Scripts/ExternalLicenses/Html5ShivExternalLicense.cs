using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.ExternalLicenses
{
	/// <summary>
	/// Fixed notice for the bundled html5shiv script. The |BR| token is part of the returned text.
	/// </summary>
	public struct Html5ShivExternalLicense : IExternalLicense
	{
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Only internal")]
		public string LicenseText
		{
			get { return "This product uses html5shiv|BR|html5shiv is Copyright (c) 2014 Alexander Farkas (aFarkas) and licensed under MIT"; }
		}
	}
}
