using System;

namespace PellaLor.Enterprise.Data
{
	/// <summary>
	/// Summary description for SERIALKEY_TYPE.
	/// </summary>
	[Flags()]
	public enum SERIALKEY_TYPE : ushort
	{
		adPellaLorKey = 1 << 0,
		/// <summary>
		/// Here VIRUSfighter is 2, but in PRODUCTKEY_TYPE it is 8; the two enums do not share
		/// values.
		/// </summary>
		adVIRUSfighterKey = 1 << 1
	}
}
