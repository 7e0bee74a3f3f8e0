using System.Runtime.InteropServices;

namespace PellaLor.Common
{
	/// <summary>
	/// An enumeration type with 1:1 relation to an integer 
	/// </summary>
	[ComVisible(false)]
	public class IntEnum : ExEnum<int>
	{
		/// <summary>
		/// Equality and hashing come from ExEnum and compare the integer value only.
		/// </summary>
		protected IntEnum(int value, string description)
			: base(value, description)
		{
		}
	}
}
