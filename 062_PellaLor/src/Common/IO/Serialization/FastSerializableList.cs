using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// A List&lt;T&gt; that serializes itself with the PellaLor fast serialization: the item count,
	/// then every item through SerializationWriter.WriteObject, so the items keep their own types.
	/// Inheritors that hold more data override SerializeObjectData and DeserializeObjectData and
	/// call the base methods first.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FastSerializableList<T> : List<T>, IFastSerializableObject
	{
		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public FastSerializableList()
		{
		}

		/// <summary>
		/// Creates an empty list with room for capacity items.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		public FastSerializableList(int capacity)
			: base(capacity)
		{
		}

		/// <summary>
		/// Creates a list holding the items of the collection.
		/// </summary>
		/// <param name="collection">The items to copy.</param>
		public FastSerializableList(IEnumerable<T> collection)
			: base(collection)
		{
		}

		/// <summary>
		/// Creates the list from what SerializeObjectData wrote to the reader.
		/// </summary>
		/// <param name="reader">The reader positioned at the list data.</param>
		public FastSerializableList(SerializationReader reader)
		{
			DeserializeObjectData(reader);
		}

		/// <summary>
		/// Constructor for formatter serialization: reads the byte array that GetObjectData stored
		/// under the key "_".
		/// </summary>
		/// <param name="info">Serialization Information</param>
		/// <param name="context">Streaming Context</param>
		protected FastSerializableList(SerializationInfo info, StreamingContext context)
		{
			SerializationReader reader = null;

			try
			{
				reader = new SerializationReader(info.GetValue("_", typeof(byte[])) as byte[]);
				DeserializeObjectData(reader);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
			}
		}

		/// <summary>
		/// Writes the item count and then every item with WriteObject.
		/// </summary>
		/// <param name="writer">The writer to serialize to.</param>
		public virtual void SerializeObjectData(SerializationWriter writer)
		{
			writer.Write(Count);
			for (int i = 0, count = Count; i != count; i++)
			{
				writer.WriteObject(this[i]);
			}
		}

		/// <summary>
		/// Replaces the items of the list by the items that SerializeObjectData wrote.
		/// </summary>
		/// <param name="reader">The reader to deserialize from.</param>
		public virtual void DeserializeObjectData(SerializationReader reader)
		{
			Clear();

			int count = reader.ReadInt32();
			if (Capacity < count)
			{
				Capacity = count;
			}

			for (int i = 0; i != count; i++)
			{
				Add((T)reader.ReadObject());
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
		/// Register surrogate for this list type
		/// </summary>
		public virtual void RegisterSerializationSurrogate()
		{
			SerializationWriter.TypeSurrogates.Add(new FastSerializableObjectFastSerializationTypeSurrogate(GetType()));
		}
	}
}
