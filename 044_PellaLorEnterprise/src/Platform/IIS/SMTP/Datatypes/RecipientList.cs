/*
 * A List<Recipient> with Add overloads that build a Recipient from an SMTP address and skip it
 * when an equal one is already present. Equality comes from Recipient.Equals through IEquatable,
 * so a duplicate is one whose six address fields all match. Serialization writes the count under
 * "len" and each element under "r0", "r1" and so on, and the private formatter constructor
 * rebuilds the list in the same order. The IConvertible members follow the same pattern as the
 * other datatypes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class RecipientList : List<Recipient>, ISerializable, IConvertible
    {
        public RecipientList():
            base()
        {
        }

        public RecipientList(int capacity):
            base(capacity)
        {
        }

        public RecipientList(IEnumerable<Recipient> collection):
            base(collection)
        {
        }

		/// <summary>
		/// Delegates with a null original address, so this entry equals only other entries whose
		/// original address is also null.
		/// </summary>
		public void Add(string smtpAddress)
		{ 
			Add(smtpAddress, null);
		}

        /// <summary>
        /// Only the SMTP and original SMTP fields are set. Add("a@x") twice keeps one entry, while
        /// Add("a@x") followed by Add("a@x", "b@x") keeps two because the original addresses
        /// differ. Contains scans the whole list, so adding n addresses costs O(n²) comparisons.
        /// </summary>
        public void Add(string smtpAddress, string originalSmtpAddress)
        {
            Recipient recipient = new Recipient();
            recipient.SMTPAddress = smtpAddress;
			recipient.OriginalSMTPAddress = originalSmtpAddress;
            if (!this.Contains(recipient))
            {
                base.Add(recipient);
            }
        }

        #region Serialization

        /// <summary>
        /// The implicit base() call runs first, so the list is empty before SetObjectData fills it.
        /// </summary>
        RecipientList(SerializationInfo info, StreamingContext ctxt)
        {
            SetObjectData(info);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            int count = this.Count;

            info.AddValue("len", count);
            // Each element is written with declared type Recipient, so the formatter uses
            // Recipient's own GetObjectData for it.
            for (int i = 0; i != count; ++i)
                info.AddValue("r" + i, this[i], typeof(Recipient));
        }

        internal void SetObjectData(SerializationInfo info)
        {
            int count = info.GetInt32("len");
            // Setting Capacity to the stored count before the loop avoids regrowing the list while
            // elements are added.
            this.Capacity = count;

            for (int i = 0; i != count; ++i)
            {
                Recipient r = info.GetValue("r" + i, typeof(Recipient)) as Recipient;
                // This binds to the inherited List<Recipient>.Add, not the string overloads, so no
                // duplicate check is made and elements come back exactly as written, including a
                // null when the cast fails.
                this.Add(r);
            }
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
    }
}
