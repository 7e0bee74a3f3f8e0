using System;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Defines the bitmap values for defining type of user.
	/// </summary>
	[FlagsAttribute]
	public enum USER_TYPE : short
	{ 
		adUnspecified                   = 0x0,
		adUser                          = 0x1,
		adDistributionGroup             = 0x1 << 1,
		/// <summary>
		/// 0x3 is adUser | adDistributionGroup, so use == to test it and not HasFlag.
		/// </summary>
		adPublicFolder                  = 0x3,
		adSecurityGroup                 = 0x4
	}
}
