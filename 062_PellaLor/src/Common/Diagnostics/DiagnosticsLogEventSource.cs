using System.Runtime.InteropServices;

namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// Summary description for DiagnosticsLogEventSource.
	/// </summary>
	[ComVisible(false)]
	public static class DiagnosticsLogEventSource
	{
        /// <summary>
        /// Copied once when the type is initialized; later changes to
        /// WhitelabelConfiguration.EventSource are not seen here.
        /// </summary>
        public static string EventSource = WhitelabelConfiguration.EventSource;
	}
}
