using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for UpdateProductTypeEnum.
	/// </summary>
	[Serializable()]
	public enum UpdateProductTypeEnum : sbyte
	{
		/// <summary>
		/// NONE is -1, so the default value 0 means SEM.
		/// </summary>
		NONE = -1,
		SEM  =  0,
		Core =  1,
		OWA  =  2
	}
}
