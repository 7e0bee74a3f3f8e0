/*
 * Holds one mail routing rule and converts it to and from two formats. A rule is inbound or
 * outbound and carries a name, target addresses, domain patterns, a size limit and an SMTP
 * greeting; outbound rules also carry backend network ranges and three mail-direction flags. The
 * binary path pairs SerializeObjectDataCallback, which always writes the newest layout, with
 * DeserializeObjectDataCallback, which reads any of seven layouts by the version number it is
 * given; the outbound-only tail is written and read only when the type is Outbound, so the type
 * must be known before that tail. The JSON path uses named attributes and then normalizes nulls,
 * domain text and direction flags. Validate checks a rule by its type, and
 * IsInBackendAddressNetworkRange tests a client address against the nested
 * BackendAddressNetworkRange objects.
 */
#pragma warning disable NotAccessedField.Local
#pragma warning disable RedundantUsingDirective
#pragma warning disable InconsistentNaming
#pragma warning disable RedundantOverridenMember
#pragma warning disable RedundantNameQualifier
#pragma warning disable RedundantStringFormatCall
#pragma warning disable IncorrectReturnTypeForOperator
#pragma warning disable MemberCanBePrivate.Global
#pragma warning disable ArrangeThisQualifier

using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Net;
using NetworkIPAddress = System.Net.IPAddress;
using System.Net.NetworkInformation;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Resources;
using PellaLor.Common.Security.Mono.Math;
using PellaLor.Common.Net;


namespace PellaLor.MailGateway.Net.Routing
{
    #region RoutingEntry
    /// <summary>
    /// Binary form goes through the versioned callbacks below; the private (SerializationInfo,
    /// StreamingContext) constructor only forwards to the base class.
    /// </summary>
    [Serializable]
    public sealed class RoutingEntry
        : Settings, IJSONSerializableObject
    {
        /// <summary>
        /// Guid.Empty, so a rule made with the parameterless constructor has no identity until
        /// UniqueID is set or a stored value is read.
        /// </summary>
        private static readonly Guid DEFAULT_UNIQUEID = Guid.Empty;
        /// <summary>
        /// Comes from configuration, so it cannot be a const. It also stays in place when an old
        /// layout without a size field (versions 1 to 3) is read, because those cases never assign
        /// _maxMessageSize.
        /// </summary>
        public static readonly int DEFAULT_MAX_MESSAGE_SIZE = WhitelabelConfiguration.DefaultMaxSMTPMessageSize;
        /// <summary>
        /// Fallback port for an address entry whose stored or JSON port is missing.
        /// </summary>
        public const int DEFAULT_PORT = 25;
        /// <summary>
        /// A null name makes Validate return false for both route types until a name is set.
        /// </summary>
        private const string DEFAULT_NAME = null;
        private const RoutingTypeEnum DEFAULT_TYPE = RoutingTypeEnum.Inbound;
        private const bool DEFAULT_ENABLE_STATE = true;
        private const bool DEFAULT_ISDYNAMICIP = false;
        /// <summary>
        /// Made only of printable ASCII, so it passes ValidateSMTPGreetingPhrase.
        /// </summary>
        public const string DEFAULT_SMTP_GREETING_PHRASE = "PellaLor ESMTP service ready";
        /// <summary>
        /// The three direction defaults (inbound on, outbound and internal off) seed new objects
        /// and are written back by JsonDeserialize whenever a flag must be reset.
        /// </summary>
        private const bool SUPPORTED_MAILDIRECTIONS_INBOUND_DEFAULT_ENABLED = true;
        private const bool SUPPORTED_MAILDIRECTIONS_OUTBOUND_DEFAULT_ENABLED = false;
        private const bool SUPPORTED_MAILDIRECTIONS_INTERNAL_DEFAULT_ENABLED = false;
        /// <summary>
        /// Layout number reported by Version and written by SerializeObjectDataCallback; a change
        /// to the field order needs a new number and a matching case in
        /// DeserializeObjectDataCallback.
        /// </summary>
        private const uint VERSION = 7;
        private Guid _uniqueID = DEFAULT_UNIQUEID;
        private string _name;
        private bool _enabled = DEFAULT_ENABLE_STATE;
        /// <summary>
        /// Only the first entry is checked by Validate, and that check requires at least one entry.
        /// </summary>
        private List<RouteAddressInformation> _addressList = new List<RouteAddressInformation>(1);
        private int _maxMessageSize = DEFAULT_MAX_MESSAGE_SIZE;
        private string _smtpGreetingPhrase = DEFAULT_SMTP_GREETING_PHRASE;
        private WildcardList _domains = new WildcardList();
        private RoutingTypeEnum _type;
        /// <summary>
        /// Only outbound rules keep entries here; inbound rules get an empty list from
        /// JsonDeserialize and never write or read this list in the binary form.
        /// </summary>
        private List<BackendAddressNetworkRange> _backendAddressNetworkRanges = new List<BackendAddressNetworkRange>(0);
        /// <summary>
        /// Index 0 is inbound, 1 outbound and 2 internal. The reference is readonly but the
        /// contents are changed by the properties and both deserializers, and
        /// SupportedMailDirections hands out this same array, so callers can change flags through
        /// it.
        /// </summary>
        private readonly bool[] _supportedMailDirections = new bool[] { SUPPORTED_MAILDIRECTIONS_INBOUND_DEFAULT_ENABLED, SUPPORTED_MAILDIRECTIONS_OUTBOUND_DEFAULT_ENABLED, SUPPORTED_MAILDIRECTIONS_INTERNAL_DEFAULT_ENABLED, };
        private Guid _usergroupID = Guid.Empty;
        #region Constructors
        /// <summary>
        /// Leaves identity, name and lists at their initializer values; the deserializers fill the
        /// fields afterwards.
        /// </summary>
        public RoutingEntry()
        {
        }

        public RoutingEntry(Guid uniqueID)
        {
            _uniqueID = uniqueID;
        }

        /// <summary>
        /// Used when the object is rebuilt through SerializationInfo; field initializers still run
        /// first, so any field a given version does not read keeps its default.
        /// </summary>
        private RoutingEntry(
            SerializationInfo info,
            StreamingContext context
            )
            : base(info, context)
        {
        }
        #endregion
        #region (De)serialization
        /// <summary>
        /// Reads fields in exactly the order the writer of that version wrote them, and every read
        /// passes its own fallback value. Versions 7 and 6 share one layout, and any version number
        /// without a case reads nothing and leaves all fields at their initializer values.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // What each layout adds: 1 has base fields and addresses without a dynamic-IP flag, 2
            // adds that flag, 3 adds the user group id, 4 adds the size limit, 5 adds the
            // greeting, and 6 and 7 add the outbound tail.
            switch (version)
            {
                case 7:
                case 6:
                {
                    this._uniqueID = reader.ReadGuid(RoutingEntry.DEFAULT_UNIQUEID);
                    this._name = reader.ReadString(DEFAULT_NAME);
                    // The type has to be read here, before the optional tail, because it decides
                    // whether the outbound ranges and flags are present in the stream.
                    this._type = (RoutingTypeEnum)reader.ReadByte((byte)0);
                    this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                    this._maxMessageSize = reader.ReadInt32(RoutingEntry.DEFAULT_MAX_MESSAGE_SIZE);
                    this._smtpGreetingPhrase = reader.ReadString(DEFAULT_SMTP_GREETING_PHRASE);

                    // An address count followed by four values per entry.
                    int length = reader.ReadInt32(0);
                    this._addressList = new List<RouteAddressInformation>(length);
                    for (int i = 0; i != length; ++i)
                    {
                        // All four values are read even when the address is empty so the stream
                        // stays aligned; empty addresses are then dropped, so a stored count of 3
                        // with an empty middle entry yields a list of 2.
                        string address = reader.ReadString(string.Empty);
                        int port = reader.ReadInt32(DEFAULT_PORT);
                        RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)0);
                        bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);

                        if (address.Length != 0)
                            _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                    }

