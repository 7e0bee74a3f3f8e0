/*
 * Registration result codes: 0 on success, 1 after an exception.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Toolbar.OWA.Windows.Applications
{
	[ComVisible(false)]
	internal static class RegistrationErrorCodes
	{
		internal const int Success = 0;
		internal const int ExceptionThrown = 1;
	}
}
