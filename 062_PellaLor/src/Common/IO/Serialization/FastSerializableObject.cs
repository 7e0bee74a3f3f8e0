using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// FastSerializableObject
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class FastSerializableObject : IFastSerializableObject, ISerializable
	{
		/// <summary>
		/// Writes the state of this PellaLor.Common.Serialization.FastSerializable object to the byte array
		/// represented by the PellaLor.Common.Serialization.SerializationWriter object.
		/// </summary>
		/// <param name="writer">PellaLor.Common.Serialization.SerializationWriter that contains all fields and data for this PellaLor.Common.Serialization.FastSerializable
		/// object.</param>
		public abstract void SerializeObjectData(SerializationWriter writer);

		/// <summary>
		/// Initializes a new instance of the PellaLor.Common.Serialization.FastSerializable object from the specified PellaLor.Common.Serialization.SerializationReader
		/// argument.
		/// </summary>
		/// <param name="reader">PellaLor.Common.Serialization.SerializationReader that contains all fields and data for this PellaLor.Common.Serialization.FastSerializable
		/// object.</param>
		public abstract void DeserializeObjectData(SerializationReader reader);

		#region Formatter serialization support

		/// <summary>
		/// Constructor
		/// </summary>
		protected FastSerializableObject()
		{
		}

		/// <summary>
		/// Constructor that fills the new instance from a reader through DeserializeObjectData.
		/// </summary>
		/// <param name="reader">Reader positioned at the data that SerializeObjectData wrote.</param>
		protected FastSerializableObject(SerializationReader reader)
		{
			DeserializeObjectData(reader);
		}

		/// <summary>
		/// Constructor fro Formatter serialization support.
		/// </summary>
		/// <param name="info">Serialization Information</param>
		/// <param name="context">Streaming Contect</param>
		protected FastSerializableObject(SerializationInfo info, StreamingContext context)
		{
			SerializationReader reader = null;

			try
			{
				// The whole object travels as one byte array under the key "_" written by
				// GetObjectData. Derived types need a matching (SerializationInfo,
				// StreamingContext) constructor that chains to this one.
				reader = new SerializationReader(info.GetValue("_", typeof(byte[])) as byte[]);
				// This runs inside the base constructor, so derived field initializers have
				// already run but derived constructor bodies have not.
				DeserializeObjectData(reader);
			}
			finally
			{
				// The reader is closed even if DeserializeObjectData throws.
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
			}
		}

		/// <summary>
		/// Get Object Data for Formatter serialization.
		/// </summary>
		/// <param name="info">Serialization Information.</param>
		/// <param name="context">Streaming Context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			using (SerializationWriter writer = new SerializationWriter(1024))
			{
				SerializeObjectData(writer);
				// The key "_" must match the one read by the deserialization constructor.
				info.AddValue("_", writer.ToArray());
			}
		}

		/// <summary>
		/// Register surrogate for this FastSerializableObject
		/// </summary>
		public virtual void RegisterSerializationSurrogate()
		{
			// Each call adds another surrogate to the shared static list. The surrogate matches
			// only this exact runtime type, not its subclasses.
			SerializationWriter.TypeSurrogates.Add(new FastSerializableObjectFastSerializationTypeSurrogate(GetType()));
		}

		#endregion Formatter serialization support
	}
}
