using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Type surrogate for fast serialization, enabling you to serialize 
	/// another type.
	/// </summary>
	[ComVisible(false)]
	public interface IFastSerializationTypeSurrogate
	{
		/// <summary>
		/// Boolean indicating if the type is supported
		/// </summary>
		bool SupportsType(Type type);
		
		/// <summary>
		/// Serialize the value
		/// </summary>
		void Serialize(SerializationWriter writer, object value);
		
		/// <summary>
		/// Deserialize to type
		/// </summary>
		object Deserialize(SerializationReader reader, Type type);
	}
}
