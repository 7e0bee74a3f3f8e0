using System;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// Kind of a product update; the flags combine.
	/// </summary>
	[Flags]
	public enum ProductUpdateTypeEnum
	{
		Unknown = 0,
		/// <summary>Updates the product itself.</summary>
		Product = 1,
		/// <summary>The update should be installed at once.</summary>
		Critical = 2,
		/// <summary>Installing the update restarts the service.</summary>
		RequireRestart = 4,
		/// <summary>The update is a Windows Installer package.</summary>
		WinMSI = 8
	}
}
