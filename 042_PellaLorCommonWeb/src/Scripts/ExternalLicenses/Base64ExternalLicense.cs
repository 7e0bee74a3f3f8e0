/*
 * Supplies a fixed attribution string for base64.js, in which the |BR| marker separates its two
 * sentences.
 */
using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.ExternalLicenses
{
	public struct Base64ExternalLicense :IExternalLicense
	{
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Only internal")]
		public string LicenseText
		{
			get { return "This product uses base64.js|BR|base64.js is Copyright (c) David Chambers and licensed under Apache 2.0"; }
		}
	}
}