                    length = reader.ReadInt32(0);
                    // Domains are stored as read, without the trimming and lowercasing that the
                    // JSON path applies.
                    this._domains = new WildcardList(length);
                    for (int i = 0; i != length; ++i)
                    {
                        this._domains.Add(reader.ReadString(string.Empty));
                    }

                    this._usergroupID = reader.ReadGuid(Guid.Empty);

                    // Inbound rules have no tail, so they keep an empty range list and the default
                    // direction flags.
                    if (_type == RoutingTypeEnum.Outbound)
                    {
                        length = reader.ReadInt32(0);
                        this._backendAddressNetworkRanges = new List<BackendAddressNetworkRange>(length);
                        for (int i = 0; i != length; ++i)
                        {
                            // Both arrays are read before the null check, so a skipped pair still
                            // consumes its two values and the next pair starts in the right place.
                            byte[] ipAddressFrom = reader.ReadByteArray(null);
                            byte[] ipAddressTo = reader.ReadByteArray(null);

                            // The range constructor orders the pair, so a stored pair with the
                            // higher address first comes back low to high.
                            if (ipAddressFrom != null && ipAddressTo != null)
                                _backendAddressNetworkRanges.Add(
                                    new BackendAddressNetworkRange(new Pair<NetworkIPAddress, NetworkIPAddress>(
                                                                       new NetworkIPAddress(ipAddressFrom),
                                                                       new NetworkIPAddress(ipAddressTo)
                                                                       )
                                                                   )
                                    );
                        }

                        // Fixed order inbound, outbound, internal, the same order
                        // SerializeObjectDataCallback writes them.
                        this._supportedMailDirections[0] = reader.ReadBoolean(SUPPORTED_MAILDIRECTIONS_INBOUND_DEFAULT_ENABLED);
                        this._supportedMailDirections[1] = reader.ReadBoolean(SUPPORTED_MAILDIRECTIONS_OUTBOUND_DEFAULT_ENABLED);
                        this._supportedMailDirections[2] = reader.ReadBoolean(SUPPORTED_MAILDIRECTIONS_INTERNAL_DEFAULT_ENABLED);
                    }
                    break;
                }
                // Same as the version 6 layout minus the tail. An outbound rule loaded from here
                // keeps the default flags, so its outbound flag is false and
                // IsInBackendAddressNetworkRange returns false for it until the flag is set.
                case 5:
                {
                    this._uniqueID = reader.ReadGuid(RoutingEntry.DEFAULT_UNIQUEID);
                    this._name = reader.ReadString(DEFAULT_NAME);
                    this._type = (RoutingTypeEnum)reader.ReadByte((byte)0);
                    this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                    this._maxMessageSize = reader.ReadInt32(RoutingEntry.DEFAULT_MAX_MESSAGE_SIZE);
                    this._smtpGreetingPhrase = reader.ReadString(DEFAULT_SMTP_GREETING_PHRASE);

                    int length = reader.ReadInt32(0);
                    this._addressList = new List<RouteAddressInformation>(length);
                    for (int i = 0; i != length; ++i)
                    {
                        string address = reader.ReadString(string.Empty);
                        int port = reader.ReadInt32(DEFAULT_PORT);
                        RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)0);
                        bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);

                        if (address.Length != 0)
                            _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                    }

                    length = reader.ReadInt32(0);
                    this._domains = new WildcardList(length);
                    for (int i = 0; i != length; ++i)
                    {
                        this._domains.Add(reader.ReadString(string.Empty));
                    }

                    this._usergroupID = reader.ReadGuid(Guid.Empty);
                    break;
                }
                // No greeting in this layout, so _smtpGreetingPhrase stays at
                // DEFAULT_SMTP_GREETING_PHRASE.
                case 4:
                {
                    this._uniqueID = reader.ReadGuid(RoutingEntry.DEFAULT_UNIQUEID);
                    this._name = reader.ReadString(DEFAULT_NAME);
                    this._type = (RoutingTypeEnum)reader.ReadByte((byte)0);
                    this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                    this._maxMessageSize = reader.ReadInt32(RoutingEntry.DEFAULT_MAX_MESSAGE_SIZE);

                    int length = reader.ReadInt32(0);
                    this._addressList = new List<RouteAddressInformation>(length);
                    for (int i = 0; i != length; ++i)
                    {
                        string address = reader.ReadString(string.Empty);
                        int port = reader.ReadInt32(DEFAULT_PORT);
                        RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)0);
                        bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);

                        if (address.Length != 0)
                            _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                    }

                    length = reader.ReadInt32(0);
                    this._domains = new WildcardList(length);
                    for (int i = 0; i != length; ++i)
                    {
                        this._domains.Add(reader.ReadString(string.Empty));
                    }

                    this._usergroupID = reader.ReadGuid(Guid.Empty);
                    break;
                }
                // No size limit in this layout, so _maxMessageSize stays at
                // DEFAULT_MAX_MESSAGE_SIZE.
                case 3:
                {
                    this._uniqueID = reader.ReadGuid(RoutingEntry.DEFAULT_UNIQUEID);
                    this._name = reader.ReadString(DEFAULT_NAME);
                    this._type = (RoutingTypeEnum)reader.ReadByte((byte)0);
                    this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);

                    int length = reader.ReadInt32(0);
                    this._addressList = new List<RouteAddressInformation>(length);
                    for (int i = 0; i != length; ++i)
                    {
                        string address = reader.ReadString(string.Empty);
                        int port = reader.ReadInt32(DEFAULT_PORT);
                        RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)0);
                        bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);

                        if (address.Length != 0)
                            _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                    }

                    length = reader.ReadInt32(0);
                    this._domains = new WildcardList(length);
                    for (int i = 0; i != length; ++i)
                    {
                        this._domains.Add(reader.ReadString(string.Empty));
                    }

                    this._usergroupID = reader.ReadGuid(Guid.Empty);
                    break;
                }
                // No user group id in this layout, so _usergroupID stays Guid.Empty.
                case 2:
                {
                    this._uniqueID = reader.ReadGuid(RoutingEntry.DEFAULT_UNIQUEID);
                    this._name = reader.ReadString(DEFAULT_NAME);
                    this._type = (RoutingTypeEnum)reader.ReadByte((byte)0);
                    this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);

                    int length = reader.ReadInt32(0);
                    this._addressList = new List<RouteAddressInformation>(length);
                    for (int i = 0; i != length; ++i)
                    {
                        string address = reader.ReadString(string.Empty);
                        int port = reader.ReadInt32(DEFAULT_PORT);
                        RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)0);
                        bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);

                        if (address.Length != 0)
                            _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                    }

                    length = reader.ReadInt32(0);
                    this._domains = new WildcardList(length);
                    for (int i = 0; i != length; ++i)
                    {
                        this._domains.Add(reader.ReadString(string.Empty));
                    }
                    break;
                }
                // Oldest layout: addresses carry no dynamic-IP flag and each gets
                // DEFAULT_ISDYNAMICIP, so every loaded address is treated as static.
                case 1:
                {
                    this._uniqueID = reader.ReadGuid(RoutingEntry.DEFAULT_UNIQUEID);
                    this._name = reader.ReadString(DEFAULT_NAME);
                    this._type = (RoutingTypeEnum)reader.ReadByte((byte)0);
                    this._enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);

                    int length = reader.ReadInt32(0);
                    this._addressList = new List<RouteAddressInformation>(length);
                    for (int i = 0; i != length; ++i)
                    {
                        string address = reader.ReadString(string.Empty);
                        int port = reader.ReadInt32(DEFAULT_PORT);
                        RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)0);

                        if (address.Length != 0)
                            _addressList.Add(new RouteAddressInformation(address, port, state, DEFAULT_ISDYNAMICIP));
                    }

                    length = reader.ReadInt32(0);
                    this._domains = new WildcardList(length);
                    for (int i = 0; i != length; ++i)
                    {
                        this._domains.Add(reader.ReadString(string.Empty));
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Always writes the version 7 layout; the order below must stay identical to the version 7
        /// and 6 case of DeserializeObjectDataCallback, or every later field is read from the wrong
        /// position.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_uniqueID);
            writer.Write(_name);
            writer.Write((byte)_type);
            writer.Write(_enabled);
            writer.Write(_maxMessageSize);
            writer.Write(_smtpGreetingPhrase);

            // Every entry is written, but one with an empty address is dropped again when read
            // back.
            writer.Write(_addressList.Count);
            foreach (RouteAddressInformation addressInformation in _addressList)
            {
                writer.Write(addressInformation.Address);
                writer.Write(addressInformation.Port);
                writer.Write((byte)addressInformation.State);
                writer.Write(addressInformation.IsDynamicIP);
            }

            writer.Write(_domains.Count);
            foreach (string domain in _domains)
            {
                writer.Write(domain);
            }

            writer.Write(_usergroupID);

            // Same condition the reader uses. If a rule's type is changed from Outbound to
            // Inbound, its ranges and flags are not written and are gone after a reload.
            if (_type == RoutingTypeEnum.Outbound)
            {
                writer.Write(_backendAddressNetworkRanges.Count);
                foreach (BackendAddressNetworkRange backendAddressNetworkRange in _backendAddressNetworkRanges)
                {
                    // Raw address bytes (4 for IPv4, 16 for IPv6), already in low-to-high order
                    // because BackendAddressNetworkRange orders its pair when built.
                    writer.Write(backendAddressNetworkRange.NetworkRange.First.GetAddressBytes());
                    writer.Write(backendAddressNetworkRange.NetworkRange.Second.GetAddressBytes());
                }

                writer.Write(_supportedMailDirections[0]);
                writer.Write(_supportedMailDirections[1]);
                writer.Write(_supportedMailDirections[2]);
            }
        }
        #endregion
        #region JSON (de)serialization
        /// <summary>
        /// Builds the outbound-only attributes only for outbound rules and passes that array, or
        /// null for inbound rules, ahead of the common attributes.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            JsonAttributeSerializer[] additionalOutboundFields = (_type == RoutingTypeEnum.Outbound)
                                           ? new[]
                                                 {
                                                     writer.CreateAttributeSerializer("BackendAddressNetworkRanges", _backendAddressNetworkRanges, true),
                                                     writer.CreateAttributeSerializer("SupportsInboundMailDirection", _supportedMailDirections[0], true),
                                                     writer.CreateAttributeSerializer("SupportsOutboundMailDirection", _supportedMailDirections[1], true),
                                                     writer.CreateAttributeSerializer("SupportsInternalMailDirection", _supportedMailDirections[2], true),
                                                 }
                                           : null;

            writer.Serialize(
                additionalOutboundFields,
                writer.CreateAttributeSerializer("UniqueID", _uniqueID, true),
                writer.CreateAttributeSerializer("Name", _name, true),
                writer.CreateAttributeSerializer("Type", (byte)_type, true),
                writer.CreateAttributeSerializer("Enabled", _enabled, true),
                writer.CreateAttributeSerializer("MaxMessageSize", _maxMessageSize, true),
                writer.CreateAttributeSerializer("SmtpGreetingPhrase", _smtpGreetingPhrase, true),
                writer.CreateAttributeSerializer("AddressList", _addressList, true),
                writer.CreateAttributeSerializer("Domains", _domains, true),
                writer.CreateAttributeSerializer("UsergroupID", _usergroupID, true)
                );
        }

        /// <summary>
        /// Each attribute gets a setter delegate and a fallback value. The three TriState locals
        /// record which direction attributes were actually present, so the pass after reading can
        /// tell an absent flag from an explicit false.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            TriState supportsInboundMailDirections = TriState.TriStateNotSet;
            TriState supportsOutboundMailDirection = TriState.TriStateNotSet;
            TriState supportsInternalMailDirection = TriState.TriStateNotSet;

            reader.Deserialize(
                reader.CreateAttributeDeserializer("UniqueID", delegate(Guid v)
                {
                    _uniqueID = v;
                }, Guid.Empty, true),
                reader.CreateAttributeDeserializer("Name", delegate(string v)
                {
                    _name = v;
                }, DEFAULT_NAME, true),
                reader.CreateAttributeDeserializer("Type", delegate(byte v)
                {
                    // An absent type falls back to Inbound, which also causes the ranges and
                    // direction flags to be reset below.
                    _type = (RoutingTypeEnum)v;
                }, (byte)RoutingTypeEnum.Inbound, true),
                reader.CreateAttributeDeserializer("Enabled", delegate(bool v)
                {
                    _enabled = v;
                }, DEFAULT_ENABLE_STATE, true),
                reader.CreateAttributeDeserializer("MaxMessageSize", delegate(int v)
                {
                    _maxMessageSize = v;
                }, DEFAULT_MAX_MESSAGE_SIZE, true),
                reader.CreateAttributeDeserializer("SmtpGreetingPhrase", delegate(string v)
                {
                    _smtpGreetingPhrase = v;
                }, DEFAULT_SMTP_GREETING_PHRASE, true),
                reader.CreateAttributeDeserializer<RouteAddressInformation>("AddressList", delegate(List<RouteAddressInformation> v)
                {
                    _addressList = v;
                }, null, true),
                reader.CreateAttributeDeserializer<WildcardList>("Domains", delegate(WildcardList v)
                {
                    _domains = v;
                }, null, true),
                reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v)
                {
                    _usergroupID = v;
                }, Guid.Empty, true),
                reader.CreateAttributeDeserializer<BackendAddressNetworkRange>("BackendAddressNetworkRanges", delegate(List<BackendAddressNetworkRange> v)
                {
                    _backendAddressNetworkRanges = v;
                }, null, true),
                reader.CreateAttributeDeserializer("SupportsInboundMailDirection", delegate(bool v)
                {
                    // Marks the flag as given so the fallback below does not overwrite it for an
                    // outbound rule.
                    supportsInboundMailDirections = v ? TriState.True : TriState.False;
                    _supportedMailDirections[0] = v;
                }, SUPPORTED_MAILDIRECTIONS_INBOUND_DEFAULT_ENABLED, true),
                reader.CreateAttributeDeserializer("SupportsOutboundMailDirection", delegate(bool v)
                {
                    supportsOutboundMailDirection = v ? TriState.True : TriState.False;
                    _supportedMailDirections[1] = v;
                }, SUPPORTED_MAILDIRECTIONS_OUTBOUND_DEFAULT_ENABLED, true),
                reader.CreateAttributeDeserializer("SupportsInternalMailDirection", delegate(bool v)
                {
                    supportsInternalMailDirection = v ? TriState.True : TriState.False;
                    _supportedMailDirections[2] = v;
                }, SUPPORTED_MAILDIRECTIONS_INTERNAL_DEFAULT_ENABLED, true)
                );

            // Guarantees a non-null list so Validate and SerializeObjectDataCallback can use Count
            // without a null check.
            if (_addressList == null)
                _addressList = new List<RouteAddressInformation>(1);

            if (_domains == null)
                _domains = new WildcardList();
            else
            {
                // Normalizes each domain, for example " Example.COM " becomes "example.com", which
                // also lets it pass the whitespace check in ValidateDomains.
                for (int i = 0, no = _domains.Count; i != no; ++i)
                    _domains[i] = _domains[i].Trim().ToLowerInvariant();
            }

            // Inbound rules drop any ranges the input supplied, so they never reach the outbound
            // tail or the range check.
            if (_backendAddressNetworkRanges == null || _type == RoutingTypeEnum.Inbound)
                _backendAddressNetworkRanges = new List<BackendAddressNetworkRange>(0);

            // Inbound rules always get the default direction flags, whatever the input said.
            // Outbound rules keep the flags the input gave and fall back to a default only for
            // flags whose attribute was absent.
            if (_type == RoutingTypeEnum.Inbound || supportsInboundMailDirections == TriState.TriStateNotSet)
                _supportedMailDirections[0] = SUPPORTED_MAILDIRECTIONS_INBOUND_DEFAULT_ENABLED;

            // For example, an outbound rule whose input set only SupportsOutboundMailDirection to
            // true ends with flags true, true, false; an inbound rule whose input set all three to
            // false ends with true, false, false.
            if (_type == RoutingTypeEnum.Inbound || supportsOutboundMailDirection == TriState.TriStateNotSet)
                _supportedMailDirections[1] = SUPPORTED_MAILDIRECTIONS_OUTBOUND_DEFAULT_ENABLED;

            if (_type == RoutingTypeEnum.Inbound || supportsInternalMailDirection == TriState.TriStateNotSet)
                _supportedMailDirections[2] = SUPPORTED_MAILDIRECTIONS_INTERNAL_DEFAULT_ENABLED;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter does no range check; Validate requires a positive value only for inbound
        /// rules.
        /// </summary>
        public int MaxMessageSize
        {
            get
            {
                return this._maxMessageSize;
            }
            set
            {
                this._maxMessageSize = value;
            }
        }

        /// <summary>
        /// The setter does no check; Validate rejects null, empty or non-printable text only for
        /// inbound rules.
        /// </summary>
        public string SmtpGreetingPhrase
        {
            get
            {
                return this._smtpGreetingPhrase;
            }
            set
            {
                this._smtpGreetingPhrase = value;
            }
        }

        public Guid UniqueID
        {
            get
            {
                return _uniqueID;
            }
            set
            {
                _uniqueID = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Returns the live list; there is no setter, so callers change addresses in place.
        /// </summary>
        public List<RouteAddressInformation> AddressList
        {
            get
            {
                return _addressList;
            }
        }

        /// <summary>
        /// Returns the live list; entries added here for an inbound rule are not written by
        /// SerializeObjectDataCallback.
        /// </summary>
        public List<BackendAddressNetworkRange> BackendAddressNetworkRanges
        {
            get
            {
                return _backendAddressNetworkRanges;
            }
        }

        /// <summary>
        /// Returns the internal array itself, not a copy, so writing an element changes this rule.
        /// </summary>
        public bool[] SupportedMailDirections
        {
            get
            {
                return _supportedMailDirections;
            }
        }

        /// <summary>
        /// Element 0 of the direction array.
        /// </summary>
        public bool InboundMailDirectionSupported
        {
            get
            {
                return _supportedMailDirections[0];
            }
            set
            {
                _supportedMailDirections[0] = value;
            }
        }

        /// <summary>
        /// Element 2 of the direction array, although this property comes before the outbound one
        /// here.
        /// </summary>
        public bool InternalMailDirectionSupported
        {
            get
            {
                return _supportedMailDirections[2];
            }
            set
            {
                _supportedMailDirections[2] = value;
            }
        }

        /// <summary>
        /// Element 1 of the direction array; IsInBackendAddressNetworkRange matches nothing while
        /// it is false.
        /// </summary>
        public bool OutboundMailDirectionSupported
        {
            get
            {
                return _supportedMailDirections[1];
            }
            set
            {
                _supportedMailDirections[1] = value;
            }
        }

        /// <summary>
        /// Returns the live list; values added here are not trimmed or lowercased as JSON input is,
        /// so one with surrounding spaces fails ValidateDomains.
        /// </summary>
        public WildcardList Domains
        {
            get
            {
                return _domains;
            }
        }

        /// <summary>
        /// Changing the type changes which Validate rules apply and whether the outbound ranges and
        /// flags are serialized.
        /// </summary>
        public RoutingTypeEnum Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Always 7, the layout SerializeObjectDataCallback writes.
        /// </summary>
        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }

        public Guid UsergroupID
        {
            get
            {
                return _usergroupID;
            }
            set
            {
                _usergroupID = value;
            }
        }
        #endregion

        #region BackendAddressNetworkRange querying
        /// <summary>
        /// Returns true on the first range that contains the client address. It returns false when
        /// the outbound flag is off or there are no ranges. The argument must be built from the
        /// address bytes the same way BackendAddressNetworkRange builds its bounds, or the
        /// comparison is meaningless.
        /// </summary>
        internal bool IsInBackendAddressNetworkRange(BigInteger clientIpAddressAsBigInteger)
        {
            if (_supportedMailDirections[1])
                for (int i = 0, no = _backendAddressNetworkRanges.Count; i != no; ++i)
                {
                    if (_backendAddressNetworkRanges[i].IsInBackendAddressNetworkRange(clientIpAddressAsBigInteger))
                        return true;
                }

            return false;
        }
        #endregion

        #region Validation
        /// <summary>
        /// Inbound rules need a name, at least one address whose first entry validates, a positive
        /// size limit and a printable greeting. Outbound rules need a name, a valid first address
        /// and a non-empty domain list; size and greeting are not checked for them. Any other type
        /// fails.
        /// </summary>
        public bool Validate()
        {
            switch (_type)
            {
                case RoutingTypeEnum.Inbound:
                {
                    return !string.IsNullOrEmpty(_name)
                           && _addressList.Count != 0
                           && _addressList[0].Validate(RoutingTypeEnum.Inbound)
                           && _maxMessageSize > 0
                           && ValidateSMTPGreetingPhrase(_smtpGreetingPhrase);
                }
                case RoutingTypeEnum.Outbound:
                {
                    return !string.IsNullOrEmpty(_name)
                           && _addressList.Count != 0
                           && _addressList[0].Validate(RoutingTypeEnum.Outbound)
                           && ValidateDomains(_domains);
                }
                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// An empty list fails. Otherwise every entry must equal its trimmed form, so "example.com"
        /// passes and "example.com " fails.
        /// </summary>
        private static bool ValidateDomains(WildcardList domains)
        {
            int count = domains.Count;
            if (count != 0)
            {
                for (int i = 0; i != count; ++i)
                {
                    string domain = domains[i];
                    if (domain.Trim() != domain)
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null or empty text fails. Otherwise every character code must lie from 32 through 126,
        /// so "Ready\r" fails on code 13 and "Bereit ä" fails on code 228.
        /// </summary>
        private static bool ValidateSMTPGreetingPhrase(string greetingPhrase)
        {
            if (!string.IsNullOrEmpty(greetingPhrase))
            {
                foreach (char ch in greetingPhrase)
                {
                    int irg = ch;
                    if (irg < 32
                        || irg > 126)
                        return false;
                }

                return true;
            }

            return false;
        }
        #endregion
        #region RouteAddressInformation
        /// <summary>
        /// One target of a route: host text, port, a state that can change while the rule is in
        /// use, a dynamic-IP flag and a cached resolved address.
        /// </summary>
        public sealed class RouteAddressInformation
            : IJSONSerializableObject
        {
            private string _address;
            private int _port;
            /// <summary>
            /// Volatile so a read of State from one thread sees the latest value another thread has
            /// set.
            /// </summary>
            private volatile RoutingStateEnum _state;
            private bool _isDynamicIP;
            /// <summary>
            /// IPAddress.None serves as the not-yet-resolved marker checked by the IPAddress
            /// getter.
            /// </summary>
            private NetworkIPAddress _ipAddress = NetworkIPAddress.None;

            public RouteAddressInformation()
            {
            }

            public RouteAddressInformation(string address, int port, RoutingStateEnum state, bool isDynamicIP)
            {
                _address = address;
                _port = port;
                _state = state;
                _isDynamicIP = isDynamicIP;
            }

            public string Address
            {
                get
                {
                    return _address;
                }
            }

            public int Port
            {
                get
                {
                    return _port;
                }
            }

            public RoutingStateEnum State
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

            public bool IsDynamicIP
            {
                get
                {
                    return _isDynamicIP;
                }
            }

            /// <summary>
            /// Looks up the address text through IPConfig and takes the first result. Static
            /// addresses are looked up on first use and then served from the cache; dynamic ones
            /// are looked up again on every read.
            /// </summary>
            public NetworkIPAddress IPAddress
            {
                get
                {
                    if (IsDynamicIP || _ipAddress.Equals(NetworkIPAddress.None))
                        _ipAddress = IPConfig.GetIPAddressesFromUnknownDataSource(Address)[0];

                    return _ipAddress;
                }
            }

            public void JsonSerialize(JsonWriter writer)
            {
                writer.Serialize(
                    writer.CreateAttributeSerializer("Address", _address, true),
                    writer.CreateAttributeSerializer("Port", _port, true),
                    writer.CreateAttributeSerializer("State", (byte)_state, true),
                    writer.CreateAttributeSerializer("IsDynamicIP", _isDynamicIP, true)
                    );
            }

            /// <summary>
            /// Missing attributes fall back to a null address, port 25, state 0 and a static
            /// address. The cached IP is untouched and stays at None until first read.
            /// </summary>
            public void JsonDeserialize(JsonReader reader)
            {
                reader.Deserialize(
                    reader.CreateAttributeDeserializer("Address", delegate(string v)
                    {
                        _address = v;
                    }, null, true),
                    reader.CreateAttributeDeserializer("Port", delegate(int v)
                    {
                        _port = v;
                    }, DEFAULT_PORT, true),
                    reader.CreateAttributeDeserializer("State", delegate(byte v)
                    {
                        _state = (RoutingStateEnum)v;
                    }, (byte)0, true),
                    reader.CreateAttributeDeserializer("IsDynamicIP", delegate(bool v)
                    {
                        _isDynamicIP = v;
                    }, false, true)
                    );
            }

            /// <summary>
            /// Checks only the port bound, the same for both route types; the address text is not
            /// checked. Any other route type fails.
            /// </summary>
            internal bool Validate(RoutingTypeEnum routingType)
            {
                switch (routingType)
                {
                    case RoutingTypeEnum.Inbound:
                    {
                        return _port >= 0 && _port <= 65536;
                    }
                    case RoutingTypeEnum.Outbound:
                    {
                        return _port >= 0 && _port <= 65536;
                    }
                    default:
                    {
                        return false;
                    }
                }
            }
        }
        #endregion
        #region BackendAddressNetworkRange
        /// <summary>
        /// An inclusive address range kept in two forms: the address pair for display and storage,
        /// and numeric bounds for fast comparison.
        /// </summary>
        public sealed class BackendAddressNetworkRange
            : IJSONSerializableObject
        {
            private Pair<NetworkIPAddress, NetworkIPAddress> _networkRange;
            /// <summary>
            /// Numeric bounds built from the address bytes; Initialize keeps them consistent with
            /// _networkRange.
            /// </summary>
            private BigInteger _fromIPAddress;
            private BigInteger _toIPAddress;

            /// <summary>
            /// Leaves the pair and bounds unset until JsonDeserialize calls Initialize.
            /// </summary>
            public BackendAddressNetworkRange()
            {
            }

            public BackendAddressNetworkRange(Pair<NetworkIPAddress, NetworkIPAddress> networkRange)
            {
                Initialize(networkRange);
            }

            private void Initialize(NetworkIPAddress rangeFrom, NetworkIPAddress rangeTo)
            {
                Initialize(new Pair<NetworkIPAddress, NetworkIPAddress>(rangeFrom, rangeTo));
            }

            private void Initialize(Pair<NetworkIPAddress, NetworkIPAddress> networkRange)
            {
                _networkRange = networkRange;
                _fromIPAddress = new BigInteger(networkRange.First.GetAddressBytes());
                _toIPAddress = new BigInteger(networkRange.Second.GetAddressBytes());
                if (_fromIPAddress > _toIPAddress)
                {
                    BigInteger tmp = _fromIPAddress;
                    _fromIPAddress = _toIPAddress;
                    _toIPAddress = tmp;

                    _networkRange = new Pair<NetworkIPAddress, NetworkIPAddress>(networkRange.Second, networkRange.First);
                }
            }

            /// <summary>
            /// Both ends are inclusive, so a range whose two addresses are equal matches exactly
            /// that address.
            /// </summary>
            internal bool IsInBackendAddressNetworkRange(BigInteger clientIpAddressAsBigInteger)
            {
                return _fromIPAddress <= clientIpAddressAsBigInteger && clientIpAddressAsBigInteger <= _toIPAddress;
            }

            /// <summary>
            /// Gives "first-second", the same dash form that Parse accepts.
            /// </summary>
            public override string ToString()
            {
                return NetworkRange.First + "-" + NetworkRange.Second;
            }

            public Pair<NetworkIPAddress, NetworkIPAddress> NetworkRange
            {
                get
                {
                    return _networkRange;
                }
            }

            public BigInteger FromIPAddress
            {
                get
                {
                    return _fromIPAddress;
                }
            }

            public BigInteger ToIPAddress
            {
                get
                {
                    return _toIPAddress;
                }
            }

            public static BackendAddressNetworkRange Parse(string networkRange)
            {
                int dashSignPosition = networkRange.IndexOf('-');
                if (dashSignPosition != -1)
                {
                    string firstPartOfRange = networkRange.Substring(0, dashSignPosition);
                    if (dashSignPosition + 1 < networkRange.Length)
                    {
                        string secondPartOfRange = networkRange.Substring(dashSignPosition + 1);

                        NetworkIPAddress rangeFrom;
                        NetworkIPAddress rangeTo;
                        if (NetworkIPAddress.TryParse(firstPartOfRange, out rangeFrom) && NetworkIPAddress.TryParse(secondPartOfRange, out rangeTo))
                        {
                            return new BackendAddressNetworkRange(new Pair<NetworkIPAddress, NetworkIPAddress>(rangeFrom, rangeTo));
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Writes the bounds as address text, already in low-to-high order.
            /// </summary>
            public void JsonSerialize(JsonWriter writer)
            {
                writer.Serialize(
                    writer.CreateAttributeSerializer("RangeBegin", NetworkRange.First.ToString(), true),
                    writer.CreateAttributeSerializer("RangeEnd", NetworkRange.Second.ToString(), true)
                    );
            }

            /// <summary>
            /// A missing attribute leaves its string null. IPAddress.Parse throws on null or
            /// malformed text, so bad input fails here rather than returning null as Parse does.
            /// </summary>
            public void JsonDeserialize(JsonReader reader)
            {
                string rangeBegin = null;
                string rangeEnd = null;
                reader.Deserialize(
                    reader.CreateAttributeDeserializer("RangeBegin", delegate(string v)
                    {
                        rangeBegin = v;
                    }, null, true),
                    reader.CreateAttributeDeserializer("RangeEnd", delegate(string v)
                    {
                        rangeEnd = v;
                    }, null, true)
                    );

                // Initialize orders the pair, so reversed JSON bounds are accepted and swapped.
                Initialize(NetworkIPAddress.Parse(rangeBegin), NetworkIPAddress.Parse(rangeEnd));
            }
        }
        #endregion
    }
    #endregion
}
