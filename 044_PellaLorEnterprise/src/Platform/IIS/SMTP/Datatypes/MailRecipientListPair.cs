/*
 * Holds an email's raw bytes, a list of integer recipient indexes and an optional list of modified
 * headers, and carries all three through custom serialization. The formatter constructor and the
 * public GetObjectData both route to private helpers that use the same keys: "e" for the bytes,
 * "l" for the index count, "l0" to "lN-1" for each index, and "mh" for the headers. The
 * IConvertible members report TypeCode.Object, throw InvalidCastException for every primitive or
 * string conversion, and hand back the instance itself from ToType.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class MailRecipientListPair : IConvertible, ISimpleSerializableObject, ISerializable
	{
		/// <summary>
		/// Stored under key "e"; it can come back null after deserialization, because SetObjectData
		/// reads it with an as cast.
		/// </summary>
		public byte[] Eml;
		/// <summary>
		/// Starts empty with capacity zero; SetObjectData replaces this list with a new one sized
		/// to the stored count.
		/// </summary>
		public List<int> RecipientIndexes = new List<int>(0);
		EventSinkFilterResultMailHeaderList _modifiedHeaders;

		public MailRecipientListPair()
		{
		}

		#region Serialization Code

		/// <summary>
		/// The formatter calls this private constructor on deserialization; it delegates to
		/// SetObjectData so that reading mirrors GetObjectData key for key.
		/// </summary>
		MailRecipientListPair(SerializationInfo info, StreamingContext ctxt)
		{
			SetObjectData(info);
		}

		/// Serializable implementation

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info);
		}

		void GetObjectData(SerializationInfo info)
		{
			info.AddValue("e", Eml);
			
			int count = RecipientIndexes.Count;
			info.AddValue("l", count);
			// Each index gets its own key: for example, [4, 7] writes l=2, l0=4 and l1=7.
			for (int i = 0; i != count; i++)
				info.AddValue("l" + i, RecipientIndexes[i]);

			info.AddValue("mh", _modifiedHeaders);
		}

		void SetObjectData(SerializationInfo info)
		{
			Eml = info.GetValue("e", typeof(byte[])) as byte[];

			// The count must be read first because it decides how many "lN" keys follow; a missing
			// "l" key makes GetInt32 throw SerializationException.
			int count = info.GetInt32("l");
			RecipientIndexes = new List<int>(count);
			for (int i = 0; i != count; i++)
				RecipientIndexes.Add(info.GetInt32("l" + i));

			// The as cast yields null when no headers were stored, so ModifiedHeaders can be null
			// after a round trip.
			_modifiedHeaders = info.GetValue("mh", typeof(EventSinkFilterResultMailHeaderList)) 
				as EventSinkFilterResultMailHeaderList;
		}

		#endregion

		#region IConvertible Members

		public TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public bool ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public byte ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public char ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public double ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public short ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public int ToInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public long ToInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public float ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public string ToString(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		/// <summary>
		/// Returns this instance whatever conversionType is passed.
		/// </summary>
		public object ToType(Type conversionType, IFormatProvider provider)
		{
			return this;
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		public ulong ToUInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		#endregion

		#region Retrieve result methods

		/// <summary>
		/// Appends without checking for duplicates, so the same index can appear more than once and
		/// is serialized that many times.
		/// </summary>
		public void AddRecipientIndexes(int index)
		{
			RecipientIndexes.Add(index);
		}

		/// <summary>
		/// AddRange appends the elements of indexes in their order; a null list throws
		/// ArgumentNullException.
		/// </summary>
		public void AddRecipientIndexes(List<int> indexes)
		{
			RecipientIndexes.AddRange(indexes);
		}

		/// <summary>
		/// Exposes the field serialized under "mh"; it stays null until set or deserialized with a
		/// value.
		/// </summary>
		public EventSinkFilterResultMailHeaderList ModifiedHeaders
		{
			get { return _modifiedHeaders; }
			set { _modifiedHeaders = value; }
		}
		#endregion
    }
}
