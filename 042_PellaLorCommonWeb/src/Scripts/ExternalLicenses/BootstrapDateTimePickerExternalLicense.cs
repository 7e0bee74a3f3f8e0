using System.Diagnostics.CodeAnalysis;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.ExternalLicenses
{
	/// <summary>
	/// Fixed notice for the bundled bootstrap-datetimepicker script. The |BR| token is part of the
	/// returned text.
	/// </summary>
	public struct BootstrapDateTimePickerExternalLicense : IExternalLicense
	{
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Only internal")]
		public string LicenseText
		{
			get { return "This product uses bootstrap-datetimepicker|BR|bootstrap-datetimepicker is Copyright (c) 2015 Jonathan Peterson (@Eonasdan) and licensed under MIT"; }
		}
	}
}
