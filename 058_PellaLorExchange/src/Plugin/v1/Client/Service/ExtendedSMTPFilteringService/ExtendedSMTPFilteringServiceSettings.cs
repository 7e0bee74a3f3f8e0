/*
 * Holds the plugin's extended SMTP filtering configuration: honeypot, catch-all mailbox,
 * intelligent routing and wildcard address switches, their grey-listing flags, and the mailbox or
 * address lists each feature applies to. It persists two ways. SerializeObjectDataCallback writes
 * a fixed-order binary stream that DeserializeObjectDataCallback reads back for version 1.
 * JsonSerialize and JsonDeserialize use a named-attribute JSON form. Clone runs the private copy
 * constructor, and the properties expose the stored lists themselves.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService {
    [Serializable]
    public sealed class ExtendedSMTPFilteringServiceSettings : Settings, IPluginServiceSettings {
        #region Members

        /// <summary>
        /// DeserializeObjectDataCallback only has a branch for version 1, so raising this needs a
        /// matching branch there, or stored fields are no longer read.
        /// </summary>
        private const uint VERSION = 1;
        /// <summary>
        /// These constants are passed as the fallback arguments to the binary reader's Read calls.
        /// Some of them also initialize the fields below.
        /// </summary>
        private const bool DEFAULT_HONEYPOT_ENABLED = false;
        private const bool DEFAULT_HONEYPOT_SUPPRESS_NDR = true;
        private const bool DEFAULT_INTELLIGENT_ROUTING_ENABLED = false;
        private const ExtendedSMTPFilteringHeuristicsEnum DEFAULT_INTELLIGENT_ROUTING_HEURISTICS_LEVEL = ExtendedSMTPFilteringHeuristicsEnum.Normal;
        /// <summary>
        /// Flag enum combined with |. Both formats store it as an int.
        /// </summary>
        private const ExtendedSMTPFilteringIntelligentRoutingUserStateEnum DEFAULT_INTELLIGENT_ROUTING_USER_STATES = ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.FilterEnabled | ExtendedSMTPFilteringIntelligentRoutingUserStateEnum.AntivirusEnabled;
        private const bool DEFAULT_INTELLIGENT_ROUTING_GREY_LISTING_ENABLED = true;
        private const bool DEFAULT_CATCH_ALL_ENABLED = false;
        private const bool DEFAULT_CATCH_ALL_GREY_LISTING_ENABLED = true;
        private const bool DEFAULT_WILDCARD_ADDRESS_ENABLED = false;
        private const bool DEFAULT_WILDCARD_ADDRESS_GREY_LISTING_ENABLED = true;

        /// <summary>
        /// These four switches are left at the C# default of false, which equals their DEFAULT_
        /// constants.
        /// </summary>
        private bool _honeypotEnabled;
        private bool _catchAllEnabled;
        private bool _intelligentRoutingEnabled;
        private bool _wildcardAddressEnabled;
        private bool _honeypotSuppressNDR = DEFAULT_HONEYPOT_SUPPRESS_NDR;
        /// <summary>
        /// The three collections start empty, so SerializeObjectDataCallback can read Count on a
        /// freshly built instance.
        /// </summary>
        private ExtendedSMTPFilteringCatchAllMailboxInfoList _catchAllMailboxes = new ExtendedSMTPFilteringCatchAllMailboxInfoList(0);
        private bool _catchAllGreyListingEnabled = DEFAULT_CATCH_ALL_GREY_LISTING_ENABLED;
        private ExtendedSMTPFilteringHeuristicsEnum _intelligentRoutingHeuristicsLevel = DEFAULT_INTELLIGENT_ROUTING_HEURISTICS_LEVEL;
        private ExtendedSMTPFilteringIntelligentRoutingUserStateEnum _intelligentRoutingUserStates = DEFAULT_INTELLIGENT_ROUTING_USER_STATES;
        private List<Guid> _intelligentRoutingMailboxIDs = new List<Guid>(0);
        private bool _intelligentRoutingGreyListingEnabled = DEFAULT_INTELLIGENT_ROUTING_GREY_LISTING_ENABLED;
        private ExtendedSMTPFilteringWildcardAddressInfoList _wildcardAddressList = new ExtendedSMTPFilteringWildcardAddressInfoList(0);
        private bool _wildcardAddressGreyListingEnabled = DEFAULT_WILDCARD_ADDRESS_GREY_LISTING_ENABLED;

        #endregion

        #region Construction

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        public ExtendedSMTPFilteringServiceSettings() {
        }

        /// <summary>
        /// Plain fields are copied as values. The catch-all list, the mailbox ID list and the
        /// wildcard list are assigned from CloneableHelper.Clone rather than from the source's
        /// references.
        /// </summary>
        ExtendedSMTPFilteringServiceSettings(ExtendedSMTPFilteringServiceSettings clone)
            : this() {
            _honeypotEnabled = clone._honeypotEnabled;
            _honeypotSuppressNDR = clone._honeypotSuppressNDR;
            _catchAllEnabled = clone._catchAllEnabled;
            _catchAllMailboxes = CloneableHelper.Clone<ExtendedSMTPFilteringCatchAllMailboxInfoList>(clone._catchAllMailboxes);
            _catchAllGreyListingEnabled = clone._catchAllGreyListingEnabled;
            _intelligentRoutingEnabled = clone._intelligentRoutingEnabled;
            _intelligentRoutingHeuristicsLevel = clone._intelligentRoutingHeuristicsLevel;
            _intelligentRoutingUserStates = clone._intelligentRoutingUserStates;
            _intelligentRoutingMailboxIDs = CloneableHelper.Clone<Guid>(clone._intelligentRoutingMailboxIDs);
            _intelligentRoutingGreyListingEnabled = clone._intelligentRoutingGreyListingEnabled;
            _wildcardAddressEnabled = clone._wildcardAddressEnabled;
            _wildcardAddressList = CloneableHelper.Clone<ExtendedSMTPFilteringWildcardAddressInfoList>(clone._wildcardAddressList);
            _wildcardAddressGreyListingEnabled = clone._wildcardAddressGreyListingEnabled;
        }

        /// <summary>
        /// Hands the serialization info and context to the base Settings constructor. No field is
        /// set here.
        /// </summary>
        ExtendedSMTPFilteringServiceSettings(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion

        #region implement Settings

        /// <summary>
        /// Writes fields in a fixed order that DeserializeObjectDataCallback must read in exactly.
        /// Each list is a count followed by that many items. The order differs from the field
        /// declarations: catch-all grey-listing comes after the routing fields, and both wildcard
        /// flags come before the wildcard list. A new field has to go at the same position in both
        /// methods.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer) {
            writer.Write(_honeypotEnabled);
            writer.Write(_honeypotSuppressNDR);
            writer.Write(_catchAllEnabled);
            int count = _catchAllMailboxes.Count;
            writer.Write(count);
            // With an empty list the count 0 is written and the loop writes nothing.
            for (int i = 0; i != count; i++)
                writer.WriteObject(_catchAllMailboxes[i]);
            writer.Write(_intelligentRoutingEnabled);
            // Narrowed to a byte to match the ReadByte on the read side.
            writer.Write((byte)_intelligentRoutingHeuristicsLevel);
            // The flag set is written as its int value and read back with ReadInt32.
            writer.Write((int)_intelligentRoutingUserStates);
            count = _intelligentRoutingMailboxIDs.Count;
            writer.Write(count);
            for (int i = 0; i != count; i++)
                writer.Write(_intelligentRoutingMailboxIDs[i]);
            writer.Write(_intelligentRoutingGreyListingEnabled);
            writer.Write(_catchAllGreyListingEnabled);
            writer.Write(_wildcardAddressEnabled);
            writer.Write(_wildcardAddressGreyListingEnabled);
            count = _wildcardAddressList.Count;
            writer.Write(count);
            for (int i = 0; i != count; i++)
                writer.WriteObject(_wildcardAddressList[i]);
        }

        /// <summary>
        /// Only version 1 is read. Any other version leaves every field as it is. Each Read call
        /// receives the matching DEFAULT_ constant as its fallback argument, and the reads follow
        /// the write order exactly.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version) {
            if (version == 1) {
                _honeypotEnabled = reader.ReadBoolean(DEFAULT_HONEYPOT_ENABLED);
                _honeypotSuppressNDR = reader.ReadBoolean(DEFAULT_HONEYPOT_SUPPRESS_NDR);
                _catchAllEnabled = reader.ReadBoolean(DEFAULT_CATCH_ALL_ENABLED);
                // A count of 0 gives an empty list and reads no objects.
                int count = reader.ReadInt32(0);
                _catchAllMailboxes = new ExtendedSMTPFilteringCatchAllMailboxInfoList(count);
                for (int i = 0; i != count; i++) {
                    ExtendedSMTPFilteringCatchAllMailboxInfo catchAllMailboxInfo = reader.ReadObject(null) as ExtendedSMTPFilteringCatchAllMailboxInfo;
                    // The loop always reads count objects, so the stream stays aligned for the
                    // fields after it. An entry that is not a catch-all mailbox info, has an empty
                    // user ID or has no domain list is dropped, so the list can end up shorter
                    // than count.
                    if (catchAllMailboxInfo != null && catchAllMailboxInfo.UniqueUserID != Guid.Empty && catchAllMailboxInfo.DomainList != null)
                        _catchAllMailboxes.Add(catchAllMailboxInfo);
                }
                _intelligentRoutingEnabled = reader.ReadBoolean(DEFAULT_INTELLIGENT_ROUTING_ENABLED);
                _intelligentRoutingHeuristicsLevel = (ExtendedSMTPFilteringHeuristicsEnum)reader.ReadByte((byte)DEFAULT_INTELLIGENT_ROUTING_HEURISTICS_LEVEL);
                _intelligentRoutingUserStates = (ExtendedSMTPFilteringIntelligentRoutingUserStateEnum)reader.ReadInt32((int)DEFAULT_INTELLIGENT_ROUTING_USER_STATES);
                count = reader.ReadInt32(0);
                // Capacity follows the stored count even though skipped IDs leave the list
                // shorter.
                _intelligentRoutingMailboxIDs = new List<Guid>(count);
                for (int i = 0; i != count; i++) {
                    Guid mailboxID = reader.ReadGuid(Guid.Empty);
                    // Empty GUIDs are skipped. For example, a count of 3 with one empty GUID
                    // consumes three GUIDs from the stream and keeps 2.
                    if (mailboxID != Guid.Empty)
                        _intelligentRoutingMailboxIDs.Add(mailboxID);
                }
                _intelligentRoutingGreyListingEnabled = reader.ReadBoolean(DEFAULT_INTELLIGENT_ROUTING_GREY_LISTING_ENABLED);
                // Read here, not next to the catch-all list, because SerializeObjectDataCallback
                // writes it after the routing grey-listing flag.
                _catchAllGreyListingEnabled = reader.ReadBoolean(DEFAULT_CATCH_ALL_GREY_LISTING_ENABLED);
                _wildcardAddressEnabled = reader.ReadBoolean(DEFAULT_WILDCARD_ADDRESS_ENABLED);
                _wildcardAddressGreyListingEnabled = reader.ReadBoolean(DEFAULT_WILDCARD_ADDRESS_GREY_LISTING_ENABLED);
                count = reader.ReadInt32(0);
                _wildcardAddressList = new ExtendedSMTPFilteringWildcardAddressInfoList(count);
                for (int i = 0; i != count; i++) {
                    ExtendedSMTPFilteringWildcardAddressInfo wildcardAddressInfo = reader.ReadObject(null) as ExtendedSMTPFilteringWildcardAddressInfo;
                    // A wildcard entry is kept only if it is the right type, has a non-empty user
                    // ID and has at least one wildcard address. Skipped entries are still consumed
                    // from the stream.
                    if (wildcardAddressInfo != null && wildcardAddressInfo.UniqueUserID != Guid.Empty && wildcardAddressInfo.WildcardEmailAddresses.Count > 0)
                        _wildcardAddressList.Add(wildcardAddressInfo);
                }
            }
        }

        #region Properties

        /// <summary>
        /// VERSION is reported here, and the version passed back to DeserializeObjectDataCallback
        /// is checked against 1.
        /// </summary>
        public override uint Version {
            get { return VERSION; }
        }

        #endregion

        #endregion

        #region Properties

        internal bool HoneypotEnabled {
            get { return _honeypotEnabled; }
            set { _honeypotEnabled = value; }
        }

        internal bool HoneypotSuppressNDR {
            get { return _honeypotSuppressNDR; }
            set { _honeypotSuppressNDR = value; }
        }

        internal bool IntelligentRoutingEnabled {
            get { return _intelligentRoutingEnabled; }
            set { _intelligentRoutingEnabled = value; }
        }

        internal bool IntelligentRoutingGreyListingEnabled {
            get { return _intelligentRoutingGreyListingEnabled; }
            set { _intelligentRoutingGreyListingEnabled = value; }
        }

        internal ExtendedSMTPFilteringHeuristicsEnum IntelligentRoutingHeuristicsLevel {
            get { return _intelligentRoutingHeuristicsLevel; }
            set { _intelligentRoutingHeuristicsLevel = value; }
        }

        internal ExtendedSMTPFilteringIntelligentRoutingUserStateEnum IntelligentRoutingUserStates {
            get { return _intelligentRoutingUserStates; }
            set { _intelligentRoutingUserStates = value; }
        }

        /// <summary>
        /// Returns the stored list itself, so changes through it change these settings. It must not
        /// be set to null, because SerializeObjectDataCallback reads its Count.
        /// </summary>
        internal List<Guid> IntelligentRoutingMailboxIDs {
            get { return _intelligentRoutingMailboxIDs; }
            set { _intelligentRoutingMailboxIDs = value; }
        }

        internal bool CatchAllEnabled {
            get { return _catchAllEnabled; }
            set { _catchAllEnabled = value; }
        }

        /// <summary>
        /// Same sharing rule as IntelligentRoutingMailboxIDs: the live list is returned, and null
        /// breaks the Count read during binary serialization.
        /// </summary>
        internal ExtendedSMTPFilteringCatchAllMailboxInfoList CatchAllMailboxes {
            get { return _catchAllMailboxes; }
            set { _catchAllMailboxes = value; }
        }

        internal bool CatchAllGreyListingEnabled {
            get { return _catchAllGreyListingEnabled; }
            set { _catchAllGreyListingEnabled = value; }
        }

        /// <summary>
        /// Public, unlike the other feature switches, which are internal.
        /// </summary>
        public bool WildcardAddressEnabled {
            get { return _wildcardAddressEnabled; }
            set { _wildcardAddressEnabled = value; }
        }

        public bool WildcardAddressGreyListingEnabled {
            get { return _wildcardAddressGreyListingEnabled; }
            set { _wildcardAddressGreyListingEnabled = value; }
        }

        /// <summary>
        /// Live list, written and read in the binary stream after both wildcard flags. Null breaks
        /// the Count read there.
        /// </summary>
        internal ExtendedSMTPFilteringWildcardAddressInfoList WildcardAddressInfoList {
            get { return _wildcardAddressList; }
            set { _wildcardAddressList = value; }
        }

        #endregion

        #region IJSONSerializableObject Members

        /// <summary>
        /// Attribute names must match JsonDeserialize character for character, including the
        /// lowercase "Greylisting" spelling that differs from the property names. The two enums go
        /// out as plain ints.
        /// </summary>
        public void JsonSerialize(JsonWriter writer) {
            writer.Serialize(
                writer.CreateAttributeSerializer("HoneypotEnabled", _honeypotEnabled, true),
                writer.CreateAttributeSerializer("HoneypotSuppressNDR", _honeypotSuppressNDR, true),
                writer.CreateAttributeSerializer("CatchAllEnabled", _catchAllEnabled, true),
                writer.CreateAttributeSerializer("CatchAllMailboxes", _catchAllMailboxes, true),
                writer.CreateAttributeSerializer("CatchAllGreylistingEnabled", _catchAllGreyListingEnabled, true),
                writer.CreateAttributeSerializer("IntelligentRoutingEnabled", _intelligentRoutingEnabled, true),
                writer.CreateAttributeSerializer("IntelligentRoutingHeuristicsLevel", (int)_intelligentRoutingHeuristicsLevel, true),
                writer.CreateAttributeSerializer("IntelligentRoutingUserStates", (int)_intelligentRoutingUserStates, true),
                writer.CreateAttributeSerializer("IntelligentRoutingMailboxIDs", _intelligentRoutingMailboxIDs, true),
                writer.CreateAttributeSerializer("IntelligentRoutingGreylistingEnabled", _intelligentRoutingGreyListingEnabled, true),
                writer.CreateAttributeSerializer("WildcardAddressEnabled", _wildcardAddressEnabled, true),
                writer.CreateAttributeSerializer("WildcardAddressGreylistingEnabled", _wildcardAddressGreyListingEnabled, true),
                writer.CreateAttributeSerializer("WildcardAddressList", _wildcardAddressList, true)
            );
        }

        /// <summary>
        /// The two list attributes arrive as arrays captured in locals and are wrapped into their
        /// list types after Deserialize returns. The third argument of each deserializer has the
        /// same value as the matching DEFAULT_ constant, for example true for HoneypotSuppressNDR.
        /// </summary>
        public void JsonDeserialize(JsonReader reader) {
            ExtendedSMTPFilteringWildcardAddressInfo[] arrWildcardAddresses = null;
            ExtendedSMTPFilteringCatchAllMailboxInfo[] arrCatchAllMailboxes = null;
            reader.Deserialize(
                reader.CreateAttributeDeserializer("HoneypotEnabled", delegate(bool v) { _honeypotEnabled = v; }, false, true),
                reader.CreateAttributeDeserializer("HoneypotSuppressNDR", delegate(bool v) { _honeypotSuppressNDR = v; }, true, true),
                reader.CreateAttributeDeserializer("CatchAllEnabled", delegate(bool v) { _catchAllEnabled = v; }, false, true),
                reader.CreateAttributeDeserializer("CatchAllMailboxes", delegate(ExtendedSMTPFilteringCatchAllMailboxInfo[] v) { arrCatchAllMailboxes = v; }, null, true),
                reader.CreateAttributeDeserializer("CatchAllGreylistingEnabled", delegate(bool v) { _catchAllGreyListingEnabled = v; }, true, true),
                reader.CreateAttributeDeserializer("IntelligentRoutingEnabled", delegate(bool v) { _intelligentRoutingEnabled = v; }, false, true),
                reader.CreateAttributeDeserializer("IntelligentRoutingHeuristicsLevel", delegate(int v) { _intelligentRoutingHeuristicsLevel = (ExtendedSMTPFilteringHeuristicsEnum)(byte)v; }, (int)DEFAULT_INTELLIGENT_ROUTING_HEURISTICS_LEVEL, true),
                reader.CreateAttributeDeserializer("IntelligentRoutingUserStates", delegate(int v) { _intelligentRoutingUserStates = (ExtendedSMTPFilteringIntelligentRoutingUserStateEnum)v; }, (int)DEFAULT_INTELLIGENT_ROUTING_USER_STATES, true),
                reader.CreateAttributeDeserializer("IntelligentRoutingMailboxIDs", delegate(List<Guid> v) { _intelligentRoutingMailboxIDs = v; }, null, true),
                reader.CreateAttributeDeserializer("IntelligentRoutingGreylistingEnabled", delegate(bool v) { _intelligentRoutingGreyListingEnabled = v; }, true, true),
                reader.CreateAttributeDeserializer("WildcardAddressEnabled", delegate(bool v) { _wildcardAddressEnabled = v; }, false, true),
                reader.CreateAttributeDeserializer("WildcardAddressGreylistingEnabled", delegate(bool v) { _wildcardAddressGreyListingEnabled = v; }, true, true),
                reader.CreateAttributeDeserializer("WildcardAddressList", delegate(ExtendedSMTPFilteringWildcardAddressInfo[] v) { arrWildcardAddresses = v; }, null, true)
            );
            // A missing or null array becomes an empty list. After a JSON read none of the three
            // collections is null, which SerializeObjectDataCallback relies on when it reads
            // Count.
            _catchAllMailboxes = arrCatchAllMailboxes == null ? new ExtendedSMTPFilteringCatchAllMailboxInfoList(0) : new ExtendedSMTPFilteringCatchAllMailboxInfoList(arrCatchAllMailboxes);
            // The ID list is assigned directly by its deserializer, so null is replaced here
            // instead of in a wrapping step.
            if (_intelligentRoutingMailboxIDs == null)
                _intelligentRoutingMailboxIDs = new List<Guid>(0);
            _wildcardAddressList = arrWildcardAddresses == null ? new ExtendedSMTPFilteringWildcardAddressInfoList(0) : new ExtendedSMTPFilteringWildcardAddressInfoList(arrWildcardAddresses);
        }

        #endregion

        #region ICloneable<IPluginServiceSettings> Members

        /// <summary>
        /// Returns a new instance built by the private copy constructor.
        /// </summary>
        public IPluginServiceSettings Clone() {
            return new ExtendedSMTPFilteringServiceSettings(this);
        }

        /// <summary>
        /// Reports every combination of values as valid; no field is checked.
        /// </summary>
        public bool Validate() {
            return true;
        }

        #endregion
    }
}
