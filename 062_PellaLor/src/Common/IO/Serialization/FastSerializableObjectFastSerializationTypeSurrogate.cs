using System;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// FastSerializableObjectFastSerializationTypeSurrogate
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class FastSerializableObjectFastSerializationTypeSurrogate : IFastSerializationTypeSurrogate
	{
		private readonly Type _fastSerializableObjectType;

		/// <summary>
		/// Initializes a new instance of the FastSerializableObjectFastSerializationTypeSurrogate class.
		/// </summary>
		/// <param name="fastSerializableObjectType">FastSerializableObject type</param>
		public FastSerializableObjectFastSerializationTypeSurrogate(Type fastSerializableObjectType)
		{
			_fastSerializableObjectType = fastSerializableObjectType;
		}

		/// <summary>
		/// Returns true if the type is supported for serialization using this surrogate.
		/// </summary>
		/// <param name="type">The type which should possibly be serialized using this surrogate.</param>
		/// <returns></returns>
		public bool SupportsType(Type type)
		{
			// Exact type equality, so derived and base types are not matched.
			return (type == _fastSerializableObjectType);
		}

		/// <summary>
		/// Writes the specified value to the fast serialization writer.
		/// </summary>
		/// <param name="writer">The fast serialization writer.</param>
		/// <param name="value">The value which should be written.</param>
		public void Serialize(SerializationWriter writer, object value)
		{
			// Any other type throws InvalidOperationException, and a null value throws at GetType.
			if (value.GetType() == _fastSerializableObjectType)
			{
				(value as IFastSerializableObject).SerializeObjectData(writer);
			}
			else
			{
				throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", GetType(), value.GetType()));
			}
		}

		/// <summary>
		/// Deserializes a object from the specified reader.
		/// </summary>
		/// <param name="reader">The fast serialization reader.</param>
		/// <param name="type">The Type.</param>
		/// <returns></returns>
		public object Deserialize(SerializationReader reader, Type type)
		{
			if (type == _fastSerializableObjectType)
			{
				// The type needs a public parameterless constructor and must implement
				// IFastSerializableObject. The instance is created first and then filled from the
				// reader.
				object o = Activator.CreateInstance(type);
				(o as IFastSerializableObject).DeserializeObjectData(reader);

				return o;
			}

			// Throws for any type other than the one given to the constructor.
			throw new InvalidOperationException(String.Format("{0} does not support Type: {1}", GetType(), type));
		}
	}
}
