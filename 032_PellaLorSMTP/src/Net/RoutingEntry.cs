/*
 * Holds one SMTP routing node's settings: its identity, name, direction, enabled flag, size limit,
 * greeting phrase, the addresses it connects to, the domain patterns it serves and a user group
 * ID. The data reaches storage only through the two Settings callbacks.
 * SerializeObjectDataCallback always writes the layout of format version 5, while
 * DeserializeObjectDataCallback reads any of versions 1 to 5 and leaves fields that an older
 * layout lacks untouched. Each address is kept as a RouteAddressInformation whose IP is resolved
 * on first read, and on every read when the address is marked dynamic.
 */
namespace PellaLor.SMTP.Net
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Diagnostics.CodeAnalysis;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Data;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.Net;


    /// <summary>
    /// Summary description for RoutingEntry.
    /// </summary>
    [Serializable]
    [SuppressMessage(
        "Microsoft.Usage",
        "CA2240:ImplementISerializableCorrectly",
        Justification = "Serialization is custom managed. The BinaryFormatter is never used.")]
    public sealed class RoutingEntry
        : Settings
    {
        /// <summary>
        /// Describes one target of the route: the text to resolve, the port, a state, and whether
        /// the IP must be looked up anew on each read.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Reflection parsing [SerializationConstructor] uses this class.")]
        public sealed class RouteAddressInformation
        {
            /// <summary>
            /// Text that the IPAddress getter hands to IPConfig for resolution; stored records with
            /// an empty value are dropped while loading and never reach this class.
            /// </summary>
            public readonly string Address;
            public readonly int Port;
            /// <summary>
            /// Volatile, so a state change written on one thread is seen by readers on other
            /// threads; it is the only public field that stays writable after construction.
            /// </summary>
            public volatile RoutingStateEnum State;
            /// <summary>
            /// Cache for the resolved address; holding the IPAddress.None instance marks it as not
            /// yet resolved.
            /// </summary>
            private IPAddress _ipAddress = IPAddress.None;

            /// <summary>
            /// Is value obtained with DNS resolution?
            /// </summary>
            public readonly bool IsDynamicIP;

            /// <summary>
            /// Only copies the arguments; no lookup happens here, so an address that cannot be
            /// resolved only shows up on the first read of IPAddress.
            /// </summary>
            public RouteAddressInformation(string address, int port, RoutingStateEnum state, bool isDynamicIP)
            {
                Address = address;
                Port = port;
                State = state;
                IsDynamicIP = isDynamicIP;
            }

            public IPAddress IPAddress
            {
                get
                {
                    // The first read always resolves, because the cache still holds
                    // IPAddress.None. After that a static entry returns the cached value, while a
                    // dynamic entry resolves again on each read.
                    if (IsDynamicIP || _ipAddress == IPAddress.None)
                    {
                        // Only the first address from the lookup is kept; any further results are
                        // ignored.
                        _ipAddress = IPConfig.GetIPAddressesFromUnknownDataSource(Address)[0];
                    }

                    return _ipAddress;
                }
            }
        }


        #region Constants
        /// <summary>
        /// Format version written by SerializeObjectDataCallback and reported by Version; raising
        /// it needs a new case in DeserializeObjectDataCallback, with the current case kept under
        /// its old number so stored entries still load.
        /// </summary>
        private const uint VERSION = 5;

        /// <summary>
        /// Default SMTP port.
        /// </summary>
        public const int DEFAULT_PORT = 25;

        /// <summary>
        /// Default name.
        /// </summary>
        private const string DEFAULT_NAME = null;

        /// <summary>
        /// Default type.
        /// </summary>
        private const RoutingTypeEnum DEFAULT_TYPE = RoutingTypeEnum.Inbound;

        /// <summary>
        /// Indicates if the node is enabled or disabled.
        /// </summary>
        private const bool DEFAULT_ENABLE_STATE = true;

        /// <summary>
        /// Is the default value used for static IPs.
        /// </summary>
        private const bool DEFAULT_ISDYNAMICIP = false;

        /// <summary>
        /// Max size of a message passing node.
        /// </summary>
        public const int DEFAULT_MAX_MESSAGE_SIZE = 209715200;

        /// <summary>
        /// The default phrase presented in the SMTP greeting when connected.
        /// </summary>
        public const string DEFAULT_SMTP_GREETING_PHRASE = "PellaLor ESMTP service ready";

        /// <summary>
        /// The default unique identification.
        /// </summary>
        private static readonly Guid DEFAULT_UNIQUEID = Guid.Empty;
        #endregion

        #region Private Fields
        /// <summary>
        /// Live list returned by AddressList; deserialization replaces it with a new instance, so a
        /// reference taken earlier stops reflecting the entry.
        /// </summary>
        private List<RouteAddressInformation> _addressList = new List<RouteAddressInformation>();
        /// <summary>
        /// Domain patterns returned by Domains, replaced the same way when data is read.
        /// </summary>
        private WildcardList _domains = new WildcardList();
        private string _name;
        /// <summary>
        /// Guid.Empty until set by the Guid constructor or read from storage; UniqueID has no
        /// setter.
        /// </summary>
        private Guid _uniqueID = DEFAULT_UNIQUEID;
        /// <summary>
        /// No initializer, so a new entry starts at the enum's zero value, while the reader calls
        /// pass DEFAULT_TYPE as their default.
        /// </summary>
        private RoutingTypeEnum _type;
        private bool _enabled = true;
        /// <summary>
        /// DEFAULT_MAX_MESSAGE_SIZE equals 200 × 1024 × 1024; data of versions 1 to 3 carries no
        /// size, so loading it leaves this field untouched.
        /// </summary>
        private int _maxMessageSize = DEFAULT_MAX_MESSAGE_SIZE;
        /// <summary>
        /// Stored only from version 5 on; older data leaves this field untouched.
        /// </summary>
        private string _smtpGreetingPhrase = DEFAULT_SMTP_GREETING_PHRASE;
        /// <summary>
        /// Stored from version 3 on; versions 1 and 2 leave it untouched.
        /// </summary>
        private Guid _usergroupID = Guid.Empty;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Leaves UniqueID at Guid.Empty and all other fields at their declared defaults.
        /// </summary>
        public RoutingEntry()
        {
        }

        /// <summary>
        /// Initializes an Routing entry object.
        /// </summary>
        /// <param name="uniqueID">The unique id fo the node.</param>
        public RoutingEntry(Guid uniqueID)
        {
            _uniqueID = uniqueID;
        }
        #endregion

        #region Private Constructors
        /// <summary>
        /// Passes the standard serialization arguments to the Settings base; this class reads its
        /// own fields only in DeserializeObjectDataCallback.
        /// </summary>
        private RoutingEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region OverridenSerialization Callbacks
        /// <summary>
        /// Reads fields in exactly the order SerializeObjectDataCallback wrote them for the given
        /// version. The cases differ only in which fields they read, so a read out of order would
        /// misalign every later value. Each Read call receives the value to use as its default.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Portability",
            "CA1901:PInvokeDeclarationsShouldBePortable",
            Justification = "Portability not required.")]
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            switch (version)
            {
                // Version 5 layout, matching SerializeObjectDataCallback: ID, name, type byte,
                // enabled, max size, greeting, address count and addresses, domain count and
                // domains, user group ID.
                case VERSION:
                    _uniqueID = reader.ReadGuid(DEFAULT_UNIQUEID);
                    _name = reader.ReadString(DEFAULT_NAME);
                    _type = (RoutingTypeEnum)reader.ReadByte((byte)DEFAULT_TYPE);
                    _enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                    _maxMessageSize = reader.ReadInt32(DEFAULT_MAX_MESSAGE_SIZE);
                    _smtpGreetingPhrase = reader.ReadString(DEFAULT_SMTP_GREETING_PHRASE);

                    {
                        // Count of address records, followed by that many groups of address, port,
                        // state byte and dynamic flag; the count also sets the list's initial
                        // capacity.
                        int counter = reader.ReadInt32(0);
                        _addressList = new List<RouteAddressInformation>(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            string address = reader.ReadString(string.Empty);
                            int port = reader.ReadInt32(DEFAULT_PORT);
                            RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)RoutingStateEnum.Online);
                            bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);
                            // All four values of a record are read before this check, so skipping
                            // an empty address keeps the stream aligned; for example, a count of 3
                            // with one empty address yields a list of 2.
                            if (address.Length > 0)
                            {
                                _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                            }
                        }
                    }

                    {
                        // Domain count followed by that many pattern strings, each passed to
                        // WildcardList.Add as read.
                        int counter = reader.ReadInt32(0);
                        _domains = new WildcardList(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            _domains.Add(reader.ReadString(string.Empty));
                        }
                    }

                    _usergroupID = reader.ReadGuid(Guid.Empty);
                    break;

                // Version 4 is the version 5 layout without the greeting phrase, so
                // SmtpGreetingPhrase keeps its current value.
                case 4:
                    _uniqueID = reader.ReadGuid(DEFAULT_UNIQUEID);
                    _name = reader.ReadString(DEFAULT_NAME);
                    _type = (RoutingTypeEnum)reader.ReadByte((byte)DEFAULT_TYPE);
                    _enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);
                    _maxMessageSize = reader.ReadInt32(DEFAULT_MAX_MESSAGE_SIZE);

                    {
                        int counter = reader.ReadInt32(0);
                        _addressList = new List<RouteAddressInformation>(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            string address = reader.ReadString(string.Empty);
                            int port = reader.ReadInt32(DEFAULT_PORT);
                            RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)RoutingStateEnum.Online);
                            bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);
                            if (address.Length > 0)
                            {
                                _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                            }
                        }
                    }

                    {
                        int counter = reader.ReadInt32(0);
                        _domains = new WildcardList(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            _domains.Add(reader.ReadString(string.Empty));
                        }
                    }

                    _usergroupID = reader.ReadGuid(Guid.Empty);
                    break;

                // Version 3 also lacks the maximum message size.
                case 3:
                    _uniqueID = reader.ReadGuid(DEFAULT_UNIQUEID);
                    _name = reader.ReadString(DEFAULT_NAME);
                    _type = (RoutingTypeEnum)reader.ReadByte((byte)DEFAULT_TYPE);
                    _enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);

                    {
                        int counter = reader.ReadInt32(0);
                        _addressList = new List<RouteAddressInformation>(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            string address = reader.ReadString(string.Empty);
                            int port = reader.ReadInt32(DEFAULT_PORT);
                            RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)RoutingStateEnum.Online);
                            bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);
                            if (address.Length > 0)
                            {
                                _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                            }
                        }
                    }

                    {
                        int counter = reader.ReadInt32(0);
                        _domains = new WildcardList(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            _domains.Add(reader.ReadString(string.Empty));
                        }
                    }

                    _usergroupID = reader.ReadGuid(Guid.Empty);
                    break;

                // Version 2 also lacks the trailing user group ID.
                case 2:
                    _uniqueID = reader.ReadGuid(DEFAULT_UNIQUEID);
                    _name = reader.ReadString(DEFAULT_NAME);
                    _type = (RoutingTypeEnum)reader.ReadByte((byte)DEFAULT_TYPE);
                    _enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);

                    {
                        int counter = reader.ReadInt32(0);
                        _addressList = new List<RouteAddressInformation>(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            string address = reader.ReadString(string.Empty);
                            int port = reader.ReadInt32(DEFAULT_PORT);
                            RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)RoutingStateEnum.Online);
                            bool isDynamicIP = reader.ReadBoolean(DEFAULT_ISDYNAMICIP);
                            if (address.Length > 0)
                            {
                                _addressList.Add(new RouteAddressInformation(address, port, state, isDynamicIP));
                            }
                        }
                    }

                    {
                        int counter = reader.ReadInt32(0);
                        _domains = new WildcardList(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            _domains.Add(reader.ReadString(string.Empty));
                        }
                    }
                    break;

                // Version 1 also lacks the per-address dynamic flag, so every address loads as
                // static and its IP is resolved once and cached.
                case 1:
                    _uniqueID = reader.ReadGuid(DEFAULT_UNIQUEID);
                    _name = reader.ReadString(DEFAULT_NAME);
                    _type = (RoutingTypeEnum)reader.ReadByte((byte)DEFAULT_TYPE);
                    _enabled = reader.ReadBoolean(DEFAULT_ENABLE_STATE);

                    {
                        int counter = reader.ReadInt32(0);
                        _addressList = new List<RouteAddressInformation>(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            string address = reader.ReadString(string.Empty);
                            int port = reader.ReadInt32(DEFAULT_PORT);
                            RoutingStateEnum state = (RoutingStateEnum)reader.ReadByte((byte)RoutingStateEnum.Online);
                            if (address.Length > 0)
                            {
                                _addressList.Add(new RouteAddressInformation(address, port, state, false));
                            }
                        }
                    }

                    {
                        int counter = reader.ReadInt32(0);
                        _domains = new WildcardList(counter);
                        for (int index = 0; index != counter; ++index)
                        {
                            _domains.Add(reader.ReadString(string.Empty));
                        }
                    }
                    break;

                // Versions other than 1 to 5, such as 0 or 6, are ignored without error, leaving
                // every field as it was.
                default:
                    break;
            }
        }

        /// <summary>
        /// Always writes the version 5 layout in the order the VERSION case reads it; a field added
        /// here must be read at the same position in a new version case.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Portability",
            "CA1901:PInvokeDeclarationsShouldBePortable",
            Justification = "Portability not required.")]
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_uniqueID);
            writer.Write(_name);
            writer.Write((byte)_type);
            writer.Write(_enabled);
            writer.Write(_maxMessageSize);
            writer.Write(_smtpGreetingPhrase);

            // The count comes first so the reader knows how many four-value address records
            // follow; an entry with an empty Address is written too and dropped again on reading.
            writer.Write(_addressList.Count);
            foreach (RouteAddressInformation address in _addressList)
            {
                writer.Write(address.Address);
                writer.Write(address.Port);
                writer.Write((byte)address.State);
                writer.Write(address.IsDynamicIP);
            }

            // Domain count, then each pattern as a string.
            writer.Write(_domains.Count);
            foreach (string ele in _domains)
            {
                writer.Write(ele);
            }

            writer.Write(_usergroupID);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Specifies the size of the largest message the node is allowed to pass.
        /// </summary>
        public int MaxMessageSize
        {
            get { return _maxMessageSize; }
            set { _maxMessageSize = value; }
        }

        /// <summary>
        /// Specifies the phrase the node is allowed to show when connecting to a server using SMTP.
        /// </summary>
        public string SmtpGreetingPhrase
        {
            get { return _smtpGreetingPhrase; }
            set { _smtpGreetingPhrase = value; }
        }

        /// <summary>
        /// The unique Guid of the node.
        /// </summary>
        public Guid UniqueID
        {
            get { return _uniqueID; }
        }

        /// <summary>
        /// Indicates whether or not the node should be automatic (default) or have it's state specified by the enabled property.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// The name of the node.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The adress list the routing entry is bound to.
        /// </summary>
        public List<RouteAddressInformation> AddressList
        {
            // Returns the live list, so callers add or remove addresses in place; there is no
            // setter.
            get { return _addressList; }
        }

        /// <summary>
        /// The domains the routing entry is bound to.
        /// </summary>
        public WildcardList Domains
        {
            // Returns the live pattern list for in-place changes.
            get { return _domains; }
        }

        /// <summary>
        /// The type of the node i.e. inbound / outbound.
        /// </summary>
        public RoutingTypeEnum Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Specifies the block users group this relates to.
        /// </summary>
        public Guid UsergroupID
        {
            get { return _usergroupID; }
            set { _usergroupID = value; }
        }
        #endregion

        #region Public Override Properties
        /// <summary>
        /// Reports VERSION, the format this entry writes.
        /// </summary>
        public override uint Version
        {
            get { return VERSION; }
        }
        #endregion
    }
}
