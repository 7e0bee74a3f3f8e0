using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Defines which products that can be updated.
	/// </summary>
	[Serializable()]
		public enum UpdateProductTypeEnum : sbyte {NONE = -1, SEM, Core, OWA}
}
