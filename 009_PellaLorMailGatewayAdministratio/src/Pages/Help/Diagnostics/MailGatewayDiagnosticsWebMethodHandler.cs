using PellaLor.Enterprise.Administration.Pages.Help.Diagnostics;

namespace PellaLor.MailGateway.Administration.Pages.Help.Diagnostics {
	/// <summary>Implements the diagnostics web methods.</summary>
	internal sealed class MailGatewayDiagnosticsWebMethodHandler : EnterpriseDiagnosticsWebMethodHandler {
		#region Constructors

		/// <summary>Create an instance of this class.</summary>
		internal MailGatewayDiagnosticsWebMethodHandler() : base() {}
		
		#endregion
	}
}
