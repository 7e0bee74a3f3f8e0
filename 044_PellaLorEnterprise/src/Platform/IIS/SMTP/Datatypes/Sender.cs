/*
 * Holds the address forms of a message sender as five public string fields: SMTP, X500, X400,
 * legacy and other. Unlike Recipient, it has no original SMTP address. It uses the same
 * serialization keys as Recipient except ORGSMTP. Its GetObjectData and SetObjectData helpers are
 * internal, so other code in the assembly can write a Sender into a SerializationInfo or fill one
 * from it without the formatter. It defines no equality members, so comparisons fall back to
 * reference identity. The IConvertible members return TypeCode.Object, throw InvalidCastException
 * for primitive targets, and return the instance from ToType.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using PellaLor.Common;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class Sender : ISerializable, IConvertible
    {
        #region Fields

        public string SMTPAddress;
        public string X500Address;
        public string X400Address;
        public string LegacyAddress;
        public string OtherAddress;

        #endregion

        public Sender()
        {
        }

        /// <summary>
        /// Sets only the SMTP address; the other four fields remain null and are serialized as
        /// null.
        /// </summary>
        public Sender(string smtpAddress)
        {
            this.SMTPAddress = smtpAddress;
        }

        #region Serialization

        /// <summary>
        /// Private formatter constructor that delegates to SetObjectData so reading uses the same
        /// keys GetObjectData wrote.
        /// </summary>
        Sender(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info);
        }

        /// <summary>
        /// Key names here must stay in step with SetObjectData; a renamed key breaks reading
        /// previously written data.
        /// </summary>
        internal void GetObjectData(SerializationInfo info)
        {
            info.AddValue("SMTP", SMTPAddress);
            info.AddValue("X500", X500Address);
            info.AddValue("X400", X400Address);
            info.AddValue("LEGACY", LegacyAddress);
            info.AddValue("OTHER", OtherAddress);
        }

        /// <summary>
        /// GetString returns null for values stored as null, but throws SerializationException if a
        /// key is missing entirely.
        /// </summary>
        internal void SetObjectData(SerializationInfo info)
        {
            SMTPAddress = info.GetString("SMTP");
            X500Address = info.GetString("X500");
            X400Address = info.GetString("X400");
            LegacyAddress = info.GetString("LEGACY");
            OtherAddress = info.GetString("OTHER");
        }

        #endregion

        #region IConvertible Members

        /// <summary>
        /// Reporting Object tells Convert that this type is not one of the built-in primitive
        /// kinds.
        /// </summary>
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
        /// Hands back this instance whatever conversionType is requested.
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
    }
}
