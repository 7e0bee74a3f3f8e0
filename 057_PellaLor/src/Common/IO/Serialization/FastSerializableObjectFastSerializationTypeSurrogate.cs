namespace PellaLor.Common.IO.Serialization
{
	using System;

	/// <summary>
	///   TypeSurrogate that can handle objects that support the IFastSerializable interface
	/// </summary>
	public sealed class FastSerializableObjectFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
	{
		/// <summary>
		/// Nothing checks that this type implements IFastSerializableObject; if it does not, the
		/// "as" casts yield null and the calls throw NullReferenceException.
		/// </summary>
		private readonly Type _fastSerializableObjectType;

		/// <summary>
		///   Initializes a new instance of the FastSerializableObjectFastSerializationTypeSurrogate class.
		///   TypeSurrogate that can handle objects that support the IFastSerializable interface
		/// </summary>
		public FastSerializableObjectFastSerializationTypeSurrogate(Type fastSerializableObjectType)
		{
			_fastSerializableObjectType = fastSerializableObjectType;	
		}

		/// <summary>
		///   Determines whether the surrogate supports the specified type.
		/// </summary>
		/// <param name = "type">The type.</param>
		/// <returns>
		///   <c>true</c> if the surrogate supports the specified type; otherwise, <c>false</c>.
		/// </returns>
		public bool SupportsType(Type type)
		{
			// Equality, not assignability, so one surrogate covers exactly one concrete type;
			// register one per type.
			return (type == _fastSerializableObjectType);
		}

		/// <summary>
		///   Serializes the specified writer.
		/// </summary>
		/// <param name = "writer">The writer.</param>
		/// <param name = "value">The value.</param>
		public void Serialize(SerializationWriter writer, Object value)
		{
			// The match is exact: a subclass or other implementer of IFastSerializableObject is
			// refused, even though the interface call would work on it.
			if (value.GetType() == _fastSerializableObjectType)
			{
				(value as IFastSerializableObject).SerializeObjectData(writer);
			}
			else
			{
				throw new InvalidOperationException(String.Format("{0} does not support Type: {1}",
				                                                  GetType(),
				                                                  value.GetType()));
			}
		}

		/// <summary>
		///   Deserializes the specified reader.
		/// </summary>
		/// <param name = "reader">The reader.</param>
		/// <param name = "type">The type.</param>
		/// <returns></returns>
		public Object Deserialize(SerializationReader reader, Type type)
		{
			if (type == _fastSerializableObjectType)
			{
			    // Activator.CreateInstance(Type) needs a public parameterless constructor on the
			    // handled type; without one it throws before any data is read, leaving the reader
			    // at its current position.
			    var ret = Activator.CreateInstance(type);
                (ret as IFastSerializableObject).DeserializeObjectData(reader);
				return ret;
			}
		
			throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", 
															  GetType(), 
															  type));
		}
	}
}
