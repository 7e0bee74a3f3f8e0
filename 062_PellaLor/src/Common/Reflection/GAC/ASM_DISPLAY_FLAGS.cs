using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// Parts that IAssemblyName.GetDisplayName puts into the display name (values of fusion.h)
	/// </summary>
	[ComVisible(false), Flags()]
	internal enum ASM_DISPLAY_FLAGS
	{
		/// <summary>
		/// Version=...
		/// </summary>
		ASM_DISPLAYF_VERSION = 0x01,

		/// <summary>
		/// Culture=...
		/// </summary>
		ASM_DISPLAYF_CULTURE = 0x02,

		/// <summary>
		/// PublicKeyToken=...
		/// </summary>
		ASM_DISPLAYF_PUBLIC_KEY_TOKEN = 0x04,

		/// <summary>
		/// processorArchitecture=...
		/// </summary>
		ASM_DISPLAYF_PROCESSORARCHITECTURE = 0x20,

		/// <summary>
		/// Retargetable=...
		/// </summary>
		ASM_DISPLAYF_RETARGET = 0x80,
	}
}
