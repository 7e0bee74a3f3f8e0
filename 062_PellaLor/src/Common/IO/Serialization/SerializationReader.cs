using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace PellaLor.Common.IO.Serialization
{
	/// <summary>
	/// Reads what SerializationWriter wrote; every Read method reads the value that the Write
	/// overload of the same type wrote (see SerializationWriter for the format).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class SerializationReader : BinaryReader
	{
		/// <summary>
		/// The types read so far, in the order SerializationWriter.WriteType wrote them.
		/// </summary>
		private readonly List<Type> _typeTable = new List<Type>();

		/// <summary>
		/// Creates a reader over the bytes that a SerializationWriter produced.
		/// </summary>
		/// <param name="data">The serialized bytes.</param>
		public SerializationReader(byte[] data)
			: this(new MemoryStream(data, false))
		{
		}

		/// <summary>
		/// Creates a reader that reads straight from the stream. Closing the reader closes the stream.
		/// </summary>
		/// <param name="stream">The stream to read from.</param>
		public SerializationReader(Stream stream)
			: base(stream, new UTF8Encoding(false))
		{
		}

		/// <summary>
		/// The number of bytes left in the stream, or -1 when the stream cannot tell (it cannot seek).
		/// </summary>
		public int BytesRemaining
		{
			get
			{
				Stream stream = BaseStream;
				if (!stream.CanSeek)
				{
					return -1;
				}

				return (int)Math.Min(int.MaxValue, stream.Length - stream.Position);
			}
		}

		#region Strings, dates, GUIDs and byte arrays

		/// <summary>
		/// Reads a string written by SerializationWriter.Write(string); it may be null.
		/// </summary>
		public override string ReadString()
		{
			int length = ReadCount();
			if (length == -1)
			{
				return null;
			}

			return Encoding.UTF8.GetString(ReadBytesDirect(length));
		}

		/// <summary>
		/// Reads a date written by SerializationWriter.Write(DateTime), with its kind.
		/// </summary>
		public DateTime ReadDateTime()
		{
			return DateTime.FromBinary(ReadInt64());
		}

		/// <summary>
		/// Reads a GUID written by SerializationWriter.Write(Guid).
		/// </summary>
		public Guid ReadGuid()
		{
			return new Guid(ReadBytesDirect(16));
		}

		/// <summary>
		/// Reads a byte array written by SerializationWriter.Write(byte[]); it may be null.
		/// </summary>
		public byte[] ReadByteArray()
		{
			int length = ReadCount();
			if (length == -1)
			{
				return null;
			}

			return ReadBytesDirect(length);
		}

		/// <summary>
		/// Reads exactly count bytes that were written without their length (WriteBytesDirect).
		/// </summary>
		/// <param name="count">The number of bytes to read.</param>
		/// <exception cref="EndOfStreamException">The stream ends before count bytes.</exception>
		public byte[] ReadBytesDirect(int count)
		{
			byte[] bytes = ReadBytes(count);
			if (bytes.Length != count)
			{
				throw new EndOfStreamException(String.Format("{0} bytes expected, {1} left in the stream.", count, bytes.Length));
			}

			return bytes;
		}

		#endregion

		#region Arrays and collections

		/// <summary>
		/// Reads a string array written by SerializationWriter.Write(string[]); it may be null.
		/// </summary>
		public string[] ReadStringArray()
		{
			int count = ReadCount();
			if (count == -1)
			{
				return null;
			}

			string[] values = new string[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ReadString();
			}

			return values;
		}

		/// <summary>
		/// Reads an Int32 array written by SerializationWriter.Write(int[]); it may be null.
		/// </summary>
		public int[] ReadInt32Array()
		{
			int count = ReadCount();
			if (count == -1)
			{
				return null;
			}

			int[] values = new int[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ReadInt32();
			}

			return values;
		}

		/// <summary>
		/// Reads a UInt32 array written by SerializationWriter.Write(uint[]); it may be null.
		/// </summary>
		[CLSCompliant(false)]
		public uint[] ReadUInt32Array()
		{
			int count = ReadCount();
			if (count == -1)
			{
				return null;
			}

			uint[] values = new uint[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ReadUInt32();
			}

			return values;
		}

		/// <summary>
		/// Reads an object array written by SerializationWriter.Write(object[]); it may be null.
		/// </summary>
		public object[] ReadObjectArray()
		{
			int count = ReadCount();
			if (count == -1)
			{
				return null;
			}

			object[] values = new object[count];
			for (int i = 0; i < count; i++)
			{
				values[i] = ReadObject();
			}

			return values;
		}

		/// <summary>
		/// Reads an array of its own element type (byte[], string[] ...) that SerializationWriter.WriteObject
		/// wrote; null when the value read is null or no array.
		/// </summary>
		public Array ReadTypedArray()
		{
			return ReadObject() as Array;
		}

		/// <summary>
		/// Reads a list written by SerializationWriter.Write&lt;T&gt;(List&lt;T&gt;); it may be null.
		/// </summary>
		/// <typeparam name="T">The item type.</typeparam>
		public List<T> ReadList<T>()
		{
			int count = ReadCount();
			if (count == -1)
			{
				return null;
			}

			List<T> list = new List<T>(count);
			for (int i = 0; i < count; i++)
			{
				list.Add((T)ReadObject());
			}

			return list;
		}

		/// <summary>
		/// Reads a dictionary written by SerializationWriter.Write&lt;K, V&gt;(Dictionary&lt;K, V&gt;); it may be null.
		/// </summary>
		/// <typeparam name="K">The key type.</typeparam>
		/// <typeparam name="V">The value type.</typeparam>
		public Dictionary<K, V> ReadDictionary<K, V>()
		{
			int count = ReadCount();
			if (count == -1)
			{
				return null;
			}

			Dictionary<K, V> dictionary = new Dictionary<K, V>(count);
			for (int i = 0; i < count; i++)
			{
				K key = (K)ReadObject();
				dictionary.Add(key, (V)ReadObject());
			}

			return dictionary;
		}

		/// <summary>
		/// Reads a count written as count plus one; -1 stands for null.
		/// </summary>
		private int ReadCount()
		{
			return Read7BitEncodedInt() - 1;
		}

		#endregion

		#region Objects

		/// <summary>
		/// Reads a value written by SerializationWriter.WriteObject, as the type it was written with.
		/// </summary>
		/// <exception cref="SerializationException">The data holds an unknown type code, or a
		/// surrogate type that no registered surrogate supports.</exception>
		public object ReadObject()
		{
			SerializedObjectTypeCode typeCode = (SerializedObjectTypeCode)ReadByte();

			switch (typeCode)
			{
				case SerializedObjectTypeCode.Null:
					return null;
				case SerializedObjectTypeCode.String:
					return ReadString();
				case SerializedObjectTypeCode.Boolean:
					return ReadBoolean();
				case SerializedObjectTypeCode.Byte:
					return ReadByte();
				case SerializedObjectTypeCode.SByte:
					return ReadSByte();
				case SerializedObjectTypeCode.Char:
					return (char)ReadUInt16();
				case SerializedObjectTypeCode.Int16:
					return ReadInt16();
				case SerializedObjectTypeCode.UInt16:
					return ReadUInt16();
				case SerializedObjectTypeCode.Int32:
					return ReadInt32();
				case SerializedObjectTypeCode.UInt32:
					return ReadUInt32();
				case SerializedObjectTypeCode.Int64:
					return ReadInt64();
				case SerializedObjectTypeCode.UInt64:
					return ReadUInt64();
				case SerializedObjectTypeCode.Single:
					return ReadSingle();
				case SerializedObjectTypeCode.Double:
					return ReadDouble();
				case SerializedObjectTypeCode.Decimal:
					return ReadDecimal();
				case SerializedObjectTypeCode.DateTime:
					return ReadDateTime();
				case SerializedObjectTypeCode.TimeSpan:
					return new TimeSpan(ReadInt64());
				case SerializedObjectTypeCode.Guid:
					return ReadGuid();
				case SerializedObjectTypeCode.ByteArray:
					return ReadByteArray();
				case SerializedObjectTypeCode.Enum:
					{
						Type enumType = ReadType();
						return Enum.ToObject(enumType, ReadObject());
					}
				case SerializedObjectTypeCode.Array:
					{
						Type elementType = ReadType();
						Array array = Array.CreateInstance(elementType, ReadCount());
						for (int i = 0; i < array.Length; i++)
						{
							array.SetValue(ReadObject(), i);
						}
						return array;
					}
				case SerializedObjectTypeCode.List:
					{
						IList list = (IList)Activator.CreateInstance(ReadType());
						int count = ReadCount();
						for (int i = 0; i < count; i++)
						{
							list.Add(ReadObject());
						}
						return list;
					}
				case SerializedObjectTypeCode.Dictionary:
					{
						IDictionary dictionary = (IDictionary)Activator.CreateInstance(ReadType());
						int count = ReadCount();
						for (int i = 0; i < count; i++)
						{
							object key = ReadObject();
							dictionary.Add(key, ReadObject());
						}
						return dictionary;
					}
				case SerializedObjectTypeCode.Surrogate:
					{
						Type type = ReadType();
						IFastSerializationTypeSurrogate surrogate = SerializationWriter.FindSurrogate(type);
						if (surrogate != null)
						{
							return surrogate.Deserialize(this, type);
						}
						// The surrogates of the built-in kind only call SerializeObjectData, so a
						// fast serializable type can still be read without its surrogate.
						if (typeof(IFastSerializableObject).IsAssignableFrom(type))
						{
							return CreateFastSerializableObject(type);
						}
						throw new SerializationException(String.Format("No registered surrogate supports type {0}.", type));
					}
				case SerializedObjectTypeCode.FastSerializable:
					return CreateFastSerializableObject(ReadType());
				case SerializedObjectTypeCode.Formatter:
					using (MemoryStream stream = new MemoryStream(ReadByteArray(), false))
					{
						return new BinaryFormatter().Deserialize(stream);
					}
			}

			throw new SerializationException(String.Format("Unknown type code {0} at position {1}.", (byte)typeCode, BaseStream.CanSeek ? BaseStream.Position - 1 : -1));
		}

		/// <summary>
		/// Creates an IFastSerializableObject of the type and fills it from this reader: through its
		/// parameterless constructor (of any access) and DeserializeObjectData, else through its
		/// constructor that takes a SerializationReader, else as an uninitialized instance on which
		/// DeserializeObjectData is called.
		/// </summary>
		private object CreateFastSerializableObject(Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			object value;

			try
			{
				ConstructorInfo constructor = type.GetConstructor(flags, null, Type.EmptyTypes, null);
				if (constructor != null)
				{
					value = constructor.Invoke(null);
				}
				else
				{
					constructor = type.GetConstructor(flags, null, new Type[] { typeof(SerializationReader) }, null);
					if (constructor != null)
					{
						return constructor.Invoke(new object[] { this });
					}

					value = type.IsValueType ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type);
				}
			}
			catch (TargetInvocationException ex)
			{
				// The exception of the constructor itself is more telling than the reflection wrapper.
				ExceptionDispatchInfo.Capture(ex.InnerException ?? ex).Throw();
				throw;
			}

			((IFastSerializableObject)value).DeserializeObjectData(this);
			return value;
		}

		/// <summary>
		/// Reads a type written by SerializationWriter.WriteType.
		/// </summary>
		private Type ReadType()
		{
			int index = Read7BitEncodedInt();
			if (index != 0)
			{
				return _typeTable[index - 1];
			}

			Type type = ResolveType(ReadString());
			_typeTable.Add(type);
			return type;
		}

		/// <summary>
		/// Finds a type by its assembly qualified name. Assemblies already loaded (plug-ins loaded
		/// from their own folder too) are matched by name, in another version if need be; a type that
		/// is still not found goes through the rules of FastSerializationVersionDeserializationBinder.
		/// </summary>
		/// <exception cref="ArgumentException">The type cannot be found.</exception>
		private static Type ResolveType(string typeName)
		{
			Type type = Type.GetType(typeName, ResolveAssembly, null, false);
			if (type == null)
			{
				type = FastSerializationVersionDeserializationBinder.GetType(typeName, true);
			}

			return type;
		}

		private static Assembly ResolveAssembly(AssemblyName assemblyName)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly assembly in assemblies)
			{
				if (String.Equals(assembly.FullName, assemblyName.FullName, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}
			}

			try
			{
				return Assembly.Load(assemblyName);
			}
			catch (IOException)
			{
			}
			catch (BadImageFormatException)
			{
			}

			foreach (Assembly assembly in assemblies)
			{
				if (String.Equals(assembly.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}
			}

			return null;
		}

		#endregion
	}
}
