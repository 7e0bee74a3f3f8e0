// Stands in for the TNEF classes of Microsoft.Exchange.Data.Common (ships with Exchange, served by no registry): a reader of
// the attributes of a TNEF stream (winmail.dat) and of the MAPI properties of its property attribute, and a writer that
// copies attributes and properties and adds new ones. Only what the transport agents (060) call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Exchange.Data.ContentTypes.Tnef
{
	/// <summary>The attributes the agents look for (the type in the high word, the identifier in the low).</summary>
	public enum TnefAttributeTag
	{
		MapiProperties = 0x00069003
	}

	public enum TnefAttributeLevel
	{
		Message = 1,
		Attachment = 2
	}

	[Flags]
	public enum TnefWriterFlags
	{
		Default = 0,
		NoStandardAttributes = 1,
		UseUnicode = 2
	}

	/// <summary>The property identifiers the agents look for or set.</summary>
	public enum TnefPropertyId : short
	{
		Importance = 0x0017,
		MessageClass = 0x001A,
		Priority = 0x0026,
		Subject = 0x0037,
		ConversationTopic = 0x0070,
		ConversationIndex = 0x0071,
		InternetMessageId = 0x1035
	}

	/// <summary>A MAPI property tag: the identifier in the high word, the value type in the low.</summary>
	public struct TnefPropertyTag
	{
		private readonly int _tag;

		public TnefPropertyTag(int tag)
		{
			_tag = tag;
		}

		public TnefPropertyTag(uint tag) : this(unchecked((int)tag))
		{
		}

		public TnefPropertyId Id
		{
			get { return (TnefPropertyId)(short)(_tag >> 16); }
		}

		internal int ValueType
		{
			get { return _tag & 0xFFFF; }
		}

		internal int Value
		{
			get { return _tag; }
		}

		internal bool IsNamed
		{
			get { return (ushort)(_tag >> 16) >= 0x8000; }
		}
	}

	/// <summary>A property of a MAPI property attribute as it stands in the stream.</summary>
	internal sealed class TnefProperty
	{
		internal TnefPropertyTag Tag;
		internal byte[] Name = new byte[0];
		internal byte[] Value = new byte[0];
	}

	/// <summary>Reads the MAPI properties of the current property attribute.</summary>
	public sealed class TnefPropertyReader
	{
		private readonly List<TnefProperty> _properties = new List<TnefProperty>();
		private int _index = -1;

		internal TnefPropertyReader(byte[] data)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(data));
			for (int count = reader.ReadInt32(); count != 0; count--)
			{
				TnefProperty property = new TnefProperty();
				property.Tag = new TnefPropertyTag(reader.ReadInt32());
				long start = reader.BaseStream.Position;
				if (property.Tag.IsNamed)
				{
					reader.ReadBytes(16);
					if (reader.ReadInt32() == 0)
						reader.ReadInt32();
					else
						reader.ReadBytes(Pad(reader.ReadInt32()));
				}
				property.Name = Slice(data, start, reader.BaseStream.Position);
				start = reader.BaseStream.Position;
				int type = property.Tag.ValueType & 0x0FFF;
				bool multiple = (property.Tag.ValueType & 0x1000) != 0;
				bool variable = type == 0x001E || type == 0x001F || type == 0x0102 || type == 0x000D || type == 0x0048;
				int values = (multiple || variable) ? reader.ReadInt32() : 1;
				for (int i = 0; i != values; i++)
				{
					if (variable)
						reader.ReadBytes(Pad(reader.ReadInt32()));
					else
						reader.ReadBytes(type == 0x0005 || type == 0x0007 || type == 0x0006 || type == 0x0014 || type == 0x0040 ? 8 : 4);
				}
				property.Value = Slice(data, start, reader.BaseStream.Position);
				_properties.Add(property);
			}
		}

		private static int Pad(int length)
		{
			return (length + 3) & ~3;
		}

		private static byte[] Slice(byte[] data, long start, long end)
		{
			byte[] slice = new byte[end - start];
			Array.Copy(data, start, slice, 0, slice.Length);
			return slice;
		}

		internal IList<TnefProperty> Properties
		{
			get { return _properties; }
		}

		public bool ReadNextProperty()
		{
			return ++_index < _properties.Count;
		}

		public TnefPropertyTag PropertyTag
		{
			get { return _properties[_index].Tag; }
		}

		/// <summary>The value of a string property (8-bit or Unicode), without its terminating zero.</summary>
		public string ReadValueAsString()
		{
			TnefProperty property = _properties[_index];
			int length = BitConverter.ToInt32(property.Value, 4);
			Encoding encoding = (property.Tag.ValueType & 0x0FFF) == 0x001F ? Encoding.Unicode : Encoding.GetEncoding(28591);
			return encoding.GetString(property.Value, 8, length).TrimEnd('\0');
		}
	}

	/// <summary>Reads the attributes of a TNEF stream.</summary>
	public sealed class TnefReader : IDisposable
	{
		internal const int SIGNATURE = 0x223E9F78;

		private readonly List<KeyValuePair<int, byte[]>> _attributes = new List<KeyValuePair<int, byte[]>>();
		private readonly List<byte> _levels = new List<byte>();
		private int _index = -1;

		public TnefReader(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			if (reader.ReadInt32() != SIGNATURE)
				throw new InvalidDataException("no TNEF stream");
			AttachmentKey = reader.ReadInt16();
			while (stream.Position < stream.Length)
			{
				_levels.Add(reader.ReadByte());
				int tag = reader.ReadInt32();
				_attributes.Add(new KeyValuePair<int, byte[]>(tag, reader.ReadBytes(reader.ReadInt32())));
				reader.ReadUInt16();
			}
		}

		public short AttachmentKey { get; private set; }

		public bool ReadNextAttribute()
		{
			return ++_index < _attributes.Count;
		}

		public TnefAttributeTag AttributeTag
		{
			get { return (TnefAttributeTag)_attributes[_index].Key; }
		}

		internal TnefAttributeLevel AttributeLevel
		{
			get { return (TnefAttributeLevel)_levels[_index]; }
		}

		internal byte[] AttributeData
		{
			get { return _attributes[_index].Value; }
		}

		public TnefPropertyReader PropertyReader
		{
			get { return new TnefPropertyReader(AttributeData); }
		}

		public void Close()
		{
		}

		public void Dispose()
		{
			Close();
		}
	}

	/// <summary>Writes a TNEF stream: attributes copied from a reader, and property attributes built property by property.</summary>
	public sealed class TnefWriter : IDisposable
	{
		private readonly Stream _stream;
		private readonly BinaryWriter _writer;
		private TnefAttributeLevel _level;
		private List<TnefProperty> _properties;

		public TnefWriter(Stream stream, short attachmentKey, int defaultMessageCodepage, TnefWriterFlags flags)
		{
			_stream = stream;
			_writer = new BinaryWriter(stream);
			_writer.Write(TnefReader.SIGNATURE);
			_writer.Write(attachmentKey);
		}

		public void StartAttribute(TnefAttributeTag tag, TnefAttributeLevel level)
		{
			EndAttribute();
			_level = level;
			_properties = new List<TnefProperty>();
		}

		public void WriteAllProperties(TnefPropertyReader reader)
		{
			_properties.AddRange(reader.Properties);
		}

		public void StartProperty(TnefPropertyTag tag)
		{
			_properties.Add(new TnefProperty {Tag = tag});
		}

		/// <summary>Starts a named property of the property set, by its string name.</summary>
		public void StartProperty(TnefPropertyTag tag, Guid propertySet, string name)
		{
			MemoryStream named = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(named);
			byte[] text = Encoding.Unicode.GetBytes(name + "\0");
			writer.Write(propertySet.ToByteArray());
			writer.Write(1);
			writer.Write(text.Length);
			writer.Write(text);
			writer.Write(new byte[((text.Length + 3) & ~3) - text.Length]);
			_properties.Add(new TnefProperty {Tag = tag, Name = named.ToArray()});
		}

		public void WritePropertyValue(bool value)
		{
			WritePropertyValue(value ? 1 : 0);
		}

		public void WritePropertyValue(int value)
		{
			_properties[_properties.Count - 1].Value = BitConverter.GetBytes(value);
		}

		public void WriteAttribute(TnefReader reader)
		{
			EndAttribute();
			WriteAttribute(reader.AttributeLevel, (int)reader.AttributeTag, reader.AttributeData);
		}

		private void EndAttribute()
		{
			if (_properties == null)
				return;
			MemoryStream data = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(data);
			writer.Write(_properties.Count);
			foreach (TnefProperty property in _properties)
			{
				writer.Write(property.Tag.Value);
				writer.Write(property.Name);
				writer.Write(property.Value);
			}
			_properties = null;
			WriteAttribute(_level, (int)TnefAttributeTag.MapiProperties, data.ToArray());
		}

		private void WriteAttribute(TnefAttributeLevel level, int tag, byte[] data)
		{
			ushort checksum = 0;
			foreach (byte b in data)
				checksum += b;
			_writer.Write((byte)level);
			_writer.Write(tag);
			_writer.Write(data.Length);
			_writer.Write(data);
			_writer.Write(checksum);
		}

		public void Flush()
		{
			EndAttribute();
			_writer.Flush();
		}

		public void Close()
		{
			Flush();
			_stream.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
