using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Toolbar.OWA.Windows.Applications
{
	/// <summary>
	/// Error codes which can be returned from RegisterSEMOWAService
	/// </summary>
	[ComVisible(false)]
	internal static class RegistrationErrorCodes
	{
		/// <summary>
		/// The command was succesful
		/// </summary>
		internal const int Success = 0;

		/// <summary>
		/// An unspecified error
		/// </summary>
		internal const int ExceptionThrown = 1;
		
		
	}
}
