using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Defines which kinds of releases that can be updated to.
	/// </summary>
	[Serializable()]
	public enum UpdateTypeEnum : sbyte {NONE = -1, Release, ReleaseCanditate, Beta}
}
