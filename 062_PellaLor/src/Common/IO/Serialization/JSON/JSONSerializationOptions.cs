using System;

namespace PellaLor.Common.IO.Serialization.JSON
{
	/// <summary>
	/// Options of <see cref="JSONSerializerConfiguration"/> for the shape of the written JSON.
	/// </summary>
	[Flags]
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum JSONSerializationOptions
	{
		/// <summary>
		/// No option.
		/// </summary>
		None = 0,

		/// <summary>
		/// Every object written as an element of an array starts with an "InternalIndex"
		/// attribute that holds its zero-based position in the array.
		/// </summary>
		AppendInternalIndex = 1,

		/// <summary>
		/// Every object written through <see cref="IJSONWritableObjectWithSurrogate"/> carries the
		/// name of its type, not only those written in place of an abstract declared type.
		/// </summary>
		SurrogateMode = 2
	}
}
