using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Writes values in the PellaLor fast serialization format; SerializationReader reads them back.
	/// Fixed size values (Int32, Boolean, Double ...) are written as BinaryWriter writes them.
	/// Strings, byte arrays and the other arrays and collections may be null: they start with a
	/// 7-bit encoded count plus one, where 0 stands for null.
	/// WriteObject writes a type code byte before the value, and a type once per writer as its
	/// assembly qualified name; later uses of the same type write its index only.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SerializationWriter : BinaryWriter
	{
		/// <summary>
		/// Shared by every writer and reader of the process; RegisterSerializationSurrogate adds to it.
		/// </summary>
		private static readonly List<IFastSerializationTypeSurrogate> _typeSurrogates = new List<IFastSerializationTypeSurrogate>();

		/// <summary>
		/// The types already written by this writer, with their index in the order of writing.
		/// </summary>
		private readonly Dictionary<Type, int> _typeTable = new Dictionary<Type, int>();

		/// <summary>
		/// Creates a writer over a new memory stream; ToArray returns what was written.
		/// </summary>
		/// <param name="capacity">The initial capacity of the memory stream in bytes.</param>
		public SerializationWriter(int capacity)
			: this(new MemoryStream(capacity))
		{
		}

		/// <summary>
		/// Creates a writer that writes straight to the given stream. Closing the writer closes the stream.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		public SerializationWriter(Stream stream)
			: base(stream, new UTF8Encoding(false))
		{
		}

		/// <summary>
		/// The surrogates which write and read types that do not serialize themselves. The first
		/// surrogate whose SupportsType returns true for a type is used for it.
		/// </summary>
		public static List<IFastSerializationTypeSurrogate> TypeSurrogates
		{
			get
			{
				return _typeSurrogates;
			}
		}

		/// <summary>
		/// Returns the first registered surrogate that supports the type, or null.
		/// </summary>
		internal static IFastSerializationTypeSurrogate FindSurrogate(Type type)
		{
			// Indexed loop, so a surrogate registered meanwhile on another thread does not break it.
			for (int i = 0; i < _typeSurrogates.Count; i++)
			{
				IFastSerializationTypeSurrogate surrogate = _typeSurrogates[i];
				if ((surrogate != null) && surrogate.SupportsType(type))
				{
					return surrogate;
				}
			}

			return null;
		}

		#region Strings, dates, GUIDs and byte arrays

		/// <summary>
		/// Writes a string, which may be null, as its UTF-8 length plus one and its UTF-8 bytes.
		/// </summary>
		/// <param name="value">The string to write.</param>
		public override void Write(string value)
		{
			if (value == null)
			{
				Write7BitEncodedInt(0);
				return;
			}

			byte[] bytes = Encoding.UTF8.GetBytes(value);
			Write7BitEncodedInt(bytes.Length + 1);
			base.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Writes a date with its kind (DateTime.ToBinary).
		/// </summary>
		/// <param name="value">The date to write.</param>
		public void Write(DateTime value)
		{
			base.Write(value.ToBinary());
		}

		/// <summary>
		/// Writes the 16 bytes of a GUID.
		/// </summary>
		/// <param name="value">The GUID to write.</param>
		public void Write(Guid value)
		{
			base.Write(value.ToByteArray(), 0, 16);
		}

		/// <summary>
		/// Writes a byte array, which may be null, as its length plus one and its bytes; read it
		/// with ReadByteArray. Use WriteBytesDirect to write bytes without their length.
		/// </summary>
		/// <param name="buffer">The bytes to write.</param>
		public override void Write(byte[] buffer)
		{
			WriteByteArray(buffer);
		}

		/// <summary>
		/// The body of Write(byte[]). A call Write(byteArray) inside this class binds to Write&lt;T&gt;(T[]),
		/// since C# prefers the methods declared here to the BinaryWriter method that Write(byte[])
		/// overrides; so both go through this method.
		/// </summary>
		private void WriteByteArray(byte[] buffer)
		{
			if (buffer == null)
			{
				Write7BitEncodedInt(0);
				return;
			}

			Write7BitEncodedInt(buffer.Length + 1);
			base.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Writes the bytes only, without their length; the reader must know the count
		/// (ReadBytesDirect).
		/// </summary>
		/// <param name="value">The bytes to write.</param>
		public void WriteBytesDirect(byte[] value)
		{
			base.Write(value, 0, value.Length);
		}

		/// <summary>
		/// Writes count bytes of the buffer from offset on, without their length.
		/// </summary>
		/// <param name="value">The buffer that holds the bytes.</param>
		/// <param name="offset">The index of the first byte to write.</param>
		/// <param name="count">The number of bytes to write.</param>
		public void WriteBytesDirect(byte[] value, int offset, int count)
		{
			base.Write(value, offset, count);
		}

		#endregion

		#region Arrays and collections

		/// <summary>
		/// Writes a string array, which may be null and may hold null strings; read it with ReadStringArray.
		/// </summary>
		/// <param name="values">The strings to write.</param>
		public void Write(string[] values)
		{
			if (WriteCount(values == null ? -1 : values.Length))
			{
				for (int i = 0; i < values.Length; i++)
				{
					Write(values[i]);
				}
			}
		}

		/// <summary>
		/// Writes an Int32 array, which may be null; read it with ReadInt32Array.
		/// </summary>
		/// <param name="values">The values to write.</param>
		public void Write(int[] values)
		{
			if (WriteCount(values == null ? -1 : values.Length))
			{
				for (int i = 0; i < values.Length; i++)
				{
					base.Write(values[i]);
				}
			}
		}

		/// <summary>
		/// Writes a UInt32 array, which may be null; read it with ReadUInt32Array.
		/// </summary>
		/// <param name="values">The values to write.</param>
		[CLSCompliant(false)]
		public void Write(uint[] values)
		{
			if (WriteCount(values == null ? -1 : values.Length))
			{
				for (int i = 0; i < values.Length; i++)
				{
					base.Write(values[i]);
				}
			}
		}

		/// <summary>
		/// Writes an object array, which may be null, with every item written by WriteObject; read
		/// it with ReadObjectArray.
		/// </summary>
		/// <param name="values">The objects to write.</param>
		public void Write(object[] values)
		{
			if (WriteCount(values == null ? -1 : values.Length))
			{
				for (int i = 0; i < values.Length; i++)
				{
					WriteObject(values[i]);
				}
			}
		}

		/// <summary>
		/// Writes a typed array the way its own overload does: string arrays as Write(string[])
		/// (ReadStringArray), byte arrays as Write(byte[]) (ReadByteArray), Int32 and UInt32 arrays
		/// as their overloads; any other array as Write(object[]) (ReadObjectArray).
		/// </summary>
		/// <typeparam name="T">The element type.</typeparam>
		/// <param name="values">The array to write.</param>
		public void Write<T>(T[] values)
		{
			object array = values;

			if (array is string[])
			{
				Write((string[])array);
			}
			else if (array is byte[])
			{
				WriteByteArray((byte[])array);
			}
			else if (array is int[])
			{
				Write((int[])array);
			}
			else if (array is uint[])
			{
				Write((uint[])array);
			}
			else if (WriteCount(values == null ? -1 : values.Length))
			{
				for (int i = 0; i < values.Length; i++)
				{
					WriteObject(values[i]);
				}
			}
		}

		/// <summary>
		/// Writes a list, which may be null, with every item written by WriteObject; read it with ReadList.
		/// </summary>
		/// <typeparam name="T">The item type.</typeparam>
		/// <param name="value">The list to write.</param>
		public void Write<T>(List<T> value)
		{
			if (WriteCount(value == null ? -1 : value.Count))
			{
				for (int i = 0; i < value.Count; i++)
				{
					WriteObject(value[i]);
				}
			}
		}

		/// <summary>
		/// Writes a dictionary, which may be null, with every key and value written by WriteObject;
		/// read it with ReadDictionary. The comparer of the dictionary is not stored.
		/// </summary>
		/// <typeparam name="K">The key type.</typeparam>
		/// <typeparam name="V">The value type.</typeparam>
		/// <param name="value">The dictionary to write.</param>
		public void Write<K, V>(Dictionary<K, V> value)
		{
			if (WriteCount(value == null ? -1 : value.Count))
			{
				foreach (KeyValuePair<K, V> pair in value)
				{
					WriteObject(pair.Key);
					WriteObject(pair.Value);
				}
			}
		}

		/// <summary>
		/// Writes a count plus one, or 0 for a null collection (count -1).
		/// </summary>
		/// <returns>true when the items must follow.</returns>
		private bool WriteCount(int count)
		{
			Write7BitEncodedInt(count + 1);
			return count > 0;
		}

		#endregion

		#region Objects

		/// <summary>
		/// Writes any value together with its type, so that SerializationReader.ReadObject returns
		/// an equal value of the same type: null, the primitive types, strings, dates, time spans,
		/// GUIDs, enums, one-dimensional arrays, List&lt;T&gt;, ArrayList, Dictionary&lt;K, V&gt;, Hashtable,
		/// types handled by a registered surrogate (TypeSurrogates), IFastSerializableObject
		/// implementations and, last, any other [Serializable] type through the binary formatter.
		/// </summary>
		/// <param name="value">The value to write.</param>
		/// <exception cref="SerializationException">The type can be written in none of these ways.</exception>
		public void WriteObject(object value)
		{
			if (value == null)
			{
				WriteTypeCode(SerializedObjectTypeCode.Null);
				return;
			}

			Type type = value.GetType();

			if (type.IsEnum)
			{
				WriteTypeCode(SerializedObjectTypeCode.Enum);
				WriteType(type);
				WriteObject(Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
				return;
			}

			if (WritePrimitive(value, type))
			{
				return;
			}

			IFastSerializationTypeSurrogate surrogate = FindSurrogate(type);
			if (surrogate != null)
			{
				WriteTypeCode(SerializedObjectTypeCode.Surrogate);
				WriteType(type);
				surrogate.Serialize(this, value);
				return;
			}

			IFastSerializableObject fastSerializableObject = value as IFastSerializableObject;
			if (fastSerializableObject != null)
			{
				WriteTypeCode(SerializedObjectTypeCode.FastSerializable);
				WriteType(type);
				fastSerializableObject.SerializeObjectData(this);
				return;
			}

			if (type.IsArray && (type.GetArrayRank() == 1))
			{
				Array array = (Array)value;
				WriteTypeCode(SerializedObjectTypeCode.Array);
				WriteType(type.GetElementType());
				WriteCount(array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					WriteObject(array.GetValue(i));
				}
				return;
			}

			if ((type == typeof(ArrayList)) || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>))))
			{
				IList list = (IList)value;
				WriteTypeCode(SerializedObjectTypeCode.List);
				WriteType(type);
				WriteCount(list.Count);
				for (int i = 0; i < list.Count; i++)
				{
					WriteObject(list[i]);
				}
				return;
			}

			if ((type == typeof(Hashtable)) || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>))))
			{
				IDictionary dictionary = (IDictionary)value;
				WriteTypeCode(SerializedObjectTypeCode.Dictionary);
				WriteType(type);
				WriteCount(dictionary.Count);
				foreach (DictionaryEntry entry in dictionary)
				{
					WriteObject(entry.Key);
					WriteObject(entry.Value);
				}
				return;
			}

			if (type.IsSerializable)
			{
				using (MemoryStream stream = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
					formatter.Serialize(stream, value);
					WriteTypeCode(SerializedObjectTypeCode.Formatter);
					WriteByteArray(stream.ToArray());
				}
				return;
			}

			throw new SerializationException(String.Format("{0} cannot write type {1}: it is not serializable, not an IFastSerializableObject and no surrogate supports it", GetType(), type));
		}

		/// <summary>
		/// Writes the values that the type code alone describes.
		/// </summary>
		/// <returns>false when the value is of none of these types.</returns>
		private bool WritePrimitive(object value, Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.String:
					WriteTypeCode(SerializedObjectTypeCode.String);
					Write((string)value);
					return true;
				case TypeCode.Boolean:
					WriteTypeCode(SerializedObjectTypeCode.Boolean);
					base.Write((bool)value);
					return true;
				case TypeCode.Byte:
					WriteTypeCode(SerializedObjectTypeCode.Byte);
					base.Write((byte)value);
					return true;
				case TypeCode.SByte:
					WriteTypeCode(SerializedObjectTypeCode.SByte);
					base.Write((sbyte)value);
					return true;
				case TypeCode.Char:
					// As its UTF-16 code unit, so that a lone surrogate half survives.
					WriteTypeCode(SerializedObjectTypeCode.Char);
					base.Write((ushort)(char)value);
					return true;
				case TypeCode.Int16:
					WriteTypeCode(SerializedObjectTypeCode.Int16);
					base.Write((short)value);
					return true;
				case TypeCode.UInt16:
					WriteTypeCode(SerializedObjectTypeCode.UInt16);
					base.Write((ushort)value);
					return true;
				case TypeCode.Int32:
					WriteTypeCode(SerializedObjectTypeCode.Int32);
					base.Write((int)value);
					return true;
				case TypeCode.UInt32:
					WriteTypeCode(SerializedObjectTypeCode.UInt32);
					base.Write((uint)value);
					return true;
				case TypeCode.Int64:
					WriteTypeCode(SerializedObjectTypeCode.Int64);
					base.Write((long)value);
					return true;
				case TypeCode.UInt64:
					WriteTypeCode(SerializedObjectTypeCode.UInt64);
					base.Write((ulong)value);
					return true;
				case TypeCode.Single:
					WriteTypeCode(SerializedObjectTypeCode.Single);
					base.Write((float)value);
					return true;
				case TypeCode.Double:
					WriteTypeCode(SerializedObjectTypeCode.Double);
					base.Write((double)value);
					return true;
				case TypeCode.Decimal:
					WriteTypeCode(SerializedObjectTypeCode.Decimal);
					base.Write((decimal)value);
					return true;
				case TypeCode.DateTime:
					WriteTypeCode(SerializedObjectTypeCode.DateTime);
					Write((DateTime)value);
					return true;
			}

			if (type == typeof(Guid))
			{
				WriteTypeCode(SerializedObjectTypeCode.Guid);
				Write((Guid)value);
				return true;
			}
			if (type == typeof(TimeSpan))
			{
				WriteTypeCode(SerializedObjectTypeCode.TimeSpan);
				base.Write(((TimeSpan)value).Ticks);
				return true;
			}
			if (type == typeof(byte[]))
			{
				WriteTypeCode(SerializedObjectTypeCode.ByteArray);
				WriteByteArray((byte[])value);
				return true;
			}

			return false;
		}

		private void WriteTypeCode(SerializedObjectTypeCode typeCode)
		{
			base.Write((byte)typeCode);
		}

		/// <summary>
		/// Writes a type: the first time as 0 and its assembly qualified name, later as its index plus one.
		/// SerializationReader.ReadType keeps the same table.
		/// </summary>
		private void WriteType(Type type)
		{
			int index;
			if (_typeTable.TryGetValue(type, out index))
			{
				Write7BitEncodedInt(index + 1);
				return;
			}

			Write7BitEncodedInt(0);
			Write(type.AssemblyQualifiedName);
			_typeTable.Add(type, _typeTable.Count);
		}

		#endregion

		/// <summary>
		/// Ends the serialization: everything written is passed on to the stream. The format has no
		/// trailer, so the stream is complete afterwards.
		/// </summary>
		public void EndSerialization()
		{
			Flush();
		}

		/// <summary>
		/// Returns the bytes written so far by a writer created with a capacity (over a memory stream).
		/// </summary>
		/// <exception cref="InvalidOperationException">The writer writes to a stream other than a memory stream.</exception>
		public byte[] ToArray()
		{
			Flush();

			MemoryStream stream = OutStream as MemoryStream;
			if (stream == null)
			{
				throw new InvalidOperationException("ToArray needs a SerializationWriter that writes to a memory stream.");
			}

			return stream.ToArray();
		}
	}
}
