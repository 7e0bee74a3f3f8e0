using PellaLor.Common.IO.Serialization;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Exchange.Plugin namespace
/// </summary>
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	#region IOWACommand interface

	/// <summary>
	/// Base contract for toolbar commands passed over IPC. ConvertVersion may return this same
	/// instance, and throws ArgumentException for a version it cannot convert to.
	/// </summary>
	[ComVisible(false)]
	public interface IOWACommand : IFastSerializableObject
	{
		/// <summary>
		/// Method to "upgrade" the IOWACommand to another version
		/// </summary>
		/// <param name="newCommandVersion">The new version to upgrade the IOWACommand to</param>
		/// <returns>returns the upgraded IOWACommand. Or the same object.</returns>
		/// <exception cref="System.ArgumentException" />
		IOWACommand ConvertVersion(uint newCommandVersion);
	}

	#endregion
}
