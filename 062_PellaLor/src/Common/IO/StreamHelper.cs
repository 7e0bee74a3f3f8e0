using System;
using System.IO;
using System.Text;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// Writes values to a stream and reads them back in the same layout: an Int32 in four bytes
	/// (little-endian), a GUID in its sixteen bytes, a string as its encoded bytes, preceded by
	/// their count as an Int32 when asked for.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class StreamHelper
	{
		public static void Write(Stream stream, int value)
		{
			Write(stream, new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) });
		}

		public static void Write(Stream stream, byte[] value)
		{
			stream.Write(value, 0, value.Length);
		}

		/// <summary>
		/// Writes the encoded bytes of the string (null as empty), with their count before them when
		/// writeLength is true.
		/// </summary>
		public static void Write(Stream stream, string value, Encoding encoding, bool writeLength)
		{
			byte[] bytes = encoding.GetBytes(value ?? string.Empty);
			if (writeLength)
				Write(stream, bytes.Length);
			Write(stream, bytes);
		}

		public static void WriteInt32(Stream stream, int value)
		{
			Write(stream, value);
		}

		public static void WriteGuid(Stream stream, Guid value)
		{
			Write(stream, value.ToByteArray());
		}

		/// <summary>
		/// Writes the string in UTF-8, with its byte count before it when writeLength is true.
		/// </summary>
		public static void WriteString(Stream stream, string value, bool writeLength)
		{
			Write(stream, value, Encoding.UTF8, writeLength);
		}

		/// <summary>
		/// Reads exactly count bytes; a stream that ends before throws an EndOfStreamException.
		/// </summary>
		public static byte[] ReadBytes(Stream stream, int count)
		{
			if (count < 0)
				throw new InvalidDataException("Negative byte count");

			byte[] result = new byte[count];
			int offset = 0;
			while (offset != count)
			{
				int read = stream.Read(result, offset, count - offset);
				if (read <= 0)
					throw new EndOfStreamException();
				offset += read;
			}
			return result;
		}

		public static int ReadInt32(Stream stream)
		{
			byte[] bytes = ReadBytes(stream, 4);
			return bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
		}

		public static Guid ReadGuid(Stream stream)
		{
			return new Guid(ReadBytes(stream, 16));
		}

		public static string ReadString(Stream stream, int count, Encoding encoding)
		{
			return encoding.GetString(ReadBytes(stream, count));
		}

		/// <summary>
		/// Reads a UTF-8 string written with its byte count (<see cref="WriteString"/> with writeLength).
		/// </summary>
		public static string ReadString(Stream stream)
		{
			return ReadString(stream, ReadInt32(stream), Encoding.UTF8);
		}
	}
}
