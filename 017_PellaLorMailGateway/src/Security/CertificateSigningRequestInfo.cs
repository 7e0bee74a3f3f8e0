/*
 * Holds the subject fields of a certificate signing request, plus a key length, and converts
 * between them and a BouncyCastle X509Name. The fields are country, state, locality, common name,
 * email, and lists of organisation and organisational-unit names. Create reads a parsed subject
 * into a new instance. CreateSubject goes the other way, building a comma-separated string such as
 * "C=..,CN=.." that ToString and X509Name both use. Binary serialization is checked against the
 * Version property and writes each list as a count followed by its items, while JSON writes the
 * same eight values by name. One equality check compares another instance field by field; the
 * other matches a .NET distinguished name on common name only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PellaLor.MailGateway.Security
{
    using Common.Data;
    using Common.Diagnostics;
    using Common.IO.Serialization;
    using Common.IO.Serialization.JSON;

    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.X509;

    /// <summary>
    /// Used as a holder of data for a certificate signing request. This is used for data validation for a .NET X509Certificate object.
    /// </summary>
    [Serializable]
    public sealed class CertificateSigningRequestInfo : Settings, IEquatable<CertificateSigningRequestInfo>, IEquatable<X500DistinguishedName>, IJSONSerializableObject
    {
        /// <summary>
        /// The key length comes from its field initializer. Both lists stay null until a getter or
        /// deserializer creates them.
        /// </summary>
        public CertificateSigningRequestInfo()
        {
        }

        /// <summary>
        /// Each list gets exactly one entry, even when the argument is null or empty. CreateSubject
        /// later skips such an entry, so it does not appear in the subject string.
        /// </summary>
        public CertificateSigningRequestInfo(string country, string state, string localityName, string organizationalName,
            string organizationalUnitName, string commonName, string emailAddress) : this()
        {
            _country = country;
            _state = state;
            _localityName = localityName;
            _commonName = commonName;
            _emailAddress = emailAddress;
            _organizationalNameList = new List<string>(1);
            _organizationalNameList.Add(organizationalName);
            _organizationalUnitNameList = new List<string>(1);
            _organizationalUnitNameList.Add(organizationalUnitName);
        }

        #region Serializable Code

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateSigningRequestInfo"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        /// <remarks>
        /// This &lt;init&gt;()-instance-method is a constructor used only for the purpose of 
        /// serialization. 
        /// 
        /// *** INTENDED FOR SERIALIZATION USE ONLY! *** NOT FOR GENERAL USE! *** 
        /// </remarks>
        private CertificateSigningRequestInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Deserializes the object data callback.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="version">The version.</param>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Data whose stored version differs from VERSION is skipped entirely. The instance
            // then keeps its defaults: key length 2048, null strings and null lists.
            if (version == VERSION)
            {
                _country = reader.ReadString();
                _state = reader.ReadString();
                _localityName = reader.ReadString();
                _commonName = reader.ReadString();
                _emailAddress = reader.ReadString();
                _keyLength = reader.ReadInt32(DEFAULT_KEY_LENGTH);

                // The count prefix comes from SerializeObjectDataCallback. A list that was null
                // when written has count 0 and comes back as an empty list rather than null.
                int count = reader.ReadInt32();
                _organizationalNameList = new List<string>(count);
                for (int i = 0; i != count; i++)
                {
                    _organizationalNameList.Add(reader.ReadString());
                }

                count = reader.ReadInt32();
                _organizationalUnitNameList = new List<string>(count);
                for (int i = 0; i != count; i++)
                {
                    _organizationalUnitNameList.Add(reader.ReadString());
                }
            }
        }

        /// <summary>
        /// Serializes the object data callback.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The order here must mirror DeserializeObjectDataCallback: five strings, the key
            // length, then the two counted lists.
            writer.Write(_country);
            writer.Write(_state);
            writer.Write(_localityName);
            writer.Write(_commonName);
            writer.Write(_emailAddress);
            writer.Write(_keyLength);

            // A null list is written as a count of 0 with no items, which keeps the reader's two
            // loops in step.
            int count = (_organizationalNameList != null) ? _organizationalNameList.Count : 0;
            writer.Write(count);
            for (int i = 0; i != count; i++)
            {
                writer.Write(_organizationalNameList[i]);
            }

            count = (_organizationalUnitNameList != null) ? _organizationalUnitNameList.Count : 0;
            writer.Write(count);
            for (int i = 0; i != count; i++)
            {
                writer.Write(_organizationalUnitNameList[i]);
            }
        }
        #endregion

        /// <summary>
        /// The two lists are written as whole values. Nulls are still emitted because
        /// serializeDefault is true.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Country", _country, serializeDefault: true),
                writer.CreateAttributeSerializer("State", _state, serializeDefault: true),
                writer.CreateAttributeSerializer("LocalityName", _localityName, serializeDefault: true),
                writer.CreateAttributeSerializer("CommonName", _commonName, serializeDefault: true),
                writer.CreateAttributeSerializer("EmailAddress", _emailAddress, serializeDefault: true),
                writer.CreateAttributeSerializer("KeyLength", _keyLength, serializeDefault: true),
                writer.CreateAttributeSerializer("OrganizationalNameList", _organizationalNameList, serializeDefault: true),
                writer.CreateAttributeSerializer("OrganizationalUnitNameList", _organizationalUnitNameList, serializeDefault: true)
            );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // KeyLength falls back to DEFAULT_KEY_LENGTH and every other attribute falls back to
            // null; the names match those written by JsonSerialize.
            reader.Deserialize(
                reader.CreateAttributeDeserializer("Country", (string v) => { _country = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("State", (string v) => { _state = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("LocalityName", (string v) => { _localityName = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("CommonName", (string v) => { _commonName = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("EmailAddress", (string v) => { _emailAddress = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("KeyLength", (v) => { _keyLength = v; }, DEFAULT_KEY_LENGTH, deserializeDefault: true),
                reader.CreateAttributeDeserializer("OrganizationalNameList", (List<string> v) => { _organizationalNameList = v; }, null, deserializeDefault: true),
                reader.CreateAttributeDeserializer("OrganizationalUnitNameList", (List<string> v) => { _organizationalUnitNameList = v; }, null, deserializeDefault: true)
            );
        }

        /// <summary>
        /// DeserializeObjectDataCallback compares incoming data against this value. Raising VERSION
        /// without reading the older layout there would drop previously saved data.
        /// </summary>
        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                _emailAddress = value;
            }
        }

        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
            }
        }

        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public string LocalityName
        {
            get
            {
                return _localityName;
            }
            set
            {
                _localityName = value;
            }
        }

        /// <summary>
        /// The getter creates the list when it is null, so it never returns null. Create relies on
        /// this when it calls Clear and Add.
        /// </summary>
        public List<string> OrganizationalName
        {
            get
            {
                if (_organizationalNameList == null)
                {
                    _organizationalNameList = new List<string>();
                }
                return _organizationalNameList;
            }
            set
            {
                _organizationalNameList = value;
            }
        }

        /// <summary>
        /// The lazy creation works as in OrganizationalName, so callers may add units without a
        /// null check.
        /// </summary>
        public List<string> OrganizationalUnitName
        {
            get
            {
                if (_organizationalUnitNameList == null)
                {
                    _organizationalUnitNameList = new List<string>();
                }
                return _organizationalUnitNameList;
            }
            set
            {
                _organizationalUnitNameList = value;
            }
        }

        public string CommonName
        {
            get
            {
                return _commonName;
            }
            set
            {
                _commonName = value;
            }
        }

        /// <summary>
        /// Not part of the subject. CreateSubject and Create ignore it; only serialization and
        /// Equals use it.
        /// </summary>
        public int KeyLength
        {
            get
            {
                return _keyLength;
            }
            set
            {
                _keyLength = value;
            }
        }

        /// <summary>
        /// Converts an attribute list (organization or organizational unit) into a readable string.
        /// </summary>
        /// <param name="attributeList">An attribute list.</param>
        /// <returns></returns>
        public string AttributeListToString(List<string> attributeList)
        {
            // Capacity is an estimate of twenty characters per entry, and a null list throws on
            // Count. The separator is decided by the builder's length, so ["A","B"] gives "A, B",
            // while ["","B"] gives "B" because the empty first value leaves the builder empty.
            StringBuilder sb = new StringBuilder(attributeList.Count * 20);
            foreach (string value in attributeList)
            {
                if (sb.Length != 0)
                {
                    sb.Append(", ");
                }
                sb.Append(value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the X509Name associated with this instance.
        /// </summary>
        internal X509Name X509Name
        {
            get
            {
                // A new name is parsed from the escaped CreateSubject string on every get, so it
                // always reflects the current field values.
                return new X509Name(CreateSubject());
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return CreateSubject();
        }

        /// <summary>
        /// Walks the subject's OIDs and keeps only those whose symbol is found in
        /// X509Name.DefaultSymbols and matches one of the seven cases; every other symbol falls
        /// through the switch. Single-valued attributes take the first value, while O and OU take
        /// every value.
        /// </summary>
        internal static CertificateSigningRequestInfo Create(X509Name subject)
        {
            CertificateSigningRequestInfo info = new CertificateSigningRequestInfo();
            foreach (DerObjectIdentifier oid in subject.GetOidList())
            {
                if (X509Name.DefaultSymbols.ContainsKey(oid))
                {
                    IList attributeList = subject.GetValueList(oid);
                    if (attributeList != null && attributeList.Count != 0)
                    {
                        string symbol = X509Name.DefaultSymbols[oid] as string;
                        switch (symbol)
                        {
                            case "C":
                                info.Country = attributeList[0] as string;
                                break;
                            case "ST":
                                info.State = attributeList[0] as string;
                                break;
                            case "L":
                                info.LocalityName = attributeList[0] as string;
                                break;
                            case "O":
                                // GetValueList returns all values for the OID, and the OID can
                                // occur more than once in GetOidList. Clearing first keeps a
                                // repeated visit from adding the same values again.
                                info.OrganizationalName.Clear();
                                foreach (string value in attributeList)
                                {
                                    info.OrganizationalName.Add(value);
                                }
                                break;
                            case "OU":
                                info.OrganizationalUnitName.Clear();
                                foreach (string value in attributeList)
                                {
                                    info.OrganizationalUnitName.Add(value);
                                }
                                break;
                            case "CN":
                                info.CommonName = attributeList[0] as string;
                                break;
                            case "E":
                                info.EmailAddress = attributeList[0] as string;
                                break;
                        }
                    }
                }
            }
            // Returns null rather than an empty holder when no recognised attribute was found;
            // CertificateKeyInfo passes that null on to its caller.
            return info.IsEmpty ? null : info;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        private bool IsEmpty
        {
            get
            {
                // KeyLength is not considered, so an instance holding only a non-default key
                // length still counts as empty.
                return string.IsNullOrEmpty(_country) &&
                    string.IsNullOrEmpty(_state) &&
                    string.IsNullOrEmpty(_localityName) &&
                    string.IsNullOrEmpty(_commonName) &&
                    string.IsNullOrEmpty(_emailAddress) &&
                    (_organizationalNameList == null || _organizationalNameList.Count == 0) &&
                    (_organizationalUnitNameList == null || _organizationalUnitNameList.Count == 0);
            }
        }

        /// <summary>
        /// Attributes always come out in the order C, ST, L, O, OU, CN, E, whatever order the
        /// source subject used. Empty values are omitted. For example, country "GB" and common name
        /// "mail.local" with everything else null give "C=GB,CN=mail.local".
        /// </summary>
        private string CreateSubject()
        {
            StringBuilder sb = new StringBuilder(512);
            AppendAttribute(sb, "C", _country);
            AppendAttribute(sb, "ST", _state);
            AppendAttribute(sb, "L", _localityName);
            AppendAttribute(sb, "O", _organizationalNameList);
            AppendAttribute(sb, "OU", _organizationalUnitNameList);
            AppendAttribute(sb, "CN", _commonName);
            AppendAttribute(sb, "E", _emailAddress);
            return sb.ToString();
        }

        /// <summary>
        /// A null list appends nothing. Each entry is passed to the string overload, so empty
        /// entries are skipped there.
        /// </summary>
        private static void AppendAttribute(StringBuilder sb, string attributeName, List<string> attributeValues)
        {
            if (attributeValues != null)
            {
                foreach (string attributeValue in attributeValues)
                {
                    AppendAttribute(sb, attributeName, attributeValue);
                }
            }
        }

        private static void AppendAttribute(StringBuilder sb, string attributeName, string attributeValue)
        {
            // A comma is added only between attributes, never before the first. For example,
            // organisation "R+D, Ltd" is appended as "O=R\+D\, Ltd".
            if (!string.IsNullOrEmpty(attributeValue))
            {
                if (sb.Length != 0)
                {
                    sb.Append(',');
                }
                // Separator characters inside values are escaped with a backslash so the
                // string parses back into the same attributes.
                sb.Append(attributeName).Append('=').Append(attributeValue.Replace("\\", "\\\\").Replace(",", "\\,").Replace("+", "\\+").Replace("\"", "\\\""));
            }
        }

        #region IEquatable<CertificateSigningRequestInfo> Members

        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive. The lists must match
        /// item by item and in the same order.
        /// </summary>
        public bool Equals(CertificateSigningRequestInfo other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if ((object)other == null)
            {
                return false;
            }
            return
                _keyLength == other._keyLength &&
                _country == other._country &&
                _state == other._state &&
                _localityName == other._localityName &&
                _commonName == other._commonName &&
                _emailAddress == other._emailAddress &&
                CompareAttributeLists(_organizationalNameList, other._organizationalNameList) &&
                CompareAttributeLists(_organizationalUnitNameList, other._organizationalUnitNameList);
        }

        /// <summary>
        /// A null list never equals an empty one, and order matters: ["a","b"] against ["b","a"]
        /// returns false at index 0.
        /// </summary>
        private static bool CompareAttributeLists(List<string> l1, List<string> l2)
        {
            if (l1 == null && l2 == null)
            {
                return true;
            }
            if (l1 != null && l2 != null)
            {
                int count = l1.Count;
                if (count == l2.Count)
                {
                    for (int i = 0; i != count; i++)
                    {
                        if (l1[i] != l2[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IEquatable<X500DistinguishedName> Members

        /// <summary>
        /// Only the common name takes part; all other fields are ignored. A null name, or one with
        /// no CN attribute, returns false. Each CN value is compared with _commonName through
        /// Common.Functions.StringCompareIgnoreCase, and the first match returns true.
        /// </summary>
        public bool Equals(X500DistinguishedName distinguishedName)
        {
            if (distinguishedName != null)
            {
                X509Name x509Name = new X509Name(distinguishedName.Name);
                foreach (string cn in x509Name.GetValueList(X509Name.CN))
                {
                    // We compare each CN because the certificate may be an internally signed certificate
                    // with a CN running like "*.*.com | Internal CA" but the Common could be "*.example.com" in this case.
                    if (Common.Functions.StringCompareIgnoreCase(_commonName, cn))
                        return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Written by the serializer through the Version property and checked again on read.
        /// </summary>
        private const uint VERSION = 1;
        /// <summary>
        /// Used by the field initializer and as the fallback for both the binary and JSON reads of
        /// the key length.
        /// </summary>
        private const int DEFAULT_KEY_LENGTH = 2048;

        private string _country;
        private string _state;
        private string _localityName;
        private List<string> _organizationalNameList;
        private List<string> _organizationalUnitNameList;
        private string _commonName;
        private string _emailAddress;
        private int _keyLength = DEFAULT_KEY_LENGTH;
    }
}
