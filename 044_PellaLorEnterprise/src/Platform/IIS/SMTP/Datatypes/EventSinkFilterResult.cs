/*
 * Carries the outcome of filtering a message as three public lists: MailRecipientListPair entries,
 * indexes of recipients whose delivery is aborted, and indexes of recipients left unmodified.
 * GetObjectData flattens each list into a length key plus one key per index, and the private
 * deserialization constructor rebuilds the lists from the same keys through SetObjectData. The
 * lists start empty from their field initializers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class EventSinkFilterResult : ISerializable, IConvertible
    {
        /// <summary>
        /// Public mutable fields; GetObjectData reads Count on each one, so none of the three may
        /// be set to null before serializing.
        /// </summary>
        public List<MailRecipientListPair> FilterResult = new List<MailRecipientListPair>(0);
        public List<Int32> AbortRecipientIndex = new List<Int32>(0);
        public List<Int32> UnmodifiedMailRecipient = new List<Int32>(0);

        public EventSinkFilterResult()
        { }

		#region ISerializable Members
        
        // The special constructor is used to deserialize values. 
        private EventSinkFilterResult(SerializationInfo info, StreamingContext context)
        {
            // Field initializers still run for this constructor, and SetObjectData then replaces
            // all three lists with ones rebuilt from info.
            SetObjectData(info);
        }

        // Implement this method to serialize data. The method is called  
        // on serialization.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info);
        }

        /// <summary>
        /// Keys are a prefix plus the decimal index; example: AbortRecipientIndex {3, 7} is written
        /// as la = 2, a0 = 3, a1 = 7. The lists are written in the order abort, filter result,
        /// unmodified, but reading goes by key, so that order does not matter.
        /// </summary>
        private void GetObjectData(SerializationInfo info)
        {
            int c;
            // Use the AddValue method to specify serialized values.
            
            // abort list:
            c = AbortRecipientIndex.Count;
            info.AddValue("la", c);
            for (int i = 0; i != c; ++i)
            {
                info.AddValue("a" + i, AbortRecipientIndex[i]);
            }

            // filter result:
            c = FilterResult.Count;
            info.AddValue("lfr", c);
            for (int i = 0; i != c; ++i)
            {
                // Each pair is stored as a nested object declared as MailRecipientListPair, so
                // that type must itself be serializable.
                info.AddValue("fr" + i, FilterResult[i], typeof(MailRecipientListPair));
            }

            // unmodified recipient
            c = UnmodifiedMailRecipient.Count;
            info.AddValue("lu", c);
            for (int i = 0; i != c; ++i)
            {
                info.AddValue("u" + i, UnmodifiedMailRecipient[i]);
            }
        }

        /// <summary>
        /// Each list is recreated with its stored count as capacity; a count of 0 yields an empty
        /// list, not null.
        /// </summary>
        private void SetObjectData(SerializationInfo info)
        {
            int c;
            
            // abort list:
            c = info.GetInt32("la");
            AbortRecipientIndex = new List<Int32>(c);
            for (int i = 0; i != c; ++i)
            {
                AbortRecipientIndex.Add(info.GetInt32("a" + i));
            }

            // filter result:
            c = info.GetInt32("lfr");
            FilterResult = new List<MailRecipientListPair>(c);
            for (int i = 0; i != c; ++i)
            {
                // The "as" cast gives null if the stored object is not a MailRecipientListPair,
                // and that null is added to the list unchanged.
                MailRecipientListPair item = info.GetValue("fr" + i, typeof(MailRecipientListPair)) as MailRecipientListPair;
                FilterResult.Add(item);
            }

            // unmodified recipient
            c = info.GetInt32("lu");
            UnmodifiedMailRecipient = new List<Int32>(c);
            for (int i = 0; i != c; ++i)
            {
                UnmodifiedMailRecipient.Add(info.GetInt32("u" + i));
            }
        }

        #endregion

        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public byte ToByte(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public char ToChar(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public double ToDouble(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public short ToInt16(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int ToInt32(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public long ToInt64(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public float ToSingle(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string ToString(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the same instance for any requested type; the other members of this interface
        /// throw.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return this;
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
