using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IIS.W3C
{
	/// <summary>
	/// The available modes for a IIS application pool
	/// </summary>
	[ComVisible(false)]
	public enum IISManagedPipelineModeEnum
	{
		/// <summary>
		/// Unknown mode
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Classic mode = IIS 6.0 compatible
		/// </summary>
		Classic = 1,

		/// <summary>
		/// Integrated mode = IIS 7.x unified pipeline
		/// </summary>
		Integrated = 2
	}
}
