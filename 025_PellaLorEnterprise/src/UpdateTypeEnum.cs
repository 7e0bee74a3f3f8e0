using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for UpdateTypeEnum.
	/// </summary>
	[Serializable()]
	public enum UpdateTypeEnum : sbyte
	{
		/// <summary>
		/// NONE is -1, so default(UpdateTypeEnum) is Release.
		/// </summary>
		NONE =  -1,
		Release = 0,
		ReleaseCanditate = 1,
		Beta = 2
	}
}
