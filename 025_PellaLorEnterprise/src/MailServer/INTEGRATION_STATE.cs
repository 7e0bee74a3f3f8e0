using System;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Defines the bitmap values for for the state of the exchange integrator.
	/// </summary>
	[FlagsAttribute]
	public enum INTEGRATION_STATE : ushort
	{ 
		None          = 0x0,					
		Integrating   = 0x1,					
		Integrated    = 0x1 << 1,					
		/// <summary>
		/// 0x3 is Integrating | Integrated, so HasFlag(Integrating) is also true while removing.
		/// Compare with == to tell the states apart.
		/// </summary>
		RemovingIntegration = 0x3,					
	}
}
