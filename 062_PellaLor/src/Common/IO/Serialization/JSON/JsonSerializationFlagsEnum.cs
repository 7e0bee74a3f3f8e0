using System;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Flags that widen what a <see cref="JsonWriter"/> writes.
	/// </summary>
	[Flags]
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum JsonSerializationFlagsEnum
	{
		/// <summary>
		/// The writer's own rules.
		/// </summary>
		NONE = 0,

		/// <summary>
		/// A zero, false or empty value counts as assigned: an attribute created with
		/// serializeDefault false is still written unless its value is null.
		/// </summary>
		ZEROS_TREAT_AS_ASSIGNED_PROPERTIES = 1,

		/// <summary>
		/// Long values (file contents, large arrays) are written in full. The writer never
		/// shortens a value, so the flag only states that the caller relies on this.
		/// </summary>
		WRITE_LENGTHY_PROPERTIES = 2
	}
}
