/*
 * Holds several address forms for one mail recipient as public string fields, any of which may be
 * null. GetObjectData writes them under six fixed keys, and the private formatter constructor
 * reads them back through SetObjectData. Equality compares all six fields. The IConvertible
 * members follow the same pattern as the other datatypes: Object type code, InvalidCastException
 * for primitives, and the instance itself from ToType.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using PellaLor.Common;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
	[Serializable()]
	public sealed class Recipient : ISerializable, IConvertible, IEquatable<Recipient>
	{
		#region Fields

		/// <summary>
		/// RecipientList.Add fills only this field and OriginalSMTPAddress, so the other address
		/// fields stay null for recipients built that way.
		/// </summary>
		public string SMTPAddress;
		public string X500Address;
		public string X400Address;
		public string LegacyAddress;
		public string OtherAddress;
		/// <summary>
		/// RecipientList.Add sets this from its second argument; it is null when the one-argument
		/// overload is used.
		/// </summary>
		public string OriginalSMTPAddress;

		#endregion

		public Recipient()
		{
		}

		#region Serialization

		/// <summary>
		/// Used by the formatter on deserialization; it reads every key written by GetObjectData.
		/// </summary>
		Recipient(SerializationInfo info, StreamingContext context)
		{
			SetObjectData(info);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info);
		}

		/// <summary>
		/// These key names must match those in SetObjectData; renaming one breaks reading data that
		/// was written with the old name.
		/// </summary>
		void GetObjectData(SerializationInfo info)
		{
			info.AddValue("SMTP", SMTPAddress);
			info.AddValue("X500", X500Address);
			info.AddValue("X400", X400Address);
			info.AddValue("LEGACY", LegacyAddress);
			info.AddValue("OTHER", OtherAddress);
			info.AddValue("ORGSMTP", OriginalSMTPAddress);
		}

		void SetObjectData(SerializationInfo info)
		{
			SMTPAddress = info.GetString("SMTP");
			X500Address = info.GetString("X500");
			X400Address = info.GetString("X400");
			LegacyAddress = info.GetString("LEGACY");
			OtherAddress = info.GetString("OTHER");
			OriginalSMTPAddress = info.GetString("ORGSMTP");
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

		#region IEquatable<Recipient> Members

		/// <summary>
		/// Uses string ==, so the comparison is ordinal and case-sensitive, and two null fields
		/// count as equal; for example, "A@x" and "a@x" are different recipients.
		/// RecipientList.Contains relies on this through EqualityComparer&lt;Recipient&gt;.Default.
		/// </summary>
		public bool Equals(Recipient other)
		{
			return SMTPAddress == other.SMTPAddress && OriginalSMTPAddress == other.OriginalSMTPAddress
				&& X500Address == other.X500Address
				&& X400Address == other.X400Address
				&& LegacyAddress == other.LegacyAddress
				&& OtherAddress == other.OtherAddress;
		}
		#endregion
	}
}
