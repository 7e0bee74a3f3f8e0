/*
 * Empty internal struct given a fixed 60-byte, byte-packed explicit layout.
 */
using System.Runtime.InteropServices;

namespace PellaLor.SMTP.Datatypes
{
	[StructLayout(LayoutKind.Explicit, Pack=1, Size=60)] 
	internal struct GuidMapData
	{
	}
}
