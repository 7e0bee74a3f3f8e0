using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IIS.W3C.Microsoft_Web_Administration
{
	/// <summary>
	/// Managed pipeline mode enum
	/// </summary>
	[ComVisible(false)]
	internal enum ManagedPipelineMode
	{
		/// <summary>
		/// Integrated mode
		/// </summary>
		Integrated = 0,
		
		/// <summary>
		/// Classic mode
		/// </summary>
		Classic = 1,
	}
}
