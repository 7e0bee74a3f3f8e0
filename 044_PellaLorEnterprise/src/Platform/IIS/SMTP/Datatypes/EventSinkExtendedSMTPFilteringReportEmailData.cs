/*
 * Holds a filtering report for one email: the raw mail bytes, a report state, a total and an
 * unknown recipient count, and three optional address lists for suppressed NDRs, honeypot hits and
 * greylisting hits. Each list stays null until its public getter is first read, while the matching
 * count property reports 0 for null without creating anything. Binary serialization goes through
 * ISerializable: GetObjectData writes every field under short keys and each list as a count
 * followed by one entry per index, and the private deserialization constructor reads the same keys
 * back through SetObjectData. The IConvertible members only let the object pass through as itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes
{
    [Serializable()]
    public sealed class EventSinkExtendedSMTPFilteringReportEmailData : IEventSinkExtendedSMTPFilteringReportEmailData<byte[]>, IConvertible, ISimpleSerializableObject, ISerializable
    {
        /// <summary>
        /// The where the actual data have been stored.
        /// </summary>
        private byte[] _mailData = null;
        /// <summary>
        /// The original recipient addresses that have triggered a sent honeypot actions. 
        /// May be null if no recipient caused as honeypot action.
        /// </summary>
        private List<string> _honeypotOriginalRecipientAddresses = null;
        /// <summary>
        /// The original recipient addresses that have triggered a sent greylisting actions. 
        /// May be null if no recipient caused as greylisting action.
        /// </summary>
        private List<string> _greylistingOriginalRecipientAddresses = null;

        /// <summary>
        /// Starts at NOT_AVAILABLE and is serialized as a single byte, so only enum values from 0
        /// to 255 survive a round trip unchanged.
        /// </summary>
        private ExtendedSMTPFilteringStateEnum _reportState = ExtendedSMTPFilteringStateEnum.NOT_AVAILABLE;
        /// <summary>
        /// First is the total recipient count and Second the unknown recipient count; null means
        /// both read as 0, and either count setter creates the pair on first use.
        /// </summary>
        private Pair<int, int> _recipientCountPair = null;

        /// <summary>
        /// Contains all NDR email addresses should be suppressed (not sent)
        /// </summary>
        private List<string> _suppressNDREmailAddresses = null;


        /// <summary>
        /// Leaves every field at its default: no mail data, NOT_AVAILABLE state, no counts pair and
        /// null lists.
        /// </summary>
        public EventSinkExtendedSMTPFilteringReportEmailData()
        {
        }

        /// <summary>
        /// Example: (5, 2) makes TotalRecipientCount read 5 and UnknownRecipientCount read 2.
        /// </summary>
        public EventSinkExtendedSMTPFilteringReportEmailData(int totalRecipientCount, int unknownRecipientCount)
        {
            _recipientCountPair = new Pair<int, int>(totalRecipientCount, unknownRecipientCount);
        }

        #region ISerializable Members
        
        // The special constructor is used to deserialize values. 
        private EventSinkExtendedSMTPFilteringReportEmailData(SerializationInfo info, StreamingContext context)
        {
            // The runtime calls this constructor when deserializing; all field restoring is
            // delegated to SetObjectData so the key names sit beside those written by
            // GetObjectData.
            SetObjectData(info);
        }

        // Implement this method to serialize data. The method is called  
        // on serialization.
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info);
        }

        /// <summary>
        /// Writes the fixed key set that SetObjectData expects: "e", "rs", "rc1", "rc2", then a
        /// count and indexed entries for each list. The counts are read through the properties, so
        /// a null pair is written as two zeros.
        /// </summary>
        private void GetObjectData(SerializationInfo info)
        {
            // Use the AddValue method to specify serialized values.
            info.AddValue("e", _mailData);
            info.AddValue("rs", (byte)_reportState);

            info.AddValue("rc1", TotalRecipientCount);
            info.AddValue("rc2", UnknownRecipientCount);

            // A null list is written as a count of 0 with no entries; example: two suppressed
            // addresses give sc = 2 plus two entries under the "se" prefix for index 0 and index
            // 1.
            int c = _suppressNDREmailAddresses == null ? 0 : _suppressNDREmailAddresses.Count;

            info.AddValue("sc", c);            
            for (int i = 0; i != c; ++i)
            {
                info.AddValue("se" + Conversion.ToStringLookup(i), _suppressNDREmailAddresses[i]);
            }



            c = _honeypotOriginalRecipientAddresses == null ? 0 : _honeypotOriginalRecipientAddresses.Count;
            info.AddValue("hc", c);
            for (int i = 0; i != c; ++i)
            {
                info.AddValue("he" + Conversion.ToStringLookup(i), _honeypotOriginalRecipientAddresses[i]);
            }

            c = _greylistingOriginalRecipientAddresses == null ? 0 : _greylistingOriginalRecipientAddresses.Count;
            info.AddValue("gc", c);
            for (int i = 0; i != c; ++i)
            {
                info.AddValue("ge" + Conversion.ToStringLookup(i), _greylistingOriginalRecipientAddresses[i]);
            }
        }

        /// <summary>
        /// Every key read here must have been written by GetObjectData; SerializationInfo throws
        /// when a requested key is absent, so renaming a key on only one side breaks the round
        /// trip.
        /// </summary>
        private void SetObjectData(SerializationInfo info)
        {
            _mailData = info.GetValue("e", typeof(byte[])) as byte[];
            _reportState = (ExtendedSMTPFilteringStateEnum)info.GetByte("rs");

            // The pair is always created here, so after deserialization both counts come from the
            // stream even when the serialized object had no pair.
            _recipientCountPair = new Pair<int, int>(info.GetInt32("rc1"), info.GetInt32("rc2"));

            int c = info.GetInt32("sc");
            // A count of 0 restores the list as null rather than empty, keeping the lazy-creation
            // convention; an empty list created by a getter therefore comes back as null.
            _suppressNDREmailAddresses = c == 0 ? null : new List<string>(c);
            for (int i = 0; i != c; ++i)
            {
                _suppressNDREmailAddresses.Add(info.GetString("se" + Conversion.ToStringLookup(i)));
            }


            c = info.GetInt32("hc");
            _honeypotOriginalRecipientAddresses = c == 0 ? null : new List<string>(c);
            for (int i = 0; i != c; ++i)
            {
                _honeypotOriginalRecipientAddresses.Add(info.GetString("he" + Conversion.ToStringLookup(i)));
            }

            c = info.GetInt32("gc");
            _greylistingOriginalRecipientAddresses = c == 0 ? null : new List<string>(c);
            for (int i = 0; i != c; ++i)
            {
                _greylistingOriginalRecipientAddresses.Add(info.GetString("ge" + Conversion.ToStringLookup(i)));
            }
        }

        #endregion

        #region IEventSinkExtendedSMTPFilteringReportEmailData<byte[]> Members
       

        /// <summary>
        /// Shares _mailData with MailData, so setting either property changes what both return.
        /// </summary>
        public byte[] MailDataAsBytes
        {
            get
            {
                return _mailData;
            }
            set
            {
                _mailData = value;
            }
        }

        public byte[] MailData
        {
            get
            {
                return _mailData;
            }
            set
            {
                _mailData = value;
            }
        }

        public int MailDataLength
        {
            get
            {
                // Null mail data reports a length of 0 instead of throwing.
                return _mailData == null ? 0 : _mailData.Length;
            }
        }

        public ExtendedSMTPFilteringStateEnum ReportState
        {
            get
            {
                return _reportState;
            }
            set
            {
                _reportState = value;
            }
        }

        /// <summary>
        /// Reads the count without creating the list, unlike GreylistingOriginalRecipientAddresses,
        /// so checking for entries does not allocate.
        /// </summary>
        public int GreylistingOriginalRecipientAddressesCount
        {
            get
            {
                if (_greylistingOriginalRecipientAddresses != null)
                {
                    return _greylistingOriginalRecipientAddresses.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Creates the list on first read and hands out the stored instance, so callers add
        /// addresses straight into it; the value returned is never null.
        /// </summary>
        public List<string> GreylistingOriginalRecipientAddresses
        {
            get
            {
                if (_greylistingOriginalRecipientAddresses == null)
                {
                    _greylistingOriginalRecipientAddresses = new List<string>();
                }

                return _greylistingOriginalRecipientAddresses;
            }
        }

        public int HoneypotOriginalRecipientAddressesCount
        {
            get
            {
                if (_honeypotOriginalRecipientAddresses != null)
                {
                    return _honeypotOriginalRecipientAddresses.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Same lazy creation as the greylisting list; entries added to the returned list are the
        /// ones serialized under the "he" prefix.
        /// </summary>
        public List<string> HoneypotOriginalRecipientAddresses
        {
            get
            {
                if (_honeypotOriginalRecipientAddresses == null)
                {
                    _honeypotOriginalRecipientAddresses = new List<string>();
                }

                return _honeypotOriginalRecipientAddresses;
            }
        }

        public int SuppressNDREmailAddressesCount
        {
            get
            {
                if (_suppressNDREmailAddresses != null)
                {
                    return _suppressNDREmailAddresses.Count;
                }

                return 0;
            }
        }


        /// <summary>
        /// Lazily created like the other lists; its entries are serialized under the "sc" count and
        /// "se" prefix keys.
        /// </summary>
        public List<string> SuppressNDREmailAddresses
        {
            get
            {
                if (_suppressNDREmailAddresses == null)
                {
                    _suppressNDREmailAddresses = new List<string>();
                }

                return _suppressNDREmailAddresses;
            }
        }

        public int TotalRecipientCount
        {
            get
            {
                if (_recipientCountPair == null)
	            {
                    return 0;
	            }

                return _recipientCountPair.First;
            }
            // When no pair exists yet the unknown count starts at 0; example: a fresh object given
            // TotalRecipientCount = 10 holds (10, 0), and a later UnknownRecipientCount = 3 makes
            // it (10, 3).
            set
            {
                if (_recipientCountPair == null)
                {
                    _recipientCountPair = new Pair<int, int>(value, 0);
                }
                else
                {
                    _recipientCountPair.First = value;
                }
            }
	    }

        public int UnknownRecipientCount
        {
            get
            {
                if (_recipientCountPair == null)
                {
                    return 0;
                }

                return _recipientCountPair.Second;
            }
            // Mirror of the total setter: on a fresh object this creates (0, value) and leaves the
            // total at 0.
            set
            {
                if (_recipientCountPair == null)
                {
                    _recipientCountPair = new Pair<int, int>(0, value);
                }
                else
                {
                    _recipientCountPair.Second = value;
                }
            }
        }

        #endregion

        #region IConvertible Members

        /// <summary>
        /// Reports Object, and each primitive conversion below throws InvalidCastException.
        /// </summary>
        public System.TypeCode GetTypeCode()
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
        /// Returns this same instance whatever conversionType is requested, so converting through
        /// IConvertible hands back the object unchanged.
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
